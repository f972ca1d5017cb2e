/*
 * Walks a source tree recursively for files matching a resource-string pattern and hands each
 * match to FilePatcher routines. CopyFilesWithLinkHandling skips files whose folder is a reparse
 * point. When flag is false, it also reads numbered sections from each matched INI file and copies
 * a folder derived from the file's directory into one named subfolder per section. It records each
 * name back into the section, and only then patches and syncs the file. IsReparsePoint treats a
 * missing directory as not being a reparse point.
 */
#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8618
using System;
using System.IO;

internal static class DirectoryHelper
{
    public static void CopyFilesRecursive(DirectoryInfo source, DirectoryInfo target, bool flag, InstallManager.InstallChannel? edition)
    {
        var options = new EnumerationOptions { RecurseSubdirectories = true };
        // The search recurses into every subdirectory, and each match patches its directory's
        // parent, so a parent holding several matches is patched once per match.
        foreach (FileInfo file in source.EnumerateFiles(ResourceStrings.GetString(-489472735), options))
        {
            FilePatcher.PatchDirectoryFiles(file.Directory.Parent, target, flag);
        }
    }

    public static void CopyFilesWithLinkHandling(DirectoryInfo source, DirectoryInfo target, bool flag, InstallManager.InstallChannel? edition)
    {
        var options = new EnumerationOptions { RecurseSubdirectories = true };
        foreach (FileInfo file in source.EnumerateFiles(ResourceStrings.GetString(-489479736), options))
        {
            // Files inside a reparse point are skipped before any other step, including the patch
            // calls at the end of the loop.
            if (IsReparsePoint(file.Directory))
            {
                continue;
            }

            if (!flag)
            {
                var linkSource = new DirectoryInfo(file.Directory + ResourceStrings.GetString(-489472554));
                // A derived path containing this marker skips the file entirely, patching
                // included.
                if (linkSource.ToString().Contains(ResourceStrings.GetString(-489472549)))
                {
                    continue;
                }

                if (!linkSource.Exists)
                {
                    // A missing source folder is reported to listeners, and the file is skipped
                    // instead of failing the whole run.
                    ListenerRegistry.Broadcast(ResourceStrings.GetString(-489472563) + file.Directory.FullName + ResourceStrings.GetString(-489472932));
                    continue;
                }

                var ini = new IniFile(file.FullName);
                int index = 0;
                // Sections are probed from index 0 upward and the loop stops at the first one
                // lacking the key, so with sections 0, 1 and 3 only 0 and 1 are handled.
                while (true)
                {
                    string section = ResourceStrings.GetString(-489472974) + index;
                    if (!ini.KeyExists(ResourceStrings.GetString(-489480287), section))
                    {
                        break;
                    }

                    string linkName = ini.Read(ResourceStrings.GetString(-489480287), section);
                    if (string.IsNullOrEmpty(linkName))
                    {
                        // A key that is present but empty aborts the whole copy with an exception
                        // naming the file and section.
                        throw new Exception(ResourceStrings.GetString(-489472988) + file.FullName + ResourceStrings.GetString(-489473021) + section);
                    }

                    var linkTarget = new DirectoryInfo(file.Directory + ResourceStrings.GetString(-489472783) + linkName);
                    if (linkTarget.Exists)
                    {
                        // The existing target is removed recursively so the copy starts from an
                        // empty folder.
                        linkTarget.Delete(true);
                    }

                    DirectoryTools.CopyDirectoryRecursive(linkSource, linkTarget, true);
                    // The link name is wrapped on both sides by the same resource string and
                    // written to a second key of the same section.
                    ini.WriteValue(ResourceStrings.GetString(-489478484), ResourceStrings.GetString(-489476785) + linkName + ResourceStrings.GetString(-489476785), section);
                    index++;
                }
            }

            FilePatcher.PatchEnumeratedFiles(file, target, flag);
            FilePatcher.SyncRegistryFiles(file, target, edition);
        }
    }

    public static bool IsReparsePoint(DirectoryInfo directory)
    {
        if (!directory.Exists)
        {
            return false;
        }

        // This returns true only when the ReparsePoint bit is set in the directory's attributes.
        return (directory.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
    }
}
