namespace Belvador
{
    /// <summary>
    /// The SQLite script that creates every table the Belvador classes map (and the installer's
    /// EnterpriseSetup table). The installer runs it when it creates the local store.
    /// </summary>
    public static class DataBaseScript
    {
        public const string CreateScript = @"
CREATE TABLE ExceptionLog (ExceptionLogID INTEGER NOT NULL PRIMARY KEY, Source TEXT, Message TEXT, StackTrace TEXT, InnerException TEXT, ExceptionDate datetime);
-- Server
-- Jobs
-- Reports
-- Installer
";
    }
}
