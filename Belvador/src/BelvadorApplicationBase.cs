using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Belvador
{
    /// <summary>
    /// The server's view of a sensor application: the reading decoded by the application's class
    /// from the 002 registry (_ApplicationBase.GetType), serialized for DataMessage.Data, and the
    /// action control commands queued for a sensor.
    /// </summary>
    public partial class BelvadorApplicationBase
    {
        public _ApplicationBase Application { get; private set; }

        protected BelvadorApplicationBase(_ApplicationBase application)
        {
            Application = application;
        }

        /// <summary>
        /// Decodes the raw reading that starts at offset; the byte before it is the sensor's state.
        /// </summary>
        public static BelvadorApplicationBase CreateBelvadorApplication(byte[] data, int offset, long applicationID)
        {
            int state = offset > 0 ? data[offset - 1] : 0;
            byte[] rawData = new byte[data.Length - offset];
            Array.Copy(data, offset, rawData, 0, rawData.Length);

            _ApplicationBase application = _ApplicationBase.CreateApplicationBase(state, rawData, applicationID);
            if (application is TemperatureBase)
                return new Temperature((TemperatureBase)application);
            return new BelvadorApplicationBase(application);
        }

        /// <summary>
        /// The reading's values in the order of the application's Data, separated by "|", numbers
        /// in invariant culture (for example "22.5" or "1|0.25").
        /// </summary>
        public string Serialize()
        {
            return string.Join("|", Application.Data.Select(d => Convert.ToString(d.Data, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The action control frames queued for the sensor.
        /// </summary>
        public static List<byte[]> ActionControlCommand(Sensor sensor, string version)
        {
            return sensor.ActionControlCommands;
        }

        public static bool ActionControlCommandIsUrgent(Sensor sensor, string version)
        {
            return sensor.ActionControlCommandIsUrgent;
        }
    }

    /// <summary>
    /// A temperature reading whose value the server may correct before it is stored.
    /// </summary>
    public class Temperature : BelvadorApplicationBase
    {
        public Temperature(TemperatureBase application) : base(application) { }

        public double Temp
        {
            get { return ((TemperatureBase)Application).Temp; }
            set { ((TemperatureBase)Application).Temp = value; }
        }
    }
}
