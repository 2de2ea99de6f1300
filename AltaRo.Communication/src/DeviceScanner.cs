using System;
using System.Linq;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;
using static MoreLinq.Extensions.ForEachExtension;

namespace AltaRo.Communication
{
    internal class DeviceScanner
    {
        #region Private Members
        private const int RETRY_COUNT_TO_READ_TCM_RESPONSE = 3;
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();   
        readonly Df3Scanner _df3Scanner = new RALMEFEN.Jallatix.Devices.Df3Scanner();
        readonly RALMEFEN.Jallatix.Devices.DF2.Df2Scanner _df2Scanner = new RALMEFEN.Jallatix.Devices.DF2.Df2Scanner() { DeepScanOnly = true };
        #endregion

        /// <summary>
        /// A new array is returned on each access, so callers cannot change the shared list.
        /// </summary>
        internal static int[] SupportedBaudrates => new[] { 4800, 9600, 19200, 28800, 38400, 57600, 115200 };
        internal static int[] SupportedDataBits => new[] { 6, 7, 8 };

        private static string ReadResponse(System.IO.Ports.SerialPort serialPort, string endOfResponse)
        {
            var responseBuilder = new System.Text.StringBuilder();

            // Append the response line by line instead of reading the response directly
            // The reason being, there is a rogue data from TCM which has null character at the end
            // due to which exact match or regex to identify limit doesnt work.
            string response = string.Empty;
            // The counter resets after every successful line, so reading gives up only after 3
            // consecutive failures. Each failure waits 25 ms.
            int retryCount = RETRY_COUNT_TO_READ_TCM_RESPONSE;
            do
            {
                try
                {
                    response = serialPort.ReadLine();
                    // Trailing NUL characters are stripped so endOfResponse matching sees clean
                    // text.
                    responseBuilder.AppendLine(response.TrimEnd('\0'));
                    retryCount = RETRY_COUNT_TO_READ_TCM_RESPONSE;
                }
                catch (Exception ex)
                {
                    retryCount--;
                    _logger.Info(ex, $"Exception thrown while reading response for TCM identification");
                    System.Threading.Thread.Sleep(25); // To give transmittion time by the Tcm
                }
            }
            while (!response.Contains(endOfResponse) && retryCount > 0);

            return responseBuilder.ToString();
        }

