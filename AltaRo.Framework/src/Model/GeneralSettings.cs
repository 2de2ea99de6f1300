/*
 * Holds the application's general preferences as notifying properties and maps them to and from
 * the Properties.Settings store, including the chosen unit and decimal count for each app
 * quantity. Load first applies the stored per-quantity map to the infos from QuantityHelper, then
 * offers default units for time, force, torque and distance, and only then exposes
 * QuantityHelper.AppQuantities as AppQuantityInfos. Save writes those infos back as strings, so
 * Load must run before Save. The two folder setters also raise their own events carrying the new
 * path.
 */
using AltaRo.Common;
using AltaRo.Framework;
using AltaRo.Communication;
using StandardUnits;
using System;
using System.Collections.Specialized;
using System.Linq;
using TypedUnits;
using System.Xml.Serialization;

namespace AltaRo.Framework.Model
{
    public class GeneralSettings : ExtendedViewModelBase, ICloneable, IAppSerialize
    {
        private string _templateLocation;
        private string _testLocation;
        private string _language;
        private bool _autoSearch;
        private bool _scanDf3;
        private bool _scanDf2;
        private bool _scanTcm;

        /// <summary>
        /// Raised from the TemplateLocation and TestLocation setters after the property-change
        /// notice, on every set, even when the path is unchanged.
        /// </summary>
        public event EventHandler<EventArgs<string>> TempleteFolderChanged;
        public event EventHandler<EventArgs<string>> TestFolderChanged;

        #region Properties

        public string TemplateLocation
        {
            get { return _templateLocation; }
            set
            {
                _templateLocation = value; RaisePropertiesChanged("TemplateLocation");
                if (TempleteFolderChanged != null)
                    TempleteFolderChanged(this, new EventArgs<string>(value));
            }
        }

        public string TestLocation
        {
            get { return _testLocation; }
            set { _testLocation = value; RaisePropertiesChanged("TestLocation");
                if(TestFolderChanged != null)
                    TestFolderChanged(this, new EventArgs<string>(value));
            }
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; RaisePropertiesChanged("Language"); }
        }

        public bool IsAutoSearchDevice
        {
            get { return _autoSearch; }
            set { _autoSearch = value; RaisePropertiesChanged("IsAutoSearchDevice"); }
        }

        public bool ScanDF3
        {
            get { return _scanDf3; }
            set { _scanDf3 = value; RaisePropertiesChanged("ScanDF3"); }
        }

        public bool ScanDF2
        {
            get { return _scanDf2; }
            set { _scanDf2 = value; RaisePropertiesChanged("ScanDF2"); }
        }

        public bool ScanTcm
        {
            get { return _scanTcm; }
            set { _scanTcm = value; RaisePropertiesChanged("ScanTcm"); }
        }
        /// <summary>
        /// returns local quantities
        /// </summary>
        public QuantityInfo[] AppQuantityInfos { get; private set; }

        public string DefaultExportDirectory { get; set; }

        public bool IsAutoConnectEnabled { get; set; }

        public bool IsLoadLastTestEnabled { get; set; }

        public bool ShowTestRunView { get; set; }

        public int StatisticsDecimalCounts { get; set; }

        public int LineColor { get; set; }

        public bool IsCustomColor { get; set; }

        #endregion Properties

        /// <summary>
        /// Only acts for a quantity that QuantityHelper.AppQuantities doesn't hold yet, so a unit
        /// restored from the stored map is not overwritten.
        /// </summary>
        private void AddDefaultUnitResolutionIfNew(EQuantity quantity, string defaultSymbol, int resolution)
        {
            var quantityInfo = QuantityHelper.AppQuantities.FirstOrDefault(p => p.QuantityType == quantity);
            if(quantityInfo == null)
            {
                UpdateQuantityInfo(quantity, defaultSymbol, resolution);
            }
        }

        /// <summary>
        /// Changes an existing app quantity only: if GetAppQuantityInfo returns null, or no unit of
        /// that quantity has exactly the given symbol, neither the unit nor the decimal count
        /// changes. For Force, "N" and 2, both are set when a unit with symbol "N" exists.
        /// </summary>
        private void UpdateQuantityInfo(EQuantity quantity, string defaultSymbol, int resolution)
        {
            var quantityInfo = QuantityHelper.GetAppQuantityInfo(quantity);
            if(quantityInfo != null)
            {
                var newUnit = UnitProvider.GetUnits(quantity).FirstOrDefault(p => p.Symbol == defaultSymbol);
				if (newUnit != null)
				{
					quantityInfo.BaseUnit = newUnit;
					quantityInfo.NoOfDecimals = resolution;
				}
            }
        }

