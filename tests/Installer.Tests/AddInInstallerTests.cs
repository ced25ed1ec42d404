/*
 * Runs the add-in assembly's installer through Machine.InstallUtil, once to install and once with
 * /u to uninstall, and checks the registry and files each leaves. Install must write the class and
 * CLSID keys and open up the rights folder recursively. Uninstall must remove those keys and the
 * add-in key, and empty the data folder of everything except the PST backup. Both tests refuse to
 * start if the data folder is left from another run, and the first one removes in a finally block
 * only what it made.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// The add-in's installer works on the common application data folder (/usr/share under Mono): these tests
    /// make and remove there only what they need, one at a time (one class).
    /// </summary>
    public class AddInInstallerTests
    {
        /// <summary>
        /// Key under the local machine that uninstall must delete. The test writes it itself before
        /// uninstalling.
        /// </summary>
        const string AddInKey = @"Software\Microsoft\Office\Outlook\AddIns\BackupMyFolder.Connect";
        const string Clsid = "{0CB1A4B3-3837-4904-BEA5-A2411FDDDDFC}";
        static readonly string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        static readonly string addOnMail = Path.Combine(common, "AddOnMail");
        /// <summary>
        /// Data folder under the common folder, where the database, settings and folders must go
        /// and PST files must stay.
        /// </summary>
        static readonly string data = Path.Combine(addOnMail, "BackupMyFolder", "2.0");
        static readonly string dll = Path.Combine(Machine.Bin, "BackupMyFolder.dll");

        [Fact]
        public void InstallRegistersTheAddInAndGrantsRights_UninstallRemovesThemAndKeepsPstFiles()
        {
            string rights = Path.Combine(common, "MelsaRen");
            // The rights folder is deleted at the end only if it did not exist before the test.
            bool madeRights = !Directory.Exists(rights);
            Assert.False(Directory.Exists(addOnMail), addOnMail + " is left from another run");
            try
            {
                // What the setup leaves before the installer runs: the folder cacls opens to everyone.
                Directory.CreateDirectory(Path.Combine(rights, "sub"));
                File.WriteAllText(Path.Combine(rights, "sub", "file.txt"), "x");
                // Group and other rights are removed first, so the modes checked after install can
                // only have come from the installer.
                Machine.Run("chmod", "-R go-rwx \"" + rights + "\"");
                string output;
                // A non-zero exit code fails the test with the installer's output as the message.
                Assert.True(Machine.InstallUtil(out output, dll) == 0, output);

                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"BackupMyFolder.Connect\CLSID"))
                    Assert.Equal(Clsid, key.GetValue(""));
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid + @"\InprocServer32"))
                {
                    Assert.Equal("BackupMyFolder.Connect", key.GetValue("Class"));
                    // CodeBase must be the file URI of the installed assembly.
                    Assert.Equal(new Uri(dll).AbsoluteUri, key.GetValue("CodeBase"));
                }
                // The change reaches into sub: folders get 777 and files get 666.
                Assert.Equal("777", Machine.Mode(Path.Combine(rights, "sub")));
                Assert.Equal("666", Machine.Mode(Path.Combine(rights, "sub", "file.txt")));

                // What a run leaves: the add-in's key (written by the setup), the database, settings, a backup.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AddInKey))
                    key.SetValue("LoadBehavior", 3);
                Directory.CreateDirectory(Path.Combine(data, "database"));
                Directory.CreateDirectory(Path.Combine(data, "empty"));
                File.WriteAllText(Path.Combine(data, "database", "BackupMyFolder.mdb"), "x");
                File.WriteAllText(Path.Combine(data, "Settings.xml"), "x");
                File.WriteAllText(Path.Combine(data, "Backup.pst"), "x");
                // The uninstall runs with a database folder, an empty folder, settings and a PST
                // backup in place.
                Assert.True(Machine.InstallUtil(out output, "/u", dll) == 0, output);

                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("BackupMyFolder.Connect"))
                    Assert.Null(key);
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid))
                    Assert.Null(key);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AddInKey))
                    Assert.Null(key);
                // Only the PST backup remains, so files and folders, including the empty one, are
                // all removed.
                Assert.Equal(new[] { Path.Combine(data, "Backup.pst") }, Directory.GetFileSystemEntries(data));
            }
            finally
            {
                if (madeRights && Directory.Exists(rights))
                    Directory.Delete(rights, true);
                // Removes the whole data tree the test created, even after a failed assertion.
                if (Directory.Exists(addOnMail))
                    Directory.Delete(addOnMail, true);
            }
        }

        [Fact]
        public void UninstallWithoutDataFolderCompletes()
        {
            Assert.False(Directory.Exists(addOnMail), addOnMail + " is left from another run");
            string output;
            // Uninstall must succeed with no data folder and report that it completed.
            Assert.True(Machine.InstallUtil(out output, "/u", dll) == 0, output);
            Assert.Contains("The uninstall has completed.", output);
        }
    }
}
