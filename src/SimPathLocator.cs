/// <summary>
/// Reads a directory path from the "Path" value of a fixed current-user registry key followed by
/// productName. NUL characters become spaces and the text is trimmed, and a missing key, a missing
/// value or an empty result gives null. IsRegistryDirectoryValid is true only when that directory
/// exists on disk, and GetFallbackDirectory returns null for any input.
/// </summary>
internal static class SimPathLocator
{
    public static DirectoryInfo? GetDirectoryFromRegistry(string productName)
    {
        string? sOutput = null;
        using (Microsoft.Win32.RegistryKey? key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft Flight Simulator 10.0\AddOns\" + productName, true))
        {
            if (key != null)
            {
                sOutput = (string?)key.GetValue("Path");
                if (sOutput != null)
                {
                    sOutput = sOutput.ToString().Replace('\0', ' ').Trim();
                    if (sOutput != string.Empty)
                    {
                        return new DirectoryInfo(sOutput);
                    }
                }
            }

        }

        return null;
    }

    public static bool IsRegistryDirectoryValid(string sPrefix)
    {
        string productName = sPrefix;
        var olic = GetDirectoryFromRegistry(productName);
        if (olic != null)
        {
            return olic.Exists;
        }
        return false;
    }

    public static DirectoryInfo? GetFallbackDirectory(string _) => null;
}
