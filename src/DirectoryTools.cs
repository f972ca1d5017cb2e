/*
 * Static helpers for copying, deleting and recreating directories, detecting reparse points,
 * bind-mounting paths through FileOperations, and normalizing directory paths. The recursive copy
 * reports progress and failures to the console and keeps going past errors in individual
 * subdirectories and files. The replace methods delete whatever is at the source path first, so
 * the following bind-mount step runs. The path helpers strip trailing separators before rebuilding
 * or walking a path.
 */
using System;
using System.IO;
using System.Linq;

internal static class DirectoryTools
{
    /// <summary>
    /// Copies a tree depth-first and skips any directory named cache (case-insensitive) at every
    /// level, including the root. With overwrite set, an existing destination is deleted with its
    /// contents and recreated empty before copying, and each subdirectory call applies the same
    /// rule.
    /// </summary>
    public static void CopyDirectoryRecursive(DirectoryInfo source, DirectoryInfo destination, bool overwrite)
    {
        if (source.Name.ToLowerInvariant() == "cache")
        {
            return;
        }

        // Create destination directory if it doesn't exist
        if (!destination.Exists)
        {
            destination.Create();
            Console.WriteLine($"Created directory: {destination.FullName}");
        }
        else if (overwrite)
        {
            // Delete and recreate if overwrite is enabled
            destination.Delete(true);
            destination.Create();
            Console.WriteLine($"Overwritten directory: {destination.FullName}");
        }

        // Copy subdirectories
        try
        {
            // A failing subdirectory is logged and skipped so its siblings still copy; the outer
            // catch covers enumerating the subdirectories of source itself.
            foreach (DirectoryInfo dirInfo in source.EnumerateDirectories().ToList())
            {
                DirectoryInfo destSubDirInfo = new DirectoryInfo(destination.FullName + Path.DirectorySeparatorChar + dirInfo.Name);
                try
                {
                    CopyDirectoryRecursive(dirInfo, destSubDirInfo, overwrite);
                }
                // Swallow exception
                catch (Exception)
                {
                    Console.WriteLine($"Can't copy directory: {destination.FullName} !!!");
                }
            }
        }
        // Swallow exception
        catch (Exception)
        {
            Console.WriteLine($"Can't copy directory: {destination.FullName} !!!");
        }

        // Copy files (with existing structure)
        foreach (FileInfo fileInfo in source.EnumerateFiles())
        {
            string destFilePath = destination.FullName + Path.DirectorySeparatorChar + fileInfo.Name;
            try
            {
                // Files replace existing ones whatever the overwrite flag says.
                File.Copy(fileInfo.FullName, destFilePath, true); // Always overwrite existing files
                Console.WriteLine($@"Copied file: {destFilePath}");
            }
            // Swallow exception
            catch (Exception)
            {
                Console.WriteLine($@"Can't copy file: {destFilePath} !!!");
            }
        }
    }

    public static void DeleteDirectoryIfExists(DirectoryInfo directory)
    {
        if (directory.Exists)
        {
            directory.Delete(true);
        }
    }

    /// <summary>
    /// A missing directory is created; with overwrite, an existing one is deleted with its contents
    /// and recreated empty.
    /// </summary>
    public static void RecreateDirectory(DirectoryInfo directory, bool overwrite)
    {
        if (!directory.Exists)
        {
            directory.Create();
        }

        if (directory.Exists && overwrite)
        {
            directory.Delete(true);
            directory.Create();
        }
    }

    public static bool IsSymbolicLinkFile(string path)
    {
        var info = new FileInfo(path);
        // Tests the ReparsePoint attribute, so any reparse point counts, not only symbolic links.
        return (info.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
    }

    public static bool IsSymbolicLinkDirectory(string path)
    {
        // A null or empty path throws, while a path that is not an existing directory yields false
        // rather than an error.
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        if (!Directory.Exists(path))
            return false; // Not a directory

        var attributes = File.GetAttributes(path);
        return (attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
    }

    /// <summary>
    /// Binds source to target through FileOperations only when nothing exists at source; an
    /// existing source is left alone and reported as EXISTING.
    /// </summary>
    public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target)
    {
        Console.Write("Bind mount: " + source.FullName + "...");

        if (!source.Exists)
        {
            FileOperations.BindMount(source.FullName, target.FullName, FileOperations.PatchMode.Directory);
            Console.WriteLine("DONE");
        }
        else
        {
            Console.WriteLine("EXISTING");
        }
    }

    /// <summary>
    /// Deleting an existing source first means CopyDirectory always reaches the bind-mount step.
    /// </summary>
    public static void ReplaceDirectory(DirectoryInfo source, DirectoryInfo target)
    {
        if (source.Exists)
        {
            source.Delete(recursive: true);
        }

        CopyDirectory(source, target);
    }

    public static void CopyFile(FileInfo source, FileInfo target)
    {
        Console.Write("Link file: " + source.FullName + "...");

        if (!source.Exists)
        {
            FileOperations.BindMount(source.FullName, target.FullName, FileOperations.PatchMode.File);
            Console.WriteLine("DONE");
        }
        else
        {
            Console.WriteLine("EXISTING");
        }
    }

    /// <summary>
    /// Same pattern as ReplaceDirectory for a single file: delete what exists at source, then link
    /// it.
    /// </summary>
    public static void ReplaceFile(FileInfo source, FileInfo target)
    {
        if (source.Exists)
        {
            source.Delete();
        }

        CopyFile(source, target);
    }

    /// <summary>
    /// Strips every trailing separator, stopping when trimming no longer changes the path, as at a
    /// root, then adds exactly one back.
    /// </summary>
    public static DirectoryInfo TrimTrailingSeparator(DirectoryInfo info)
    {
        string trimmedPath = info.FullName;

        while (Path.EndsInDirectorySeparator(trimmedPath) && Path.TrimEndingDirectorySeparator(trimmedPath) != trimmedPath)
            trimmedPath = Path.TrimEndingDirectorySeparator(trimmedPath);

        return new DirectoryInfo(trimmedPath + Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Walks up the given number of parents from the normalized path; for C:\Sim\Community\pkg with
    /// levels 2 it returns C:\Sim. It returns null as soon as a parent is missing on disk or the
    /// root is passed, and levels 0 returns the normalized directory itself.
    /// </summary>
    public static DirectoryInfo GetAncestor(DirectoryInfo info, int levels)
    {
        string fullPath = info.FullName;
        
        while (Path.EndsInDirectorySeparator(fullPath) && Path.TrimEndingDirectorySeparator(fullPath) != fullPath)
            fullPath = Path.TrimEndingDirectorySeparator(fullPath);

        DirectoryInfo? newDir = new DirectoryInfo(fullPath + Path.DirectorySeparatorChar);

        for (int i = 0; i < levels; i++)
        {
            if (newDir.Parent is null || !newDir.Parent.Exists)
            {
                return null;
            }

            newDir = newDir.Parent;
        }

        return newDir;
    }
}
