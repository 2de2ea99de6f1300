/*
 * Drives a GPIB controller adapter over any ICommunication by writing text commands that begin
 * with ++ and reading back its replies. Selecting an instrument, probing for one and configuring
 * the adapter follow one pattern: write a setting, flush stale input, query the setting and
 * compare the read-back, then retry or poll until it matches. The confirmed address is kept in a
 * static field, so every instance shares it. GoToAddress opens the transport itself, but
 * SetDefaults, SetAutoReadback and ReadFromGpib assume it is already open.
 */
using System;
using NLog;

namespace RALMEFEN.Communication
{
    public class CommGPIB
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A value of -1 disables the clearing step in GoToAddress; any other value is an address
        /// that GoToAddress selects and sends ++clr to before switching.
        /// </summary>
        private int _firstEmptyAddress = -1;
        private ICommunication _comm;

        /// <summary>
        /// The range 0 to 30 covers the GPIB primary addresses, and IsDevicePresent, Address and
        /// GoToAddress all reject values outside it with ArgumentException.
        /// </summary>
        private const int MinAddress = 0;
        private const int MaxAddress = 30;

        /// <summary>
        /// Because this field is static, the address confirmed through one instance is what every
        /// instance's Address getter reports. It is written only after a read-back matches the
        /// requested address.
        /// </summary>
        private static int _currentAddress;

        public CommGPIB(ICommunication comm)
        {
            Comm = comm;
        }

        public int FirstEmptyAddress
        {
            get => _firstEmptyAddress;
            set => _firstEmptyAddress = value;
        }

        public bool IsDevicePresent(int address)
        {
            bool isPresent = false;
            if (address < MinAddress || address > MaxAddress)
            {
                throw new ArgumentException(
                    string.Format("Address must be from {0}-{1}", MinAddress, MaxAddress));
            }

            // The transport timeout is lowered to 250 ms for the ++spoll exchange and restored in
            // finally, even when the write or read throws. An empty reply means the device is not
            // present, while an exception from Read propagates to the caller.
            int oldTimeout = Comm.TimeOut;
            try
            {
                Comm.TimeOut = 250;
                Comm.WriteLine(string.Format("++spoll {0}", address));
                if (Comm.Read().Length > 0)
                {
                    isPresent = true;
                }
            }
            finally
            {
                Comm.TimeOut = oldTimeout;
            }

            return isPresent;

        }


        public int Address
        {
            get => _currentAddress;
            set
            {
                // Setting the address delegates to GoToAddress, which throws
                // InvalidOperationException if the adapter never confirms it, so the getter
                // changes only after confirmation.
                if (value > MaxAddress || value < 0)
                {
                    throw new ArgumentException("Address must be the range from 0 to 30");
                }

                GoToAddress(value);
            }
        }

        public ICommunication Comm
        {
            get => _comm;
            private set => _comm = value;
        }

        public bool GoToAddress(int address)
        {
            _logger.Trace($"Request to GoToAddress {address}");
            bool isDone = false;
            if (address > MaxAddress || address < 0)
            {
                throw new ArgumentException("Address must be the range from 0 to 30");
            }

            try
            {
                // The transport is opened here if needed, which makes this the only method in the
                // class that works on a closed connection.
                if (!_comm.IsOpen)
                {
                    _comm.Open();
                }

                _logger.Trace($"Proccessing GoToAddress {address}");
                if (this.FirstEmptyAddress != -1)
                {
                    _logger.Trace("Going to first empty address for clearning purposes...");
                    _comm.WriteLine("++addr " + FirstEmptyAddress.ToString());
                    _comm.WriteLine("++clr");
                }

                var queryRadix = -1;
                // Stale input is discarded first, so the loop below parses only replies to the
                // address query.
                _comm.Flush();
                _comm.WriteLine("++addr " + address.ToString());
                _comm.WriteLine("++addr");
                // The loop polls for up to 30 seconds, and each Read waits as long as the
                // transport's own timeout allows. Because int.TryParse accepts surrounding
                // whitespace, a reply of 5 followed by CR LF parses to 5 and ends the loop when 5
                // was requested; a reply of 12 is logged and the loop reads again.
                var stopwatch = LANMEREXStopwatch.StartNew();
                do
                {
                    var readback = _comm.Read();
                    if (int.TryParse(readback, out queryRadix))
                    {
                        if (queryRadix == address)
                        {
                            _logger.Trace("Changed successfully to address" + address.ToString());
                            _currentAddress = queryRadix;
                            isDone = true;
                        }
                        else
                        {
                            _logger.Trace(String.Format("Wrong address We are at {0} and want to be at {1}", queryRadix, address));
                        }
                    }
                    else
                    {
                        _logger.Trace("Unable to parse response");
                    }

                } while (!isDone && stopwatch.Elapsed < TimeSpan.FromSeconds(30));

                _logger.Trace(String.Format("ChangeToAddress: {0}, Reply: {1}", address, _currentAddress));
            }
            catch (Exception)
            {
            }
            finally
            {
                // The clear commands and the flush run whether or not the address was confirmed.
                // Any exception from the attempt has already been dropped by the empty catch, so a
                // failed Open or Read surfaces only as the InvalidOperationException below.
                _comm.WriteLine("++clr");
                _comm.WriteLine("++clr");
                _comm.Flush();
            }

            if (!isDone)
            {
                throw new InvalidOperationException(
                    "Unable to change to address " + address.ToString());
            }

            // Reaching this line means the address was confirmed, so the method either returns
            // true or throws; it never returns false.
            return isDone;
        }

