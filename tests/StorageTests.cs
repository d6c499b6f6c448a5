/*
 * Runs each Storage operation against both backends through xUnit theories. The chosen backend and
 * bucket are static state shared by all tests, so each test starts with its own Init call. Each
 * test instance gets a fresh temporary folder for its source files, which Dispose deletes. Store
 * is the common setup: it selects the backend, writes a text file named after a new guid and
 * uploads it under that guid, so later calls address the content only by guid. The listing calls
 * print instead of returning, so their output is checked by capturing the console.
 */
using System;
using System.IO;
using System.Text;
using NSTrakConnectStorage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the storage jobs through Storage on both backends. The cloud one needs the S3 stand-in
    /// (stubs/s3.sh) with its bucket "trakconnect".
    /// </summary>
    public class StorageTests : IDisposable
    {
        const String Bucket = "trakconnect";
        /// <summary>
        /// xUnit builds a new instance for every test case, and the guid in the name gives each
        /// case its own folder.
        /// </summary>
        readonly String folder = Path.Combine(Path.GetTempPath(), "StorageTests-" + Guid.NewGuid());

        public StorageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete removes everything the test wrote. Files opened with
            // FileShare.None are released inside using blocks before the test ends.
            Directory.Delete(folder, true);
        }

        String WriteFile(String name, String text)
        {
            String filePath = Path.Combine(folder, name);
            File.WriteAllText(filePath, text);
            return filePath;
        }

        /// <summary>
        /// Calls Init on every store, so the requested backend is active even if an earlier test
        /// switched it. The local file is named after the guid, so two stores in one test never
        /// overwrite each other's source file.
        /// </summary>
        String Store(eStorageClass storageClass, String text)
        {
            Storage.Init(storageClass, Bucket);
            String guid = Guid.NewGuid().ToString();
            Storage.UploadFile(WriteFile(guid + ".nc", text), guid);
            return guid;
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter and restores it in finally, so a throwing action
        /// still leaves the real console in place. The captured text is returned only when the
        /// action completes.
        /// </summary>
        static String CaptureConsole(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void InitSelectsTheBackend()
        {
            // The Int32 overload maps 1 to USE_LOCAL, and the enum overload selects the backend
            // directly.
            Storage.Init(1, Bucket);
            Assert.Equal(eStorageClass.USE_LOCAL, Storage.GetStorageClass());
            Storage.Init(eStorageClass.USE_CLOUD, Bucket);
            Assert.Equal(eStorageClass.USE_CLOUD, Storage.GetStorageClass());
        }

        [Fact]
        public void InitOutsideTheEnumThrowsAndSoDoesEveryCallUntilInitSucceeds()
        {
            // 2 is outside the enum. After that failed Init, both a query and an upload throw a
            // plain Exception until a valid Init runs.
            Assert.Throws<Exception>(() => Storage.Init(2, Bucket));
            Assert.Throws<Exception>(() => Storage.IsFileExists("any"));
            Assert.Throws<Exception>(() => Storage.UploadFile(WriteFile("a.nc", "a"), "any"));
            Storage.Init(eStorageClass.USE_LOCAL, Bucket);
            // On local storage an unknown guid reports false instead of throwing.
            Assert.False(Storage.IsFileExists("any"));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void UploadFileStoresTheFile(eStorageClass storageClass)
        {
            String guid = Store(storageClass, "G01 X1");
            Assert.Equal("G01 X1", Storage.ReadTextFromBucket(guid));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void CopyFileStoresAVersionUnderANewGuid(eStorageClass storageClass)
        {
            String guid = Store(storageClass, "G01 X2");
            String newGuid = Guid.NewGuid().ToString();
            Storage.CopyFile(guid, newGuid);
            Assert.Equal("G01 X2", Storage.ReadTextFromBucket(newGuid));
            Assert.True(Storage.IsFileExists(guid));
            // CopyFile leaves the source in place. Copying from a guid that was never stored
            // throws, and ThrowsAny accepts any exception type, unlike Throws.
            Assert.ThrowsAny<Exception>(() => Storage.CopyFile(Guid.NewGuid().ToString(), newGuid));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void GetFileWritesIntoTempStorageAndClearTempStorageRemovesIt(eStorageClass storageClass)
        {
            String first = Store(storageClass, "first");
            String second = Store(storageClass, "second");
            // GetFile places files under this temp root. The root ends with a separator, since the
            // paths below are formed by plain concatenation.
            String temp = Storage.GetTempStoragePath();

            // Without the third argument, only the file name of the given path is used. Both guids
            // therefore land on temp + part.nc, and after fetching second the file reads "second".
            Assert.Equal(temp + "part.nc", Storage.GetFile(@"jobs\part.nc", first));
            Assert.Equal("first", File.ReadAllText(temp + "part.nc"));
            Storage.GetFile(@"jobs\part.nc", second);
            Assert.Equal("second", File.ReadAllText(temp + "part.nc"));
            // Passing true keeps the relative path, so this copy goes to temp + jobs\part.nc, a
            // different file from the flat one.
            Assert.Equal(temp + @"jobs\part.nc", Storage.GetFile(@"jobs\part.nc", first, true));
            Assert.Equal("first", File.ReadAllText(temp + @"jobs\part.nc"));

            Storage.ClearTempStorage();
            // ClearTempStorage removes the whole temp directory, not just its files.
            Assert.False(Directory.Exists(temp));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void DownloadFileWritesTheCallersPath(eStorageClass storageClass)
        {
            String guid = Store(storageClass, "G01 X3");
            String filePath = Path.Combine(folder, "downloaded.nc");
            // DownloadFile writes to exactly the path it is given, unlike GetFile, which chooses
            // its place under temp storage.
            Storage.DownloadFile(guid, filePath);
            Assert.Equal("G01 X3", File.ReadAllText(filePath));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void DeleteFileRemovesTheFile(eStorageClass storageClass)
        {
            String guid = Store(storageClass, "G01 X4");
            Storage.DeleteFile(guid);
            Assert.False(Storage.IsFileExists(guid));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void IsFileExistsTellsAStoredGuidFromAnUnknownOne(eStorageClass storageClass)
        {
            String guid = Store(storageClass, "G01 X5");
            Assert.True(Storage.IsFileExists(guid));
            Assert.False(Storage.IsFileExists(Guid.NewGuid().ToString()));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void ReadFromBucketGivesTheStoredBytes(eStorageClass storageClass)
        {
            // The bytes include 0, a CR LF pair and 255, so any text decoding or line-ending
            // change on the way would alter the array compared below.
            Byte[] bytes = { 0, 200, 13, 10, 255 };
            Storage.Init(storageClass, Bucket);
            String filePath = Path.Combine(folder, "part.bin");
            File.WriteAllBytes(filePath, bytes);
            String guid = Guid.NewGuid().ToString();
            Storage.UploadFile(filePath, guid);
            Assert.Equal(bytes, Storage.ReadFromBucket(guid));
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void ListingsPrintTheStoredFilesAndTheVersionsOfAGuid(eStorageClass storageClass)
        {
            // "G01 X6" is six characters and "G01" three, so the printed sizes tell the two stored
            // files apart: size = 6 and size = 3.
            String guid = Store(storageClass, "G01 X6");
            String other = Store(storageClass, "G01");
            // The copy's key starts with guid. The version listing for guid is expected to show
            // both guid and guid-v2, but not other, which shares no such prefix.
            Storage.CopyFile(guid, guid + "-v2");

            String all = CaptureConsole(() => Storage.GetObjectListWithAllVersions());
            Assert.Contains("key = " + guid + " size = 6", all);
            Assert.Contains("key = " + other + " size = 3", all);

            String versions = CaptureConsole(() => Storage.GetAllObjectVersions(guid));
            Assert.Contains("Key: " + guid + ",", versions);
            Assert.Contains("Key: " + guid + "-v2,", versions);
            Assert.DoesNotContain(other, versions);
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void IsFileLockedTellsAHeldFileFromAFreeOne(eStorageClass storageClass)
        {
            Storage.Init(storageClass, Bucket);
            FileInfo file = new FileInfo(WriteFile("held.nc", "G01"));
            // A freshly written file is free. Opening it with FileShare.None makes any further
            // open fail, and IsFileLocked reports that as true.
            Assert.False(Storage.IsFileLocked(file));
            using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.True(Storage.IsFileLocked(file));
            }
        }

        [Theory]
        [InlineData(eStorageClass.USE_CLOUD)]
        [InlineData(eStorageClass.USE_LOCAL)]
        public void UploadOfAHeldFileThrowsAfterItsWaitAndAMissingFileThrows(eStorageClass storageClass)
        {
            Storage.Init(storageClass, Bucket);
            String filePath = WriteFile("held.nc", "G01");
            using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                DateTime start = DateTime.Now;
                // An upload of a held file waits before giving up, so more than five seconds must
                // pass before it throws. Only that lower bound is asserted.
                Assert.Throws<Exception>(() => Storage.UploadFile(filePath, Guid.NewGuid().ToString()));
                Assert.True(DateTime.Now - start > TimeSpan.FromSeconds(5));
            }
            // A missing file does not count as locked: IsFileLocked lets FileNotFoundException
            // through.
            Assert.Throws<FileNotFoundException>(() => Storage.IsFileLocked(new FileInfo(filePath + ".missing")));
        }

        [Fact]
        public void DownloadFileOfAnUnknownGuidThrowsOnLocalStorage()
        {
            Storage.Init(eStorageClass.USE_LOCAL, Bucket);
            // On the local backend, a download of an unknown guid surfaces as
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Storage.DownloadFile(Guid.NewGuid().ToString(), Path.Combine(folder, "none.nc")));
        }

        [Fact]
        public void CloudUploadIntoAMissingBucketStoresNothingAndAFailedPutThrows()
        {
            // An upload into a bucket that does not exist returns without throwing and leaves
            // nothing stored. With a valid bucket, an empty guid makes the put fail with an
            // exception.
            Storage.Init(eStorageClass.USE_CLOUD, "no-such-bucket");
            String guid = Guid.NewGuid().ToString();
            Storage.UploadFile(WriteFile("a.nc", "G01"), guid);
            Assert.False(Storage.IsFileExists(guid));
            Storage.Init(eStorageClass.USE_CLOUD, Bucket);
            Assert.ThrowsAny<Exception>(() => Storage.UploadFile(WriteFile("b.nc", "G01"), ""));
        }

        [Fact]
        public void CopyDirectoryCopiesWithOrWithoutSubfoldersAndNeverOverwrites()
        {
            String source = Path.Combine(folder, "source");
            // The source has one file at the top and one in sub, so a flat copy and a recursive
            // copy differ by the sub folder.
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.nc"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.nc"), "b");

            Storage.CopyDirectory(source, Path.Combine(folder, "flat"), false);
            Assert.True(File.Exists(Path.Combine(folder, "flat", "a.nc")));
            Assert.False(Directory.Exists(Path.Combine(folder, "flat", "sub")));
            Storage.CopyDirectory(source, Path.Combine(folder, "deep"), true);
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "deep", "sub", "b.nc")));

            // Copying again onto deep throws IOException because existing files are not
            // overwritten. A missing source throws DirectoryNotFoundException.
            Assert.Throws<IOException>(() => Storage.CopyDirectory(source, Path.Combine(folder, "deep"), true));
            Assert.Throws<DirectoryNotFoundException>(() => Storage.CopyDirectory(Path.Combine(folder, "none"), Path.Combine(folder, "x"), true));
        }
    }
}
