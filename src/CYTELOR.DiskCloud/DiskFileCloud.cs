/*
 * Stores and retrieves byte data as files in a local folder, with each key naming a file under
 * that folder. Uploads create the folder on demand, then resolve the key through
 * BuildSaveFileName, which keeps it inside the folder. Downloads resolve keys the same way and
 * leave the output null when no file exists. Initialize only records a logger and certificate for
 * callers to read back.
 */
using CYTELOR.Interface;
using System;
using System.IO;

namespace CYTELOR.DiskCloud
{
    /// <summary>
    /// Certificate whose expiry check returns false on every read; the update member is a plain
    /// settable property.
    /// </summary>
    public class DiskFileCloudAuthorityCertificate : IAuthorityCertificate
    {
        public bool IsCertificateExpired
        {
            get
            {
                return false;
            }
        }

        public AuthorityCertificateUpdate UpdateAuthorityCertificate { get; set; }
    }

    public class DiskFileCloud : IFileCloudService
    {
        private string _folderPath;
        private ILogger _logger;
        private IAuthorityCertificate _authorityCertificate;

        public ILogger Logger
        {
            get
            {
                return _logger;
            }
        }

        public IAuthorityCertificate AuthorityCertificate
        {
            get
            {
                return _authorityCertificate;
            }
        }

        private void InitializeFolder()
        {
            // With no folder configured nothing is created, and keys are used as given.
            if (!string.IsNullOrEmpty(_folderPath))
            {
                if (!Directory.Exists(_folderPath))
                {
                    Directory.CreateDirectory(_folderPath);
                }
            }
        }

        private string BuildSaveFileName(string key)
        {
            string fileName = Path.Combine(_folderPath ?? string.Empty, key);
            if (string.IsNullOrEmpty(_folderPath))
            {
                return fileName;
            }

            string baseFolder = Path.GetFullPath(_folderPath);
            // Ending the base with a separator makes the prefix test match whole folder names, so
            // folder "data" rejects "data2\x".
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !baseFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }

            string fullFileName = Path.GetFullPath(fileName);
            // Example: folder "data" with key "..\other.txt" resolves beside data, fails this
            // case-insensitive test, and throws before any file is touched.
            if (!fullFileName.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The key refers to a location outside the storage folder.");
            }

            return fullFileName;
        }

        public void UploadFile(string key, string filePath, EFileScope fileScope)
        {
            InitializeFolder();

            // Overwrite is true, so uploading an existing key replaces its file.
            File.Copy(filePath, BuildSaveFileName(key), true);
        }

        public void UploadFile(string key, byte[] fileData, EFileScope fileScope)
        {
            InitializeFolder();

            File.WriteAllBytes(BuildSaveFileName(key), fileData);
        }

        public void DownloadFile(string key, out byte[] fileData, EFileScope fileScope)
        {
            // An empty key or a missing file leaves fileData null instead of throwing; keys
            // outside the folder still throw.
            fileData = null;
            if (!string.IsNullOrEmpty(key))
            {
                string fileName = string.IsNullOrEmpty(_folderPath) ? key : BuildSaveFileName(key);
                if(File.Exists(fileName))
                {
                    fileData = File.ReadAllBytes(fileName);
                }
            }
        }

        /// <summary>
        /// Only stores the path; the folder is created on the first upload.
        /// </summary>
        public DiskFileCloud(string folderPath)
        {
            _folderPath = folderPath;
        }

        public void Initialize()
        {
            Initialize(null, null);
        }
        public void Initialize(ILogger logger)
        {
            Initialize(logger, null);
        }
        /// <summary>
        /// Either argument may be null, as the shorter overloads pass.
        /// </summary>
        public void Initialize(ILogger logger, IAuthorityCertificate authorityCertificate)
        {
            _logger = logger;
            _authorityCertificate = authorityCertificate;
        }
    }
}
