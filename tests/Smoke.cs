using System.Configuration;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace Tests
{
    public class Smoke
    {
        [Fact]
        public void ConfigIsRead()
        {
            Assert.Equal("SQLite", ConfigurationManager.AppSettings["DBProvider"]);
            EllaTix.Database.ExecuteNonQuery("create table if not exists T (A INTEGER, B datetime)");
        }
    }
}
