using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Installer.Tests
{
    /// <summary>
    /// Runs installutil on the programs in bin/ as the README does, against a registry and a home folder of
    /// its own (MONO_REGISTRY_PATH is set before this process opens the registry, so the tests read the same).
    /// </summary>
    static class Machine
    {
        public static readonly string Bin;
        static readonly string temp = Path.Combine(Path.GetTempPath(), "InstallerTests-" + Guid.NewGuid().ToString("N"));

        static Machine()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
                root = Path.GetDirectoryName(root);
            Bin = Path.Combine(root, "bin");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(temp, "registry"));
            Directory.CreateDirectory(Path.Combine(temp, "home"));
            // The README's setup: the installer starts regasm.exe from the runtime directory.
            string regasm = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe");
            if (!File.Exists(regasm) || new FileInfo(regasm).Length != new FileInfo(Path.Combine(Bin, "regasm.exe")).Length)
                File.Copy(Path.Combine(Bin, "regasm.exe"), regasm, true);
        }

        /// <summary>mono bin/installutil.exe args; the exit code, and all it printed.</summary>
        public static int InstallUtil(out string output, params string[] args)
        {
            // Printed to a file: the service host that installutil starts keeps what it inherits open.
            string log = Path.Combine(temp, Guid.NewGuid().ToString("N") + ".log");
            string command = "exec mono '" + Path.Combine(Bin, "installutil.exe") + "' '" + string.Join("' '", args) + "' > '" + log + "' 2>&1";
            ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"");
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(temp, "registry");
            info.EnvironmentVariables["HOME"] = Path.Combine(temp, "home");
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(temp, "home", ".config");
            info.EnvironmentVariables["PATH"] = Bin + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(info))
            {
                bool exited = process.WaitForExit(120000);
                output = File.ReadAllText(log);
                return exited ? process.ExitCode : -1;
            }
        }

        /// <summary>A request to the service's host (status, stop, N), sent as the README does.</summary>
        public static string Ask(string request)
        {
            return Run("mono", "\"" + Path.Combine(Bin, "ServiceHost.exe") + "\" BackupMyFolder " + request).Trim();
        }

        /// <summary>The permission bits of a file or folder, in octal (stat %a).</summary>
        public static string Mode(string path)
        {
            return Run("stat", "-c %a \"" + path + "\"").Trim();
        }

        public static string Run(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
