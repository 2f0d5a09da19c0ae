using System;
using System.IO;

namespace ElreVan.Utilities
{
    public static class FileUtil
    {
        /// <summary>
        /// Copies the files of sourcePath into destinationPath, creating it, and its subfolders
        /// too unless copySubFolders is false. Returns false when a copy fails, for example on an
        /// existing file without overwrite.
        /// </summary>
        public static bool CopyDirectory(string sourcePath, string destinationPath, bool overwrite, bool copySubFolders = true)
        {
            Tracer.LogEntrace(sourcePath, destinationPath, overwrite, copySubFolders);
            bool result = true;
            try
            {
                Directory.CreateDirectory(destinationPath);
                foreach (string file in Directory.GetFiles(sourcePath))
                {
                    File.Copy(file, Path.Combine(destinationPath, Path.GetFileName(file)), overwrite);
                }
                if (copySubFolders)
                {
                    foreach (string folder in Directory.GetDirectories(sourcePath))
                    {
                        result &= CopyDirectory(folder, Path.Combine(destinationPath, Path.GetFileName(folder)), overwrite, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                result = false;
            }
            Tracer.LogExit(result);
            return result;
        }
    }
}
