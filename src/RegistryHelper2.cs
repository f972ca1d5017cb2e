using System;
using System.Security.Principal;
using Microsoft.Win32;

/// <summary>
/// Opens registry keys by full path ("HKEY_LOCAL_MACHINE\..."; a path without a hive name is read
/// under HKEY_LOCAL_MACHINE) or under the current user's hive.
/// </summary>
public static class RegistryHelper2
{
    public static string GetUserSid()
    {
        return WindowsIdentity.GetCurrent().User?.Value ?? string.Empty;
    }

    public static RegistryKey OpenKey(string path, bool writable)
    {
        RegistryKey root = Registry.LocalMachine;
        string subKey = path ?? string.Empty;
        int separator = subKey.IndexOf('\\');
        string hive = separator < 0 ? subKey : subKey.Substring(0, separator);
        switch (hive.ToUpperInvariant())
        {
            case "HKEY_LOCAL_MACHINE":
            case "HKLM":
                root = Registry.LocalMachine;
                break;
            case "HKEY_CURRENT_USER":
            case "HKCU":
                root = Registry.CurrentUser;
                break;
            case "HKEY_CLASSES_ROOT":
            case "HKCR":
                root = Registry.ClassesRoot;
                break;
            case "HKEY_USERS":
            case "HKU":
                root = Registry.Users;
                break;
            default:
                hive = null;
                break;
        }
        if (hive != null)
        {
            subKey = separator < 0 ? string.Empty : subKey.Substring(separator + 1);
        }
        return root.OpenSubKey(subKey, writable);
    }

    public static RegistryKey OpenUserKey(string path, bool writable)
    {
        return Registry.CurrentUser.OpenSubKey(path ?? string.Empty, writable);
    }
}
