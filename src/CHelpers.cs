/*
 * Holds three small state holders. FolderPaths resolves user folder locations and the registry
 * user root, and lets a static override replace each system value. ServerInfo keeps a number, a
 * Version and a flag behind plain accessors. ReplyDescriptor turns a reply code into blurb, title
 * and detail text looked up by number in ResourceStrings. The override fields are static and
 * shared process-wide, so one Set call changes what every later property read returns. No setter
 * here checks its input.
 */
using System;
using Microsoft.Win32;

internal static class FolderPaths
{
    /// <summary>
    /// Each override starts as null, and the properties below treat null as no override.
    /// </summary>
    private static string appDataOverride = null!;
    private static string localAppDataOverride = null!;
    private static string documentsOverride = null!;
    private static string registryRootOverride = null!;

    public static string GetAppDataOverride() => appDataOverride;
    public static void SetAppDataOverride(string value) => appDataOverride = value;

    public static string GetLocalAppDataOverride() => FolderPaths.localAppDataOverride;
    public static void SetLocalAppDataOverride(string value) => FolderPaths.localAppDataOverride = value;

    public static string GetDocumentsOverride() => FolderPaths.documentsOverride;
    public static void SetDocumentsOverride(string value) => FolderPaths.documentsOverride = value;

    public static string GetRegistryRootOverride() => FolderPaths.registryRootOverride;
    public static void SetRegistryRootOverride(string value) => FolderPaths.registryRootOverride = value;

    // Overrides take precedence over the standard locations
    public static string AppDataDirectory
    {
        // The ?? falls back only on null, so the override is read on every access and
        // Environment.GetFolderPath runs only when no override is set.
        get => GetAppDataOverride() ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    }

    public static string LocalAppDataDirectory
    {
        get => GetLocalAppDataOverride() ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    }

    public static string DocumentsDirectory
    {
        get => GetDocumentsOverride() ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }

    public static string RegistryUserRoot
    {
        // With no override, this returns the name of the current-user hive as a string, not a
        // RegistryKey.
        get => GetRegistryRootOverride() ?? Registry.CurrentUser.Name;
    }
}

internal sealed class ServerInfo
{
    /// <summary>
    /// Defaults to 0. It is written only by SetProtocolMode and read only by GetProtocolMode.
    /// </summary>
    private int m_iDSLicenseServerPort;

    private Version m_strDSLicenseServerVersion = null!;

    private bool m_fServerConfigured;

    public int GetProtocolMode() => m_iDSLicenseServerPort;
    public void SetProtocolMode(int Value) => m_iDSLicenseServerPort = Value;

    public Version ServerVersion
    {
        // The ! only silences the nullable warning. Until the setter runs, this returns null.
        get => this.m_strDSLicenseServerVersion!;
        set => m_strDSLicenseServerVersion = value;
    }

    public bool GetSecureFlag() => this.m_fServerConfigured;
    public void SetSecureFlag(bool Value) => m_fServerConfigured = Value;
}

/// <summary>
/// Fields stay null unless the private constructor matches a code or a setter assigns them.
/// </summary>
internal sealed class ReplyDescriptor
{
    private string m_strBlurb = null!;

    private object m_objPayload = null!;

    private object m_objTag = null!;

    private string m_strTitle = null!;

    private string m_strDetail = null!;

    /// <summary>
    /// Compares strCode with each resource string in turn, and the first equal one decides the
    /// fields. A null code, or one that matches no branch, leaves every field null. Payload and tag
    /// are never set here.
    /// </summary>
    private ReplyDescriptor(string strCode)
    {
        if (strCode == null)
        {
            return;
        }

        if (strCode == ResourceStrings.GetString(-489483388))
        {
            Blurb = ResourceStrings.GetString(-489550532);
            SetTitle(ResourceStrings.GetString(-489550272));
            SetDetail(ResourceStrings.GetString(-489550327));
        }
        else if (strCode == ResourceStrings.GetString(-489455582))
        {
            Blurb = ResourceStrings.GetString(-489550123);
            SetTitle(ResourceStrings.GetString(-489553284));
            SetDetail(ResourceStrings.GetString(-489553354));
        }
        else if (strCode == ResourceStrings.GetString(-489480316))
        {
            Blurb = ResourceStrings.GetString(-489553390);
            SetTitle(ResourceStrings.GetString(-489551965));
            SetDetail(ResourceStrings.GetString(-489552259));
        }
        else if (strCode == ResourceStrings.GetString(-489454546))
        {
            Blurb = ResourceStrings.GetString(-489552295);
            SetTitle(ResourceStrings.GetString(-489547253));
            SetDetail(ResourceStrings.GetString(-489547070));
        }
        else if (strCode == ResourceStrings.GetString(-489453622))
        {
            // This branch and the next use the same blurb and title strings and differ only in the
            // detail string.
            Blurb = ResourceStrings.GetString(-489547094);
            SetTitle(ResourceStrings.GetString(-489546048));
            SetDetail(ResourceStrings.GetString(-489546085));
        }
        else if (strCode == ResourceStrings.GetString(-489449232))
        {
            Blurb = ResourceStrings.GetString(-489547094);
            SetTitle(ResourceStrings.GetString(-489546048));
            SetDetail(ResourceStrings.GetString(-489549469));
        }
        else if (strCode == ResourceStrings.GetString(-489551360))
        {
            // The last four branches set no detail, so GetDetail returns null for those codes.
            // This branch and the next set identical values.
            Blurb = ResourceStrings.GetString(-489549492);
            SetTitle(ResourceStrings.GetString(-489549361));
        }
        else if (strCode == ResourceStrings.GetString(-489551174))
        {
            Blurb = ResourceStrings.GetString(-489549492);
            SetTitle(ResourceStrings.GetString(-489549361));
        }
        else if (strCode == ResourceStrings.GetString(-489551205))
        {
            Blurb = ResourceStrings.GetString(-489549400);
            SetTitle(ResourceStrings.GetString(-489549361));
        }
        else if (strCode == ResourceStrings.GetString(-489448243))
        {
            Blurb = ResourceStrings.GetString(-489549425);
            SetTitle(ResourceStrings.GetString(-489549361));
        }
    }

    public string Blurb
    {
        get => m_strBlurb!;
        set => m_strBlurb = value;
    }

    /// <summary>
    /// Payload and tag are held as plain objects that this type never reads itself.
    /// </summary>
    public object GetPayload() => m_objPayload!;
    public void SetPayload(object value) => m_objPayload = value;

    public object GetTag() => m_objTag!;
    public void SetTag(object value) => m_objTag = value;

    public string GetTitle() => m_strTitle!;
    public void SetTitle(string value) => m_strTitle = value;

    public string GetDetail() => m_strDetail!;
    public void SetDetail(string value) => m_strDetail = value;
}
