/*
 * Describes one add-on package as a mutable record of its name, flags, version, release channel
 * and file and path details. It can also fill the name and version from a license list lookup.
 * Initialize stores the file name and channel first, because Refresh reads both to build the
 * query, and then applies the caller's version. Refresh catches and logs every failure, so a
 * package whose lookup fails keeps cleared flags and a null category and label. A private helper
 * derives a relative path from the name and deletes a matching file under the default add-on
 * folder.
 */
using System;
using System.IO;
using Launcher;

public sealed class PackageInfo
{
    private string name;
    private bool isActive;
    private bool isPinned;
    private bool isLoaded;
    private Version version;
    private string category;
    private string label;
    private AddonManager.ReleaseChannel kind;
    private string fileName;
    private bool isPrimary;
    private bool isOptional;
    private bool isHidden;
    private bool isReadOnly;
    private string fullPath;
    private string subfolder;
    private string checksum;

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public bool IsActive()
    {
        return isActive;
    }

    public void SetActive(bool value)
    {
        isActive = value;
    }

    public bool IsPinned()
    {
        return isPinned;
    }

    public void SetPinned(bool value)
    {
        isPinned = value;
    }

    public bool IsLoaded()
    {
        return isLoaded;
    }

    public void SetLoaded(bool value)
    {
        isLoaded = value;
    }

    public Version GetVersion()
    {
        return version;
    }

    public void SetVersion(Version value)
    {
        version = value;
    }

    public string GetCategory()
    {
        return category;
    }

    public void SetCategory(string value)
    {
        category = value;
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public AddonManager.ReleaseChannel GetKind()
    {
        return kind;
    }

    public void SetKind(AddonManager.ReleaseChannel value)
    {
        kind = value;
    }

    public string GetFileName()
    {
        return fileName;
    }

    public void SetFileName(string value)
    {
        fileName = value;
    }

    public bool IsPrimaryPackage()
    {
        return isPrimary;
    }

    public void SetPrimary(bool value)
    {
        isPrimary = value;
    }

    public bool IsOptional()
    {
        return isOptional;
    }

    public void SetOptional(bool value)
    {
        isOptional = value;
    }

    public bool IsHidden()
    {
        return isHidden;
    }

    public void SetHidden(bool value)
    {
        isHidden = value;
    }

    public bool IsReadOnly()
    {
        return isReadOnly;
    }

    public void SetReadOnly(bool value)
    {
        isReadOnly = value;
    }

    public string GetFullPath()
    {
        return fullPath;
    }

    public void SetFullPath(string value)
    {
        fullPath = value;
    }

    public string GetSubfolder()
    {
        return subfolder;
    }

    public void SetSubfolder(string value)
    {
        subfolder = value;
    }

    public string GetChecksum()
    {
        return checksum;
    }

    public void SetChecksum(string value)
    {
        checksum = value;
    }

    public void Initialize(AddonManager.ReleaseChannel channel, string filepath, Version vers)
    {
        SetFileName(filepath);
        SetKind(channel);
        // Refresh may set a version parsed from the list, but the next line replaces it, so the
        // caller's vers is what stays stored.
        Refresh();
        SetVersion(vers);
    }

    private void Refresh()
    {
        // Flags, category and label are cleared before the lookup, so stale state from an earlier
        // call never survives a failed query.
        SetActive(false);
        SetPinned(false);
        SetLoaded(false);
        SetCategory(null);
        SetLabel(null);
        try
        {
            string[] array = LicenseClient.FetchLicenseList(GetFileName(), GetKind().ToString());
            // The first entry is compared with a fixed resource string; a match takes the logging
            // branch below instead of reading the entry.
            if (array[0] != ResourceStrings.GetString(-489463889))
            {
                // The entry is used only when it repeats this file name and has at least three
                // elements: index 1 is the name and index 2 the version text. A shorter or
                // mismatched array changes nothing and logs nothing.
                if (array[0] == GetFileName() && array.Length >= 3)
                {
                    SetName(array[1]);
                    Version result;
                    // Version text that does not parse leaves the current version in place and
                    // logs the file name with the raw text.
                    if (Version.TryParse(array[2], out result))
                    {
                        SetVersion(result);
                    }
                    else
                    {
                        Logger.Log(ResourceStrings.GetString(-489460031) + GetFileName() + ResourceStrings.GetString(-489478327) + array[2]);
                    }
                }
            }
            else
            {
                Logger.Log($"{ResourceStrings.GetString(-489460080)}{GetFileName()}{ResourceStrings.GetString(-489463455)}{GetKind()}");
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{ResourceStrings.GetString(-489463459)}{GetFileName()}{ResourceStrings.GetString(-489463455)}{GetKind()}");
            // The full exception goes to a second log call, whose extra arguments depend on
            // whether the app is a Steam install.
            Logger.Log($"{ResourceStrings.GetString(-489463532)}{ex}", AppContext.Current2.IsSteamInstall(), false);
        }
    }

    private void RemoveStaleFile()
    {
        try
        {
            // The name is split on a separator string and element 1 becomes the path; a null name
            // or a name without the separator throws, and the catch below logs it.
            string[] parts = GetName().Split(new string[] { ResourceStrings.GetString(-489463319) }, StringSplitOptions.None);
            SetFullPath(parts[1]);
            // For a path with this prefix, Path.GetFileName keeps only the text after the last
            // directory separator.
            if (GetFullPath().StartsWith(ResourceStrings.GetString(-489463331)))
            {
                SetFullPath(Path.GetFileName(GetFullPath()));
            }
            // Deletion happens only when no custom path is enabled and the file exists at the
            // default add-on path joined by a separator to the relative path.
            if (!AppContext.Current2.IsCustomPathEnabled() && File.Exists(FileUtilities.NormalizePath(string.Concat(AppContext.Current2.GetDefaultAddonPath(), ResourceStrings.GetString(-489480422), GetFullPath()))))
            {
                File.Delete(FileUtilities.NormalizePath(string.Concat(AppContext.Current2.GetDefaultAddonPath(), ResourceStrings.GetString(-489480422), GetFullPath())));
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489463355));
            Logger.Log($"{ResourceStrings.GetString(-489463404)}{ex}", AppContext.Current2.IsSteamInstall(), false);
        }
    }
}
