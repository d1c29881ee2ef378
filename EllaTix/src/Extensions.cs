/*
 * Extension methods for attribute lookup by reflection and for lenient conversion of objects,
 * including null and DBNull, to primitive types. The conversions return a fixed sentinel such as
 * MinValue, false or Guid.Empty instead of throwing. Further helpers replace the date or time part
 * of a DateTime, replace text case-insensitively, find a type by name after loading every DLL in
 * the probing folder, export data sets as escaped XML, and log exceptions through ExceptionLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.IO;

namespace EllaTix
{
    public static class Extensions
    {
        #region Attributes

        /// <summary>
        /// Accepts either a Type or an instance, whose runtime type is searched, and returns the
        /// first matching attribute or default(T) when none is found.
        /// </summary>
        public static T GetAttribute<T>(this object o)
        {
            Type SearchType;
            Object[] objAttr = null;

            if (o is Type)
                SearchType = o as Type;
            else
                SearchType = o.GetType();

            // The first pass always runs because objAttr starts null. Later passes climb BaseType
            // only while nothing has been found, stopping before System.Object unless the search
            // began there.
            while (SearchType != null && (objAttr == null || (objAttr.Length == 0 && SearchType != typeof(object))))
            {
                objAttr = SearchType.GetCustomAttributes(typeof(T), true);
                SearchType = SearchType.BaseType;
            }
            if (objAttr != null && objAttr.Length > 0)
                return (T)objAttr[0];
            else
                return default(T);
        }

        /// <summary>
        /// Queries one type once and does not walk BaseType explicitly. It still passes true for
        /// inherit, so attributes declared on base classes can be returned.
        /// </summary>
        public static T GetAttributeNoInheritance<T>(this object o)
        {
            Type SearchType;

            if (o is Type)
                SearchType = o as Type;
            else
                SearchType = o.GetType();

            Object[] objAttr = null;
            objAttr = SearchType.GetCustomAttributes(typeof(T), true);
            if (objAttr != null && objAttr.Length > 0)
                return (T)objAttr[0];
            else
                return default(T);
        }

        /// <summary>
        /// PropertyInfo members are searched without inheritance, while types and other objects are
        /// searched with it. The result is an empty list when nothing matches, never null.
        /// </summary>
        public static List<T> GetAttributes<T>(this object o)
        {
            List<T> Attributes = new List<T>();
            object[] objAttrs;

            if (o is Type)
                objAttrs = (o as Type).GetCustomAttributes(typeof(T), true);
            else if (o is PropertyInfo)
                objAttrs = (o as PropertyInfo).GetCustomAttributes(typeof(T), false);
            else
                objAttrs = o.GetType().GetCustomAttributes(typeof(T), true);

            if (objAttrs != null && objAttrs.Length > 0)
            {
                foreach (object objAttr in objAttrs)
                    Attributes.Add((T)objAttr);
            }
            return Attributes;
        }

        #endregion

        #region [  object Formats  ]

        //So we don't get nulls thrown in our face
        public static string ToStringSafe(this object o)
        {
            // A ToString that throws is also turned into an empty string.
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return o.ToString();
                }
                catch { return ""; }
            }
            return "";
        }

        /// <summary>
        /// A direct conversion that fails, such as for the string "3.7", is retried through double
        /// and rounded to nearest with ties to even, so "3.7" gives 4 and "2.5" gives 2. Null,
        /// DBNull or unconvertible input gives int.MinValue.
        /// </summary>
        public static int ToInt(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToInt32(o);
                }
                catch
                {
                    try
                    {
                        return Convert.ToInt32(Convert.ToDouble(o));
                    }
                    catch { }
                }

            }
            return int.MinValue;
        }

        /// <summary>
        /// The failure sentinel uint.MinValue is 0, so a failed conversion cannot be told apart
        /// from a real zero; the same holds for ToUInt16 and ToUInt64.
        /// </summary>
        public static uint ToUInt(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToUInt32(o);
                }
                catch
                {
                    try
                    {
                        return Convert.ToUInt32(Convert.ToDouble(o));
                    }
                    catch { }
                }

            }
            return uint.MinValue;
        }

        public static UInt16 ToUInt16(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToUInt16(o);
                }
                catch
                {
                    try
                    {
                        return Convert.ToUInt16(Convert.ToDouble(o));
                    }
                    catch { }
                }

            }
            return UInt16.MinValue;
        }

        /// <summary>
        /// Unlike ToInt there is no double fallback, so "3.7" gives long.MinValue rather than 4.
        /// </summary>
        public static long ToLong(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToInt64(o);
                }
                catch { }
            }
            return long.MinValue;
        }

        public static UInt64 ToUInt64(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToUInt64(o);
                }
                catch
                {
                    try
                    {
                        return Convert.ToUInt64(Convert.ToDouble(o));
                    }
                    catch { }
                }

            }
            return UInt64.MinValue;
        }

        public static double ToDouble(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToDouble(o);
                }
                catch { }
            }
            return double.MinValue;
        }

        public static decimal ToDecimal(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToDecimal(o);
                }
                catch { }
            }
            return decimal.MinValue;
        }

        /// <summary>
        /// Values that are already DateTime are returned unchanged; anything else is parsed from
        /// its string form using the current culture.
        /// </summary>
        public static DateTime ToDateTime(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                if (o is DateTime) return (DateTime)o;
                try
                {
                    return DateTime.Parse(o.ToStringSafe());
                }
                catch { }
            }
            return DateTime.MinValue;
        }

        public static Boolean ToBool(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Convert.ToBoolean(o);
                }
                catch { }
            }
            return false;
        }

        public static Guid ToGuid(this object o)
        {
            if (o != null && o != DBNull.Value)
            {
                try
                {
                    return Guid.Parse(o.ToStringSafe());
                }
                catch { }
            }
            return Guid.Empty;
        }

        #endregion

        #region Some DateTime functions

        /// <summary>
        /// Out-of-range parts roll over: starting from midnight of the same date, hour 25 gives
        /// 01:00 on the next day.
        /// </summary>
        public static DateTime SetTime(this DateTime o, int hour, int minute, int second)
        {
            DateTime dt = o.Date;
            dt=dt.AddHours(hour);
            dt=dt.AddMinutes(minute);
            dt=dt.AddSeconds(second);
            return dt;
        }

        /// <summary>
        /// Keeps hour, minute and second but drops milliseconds and sets Kind to Unspecified. An
        /// invalid date such as February 30 throws.
        /// </summary>
        public static DateTime SetDate(this DateTime o, int year, int month, int day)
        {
            return new DateTime(year, month, day, o.Hour, o.Minute, o.Second);
        }

        #endregion

        #region CaseInsensitiveReplace

        /// <summary>
        /// Each search restarts just after the inserted text, so a newValue that contains oldValue
        /// is not matched again. For example, "Abc abc" with "abc" replaced by "x" gives "x x".
        /// </summary>
        public static string ReplaceCaseInsensitive(this string str, string oldValue, string newValue)
        {
            int start = 0;
            string buffer = str;
            int index = buffer.IndexOf(oldValue, StringComparison.InvariantCultureIgnoreCase);

            while (index > -1)
            {
                buffer = buffer.Remove(index, oldValue.Length);
                buffer = buffer.Insert(index, newValue);
                start = index + newValue.Length;
                index = buffer.IndexOf(oldValue, start, StringComparison.InvariantCultureIgnoreCase);
            }
            return buffer;
        }

        #endregion

        #region [  String Type Operations  ]

        /// <summary>
        /// A name is first matched as a full name in each loaded assembly, then as a simple name
        /// without namespace, and the first match in assembly order wins. Any reflection error is
        /// wrapped in a TypeLoadException naming the assembly.
        /// </summary>
        public static Type LoadType(this string _TypeName)
        {
            //Check for null or empty string
            if (string.IsNullOrEmpty(_TypeName))
                return null;

            // Ensures that types from DLLs not yet referenced can be found in both passes below.
            LoadAssembliesFromBin();

            Type TypeToLoad = null;
            
            //Build some Stuff for our success
            Assembly[] LoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            //first try the full name
            foreach (Assembly _Assembly in LoadedAssemblies)
            {
                //try to load that type
                try
                {
                    TypeToLoad = _Assembly.GetType(_TypeName, false);
                    if (TypeToLoad != null)
                    {
                        return TypeToLoad;
                    }
                }
                catch (Exception ex)
                {
                    throw new TypeLoadException("Error Loading Types from Assembly" + _Assembly.FullName, ex);
                }
            }

            //the full type name failed, lets find it without namespace
            LoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly _Assembly in LoadedAssemblies)
            {
                //try to load that type
                try
                {
                    // GetTypes throws when some type in an assembly cannot load, which ends the
                    // whole search through the catch below.
                    Type[] AssemblyTypes = _Assembly.GetTypes();
                    foreach (Type Atype in AssemblyTypes)
                    {
                        TypeToLoad = Atype;
                        if (TypeToLoad.Name == _TypeName)
                        {
                            return TypeToLoad;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new TypeLoadException("Error Loading Types from Assembly" + _Assembly.FullName, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Loads every DLL from RelativeSearchPath, or from BaseDirectory when that is null, into
        /// the current domain. Files that are not managed assemblies throw BadImageFormatException
        /// and are skipped. Only assemblies whose full names were not loaded before this call are
        /// loaded again by name.
        /// </summary>
        private static void LoadAssembliesFromBin()
        {
            //Let's setup a list to know what we have already loaded
            List<String> LoadedAssemblyNames = new List<string>();
            Assembly Asm;

            Assembly[] LoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly A in LoadedAssemblies)
            {
                LoadedAssemblyNames.Add(A.FullName);
            }

            string[] Files = null;
            if (AppDomain.CurrentDomain.RelativeSearchPath == null)
            {
                //Everything in bin on the way				
                Files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll");
            }
            else
            {
                //Everything in bin on the way
                Files = Directory.GetFiles(AppDomain.CurrentDomain.RelativeSearchPath, "*.dll");
            }

            foreach (string f in Files)
            {
                try { Asm = Assembly.LoadFile(f); }
                catch (BadImageFormatException) { continue; }
                if (!LoadedAssemblyNames.Contains(Asm.FullName))
                    AppDomain.CurrentDomain.Load(Asm.FullName);
            }
        }

        #endregion

        /// <summary>
        /// Modifies the DataSet by renaming it "root" and its first table "Option". Line breaks are
        /// removed, and backslashes are escaped first so that the backslashes then added before
        /// single and double quotes are not doubled.
        /// </summary>
        public static string GetSelectXML(this DataSet _value)
        {
            _value.DataSetName = "root";
            _value.Tables[0].TableName = "Option";
            return _value.GetXml().Replace("\r", "").Replace("\n", "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        public static string GetSelectXML(this DataTable _value)
        {
            // A table without a DataSet is given a new one named "root". A table that already
            // belongs to a DataSet keeps that DataSet's name.
            if (_value.DataSet == null)
            {
                DataSet ds = new DataSet("root");
                ds.Tables.Add(_value);
            }
            _value.TableName = "Option";
            return _value.DataSet.GetXml().Replace("\r", "").Replace("\n", "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Writes the current exception to the RI Database, or on failure, to the RI EventLog.
        /// </summary>
        public static void Log(this Exception ex)
        {
            // An UnableToLogExeption from Save is rethrown as it is, and any other error is
            // wrapped in one, so this method throws only that type.
            try
            {
                new ExceptionLog(ex).Save();
            }
            catch (UnableToLogExeption e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new UnableToLogExeption(e);
            }
        }

    }
}
