/*
 * Finds a game's two possible install locations from per-user configuration files and then edits,
 * fills or cleans those locations, according to a process-wide edition value. Most install-facing
 * methods come in pairs: one reads under the roaming AppData folder and one under the local
 * AppData folder. Most of them resolve the install directory first and return early or skip when
 * it is missing. The edition lives in one static field, set by SetEdition or by an optional
 * edition argument, so a call made without an edition reuses whatever was set last.
 * Launch-configuration XML edits, package copying with a marker file and a link, hash-checked file
 * copying and cleanup report progress through ListenerHub.NotifyAll rather than through return
 * values.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;

public static partial class InstallManager
{
    /// <summary>
    /// Edition shared by every method in this class, read through GetEdition. Because it is static,
    /// a call that sets it changes how every later call behaves until it is set again.
    /// </summary>
    private static GameEdition currentEdition;

    public static GameEdition GetEdition()
    {
        return currentEdition;
    }

    public static void SetEdition(GameEdition edition)
    {
       currentEdition = edition;
    }

    /// <summary>
    /// Passing an edition stores it for later calls as well as this one; passing null keeps the
    /// stored edition. The result is the directory named in an edition-specific config file under
    /// AppData, or null after a notification when the edition is neither ins nor pro, the file is
    /// missing, no usable line is found or the named directory does not exist.
    /// </summary>
    public static DirectoryInfo ResolvePrimaryInstallDirectory(GameEdition? edition = null)
    {
        if (edition != null)
        {
            SetEdition(edition.Value);
        }
        string appData = StoragePaths.AppDataFolder;
        FileInfo configFile;
        // Only ins and pro have config locations; every other value takes the
        // notify-and-return-null branch below.
        if (GetEdition() == GameEdition.ins)
        {
            configFile = new FileInfo(appData + StringTable.GetString(-489472003));
        }
        else
        {
            if (GetEdition() == GameEdition.pro)
            {
                configFile = new FileInfo(appData + StringTable.GetString(-489472049));
            }
            else
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489472102));
                return null;
            }
        }
        // A missing config file is reported at the else branch, and the method falls through to
        // return null.
        if (configFile.Exists == true)
        {
            // Every line is lowercased and trimmed before it is tested, so the prefix checks are
            // effectively case-insensitive and the returned path is lowercase. Lines that begin
            // with the first marker are dropped. Of the rest, only lines that start with the key
            // prefix are kept. SingleOrDefault yields null when none match and throws
            // InvalidOperationException when two or more do. Replace then removes every occurrence
            // of the prefix, not only the leading one, before the final trim and token removal.
            string packagesPath = File.ReadAllLines(configFile.FullName).Select(line => line.ToLowerInvariant().Trim()).Where(line => !line.StartsWith(StringTable.GetString(-489472797))).Where(line => line.StartsWith(StringTable.GetString(-489472817))).SingleOrDefault()?.Replace(StringTable.GetString(-489472817), string.Empty)?.Trim()?.Replace(StringTable.GetString(-489476785), string.Empty);
            // Null means no line matched, because the ?. chain stops at SingleOrDefault. Empty
            // means the matching line held nothing after the prefix and token were stripped. Both
            // cases are reported the same way.
            if (string.IsNullOrEmpty(packagesPath) == true)
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489472432));
                return null;
            }
            DirectoryInfo packagesDirectory = new DirectoryInfo(packagesPath);
            if (packagesDirectory != null)
            {
                if (packagesDirectory.Exists == true)
                {
                    // This is the only success path; every other branch ends in the null return.
                    return packagesDirectory;
                }
                // The directory is named in the file but absent on disk; the notification includes
                // its full path so the mismatch can be seen.
                ListenerHub.NotifyAll(StringTable.GetString(-489472303) + packagesDirectory.FullName);
            }
            else
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489472486));
            }
        }
        else
        {
            ListenerHub.NotifyAll(StringTable.GetString(-489472347));
        }
        return null;
    }

    /// <summary>
    /// Mirrors ResolvePrimaryInstallDirectory but reads its config file from the local AppData
    /// folder and uses its own message strings. The line keys at the parsing step are shared with
    /// the primary method, so both config files are parsed by the same rules. A change to one
    /// parser should be made to the other.
    /// </summary>
    public static DirectoryInfo ResolveSecondaryInstallDirectory(GameEdition? edition = null)
    {
        if (edition != null)
        {
            SetEdition(edition.Value);
        }
        string localAppData = StoragePaths.LocalAppDataFolder;
        FileInfo configFile;
        if (GetEdition() == GameEdition.ins)
        {
            configFile = new FileInfo(localAppData + StringTable.GetString(-489475722));
        }
        else
        {
            if (GetEdition() == GameEdition.pro)
            {
                configFile = new FileInfo(localAppData + StringTable.GetString(-489475783));
            }
            else
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489475602));
                return null;
            }
        }
        if (configFile.Exists == true)
        {
            // Same filter, single-match rule and stripping as the primary parser, including the
            // InvalidOperationException when several lines match.
            string packagesPath = File.ReadAllLines(configFile.FullName).Select(line => line.ToLowerInvariant().Trim()).Where(line => !line.StartsWith(StringTable.GetString(-489472797))).Where(line => line.StartsWith(StringTable.GetString(-489472817))).SingleOrDefault()?.Replace(StringTable.GetString(-489472817), string.Empty)?.Trim()?.Replace(StringTable.GetString(-489476785), string.Empty);
            if (string.IsNullOrEmpty(packagesPath) == true)
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489475676));
                return null;
            }
            DirectoryInfo packagesDirectory = new DirectoryInfo(packagesPath);
            if (packagesDirectory != null)
            {
                if (packagesDirectory.Exists == true)
                {
                    return packagesDirectory;
                }
                ListenerHub.NotifyAll(StringTable.GetString(-489476059) + packagesDirectory.FullName);
            }
            else
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489475986));
            }
        }
        else
        {
            ListenerHub.NotifyAll(StringTable.GetString(-489476087));
        }
        return null;
    }

    /// <summary>
    /// Decides which install a running process belongs to by looking for either of two file names
    /// in the folder of its main module. Names are lowercased before the ordinal comparison, so a
    /// table entry matches only if it is lowercase itself. Reading MainModule needs access to the
    /// target process and throws when that access is not available. The folder is enumerated a
    /// second time only when the first name is not found, because || short-circuits.
    /// </summary>
    public static bool HasLauncherFiles(Process process)
    {
        FileInfo executable = new FileInfo(process.MainModule.FileName);
        if (executable.Directory.EnumerateFiles().Any(file => file.Name.ToLowerInvariant() == StringTable.GetString(-489472861)) == true || executable.Directory.EnumerateFiles().Any(file => file.Name.ToLowerInvariant() == StringTable.GetString(-489472867)) == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses resolution as an existence test while keeping the stored edition. A failed lookup still
    /// sends that method's failure notifications.
    /// </summary>
    public static bool HasPrimaryInstall()
    {
        GameEdition? edition = null;
        if (ResolvePrimaryInstallDirectory(edition) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Secondary counterpart of HasPrimaryInstall, with the same side effects.
    /// </summary>
    public static bool HasSecondaryInstall()
    {
        GameEdition? edition = null;
        if (ResolveSecondaryInstallDirectory(edition) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The choice between installs depends only on the files next to the process executable, not on
    /// which config file exists. When the primary marker files are absent, the secondary directory
    /// is returned, and that can still be null.
    /// </summary>
    public static DirectoryInfo DetectInstallFromProcess(Process process, GameEdition? edition = null)
    {
        if (edition != null)
        {
            SetEdition(edition.Value);
        }
        var isPrimary = HasLauncherFiles(process);
        // Reports which branch was taken before resolving, so the log shows the choice even when
        // resolution then fails.
        ListenerHub.NotifyAll(StringTable.GetString(-489475878) + (isPrimary == true ? StringTable.GetString(-489475930) : StringTable.GetString(-489475918)));
        if (isPrimary == true)
        {
            return ResolvePrimaryInstallDirectory();
        }
        return ResolveSecondaryInstallDirectory();
    }

    /// <summary>
    /// Unlike DetectInstallFromProcess, this probes the primary config itself. When the primary
    /// install exists, it is resolved twice, once by HasPrimaryInstall and once for the return
    /// value. When it is missing, its failure notifications appear before the secondary attempt.
    /// </summary>
    public static DirectoryInfo DetectInstallForEdition(GameEdition edition)
    {
        SetEdition(edition);
        var isPrimary = HasPrimaryInstall();
        ListenerHub.NotifyAll(StringTable.GetString(-489475878) + (isPrimary == true ? StringTable.GetString(-489475930) : StringTable.GetString(-489475918)));
        if (isPrimary == true)
        {
            return ResolvePrimaryInstallDirectory();
        }
        return ResolveSecondaryInstallDirectory();
    }

    /// <summary>
    /// Reads a client folder from the registry, reads a library list inside that folder, and scans
    /// each library's app folder for manifest files. It returns the id field of the first manifest
    /// that matches the current edition and whose executable exists, or an empty string otherwise.
    /// Registry.GetValue returns null when the key is missing and the given default when the value
    /// is missing, so both cases end in the empty-string return. The result is a manifest id value,
    /// not a path, and LaunchGame passes it on as a launch argument.
    /// </summary>
    public static string FindRegistryInstallPath()
    {
        Dictionary<string, string> manifest;
        string clientPath = Registry.GetValue(StringTable.GetString(-489475926), StringTable.GetString(-489475232), string.Empty) as string;
        if (string.IsNullOrEmpty(clientPath) == true)
        {
            return string.Empty;
        }
        DirectoryInfo clientDirectory = new DirectoryInfo(clientPath);
        if (clientDirectory != null)
        {
            if (clientDirectory.Exists == true)
            {
                FileInfo libraryFile = new FileInfo(clientDirectory.FullName + StringTable.GetString(-489475234));
                if (libraryFile != null)
                {
                    if (libraryFile.Exists == true)
                    {
                        // The order of the pipeline matters. A token is removed, then another
                        // token is replaced by the separator used below, and only then are lines
                        // filtered by prefix and split. Split(...).Last() keeps the text after the
                        // final separator: with separator S, a line "aSbSc" yields "c", and a line
                        // without S yields the whole line. The last Replace rewrites one sequence
                        // in that result. ToList reads the whole library file before any directory
                        // is visited.
                        foreach (var libraryPath in File.ReadLines(libraryFile.FullName).Select(line => line.Trim()).Select(line => line.Replace(StringTable.GetString(-489476785), string.Empty)).Select(line => line.Trim()).Select(line => line.Replace(StringTable.GetString(-489472137), StringTable.GetString(-489472132))).Select(line => line.Trim()).Where(line => line.ToLowerInvariant().StartsWith(StringTable.GetString(-489472156))).Select(line => line.Split(StringTable.GetString(-489472132), StringSplitOptions.None).Last()).Select(line => line.Replace(StringTable.GetString(-489472149), StringTable.GetString(-489480422))).ToList())
                        {
                           var appsDirectory = new DirectoryInfo(libraryPath + StringTable.GetString(-489475270));
                            if (appsDirectory != null)
                            {
                                if (appsDirectory.Exists == true)
                                {
                                    // Only files that match the search pattern directly in the
                                    // apps folder are read; subfolders are not searched.
                                    IEnumerable<FileInfo> manifestFiles = appsDirectory.EnumerateFiles(StringTable.GetString(-489475285));
                                    string expectedId = string.Empty;
                                    string expectedName = string.Empty;
                                    // The expected id and name are picked per edition. For any
                                    // other edition both stay empty, and a manifest that matches
                                    // with them leads to the empty-string return further down.
                                    if (GetEdition() == GameEdition.pro)
                                    {
                                        expectedName = StringTable.GetString(-489475297);
                                        expectedId = StringTable.GetString(-489475079);
                                    }
                                    else
                                    {
                                        if (GetEdition() == GameEdition.ins)
                                        {
                                            expectedName = StringTable.GetString(-489475093);
                                            expectedId = StringTable.GetString(-489475149);
                                        }
                                    }
                                    foreach (var manifestFile in manifestFiles)
                                    {
                                        // Each kept manifest line becomes a key and value: the
                                        // text before the first separator and the text after the
                                        // last, both lowercased. Only lines that begin with one of
                                        // three prefixes are kept. A manifest with the same key
                                        // twice makes ToDictionary throw ArgumentException, and
                                        // that ends the whole search with an exception. Because
                                        // values are lowercased, the comparisons below succeed
                                        // only when the expected strings are lowercase too.
                                        manifest = File.ReadAllLines(manifestFile.FullName).Select(line => line.Trim()).Select(line => line.Replace(StringTable.GetString(-489476785), string.Empty)).Select(line => line.Trim()).Select(line => line.Replace(StringTable.GetString(-489472137), StringTable.GetString(-489472132))).Select(line => line.Trim()).Where(line => line.ToLowerInvariant().StartsWith(StringTable.GetString(-489472176)) || line.ToLowerInvariant().StartsWith(StringTable.GetString(-489472188)) || line.ToLowerInvariant().StartsWith(StringTable.GetString(-489472181))).ToDictionary(line => line.Split(StringTable.GetString(-489472132), StringSplitOptions.None).First().ToLowerInvariant(), line => line.Split(StringTable.GetString(-489472132), StringSplitOptions.None).Last().ToLowerInvariant());
                                        var manifestName = manifest[StringTable.GetString(-489472188)];
                                        var manifestId = manifest[StringTable.GetString(-489472176)];
                                        // Either the id or the name matching is enough; both do
                                        // not have to agree.
                                        if ((manifest.ContainsKey(StringTable.GetString(-489472176)) == true && (manifestId == expectedId)) || (manifest.ContainsKey(StringTable.GetString(-489472188)) == true && (manifestName == expectedName)))
                                        {
                                            FileInfo executableFile;
                                            if (GetEdition() == GameEdition.ins)
                                            {
                                                // The executable path is built by plain
                                                // concatenation: the apps folder, a fixed segment,
                                                // the manifest's third field and an edition-specific
                                                // suffix.
                                                executableFile = new FileInfo(appsDirectory.FullName + StringTable.GetString(-489475163) + manifest[StringTable.GetString(-489472181)] + StringTable.GetString(-489475180));
                                            }
                                            else
                                            {
                                                if (GetEdition() == GameEdition.pro)
                                                {
                                                    executableFile = new FileInfo(appsDirectory.FullName + StringTable.GetString(-489475163) + manifest[StringTable.GetString(-489472181)] + StringTable.GetString(-489475189));
                                                }
                                                else
                                                {
                                                    return string.Empty;
                                                }
                                            }
                                            // A matching manifest whose executable is missing does
                                            // not stop the search; the loops go on to the next
                                            // manifest and library.
                                            if (executableFile != null)
                                            {
                                                if (executableFile.Exists == true)
                                                {
                                                    // The match is confirmed by an existing executable,
                                                    // and the manifest's id field is returned,
                                                    // lowercased like every other manifest value.
                                                    return manifest[StringTable.GetString(-489472176)];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Does nothing, and sends no notification, when no matching manifest is found or the client
    /// executable is missing. Otherwise it starts the client with a fixed argument prefix followed
    /// by the id.
    /// </summary>
    public static void LaunchGame()
    {
        string appId = FindRegistryInstallPath();
        if (string.IsNullOrEmpty(appId) == false)
        {
            // The client folder comes from the same registry value that FindRegistryInstallPath
            // read, with a fixed executable name appended.
            var clientExecutable = new FileInfo(new DirectoryInfo(Registry.GetValue(StringTable.GetString(-489475926), StringTable.GetString(-489475232), string.Empty) as string).FullName + StringTable.GetString(-489475478));
            if (clientExecutable.Exists == true)
            {
                Process.Start(clientExecutable.FullName, StringTable.GetString(-489475493) + appId);
            }
        }
    }

    /// <summary>
    /// Blocks until a key is pressed. Console.ReadKey throws InvalidOperationException when console
    /// input is redirected.
    /// </summary>
    public static void PauseForKeyPress()
    {
        Console.WriteLine(StringTable.GetString(-489475511));
        Console.ReadKey();
    }

    /// <summary>
    /// Edits the add-on entry in the primary install's launch-configuration XML. The mode is
    /// checked first, then the file is located by edition, loaded, and given exactly one add-on
    /// element. Three known child elements are then replaced with a set chosen by mode, and the
    /// file is saved. The first mode option leaves a missing file alone; the other three create the
    /// file from a template before editing it.
    /// </summary>
    public static void ApplyPrimaryConfig(string mode, FileInfo customFile, string customArguments)
    {
        XElement addonElement;
        // Lowercasing makes the mode case-insensitive, and a null mode becomes empty instead of
        // throwing here.
        mode = mode?.ToLowerInvariant() ?? string.Empty;
        // The comparison is ordinal against the lowercased mode, so only lowercase table options
        // can ever match. Any other value throws ArgumentException with the rejected mode in the
        // message.
        if (new string[] { StringTable.GetString(-489475555), StringTable.GetString(-489475584), StringTable.GetString(-489475353), StringTable.GetString(-489475364) }.Any(option => option == mode) == false)
        {
            throw new ArgumentException(StringTable.GetString(-489475387) + mode + StringTable.GetString(-489474728));
        }
        FileInfo launchConfig;
        XDocument document;
        if (GetEdition() == GameEdition.ins)
        {
            // DirectoryInfo.ToString returns the path it was built from, so the file path is plain
            // string concatenation and the table suffix supplies any separator.
            launchConfig = new FileInfo(new DirectoryInfo(StoragePaths.AppDataFolder + StringTable.GetString(-489474763)).ToString() + StringTable.GetString(-489474643));
        }
        else
        {
            if (GetEdition() == GameEdition.pro)
            {
                launchConfig = new FileInfo(new DirectoryInfo(StoragePaths.AppDataFolder + StringTable.GetString(-489474797)).ToString() + StringTable.GetString(-489474643));
            }
            else
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489474566));
                return;
            }
        }
        // A missing file with the first mode needs no change, so nothing is created. Any other
        // mode writes a template first so that XDocument.Load has a root to work on.
        // File.WriteAllText needs the containing folder to exist already.
        if (!launchConfig.Exists)
        {
            if (mode == StringTable.GetString(-489475555))
            {
                return;
            }
            else
            {
                File.WriteAllText(launchConfig.FullName, StringTable.GetString(-489474660));
            }
        }
        // Registering the code-pages provider makes legacy encodings available to the XML reader
        // on .NET Core, where only a few encodings are built in. Without it, a file whose
        // declaration names such an encoding fails to load.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        document = XDocument.Load(launchConfig.FullName);
        // The add-on element is found by a child's lowercased value. SingleOrDefault throws
        // InvalidOperationException if the file holds two such elements. The secondary variant
        // uses FirstOrDefault and edits the first one instead.
        addonElement = document.Root.Elements(StringTable.GetString(-489474928)).Where(x => x.Element(StringTable.GetString(-489472200))?.Value?.ToLowerInvariant() == StringTable.GetString(-489472209)).SingleOrDefault();
        if (addonElement == null)
        {
            // A fresh element is parsed from a template and appended, so every mode branch below
            // has an element to edit.
            addonElement = XElement.Parse(StringTable.GetString(-489474929));
            document.Root.Add(addonElement);
        }
        // Each branch first removes the same three children; ?.Remove skips any that are absent.
        // Running a mode again therefore replaces the entries instead of piling them up.
        if (mode == StringTable.GetString(-489475555))
        {
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474102)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474134)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474170)));
        }
        else if (mode == StringTable.GetString(-489475584))
        {
            FileInfo updaterFile = GetUpdaterFile();
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474460)));
            // The path is spliced into XML text before parsing, so an unescaped XML-special
            // character such as & or < in it makes XElement.Parse throw XmlException.
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474491) + updaterFile.FullName + StringTable.GetString(-489474506)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474504)));
        }
        else if (mode == StringTable.GetString(-489475353))
        {
            // FindGameExecutable prefers a command-line argument and otherwise derives the path
            // from the entry assembly's file name.
            FileInfo gameExecutable = FindGameExecutable();
            GetPatchFile();
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474460)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474491) + gameExecutable.FullName + StringTable.GetString(-489474506)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474559)));
        }
        else if (mode == StringTable.GetString(-489475364))
        {
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474460)));
            // Both the custom file path and the custom arguments are spliced into XML text, so
            // they need the same escaping as any other element content. The custom mode also
            // requires a non-null customFile.
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474491) + customFile.FullName + StringTable.GetString(-489474506)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474395) + customArguments + StringTable.GetString(-489474415)));
        }
        // Save rewrites the whole file. The success notification is sent only if loading, editing
        // and saving all completed without throwing.
        document.Save(launchConfig.FullName);
        ListenerHub.NotifyAll(StringTable.GetString(-489474422));
    }

    /// <summary>
    /// Same steps as ApplyPrimaryConfig, but the file lives under the local AppData folder and the
    /// existing add-on element is looked up with FirstOrDefault. With duplicate elements, only the
    /// first is edited and no exception is raised. Keep the two methods in step when changing
    /// either one.
    /// </summary>
    public static void ApplySecondaryConfig(string mode, FileInfo customFile, string customArguments)
    {
        XElement addonElement;
        mode = mode?.ToLowerInvariant() ?? string.Empty;
        if (new string[] { StringTable.GetString(-489475555), StringTable.GetString(-489475584), StringTable.GetString(-489475353), StringTable.GetString(-489475364) }.Any(option => option == mode) == false)
        {
            throw new ArgumentException(StringTable.GetString(-489469588) + mode + StringTable.GetString(-489474728));
        }
        FileInfo launchConfig;
        XDocument document;
        if (GetEdition() == GameEdition.ins)
        {
            launchConfig = new FileInfo(new DirectoryInfo(StoragePaths.LocalAppDataFolder + StringTable.GetString(-489469470)).ToString() + StringTable.GetString(-489474643));
        }
        else
        {
            if (GetEdition() == GameEdition.pro)
            {
                launchConfig = new FileInfo(new DirectoryInfo(StoragePaths.LocalAppDataFolder + StringTable.GetString(-489469535)).ToString() + StringTable.GetString(-489474643));
            }
            else
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489469854));
                return;
            }
        }
        if (!launchConfig.Exists)
        {
            if (mode == StringTable.GetString(-489475555))
            {
                return;
            }
            else
            {
                File.WriteAllText(launchConfig.FullName, StringTable.GetString(-489474660));
            }
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        document = XDocument.Load(launchConfig.FullName);
        // FirstOrDefault tolerates several matching elements and picks the first in document
        // order.
        addonElement = document.Root.Elements(StringTable.GetString(-489474928)).Where(x => x.Element(StringTable.GetString(-489472200))?.Value?.ToLowerInvariant() == StringTable.GetString(-489472209)).FirstOrDefault();
        if (addonElement == null)
        {
            addonElement = XElement.Parse(StringTable.GetString(-489474929));
            document.Root.Add(addonElement);
        }
        if (mode == StringTable.GetString(-489475555))
        {
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474102)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474134)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474170)));
        }
        else if (mode == StringTable.GetString(-489475584))
        {
            FileInfo updaterFile = GetUpdaterFile();
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474460)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474491) + updaterFile.FullName + StringTable.GetString(-489474506)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474504)));
        }
        else if (mode == StringTable.GetString(-489475353))
        {
            FileInfo gameExecutable = FindGameExecutable();
            GetPatchFile();
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474460)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474491) + gameExecutable.FullName + StringTable.GetString(-489474506)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474559)));
        }
        else if (mode == StringTable.GetString(-489475364))
        {
            addonElement.Element(StringTable.GetString(-489474074))?.Remove();
            addonElement.Element(StringTable.GetString(-489474071))?.Remove();
            addonElement.Element(StringTable.GetString(-489474084))?.Remove();
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474460)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474491) + customFile.FullName + StringTable.GetString(-489474506)));
            addonElement.Add(XElement.Parse(StringTable.GetString(-489474395) + customArguments + StringTable.GetString(-489474415)));
        }
        document.Save(launchConfig.FullName);
        ListenerHub.NotifyAll(StringTable.GetString(-489469931));
    }

    /// <summary>
    /// Removes the add-on element from the secondary launch configuration. It returns silently when
    /// the edition is neither ins nor pro or when the file does not exist.
    /// </summary>
    public static void RemoveSecondaryConfigEntry()
    {
        DirectoryInfo configDirectory;
        if (GetEdition() == GameEdition.ins)
        {
            configDirectory = new DirectoryInfo(StoragePaths.LocalAppDataFolder + StringTable.GetString(-489469470));
        }
        else
        {
            if (GetEdition() == GameEdition.pro)
            {
                configDirectory = new DirectoryInfo(StoragePaths.LocalAppDataFolder + StringTable.GetString(-489469535));
            }
            else
            {
                return;
            }
        }
        // The directory string and the file-name suffix are concatenated directly, as in
        // ApplySecondaryConfig, so both methods address the same file.
        FileInfo launchConfig = new FileInfo(configDirectory?.ToString() + StringTable.GetString(-489474643));
        if (launchConfig.Exists == false)
        {
            return;
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var document = XDocument.Load(launchConfig.FullName);
        XElement addonElement = document.Root.Elements(StringTable.GetString(-489474928)).Where(x => x.Element(StringTable.GetString(-489472200))?.Value?.ToLowerInvariant() == StringTable.GetString(-489472209)).FirstOrDefault();
        // Only the first matching element is removed per call. The file is saved even when nothing
        // was found, which rewrites it through the XML serializer.
        addonElement?.Remove();
        document.Save(launchConfig.FullName);
    }

    /// <summary>
    /// Primary counterpart of RemoveSecondaryConfigEntry. It also uses FirstOrDefault, so it
    /// removes one element even where ApplyPrimaryConfig would throw on duplicates.
    /// </summary>
    public static void RemovePrimaryConfigEntry()
    {
        DirectoryInfo configDirectory;
        if (GetEdition() == GameEdition.ins)
        {
            configDirectory = new DirectoryInfo(StoragePaths.AppDataFolder + StringTable.GetString(-489474763));
        }
        else
        {
            if (GetEdition() == GameEdition.pro)
            {
                configDirectory = new DirectoryInfo(StoragePaths.AppDataFolder + StringTable.GetString(-489474797));
            }
            else
            {
                return;
            }
        }
        FileInfo launchConfig = new FileInfo(configDirectory?.ToString() + StringTable.GetString(-489474643));
        if (launchConfig.Exists == false)
        {
            return;
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var document = XDocument.Load(launchConfig.FullName);
        XElement addonElement = document.Root.Elements(StringTable.GetString(-489474928)).Where(x => x.Element(StringTable.GetString(-489472200))?.Value?.ToLowerInvariant() == StringTable.GetString(-489472209)).FirstOrDefault();
        addonElement?.Remove();
        document.Save(launchConfig.FullName);
    }

    /// <summary>
    /// Removal runs only for installs whose directory still resolves under the stored edition. A
    /// config file left behind by a deleted install is not touched.
    /// </summary>
    public static void RemoveConfigEntries()
    {
        GameEdition? edition = null;
        if (ResolvePrimaryInstallDirectory(edition) != null)
        {
            RemovePrimaryConfigEntry();
        }
        // Resetting to null keeps the stored edition for the second lookup too.
        edition = null;
        if (ResolveSecondaryInstallDirectory(edition) != null)
        {
            RemoveSecondaryConfigEntry();
        }
    }

    /// <summary>
    /// Sets the edition once, then applies the same mode to every install that resolves; both can
    /// be updated in one call. Mode validation happens inside each apply method, so an invalid mode
    /// throws only if at least one install is found.
    /// </summary>
    public static void ApplyConfigForEdition(string mode, FileInfo customFile, string customArguments, GameEdition? edition = null)
    {
        if (edition != null)
        {
            SetEdition(edition.Value);
        }
        if (ResolvePrimaryInstallDirectory() != null)
        {
            ApplyPrimaryConfig(mode, customFile, customArguments);
        }
        if (ResolveSecondaryInstallDirectory() != null)
        {
            ApplySecondaryConfig(mode, customFile, customArguments);
        }
    }

    public static FileInfo GetUpdaterFile()
    {
        return null;
    }

    /// <summary>
    /// Returns the command-line argument's path when one is given. Otherwise it looks at the entry
    /// assembly's file: if the file has the second name it is returned as is; if it has the first
    /// name, a sibling with the second name is returned; any other name gives null.
    /// </summary>
    public static FileInfo FindGameExecutable()
    {
        // GetArgumentValue may return null; ?? turns that into empty, and empty means no override.
        string argumentPath = CommandLine2.GetArgumentValue(StringTable.GetString(-489469705)) ?? string.Empty;
        if (argumentPath != string.Empty)
        {
            return new FileInfo(argumentPath);
        }
        FileInfo entryFile = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
        if (entryFile.Name.ToLowerInvariant() == StringTable.GetString(-489469737))
        {
            // The whole full path is lowercased before Replace, and every occurrence of the first
            // name is replaced, including any in folder names. For example, an entry file
            // "D:\Tools\<first name>" becomes "d:\tools\<second name>".
            return new FileInfo(entryFile.FullName.ToLowerInvariant().Replace(StringTable.GetString(-489469737), StringTable.GetString(-489469745)));
        }
        else if (entryFile.Name.ToLowerInvariant() == StringTable.GetString(-489469745))
        {
            return entryFile;
        }
        return null;
    }

    public static FileInfo GetPatchFile()
    {
        return null;
    }

    /// <summary>
    /// Throws when the source folder is null or missing. For each immediate subfolder of the
    /// source, it computes a matching folder under the install's packages root and hands both to
    /// FileCopier. Then it makes sure a marker folder and marker file exist, works out a link
    /// location from the registry or a Documents-based default, clears whatever is at the link
    /// path, and passes the link path and linkTarget to ProcessRunner.
    /// </summary>
    public static void CopyToPrimaryInstall(DirectoryInfo sourceDirectory, DirectoryInfo linkTarget, GameEdition? edition, bool forceCopy)
    {
        if (sourceDirectory == null || sourceDirectory.Exists == false)
        {
            throw new Exception(StringTable.GetString(-489469785));
        }
        DirectoryInfo installDirectory = ResolvePrimaryInstallDirectory();
        if (installDirectory != null)
        {
            if (installDirectory.Exists == true)
            {
                foreach (var packageDirectory in sourceDirectory.EnumerateDirectories())
                {
                    // Paths are joined by concatenation rather than Path.Combine, so the table
                    // suffix supplies the separator between the install path and each package
                    // name.
                    DirectoryInfo packagesRoot = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469810));
                    DirectoryInfo targetDirectory = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469810) + packageDirectory.Name);
                    DirectoryInfo alternateDirectory = null;
                    // Only the pro edition looks for an alternate source folder next to the
                    // package's parent; the copier gets null when that folder does not exist.
                    if (GetEdition() == GameEdition.pro)
                    {
                        alternateDirectory = new DirectoryInfo(packageDirectory.Parent.FullName + StringTable.GetString(-489469060) + packageDirectory.Name);
                        if (alternateDirectory.Exists == false)
                        {
                            alternateDirectory = null;
                        }
                    }
                    FileCopier.gye(targetDirectory, packageDirectory, packagesRoot, alternateDirectory, edition, false);
                    FileCopier.gyg(packageDirectory, packagesRoot, true, edition, false);
                }
                DirectoryInfo markerDirectory = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469087));
                if (markerDirectory.Exists == false)
                {
                    markerDirectory.Create();
                }
                FileInfo markerFile = new FileInfo(markerDirectory.FullName + StringTable.GetString(-489479001));
                // The marker file is written only when it is missing, so existing content is kept.
                if (markerFile.Exists == false)
                {
                    using (FileStream stream = markerFile.Create())
                    {
                        // Although the encoding is built with the byte-order-mark flag, GetBytes
                        // returns only the encoded text; the mark would come only from GetPreamble
                        // or a writer that emits it.
                        byte[] content = new UTF8Encoding(true).GetBytes(StringTable.GetString(-489469118));
                        stream.Write(content, 0, content.Length);
                    }
                }
                FileCopier.gyf(markerDirectory);
                string defaultLocation = StoragePaths.DocumentsFolder + StringTable.GetString(-489469394);
                // Null means the registry key is missing and empty means the value is missing;
                // both count as unset. The default is then written back, so later runs and
                // CopyChangedFiles read the same location. Registry.SetValue creates the key if
                // needed.
                string linkLocation = Registry.GetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489469416), StringTable.GetString(-489469228), string.Empty) as string;
                if (linkLocation == null || linkLocation == string.Empty)
                {
                    Registry.SetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489469416), StringTable.GetString(-489469228), defaultLocation);
                    linkLocation = defaultLocation;
                }
                linkLocation += StringTable.GetString(-489469244);
                DirectoryInfo linkParent = new DirectoryInfo(linkLocation);
                if (linkParent.Exists == false)
                {
                    linkParent.Create();
                }
                DirectoryInfo link = new DirectoryInfo(linkParent.FullName + StringTable.GetString(-489469262));
                // A non-recursive Delete removes a link entry without touching its target, but
                // throws IOException if an ordinary folder with contents is at that path. Clearing
                // the path first means the ProcessRunner call starts with nothing there.
                if (link.Exists == true)
                {
                    link.Delete();
                }
                ProcessRunner.dje_zTPDE2GXUZKSD3JZ_ejd(link.FullName, linkTarget.FullName, ProcessRunner.LaunchMode.en);
            }
        }
    }

    /// <summary>
    /// Same steps as the primary copy.
    /// </summary>
    public static void CopyToSecondaryInstall(DirectoryInfo sourceDirectory, DirectoryInfo linkTarget, GameEdition? edition, bool forceCopy)
    {
        // Unlike the primary copy, the source folder is not checked first. A null source throws
        // NullReferenceException at the enumeration below, and a missing one throws
        // DirectoryNotFoundException there. The remaining steps match the primary copy, including
        // the shared registry value for the link location.
        DirectoryInfo installDirectory = ResolveSecondaryInstallDirectory();
        if (installDirectory != null)
        {
            if (installDirectory.Exists == true)
            {
                foreach (var packageDirectory in sourceDirectory.EnumerateDirectories())
                {
                    DirectoryInfo packagesRoot = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469810));
                    DirectoryInfo targetDirectory = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469810) + packageDirectory.Name);
                    DirectoryInfo alternateDirectory = null;
                    if (GetEdition() == GameEdition.pro)
                    {
                        alternateDirectory = new DirectoryInfo(packageDirectory.Parent.FullName + StringTable.GetString(-489469060) + packageDirectory.Name);
                        if (alternateDirectory.Exists == false)
                        {
                            alternateDirectory = null;
                        }
                    }
                    FileCopier.gye(targetDirectory, packageDirectory, packagesRoot, alternateDirectory, edition, false);
                    FileCopier.gyg(packageDirectory, packagesRoot, true, edition, false);
                }
                // The marker folder and file are placed under the secondary install by the same
                // rules as the primary copy.
                DirectoryInfo markerDirectory = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469087));
                if (markerDirectory.Exists == false)
                {
                    markerDirectory.Create();
                }
                FileInfo markerFile = new FileInfo(markerDirectory.FullName + StringTable.GetString(-489479001));
                if (markerFile.Exists == false)
                {
                    using (FileStream stream = markerFile.Create())
                    {
                        byte[] content = new UTF8Encoding(true).GetBytes(StringTable.GetString(-489469118));
                        stream.Write(content, 0, content.Length);
                    }
                }
                FileCopier.gyf(markerDirectory);
                // The link location is shared with the primary copy, so copying to both installs
                // recreates the same link each time.
                string defaultLocation = StoragePaths.DocumentsFolder + StringTable.GetString(-489469394);
                string linkLocation = Registry.GetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489469416), StringTable.GetString(-489469228), string.Empty) as string;
                if (linkLocation == null || linkLocation == string.Empty)
                {
                    Registry.SetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489469416), StringTable.GetString(-489469228), defaultLocation);
                    linkLocation = defaultLocation;
                }
                linkLocation += StringTable.GetString(-489469244);
                DirectoryInfo linkParent = new DirectoryInfo(linkLocation);
                if (linkParent.Exists == false)
                {
                    linkParent.Create();
                }
                DirectoryInfo link = new DirectoryInfo(linkParent.FullName + StringTable.GetString(-489469262));
                if (link.Exists == true)
                {
                    link.Delete();
                }
                ProcessRunner.dje_zTPDE2GXUZKSD3JZ_ejd(link.FullName, linkTarget.FullName, ProcessRunner.LaunchMode.en);
            }
        }
    }

    /// <summary>
    /// Resolves the primary install, setting the edition when one is given, and reports and returns
    /// when it is missing. It then makes two passes over the packages root, one per name prefix.
    /// Folders in the exclusion set are not passed to gyg. In the first pass, one particular folder
    /// always gets a marker file and a gyf call.
    /// </summary>
    public static void CleanPrimaryInstall(GameEdition? edition, bool force)
    {
        DirectoryInfo packagesRoot;
        DirectoryInfo installDirectory = ResolvePrimaryInstallDirectory(edition);
        if (installDirectory != null)
        {
            packagesRoot = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469810));
        }
        else
        {
            ListenerHub.NotifyAll(StringTable.GetString(-489469275));
            return;
        }
        if (packagesRoot != null)
        {
            if (packagesRoot.Exists == true)
            {
                // Names are compared with OrdinalIgnoreCase, so exclusion does not depend on
                // folder-name case. The folder that receives the marker is also in this set, so it
                // is marked but never passed to gyg.
                HashSet<string> excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { StringTable.GetString(-489487221), StringTable.GetString(-489468590), StringTable.GetString(-489468608), StringTable.GetString(-489473743), StringTable.GetString(-489468619), StringTable.GetString(-489468631), StringTable.GetString(-489468662) };
                // Only immediate subfolders whose names start with the first prefix are visited,
                // regardless of case.
                foreach (var directory in packagesRoot.EnumerateDirectories().Where(x => x.Name.StartsWith(StringTable.GetString(-489472252), StringComparison.OrdinalIgnoreCase)))
                {
                    if (!excluded.Contains(directory.Name))
                    {
                        FileCopier.gyg(directory, packagesRoot, false, edition, force);
                    }
                    if (directory.Name.Equals(StringTable.GetString(-489468590), StringComparison.OrdinalIgnoreCase))
                    {
                        // Path.Combine supplies the separator here, unlike the concatenated paths
                        // in the copy methods.
                        FileInfo markerFile = new FileInfo(Path.Combine(directory.FullName, StringTable.GetString(-489468447)));
                        if (!markerFile.Exists)
                        {
                            using (FileStream stream = markerFile.Create())
                            {
                                byte[] content = new UTF8Encoding(true).GetBytes(StringTable.GetString(-489469118));
                                stream.Write(content, 0, content.Length);
                            }
                        }
                        FileCopier.gyf(directory);
                    }
                }
                // The second pass has no marker handling; it only applies the same exclusion rule
                // to folders with the other prefix.
                foreach (var directory in packagesRoot.EnumerateDirectories().Where(x => x.Name.StartsWith(StringTable.GetString(-489472245), StringComparison.OrdinalIgnoreCase)))
                {
                    if (!excluded.Contains(directory.Name))
                    {
                        FileCopier.gyg(directory, packagesRoot, false, edition, force);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same two passes and exclusion set as CleanPrimaryInstall, applied to the secondary install's
    /// packages root.
    /// </summary>
    public static void CleanSecondaryInstall(GameEdition? edition, bool force)
    {
        DirectoryInfo packagesRoot;
        DirectoryInfo installDirectory = ResolveSecondaryInstallDirectory(edition);
        if (installDirectory != null)
        {
            packagesRoot = new DirectoryInfo(installDirectory.FullName + StringTable.GetString(-489469810));
        }
        else
        {
            ListenerHub.NotifyAll(StringTable.GetString(-489468451));
            return;
        }
        if (packagesRoot != null)
        {
            if (packagesRoot.Exists == true)
            {
                HashSet<string> excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { StringTable.GetString(-489487221), StringTable.GetString(-489468590), StringTable.GetString(-489468608), StringTable.GetString(-489473743), StringTable.GetString(-489468619), StringTable.GetString(-489468631), StringTable.GetString(-489468662) };
                foreach (var directory in packagesRoot.EnumerateDirectories().Where(x => x.Name.StartsWith(StringTable.GetString(-489472252), StringComparison.OrdinalIgnoreCase)))
                {
                    if (!excluded.Contains(directory.Name))
                    {
                        FileCopier.gyg(directory, packagesRoot, false, edition, force);
                    }
                    if (directory.Name.Equals(StringTable.GetString(-489468590), StringComparison.OrdinalIgnoreCase))
                    {
                        FileInfo markerFile = new FileInfo(Path.Combine(directory.FullName, StringTable.GetString(-489468447)));
                        if (!markerFile.Exists)
                        {
                            using (FileStream stream = markerFile.Create())
                            {
                                byte[] content = new UTF8Encoding(true).GetBytes(StringTable.GetString(-489469118));
                                stream.Write(content, 0, content.Length);
                            }
                        }
                        FileCopier.gyf(directory);
                    }
                }
                foreach (var directory in packagesRoot.EnumerateDirectories().Where(x => x.Name.StartsWith(StringTable.GetString(-489472245), StringComparison.OrdinalIgnoreCase)))
                {
                    if (!excluded.Contains(directory.Name))
                    {
                        FileCopier.gyg(directory, packagesRoot, false, edition, force);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the top-level files of one AppData folder into a fixed subfolder of two target
    /// locations. A file is copied only when the destination lacks it or their MD5 hashes differ.
    /// The targets come from two registry values, with ProgramData-based defaults when either is
    /// unset. A target folder that does not exist is skipped without a message. Per-file errors are
    /// reported and the loop goes on; any other error ends the method with one notification instead
    /// of an exception.
    /// </summary>
    public static void CopyChangedFiles()
    {
        try
        {
            // The environment variable takes precedence; the table fallback is used only when the
            // variable is undefined.
            string programData = Environment.GetEnvironmentVariable(StringTable.GetString(-489486961)) ?? StringTable.GetString(-489468534);
            DirectoryInfo defaultPrimary = new DirectoryInfo(Path.Combine(programData, StringTable.GetString(-489487235)));
            DirectoryInfo defaultSecondary = new DirectoryInfo(Path.Combine(programData, StringTable.GetString(-489468813)));
            // Passing null as the default means a missing value and a missing key both come back
            // as null, which IsNullOrEmpty treats the same way.
            string primaryLocation = Registry.GetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489469416), StringTable.GetString(-489469228), null) as string;
            string secondaryLocation = Registry.GetValue(StoragePaths.RegistryUserKey + StringTable.GetString(-489468821), StringTable.GetString(-489468893), null) as string;
            // Missing registry values are only reported; the defaults below still let the copy go
            // ahead.
            if (string.IsNullOrEmpty(secondaryLocation) == true)
            {
                string message = StringTable.GetString(-489468897);
                ListenerHub.NotifyAll(message);
            }
            if (string.IsNullOrEmpty(primaryLocation) == true)
            {
                string message = StringTable.GetString(-489468705);
                ListenerHub.NotifyAll(message);
            }
            // Targets are handled in this order. If both resolve to the same folder, the second
            // pass finds identical hashes and copies nothing.
            List<DirectoryInfo> targets = new List<DirectoryInfo>
            {
                new DirectoryInfo(string.IsNullOrEmpty(primaryLocation) ? defaultPrimary.FullName : primaryLocation),
                new DirectoryInfo(string.IsNullOrEmpty(secondaryLocation) ? defaultSecondary.FullName : secondaryLocation)
            };
            DirectoryInfo sourceDirectory = new DirectoryInfo(Path.Combine(StoragePaths.AppDataFolder, StringTable.GetString(-489468769), StringTable.GetString(-489468792)));
            if (sourceDirectory.Exists == false)
            {
                string message = StringTable.GetString(-489468038) + sourceDirectory.FullName + StringTable.GetString(-489468069);
                ListenerHub.NotifyAll(message);
                return;
            }
            // GetFiles reads only the top level of the source folder. The list is taken once and
            // reused for every target, so files added during the run are not picked up.
            string[] sourceFiles = Directory.GetFiles(sourceDirectory.FullName, StringTable.GetString(-489468102));
            if (sourceFiles.Length == 0)
            {
                ListenerHub.NotifyAll(StringTable.GetString(-489468114) + sourceDirectory.FullName + StringTable.GetString(-489468069));
                return;
            }
            foreach (var target in targets)
            {
                if (target.Exists == true)
                {
                    // Path.Combine joins the three fixed segments, and Create builds any missing
                    // intermediate folders.
                    var destinationDirectory = new DirectoryInfo(Path.Combine(target.FullName, StringTable.GetString(-489487221), StringTable.GetString(-489486472), StringTable.GetString(-489468150)));
                    if (destinationDirectory.Exists == false)
                    {
                        destinationDirectory.Create();
                        ListenerHub.NotifyAll(StringTable.GetString(-489467908) + destinationDirectory.FullName);
                    }
                    foreach (var sourcePath in sourceFiles)
                    {
                        var sourceFile = new FileInfo(sourcePath);
                        var destinationFile = new FileInfo(Path.Combine(destinationDirectory.FullName, sourceFile.Name));
                        try
                        {
                            bool needsCopy = true;
                            // When the destination exists, a copy is needed only if the hashes
                            // differ. Identical content gives equal hashes and the file is
                            // skipped; a single changed byte gives different hashes and the file
                            // is overwritten.
                            if (destinationFile.Exists == true)
                            {
                                string sourceHash = ComputeFileHash(sourceFile.FullName);
                                string destinationHash = ComputeFileHash(destinationFile.FullName);
                                ListenerHub.NotifyAll($"{StringTable.GetString(-489467984)}{target.FullName}{StringTable.GetString(-489467990)}{sourceHash}{StringTable.GetString(-489468025)}{destinationHash}");
                                needsCopy = !sourceHash.Equals(destinationHash, StringComparison.OrdinalIgnoreCase);
                            }
                            if (needsCopy == true)
                            {
                                ListenerHub.NotifyAll(StringTable.GetString(-489468294));
                                // The overwrite flag replaces an existing destination. The hashes
                                // are then computed again only to log them; their result does not
                                // change what happens next.
                                File.Copy(sourceFile.FullName, destinationFile.FullName, true);
                                ListenerHub.NotifyAll(StringTable.GetString(-489468333) + sourceFile.FullName + StringTable.GetString(-489468353) + destinationFile.FullName);
                                string copiedSourceHash = ComputeFileHash(sourceFile.FullName);
                                string copiedDestinationHash = ComputeFileHash(destinationFile.FullName);
                                ListenerHub.NotifyAll($"{StringTable.GetString(-489468382)}{target.FullName}{StringTable.GetString(-489467990)}{copiedSourceHash}{StringTable.GetString(-489468025)}{copiedDestinationHash}");
                            }
                        }
                        catch (Exception ex)
                        {
                            ListenerHub.NotifyAll(StringTable.GetString(-489468385) + sourceFile.FullName + StringTable.GetString(-489468191) + ex.Message);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ListenerHub.NotifyAll(StringTable.GetString(-489468195) + ex.Message);
        }
    }

    /// <summary>
    /// Hashes the whole file by streaming it through MD5 and is used only to detect changes between
    /// two copies. BitConverter.ToString returns hyphen-separated uppercase byte pairs; the Replace
    /// and ToLowerInvariant turn that into the form compared by CopyChangedFiles. Both streams are
    /// disposed even when reading throws.
    /// </summary>
    private static string ComputeFileHash(string path)
    {
        using (var md5 = MD5.Create())
        {
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace(StringTable.GetString(-489468266), string.Empty).ToLowerInvariant();
            }
        }
    }

    /// <summary>
    /// Passes a folder under AppData and false to FileSystemUtil.EnsureDirectory; what happens to
    /// that folder is decided there.
    /// </summary>
    public static void ClearInstallCache()
    {
        FileSystemUtil.EnsureDirectory(new DirectoryInfo(StoragePaths.AppDataFolder + StringTable.GetString(-489468258)), false);
    }

    /// <summary>
    /// Runs in a fixed order: primary clean, secondary clean, then the cache step. A non-null
    /// edition is stored by the first resolve and reused by the second. An exception in an earlier
    /// step stops the later ones.
    /// </summary>
    public static void RunFullCleanup(GameEdition? edition, bool force)
    {
        CleanPrimaryInstall(edition, force);
        CleanSecondaryInstall(edition, force);
        ClearInstallCache();
    }
}
