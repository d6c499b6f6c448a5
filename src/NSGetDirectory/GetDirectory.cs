/*
 * Works out, and mostly creates, the folders the application uses from three static settings: a
 * client computer name, a product name and a slave flag, each set through its own accessor method.
 * Two registry flags under the current user's PT10 key choose between per-user and all-users data
 * folders. The path methods build on one another: Config and Temp on LocalAppData and Product,
 * Verify on Options and Working, TransferTemp on Share. Product and IsSlave must be given values
 * before the paths that use them are asked for, or those calls throw.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace NSGetDirectory
{
    public class GetDirectory
    {
        /// <summary>
        /// Share uses this initial value until ClientComputerName has been called.
        /// </summary>
        static string computerName = "PROTOTRAKRX";
        /// <summary>
        /// Stays empty until Product is given a name, and Product(null) throws while it is empty.
        /// </summary>
        static string product = "";
        /// <summary>
        /// eSS_NotSet (-1) means no choice has been made yet; eSS_No and eSS_Yes take the values 0
        /// and 1.
        /// </summary>
        public enum SlaveSet { eSS_NotSet = -1, eSS_No, eSS_Yes };
        static SlaveSet isSlave = SlaveSet.eSS_NotSet;    // false==> PT Offline, true==> Demo-Box Version
        public static bool IsOffline()
        {
            // GetValue returns an object, so the (int) cast needs a DWORD value; a missing key or
            // value makes this line throw. Any nonzero value counts as true.
            int isIt = (int)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Contoso\PT10").GetValue("IsOffline");
            return isIt != 0 ? true : false;
        }
        public static bool IsDemoBox()
        {
            int isIt = (int)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Contoso\PT10").GetValue("IsDemoBox");
            return isIt != 0 ? true : false;
        }
        public static bool IsMachine()
        {
            // The program counts as running on a machine only when neither registry flag is set.
            return ((!IsOffline() && !IsDemoBox()));
        }
        public static string ClientComputerName(string name)
        {
            // The name is reset to the machine name on every call, so a call with null replaces
            // any name set earlier. Passing "" is not null, so it reaches the length check and
            // throws.
            computerName = System.Environment.MachineName;
            if (name != null)
            {
                computerName = name;
            }
            if (computerName.Length == 0)
            {
                throw new Exception();
            }
            return computerName;
        }
        public static SlaveSet IsSlave(SlaveSet isIt)
        {
            // Passing eSS_NotSet only reads the stored choice; any other value overwrites it
            // first.
            if (isIt != SlaveSet.eSS_NotSet)
            {
                isSlave = isIt;
            }
            if (isSlave == SlaveSet.eSS_NotSet)
            {
                throw new Exception();
            }
            return isSlave;
        }
        public static SlaveSet IsSlave()
        {
            return IsSlave(SlaveSet.eSS_NotSet);
        }
        /// <summary>
        /// A non-null name replaces the stored product name. An empty name is stored and then
        /// throws, as does a read when nothing has been set yet.
        /// </summary>
        public static string Product(string name)
        {
            if (name != null)
            {       // then we are setting our product. assumed to be first access
                product = name;
            }
            if (product.Length == 0)
            {
                throw new Exception();
            }
            return product;
        }
        public static string Working()
        {
            // The folder that holds the running executable; MakeDirectory does nothing here when
            // the folder already exists.
            string exePath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            MakeDirectory(exePath);
            return exePath;
        }
        public static string AppData()
        {
            // An offline install uses the per-user folder; every other install uses the all-users
            // folder.
            if (IsOffline())
            {
                return LocalAppData();
            }
            return CommonAppData();
        }
        public static string LocalAppData()
        {
            string dirDefault = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // For example, product "PT10" gives "<LocalApplicationData>\Contoso\PT10". Unlike most
            // of the other path methods, this one does not create the folder.
            dirDefault += @"\Contoso\" + Product(null);
            return dirDefault;
        }
        public static string CommonAppData()
        {
            string dirDefault = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            dirDefault += @"\Contoso\" + Product(null);
            return dirDefault;
        }
        public static string Share()
        {
            // Built on the stored client computer name. Example: "\\MILL01\ProtoTRAK-Share".
            string shareDefault = @"\\" + computerName + @"\ProtoTRAK-Share";
            return shareDefault;
        }

        public static string Transfer()
        {
            return Share();
        }
        public static string TransferTemp()
        {
            // Transfer returns Share, so this gives the same path as ShareTemp, e.g.
            // "\\MILL01\ProtoTRAK-Share\Temp".
            string tempDirPath = Transfer() + @"\" + "Temp";
            MakeDirectory(tempDirPath);
            return tempDirPath;
        }
        public static string ShareTemp()
        {
            string tempDirPath = Share() + @"\" + "Temp";
            MakeDirectory(tempDirPath);
            return tempDirPath;
        }
        public static string ConfigProfiles()
        {
            string tempDirPath = Config() + @"\" + "Profiles";
            MakeDirectory(tempDirPath);
            return tempDirPath;
        }
        public static string Config()
        {
            string path = LocalAppData();
            // With product "PT10" and slave set to yes, this gives
            // "<LocalApplicationData>\Contoso\PT10\Slave-Offline\Config". It always uses
            // LocalAppData, even when AppData would choose the all-users folder.
            if (IsSlave() == SlaveSet.eSS_Yes)
            {
                path += @"\Slave-Offline";
            }
            path += @"\Config";
            MakeDirectory(path);
            return path;
        }
        public static string Temp()
        {
            string dirPath = LocalAppData();
            if (IsSlave() == SlaveSet.eSS_Yes)
            {
                dirPath += @"\Slave-Offline";
            }
            dirPath += @"\Temp";
            MakeDirectory(dirPath);
            return dirPath;
        }
        public static string Options()
        {
            // Options, and Verify below it, sit beside the executable, while VerifyData goes under
            // the per-user Temp folder.
            string path = Working() + @"\Options";
            MakeDirectory(path);
            return path;
        }
        public static string Verify()
        {
            string path = Options() + @"\PTVerify";
            MakeDirectory(path);
            return path;
        }
        public static string VerifyData()
        {
            string path = Temp() + @"\PTVerifyData";
            MakeDirectory(path);
            return path;
        }
        public static void MakeDirectory(string path)
        {
            // CreateDirectory also creates any missing parent folders and does not fail when the
            // folder already exists.
            System.IO.Directory.CreateDirectory(path);
        }
    }

}
