/*
 * Builds absolute, normalized paths for an addon package by joining the simulator's root directory
 * with the package's folder name. Variants add strings looked up from StringTable. The nested path
 * and file path build on GetPackageFolder, so any change to it carries over to them.
 */
using System.IO;

public static class ModPaths
{
    public static string GetPackageFolder(Simulator simulator, AddonPackage package)
    {
        string rootPath = simulator.GetRootDirectory().FullName;
        return FileUtilities.NormalizePath(Path.Combine(rootPath, package.PackageFolder));
    }

    public static string GetPackageAltFolder(Simulator simulator, AddonPackage package)
    {
        string rootPath = simulator.GetRootDirectory().FullName;
        // The looked-up suffix is appended to the folder name before combining, so the result is a
        // sibling of the package folder, not a subfolder of it.
        return FileUtilities.NormalizePath(Path.Combine(rootPath, package.PackageFolder + StringTable.GetString(-489478375)));
    }

    public static string GetPackageSecondaryFolder(Simulator simulator, AddonPackage package)
    {
        string rootPath = simulator.GetRootDirectory().FullName;
        return FileUtilities.NormalizePath(Path.Combine(rootPath, package.PackageFolder + StringTable.GetString(-489478356)));
    }

    public static string GetPackageNestedPath(Simulator simulator, AddonPackage package)
    {
        // The two looked-up segments are each joined as separate path components below the package
        // folder.
        return FileUtilities.NormalizePath(Path.Combine(GetPackageFolder(simulator, package), StringTable.GetString(-489478590), StringTable.GetString(-489478605)));
    }

    public static string GetPackageFilePath(Simulator simulator, AddonPackage package)
    {
        return FileUtilities.NormalizePath(Path.Combine(GetPackageFolder(simulator, package), StringTable.GetString(-489478208)));
    }
}
