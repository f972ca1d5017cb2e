internal sealed partial class FileUtilities
{
    /// <summary>
    /// Binds to the Win32 CreateSymbolicLink function in kernel32.dll. CharSet.Unicode passes both
    /// paths as UTF-16 strings, and SetLastError lets a caller read the Win32 error code with
    /// Marshal.GetLastWin32Error right after a false return. The first argument is the link to
    /// create and the second the existing target.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLink", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
    public static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, FileUtilities.SymbolicLinkFlags dwFlags);


    /// <summary>
    /// Replaces every occurrence of one string table entry with the entry that every path builder
    /// in this class inserts between parts. string.Replace makes one left-to-right pass and does
    /// not rescan its own output, so text that forms a new match only after replacement stays in
    /// the result. A null path throws from Contains.
    /// </summary>
    public static string NormalizePath(string path)
    {
        // The Contains test only saves the Replace call; the returned text would be the same
        // without it.
        if (path.Contains(StringTable.GetString(-489472149)))
        {
            path = path.Replace(StringTable.GetString(-489472149), StringTable.GetString(-489480422));
        }
        return path;
    }

    /// <summary>
    /// Lowercases with the invariant culture so the result does not depend on the thread's culture,
    /// then applies two replacements and finally NormalizePath. The order matters because each step
    /// works on the previous step's output. A null name throws from ToLowerInvariant.
    /// </summary>
    public static string NormalizeFileName(string name)
    {
        // Lowercase the entire path

        name = name.ToLowerInvariant();
        // Replace is ordinal and case-sensitive, and name is already lowercase here, so a search
        // string containing uppercase letters could never match.
        if (name.Contains(StringTable.GetString(-489523984)))
        {
            name = name.Replace(StringTable.GetString(-489523984), StringTable.GetString(-489523987));
        }

        if (name.Contains(StringTable.GetString(-489524004)))
        {
            name = name.Replace(StringTable.GetString(-489524004), StringTable.GetString(-489529247));
        }

        name = NormalizePath(name);
        return name;
    }

    /// <summary>
    /// Rewrites a text file so that every line beginning with prefix becomes prefix, a fixed string
    /// table entry and value. The file is copied to a backup path and deleted. The backup is then
    /// read line by line into a new file at the original path, and it is removed only after both
    /// streams close without error. Returns true when at least one line matched; a missing file is
    /// logged and nothing is touched.
    /// </summary>
    public static bool SetLineValueByPrefix(string folder, string prefix, string value, string fileName)
    {
        // Find a line in an INI file that starts with the specified text and replace the line with the value specified.

        bool found = false;
        // Built by concatenation, so a null folder or fileName adds nothing instead of throwing.
        string filePath = NormalizePath(folder + StringTable.GetString(-489480422) + fileName);
        if (System.IO.File.Exists(filePath))
        {
            // The backup path joins folder and fileName with a different string table entry than
            // filePath does.
            string backupPath = NormalizePath(folder + StringTable.GetString(-489524045) + fileName);
            // File.Copy without the overwrite flag throws IOException when the destination exists,
            // so a backup left from an earlier failed run is removed first.
            DeleteFileIfExists(backupPath);
            System.IO.File.Copy(filePath, backupPath);
            // Deleting the original lets the AppendText call below start from a new empty file; if
            // the original stayed, the rewritten lines would land after its old content.
            System.IO.File.Delete(filePath);
            try
            {
                // The backup is the read side and the original path is the write side. Nested
                // using blocks dispose in reverse order, so the writer is flushed and closed
                // before the reader.
                using (System.IO.FileStream stream = System.IO.File.OpenRead(backupPath))
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                using (System.IO.StreamWriter writer = System.IO.File.AppendText(filePath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // StartsWith(string) is a culture-sensitive, case-sensitive comparison.
                        // Every matching line is rewritten, not just the first: with prefix
                        // "Level", both "Level 3" and "LevelMax 9" are replaced, because any line
                        // starting with those letters counts.
                        if (line.StartsWith(prefix))
                        {
                            line = prefix + StringTable.GetString(-489487712) + value;
                            found = true;
                        }
                        // Every line is written back, changed or not. ReadLine drops line
                        // terminators and WriteLine adds Environment.NewLine, so the new file uses
                        // the platform newline throughout and ends with one.
                        writer.WriteLine(line);
                    }
                }
                // Reached only after both streams have closed; if reading or writing throws, the
                // backup stays on disk beside the partly written file.
                System.IO.File.Delete(backupPath);
            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed. found may already be true if the failure
                // came after a matching line.
                FileLogger.Log($"{StringTable.GetString(-489524040)}{fileName}{StringTable.GetString(-489480075)}{folder}{StringTable.GetString(-489524095)}{prefix}{StringTable.GetString(-489523333)}{ex.Message}");
            }
        }
        else
        {
            FileLogger.Log($"{StringTable.GetString(-489523377)}{fileName}{StringTable.GetString(-489480075)}{folder}{StringTable.GetString(-489523419)}");
        }
        // False both for a missing file and for a file with no matching line, so the result alone
        // cannot tell the two apart.
        return found;
    }
    /// <summary>
    /// Follows the same backup, delete and rewrite sequence as SetLineValueByPrefix. Here a line
    /// matches when it contains searchText anywhere, and the whole line is replaced by newLine
    /// exactly as given.
    /// </summary>
    public static bool ReplaceLineContaining(string folder, string searchText, string newLine, string fileName)
    {
        // Find a line in an INI file that contains the specified text and replace the line with the value specified.

        bool found = false;
        string filePath = NormalizePath(folder + StringTable.GetString(-489480422) + fileName);
        if (System.IO.File.Exists(filePath))
        {
            string backupPath = NormalizePath(folder + StringTable.GetString(-489524045) + fileName);
            DeleteFileIfExists(backupPath);
            System.IO.File.Copy(filePath, backupPath);
            System.IO.File.Delete(filePath);
            try
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(backupPath))
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                using (System.IO.StreamWriter writer = System.IO.File.AppendText(filePath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Contains(string) is an ordinal, case-sensitive search, and every hit
                        // gets the same newLine. For example, searchText "port" replaces both
                        // "port=1" and "export=2".
                        if (line.Contains(searchText))
                        {
                            line = newLine;
                            found = true;
                        }
                        writer.WriteLine(line);
                    }
                }
                System.IO.File.Delete(backupPath);
            }
            catch (System.Exception ex)
            {
                FileLogger.Log($"{StringTable.GetString(-489524040)}{fileName}{StringTable.GetString(-489480075)}{folder}{StringTable.GetString(-489524095)}{searchText}{StringTable.GetString(-489523333)}{ex.Message}");
            }
        }
        else
        {
            FileLogger.Log($"{StringTable.GetString(-489523377)}{fileName}{StringTable.GetString(-489480075)}{folder}{StringTable.GetString(-489523419)}");
        }
        return found;
    }

    /// <summary>
    /// Joins the parts by plain concatenation with the separator entry and runs NormalizePath once
    /// on the result. Unlike Path.Combine, a rooted later part does not discard earlier ones. A
    /// null part becomes empty, so CombinePath(null, "a") is the separator followed by "a".
    /// </summary>
    public static string CombinePath(string path1, string path2)
    {
        return NormalizePath(path1 + StringTable.GetString(-489480422) + path2);
    }

    /// <summary>
    /// The three- to six-part overloads follow the same rule: one separator between each pair of
    /// neighbouring parts, so n parts get n - 1 separators.
    /// </summary>
    public static string CombinePath(string path1, string path2, string path3)
    {
        return NormalizePath(path1 + StringTable.GetString(-489480422) + path2 + StringTable.GetString(-489480422) + path3);
    }

    public static string CombinePath(string path1, string path2, string path3, string path4)
    {
        return NormalizePath(path1 + StringTable.GetString(-489480422) + path2 + StringTable.GetString(-489480422) + path3 + StringTable.GetString(-489480422) + path4);
    }

    public static string CombinePath(string path1, string path2, string path3, string path4, string path5)
    {
        return NormalizePath(path1 + StringTable.GetString(-489480422) + path2 + StringTable.GetString(-489480422) + path3 + StringTable.GetString(-489480422) + path4 + StringTable.GetString(-489480422) + path5);
    }

    public static string CombinePath(string path1, string path2, string path3, string path4, string path5, string path6)
    {
        return NormalizePath(path1 + StringTable.GetString(-489480422) + path2 + StringTable.GetString(-489480422) + path3 + StringTable.GetString(-489480422) + path4 + StringTable.GetString(-489480422) + path5 + StringTable.GetString(-489480422) + path6);
    }

    /// <summary>
    /// Performs the same rewrite as SetLineValueByPrefix with two differences. The backup path here
    /// is not passed through NormalizePath, and a failure also writes the full exception text
    /// through FileLogger.LogMessage.
    /// </summary>
    public static bool SetLineValueByPrefixLogged(string folder, string prefix, string value, string fileName)
    {
        bool found = false;
        string filePath = folder + StringTable.GetString(-489480422) + fileName;
        filePath = NormalizePath(filePath);
        if (System.IO.File.Exists(filePath))
        {
            string backupPath = folder + StringTable.GetString(-489524045) + fileName;
            // This delete sits outside any try block. A failure here reaches the caller, whereas
            // the other variant's DeleteFileIfExists would only log it.
            if (System.IO.File.Exists(backupPath))
            {
                System.IO.File.Delete(backupPath);
            }
            System.IO.File.Copy(filePath, backupPath);
            System.IO.File.Delete(filePath);
            try
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(backupPath))
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                using (System.IO.StreamWriter writer = System.IO.File.AppendText(filePath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith(prefix))
                        {
                            line = prefix + StringTable.GetString(-489487712) + value;
                            found = true;
                        }
                        writer.WriteLine(line);
                    }
                }
                System.IO.File.Delete(backupPath);
            }
            catch (System.Exception ex)
            {
                FileLogger.Log($"{StringTable.GetString(-489524040)}{fileName}{StringTable.GetString(-489480075)}{folder}{StringTable.GetString(-489524095)}{prefix}{StringTable.GetString(-489523333)}{ex.Message}");
                // ex.ToString() includes the exception type, message, inner exceptions and stack
                // trace. The flag is read from AppContext.AppContext.GetStoreLayoutEnabled() at
                // the moment of failure.
                FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }
        else
        {
            FileLogger.Log($"{StringTable.GetString(-489523377)}{fileName}{StringTable.GetString(-489480075)}{folder}{StringTable.GetString(-489523419)}");
        }
        return found;
    }

    /// <summary>
    /// Appends text plus a newline to folder joined with fileName, creating the file when it is
    /// absent. Each call opens and closes the file, so repeated calls add one line each.
    /// </summary>
    public static void AppendTextToFile(string text, string folder, string fileName)
    {
        // Combine the folder and the file name into a new path

        string filePath = NormalizePath(folder + StringTable.GetString(-489480422) + fileName);
        System.IO.StreamWriter writer;

        // Create the file

        EnsureFileExists(filePath);
        // File.AppendText also creates a missing file. Any failure here is not caught and reaches
        // the caller, while EnsureFileExists only logs its own failures.
        writer = System.IO.File.AppendText(filePath);

        using (writer)
        {
            writer.WriteLine(text);
            // Close and the Dispose at the end of the using both run; StreamWriter accepts the
            // second call and does nothing.
            writer.Close();
        }
    }
    /// <summary>
    /// Creates an empty file at path when none exists. File.Create returns an open FileStream, and
    /// disposing it at once releases the handle so later opens do not meet a sharing violation.
    /// Errors such as a missing directory are logged, not thrown, so callers cannot assume the file
    /// exists afterwards.
    /// </summary>
    public static void EnsureFileExists(string path)
    {
        try
        {
            if (!System.IO.File.Exists(path))
            {
                System.IO.File.Create(path).Dispose();
            }
        }
        catch (System.Exception ex)
        {
            string message = StringTable.GetString(-489523452) + path + StringTable.GetString(-489523246) + ex.Message;
            FileLogger.Log(message);
        }
    }

    /// <summary>
    /// Deletes path if present. A failure, for example on a read-only or locked file, is logged and
    /// swallowed, so the caller carries on and must not assume the file is gone.
    /// </summary>
    public static void DeleteFileIfExists(string path)
    {
        try
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
        catch (System.Exception ex)
        {
            string message = StringTable.GetString(-489523259) + path + StringTable.GetString(-489523246) + ex.Message;
            FileLogger.Log(message);
        }
    }
    /// <summary>
    /// Returns the trimmed text after the first '=' on the first line that contains the adjusted
    /// key and does not start with a given string table entry. Sections are ignored, so the first
    /// match anywhere in the file wins. Returns null for a missing file or when no line matches.
    /// </summary>
    public static string ReadIniValue(string key, string filePath)
    {
        string value = null;
        // The searched text is key plus a string table entry, with a further replacement applied
        // to it. Because the test uses Contains, that text may appear anywhere in a line, not only
        // at its start.
        key += StringTable.GetString(-489487712);
        if (key.Contains(StringTable.GetString(-489479648)))
        {
            key = key.Replace(StringTable.GetString(-489479648), StringTable.GetString(-489487712));
        }

        if (System.IO.File.Exists(filePath))
        {
            System.IO.StreamReader reader = new System.IO.StreamReader(filePath);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Contains is ordinal and case-sensitive, while StartsWith(string) uses the
                // current culture.
                if (line.Contains(key) && !line.StartsWith(StringTable.GetString(-489479639)))
                {
                    value = line;
                    // Splitting with a count of 2 keeps everything after the first '=' together.
                    // "a = b = c" gives "a " and " b = c", and Trim returns "b = c".
                    value = value.Split(new char[] {
                        '='
                    }, 2) [1].Trim(); // Split the string on the first occurrence of '=' and trim spaces
                    // Later lines with the same key are never read, so the first occurrence wins.
                    break; // Stop reading the file once the key is found
                }
            }

            reader.Close();
            return value;
        }
        else
        {
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
            value = null;
#pragma warning restore CS8625 // Cannot convert null literal to non-nullable reference type.
            return value;
        }
    }

    /// <summary>
    /// Removes every occurrence of a string table entry from text, but only when text holds at
    /// least one U+0000 character; otherwise text comes back unchanged. A null text throws from
    /// Contains.
    /// </summary>
    public static string RemoveNullChars(string text)
    {
        // Remove null characters from the string

        if (text.Contains('\0'))
        {
            text = text.Replace(StringTable.GetString(-489525635), string.Empty);
        }
        return text;
    }

    /// <summary>
    /// When text ends with suffix, cuts it at the last index where suffix occurs, which for a true
    /// suffix is its final position. For example, "abcbc" with "bc" gives LastIndexOf 3, and
    /// Remove(3) yields "abc", so only one copy is removed. EndsWith(string) and
    /// LastIndexOf(string) both compare with the current culture.
    /// </summary>
    public static string TrimFromLastOccurrence(string text, string suffix)
    {
        // If the text ends with the suffix, cut it off at the suffix's last occurrence

        if (text.EndsWith(suffix))
        {
            return text.Remove(text.LastIndexOf(suffix));
        }
        return text;
    }
    /// <summary>
    /// Goes through 12 fixed name pairs. For each, it deletes the second-named file under
    /// targetFolder when the first-named file exists under sourceFolder, then logs the first name.
    /// Source files are never touched, and a pair is skipped when either file is missing.
    /// </summary>
    public static void DeleteMatchedFilePairs(string sourceFolder, string targetFolder)
    {
        // Define the list of paths

        System.Collections.Generic.List<System.Tuple<string, string>> source = new System.Collections.Generic.List<System.Tuple<string, string>>
        {
            System.Tuple.Create (StringTable.GetString(-489523309), StringTable.GetString(-489523325)), System.Tuple.Create (StringTable.GetString(-489462570), StringTable.GetString(-489523614)), System.Tuple.Create (StringTable.GetString(-489548944), StringTable.GetString(-489523634)), System.Tuple.Create (StringTable.GetString(-489548980), StringTable.GetString(-489523689)), System.Tuple.Create (StringTable.GetString(-489549634), StringTable.GetString(-489523470)), System.Tuple.Create (StringTable.GetString(-489548952), StringTable.GetString(-489523496)), System.Tuple.Create (StringTable.GetString(-489549656), StringTable.GetString(-489523543)), System.Tuple.Create (StringTable.GetString(-489549605), StringTable.GetString(-489518745)), System.Tuple.Create (StringTable.GetString(-489518771), StringTable.GetString(-489518816)), System.Tuple.Create (StringTable.GetString(-489518602), StringTable.GetString(-489518609)), System.Tuple.Create (StringTable.GetString(-489549682), StringTable.GetString(-489518665)), System.Tuple.Create (StringTable.GetString(-489518680), StringTable.GetString(-489518714))
        };

        // No try block surrounds the loop, so a failing delete throws out and the remaining pairs
        // are not processed.
        foreach (var item in source)
        {
            string sourcePath = NormalizePath(sourceFolder + StringTable.GetString(-489480422) + item.Item1);
            string targetPath = NormalizePath(targetFolder + StringTable.GetString(-489480422) + item.Item2);

            // Check if both files exist
            if (System.IO.File.Exists(sourcePath))
            {
                if (System.IO.File.Exists(targetPath))
                {
                    System.IO.File.Delete(targetPath);
                    // Logged only after the delete returned, and with the source-side name rather
                    // than the deleted target's name.
                    FileLogger.Log(item.Item1 + StringTable.GetString(-489519020));
                }
            }
        }
    }

    /// <summary>
    /// Returns fileName unchanged if no file by that name exists in folder. Otherwise it appends a
    /// string table entry and a counter, trying 1, 2, 3 and so on until a free name is found. The
    /// suffix goes after the whole name, extension included, and only the name is returned, not the
    /// full path.
    /// </summary>
    public static string GetUniqueFileName(string folder, string fileName)
    {
        // Declare variables
        int counter = 0;
        // Only files are checked. File.Exists returns false for a directory, so a directory with
        // the candidate name does not force a new suffix.
        string baseName = fileName;

        // Check if the file exists

        while (System.IO.File.Exists(CombinePath(folder, fileName)))
        {
            counter++;
            // Built from baseName each time, so suffixes do not pile up. If the base name and the
            // name with counter 1 both exist, the next try uses counter 2 on the base name, not a
            // second suffix after the first.
            fileName = $"{baseName}{StringTable.GetString(-489473335)}{counter}";
        }

        return fileName;
    }

    /// <summary>
    /// Creates or updates a Windows shortcut through the Windows Script Host COM objects.
    /// IWshShell3.CreateShortcut loads an existing shortcut file or prepares a new in-memory one,
    /// and nothing reaches disk until Save. Both branches make the same call; only a new shortcut
    /// is logged. Failures are logged, not thrown.
    /// </summary>
    public static void CreateShortcut2(string name, string iconPath, string targetPath, string description, string folder)
    {
        // Declare variables

        IWshRuntimeLibrary.IWshShortcut shortcut = default;

        // Create an instance of the shell class

        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
        // The file name is name plus a string table entry used as its extension, joined to folder
        // with CombinePath.
        string shortcutPath = CombinePath(folder, name + StringTable.GetString(-489535614));
        try
        {
            if (System.IO.File.Exists(shortcutPath))
            {
                IWshRuntimeLibrary.IWshShortcut existing = (IWshRuntimeLibrary.IWshShortcut) ((IWshRuntimeLibrary.IWshShell3) shell).CreateShortcut(shortcutPath);
                shortcut = existing;
            }
            else
            {
                shortcut = (IWshRuntimeLibrary.IWshShortcut) ((IWshRuntimeLibrary.IWshShell3) shell).CreateShortcut(shortcutPath);
                FileLogger.Log($"{StringTable.GetString(-489519065)}{name}{StringTable.GetString(-489519081)}{shortcutPath}");
            }
            // Target and description are always overwritten, even on an existing shortcut.
            shortcut.TargetPath = targetPath;
            // An iconPath equal to the string table marker is swapped for a fixed icon location. A
            // null iconPath leaves IconLocation as it was, which keeps an existing shortcut's
            // icon.
            if (iconPath == StringTable.GetString(-489536625))
            {
                shortcut.IconLocation = StringTable.GetString(-489519102);
            }
            else if (iconPath != null)
            {
                shortcut.IconLocation = iconPath;
            }
            shortcut.Description = description;
            // Save writes the file; a missing folder or lack of write access throws here and ends
            // in the catch.
            shortcut.Save();
        }
        catch (System.Exception ex)
        {
            FileLogger.Log($"{StringTable.GetString(-489518870)}{name}{StringTable.GetString(-489480075)}{shortcutPath}{StringTable.GetString(-489518899)}{ex.Message}");
        }
    }

    /// <summary>
    /// Places a shortcut named shortcutName under the all-users Start Menu. The path is built from
    /// the CommonStartMenu special folder, two fixed string table segments and folderName. The
    /// folder is created when missing, and the shortcut gets an empty description and is always
    /// overwritten.
    /// </summary>
    public static void CreateStartMenuShortcut(string targetPath, string folderName, string iconPath, string shortcutName)
    {
        // Declare variables
        string menuFolder = default;
        string shortcutPath = default;

        // Wrap the code in a try statement and catch any exceptions

        try
        {
            // Create the path to the start menu directory

            string folderPath = CombinePath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu), StringTable.GetString(-489518940), StringTable.GetString(-489518953), folderName);  // CSIDL_COMMON_STARTMENU
            menuFolder = folderPath;

            // Check if the start menu directory exists

            if (!System.IO.Directory.Exists(menuFolder))
            {
                // CreateDirectory also creates every missing parent. Writing under the all-users
                // Start Menu usually needs administrator rights; without them this call or Save
                // throws, and the catch only logs.
                System.IO.Directory.CreateDirectory(menuFolder);
            }

            // Create the shortcut path

            if (iconPath == StringTable.GetString(-489536625)) // value for no icon
            {
                // Only the marker value is replaced here. Any other value, null included, is
                // assigned to IconLocation below unchanged.
                iconPath = StringTable.GetString(-489519102);
            }
            string linkPath = CombinePath(menuFolder, shortcutName + StringTable.GetString(-489535614));
            shortcutPath = linkPath; // shortcut path

            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut) ((IWshRuntimeLibrary.IWshShell3) shell).CreateShortcut(shortcutPath); // create the shortcut

            shortcut.Description = string.Empty;
            shortcut.IconLocation = iconPath;
            shortcut.TargetPath = targetPath;
            shortcut.Save();

            FileLogger.Log($"{StringTable.GetString(-489519065)}{shortcutName}{StringTable.GetString(-489518964)}{shortcutPath}");
        }

        // Catch any exceptions

        catch (System.Exception ex)
        {
            FileLogger.Log($"{StringTable.GetString(-489518213)}{ex.Message}");
            // Ends the method early, which it would do here anyway.
            return;
        }
    }

    /// <summary>
    /// Starts fileName with the given arguments and working directory, with no window and without
    /// the shell, but only if a file exists at that path; otherwise it only logs. With
    /// UseShellExecute false, FileName must be an executable, not a document opened by its file
    /// association. A bare name is checked against the current directory only. The child's output
    /// is not redirected.
    /// </summary>
    public static void RunExecutable(string fileName, string arguments, string workingDirectory)
    {
        // Wrap the process in a try statement and catch any exceptions

        try
        {
            // Check if the file exists

            if (System.IO.File.Exists(fileName))
            {
                // Create the process that holds the Process class information

                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    // Specify the properties of the process that you plan on launching

                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        // Process filename

                        FileName = fileName,

                        // Set the working directory

                        WorkingDirectory = workingDirectory,

                        // Set the arguments to pass to the console application

                        Arguments = arguments,

                        // Explicitly define that we do not use shell application to start the process

                        UseShellExecute = false,

                        // Do not display the user interface of the application that we're starting

                        CreateNoWindow = true
                    };

                    // Assign properties of the process

                    process.StartInfo = startInfo;

                    // Launch the Windows application in the Process class instance

                    process.Start();

                    // Write to the log that the application has been executed


                    FileLogger.Log($"{StringTable.GetString(-489518258)}{fileName}{StringTable.GetString(-489518287)}{arguments}");

                    // Wait for the process to exit if the filename matches

                    if (fileName.Contains(StringTable.GetString(-489518292)))
                    {
                        // Waits only when fileName contains a given string table entry, and with
                        // no timeout, so the call blocks until that process exits. For other files
                        // the method returns right after the start. Disposing the Process object
                        // releases its handle but leaves the child running.
                        process.WaitForExit();
                    }
                }
            }

            // Log if file does not exist

            else
            {
                FileLogger.Log($"{StringTable.GetString(-489518309)}{fileName}");
            }
        }

        // Catch any exceptions

        catch (System.Exception ex)
        {
            // Start throws, for example a Win32Exception, when the file cannot be launched. Such
            // failures log the command line and the message, and the caller sees no exception.
            FileLogger.Log($"{StringTable.GetString(-489518088)}{fileName}{StringTable.GetString(-489518287)}{arguments}");
            FileLogger.Log($"{StringTable.GetString(-489518139)}{ex.Message}");
        }
    }
    /// <summary>
    /// Returns true when path opens as a ZIP archive and its entry list can be read. Reading
    /// Entries forces the central directory to be parsed, so a truncated or non-ZIP file throws and
    /// yields false. Entry data is not decompressed, so damaged contents behind a well-formed
    /// directory still pass. Any exception, including a missing file or a null path, yields false.
    /// </summary>
    public static bool IsValidZipArchive(string path)
    {
        try
        {
            using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(path))
            {
                _ = archive.Entries;
                // The using block disposes the archive before returning, so the file is not left
                // open for a later delete or extract.
                return true;
            }
        }
        catch (System.Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// Walks a directory tree depth-first and sets each directory's and file's attributes to
    /// Normal. It skips any directory or file whose full path contains a given string table entry,
    /// and a skipped directory's subtree is not visited. Normal clears every other attribute,
    /// hidden and system included, not only read-only.
    /// </summary>
    public static void ClearReadOnlyRecursive(System.IO.DirectoryInfo directory)
    {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'System.IO.FileAttributes' is unsupported on: 'ios', 'maccatalyst', 'tvos'
        // Contains is ordinal and case-sensitive, so whether a path is skipped depends on its
        // exact casing.
        if (directory.Exists && !directory.FullName.Contains(StringTable.GetString(-489478921)))
        {
            // Set attributes on the current directory
            try
            {
                directory.Attributes = System.IO.FileAttributes.Normal;

                // Get the files in the directory and clear their read-only flag
                System.IO.FileInfo[] files = directory.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    System.IO.FileInfo file = files [i];
                    if (!file.FullName.Contains(StringTable.GetString(-489478921)))
                    {
                        file.Attributes = System.IO.FileAttributes.Normal;
                    }
                }
            }
            catch
            {
                // Errors in this block are ignored so that the subdirectory walk below still runs.
                // One file whose attributes cannot be set still stops the remaining files of this
                // directory.
                ; // Ignore all errors
            }

            // Go through each subdirectory and clear the read-only flag from each
            try
            {
                // If GetDirectories throws, no subdirectory of this directory is visited.
                // Recursion depth equals the depth of the tree.
                System.IO.DirectoryInfo[] subDirectories = directory.GetDirectories();
                for (int i = 0; i < subDirectories.Length; i++)
                {
                    System.IO.DirectoryInfo subDirectory = subDirectories [i];
                    if (subDirectory.Exists)
                    {
                        ClearReadOnlyRecursive(subDirectory);
                    }
                }
            }
            catch {
                ; // Ignore all errors.
            }
        }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'System.IO.FileAttributes' is unsupported on: 'ios', 'maccatalyst', 'tvos'
    }
    /// <summary>
    /// Removes at most one leading marker. The four string table prefixes are tested in order and
    /// the first match wins. Each match drops a fixed 2, 1, 2 or 1 characters, not the matched
    /// entry's length. A path matching none comes back unchanged.
    /// </summary>
    public static string StripPathPrefix(string path)
    {
        // Do any replacements needed

        if (path.StartsWith(StringTable.GetString(-489472149)))
        {
            return path.Substring(2);
        }
        // Runs only when the first test failed, so a path starting with both entries loses the
        // first branch's two characters.
        if (path.StartsWith(StringTable.GetString(-489480422)))
        {
            return path.Substring(1);
        }
        if (path.StartsWith(StringTable.GetString(-489479639)))
        {
            return path.Substring(2);
        }
        if (path.StartsWith(StringTable.GetString(-489463331)))
        {
            return path.Substring(1);
        }
        return path;
    }

    /// <summary>
    /// Maps a path variable to a full path by its leading text. The first branch whose prefix
    /// matches chooses the root: baseFolder, installFolder, productFolder with the registry install
    /// path, or folders from AddonManager.ProductManager. That root is combined with variable
    /// through FileUtil, and string replacements adjust the result. Returns null for a null
    /// variable, when no prefix matches, or when any step throws, which is logged.
    /// </summary>
    public static string ResolveVariable(string variable, string baseFolder, string installFolder, string productFolder)
    {

        string result;
        // The array has 26 entries, and some values appear twice; duplicates do not change the
        // outcome of Any, which stops at its first match.
        string[] prefixes = new string[] { StringTable.GetString(-489518157), StringTable.GetString(-489518162), StringTable.GetString(-489518178), StringTable.GetString(-489518208), StringTable.GetString(-489518475), StringTable.GetString(-489518490), StringTable.GetString(-489518485), StringTable.GetString(-489518501), StringTable.GetString(-489518517), StringTable.GetString(-489518534), StringTable.GetString(-489451855), StringTable.GetString(-489518550), StringTable.GetString(-489459256), StringTable.GetString(-489518566), StringTable.GetString(-489518580), StringTable.GetString(-489544202), StringTable.GetString(-489544715), StringTable.GetString(-489545251), StringTable.GetString(-489545279), StringTable.GetString(-489551217), StringTable.GetString(-489518550), StringTable.GetString(-489451855), StringTable.GetString(-489518534), StringTable.GetString(-489518517), StringTable.GetString(-489518342), StringTable.GetString(-489518359) };
        try
        {
            if (variable == null)
            {
                return null;
            }
            string resolved = null;
            // The method group binds to string.StartsWith(string), a culture-sensitive comparison,
            // and the prefixes are tried in array order.
            if (System.Linq.Enumerable.Any(prefixes, new System.Func<string, bool>(variable.StartsWith)))
            {
                // Variable is appended as given, its prefix included.
                resolved = FileUtil.CombinePaths(baseFolder, variable);
            }
            else if (variable.StartsWith(StringTable.GetString(-489545485)))
            {

                // Only this branch puts a string table entry in front of variable before
                // combining.
                resolved = FileUtil.CombinePaths(AddonManager.ProductManager.CommonDocumentsFolder, StringTable.GetString(-489518394) + variable);
            }
            else if (variable.StartsWith(StringTable.GetString(-489549600)))
            {
                resolved = FileUtil.CombinePaths(AddonManager.ProductManager.GetLocalAppDataFolder(), variable);

            }
            else if (variable.StartsWith(StringTable.GetString(-489518405)))
            {
                resolved = FileUtil.CombinePaths(AddonManager.ProductManager.GetAppDataFolder(), variable);

            }
            else if (variable.StartsWith(StringTable.GetString(-489545062)))
            {
                // Two string table entries sit between the app-data folder and variable.
                // Afterwards every occurrence of the matched prefix in the whole result is
                // replaced with the separator entry, not only the leading one.
                resolved = FileUtil.CombineThreePaths(AddonManager.ProductManager.GetAppDataFolder(), StringTable.GetString(-489473949), StringTable.GetString(-489478605) + variable);

                resolved = resolved.Replace(StringTable.GetString(-489545062), StringTable.GetString(-489480422));
            }
            else if (variable.StartsWith(StringTable.GetString(-489518424)))
            {
                // The second argument concatenates a string table entry, productFolder and
                // variable into one string. A given entry is then removed wherever it occurs in
                // the whole result.
                resolved = FileUtil.CombinePaths(AppContext.AppContext.GetRegistryInstallPath(), StringTable.GetString(-489518457) + productFolder + variable);

                resolved = resolved.Replace(StringTable.GetString(-489517727), string.Empty);
            }
            else if (variable.StartsWith(StringTable.GetString(-489517753)))
            {
                // Same shape as the branch above, with a different entry removed.
                resolved = FileUtil.CombinePaths(AppContext.AppContext.GetRegistryInstallPath(), StringTable.GetString(-489518457) + productFolder + variable);
                resolved = resolved.Replace(StringTable.GetString(-489517774), string.Empty);
            }
            else if (variable.StartsWith(StringTable.GetString(-489544937)))
            {
                // These three branches behave alike; each resolves variable against installFolder.
                resolved = FileUtil.CombinePaths(installFolder, variable);
            }
            else if (variable.StartsWith(StringTable.GetString(-489533279)))
            {
                resolved = FileUtil.CombinePaths(installFolder, variable);
            }
            else if (variable.StartsWith(StringTable.GetString(-489533381)))
            {
                resolved = FileUtil.CombinePaths(installFolder, variable);
            }
            // resolved stays null when no branch matched, and calling Replace on it would throw,
            // hence the null checks.
            if (resolved != null && resolved.Contains(StringTable.GetString(-489544374)))
            {
                resolved = resolved.Replace(StringTable.GetString(-489544217), StringTable.GetString(-489480422));
            }
            if (resolved != null && resolved.Contains(StringTable.GetString(-489544213)))
            {
                resolved = resolved.Replace(StringTable.GetString(-489517784), StringTable.GetString(-489518490));
            }
            result = resolved;
        }
        catch (System.Exception ex)
        {
            // Any exception, including one from the folder getters, is logged with its message
            // only and becomes a null result.
            FileLogger.Log(StringTable.GetString(-489517795) + ex.Message);
            result = null;
        }

        return result;
    }
    /// <summary>
    /// Searches all sections of an .ini file for one in which a key holds the given value and returns another key's value from that section.
    /// </summary>
    /// <param name="filePath">The path to the .ini file.</param>
    /// <param name="matchKey">The key that identifies the section.</param>
    /// <param name="matchValue">The value the identifying key must hold.</param>
    /// <param name="key">The key whose value is to be retrieved.</param>
    /// <returns>The retrieved value or an empty string if it is not found.</returns>
    public static string FindIniValueInAnySection(string filePath, string matchKey, string matchValue, string key)
    {
        // Parses the whole file into section, key and value. A key=value line before the first
        // header is kept under the empty section name. A repeated header starts that section over and drops its earlier keys, and a
        // repeated key keeps the last value. Headers match only with no surrounding spaces, and
        // names compare case-sensitively.
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> sections = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
#pragma warning disable CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.
        string currentSection = string.Empty;
#pragma warning restore CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.

        // A missing file yields an empty string, whereas ReadIniValueFromSection returns null in
        // the same case.
        if (!System.IO.File.Exists(filePath))
        {
            return string.Empty;
        }

        foreach (string line in System.IO.File.ReadLines(filePath))
        {
            if (line.StartsWith(StringTable.GetString(-489425479)) && line.EndsWith(StringTable.GetString(-489517590)))
            {
                // Substring(1, Length - 2) drops one character at each end, so the section name is
                // everything in between, inner spaces kept.
                currentSection = line.Substring(1, line.Length - 2);
                sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
            }
            else
            {
                int separatorIndex = line.IndexOf('=');
                // A line with no '=' or with '=' as its first character is ignored, so blank lines
                // drop out. Any other line containing '=' is stored: "#x=1" becomes key "#x" with
                // value "1".
                if (separatorIndex > 0)
                {
                    string entryKey = line.Substring(0, separatorIndex).Trim();
                    string entryValue = line.Substring(separatorIndex + 1).Trim();
                    // Keys seen before any header go into a section created on demand under the
                    // current name, which is the empty string until a header appears.
                    if (!sections.ContainsKey(currentSection))
                    {
                        sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
                    }
                    sections[currentSection][entryKey] = entryValue;
                }
            }
        }

        // The first qualifying section in the dictionary's enumeration order wins. Dictionary does
        // not document that order, so when several sections qualify, do not rely on getting the
        // earliest one in the file.
        foreach (System.Collections.Generic.Dictionary<string, string> section in sections.Values)
        {
            string foundValue;
            string result;
            // The key lookups and the value comparison are ordinal and case-sensitive. Stored
            // values are already trimmed, so matchValue must be given without surrounding spaces.
            if (section.TryGetValue(matchKey, out foundValue) && foundValue == matchValue && section.TryGetValue(key, out result))
            {
                return result;
            }
        }

        // Also empty when a matching section lacks key, so an existing key with an empty value
        // looks the same as a miss.
        return string.Empty;
    }
    /// <summary>
    /// Parses the same way as FindIniValueInAnySection. Returns null when the file, section or key
    /// is missing.
    /// </summary>
    public static string ReadIniValueFromSection(string filePath, string section, string key)
    {
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> sections = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
#pragma warning disable CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.
        string currentSection = string.Empty;
#pragma warning restore CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.

        if (!System.IO.File.Exists(filePath))
        {
            return null;
        }

        foreach (string line in System.IO.File.ReadLines(filePath))
        {
            if (line.StartsWith(StringTable.GetString(-489425479)) && line.EndsWith(StringTable.GetString(-489517590)))
            {
                currentSection = line.Substring(1, line.Length - 2);
                sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
            }
            else
            {
                int separatorIndex = line.IndexOf('=');
                if (separatorIndex > 0)
                {
                    string entryKey = line.Substring(0, separatorIndex).Trim();
                    string entryValue = line.Substring(separatorIndex + 1).Trim();
                    if (!sections.ContainsKey(currentSection))
                    {
                        sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
                    }
                    sections[currentSection][entryKey] = entryValue;
                }
            }
        }

        // Section "" reaches the keys that precede the first header. Both the section and the key
        // name compare ordinally and case-sensitively.
        if (sections.ContainsKey(section) && sections[section].ContainsKey(key))
        {
            // Values are trimmed. An existing key with an empty value gives "" rather than null,
            // so null alone means missing.
            return sections[section][key];
        }

        return null;
    }

    /// <summary>
    /// Extracts the archive into destination. Returns destination joined with the archive's file
    /// name minus its extension, or an empty string when an argument is blank or extraction fails.
    /// </summary>
    public static string ExtractZipToFolder(string zipPath, string destination)
    {
        // Check if the file path and destination directory are not null or empty

        if (string.IsNullOrWhiteSpace(zipPath) || string.IsNullOrWhiteSpace(destination))
        {
            FileLogger.Log(StringTable.GetString(-489517614));
            return string.Empty;
        }

        // Extract the name of the ZIP file without the extension

        string zipName = System.IO.Path.GetFileNameWithoutExtension(zipPath);

        // Combine the destination directory with the ZIP file name

        string targetFolder = CombinePath(destination, zipName);

        // Entries land relative to destination, not targetFolder. The returned path therefore
        // holds the content only when the archive's entries sit under a top-level folder named
        // like the archive; "pack.zip" with entries under "pack" fits.
        try
        {
            // Check if the destination directory already exists and delete it if necessary

            if (System.IO.Directory.Exists(targetFolder))
            {
                // The folder from an earlier extraction is deleted recursively, because
                // ExtractToDirectory(string, string) throws IOException when a file it would write
                // already exists. Entries outside this folder are not cleared and can still
                // collide.
                System.IO.Directory.Delete(targetFolder, true);
            }

            // Extract the ZIP file to the destination directory

            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, destination);

            // Log the successful extraction

            FileLogger.Log($"{StringTable.GetString(-489517648)}{zipName}{StringTable.GetString(-489468353)}{destination}");

            // Return the destination directory path

            return targetFolder;
        }
        catch (System.Exception ex)
        {
            // Log any errors that occur during extraction
            FileLogger.Log($"{StringTable.GetString(-489517678)}{ex.Message}");
            // A partial extraction may remain on disk after a failure.
            return string.Empty;
        }
    }
    /// <summary>
    /// Parses the file with the same rules as FindIniValueInAnySection. It sets key to value in
    /// every section where matchKey holds matchValue and key already exists, then rewrites the
    /// whole file if anything changed. Keys are never added, and true means the file was rewritten.
    /// File.ReadLines throws FileNotFoundException for a missing file, and nothing here catches it.
    /// </summary>
    public static bool UpdateIniValueMatching(string filePath, string matchKey, string matchValue, string key, string value)
    {
        // Read the ini keys

        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> sections = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
        string line;
        string currentSection = string.Empty;
        foreach (string fileLine in System.IO.File.ReadLines(filePath))
        {
            line = fileLine;
            if (line.StartsWith(StringTable.GetString(-489425479)) && line.EndsWith(StringTable.GetString(-489517590)))
            {
                string sectionName = line.Substring(1, line.Length - 2);
                currentSection = sectionName;
                sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
            }
            else
            {
                int separatorIndex = line.IndexOf('=');
                if (separatorIndex > 0)
                {
                    string entryKey = line.Substring(0, separatorIndex).Trim();
                    string entryValue = line.Substring(separatorIndex + 1).Trim();
                    if (!sections.ContainsKey(currentSection))
                    {
                        sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
                    }
                    sections[currentSection][entryKey] = entryValue;
                }
            }
        }

        // Update

        {
            bool updated = false;
            // Unlike FindIniValueInAnySection, this loop does not stop at the first match, so
            // every qualifying section gets the new value. Assigning section[key] changes an inner
            // dictionary, not sections itself, so the enumeration stays valid.
            foreach (System.Collections.Generic.Dictionary<string, string> section in sections.Values)
            {
                string foundValue;
                if (section.TryGetValue(matchKey, out foundValue) && foundValue == matchValue && section.ContainsKey(key))
                {
                    section[key] = value;
                    updated = true;
                }
            }
            if (updated)
            {
                // new StreamWriter(path) truncates the file and writes UTF-8 without a byte order
                // mark. The output comes only from the dictionaries, so comments, lines without
                // '=', original spacing and blank lines between entries are lost. Only the last
                // block of a repeated header survives.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filePath))
                {
                    foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<string, string>> sectionEntry in sections)
                    {
                        // The empty-named section, which collects keys seen before any header, is
                        // written without a header line.
                        if (sectionEntry.Key.Length > 0)
                        {
                            writer.WriteLine(StringTable.GetString(-489425479) + sectionEntry.Key + StringTable.GetString(-489517590));
                        }
                        foreach (System.Collections.Generic.KeyValuePair<string, string> entry in sectionEntry.Value)
                        {
                            writer.WriteLine(entry.Key + StringTable.GetString(-489487712) + entry.Value);
                        }
                        // A blank line follows every section, the last one included.
                        writer.WriteLine();
                    }
                }
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Parses the file like UpdateIniValueMatching, then changes key only in the named section and
    /// only when that key already exists there. Otherwise nothing is added or written and false is
    /// returned. A successful update rewrites the whole file from the parsed data, losing comments
    /// and layout the same way.
    /// </summary>
    public static bool UpdateIniValueInSection(string filePath, string key, string value, string section)
    {
        // Read the ini keys

        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> sections = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
        string line;
        string currentSection = string.Empty;
        foreach (string fileLine in System.IO.File.ReadLines(filePath))
        {
            line = fileLine;
            if (line.StartsWith(StringTable.GetString(-489425479)) && line.EndsWith(StringTable.GetString(-489517590)))
            {
                currentSection = line.Substring(1, line.Length - 2);
                sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
            }
            else
            {
                int separatorIndex = line.IndexOf('=');
                if (separatorIndex > 0)
                {
                    string entryKey = line.Substring(0, separatorIndex).Trim();
                    string entryValue = line.Substring(separatorIndex + 1).Trim();
                    if (!sections.ContainsKey(currentSection))
                    {
                        sections[currentSection] = new System.Collections.Generic.Dictionary<string, string>();
                    }
                    sections[currentSection][entryKey] = entryValue;
                }
            }
        }

        // Update

        System.Collections.Generic.Dictionary<string, string> entries;
        string currentValue;
        // Section and key lookups here are ordinal and case-sensitive.
        if (sections.TryGetValue(section, out entries) && entries.TryGetValue(key, out currentValue) && currentValue != key)
        {
            entries[key] = value;
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filePath))
            {
                foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<string, string>> sectionEntry in sections)
                {
                    if (sectionEntry.Key.Length > 0)
                    {
                        writer.WriteLine(StringTable.GetString(-489425479) + sectionEntry.Key + StringTable.GetString(-489517590));
                    }
                    foreach (System.Collections.Generic.KeyValuePair<string, string> entry in sectionEntry.Value)
                    {
                        writer.WriteLine(entry.Key + StringTable.GetString(-489487712) + entry.Value);
                    }
                    writer.WriteLine();
                }
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Adds a line made of key, a string table entry and value to a section, but only when the key
    /// is not already there. An existing key keeps its value and the file is not written. Section
    /// headers match case-insensitively on trimmed lines, while the key must start the raw line, so
    /// an indented key is not found. Progress goes to Console.WriteLine, not FileLogger.
    /// </summary>
    public static void UpsertIniLine(string filePath, string section, string key, string value)
    {
        // Check if the file exists

        if (!System.IO.File.Exists(filePath))
        {
            System.Console.WriteLine(StringTable.GetString(-489517966));
            return;
        }

        // Read the INI file

        string[] lines = System.IO.File.ReadAllLines(filePath);
        System.Text.StringBuilder builder;
        bool sectionFound = false;
        bool keyFound = false;

        // Search for the value in the specific section

        foreach (string line in lines)
        {
            // The named section's header turns sectionFound on and any other header turns it off,
            // so only lines inside that section can set keyFound.
            if (line.Trim().Equals(StringTable.GetString(-489425479) + section + StringTable.GetString(-489517590), System.StringComparison.OrdinalIgnoreCase))
            {
                sectionFound = true;
            }
            else if (line.Trim().StartsWith(StringTable.GetString(-489425479)) && line.Trim().EndsWith(StringTable.GetString(-489517590)))
            {
                sectionFound = false;
            }
            // The key test is ordinal and case-insensitive, so key "Name" also matches an existing
            // "name" line.
            if (sectionFound && line.StartsWith(key + StringTable.GetString(-489487712), System.StringComparison.OrdinalIgnoreCase))
            {
                keyFound = true;
                // Stopping here leaves sectionFound true, and together with keyFound that skips
                // the write below.
                break;
            }
        }
        // Write the value in the specific section or add it in the empty line if it doesn't exist

        {
            // Because of the break above, keyFound being true implies sectionFound is true. This
            // branch therefore runs exactly when the key was not found inside the section.
            if (!keyFound || !sectionFound)
            {
                builder = new System.Text.StringBuilder();
                // The first pass's flag is reset so that the header is located again while
                // copying.
                sectionFound = false;
                foreach (string currentLine in lines)
                {
                    // Each original line is copied before any insertion, so a new key line goes
                    // right after the line that triggered it.
                    builder.AppendLine(currentLine);
                    if (currentLine.Trim().Equals(StringTable.GetString(-489425479) + section + StringTable.GetString(-489517590), System.StringComparison.OrdinalIgnoreCase))
                    {
                        sectionFound = true;
                    }
                    // The new line goes after the first blank or whitespace-only line following
                    // the header, and keyFound then blocks further inserts. Lines header, entry,
                    // blank, next header become header, entry, blank, new line, next header.
                    if (sectionFound && !keyFound && string.IsNullOrWhiteSpace(currentLine))
                    {
                        builder.AppendLine(key + StringTable.GetString(-489487712) + value);
                        keyFound = true;
                    }
                }
                // When the section never appeared, a blank line, a header built from the same
                // string table entries as the search, and the key line are appended at the end.
                if (!sectionFound)
                {
                    builder.AppendLine();
                    builder.AppendLine(StringTable.GetString(-489425479) + section + StringTable.GetString(-489517590));
                    builder.AppendLine(key + StringTable.GetString(-489487712) + value);
                }
                // WriteAllText replaces the file with the rebuilt text. AppendLine used
                // Environment.NewLine for every line, so line endings are normalized and the file
                // ends with a newline.
                System.IO.File.WriteAllText(filePath, builder.ToString());
                System.Console.WriteLine(StringTable.GetString(-489517976));
                return;
            }
            // Printed when the key already exists in the section; the file is left unchanged.
            System.Console.WriteLine(StringTable.GetString(-489518016));
        }
    }

    /// <summary>
    /// Returns basePath with the first of two fixed string table names appended for which a file
    /// exists, checked in array order, or null when neither exists. No separator is inserted, so
    /// basePath and the names must join as given.
    /// </summary>
    public static string FindConfigFile(string basePath)
    {
        AppContext.AppContext.GetBackupFolder();
        string[] candidates = new string[] { StringTable.GetString(-489518058), StringTable.GetString(-489446024) };
        for (int i = 0; i < candidates.Length; i++)
        {
            string candidate = candidates [i];
            if (System.IO.File.Exists(basePath + candidate))
            {
                return basePath + candidate;
            }
        }
        return null;
    }
    /// <summary>
    /// Returns a randomly chosen file path from folder, drawn from two GetFiles searches with
    /// string table patterns, each searching folder only and not its subfolders. Throws
    /// DirectoryNotFoundException for a missing folder and FileNotFoundException when both searches
    /// are empty.
    /// </summary>
    public static string PickRandomFile(string folder)
    {
        if (!System.IO.Directory.Exists(folder))
        {
            throw new System.IO.DirectoryNotFoundException(StringTable.GetString(-489518051) + folder + StringTable.GetString(-489518072));
        }
        // Concat keeps duplicates, so a file matched by both patterns appears twice and is twice
        // as likely to be picked.
        string[] files = System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Concat<string>(System.IO.Directory.GetFiles(folder, StringTable.GetString(-489517856)), System.IO.Directory.GetFiles(folder, StringTable.GetString(-489517868))));
        if (files.Length == 0)
        {
            throw new System.IO.FileNotFoundException(StringTable.GetString(-489517864) + folder + StringTable.GetString(-489452236));
        }
        // Next(0, n) returns 0 to n - 1, so the index always falls inside files. A new Random is
        // created on every call.
        int index = new System.Random().Next(0, files.Length);
        return files[index];
    }
    /// <summary>
    /// Checks the file at folder joined with fileName. A missing file gives false, a readable ZIP
    /// archive gives true, and anything that fails to open is deleted and gives false.
    /// </summary>
    public static bool ValidateOrRemoveZip(string fileName, string folder)
    {
        string filePath = NormalizePath(folder + StringTable.GetString(-489480422) + fileName);
        if (!System.IO.File.Exists(filePath))
        {
            return false;
        }
        // IsValidZipArchive has closed the archive by the time it returns, so the file is not held
        // open when the delete below runs.
        if (IsValidZipArchive(filePath))
        {
            return true;
        }
        else
        {
            // This delete is not wrapped in try, so a locked or read-only file throws to the
            // caller.
            System.IO.File.Delete(filePath);
            return false;
        }
    }
}