        void IDeviceToGaugeDevice(System.Collections.Concurrent.ConcurrentBag<GaugeDevice> gaugeDevices, System.Collections.Generic.IEnumerable<RALMEFEN.Devices.IDevice> devices, DataSourceDescriptor datasource)
        {
            if (devices != null)
            {
                foreach (var device in devices)
                {
                    if (device is RALMEFEN.Devices.ICommunicationInfo cd)
                    {
                        // Only devices that expose communication info are wrapped; all others are
                        // dropped silently.
                        var gaugeDevice = new SerialPortGaugeDevice(cd.Communication.Connection.Connection, device.Name)
                        {
                            Device = device as RALMEFEN.Jallatix.Devices.ExtendedMeasuringDeviceBase,
                            DataSource = datasource
                        };

                        gaugeDevices.Add(gaugeDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Used to scan the devices using the serial port
        /// </summary>
        /// <returns>Array of Gauge Device, if no device is avilable the function returns an empty array</returns>
        public async System.Threading.Tasks.Task<GaugeDevice[]> ScanDevices(bool scanDf2, bool scanDf3, bool scanTcm, params int[] baudarates)
        {
            // TCM devices are scanned first, then DF3, then DF2. Each scan awaits the one before
            // it.
            System.Collections.Concurrent.ConcurrentBag<GaugeDevice> deviceBag = new System.Collections.Concurrent.ConcurrentBag<GaugeDevice>();
            _logger.Info("Initiating Device Scanning....");

            if (scanTcm)
            {
               await ScanTcmDevices(deviceBag);
            }

            if(scanDf3)
            {
                var df3Devices =  await _df3Scanner.ScanDevicesAsync();
                IDeviceToGaugeDevice(deviceBag, df3Devices, datasource: DataSourceDescriptor.PrimaryLoad);
            }

            if (scanDf2)
            {
                _df2Scanner.Baudrates = baudarates;
                var df2Devices = await _df2Scanner.ScanDevicesAsync();
                IDeviceToGaugeDevice(deviceBag, df2Devices, datasource:DataSourceDescriptor.PrimaryLoad);
            }

            // Primary load devices are listed first
            var primaryLoadDevices = deviceBag.Where(p => p.DataSource.IsPrimaryLoad).ToArray();
            var devices = new System.Collections.Generic.List<GaugeDevice>();
            if (primaryLoadDevices.Any())
            {
                devices.AddRange(primaryLoadDevices);
            }
                
            // Enumerate the list and add the remaining devices to the device list
            foreach (var device in deviceBag.ToArray())
            {
                // Deduplication is by DeviceName, and the first entry wins. Because primary-load
                // devices are added first, they take precedence over same-named extensions.
                if(devices.FirstOrDefault(p=>p.DeviceName == device.DeviceName) == null)
                {
                    devices.Add(device);
                }
            }

            return devices.ToArray();
        }

        private string ExtractTcmPortName(WebApi.DeviceInfo deviceInfo)
        {
            //Return the port name from the below string
            //::\\\?\STCDEVICE_BUS_ENUMERATOR\DeviceManager\RALMEFENEnumerator01\{COM13}
               return System.Text.RegularExpressions.Regex.Match(deviceInfo.Name, @"{(.+?)}").Value?.Trim('{','}');
        }

        private async System.Threading.Tasks.Task<bool> ScanTcmDevices(System.Collections.Concurrent.ConcurrentBag<GaugeDevice> deviceBag)
        {
            bool success = false;
            _logger.Info("Scanning the TCM devices through CYRIVIK Device Agent");

            // Identify the devices using the CYRIVIK agent
            var tcmReponse = WebApi.ApiRequest.GetHttpResponse<WebApi.Query, WebApi.QueryResponse>(new WebApi.Query(), WebApi.ApiRequest.EApiRequest.Get);

            // A null response means the agent is unreachable and triggers the legacy serial scan.
            // An empty device list is still counted as a success.
            if (tcmReponse?.Devices != null)
            {

                _logger.Debug($"Found {tcmReponse.Devices.Count()} devices from CYRIVIK Device Agent");
                if (tcmReponse.Devices.Any())
                {
                    var gaugeDevices = tcmReponse.Devices.Select(tcmDeviceInfo => new SerialPortGaugeDevice(portName: ExtractTcmPortName(tcmDeviceInfo), deviceName: tcmDeviceInfo.Name)
                    { DeviceInfo = tcmDeviceInfo, DataSource = DataSourceDescriptor.PrimaryExtension }).ToArray();

                    if (gaugeDevices.Any())
                    {
                        // While identifiying the device the CYRIVIK communicates to the device to identify the 
                        // information like supportedunits.., range etc
                        gaugeDevices.ForEach(p=>p.UpdateDevice());
                        gaugeDevices.ForEach(deviceBag.Add);
                    }
                }

                success = true;
             }
             else if (tcmReponse == null)
             {
                // MSE is either offline or not installed
                _logger.Error("CYRIVIK device agent is either offline or not installed.");

                // Fallback to legacy way of identifying the device
                var devices =  await new RALMEFEN.Jallatix.Devices.TCMScanner().ScanDevicesAsync();
                IDeviceToGaugeDevice(deviceBag, devices, datasource:DataSourceDescriptor.PrimaryExtension);
             }
            else
             {
                _logger.Debug($"No devices found through CYRIVIK device agent.");
             }

             return success;
        }

      
    }
}
