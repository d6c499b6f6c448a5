using System;
using System.Linq;
using System.IO;
using NSGetDirectory;

namespace NSTrakConnectStorage
{
    /// <summary>
    /// Local backend: each file is stored as StoragePath + "/" + guid. StoragePath is null until
    /// Init runs.
    /// </summary>
    public static class StorageLocal
    {
        public static String StoragePath;

        public static void Init()
        {
            // The product must be set first. LocalAppData appends Product(null), which throws
            // while no product is set. The result is
            // %LOCALAPPDATA%\Contoso\PT10\DigitalJobFolders.
            GetDirectory.Product("PT10");
            StoragePath = GetDirectory.LocalAppData() + @"\DigitalJobFolders";
            GetDirectory.MakeDirectory(StoragePath);
        }

        /// <summary>
        /// This function copies a local file into the local storage folder
        /// </summary>
        /// <param name="filePath">File path to upload</param>
        /// <param name="guid">New guid of the uploaded file</param>
        public static void UploadFile(String filePath, String guid)
        {
            String newStoragePath = StoragePath + "/" + guid;
            FileInfo fileInfo = new FileInfo(filePath);

            int i = 0;

            // Same wait as the cloud upload: about 5.1 s of 100 ms retries, then the throw reaches
            // the caller.
            while (IsFileLocked(fileInfo))
            {
                System.Threading.Thread.Sleep(100);
                i++;

                if (i > 50)
                    throw new Exception();
            }

            try
            {
                // Overwrites an existing stored file with the same guid. Errors are logged and
                // rethrown.
                File.Copy(filePath, newStoragePath, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered. Message:{0} when writing an object", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Copy file in the bucket. Only for versioning purposes!
        /// </summary>
        /// <param name="oldGuid"></param>
        /// <param name="newGuid"></param>
        public static void CopyFile(String oldGuid, String newGuid)
        {
            try
            {
                String oldStoragePath = StoragePath + "/" + oldGuid;
                String newStoragePath = StoragePath + "/" + newGuid;

                File.Copy(oldStoragePath, newStoragePath, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered. Message:'{0}' when writing an object", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Downloads file that contains File path as a part of its name
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="guid"></param>
        /// <param name="useFullPath"></param>
        /// <returns></returns>
        public static String GetFile(String filePath, String guid, Boolean useFullPath = false)
        {
            String storagePath = StoragePath + "/" + guid;
            String tempPath = Path.GetTempPath() + "TrakConnect\\";

            if (useFullPath)
            {
                tempPath += filePath;
            }
            else
            {
                tempPath += Path.GetFileName(filePath);
            }

            // Creates the folder the copy goes into, subfolders of filePath included, and
            // overwrites an earlier copy, as the cloud GetFile does.
            NSGetDirectory.GetDirectory.MakeDirectory(Path.GetDirectoryName(tempPath));
            File.Copy(storagePath, tempPath, true);

            return tempPath;
        }

        /// <summary>
        /// Downloads a file from the bucket
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="filePath"></param>
        public static void DownloadFile(String guid, String filePath)
        {
            String storagePath = StoragePath + "/" +  guid;
            // Overwrites the destination. A missing guid throws to the caller.
            File.Copy(storagePath, filePath, true);
        }

        /// <summary>
        /// Delete file by its guid
        /// </summary>
        public static void DeleteFile(String guid)
        {
            try
            {
                String storagePath = StoragePath + "/" + guid;
                // File.Delete does not throw when the file is already absent.
                File.Delete(storagePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object", ex.Message);
            }
        }



        public static void GetObjectListWithAllVersions()
        {
            foreach (FileInfo file in new DirectoryInfo(StoragePath).GetFiles())
            {
                Console.WriteLine("key = {0} size = {1}", file.Name, file.Length);
            }
        }



        public static void GetAllObjectVersions(String guid)
        {
            // A local file has no version id, so only its name and last-modified time are listed.
            foreach (FileInfo file in new DirectoryInfo(StoragePath).GetFiles(guid + "*"))
            {
                Console.WriteLine("Key: {0}, Modified: {1}", file.Name, file.LastWriteTime);
            }
        }

        public static Boolean IsFileExists(String guid)
        {
            String filePath = StoragePath + "/" + guid;
            return File.Exists(filePath);
        }

        public static bool IsFileLocked(FileInfo file)
        {
            File.SetAttributes(file.FullName, FileAttributes.Normal);
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ex)
            {
                ex.ToString();
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return false;
        }

        public static String ReadTextFromBucket(String guid)
        {
            String filePath = StoragePath + "/" + guid;
            String text = File.ReadAllText(filePath);
            return text;
        }

        public static Byte[] ReadFromBucket(String guid)
        {
            String filePath = StoragePath + "/" + guid;
            Byte[] bytes = File.ReadAllBytes(filePath);
            return bytes;
        }
    }
}
