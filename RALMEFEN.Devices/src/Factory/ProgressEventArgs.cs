/*
 * Immutable progress report with a current value, a status message and a success flag. UpperBound
 * defaults to 100, and IsCompleted holds once Current reaches it: 100 of 100 or 120 of 100 both
 * count as completed.
 */
using System;

namespace RALMEFEN.Devices.Factory
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(float current, string statusMessage, bool isSuccess, float upperBound = 100f)
        {
            Current = current;
            Status = statusMessage;
            IsSuccess = isSuccess;
            UpperBound = upperBound;
        }
        public float Current { get; }
        public string Status { get; }
        public bool IsSuccess { get; }
        public float UpperBound { get; }
        public bool IsCompleted => Current >= UpperBound;
    }
}
