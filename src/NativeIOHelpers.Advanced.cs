/*
 * File-system helpers for installer housekeeping. They remove directories with errors logged
 * instead of thrown, order slash-separated paths by depth, sum file sizes, check that a ZIP
 * archive can be opened and read, and join paths with a single separator. They also test whether a
 * path lies inside another and whether a directory has a named child. Most methods stand alone,
 * and where a catch is present, results come back as return values and Logger entries rather than
 * exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.IO.Compression;

internal sealed class FileUtilities2
{
    /// <summary>
    /// Remove a directory
    /// </summary>
    public static void DeleteDirectory(DirectoryInfo directory)
    {
        // Only IOException is caught and logged; other exceptions, such as an access denial, reach
        // the caller.
        try
        {
            directory.Delete(true);
            Logger.Log("NOTIFY: Successfully removed temp directory ");
        }
        catch (IOException ex)
        {
            Logger.Log("ERROR: Failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Count the forward slashes in a path
    /// </summary>
    public static int CountSlashes(string path)
    {
        // Only forward slashes count, so backslash-separated paths score zero.
        return path.Count(c => c == '/');
    }

    /// <summary>
    /// Sort paths by their number of segments, then alphabetically
    /// </summary>
    public static List<string> SortBySegmentCount(List<string> paths)
    {
        // Shallower paths come first, with ties ordered by string; for a/b/c, b and a/b the result
        // is b, a/b, a/b/c.
        return paths.OrderBy(p => CountSlashes(p)).ThenBy(p => p).ToList();
    }

    /// <summary>
    /// Remove a directory
    /// </summary>
    public static void DeleteDirectory(string path)
    {
        try
        {
            Directory.Delete(path, recursive: true);
            Logger.Log("NOTIFY: Successfully removed temp directory ");
        }
        catch (IOException ex)
        {
            Logger.Log("ERROR: Failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Get the total size of the files directly in a directory
    /// </summary>
    public static long GetTotalFileSize(string directoryPath)
    {
        // Counts only files directly in the directory, not in subdirectories; an empty directory
        // sums to 0.
        string[] files = Directory.GetFiles(directoryPath, "*");
        var fileInfos = files.Select(f => new FileInfo(f));
        long totalSize = fileInfos.Sum(f => f.Length);
        return totalSize;
    }

    /// <summary>
    /// Validate ZIP archive
    /// </summary>
    public static bool IsValidZip(string zipPath)
    {
        try
        {
            if (!File.Exists(zipPath))
            {
                Logger.Log($"ZIP file does not exist: {zipPath}");
                return false;
            }

            // Opening each entry and reading its first 4096 bytes makes the decompressor parse its
            // data, so damaged headers or data raise InvalidDataException, which is reported as
            // invalid.
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    using (Stream stream = entry.Open())
                    {
                        byte[] buffer = new byte[4096];
                        stream.Read(buffer, 0, buffer.Length);
                    }
                }
            }

            return true;
        }
        catch (InvalidDataException)
        {
            Logger.Log($"Invalid or corrupted ZIP file: {zipPath}");
            return false;
        }
        catch (Exception ex)
        {
            Logger.Log($"Error validating ZIP file {zipPath}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Combine paths safely
    /// </summary>
    public static string CombinePaths(string basePath, string relativePath)
    {
        // If one side is null, the other is returned unchanged and untrimmed.
        if (basePath == null) return relativePath;
        if (relativePath == null) return basePath;

        // Trims whitespace and the platform separator at the join so exactly one separator sits
        // between; C:\Mods\ with \pkg gives C:\Mods\pkg.
        return basePath.Trim().TrimEnd(Path.DirectorySeparatorChar) +
               Path.DirectorySeparatorChar +
               relativePath.Trim().TrimStart(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Combine three paths
    /// </summary>
    public static string CombinePaths(string path1, string path2, string path3)
    {
        return CombinePaths(CombinePaths(path1, path2), path3);
    }

    /// <summary>
    /// Check whether a path equals or lies below a base path
    /// </summary>
    public static bool IsSubPathOf(string path, string basePath)
    {
        if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(basePath))
        {
            return false;
        }

        try
        {
            // Both paths are made absolute and the base loses trailing separators, so C:\Mods\ and
            // C:\Mods\pkg compare as base and child.
            string fullBasePath = Path.GetFullPath(basePath.Trim()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(path.Trim());

            if (string.Equals(fullPath, fullBasePath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Appending a separator keeps C:\Mods2 from matching base C:\Mods. The comparison
            // ignores case, and any path exception yields false.
            return fullPath.StartsWith(fullBasePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Check whether a directory holds a subdirectory with the given name
    /// </summary>
    public static bool HasSubdirectory(string name, DirectoryInfo parent)
    {
        string parentPath = parent.FullName;
        try
        {
            // Errors such as a missing parent are logged with their message and reported as no
            // match.
            return ContainsDirectory(parentPath, name);
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489517116) + ex.Message);
            return false;
        }
    }

    private static bool ContainsDirectory(string parentPath, string name)
    {
        // Looks only at direct children and matches the name without regard to case.
        foreach (string directory in Directory.GetDirectories(parentPath))
        {
            if (Path.GetFileName(directory).Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
