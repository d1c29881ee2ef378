// Stand-in for the report blob storage (a cloud storage account that cannot be had here). It keeps
// each file in a local folder instead: the folder named by the setting StorageFolder, or
// "ReportStorage" under the system's temp folder when that is not set. A blob path such as
// "reportfile/{GUID}/{file}" becomes the same sub-folders under that folder.
using System.IO;

namespace Belvador
{
    public static class AzureTempFile
    {
        public static string StorageFolder
        {
            get
            {
                string folder = ConfigData.AppSettings("StorageFolder");
                return string.IsNullOrWhiteSpace(folder) ? Path.Combine(Path.GetTempPath(), "ReportStorage") : folder;
            }
        }

        public static void UploadFile(byte[] data, string fileName, string folder)
        {
            string dir = LocalPath(folder);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, fileName), data);
        }

        /// <summary>
        /// Deletes the file if it is there, like deleting a blob only if it exists.
        /// </summary>
        public static void DeleteFile(string path)
        {
            string file = LocalPath(path);
            if (File.Exists(file)) File.Delete(file);
        }

        static string LocalPath(string blobPath)
        {
            return Path.Combine(StorageFolder, blobPath.Trim('/').Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
