/*
 * Refreshes weather observations for stored weather locations when the matching scheduled task is
 * due. Run first starts an asynchronous download of an observations zip, and the completion
 * callback extracts it into a configured directory while the static ExtractionStarted marks an
 * extraction in progress. Run then walks each location within a 55-minute limit. For each it
 * geocodes missing coordinates from the postal code, looks up a weather station when none is set
 * and saves an observation. WeatherDateToUTC turns observation date strings with a numeric offset
 * into UTC.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading;
using System.Linq;
using System.Net;
using System.IO;
using System.Globalization;
using System.IO.Compression;
using EllaTix;
using System.ComponentModel;
using Belvador;
using Newtonsoft.Json;

namespace AutomatedTasks
{
    public partial class WeatherActivityObservation
    {
        /// <summary>
        /// Both paths are read from app settings once, when the type is initialized, and are shared
        /// by every instance and by the download callback.
        /// </summary>
        private static string weatherZipFilePath = ConfigData.AppSettings("WeatherZipFilePath");
        private static string weatherFileDirectoryPath = ConfigData.AppSettings("WeatherFileExtractionPath");
        private static DateTime LastZipFileUpdate = File.GetLastWriteTimeUtc(weatherZipFilePath);
        /// <summary>
        /// DateTime.MinValue means no extraction is running; the value is set when a download
        /// starts and reset by the callback on failure, on cancellation or after extraction.
        /// </summary>
        private static DateTime ExtractionStarted = DateTime.MinValue;
        public void Run()
        {
            DateTime now = DateTime.UtcNow;

            bool canRun = true;
            foreach (ScheduledTasks scheduledTask in ScheduledTasks.LoadAll())
            {
                if (scheduledTask.ClassName.EndsWith("WeatherActivityObservation") && scheduledTask.Ready())
                {
                    canRun = false;
                    scheduledTask.MarkAsRan();
                    break;
                }
            }
            if (canRun)
                return;

            // Errors from starting the download or from loading locations reach the outer catch,
            // which discards them without logging; per-location errors are logged inside the loop.
            try
            {
                // Returns as soon as the download has started; extraction happens later on the
                // completion callback, possibly while the loop below is running.
                Process_DownloadWeatherXML();

                // we want to bail out after 55 minutes
                DateTime processingAbortTime = DateTime.UtcNow.AddMinutes(55);

                // load weather locations
                List<WeatherLocation> weatherLocations = WeatherLocation.LoadAll();
                // The download call has just set ExtractionStarted, so unless the callback already
                // cleared it this pauses three seconds once; it does not wait for extraction to
                // finish.
                if (ExtractionStarted.AddMinutes(1) > DateTime.UtcNow)
                    System.Threading.Thread.Sleep(3000);

                foreach (WeatherLocation weatherLocation in weatherLocations)
                {
                    try
                    {
                        // skip locations flagged as bad
                        if (weatherLocation.IsBadLocation)
                        {
                            continue;
                        }

                        // If we have a job that has spent enough time processing, kill
                        if (processingAbortTime < DateTime.UtcNow)
                        {
                            break;
                        }

                        // geocode Missing Lat / Lon
                        string geoCodeURL = String.Empty;
                        // Double.MinValue marks a missing coordinate; either one missing triggers
                        // geocoding from the postal code.
                        if (weatherLocation.Latitude == Double.MinValue || weatherLocation.Longitude == Double.MinValue)
                        {
                            geoCodeURL = String.Format(ConfigData.AppSettings("WeatherGeocodeURL", "http://maps.googleapis.com/maps/api/geocode/xml?address={0} USA"), weatherLocation.PostalCode);
                            XDocument geoCodeDoc = XDocument.Load(geoCodeURL);
                            // If the response lacks result/geometry/location, Element returns null
                            // and the chained access throws, which the per-location catch logs.
                            XElement geometry = geoCodeDoc.Root.Element("result").Element("geometry").Element("location");
                            weatherLocation.Latitude = geometry.Element("lat").Value.ToDouble();
                            weatherLocation.Longitude = geometry.Element("lng").Value.ToDouble();

                            // if after the geocode call, we still didn't get the correct lat and lon
                            if (weatherLocation.Latitude == Double.MinValue && weatherLocation.Longitude == Double.MinValue)
                            {
                                continue;
                            }
                            
                            weatherLocation.Save();
                        }

                        // assign a weather station to the weatherLocation
                        if (weatherLocation.Latitude != Double.MinValue && weatherLocation.Longitude != Double.MinValue)
                        {
                            string weatherStationID = weatherLocation.WeatherStationID;
                            if (!string.IsNullOrWhiteSpace(weatherStationID))
                            {
                                SaveWeatherObservationForWeatherLocation(weatherLocation, weatherStationID);
                            }
                            else
                            {
                                // The station is stored on the location record found by these
                                // coordinates, which AssignWeatherStationToWeatherLocation loads
                                // and saves itself.
                                AssignWeatherStationToWeatherLocation(weatherLocation.Latitude, weatherLocation.Longitude);
                                SaveWeatherObservationForWeatherLocation(weatherLocation, weatherStationID);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Log("WeatherActivityObservation.run weather locationid = "+weatherLocation.WeatherLocationID+" ");
                    }

                }
            }
            catch (Exception )
            {
            }
        }

        #region Download and Extract

        /// <summary>
        /// Typed shape for the station JSON, whose observation data sits under currentobservation;
        /// every value is kept as a string.
        /// </summary>
        internal class WeatherObservedModel
        {
            public currentObservationModel currentobservation { get; set; }
        }
        internal class currentObservationModel
        {
            public string id { get; set; }
            public string name { get; set; }
            public string elev { get; set; }
            public string latitude { get; set; }
            public string longitude { get; set; }
            public string Date { get; set; }
            public string Temp { get; set; }
            public string Dewp { get; set; }
            public string Relh { get; set; }
            public string Winds { get; set; }
            public string Windd { get; set; }
            public string Gust { get; set; }
            public string Weather { get; set; }
            public string Weatherimage { get; set; }
            public string Visibility { get; set; }
            public string Altimeter { get; set; }
            public string SLP { get; set; }
            public string timezone { get; set; }
            public string state { get; set; }
            public string WindChill { get; set; }
        }

        /// <summary>
        /// Sets ExtractionStarted and wires the completion handler before starting, so the handler
        /// cannot run before the flag is set; DownloadFileAsync returns immediately and writes to
        /// weatherZipFilePath.
        /// </summary>
        private static void Process_DownloadWeatherXML()
        {
            using (var Client = new WebClient())
            {
                Client.Headers.Add("user-agent", "MyApplication/v1.0 (http://www.sensorportal.example; ops@sensorportal.example)");
                Console.WriteLine("Download initiated");
                ExtractionStarted = DateTime.UtcNow;
                Client.DownloadFileCompleted += new AsyncCompletedEventHandler(ExtractDownloadedZipFile);
                Client.DownloadFileAsync(new Uri(ConfigData.AppSettings("WeatherObservationsURL", "http://w1.weather.gov/xml/current_obs/all_xml.zip")), weatherZipFilePath);
            }
        }
        /// <summary>
        /// Completion callback for the zip download. On error or cancellation it logs any error,
        /// clears the flag and extracts nothing. Otherwise it extracts entry by entry with
        /// overwrite into an existing directory, or all at once when the directory must be created.
        /// </summary>
        private static void ExtractDownloadedZipFile(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                if (e.Error != null)
                    ExceptionLog.Log(e.Error);
                ExtractionStarted = DateTime.MinValue;
                return;
            }
            // unable to use overwrite because not using the current version of System.IO.Compression
            if (Directory.Exists(weatherFileDirectoryPath))
            {
                string baseDirectory = Path.GetFullPath(weatherFileDirectoryPath);
                // A trailing separator keeps the prefix check exact: for base /data/wx/, an entry
                // ../wx2/a.xml resolves to /data/wx2/a.xml and fails, but it would pass against
                // /data/wx.
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDirectory.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    baseDirectory += Path.DirectorySeparatorChar;

                using (ZipArchive archive = ZipFile.OpenRead(weatherZipFilePath))
                {
                    foreach (ZipArchiveEntry fileInArchive in archive.Entries)
                    {
                        // Entries with an empty Name are directory entries and are skipped, since
                        // ExtractToFile writes files only.
                        if (fileInArchive.Name != "")
                            try
                            {
                                string path = Path.GetFullPath(Path.Combine(baseDirectory, fileInArchive.FullName));
                                // Each entry's resolved path must stay inside the extraction
                                // directory; an entry that leaves it, or fails to extract, is
                                // logged and the loop goes on to the next entry.
                                if (!path.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                                    throw new IOException("Zip entry " + fileInArchive.FullName + " lies outside the extraction directory.");
                                fileInArchive.ExtractToFile(path, true);
                            }
                            catch (Exception extractEx)
                            {
                                ExceptionLog.Log(extractEx);
                            }
                    }
                }
            }
            else
            {
                // With no directory yet, ExtractToDirectory creates it and extracts the archive in
                // one call.
                ZipFile.ExtractToDirectory(weatherZipFilePath, weatherFileDirectoryPath);
            }
            ExtractionStarted = DateTime.MinValue;
        }
        #endregion
        /// <summary>
        /// Loads the location stored at these coordinates, asks the forecast service for a current
        /// observation there, and saves the station id on that record. A null currentobservation
        /// counts as a miss: FailedCount goes 1, 2, 3 on successive misses, and the third marks the
        /// location bad, which makes Run skip it. A success resets the count to 0.
        /// </summary>
        private static void AssignWeatherStationToWeatherLocation(double latitude, double longitude)
        {
            WeatherLocation weatherLocation = WeatherLocation.LoadByLatitudeAndLongitude(latitude, longitude);

            using (var Client = new WebClient())
            {
                Client.Headers.Add("user-agent", "MyApplication/v1.0 (http://www.sensorportal.example; ops@sensorportal.example)");
                string weatherStationJSONString = Client.DownloadString(String.Format(ConfigData.AppSettings("WeatherStationURL", "http://forecast.weather.gov/MapClick.php?lat={0}&lon={1}&FcstType=json"), latitude, longitude));
                dynamic weatherStationInformation = JsonConvert.DeserializeObject(weatherStationJSONString);
                dynamic weatherObservedModel = weatherStationInformation.currentobservation;

                if (weatherObservedModel != null)
                {
                    weatherLocation.WeatherStationID = weatherObservedModel.id;
                    weatherLocation.FailedCount = 0;
                }
                else
                {
                    weatherLocation.FailedCount++;
                    if (weatherLocation.FailedCount > 2) weatherLocation.IsBadLocation = true;
                    ExtentionMethods.Log(new Exception(), "Unable to find weather station for Postal Code: " + weatherLocation.PostalCode + ", Latitude: " + latitude + ", Longitude: " + longitude);
                    Console.WriteLine("Unable to find weather station for Postal Code: " + weatherLocation.PostalCode + ", Latitude: " + latitude + ", Longitude: " + longitude);
                }
                weatherLocation.Save();
            }
        }

        private static DateTime WeatherDateToUTC(string WeatherDate)
        {
            // A few samples that need to work:
            // - Fri, 27 Feb 2015 21:35:00 -0500
            // - 12 May 2015 07:05:00 -0500
            // - Tue, 10 Jun 2008 06:53:00 +1200

            string[] DateParts = WeatherDate.Split(' ');
            // A date without the weekday has five parts; prepending an empty part shifts it so
            // day, month, year, time and offset always sit at indexes 1 to 5.
            if (DateParts.Length == 5)
            {
                DateParts = new[] { String.Empty }.Concat(DateParts).ToArray();
            }

            var day = DateParts[1];
            // The month abbreviation is parsed alone with the invariant culture, giving 1 to 12.
            var month = DateTime.ParseExact(DateParts[2], "MMM", CultureInfo.InvariantCulture).Month;
            var year = Convert.ToInt32(DateParts[3]);

            var hour = Convert.ToInt32(DateParts[4].Split(':')[0]);
            var min = Convert.ToInt32(DateParts[4].Split(':')[1]);
            string hourstring = hour.ToString();
            if (hour < 10)
            {
                hourstring = "0" + hourstring;
            }


            // Builds a string like "2015-2-27T21:35" (minutes zero-padded, "07:05"). The month is
            // not zero-padded, and Convert.ToDateTime parses it with the current culture.
            string stringDateToParse = year.ToString() + "-" + month.ToString() + "-" + day + "T" + hourstring + ":" + min.ToString("00");

            // The offset has a sign, two hour digits and two minute digits: -0500 gives 5 hours
            // and 0 minutes, 300 minutes in total.
            string timezone = DateParts[5];

            string offsetDirection = timezone.Substring(0, 1);
            int offsetHour = Convert.ToInt32( timezone.Substring(1, 2));
            int offsetMinute = Convert.ToInt32(timezone.Substring(3, 2));
            int totalOffset = (offsetHour * 60) + offsetMinute;
            // UTC is local time minus the offset, so a + offset is subtracted and a - offset
            // added: 21:35 at -0500 becomes 02:35 the next day, and 06:53 at +1200 becomes 18:53
            // the day before.
            if (offsetDirection == "+")
            {
                totalOffset = totalOffset * -1;
            }

            DateTime utcTime = Convert.ToDateTime(stringDateToParse).AddMinutes(totalOffset);

            return utcTime;
        }
    }
}
