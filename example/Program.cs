/*
 * Drives each storage call once per file named on the command line: each file is uploaded under a
 * new guid, copied to a second guid, read back as text and downloaded, and both guids are kept.
 * The listings, a GetFile into temp storage and the deletes then run over the kept guids. Init
 * must come first, and each guid must still be stored when it is listed or fetched.
 */
using System;
using System.Collections.Generic;
using NSTrakConnectStorage;

namespace Example
{
    /// <summary>
    /// Stores each file given, reads it back and lists the storage, as the machine program does.
    /// Arguments: the storage class (0 cloud, 1 local), the bucket, then one or more file paths.
    /// </summary>
    public static class Program
    {
        public static void Main(String[] args)
        {
            // args[0] is parsed as an integer, so "0" or "1" selects the backend. The Int32
            // overload of Init throws for a value outside the enum.
            Storage.Init(Int32.Parse(args[0]), args[1]);
            Console.WriteLine("Storage class: {0}", Storage.GetStorageClass());

            List<String> guids = new List<String>();
            // Arguments from index 2 on are file paths. With none, guids stays empty and guids[0]
            // below throws.
            for (int i = 2; i < args.Length; i++)
            {
                String guid = Guid.NewGuid().ToString();
                String copyGuid = Guid.NewGuid().ToString();

                Storage.UploadFile(args[i], guid);
                Console.WriteLine("Uploaded {0} as {1}, exists: {2}", args[i], guid, Storage.IsFileExists(guid));
                Storage.CopyFile(guid, copyGuid);
                Console.WriteLine("Copy {0} reads: {1}", copyGuid, Storage.ReadTextFromBucket(copyGuid));
                // The download reads from the copy, so the .downloaded file shows that the copy
                // holds the same bytes as the original.
                Storage.DownloadFile(copyGuid, args[i] + ".downloaded");
                Console.WriteLine("Downloaded to {0}", args[i] + ".downloaded");
                guids.Add(guid);
                guids.Add(copyGuid);
            }

            Console.WriteLine("All objects:");
            Storage.GetObjectListWithAllVersions();
            Console.WriteLine("Versions of {0}:", guids[0]);
            Storage.GetAllObjectVersions(guids[0]);
            // The first path and the first guid are paired here, so the first file's stored
            // content is written into temp storage, and the path it went to is printed.
            Console.WriteLine("GetFile gave {0}", Storage.GetFile(args[2], guids[0]));

            foreach (String guid in guids)
            {
                Storage.DeleteFile(guid);
                Console.WriteLine("Deleted {0}, exists: {1}", guid, Storage.IsFileExists(guid));
            }
            Storage.ClearTempStorage();
            Console.WriteLine("Temp storage cleared");
        }
    }
}
