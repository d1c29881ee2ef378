/*
 * Property attribute describing a parameter: name and type are fixed at construction, while a
 * table-type name and a default value can be assigned afterwards as named arguments.
 */
using System;

namespace EllaTix
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DBMethodParamAttribute : Attribute
    {
        public string ParameterName { get; private set; }
        public Type ParameterType { get; private set; }
        public string ParameterTableType { get; set; }
        object _DefaultValue = null;
        public DBMethodParamAttribute(string parameterName, Type parameterType)
        {
            this.ParameterName = parameterName;
            this.ParameterType = parameterType;
            // Starts as an empty string rather than null when no table type is given.
            this.ParameterTableType = "";
            this.DefaultValue = null;
        }

        public object DefaultValue
        {
            get { return _DefaultValue; }
            set { this._DefaultValue = value; }
        }
    }
}
