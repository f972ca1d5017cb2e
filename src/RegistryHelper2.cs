using System;
using System.Security.Principal;
using Microsoft.Win32;

/// <summary>
/// Opens registry keys under the current user's hive.
/// </summary>
public static class RegistryHelper2
{
    public static string GetUserSid()
    {
        return WindowsIdentity.GetCurrent().User?.Value ?? string.Empty;
    }

    public static RegistryKey OpenKey(string path, bool writable)
    {
        return Registry.CurrentUser.OpenSubKey(path ?? string.Empty, writable);
    }
}
