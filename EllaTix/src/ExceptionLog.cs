/*
 * Records an exception as an object whose properties map to database columns. The constructor
 * copies the exception's date, source, message, stack trace and inner-exception text. Save writes
 * the record through the base class, or writes its ToString text to RIEventLog when no connection
 * string is configured or the database write throws. Log builds and saves an entry in one call,
 * and Load fetches a stored entry by its key.
 */
using System;
using System.Configuration;
 
namespace EllaTix
{
    /// <summary>
    /// DBClass names the table and each DBProp names a column, with MaxLength bounds of 200, 2000,
    /// 2000 and 8000 characters on the text columns.
    /// </summary>
    [DBClass("ExceptionLog")]
    public class ExceptionLog : BaseDBObject
    {
        [DBProp("ExceptionLogID", IsPrimaryKey=true)]
        public long ExceptionLogID
        {
            get { return _ExceptionLogID; }
            set { _ExceptionLogID = value; }
        }
        /// <summary>
        /// Holds long.MinValue rather than zero until a key is assigned.
        /// </summary>
        private long _ExceptionLogID = long.MinValue;

        [DBProp("Source",MaxLength=200)]
        public string Source
        {
            get { return _Source; }
            set { _Source = value; }
        }
        private string _Source = string.Empty;

        [DBProp("Message", MaxLength = 2000)]
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }
        private string _Message = string.Empty;

        [DBProp("StackTrace", MaxLength = 2000)]
        public string StackTrace
        {
            get { return _StackTrace; }
            set { _StackTrace = value; }
        }
        private string _StackTrace = string.Empty;

        [DBProp("InnerException", MaxLength = 8000)]
        public string InnerException
        {
            get { return _InnerException; }
            set { _InnerException = value; }
        }
        private string _InnerException = string.Empty;

        [DBProp("ExceptionDate")]
        public DateTime ExceptionDate
        {
            get { return _ExceptionDate; }
            set { _ExceptionDate = value; }
        }
        private DateTime _ExceptionDate = DateTime.MinValue;

        private Exception _OriginalException = null;

        public ExceptionLog() : this(null) { }

        public ExceptionLog(Exception ex)
            : base()
        {
            // A null exception, as passed by the parameterless constructor, leaves every field at
            // its default of empty strings and DateTime.MinValue.
            if (ex != null)
            {
                // Local time, not UTC.
                ExceptionDate = DateTime.Now;
                Source = ex.Source;
                Message = ex.Message;
                // The values are copied as given, so fields can hold null despite their
                // empty-string defaults, for example StackTrace of an exception that was never
                // thrown.
                StackTrace = ex.StackTrace;

                if (ex.InnerException != null)
                {
                    // ToString keeps the inner exception's type, message, stack trace and any
                    // further nested exceptions in one text.
                    InnerException =  ex.InnerException.ToString();
                }
            }
        }

        public static ExceptionLog Log(Exception ex)
        {
            ExceptionLog element = new ExceptionLog(ex);
            element.Save();
            return element;
        }

        public static ExceptionLog Load(long ID)
        {
            return BaseDBObject.Load<ExceptionLog>(ID);
        }

        public override string ToString()
        {
            if (_OriginalException != null)
            return _OriginalException.ToString();

            // This text is what reaches the event log, with one labelled field per CRLF-separated
            // line.
            return string.Format("Date: {0}\r\nSource: {1}\r\nMessage: {2}\r\nStackTrace: {3}\r\nInnerException: {4}",
                 _ExceptionDate, 
                 _Source,
                _Message,
                _StackTrace,
                _InnerException);
        }

        public override void Save()
        {
            //Attempt to Save to Database, but on failure, attempt to write to EventLog.
            try
            {
                try
                {
                    // With no connection strings configured, the database is skipped and the entry
                    // goes straight to the event log.
                    if (ConfigurationManager.ConnectionStrings.Count>0)
                    {
                        base.Save();
                    }
                    else
                    {
                        RIEventLog.WriteEntry(ToString());
                    }
                }
                catch
                {
                    //This is a backup, if we fail here, there's really nothing to be done to a point
                    RIEventLog.WriteEntry(ToString());
                }
            }
            catch (Exception e)
            {
                // Reached when the fallback event-log write itself throws, so callers see a single
                // exception type for a total logging failure.
                throw new UnableToLogExeption(e);
            }
        }
    }
}
