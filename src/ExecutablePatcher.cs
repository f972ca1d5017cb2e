/*
 * Copies and stamps files in subfolders next to a given file or directory. CopyMatchingFile reads
 * an install value from the per-user registry, with the key chosen by edition, and builds a
 * file-name suffix from it. In each of two subfolders it copies the single file carrying that
 * suffix over the same name without it. The two Patch methods walk folders matched by a pattern,
 * and in each file of another pattern they overwrite a marker with a 2048-byte header that starts
 * with the marker and is followed by the file's lower-cased relative path.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

internal static class ExecutablePatcher
{
    public static void CopyMatchingFile(FileInfo file, DirectoryInfo targetDirectory, InstallManager.GameEdition? edition)
    {
        object installValue = null;
        if (edition.GetValueOrDefault() == InstallManager.GameEdition.Steam)
        {
            // Registry.GetValue returns null when the key is absent, and it returns the third
            // argument when the key exists but lacks the value.
            installValue = Registry.GetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489473476), StringTable.GetString(-489473529), StringTable.GetString(-489473295));
        }
        else
        {
            installValue = Registry.GetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489473305), StringTable.GetString(-489473529), StringTable.GetString(-489473295));
        }
        // The suffix is one fixed string plus the install value, or a different fixed string when
        // the key is missing.
        string suffix = installValue != null ? StringTable.GetString(-489473335) + installValue.ToString() : StringTable.GetString(-489473342);

        DirectoryInfo directory = file.Directory;
        DirectoryInfo firstDirectory = new DirectoryInfo(directory?.ToString() + StringTable.GetString(-489473359));
        string pattern = StringTable.GetString(-489473374) + suffix + StringTable.GetString(-489473378);
        // A missing first folder, or no match in it, ends the method before the second folder is
        // looked at; two or more matches throw.
        if (!firstDirectory.Exists)
        {
            return;
        }

        FileInfo[] firstMatches = firstDirectory.GetFiles(pattern, new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive });
        if (firstMatches.Length < 1)
        {
            return;
        }
        if (firstMatches.Length > 1)
        {
            throw new Exception(StringTable.GetString(-489473403));
        }
        string firstSource = firstMatches.First().FullName;
        // Replace turns a stem+suffix+ending name into stem+ending; it acts on every occurrence,
        // so matching text in the directory part changes too.
        string firstTarget = firstSource.Replace(suffix + StringTable.GetString(-489473378), StringTable.GetString(-489473378));
        File.Delete(firstTarget);
        File.Copy(firstSource, firstTarget, true);

        DirectoryInfo secondDirectory = new DirectoryInfo(directory?.ToString() + StringTable.GetString(-489472678));
        if (secondDirectory.Exists)
        {
            string secondPattern = StringTable.GetString(-489473374) + suffix + StringTable.GetString(-489473378);
            FileInfo[] secondMatches = secondDirectory.GetFiles(secondPattern, new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive });
            if (secondMatches.Length < 1)
            {
                return;
            }
            if (secondMatches.Length > 1)
            {
                throw new Exception(StringTable.GetString(-489473403));
            }
            string secondSource = secondMatches.First().FullName;
            string secondTarget = secondSource.Replace(suffix + StringTable.GetString(-489473378), StringTable.GetString(-489473378));
            File.Delete(secondTarget);
            File.Copy(secondSource, secondTarget, true);
        }
    }

    public static void PatchFileEntries(FileInfo file, DirectoryInfo targetDirectory, bool useAlternate)
    {
        string folderPattern = !useAlternate ? StringTable.GetString(-489472705) : StringTable.GetString(-489472693);
        foreach (DirectoryInfo folder in file.Directory.EnumerateDirectories(folderPattern))
        {
            // Single throws unless the folder holds exactly one file of this pattern; this is
            // outside the try, so the exception stops all remaining folders.
            folder.EnumerateFiles(StringTable.GetString(-489472735)).Single();
            foreach (FileInfo entry in folder.EnumerateFiles(StringTable.GetString(-489472751)))
            {
                // The path is lower-cased before splitting, so the split string must match in
                // lower case; the text after its last occurrence is kept, or the whole path if it
                // never occurs.
                string relativePath = entry.FullName.ToLowerInvariant().Split(StringTable.GetString(-489472766), StringSplitOptions.None).Last();
                relativePath = relativePath.Replace('\\', '/');
                string header = StringTable.GetString(-489472526) + relativePath;
                try
                {
                    byte[] marker = Encoding.ASCII.GetBytes(StringTable.GetString(-489472526));
                    byte[] content = File.ReadAllBytes(entry.FullName);
                    // The header is padded with spaces or cut to exactly 2048 bytes; for example,
                    // a 40-character header gets 2008 trailing spaces.
                    byte[] replacement = Encoding.ASCII.GetBytes(header.PadRight(2048, ' ')).Take(2048).ToArray();
                    // No result from dn.azc gives -1, which leaves the bytes unchanged; more than
                    // one result makes SingleOrDefault throw, and the empty catch swallows that.
                    int position = dn.azc(content, marker).SingleOrDefault(-1);
                    if (position != -1)
                    {
                        // If fewer than 2048 bytes follow the offset, indexing throws before the
                        // write, so that file is left as it was.
                        for (int i = 0; i < replacement.Length; i++)
                        {
                            content[i + position] = replacement[i];
                        }
                    }
                    File.WriteAllBytes(entry.FullName, content);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// This repeats PatchFileEntries, but the folders are searched under the given directory rather
    /// than under a file's parent.
    /// </summary>
    public static void PatchDirectoryEntries(DirectoryInfo directory, DirectoryInfo targetDirectory, bool useAlternate)
    {
        string folderPattern = !useAlternate ? StringTable.GetString(-489472705) : StringTable.GetString(-489472693);
        foreach (DirectoryInfo folder in directory.EnumerateDirectories(folderPattern))
        {
            folder.EnumerateFiles(StringTable.GetString(-489472735)).Single();
            foreach (FileInfo entry in folder.EnumerateFiles(StringTable.GetString(-489472751)))
            {
                string relativePath = entry.FullName.ToLowerInvariant().Split(StringTable.GetString(-489472766), StringSplitOptions.None).Last();
                relativePath = relativePath.Replace('\\', '/');
                string header = StringTable.GetString(-489472526) + relativePath;
                try
                {
                    byte[] marker = Encoding.ASCII.GetBytes(StringTable.GetString(-489472526));
                    byte[] content = File.ReadAllBytes(entry.FullName);
                    byte[] replacement = Encoding.ASCII.GetBytes(header.PadRight(2048, ' ')).Take(2048).ToArray();
                    int position = dn.azc(content, marker).SingleOrDefault(-1);
                    if (position != -1)
                    {
                        for (int i = 0; i < replacement.Length; i++)
                        {
                            content[i + position] = replacement[i];
                        }
                    }
                    File.WriteAllBytes(entry.FullName, content);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
