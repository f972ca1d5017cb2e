using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The Settings.ini key read and line replace, and the Install_Path.ini section read and key add
/// that the start's crew-code load makes, in FileUtilities. The separator and the header marks
/// are hidden strings, so the lines are built with the same calls the program makes.
/// </summary>
public sealed class SettingsIniTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));

    public SettingsIniTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>A key line as the program writes it: key, separator, value (split at the first '=').</summary>
    private static string Line(string key, string value)
    {
        string separator = ResourceStrings.GetString(-489487712);
        return key + separator + (separator.Contains('=') ? string.Empty : "=") + value;
    }

    [Fact]
    public void ReadKeyValueReturnsThePresentKeysValue()
    {
        string ini = Path.Combine(folder, "Settings.ini");
        File.WriteAllLines(ini, new[] { Line("Channel", "Public"), Line("DataHttpRefreshSeconds", "600") });
        Assert.Equal("600", FileUtilities.ReadKeyValue("DataHttpRefreshSeconds", ini));
    }

    [Fact]
    public void ReadKeyValueReturnsNullForAMissingKey()
    {
        string ini = Path.Combine(folder, "Settings.ini");
        File.WriteAllLines(ini, new[] { Line("Channel", "Public") });
        Assert.Null(FileUtilities.ReadKeyValue("DataHttpRefreshSeconds", ini));
    }

    [Fact]
    public void ReplaceFileLinePrefixRewritesOnlyTheMatchingLine()
    {
        string root = Path.Combine(folder, "data");
        string ini = FileUtilities.NormalizePath(root + ResourceStrings.GetString(-489480422) + "Settings.ini");
        File.WriteAllLines(ini, new[] { "Other=1", Line("Channel", "Public") });

        Assert.True(FileUtilities.ReplaceFileLinePrefix(root, "Channel", "Beta", "Settings.ini"));

        string[] lines = File.ReadAllLines(ini);
        Assert.Equal(new[] { "Other=1", "Channel" + ResourceStrings.GetString(-489487712) + "Beta" }, lines);
        Assert.False(File.Exists(FileUtilities.NormalizePath(root + ResourceStrings.GetString(-489524045) + "Settings.ini")));
    }

    /// <summary>A section header as the program matches it; the parsers take the name between its first and last character.</summary>
    private static string Header(string name)
    {
        return ResourceStrings.GetString(-489425479) + name + ResourceStrings.GetString(-489517590);
    }

    [Fact]
    public void FindIniValueReadsASectionAfterKeysAboveTheFirstHeader()
    {
        string ini = Path.Combine(folder, "Install_Path.ini");
        File.WriteAllLines(ini, new[] { "edition=1", Header("URLs"), "Simbrief=pilot" });
        string section = Header("URLs").Substring(1, Header("URLs").Length - 2);
        Assert.Equal("pilot", FileUtilities.FindIniValue(ini, section, "Simbrief"));
    }

    [Fact]
    public void UpsertIniEntryAddsAMissingKeyToItsOwnSection()
    {
        string ini = Path.Combine(folder, "Install_Path.ini");
        string[] lines = { Header("Install_Path"), Line("edition", "1"), "", Header("URLs"), Line("Simbrief", "pilot"), "", Header("Other"), Line("AircraftSetupURL", "old"), "" };
        File.WriteAllLines(ini, lines);

        FileUtilities.UpsertIniEntry(ini, "URLs", "AircraftSetupURL", "new");

        string added = "AircraftSetupURL" + ResourceStrings.GetString(-489487712) + "new";
        Assert.Equal(lines.Take(6).Append(added).Concat(lines.Skip(6)), File.ReadAllLines(ini));
    }
}

public sealed class LicenceTests
{
    [Fact]
    public void ValidateLicenseWithNoKeyReturnsFalseAndStaysInvalid()
    {
        LicenseManager manager = new LicenseManager("product");
        bool isVolume = true;
        string result = "unchanged";

        Assert.False(manager.ValidateLicense(null, string.Empty, "computer-1", ref isVolume, ref result));
        Assert.False(manager.IsValid());
        Assert.False(isVolume);
        Assert.Equal("unchanged", result);
    }

    [Fact]
    public void RunAuthenticationWithAWellFormedKeyReturnsTheRefusal()
    {
        const string key = "A1B2C-3D4E5-F6G7H-8J9K0-L1M2N";
        SimInstallLocator locator = new SimInstallLocator();
        locator.SetExePath(key);
        string refusal = new QlmLicenseLib.QlmLicense().ValidateLicenseEx(key, "computer-1");

        int code = AuthenticationRunner.RunAuthentication("product", locator, "computer-1", key, out string error);

        Assert.Equal(-1, code);
        Assert.Equal(refusal, error);
    }
}
