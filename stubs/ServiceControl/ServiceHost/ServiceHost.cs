// Stand-in for the Windows Service Control Manager's host side: runs the service installed under
// HKLM\System\CurrentControlSet\Services\<name> the way mono-service does (hooks ServiceBase.Run, runs the
// program's Main, calls OnStart), then takes requests on a loopback port recorded as HostPort under the same
// key: "status" (Running...), "stop" (OnStop, then the host ends), "custom N" (OnCustomCommand, N 128 to 255).
// Usage: mono ServiceHost.exe <service name>                  runs the service
//        mono ServiceHost.exe <service name> status|stop|N     sends a request to its running host, as "sc" does
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

static class ServiceHost
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    static string name;
    static string status = "StartPending";

    static int Main(string[] args)
    {
        if (args.Length != 1 && args.Length != 2)
        {
            Console.Error.WriteLine("Usage: mono ServiceHost.exe <service name> [status|stop|N]");
            return 1;
        }
        name = args[0];
        if (args.Length == 2)
            return Send(args[1]);
        string image;
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceController.ServicesKey + @"\" + name))
            image = key == null ? null : ((string)key.GetValue("ImagePath")).Trim('"');
        if (image == null)
        {
            Console.Error.WriteLine("Service " + name + " is not installed");
            return 1;
        }
        Directory.SetCurrentDirectory(Path.GetDirectoryName(image));
        Type callback = typeof(ServiceBase).GetNestedType("RunServiceCallback", BindingFlags.NonPublic);
        FieldInfo runService = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
        runService.SetValue(null, Delegate.CreateDelegate(callback, typeof(ServiceHost).GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic)));
        try
        {
            AppDomain.CurrentDomain.ExecuteAssembly(image, new string[0]);
        }
        finally
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceController.ServicesKey + @"\" + name, true))
                if (key != null) key.DeleteValue("HostPort", false);
        }
        // Threads the service left behind do not keep a stopped service alive.
        Environment.Exit(0);
        return 0;
    }

    // What ServiceBase.Run does under the host: start the services, then serve control requests until "stop".
    static void Run(ServiceBase[] services)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceController.ServicesKey + @"\" + name, true))
            key.SetValue("HostPort", ((IPEndPoint)listener.LocalEndpoint).Port);
        foreach (ServiceBase service in services)
            Call(service, "OnStart", new object[] { new string[0] });
        status = "Running";
        while (status != "Stopped")
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.AutoFlush = true;
                string request = new StreamReader(stream).ReadLine() ?? "";
                int command;
                if (request == "status")
                    writer.WriteLine(status);
                else if (request == "stop")
                {
                    status = "StopPending";
                    writer.WriteLine("OK");
                    client.Close();
                    foreach (ServiceBase service in services)
                        Call(service, "OnStop", new object[0]);
                    status = "Stopped";
                }
                else if (request.StartsWith("custom ") && int.TryParse(request.Substring(7), out command) && command >= 128 && command <= 255)
                {
                    writer.WriteLine("OK");
                    client.Close();
                    foreach (ServiceBase service in services)
                        Call(service, "OnCustomCommand", new object[] { command });
                }
                else
                    writer.WriteLine("Unknown request: " + request);
            }
        }
        listener.Stop();
    }

    // One request to the host of a running service: "status", "stop" or a custom command number
    static int Send(string request)
    {
        int command;
        if (int.TryParse(request, out command))
            request = "custom " + command;
        string answer;
        try { answer = new ServiceController(name).Send(request, false); }
        catch (InvalidOperationException) { answer = null; }   // not installed
        Console.WriteLine(answer ?? (request == "status" ? "Stopped" : "Service " + name + " is not running"));
        return answer != null || request == "status" ? 0 : 1;
    }

    static void Call(ServiceBase service, string method, object[] args)
    {
        try
        {
            service.GetType().GetMethod(method, Any).Invoke(service, args);
        }
        catch (TargetInvocationException e)
        {
            Console.Error.WriteLine(service.ServiceName + "." + method + ": " + e.InnerException);
        }
    }
}
