/*
 * Represents one reading for application 0x11, reported as interval-profile data whose only datum
 * is Present. Create builds an empty instance without reading its state or raw bytes, and
 * GetDefaults returns the base application defaults unchanged.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador {
    public class ActiveID_RENBase : ActiveIDBase {
        public static long BelvadorApplicationID { get { return 0x11; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public override List<Datum> Data {
            get {
                return new List<Datum>() {
                      new Datum("Present", Present)
                };
            }
        }

        /// <summary>
        /// Both arguments are ignored, so Present holds whatever value a freshly constructed
        /// instance carries.
        /// </summary>
        public static ActiveID_RENBase Create(int state, byte[] rawData) {
            ActiveID_RENBase ret = new ActiveID_RENBase();
            return ret;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform) {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            return ret;
        }
    }
}
