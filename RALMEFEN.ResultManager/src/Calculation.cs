/*
 * Describes one selectable calculation by id, name, selection flag and optional test parameter
 * constraints, and raises a change notification when the selection flag is set. Only the selection
 * flag can change after construction. Clone builds a new instance with cloned constraints.
 * Equality compares all four values, matching constraints through Comparer.ValueEqual so that two
 * missing constraint sets count as equal.
 */
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class Calculation : ICalculation, ICloneable, INotifyPropertyChanged
    {
        private Guid _id = Guid.Empty;
        private string _name = string.Empty;
        private bool _isSelected;
        private ITestParameterConstraints _testConstraints;

        /// <summary>
        /// The event field is excluded from serialization, so after deserialization it is null
        /// rather than the empty delegate, which is why OnPropertyChanged checks for null before
        /// raising it.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public Calculation(Guid id, string name, bool isSelected = true, ITestParameterConstraints constraints = null)
        {
            _id = id;
            _name = name;
            _isSelected = isSelected;
            _testConstraints = constraints;
        }

        public Guid Id
        {
            get { return _id; }
        }
        public string Name
        {
            get { return _name; }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public ITestParameterConstraints TestConstraints
        {
            get { return _testConstraints; }
        }
        /// <summary>
        /// The constraints are copied through their own Clone; if that result is not an
        /// ITestParameterConstraints, the copy gets null constraints.
        /// </summary>
        public object Clone()
        {
            ITestParameterConstraints tc = null;
            if (_testConstraints != null)
                tc = _testConstraints.Clone() as ITestParameterConstraints;
            return new Calculation(_id, _name, _isSelected, tc);
        }
        public Calculation DeepClone()
        {
            return (Calculation)Clone();
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            Calculation calculation = obj as Calculation;
            if (calculation == null)
                return false;

            return (_id == calculation._id) &&
                    (_name == calculation._name) &&
                    (_isSelected == calculation._isSelected) &&
                    Comparer.ValueEqual(_testConstraints, calculation._testConstraints);
        }
        public bool Equals(Calculation p)
        {
            if (p == null)
                return false;
            // Casting to object routes the call to the Equals(object) override; without the cast
            // this overload would call itself.
            return ((object)this).Equals(p);
        }
        public override int GetHashCode()
        {
            return _isSelected.GetHashCode();
        }
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
