using AltaRo.Common;
using System.Xml.Serialization;

namespace AltaRo.Framework
{
    /// <summary>
    /// Describes Capacity
    /// </summary>
    public class GaugeCapacity : ExtendedViewModelBase
    {
        /// <summary>
        /// Backing field, so the setter can raise a change notice only when the value really
        /// changes.
        /// </summary>
        private bool _isSelected;


        #region Properties
        /// <summary>
        /// Gets or sets the selected capacity.
        /// </summary>
        /// <value>The selected capacity.</value>
        [XmlAttribute]
        public int Capacity { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        [XmlAttribute]
        public string Unit { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // Notifies bound views; setting the same value again raises nothing.
                    RaisePropertiesChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets the guage.
        /// </summary>
        /// <value>
        /// The guage.
        /// </value>
        public Gauge Gauge { get; set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GaugeCapacity"/> class.
        /// </summary>
        public GaugeCapacity()
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="GaugeCapacity"/> class.
        /// </summary>
        /// <param name="capacity">The capacity.</param>
        /// <param name="unit">The unit.</param>
        public GaugeCapacity(int capacity, string unit)
        {
            Capacity = capacity;
            Unit = unit;
        }


        public override string ToString()
        {
            // Displays e.g. "50 lbf"; Gauge.ToString uses this for its selected capacity.
            return $"{Capacity} {Unit}";
        }
    }
}
