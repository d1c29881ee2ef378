using System;
using System.Text;
using EllaTix;

namespace Belvador
{
    public static partial class EnterpriseUpgrade
    {
        /// <summary>
        /// Whether the activation key allows installing the enterprise website at the given path:
        /// the key must be the activation server's answer for this machine (Base64 of
        /// "edition|machine name|start date"), name a known edition other than Expired, and, for
        /// the trial (60 days) and lite (380 days) editions, still be within its term. Anything
        /// else, an empty key or an empty path is refused.
        /// </summary>
        public static bool IsSuccess(string activationKey, string websitePhysicalPath)
        {
            if (string.IsNullOrWhiteSpace(activationKey) || string.IsNullOrWhiteSpace(websitePhysicalPath))
                return false;
            string[] fields;
            try
            {
                fields = Encoding.UTF8.GetString(Convert.FromBase64String(activationKey)).Split('|');
            }
            catch (FormatException)
            {
                return false;
            }
            if (fields.Length < 3 || fields[1] != Environment.MachineName || !Enum.IsDefined(typeof(eProgramLevel), fields[0]))
                return false;
            eProgramLevel level = (eProgramLevel)Enum.Parse(typeof(eProgramLevel), fields[0]);
            if (level == eProgramLevel.Expired)
                return false;
            if (level == eProgramLevel.EnterpriseTrial || level == eProgramLevel.EnterpriseLite)
            {
                DateTime start = fields[2].ToDateTime();
                if (start == DateTime.MinValue || DateTime.Now > start.AddDays(level == eProgramLevel.EnterpriseTrial ? 60 : 380))
                    return false;
            }
            return true;
        }
    }
}
