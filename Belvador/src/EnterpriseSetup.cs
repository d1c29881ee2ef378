using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// One setting of the setup wizard's local store (the SQLite file beside it): a name and its
    /// text value, such as "completed" or "WebSitePhysicalPath".
    /// </summary>
    [DBClass("EnterpriseSetup")]
    public partial class EnterpriseSetup : BaseDBObject
    {
        [DBProp("EnterpriseSetupID", IsPrimaryKey = true)]
        public long EnterpriseSetupID
        {
            get { return _EnterpriseSetupID; }
            set { _EnterpriseSetupID = value; }
        }
        private long _EnterpriseSetupID = long.MinValue;

        [DBProp("Name", MaxLength = 255)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("Value", MaxLength = 8000)]
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private string _Value = string.Empty;

        /// <summary>
        /// The setting of this name; a setting not stored yet comes back new and empty, and Save
        /// adds it.
        /// </summary>
        public static EnterpriseSetup Find(string name)
        {
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM EnterpriseSetup WHERE Name = @Name");
            cmd.Parameters.Add(Database.GetParameter("@Name", name));
            List<EnterpriseSetup> list = BaseDBObject.Load<EnterpriseSetup>(Database.ExecuteQuery(cmd).Tables[0]);
            if (list.Count > 0)
                return list[0];
            return new EnterpriseSetup() { Name = name };
        }
    }
}
