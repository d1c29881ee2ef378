using System.Collections.Generic;
using System.Data;

namespace Belvador
{
    /// <summary>
    /// A report plug-in: turns the data set a report's SQL returned into the files that are mailed.
    /// ScheduledReportEngine finds the class named in Report.ReportBuilder ("file.dll|ClassName").
    /// </summary>
    public interface IReportProcessor
    {
        List<TempFile> Process(ReportSchedule report, DataSet ds);
    }
}
