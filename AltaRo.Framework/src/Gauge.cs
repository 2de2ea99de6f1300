using System;
using AltaRo.Communication;
using StandardUnits;
using System.Collections.Generic;
using System.Xml.Serialization;
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;

namespace AltaRo.Framework
{
    /// <summary>
    /// Describes the gauge with its supported capacities
    /// </summary>
    [XmlRoot("Guage", Namespace = "", IsNullable = false)]
    public class Gauge : ExtendedViewModelBase
    {
        /// <summary>
        /// Created with the object and never replaced; Capacities has no setter, so XML
        /// deserialization fills this list in place.
        /// </summary>
        private List<GaugeCapacity> _gCapacity = new List<GaugeCapacity>();

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        [XmlAttribute]
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [XmlAttribute]
        public EQuantity Type { get; set; }


        /// <summary>
        /// Gets or sets the communication.
        /// </summary>
        /// <value>
        /// The communication.
        /// </value>
        [XmlAttribute]
        public ECommunication Communication { get; set; }

        /// <summary>
        /// Getter-only list; XmlSerializer adds to the existing instance instead of assigning a new
        /// one.
        /// </summary>
        [XmlArray("Capacities"), XmlArrayItem("Capacity", typeof(GaugeCapacity))]
        public List<GaugeCapacity> Capacities
        {
            get
            {
                return _gCapacity;
            }
        }
        /// <summary>
        /// Gets the currently selected capacity
        /// </summary>
        /// <value>
        /// The selected capacity.
        /// </value>
        [XmlIgnore]
        public GaugeCapacity SelectedCapacity { get { return Capacities.Find(p => p.IsSelected); } }

        /// <summary>
        /// Gets a value indicating whether this instance is RS232 enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is RS232 enabled; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsRS232Enabled { get { return Convert.ToBoolean(ECommunication.RS232 & Communication); } }

        /// <summary>
        /// Gets a value indicating whether this instance is USB enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is USB enabled; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsUSBEnabled { get { return Convert.ToBoolean(ECommunication.USB & Communication); } }

        /// <summary>
        /// Filled only by Load from the database row; not written to XML.
        /// </summary>
        [XmlIgnore]
        public int ID { get; private set; }

        [XmlIgnore]
        public AttachedDataSourceDescriptor[] ActiveDataSources { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Gauge"/> class.
        /// </summary>
        public Gauge()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gauge"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="capacities">The capacities.</param>
        /// <param name="Communication">The Communication.</param>
        public Gauge(string model, GaugeCapacity[] capacities, ECommunication communication, EQuantity type)
        {
            Model = model;
            _gCapacity.AddRange(capacities);
            Communication = communication;
            Type = type;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Gauge"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="capacity">The capacity.</param>
        /// <param name="Communication">The Communication.</param>
        public Gauge(string model, GaugeCapacity capacity, ECommunication communication, EQuantity type)
            : this(model, new GaugeCapacity[] { capacity }, communication, type)
        {

        }

        /// <summary>
        /// Returns the index of the first equal capacity, or -1 when no capacity matches.
        /// </summary>
        public int FindCapacityIndex(double capacity)
        {
            int i = -1;
            foreach (var p in _gCapacity)
            {
                i++;
                // Exact double equality, compared against the integer Capacity values.
                if (p.Capacity == capacity) return i;
            }
            return -1;
        }

        /// <summary>
        /// Clears all selections, then marks only the first match.
        /// </summary>
        public void SetActiveCapacity(double capacity)
        {
            foreach (var p in _gCapacity) p.IsSelected = false;
            foreach (var p in _gCapacity)
            {
                if (p.Capacity == capacity)
                {
                    p.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Each row adds one capacity, so loading several rows into one gauge builds up its list.
        /// </summary>
        internal void Load(System.Data.DataRow dRow)
        {
            var id = 0;
            // A missing or non-numeric ID leaves it at 0.
            int.TryParse(dRow["ID"].ToString(), out id);
            ID = id;
            Type = EnumHelper.Parse<EQuantity>(dRow["Type"].ToString());
            Model = dRow["Model"].ToString();
            var capacity = 0;
            // A non-integer value such as "2.5" fails TryParse and gives capacity 0.
            int.TryParse(dRow["Capacity"].ToString(), out capacity);
            var unit = dRow["Unit"].ToString();
            // Unlike ID and Capacity, a bad Communication value throws instead of falling back to
            // 0.
            var commtype = Convert.ToInt32(dRow["Communication"].ToString());
            Communication = (ECommunication)commtype;
            var gCap = new GaugeCapacity(capacity, unit);
            Capacities.Add(gCap);
            // Selects the capacity just added, so SelectedCapacity is not null after a load.
            SetActiveCapacity(capacity);

        }

        public override string ToString()
        {
            // Shows e.g. "M5-100 N"; with nothing selected the part after the dash is empty.
            return $"{Model}-{SelectedCapacity}";
        }
    }

}
