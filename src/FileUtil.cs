/// <summary>
/// Groups file helpers: deleting directories with logging, ordering path strings by their '/'
/// count, summing file sizes, checking that a zip's entries can be opened and read, joining paths
/// with a single separator, testing whether one path lies under another, and looking for a named
/// subfolder. Most checks catch exceptions, log them through FileLogger and return false, so
/// callers get a flag instead of an exception.
/// </summary>
internal sealed class FileUtil
{
    public static void DeleteDirectory(System.IO.DirectoryInfo directory)
    {
        // Only IOException and its subclasses are caught and logged. Others, such as
        // UnauthorizedAccessException, reach the caller.
        try
        {
            directory.Delete(recursive: true);
            FileLogger.Log(StringTable.GetString(-489517922));
        }
        catch (System.IO.IOException ex)
        {
            FileLogger.Log(StringTable.GetString(-489517189) + ex.Message);
        }
    }

    public static int CountSlashes(string text)
    {
        return System.Linq.Enumerable.Count(text, (char c) => c == '/');
    }

    public static System.Collections.Generic.List<string> SortBySlashCount(System.Collections.Generic.List<string> drives)
    {
        // Sorts by the number of '/' characters, breaking ties with the default string comparison.
        // For example, "b/c", "a", "a/b" becomes "a", "a/b", "b/c".
        return System.Linq.Enumerable.ToList(System.Linq.Enumerable.ThenBy(System.Linq.Enumerable.OrderBy(drives, (string d) => CountSlashes(d)), (string d) => d));
    }

    public static void DeleteDirectoryPath(string path)
    {
        try
        {
            System.IO.Directory.Delete(path, recursive: true);
            FileLogger.Log(StringTable.GetString(-489517922));
        }
        catch (System.IO.IOException ex)
        {
            FileLogger.Log(StringTable.GetString(-489517189) + ex.Message);
        }
    }

    public static long GetTotalFileSize(string directoryPath)
    {
        // GetFiles without a SearchOption looks only at the top directory, using a table pattern.
        // No matches give 0, and a missing directory throws.
        return System.Linq.Enumerable.Sum(System.Linq.Enumerable.Select(System.Linq.Enumerable.Select(System.IO.Directory.GetFiles(directoryPath, StringTable.GetString(-489517242)), (string filePath) => new System.IO.FileInfo(filePath)), (System.IO.FileInfo file) => file.Length));
    }

    public static bool ValidateZipArchive(string sourceZipPath)
    {
        try
        {
            if (!System.IO.File.Exists(sourceZipPath))
            {
                FileLogger.Log(StringTable.GetString(-489517236) + sourceZipPath);
                return false;
            }
            System.IO.Compression.ZipArchive? zipArchive = System.IO.Compression.ZipFile.OpenRead(sourceZipPath);
            try
            {
                // Opens every entry and reads up to one 4096-byte buffer from it, so corrupt data
                // surfaces as the InvalidDataException handled below.
                foreach (System.IO.Compression.ZipArchiveEntry entry in zipArchive.Entries)
                {
                    using System.IO.Stream stream = entry.Open();
                    byte[] buffer = new byte[4096];
                    stream.Read(buffer, 0, buffer.Length);
                }
            }
            finally
            {
                zipArchive?.Dispose();
            }
            return true;
        }
        catch (System.IO.InvalidDataException)
        {
            FileLogger.Log(StringTable.GetString(-489517280) + sourceZipPath);
            return false;
        }
        catch (System.Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489517303) + sourceZipPath + StringTable.GetString(-489517099) + ex.Message);
            return false;
        }
    }

    public static string CombinePaths(string? path1, string? path2)
    {
        // When either argument is null the other is returned unchanged, and both null gives null.
        // Otherwise whitespace is trimmed and DirectorySeparatorChar is stripped at the join. On
        // Windows, " C:\a\ " and "\b" give "C:\a\b".
        if (path1 == null)
        {
            return path2;
        }
        if (path2 == null)
        {
            return path1;
        }
        string value = path1.Trim().TrimEnd(System.IO.Path.DirectorySeparatorChar);
        char directorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
        string text = value + directorySeparatorChar + path2.Trim().TrimStart(System.IO.Path.DirectorySeparatorChar);
        return text;
    }

    public static string CombineThreePaths(string path1, string path2, string path3)
    {
        return CombinePaths(CombinePaths(path1, path2), path3);
    }

    public static bool IsSubPathOf(string sourcePath, string destinationFolder)
    {
        if (string.IsNullOrWhiteSpace(sourcePath) || string.IsNullOrWhiteSpace(destinationFolder))
        {
            return false;
        }
        try
        {
            // Both paths are made absolute, and the folder loses its trailing separators. A match
            // then needs equality or a prefix that ends in a separator, so "C:\app" does not
            // contain "C:\apple". Comparison ignores case, and any exception, such as from invalid
            // path characters, gives false.
            string text = System.IO.Path.GetFullPath(destinationFolder.Trim()).TrimEnd(new char[2]
            {
                System.IO.Path.DirectorySeparatorChar,
                System.IO.Path.AltDirectorySeparatorChar
            });
            string fullPath = System.IO.Path.GetFullPath(sourcePath.Trim());
            if (string.Equals(fullPath, text, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return fullPath.StartsWith(text + System.IO.Path.DirectorySeparatorChar, System.StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    public static bool ContainsDirectoryNamed(string folderName, System.IO.DirectoryInfo parentFolder)
    {
        string fullName = parentFolder.FullName;
        try
        {
            return HasSubfolderNamed(fullName, folderName);
        }
        catch (System.Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489517116) + ex.Message);
            return false;
        }
    }

    private static bool HasSubfolderNamed(string parentPath, string folderName)
    {
        // Checks only immediate subfolders, comparing the last path segment without regard to
        // case. Errors from GetDirectories are caught and logged by ContainsDirectoryNamed.
        string[] directories = System.IO.Directory.GetDirectories(parentPath);
        foreach (string subFolderPath in directories)
        {
            if (System.IO.Path.GetFileName(subFolderPath).Equals(folderName, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }
}
