/*
 * Rewrites configuration files that sit beside a given config file. One routine takes a version
 * tag from a registry value, finds the tagged file in two subfolders and copies it over the
 * untagged name. The other two walk matching subdirectories and pass each matching file to a byte
 * patcher. The patcher finds a marker inside the file and writes the file's own lowercased
 * relative path after it, using a lazy byte search that reports every match position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal static class FilePatcher
{
    public static void SyncRegistryFiles(FileInfo configFile, DirectoryInfo directory, InstallManager.InstallChannel? sim = null)
    {
        object data = null;
        // A null channel takes the else branch, like any channel other than Msfs2024.
        // Registry.GetValue returns the supplied default when the key exists but has no Path
        // value, and returns null only when the key is missing, which selects the fallback tag
        // below.
        if (sim == InstallManager.InstallChannel.Msfs2024)
            data = Microsoft.Win32.Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489473476), "Path", ResourceStrings.GetString(-489473295));
        else
            data = Microsoft.Win32.Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489473305), "Path", ResourceStrings.GetString(-489473295));

        string driverCabinVersion = data != null ? ResourceStrings.GetString(-489473335) + data.ToString() : ResourceStrings.GetString(-489473342);

        DirectoryInfo cabinDataPath = new DirectoryInfo(configFile.Directory + ResourceStrings.GetString(-489473359));
        string cfgFileName = ResourceStrings.GetString(-489473374) + driverCabinVersion + ResourceStrings.GetString(-489473378);
        // Nothing is copied when the subfolder is missing. The case-insensitive search lets
        // differently cased names match, and two names that differ only in case make the lookup
        // ambiguous and throw.
        if (!cabinDataPath.Exists) return;
        // Get all files with that name, case insensitive
        var cfgFiles = cabinDataPath.GetFiles(cfgFileName, new EnumerationOptions() { MatchCasing = MatchCasing.CaseInsensitive });
        if (cfgFiles.Count() < 1) return;
        if (cfgFiles.Count() > 1) throw new Exception(ResourceStrings.GetString(-489473403));

        string finalCfgPath = cfgFiles.First().FullName;

        // The target is the found path with the tag removed from just before the suffix, so
        // prefix+tag+suffix becomes prefix+suffix in the same folder. The delete and the
        // overwriting copy then replace any earlier copy.
        string newcabinfile = new string(finalCfgPath).Replace(driverCabinVersion + ResourceStrings.GetString(-489473378), ResourceStrings.GetString(-489473378));
        File.Delete(newcabinfile);

        File.Copy(finalCfgPath, newcabinfile, true);

        DirectoryInfo packageBase = configFile.Directory;
        DirectoryInfo cabinPackagePath = new DirectoryInfo((packageBase != null ? packageBase.ToString() : null) + ResourceStrings.GetString(-489472678));
        // This folder is handled after the first copy is already made. Here no match returns
        // quietly, while two matches throw.
        if (cabinPackagePath.Exists)
        {
            // Same process for package base
            string cfgPackageFileName = ResourceStrings.GetString(-489473374) + driverCabinVersion + ResourceStrings.GetString(-489473378);
            var cfgPackageFiles = cabinPackagePath.GetFiles(cfgPackageFileName, new EnumerationOptions() { MatchCasing = MatchCasing.CaseInsensitive });
            if (cfgPackageFiles.Count() < 1) return;
            if (cfgPackageFiles.Count() > 1) throw new Exception(ResourceStrings.GetString(-489473403));

            string finalCfgPackageFile = cfgPackageFiles.First().FullName;
            string newcabinPackageFile = new string(finalCfgPackageFile).Replace(driverCabinVersion + ResourceStrings.GetString(-489473378), ResourceStrings.GetString(-489473378));
            File.Delete(newcabinPackageFile);
            File.Copy(finalCfgPackageFile, newcabinPackageFile, true);
        }
    }

    public static void PatchEnumeratedFiles(FileInfo configFile, DirectoryInfo directory, bool removeWeatherData)
    {
        string searchPattern = removeWeatherData ? ResourceStrings.GetString(-489472693) : ResourceStrings.GetString(-489472705);
        foreach (DirectoryInfo subDirectory in configFile.Directory.EnumerateDirectories(searchPattern))
        {
            // Single throws unless exactly one file in the subdirectory matches. The exception
            // ends the whole walk before any file of that subdirectory is patched.
            subDirectory.EnumerateFiles(ResourceStrings.GetString(-489472735)).Single();
            foreach (FileInfo cfg in subDirectory.EnumerateFiles(ResourceStrings.GetString(-489472751)))
            {
                PatchFile(cfg);
            }
        }
    }

    /// <summary>
    /// Same walk as PatchEnumeratedFiles, but over the subdirectories of the given directory
    /// instead of the config file's folder.
    /// </summary>
    public static void PatchDirectoryFiles(DirectoryInfo directory, DirectoryInfo targetDirectory, bool removeWeatherData)
    {
        string searchPattern = removeWeatherData ? ResourceStrings.GetString(-489472693) : ResourceStrings.GetString(-489472705);
        foreach (DirectoryInfo subDirectory in directory.EnumerateDirectories(searchPattern))
        {
            subDirectory.EnumerateFiles(ResourceStrings.GetString(-489472735)).Single();
            foreach (FileInfo cfg in subDirectory.EnumerateFiles(ResourceStrings.GetString(-489472751)))
            {
                PatchFile(cfg);
            }
        }
    }

    private static void PatchFile(FileInfo cfg)
    {
        // The lowercased full path is split at each occurrence of a separator string, and only the
        // text after the last occurrence is kept, giving a name relative to that separator.
        var nameSegments = cfg.FullName.ToLowerInvariant().Split(ResourceStrings.GetString(-489472766), StringSplitOptions.None);
        string finalName = nameSegments.Last();
        // replace backslashes with forward slashes
        finalName = finalName.Replace('\\', '/');

        string fallbackFinalName = ResourceStrings.GetString(-489472526) + finalName;
        try
        {
            byte[] patch = System.Text.Encoding.ASCII.GetBytes(ResourceStrings.GetString(-489472526));
            byte[] data = File.ReadAllBytes(cfg.FullName);

            // Replacement is padded and cut to 2048 bytes
            byte[] newCfg = System.Text.Encoding.ASCII.GetBytes(fallbackFinalName.PadRight(2048, ' ')).Take(2048).ToArray();
            // A missing marker gives -1, and the file is rewritten unchanged. Two or more matches,
            // overlapping ones included, make SingleOrDefault throw. A match closer than 2048
            // bytes to the end throws IndexOutOfRangeException. In both of these cases the catch
            // absorbs the exception before the write, so the file is left as it was.
            int position = data.FindBytePatterns(patch).SingleOrDefault(-1);
            int index = 0;
            if (position != -1)
            {
                index = 0;
                for (; index < newCfg.Length; index++)
                {
                    // The marker and the bytes after it are overwritten in place, so the file
                    // keeps its length.
                    data[index + position] = newCfg[index];
                }
            }
            File.WriteAllBytes(cfg.FullName, data);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Every index at which pattern starts in data, overlapping matches included.
    /// </summary>
    private static IEnumerable<int> FindBytePatterns(this byte[] data, byte[] pattern)
    {
        // Example: data {1,1,1} with pattern {1,1} yields 0 and then 1. An empty pattern yields
        // every index from 0 through data.Length.
        for (int i = 0; i + pattern.Length <= data.Length; i++)
        {
            if (data.AsSpan(i, pattern.Length).SequenceEqual(pattern))
            {
                yield return i;
            }
        }
    }
}
