/*
 * Implements the transport contract over a serial port, turning strings into bytes with a
 * configurable encoding that defaults to ASCII. The constructor copies the serial settings from a
 * ComPortConnection into a SerialPort, and every read and write then goes straight to that port or
 * its BaseStream. Synchronous reads rely on the port's own timeouts. ReadAsync enforces TimeOut
 * through WithTimeOut and closes the port when the limit expires, so callers must Open again after
 * a timed-out asynchronous read. Flush and ReadAsync share the byte list under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using NLog;

namespace RALMEFEN.Communication
{
    public class ComCommunication : ICommunication
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly SerialPort _port;
        /// <summary>
        /// Holds the bytes of the latest ReadAsync and also serves as the lock object for Flush and
        /// ReadAsync, so Flush cannot clear it while a finished read is copying into it.
        /// </summary>
        private readonly List<byte> _readBuffer;

        public ComCommunication(IConnection connection, Encoding communicationEncoding)
        {
            Connection = connection;
            _readBuffer = new List<byte>();
            // TimeOut is copied into the port's read and write timeouts only here. A later change
            // to TimeOut therefore alters the ReadAsync limit but leaves Read, ReadLine, Write and
            // WriteLine on this 1000 ms value.
            TimeOut = 1000;
            CommunicationEncoding = communicationEncoding;
            // The connection is expected to be a ComPortConnection: its Connection string names
            // the port, and its baud rate, data bits, handshake, parity and stop bits configure
            // it.
            ComPortConnection comPortConnection = connection as ComPortConnection;
            _port = new SerialPort(connection.Connection)
            {
                BaudRate = comPortConnection.BaudRate,
                DataBits = comPortConnection.DataBits,
                Handshake = comPortConnection.Handshake,
                Parity = comPortConnection.Parity,
                StopBits = comPortConnection.StopBits,
                WriteTimeout = TimeOut,
                ReadTimeout = TimeOut
            };
        }

        public ComCommunication(IConnection connection)
                    : this(connection, Encoding.ASCII)
        {
        }

        public Encoding CommunicationEncoding { get; set; }

        public void Dispose()
        {
            // Going through Close means a failure to close surfaces as a CommunicationException.
            Close();
            _port?.Dispose();
        }

        public IConnection Connection { get; set; }

        public int TimeOut { get; set; }

        public bool IsOpen => _port.IsOpen;

        public string NewLine
        {
            get => _port.NewLine;
            set => _port.NewLine = value;
        }

        public void Close()
        {
            // Closing a port that is already closed is skipped, so Close can run more than once,
            // as happens when ReadAsync's timeout path is followed by Dispose.
            if (_port.IsOpen)
            {
                try
                {
                    _port.Close();
                }
                catch (System.IO.IOException e)
                {
                    var message = string.Format("The {0} failed to closed. Please see the InnerException for more details about the {1}.", _port.PortName, e.GetType());
                    throw new CommunicationException(message, e);
                }
            }
        }

        public void Flush()
        {
            lock (_readBuffer)
            {
                // Discards both the bytes kept from the last ReadAsync and anything the driver has
                // received but not yet read, so the next read sees only replies to commands sent
                // after this call. When the port is closed, only the local list is cleared.
                _readBuffer.Clear();
                if (_port != null && _port.IsOpen)
                {
                    _port.DiscardInBuffer();
                    _port.DiscardInBuffer();
                }
            }
        }

        public void Open()
        {
            if (!_port.IsOpen)
            {
                // Only access and I/O failures are wrapped in a CommunicationException that names
                // the port; other exceptions from Open propagate unchanged.
                try
                {
                    _port.Open();
                    // Right after opening, both driver buffers are emptied so that bytes left over
                    // from before the open are neither read nor sent.
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();
                }
                catch (UnauthorizedAccessException e)
                {
                    var message = string.Format("The {0} failed to open. Please check that another application doesn't all ready have the port open. Please see the InnerException for more details about the {1}.", _port.PortName, e.GetType());
                    throw new CommunicationException(message, e);
                }
                catch (System.IO.IOException e)
                {
                    var message = string.Format("The {0} failed to open. Please check that another application doesn't all ready have the port open. Please see the InnerException for more details about the {1}.", _port.PortName, e.GetType());
                    throw new CommunicationException(message, e);
                }
            }
        }

        public Task OpenAsync()
        {
            // Callers of this transport must use the synchronous Open, because this form always
            // throws.
            throw new NotImplementedException("ComCommunication does NOT support opening the COM port asynchronously. Please use Open().");
        }

        public string Read()
        {
            // Reads whatever has arrived, up to 4096 bytes, and decodes it with
            // CommunicationEncoding; bytes beyond 4096 stay in the driver for the next read.
            var bytes = Read(4096);
            return CommunicationEncoding.GetString(bytes);
        }

        public byte[] Read(int numberOfBytes)
        {
            var buffer = new byte[numberOfBytes];
            // BaseStream.Read blocks until at least one byte is available or the port's
            // ReadTimeout expires, and it may return fewer bytes than requested, so only the first
            // count bytes are copied out. For example, asking for 4096 bytes while 6 are waiting
            // returns a 6-byte array, and asking for 0 bytes returns an empty one.
            var count = _port.BaseStream.Read(buffer, 0, buffer.Length);
            var tempBytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                tempBytes[i] = buffer[i];
            }

            return tempBytes;
        }

        public string ReadLine()
        {
            // The port's NewLine, set through the NewLine property, ends the line and is not
            // included in the returned string.
            return _port.ReadLine();
        }

        public async Task<string> ReadAsync()
        {
            var bytes = await ReadAsync(4096);
            return CommunicationEncoding.GetString(bytes, 0, bytes.Length);
        }

        public virtual async Task<byte[]> ReadAsync(int numberOfBytes)
        {
            lock (_readBuffer)
            {
                // Clearing first ensures the returned array holds only this call's bytes and never
                // leftovers from an earlier read.
                _readBuffer.Clear();
            }

            try
            {
                var buffer = new byte[numberOfBytes];

                // On time-out the port is closed so the pending read cannot consume the next reply.
                var count =
                    await _port.BaseStream.ReadAsync(buffer, 0, buffer.Length).WithTimeOut(TimeOut).ConfigureAwait(false);
                // The received bytes are appended under the lock and a fresh array is returned, so
                // a later read that clears the list does not change what this caller got.
                lock (_readBuffer)
                {
                    for (var i = 0; i < count; i++)
                    {
                        _readBuffer.Add(buffer[i]);
                    }

                    return _readBuffer.ToArray();
                }
            }
            catch (OperationCanceledException e)
            {
                var message =
                    $"Attempt to read from {_port.PortName} timed out after {TimeOut} milliseconds. OperationCanceledException message: {e.Message}.";

                Log.Error(e, message);
                // After this, IsOpen is false, and the caller must call Open before the next read
                // or write.
                Close();
                throw new CommunicationException(message, e);
            }
        }

        public string ReadExisting()
        {
            // Returns the bytes already buffered, without waiting, decoded with the port's own
            // Encoding rather than CommunicationEncoding.
            return _port.ReadExisting();
        }

        public void Write(string command)
        {
            var bytes = CommunicationEncoding.GetBytes(command);
            Write(bytes);
        }

        public void Write(byte[] bytes)
        {
            _port.Write(bytes, 0, bytes.Length);
        }

        public async Task WriteAsync(string command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command), "The command to write to the network must not be null.");

            await WriteAsync(CommunicationEncoding.GetBytes(command));
        }

        public async Task WriteAsync(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes), "The byte array to write to the network must not be null.");

            await _port.BaseStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        public void WriteLine(string command)
        {
            // SerialPort.WriteLine appends the port's NewLine and encodes with the port's
            // Encoding, not CommunicationEncoding.
            _port.WriteLine(command);
        }

        public override string ToString()
        {
            // For an open port named COM3 this gives "COM3 - True".
            return _port != null ? $"{_port.PortName} - {_port.IsOpen}" : string.Empty;
        }
    }
}