        /// <summary>
        /// Auto-connect starts on and loading the last test off; Load overwrites both from the
        /// stored settings.
        /// </summary>
        public GeneralSettings()
        {
            IsAutoConnectEnabled = true;
            IsLoadLastTestEnabled = false;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares the AppQuantityInfos array and the
        /// subscribers of both folder events with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #region IAppSerialize Methods

        /// <summary>
        /// save settings into Properties.Settings
        /// </summary>
        /// <param name="settings"></param>
        public void Save(System.Configuration.ApplicationSettingsBase settings)
        {
            // Any other settings type is ignored and nothing is written.
            var generalSetting = settings as Properties.Settings;
            if (generalSetting != null)
            {
                generalSetting.Language = Language;
                generalSetting.AutoConnect = IsAutoConnectEnabled;
                generalSetting.LoadLastTest = IsLoadLastTestEnabled;
                generalSetting.ExportDirectory = DefaultExportDirectory;
                generalSetting.StatisticsDecimalPoints = StatisticsDecimalCounts;
                generalSetting.LineColor = LineColor;
                generalSetting.IsCustomColor = IsCustomColor;
                generalSetting.ShowTestRunView = ShowTestRunView;
                generalSetting.ScanDF2 = ScanDF2;
                generalSetting.ScanDF3 = ScanDF3;
                generalSetting.ScanTCM = ScanTcm;

                // One "Quantity,Symbol,Decimals" string per app quantity, for example "Force,N,2",
                // which Load splits back on commas; AppQuantityInfos must already be set by Load,
                // or Select receives null and throws.
                var unitInfo = AppQuantityInfos.Select(p => (string)$"{p.QuantityType},{p.UnitSymbol},{p.NoOfDecimals}").ToArray();
                var unitInfoCollection = new StringCollection();
                unitInfoCollection.AddRange(unitInfo);
                generalSetting.UnitDecimalPointMap = unitInfoCollection;
            }
        }

        public void Load(System.Configuration.ApplicationSettingsBase settings)
        {
            var generalSetting = settings as Properties.Settings;
            if (generalSetting != null)
            {
                // The folder locations are not read here, so their events don't fire during Load.
                Language = generalSetting.Language;
                IsAutoConnectEnabled = generalSetting.AutoConnect;
                IsLoadLastTestEnabled = generalSetting.LoadLastTest;
                DefaultExportDirectory = generalSetting.ExportDirectory;
                StatisticsDecimalCounts = generalSetting.StatisticsDecimalPoints;
                LineColor = generalSetting.LineColor;
                IsCustomColor = generalSetting.IsCustomColor;
                ShowTestRunView = generalSetting.ShowTestRunView;
                ScanDF2 = generalSetting.ScanDF2;
                ScanDF3 = generalSetting.ScanDF3;
                ScanTcm = generalSetting.ScanTCM;

                // An empty or whitespace export folder falls back to the user's Documents folder.
                if(string.IsNullOrWhiteSpace(DefaultExportDirectory))
                {
                    DefaultExportDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }

                // Each entry is read as enum name, unit symbol and decimal count; Enum.Parse
                // throws on a name that isn't an EQuantity member, and an unknown symbol leaves
                // that quantity as it was.
                var decimalMap = generalSetting.UnitDecimalPointMap;
                if (decimalMap != null && decimalMap.Count > 0)
                {
                    foreach (var item in decimalMap)
                    {
                        var itemSplit = item.Split(',');
                        var quantityType = (StandardUnits.EQuantity)(Enum.Parse(typeof(StandardUnits.EQuantity), itemSplit[0]));
                        UpdateQuantityInfo(quantityType, itemSplit[1], Convert.ToInt32(itemSplit[2]));
                    }
                }
                // The data sources' quantities are listed from the first start on, in their gauge
                // base units with two decimals, unless a stored choice gave them already.
                AddDefaultUnitResolutionIfNew(EQuantity.Time, "s", 2);
                AddDefaultUnitResolutionIfNew(EQuantity.Force, "N", 2);
                AddDefaultUnitResolutionIfNew(EQuantity.Torque, "N-mm", 2);
                AddDefaultUnitResolutionIfNew(EQuantity.Distance, "mm", 2);
                // Takes the list after all updates, then raises the change notice so bindings pick
                // it up.
                AppQuantityInfos = QuantityHelper.AppQuantities;
                RaisePropertiesChanged("AppQuantityInfos");
            }
        }

        #endregion IAppSerialize Methods
    }
}
