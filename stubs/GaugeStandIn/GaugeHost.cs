// Stand-in for a gauge (DF2, DF3) or a TCM test stand, the hardware the program's drivers talk
// to. It serves the drivers' text lines on a TCP port of 127.0.0.1 and answers each line with one
// line, from its own state: the load put on it, the zero, the peaks since the last zero, the
// polarity it is set to, the reading filter it was given (an average over the last readings), and
// for a stand the crosshead position, which moves at the set speed while it jogs (only after
// ACTIVATE).
// A command it does not know, or may not run, is answered "ERR <reason>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GaugeStandIn
{
    public class GaugeHost : IDisposable
    {
        private readonly object _sync = new object();
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private double _load;
        private double _zero;
        private double _position;
        private double _speed;
        private int _jog;
        private DateTime _jogSince;
        private int _average = 1;
        private readonly Queue<double> _readings = new Queue<double>();

        public GaugeHost(string family, string model, string unit)
        {
            Family = family;
            Model = model;
            Unit = unit;
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string Family { get; }
        public string Model { get; }
        public string Unit { get; }
        public string SerialNumber { get; set; } = "0001";
        public string Firmware { get; set; } = "1.0";
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public bool IsStand => Family == "TCM";
        public bool Activated { get; private set; }
        public double TensionPeak { get; private set; }
        public double CompressionPeak { get; private set; }

        /// <summary>
        /// The polarity set on the gauge, which POL? answers: normal (1), in which the program runs
        /// its compression tests, or reversed (0), in which it runs its tension tests.
        /// </summary>
        public bool NormalPolarity { get; set; }

        /// <summary>
        /// Load on the gauge, as it would read without zero; the peaks follow it.
        /// </summary>
        public double Load
        {
            get { lock (_sync) return _load; }
            set
            {
                lock (_sync)
                {
                    _load = value;
                    TensionPeak = Math.Max(TensionPeak, value - _zero);
                    CompressionPeak = Math.Min(CompressionPeak, value - _zero);
                }
            }
        }

        /// <summary>
        /// Crosshead position in mm.
        /// </summary>
        public double Position
        {
            get
            {
                lock (_sync)
                {
                    var now = DateTime.UtcNow;
                    _position += _jog * _speed / 60000.0 * (now - _jogSince).TotalMilliseconds;
                    _jogSince = now;
                    return _position;
                }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length > 0)
                            writer.WriteLine(Answer(line.Trim()));
                    }
                }
                catch (IOException)
                {
                    // The driver closed the connection.
                }
            }
        }

        private static string Text(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        public string Answer(string command)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            lock (_sync)
            {
                switch (words[0].ToUpperInvariant())
                {
                    case "ID?":
                        return $"{Family},{Model},{SerialNumber},{Firmware},{Unit}";
                    case "READ?":
                        var load = Filtered(_load - _zero);
                        return IsStand ? $"{Text(Position)},{Text(load)}" : Text(load);
                    case "ZERO":
                        if (IsStand)
                            _position = 0;
                        _zero = _load;
                        _readings.Clear();
                        TensionPeak = CompressionPeak = 0;
                        return "OK";
                    case "PEAK?" when words.Length == 2 && (words[1] == "T" || words[1] == "C"):
                        var peak = Text(words[1] == "T" ? TensionPeak : CompressionPeak);
                        return IsStand ? $"{peak},{Text(Position)}" : peak;
                    case "POL?":
                        return NormalPolarity ? "1" : "0";
                    case "FILTER" when words.Length == 3 && (words[1] == "0" || words[1] == "1") && int.TryParse(words[2], out var length) && length >= 0:
                        // Option 1 averages the last readings, as many as the length; 0 none.
                        _average = words[1] == "1" ? Math.Max(1, length) : 1;
                        _readings.Clear();
                        return "OK";
                    case "ACTIVATE" when IsStand:
                        Activated = true;
                        return "OK";
                    case "SPEED" when IsStand && words.Length == 2:
                        _speed = double.Parse(words[1], CultureInfo.InvariantCulture);
                        return "OK";
                    case "JOG" when IsStand && words.Length == 2:
                        if (!Activated)
                            return "ERR not activated";
                        _ = Position;
                        _jog = words[1] == "UP" ? 1 : -1;
                        return "OK";
                    case "STOP" when IsStand:
                        _position = Position;
                        _jog = 0;
                        return "OK";
                    case "HOME" when IsStand:
                        if (!Activated)
                            return "ERR not activated";
                        _jog = 0;
                        _position = 0;
                        return "OK";
                    default:
                        return $"ERR unknown command {command}";
                }
            }
        }

        /// <summary>
        /// The reading through the filter: the mean of the last readings it keeps.
        /// </summary>
        private double Filtered(double reading)
        {
            _readings.Enqueue(reading);
            while (_readings.Count > _average)
                _readings.Dequeue();
            return _readings.Average();
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
