namespace JallatixCommon.Enums
{
    /// <summary>
    /// Column names of the database tables (FTConstants holds their SQL); a member's name is the
    /// column's name.
    /// </summary>
    public static class DbColumn
    {
        public enum TestInfo
        {
            TestID,
            TestName,
            CreatedDate,
            LastUsedDate,
            Direction,
            Description,
            Icon,
            TestRecordID
        }

        public enum TestType
        {
            Type,
            Quantity
        }

        public enum TestRecord
        {
            SequenceNo
        }

        public enum PretestQuestions
        {
            PretestQuestionID
        }

        public enum SelectedResults
        {
            ID,
            GUID,
            Dependency
        }
    }
}
