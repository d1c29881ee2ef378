namespace Belvador
{
    public enum eReportScheduleType
    {
        NoRepeat = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3,
        EndOfMonth = 4
    }

    /// <summary>
    /// The last stage a report run reached; Success only after the mail was sent.
    /// </summary>
    public enum eReportScheduleResultType
    {
        Running = 0,
        StartRun = 1,
        DataQueried = 2,
        FileGenerated = 3,
        Success = 4
    }
}
