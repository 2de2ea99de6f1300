namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Holds the status of a result after dependency checks and calculation.
    /// </summary>
    public class ResultStatus : IResultStatus
    {
        private ResultErrorsCollection _errors = new ResultErrorsCollection();
        /// <summary>
        /// Volatile, so a cancel from another thread is seen by the thread running the calculation.
        /// </summary>
        private volatile EResultStatus _code = EResultStatus.InProgress;

        /// <summary>
        /// Collection of errors for the result.
        /// </summary>
        public ResultErrorsCollection Errors { get { return _errors; } }

        /// <summary>
        /// Status of result.
        /// </summary>
        public EResultStatus Code { get { return _code; } internal set { _code = value; } }

        /// <summary>
        /// Cancel result calculation
        /// </summary>
        public bool Cancel()
        {
            // Only an in-progress result can be cancelled; a completed, failed or already
            // cancelled result gives false.
            if (_code == EResultStatus.InProgress)
            {
                _code = EResultStatus.Cancelled;
                return true;
            }

            return false;
        }
    }
}
