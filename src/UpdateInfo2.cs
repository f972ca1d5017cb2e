/*
 * Holds the state of one update as private fields behind getter/setter pairs. Load sets the
 * checksum and release channel, then resolves the manifest and version. ResolveManifest resets the
 * status flags, package name and hash. It then asks ActivationService for entries keyed by that
 * checksum and channel, and stores the manifest and a parsed version when the reply matches.
 * CleanupLocalFile reads the stored manifest to find a local file name and deletes that file under
 * the default path. Failures in either step are caught and written to FileLogger rather than
 * thrown.
 */
using AddonManager;
using System;
using System.IO;

public sealed class UpdateInfo2
{
    private string manifest;
    private bool isRequired;
    private bool isInstalled;
    private bool isDownloaded;
    private Version version;
    private string packageName;
    private string hash;

    private ProductManager.ReleaseChannel currentRelease;

    private string checksum;
    private bool isValid;
    private bool isLoaded;
    private bool isCompleted;
    private bool isCancelled;
    private string localPath;
    private string archiveName;
    private string errorMessage;

    // Properties
    public string GetManifest() => manifest;
    public void SetManifest(string value) => manifest = value;

    public bool GetIsRequired() => isRequired;
    public void SetIsRequired(bool value) => isRequired = value;

    public bool GetIsInstalled() => isInstalled;
    public void SetIsInstalled(bool value) => isInstalled = value;

    public bool GetIsDownloaded() => isDownloaded;
    public void SetIsDownloaded(bool value) => isDownloaded = value;

    public Version GetVersion() => version;
    public void SetVersion(Version value) => version = value;

    public string GetPackageName() => packageName;
    public void SetPackageName(string value) => packageName = value;

    public string GetHash() => hash;
    public void SetHash(string value) => hash = value;

    public ProductManager.ReleaseChannel GetCurrentRelease() => currentRelease;
    public void SetCurrentRelease(ProductManager.ReleaseChannel value) => currentRelease = value;

    public string GetChecksum() => checksum;
    public void SetChecksum(string value) => checksum = value;

    public bool GetIsValid() => isValid;
    public void SetIsValid(bool value) => isValid = value;

    public bool GetIsLoaded() => isLoaded;
    public void SetIsLoaded(bool value) => isLoaded = value;

    public bool GetIsCompleted() => isCompleted;
    public void SetIsCompleted(bool value) => isCompleted = value;

    public bool GetIsCancelled() => isCancelled;
    public void SetIsCancelled(bool value) => isCancelled = value;

    public string GetLocalPath() => localPath;
    public void SetLocalPath(string value) => localPath = value;

    public string GetArchiveName() => archiveName;
    public void SetArchiveName(string value) => archiveName = value;

    public string GetErrorMessage() => errorMessage;
    public void SetErrorMessage(string value) => errorMessage = value;

    /// <summary>
    /// Checksum and channel must be set before ResolveManifest, which reads both. Because
    /// SetVersion(versionValue) runs afterwards, the caller's version replaces any version parsed
    /// from the lookup.
    /// </summary>
    public void Load(ProductManager.ReleaseChannel channel, string checksumValue, Version versionValue)
    {
        SetChecksum(checksumValue);
        SetCurrentRelease(channel);
        ResolveManifest();
        SetVersion(versionValue);
    }

    private void ResolveManifest()
    {
        // Flags, package name and hash are cleared before each lookup. The manifest is not
        // cleared, so it keeps its previous value when the lookup yields nothing usable.
        SetIsRequired(false);
        SetIsInstalled(false);
        SetIsDownloaded(false);
        SetPackageName(null);
        SetHash(null);
        try
        {
            // The lookup uses the checksum and the channel's ToString text. An empty result array
            // or a throwing lookup ends in the catch block below.
            string[] keys = ActivationService.LookupComputerKeys(GetChecksum(), GetCurrentRelease().ToString());
            if (keys[0] != StringTable.GetString(-489463889))
            {
                // Entries are used only when the first one echoes the checksum and at least three
                // exist. The second is the manifest and the third is a version string.
                if (keys[0] == GetChecksum() && keys.Length >= 3)
                {
                    SetManifest(keys[1]);
                    if (Version.TryParse(keys[2], out Version parsed))
                    {
                        SetVersion(parsed);
                    }
                    else
                    {
                        // An unparsable version leaves the version field unchanged and logs the
                        // raw third entry.
                        FileLogger.Log(StringTable.GetString(-489460031) + GetChecksum() + StringTable.GetString(-489478327) + keys[2]);
                    }
                }
            }
            else
            {
                FileLogger.Log(StringTable.GetString(-489460080) + GetChecksum() + StringTable.GetString(-489463455) + GetCurrentRelease());
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489463459) + GetChecksum() + StringTable.GetString(-489463455) + GetCurrentRelease());
            FileLogger.LogMessage(StringTable.GetString(-489463532) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    private void CleanupLocalFile()
    {
        try
        {
            // The manifest's second segment, after splitting on a table separator, becomes the
            // local path. A manifest with no separator throws on parts[1], and a null manifest
            // throws too; both land in the catch.
            string[] parts = GetManifest().Split(new string[]
            {
                StringTable.GetString(-489463319)
            }, StringSplitOptions.None);
            string path = parts[1];

            SetLocalPath(path);

            // Paths starting with a table prefix are cut down to the bare file name by
            // Path.GetFileName.
            if (GetLocalPath().StartsWith(StringTable.GetString(-489463331)))
            {
                string fileName = Path.GetFileName(GetLocalPath());

                SetLocalPath(fileName);
            }

            // Deletion happens only when custom paths are disabled and the file exists under the
            // default path joined with a table separator.
            if (!AppContext.AppContext.IsCustomPathEnabled() && File.Exists(FileUtilities.NormalizePath(AppContext.AppContext.GetDefaultPath() + StringTable.GetString(-489480422) + GetLocalPath())))
            {
                File.Delete(FileUtilities.NormalizePath(AppContext.AppContext.GetDefaultPath() + StringTable.GetString(-489480422) + GetLocalPath()));
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489463355));

            FileLogger.LogMessage(StringTable.GetString(-489463404) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }
}
