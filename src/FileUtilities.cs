/*
 * Static helpers for file work: building and normalizing paths from resource-string pieces,
 * rewriting INI-style text files, making shortcuts, starting processes, and checking or extracting
 * zip archives. Every path builder ends in NormalizePath, and most other helpers build their file
 * paths through it or through CombinePath. There are two ways of editing files. The line rewriters
 * copy the target to a side file, delete the original and stream the copy back into a fresh file.
 * The Find/Set INI methods parse the whole file into a dictionary of blocks, and the setters write
 * the file back out from that dictionary. Many helpers log failures through Logger and return
 * false, null or an empty string; PickRandomFile throws on purpose, and the INI setters let I/O
 * errors propagate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Launcher;

internal sealed partial class FileUtilities
{
    /// <summary>
    /// Values are passed straight through as the flags argument of the Win32 CreateSymbolicLink
    /// call, so they must keep the numbers the API expects.
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// Zero asks the API for a file symbolic link.
        /// </summary>
        File = 0,
        /// <summary>
        /// One is the flag that makes the API create a directory symbolic link instead of a file
        /// link.
        /// </summary>
        Directory = 1
    }

    /// <summary>
    /// SetLastError is on so that, after a false return, Marshal.GetLastWin32Error gives the reason
    /// the link was not created. A common cause is the missing privilege Windows requires for
    /// creating symbolic links.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLink", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool CreateSymbolicLink(string symlinkFileName, string targetFileName, LinkType flags);

    /// <summary>
    /// Replaces every occurrence of one resource string with the string that CombinePath and the
    /// other builders use to join path parts. The Contains check only skips a Replace that would
    /// change nothing.
    /// </summary>
    public static string NormalizePath(string path)
    {
        if (path.Contains(ResourceStrings.GetString(-489472149)))
        {
            path = path.Replace(ResourceStrings.GetString(-489472149), ResourceStrings.GetString(-489480422));
        }

        return path;
    }

    /// <summary>
    /// Lower-cases the path with the invariant culture first, so the two replacements below only
    /// need to match lower-case text. NormalizePath then runs last on the result.
    /// </summary>
    public static string NormalizeLowercasePath(string path)
    {
        path = path.ToLowerInvariant();
        if (path.Contains(ResourceStrings.GetString(-489523984)))
        {
            path = path.Replace(ResourceStrings.GetString(-489523984), ResourceStrings.GetString(-489523987));
        }

        if (path.Contains(ResourceStrings.GetString(-489524004)))
        {
            path = path.Replace(ResourceStrings.GetString(-489524004), ResourceStrings.GetString(-489529247));
        }

        // Runs after the two lower-case replacements, so any occurrences those replacements
        // produce are also rewritten by NormalizePath.
        path = NormalizePath(path);
        return path;
    }

    /// <summary>
    /// Rewrites folderPath/iniName line by line and replaces every line that starts with
    /// sectionName. Each such line becomes sectionName, the key/value joining string and
    /// newKeyValue. Returns true if at least one line was replaced. A missing file is only logged
    /// and gives false.
    /// </summary>
    public static bool ReplaceFileLinePrefix(
        string folderPath,
        string sectionName,
        string newKeyValue,
        string iniName)
    {
        string folderSplit = null;
        bool modifyPhase = false;
        // The live file path, joined and normalized the same way CombinePath does it.
        folderSplit = NormalizePath(folderPath + ResourceStrings.GetString(-489480422) + iniName);
        if (File.Exists(folderSplit))
        {
            // Side path beside the live file, joined with a different resource string. It holds
            // the original content while the live file is rebuilt.
            var oldPath = NormalizePath(folderPath + ResourceStrings.GetString(-489524045) + iniName);
            // DeleteFileIfExists only logs its own failures. If a stale side file stays behind,
            // the File.Copy below throws because the target exists, and that exception escapes
            // this method since it is outside the try.
            DeleteFileIfExists(oldPath);
            File.Copy(folderSplit, oldPath);
            // The original is deleted before the try. From here on, a read or write failure leaves
            // the data only in the side file, and the live file may be partly written.
            File.Delete(folderSplit);
            try
            {
                // The using declarations below end with this block, so the reader and writer
                // handles are closed before File.Delete removes the side file. An open reader
                // would make that delete fail.
                using (FileStream fileStream = File.OpenRead(oldPath))
                {
                    using StreamReader streamReader = new StreamReader(fileStream);
                    using StreamWriter streamWriter = File.AppendText(folderSplit);
                    string textIn;
                    while ((textIn = streamReader.ReadLine()) != null)
                    {
                        // This is a plain prefix match, so it also catches longer keys. With
                        // sectionName "Volume", a line "VolumeMax=3" is replaced as well. The
                        // match is case-sensitive.
                        if (textIn.StartsWith(sectionName))
                        {
                            textIn = sectionName + ResourceStrings.GetString(-489487712) + newKeyValue;
                            modifyPhase = true;
                        }

                        streamWriter.WriteLine(textIn);
                    }
                }

                // Runs only after every line was copied; on an exception the side file is kept and
                // the catch logs the failure.
                File.Delete(oldPath);
            }
            catch (Exception e)
            {
                Logger.Log($"{ResourceStrings.GetString(-489524040)}{iniName}{ResourceStrings.GetString(-489480075)}{folderPath}" +
                           $"{ResourceStrings.GetString(-489524095)}{sectionName}{ResourceStrings.GetString(-489523333)}{e.Message}");
            }
        }
        else
        {
            // A missing file is logged, nothing is created, and the method returns false.
            Logger.Log($"{ResourceStrings.GetString(-489523377)}{iniName}{ResourceStrings.GetString(-489480075)}{folderPath}{ResourceStrings.GetString(-489523419)}");
        }

        return modifyPhase;
    }

    /// <summary>
    /// Same side-file rewrite as ReplaceFileLinePrefix. The difference is that any line containing
    /// oldKeyValue anywhere is replaced wholesale by newKeyValue, with no key prefix added. Returns
    /// true if any line matched.
    /// </summary>
    public static bool ReplaceFileLineContaining(
        string folderPath,
        string oldKeyValue,
        string newKeyValue,
        string iniName)
    {
        string folderSplit = null;
        bool writePhase = false;
        folderSplit = NormalizePath(folderPath + ResourceStrings.GetString(-489480422) + iniName);
        if (File.Exists(folderSplit))
        {
            string oldPath = NormalizePath(folderPath + ResourceStrings.GetString(-489524045) + iniName);
            DeleteFileIfExists(oldPath);
            File.Copy(folderSplit, oldPath);
            File.Delete(folderSplit);
            try
            {
                using (FileStream fileStream = File.OpenRead(oldPath))
                {
                    using StreamReader streamReader = new StreamReader(fileStream);
                    using StreamWriter streamWriter = File.AppendText(folderSplit);
                    string environmentLine;
                    while ((environmentLine = streamReader.ReadLine()) != null)
                    {
                        // Substring match: every line containing oldKeyValue is replaced, not just
                        // the first. An empty oldKeyValue would match every line.
                        if (environmentLine.Contains(oldKeyValue))
                        {
                            environmentLine = newKeyValue;
                            writePhase = true;
                        }

                        streamWriter.WriteLine(environmentLine);
                    }
                }

                File.Delete(oldPath);
            }
            catch (Exception e)
            {
                Logger.Log($"{ResourceStrings.GetString(-489524040)}{iniName}{ResourceStrings.GetString(-489480075)}{folderPath}" +
                           $"{ResourceStrings.GetString(-489524095)}{oldKeyValue}{ResourceStrings.GetString(-489523333)}{e.Message}");
            }
        }
        else
        {
            Logger.Log($"{ResourceStrings.GetString(-489523377)}{iniName}{ResourceStrings.GetString(-489480075)}{folderPath}{ResourceStrings.GetString(-489523419)}");
        }

        return writePhase;
    }

    /// <summary>
    /// Joins the two parts with the shared joining string and normalizes the result. The overloads
    /// below do the same for three to six parts, putting the joining string between each pair.
    /// </summary>
    public static string CombinePath(string folderPath, string appendDirectory)
    {
        return NormalizePath(folderPath + ResourceStrings.GetString(-489480422) + appendDirectory);
    }

    public static string CombinePath(string templateDirectory, string directoryArray,
        string filename) => NormalizePath(
            $"{templateDirectory}{ResourceStrings.GetString(-489480422)}{directoryArray}{ResourceStrings.GetString(-489480422)}{filename}");

    public static string CombinePath(string templateDirectory, string directoryArray,
        string filename, string filename_)
    {
        return NormalizePath(
            $"{templateDirectory}{ResourceStrings.GetString(-489480422)}{directoryArray}{ResourceStrings.GetString(-489480422)}{filename}{ResourceStrings.GetString(-489480422)}{filename_}");
    }

    public static string CombinePath(string templateDirectory, string directoryArray,
        string filename, string filename_, string filename_2)
    {
        return NormalizePath(
            $"{templateDirectory}{ResourceStrings.GetString(-489480422)}{directoryArray}{ResourceStrings.GetString(-489480422)}{filename}{ResourceStrings.GetString(-489480422)}{filename_}{ResourceStrings.GetString(-489480422)}{filename_2}");
    }

    public static string CombinePath(string templateDirectory, string directoryArray,
        string filename, string filename_, string filename_2, string filename_3)
    {
        return NormalizePath(
            $"{templateDirectory}{ResourceStrings.GetString(-489480422)}{directoryArray}{ResourceStrings.GetString(-489480422)}{filename}{ResourceStrings.GetString(-489480422)}{filename_}{ResourceStrings.GetString(-489480422)}{filename_2}{ResourceStrings.GetString(-489480422)}{filename_3}");
    }

    /// <summary>
    /// Same prefix rewrite as ReplaceFileLinePrefix, with two differences. The side path here is
    /// not passed through NormalizePath. A failure also logs the full exception text through a
    /// second Logger call.
    /// </summary>
    public static bool ReplaceFileLinePrefixChecked(string folderPath, string sectionName, string newKeyValue, string iniName)
    {
        string folderSplit = null;
        bool modifyPhase = false;
        folderSplit = folderPath + ResourceStrings.GetString(-489480422) + iniName;
        folderSplit = NormalizePath(folderSplit);
        if (File.Exists(folderSplit))
        {
            // Built without NormalizePath, unlike the live path above, so the two paths may be
            // normalized differently.
            string oldPath = folderPath + ResourceStrings.GetString(-489524045) + iniName;
            if (File.Exists(oldPath))
            {
                File.Delete(oldPath);
            }

            File.Copy(folderSplit, oldPath);
            File.Delete(folderSplit);
            try
            {
                using (FileStream fileStream = File.OpenRead(oldPath))
                {
                    using StreamReader streamReader = new StreamReader(fileStream);
                    using StreamWriter streamWriter = File.AppendText(folderSplit);
                    string textIn;
                    while ((textIn = streamReader.ReadLine()) != null)
                    {
                        if (textIn.StartsWith(sectionName))
                        {
                            textIn = sectionName + ResourceStrings.GetString(-489487712) + newKeyValue;
                            modifyPhase = true;
                        }

                        streamWriter.WriteLine(textIn);
                    }
                }

                File.Delete(oldPath);
            }
            catch (Exception e)
            {
                Logger.Log($"{ResourceStrings.GetString(-489524040)}{iniName}{ResourceStrings.GetString(-489480075)}{folderPath}" +
                           $"{ResourceStrings.GetString(-489524095)}{sectionName}{ResourceStrings.GetString(-489523333)}{e.Message}");
                // Logs the complete exception, including its stack trace, in addition to the short
                // message above. The two extra arguments are passed through to Logger as they
                // stand.
                Logger.Log(e.ToString(), AppContext.Current2.IsSteamInstall(), false);
            }
        }
        else
        {
            Logger.Log($"{ResourceStrings.GetString(-489523377)}{iniName}{ResourceStrings.GetString(-489480075)}{folderPath}{ResourceStrings.GetString(-489523419)}");
        }

        return modifyPhase;
    }

    /// <summary>
    /// Appends inputString plus a line break to filePath/filename, creating the file first if
    /// needed.
    /// </summary>
    public static void AppendLineToFile(string inputString, string filePath, string filename)
    {
        string fullPath = NormalizePath(filePath + ResourceStrings.GetString(-489480422) + filename);
        // EnsureFileExists only logs its errors. If creation fails here, the failure shows up as
        // an exception from File.AppendText below.
        EnsureFileExists(fullPath);
        using (StreamWriter streamWriter = File.AppendText(fullPath))
        {
            streamWriter.WriteLine(inputString);
            streamWriter.Close();
        }
    }

    /// <summary>
    /// File.Create returns an open FileStream. It is disposed at once so no handle stays open on
    /// the new empty file for later writers. An existing file is left untouched, and any error is
    /// logged rather than thrown.
    /// </summary>
    public static void EnsureFileExists(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                File.Create(filePath).Dispose();
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489523452) + filePath + ResourceStrings.GetString(-489523246) + ex.Message);
        }
    }

    /// <summary>
    /// Deletes the file when present and logs instead of throwing on failure, so callers cannot
    /// tell from the call whether the file is really gone.
    /// </summary>
    public static void DeleteFileIfExists(string filePath)
    {
        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489523259) + filePath + ResourceStrings.GetString(-489523246) + ex.Message);
        }
    }

    /// <summary>
    /// Returns the trimmed text after the first '=' on the first line that contains the key
    /// followed by the joining string. Returns null when the file is missing or no line matches.
    /// </summary>
    public static string ReadKeyValue(string keyValue, string iniPath)
    {
        string result = null;
        // The joining string is appended so that a search for "Key" needs "Key" followed by that
        // string, which cuts down on hits for longer keys.
        keyValue = keyValue + ResourceStrings.GetString(-489487712);
        if (keyValue.Contains(ResourceStrings.GetString(-489479648)))
        {
            // If the built search key contains this other resource string, each occurrence is
            // swapped for the joining string, so both spellings are searched the same way.
            keyValue = keyValue.Replace(ResourceStrings.GetString(-489479648), ResourceStrings.GetString(-489487712));
        }

        if (File.Exists(iniPath))
        {
            StreamReader s = new StreamReader(iniPath);
            while (true)
            {
                string text = s.ReadLine();
                if (text != null)
                {
                    // The match is Contains, not StartsWith, so the key may sit anywhere in the
                    // line. Lines starting with the excluded resource prefix are skipped even when
                    // they contain the key.
                    if (!text.Contains(keyValue) || text.StartsWith(ResourceStrings.GetString(-489479639)))
                    {
                        continue;
                    }

                    result = text;
                    // Splits at the first '=' only, so a value that itself contains '=' is kept
                    // whole. For "Path=a=b" the result is "a=b".
                    result = result.Split(new char[] { '=' }, 2)[1].Trim();
                }

                // Reached either after a match or at end of file (text is null); non-matching
                // lines go back through continue above.
                break;
            }

            s.Close();
            return result;
        }

        result = null;
        return result;
    }

    /// <summary>
    /// Only strings holding a NUL character are changed; any other value is returned unchanged.
    /// </summary>
    public static string RemoveNullChars(string value)
    {
        if (value.Contains('\0'))
        {
            value = value.Replace(ResourceStrings.GetString(-489525635), string.Empty);
        }

        return value;
    }

    /// <summary>
    /// Strips one trailing copy of ending, for example ("game.exe", ".exe") gives "game". Because
    /// the path is known to end with ending, LastIndexOf lands on that trailing copy. A path
    /// without that ending is returned as passed.
    /// </summary>
    public static string RemoveSuffix(string path, string ending)
    {
        if (!path.EndsWith(ending))
        {
            return path;
        }

        return path.Remove(path.LastIndexOf(ending));
    }

    /// <summary>
    /// Pairs each name under fromPath with a name under toPath. When the source file exists, the
    /// matching target file is deleted and the source name is logged. Source files themselves are
    /// never touched, and a target is kept when its source is absent.
    /// </summary>
    public static void DeleteLegacyFiles(string fromPath, string toPath)
    {
        var legacyFiles = new List<(string, string)>
        {
            (ResourceStrings.GetString(-489523309), ResourceStrings.GetString(-489523325)),
            (ResourceStrings.GetString(-489462570), ResourceStrings.GetString(-489523614)),
            (ResourceStrings.GetString(-489548944), ResourceStrings.GetString(-489523634)),
            (ResourceStrings.GetString(-489548980), ResourceStrings.GetString(-489523689)),
            (ResourceStrings.GetString(-489549634), ResourceStrings.GetString(-489523470)),
            (ResourceStrings.GetString(-489548952), ResourceStrings.GetString(-489523496)),
            (ResourceStrings.GetString(-489549656), ResourceStrings.GetString(-489523543)),
            (ResourceStrings.GetString(-489549605), ResourceStrings.GetString(-489518745)),
            (ResourceStrings.GetString(-489518771), ResourceStrings.GetString(-489518816)),
            (ResourceStrings.GetString(-489518602), ResourceStrings.GetString(-489518609)),
            (ResourceStrings.GetString(-489549682), ResourceStrings.GetString(-489518665)),
            (ResourceStrings.GetString(-489518680), ResourceStrings.GetString(-489518714))
        };

        foreach ((string, string) item in legacyFiles)
        {
            string sourceFile = NormalizePath(fromPath + ResourceStrings.GetString(-489480422) + item.Item1);
            string targetFile = NormalizePath(toPath + ResourceStrings.GetString(-489480422) + item.Item2);
            if (!File.Exists(sourceFile))
            {
                continue;
            }

            if (File.Exists(targetFile))
            {
                // File.Delete is not wrapped here, so a locked target throws out of the loop and
                // stops any remaining pairs.
                File.Delete(targetFile);
                Logger.Log(item.Item1 + ResourceStrings.GetString(-489519020));
            }
        }
    }

    /// <summary>
    /// Returns a file name, not a full path, that does not exist yet in folderPath. Each clash
    /// appends a resource separator and a counter to the original name. If "save" and "save" +
    /// separator + "1" both exist, the second retry yields "save" + separator + "2".
    /// </summary>
    public static string GetUniqueFilePath(string folderPath, string path)
    {
        int counter = 0;
        string baseName = path;
        while (File.Exists(CombinePath(folderPath, path)))
        {
            counter++;
            path = $"{baseName}{ResourceStrings.GetString(-489473335)}{counter}";
        }

        return path;
    }

    /// <summary>
    /// Creates or overwrites the shortcut programName plus the resource extension in shortcutStore,
    /// through the Windows Script Host COM shell. CreateShortcut both opens an existing shortcut
    /// and prepares a new one, and Save writes it. The two branches differ only in that a new
    /// shortcut is logged.
    /// </summary>
    public static void CreateShortcutFile(string programName, string iconPath, string programPath, string description, string shortcutStore)
    {
        IWshRuntimeLibrary.IWshShortcut shortcut;
        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
        string shortcutPath = CombinePath(shortcutStore, programName + ResourceStrings.GetString(-489535614));
        try
        {
            if (File.Exists(shortcutPath))
            {
                shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
            }
            else
            {
                shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                Logger.Log(ResourceStrings.GetString(-489519065) + programName + ResourceStrings.GetString(-489519081) + shortcutPath);
            }

            shortcut.TargetPath = programPath;
            // One resource value for iconPath is mapped to a fixed icon location. A null iconPath
            // leaves IconLocation unset, and any other value is used as given.
            if (iconPath == ResourceStrings.GetString(-489536625))
            {
                shortcut.IconLocation = ResourceStrings.GetString(-489519102);
            }
            else if (iconPath != null)
            {
                shortcut.IconLocation = iconPath;
            }

            shortcut.Description = description;
            shortcut.Save();
        }
        catch (Exception ex)
        {
            Logger.Log($"{ResourceStrings.GetString(-489518870)}{programName}{ResourceStrings.GetString(-489480075)}{shortcutPath}{ResourceStrings.GetString(-489518899)}{ex.Message}");
        }
    }

    /// <summary>
    /// Builds the folder from the common (all users) Start Menu, two fixed resource segments and
    /// appFolder, creating it if needed, then saves a shortcut named name there. Writing under the
    /// common Start Menu usually needs elevated rights, and any failure is logged, not thrown.
    /// </summary>
    public static void CreateStartMenuShortcut(string targetPath, string appFolder, string iconLocation, string name)
    {
        try
        {
            string shortcutFolder = CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
                ResourceStrings.GetString(-489518940), ResourceStrings.GetString(-489518953), appFolder);
            if (!Directory.Exists(shortcutFolder))
            {
                Directory.CreateDirectory(shortcutFolder);
            }

            // Same icon-value mapping as in CreateShortcutFile. Here a null iconLocation is
            // assigned directly instead of being skipped.
            if (iconLocation == ResourceStrings.GetString(-489536625))
            {
                iconLocation = ResourceStrings.GetString(-489519102);
            }

            string shortcutPath = CombinePath(shortcutFolder, name + ResourceStrings.GetString(-489535614));
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)new IWshRuntimeLibrary.WshShellClass()
                .CreateShortcut(shortcutPath);
            shortcut.Description = string.Empty;
            shortcut.IconLocation = iconLocation;
            shortcut.TargetPath = targetPath;
            shortcut.Save();
            Logger.Log(ResourceStrings.GetString(-489519065) + name + ResourceStrings.GetString(-489518964) + shortcutPath);
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489518213) + ex.Message);
        }
    }

    /// <summary>
    /// Starts applicationPath hidden and without the shell, in workingDirectory. A missing
    /// executable is only logged. Start failures are logged with the path and arguments.
    /// </summary>
    public static void RunProcess(string applicationPath, string arguments,
        string workingDirectory)
    {
        try
        {
            if (File.Exists(applicationPath))
            {
                using (Process process = new Process())
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = applicationPath;
                    processStartInfo.WorkingDirectory = workingDirectory;
                    processStartInfo.Arguments = arguments;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.CreateNoWindow = true;
                    process.StartInfo = processStartInfo;
                    process.Start();
                    Logger.Log(ResourceStrings.GetString(-489518258) + applicationPath +
                               ResourceStrings.GetString(-489518287) + arguments);
                    // The method blocks until the child exits only when the path contains this
                    // resource string. Otherwise it returns at once. Disposing the Process object
                    // afterwards releases the handle but does not stop the child.
                    if (applicationPath.Contains(ResourceStrings.GetString(-489518292)))
                    {
                        process.WaitForExit();
                    }
                }
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(-489518309) + applicationPath);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489518088) + applicationPath + ResourceStrings.GetString(-489518287) + arguments);
            Logger.Log(ResourceStrings.GetString(-489518139) + ex.Message);
        }
    }

    /// <summary>
    /// Opening the archive reads its central directory, and touching Entries forces the entry list
    /// to be loaded. A missing file, unreadable file or corrupt archive all throw and give false.
    /// </summary>
    public static bool IsValidZipArchive(string zipPath)
    {
        try
        {
            using (ZipArchive zipArchive = ZipFile.OpenRead(zipPath))
            {
                _ = zipArchive.Entries;
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Sets Normal attributes on dir, its files and every subdirectory in turn, so read-only or
    /// hidden flags no longer block later deletes or writes. Paths containing the excluded resource
    /// string are skipped, and a skipped directory is not descended into.
    /// </summary>
    public static void ResetAttributesRecursive(DirectoryInfo dir)
    {
        if (dir.Exists && !dir.FullName.Contains(ResourceStrings.GetString(-489478921)))
        {
            // Errors in the attribute pass are swallowed. The second try below is separate so that
            // subdirectories are still visited when this level fails part way.
            try
            {
                dir.Attributes = FileAttributes.Normal;
                FileInfo[] files = dir.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo fileInfo = files[i];
                    if (!fileInfo.FullName.Contains(ResourceStrings.GetString(-489478921)))
                    {
                        fileInfo.Attributes = FileAttributes.Normal;
                    }
                }
            }
            catch
            {
            }

            try
            {
                DirectoryInfo[] subDirs = dir.GetDirectories();
                for (int i = 0; i < subDirs.Length; i++)
                {
                    DirectoryInfo subDir = subDirs[i];
                    if (subDir.Exists)
                    {
                        // Recursion has no depth limit; nested levels are limited only by the real
                        // directory tree.
                        ResetAttributesRecursive(subDir);
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Removes one leading prefix from str. The checks run in this order and only the first match
    /// applies: two characters are dropped for the first and third resource prefixes, and one
    /// character for the second and fourth. A string with none of them is returned as is.
    /// </summary>
    public static string StripPathPrefix(string str)
    {
        if (str.StartsWith(ResourceStrings.GetString(-489472149)))
        {
            return str.Substring(2);
        }

        if (str.StartsWith(ResourceStrings.GetString(-489480422)))
        {
            return str.Substring(1);
        }

        if (str.StartsWith(ResourceStrings.GetString(-489479639)))
        {
            return str.Substring(2);
        }

        if (str.StartsWith(ResourceStrings.GetString(-489463331)))
        {
            return str.Substring(1);
        }

        return str;
    }

    /// <summary>
    /// Turns a value that starts with a known resource prefix into an absolute path under the
    /// matching root. The roots are the theme folder, common documents, local or roaming app data,
    /// the install root (with the theme name) and the mods parent folder. Null input, an unmatched
    /// value or any exception gives null, and the exception is logged.
    /// </summary>
    public static string ExpandVariables(string value, string themePath, string modsParentPath, string themeName)
    {
        string result;
        // Prefixes that resolve against themePath. Some entries repeat, which changes nothing
        // because Any only needs one match.
        string[] array = new string[]
        {
            ResourceStrings.GetString(-489518157), ResourceStrings.GetString(-489518162), ResourceStrings.GetString(-489518178),
            ResourceStrings.GetString(-489518208), ResourceStrings.GetString(-489518475), ResourceStrings.GetString(-489518490),
            ResourceStrings.GetString(-489518485), ResourceStrings.GetString(-489518501), ResourceStrings.GetString(-489518517),
            ResourceStrings.GetString(-489518534), ResourceStrings.GetString(-489451855), ResourceStrings.GetString(-489518550),
            ResourceStrings.GetString(-489459256), ResourceStrings.GetString(-489518566), ResourceStrings.GetString(-489518580),
            ResourceStrings.GetString(-489544202), ResourceStrings.GetString(-489544715), ResourceStrings.GetString(-489545251),
            ResourceStrings.GetString(-489545279), ResourceStrings.GetString(-489551217), ResourceStrings.GetString(-489518550),
            ResourceStrings.GetString(-489451855), ResourceStrings.GetString(-489518534), ResourceStrings.GetString(-489518517),
            ResourceStrings.GetString(-489518342), ResourceStrings.GetString(-489518359)
        };
        try
        {
            if (value == null)
            {
                return null;
            }

            string path = null;
            // The else-if chain is ordered, so a value matching several prefixes takes the first
            // branch. The theme prefixes in array are tested first.
            if (array.Any<string>(value.StartsWith))
            {
                path = FileUtilities2.CombinePaths(themePath, value);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489545485)))
            {
                path = FileUtilities2.CombinePaths(AddonManager.CommonDocumentsPath,
                    ResourceStrings.GetString(-489518394) + value);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489549600)))
            {
                path = FileUtilities2.CombinePaths(AddonManager.GetLocalAppDataPath(), value);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489518405)))
            {
                path = FileUtilities2.CombinePaths(AddonManager.GetAppDataPath(), value);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489545062)))
            {
                path = FileUtilities2.CombinePaths(AddonManager.GetAppDataPath(),
                    ResourceStrings.GetString(-489473949),
                    ResourceStrings.GetString(-489478605) + value);
                // After joining, every occurrence of this branch's own prefix is swapped for the
                // joining string, so the prefix is not left in the path as literal text.
                path = path.Replace(ResourceStrings.GetString(-489545062), ResourceStrings.GetString(-489480422));
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489518424)))
            {
                path = FileUtilities2.CombinePaths(AppContext.Current2.GetInstallRoot(),
                    ResourceStrings.GetString(-489518457) + themeName + value);
                // In the two install-root branches, a branch-specific resource string is removed
                // from the joined path after combining.
                path = path.Replace(ResourceStrings.GetString(-489517727), string.Empty);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489517753)))
            {
                path = FileUtilities2.CombinePaths(AppContext.Current2.GetInstallRoot(),
                    ResourceStrings.GetString(-489518457) + themeName + value);
                path = path.Replace(ResourceStrings.GetString(-489517774), string.Empty);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489544937)))
            {
                path = FileUtilities2.CombinePaths(modsParentPath, value);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489533279)))
            {
                path = FileUtilities2.CombinePaths(modsParentPath, value);
            }
            else if (value.StartsWith(ResourceStrings.GetString(-489533381)))
            {
                path = FileUtilities2.CombinePaths(modsParentPath, value);
            }

            // These clean-ups run on whichever branch produced a path; an unmatched value stays
            // null and skips them.
            if (path != null && path.Contains(ResourceStrings.GetString(-489544374)))
            {
                path = path.Replace(ResourceStrings.GetString(-489544217), ResourceStrings.GetString(-489480422));
            }

            if (path != null && path.Contains(ResourceStrings.GetString(-489544213)))
            {
                path = path.Replace(ResourceStrings.GetString(-489517784), ResourceStrings.GetString(-489518490));
            }

            result = path;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489517795) + ex.Message);
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Parses the file into blocks of key/value pairs and returns valueName from the first block
    /// whose matchKey equals matchValue (ordinal, case-sensitive). That first block follows
    /// Dictionary enumeration order. A missing file or no match gives an empty string, unlike
    /// FindIniValue, which returns null.
    /// </summary>
    public static string FindIniValueByMatch(string filePath, string matchKey, string matchValue,
        string valueName)
    {
        var data = new Dictionary<string, Dictionary<string, string>>();
        string currentBlock = string.Empty;
        if (!File.Exists(filePath))
        {
            return string.Empty;
        }

        foreach (var line in File.ReadLines(filePath))
        {
            // A header line is one that starts and ends with the two header resource strings. Its
            // name is the text between its first and last character. Repeating a header name
            // starts that block empty again, so keys read under the earlier copy are lost.
            if (line.StartsWith(ResourceStrings.GetString(-489425479)) && line.EndsWith(ResourceStrings.GetString(-489517590)))
            {
                currentBlock = line.Substring(1, line.Length - 2);
                data[currentBlock] = new Dictionary<string, string>();
                continue;
            }

            // Lines before any header go into the block named by the empty string. A line with '='
            // at index 0 or no '=' at all is ignored, so comments and blank lines drop out. A key
            // that appears twice in one block keeps its last value.
            var parts = line.IndexOf('=');
            if (parts > 0)
            {
                var key = line.Substring(0, parts)
                    .Trim();
                var value = line.Substring(parts + 1)
                    .Trim();
                if (!data.ContainsKey(currentBlock))
                {
                    data[currentBlock] = new Dictionary<string, string>();
                }

                data[currentBlock][key] = value;
            }
        }

        foreach (var block in data.Values)
        {
            if (block.TryGetValue(matchKey, out var blockValue) && blockValue == matchValue &&
                block.TryGetValue(valueName, out var foundValue))
            {
                return foundValue;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Uses the same block parsing as FindIniValueByMatch, but looks up one section by exact,
    /// case-sensitive name. Returns null when the file, the section or the key is missing. Keys
    /// before the first header are reachable with an empty sectionName.
    /// </summary>
    public static string FindIniValue(string filePath, string sectionName, string keyName)
    {
        var data = new Dictionary<string, Dictionary<string, string>>();
        string currentBlock = string.Empty;
        if (!File.Exists(filePath))
        {
            return null;
        }

        foreach (var line in File.ReadLines(filePath))
        {
            if (line.StartsWith(ResourceStrings.GetString(-489425479)) && line.EndsWith(ResourceStrings.GetString(-489517590)))
            {
                currentBlock = line.Substring(1, line.Length - 2);
                data[currentBlock] = new Dictionary<string, string>();
                continue;
            }

            var parts = line.IndexOf('=');
            if (parts > 0)
            {
                var key = line.Substring(0, parts)
                    .Trim();
                var value = line.Substring(parts + 1)
                    .Trim();
                if (!data.ContainsKey(currentBlock))
                {
                    data[currentBlock] = new Dictionary<string, string>();
                }

                data[currentBlock][key] = value;
            }
        }

        if (data.ContainsKey(sectionName) && data[sectionName].ContainsKey(keyName))
        {
            return data[sectionName][keyName];
        }

        return null;
    }

    /// <summary>
    /// Extracts the whole archive into extractPath and returns extractPath plus the archive name
    /// without extension. Returns an empty string on blank input or on any failure, which is
    /// logged.
    /// </summary>
    public static string ExtractZipToFolder(string zipPath, string extractPath)
    {
        if (string.IsNullOrWhiteSpace(zipPath) || string.IsNullOrWhiteSpace(extractPath))
        {
            Logger.Log(ResourceStrings.GetString(-489517614));
            return string.Empty;
        }

        string folderName = Path.GetFileNameWithoutExtension(zipPath);
        string fullExtractPath = CombinePath(extractPath, folderName);
        try
        {
            // Only the folder named after the archive is cleared first. Other files already
            // present at extractPath still make ExtractToDirectory throw, because that call does
            // not overwrite existing files.
            if (Directory.Exists(fullExtractPath))
            {
                Directory.Delete(fullExtractPath, true);
            }

            ZipFile.ExtractToDirectory(zipPath, extractPath);
            Logger.Log(ResourceStrings.GetString(-489517648) + folderName + ResourceStrings.GetString(-489468353) + extractPath);
            // The returned folder holds the content only when the archive's entries sit under a
            // top-level folder of that name; extraction itself targets extractPath.
            return fullExtractPath;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489517678) + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Sets valueName to newValue in every block where matchKey equals matchValue and valueName
    /// already exists. A key is never added. Returns whether any block changed, and the file is
    /// written only in that case. File.ReadLines throws for a missing file, since nothing here
    /// checks for it first.
    /// </summary>
    public static bool SetIniValueWhenMatch(
        string filePath,
        string matchKey,
        string matchValue,
        string valueName,
        string newValue)
    {
        var data = new Dictionary<string, Dictionary<string, string>>();
        string currentBlock = string.Empty;
        foreach (var line in File.ReadLines(filePath))
        {
            if (line.StartsWith(ResourceStrings.GetString(-489425479)) && line.EndsWith(ResourceStrings.GetString(-489517590)))
            {
                currentBlock = line.Substring(1, line.Length - 2);
                data[currentBlock] = new Dictionary<string, string>();
                continue;
            }

            var separatorIndex = line.IndexOf('=');
            if (separatorIndex > 0)
            {
                var key = line.Substring(0, separatorIndex)
                    .Trim();
                var value = line.Substring(separatorIndex + 1)
                    .Trim();
                if (!data.ContainsKey(currentBlock))
                {
                    data[currentBlock] = new Dictionary<string, string>();
                }

                data[currentBlock][key] = value;
            }
        }

        var modified = false;
        foreach (var block in data.Values)
        {
            if (block.TryGetValue(matchKey, out var blockValue) && blockValue == matchValue &&
                block.ContainsKey(valueName))
            {
                block[valueName] = newValue;
                modified = true;
            }
        }

        // The file is rebuilt from the parsed blocks only. Comments, blank lines and lines without
        // a separator are dropped, spacing around keys and values is trimmed, and each named block
        // gets its header and each block a trailing blank line.
        if (modified)
        {
            using (var writer = new StreamWriter(filePath))
            {
                foreach (var block in data)
                {
                    if (block.Key.Length > 0)
                    {
                        writer.WriteLine(ResourceStrings.GetString(-489425479) + block.Key + ResourceStrings.GetString(-489517590));
                    }
                    foreach (var pair in block.Value)
                    {
                        writer.WriteLine(pair.Key + ResourceStrings.GetString(-489487712) + pair.Value);
                    }

                    writer.WriteLine();
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Updates keyName in sectionName only when both already exist. It then rewrites the whole file
    /// from the parsed blocks, the same way as SetIniValueWhenMatch, so comments and unparsed lines
    /// are lost. The file is rewritten even when newValue equals the stored value. Returns whether
    /// it wrote.
    /// </summary>
    public static bool SetIniValue(string filePath, string keyName, string newValue, string sectionName)
    {
        var data = new Dictionary<string, Dictionary<string, string>>();
        string currentBlock = string.Empty;
        foreach (var line in File.ReadLines(filePath))
        {
            if (line.StartsWith(ResourceStrings.GetString(-489425479)) && line.EndsWith(ResourceStrings.GetString(-489517590)))
            {
                currentBlock = line.Substring(1, line.Length - 2);
                data[currentBlock] = new Dictionary<string, string>();
                continue;
            }

            var separatorIndex = line.IndexOf('=');
            if (separatorIndex > 0)
            {
                var key = line.Substring(0, separatorIndex)
                    .Trim();
                var value = line.Substring(separatorIndex + 1)
                    .Trim();
                if (!data.ContainsKey(currentBlock))
                {
                    data[currentBlock] = new Dictionary<string, string>();
                }

                data[currentBlock][key] = value;
            }
        }

        if (data.TryGetValue(sectionName, out var section) && section.TryGetValue(keyName, out var currentValue) &&
            currentValue != keyName)
        {
            section[keyName] = newValue;
            using (var writer = new StreamWriter(filePath))
            {
                foreach (var block in data)
                {
                    if (block.Key.Length > 0)
                    {
                        writer.WriteLine(ResourceStrings.GetString(-489425479) + block.Key + ResourceStrings.GetString(-489517590));
                    }
                    foreach (var pair in block.Value)
                    {
                        writer.WriteLine(pair.Key + ResourceStrings.GetString(-489487712) + pair.Value);
                    }

                    writer.WriteLine();
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds keyName to sectionName when the key is not already there. It never changes an existing
    /// value. It edits the raw lines, so comments and formatting survive, unlike the
    /// dictionary-based setters. Progress goes to the console, not to Logger.
    /// </summary>
    public static void UpsertIniEntry(string filePath, string sectionName, string keyName,
        string value)
    {
        if (!File.Exists(filePath))
        {
            Console.WriteLine(ResourceStrings.GetString(-489517966));
            return;
        }

        string[] lines = File.ReadAllLines(filePath);
        StringBuilder updatedContent;
        bool sectionFound = false;
        bool attributeFound = false;
        // First pass: sectionFound follows whether the current line is inside the wanted section,
        // with a case-insensitive header match on trimmed lines. It stops as soon as a line in
        // that section starts with keyName plus the joining string. The key test is not trimmed,
        // so an indented key is not found.
        foreach (var line in lines)
        {
            if (line.Trim()
                .Equals(ResourceStrings.GetString(-489425479) + sectionName + ResourceStrings.GetString(-489517590),
                    StringComparison.OrdinalIgnoreCase))
            {
                sectionFound = true;
            }
            else if (line.Trim().StartsWith(ResourceStrings.GetString(-489425479)) &&
                     line.Trim().EndsWith(ResourceStrings.GetString(-489517590)))
            {
                sectionFound = false;
            }

            if (sectionFound && line.StartsWith(keyName + ResourceStrings.GetString(-489487712),
                    StringComparison.OrdinalIgnoreCase))
            {
                attributeFound = true;
                break;
            }
        }

        // attributeFound is only set alongside sectionFound, via the break above, so in effect
        // this branch runs whenever the key was not found.
        if (!attributeFound || !sectionFound)
        {
            updatedContent = new StringBuilder();
            sectionFound = false;
            foreach (var line in lines)
            {
                // Second pass: every original line is copied. The new entry goes right after the
                // first blank line at or after the header. sectionFound is not cleared at later
                // headers, so that blank line may lie below another section's header. If no blank
                // line follows, nothing is inserted.
                updatedContent
                    .AppendLine(line);
                if (line.Trim()
                    .Equals(ResourceStrings.GetString(-489425479) + sectionName + ResourceStrings.GetString(-489517590),
                        StringComparison.OrdinalIgnoreCase))
                {
                    sectionFound = true;
                }

                if (sectionFound && !attributeFound && string.IsNullOrWhiteSpace(line))
                {
                    updatedContent
                        .AppendLine(keyName + ResourceStrings.GetString(-489487712) + value);
                    attributeFound = true;
                }
            }

            // When the header never appeared, a blank line, the header and the entry are appended
            // at the end of the file.
            if (!sectionFound)
            {
                updatedContent
                    .AppendLine();
                updatedContent
                    .AppendLine(ResourceStrings.GetString(-489425479) + sectionName + ResourceStrings.GetString(-489517590));
                updatedContent
                    .AppendLine(keyName + ResourceStrings.GetString(-489487712) + value);
            }

            File.WriteAllText(filePath, updatedContent.ToString());
            Console.WriteLine(ResourceStrings.GetString(-489517976));
        }
        else
        {
            Console.WriteLine(ResourceStrings.GetString(-489518016));
        }
    }

    /// <summary>
    /// Returns the first of FilePath plus each resource suffix that exists on disk, trying the
    /// suffixes in order. Returns null when none exists.
    /// </summary>
    public static string FindExecutable(string FilePath)
    {
        AppContext.Current2.GetPackagesPath();
        string[] suffixes = new string[]
        {
            ResourceStrings.GetString(-489518058), ResourceStrings.GetString(-489446024)
        };
        for (int i = 0; i < suffixes.Length; i++)
        {
            string suffix = suffixes[i];
            if (File.Exists(FilePath + suffix))
            {
                return FilePath + suffix;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns one file picked at random from the files in iniDirPath matching either resource
    /// pattern. A file matching both patterns is listed twice and so is twice as likely. Throws
    /// DirectoryNotFoundException or FileNotFoundException instead of returning null.
    /// </summary>
    public static string PickRandomFile(string iniDirPath)
    {
        if (!Directory.Exists(iniDirPath))
        {
            throw new DirectoryNotFoundException(
                ResourceStrings.GetString(-489518051) + iniDirPath + ResourceStrings.GetString(-489518072));
        }

        string[] files = Directory.GetFiles(iniDirPath, ResourceStrings.GetString(-489517856))
            .Concat(Directory.GetFiles(iniDirPath, ResourceStrings.GetString(-489517868)))
            .ToArray();
        if (files.Length == 0)
        {
            throw new FileNotFoundException(ResourceStrings.GetString(-489517864) + iniDirPath +
                                            ResourceStrings.GetString(-489452236));
        }

        // Next's upper bound is exclusive, so index ranges from 0 to files.Length - 1.
        int index = new Random().Next(0, files.Length);
        return files[index];
    }

    /// <summary>
    /// Returns true only for an existing, readable zip at folderPath/zipPath. A present but invalid
    /// archive is deleted, so the next check sees it as missing and the caller can fetch it again.
    /// </summary>
    public static bool ValidateCachedArchive(string zipPath, string folderPath)
    {
        string archivePath = NormalizePath(folderPath + ResourceStrings.GetString(-489480422) + zipPath);
        if (!File.Exists(archivePath))
        {
            return false;
        }

        if (IsValidZipArchive(archivePath))
        {
            return true;
        }

        File.Delete(archivePath);
        return false;
    }
}
