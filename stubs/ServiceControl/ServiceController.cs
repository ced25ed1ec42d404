// Stand-in for the Windows Service Control Manager's client side (System.ServiceProcess.ServiceController),
// which throws NotImplemented under Mono. The services database is the registry key
// HKLM\System\CurrentControlSet\Services\<name> (ImagePath, DisplayName, Start), as on Windows; a started
// service runs in ServiceHost.exe (beside this assembly), which records its loopback port under the same key
// (HostPort) and takes "status", "stop" and "custom N" as text lines.
namespace System.ServiceProcess
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Microsoft.Win32;

    internal class ServiceController
    {
        internal const string ServicesKey = @"System\CurrentControlSet\Services";
        private readonly string name;

        public ServiceController(string name) { this.name = name; }

        public string DisplayName { get { return (string)Value("DisplayName") ?? name; } }

        public ServiceControllerStatus Status
        {
            get
            {
                string answer = Send("status", false);
                return answer == null ? ServiceControllerStatus.Stopped : (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), answer);
            }
        }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> list = new List<ServiceController>();
            using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
                if (services != null)
                    foreach (string sub in services.GetSubKeyNames())
                        using (RegistryKey key = services.OpenSubKey(sub))
                            if (key != null && key.GetValue("ImagePath") != null)
                                list.Add(new ServiceController(sub));
            return list.ToArray();
        }

        /// <summary>Starts ServiceHost.exe for this service and waits until it answers.</summary>
        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("An instance of the service " + name + " is already running.");
            if (Convert.ToInt32(Value("Start") ?? 3) == 4)
                throw new InvalidOperationException("Cannot start service " + name + ": it is disabled.");
            string host = Path.Combine(Path.GetDirectoryName(typeof(ServiceController).Assembly.Location), "ServiceHost.exe");
            // like a Windows service, the host has no console: its messages go to <temp>/<name>.ServiceHost.log
            string log = Path.Combine(Path.GetTempPath(), name + ".ServiceHost.log");
            ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c 'exec mono \"" + host + "\" \"" + name + "\" </dev/null >>\"" + log + "\" 2>&1'");
            info.UseShellExecute = false;
            Process.Start(info);
            for (int i = 0; i < 300 && Status != ServiceControllerStatus.Running; i++)
                Thread.Sleep(100);
        }

        public void Stop()
        {
            Send("stop", true);
            for (int i = 0; i < 600 && Send("status", false) != null; i++)
                Thread.Sleep(100);
        }

        public void ExecuteCommand(int command)
        {
            string answer = Send("custom " + command, true);
            if (answer != "OK")
                throw new InvalidOperationException("Cannot control service " + name + ": " + answer);
        }

        /// <summary>Each request above opens and closes its own connection: there is no handle left to release.</summary>
        public void Close() { }

        private object Value(string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + name))
            {
                if (key == null)
                    throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
                return key.GetValue(valueName);
            }
        }

        /// <summary>One request to the service's host; null when no host answers.</summary>
        internal string Send(string request, bool mustRun)
        {
            object port = Value("HostPort");
            try
            {
                if (port == null)
                    throw new SocketException();
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, Convert.ToInt32(port));
                    NetworkStream stream = client.GetStream();
                    StreamWriter writer = new StreamWriter(stream);
                    writer.WriteLine(request);
                    writer.Flush();
                    return new StreamReader(stream).ReadLine();
                }
            }
            catch (SocketException)
            {
                if (mustRun)
                    throw new InvalidOperationException("Service " + name + " is not running.");
                return null;
            }
        }
    }
}
