// Stand-in for the .NET Framework's regasm.exe (assembly registration tool), which Mono lacks. It records
// in the registry (HKEY_CLASSES_ROOT, i.e. Mono's machine registry) the COM registration of the assembly's
// creatable COM-visible classes that have a fixed CLSID (GuidAttribute): ProgId -> CLSID, and
// CLSID\{...}\InprocServer32 with the class, the assembly and, with /codebase, its file URI.
// /unregister (or /u) removes those keys.
// Usage: mono regasm.exe [/codebase] [/unregister|/u] <assembly path>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

static class RegAsm
{
    static int Main(string[] args)
    {
        string[] options = { "/codebase", "/unregister", "/u" };
        bool unregister = args.Any(a => a.ToLowerInvariant() == "/unregister" || a.ToLowerInvariant() == "/u");
        bool codeBase = args.Any(a => a.ToLowerInvariant() == "/codebase");
        string file = args.LastOrDefault(a => !options.Contains(a.ToLowerInvariant()));
        if (file == null)
        {
            Console.WriteLine("Usage: regasm [/codebase] [/unregister] AssemblyPath");
            return 100;
        }
        // Only the file name is matched without regard to case, and directories must match
        // exactly, whereas the .NET Framework's regasm resolves the whole path the Windows way;
        // when no file matches, the path is loaded as given.
        string path = Locate(file);
        Assembly assembly;
        try
        {
            assembly = Assembly.LoadFrom(path ?? file);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("RegAsm : error RA0000 : Unable to locate input assembly '" + file + "' or one of its dependencies. " + e.Message);
            return 100;
        }
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        int count = 0;
        foreach (Type type in types.Where(IsRegistered))
        {
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            ProgIdAttribute progIdAttribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
            string progId = progIdAttribute != null ? progIdAttribute.Value : type.FullName;
            if (unregister)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
            }
            else
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progId))
                {
                    key.SetValue("", type.FullName);
                    using (RegistryKey sub = key.CreateSubKey("CLSID"))
                        sub.SetValue("", clsid);
                }
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
                {
                    key.SetValue("", type.FullName);
                    // Only the default, ThreadingModel, Class, Assembly, RuntimeVersion and
                    // CodeBase values are written, while the .NET Framework's regasm also repeats
                    // them under a subkey named for the assembly version and adds an Implemented
                    // Categories key.
                    using (RegistryKey server = key.CreateSubKey("InprocServer32"))
                    {
                        server.SetValue("", "mscoree.dll");
                        server.SetValue("ThreadingModel", "Both");
                        server.SetValue("Class", type.FullName);
                        server.SetValue("Assembly", assembly.FullName);
                        server.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion);
                        if (codeBase)
                            server.SetValue("CodeBase", new Uri(assembly.Location).AbsoluteUri);
                    }
                    using (RegistryKey sub = key.CreateSubKey("ProgId"))
                        sub.SetValue("", progId);
                }
            }
            Console.WriteLine((unregister ? "Unregistered " : "Registered ") + progId + " " + clsid);
            count++;
        }
        Console.WriteLine(count == 0 ? "RegAsm : warning RA0000 : No types were registered" : unregister ? "Types un-registered successfully" : "Types registered successfully");
        return 0;
    }

    // Creatable, COM-visible classes with a fixed CLSID.
    static bool IsRegistered(Type type)
    {
        if (!type.IsPublic || !type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition || type.GetConstructor(Type.EmptyTypes) == null)
            return false;
        if (Attribute.GetCustomAttribute(type, typeof(GuidAttribute)) == null)
            return false;
        ComVisibleAttribute visible = (ComVisibleAttribute)(Attribute.GetCustomAttribute(type, typeof(ComVisibleAttribute)) ?? Attribute.GetCustomAttribute(type.Assembly, typeof(ComVisibleAttribute)));
        return visible == null || visible.Value;
    }

    // The path as Windows finds it: backslashes are separators and names match whatever their case.
    static string Locate(string file)
    {
        string path = Path.GetFullPath(file.Replace('\\', '/'));
        string dir = Path.GetDirectoryName(path);
        if (File.Exists(path) || !Directory.Exists(dir))
            return path;
        return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase));
    }
}
