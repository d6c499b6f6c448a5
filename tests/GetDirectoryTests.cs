/*
 * Checks the static GetDirectory helpers against mode flags in the current user's registry and
 * against process state. SetFlags writes the two values that IsOffline, IsDemoBox, IsMachine and
 * AppData read back. The stored product name and slave setting then choose the folder paths the
 * later tests expect. That state is static and lasts from test to test, so each test that builds
 * paths sets it first, and the test that makes names throw restores the product at its end.
 * Several path getters are also checked for creating their folders.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using NSGetDirectory;
using Xunit;

// GetDirectory and Storage hold static state, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class GetDirectoryTests
    {
        /// <summary>
        /// Creates the key if it is absent and writes both flags as Int32 values, which the
        /// registry stores as DWORDs. The key is closed by the using block before GetDirectory
        /// reads it.
        /// </summary>
        static void SetFlags(Int32 isOffline, Int32 isDemoBox)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Contoso\PT10"))
            {
                key.SetValue("IsOffline", isOffline);
                key.SetValue("IsDemoBox", isDemoBox);
            }
        }

        [Fact]
        public void ModeFlagsAreReadFromTheRegistry()
        {
            SetFlags(1, 0);
            Assert.True(GetDirectory.IsOffline());
            Assert.False(GetDirectory.IsDemoBox());
            // With IsOffline 1 and IsDemoBox 0 the box is not a machine. Clearing both flags makes
            // IsMachine true.
            Assert.False(GetDirectory.IsMachine());
            SetFlags(0, 0);
            Assert.True(GetDirectory.IsMachine());
        }

        [Fact]
        public void NamesAreStoredAndRead()
        {
            GetDirectory.Product("PT10");
            // Passing null reads the stored product back instead of setting it. IsSlave likewise
            // sets with an argument and reads without one.
            Assert.Equal("PT10", GetDirectory.Product(null));
            GetDirectory.IsSlave(GetDirectory.SlaveSet.eSS_Yes);
            Assert.Equal(GetDirectory.SlaveSet.eSS_Yes, GetDirectory.IsSlave());
            Assert.Equal("MILL01", GetDirectory.ClientComputerName("MILL01"));
            // A null client name yields Environment.MachineName, even right after MILL01 was
            // given.
            Assert.Equal(Environment.MachineName, GetDirectory.ClientComputerName(null));
        }

        [Fact]
        public void EmptyNamesThrow()
        {
            // Assert.Throws matches the exact type, so each of these must throw a plain Exception,
            // not a subclass. LocalAppData is expected to throw right after the rejected empty
            // product.
            Assert.Throws<Exception>(() => GetDirectory.ClientComputerName(""));
            Assert.Throws<Exception>(() => GetDirectory.Product(""));
            Assert.Throws<Exception>(() => GetDirectory.LocalAppData());
            // Restores the product name, because GetDirectory state is static and outlives this
            // test.
            GetDirectory.Product("PT10");
        }

        [Fact]
        public void UserFoldersFollowTheFlagsAndAreCreated()
        {
            GetDirectory.Product("PT10");
            // The expected paths are built by hand from the special folders plus the vendor and
            // product folders. Any change to GetDirectory's layout must be mirrored here.
            String local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Contoso\PT10";
            String common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Contoso\PT10";
            SetFlags(1, 0);
            // Offline mode puts AppData under the per-user folder, and machine mode (both flags 0)
            // under the all-users folder.
            Assert.Equal(local, GetDirectory.AppData());
            SetFlags(0, 0);
            Assert.Equal(common, GetDirectory.AppData());

            GetDirectory.IsSlave(GetDirectory.SlaveSet.eSS_No);
            // Config stays under the per-user folder even with both flags cleared, so it does not
            // follow AppData. Setting slave to yes inserts Slave-Offline before the Config and
            // Temp subfolders.
            Assert.Equal(local + @"\Config", GetDirectory.Config());
            GetDirectory.IsSlave(GetDirectory.SlaveSet.eSS_Yes);
            Assert.Equal(local + @"\Slave-Offline\Config\Profiles", GetDirectory.ConfigProfiles());
            Assert.Equal(local + @"\Slave-Offline\Temp\PTVerifyData", GetDirectory.VerifyData());
            // Asking for these paths creates the folders, which is why existence is checked right
            // after the getters.
            Assert.True(Directory.Exists(local + @"\Slave-Offline\Config\Profiles"));
            Assert.True(Directory.Exists(local + @"\Slave-Offline\Temp\PTVerifyData"));
        }

        [Fact]
        public void ProgramFoldersLieBesideTheExecutable()
        {
            String working = Path.GetDirectoryName(Application.ExecutablePath);
            // Working is the folder of the process's executable. Under a test runner, that is the
            // runner's folder.
            Assert.Equal(working, GetDirectory.Working());
            Assert.Equal(working + @"\Options\PTVerify", GetDirectory.Verify());
            Assert.True(Directory.Exists(working + @"\Options\PTVerify"));
        }

        [Fact]
        public void ShareFoldersUseTheClientComputerName()
        {
            GetDirectory.ClientComputerName("MILL01");
            // The share is a UNC path built from the client computer name stored just before.
            Assert.Equal(@"\\MILL01\ProtoTRAK-Share", GetDirectory.Share());
            Assert.Equal(@"\\MILL01\ProtoTRAK-Share\Temp", GetDirectory.TransferTemp());
            Assert.True(Directory.Exists(@"\\MILL01\ProtoTRAK-Share\Temp"));
            // Getting TransferTemp created the Temp folder on that share, so the whole share
            // folder is removed to leave nothing behind.
            Directory.Delete(@"\\MILL01\ProtoTRAK-Share", true);
        }
    }
}
