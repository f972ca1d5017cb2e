/*
 * Reads a simulator's folder path from a string value under a per-simulator key in the current
 * user's registry hive. The path is returned as a DirectoryInfo, or null when the key, the value
 * or the cleaned path is missing.
 */
using System.IO;
using Microsoft.Win32;

internal static class RegistryFolders
{
    public static DirectoryInfo GetRegistryFolder(string SimConst)
    {
        using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(ResourceStrings.GetString(-489471689) + SimConst, true))
        {
            if (registryKey != null)
            {
                string rawPath = (string)registryKey.GetValue(ResourceStrings.GetString(-489471716));
                if (rawPath != null)
                {
                    // Null characters become spaces and are then trimmed off, so trailing
                    // terminators stored in the value are removed. A path that ends up empty
                    // returns null.
                    string path = rawPath.ToString().Replace('\0', ' ').Trim();
                    if (path != string.Empty)
                    {
                        return new DirectoryInfo(path);
                    }
                }
            }
        }
        return null;
    }

    public static bool RegistryFolderExists(string SimConst)
    {
        DirectoryInfo directoryInfo = RegistryFolders.GetRegistryFolder(SimConst);
        return directoryInfo != null && directoryInfo.Exists;
    }

    /// <summary>
    /// Returns null for every input.
    /// </summary>
    public static DirectoryInfo GetFallbackFolder(string SimConst)
    {
        return null;
    }
}
