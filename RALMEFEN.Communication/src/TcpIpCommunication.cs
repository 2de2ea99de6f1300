/*
 * TCP client transport that talks to a host and port taken from a TcpIpConnection. Open or
 * OpenAsync connects a TcpClient with TimeOut applied to its send and receive time-outs and keeps
 * the client's NetworkStream, which every read and write method needs before it will run. Reads
 * either take one chunk of up to a requested size (Read, ReadAsync) or scan byte by byte to a line
 * feed (ReadLine), and the string variants encode or decode with CommunicationEncoding. Failures
 * are logged and rethrown as CommunicationException; a time-out in ReadAsync also closes the
 * connection, so the caller must open again before further use.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using NLog;

namespace RALMEFEN.Communication
{
    /// <summary>
    /// TCP transport; Close drops the client and a later Open or OpenAsync makes a new one.
    /// </summary>
    public class TcpIpCommunication : ICommunication
    {
        /// <summary>
        /// Host and port are copied once at construction, so assigning Connection later does not
        /// change where Open connects.
        /// </summary>
        private readonly string _host;
        private readonly int _port;
        /// <summary>
        /// Null after Close; Open and OpenAsync create a new client when needed.
        /// </summary>
        private TcpClient _client;
        /// <summary>
        /// Set only after a successful connect; before the first open it is null, which the read
        /// and write methods check for.
        /// </summary>
        private NetworkStream _stream;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public TcpIpCommunication(IConnection connection, Encoding communicationEncoding)
        {
            CommunicationEncoding = communicationEncoding;
            Connection = connection;
            // Five-second default, applied to the socket only when it is opened.
            TimeOut = 5000;
            // Used only by WriteLine; ReadLine always ends a line at a line feed and drops one
            // trailing carriage return, whatever NewLine holds.
            NewLine = "\r\n";
            // OpenAsync connects this instance if it is still present; Open always replaces it
            // with a new client.
            _client = new TcpClient();
            // Any connection that is not a TcpIpConnection throws InvalidCastException here.
            var tcpIpConnection = (TcpIpConnection) connection;
            _host = tcpIpConnection.HostName;
            _port = tcpIpConnection.Port;
        }

        public TcpIpCommunication(IConnection connection)
            : this(connection, Encoding.ASCII)
        {
        }

        public Encoding CommunicationEncoding { get; set; }

        /// <summary>
        /// Close sets the client to null, so the dispose here only acts when the client was never
        /// connected.
        /// </summary>
        public void Dispose()
        {
            _log.Debug($"Disposing TCP/IP connection : {_host}:{_port}");
            Close();
            _client?.Dispose();
        }

        public IConnection Connection { get; set; }

        public int TimeOut { get; set; }

        /// <summary>
        /// Reports false after Close, because the client is then null.
        /// </summary>
        public bool IsOpen => _client?.Connected ?? false;

        public string NewLine { get; set; }

        public void Close()
        {
            _log.Debug($"Closing TCP/IP connection : {_host}:{_port}");
            // Does nothing for a client that never connected; such a client is left for Dispose.
            if (_client != null && _client.Connected)
            {
                // Closes the stream at once with no linger, which also shuts the socket.
                _stream.Close(0);
                if (_client.Connected)
                {
                    _client.Close();
                }

                // Clearing the client makes IsOpen report false and makes OpenAsync create a new
                // TcpClient.
                _client = null;

                _log.Info($"Connection to {_host}:{_port} closed.");
            }
        }

        /// <summary>
        /// No local buffer is kept, so nothing is discarded; bytes already received stay on the
        /// socket for the next read.
        /// </summary>
        public void Flush()
        {
        }

        public void Open()
        {
            // An open connection keeps its stream and its time-outs, so a changed TimeOut only
            // takes effect on the next open.
            if (IsOpen)
            {
                _log.Debug($"Tried to open TCP/IP connection : {_host}:{_port} but it was already open");
                return;
            }

            _log.Debug($"Opening TCP/IP connection : {_host}:{_port}");
            // A fresh client each time, since a closed TcpClient cannot reconnect.
            _client = new TcpClient();
            try
            {
                // Set before connecting; ReceiveTimeout governs the blocking Read and ReadLine,
                // while ReadAsync uses WithTimeOut instead.
                _client.ReceiveTimeout = TimeOut;
                _client.SendTimeout = TimeOut;
                _client.Connect(_host, _port);
                _stream = _client.GetStream();
                _log.Debug("Opened successfully");
            }
            catch (SocketException e)
            {
                _log.Error(e, $"Attempt to connect to {_host}:{_port} failed. SocketException message: {e.Message}. Inner exception: {e.InnerException?.GetType()}. Inner exception message: {e.InnerException?.Message}");
                // The SocketException is not attached to the new exception; its details appear
                // only in the log.
                throw new CommunicationException($"Attempt to connect to {_host}:{_port} failed. Please see the log file for details.");
            }
        }

        public async Task OpenAsync()
        {
            // Unlike Open, an existing client is reused here rather than replaced.
            if (_client == null)
            {
                _log.Debug("_client is null and no longer available. Creating a new TcpClient object. This most likely means Close() was called before the application finished communicating.");
                _client = new TcpClient();
            }

            // An already connected client is left as it is and the method returns at once.
            if (!_client.Connected)
            {
                try
                {
                    _client.ReceiveTimeout = TimeOut;
                    _client.SendTimeout = TimeOut;

                    // A time-out throws OperationCanceledException, which the catch below handles by
                    // discarding the client.
                    var task = await _client.ConnectAsync(_host, _port).WithTimeOut(TimeOut).ConfigureAwait(false);

                    // WithTimeOut returns the connect task without awaiting it, so its failure is
                    // surfaced here.
                    if (task.IsFaulted)
                    {
                        throw task.Exception;
                    }

                    _stream = _client.GetStream();
                    _log.Info($"Connected to {_host}:{_port}");
                }
                catch (AggregateException ae)
                {
                    //This method throws aggregate exceptions. we would like to capture them
                    foreach (var e in ae.InnerExceptions)
                    {
                        string exceptionMessage =
                            $"Attempt to connect to {_host}:{_port} failed with a {e.GetType()} exception. Message: {e.Message}";
                        _log.Info(e, exceptionMessage);
                    }

                    throw new CommunicationException($"Attempt to connect to {_host}:{_port} failed. Please see the log file for details.");
                }
                catch (OperationCanceledException e)
                {
                    // The timed-out client is discarded so the next OpenAsync starts from a new
                    // TcpClient.
                    _client.Dispose();
                    _client = null;
                    _log.Info(e, $"Attempt to connect to {_host}:{_port} timed out after {TimeOut} milliseconds.");
                    throw new CommunicationException($"Attempt to connect to {_host}:{_port} failed. Please see the log file for details.", e);
                }
            }
        }

        /// <summary>
        /// Returns whatever arrives in one read, up to 4096 bytes, which may be only part of a
        /// reply.
        /// </summary>
        public string Read()
        {
            var bytes = Read(4096);
            return CommunicationEncoding.GetString(bytes);
        }

        /// <summary>
        /// numberOfBytes is the maximum, not a target; a read of a closed remote end returns an
        /// empty array.
        /// </summary>
        public byte[] Read(int numberOfBytes)
        {
            if (_stream == null)
            {
                var exceptionMessage = "The NetworkStream is null. Is TcpIpCommunication open?";
                _log.Error(exceptionMessage);
                throw new InvalidOperationException(exceptionMessage);
            }

            try
            {
                var buffer = new byte[numberOfBytes];
                // Blocks up to ReceiveTimeout; a time-out comes as an IOException and may return
                // fewer bytes than asked.
                var count = _stream.Read(buffer, 0, buffer.Length);
                // Trims the buffer to what was read: asking for 4096 and receiving 12 bytes gives
                // a 12-byte array.
                var tempBytes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    tempBytes[i] = buffer[i];
                }

                return tempBytes;
            }
            catch (IOException e)
            {
                var message =
                    $"Attempt to read from {_host}:{_port} timed out after {TimeOut} milliseconds. IOException message: {e.Message}.{(e.InnerException != null ? $" Inner {$"{nameof(e.InnerException)}"} message: {e.InnerException.Message}." : string.Empty)}";
                _log.Error(message, e);
                throw new CommunicationException(message, e);
            }
        }

        public string ReadExisting()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Example: received bytes "OK\r\n" give "OK"; the stream ends mid-line after "OK", giving
        /// "OK"; it ends before any byte, giving null.
        /// </summary>
        public string ReadLine()
        {
            if (_stream == null)
            {
                var exceptionMessage = "The NetworkStream is null. Is TcpIpCommunication open?";
                _log.Error(exceptionMessage);
                throw new CommunicationException(exceptionMessage);
            }

            try
            {
                // Reads one byte at a time so nothing past the line is consumed and the network
                // stream stays open.
                using (var line = new MemoryStream())
                {
                    int b;
                    while ((b = _stream.ReadByte()) != -1 && b != '\n')
                    {
                        line.WriteByte((byte) b);
                    }

                    // End of stream with nothing read is the only case that returns null; a
                    // partial line is returned as text.
                    if (b == -1 && line.Length == 0)
                    {
                        return null;
                    }

                    var text = CommunicationEncoding.GetString(line.ToArray());
                    // Only one trailing carriage return is removed, and only when it sits directly
                    // before the line feed.
                    return text.EndsWith("\r") ? text.Substring(0, text.Length - 1) : text;
                }
            }
            catch (OperationCanceledException e)
            {
                var message =
                    $"Attempt to read from {_host}:{_port} timed out after {TimeOut} milliseconds. OperationCanceledException message: {e.Message}.";

                _log.Error(e, message);
                throw new CommunicationException(message, e);
            }
            catch (Exception e)
            {
                var message = $"Error occured while attempting to read from {_host}:{_port}.";
                _log.Error(e, message);
                throw new CommunicationException(message, e);
            }
        }

        public async Task<string> ReadAsync()
        {
            var bytes = await ReadAsync(4096);
            return CommunicationEncoding.GetString(bytes);
        }

        /// <summary>
        /// A buffer of numberOfBytes is allocated on each call and trimmed to the count actually
        /// read.
        /// </summary>
        public async Task<byte[]> ReadAsync(int numberOfBytes)
        {
            if (_stream == null)
            {
                var exceptionMessage = "The NetworkStream is null. Is TcpIpCommunication open?";
                _log.Error(exceptionMessage);
                throw new CommunicationException(exceptionMessage);
            }

            try
            {
                var buffer = new byte[numberOfBytes];

                // On time-out the connection is closed so the pending read cannot consume the next reply.
                var count =
                    await _stream.ReadAsync(buffer, 0, buffer.Length).WithTimeOut(TimeOut).ConfigureAwait(false);
                // Same trimming as Read: the returned array is exactly as long as the bytes
                // received.
                var tempBytes = new byte[count];
                for (var i = 0; i < count; i++)
                {
                    tempBytes[i] = buffer[i];
                }

                return tempBytes;
            }
            catch (OperationCanceledException e)
            {
                var message =
                    $"Attempt to read from {_host}:{_port} timed out after {TimeOut} milliseconds. OperationCanceledException message: {e.Message}.";

                _log.Error(e, message);
                Close();
                throw new CommunicationException(message, e);
            }
        }

        public void Write(string command)
        {
            // The null check comes before the stream check, so a null command throws
            // ArgumentNullException even when closed.
            if (command == null)
                throw new ArgumentNullException(nameof(command), "The command to write to the network must not be null.");

            Write(CommunicationEncoding.GetBytes(command));
        }

        public void Write(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes), "The byte array to write to the network must not be null.");

            // Writing before Open, or after a failed connect, throws CommunicationException rather
            // than writing nothing.
            if (_stream == null)
            {
                var exceptionMessage = "The NetworkStream is null. Is TcpIpCommunication open?";
                _log.Error(exceptionMessage);
                throw new CommunicationException(exceptionMessage);
            }

            _stream?.Write(bytes, 0, bytes.Length);
        }

        public async Task WriteAsync(string command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command), "The command to write to the network must not be null.");

            // Encodes with CommunicationEncoding, then uses the same checks as the byte overload.
            await WriteAsync(CommunicationEncoding.GetBytes(command));
        }

        public async Task WriteAsync(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes), "The byte array to write to the network must not be null.");

            if (_stream == null)
            {
                var exceptionMessage = "The NetworkStream is null. Is TcpIpCommunication open?";
                _log.Error(exceptionMessage);
                throw new CommunicationException(exceptionMessage);
            }

            // No time-out wraps this call; only the socket's SendTimeout set at open applies.
            await _stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        /// <summary>
        /// With the default NewLine, "ABC" is sent as "ABC\r\n", encoded by CommunicationEncoding
        /// through Write.
        /// </summary>
        public void WriteLine(string command)
        {
            // An empty or null NewLine sends the command unterminated.
            if (!string.IsNullOrEmpty(NewLine))
            {
                command += NewLine;
            }

            Write(command);
        }
    }
}
