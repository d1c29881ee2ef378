using System.IO;
using System.IO.Compression;

namespace Belvador
{
    public static partial class ZipArchiveExtensions
    {
        /// <summary>
        /// Extracts the entries of the archive whose path starts with entryPath (all of them when
        /// it is empty) into destinationDirectoryName, keeping their folders. Existing files are
        /// replaced only when overwrite is true. Returns whether any entry was extracted.
        /// </summary>
        public static bool ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, bool overwrite, string entryPath)
        {
            int extracted = 0;
            using (ZipArchive archive = ZipFile.OpenRead(sourceArchiveFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (!entry.FullName.StartsWith(entryPath ?? string.Empty))
                        continue;
                    string target = Path.Combine(destinationDirectoryName, entry.FullName);
                    // Folder entries end in '/' and have no name.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, overwrite);
                    extracted++;
                }
            }
            return extracted > 0;
        }
    }
}
