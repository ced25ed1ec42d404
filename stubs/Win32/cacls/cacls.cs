// Stand-in for Windows' cacls.exe (edits a file's or folder's access list), which Linux lacks. Here an
// access right is a permission bit: Everyone is every class of user (chmod "a"); F (full) is read, write
// and folder traversal. /P sets the rights, /T applies to the whole tree; /E (edit rather than replace)
// is what chmod always does.
// Usage: mono cacls.exe <path> [/T] [/E] [/P user:F]...
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

static class Cacls
{
    static readonly Dictionary<string, string> classes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Everyone", "a" } };
    static readonly Dictionary<char, string> rights = new Dictionary<char, string> { { 'F', "rwX" } };

    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: cacls filename [/T] [/E] [/P user:F]");
            return 87;
        }
        string path = args[0].Replace('\\', '/');
        if (!File.Exists(path) && !Directory.Exists(path))
        {
            Console.Error.WriteLine("The system cannot find the file specified: " + args[0]);
            return 2;
        }
        bool tree = false;
        List<string> modes = new List<string>();
        for (int i = 1; i < args.Length; i++)
        {
            string option = args[i].ToUpperInvariant();
            if (option == "/T")
                tree = true;
            else if (option == "/P" && i + 1 < args.Length)
            {
                string grant = args[++i];
                int colon = grant.LastIndexOf(':');
                string who, what;
                if (colon < 1 || colon + 2 != grant.Length || !classes.TryGetValue(grant.Substring(0, colon), out who) || !rights.TryGetValue(char.ToUpperInvariant(grant[colon + 1]), out what))
                {
                    Console.Error.WriteLine("No mapping between account names and security IDs was done: " + grant);
                    return 1332;
                }
                modes.Add(who + "=" + what);
            }
            else if (option != "/E")
            {
                Console.Error.WriteLine("Invalid parameter: " + args[i]);
                return 87;
            }
        }
        foreach (string mode in modes)
        {
            Process chmod = Process.Start(new ProcessStartInfo("chmod", (tree ? "-R " : "") + mode + " \"" + path + "\"") { UseShellExecute = false });
            chmod.WaitForExit();
            if (chmod.ExitCode != 0)
                return chmod.ExitCode;
            Console.WriteLine("processed " + (Directory.Exists(path) ? "dir" : "file") + ": " + path + " (chmod " + (tree ? "-R " : "") + mode + ")");
        }
        return 0;
    }
}
