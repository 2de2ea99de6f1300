/*
 * Holds an axis title's text and two include flags, and builds the displayed label in ToString
 * from the text, the localized name of the quantity and the unit in braces. GraphAxis supplies the
 * internal DataChannel and UnitString and listens for changes to the three public values, raising
 * its own "Title" notification.
 */
using AltaRo.Common;
using DevExpress.Mvvm;
using StandardUnits;
using System;
using System.Xml.Serialization;

namespace AltaRo.Framework.Model
{
    [Serializable]
    public class GraphAxisTitle : ExtendedViewModelBase
    {

        public GraphAxisTitle()
            :this(EQuantity.None)
        {
        }

        public GraphAxisTitle(EQuantity dataChannel)
        {
            SetDefault(dataChannel);

        }

        private void SetDefault(EQuantity dataChannel)
        {
            _dataChannel = dataChannel;
            _includeDataSource = true;
            _includeUnit = true;
            // Assigned through the property, so a change notification is raised even during
            // construction.
            Title = string.Empty;
        }

        bool _includeUnit;

        bool _includeDataSource;

        string _title;

        EQuantity _dataChannel;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertiesChanged("Title");
            }
        }


        public bool IncludeDataSource
        {
            get
            {
                return _includeDataSource;
            }
            set
            {
                _includeDataSource = value;
                RaisePropertiesChanged("IncludeDataSource");
            }
        }

        public bool IncludeUnit
        {
            get
            {
                return _includeUnit;
            }
            set
            {
                _includeUnit = value;
                RaisePropertiesChanged("IncludeUnit");
            }
        }

        /// <summary>
        /// Copies only the text and the two flags, each through its setter and only when it
        /// differs; DataChannel and UnitString are left as they are.
        /// </summary>
        internal void CopyFrom(GraphAxisTitle axisTitle)
        {
            if (_title != axisTitle._title)
            {
                Title = axisTitle.Title;
            }
            if (_includeDataSource != axisTitle._includeDataSource)
            {
                IncludeDataSource = axisTitle._includeDataSource;
            }
            if (_includeUnit != axisTitle._includeUnit)
            {
                IncludeUnit = axisTitle._includeUnit;
            }
        }

        /// <summary>
        /// Kept out of XML; GraphAxis sets it from its own channel whenever the channel or unit
        /// changes.
        /// </summary>
        [XmlIgnore]
        internal StandardUnits.EQuantity DataChannel
        {
            get
            {
                return _dataChannel;
            }
            set
            {
                _dataChannel = value;
            }
        }

        [XmlIgnore]
        internal string UnitString
        { get; set; }
        /// <summary>
        /// Builds "title name " and appends the unit in braces when IncludeUnit is set and a unit
        /// exists. With title "Load", the data source flag off and unit "N", the result is "Load
        /// {N}", with two spaces because the empty name sits between them.
        /// </summary>
        public override string ToString()
        {
            var results = $"{_title} {(_includeDataSource ? QuantityHelper.QuantityToLocalizedName(this.DataChannel) : string.Empty)} ";
            if (_includeUnit && (!string.IsNullOrWhiteSpace(this.UnitString)))
            {
                results += $"{{{this.UnitString}}}";
            }

            return results;
        }

    }
}
