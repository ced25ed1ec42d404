/*
 * Implements the setup-time installer for the add-in, and the .NET install framework calls it
 * through the events wired in InitializeComponent. Tracing is opt-in: the first instance creates
 * the shared static trace object only when installtraces.txt already exists in the temp folder, so
 * every later use is null-guarded. After install, it looks up the account name for the standard
 * SID S-1-1-0 (Everyone) through Advapi32 and runs cacls to grant that account full control over a
 * folder under the common application data directory. On commit it registers backupmyfolder.dll
 * from the installer's own folder with regasm. After uninstall it removes the Outlook add-in
 * registry key, unregisters the DLL, and prunes data directories while keeping .pst files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using WeltaLio;
using System.Reflection;

namespace BackupMyFolder
{

    /// <summary>
    /// RunInstaller(true) lets installutil and setup custom actions find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class BackupMyFolderInstaller : System.Configuration.Install.Installer
    {
        private Container components = null;
        /// <summary>
        /// Mirrors the native SID_NAME_USE enumeration, which starts at 1, so the int returned by
        /// the native lookup can be cast directly.
        /// </summary>
        private enum SID_NAME_USE
        {
            SidTypeUser = 1 ,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid, 
            SidTypeUnknown,
            SidTypeComputer
        }
        private const int NO_ERROR = 0;
        /// <summary>
        /// Win32 error set by LookupAccountSid when a buffer is too small; the call then writes the
        /// required sizes back into the length arguments.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// Static, so it is shared by every installer instance in the process; null means tracing
        /// is off.
        /// </summary>
        private static FensaVik AOMTrace = null;

        // Convert a StringSid to a Sid

        [return: MarshalAs(UnmanagedType.Bool)]
        static bool ConvertStringSidToSid(string StringSid, out IntPtr ptrSid) { return Advapi32.ConvertStringSidToSid(StringSid, out ptrSid); }

        // Length in bytes of a binary SID
        static int GetLengthSid(IntPtr pSid) { return Advapi32.GetLengthSid(pSid); }

        // Convert binary SID to account and domain name

        [return: MarshalAs(UnmanagedType.Bool)]
        static bool LookupAccountSid(
           [In, MarshalAs(UnmanagedType.LPTStr)] string lpSystemName,
           [In, MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
           StringBuilder lpName,
           ref UInt32 cchName,
           StringBuilder ReferencedDomainName,
           ref UInt32 cchReferencedDomainName,
           out SID_NAME_USE peUse) { int use; bool ok = Advapi32.LookupAccountSid(lpSystemName, Sid, lpName, ref cchName, ReferencedDomainName, ref cchReferencedDomainName, out use); peUse = (SID_NAME_USE)use; return ok; }

        /// <summary>
        /// The trace object is only created while it is still null, so later instances reuse it.
        /// InitializeComponent must run, or none of the event handlers would ever fire.
        /// </summary>
        public BackupMyFolderInstaller()
        {
            // Init traces
            if (AOMTrace == null)
            {
                // Path.GetTempPath ends with a directory separator, so plain concatenation yields
                // a valid file path.
                if (File.Exists(Path.GetTempPath() + "installtraces.txt"))
                {
                    AOMTrace = FensaVik.InitTraces(Path.GetTempPath() + "installtraces.txt", "BMFInstall", TRACELVL.COMMENT, false);
                    AOMTrace.TRACE("Start");
                }
                else
                    AOMTrace = null;
            }
            InitializeComponent();
        }

        /// <summary>
        /// The static trace object is not disposed here; it only records "End" after the base
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);

            if (AOMTrace != null)
                AOMTrace.TRACE("End");
        }


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Committing += new System.Configuration.Install.InstallEventHandler(this.BackupMyFolderInstaller_Committing);
            this.AfterUninstall += new System.Configuration.Install.InstallEventHandler(this.BackupMyFolderInstaller_AfterUninstall);
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.BackupMyFolderInstaller_AfterInstall);

        }
        #endregion

        /// <summary>
        /// base.Install raises the AfterInstall event, so BackupMyFolderInstaller_AfterInstall runs
        /// inside this call, between the enter and exit traces.
        /// </summary>
        public override void Install(System.Collections.IDictionary mySavedState)
        {
            if (AOMTrace != null)
                AOMTrace.TRACE_ENTER();
            
            base.Install(mySavedState);

            if (AOMTrace != null)
                AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Any exception, including one rethrown by GetEveryOneString, is only traced, so a failed
        /// permission change does not abort the installation.
        /// </summary>
        private void BackupMyFolderInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            if (AOMTrace != null)
                AOMTrace.TRACE_ENTER();
            try
            {
                String s = GetEveryOneString();
                // An empty account name skips cacls entirely, and the folder keeps its inherited
                // permissions.
                if (s != null && s.Length > 0)
                {           
                    Process proc = new System.Diagnostics.Process();
                    proc.StartInfo.FileName = "cacls.exe";
                    // /T recurses into subfolders, /E edits the existing ACL instead of replacing
                    // it, and /P with :F sets full control. If the lookup returns Everyone, the
                    // arguments are "<common app data>\MelsaRen" /T /E /P "Everyone":F.
                    proc.StartInfo.Arguments = "\"" + System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MelsaRen\" /T /E /P \"" + s + "\":F";
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.Start();
                    // Blocks until cacls finishes, so the ACL is in place before installation
                    // continues; the exit code is not checked.
                    proc.WaitForExit();
                }
            } catch (Exception exc)
            {
                if (AOMTrace !=  null)
                AOMTrace.TRACE_ERROR(exc.Message);
            }

            if (AOMTrace != null)
                AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Returns "domain\name" for S-1-1-0, or just the name when the domain is empty, and "" on
        /// any failure. Exceptions are traced and rethrown to the caller.
        /// </summary>
        public string GetEveryOneString()
        {
            if (AOMTrace != null)
                AOMTrace.TRACE_ENTER();
            try
            {
                string sEOne = "";
                StringBuilder lpName = new StringBuilder();
                StringBuilder ReferencedDomainName = new StringBuilder();
                // A new StringBuilder has a default capacity of 16, so the first lookup offers
                // 16-character buffers.
                UInt32 nNameLen = (UInt32)lpName.Capacity;
                UInt32 nDomainLen = (UInt32)ReferencedDomainName.Capacity;
                SID_NAME_USE peUse;
                byte[] sid_byte_array = null;
                IntPtr sid = new IntPtr(0);
                // The returned flag is ignored; success is judged only by whether a SID pointer
                // came back.
                bool ret = ConvertStringSidToSid("S-1-1-0", out sid);
                if (sid == IntPtr.Zero)
                {
                    if (AOMTrace != null)
                    {
                        AOMTrace.TRACE("SID_ptr null");
                        AOMTrace.TRACE_EXIT();
                    }
                    return "";
                }

                int retlen = GetLengthSid(sid);
                if (retlen <= 0)
                {
                    Marshal.FreeHGlobal(sid);
                    if (AOMTrace != null)
                    {
                        AOMTrace.TRACE("RetLen <= 0");
                        AOMTrace.TRACE_EXIT();
                    }
                    return "";
                }
                // The SID is copied into a managed array so the native buffer can be freed before
                // the lookup, which takes a byte array.
                sid_byte_array = new byte[retlen];
                Marshal.Copy(sid, sid_byte_array, 0, retlen);
                // The SID that ConvertStringSidToSid allocated is released (LocalFree) once copied.
                Marshal.FreeHGlobal(sid);

                int ret_attempt = 0;

                // ret_attempt stays 0 when this first call succeeds, which leads straight to
                // building the result.
                if (!LookupAccountSid(null, sid_byte_array, lpName, ref nNameLen, ReferencedDomainName, ref nDomainLen, out peUse))
                {
                    ret_attempt = Marshal.GetLastWin32Error();
                    if (AOMTrace != null)
                    {
                        AOMTrace.TRACE("LookupAccountSid returned false with error : " + ret_attempt);
                        AOMTrace.TRACE_EXIT();
                    }
                    // After this error the length variables hold the sizes the call needs. The
                    // buffers are grown to match and the lookup is retried once. Any other error
                    // leaves ret_attempt nonzero, so the method returns "".
                    if (ret_attempt == ERROR_INSUFFICIENT_BUFFER)
                    {
                        lpName.EnsureCapacity((int)nNameLen);
                        ReferencedDomainName.EnsureCapacity((int)nDomainLen);
                        ret_attempt = 0;
                        if (!LookupAccountSid(null, sid_byte_array, lpName, ref nNameLen, ReferencedDomainName, ref nDomainLen, out peUse))
                        {
                            ret_attempt = Marshal.GetLastWin32Error();
                        }
                        if (AOMTrace != null)
                        {
                            AOMTrace.TRACE("return : " + sEOne);
                            AOMTrace.TRACE_EXIT();
                        }
                    }
                }
                if (ret_attempt == NO_ERROR)
                {
                    // After a successful call, nDomainLen holds the number of characters copied.
                    // Zero means no domain: name "N" gives "N", while domain "D" with name "N"
                    // gives "D\N".
                    if (nDomainLen == 0)
                    {
                        sEOne = lpName.ToString();
                    }
                    else
                    {
                        sEOne = ReferencedDomainName.ToString() + "\\" + lpName.ToString();
                    }
                    if (AOMTrace != null)
                    {
                        AOMTrace.TRACE("return : " + sEOne);
                        AOMTrace.TRACE_EXIT();
                    }
                }
                else
                {
                    sEOne = "";
                }

                if (AOMTrace != null)
                {
                    AOMTrace.TRACE_EXIT(sEOne);
                }

                return sEOne;
            }
            catch (Exception e)
            {
                if (AOMTrace != null)
                    AOMTrace.TRACE_EXIT_ERROR(e.Message + " \r\n    " + e.StackTrace + " \r\n    " + e.Source + " \r\n    " + e.TargetSite + " \r\n   ");
                throw e;
            }
        }

        /// <summary>
        /// Runs in this order: the registry key is deleted first, then the DLL is unregistered, and
        /// finally the data folders are pruned.
        /// </summary>
        private void BackupMyFolderInstaller_AfterUninstall(object sender, InstallEventArgs e)
        {
            if (AOMTrace != null)
                AOMTrace.TRACE_ENTER();

            // while uninstalling : delete data
            if (AOMTrace != null)
                AOMTrace.TRACE("Delete data directory");
            // delete of directory has to be done in the setup

            // Delete Addin reg keys
            if (AOMTrace != null)
                AOMTrace.TRACE("Delete Addin reg keys");
            // The key is opened read-only just to test that it exists. DeleteSubKeyTree throws
            // when the key is missing, and the handle is closed before the delete.
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Office\\Outlook\\AddIns\\BackupMyFolder.Connect", false);
            if (regKey != null)
            {
                regKey.Close();
                // !!!! equivalent de reg delete HKLM\Software\Microsoft\Office\Outlook\Addins\BackupMyFolder.Connect !!!/

                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("Software\\Microsoft\\Office\\Outlook\\AddIns\\BackupMyFolder.Connect");
            }

            // reg dll
            if (AOMTrace != null)
                AOMTrace.TRACE("Unregister COM Addin");
            Process proc = new System.Diagnostics.Process();
            // regasm is taken from the directory of the runtime executing the installer, and the
            // DLL is expected beside the installer assembly.
            proc.StartInfo.FileName = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe");
            proc.StartInfo.Arguments = "/unregister \"" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\backupmyfolder.dll" + "\"";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();
            proc.WaitForExit();

            // and remove directories if possible

            String DirName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AddOnMail\BackupMyFolder\2.0";
            // The database subfolder is removed with all its contents before the remaining files
            // are checked.
            if (Directory.Exists(DirName + @"\database"))
                Directory.Delete(DirName + @"\database", true);

            if (!Directory.Exists(DirName))
            {
                if (AOMTrace != null)
                    AOMTrace.TRACE_EXIT();
                return;
            }

            String[] fileNames = Directory.GetFiles(DirName);

            String ext;

            foreach (String fileName in fileNames)
            {
                // The suffix from the last dot is compared case-insensitively: "Backup.PST" is
                // kept, while "trace.log" is deleted.
                ext = fileName.Substring(fileName.LastIndexOf("."));
                if (!ext.ToLower().Equals(".pst"))
                    File.Delete(fileName);
            }


            String[] dirNames = Directory.GetDirectories(DirName);

            // A subfolder with no files at its top level is removed together with everything
            // beneath it.
            foreach (String dirName in dirNames)
            {
                String[] dirFiles = Directory.GetFiles(dirName);

                if (dirFiles.Length == 0)
                    Directory.Delete(dirName, true);
            }

            dirNames = Directory.GetDirectories(DirName);

            // This branch runs only when the 2.0 folder ended up empty. It then deletes the whole
            // BackupMyFolder folder recursively, including any other subfolders, and deletes
            // AddOnMail when it has no subdirectories left.
            if (dirNames.Length == 0 && Directory.GetFiles(DirName).Length == 0)
            {
                DirName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AddOnMail\BackupMyFolder";
                Directory.Delete(DirName, true);

                DirName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AddOnMail";
                dirNames = Directory.GetDirectories(DirName);
                if (dirNames.Length == 0)
                {
                    Directory.Delete(DirName, true);
                }
            }

            if (AOMTrace != null)
                AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Runs only when the installation commits. /codebase records the DLL's file path so COM
        /// can load it from the install folder.
        /// </summary>
        private void BackupMyFolderInstaller_Committing(object sender, InstallEventArgs e)
        {
            if (AOMTrace != null)
            {
                AOMTrace.TRACE_ENTER();
                AOMTrace.TRACE("registering COM Addin");
            }
            Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe");
            proc.StartInfo.Arguments = "/codebase \"" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\backupmyfolder.dll" + "\"";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();
            // Waits for regasm to finish so registration completes before setup ends; the exit
            // code is not checked.
            proc.WaitForExit();
            if (AOMTrace != null)
                AOMTrace.TRACE_EXIT();
        }

    }
}
