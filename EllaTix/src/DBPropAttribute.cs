/*
 * Property attribute mapping a property to a column name, with settable length, default value and
 * flags. Its setters keep one rule: a property marked as primary key ends up with AllowNull false.
 * MaxLength, DefaultValue, International and AutoUpdate are plain stored values with no checks.
 */
using System;

namespace EllaTix
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DBPropAttribute : Attribute
    {
        /// <summary>
        /// int.MinValue is what readers see when MaxLength was never assigned.
        /// </summary>
        int _MaxLength = int.MinValue;
        string _ColumnName;
        object _DefaultValue = null;
        bool _IsPrimaryKey = false;
        bool _IsGuidPrimaryKey = false;
        /// <summary>
        /// AllowNull and AutoUpdate both default to true, while every other flag defaults to false.
        /// </summary>
        bool _AllowNull = true;
        bool _International = false;
        bool _AutoUpdate = true;

        public string ColumnName { get { return _ColumnName; } }

        public bool IsPrimaryKey
        {
            get { return _IsPrimaryKey; }
            set
            {
                _IsPrimaryKey = value;

                // Forcing AllowNull off here, together with the guard in the AllowNull setter,
                // gives false whichever order IsPrimaryKey = true and AllowNull = true are written
                // in.
                if(value)
                {
                    _AllowNull = false;
                }
            }
        }

        public bool IsGuidPrimaryKey
        {
            get { return _IsGuidPrimaryKey; }
            set
            {
                _IsGuidPrimaryKey = value;

                // This clears AllowNull once, but the AllowNull setter checks only IsPrimaryKey,
                // so a later AllowNull = true still takes effect for a GUID key.
                if (value)
                {
                    _AllowNull = false;
                }
            }
        }

        public int MaxLength
        {
            get { return _MaxLength; }
            set { _MaxLength = value; }
        }

        public bool AllowNull
        {
            get { return _AllowNull; }
            set 
            {
                //primary key cannot be null
                if(!IsPrimaryKey)
                {
                    _AllowNull = value;
                }
            }
        }

        public object DefaultValue
        {
            get { return _DefaultValue; }
            set { this._DefaultValue = value; }
        }

        public bool International
        {
            get { return _International; }
            set { this._International = value; }
        }

        public bool AutoUpdate
        {
            get { return _AutoUpdate; }
            set { this._AutoUpdate = value; }
        }

        public DBPropAttribute(string columnName)
        {
            this._ColumnName = columnName;
        }
    }
}
