using System.IO;
using EllaTix;

namespace Tests
{
    /// <summary>Points the SQLite provider at a new, empty database file and runs a schema script on it.</summary>
    static class TestDatabase
    {
        static int _Count;

        public static string Fresh(string script)
        {
            string path = Path.Combine(Path.GetTempPath(), string.Format("belvador-tests-{0}-{1}.sqlite", System.Diagnostics.Process.GetCurrentProcess().Id, ++_Count));
            if (File.Exists(path)) File.Delete(path);
            Database.DefaultProvider.ConnectionString = "Data Source=" + path;
            if (!string.IsNullOrEmpty(script)) Database.ExecuteNonQuery(script);
            return path;
        }
    }
}
