/*
 * Implements the transport contract over a USB HID device, which the Device.Net manager finds by
 * vendor and product id. Data moves as whole reports: a write sends the encoded bytes, and a read
 * returns one report's data whatever size was asked for. The synchronous members block on the
 * asynchronous ones. Flush does nothing and line-based reads throw, so callers written for serial
 * ports must not rely on them.
 */
using System;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Device.Net;
using Hid.Net.Windows;

namespace RALMEFEN.Communication
{
    public class HidCommunication : ICommunication
    {
        private static readonly DebugLogger Logger;
        private static readonly DebugTracer Tracer;

        private readonly IDevice _hidDevice;

        public Encoding CommunicationEncoding { get; set; }

        public IConnection Connection { get; }

        public int TimeOut { get; set; }

        public bool IsOpen => _hidDevice?.IsInitialized ?? false;

        public string NewLine { get; set; }

        /// <summary>
        /// Runs once per process before the first instance is built, registering the Windows HID
        /// factory so that DeviceManager.Current can return HID devices in the constructor.
        /// </summary>
        static HidCommunication()
        {
            Logger = new DebugLogger();
            Tracer = new DebugTracer();
            WindowsHidDeviceFactory.Register(Logger, Tracer);

        }

        public HidCommunication(IConnection connection)
        {
            this.Connection = connection;

            var manager = DeviceManager.Current;
            // The connection must be a HidConnection, or the casts throw InvalidCastException. Its
            // Connection string becomes the device id and its vendor and product ids select the
            // device; when no device is found, a CommunicationException is thrown.
            var deviceDefinition = new ConnectedDeviceDefinition(connection.Connection)
            {
                DeviceType = DeviceType.Hid,
                VendorId = ((HidConnection)connection).VendorId,
                ProductId = ((HidConnection)connection).ProductId,
            };

            this._hidDevice = manager.GetDevice(deviceDefinition);
            if (this._hidDevice == null)
            {
                throw new CommunicationException("Cannot find the device");
            }

            // With an empty NewLine, WriteLine sends the command unchanged until NewLine is set.
            // TimeOut stays at 0, which disables the read time limit.
            this.NewLine = string.Empty;
            this.CommunicationEncoding = Encoding.ASCII;
        }


        public void Close()
        {
            _hidDevice.Close();
        }

        public void Flush()
        {
        }

        public void Open()
        {
            // Blocking on OpenAsync means a failure arrives wrapped in an AggregateException
            // rather than as a bare CommunicationException.
            OpenAsync().Wait();
        }

        public async Task OpenAsync()
        {
            if (this._hidDevice != null)
            {
                await this._hidDevice.InitializeAsync();
            }
            else
            {
                throw new CommunicationException("Cannot connect the device");
            }
        }

        public string Read()
        {
            return this.ReadAsync().Result;
        }

        public byte[] Read(int numberOfBytes)
        {
            // Ignores both numberOfBytes and TimeOut and returns one report's data.
            return _hidDevice.ReadAsync().Result.Data;
        }

        public string ReadLine()
        {
            throw new NotSupportedException();
        }

        public string ReadExisting()
        {
            throw new NotSupportedException();
        }

        public async Task<string> ReadAsync()
        {
            var bytes = await ReadAsync(-1);
            var response = CommunicationEncoding.GetString(bytes);
            // The pattern \p{C} removes control, format, private-use, surrogate and unassigned
            // characters. For example, a report holding 1, CR, LF, NUL, NUL decodes to just 1.
            response = Regex.Replace(response, @"\p{C}+", string.Empty);
            return response;
        }

        public async Task<byte[]> ReadAsync(int numberOfBytes)
        {
            var readTask = _hidDevice.ReadAsync();
            // The report read races a delay of TimeOut milliseconds. When TimeOut is 0 or
            // negative, the condition short-circuits and the read waits without limit. A timeout
            // throws TimeoutException, unlike the CommunicationException thrown by the serial
            // transport.
            if (this.TimeOut > 0 && await Task.WhenAny(readTask, Task.Delay(this.TimeOut)) != readTask)
            {
                throw new TimeoutException("The device did not send a report in time");
            }

            var response = await readTask;
            return response.Data;
        }

        public void Write(string command)
        {
            this.WriteAsync(command).Wait();
        }

        public void Write(byte[] bytes)
        {
            this.WriteAsync(bytes).Wait();
        }

        public async Task WriteAsync(string command)
        {
            await WriteAsync(CommunicationEncoding.GetBytes(command));
        }

        public async Task WriteAsync(byte[] bytes)
        {
            await _hidDevice.WriteAsync(bytes);
        }

        public void WriteLine(string command)
        {
            // Appends NewLine before encoding with CommunicationEncoding, then blocks until the
            // write finishes.
            Write(command + this.NewLine);
        }

        public void Dispose()
        {
            _hidDevice.Dispose();
        }
    }
}
