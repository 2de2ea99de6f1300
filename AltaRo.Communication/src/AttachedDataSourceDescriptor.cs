/*
 * Pairs one measuring device found on a connected gauge with the data-source descriptor it reports
 * under. Name and enabled state pass straight through to the device, while id, serial number,
 * model and a free tag are kept on the descriptor itself. The group name is fixed once at
 * construction from the quantity type. Reset picks between zeroing a TCM device and resetting the
 * measurement of any other device.
 */
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Interfaces;
using RALMEFEN.Devices;
using RALMEFEN.Test.Common;
using StandardUnits;

namespace AltaRo.Communication
{
    public class AttachedDataSourceDescriptor
    {
        #region Constructor
        public AttachedDataSourceDescriptor(IExtendedMeasuringDevice attachedDataSource, DataSourceDescriptor dataSource)
        {
            // Distance quantities get "TCM" and every other quantity gets "DFG"; GroupName has no
            // setter, so later changes to DataSource leave it as first set.
            this.GroupName = dataSource.QuantityType == EQuantity.Distance ? "TCM" : "DFG";
            this.AttachedDataSource = attachedDataSource;
            DataSource = dataSource;
        }
        #endregion

        #region Public Properties
        public int Id { get; set; }
        public string Name => AttachedDataSource.Name;

        public string SNo { get; internal set; } = string.Empty;
        public string Model { get; set; } = string.Empty;

        public DataSourceDescriptor DataSource { get; internal set; }
        public IExtendedMeasuringDevice AttachedDataSource { get; }
        public string GroupName { get; }
        /// <summary>
        /// Follows the descriptor's primary-extension flag, not the runtime type of the device that
        /// Reset checks.
        /// </summary>
        public bool IsTCM => DataSource.IsPrimaryExtension;
        public bool IsEnabled
        {
            get => AttachedDataSource.IsEnabled;
            set => AttachedDataSource.IsEnabled = value;
        }
        public object Tag { get; set; }
        #endregion

        public void Reset()
        {
            if (AttachedDataSource is TCMDevice tcm)
            {
               tcm.SetZero();
            }
            else
            {
                AttachedDataSource.Measurement.Reset();
            }
        }
    }
}
