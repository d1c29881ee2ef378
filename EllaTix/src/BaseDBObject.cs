/*
 * Maps a row of a database table onto a subclass through attributes: DBClassAttribute gives the
 * table, and DBPropAttribute marks the column properties and the long or GUID primary key. The key
 * is found once by reflection and cached in a nested PrimaryKeyInfo, and all key reads and writes
 * go through it. Load overloads and the protected helpers create instances with Activator, have
 * Database build and run a select, and copy each row in with Load(DataRow).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace EllaTix
{
    [Serializable]
    public abstract class BaseDBObject
    {

        /// <summary>
        /// Created on first use by the PKInfo getter, then reused for the object's lifetime.
        /// </summary>
        private PrimaryKeyInfo _PKInfo;

        public virtual string TableName
        {
            get
            {

                DBClassAttribute d = this.GetAttribute<DBClassAttribute>();
                if (d != null)
                    return d.TableName;
                else
                    throw new MissingDataBaseAttribute("No Table Name Defined", this);

            }

        }

        internal virtual ePKType PrimaryKeyType
        {
            get { return this.PKInfo.Type; }
        }
        public virtual string PrimaryKeyName
        {
            get { return this.PKInfo.ColumnName; }

        }
        /// <summary>
        /// Setting goes through PKInfo, which updates both its cached copy and the attributed
        /// property, so the two stay in step.
        /// </summary>
        public virtual long PrimaryKeyValue
        {
            get { return this.PKInfo.Value; }
            set { this.PKInfo.SetPrimaryKey(value); }
        }
        public virtual Guid PrimaryKeyGuidValue
        {
            get { return this.PKInfo.GuidValue; }
            set { this.PKInfo.SetPrimaryKey(value); }
        }

        private PrimaryKeyInfo PKInfo
        {
            get
            {
                // Building PrimaryKeyInfo scans the properties and throws MissingDataBaseAttribute
                // when no key is marked, so any key access on a class without one fails here.
                if (_PKInfo == null)
                {
                    _PKInfo = new PrimaryKeyInfo(this);
                }
                return _PKInfo;
            }
        }

        public static T Load<T>(long ID) where T : BaseDBObject
        {
            // Activator.CreateInstance(Type) needs a public parameterless constructor on T. The
            // key is set first so BuildSelect has a value to filter by. When no row comes back,
            // default(T), which is null here, is returned.
            T o =(T)Activator.CreateInstance(typeof(T));
            o.PrimaryKeyValue = ID;
            IDbCommand cmd = Database.BuildSelect(o);
            DataSet ds = Database.ExecuteQuery(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                o.Load(dr);
                return o;
            }
            return default(T);
        }

        public static T Load<T>(Guid guid) where T : BaseDBObject
        {
            // Same flow as the long overload, keyed by a GUID.
            T o = (T)Activator.CreateInstance(typeof(T));
            o.PrimaryKeyGuidValue = guid;
            IDbCommand cmd = Database.BuildSelect(o);
            DataSet ds = Database.ExecuteQuery(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                o.Load(dr);
                return o;
            }
            return default(T);
        }

  


        public static List<T> Load<T>(DataTable dt) where T : BaseDBObject
        {
            List<T> list = new List<T>();

            // A null table gives an empty list, and each row becomes its own new instance.
            if (dt != null)
            {

                foreach (DataRow dr in dt.Rows)
                {
                    T o = (T)Activator.CreateInstance(typeof(T));
                    o.Load(dr);
                    list.Add(o);
                }
            }
            return list;
        }

        public void Load(DataRow dr)
        {
            // Only properties carrying a DBPropAttribute are filled, each from the column that
            // attribute names rather than from the property name. Database.FromDBValue converts
            // the cell to the property's type, and a named column missing from the row makes the
            // DataRow indexer throw.
            PropertyInfo[] props = this.GetType().GetProperties();
            foreach (PropertyInfo prop in props)
            {
                string colname = prop.Name;
                DBPropAttribute da = null;
                object[] attribs = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attribs != null && attribs.Length > 0)
                    da = attribs[0] as DBPropAttribute;

                if (da != null)
                {
                    colname = da.ColumnName;
                    prop.SetValue(this, Database.FromDBValue(dr[colname], prop.PropertyType), null);
                }
            }

        }

        public virtual void Save()
        {
            IDbCommand cmd;
            // long.MinValue marks an unsaved long-keyed object, and the insert's scalar result
            // becomes the key. For example, a returned 42 is written back into the key property. A
            // key of 0 is not the marker and leads to an update.
            if (this.PrimaryKeyType == ePKType.Long && PrimaryKeyValue == long.MinValue)
            {
                cmd = Database.BuildInsert(this);
                this.PrimaryKeyValue = Database.ExecuteScalar<long>(cmd);
            }
            else if (this.PrimaryKeyType == ePKType.Guid && PrimaryKeyGuidValue == Guid.Empty)
            {
                // For GUID keys the value is generated here before BuildInsert, so the insert
                // already carries it and nothing is read back.
                this.PrimaryKeyGuidValue = Guid.NewGuid();
                cmd = Database.BuildInsert(this);
                Database.ExecuteNonQuery(cmd);
                
            }
            else
            {
                cmd = Database.BuildUpdate(this);
                Database.ExecuteNonQuery(cmd);
            }
        }


        public virtual void Delete()
        {
            IDbCommand cmd = Database.BuildDelete(this);
            Database.ExecuteNonQuery(cmd);
        }


        protected static List<T> LoadAll<T>() where T : BaseDBObject
        {
            List<T> list = new List<T>();
            // A blank instance exists only to give BuildSelectAll an object of type T, and every
            // result row gets its own instance. No rows gives an empty list, never null.
            IDbCommand cmd = Database.BuildSelectAll(Activator.CreateInstance(typeof(T)) as T);
            DataSet ds = Database.ExecuteQuery(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    T o = (T)Activator.CreateInstance(typeof(T));
                    o.Load(dr);
                    list.Add(o);
                }
            }
            return list;
        }

        protected static List<T> LoadByForeignKey<T>(string foreignKeyProp, object foreignKeyValue) where T : BaseDBObject
        {
            List<T> list = new List<T>();
            // The property name and value go to BuildSelectByForeignKey as given, and the
            // row-copying loop matches LoadAll.
            IDbCommand cmd = Database.BuildSelectByForeignKey(Activator.CreateInstance(typeof(T)) as T, foreignKeyProp, foreignKeyValue);
            DataSet ds = Database.ExecuteQuery(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    T o = (T)Activator.CreateInstance(typeof(T));
                    o.Load(dr);
                    list.Add(o);
                }
            }
            return list;
        }

        protected static List<T> LoadByForeignKeys<T>(string[] foreignKeyProp, object[] foreignKeyValue) where T : BaseDBObject
        {
            List<T> list = new List<T>();
            // Names and values arrive as parallel arrays and are passed unchanged to
            // BuildSelectByForeignKeys.
            IDbCommand cmd = Database.BuildSelectByForeignKeys(Activator.CreateInstance(typeof(T)) as T, foreignKeyProp, foreignKeyValue);
            DataSet ds = Database.ExecuteQuery(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    T o = (T)Activator.CreateInstance(typeof(T));
                    o.Load(dr);
                    list.Add(o);
                }
            }
            return list;
        }


        public override bool Equals(object obj)
        {
            // A null or non-BaseDBObject argument is unequal. Otherwise both objects' keys are
            // read, which builds PrimaryKeyInfo and throws for a class with no key attribute.
            BaseDBObject b = obj as BaseDBObject;
            if (b == null)
            {
                return false;
            }

            // Equality uses the long key, the GUID key and the key column name.
            return (this.PrimaryKeyValue.Equals(b.PrimaryKeyValue) && this.PrimaryKeyGuidValue.Equals(b.PrimaryKeyGuidValue) && this.PrimaryKeyName == b.PrimaryKeyName);
        }

        public override int GetHashCode()
        {
            // Built from the same parts as Equals, so equal objects share a hash code.
            return (this.PrimaryKeyName + this.PrimaryKeyValue.ToString() + this.PrimaryKeyGuidValue.ToString()).GetHashCode();
        }



        /// <summary>
        /// Records which property is the key, its column, its kind and the object it belongs to, so
        /// key writes can go straight back to that property.
        /// </summary>
        private class PrimaryKeyInfo
        {

            public ePKType Type { get; private set; }
            public string ColumnName { get; private set; }
            public long Value { get; private set; }
            public Guid GuidValue { get; private set; }
            public PropertyInfo Property { get; private set; }
            public object BaseObj { get; private set; }

            public PrimaryKeyInfo(BaseDBObject o)
            {
                // The first property with an attribute flagged IsPrimaryKey or IsGuidPrimaryKey
                // decides. IsPrimaryKey is tested first, so an attribute with both flags counts as
                // a long key. Value or GuidValue is read once here and afterwards changes only
                // through SetPrimaryKey.
                PropertyInfo[] props = o.GetType().GetProperties();
                foreach (PropertyInfo prop in props)
                {
                    foreach (DBPropAttribute attrib in prop.GetAttributes<DBPropAttribute>())
                    {
                        if (attrib.IsPrimaryKey)
                        {
                            this.Type = ePKType.Long;
                            this.ColumnName = attrib.ColumnName;
                            this.Property = prop;
                            this.Value = this.Property.GetValue(o, null).ToLong();
                            this.BaseObj = o;
                            return;
                        }
                        else if (attrib.IsGuidPrimaryKey)
                        {
                            this.Type = ePKType.Guid;
                            this.ColumnName = attrib.ColumnName;
                            this.Property = prop;
                            this.GuidValue = this.Property.GetValue(o, null).ToGuid();
                            this.BaseObj = o;
                            return;
                        }
                    }
                }
                throw new MissingDataBaseAttribute("No Primary Key Defined", this);
            }

            /// <summary>
            /// Updates the cached value and the object's property together, while the other key
            /// field keeps its old value.
            /// </summary>
            public void SetPrimaryKey(long value)
            {
                this.Value = value;
                this.Property.SetValue(this.BaseObj, value, null);
            }
            public void SetPrimaryKey(Guid value)
            {
                this.GuidValue = value;
                this.Property.SetValue(this.BaseObj, value,  null);
            }

        }

        internal enum ePKType { Long, Guid }
    }

}
