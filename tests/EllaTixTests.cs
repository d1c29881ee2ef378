/*
 * Exercises the EllaTix data layer: choosing the provider from settings and overriding it for one
 * call, raw SQL with parameters, attribute-mapped objects saved, loaded, updated and deleted on
 * SQLite and MySQL, attribute-declared database methods, exception logging, mail through the SMTP
 * settings, string encryption and a date conversion. TestParent, TestChild and CountChildren are
 * the mapped fixtures the tests share. CreateTables rebuilds their tables from the mapping
 * attributes, so any change to those attributes changes the schema every test runs against.
 * Parallel test runs are switched off for the assembly because the tests share one database and
 * one default provider.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using EllaTix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Mapped to the TestParent table with a long key. The field initializers are what a field left
    /// unset reads back as: the round-trip test expects int.MinValue, decimal.MinValue and
    /// DateTime.MinValue for Count, Amount and Created on a row that never set them.
    /// </summary>
    [DBClass("TestParent")]
    public class TestParent : BaseDBObject
    {
        /// <summary>
        /// Stays long.MinValue until Save fills in the generated key, which the round-trip test
        /// checks before using the key.
        /// </summary>
        [DBProp("ParentID", IsPrimaryKey = true)]
        public long ParentID { get { return _ParentID; } set { _ParentID = value; } }
        private long _ParentID = long.MinValue;

        /// <summary>
        /// Longer values are cut on save: a twelve-letter name is loaded back as its first ten
        /// letters.
        /// </summary>
        [DBProp("Name", MaxLength = 10)]
        public string Name { get { return _Name; } set { _Name = value; } }
        private string _Name = string.Empty;

        [DBProp("Count")]
        public int Count { get { return _Count; } set { _Count = value; } }
        private int _Count = int.MinValue;

        /// <summary>
        /// A uint above int.MaxValue must survive the round trip; the test stores four billion.
        /// </summary>
        [DBProp("Mask")]
        public uint Mask { get { return _Mask; } set { _Mask = value; } }
        private uint _Mask;

        [DBProp("Amount")]
        public decimal Amount { get { return _Amount; } set { _Amount = value; } }
        private decimal _Amount = decimal.MinValue;

        [DBProp("Active")]
        public bool Active { get { return _Active; } set { _Active = value; } }
        private bool _Active;

        [DBProp("Created")]
        public DateTime Created { get { return _Created; } set { _Created = value; } }
        private DateTime _Created = DateTime.MinValue;

        /// <summary>
        /// Loads every row of the table through the generic base-class loader.
        /// </summary>
        public static List<TestParent> All() { return LoadAll<TestParent>(); }
    }

    /// <summary>
    /// Keyed by a Guid, with two foreign keys to the same parent table, so the mapping must accept
    /// more than one reference to one table.
    /// </summary>
    [DBClass("TestChild")]
    public class TestChild : BaseDBObject
    {
        /// <summary>
        /// Guid.Empty until Save; two saved children must not compare equal.
        /// </summary>
        [DBProp("ChildID", IsGuidPrimaryKey = true)]
        public Guid ChildID { get { return _ChildID; } set { _ChildID = value; } }
        private Guid _ChildID = Guid.Empty;

        [DBProp("ParentID")]
        [DBForeignKey("TestParent", "ParentID")]
        public long ParentID { get { return _ParentID; } set { _ParentID = value; } }
        private long _ParentID = long.MinValue;

        [DBProp("OtherParentID")]
        [DBForeignKey("TestParent", "ParentID")]
        public long OtherParentID { get { return _OtherParentID; } set { _OtherParentID = value; } }
        private long _OtherParentID = long.MinValue;

        /// <summary>
        /// Unlike Name's limit of 10, this limit is int.MaxValue, so the note is not cut.
        /// </summary>
        [DBProp("Note", MaxLength = int.MaxValue)]
        public string Note { get { return _Note; } set { _Note = value; } }
        private string _Note = string.Empty;

        /// <summary>
        /// Filters on the ParentID column only; OtherParentID plays no part.
        /// </summary>
        public static List<TestChild> ByParent(long id) { return LoadByForeignKey<TestChild>("ParentID", id); }
    }

    /// <summary>
    /// One SQL body per DBMS, each with its own parameter prefix (@ for SQLite, ? for MySQL). The
    /// two tests below run the SQLite body as inline SQL and, on MySQL, call the stored procedure
    /// that CreateStoredProcedure scripts from this class.
    /// </summary>
    [DBMethod("Test_CountChildren")]
    [DBMethodBody(DBMS.SQLite, "SELECT COUNT(*) FROM TestChild WHERE ParentID = @ParentID")]
    [DBMethodBody(DBMS.MySql, "SELECT COUNT(*) FROM TestChild WHERE ParentID = ?ParentID;")]
    public class CountChildren : BaseDBMethod
    {
        /// <summary>
        /// Bound by name to the ParentID placeholder in both bodies.
        /// </summary>
        [DBMethodParam("ParentID", typeof(long))]
        public long ParentID { get; set; }
    }

    public class EllaTixTests
    {
        [Fact]
        public void ProviderComesFromSettingsAndUsingProviderSwitchesItForOneCall()
        {
            // The configured default is SQLite; the MySQL checks depend on it being something
            // else.
            IDBProvider before = Database.DefaultProvider;
            Assert.Equal("SQLiteDBProvider", before.GetType().Name);
            string inside = null;
            Database.UsingProvider("MySql", () => inside = Database.DefaultProvider.GetType().Name);
            Assert.Equal("MySqlDBProvider", inside);
            // Assert.Same proves the same provider instance is back after the callback, not merely
            // one of the same type.
            Assert.Same(before, Database.DefaultProvider);
            string otherThread = null;
            // A thread started inside the override still sees SQLite, so the override applies only
            // to the calling thread.
            Database.UsingProvider("MySql", () =>
            {
                var thread = new System.Threading.Thread(() => otherThread = Database.DefaultProvider.GetType().Name);
                thread.Start();
                thread.Join();
            });
            Assert.Equal("SQLiteDBProvider", otherThread);
            // A name with no provider class throws NotImplementedException rather than returning
            // null.
            Assert.Throws<NotImplementedException>(() => Database.GetProvider("Oracle"));
        }

        [Fact]
        public void RawSqlRunsWithParameters()
        {
            TestDatabase.Fresh("CREATE TABLE Reading (ReadingID INTEGER PRIMARY KEY, Value REAL, Taken datetime);");
            var insert = Database.GetDBCommand("INSERT INTO Reading (Value, Taken) VALUES (@v, @t)");
            insert.Parameters.Add(Database.GetParameter("@v", 21.5));
            // The timestamp goes in as text and is expected back as a DateTime in the row below.
            insert.Parameters.Add(Database.GetParameter("@t", "2026-01-02 03:04:05"));
            Database.ExecuteNonQuery(insert);
            Assert.Equal(1, Database.ExecuteScalar<int>("SELECT COUNT(*) FROM Reading"));
            // MAX over no matching rows gives NULL, and ExecuteScalar<int> turns it into
            // int.MinValue instead of throwing.
            Assert.Equal(int.MinValue, Database.ExecuteScalar<int>("SELECT MAX(ReadingID) FROM Reading WHERE Value > 100"));
            var query = Database.GetDBCommand("SELECT Value, Taken FROM Reading WHERE Value > @min");
            // An int parameter compared with the REAL column: 21.5 is above 20, so the one row
            // comes back.
            query.Parameters.Add(Database.GetParameter("@min", 20));
            var row = Database.ExecuteQuery(query).Tables[0].Rows[0];
            Assert.Equal(21.5, row["Value"]);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), row["Taken"]);
        }

        /// <summary>
        /// Provider names the round-trip theory runs under, one test case each.
        /// </summary>
        public static IEnumerable<object[]> Providers() { yield return new object[] { "SQLite" }; yield return new object[] { "MySql" }; }

        /// <summary>
        /// SQLite, the default, is given a fresh empty database first. Any other provider is
        /// switched in for the action only and keeps its existing database, which is why every
        /// action rebuilds its tables with CreateTables.
        /// </summary>
        private static void OnProvider(string provider, Action action)
        {
            if (provider == "SQLite")
            {
                TestDatabase.Fresh(null);
                action();
            }
            else Database.UsingProvider(provider, action);
        }

        private static void CreateTables()
        {
            // The child table goes first because it references TestParent; creation runs in the
            // opposite order for the same reason.
            Database.ExecuteNonQuery("DROP TABLE IF EXISTS TestChild");
            Database.ExecuteNonQuery("DROP TABLE IF EXISTS TestParent");
            Database.ExecuteNonQuery(Database.CreateTable(typeof(TestParent)));
            Database.ExecuteNonQuery(Database.CreateTable(typeof(TestChild)));
        }

        [Theory]
        [MemberData(nameof(Providers))]
        public void MappedObjectsAreSavedLoadedUpdatedAndDeleted(string provider)
        {
            OnProvider(provider, () =>
            {
                CreateTables();
                var parent = new TestParent { Name = "thermometers", Mask = 4000000000u, Amount = 1.25m, Active = true, Created = new DateTime(2026, 5, 6, 7, 8, 9) };
                parent.Save();
                Assert.NotEqual(long.MinValue, parent.ParentID);
                // A second parent with only Name set supplies the unset-value checks and is the
                // one row left after the deletes at the end.
                new TestParent { Name = "empty" }.Save();

                var loaded = BaseDBObject.Load<TestParent>(parent.ParentID);
                Assert.Equal("thermomete", loaded.Name);
                // Count was never set, so it comes back as its int.MinValue default.
                Assert.Equal(int.MinValue, loaded.Count);
                Assert.Equal(4000000000u, loaded.Mask);
                Assert.Equal(1.25m, loaded.Amount);
                Assert.True(loaded.Active);
                Assert.Equal(parent.Created, loaded.Created);
                var empty = TestParent.All().Single(p => p.Name == "empty");
                Assert.Equal(decimal.MinValue, empty.Amount);
                Assert.Equal(DateTime.MinValue, empty.Created);

                loaded.Count = 3;
                // Saving an object whose key is set updates its row; an insert here would leave an
                // extra parent and break the final Single check.
                loaded.Save();
                Assert.Equal(3, BaseDBObject.Load<TestParent>(parent.ParentID).Count);

                var child = new TestChild { ParentID = parent.ParentID, Note = "first" };
                child.Save();
                // The second child belongs to the other parent, so ByParent for the first parent
                // must return only one child.
                var second = new TestChild { ParentID = empty.ParentID };
                second.Save();
                Assert.NotEqual(child, second);
                child.Note = "changed";
                child.Save();
                Assert.Equal("changed", BaseDBObject.Load<TestChild>(child.ChildID).Note);
                Assert.Single(TestChild.ByParent(parent.ParentID));

                // Children are deleted before their parent, and Load returns null for a deleted
                // key.
                child.Delete();
                Assert.Null(BaseDBObject.Load<TestChild>(child.ChildID));
                loaded.Delete();
                Assert.Null(BaseDBObject.Load<TestParent>(parent.ParentID));
                // Only the parent named empty is left.
                Assert.Single(TestParent.All());
            });
        }

        [Fact]
        public void DbMethodRunsItsSQLiteBodyInline()
        {
            TestDatabase.Fresh(null);
            CreateTables();
            var parent = new TestParent { Name = "p" };
            parent.Save();
            new TestChild { ParentID = parent.ParentID }.Save();
            new TestChild { ParentID = parent.ParentID }.Save();
            // Two children under one parent, counted by the SQLite body run as inline SQL.
            Assert.Equal(2, new CountChildren { ParentID = parent.ParentID }.ToScalarValue<int>());
        }

        [Fact]
        public void DbMethodCallsTheMySqlProcedureItsScriptCreated()
        {
            Database.UsingProvider("MySql", () =>
            {
                CreateTables();
                var parent = new TestParent { Name = "p" };
                parent.Save();
                new TestChild { ParentID = parent.ParentID }.Save();
                using (var conn = new MySql.Data.MySqlClient.MySqlConnection(ConfigurationManager.ConnectionStrings["MySql"].ConnectionString))
                {
                    // The procedure must exist before the call below, so the script that
                    // CreateStoredProcedure builds is run on its own connection first.
                    new MySql.Data.MySqlClient.MySqlScript(conn, Database.CreateStoredProcedure(typeof(CountChildren))).Execute();
                }
                Assert.Equal(1, new CountChildren { ParentID = parent.ParentID }.ToScalarValue<int>());
            });
        }

        [Fact]
        public void ExceptionsAreLoggedAndReadBack()
        {
            // Only the ExceptionLog table is created, which is all the logging needs.
            TestDatabase.Fresh(Database.CreateTable(typeof(ExceptionLog)));
            var logged = ExceptionLog.Log(new InvalidOperationException("gateway lost", new Exception("inner cause")));
            // The extension method also writes a row, making two in all.
            new Exception("second").Log();
            var read = ExceptionLog.Load(logged.ExceptionLogID);
            Assert.Equal("gateway lost", read.Message);
            // The inner exception's message is kept inside the InnerException text.
            Assert.Contains("inner cause", read.InnerException);
            Assert.Equal(2, Database.ExecuteScalar<int>("SELECT COUNT(*) FROM ExceptionLog"));
        }

        [Fact]
        public void EmailGoesThroughTheSmtpSettings()
        {
            // The fake server listens on the port the SMTP settings point at, so both sends below
            // reach it.
            using (var smtp = netDumbster.smtp.SimpleSmtpServer.Start(2525))
            {
                Email.Send("ops@example.com", "Battery low", "<b>Sensor 7</b>");
                Assert.True(Email.TrySend(Email.Message("ops@example.com", "Second", "body")));
                Assert.Equal(2, smtp.ReceivedEmailCount);
                Assert.Contains(smtp.ReceivedEmail, m => m.Headers["Subject"] == "Battery low");
            }
            // The server is stopped once the using block ends, so sending fails and TrySend
            // returns false instead of throwing.
            Assert.False(Email.TrySend("ops@example.com", "no server", "body"));
        }

        [Fact]
        public void StringsEncryptAndDecrypt()
        {
            string secret = "wifi-passphrase";
            // Encrypt must change the text, not just pass it through.
            Assert.NotEqual(secret, secret.Encrypt());
            Assert.Equal(secret, secret.Encrypt().Decrypt());
            Assert.Equal(secret, secret.DoubleEncrypt().DoubleDecrypt());
            // The overloads that take a passphrase must round-trip when the same passphrase is
            // given to both calls.
            Assert.Equal(secret, secret.Encrypt("gateway key").Decrypt("gateway key"));
        }

        [Fact]
        public void ToDateTimeKeepsMilliseconds()
        {
            var when = new DateTime(2026, 1, 2, 4, 5, 6, 789);
            // Boxing the DateTime and converting it back must keep its 789 milliseconds.
            Assert.Equal(when, ((object)when).ToDateTime());
        }
    }
}
