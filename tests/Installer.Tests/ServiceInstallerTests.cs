/*
 * Installs the service executable, checks its registry entry and that it reports Running, and then
 * uninstalls it. The uninstall sits in a finally block so the service is removed even if the
 * status check fails. Afterwards the key must be gone and the port read at install must refuse
 * connections.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    public class ServiceInstallerTests
    {
        const string ServiceKey = @"System\CurrentControlSet\Services\BackupMyFolder";

        [Fact]
        public void InstallRegistersAndStartsTheService_UninstallStopsAndRemovesIt()
        {
            string exe = Path.Combine(Machine.Bin, "BackupMyFolderService.exe");
            string output;
            Assert.True(Machine.InstallUtil(out output, exe) == 0, output);
            int port;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceKey))
            {
                Assert.NotNull(key);
                Assert.Equal("\"" + exe + "\"", key.GetValue("ImagePath"));
                Assert.Equal("BackupMyFolder", key.GetValue("DisplayName"));
                Assert.Equal(2, key.GetValue("Start"));
                Assert.Equal("BackupMyFolder!'s service backup PST files.", key.GetValue("Description"));
                // The port is read while the key exists, because the key is deleted by the
                // uninstall.
                port = (int)key.GetValue("HostPort");
            }
            try
            {
                Assert.Equal("Running", Machine.Ask("status"));
            }
            finally
            {
                // Runs even when the status check failed, so a test run never leaves the service
                // installed.
                Assert.True(Machine.InstallUtil(out output, "/u", exe) == 0, output);
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceKey))
                Assert.Null(key);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));  // its host has ended
        }
    }
}
