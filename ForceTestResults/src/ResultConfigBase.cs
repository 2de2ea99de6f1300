/*
 * View-model base for a result column's settings: a unique name, a display name, visibility,
 * annotation type, range flag and Id. GivenName, UniqueName and IsVisible raise change
 * notifications. A global language change re-raises GivenName. Cloning copies backing fields
 * without notifications, and equality and hashing depend on UniqueName and Id only.
 */
using AltaRo.Common;

namespace ForceTestResults
{
    public class ResultConfigBase : ExtendedViewModelBase, ICloneable, IEquatable<ResultConfigBase>
    {
        string _givenName;
        string _uniqueName;
        bool _isVisible;

        public event ColumnModifiedEventHandler ColumnModified;
        public delegate void ColumnModifiedEventHandler(object sender, ResultPropertyEventArgs e);

        public string GivenName { get => _givenName; set => SetProperty(ref _givenName, value); }
        public string UniqueName { get => _uniqueName; set => SetProperty(ref _uniqueName, value); }
        public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }
        public EAnnotation AnnotationType { get; set; }
        public bool RangeCalculable { get; set; }

        protected ResultConfigBase() : this(String.Empty, String.Empty, true)
        {
        }

        /// <summary>
        /// When false, OnColumnModified raises nothing, so a subclass can make several changes
        /// without emitting a notification for each one.
        /// </summary>
        protected bool CanRaiseEvent { get; set; } = true;
        public Guid Id { get; set; } = Guid.Empty;

        public ResultConfigBase(string uniqueName, string giveName, bool isVisible = true)
        {
            this.UniqueName = uniqueName;
            this.GivenName = giveName;
            this.IsVisible = isVisible;
            this.AnnotationType = EAnnotation.None;
            this.RangeCalculable = false;
            // The language singleton keeps a reference to every instance created, so each config
            // is notified when the language changes.
            LanguageManagerBase.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
        }

        private void Instance_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // Only the change is signalled, so bindings re-read GivenName after a language switch.
            RaisePropertyChanged("GivenName");
        }

        protected void DeepClone(ResultConfigBase clonedObject)
        {
            // Writes the backing fields directly, so the clone raises no property-change
            // notifications while being filled.
            clonedObject._uniqueName = this._uniqueName;
            clonedObject._givenName = this._givenName;
            clonedObject._isVisible = this._isVisible;
            clonedObject.AnnotationType = this.AnnotationType;
            clonedObject.RangeCalculable = this.RangeCalculable;
            clonedObject.Id = this.Id;
        }

        /// <summary>
        /// The base compares only GivenName and IsVisible and reports no change details. Subclasses
        /// override it to compare more and fill args.
        /// </summary>
        protected virtual bool AreEqual(ResultConfigBase resultColumn, out ResultPropertyChanged[] args)
        {
            args = null;
            return this.GivenName == resultColumn._givenName
                && this.IsVisible == resultColumn._isVisible;
        }

        /// <summary>
        /// Creates a plain ResultConfigBase, so a subclass must override this to clone its own
        /// type.
        /// </summary>
        public virtual object Clone()
        {
            var resultColumn = new ResultConfigBase();
            DeepClone(resultColumn);
            return resultColumn;
        }

        public virtual void CopyFrom(ResultConfigBase resultColumn)
        {
            // Goes through the setters, so unlike DeepClone this raises notifications. UniqueName
            // and Id are left unchanged.
            this.GivenName = resultColumn._givenName;
            this.IsVisible = resultColumn._isVisible;
        }

        public virtual string GetCombinedUniqueName(int index)
        {
            // The index is zero-based and the suffix one-based: UniqueName "Force" with index 0
            // gives "Force1".
            return $"{this._uniqueName}{index + 1}";
        }

        protected virtual void OnColumnModified(params ResultPropertyChanged[] change)
        {
            if (this.CanRaiseEvent)
                ColumnModified?.Invoke(this, new ResultPropertyEventArgs(change));
        }

        public override string ToString()
        {
            return string.Empty;
        }

        public bool Equals(ResultConfigBase other)
        {
            // Two configs are equal when both UniqueName and Id match. Display name and visibility
            // play no part.
            return other switch
            {
                null => false,
                _ when ReferenceEquals(this, other) => true,
                _ => _uniqueName == other._uniqueName ? Id.Equals(other.Id) : false
            };
        }

        public override bool Equals(object obj)
        {
            // Unlike the typed overload, this one also requires the exact same runtime type.
            return obj switch
            {
                null => false,
                _ when ReferenceEquals(this, obj) => true,
                _ when obj.GetType() != GetType() => false,
                _ => Equals((ResultConfigBase)obj)
            };
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal configs have equal hash codes.
            return HashCode.Combine(_uniqueName, Id);
        }
    }
}
