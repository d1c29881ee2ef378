/*
 * Reads a per-station XML file from the folder in weatherFileDirectoryPath and copies its readings
 * onto a stored weather location. SaveWeatherObservationForWeatherLocation reloads the location
 * record, settles on a station, and parses the file's root element. It writes the record back only
 * when the file's observation time is later than the stored one. ObservationValue supplies each
 * optional field's text, or null when the element is absent.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Belvador;
using EllaTix;

namespace AutomatedTasks
{
    public partial class WeatherActivityObservation
    {
        /// <summary>
        /// Saves the station's current observation (its file {station}.xml from the extracted
        /// bundle) on the stored location when it is newer than the one saved; an empty station
        /// is the one just assigned to the stored record.
        /// </summary>
        private static void SaveWeatherObservationForWeatherLocation(WeatherLocation weatherLocation, string stationID)
        {
            // Only the ID of the passed object is used; every change goes to this freshly loaded
            // record.
            WeatherLocation stored = WeatherLocation.Load(weatherLocation.WeatherLocationID);
            if (string.IsNullOrWhiteSpace(stationID))
                stationID = stored.WeatherStationID;
            string path = Path.Combine(weatherFileDirectoryPath, stationID + ".xml");
            // This check runs after the fallback because the stored station can also be blank; a
            // missing file also leaves the record untouched.
            if (string.IsNullOrWhiteSpace(stationID) || !File.Exists(path))
                return;

            XElement observation = XDocument.Load(path).Root;
            // Unlike the fields below, this element is read directly rather than through
            // ObservationValue.
            DateTime observationDate = WeatherDateToUTC(observation.Element("observation_time_rfc822").Value);
            // An equal time also returns, so processing the same file twice saves only once.
            if (observationDate <= stored.ObservationDate)
                return;

            stored.WeatherStationID = stationID;
            stored.ObservationDate = observationDate;
            stored.Temperature = ObservationValue(observation, "temp_f").ToDouble();
            stored.DewPoint = ObservationValue(observation, "dewpoint_f").ToDouble();
            stored.RelativeHumidity = ObservationValue(observation, "relative_humidity").ToDouble();
            stored.WindSpeed = ObservationValue(observation, "wind_mph").ToDouble();
            stored.WindDirection = ObservationValue(observation, "wind_dir");
            stored.Weather = ObservationValue(observation, "weather");
            stored.Save();
        }

        private static string ObservationValue(XElement observation, string name)
        {
            XElement element = observation.Element(name);
            // A missing element yields null rather than an empty string.
            return element != null ? element.Value : null;
        }
    }
}
