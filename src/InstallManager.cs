/*
 * Finds the simulator's install folder for the selected channel by reading a configuration file
 * under AppData (primary) or LocalAppData (secondary). It then writes or removes an entry in an
 * XML file beside each location, mirrors and syncs package folders into the install, creates a
 * directory link, and copies data files into configured targets. The static _channel is set by
 * SetChannel or by any method given a non-null channel, and it picks the file names and paths that
 * every other method uses, so it must hold the intended channel before the parameterless methods
 * run. Writes, removals and syncs act on a location only when its Resolve call returns a
 * directory. Most outcomes are reported through ListenerRegistry.Broadcast; the config writers
 * throw ArgumentException for an unknown plugin name, and MirrorToPrimary throws when its source
 * folder is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;

public static partial class InstallManager
{
    /// <summary>
    /// Channel values pick which resource strings, and therefore which file names and folders, each
    /// method uses.
    /// </summary>
    public enum InstallChannel
    {
        Msfs2020,
        Msfs2024
    }

    /// <summary>
    /// Shared by every method in the class. Until SetChannel runs it holds Msfs2020, the enum's
    /// first member and default value.
    /// </summary>
    private static InstallManager.InstallChannel _channel;

    public static InstallManager.InstallChannel GetChannel()
    {
        return InstallManager._channel;
    }

    /// <summary>
    /// Overwrites the shared channel. Every later call of any method here sees the new value,
    /// including calls made inside other methods.
    /// </summary>
    public static void SetChannel(InstallManager.InstallChannel channel)
    {
        InstallManager._channel = channel;
    }

    /// <summary>
    /// A non-null channel switches the shared channel for all later calls, not just this one; null
    /// keeps the current one. Returns the existing install directory named in a text file under
    /// AppDataDirectory. Returns null, after broadcasting why, when the channel is unknown, the
    /// file is missing, no usable line is found, or the named folder doesn't exist.
    /// </summary>
    public static DirectoryInfo ResolvePrimaryDirectory(InstallManager.InstallChannel? channel)
    {
        if (channel != null)
        {
            InstallManager.SetChannel(channel.Value);
        }
        string path = FolderPaths.AppDataDirectory;
        FileInfo fileInfo;
        if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
        {
            // The per-channel file name is joined to the folder by plain string concatenation, not
            // Path.Combine.
            fileInfo = new FileInfo(path + ResourceStrings.GetString(-489472003));
        }
        else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
        {
            fileInfo = new FileInfo(path + ResourceStrings.GetString(-489472049));
        }
        else
        {
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489472102));
            return null;
        }
        if (fileInfo.Exists)
        {
            // Each line is lowercased and trimmed. Lines with the first prefix are dropped, and
            // only lines with the second prefix are kept. SingleOrDefault gives null when no line
            // matches and throws InvalidOperationException when more than one does. The prefix is
            // then removed wherever it occurs, the rest is trimmed, and one more substring is
            // removed, so with kept prefix P the line "  P C:\Sim " becomes "c:\sim". The returned
            // path is therefore all lowercase.
            string installPath = File.ReadAllLines(fileInfo.FullName).Select((string x) => x.ToLowerInvariant().Trim()).Where((string x) => !x.StartsWith(ResourceStrings.GetString(-489472797))).Where((string x) => x.StartsWith(ResourceStrings.GetString(-489472817))).SingleOrDefault<string>()?.Replace(ResourceStrings.GetString(-489472817), string.Empty)?.Trim()?.Replace(ResourceStrings.GetString(-489476785), string.Empty);
            // Also catches a matching line that holds nothing after its prefix, which leaves an
            // empty string.
            if (string.IsNullOrEmpty(installPath))
            {
                ListenerRegistry.Broadcast(ResourceStrings.GetString(-489472432));
                return null;
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(installPath);
            // Only a folder that exists on disk is returned; otherwise execution falls through to
            // broadcast the path that was not found.
            if (directoryInfo != null && directoryInfo.Exists)
            {
                return directoryInfo;
            }
            // The broadcast message carries the full path that was looked for, so the listener
            // gets the exact folder that was missing.
            ListenerRegistry.Broadcast((directoryInfo != null) ? (ResourceStrings.GetString(-489472303) + directoryInfo.FullName) : ResourceStrings.GetString(-489472486));
        }
        else
        {
            // The config file for this channel is absent. This is reported and the method ends
            // with null below.
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489472347));
        }
        return null;
    }

    /// <summary>
    /// Same algorithm as ResolvePrimaryDirectory, but it reads from LocalAppDataDirectory with its
    /// own file names and messages. It shares the line prefixes with the primary version, so a
    /// change to how lines are parsed must be made in both.
    /// </summary>
    public static DirectoryInfo ResolveSecondaryDirectory(InstallManager.InstallChannel? channel)
    {
        if (channel != null)
        {
            InstallManager.SetChannel(channel.Value);
        }
        string path = FolderPaths.LocalAppDataDirectory;
        FileInfo fileInfo;
        if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
        {
            fileInfo = new FileInfo(path + ResourceStrings.GetString(-489475722));
        }
        else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
        {
            fileInfo = new FileInfo(path + ResourceStrings.GetString(-489475783));
        }
        else
        {
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489475602));
            return null;
        }
        if (fileInfo.Exists)
        {
            // Same parse as in ResolvePrimaryDirectory. More than one matching line throws here
            // too, and the resulting path is lowercase.
            string installPath = File.ReadAllLines(fileInfo.FullName).Select((string x) => x.ToLowerInvariant().Trim()).Where((string x) => !x.StartsWith(ResourceStrings.GetString(-489472797))).Where((string x) => x.StartsWith(ResourceStrings.GetString(-489472817))).SingleOrDefault<string>()?.Replace(ResourceStrings.GetString(-489472817), string.Empty)?.Trim()?.Replace(ResourceStrings.GetString(-489476785), string.Empty);
            if (string.IsNullOrEmpty(installPath))
            {
                ListenerRegistry.Broadcast(ResourceStrings.GetString(-489475676));
                return null;
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(installPath);
            if (directoryInfo != null && directoryInfo.Exists)
            {
                return directoryInfo;
            }
            ListenerRegistry.Broadcast((directoryInfo != null) ? (ResourceStrings.GetString(-489476059) + directoryInfo.FullName) : ResourceStrings.GetString(-489475986));
        }
        else
        {
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489476087));
        }
        return null;
    }

    /// <summary>
    /// Looks at the folder holding the process's main module and returns true when it contains a
    /// file whose lowercased name equals either of two names. The names are compared after
    /// ToLowerInvariant, so they only match if the resource strings are lowercase. Reading
    /// proc.MainModule throws Win32Exception when the module of that process can't be accessed.
    /// </summary>
    public static bool IsProcessInInstall(Process proc)
    {
        FileInfo fileInfo = new FileInfo(proc.MainModule.FileName);
        // Because of ||, the folder is listed a second time only when the first name isn't found.
        return fileInfo.Directory.EnumerateFiles().Any((FileInfo x) => x.Name.ToLowerInvariant() == ResourceStrings.GetString(-489472861)) || fileInfo.Directory.EnumerateFiles().Any((FileInfo x) => x.Name.ToLowerInvariant() == ResourceStrings.GetString(-489472867));
    }

    /// <summary>
    /// Besides returning the result, this broadcasts whatever failure message
    /// ResolvePrimaryDirectory produces for the current channel.
    /// </summary>
    public static bool IsPrimaryInstalled()
    {
        return InstallManager.ResolvePrimaryDirectory(null) != null;
    }

    /// <summary>
    /// Same as IsPrimaryInstalled, using the LocalAppData location; it can also broadcast failure
    /// messages.
    /// </summary>
    public static bool IsSecondaryInstalled()
    {
        return InstallManager.ResolveSecondaryDirectory(null) != null;
    }

    /// <summary>
    /// Uses the primary install when the process runs from a folder holding one of the marker
    /// files, and the secondary install otherwise. The result is null if the chosen location
    /// doesn't resolve; there is no fallback to the other one.
    /// </summary>
    public static DirectoryInfo FindInstallForProcess(Process proc, InstallManager.InstallChannel? channel)
    {
        if (channel != null)
        {
            InstallManager.SetChannel(channel.Value);
        }
        bool processInInstall = InstallManager.IsProcessInInstall(proc);
        // The message ends with one of two suffixes chosen by the check, and it is broadcast
        // before any directory is resolved.
        ListenerRegistry.Broadcast(ResourceStrings.GetString(-489475878) + (processInInstall ? ResourceStrings.GetString(-489475930) : ResourceStrings.GetString(-489475918)));
        if (processInInstall)
        {
            return InstallManager.ResolvePrimaryDirectory(null);
        }
        return InstallManager.ResolveSecondaryDirectory(null);
    }

    /// <summary>
    /// Always sets the shared channel. The primary location is resolved twice, once inside
    /// IsPrimaryInstalled and again for the return, so its messages can be broadcast twice. The
    /// secondary location is used only when the primary one is missing.
    /// </summary>
    public static DirectoryInfo FindInstallForChannel(InstallManager.InstallChannel channel)
    {
        InstallManager.SetChannel(channel);
        bool primaryInstalled = InstallManager.IsPrimaryInstalled();
        ListenerRegistry.Broadcast(ResourceStrings.GetString(-489475878) + (primaryInstalled ? ResourceStrings.GetString(-489475930) : ResourceStrings.GetString(-489475918)));
        if (primaryInstalled)
        {
            return InstallManager.ResolvePrimaryDirectory(null);
        }
        return InstallManager.ResolveSecondaryDirectory(null);
    }

    /// <summary>
    /// Reads a folder from the registry, then a file in it that lists other folders. In each listed
    /// folder's definition subfolder it scans definition files for a record whose key values match
    /// this channel's identifiers and whose companion file exists. It returns one value from the
    /// first such record, and an empty string when anything is missing or nothing matches.
    /// </summary>
    public static string FindLauncherPath()
    {
        // Registry.GetValue returns null when the key is missing and the empty-string default when
        // the value is missing; the as-cast also yields null for a non-string value. IsNullOrEmpty
        // covers all three.
        string launcherFolder = Registry.GetValue(ResourceStrings.GetString(-489475926), ResourceStrings.GetString(-489475232), string.Empty) as string;
        if (string.IsNullOrEmpty(launcherFolder))
        {
            return string.Empty;
        }
        DirectoryInfo directoryInfo = new DirectoryInfo(launcherFolder);
        if (directoryInfo != null && directoryInfo.Exists)
        {
            FileInfo fileInfo = new FileInfo(directoryInfo.FullName + ResourceStrings.GetString(-489475234));
            if (fileInfo != null && fileInfo.Exists)
            {
                // Each line is trimmed, one substring is removed, and one separator form is
                // replaced by another so that a single separator remains; trimming is repeated
                // between steps. The prefix test lowercases only for the comparison. Split with
                // Last keeps the text after the final separator, so "key<S>a<S>b" yields "b". A
                // final substitution then turns each kept line into a folder path.
                List<string> folders = File.ReadLines(fileInfo.FullName)
                    .Select((string x) => x.Trim())
                    .Select((string x) => x.Replace(ResourceStrings.GetString(-489476785), string.Empty))
                    .Select((string x) => x.Trim())
                    .Select((string x) => x.Replace(ResourceStrings.GetString(-489472137), ResourceStrings.GetString(-489472132)))
                    .Select((string x) => x.Trim())
                    .Where((string x) => x.ToLowerInvariant().StartsWith(ResourceStrings.GetString(-489472156)))
                    .Select((string x) => x.Split(ResourceStrings.GetString(-489472132), StringSplitOptions.None).Last<string>())
                    .Select((string x) => x.Replace(ResourceStrings.GetString(-489472149), ResourceStrings.GetString(-489480422)))
                    .ToList<string>();
                foreach (string path in folders)
                {
                    // The definition subfolder path is built by concatenation onto each listed
                    // folder; a listed folder without it is skipped.
                    DirectoryInfo definitionFolder = new DirectoryInfo(path + ResourceStrings.GetString(-489475270));
                    if (definitionFolder != null && definitionFolder.Exists)
                    {
                        // Files are filtered by a search pattern in this folder only; subfolders
                        // are not searched.
                        IEnumerable<FileInfo> definitionFiles = definitionFolder.EnumerateFiles(ResourceStrings.GetString(-489475285));
                        string text = string.Empty;
                        string text2 = string.Empty;
                        // The two identifiers stay empty if the channel matches neither branch.
                        if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
                        {
                            text2 = ResourceStrings.GetString(-489475297);
                            text = ResourceStrings.GetString(-489475079);
                        }
                        else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
                        {
                            text2 = ResourceStrings.GetString(-489475093);
                            text = ResourceStrings.GetString(-489475149);
                        }
                        foreach (FileInfo current in definitionFiles)
                        {
                            // The same normalisation as above, keeping lines that start with any
                            // of three keys. Each dictionary key is the text before the first
                            // separator and each value the text after the last, both lowercased. A
                            // line with no separator maps its whole text to itself. Two kept lines
                            // with the same key make ToDictionary throw ArgumentException, which
                            // is not caught in this method.
                            Dictionary<string, string> items = File.ReadAllLines(current.FullName)
                                .Select((string x) => x.Trim())
                                .Select((string x) => x.Replace(ResourceStrings.GetString(-489476785), string.Empty))
                                .Select((string x) => x.Trim())
                                .Select((string x) => x.Replace(ResourceStrings.GetString(-489472137), ResourceStrings.GetString(-489472132)))
                                .Select((string x) => x.Trim())
                                .Where((string x) => x.ToLowerInvariant().StartsWith(ResourceStrings.GetString(-489472176)) || x.ToLowerInvariant().StartsWith(ResourceStrings.GetString(-489472188)) || x.ToLowerInvariant().StartsWith(ResourceStrings.GetString(-489472181)))
                                .ToDictionary((string x) => x.Split(ResourceStrings.GetString(-489472132), StringSplitOptions.None).First<string>().ToLowerInvariant(), (string x) => x.Split(ResourceStrings.GetString(-489472132), StringSplitOptions.None).Last<string>().ToLowerInvariant());
                            // GetValueOrDefault returns null for an absent key, so an absent key
                            // never equals a non-empty identifier.
                            string key = items.GetValueOrDefault(ResourceStrings.GetString(-489472188));
                            string key2 = items.GetValueOrDefault(ResourceStrings.GetString(-489472176));
                            // A record qualifies when either key is present with the current
                            // channel's identifier.
                            if ((items.ContainsKey(ResourceStrings.GetString(-489472176)) && key2 == text) || (items.ContainsKey(ResourceStrings.GetString(-489472188)) && key == text2))
                            {
                                FileInfo companionFile;
                                if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
                                {
                                    // The companion path is the definition folder, a fixed
                                    // segment, the record's third value and a suffix that differs
                                    // per channel. The indexer throws KeyNotFoundException when
                                    // the record lacks that third key.
                                    companionFile = new FileInfo(definitionFolder.FullName + ResourceStrings.GetString(-489475163) + items[ResourceStrings.GetString(-489472181)] + ResourceStrings.GetString(-489475180));
                                }
                                else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
                                {
                                    companionFile = new FileInfo(definitionFolder.FullName + ResourceStrings.GetString(-489475163) + items[ResourceStrings.GetString(-489472181)] + ResourceStrings.GetString(-489475189));
                                }
                                else
                                {
                                    return string.Empty;
                                }
                                // A record whose companion file is missing is passed over, and
                                // scanning continues with the next file.
                                if (companionFile != null && companionFile.Exists)
                                {
                                    // Returns the stored value, which is lowercase because the
                                    // dictionary values were lowercased.
                                    return items[ResourceStrings.GetString(-489472176)];
                                }
                            }
                        }
                    }
                }
            }
        }
        // An empty string is the not-found result that LaunchFromRegistry tests for.
        return string.Empty;
    }

    /// <summary>
    /// Does nothing unless FindLauncherPath returns a value. It then reads the same registry folder
    /// again and starts an executable found there, passing the value after a fixed argument prefix.
    /// If that executable doesn't exist, nothing starts and nothing is reported.
    /// </summary>
    public static void LaunchFromRegistry()
    {
        string executablePath = InstallManager.FindLauncherPath();
        if (!string.IsNullOrEmpty(executablePath))
        {
            FileInfo fileInfo = new FileInfo(new DirectoryInfo(Registry.GetValue(ResourceStrings.GetString(-489475926), ResourceStrings.GetString(-489475232), string.Empty) as string).FullName + ResourceStrings.GetString(-489475478));
            if (fileInfo.Exists)
            {
                // The prefix and the value are concatenated into one argument string for
                // Process.Start.
                Process.Start(fileInfo.FullName, ResourceStrings.GetString(-489475493) + executablePath);
            }
        }
    }

    /// <summary>
    /// Writes a prompt and blocks until a key is pressed. Console.ReadKey throws
    /// InvalidOperationException when console input is redirected.
    /// </summary>
    public static void PauseConsole()
    {
        Console.WriteLine(ResourceStrings.GetString(-489475511));
        Console.ReadKey();
    }

    /// <summary>
    /// Accepts four plugin names, compared after lowercasing. It picks the channel's XML file under
    /// AppData, finds or creates the entry that is matched by a fixed child value, and replaces
    /// three child elements with content specific to the plugin. It then saves and broadcasts. The
    /// first plugin kind never creates the file; the others create it from a template when it's
    /// missing.
    /// </summary>
    public static void WritePrimaryConfig(string pluginName, FileInfo transponderApiDll, string transponderApiVersion)
    {
        XDocument xdocument;
        // Null becomes empty, which fails the name check below and leads to ArgumentException.
        pluginName = pluginName?.ToLowerInvariant() ?? string.Empty;
        if (!new string[]
        {
            ResourceStrings.GetString(-489475555),
            ResourceStrings.GetString(-489475584),
            ResourceStrings.GetString(-489475353),
            ResourceStrings.GetString(-489475364)
        }.Any((string x) => x == pluginName))
        {
            throw new ArgumentException(ResourceStrings.GetString(-489475387) + pluginName + ResourceStrings.GetString(-489474728));
        }
        DirectoryInfo directoryInfo;
        if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.AppDataDirectory + ResourceStrings.GetString(-489474763));
        }
        else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.AppDataDirectory + ResourceStrings.GetString(-489474797));
        }
        else
        {
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489474566));
            return;
        }
        // DirectoryInfo.ToString returns the path text given to its constructor, and the file name
        // is appended to it directly.
        FileInfo fileInfo = new FileInfo(directoryInfo?.ToString() + ResourceStrings.GetString(-489474643));
        // For the first plugin kind a missing file means there is nothing to update, so it returns
        // without writing and without a broadcast.
        if (!fileInfo.Exists && pluginName == ResourceStrings.GetString(-489475555))
        {
            return;
        }
        if (!fileInfo.Exists && pluginName != ResourceStrings.GetString(-489475555))
        {
            // Seeds the file with a template so that XDocument.Load below has a document to read.
            // File.WriteAllText does not create the containing folder, so that folder must already
            // exist.
            File.WriteAllText(fileInfo.FullName, ResourceStrings.GetString(-489474660));
        }
        // Registering the code-pages provider lets XDocument.Load decode files that declare legacy
        // code-page encodings, which .NET Core and later don't provide by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        xdocument = XDocument.Load(fileInfo.FullName);
        // The child value is lowercased before the comparison, so matching ignores case in the
        // file. SingleOrDefault throws InvalidOperationException when more than one entry matches;
        // WriteSecondaryConfig uses FirstOrDefault instead.
        XElement xelement = xdocument.Root!.Elements(ResourceStrings.GetString(-489474928)).Where((XElement x) => x.Element(ResourceStrings.GetString(-489472200))?.Value?.ToLowerInvariant() == ResourceStrings.GetString(-489472209)).SingleOrDefault<XElement>();
        if (xelement == null)
        {
            // A missing entry is built from a template and appended as the last child of the root.
            xelement = XElement.Parse(ResourceStrings.GetString(-489474929));
            xdocument.Root.Add(xelement);
        }
        // Each branch first removes the same three child elements and then adds three new ones, so
        // repeated calls replace them rather than add duplicates. Element returns only the first
        // match, so each Remove deletes one element at most.
        if (pluginName == ResourceStrings.GetString(-489475555))
        {
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474102)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474134)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474170)));
        }
        else if (pluginName == ResourceStrings.GetString(-489475584))
        {
            FileInfo executableFileInfo = InstallManager.FindPatchFile();
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            // The middle element is built by concatenating a prefix, a file path and a suffix,
            // then parsed. The path is not escaped, so a path containing characters such as & or <
            // makes XElement.Parse throw XmlException.
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474460)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474491) + executableFileInfo.FullName + ResourceStrings.GetString(-489474506)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474504)));
        }
        else if (pluginName == ResourceStrings.GetString(-489475353))
        {
            FileInfo currentExecutable = InstallManager.FindCurrentExecutable();
            InstallManager.FindBackupFile();
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474460)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474491) + currentExecutable.FullName + ResourceStrings.GetString(-489474506)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474559)));
        }
        else if (pluginName == ResourceStrings.GetString(-489475364))
        {
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474460)));
            // The supplied DLL's full path goes into the same element shape used by the two
            // branches above.
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474491) + transponderApiDll.FullName + ResourceStrings.GetString(-489474506)));
            // The version string is inserted as it is, so it is subject to the same parse rules as
            // the path.
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474395) + transponderApiVersion + ResourceStrings.GetString(-489474415)));
        }
        // Saved back over the same file; the success message is broadcast only after the save
        // completes.
        xdocument.Save(fileInfo.FullName);
        ListenerRegistry.Broadcast(ResourceStrings.GetString(-489474422));
    }

    /// <summary>
    /// Mirrors WritePrimaryConfig for the LocalAppData file, with its own folder names and
    /// messages. It uses FirstOrDefault, so when several entries match, the first one is updated
    /// and no exception is thrown.
    /// </summary>
    public static void WriteSecondaryConfig(string pluginName, FileInfo transponderApiDll, string transponderApiVersion)
    {
        XDocument xdocument;
        pluginName = pluginName?.ToLowerInvariant() ?? string.Empty;
        if (!new string[]
        {
            ResourceStrings.GetString(-489475555),
            ResourceStrings.GetString(-489475584),
            ResourceStrings.GetString(-489475353),
            ResourceStrings.GetString(-489475364)
        }.Any((string x) => x == pluginName))
        {
            throw new ArgumentException(ResourceStrings.GetString(-489469588) + pluginName + ResourceStrings.GetString(-489474728));
        }
        DirectoryInfo directoryInfo;
        if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.LocalAppDataDirectory + ResourceStrings.GetString(-489469470));
        }
        else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.LocalAppDataDirectory + ResourceStrings.GetString(-489469535));
        }
        else
        {
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489469854));
            return;
        }
        FileInfo fileInfo = new FileInfo(directoryInfo?.ToString() + ResourceStrings.GetString(-489474643));
        if (!fileInfo.Exists && pluginName == ResourceStrings.GetString(-489475555))
        {
            return;
        }
        if (!fileInfo.Exists && pluginName != ResourceStrings.GetString(-489475555))
        {
            File.WriteAllText(fileInfo.FullName, ResourceStrings.GetString(-489474660));
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        xdocument = XDocument.Load(fileInfo.FullName);
        // FirstOrDefault picks the first matching entry; any later duplicates are left untouched.
        XElement xelement = xdocument.Root!.Elements(ResourceStrings.GetString(-489474928)).Where((XElement x) => x.Element(ResourceStrings.GetString(-489472200))?.Value?.ToLowerInvariant() == ResourceStrings.GetString(-489472209)).FirstOrDefault<XElement>();
        if (xelement == null)
        {
            xelement = XElement.Parse(ResourceStrings.GetString(-489474929));
            xdocument.Root.Add(xelement);
        }
        if (pluginName == ResourceStrings.GetString(-489475555))
        {
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474102)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474134)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474170)));
        }
        else if (pluginName == ResourceStrings.GetString(-489475584))
        {
            FileInfo executableFileInfo = InstallManager.FindPatchFile();
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474460)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474491) + executableFileInfo.FullName + ResourceStrings.GetString(-489474506)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474504)));
        }
        else if (pluginName == ResourceStrings.GetString(-489475353))
        {
            FileInfo currentExecutable = InstallManager.FindCurrentExecutable();
            InstallManager.FindBackupFile();
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474460)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474491) + currentExecutable.FullName + ResourceStrings.GetString(-489474506)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474559)));
        }
        else if (pluginName == ResourceStrings.GetString(-489475364))
        {
            xelement.Element(ResourceStrings.GetString(-489474074))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474071))?.Remove();
            xelement.Element(ResourceStrings.GetString(-489474084))?.Remove();
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474460)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474491) + transponderApiDll.FullName + ResourceStrings.GetString(-489474506)));
            xelement.Add(XElement.Parse(ResourceStrings.GetString(-489474395) + transponderApiVersion + ResourceStrings.GetString(-489474415)));
        }
        xdocument.Save(fileInfo.FullName);
        // Broadcasts the secondary-specific success message after saving.
        ListenerRegistry.Broadcast(ResourceStrings.GetString(-489469931));
    }

    /// <summary>
    /// Removes the first matching entry from the channel's LocalAppData XML file. It returns
    /// quietly for an unknown channel or a missing file, and it rewrites the file even when no
    /// entry matched.
    /// </summary>
    public static void RemoveSecondaryEntry()
    {
        DirectoryInfo directoryInfo;
        if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.LocalAppDataDirectory + ResourceStrings.GetString(-489469470));
        }
        else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.LocalAppDataDirectory + ResourceStrings.GetString(-489469535));
        }
        else
        {
            return;
        }
        FileInfo fileInfo = new FileInfo(directoryInfo?.ToString() + ResourceStrings.GetString(-489474643));
        if (!fileInfo.Exists)
        {
            return;
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        XDocument xdocument = XDocument.Load(fileInfo.FullName);
        // Matching uses the same lowercased child value as the writers, so this removes exactly
        // the entry they create or update.
        XElement xelement = xdocument.Root!.Elements(ResourceStrings.GetString(-489474928)).Where((XElement x) => x.Element(ResourceStrings.GetString(-489472200))?.Value?.ToLowerInvariant() == ResourceStrings.GetString(-489472209)).FirstOrDefault<XElement>();
        if (xelement != null)
        {
            xelement.Remove();
        }
        xdocument.Save(fileInfo.FullName);
    }

    /// <summary>
    /// Removes the first matching entry from the AppData XML file. Unlike WritePrimaryConfig, this
    /// uses FirstOrDefault, so duplicate entries don't throw here and only one is removed per call.
    /// </summary>
    public static void RemovePrimaryEntry()
    {
        DirectoryInfo directoryInfo;
        if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2020)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.AppDataDirectory + ResourceStrings.GetString(-489474763));
        }
        else if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
        {
            directoryInfo = new DirectoryInfo(FolderPaths.AppDataDirectory + ResourceStrings.GetString(-489474797));
        }
        else
        {
            return;
        }
        FileInfo fileInfo = new FileInfo(directoryInfo?.ToString() + ResourceStrings.GetString(-489474643));
        if (!fileInfo.Exists)
        {
            return;
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        XDocument xdocument = XDocument.Load(fileInfo.FullName);
        XElement xelement = (from x in xdocument.Root!.Elements(ResourceStrings.GetString(-489474928))
                             where x.Element(ResourceStrings.GetString(-489472200))?.Value?.ToLowerInvariant() == ResourceStrings.GetString(-489472209)
                             select x).FirstOrDefault<XElement>();
        if (xelement != null)
        {
            xelement.Remove();
        }
        // The document is saved whether or not an entry was removed.
        xdocument.Save(fileInfo.FullName);
    }

    /// <summary>
    /// Uses the current shared channel. Entries are removed only where the install resolves, and
    /// each Resolve call may broadcast a failure message on the way.
    /// </summary>
    public static void ResetInstalls()
    {
        if (InstallManager.ResolvePrimaryDirectory(null) != null)
        {
            InstallManager.RemovePrimaryEntry();
        }
        if (InstallManager.ResolveSecondaryDirectory(null) != null)
        {
            InstallManager.RemoveSecondaryEntry();
        }
    }

    /// <summary>
    /// A non-null channel becomes the shared channel before either location is checked. Each
    /// location is written only if it resolves. An ArgumentException from the primary write
    /// propagates before the secondary is attempted.
    /// </summary>
    public static void WriteConfigForBoth(string pluginName, FileInfo transponderApiDll, string transponderApiVersion, InstallManager.InstallChannel? channel)
    {
        if (channel != null)
        {
            InstallManager.SetChannel(channel.Value);
        }
        if (InstallManager.ResolvePrimaryDirectory(null) != null)
        {
            InstallManager.WritePrimaryConfig(pluginName, transponderApiDll, transponderApiVersion);
        }
        if (InstallManager.ResolveSecondaryDirectory(null) != null)
        {
            InstallManager.WriteSecondaryConfig(pluginName, transponderApiDll, transponderApiVersion);
        }
    }

    public static FileInfo FindPatchFile()
    {
        return null;
    }

    /// <summary>
    /// A command-line argument, when present and non-empty, takes priority over everything else.
    /// Otherwise the method looks at the entry assembly's own file: one known name is mapped to a
    /// sibling file with the second name, the second name is returned as it is, and any other name
    /// gives null.
    /// </summary>
    public static FileInfo FindCurrentExecutable()
    {
        string commandLinePath = CommandLineArgs.GetArgumentValue(ResourceStrings.GetString(-489469705)) ?? string.Empty;
        if (commandLinePath != string.Empty)
        {
            return new FileInfo(commandLinePath);
        }
        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
        if (fileInfo.Name.ToLowerInvariant() == ResourceStrings.GetString(-489469737))
        {
            // The replacement runs on the lowercased full path, so the result is lowercase, and
            // every occurrence of the name in the path is replaced, folder names included.
            return new FileInfo(fileInfo.FullName.ToLowerInvariant().Replace(ResourceStrings.GetString(-489469737), ResourceStrings.GetString(-489469745)));
        }
        if (fileInfo.Name.ToLowerInvariant() == ResourceStrings.GetString(-489469745))
        {
            return fileInfo;
        }
        return null;
    }

    public static FileInfo FindBackupFile()
    {
        return null;
    }

    /// <summary>
    /// Throws when the source folder is null or missing. When the primary install resolves, each
    /// subfolder of currentDir is first prepared and then processed into the install's packages
    /// folder. A marker folder and file are then ensured, a registry path is read or seeded, and a
    /// directory link in that path is recreated to point at baseInstallationFolder. If the primary
    /// install doesn't resolve, nothing happens and nothing is reported beyond Resolve's own
    /// messages.
    /// </summary>
    public static void MirrorToPrimary(DirectoryInfo currentDir, DirectoryInfo baseInstallationFolder, InstallManager.InstallChannel? channel, bool isUpdating)
    {
        if (currentDir == null || !currentDir.Exists)
        {
            throw new Exception(ResourceStrings.GetString(-489469785));
        }
        DirectoryInfo installDirectory = InstallManager.ResolvePrimaryDirectory(null);
        if (installDirectory != null)
        {
            if (installDirectory.Exists)
            {
                foreach (DirectoryInfo sourceDirectory in currentDir.EnumerateDirectories())
                {
                    // The destination is the same packages folder on every pass; only
                    // packageDestination changes with each source subfolder.
                    DirectoryInfo destinationDirectory = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469810));
                    DirectoryInfo packageDestination = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469810) + sourceDirectory.Name);
                    DirectoryInfo alternateSource = null;
                    if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
                    {
                        // For Msfs2024 an alternate source is looked for next to the source
                        // folder, under a fixed segment with the same name. It is passed on only
                        // when it exists, otherwise null.
                        alternateSource = new DirectoryInfo(sourceDirectory.Parent.FullName + ResourceStrings.GetString(-489469060) + sourceDirectory.Name);
                        if (!alternateSource.Exists)
                        {
                            alternateSource = null;
                        }
                    }
                    // PrepareDirectory runs before ProcessDirectory for each subfolder, and this
                    // order is kept for every subfolder.
                    FileSystemHelper.PrepareDirectory(packageDestination, sourceDirectory, destinationDirectory, alternateSource, channel, false);
                    FileSystemHelper.ProcessDirectory(sourceDirectory, destinationDirectory, true, channel, false);
                }
                // As in MirrorToSecondary, this folder is created when missing so that
                // fileInfo.Create can succeed.
                DirectoryInfo markerFolder = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469087));
                if (!markerFolder.Exists)
                {
                    markerFolder.Create();
                }
                FileInfo fileInfo = new FileInfo(markerFolder.FullName + ResourceStrings.GetString(-489479001));
                // The marker file is written only once; an existing file keeps its contents.
                if (!fileInfo.Exists)
                {
                    using (FileStream fileStream = fileInfo.Create())
                    {
                        byte[] bytes = new UTF8Encoding(true).GetBytes(ResourceStrings.GetString(-489469118));
                        fileStream.Write(bytes, 0, bytes.Length);
                    }
                }
                // Runs whether or not the marker file was just created.
                FileSystemHelper.RefreshLayout(markerFolder);
                string defaultPath = FolderPaths.DocumentsDirectory + ResourceStrings.GetString(-489469394);
                // This is the same registry value that CopyDataFiles later reads as its primary
                // target, so seeding it here also changes where that method copies.
                string storedPath = Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489469416), ResourceStrings.GetString(-489469228), string.Empty) as string;
                if (storedPath == null || storedPath == string.Empty)
                {
                    Registry.SetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489469416), ResourceStrings.GetString(-489469228), defaultPath);
                    storedPath = defaultPath;
                }
                // The suffix is appended to both the stored path and the default, so the link
                // folder always lies below the configured location.
                storedPath += ResourceStrings.GetString(-489469244);
                DirectoryInfo linkParent = new DirectoryInfo(storedPath);
                if (!linkParent.Exists)
                {
                    linkParent.Create();
                }
                DirectoryInfo linkFolder = new DirectoryInfo(linkParent.FullName + ResourceStrings.GetString(-489469262));
                // A non-recursive Delete removes an existing directory link without touching its
                // target. It throws IOException if a real folder with contents sits there instead.
                if (linkFolder.Exists)
                {
                    linkFolder.Delete();
                }
                // Creates the link after the old one has been removed, so each run leaves a single
                // link pointing at baseInstallationFolder.
                FileOperations.CreateLink(linkFolder.FullName, baseInstallationFolder.FullName, FileOperations.PatchMode.Directory);
            }
        }
    }

    /// <summary>
    /// LocalAppData counterpart of MirrorToPrimary. This one does not check currentDir.
    /// </summary>
    public static void MirrorToSecondary(DirectoryInfo currentDir, DirectoryInfo baseInstallationFolder, InstallManager.InstallChannel? channel, bool isUpdating)
    {
        // When the secondary install doesn't resolve, the method returns before currentDir is used
        // at all.
        DirectoryInfo installDirectory = InstallManager.ResolveSecondaryDirectory(null);
        if (installDirectory != null)
        {
            if (installDirectory.Exists)
            {
                foreach (DirectoryInfo sourceDirectory in currentDir.EnumerateDirectories())
                {
                    DirectoryInfo destinationDirectory = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469810));
                    DirectoryInfo packageDestination = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469810) + sourceDirectory.Name);
                    DirectoryInfo alternateSource = null;
                    if (InstallManager.GetChannel() == InstallManager.InstallChannel.Msfs2024)
                    {
                        // As in MirrorToPrimary, the Msfs2024 alternate source is used only when
                        // that sibling folder exists.
                        alternateSource = new DirectoryInfo(sourceDirectory.Parent.FullName + ResourceStrings.GetString(-489469060) + sourceDirectory.Name);
                        if (!alternateSource.Exists)
                        {
                            alternateSource = null;
                        }
                    }
                    FileSystemHelper.PrepareDirectory(packageDestination, sourceDirectory, destinationDirectory, alternateSource, channel, false);
                    FileSystemHelper.ProcessDirectory(sourceDirectory, destinationDirectory, true, channel, false);
                }
                DirectoryInfo markerFolder = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469087));
                if (!markerFolder.Exists)
                {
                    markerFolder.Create();
                }
                FileInfo fileInfo = new FileInfo(markerFolder.FullName + ResourceStrings.GetString(-489479001));
                if (!fileInfo.Exists)
                {
                    using (FileStream fileStream = fileInfo.Create())
                    {
                        byte[] bytes = new UTF8Encoding(true).GetBytes(ResourceStrings.GetString(-489469118));
                        fileStream.Write(bytes, 0, bytes.Length);
                    }
                }
                FileSystemHelper.RefreshLayout(markerFolder);
                string defaultPath = FolderPaths.DocumentsDirectory + ResourceStrings.GetString(-489469394);
                // Shares the same registry value with MirrorToPrimary, so whichever runs first
                // seeds it and the other reuses it.
                string storedPath = Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489469416), ResourceStrings.GetString(-489469228), string.Empty) as string;
                if (storedPath == null || storedPath == string.Empty)
                {
                    Registry.SetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489469416), ResourceStrings.GetString(-489469228), defaultPath);
                    storedPath = defaultPath;
                }
                storedPath += ResourceStrings.GetString(-489469244);
                DirectoryInfo linkParent = new DirectoryInfo(storedPath);
                if (!linkParent.Exists)
                {
                    linkParent.Create();
                }
                DirectoryInfo linkFolder = new DirectoryInfo(linkParent.FullName + ResourceStrings.GetString(-489469262));
                if (linkFolder.Exists)
                {
                    linkFolder.Delete();
                }
                // Running both mirror methods computes the same link path, so the second run
                // deletes and recreates the link made by the first.
                FileOperations.CreateLink(linkFolder.FullName, baseInstallationFolder.FullName, FileOperations.PatchMode.Directory);
            }
        }
    }

    /// <summary>
    /// A non-null channel is applied through ResolvePrimaryDirectory. Subfolders of the install's
    /// packages folder are processed in two passes, one per name prefix, skipping seven excluded
    /// names. One excluded folder is never processed but gets a marker file and a layout refresh if
    /// its name also starts with the first prefix.
    /// </summary>
    public static void SyncPrimaryFiles(InstallManager.InstallChannel? channel, bool isUpdating)
    {
        DirectoryInfo installDirectory = InstallManager.ResolvePrimaryDirectory(channel);
        DirectoryInfo packagesRoot;
        if (installDirectory != null)
        {
            packagesRoot = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469810));
        }
        else
        {
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489469275));
            return;
        }
        // A missing packages folder ends the method without any broadcast, unlike a missing
        // install.
        if (packagesRoot == null || !packagesRoot.Exists)
        {
            return;
        }
        // The comparer ignores case, so "Name" and "NAME" are excluded alike. One of these names
        // also appears as the first folder segment that CopyDataFiles writes into.
        HashSet<string> excludedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        excludedNames.Add(ResourceStrings.GetString(-489487221));
        excludedNames.Add(ResourceStrings.GetString(-489468590));
        excludedNames.Add(ResourceStrings.GetString(-489468608));
        excludedNames.Add(ResourceStrings.GetString(-489473743));
        excludedNames.Add(ResourceStrings.GetString(-489468619));
        excludedNames.Add(ResourceStrings.GetString(-489468631));
        excludedNames.Add(ResourceStrings.GetString(-489468662));
        // StartsWith ignores case. A folder whose name starts with both prefixes is visited in
        // both passes.
        foreach (DirectoryInfo packageFolder in packagesRoot.EnumerateDirectories().Where((DirectoryInfo x) => x.Name.StartsWith(ResourceStrings.GetString(-489472252), StringComparison.OrdinalIgnoreCase)))
        {
            if (!excludedNames.Contains(packageFolder.Name))
            {
                // Passes false where the mirror methods pass true, and passes isUpdating through
                // instead of a fixed false.
                FileSystemHelper.ProcessDirectory(packageFolder, packagesRoot, false, channel, isUpdating);
            }
            // This folder is in the excluded set, so it is skipped above and only receives the
            // marker handling here.
            if (packageFolder.Name.Equals(ResourceStrings.GetString(-489468590), StringComparison.OrdinalIgnoreCase))
            {
                FileInfo fileInfo = new FileInfo(Path.Combine(packageFolder.FullName, ResourceStrings.GetString(-489468447)));
                if (!fileInfo.Exists)
                {
                    using (FileStream fileStream = fileInfo.Create())
                    {
                        byte[] bytes = new UTF8Encoding(true).GetBytes(ResourceStrings.GetString(-489469118));
                        fileStream.Write(bytes, 0, bytes.Length);
                    }
                }
                FileSystemHelper.RefreshLayout(packageFolder);
            }
        }
        // The second pass starts only after the first has finished, so every folder with the first
        // prefix is handled before any folder with the second.
        using (IEnumerator<DirectoryInfo> enumerator = packagesRoot.EnumerateDirectories().Where((DirectoryInfo x) => x.Name.StartsWith(ResourceStrings.GetString(-489472245), StringComparison.OrdinalIgnoreCase)).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                DirectoryInfo packageFolder = enumerator.Current;
                if (!excludedNames.Contains(packageFolder.Name))
                {
                    FileSystemHelper.ProcessDirectory(packageFolder, packagesRoot, false, channel, isUpdating);
                }
            }
        }
    }

    /// <summary>
    /// Same two-pass sync as SyncPrimaryFiles, run against the secondary install with its own
    /// failure message. A non-null channel is applied through ResolveSecondaryDirectory.
    /// </summary>
    public static void SyncSecondaryFiles(InstallManager.InstallChannel? channel, bool isUpdating)
    {
        DirectoryInfo installDirectory = InstallManager.ResolveSecondaryDirectory(channel);
        DirectoryInfo packagesRoot;
        if (installDirectory != null)
        {
            packagesRoot = new DirectoryInfo(installDirectory.FullName + ResourceStrings.GetString(-489469810));
        }
        else
        {
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468451));
            return;
        }
        if (packagesRoot == null || !packagesRoot.Exists)
        {
            return;
        }
        HashSet<string> excludedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        excludedNames.Add(ResourceStrings.GetString(-489487221));
        excludedNames.Add(ResourceStrings.GetString(-489468590));
        excludedNames.Add(ResourceStrings.GetString(-489468608));
        excludedNames.Add(ResourceStrings.GetString(-489473743));
        excludedNames.Add(ResourceStrings.GetString(-489468619));
        excludedNames.Add(ResourceStrings.GetString(-489468631));
        excludedNames.Add(ResourceStrings.GetString(-489468662));
        foreach (DirectoryInfo packageFolder in packagesRoot.EnumerateDirectories().Where((DirectoryInfo x) => x.Name.StartsWith(ResourceStrings.GetString(-489472252), StringComparison.OrdinalIgnoreCase)))
        {
            if (!excludedNames.Contains(packageFolder.Name))
            {
                FileSystemHelper.ProcessDirectory(packageFolder, packagesRoot, false, channel, isUpdating);
            }
            // As in the primary sync, the excluded folder is not processed but gets the marker
            // file if it lacks one, followed by a layout refresh.
            if (packageFolder.Name.Equals(ResourceStrings.GetString(-489468590), StringComparison.OrdinalIgnoreCase))
            {
                FileInfo fileInfo = new FileInfo(Path.Combine(packageFolder.FullName, ResourceStrings.GetString(-489468447)));
                if (!fileInfo.Exists)
                {
                    using (FileStream fileStream = fileInfo.Create())
                    {
                        byte[] bytes = new UTF8Encoding(true).GetBytes(ResourceStrings.GetString(-489469118));
                        fileStream.Write(bytes, 0, bytes.Length);
                    }
                }
                FileSystemHelper.RefreshLayout(packageFolder);
            }
        }
        // The second-prefix pass mirrors SyncPrimaryFiles, written with a query expression.
        foreach (DirectoryInfo packageFolder in from x in packagesRoot.EnumerateDirectories()
                                                 where x.Name.StartsWith(ResourceStrings.GetString(-489472245), StringComparison.OrdinalIgnoreCase)
                                                 select x)
        {
            if (!excludedNames.Contains(packageFolder.Name))
            {
                FileSystemHelper.ProcessDirectory(packageFolder, packagesRoot, false, channel, isUpdating);
            }
        }
    }

    /// <summary>
    /// Copies the top-level files that match a pattern from a source folder under AppData into a
    /// fixed subfolder of two targets. Each target comes from a registry value or, when that is
    /// empty, from a default under an environment-variable base. A file is copied when it is absent
    /// at the destination or its MD5 differs. A failure with one file is broadcast and skipped; any
    /// other exception is caught by the outer handler and broadcast.
    /// </summary>
    public static void CopyDataFiles()
    {
        try
        {
            // Falls back to a fixed base path when the environment variable is not set.
            string text = Environment.GetEnvironmentVariable(ResourceStrings.GetString(-489486961)) ?? ResourceStrings.GetString(-489468534);
            DirectoryInfo defaultPrimary = new DirectoryInfo(Path.Combine(text, ResourceStrings.GetString(-489487235)));
            DirectoryInfo defaultSecondary = new DirectoryInfo(Path.Combine(text, ResourceStrings.GetString(-489468813)));
            // The null default, together with the as-cast, turns a missing or non-string value
            // into null.
            string primaryPath = Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489469416), ResourceStrings.GetString(-489469228), null) as string;
            string secondaryPath = Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489468821), ResourceStrings.GetString(-489468893), null) as string;
            if (string.IsNullOrEmpty(secondaryPath))
            {
                ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468897));
            }
            if (string.IsNullOrEmpty(primaryPath))
            {
                ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468705));
            }
            // The list always has two entries in a fixed order, primary then secondary. Each empty
            // registry value is replaced by its default, and both missing values are broadcast
            // above.
            List<DirectoryInfo> targets = new List<DirectoryInfo>
            {
                new DirectoryInfo(string.IsNullOrEmpty(primaryPath) ? defaultPrimary.FullName : primaryPath),
                new DirectoryInfo(string.IsNullOrEmpty(secondaryPath) ? defaultSecondary.FullName : secondaryPath)
            };
            DirectoryInfo sourceDirectory = new DirectoryInfo(Path.Combine(FolderPaths.AppDataDirectory, ResourceStrings.GetString(-489468769), ResourceStrings.GetString(-489468792)));
            if (!sourceDirectory.Exists)
            {
                ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468038) + sourceDirectory.FullName + ResourceStrings.GetString(-489468069));
                return;
            }
            // GetFiles searches only the top level of the source folder, not its subfolders.
            string[] files = Directory.GetFiles(sourceDirectory.FullName, ResourceStrings.GetString(-489468102));
            if (files.Length == 0)
            {
                ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468114) + sourceDirectory.FullName + ResourceStrings.GetString(-489468069));
                return;
            }
            foreach (DirectoryInfo target in targets)
            {
                // A target folder is never created; a missing target is skipped without a message.
                if (!target.Exists)
                {
                    continue;
                }
                // DirectoryInfo.Create also creates any missing intermediate folders of the
                // three-segment path.
                DirectoryInfo destinationDirectory = new DirectoryInfo(Path.Combine(target.FullName, ResourceStrings.GetString(-489487221), ResourceStrings.GetString(-489486472), ResourceStrings.GetString(-489468150)));
                if (!destinationDirectory.Exists)
                {
                    destinationDirectory.Create();
                    ListenerRegistry.Broadcast(ResourceStrings.GetString(-489467908) + destinationDirectory.FullName);
                }
                foreach (string file in files)
                {
                    FileInfo sourceFile = new FileInfo(file);
                    FileInfo destinationFile = new FileInfo(Path.Combine(destinationDirectory.FullName, sourceFile.Name));
                    try
                    {
                        bool copy = true;
                        if (destinationFile.Exists)
                        {
                            string sourceHash = InstallManager.GetFileMd5(sourceFile.FullName);
                            string destinationHash = InstallManager.GetFileMd5(destinationFile.FullName);
                            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489467984) + target.FullName + ResourceStrings.GetString(-489467990) + sourceHash + ResourceStrings.GetString(-489468025) + destinationHash);
                            // Hashes are compared ignoring case, so equal digests leave copy false
                            // and the file is skipped; any difference triggers a copy.
                            copy = !sourceHash.Equals(destinationHash, StringComparison.OrdinalIgnoreCase);
                        }
                        if (copy)
                        {
                            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468294));
                            // Overwrite is true, so a destination file whose hash differs is
                            // replaced.
                            File.Copy(sourceFile.FullName, destinationFile.FullName, true);
                            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468333) + sourceFile.FullName + ResourceStrings.GetString(-489468353) + destinationFile.FullName);
                            // Both files are hashed again after the copy only to report the
                            // digests; the values are not compared.
                            string copiedSourceHash = InstallManager.GetFileMd5(sourceFile.FullName);
                            string copiedDestinationHash = InstallManager.GetFileMd5(destinationFile.FullName);
                            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468382) + target.FullName + ResourceStrings.GetString(-489467990) + copiedSourceHash + ResourceStrings.GetString(-489468025) + copiedDestinationHash);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure with one file is broadcast with the exception message, and the
                        // loop continues with the next file and target.
                        ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468385) + sourceFile.FullName + ResourceStrings.GetString(-489468191) + ex.Message);
                    }
                }
            }
        }
        catch (Exception ex2)
        {
            // Catches anything outside the per-file handler, such as registry or folder errors, so
            // this method does not throw to its caller.
            ListenerRegistry.Broadcast(ResourceStrings.GetString(-489468195) + ex2.Message);
        }
    }

    /// <summary>
    /// Computes the MD5 of the file's contents. BitConverter.ToString gives uppercase byte pairs
    /// joined by hyphens; one substring is then removed and the result lowercased. The file is
    /// opened for reading and closed when the hash is done.
    /// </summary>
    private static string GetFileMd5(string filePath)
    {
        using (MD5 md = MD5.Create())
        {
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                return BitConverter.ToString(md.ComputeHash(fileStream)).Replace(ResourceStrings.GetString(-489468266), string.Empty).ToLowerInvariant();
            }
        }
    }

    public static void ClearTempFolder()
    {
        // Passes a folder under AppDataDirectory to DirectoryTools.RecreateDirectory with false as
        // its second argument.
        DirectoryTools.RecreateDirectory(new DirectoryInfo(FolderPaths.AppDataDirectory + ResourceStrings.GetString(-489468258)), false);
    }

    /// <summary>
    /// Runs in a fixed order: primary sync, secondary sync, then ClearTempFolder. A non-null
    /// channel is applied by the first call and stays set for the second.
    /// </summary>
    public static void RunSyncAll(InstallManager.InstallChannel? channel, bool isUpdating)
    {
        InstallManager.SyncPrimaryFiles(channel, isUpdating);
        InstallManager.SyncSecondaryFiles(channel, isUpdating);
        InstallManager.ClearTempFolder();
    }
}
