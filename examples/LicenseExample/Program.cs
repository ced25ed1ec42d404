/*
 * Resolves a folder (by default LicenseDemo under the working directory) and writes a demo key
 * there only when the folder has no license file yet. It then validates that file and prints the
 * fields the key holds. The exit code is 2 when no readable key exists, 1 for an invalid key or a
 * nonzero result, and 0 otherwise.
 */
using System;
using System.IO;
using NSLicenseKey;

// Example for the NSLicenseKey library: LicenseExample.exe [folder]
// Without License.xml in the folder it makes the folder and generates a 30-day demo key there;
// then it validates the folder's License.xml and prints what the key holds.
class LicenseExample
{
    static int Main(string[] args)
    {
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "LicenseDemo");
        LicenseKey key = new LicenseKey(0, "DEMO", "", "", "DEMO", 1, "LicenseExample", "2.0", "-1", DateTime.Now.AddDays(30));

        // An existing file is never overwritten, so a later run validates the key that an earlier
        // run generated instead of a fresh one.
        if (!File.Exists(Path.Combine(folder, LicenseXMLFile.LicenseFilename)))
        {
            Directory.CreateDirectory(folder);
            int err = key.GenerateLicenseKeyDemo(folder, 1, "2.0");
            Console.WriteLine("Generated a demo key into " + Path.Combine(folder, LicenseXMLFile.LicenseFilename) + " (error " + err + ")");
        }

        int result = key.LicenseKeyValidator(folder);
        // Exists is read only after LicenseKeyValidator has run on the folder, and it is tested
        // before IsValid so that a missing file gets its own exit code.
        if (!key.Exists)
        {
            Console.WriteLine("No readable " + LicenseXMLFile.LicenseFilename + " in " + folder);
            return 2;
        }
        Console.WriteLine("Key:      " + key.TheLicenseKey);
        if (!key.IsValid)
        {
            Console.WriteLine("The license key is INVALID (error " + result + ")");
            return 1;
        }
        string type = key.IsCorporateVersion ? "corporate" : key.IsAdminVersion ? "admin" : "single user";
        Console.WriteLine("Company:  " + key.Company);
        Console.WriteLine("Type:     " + type + (key.IsDemoVersion ? " (demo)" : ""));
        Console.WriteLine("Version:  " + key.Version);
        Console.WriteLine("Created:  " + key.DateCreated.ToString("yyyy-MM-dd"));
        Console.WriteLine("Ends:     " + key.DateEnded.ToString("yyyy-MM-dd"));
        Console.WriteLine(key.HasExpired ? "The license key has EXPIRED" : "The license key is valid (error " + result + ")");
        return result == LicenseKeyError.LICENSEKEY_NO_ERROR ? 0 : 1;
    }
}
