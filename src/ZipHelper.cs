using System.IO;
using System.IO.Compression;

namespace AutoUpdater
{
    static class ZipHelper
    {
        // Extract every entry of the zip into the folder, replacing files that are there
        public static void UnZip(string zipFile, string folder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(folder, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name != "")
                    {
                        entry.ExtractToFile(path, true);
                    }
                }
            }
        }
    }
}
