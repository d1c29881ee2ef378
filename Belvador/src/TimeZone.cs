/*
 * Converts times between UTC and a stored zone whose SystemName is an operating-system zone id.
 * Both converters go through Info, which reloads the row on each call. Info uses UTC when the id
 * is long.MinValue, when no row comes back, or when SystemName is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A time zone accounts are set to; SystemName is the operating system's zone id
    /// (e.g. "America/Chicago" or "Central Standard Time").
    /// </summary>
    [DBClass("TimeZone")]
    public partial class TimeZone : BaseDBObject
    {
        [DBProp("TimeZoneID", IsPrimaryKey = true)]
        public long TimeZoneID
        {
            get { return _TimeZoneID; }
            set { _TimeZoneID = value; }
        }
        private long _TimeZoneID = long.MinValue;

        [DBProp("DisplayName", MaxLength = 255)]
        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }
        private string _DisplayName = string.Empty;

        [DBProp("SystemName", MaxLength = 255)]
        public string SystemName
        {
            get { return _SystemName; }
            set { _SystemName = value; }
        }
        private string _SystemName = string.Empty;

        public static TimeZone Load(long id)
        {
            return BaseDBObject.Load<TimeZone>(id);
        }

        /// <summary>
        /// The zone's TimeZoneInfo; UTC for an unknown zone.
        /// </summary>
        private static TimeZoneInfo Info(long timeZoneID)
        {
            TimeZone zone = timeZoneID != long.MinValue ? Load(timeZoneID) : null;
            if (zone == null || string.IsNullOrEmpty(zone.SystemName))
                return TimeZoneInfo.Utc;
            // An unknown SystemName makes FindSystemTimeZoneById throw instead of falling back to
            // UTC.
            return TimeZoneInfo.FindSystemTimeZoneById(zone.SystemName);
        }

        public static DateTime GetLocalTimeById(DateTime utc, long timeZoneID)
        {
            // Forcing Utc keeps a Local input from making ConvertTimeFromUtc throw; 18:00 UTC in
            // January in Central Standard Time gives 12:00.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), Info(timeZoneID));
        }

        public static DateTime GetUTCFromLocalById(DateTime local, long timeZoneID)
        {
            // Unspecified means the value is read as the zone's wall clock; a time skipped at a
            // daylight-saving change makes ConvertTimeToUtc throw.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), Info(timeZoneID));
        }
    }
}
