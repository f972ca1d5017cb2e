using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Places package folders into a simulator's packages folder (as links or copies) and keeps the
/// packages' layout.json files in step with their contents.
/// </summary>
public static class FileSystemHelper
{
    /// <summary>
    /// Makes the target ready for the package: a stale link there is removed, the packages root is
    /// created, and an alternate folder, when given, is copied over the package source first.
    /// </summary>
    public static void PrepareDirectory(DirectoryInfo target, DirectoryInfo source, DirectoryInfo packagesRoot, DirectoryInfo alternate, InstallManager.InstallChannel? channel, bool force)
    {
        if (!packagesRoot.Exists)
        {
            packagesRoot.Create();
        }
        target.Refresh();
        if (target.Exists && (target.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
        {
            target.Delete();
        }
        else if (target.Exists && force)
        {
            target.Delete(recursive: true);
        }
        if (alternate != null && alternate.Exists)
        {
            DirectoryTools.CopyDirectoryRecursive(alternate, source, false);
        }
    }

    /// <summary>
    /// Places the source folder under the packages root under its own name: as a link when link is
    /// true, else as a copy (an existing copy is replaced only when updating).
    /// </summary>
    public static void ProcessDirectory(DirectoryInfo source, DirectoryInfo packagesRoot, bool link, InstallManager.InstallChannel? channel, bool isUpdating)
    {
        DirectoryInfo target = new DirectoryInfo(Path.Combine(packagesRoot.FullName, source.Name));
        if (link)
        {
            if (!target.Exists)
            {
                FileOperations.CreateLink(target.FullName, source.FullName, FileOperations.PatchMode.Directory);
            }
            return;
        }
        if (!target.Exists || isUpdating)
        {
            DirectoryTools.CopyDirectoryRecursive(source, target, isUpdating);
        }
    }

    /// <summary>
    /// Rewrites layout.json in the package folder so it lists every file with its size and date.
    /// </summary>
    public static void RefreshLayout(DirectoryInfo packageFolder)
    {
        if (packageFolder == null || !packageFolder.Exists)
        {
            return;
        }
        List<LayoutEntry> content = new List<LayoutEntry>();
        foreach (FileInfo file in packageFolder.EnumerateFiles("*", SearchOption.AllDirectories).OrderBy(f => f.FullName, StringComparer.OrdinalIgnoreCase))
        {
            string relative = Path.GetRelativePath(packageFolder.FullName, file.FullName).Replace('\\', '/');
            if (relative.Equals("layout.json", StringComparison.OrdinalIgnoreCase) || relative.Equals("manifest.json", StringComparison.OrdinalIgnoreCase) || relative.Equals("MSFSLayoutGenerator.exe", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            content.Add(new LayoutEntry { path = relative, size = file.Length, date = file.LastWriteTimeUtc.ToFileTimeUtc() });
        }
        PackageLayout layout = new PackageLayout { content = content.ToArray() };
        File.WriteAllText(Path.Combine(packageFolder.FullName, "layout.json"), JsonConvert.SerializeObject(layout, Formatting.Indented));
    }

    /// <summary>
    /// Sets "major.0.build" as package_version in the manifest.json of the package that holds the
    /// folder (the folder itself or its nearest parent with a manifest), then refreshes that
    /// package's layout.
    /// </summary>
    public static void UpdateLayoutVersion(string folder, int major, int build)
    {
        DirectoryInfo directory = new DirectoryInfo(folder);
        while (directory != null && !File.Exists(Path.Combine(directory.FullName, "manifest.json")))
        {
            directory = directory.Parent;
        }
        if (directory == null)
        {
            return;
        }
        string manifestPath = Path.Combine(directory.FullName, "manifest.json");
        JObject manifest = JObject.Parse(File.ReadAllText(manifestPath));
        manifest["package_version"] = $"{major}.0.{build}";
        File.WriteAllText(manifestPath, manifest.ToString());
        RefreshLayout(directory);
    }
}
