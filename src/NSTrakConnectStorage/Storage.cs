using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Amazon.S3;
using Amazon.S3.IO;

namespace NSTrakConnectStorage
{
    /// <summary>
    /// Static front end that sends every call to StorageAWS or StorageLocal based on StorageClass.
    /// Init must run first, because the backend state (client, bucket name, storage path) is only
    /// set there.
    /// </summary>
    public static class Storage
    {
        /// <summary>
        /// Before Init this holds 0, which is USE_CLOUD, so early calls go to the cloud backend.
        /// </summary>
        public static eStorageClass StorageClass { get; set; }
        /// <summary>
        /// Integer overload for callers that hold the raw setting: 0 selects cloud and 1 selects
        /// local. Any other value is cast unchanged and reaches the throwing default branch.
        /// </summary>
        public static void Init(Int32 storageClass, String bucketName)
        {
            Init((eStorageClass)storageClass, bucketName);
        }

        public static void Init(eStorageClass storageClass, String bucketName)
        {
            // Assigned before the switch checks it. An out-of-range value therefore stays stored
            // after Init throws, and every later call throws too until Init succeeds.
            StorageClass = storageClass;

            switch(StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    // Only the cloud backend uses bucketName; the local backend ignores it.
                    StorageAWS.Init(bucketName);
                    break;
                case eStorageClass.USE_LOCAL:
                    StorageLocal.Init();
                    break;
                default:
                    // The default branches in every method below are reached only when
                    // StorageClass holds a value outside the enum.
                    throw new Exception();
            }
        }

        public static eStorageClass GetStorageClass()
        {
            return StorageClass;
        }

        /// <summary>
        /// This function uploads a local file tot he cloud
        /// </summary>
        /// <param name="filePath">File path to upload</param>
        /// <param name="guid">New guid of the uploaded file</param>
        public static void UploadFile(String filePath, String guid)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    StorageAWS.UploadFile(filePath, guid);
                    break;
                case eStorageClass.USE_LOCAL:
                    StorageLocal.UploadFile(filePath, guid);
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// This function copies a file existing on cloud
        /// </summary>
        /// <param name="oldGuid">Old guid</param>
        /// <param name="newGuid">New guid</param>
        public static void CopyFile(String oldGuid, String newGuid)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    StorageAWS.CopyFile(oldGuid, newGuid);
                    break;
                case eStorageClass.USE_LOCAL:
                    StorageLocal.CopyFile(oldGuid, newGuid);
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// This function downloads a file from the cloud from object by its guid
        /// </summary>
        /// <param name="filePath">File path to save the file</param>
        /// <param name="guid">Guid of teh file</param>
        public static String GetFile(String filePath, String guid, Boolean useFullPath = false)
        {
            // Returns the path of the copy, which is written under GetTempStoragePath().
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    return StorageAWS.GetFile(filePath, guid, useFullPath);
                case eStorageClass.USE_LOCAL:
                    return StorageLocal.GetFile(filePath, guid, useFullPath);
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Unlike GetFile, this writes to the caller's exact path rather than the temp folder.
        /// </summary>
        public static void DownloadFile(String guid, String filePath)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    StorageAWS.DownloadFile(guid, filePath);
                    break;
                case eStorageClass.USE_LOCAL:
                    StorageLocal.DownloadFile(guid, filePath);
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// This function deletes an object in cloud base on guid
        /// </summary>
        /// <param name="guid"></param>
        public static void DeleteFile(String guid)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    StorageAWS.DeleteFile(guid);
                    break;
                case eStorageClass.USE_LOCAL:
                    StorageLocal.DeleteFile(guid);
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Get list of all objects in bucket. First level version of all objects is available.
        /// </summary>
        public static void GetObjectListWithAllVersions()
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    StorageAWS.GetObjectListWithAllVersions();
                    break;
                case eStorageClass.USE_LOCAL:
                    StorageLocal.GetObjectListWithAllVersions();
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Get list of any 2nd level objects.
        /// </summary>
        /// <param name="guid">Guid of the first level teh versions belongs to</param>
        public static void GetAllObjectVersions(String guid)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    StorageAWS.GetAllObjectVersions(guid);
                    break;
                case eStorageClass.USE_LOCAL:
                    StorageLocal.GetAllObjectVersions(guid);
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Verify if an object of teh guid exists in cloud
        /// </summary>
        /// <param name="guid">Guid to the file</param>
        /// <returns></returns>
        public static bool IsFileExists(String guid)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    return StorageAWS.IsFileExists(guid);
                case eStorageClass.USE_LOCAL:
                    return StorageLocal.IsFileExists(guid);
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Both backends check a local file and clear its attributes before testing it.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    return StorageAWS.IsFileLocked(file);
                case eStorageClass.USE_LOCAL:
                    return StorageLocal.IsFileLocked(file);
                default:
                    throw new Exception();
            }
        }

        public static String ReadTextFromBucket(String guid)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    return StorageAWS.ReadTextFromBucket(guid);
                case eStorageClass.USE_LOCAL:
                    return StorageLocal.ReadTextFromBucket(guid);
                default:
                    throw new Exception();
            }
        }

        public static Byte[] ReadFromBucket(String guid)
        {
            switch (StorageClass)
            {
                case eStorageClass.USE_CLOUD:
                    return StorageAWS.ReadFromBucket(guid);
                case eStorageClass.USE_LOCAL:
                    return StorageLocal.ReadFromBucket(guid);
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Both GetFile implementations write into this folder and ClearTempStorage removes it, so
        /// the name must match in all of them. The trailing backslash lets callers append a file
        /// name directly.
        /// </summary>
        public static String GetTempStoragePath()
        {
            return Path.GetTempPath() + "TrakConnect\\";
        }

        /// <summary>
        /// Best effort: all failures are swallowed, so files that are still locked stay behind
        /// without notice.
        /// </summary>
        public static void ClearTempStorage()
        {
            String temp_dir = Path.GetTempPath() + "TrakConnect\\";
            DirectoryInfo di = new DirectoryInfo(temp_dir);

            try
            {
                // Files are deleted one at a time so that one locked file does not stop the rest.
                // If the folder does not exist, GetFiles throws and the outer catch ignores it.
                foreach (FileInfo file in di.GetFiles())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch(IOException) { }
                }
            }
            catch { }

            try
            {
                // The recursive delete also removes the subfolders GetFile creates when
                // useFullPath is set.
                Directory.Delete(temp_dir, true);
            }
            catch { }
        }

        /// <summary>
        /// Copies files and, when recursive is set, all subfolders. Files are never overwritten.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
                throw new DirectoryNotFoundException(string.Format("Source directory not found: {0}", dir.FullName));

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                // CopyTo without overwrite throws if the target exists. Files copied before that
                // point stay in place.
                file.CopyTo(targetFilePath);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                // dirs was read before the destination was created. A destination nested inside
                // the source is therefore not copied into itself.
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }
    }
}
