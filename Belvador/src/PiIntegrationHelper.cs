using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace Belvador
{
    /// <summary>
    /// Sends sensor data to a PI system through its OMF (message format) endpoint, the Url of an
    /// external data subscription: a type per sensor application, a container per sensor, then the
    /// readings as data values.
    /// </summary>
    public static partial class PiIntegrationHelper
    {
        public static string GetType(long applicationID)
        {
            return "[{\"id\":\"" + TypeID(applicationID) + "\",\"type\":\"object\",\"classification\":\"dynamic\",\"properties\":{\"Time\":{\"type\":\"string\",\"format\":\"date-time\",\"isindex\":true},\"Data\":{\"type\":\"string\"}}}]";
        }

        public static string GetContainer(Sensor sensor)
        {
            return "[{\"id\":\"" + sensor.SensorID + "\",\"typeid\":\"" + TypeID(sensor.ApplicationID) + "\"}]";
        }

        public static string GetData(PacketCache cache)
        {
            return "[" + string.Join(",", cache.DataMessages.GroupBy(m => m.SensorID).Select(sensor =>
                "{\"containerid\":\"" + sensor.Key + "\",\"values\":[" + string.Join(",", sensor.Select(m =>
                    "{\"Time\":\"" + m.MessageDate.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + "\",\"Data\":\"" + (m.Data ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}")) + "]}")) + "]";
        }

        /// <summary>
        /// Posts one OMF message; messageType is "type", "container" or "data", action e.g. "create".
        /// </summary>
        public static string SendCall(ExternalDataSubscription subscription, string body, string messageType, string action)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers["messagetype"] = messageType;
                client.Headers["action"] = action;
                client.Headers["messageformat"] = "JSON";
                client.Headers["omfversion"] = "1.0";
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(subscription.Url, "POST", body);
            }
        }

        private static string TypeID(long applicationID)
        {
            return "BelvadorApplication" + applicationID;
        }
    }
}
