/*
 * Reads and rewrites an XML settings file whose location depends on the simulator kind selected in
 * AppContext.Current2 and on which of InstallManager's two directory lookups succeeds. LoadEntries
 * builds a ReportSettings from the child elements of each matched XML node. For entries whose name
 * contains a marker string, it also moves the stored path into the running assembly's directory
 * and saves the document back. UpdateEntryState writes one entry's enabled flag back by name
 * match, and RemoveMatchingEntries deletes entries by name. Every element name, XPath, log text
 * and toast text comes from ResourceStrings lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

internal sealed class ConfigStore
{
    /// <summary>
    /// Returns an empty list when no path can be resolved, when the entry query yields null, or
    /// when any exception is thrown. It returns null only when a path was resolved but the file
    /// does not exist, so callers must handle both results.
    /// </summary>
    public static List<ReportSettings> LoadEntries()
    {
        // Registers the code-pages provider so that Encoding.GetEncoding below can resolve
        // encodings beyond the few built into .NET.
        System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Set once any entry's path is rewritten; it decides whether the document is saved after
        // the loop.
        bool modified = false;
        FileInfo file = GetConfigFile();
        try
        {
            // GetConfigFile yields null when neither InstallManager lookup resolves a directory
            // for the selected channel.
            if (file == null)
            {
                Logger.Log(ResourceStrings.GetString(-489439530));
                ToastNotifier.ShowToast(ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489439598), false);
                return new List<ReportSettings>();
            }

            if (!file.Exists)
            {
                ToastNotifier.ShowToast(ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489442945), false);
                Logger.Log(ResourceStrings.GetString(-489442981) + (file.FullName ?? ResourceStrings.GetString(-489450571)));
                return null;
            }

            if (File.Exists(file.FullName))
            {
                XmlDocument document = new XmlDocument();
                // The file is read through a StreamReader with an encoding looked up by name
                // rather than left to XmlDocument's detection; this StreamReader constructor still
                // honours a byte-order mark if one is present.
                using (StreamReader reader = new StreamReader(file.FullName, Encoding.GetEncoding(ResourceStrings.GetString(-489443044))))
                {
                    document.Load(reader);
                }

                List<ReportSettings> entries = new List<ReportSettings>();
                // A query with no matches gives an empty node list, so the loop adds nothing and
                // an empty list is returned.
                XmlNodeList entryNodes = document.SelectNodes(ResourceStrings.GetString(-489443061));
                if (entryNodes == null)
                {
                    Logger.Log(ResourceStrings.GetString(-489442844));
                    return new List<ReportSettings>();
                }

                foreach (XmlNode entryNode in entryNodes)
                {
                    // Each entry starts with ReportSettings defaults. Child elements with
                    // unrecognised names are ignored, and if a name repeats, the last occurrence
                    // wins because each match calls the setter again.
                    ReportSettings entry = new ReportSettings();
                    foreach (XmlNode child in entryNode.ChildNodes)
                    {
                        string name = child.Name;
                        if (name == ResourceStrings.GetString(-489472200))
                        {
                            entry.SetAgentName(child.InnerText);
                        }
                        else if (name == ResourceStrings.GetString(-489474074))
                        {
                            bool enabled;
                            // TryParse accepts only "True" or "False" in any case, with
                            // surrounding whitespace allowed; any other text leaves enabled false,
                            // so a malformed value disables the entry.
                            bool.TryParse(child.InnerText, out enabled);
                            entry.SetIsEnabled(enabled);
                        }
                        else if (name == ResourceStrings.GetString(-489474071))
                        {
                            entry.SetAuthToken(child.InnerText);
                        }
                        else if (name == ResourceStrings.GetString(-489474084))
                        {
                            entry.SetServerAddress(child.InnerText);
                        }
                    }

                    // Only entries whose lower-cased name contains the marker get the path check
                    // and the status logs. The name is dereferenced directly, so a null name
                    // throws, and the catch then discards every entry.
                    if (entry.GetAgentName().ToLowerInvariant().Contains(ResourceStrings.GetString(-489442889)))
                    {
                        // Startpfad auf das Verzeichnis setzen, in dem die ausführbare Datei liegt.
                        string executableDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        // The auth-token value is treated as a file path, and only its directory
                        // part is compared with the executable's directory.
                        string configuredDirectory = Path.GetDirectoryName(entry.GetAuthToken());
                        // Wenn Tool in einem anderen Verzeichnis installiert wurde, den Startpfad anpassen
                        if (!String.IsNullOrEmpty(configuredDirectory) && !String.IsNullOrEmpty(executableDirectory) && !String.Equals(configuredDirectory, executableDirectory, StringComparison.OrdinalIgnoreCase))
                        {
                            // The comparison ignores case. For example, a stored C:\Old\tool.exe
                            // with the executable in D:\App sets this branch off, while
                            // C:\App\tool.exe with the executable in c:\app does not.
                            modified = true;

                            // The same element name used to read the token is looked up as a child
                            // XPath. If it is absent, the flag stays set and the unchanged
                            // document is still saved.
                            XmlNode pathNode = entryNode.SelectSingleNode(ResourceStrings.GetString(-489474071));
                            if (pathNode != null)
                            {
                                // The new value is the executable directory plus a fixed suffix,
                                // and the in-memory entry is updated to match, so the returned
                                // list and the saved file agree.
                                pathNode.InnerText = executableDirectory + ResourceStrings.GetString(-489442912);
                                entry.SetAuthToken(pathNode.InnerText);
                                Logger.Log(ResourceStrings.GetString(-489442940) + pathNode.InnerText, AppContext.Current2.IsSteamInstall(), false);
                            }
                        }
                        Logger.Log(ResourceStrings.GetString(-489443204) + entry.GetAuthToken());
                        if (entry.GetIsEnabled())
                        {
                            Logger.Log(ResourceStrings.GetString(-489443246) + entry.GetAgentName() + ResourceStrings.GetString(-489443296));
                        }
                        else
                        {
                            Logger.Log(ResourceStrings.GetString(-489442473) + entry.GetAgentName() + ResourceStrings.GetString(-489442500));
                        }
                    }
                    entries.Add(entry);
                }

                // The document is saved once, after all entries are processed. Save(path) takes
                // its encoding from the document's XML declaration, not from the reader used
                // above.
                if (modified)
                {
                    document.Save(file.FullName);
                }

                return entries;
            }

            return new List<ReportSettings>();
        }
        catch (Exception ex)
        {
            // The short message and the full exception text are both logged, the second through
            // the overload that also takes the install-type flag.
            Logger.Log(ResourceStrings.GetString(-489442547) + ex.Message);
            Logger.Log(ResourceStrings.GetString(-489442547) + ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            return new List<ReportSettings>();
        }
    }

    /// <summary>
    /// Delegates to the kind-specific overload using the currently selected simulator.
    /// </summary>
    private static FileInfo GetConfigFile()
    {
        return GetConfigFile(AppContext.Current2.GetSelectedSim().GetSimulatorKind());
    }

    /// <summary>
    /// Every kind except one maps to the same channel. The primary lookup is tried first, with the
    /// path built under AddonManager.GetAppDataPath(). The secondary lookup, under
    /// GetLocalAppDataPath(), is tried only when the primary returns null. If both return null, the
    /// result is null.
    /// </summary>
    private static FileInfo GetConfigFile(Simulators.SimulatorKind kind)
    {
        InstallManager.InstallChannel channel;
        if (kind == Simulators.SimulatorKind.MSFS2024)
        {
            channel = InstallManager.InstallChannel.Msfs2024;
        }
        else
        {
            channel = InstallManager.InstallChannel.Msfs2020;
        }

        DirectoryInfo directory = null;
        FileInfo file = null;
        if (InstallManager.ResolvePrimaryDirectory(channel) != null)
        {
            if (channel == InstallManager.InstallChannel.Msfs2020)
            {
                directory = new DirectoryInfo(Launcher.AddonManager.GetAppDataPath() + ResourceStrings.GetString(-489474763));
            }

            if (channel == InstallManager.InstallChannel.Msfs2024)
            {
                directory = new DirectoryInfo(Launcher.AddonManager.GetAppDataPath() + ResourceStrings.GetString(-489474797));
            }

            // No separator is inserted between the directory's string form and the file name, so
            // the two strings are joined exactly as they are.
            file = new FileInfo($"{directory}{ResourceStrings.GetString(-489474643)}");
        }
        else if (InstallManager.ResolveSecondaryDirectory(channel) != null)
        {
            if (channel == InstallManager.InstallChannel.Msfs2020)
            {
                directory = new DirectoryInfo(Launcher.AddonManager.GetLocalAppDataPath() + ResourceStrings.GetString(-489469470));
            }

            if (channel == InstallManager.InstallChannel.Msfs2024)
            {
                directory = new DirectoryInfo(Launcher.AddonManager.GetLocalAppDataPath() + ResourceStrings.GetString(-489469535));
            }

            file = new FileInfo($"{directory}{ResourceStrings.GetString(-489474643)}");
        }

        return file;
    }

    /// <summary>
    /// Builds a path only when the primary lookup succeeds and returns null otherwise. Unlike
    /// GetConfigFile, it starts from Environment.SpecialFolder.ApplicationData and has no secondary
    /// fallback. The file is not checked for existence.
    /// </summary>
    public static FileInfo GetAppDataConfigFile()
    {
        InstallManager.InstallChannel channel;
        if (AppContext.Current2.GetSelectedSim().GetSimulatorKind() == Simulators.SimulatorKind.MSFS2024)
        {
            channel = InstallManager.InstallChannel.Msfs2024;
        }
        else
        {
            channel = InstallManager.InstallChannel.Msfs2020;
        }

        FileInfo file = null;
        if (InstallManager.ResolvePrimaryDirectory(channel) != null)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folder = channel == InstallManager.InstallChannel.Msfs2024 ? ResourceStrings.GetString(-489475297) : ResourceStrings.GetString(-489442349);
            DirectoryInfo directory = new DirectoryInfo(appData + ResourceStrings.GetString(-489480422) + folder);
            file = new FileInfo($"{directory}{ResourceStrings.GetString(-489474643)}");
        }

        return file;
    }

    /// <summary>
    /// Depends only on the secondary lookup and returns null when it fails. The path is built under
    /// GetLocalAppDataPath(), with a channel-specific folder placed between two fixed segments.
    /// </summary>
    public static FileInfo GetPackagedConfigFile()
    {
        InstallManager.InstallChannel channel;
        if (AppContext.Current2.GetSelectedSim().GetSimulatorKind() == Simulators.SimulatorKind.MSFS2024)
        {
            channel = InstallManager.InstallChannel.Msfs2024;
        }
        else
        {
            channel = InstallManager.InstallChannel.Msfs2020;
        }

        FileInfo file = null;
        if (InstallManager.ResolveSecondaryDirectory(channel) != null)
        {
            string folder = channel == InstallManager.InstallChannel.Msfs2024 ? ResourceStrings.GetString(-489442430) : ResourceStrings.GetString(-489442384);
            DirectoryInfo directory = new DirectoryInfo(Launcher.AddonManager.GetLocalAppDataPath() + ResourceStrings.GetString(-489442710) + folder + ResourceStrings.GetString(-489442725));
            file = new FileInfo($"{directory}{ResourceStrings.GetString(-489474643)}");
        }

        return file;
    }

    /// <summary>
    /// Rewrites the enabled flag of an entry whose name element exactly and case-sensitively equals
    /// the given entry's name, then saves the whole file even if nothing matched. Every exception
    /// is swallowed, so the caller gets no signal when nothing was written.
    /// </summary>
    public static void UpdateEntryState(ReportSettings entry)
    {
        FileInfo file = GetConfigFile();
        try
        {
            if (file != null && !file.Exists)
            {
                ToastNotifier.ShowToast(ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489442945), false);
                return;
            }

            XmlDocument document = new XmlDocument();
            document.Load(file.FullName);
            foreach (XmlNode entryNode in document.SelectNodes(ResourceStrings.GetString(-489442743)))
            {
                XmlNode nameNode = entryNode.SelectSingleNode(ResourceStrings.GetString(-489472200));
                if (nameNode != null && nameNode.InnerText == entry.GetAgentName())
                {
                    XmlNode enabledNode = entryNode.SelectSingleNode(ResourceStrings.GetString(-489474074));
                    if (enabledNode != null)
                    {
                        // bool.ToString writes "True" or "False", which bool.TryParse in
                        // LoadEntries reads back.
                        enabledNode.InnerText = entry.GetIsEnabled().ToString();
                        // The search stops at the first matching entry that has an enabled
                        // element; a match lacking one lets the search continue to later entries.
                        break;
                    }
                }
            }

            document.Save(file.FullName);
        }
        catch (Exception)
        {
            // Exception wird ignoriert
        }
    }

    /// <summary>
    /// Deletes every entry whose lower-cased name element contains a marker string, in the file for
    /// the given kind rather than the selected one. A missing name element is read as an empty
    /// name.
    /// </summary>
    public static void RemoveMatchingEntries(Simulators.SimulatorKind kind)
    {
        FileInfo file = GetConfigFile(kind);
        try
        {
            if (file == null || !file.Exists)
            {
                return;
            }

            XmlDocument document = new XmlDocument();
            document.Load(file.FullName);
            XmlNodeList entryNodes = document.SelectNodes(ResourceStrings.GetString(-489442743));
            if (entryNodes == null)
            {
                return;
            }

            bool removed = false;
            foreach (XmlNode entryNode in entryNodes)
            {
                if ((entryNode.SelectSingleNode(ResourceStrings.GetString(-489472200))?.InnerText ?? string.Empty).ToLowerInvariant().Contains(ResourceStrings.GetString(-489472209)))
                {
                    entryNode.ParentNode?.RemoveChild(entryNode);
                    removed = true;
                }
            }

            // The file is saved and the removal logged only when at least one node was removed, so
            // an untouched file is not rewritten.
            if (removed)
            {
                document.Save(file.FullName);
                Logger.Log($"{ResourceStrings.GetString(-489442798)}{kind}{ResourceStrings.GetString(-489442585)}");
            }
        }
        catch (Exception ex)
        {
            // Errors are logged with the simulator kind and the exception message and are not
            // rethrown.
            Logger.Log($"{ResourceStrings.GetString(-489442609)}{kind}{ResourceStrings.GetString(-489442645)}{ex.Message}");
        }
    }
}
