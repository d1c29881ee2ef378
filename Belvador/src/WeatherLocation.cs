/*
 * Keeps one observed place as a database row: its postal code, its coordinates, the station id
 * serving it, a failure count and a bad-location flag. It also holds the fields of the latest
 * saved observation. The DBClass and DBProp attributes give the table, the column names and the
 * string length caps. The static loaders fetch one row by key, fetch every row, or look up a row
 * by its coordinate pair, all through BaseDBObject's generic methods. Numeric and date fields
 * start at MinValue sentinels, not at zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A place (postal code, coordinates) whose weather is observed, its nearest weather station
    /// and the latest observation saved for it.
    /// </summary>
    [DBClass("WeatherLocation")]
    public partial class WeatherLocation : BaseDBObject
    {
        [DBProp("WeatherLocationID", IsPrimaryKey = true)]
        public long WeatherLocationID
        {
            get { return _WeatherLocationID; }
            set { _WeatherLocationID = value; }
        }
        private long _WeatherLocationID = long.MinValue;

        [DBProp("PostalCode", MaxLength = 20)]
        public string PostalCode
        {
            get { return _PostalCode; }
            set { _PostalCode = value; }
        }
        private string _PostalCode = string.Empty;

        [DBProp("Latitude")]
        public double Latitude
        {
            get { return _Latitude; }
            set { _Latitude = value; }
        }
        /// <summary>
        /// double.MinValue marks a coordinate not yet known; 0 cannot serve, since it is a real
        /// latitude or longitude.
        /// </summary>
        private double _Latitude = double.MinValue;

        [DBProp("Longitude")]
        public double Longitude
        {
            get { return _Longitude; }
            set { _Longitude = value; }
        }
        private double _Longitude = double.MinValue;

        [DBProp("WeatherStationID", MaxLength = 20)]
        public string WeatherStationID
        {
            get { return _WeatherStationID; }
            set { _WeatherStationID = value; }
        }
        private string _WeatherStationID = string.Empty;

        [DBProp("FailedCount")]
        public int FailedCount
        {
            get { return _FailedCount; }
            set { _FailedCount = value; }
        }
        private int _FailedCount = 0;

        [DBProp("IsBadLocation")]
        public bool IsBadLocation
        {
            get { return _IsBadLocation; }
            set { _IsBadLocation = value; }
        }
        private bool _IsBadLocation = false;

        [DBProp("ObservationDate")]
        public DateTime ObservationDate
        {
            get { return _ObservationDate; }
            set { _ObservationDate = value; }
        }
        /// <summary>
        /// DateTime.MinValue means no observation has been stored for the place.
        /// </summary>
        private DateTime _ObservationDate = DateTime.MinValue;

        [DBProp("Temperature")]
        public double Temperature
        {
            get { return _Temperature; }
            set { _Temperature = value; }
        }
        /// <summary>
        /// double.MinValue stands for no reading, since 0 is a valid temperature; DewPoint,
        /// RelativeHumidity and WindSpeed use the same sentinel.
        /// </summary>
        private double _Temperature = double.MinValue;

        [DBProp("DewPoint")]
        public double DewPoint
        {
            get { return _DewPoint; }
            set { _DewPoint = value; }
        }
        private double _DewPoint = double.MinValue;

        [DBProp("RelativeHumidity")]
        public double RelativeHumidity
        {
            get { return _RelativeHumidity; }
            set { _RelativeHumidity = value; }
        }
        private double _RelativeHumidity = double.MinValue;

        [DBProp("WindSpeed")]
        public double WindSpeed
        {
            get { return _WindSpeed; }
            set { _WindSpeed = value; }
        }
        private double _WindSpeed = double.MinValue;

        [DBProp("WindDirection", MaxLength = 20)]
        public string WindDirection
        {
            get { return _WindDirection; }
            set { _WindDirection = value; }
        }
        private string _WindDirection = string.Empty;

        [DBProp("Weather", MaxLength = 100)]
        public string Weather
        {
            get { return _Weather; }
            set { _Weather = value; }
        }
        private string _Weather = string.Empty;

        public static WeatherLocation Load(long id)
        {
            return BaseDBObject.Load<WeatherLocation>(id);
        }

        public static List<WeatherLocation> LoadAll()
        {
            // Returns every WeatherLocation row the generic loader finds, with no filter.
            return LoadAll<WeatherLocation>();
        }

        public static WeatherLocation LoadByLatitudeAndLongitude(double latitude, double longitude)
        {
            // Column names and values are paired by position, so Latitude goes with latitude and
            // Longitude with longitude; reordering one array without the other mismatches them.
            List<WeatherLocation> list = LoadByForeignKeys<WeatherLocation>(new string[] { "Latitude", "Longitude" }, new object[] { latitude, longitude });
            // Gives the first row of the result, or null when none matches, so a caller must check
            // for null before reading fields.
            return list.Count > 0 ? list[0] : null;
        }
    }
}
