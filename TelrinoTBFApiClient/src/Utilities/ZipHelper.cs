/*
 * Packs a directory tree into a zip archive in the temp folder and returns its path. ZipDirectory
 * maps the compression level, then ZipSubdirectory walks the tree recursively, adding each file
 * under a folder path that mirrors its place below the starting directory. The search pattern
 * filters only the top level: a matching subdirectory is included with all of its contents. Each
 * call creates its own ZipFile in the shared field and disposes it when done.
 */
using System.IO;

using Ionic.Zip;
using Ionic.Zlib;

namespace Telrino.TBF.ApiClient.Utilities
{
    public class ZipHelper
    {
        private ZipFile zipFile;

        public ZipHelper()
        {
        }

        /// <summary>
        /// Level -1 means the library default; 0 to 9 map directly to the matching levels; anything
        /// else throws before any file is read.
        /// </summary>
        public string ZipDirectory(DirectoryInfo di, string searchPattern, int compressionLevel = -1)
        {
            zipFile = new ZipFile();

            switch(compressionLevel)
            {
                case 0: 
                    zipFile.CompressionLevel = CompressionLevel.None;
                    break;
                case 1: 
                    zipFile.CompressionLevel = CompressionLevel.Level1;
                    break;
                case 2: 
                    zipFile.CompressionLevel = CompressionLevel.Level2;
                    break;
                case 3: 
                    zipFile.CompressionLevel = CompressionLevel.Level3;
                    break;
                case 4: 
                    zipFile.CompressionLevel = CompressionLevel.Level4;
                    break;
                case 5: 
                    zipFile.CompressionLevel = CompressionLevel.Level5;
                    break;
                case 6: 
                    zipFile.CompressionLevel = CompressionLevel.Level6;
                    break;
                case 7:
                    zipFile.CompressionLevel = CompressionLevel.Level7;
                    break;
                case 8:
                    zipFile.CompressionLevel = CompressionLevel.Level8;
                    break;
                case 9:
                    zipFile.CompressionLevel = CompressionLevel.Level9;
                    break;
                case -1:
                    zipFile.CompressionLevel = CompressionLevel.Default;
                    break;
                default: 
                    throw new ZipException("Invalid zip compression level: " + compressionLevel + ". Level must be within 0-9");
            }

            // The archive is disposed once saved, or when adding or saving fails; before this
            // point it holds no files.
            try
            {
                // Starts with an empty in-archive path so top-level files sit at the archive root.
                ZipSubdirectory(di, searchPattern,  "");

                
                // The archive is named after the directory, so zipping a folder called "logs"
                // writes "logs.zip" in the temp folder, replacing an earlier file of that name.
                string path = Path.GetTempPath() + @"\" + di.Name + ".zip";

                zipFile.Save(path);

                return path;
            }
            finally
            {
                zipFile.Dispose();
            }
        }

        /// <summary>
        /// Adds subdirectories first, then this directory's files, each under pathInZipFile;
        /// recursive calls pass a null pattern so everything below the top level is taken.
        /// </summary>
        private void ZipSubdirectory(DirectoryInfo di, string searchPattern, string pathInZipFile)
        {

            if (searchPattern != null)
            {
                DirectoryInfo[] subDirs = di.GetDirectories(searchPattern, SearchOption.TopDirectoryOnly);
                foreach (DirectoryInfo dirInfo in subDirs)
                {
                    // Extends the in-archive path by one folder name, so a subdirectory "a" inside
                    // "b" gives "\b\a".
                    ZipSubdirectory(dirInfo, null,  pathInZipFile + @"\" + dirInfo.Name);
                }
            }
            else
            {

                DirectoryInfo[] subDirs = di.GetDirectories();

                foreach (DirectoryInfo dirInfo in subDirs)
                {
                    ZipSubdirectory(dirInfo, null,  pathInZipFile + @"\" + dirInfo.Name);
                }
            }


            // The same pattern that picked the subdirectories above also filters the top-level
            // files.
            if (searchPattern != null)
            {
                FileInfo[] files = di.GetFiles(searchPattern, SearchOption.TopDirectoryOnly);
                foreach (FileInfo fileInfo in files)
                {
                    zipFile.AddFile(fileInfo.FullName, pathInZipFile);
                }
            }
            else
            {
                FileInfo[] files = di.GetFiles();
                foreach (FileInfo fileInfo in files)
                {
                    zipFile.AddFile(fileInfo.FullName, pathInZipFile);
                }
            }

        }

    }
}
