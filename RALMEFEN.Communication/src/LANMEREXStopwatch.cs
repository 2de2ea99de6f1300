/*
 * Measures elapsed wall-clock time from DateTime.UtcNow, using DateTime.MinValue in the start and
 * stop fields to mean unset. The fields encode three states: not started when both are unset,
 * running when only start is set, and stopped when both are set. Start, Stop and Reset move
 * between these states, and Elapsed reads them. GoToAddress uses this stopwatch to bound its
 * polling loop.
 */
using System;

namespace RALMEFEN.Communication
{
    public class LANMEREXStopwatch
    {
        public static LANMEREXStopwatch StartNew()
        {
            LANMEREXStopwatch sw = new LANMEREXStopwatch();
            sw.Start();
            return sw;
        }

        private DateTime _dtStart = DateTime.MinValue;
        private DateTime _dtStop = DateTime.MinValue;
        public LANMEREXStopwatch()
        {

        }

        public void Start()
        {
            // Start does nothing while the stopwatch is already running.
            if (_dtStart == DateTime.MinValue && _dtStop == DateTime.MinValue)
            {
                _dtStart = DateTime.UtcNow;
            }
            else if (_dtStart != DateTime.MinValue && _dtStop != DateTime.MinValue)
            {
                // Stopped: shift the start time back by the elapsed span and clear the stop time to resume.
                _dtStart = DateTime.UtcNow - (_dtStop - _dtStart);
                _dtStop = DateTime.MinValue;
            }
        }
        public void Restart()
        {
            Reset();
            Start();
        }
        public void Stop()
        {
            // Only the first stop time is recorded, so repeated Stop calls keep the earlier value.
            if (_dtStop == DateTime.MinValue) _dtStop = DateTime.UtcNow;
        }
        public void Reset()
        {
            _dtStart = _dtStop = DateTime.MinValue;
        }

        /// <summary>
        /// For example, starting at 10:00:00 and stopping at 10:00:05 gives 5 s. Calling Start
        /// again at 10:01:00 moves the start to 10:00:55, so Elapsed continues from 5 s.
        /// </summary>
        public TimeSpan Elapsed
        {
            get
            {
                TimeSpan ts;
                if (_dtStart != DateTime.MinValue)
                {
                    if (_dtStop == DateTime.MinValue)
                    {
                        ts = DateTime.UtcNow - _dtStart;
                    }
                    else
                    {
                        ts = _dtStop - _dtStart;
                    }
                }
                else
                {
                    ts = TimeSpan.Zero;
                }

                return ts;
            }
        }

        /// <summary>
        /// The cast truncates, so 1234.9 ms reads as 1234.
        /// </summary>
        public long ElapsedMilliseconds => (long)Elapsed.TotalMilliseconds;

        public long ElapsedTicks => Elapsed.Ticks;

        public bool IsRunning => _dtStart != DateTime.MinValue && _dtStop == DateTime.MinValue;
    }
}