        public string ReadFromGpib()
        {
            // Asks the adapter to read from the selected instrument until EOI and returns the
            // reply with surrounding whitespace trimmed.
            _comm.WriteLine("++read eoi");
            return _comm.Read().Trim();
        }

        public bool SetDefaults(bool autoReadOn)
        {
            bool commSet = false;
            // Four settings are applied in order: eoi, auto, mode and read_tmo_ms, after a single
            // ++ifc. Each setting gets up to three write, flush and query attempts, and a stage
            // runs only if the previous one was confirmed, so the result is false as soon as any
            // stage fails three times.
            Comm.WriteLine("++ifc");

            for (int counter = 0; counter < 3; counter++)
            {
                Comm.WriteLine("++eoi 1");
                // Flushing between the setting and the query drops earlier output, so that Read
                // compares the query's reply.
                Comm.Flush();
                Comm.WriteLine("++eoi");
                if (Comm.Read().Trim() == "1")
                {
                    commSet = true;
                    break;
                }
            }

            if (commSet)
            {
                // The flag is reset at the start of each stage, so it reflects only that stage's
                // confirmation.
                commSet = false;
                if (autoReadOn)
                {
                    for (int counter = 0; counter < 3; counter++)
                    {
                        Comm.WriteLine("++auto 1");
                        Comm.Flush();
                        Comm.WriteLine("++auto");
                        if (Comm.Read().Trim() == "1")
                        {
                            commSet = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int counter = 0; counter < 3; counter++)
                    {
                        Comm.WriteLine("++auto 0");
                        Comm.Flush();
                        Comm.WriteLine("++auto");
                        if (Comm.Read().Trim() == "0")
                        {
                            commSet = true;
                            break;
                        }
                    }
                }
            }

            if (commSet)
            {
                commSet = false;
                for (int counter = 0; counter < 3; counter++)
                {
                    Comm.WriteLine("++mode 1");
                    Comm.Flush();
                    Comm.WriteLine("++mode");
                    if (Comm.Read().Trim() == "1")
                    {
                        commSet = true;
                        break;
                    }
                }
            }

            if (commSet)
            {
                commSet = false;

                for (int counter = 0; counter < 3; counter++)
                {
                    Comm.WriteLine("++read_tmo_ms 100");
                    Comm.Flush();
                    Comm.WriteLine("++read_tmo_ms");
                    if (Comm.Read().Trim() == "100")
                    {
                        commSet = true;
                        break;
                    }
                }
            }

            return commSet;
        }

        /// <summary>
        /// Repeats the auto stage of SetDefaults on its own: up to three attempts to set auto to 1
        /// or 0 and read it back, returning false if none matches.
        /// </summary>
        public bool SetAutoReadback(bool autoReadback)
        {
            bool setCompleted = false;
            if (autoReadback)
            {
                for (int counter = 0; counter < 3; counter++)
                {
                    Comm.WriteLine("++auto 1");
                    Comm.Flush();
                    Comm.WriteLine("++auto");
                    if (Comm.Read().Trim() == "1")
                    {
                        setCompleted = true;
                        break;
                    }
                }
            }
            else
            {
                for (int counter = 0; counter < 3; counter++)
                {
                    Comm.WriteLine("++auto 0");
                    Comm.Flush();
                    Comm.WriteLine("++auto");
                    if (Comm.Read().Trim() == "0")
                    {
                        setCompleted = true;
                        break;
                    }
                }
            }
            return setCompleted;
        }
    }
}
