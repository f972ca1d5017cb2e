/*
 * Resolves the roaming and local application data folders, the documents folder and the
 * current-user registry key name, and lets a caller substitute any of them. Each override is a
 * static string that starts null. The matching property returns the override when it is set and
 * otherwise asks Environment or Registry. Setting an override back to null restores the system
 * value.
 */
using System;
using Microsoft.Win32;

/// <summary>
/// Provides access to environment-specific folder paths.
/// </summary>
internal static class StoragePaths
{
	/// <summary>
	/// These fields are static, so one override applies to every caller in the process.
	/// </summary>
	private static string appDataPathOverride;
	private static string localApplicationDataPathOverride;
	private static string myDocumentsPathOverride;
	private static string currentUserOverride;

	public static string GetAppDataPath()
	{
		return appDataPathOverride;
	}

	public static void SetAppDataPath(string value)
	{
		appDataPathOverride = value;
	}
	
	public static string GetLocalAppDataPath()
	{
		return localApplicationDataPathOverride;
	}

	public static void SetLocalAppDataPath(string value)
	{
		localApplicationDataPathOverride = value;
	}
	
	public static string GetDocumentsPath()
	{
		return myDocumentsPathOverride;
	}

	public static void SetDocumentsPath(string value)
	{
		myDocumentsPathOverride = value;
	}
	
	public static string GetRegistryUserName()
	{
		return currentUserOverride;
	}

	public static void SetRegistryUserName(string value)
	{
		currentUserOverride = value;
	}

    public static string AppDataFolder
    {
        // The ?? operator falls back only on null, so any non-null override is returned unchanged.
        get { return GetAppDataPath() ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
    }

    public static string LocalAppDataFolder
    {
        get { return GetLocalAppDataPath() ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
    }

    public static string DocumentsFolder
    {
        get { return GetDocumentsPath() ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
    }

    public static string RegistryUserKey
    {
        // Registry.CurrentUser.Name is the hive name HKEY_CURRENT_USER, not a user's name.
        get { return GetRegistryUserName() ?? Registry.CurrentUser.Name; }
    }
}
