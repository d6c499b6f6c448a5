/*
 * Carries out the cloud storage calls against one S3 bucket, where each object's key is a guid.
 * Init must run first, because every other method uses the static client and bucket name it sets.
 * An upload first waits for the local file to be free, then sends the file as an object. Reads
 * give back the object as a temp file, a file at a given path, text or bytes. The two listing
 * methods only write entries to the console. Uploads and copies log errors and rethrow them;
 * deletes and listings log errors and swallow them; reads and existence checks let errors through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using NSGetDirectory;

namespace NSTrakConnectStorage
{
    public static class StorageAWS
    {
        /// <summary>
        /// Null until one of the Init overloads runs, so any earlier call fails.
        /// </summary>
        static IAmazonS3 s3Client;

        /// <summary>
        /// This key pair goes into every client that Init creates.
        /// </summary>
        private static String S3AccessKey   = "YOUR_ACCESS_KEY";
        private static String S3SecretKey   = "YOUR_SECRET_KEY";
        /// <summary>
        /// Init(name) replaces this value; Init() keeps the current one.
        /// </summary>
        private static String bucketName    = "YOUR_BUCKET_NAME";

        /// <summary>
        /// Every client is created for this single region.
        /// </summary>
        private static readonly Amazon.RegionEndpoint bucketRegion = Amazon.RegionEndpoint.USEast1;
        
        public static String StoragePath;

        public static void Init(String name)
        {
            bucketName = name;
            // Each call creates a new client and replaces the reference to the previous one.
            s3Client = new AmazonS3Client(S3AccessKey, S3SecretKey, bucketRegion);
        }

        public static void Init()
        {
            s3Client = new AmazonS3Client(S3AccessKey, S3SecretKey, bucketRegion);
        }

        /// <summary>
        /// This function uploads a local file tot he cloud
        /// </summary>
        /// <param name="filePath">File path to upload</param>
        /// <param name="guid">New guid of the uploaded file</param>
        public static void UploadFile(String filePath, String guid)
        {
            // This wait can throw before any upload: IsFileLocked calls SetAttributes, which fails
            // if the file does not exist.
            FileInfo fileInfo = new FileInfo(filePath);

            int i = 0;
            // Each locked check waits 100 ms. The 51st failed check brings i to 51 and throws, so
            // the wait lasts about 5.1 seconds at most.
            while (IsFileLocked(fileInfo))
            {
                System.Threading.Thread.Sleep(100);
                i++;

                if (i > 50)
                    throw new Exception();
            }

            try
            {
                PutObjectRequest putRequest = new PutObjectRequest
                {
                    InputStream = File.OpenRead(filePath),
                    BucketName = bucketName,
                    Key = guid,
                };

                // The file extension goes into the Content-Encoding header; for example, "part.nc"
                // stores ".nc".
                putRequest.Headers.ContentEncoding = Path.GetExtension(filePath);

                // If the bucket is missing, nothing is uploaded and no error is raised; the source
                // file is closed either way.
                if (s3Client.DoesS3BucketExist(bucketName))
                    s3Client.PutObject(putRequest);
                else
                    putRequest.InputStream.Close();
            }
            catch (AmazonS3Exception ex)
            {
                // Failures are written to the console and rethrown to the caller.
                Console.WriteLine("Error encountered on server. Message:{0} when writing an object", ex.Message);
                // "throw;" rethrows the original exception with its stack trace kept.
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered on server. Message:{0} when writing an object", ex.Message);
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
                // Both source and destination are in the same bucket. The object under oldGuid is
                // left in place, and an object under newGuid is replaced.
                CopyObjectRequest copyRequest = new CopyObjectRequest
                {
                    SourceBucket = bucketName,
                    SourceKey = oldGuid,
                    DestinationBucket = bucketName,
                    DestinationKey = newGuid
                };

                s3Client.CopyObject(copyRequest);
            }
            catch (AmazonS3Exception ex)
            {
                Console.WriteLine("Error encountered on server. Message:'{0}' when writing an object", ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object", ex.Message);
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
            // The object is written to "<temp>\TrakConnect\" followed by filePath. With filePath
            // "Jobs\A\part.nc", useFullPath false gives "...\TrakConnect\part.nc" and true gives
            // "...\TrakConnect\Jobs\A\part.nc". The path is built by plain concatenation, so with
            // useFullPath, filePath is expected to be relative.
            GetObjectRequest getRequest = new GetObjectRequest()
            {
                BucketName = bucketName,
                Key = guid,
            };

            // Disposing the response closes the download stream after the file has been written.
            using (GetObjectResponse response = s3Client.GetObject(getRequest))
            {
                String storagePath = Path.GetTempPath() + "TrakConnect\\";
                if (useFullPath)
                {
                    storagePath += filePath;
                }
                else
                {
                    storagePath += Path.GetFileName(filePath);
                }

                response.WriteResponseStreamToFile(storagePath);
                return storagePath;
            }
        }

        /// <summary>
        /// Downloads a file from the bucket
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="filePath"></param>
        public static void DownloadFile(String guid, String filePath)
        {
            // Unlike GetFile, the object is written to exactly the path the caller gives, and any
            // error reaches the caller.
            GetObjectRequest getRequest = new GetObjectRequest()
            {
                BucketName = bucketName,
                Key = guid,
            };

            using (GetObjectResponse response = s3Client.GetObject(getRequest))
            {
                response.WriteResponseStreamToFile(filePath);
            }
        }

        /// <summary>
        /// Delete file by its guid
        /// </summary>
        public static void DeleteFile(String guid)
        {
            try
            {
                DeleteObjectRequest deleteRequest = new DeleteObjectRequest
                {
                    BucketName = bucketName,
                    Key = guid,
                };

                // Errors are only written to the console, so the caller cannot tell whether the
                // delete worked.
                s3Client.DeleteObject(deleteRequest);
            }
            catch (AmazonS3Exception ex)
            {
                Console.WriteLine("Error encountered on server. Message:'{0}' when writing an object", ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object", ex.Message);
            }
        }

        /// <summary>
        /// Get list of all objects in bucket. First level version of all objects is available.
        /// </summary>
        public static void GetObjectListWithAllVersions()
        {
            try
            {
                ListVersionsRequest request = new ListVersionsRequest()
                {
                    BucketName = bucketName,
                    MaxKeys = 30
                };
                do
                {
                    ListVersionsResponse response = s3Client.ListVersions(request);
                    // Process response.
                    foreach (S3ObjectVersion entry in response.Versions)
                    {
                        Console.WriteLine("key = {0} size = {1}",
                            entry.Key, entry.Size);
                    }

                    // If response is truncated, set the marker to get the next 
                    // set of keys.
                    if (response.IsTruncated)
                    {
                        // Both markers are needed to resume the listing, because the same key can
                        // have several versions.
                        request.KeyMarker = response.NextKeyMarker;
                        request.VersionIdMarker = response.NextVersionIdMarker;
                    }
                    else
                    {
                        // Setting the request to null is what ends the loop.
                        request = null;
                    }
                } while (request != null);
            }
            catch (AmazonS3Exception ex)
            {
                Console.WriteLine("Error encountered on server. Message:'{0}' when writing an object", ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object", ex.Message);
            }
        }

        /// <summary>
        /// Get list of any 2nd level objects.
        /// </summary>
        /// <param name="guid">Guid of the first level teh versions belongs to</param>
        public static void GetAllObjectVersions(String guid)
        {
            try
            {
                ListVersionsRequest request = new ListVersionsRequest()
                {
                    BucketName = bucketName,
                    Prefix = guid // guid Version 'prefix
                };

                do
                {
                    ListVersionsResponse response = s3Client.ListVersions(request);
                    // Process response.
                    foreach (S3ObjectVersion entry in response.Versions)
                    {
                        Console.WriteLine("Key: {0}, Version ID: {1}, IsLatest: {2}, Modified: {3}",
                            entry.Key, entry.VersionId, entry.IsLatest, entry.LastModified);
                    }

                    // If response is truncated, set the marker to get the next 
                    // set of keys.
                    if (response.IsTruncated)
                    {
                        request.KeyMarker = response.NextKeyMarker;
                        request.VersionIdMarker = response.NextVersionIdMarker;
                    }
                    else
                    {
                        request = null;
                    }
                } while (request != null);
            }
            catch (AmazonS3Exception ex)
            {
                Console.WriteLine("Error encountered on server. Message:'{0}' when writing an object", ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object", ex.Message);
            }
        }

        public static Boolean IsFileExists(String guid)
        {
            // S3FileInfo checks the bucket for this exact key.
            S3FileInfo testFile = new S3FileInfo(s3Client, bucketName, guid);
            return testFile.Exists;
        }

        public static bool IsFileLocked(FileInfo file)
        {
            // This clears attributes such as read-only on the real file as a side effect of
            // checking it.
            File.SetAttributes(file.FullName, FileAttributes.Normal);
            FileStream stream = null;

            try
            {
                // An exclusive read/write open fails with an IOException while another process has
                // the file open. Other exceptions, such as an access error, are not caught here
                // and reach the caller.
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
            GetObjectRequest getRequest = new GetObjectRequest()
            {
                BucketName  = bucketName,
                Key         = guid,
            };

            String tmp;
            using (GetObjectResponse response = s3Client.GetObject(getRequest))
            {
                // StreamReader decodes as UTF-8 unless a byte-order mark says otherwise.
                StreamReader reader = new StreamReader(response.ResponseStream);
                tmp = reader.ReadToEnd();
            }

            return tmp;
        }

        public static Byte[] ReadFromBucket(String guid)
        {
            GetObjectRequest getRequest = new GetObjectRequest()
            {
                BucketName = bucketName,
                Key = guid,
            };

            Byte[] result = null;
            using (GetObjectResponse response = s3Client.GetObject(getRequest))
            {
                using (var ms = new MemoryStream())
                {
                    StreamReader reader = new StreamReader(response.ResponseStream);
                    // The bytes are copied from BaseStream, so no text decoding happens, and the
                    // whole object is held in memory.
                    reader.BaseStream.CopyTo(ms);
                    result = ms.ToArray();
                }
            }

            return result;
        }
    }
}
