/*
 * Static helpers that parse version strings with System.Version and compare them. They cover range
 * checks against the local and maximum supported simulator versions, and the update status of a
 * hub version against a local one.
 */
using System;

internal sealed class VersionHelper
{
    /// <summary>
    /// Returns true whenever the requested version is at or above localVersion, even when it
    /// exceeds the maximum. For example, with local 1.2 and max 1.5, requests 1.4 and 1.7 both give
    /// true and 1.0 gives false. The parse runs before the try, so a malformed newVersion throws to
    /// the caller.
    /// </summary>
    public static bool IsVersionInRange(string newVersion, System.Version localVersion, System.Version maximumSupportedSimulatorVersion)
    {
        System.Version requestedVersion = new(newVersion);

        try
        {
            if (requestedVersion >= localVersion && requestedVersion <= maximumSupportedSimulatorVersion)
            {
                FileLogger.Log(StringTable.GetString(-489505922));
                return true;
            }
            if (requestedVersion < localVersion)
            {
                FileLogger.Log($"{StringTable.GetString(-489505964)}{requestedVersion}");
                return false;
            }
            if (requestedVersion > maximumSupportedSimulatorVersion)
            {
                FileLogger.Log($"{StringTable.GetString(-489506040)}{requestedVersion}");
                return true;
            }
            FileLogger.Log($"{StringTable.GetString(-489505859)}{requestedVersion}");
            return false;
        }
        catch (Exception)
        {
            FileLogger.Log($"{StringTable.GetString(-489505859)}{requestedVersion}");
            return false;
        }
    }

    public static string StripVersionPrefix(string version)
    {
        string result = version;
        // Only strings containing a v in either case go through the two replacements; a null
        // version throws here.
        if (result.Contains('v') || result.Contains('V'))
        {
            result = result.Replace(StringTable.GetString(-489505909), string.Empty).Replace(StringTable.GetString(-489506189), string.Empty);
        }
        return result;
    }

    public static VersionHelper.VersionComparison CompareVersion(string hubVersion, string localVersion)
    {
        // A missing local version counts as an update being available, as does any parse failure
        // caught below.
        if (string.IsNullOrEmpty(localVersion) || localVersion == StringTable.GetString(-489432051))
        {
            return VersionHelper.VersionComparison.UpdateAvailable;
        }

        try
        {
            // Only the local side is stripped; a hub string that Version can't parse also yields
            // UpdateAvailable.
            localVersion = StripVersionPrefix(localVersion);
            Version version = new Version(hubVersion);
            Version version2 = new Version(localVersion);

            // Comparison is per numeric component, so hub 1.10 against local 1.9 gives
            // UpdateAvailable.
            if (version > version2)
            {
                return VersionHelper.VersionComparison.UpdateAvailable;
            }
            if (version < version2)
            {
                return VersionHelper.VersionComparison.LocalIsNewer;
            }
            return version == version2 ? VersionHelper.VersionComparison.UpToDate : VersionHelper.VersionComparison.UpdateAvailable;
        }
        catch
        {
            return VersionHelper.VersionComparison.UpdateAvailable;
        }
    }

    internal enum VersionComparison
    {
        UpToDate,
        LocalIsNewer,
        UpdateAvailable
    }
}
