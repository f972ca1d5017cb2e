using System.IO;

/// <summary>
/// Creates file-system links: a link at one path that points at a target file or folder.
/// </summary>
public static class FileOperations
{
    public enum PatchMode
    {
        File,
        Directory
    }

    /// <summary>
    /// Creates the link at linkPath pointing at targetPath, the folder of the link made first.
    /// </summary>
    public static void CreateLink(string linkPath, string targetPath, PatchMode mode)
    {
        string parent = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(linkPath));
        if (!string.IsNullOrEmpty(parent))
        {
            Directory.CreateDirectory(parent);
        }
        if (mode == PatchMode.Directory)
        {
            Directory.CreateSymbolicLink(Path.TrimEndingDirectorySeparator(linkPath), targetPath);
        }
        else
        {
            File.CreateSymbolicLink(linkPath, targetPath);
        }
    }

    /// <summary>
    /// Mounts target at path: path becomes a link to target.
    /// </summary>
    public static void BindMount(string path, string targetPath, PatchMode mode)
    {
        CreateLink(path, targetPath, mode);
    }
}
