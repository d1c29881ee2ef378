using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A file a sensor uploaded through its gateway in chunks (response 9).
    /// </summary>
    [DBClass("SensorFile")]
    public partial class SensorFile : BaseDBObject
    {
        [DBProp("SensorFileID", IsPrimaryKey = true)]
        public long SensorFileID
        {
            get { return _SensorFileID; }
            set { _SensorFileID = value; }
        }
        private long _SensorFileID = long.MinValue;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = 0;

        [DBProp("FileSize")]
        public int FileSize
        {
            get { return _FileSize; }
            set { _FileSize = value; }
        }
        private int _FileSize = 0;

        [DBProp("ChunkSize")]
        public int ChunkSize
        {
            get { return _ChunkSize; }
            set { _ChunkSize = value; }
        }
        private int _ChunkSize = 0;

        [DBProp("Date")]
        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        private DateTime _Date = DateTime.MinValue;

        [DBProp("FileData")]
        public byte[] FileData
        {
            get { return _FileData; }
            set { _FileData = value; }
        }
        private byte[] _FileData = null;

        /// <summary>
        /// Files older than this are removed by DeleteOld.
        /// </summary>
        private const int KeepDays = 30;

        /// <summary>
        /// Places chunk number chunkIndex (the first is 1) at its offset in the file.
        /// </summary>
        public void AddChunk(int chunkIndex, byte[] chunk)
        {
            if (FileData == null)
                FileData = new byte[FileSize];
            int offset = (chunkIndex - 1) * ChunkSize;
            Array.Copy(chunk, 0, FileData, offset, Math.Min(chunk.Length, FileData.Length - offset));
        }

        /// <summary>
        /// Removes the files dated more than KeepDays ago.
        /// </summary>
        public static void DeleteOld()
        {
            IDbCommand cmd = Database.GetDBCommand("DELETE FROM SensorFile WHERE Date < @Date");
            cmd.Parameters.Add(Database.GetParameter("@Date", Database.ToDBValue(DateTime.UtcNow.AddDays(-KeepDays), null)));
            Database.ExecuteNonQuery(cmd);
        }
    }
}
