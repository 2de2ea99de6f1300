/*
 * Holds at most one gauge at a time. Connect claims a scanned GaugeDevice, connects its device,
 * subscribes to its disconnect signal, builds the list of attached data sources and starts
 * collection at 5 Hz. Reset, Jog, peak reads, periodic reads and test start, stop, pause and
 * resume all act on the held _device and _test. A requested disconnect and a device-reported one
 * both release port access and drop _device, but only the device-reported one raises Disconnected.
 * RefreshDevices runs the scanner on a background task and reports results through DeviceScanned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices.Interfaces;
using RALMEFEN.Test.Creation;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;
using NLog;

namespace AltaRo.Communication
{
    public class JallatixGaugeCommunication : ICommunicator, IDisposable
    {
        #region Constructor
        private Logger _logger = LogManager.GetCurrentClassLogger();
        public JallatixGaugeCommunication(IMeasuringEvents measuringEventSink)
        {
            // This sink is set on the measurement of each device at connect time, so readings
            // reach the caller through it.
            _measuringEventSink = measuringEventSink;
            _attachedDataSources = new List<AttachedDataSourceDescriptor>();
        }

        #endregion

        #region Public Properties
        public IDevice Device => _device;
        /// <summary>
        /// checks whether the device is available
        /// </summary>
        public bool IsConnected => _device != null && (_device.IsSimulatedDevice ||
                                                       _device.Connected);
        /// <summary>
        /// Defines whether the software is running on simulation mode or not
        /// </summary>
        public bool IsSimulation => _device?.IsSimulatedDevice ?? false;
        /// <summary>
        /// Defines whether connected device has an attached module or not
        /// </summary>
        public bool TcmConnected => _device is TCMDevice;
        /// <summary>
        /// Provides a way to hook to the device disconnected event and communicate back
        /// the status
        /// </summary>
        public event EventHandler<GaugeDeviceEventArgs> Disconnected;
        /// <summary>
        /// Returns the live list, so callers see it cleared and refilled on each connect.
        /// </summary>
        public IEnumerable<AttachedDataSourceDescriptor> ConnectedDataSources => _attachedDataSources;
        /// <summary>
        /// Picks the first primary-load descriptor in tree order (root device first, then attached
        /// sources depth-first), or null if there is none.
        /// </summary>
        public AttachedDataSourceDescriptor PrimaryMeasuringSource => ConnectedDataSources?.FirstOrDefault(p => p.DataSource.IsPrimaryLoad);
        /// <summary>
        /// Must be non-null before Start(DfTestBase), which turns it into the test's execution data
        /// sources.
        /// </summary>
        public AttachedDataSourceDescriptor[] ExecutingDataSource { get; set; }
        #endregion

        #region Private Functions
        /// <summary>
        /// Always disconnects first. Disconnected is raised only when raiseEvent is true and
        /// someone subscribed, and it carries the last gauge device, which is not cleared.
        /// </summary>
        private void OnDisconnected(bool raiseEvent)
        {
            DisconnectDevice();

            //Raise the base event
            if (Disconnected != null)
            {
                if (raiseEvent)
                {
                    this.Disconnected(this,
                     new GaugeDeviceEventArgs(_gaugeDevice));
                    _logger.Info($"Disconnected event is issued to the clients");
                }
            }
        }


        /// <summary>
        /// Failures are logged and swallowed. If the device's Disconnect throws, the access release
        /// and the clearing of _device below it do not run.
        /// </summary>
        private void DisconnectDevice()
        {
            try
            {
                // A device that lost its link is held too, so its access is released as well.
                if (_device != null)
                {
                    _device.Disconnect();
                    _logger.Debug($"Disconnecting the device by closing the port {_gaugeDevice?.Address}");
                    _gaugeDevice?.ReleaseAccess();
                    // A simulated device counts as connected while it is held, so it is let go.
                    _device = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error occured while DisconnectDevice {_gaugeDevice}");
            }
        }

        /// <summary>
        /// Flushes buffered readings, sets the collection mode, then turns a rate in Hz into a
        /// period in ms: dataRate 5 gives 1000 / 5 = 200 ms. A rate of 0 gives an infinite period
        /// rather than an exception, since the division is in double.
        /// </summary>
        private void Start(RALMEFEN.Jallatix.Devices.Enums.ECollectionMode collectionMode, int dataRate)
        {
            IMeasuringDevice device = _device;

            if (device != null)
            {
                ((IForceMeasurement)device.Measurement).Flush();
                ((IForceMeasurement)device.Measurement).CollectionMode = collectionMode;

                if (device.Measurement is DataSourceMeasurement measurement)
                {
                    measurement.StartDataCollection(Convert.ToDouble(1000.0 / dataRate));
                }
            }
        }

        private void ResetAttachedDataSources()
        {
            _attachedDataSources.Clear();
        }
        
        /// <summary>
        /// Returns the getter's value, or defaultValue if the getter throws, logging the exception
        /// at debug level only.
        /// </summary>
        T SafeGet<T>(Func<T> getFunc, T defaultValue)
        {
            try
            {
                return getFunc.Invoke();
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }

            return defaultValue;
        }

        /// <summary>
        /// Walks the device tree depth-first. The list is cleared only at the top call; a
        /// descriptor is added for each active device, and each attached source is then visited
        /// with its own configuration and reset false. Inactive devices add nothing, but their
        /// children are still visited. A child that is not IExtendedMeasuringDevice arrives as null
        /// and adds nothing.
        /// </summary>
        private void UpdateAttachedDataSources(IExtendedMeasuringDevice measuringDevice, IDeviceConfiguration deviceConfiguration, bool reset = true)
        {
            if (reset)
            {
                ResetAttachedDataSources();
            }

            if (measuringDevice != null)
            {
                // make the 1-level recursion as tail recursion
                if (measuringDevice.IsActive)
                {
                    var unitType = StandardUnits.UnitTypeMapper.FromUnitType(measuringDevice.BaseUnit.UnitType);
                    // The data-source value is the sum of the integer values of the device's
                    // source type and its quantity type.
                    var descriptor = new AttachedDataSourceDescriptor(measuringDevice, new DataSourceDescriptor((EDataSource)(Convert.ToInt32(measuringDevice.DataSourceType) + Convert.ToInt32(unitType)), unitType));
                    // Serial number and model are filled only when a configuration was read.
                    // Values from the device win, the configuration fills whatever is empty, and a
                    // null from either ends up as an empty string.
                    if(deviceConfiguration != null)
                    {
                        if(measuringDevice is IAttachedDataSource ds)
                        {
                            descriptor.SNo = SafeGet(() => ds.SerialNumber, string.Empty);
                            descriptor.Model = SafeGet(() => ds.Model, string.Empty);
                        }

                        if (string.IsNullOrEmpty(descriptor.SNo))
                        {
                            descriptor.SNo = SafeGet(()=>deviceConfiguration.SerialNumber, string.Empty) ?? string.Empty;
                        }

                        if (string.IsNullOrEmpty(descriptor.Model))
                        {
                            descriptor.Model = SafeGet(()=>deviceConfiguration.Model, string.Empty) ?? string.Empty;
                        }

                        _logger.Debug($"DataSource found: {measuringDevice.Name} with SNo: {descriptor.SNo}, MNo: {descriptor.Model}");
                    }

                    _attachedDataSources.Add(descriptor);
                }

                if (measuringDevice.AttachedDataSources != null)
                {
                    foreach (var attachedDataSource in measuringDevice.AttachedDataSources)
                    {
                        UpdateAttachedDataSources(attachedDataSource as IExtendedMeasuringDevice, attachedDataSource.ReadConfiguration(), reset:false);
                    }
                }
            }
        }

        private void OnDeviceConnected(IExtendedMeasuringDevice measuringDevice)
        {
            // Removing before adding leaves a single handler when the same device is connected
            // again.
            measuringDevice.Disconnected -= OnDisconnected;
            measuringDevice.Disconnected += OnDisconnected;

            if(measuringDevice is TCMDevice tcmDevice)
            {
                tcmDevice.Activate();
            }

            if (measuringDevice.Measurement != null)
            {
                measuringDevice.Measurement.MeasuringEventSink = _measuringEventSink;

                // _device was set by Connect just before this call, so the configuration belongs
                // to the same device.
                UpdateAttachedDataSources(measuringDevice, _device.ReadConfiguration());

                // Start the Measurement to Collection Mode ASAP. The measurement by default is in snapshot mode
                // by design and hence causes problem if Peak Load is not started for some reason. To work around this
                // the measurement is started in Collection mode with 5Hz. That should be sufficient to capture the peak
                // value above threshold.
                Start(RALMEFEN.Jallatix.Devices.Enums.ECollectionMode.Collection, dataRate: 5);
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Handler for a disconnect reported by the device itself, so clients are notified.
        /// </summary>
        private void OnDisconnected(object sender, EventArgs e)
        {
            OnDisconnected(raiseEvent: true);
        }

        IMeasurement GetMeasurementInstance(IDevice device)
        {
            return (device as IMeasuringDevice)?.Measurement; 
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Connects to the device specified in the parameter
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool Connect(GaugeDevice device)
        {
            try
            {
                // When a device is already held, the argument is ignored and the result reflects
                // the existing connection.
                if (!IsConnected)
                {
                    ResetAttachedDataSources();

                    // The && evaluates left to right, so access is requested before the
                    // measurement module is checked.
                    if (device.RequestAccess() && device.HasMeasurementModule)
                    {
                        _device = device.Device;
                        // _device may be null here; IsConnected then stays false and the access is
                        // released below.
                        _device?.Connect();

                        if (IsConnected)
                        {
                            // Set before OnDeviceConnected so later logs and the Disconnected
                            // event can name this gauge.
                            _gaugeDevice = device;
                            OnDeviceConnected(_device);
                        }
                        else
                        {
                            _logger.Error($"{device.DeviceName} @ {device.Address} not connected.");
                            device.ReleaseAccess();
                        }
                    }
                    else
                    {
                        _logger.Error($"Access request to {device.DeviceName} is failed.");
                    }
                }
                else
                {
                    _logger.Debug($"{device.DeviceName} @ {device.Address} already connected.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error occured while trying to connect {device}");
                // Any failure, including one from OnDeviceConnected, reaches the caller wrapped in
                // CouldNotConnectDeviceException.
                throw new CouldNotConnectDeviceException(ex);
            }

            return IsConnected;
        }


        /// <summary>
        /// Disconnects the device
        /// </summary>
        public void Disconnect()
        {
            _logger.Debug($"{_gaugeDevice.DeviceName} disconnect is called");
            // False keeps a requested disconnect from raising Disconnected.
            OnDisconnected(raiseEvent: false);
        }

        /// <summary>
        /// Resets the device load to zero. suppress load sets to zero after suppressing. Reset Load, only the load is set to zero.
        /// </summary>
        /// <param name="resetOption"></param>
        public void Reset(EZero resetOption)
        {
            try
            {
                _logger.Debug($"{resetOption} initiated for {_gaugeDevice?.DeviceName}");

                var device = _device;
                if (device != null)
                {
                    // Load calls ResetReading, Position calls Reset and None does nothing. An
                    // unknown value throws, but the catch below logs it, so Reset never throws to
                    // the caller.
                    switch (resetOption)
                    {
                        case EZero.None:
                            break;
                        case EZero.Load:
                            //Resets the Measurement
                            device.Measurement.ResetReading();
                            break;
                        case EZero.Position:
                            device.Measurement.Reset();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resetOption), resetOption, null);
                    }
                }
            }
            catch (DeviceDisconnectedException ex)
            {
                _logger.Error(ex, $"Error occured while resetting the device {_gaugeDevice}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error occured while resetting the device {_gaugeDevice}");
            }
        }



        public void Jog(EJog direction, bool enable)
        {
            // Only a TCM device jogs; enable false stops jogging whatever direction is passed.
            var tcmDevice = _device as TCMDevice;

            if (tcmDevice != null)
            {
                if (enable)
                {
                    _logger.Debug($"Manual Jogging {direction}");
                    tcmDevice.Jog(direction);
                }
                else
                {
                    tcmDevice.StopJog();
                }
            }
            else
            {
                throw new NotSupportedException($"{_device.Name} doesn't support jogging");
            }
        }

        /// <summary>
        /// Gets the peak readings available on the connected device
        /// </summary>
        /// <returns></returns>
        public RALMEFEN.Jallatix.Devices.PeakReading[] GetPeakRegisters()
        {
            RALMEFEN.Jallatix.Devices.PeakReading[] registers = null;
            IMeasuringDevice device = _device;

            // A device whose measurement is not a force measurement falls through to
            // NotSupportedException.
            if (device?.Measurement is RALMEFEN.Jallatix.Devices.Interfaces.IForceMeasurement measurement)
            {
                try
                {
                    // Tension first, then compression, the order the readers take them in. A read
                    // failure returns null rather than throwing.
                    registers = measurement.GetPeakReadings(RALMEFEN.Jallatix.Devices.Enums.EPeak.Tension, RALMEFEN.Jallatix.Devices.Enums.EPeak.Compression);
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex, "Error occured while getting the peak register");
                }

                return registers;
            }

            throw new NotSupportedException($"{_device.Name} doesn't support Peak registers.");
        }

        /// <summary>
        /// Starts the periodic reading  at the specified sampling rate. The readings will be 
        /// transferred as events.
        /// </summary>
        /// <param name="dataRate"></param>
        public void StartPeriodic(int dataRate)
        {
            if (IsConnected)
            {
                // Restarts collection at the given rate in place of the 5 Hz set at connect.
                Start(RALMEFEN.Jallatix.Devices.Enums.ECollectionMode.Collection, dataRate);
            }
            else
            {
                _logger.Error($"Cannot start as the {_gaugeDevice.DeviceName} @ {_gaugeDevice.Address} not connected.");
                throw new NoDeviceConnectedException();
            }
        }

        /// <summary>
        /// Starts the test.
        /// Executing on a continuous loop of a test collecting and displaying data.
        /// </summary>
        /// <returns></returns>
        public bool Start(RALMEFEN.Jallatix.Devices.DfTestBase testBase)
        {
            if (IsConnected)
            {
                _logger.Debug($"Starting the test in {_gaugeDevice?.DeviceName}");
                // The test is kept so that Stop, Pause and Resume act on it later.
                _test = testBase;
                // Sources are assigned and the gauge stop condition is turned off before
                // Configure, and Configure runs before Start.
                _test.ExecutionDataSources = ExecutingDataSource.Select(p => p.DataSource).ToArray();
                _test.UseGaugeStopCondition = false;

                _test.Configure(_device, stage: null);
                _test.Start();
                return true;
            }

            _logger.Error($"Cannot start as the {_gaugeDevice.DeviceName} @ {_gaugeDevice.Address} not connected.");
            throw new NoDeviceConnectedException();
        }

        /// <summary>
        /// Stops the running test.
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            // Returns true even when no test was started, since _test is null-checked.
            if (IsConnected && _device != null)
            {
                _test?.Stop();
                return true;
            }
            _logger.Debug(
             $"Couldn't stop the device as the {_gaugeDevice.DeviceName} @ {_gaugeDevice.Address} not connected.");
            return false;
        }

        /// <summary>
        /// Pauses the test.
        /// </summary>
        /// <returns></returns>
        public bool Pause()
        {
            if (IsConnected)
            {
                // Needs a test from an earlier Start(DfTestBase).
                _test.Pause();
                return true;
            }

            _logger.Debug("Start: No device is connected");
            throw new DeviceDisconnectedException();
        }

        /// <summary>
        /// Resumes the test
        /// </summary>
        /// <returns></returns>
        public bool Resume()
        {
            if (IsConnected)
            {
                // Needs a test from an earlier Start(DfTestBase).
                _test.Resume();
                return true;
            }

            _logger.Debug("Start: No device is connected");
            throw new DeviceDisconnectedException();
        }

        /// <summary>
        /// Returns true unless the gauge is connected, is not DF2, has a force measurement and the
        /// polarity read succeeds. In that case it returns true only when the device's polarity
        /// equals normalDirection; for example, IsNormalPolarity false with normalDirection false
        /// gives true.
        /// </summary>
        public bool IsInPositivePolarity(bool normalDirection)
        {
            var measurement = GetMeasurementInstance(_device) as IForceMeasurement;
            if (IsConnected && !_gaugeDevice.IsDf2)
            {
                if (measurement != null)
                {
                    try
                    {
                        return measurement.IsNormalPolarity == normalDirection;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error occured while checking the polarity against the test type");
                    }
                }
            }

            return true;
        }

        readonly DeviceScanner _deviceScanner = new ();
        public static int[] SupportedBaudrates => DeviceScanner.SupportedBaudrates;
        public static int[] SupportedDataBits => DeviceScanner.SupportedDataBits;

        public event DeviceScannedHandler DeviceScanned;

        /// <summary>
        /// Scans the available devices in the background and reports
        /// the found devices through the DeviceScanned event
        /// </summary>
        public void RefreshDevices(ECommunication type, bool scanDf2, bool scanDf3, bool scanTcm, params int[] connectionParams)
        {
            GaugeDevice[] devices = null;

            // Nothing awaits this task, so the method returns at once and callers learn the
            // results only through DeviceScanned, raised on a background thread once the scan
            // ends.
            var task = Task.Factory.StartNew(async () =>
            {
                devices = await _deviceScanner.ScanDevices(scanDf2, scanDf3, scanTcm, connectionParams);
                this.DeviceScanned?.Invoke(this, new DeviceScanEventArgs(type, devices));
            });
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Waits for the processing task only while connected and only when one exists. Dispose
        /// does not disconnect the device or release its access.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _logger.Trace("Disposing");
                    if (IsConnected && _processingTask != null)
                    {
                        _processingTask.Wait();
                        _processingTask.Dispose();
                        _processingTask = null;
                    }
                    _logger.Trace("Dispose Completed");
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
     
        private readonly IMeasuringEvents _measuringEventSink = null;
        private GaugeDevice _gaugeDevice = null;
        private Task _processingTask = null; //This informs the status of the task firing the reading events
        /// <summary>
        /// Non-null means a device is held. It is set in Connect and cleared in DisconnectDevice.
        /// </summary>
        ExtendedMeasuringDeviceBase _device;
        DfTestBase _test = null;
        /// <summary>
        /// Rebuilt on every connect and shared through ConnectedDataSources and
        /// PrimaryMeasuringSource.
        /// </summary>
        readonly List<AttachedDataSourceDescriptor> _attachedDataSources = null; 
        #endregion
    }
}
