// Stand-in for the .NET Framework's installutil.exe (installer tool). Mono ships one that cannot run these
// installers: its /u calls Install, it takes a path starting with '/' for an option, and Mono's
// System.Configuration.Install.Installer does nothing in Install, Commit, Rollback and Uninstall (no events
// raised, no nested installers run). This tool runs the assembly's [RunInstaller(true)] installers as one
// transaction (Install then Commit, Rollback when Install fails) or uninstalls them (/u), and for each
// installer does the base class's part as on Windows: the Before event, the installer's own method, its
// nested Installers with the same Context (in reverse order to undo), then the After event.
// Usage: mono installutil.exe [/u] <assembly>...
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

public static class InstallUtil
{
    public static int Main(string[] args)
    {
        bool uninstall = false;
        int result = 0, assemblies = 0;
        foreach (string arg in args)
        {
            string option = arg.ToLowerInvariant();
            if (option == "/u" || option == "/uninstall" || option == "-u" || option == "-uninstall")
                uninstall = true;
            else if (File.Exists(arg))
            {
                assemblies++;
                if (!Run(Path.GetFullPath(arg), uninstall))
                    result = 1;
            }
            else if (!option.StartsWith("/") && !option.StartsWith("-"))
            {
                Console.Error.WriteLine("Cannot find the assembly " + arg);
                result = 1;
            }
        }
        if (assemblies == 0)
        {
            Console.WriteLine("Usage: installutil [/u] assembly...");
            return 1;
        }
        return result;
    }

    static bool Run(string path, bool uninstall)
    {
        Console.WriteLine((uninstall ? "Uninstalling" : "Installing") + " assembly '" + path + "'.");
        InstallContext context = new InstallContext(null, new string[0]);
        context.Parameters["assemblypath"] = path;
        List<Installer> installers;
        try
        {
            installers = Assembly.LoadFrom(path).GetTypes()
                .Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract && ((RunInstallerAttribute)Attribute.GetCustomAttribute(t, typeof(RunInstallerAttribute)) ?? RunInstallerAttribute.No).RunInstaller)
                .Select(t => (Installer)Activator.CreateInstance(t)).ToList();
        }
        catch (Exception e)
        {
            Report("loading the installers", e);
            return false;
        }
        if (installers.Count == 0)
            Console.WriteLine("No public installers with the RunInstallerAttribute.Yes attribute could be found in " + path + ".");
        IDictionary state = new Hashtable();
        if (uninstall)
        {
            Exception error = null;
            for (int i = installers.Count - 1; i >= 0; i--)
                error = Step(installers[i], "Uninstall", Nested(state, i), context) ?? error;
            Console.WriteLine(error == null ? "The uninstall has completed." : "The uninstall has completed with errors.");
            return error == null;
        }
        try
        {
            for (int i = 0; i < installers.Count; i++)
                Step(installers[i], "Install", Nested(state, i), context, true);
        }
        catch (Exception e)
        {
            Report("the Install phase", e);
            Console.WriteLine("The Rollback phase is beginning.");
            for (int i = installers.Count - 1; i >= 0; i--)
                Step(installers[i], "Rollback", Nested(state, i), context);
            Console.WriteLine("The Rollback phase has completed. The install has failed.");
            return false;
        }
        Console.WriteLine("The Install phase completed successfully, and the Commit phase is beginning.");
        Exception commitError = null;
        for (int i = 0; i < installers.Count; i++)
            commitError = Step(installers[i], "Commit", Nested(state, i), context) ?? commitError;
        Console.WriteLine(commitError == null ? "The Commit phase completed successfully. The transacted install has completed." : "The Commit phase has completed with errors.");
        return commitError == null;
    }

    // One step on one installer and its nested installers, as Installer.Install/Commit/Rollback/Uninstall
    // do on Windows. Install stops at the first error (throwOnError); the other steps go on and return it.
    static Exception Step(Installer installer, string step, IDictionary state, InstallContext context, bool throwOnError = false)
    {
        Exception error = null;
        bool undo = step == "Rollback" || step == "Uninstall";
        List<Action> parts = new List<Action>();
        parts.Add(() => Raise(installer, step == "Commit" ? "OnCommitting" : "OnBefore" + step, state));
        parts.Add(() => typeof(Installer).GetMethod(step).Invoke(installer, new object[] { state }));
        for (int n = 0; n < installer.Installers.Count; n++)
        {
            int i = undo ? installer.Installers.Count - 1 - n : n;
            Installer nested = installer.Installers[i];
            parts.Add(() => error = Step(nested, step, Nested(state, i), context, throwOnError) ?? error);
        }
        parts.Add(() => Raise(installer, step == "Commit" ? "OnCommitted" : "OnAfter" + step, state));
        installer.Context = context;
        foreach (Action part in parts)
        {
            try
            {
                part();
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                if (throwOnError)
                    throw cause;
                if (error == null)
                    Report(step + " of " + installer.GetType().FullName, cause);
                error = error ?? cause;
            }
        }
        return error;
    }

    static void Raise(Installer installer, string handler, IDictionary state)
    {
        typeof(Installer).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
    }

    static IDictionary Nested(IDictionary state, int index)
    {
        string key = "nested." + index;
        if (state[key] == null)
            state[key] = new Hashtable();
        return (IDictionary)state[key];
    }

    static void Report(string where, Exception e)
    {
        Console.Error.WriteLine("An exception occurred during " + where + ".");
        Console.Error.WriteLine(e.GetType().FullName + ": " + e.Message);
    }
}
