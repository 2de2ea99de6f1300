/*
 * Base for the settings of one export of a Test's records: the export type, a default directory
 * and the records picked in the UI. Derived classes supply Save and Load against a
 * ForceTestDataSource. They may also override OnExportTypeChanged, which the ExportType setter
 * calls before raising its notification. SelectedTestRecords casts the untyped selection to
 * TestRecord on each read, so every selected item must be a TestRecord, and a null list gives
 * null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AltaRo.Common;
using ForceTestResults;

namespace AltaRo.Framework.Model
{
    [Serializable()]
    public abstract class ExportSetupParams : ExtendedViewModelBase
    {
        #region Variables
        private object _exportType;
        private string _defaultDirectory;
        private List<object> _selectedTestRecordObjects;
        #endregion
        #region Abstract Methods
        internal abstract void Save(ForceTestDataSource forceTestDataSource);
        internal abstract void Load(ForceTestDataSource forceTestDataSource);

        #endregion
        #region Properties
        public List<object> SelectedTestRecordObjects
        {
            get { return _selectedTestRecordObjects; }
            set
            {
                _selectedTestRecordObjects = value;
                RaisePropertiesChanged(nameof(SelectedTestRecordObjects));
            }
        }

        /// <summary>
        /// Set only in the constructor; derived classes cannot replace it.
        /// </summary>
        public Test Test { get; private set; }
        public TestRecord[] SelectedTestRecords => _selectedTestRecordObjects?.Cast<TestRecord>().ToArray();


        public string DefaultDirectory
        {
            get { return _defaultDirectory; }
            set
            {
                _defaultDirectory = value;
                RaisePropertiesChanged(nameof(DefaultDirectory));
            }

        }

        public object ExportType
        {
            get { return _exportType; }
            set
            {
                _exportType = value;
                // The hook runs before the notification, so ExportType listeners see any state the
                // override has already changed.
                OnExportTypeChanged(_exportType);
                RaisePropertiesChanged(nameof(ExportType));
            }
        }

        #endregion
        #region Constructors
        protected ExportSetupParams(Test test)
        {
            Test = test;

        }
        #endregion
        #region Methods

        protected virtual void OnExportTypeChanged(object newType)
        {
        }

        #endregion
    }
}
