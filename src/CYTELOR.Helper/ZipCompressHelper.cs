/*
 * Wraps the DotNetZip library to create, extend and extract zip archives, with optional WinZip
 * AES-256 passwords. Short overloads of each method work out default paths and flags, then pass
 * them to the full overload, which checks its arguments and does the work inside one disposed
 * ZipFile. Archive entries take either the bare file name or a root folder named after the source
 * folder. Before any extraction, the entries that will be written are checked against the output
 * folder, and one bad entry stops the whole extraction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Ionic.Zip;

namespace CYTELOR.Helper
{
    /// <summary>
    /// NET4.5 OR LATER SUPPORTED.
    /// </summary>
    public class ZipCompressHelper
    {
        /// <summary>
        /// Single shared instance set once by the static constructor; the private constructor keeps
        /// other code from creating more.
        /// </summary>
        public static ZipCompressHelper Instance;
        private const String ZipFileExtention = ".zip";

        static ZipCompressHelper()
        {
            Instance = new ZipCompressHelper();
        }

        private ZipCompressHelper()
        {

        }

        /// <summary>
        /// COMPRESS A FILE.
        /// </summary>
        /// <param name="inputFilePath"></param>
        public void CompressFile(String inputFilePath)
        {
            CompressFile(inputFilePath, String.Empty);
        }

        /// <summary>
        /// COMPRESS A FILE WITH PASSWORD.
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="password"></param>
        public void CompressFile(String inputFilePath, String password)
        {
            String sourceFolder = Directory.GetParent(inputFilePath).FullName;
            // Swaps the source extension for .zip beside the source, e.g. "C:\in\report.txt" gives
            // "C:\in\report.zip".
            String zipFileName = Path.GetFileNameWithoutExtension(inputFilePath) + ZipFileExtention;
            this.CompressFile(inputFilePath, Path.Combine(sourceFolder, zipFileName), password);
        }

        /// <summary>
        /// COMPRESS A FILE WITH PASSWORD TO TARGET ZIP FILE.
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="password"></param>
        public void CompressFile(String inputFilePath, String outputFilePath, String password)
        {
            if (String.IsNullOrEmpty(inputFilePath)) throw new ArgumentNullException("inputFilePath");
            if (String.IsNullOrEmpty(outputFilePath)) throw new ArgumentNullException("outputFilePath");

            // The archive starts unnamed with UTF-8 entry names, so the target path is given only
            // at Save.
            using (var zipFile = new ZipFile(System.Text.Encoding.UTF8))
            {
                // A null or empty password leaves the archive unencrypted; the one-argument
                // overload passes String.Empty for this case.
                if (!String.IsNullOrEmpty(password))
                {
                    zipFile.Password = password;
                    zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                }

                // An empty archive directory puts the entry at the archive root, so only the file
                // name is stored and not its source folders.
                zipFile.AddFile(inputFilePath, String.Empty);
                zipFile.Save(outputFilePath);
            }
        }

        /// <summary>
        /// COMPRESS A FOLDER.
        /// </summary>
        /// <param name="inputFolderPath"></param>
        public void CompressFolder(String inputFolderPath)
        {
            this.CompressFolder(inputFolderPath, String.Empty);
        }

        /// <summary>
        /// COMPRESS A FOLDER WITH PASSWORD.
        /// </summary>
        /// <param name="inputFolderPath"></param>
        /// <param name="password"></param>
        public void CompressFolder(String inputFolderPath, String password)
        {
            // Trailing separators are trimmed so "C:\data\logs\" gives "C:\data\logs.zip" next to
            // the folder, not "C:\data\logs\.zip" inside it.
            var defaultOutputFilePath = inputFolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + ZipFileExtention;
            this.CompressFolder(inputFolderPath, defaultOutputFilePath, password);
        }

        /// <summary>
        /// COMPRESS A FOLDER WITH PASSWORD TO TARGET ZIP FILE.
        /// </summary>
        /// <param name="inputFolderPath"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="password"></param>
        public void CompressFolder(String inputFolderPath, String outputFilePath, String password)
        {
            this.CompressFolder(inputFolderPath, outputFilePath, password, true);
        }

        /// <summary>
        /// COMPRESS A FOLDER WITH PASSWORD TO TARGET ZIP FILE,AND YOU CAN CHOOSE KEEP THE ROOT FOLDER OR NOT.
        /// </summary>
        /// <param name="inputFolderPath"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="password"></param>
        /// <param name="keepRootFolder"></param>
        public void CompressFolder(String inputFolderPath, String outputFilePath, String password, Boolean keepRootFolder)
        {
            if (String.IsNullOrEmpty(inputFolderPath)) throw new ArgumentNullException("inputFolderPath");
            if (String.IsNullOrEmpty(outputFilePath)) throw new ArgumentNullException("outputFilePath");

            // DotNetZip opens an existing archive at this path and adds to it, so the old file is
            // deleted first to make a new archive.
            if (File.Exists(outputFilePath)) File.Delete(outputFilePath);

            using (var zipFile = new ZipFile(outputFilePath))
            {
                if (!String.IsNullOrEmpty(password))
                {
                    zipFile.Password = password;
                    zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                }

                // With keepRootFolder, "C:\data\logs" is stored under "logs/" in the archive;
                // without it, the folder's contents sit at the archive root.
                if (keepRootFolder)
                {
                    var rootFolderName = new DirectoryInfo(inputFolderPath).Name;
                    zipFile.AddDirectory(inputFolderPath, rootFolderName);
                }
                else
                {
                    zipFile.AddDirectory(inputFolderPath, String.Empty);
                }

                zipFile.Save();
            }
        }

        /// <summary>
        /// APPEND A FILE TO ZIP FILE.
        /// </summary>
        /// <param name="targetZipFile"></param>
        /// <param name="inputFilePath"></param>
        public void AppendFileToZipFile(String targetZipFile, String inputFilePath)
        {
            AppendFileToZipFile(targetZipFile, inputFilePath, null);
        }

        /// <summary>
        /// APPEND A FILE TO ZIP FILE USING PASSWORD.
        /// </summary>
        /// <param name="targetZipFile"></param>
        /// <param name="inputFilePath"></param>
        /// <param name="password"></param>
        public void AppendFileToZipFile(String targetZipFile, String inputFilePath, String password)
        {
            if (String.IsNullOrEmpty(targetZipFile)) throw new ArgumentNullException("targetZipFile");
            if (String.IsNullOrEmpty(inputFilePath)) throw new ArgumentNullException("inputFilePath");

            // An existing archive at this path keeps its entries, and Save writes them back with
            // the new file at the root.
            using (var zipFile = new ZipFile(targetZipFile, System.Text.Encoding.UTF8))
            {
                if (!String.IsNullOrEmpty(password))
                {
                    zipFile.Password = password;
                    zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                }

                zipFile.AddFile(inputFilePath, String.Empty);
                zipFile.Save();
            }
        }

        /// <summary>
        /// APPEND A FOLDER TO ZIP FILE.
        /// </summary>
        /// <param name="targetZipFile"></param>
        /// <param name="inputFolderPath"></param>
        public void AppendFolderToZipFile(String targetZipFile, String inputFolderPath)
        {
            // The two-argument form passes a null password and keeps the root folder, so the
            // folder is added under its own name.
            AppendFolderToZipFile(targetZipFile, inputFolderPath, null, true);
        }

        /// <summary>
        /// APPEND A FOLDER TO ZIP FILE AND YOU CAN CHOOSE KEEP THE ROOT FOLDER OR NOT.
        /// </summary>
        /// <param name="targetZipFile"></param>
        /// <param name="inputFolderPath"></param>
        /// <param name="password"></param>
        /// <param name="keepRootFolder"></param>
        public void AppendFolderToZipFile(String targetZipFile, String inputFolderPath, String password, Boolean keepRootFolder)
        {
            if (String.IsNullOrEmpty(targetZipFile)) throw new ArgumentNullException("targetZipFile");
            if (String.IsNullOrEmpty(inputFolderPath)) throw new ArgumentNullException("inputFolderPath");

            using (var zipFile = new ZipFile(targetZipFile, System.Text.Encoding.UTF8))
            {
                if (!String.IsNullOrEmpty(password))
                {
                    zipFile.Password = password;
                    zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                }

                if (keepRootFolder)
                {
                    var rootFolderName = new DirectoryInfo(inputFolderPath).Name;
                    zipFile.AddDirectory(inputFolderPath, rootFolderName);
                }
                else
                {
                    zipFile.AddDirectory(inputFolderPath, String.Empty);
                }

                zipFile.Save();
            }
        }

        /// <summary>
        /// DECOMPRESS A ZIP FILE.
        /// </summary>
        /// <param name="inputFilePath"></param>
        public void DecompressFile(String inputFilePath)
        {
            DecompressFile(inputFilePath, String.Empty);
        }

        /// <summary>
        /// DECOMPESS A ZIP FILE USING PASSWORD.
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="password"></param>
        public void DecompressFile(String inputFilePath, String password)
        {
            // By default the archive is extracted beside itself, into a subfolder named after it,
            // and existing files are overwritten.
            var defaultOutputFolderPath = Directory.GetParent(inputFilePath).FullName;
            this.DecompressFile(inputFilePath, defaultOutputFolderPath, password, true, true);
        }

        /// <summary>
        /// DECOMPRESS A ZIP FILE USING PASSWORD TO TARGET FOLDER.
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="outputFolderPath"></param>
        /// <param name="password"></param>
        public void DecompressFile(String inputFilePath, String outputFolderPath, String password)
        {
            this.DecompressFile(inputFilePath, outputFolderPath, password, true, true);
        }

        /// <summary>
        /// Full extraction overload; the other DecompressFile overloads without a file-name filter
        /// end here with both flags set to true.
        /// </summary>
        public void DecompressFile(String inputFilePath, String outputFolderPath, String password, Boolean overwriteExistFile, Boolean createSameFileNameFolder)
        {
            if (String.IsNullOrEmpty(inputFilePath)) throw new ArgumentNullException("inputFilePath");
            if (String.IsNullOrEmpty(outputFolderPath)) throw new ArgumentNullException("outputFolderPath");

            using (var zipFile = ZipFile.Read(inputFilePath))
            {
                if (!String.IsNullOrEmpty(password))
                {
                    // Only the password is set here, because entries are decrypted with the method
                    // each one was stored with.
                    zipFile.Password = password;
                }

                // Existing files are kept unless overwriteExistFile is set, in which case they are
                // replaced without a prompt.
                var extractAction = ExtractExistingFileAction.DoNotOverwrite;
                if (overwriteExistFile)
                {
                    extractAction = ExtractExistingFileAction.OverwriteSilently;
                }

                // With "C:\in\data.zip" and output "C:\out", files go to "C:\out\data".
                if (createSameFileNameFolder)
                {
                    var folderName = Path.GetFileNameWithoutExtension(inputFilePath);
                    outputFolderPath = Path.Combine(outputFolderPath, folderName);
                }

                // The path check runs on every entry before ExtractAll, so if any entry would land
                // outside the folder, nothing is written.
                EnsureEntriesInsideFolder(zipFile.Entries, outputFolderPath);
                zipFile.ExtractAll(outputFolderPath, extractAction);
            }
        }

        /// <summary>
        /// Extracts only the entries whose names match extractFileNameCriteria within
        /// directoryPathInArchive, using the same password, overwrite and subfolder rules as the
        /// overload above.
        /// </summary>
        public void DecompressFile(String inputFilePath,
            String outputFolderPath,
            String directoryPathInArchive,
            String extractFileNameCriteria,
            String password,
            Boolean overwriteExistFile,
            Boolean createSameFileNameFolder)
        {
            if (String.IsNullOrEmpty(inputFilePath)) throw new ArgumentNullException("inputFilePath");
            if (String.IsNullOrEmpty(outputFolderPath)) throw new ArgumentNullException("outputFolderPath");
            if (String.IsNullOrEmpty(extractFileNameCriteria)) throw new ArgumentNullException("extractFileNameCriteria");

            using (var zipFile = ZipFile.Read(inputFilePath))
            {
                if (!String.IsNullOrEmpty(password))
                {
                    zipFile.Password = password;
                }

                var extractAction = ExtractExistingFileAction.DoNotOverwrite;
                if (overwriteExistFile)
                {
                    extractAction = ExtractExistingFileAction.OverwriteSilently;
                }

                if (createSameFileNameFolder)
                {
                    var folderName = Path.GetFileNameWithoutExtension(inputFilePath);
                    outputFolderPath = Path.Combine(outputFolderPath, folderName);
                }

                // Builds a DotNetZip selection string, so a criteria of "*.txt" selects entries
                // whose names match "*.txt".
                var fileNameCriteria = "name = " + extractFileNameCriteria;
                // The check uses the same criteria and archive directory as the extraction below,
                // so the entries it checks are the ones that get written.
                EnsureEntriesInsideFolder(zipFile.SelectEntries(fileNameCriteria, directoryPathInArchive), outputFolderPath);
                zipFile.ExtractSelectedEntries(fileNameCriteria, directoryPathInArchive, outputFolderPath, extractAction);
            }
        }

        /// <summary>
        /// Throws IOException if any entry's resolved path falls outside outputFolderPath.
        /// </summary>
        private static void EnsureEntriesInsideFolder(IEnumerable<ZipEntry> entries, String outputFolderPath)
        {
            var baseFullPath = Path.GetFullPath(outputFolderPath);
            // The trailing separator stops a prefix match on a sibling folder, so "C:\out" is not
            // treated as containing "C:\outside\x".
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            foreach (var entry in entries)
            {
                // Path.Combine drops the base when the second part is rooted, so leading slashes
                // are trimmed to keep names like "/etc/x" relative.
                var relativeName = entry.FileName.TrimStart('/', '\\');
                // GetFullPath resolves "..", so with base "C:\out\" an entry named "../x.txt"
                // becomes "C:\x.txt" and fails the prefix test.
                var entryFullPath = Path.GetFullPath(Path.Combine(baseFullPath, relativeName));
                // The comparison ignores case, so "C:\OUT\a" counts as inside "C:\out\".
                if (!entryFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Archive entry path is outside the output folder: " + entry.FileName);
                }
            }
        }
    }
}
