/*
 * Copies directory trees and passes file and directory path pairs to ProcessRunner, printing a
 * console line for each created directory, copied file or handed-off path. CopyDirectory recurses
 * through subdirectories and logs per-directory and per-file failures instead of stopping. The
 * Replace methods delete an existing destination first, then call the matching Move method, which
 * only acts when the destination is absent. The remaining helpers test reparse-point attributes,
 * normalize trailing separators and walk up a number of parent levels.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

internal static class FileSystemUtil
{
    public static void CopyDirectory(DirectoryInfo sourcePath, DirectoryInfo destinationPath, bool overwrite)
    {
        // A source directory whose lowercased name equals a fixed table string is skipped along
        // with everything under it. ToLowerInvariant makes this match case-insensitive.
        if (sourcePath.Name.ToLowerInvariant() == StringTable.GetString(-489480412))
        {
            return;
        }
        if (!destinationPath.Exists)
        {
            destinationPath.Create();
            Console.WriteLine(StringTable.GetString(-489480427) + destinationPath.FullName);
        }
        else if (overwrite)
        {
            // With overwrite set, the existing destination is removed and recreated, so anything
            // in it that is not in the source disappears.
            destinationPath.Delete(recursive: true);
            destinationPath.Create();
            Console.WriteLine(StringTable.GetString(-489480427) + destinationPath.FullName);
        }
        try
        {
            // ToList takes a snapshot of the subdirectories before recursing. The inner catch logs
            // a failed subdirectory and moves on to the next one. The outer catch covers failure
            // to enumerate sourcePath itself.
            foreach (DirectoryInfo item in sourcePath.EnumerateDirectories().ToList())
            {
                try
                {
                    DirectoryInfo destinationPath2 = new DirectoryInfo(destinationPath.FullName + StringTable.GetString(-489480422) + item.Name);
                    CopyDirectory(item, destinationPath2, overwrite);
                }
                catch (Exception)
                {
                    Console.WriteLine(StringTable.GetString(-489480427) + destinationPath.FullName + StringTable.GetString(-489480446));
                }
            }
        }
        catch (Exception)
        {
            Console.WriteLine(StringTable.GetString(-489480427) + destinationPath.FullName + StringTable.GetString(-489480446));
        }
        // File enumeration is not wrapped, so a failure to list the source files reaches the
        // caller. Each file is copied with overwrite true, whatever the flag says.
        foreach (FileInfo item2 in sourcePath.EnumerateFiles())
        {
            string text = destinationPath.FullName + StringTable.GetString(-489480422) + item2.Name;
            try
            {
                File.Copy(item2.FullName, text, overwrite: true);
                Console.WriteLine(StringTable.GetString(-489480205) + text);
            }
            catch (Exception)
            {
                Console.WriteLine(StringTable.GetString(-489480205) + text + StringTable.GetString(-489480446));
            }
        }
    }

    public static void DeleteIfExists(DirectoryInfo directory)
    {
        if (directory.Exists)
        {
            directory.Delete(recursive: true);
        }
    }

    public static void EnsureDirectory(DirectoryInfo directory, bool purgeBefore)
    {
        if (!directory.Exists)
        {
            directory.Create();
        }
        // With purgeBefore, the directory ends up empty: a missing one is created, and an existing
        // one is deleted and recreated.
        if (directory.Exists && purgeBefore)
        {
            directory.Delete(recursive: true);
            directory.Create();
        }
    }

    public static bool IsReparsePointFile(string path)
    {
        FileInfo fileInfo = new FileInfo(path);
        return (fileInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
    }

    public static bool IsReparsePointDirectory(string path)
    {
        // A null or empty path throws. A path that is not an existing directory returns false
        // instead of throwing.
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentNullException(StringTable.GetString(-489480200));
        }
        if (!Directory.Exists(path))
        {
            return false;
        }
        return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
    }

    public static void MoveDirectory(DirectoryInfo linkPath, DirectoryInfo targetPath)
    {
        Console.Write(StringTable.GetString(-489480209) + linkPath.FullName + StringTable.GetString(-489480228));
        // Acts only when linkPath does not exist. Otherwise it prints the alternate message and
        // changes nothing.
        if (!linkPath.Exists)
        {
            ProcessRunner.dje_zTPDE2GXUZKSD3JZ_ejd(linkPath.FullName, targetPath.FullName, ProcessRunner.LaunchMode.Directory);
            Console.WriteLine(StringTable.GetString(-489480252));
        }
        else
        {
            Console.WriteLine(StringTable.GetString(-489480243));
        }
    }

    public static void ReplaceDirectory(DirectoryInfo destinationPath, DirectoryInfo sourcePath)
    {
        if (destinationPath.Exists)
        {
            destinationPath.Delete(recursive: true);
        }
        // The destination is passed as linkPath and the source as targetPath, so deleting the
        // destination first lets the Move call go ahead.
        MoveDirectory(destinationPath, sourcePath);
    }

    public static void MoveFile(FileInfo linkPath, FileInfo targetPath)
    {
        Console.Write(StringTable.GetString(-489480272) + linkPath.FullName + StringTable.GetString(-489480228));
        if (!linkPath.Exists)
        {
            ProcessRunner.dje_zTPDE2GXUZKSD3JZ_ejd(linkPath.FullName, targetPath.FullName, ProcessRunner.LaunchMode.File);
            Console.WriteLine(StringTable.GetString(-489480252));
        }
        else
        {
            Console.WriteLine(StringTable.GetString(-489480243));
        }
    }

    public static void ReplaceFile(FileInfo destinationFile, FileInfo sourceFile)
    {
        if (destinationFile.Exists)
        {
            destinationFile.Delete();
        }
        MoveFile(destinationFile, sourceFile);
    }

    public static DirectoryInfo NormalizeDirectory(DirectoryInfo directory)
    {
        string text = directory.FullName;
        // Strips trailing separators until none remain or trimming no longer changes the string,
        // which is how a root such as "C:\" keeps its separator. Exactly one separator is then
        // appended, so "C:\data\\" becomes "C:\data\".
        while (Path.EndsInDirectorySeparator(text) && Path.TrimEndingDirectorySeparator(text) != text)
        {
            text = Path.TrimEndingDirectorySeparator(text);
        }
        return new DirectoryInfo(text + Path.DirectorySeparatorChar);
    }

    public static DirectoryInfo GetAncestor(DirectoryInfo directory, int levelsUp)
    {
        string text = directory.FullName;
        while (Path.EndsInDirectorySeparator(text) && Path.TrimEndingDirectorySeparator(text) != text)
        {
            text = Path.TrimEndingDirectorySeparator(text);
        }
        DirectoryInfo directoryInfo = new DirectoryInfo(text + Path.DirectorySeparatorChar);
        // Each step needs a parent that is non-null and exists. Going above the root or into a
        // missing parent returns null. Zero or negative levels return the normalized directory
        // itself, and "C:\a\b\" with 2 gives "C:\".
        for (int i = 0; i < levelsUp; i++)
        {
            if (directoryInfo.Parent != null && directoryInfo.Parent.Exists)
            {
                directoryInfo = directoryInfo.Parent;
                continue;
            }
            return null;
        }
        return directoryInfo;
    }
}
