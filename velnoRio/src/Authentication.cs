/*
 * Reads a per-machine key file stored next to the assembly to report the licensed program level
 * and its expiry date, and reports a sensor count cached for ten minutes. ProgramLevel and
 * EnterpriseKillDate each rebuild the file name and parse the file on their own, so either can be
 * called alone; each stores its result in a public static field and returns it.
 */
using System;
using Belvador;

namespace velnoRio
{
    public class Authentication
    {

        public static eProgramLevel _ProgramLevel;
        public static DateTime _EnterpriseKillDate;
        private static Int32 _SensorCount;

        public static Belvador.eProgramLevel ProgramLevel()
        {
          string DLLDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(Program)).Location);
          // The key file is named after the machine: its UTF-8 name in Base64 with the trailing
          // '=' padding removed, plus ".ky". For example, a machine named AB gives QUI.ky.
          string keyFileName = System.IO.Path.Combine(DLLDir, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName)).TrimEnd('=') + ".ky");

          if (System.IO.File.Exists(keyFileName))
          {
            string fileCont = System.IO.File.ReadAllText(keyFileName);
            // The file holds Base64 text that decodes to pipe-separated fields: the level name,
            // the machine name, and (read only by the expiry check) a date.
            string[] values = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(fileCont)).Split('|');

            Belvador.eProgramLevel level;
            // A key made for another machine fails the name check. If any check fails, the field
            // keeps whatever value it held before.
            if (values.Length >= 2 && values[1] == System.Environment.MachineName && Enum.TryParse(values[0], out level))
              _ProgramLevel = level;

          }
          else
            _ProgramLevel = eProgramLevel.NKR;

          return _ProgramLevel;
        }

        public static DateTime EnterpriseKillDate()
        {
          string DLLDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(Program)).Location);
          string keyFileName = System.IO.Path.Combine(DLLDir, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName)).TrimEnd('=') + ".ky");

          if (System.IO.File.Exists(keyFileName))
          {
            string fileCont = System.IO.File.ReadAllText(keyFileName);
            string[] values = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(fileCont)).Split('|');

            Belvador.eProgramLevel level;
            // The date needs a third field, so a key with only two fields leaves the previous
            // expiry unchanged.
            if (values.Length >= 3 && values[1] == System.Environment.MachineName && Enum.TryParse(values[0], out level))
            {
              DateTime KeyDate = Convert.ToDateTime(values[2]);
              // Trial keys expire 60 days after the key date and Lite keys 380 days after it. The
              // other listed Enterprise levels get 99 years, and any other level expires at once,
              // at the current UTC time.
              switch (level)
              {
                case eProgramLevel.EnterpriseTrial:
                  _EnterpriseKillDate = KeyDate.AddDays(60);
                  break;
                case eProgramLevel.EnterpriseLite:
                  _EnterpriseKillDate = KeyDate.AddDays(380);
                  break;
                case eProgramLevel.EnterpriseBasic:
                  _EnterpriseKillDate = KeyDate.AddYears(99);
                  break;
                case eProgramLevel.Enterprise_1000:
                  _EnterpriseKillDate = KeyDate.AddYears(99);
                  break;
                case eProgramLevel.EnterpriseAdvanced:
                  _EnterpriseKillDate = KeyDate.AddYears(99);
                  break;
                case eProgramLevel.Enterprise_5000:
                  _EnterpriseKillDate = KeyDate.AddYears(99);
                  break;
                case eProgramLevel.EnterpriseUnlimited:
                  _EnterpriseKillDate = KeyDate.AddYears(99);
                  break;
                default:
                  _EnterpriseKillDate = DateTime.UtcNow;
                  break;
              }
            }
          }
          else
            _EnterpriseKillDate = DateTime.UtcNow;

          return _EnterpriseKillDate;
        }

        public static Int32 SensorCount()
        {
          try
          {
            _SensorCount = TimedCache.RetrieveObject<Int32>("SensorCount");

            // A retrieved value of zero or less forces a fresh count. Only a positive count is
            // cached, for ten minutes, so a zero result is counted again on every call.
            if (_SensorCount <= 0)
            {
              _SensorCount = Belvador.Sensor.totalCount();

              if (_SensorCount > 0)
                TimedCache.AddObjectToCach("SensorCount", _SensorCount, new TimeSpan(0, 10, 0));
            }
          }
          catch { }
          // Exceptions are swallowed, so the method returns whatever the static field last held,
          // which may be zero.
          return _SensorCount;
        }

    }
}
