/*
 * Checks generation, encryption, storage and validation of license keys. The constructor gives
 * each test its own random temp folder, and Dispose deletes it, so saved license files never carry
 * over between tests. NewKey passes fixed values to the constructor and varies only the type and
 * end date. GeneratedDemo writes a demo key into the folder. Decrypt asserts that decryption
 * succeeds and returns the plain text, which ExtractValuesFromLicenseKey parses back into the
 * key's properties.
 */
using System;
using System.IO;
using NSLicenseKey;
using Xunit;

// One class: LicenseXMLFile keeps the loaded file in a static, so these tests run one after another.
public class LicenseKeyTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public LicenseKeyTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    static LicenseKey NewKey(int type, DateTime end)
    {
        return new LicenseKey(type, "ACME", "Name", "Reseller", "AC01", 12, "Product", "3.4", "25", end);
    }

    static string Decrypt(LicenseKey key, string encrypted)
    {
        // Starts empty and is filled through the ref argument.
        string plain = "";
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.DecryptLicenseKey(encrypted, ref plain));
        return plain;
    }

    LicenseKey GeneratedDemo()
    {
        // The checks that follow expect the demo's own values, product 3 and version 2.1, not the
        // ones NewKey gave the constructor.
        LicenseKey key = NewKey(0, DateTime.Now);
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.GenerateLicenseKeyDemo(dir, 3, "2.1"));
        return key;
    }

    [Fact]
    public void DemoKeyDecryptsToItsFields()
    {
        LicenseKey key = GeneratedDemo();
        // A demo key is 20 characters long.
        Assert.Equal(20, key.TheLicenseKey.Length);
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.ExtractValuesFromLicenseKey(Decrypt(key, key.TheLicenseKey)));
        Assert.True(key.IsDemoVersion);
        Assert.Equal("DEMO", key.IDClient);
        Assert.Equal(3, key.ProductNumber);
        Assert.Equal("2.1", key.Version);
        Assert.Equal("-1", key.Quantity);
        // A demo runs from today for 30 days.
        Assert.Equal(DateTime.Today, key.DateCreated);
        Assert.Equal(DateTime.Today.AddDays(30), key.DateEnded);
    }

    [Fact]
    public void FullKeyDecryptsToTheConstructorValuesAndItsCrcDiffersOnlyByType()
    {
        LicenseKey key = NewKey(6, new DateTime(2030, 5, 17));
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.GenerateLicenseKey());
        string plain = Decrypt(key, key.TheLicenseKey), crc = Decrypt(key, key.TheLicenseKeyCRC);
        Assert.NotEqual(key.TheLicenseKey, key.TheLicenseKeyCRC);
        // Both texts are equal except the first character, which is 7 in the CRC text.
        Assert.Equal("7" + plain.Substring(1), crc);
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.ExtractValuesFromLicenseKey(plain));
        Assert.Equal("ACME", key.Company);
        Assert.True(key.IsCorporateVersion);
        Assert.False(key.IsDemoVersion);
        Assert.Equal("AC01", key.IDClient);
        Assert.Equal(12, key.ProductNumber);
        Assert.Equal("3.4", key.Version);
        Assert.Equal("25", key.Quantity);
        Assert.Equal(new DateTime(2030, 5, 17), key.DateEnded);
    }

    [Fact]
    public void LicenseXmlIsSavedAndLoaded()
    {
        LicenseKey key = NewKey(2, new DateTime(2030, 1, 1));
        key.GenerateLicenseKey();
        // The company and both keys must round-trip through the XML saved in the folder.
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, LicenseXMLFile.SaveLicenseXML(dir, "ACME", key.TheLicenseKey, key.TheLicenseKeyCRC));
        LicenseXMLFile file = LicenseXMLFile.LoadLicenseXML(dir);
        Assert.Equal("ACME", file.currentCompany);
        Assert.Equal(key.TheLicenseKey, file.currentLK);
        Assert.Equal(key.TheLicenseKeyCRC, file.currentLKCRC);
    }

    [Fact]
    public void FreshDemoKeyIsValid()
    {
        LicenseKey key = GeneratedDemo();
        // Validation reads the license XML that GenerateLicenseKeyDemo left in the folder.
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.LicenseKeyValidator(dir));
        Assert.True(key.Exists);
        Assert.True(key.IsValid);
        Assert.True(key.IsDemoVersion);
        Assert.False(key.HasExpired);
        Assert.Equal("DEMO", key.Company);
    }

    [Fact]
    public void KeyAlteredByOneCharacterIsInvalid()
    {
        LicenseKey key = GeneratedDemo();
        char[] lk = key.TheLicenseKey.ToCharArray();
        // Moves character 5 to the next digit or upper-case letter, wrapping Z to 0 and 9 to A, so
        // it always changes; for example, C becomes D and 9 becomes A.
        lk[5] = lk[5] == 'Z' ? '0' : lk[5] == '9' ? 'A' : (char)(lk[5] + 1);
        LicenseXMLFile.SaveLicenseXML(dir, "DEMO", new string(lk), key.TheLicenseKeyCRC);
        // A new key object does the validating, so nothing held by the generating key is used.
        LicenseKey check = NewKey(0, DateTime.Now);
        Assert.Equal(LicenseKeyError.KEY_INVALID_SYNTAXE, check.LicenseKeyValidator(dir));
        Assert.False(check.IsValid);
    }

    [Fact]
    public void DemoKeyPastItsEndDateHasExpired()
    {
        // The key is generated with an end date three days back, so once saved it must be reported
        // as expired.
        LicenseKey key = NewKey(0, DateTime.Today.AddDays(-3));
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.GenerateLicenseKey());
        LicenseXMLFile.SaveLicenseXML(dir, "DEMO", key.TheLicenseKey, key.TheLicenseKeyCRC);
        LicenseKey check = NewKey(0, DateTime.Now);
        Assert.Equal(LicenseKeyError.DATE_EXPIRED, check.LicenseKeyValidator(dir));
        Assert.True(check.HasExpired);
    }

    [Fact]
    public void DemoKeyRefusesAnOlderVersionAndAcceptsANewerOne()
    {
        LicenseKey key = GeneratedDemo();
        key.LicenseKeyValidator(dir);
        // After validation the demo holds version 2.1, so 2.0 is older and refused, and 2.2 is
        // newer and accepted.
        Assert.Equal(LicenseKeyError.KEY_DIFFERENT_INFERIOR, key.ValidateVersion("2.0"));
        Assert.Equal(LicenseKeyError.LICENSEKEY_NO_ERROR, key.ValidateVersion("2.2"));
    }
}
