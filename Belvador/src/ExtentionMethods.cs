/*
 * Adds extension helpers to Type, double, byte arrays, strings, uint and long, DateTime, Exception
 * and mail-address collections. They cover reflective access to public static members, unit
 * conversions, hex text to and from bytes, single-bit reads and writes, forgiving version parsing,
 * linear interpolation, exception logging, time-zone formatting, tolerant address adds and digit
 * filtering. The reflective helpers rethrow any failure inside a new exception whose message names
 * the member and the type. None of the methods keeps state.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Belvador
{
    public static class ExtentionMethods
    {
        /// <summary>
        /// A name with no public static method leaves m null, so Invoke fails and the failure is
        /// rewrapped. An overloaded name fails on an ambiguous match, and an exception thrown
        /// inside the called method also arrives wrapped.
        /// </summary>
        public static Object CallStaticMethod(this Type type, string MethodName, object[] param)
        {
            try
            {
                MethodInfo m = type.GetMethod(@MethodName, BindingFlags.Public | BindingFlags.Static);
                return m.Invoke(null, param);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to call " + @MethodName + " on " + type.Name, e);
            }
        }
        /// <summary>
        /// Returns false only when no public static method has the name; an overloaded name throws
        /// instead of returning true.
        /// </summary>
        public static bool HasStaticMethod(this Type type, string MethodName)
        {
            try
            {
                MethodInfo m = type.GetMethod(@MethodName, BindingFlags.Public | BindingFlags.Static);
                return m != null;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to find " + @MethodName + " on " + type.Name, e);
            }
        }
        public static Object GetStaticPropertyValue(this Type type, string PropertyName)
        {
            try
            {
                // A missing property leaves m null, so the call ends in the wrapper exception
                // rather than a null result.
                PropertyInfo m = type.GetProperty(@PropertyName, BindingFlags.Public | BindingFlags.Static);
                return m.GetValue(null, new Object[0]);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get " + PropertyName + " from " + type.Name, e);
            }
        }

        public static double ToRadian(this double Degrees)
        {
            return Degrees * Math.PI / 180;
        }

        public static double ToDegree(this double Radian)
        {
            return Radian * 180 / Math.PI;
        }
        public static double ToFahrenheit(this double Celsius)
        {
            return (Celsius * 1.8) + 32.0;
        }

        public static double ToCelsius(this double Fahrenheit)
        {
            return (Fahrenheit - 32.0) * (5.0 / 9.0);
        }


        /// <summary>
        /// Example: 22.3694 mph gives 10 m/s; ToMPH applies the same factor the other way.
        /// </summary>
        public static double ToMps(this double MPH)
        {
            return (MPH / 2.23694);
        }

        public static double ToHertz(this double rpm)
        {
            return rpm / 60.0;
        }

        public static double ToRPM(this double Hz)
        {
            return Hz * 60.0;
        }
        public static double ToMPH(this double mps)
        {
            return mps * 2.23694;
        }


        public static double ToCentimeter(this double Inches)
        {
            return Inches * 2.54;
        }

        public static double ToInches(this double Centimeter)
        {
            return Centimeter / 2.54;
        }

        /// <summary>
        /// Builds uppercase hex, two digits per byte, so {0x0A, 0xFF} gives "0AFF";
        /// ByteArrayToString gives the lowercase "0aff".
        /// </summary>
        public static string FormatBytesToStringArray(this byte[] b)
        {
            string value = string.Empty;
            for (int i = 0; i < b.Length; i++)
                value += b[i].ToString("X2");
            return value;

        }

        public static string ByteArrayToString(this byte[] byteArray)
        {
            StringBuilder hex = new StringBuilder(byteArray.Length * 2);
            foreach (byte b in byteArray) hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Reads the text two characters at a time, so an odd trailing character is dropped and
        /// "ABC" yields one byte; a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] FormatStringToByteArray(this string s)
        {
            var reVal = new byte[s.Length / 2];

            for (var i = 0; i < s.Length / 2; i++)
            {
                reVal[i] = System.Convert.ToByte(s.Substring(2 * i, 2), 16);
            }

            return reVal;
        }

        /// <summary>
        /// Gives the same bytes as FormatStringToByteArray for even-length text, but an odd length
        /// makes the last Substring run past the end and throw.
        /// </summary>
        public static byte[] StringToByteArray(this string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        public static uint SetBit(this uint value, bool b, int position)
        {

            // Positions are taken modulo 32.
            if (b) return (value |= 1u << position);
            else return (value &= ~(1u << position));

        }

        /// <summary>
        /// Shift counts wrap modulo 64 here; the caller must assign the result, because value is a
        /// copy.
        /// </summary>
        public static long SetBit(this long value, bool b, int position)
        {
            if (b) return (value |= 1L << position);
            else return (value &= ~(1L << position));
        }

        public static bool GetBit(this uint b, int bitnumber)
        {
            return (b & (1 << bitnumber)) != 0;
        }
        public static bool GetBit(this long b, int bitnumber)
        {
            return (b & (1L << bitnumber)) != 0;
        }

        /// <summary>
        /// Any string that Version cannot parse, such as null, "abc" or a lone "1", yields 0.0
        /// instead of an exception.
        /// </summary>
        public static Version ToVersion(this string s)
        {
            Version reVal;

            try
            {
                reVal = new Version(s);
            }
            catch
            {
                reVal = new Version();
            }
            return reVal;
        }

        /// <summary>
        /// The y on the straight line through (x0, y0) and (x1, y1) at x.
        /// </summary>
        public static double LinearInterpolation(this double x, double x0, double y0, double x1, double y1)
        {
            // Example: x = 5 between (0, 0) and (10, 100) gives 50. An x outside x0..x1
            // extrapolates, and equal x0 and x1 give infinity or NaN.
            return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }

        /// <summary>
        /// Writes the exception to EllaTix's exception log, its message prefixed with where it was caught.
        /// </summary>
        public static void Log(this Exception ex, string note)
        {
            // A failure that is already of the logging exception type passes through unchanged.
            // Any other failure while building or saving the entry is wrapped in that type, so the
            // caller only ever sees that one kind.
            try
            {
                EllaTix.ExceptionLog log = new EllaTix.ExceptionLog(ex);
                log.Message = note + ": " + log.Message;
                log.Save();
            }
            catch (EllaTix.UnableToLogExeption)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new EllaTix.UnableToLogExeption(e);
            }
        }

        public static DateTime GetLocalTimeById(this DateTime utc, long timeZoneID)
        {
            return TimeZone.GetLocalTimeById(utc, timeZoneID);
        }

        public static string ToLocalDateTimeFormatted(this DateTime utc, long timeZoneID, string dateFormat, string timeFormat)
        {
            // The date and time patterns are joined with one space and applied as a single format
            // string.
            return TimeZone.GetLocalTimeById(utc, timeZoneID).ToString(dateFormat + " " + timeFormat);
        }

        /// <summary>
        /// Adds the address unless it is blank or not a valid address.
        /// </summary>
        public static void SafeAdd(this System.Net.Mail.MailAddressCollection addresses, string address)
        {
            addresses.SafeAdd(address, null);
        }

        public static void SafeAdd(this System.Net.Mail.MailAddressCollection addresses, string address, string displayName)
        {
            // Null, empty or whitespace addresses are skipped and others are trimmed. A malformed
            // address is dropped by swallowing FormatException, while other errors still
            // propagate.
            if (string.IsNullOrWhiteSpace(address)) return;
            try
            {
                addresses.Add(new System.Net.Mail.MailAddress(address.Trim(), displayName));
            }
            catch (FormatException) { }
        }

        public static string RemoveNonNumeric(this string s)
        {
            // Null gives an empty string; char.IsDigit keeps any Unicode decimal digit, so "a1-b2
            // 3" gives "123".
            return new string((s ?? string.Empty).Where(char.IsDigit).ToArray());
        }

    }
}
