/*
 * Installs or updates an add-on package in a flight simulator by comparing local files with a
 * server file list and downloading only what differs. InstallAsync drives the whole run. It loads
 * release data and records the simulator paths in fields, then may try a cached full archive. Next
 * it scans local folders in parallel into lines of path plus MD5, subtracts them from the server
 * list, filters by simulator type, and asks ActivationService for an archive URL.
 * DownloadAndExtractAsync downloads, checks, unzips and copies that archive to mapped locations;
 * afterwards InstallAsync creates links, patches files, writes registry values and creates
 * folders. Progress is one static running total, and product, simulator and the two path fields
 * must be set before any scan, mapping or deploy helper runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using AddonManager;

/// <summary>
/// Per-install state lives in instance fields, but the progress total is a static field, so two
/// installers running at once share one running total.
/// </summary>
public sealed class LiveryInstaller3
{
    /// <summary>
    /// Receives the running total after each increment, not the increment itself, with a status
    /// message; during scans it is called from Parallel.ForEach worker threads.
    /// </summary>
    public delegate void ProgressHandler(int progress, string message);

    /// <summary>
    /// Running progress total shared by all instances; InstallAsync and DownloadAndExtractAsync set
    /// it back to zero at the start of each phase, and ReportProgress adds to it.
    /// </summary>
    private static int totalProgress;

    private static bool unusedFlag;

    /// <summary>
    /// Release data for the current channel and package, loaded at the start of InstallAsync; its
    /// current release is sent with every server lookup and written to the registry.
    /// </summary>
    private readonly UpdateInfo2 updateInfo = new UpdateInfo2();

    /// <summary>
    /// Root used to turn scanned full paths into relative ones; it comes from the simulator's dds
    /// folder, or from deg when dfg is true, and PrepareInstallJob reads it.
    /// </summary>
    public string simulatorPath;

    /// <summary>
    /// Local file lines made of a relative path, a table separator and the file's lowercase MD5;
    /// ScanInstalledFiles fills it and GetMissingFiles compares it line by line with the server
    /// list.
    /// </summary>
    public List<string> installedFileList = new List<string>();

    public bool isFlagged;

    /// <summary>
    /// Version taken from updateInfo and passed as text to every ActivationService call, to the
    /// file list fetch and to MachineReporter, so it must be set before any of them.
    /// </summary>
    public System.Version installerVersion;

    public List<string> pendingFiles = new List<string>();

    /// <summary>
    /// Normalized full path of the simulator's dds folder; it is the scan base for the one
    /// specially named package and a copy target root in DeployExtractedFiles.
    /// </summary>
    public string simulatorFolderPath;

    /// <summary>
    /// One client serves every file list fetch; the 20 second timeout bounds each attempt in
    /// FetchFileListAsync, and a timed-out attempt counts as an exception and is retried after a
    /// back-off.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient
    {
        Timeout = TimeSpan.FromSeconds(20.0)
    };

    /// <summary>
    /// Rewrite rules for MapServerPaths: an entry containing a key has that key replaced by the
    /// value, and only the first matching key in enumeration order is used. Pairs whose key and
    /// value are equal leave the text unchanged but still keep the entry out of the fallback branch
    /// that adds a prefix.
    /// </summary>
    private static readonly Dictionary<string, string> pathReplacements = new Dictionary<string, string>
    {
        { StringTable.GetString(-489545251), StringTable.GetString(-489545251) },
        { StringTable.GetString(-489545279), StringTable.GetString(-489545279) },
        { StringTable.GetString(-489545284), StringTable.GetString(-489545314) },
        { StringTable.GetString(-489545603), StringTable.GetString(-489545635) },
        { StringTable.GetString(-489545669), StringTable.GetString(-489545698) },
        { StringTable.GetString(-489551217), StringTable.GetString(-489551217) },
        { StringTable.GetString(-489545485), StringTable.GetString(-489545485) },
        { StringTable.GetString(-489545499), StringTable.GetString(-489545499) },
        { StringTable.GetString(-489545505), StringTable.GetString(-489545505) },
        { StringTable.GetString(-489545521), StringTable.GetString(-489545521) },
        { StringTable.GetString(-489545542), StringTable.GetString(-489545542) }
    };

    /// <summary>
    /// Package of the current InstallAsync call; the scan, mapping and copy helpers read its name,
    /// livery name, modular flag and UiName from here, so it must be set before they run.
    /// </summary>
    private AddonPackage product;

    /// <summary>
    /// Simulator of the current InstallAsync call; many helpers read its type and folders through
    /// this field instead of taking a parameter.
    /// </summary>
    private Simulator simulator;

    /// <summary>
    /// Archive file name taken from the download URL; DownloadAndExtractAsync sets it and derives
    /// the extract folder name from it.
    /// </summary>
    private string archivePath;

    /// <summary>
    /// Package that the later install steps act on, set through SetActiveProduct before the partial
    /// download and again inside DownloadAndExtractAsync; during a run it holds the same package as
    /// product.
    /// </summary>
    private AddonPackage activeProduct;

    /// <summary>
    /// Simulator read back through GetTargetSimulator in the link, patch and copy steps; it is set
    /// to the same simulator as the simulator field.
    /// </summary>
    private Simulator targetSimulator;

    /// <summary>
    /// Multicast delegate of progress listeners, changed only through the compare-and-swap loops
    /// below so that concurrent adds and removes do not overwrite each other.
    /// </summary>
    private ProgressHandler progressChanged;

    /// <summary>
    /// Count of files hashed by this instance, advanced atomically by ReportScanProgress across
    /// parallel scan threads.
    /// </summary>
    private int scannedFileCount;

    public string GetArchivePath()
    {
        return archivePath;
    }

    public void SetArchivePath(string path)
    {
        archivePath = path;
    }

    public AddonPackage GetActiveProduct()
    {
        return activeProduct;
    }

    public void SetActiveProduct(AddonPackage package)
    {
        activeProduct = package;
    }

    public Simulator GetTargetSimulator()
    {
        return targetSimulator;
    }

    public void SetTargetSimulator(Simulator sim)
    {
        targetSimulator = sim;
    }

    /// <summary>
    /// Adds the handler without a lock. The loop builds a new delegate from the value it read and
    /// stores it only if the field still holds that value. If another thread changed the field
    /// first, CompareExchange returns the newer value and the loop tries again with it.
    /// </summary>
    public void AddProgressListener(ProgressHandler handler)
    {
        ProgressHandler current = progressChanged;
        ProgressHandler comparand;
        do
        {
            comparand = current;
            ProgressHandler value = (ProgressHandler)Delegate.Combine(comparand, handler);
            current = Interlocked.CompareExchange(ref progressChanged, value, comparand);
        }
        while (current != comparand);
    }

    /// <summary>
    /// Removes the handler with the same retry loop; removing a handler that was never added leaves
    /// the delegate unchanged, and removing the last one sets the field to null, which
    /// ReportProgress checks.
    /// </summary>
    public void RemoveProgressListener(ProgressHandler handler)
    {
        ProgressHandler current = progressChanged;
        ProgressHandler comparand;
        do
        {
            comparand = current;
            ProgressHandler value = (ProgressHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref progressChanged, value, comparand);
        }
        while (current != comparand);
    }

    /// <summary>
    /// Runs the install in a fixed order: logging, path setup, licence check, optional cached full
    /// download, local scan, server list fetch, obsolete file removal, missing file computation and
    /// filtering, sanity checks, partial download, and post-install steps. Many failures end the
    /// method early with a plain return, often by throwing and catching inside the same method.
    /// Among the errors that do reach the caller are the incomplete-install check and a failed
    /// deploy after the partial download.
    /// </summary>
    public async Task InstallAsync(ProductManager.ReleaseChannel channel, AddonPackage package, Simulator sim, CancellationToken cancellationToken)
    {
        // Starts from an empty local list so that lines from an earlier run of the same instance
        // are not compared; PrepareInstallJob replaces the list later.
        installedFileList = new List<string>();
        AppContext.AppContext.SetStartupEnabled(false);
        // Loads release data for the channel, package name and latest server version;
        // installerVersion is read from it below, and DescribeVersion uses that value.
        updateInfo.Load(channel, package.Name, package.LatestServerVersion);
        product = package;
        product.IsSimInstalled(sim.ddg());
        simulator = sim;
        FileLogger.Log(StringTable.GetString(-489547902) + package.Name + StringTable.GetString(-489548167));
        installerVersion = updateInfo.GetVersion();

        // Local function that captures sim, installerVersion and updateInfo. It is only called
        // after installerVersion is assigned; moving that assignment below the switch would log an
        // empty or earlier version.
        string DescribeVersion(System.Version productVersion)
        {
            return StringTable.GetString(-489548184) + productVersion + StringTable.GetString(-489548213) + sim.SimName + StringTable.GetString(-489548243) + installerVersion + StringTable.GetString(-489548277) + updateInfo.GetCurrentRelease();
        }

        string versionMessage;
        // Picks the package version field that matches the simulator type; FSX, v6, None and any
        // other type give no message, so nothing is logged for them.
        switch (simulator.ddg())
        {
            case Simulator.SimType.v5:
                versionMessage = DescribeVersion(package.Versionv5);
                break;
            case Simulator.SimType.v4:
                versionMessage = DescribeVersion(package.Versionv4);
                break;
            case Simulator.SimType.MSFS:
                versionMessage = DescribeVersion(package.VersionMsfs);
                break;
            case Simulator.SimType.MSFS2024:
                versionMessage = DescribeVersion(package.VersionMsfs2024);
                break;
            default:
                versionMessage = null;
                break;
        }
        if (versionMessage != null)
        {
            FileLogger.Log(versionMessage);
        }

        try
        {
            // Sets the two path fields that PrepareInstallJob and the scanners depend on. When dds
            // returns null, both fields keep their previous values. Any exception here ends the
            // install silently before progress starts.
            if (simulator.dds() != null)
            {
                simulatorPath = simulator.dds().FullName;
                // Where dfg is true the scan root switches to deg, while simulatorFolderPath still
                // points at dds.
                if (simulator.dfg())
                {
                    simulatorPath = simulator.deg().ToString();
                }
                simulatorFolderPath = FileUtilities.NormalizePath(simulator.dds().FullName);
            }
            FileLogger.Log(StringTable.GetString(-489548049) + simulator.ddg() + StringTable.GetString(-489548106) + simulator.ddo());
        }
        catch (Exception)
        {
            return;
        }

        // Progress restarts at zero, and the first report passes 0, so listeners see 0 with the
        // opening message.
        totalProgress = 0;
        ReportProgress(0, StringTable.GetString(-489548102));
        try
        {
            // A package without a valid licence is refused unless it is a Utility. The exception
            // is caught right away and the method returns, so the caller gets no error, only the
            // progress message.
            if (!package.ValidLicence && package.ProdType != AddonPackage.ProductCategory.Utility)
            {
                ReportProgress(0, StringTable.GetString(-489548119));
                throw new Exception(package.Name + StringTable.GetString(-489548158));
            }
        }
        catch (Exception)
        {
            return;
        }

        // The one specially named package gets an extra progress step here and, further on, its
        // own scan base, server-list filtering and local path remapping.
        if (package.Name == StringTable.GetString(-489551205))
        {
            ReportProgress(1, StringTable.GetString(-489543332));
        }

        // With the default action type, the installer first asks ActivationService for a cached
        // archive URL and tries a full download. If that download fails, the method returns true
        // and the install ends. If it succeeds, the method returns false and the install carries
        // on to the file comparison.
        if (package.ActionType == default)
        {
            ReportProgress(1, StringTable.GetString(-489543381));
            FileLogger.Log(StringTable.GetString(-489543415) + package.ReadRegistryVersion(package.SimType) + StringTable.GetString(-489543237) + package.LatestServerVersion);
            string cachedUrl = await ActivationService.LookupCachedValueAsync(package.Name, updateInfo.GetCurrentRelease().ToString(), installerVersion.ToString());
            try
            {
                // A given table string or an empty value means there is no cached archive. A
                // malformed URL makes new Uri throw, and errors rethrown by the deploy step end up
                // in the same place. Both land in the catch, are logged, and let the incremental
                // path run.
                if (cachedUrl != StringTable.GetString(-489463889) && !string.IsNullOrEmpty(cachedUrl))
                {
                    Uri cachedUri = new Uri(cachedUrl);
                    if (await DownloadAndExtractAsync(package, cachedUri, cachedUrl, cancellationToken).ConfigureAwait(false))
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogMessage(StringTable.GetString(-489455294) + cachedUrl, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                FileLogger.LogMessage(StringTable.GetString(-489543249) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }

        // Progress restarts for the comparison phase.
        totalProgress = 0;
        ReportProgress(1, StringTable.GetString(-489543283));
        // Scans every local folder of the package into installedFileList; the method always
        // returns 1, so the branch below that computes missing files always runs.
        int prepareResult = PrepareInstallJob(package);
        List<string> missingFiles = new List<string>();
        ReportProgress(1, StringTable.GetString(-489543600));
        // Fetches the server's file list. An empty list ends the install silently below, whatever
        // the cause: no URL, HTTP errors, cancellation or an empty body.
        List<string> serverFiles = await FetchFileListAsync(updateInfo.GetCurrentRelease().ToString(), package.Name, installerVersion.ToString(), cancellationToken);
        try
        {
            if (serverFiles.Count == 0)
            {
                FileLogger.Log(package.Name + StringTable.GetString(-489543622));
                throw new Exception(package.Name + StringTable.GetString(-489543622));
            }
        }
        catch (Exception)
        {
            return;
        }

        ReportProgress(1, StringTable.GetString(-489543432));
        // A marker line splits the server list: lines before it are current files, and the marker
        // with every line after it names obsolete files. For example, [a, b, c, M, d, e] with the
        // marker at index 3 gives current [a, b, c] and obsolete [d, e] once marker lines are
        // removed. Obsolete files are deleted from disk before missing files are worked out.
        int obsoleteIndex = serverFiles.FindIndex(line => line.Contains(StringTable.GetString(-489549754)));
        if (obsoleteIndex != -1)
        {
            List<string> currentFiles = serverFiles.Take(obsoleteIndex).ToList();
            List<string> obsoleteFiles = serverFiles.Skip(obsoleteIndex).ToList();
            obsoleteFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549754)));
            // Lines equal to a given table string, and null lines, are dropped from both halves,
            // so they are neither deleted nor requested.
            obsoleteFiles.RemoveAll(line => line == StringTable.GetString(-489480228) || line == null);
            currentFiles.RemoveAll(line => line == StringTable.GetString(-489480228) || line == null);
            RemoveObsoleteFiles(obsoleteFiles);
            serverFiles = currentFiles;
        }

        ReportProgress(1, StringTable.GetString(-489543460));
        if (prepareResult == 1)
        {
            // For the specially named package, server lines with a prefix chosen by the simulator
            // type name are removed. Local paths are also rewritten into the server layout, so
            // both lists share one form before the set difference.
            if (package.Name == StringTable.GetString(-489551205))
            {
                serverFiles = RemoveFilesForSimulator(serverFiles, sim.ddg().ToString());
                installedFileList = RemapSimulatorPaths(installedFileList);
            }
            // Local lines end with the file hash, so a server line only matches when its whole
            // text, hash part included, is identical.
            missingFiles = GetMissingFiles(serverFiles, installedFileList);
        }
        // Drops lines for certain files that already exist in the simulator's deg folder, and
        // lines that name excluded files.
        missingFiles = FilterExistingFiles(sim, missingFiles);

        // Removes lines holding certain marker strings. With a hardware panel on a simulator where
        // dfg is false, two markers are dropped. Otherwise the simulator type decides which
        // markers go; FSX, v6 and None match no case and keep every line. MapServerPaths repeats
        // similar checks on request paths ending in one table string.
        if (AppContext.AppContext.HardwarePanel && !simulator.dfg())
        {
            missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549751)));
            missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549768)));
        }
        else
        {
            switch (simulator.ddg())
            {
                case Simulator.SimType.v4:
                    missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549751)));
                    missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549781)));
                    break;
                case Simulator.SimType.v5:
                    missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549768)));
                    missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549781)));
                    break;
                case Simulator.SimType.MSFS:
                case Simulator.SimType.MSFS2024:
                    missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549768)));
                    missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549781)));
                    missingFiles.RemoveAll(line => line.Contains(StringTable.GetString(-489549751)));
                    break;
            }
        }

        try
        {
            // Aborts when more than half of the server list is missing for a Libs package other
            // than the specially named one. With 200 server lines, 101 missing lines pass both the
            // 50 and the 100 thresholds and stop the install, while 100 missing lines do not,
            // since 100 is not greater than 100. A toast and log lines come before the silent
            // return.
            if (missingFiles.Count > serverFiles.Count * 0.25 && package.Name != StringTable.GetString(-489551205) && missingFiles.Count > serverFiles.Count * 0.5 && package.Aircraft == ProductManager.AircraftType.Libs)
            {
                ToastNotifier.ShowToast(StringTable.GetString(-489543494), StringTable.GetString(-489543526) + package.UiName + StringTable.GetString(-489542826), false);
                FileLogger.Log(StringTable.GetString(-489543526) + package.UiName + StringTable.GetString(-489542826));
                FileLogger.LogMessage(StringTable.GetString(-489542848) + missingFiles.Count + StringTable.GetString(-489542854) + package.UiName, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                throw new Exception(package.UiName + StringTable.GetString(-489542872));
            }
        }
        catch (Exception)
        {
            return;
        }

        bool installationIncomplete = false;
        // Extra check on simulators where dfg is true, for packages that are neither Libs nor
        // modular. More than 500 missing lines containing a given table string, compared
        // case-insensitively, mark the install incomplete; 501 lines, for example, do so. A
        // missing shared folder under the sim's ddw path has the same effect.
        if (sim.dfg() && package.Aircraft != ProductManager.AircraftType.Libs && !package.IsModular)
        {
            List<string> simFiles = missingFiles.Where(line => line.Contains(StringTable.GetString(-489549798), StringComparison.OrdinalIgnoreCase)).ToList();
            if (simFiles.Count > 500)
            {
                FileLogger.Log(StringTable.GetString(-489542705) + simFiles.Count + StringTable.GetString(-489542721) + package.UiName + StringTable.GetString(-489543081) + package.UiName + StringTable.GetString(-489542826));
                installationIncomplete = true;
            }
            FileLogger.Log(StringTable.GetString(-489543115) + package.UiName + StringTable.GetString(-489543151) + simFiles.Count);
            string packagesPath = sim.ddw().FullName;
            if (!Directory.Exists(Path.Combine(packagesPath, StringTable.GetString(-489478590), StringTable.GetString(-489478605), StringTable.GetString(-489473100))))
            {
                installationIncomplete = true;
            }
            // Each listed aircraft type needs its own folders under the ddw path, and any missing
            // one marks the install incomplete; types without a case only get the shared folder
            // check above.
            switch (package.Aircraft)
            {
                case ProductManager.AircraftType.A321:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489543166), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542928), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542934), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
                case ProductManager.AircraftType.A321SL:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489542972), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542979), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
                case ProductManager.AircraftType.A321Neo:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489543022), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489543028), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542301), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
                case ProductManager.AircraftType.A3202:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489542312), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542346), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542368), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
                case ProductManager.AircraftType.A320SL2:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489542374), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542157), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542168), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
                case ProductManager.AircraftType.A320Neo2:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489542203), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542209), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542254), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
                case ProductManager.AircraftType.A319:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489542261), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542535), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542573), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
                case ProductManager.AircraftType.A319Neo:
                    if (IsAircraftFolderMissing(StringTable.GetString(-489542579), packagesPath) || IsAircraftFolderMissing(StringTable.GetString(-489542617), packagesPath))
                    {
                        installationIncomplete = true;
                    }
                    break;
            }
        }
        // Unlike the earlier checks, this exception is not caught here and reaches the caller
        // after the toast.
        if (installationIncomplete)
        {
            ToastNotifier.ShowToast(StringTable.GetString(-489543494), StringTable.GetString(-489542630) + package.UiName + StringTable.GetString(-489542826), false);
            throw new Exception(package.UiName + StringTable.GetString(-489542450));
        }

        FileLogger.Log(StringTable.GetString(-489541806) + package.UiName + StringTable.GetString(-489543151) + missingFiles.Count);
        // Records the package and simulator that the partial download and the post-install steps
        // read back through the getters.
        SetActiveProduct(package);
        SetTargetSimulator(simulator);
        List<string> missingPaths = new List<string>();
        // When nothing is missing, the download is skipped and the method goes straight to the
        // link, registry and folder steps.
        if (missingFiles.Count != 0)
        {
            foreach (string line in missingFiles)
            {
                // Keeps only the text before the first '|' with trailing spaces trimmed, so
                // "dir\a.bin  |h" becomes "dir\a.bin"; a line without '|' is kept whole.
                string[] parts = line.Split('|');
                missingPaths.Add(parts[0].TrimEnd());
            }
            ReportProgress(1, StringTable.GetString(-489541825));
            // Turns local relative paths into the paths the server expects, dropping some of them
            // for the simulator type and the hardware panel setting.
            List<string> serverPaths = MapServerPaths(missingPaths, product.Name, simulator.ddg(), package.LiveryName, product.IsModular);
            // The request is one string: the paths joined by a table separator, then every
            // occurrence of one table string swapped for another.
            string requestedFiles = string.Join(StringTable.GetString(-489479361), serverPaths).Replace(StringTable.GetString(-489480228), StringTable.GetString(-489451702));
            FileLogger.LogMessage(StringTable.GetString(-489541857) + updateInfo.GetCurrentRelease(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            // Submits the request and receives the archive URL. The table string or an empty reply
            // shows a toast and throws into the catch. A malformed URL reaches the same catch
            // through new Uri. The catch logs the path count, URL and error and ends the install
            // without the exception reaching the caller.
            string downloadUrl = await ActivationService.SubmitActivationAsync(requestedFiles, package.Name, updateInfo.GetCurrentRelease().ToString(), installerVersion.ToString());
            ReportProgress(1, StringTable.GetString(-489541876));
            Uri downloadUri;
            try
            {
                if (downloadUrl == StringTable.GetString(-489463889) || string.IsNullOrEmpty(downloadUrl))
                {
                    ToastNotifier.ShowToast(StringTable.GetString(-489541656), StringTable.GetString(-489541691), false);
                    throw new Exception(StringTable.GetString(-489541737));
                }
                downloadUri = new Uri(downloadUrl);
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489542046) + serverPaths.Count + StringTable.GetString(-489542078));
                FileLogger.LogMessage(StringTable.GetString(-489455294) + downloadUrl, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                FileLogger.LogMessage(StringTable.GetString(-489543249) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                return;
            }
            // true means the download or extraction failed and the install stops; false means the
            // files were deployed and the post-install steps follow.
            if (await DownloadAndExtractAsync(package, downloadUri, downloadUrl, cancellationToken).ConfigureAwait(false))
            {
                return;
            }
        }

        // Profile links are made only for non-Utility packages on simulators where dfg is false. A
        // regular file at a link path is deleted first, and a link to profileTarget is created
        // only when File.Exists no longer reports anything there, so a path that is already a
        // symbolic link is left as is.
        if (GetActiveProduct().ProdType != AddonPackage.ProductCategory.Utility && !simulator.dfg())
        {
            ReportProgress(1, StringTable.GetString(-489542089));
            // Link target shared by every link below: the dds folder plus a fixed table path,
            // normalized.
            string profileTarget = FileUtilities.NormalizePath(GetTargetSimulator().dds().FullName + StringTable.GetString(-489542103));
            if (GetActiveProduct().Aircraft == ProductManager.AircraftType.Concorde)
            {
                string linkPath = FileUtilities.CombinePath(GetTargetSimulator().dds().FullName, StringTable.GetString(-489478590), StringTable.GetString(-489478605), StringTable.GetString(-489423760), StringTable.GetString(-489472693), StringTable.GetString(-489542135));
                if (File.Exists(linkPath) && !IsSymbolicLink(linkPath))
                {
                    File.Delete(linkPath);
                }
                if (!File.Exists(linkPath))
                {
                    FileUtilities.CreateSymbolicLink(linkPath, profileTarget, FileUtilities.SymbolicLinkFlags.File);
                }
            }
            else
            {
                // Two link paths under dds that differ only in their last part and both include
                // the livery name; the second one is handled first, both when deleting and when
                // creating.
                string firstLinkPath = FileUtilities.NormalizePath(GetTargetSimulator().dds().FullName + StringTable.GetString(-489424853) + GetActiveProduct().LiveryName + StringTable.GetString(-489541918));
                string secondLinkPath = FileUtilities.NormalizePath(GetTargetSimulator().dds().FullName + StringTable.GetString(-489424853) + GetActiveProduct().LiveryName + StringTable.GetString(-489541950));
                if (File.Exists(secondLinkPath) && !IsSymbolicLink(secondLinkPath))
                {
                    File.Delete(secondLinkPath);
                }
                if (File.Exists(firstLinkPath) && !IsSymbolicLink(firstLinkPath))
                {
                    File.Delete(firstLinkPath);
                }
                if (!File.Exists(secondLinkPath))
                {
                    FileUtilities.CreateSymbolicLink(secondLinkPath, profileTarget, FileUtilities.SymbolicLinkFlags.File);
                    FileLogger.Log(StringTable.GetString(-489541982) + profileTarget + StringTable.GetString(-489542002) + secondLinkPath);
                }
                if (!File.Exists(firstLinkPath))
                {
                    FileUtilities.CreateSymbolicLink(firstLinkPath, profileTarget, FileUtilities.SymbolicLinkFlags.File);
                    FileLogger.Log(StringTable.GetString(-489541982) + profileTarget + StringTable.GetString(-489542002) + firstLinkPath);
                }
                ReportProgress(1, StringTable.GetString(-489545350));
            }
            LogSimulatorConfig(simulator);
        }

        // Aircraft files are patched only for Aircraft or Addon packages on MSFS or MSFS2024, and
        // only when the package is not modular.
        bool patchAircraft = GetActiveProduct().ProdType == AddonPackage.ProductCategory.Aircraft || GetActiveProduct().ProdType == AddonPackage.ProductCategory.Addon;
        if (patchAircraft)
        {
            Simulator.SimType targetType = GetTargetSimulator().ddg();
            patchAircraft = targetType == Simulator.SimType.MSFS || targetType == Simulator.SimType.MSFS2024;
        }
        if (patchAircraft && !GetActiveProduct().IsModular)
        {
            SimulatorHelpers.PatchAircraftFiles(true, package.Aircraft, sim);
        }
        // The machine report is sent for every package except the one named by this table string.
        if (GetActiveProduct().Name != StringTable.GetString(-489462275))
        {
            MachineReporter.ReportMachine(GetActiveProduct(), installerVersion.ToString(), null, null);
        }
        ReportProgress(1, StringTable.GetString(-489545386));
        // Registry values are written after the files are in place; errors inside are logged and
        // swallowed, so a registry failure does not end the install.
        WriteRegistryEntries(package, sim.ddg());
        SimulatorHelpers.DeleteLiveryFile(product, simulator);
        string activeName = GetActiveProduct().Name;
        // FinalizeInstall checks the same two names again, so it would do nothing if called for
        // other packages.
        if (activeName == StringTable.GetString(-489551205) || activeName == StringTable.GetString(-489483388))
        {
            FinalizeInstall(simulator, GetActiveProduct().Name);
        }
        FileLogger.Log(StringTable.GetString(-489545397) + GetActiveProduct().Name + StringTable.GetString(-489545413));
        // Errors from applying the aircraft configuration are logged, and the remaining steps
        // still run.
        if (sim.dfg())
        {
            try
            {
                SimulatorHelpers.ApplyAircraftConfig(AppContext.AppContext.GetShowAdvancedOptions());
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489428986));
                FileLogger.LogMessage(StringTable.GetString(-489428758) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }
        ReportProgress(1, StringTable.GetString(-489545445));
        // For Aircraft and Addon packages, package directories are copied first. Then, on a
        // non-modular package where dfg is true, a flag file is written for each of two locations,
        // the dea and ddy folders of AppContext's active simulator, when the table-named file is
        // absent there. The game edition follows the simulator type; other types write nothing.
        if (package.ProdType == AddonPackage.ProductCategory.Aircraft || package.ProdType == AddonPackage.ProductCategory.Addon)
        {
            SimulatorHelpers.CopyPackageDirectories(GetTargetSimulator());
            if (sim.dfg() && !package.IsModular && !File.Exists(FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().dea().FullName, StringTable.GetString(-489479001))))
            {
                if (sim.ddg() == Simulator.SimType.MSFS2024)
                {
                    SimulatorHelpers.WriteSimulatorFlagFileAlt(InstallManager.GameEdition.MSFS2024);
                }
                else if (sim.ddg() == Simulator.SimType.MSFS)
                {
                    SimulatorHelpers.WriteSimulatorFlagFileAlt(InstallManager.GameEdition.MSFS);
                }
            }
            if (sim.dfg() && !package.IsModular && !File.Exists(FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().ddy().FullName, StringTable.GetString(-489479001))))
            {
                if (sim.ddg() == Simulator.SimType.MSFS)
                {
                    SimulatorHelpers.WriteSimulatorFlagFile(InstallManager.GameEdition.MSFS);
                }
                else if (sim.ddg() == Simulator.SimType.MSFS2024)
                {
                    SimulatorHelpers.WriteSimulatorFlagFile(InstallManager.GameEdition.MSFS2024);
                }
            }
        }
        if (package.ProdType != AddonPackage.ProductCategory.Utility)
        {
            // When deg returns null, the ?. operator gives an empty prefix, so the folder path
            // starts with the table string alone.
            Directory.CreateDirectory(FileUtilities.NormalizePath(sim.deg()?.ToString() + StringTable.GetString(-489480422) + package.LiveryName + StringTable.GetString(-489545228)));
        }
        ReportProgress(1, StringTable.GetString(-489545246));
        // When the running total is below 100, only one more step of 1 is reported, followed by a
        // 10 ms pause; the total is not raised to 100.
        if (totalProgress < 100)
        {
            ReportProgress(1, StringTable.GetString(-489545246));
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Downloads an archive into the app's active folder, unzips it and deploys it. The return
    /// value is inverted: true tells InstallAsync to stop, and false, returned only after deploy
    /// and cleanup, tells it to go on. Errors rethrown by DeployExtractedFiles leave this method as
    /// exceptions.
    /// </summary>
    private async Task<bool> DownloadAndExtractAsync(AddonPackage package, Uri downloadUri, string downloadUrl, CancellationToken cancellationToken)
    {
        using DownloadManager downloader = new DownloadManager();
        string downloadFolder = AppContext.AppContext.GetActivePath();
        Directory.CreateDirectory(downloadFolder);
        // The archive name is the text between the first and second table-string separator in the
        // URL; a URL without that separator makes index 1 throw IndexOutOfRangeException.
        string archiveName = downloadUrl.Split(new string[1] { StringTable.GetString(-489463319) }, StringSplitOptions.None)[1];
        // When that part begins with a given table string, only its last path component is kept,
        // so "a/b/pack.zip" becomes "pack.zip".
        if (archiveName.StartsWith(StringTable.GetString(-489463331)))
        {
            archiveName = Path.GetFileName(archiveName);
        }
        // These setters refresh the state that the deploy step reads; the cached-download path
        // reaches this point before InstallAsync has set them itself.
        SetArchivePath(archiveName);
        SetActiveProduct(package);
        SetTargetSimulator(simulator);
        isFlagged = false;
        string downloadFilePath = FileUtilities.NormalizePath(Path.Combine(downloadFolder, archiveName));
        // Download details go into a new UpdateInfo2 instead of the updateInfo field, so the
        // release data loaded at the start stays unchanged.
        UpdateInfo2 downloadInfo = new UpdateInfo2();
        downloadInfo.SetManifest(downloadUri.ToString());
        downloadInfo.SetLocalPath(archiveName);
        downloadInfo.SetArchiveName(downloadFilePath);
        DownloadManager.DownloadResult result = await downloader.StartDownload(downloadUri.ToString(), downloadFilePath, this, downloadInfo, cancellationToken).ConfigureAwait(false);
        // A cancelled download is only logged; any other failure is logged and shown as a toast.
        // Both return true, so InstallAsync stops.
        if (!result.IsSucceeded())
        {
            if (result.IsCancelled())
            {
                FileLogger.Log(StringTable.GetString(-489548298) + GetActiveProduct().UiName);
            }
            else
            {
                FileLogger.Log(StringTable.GetString(-489548331) + GetActiveProduct().UiName + StringTable.GetString(-489478327) + result.ErrorMessage);
                ToastNotifier.ShowToast(StringTable.GetString(-489548363), StringTable.GetString(-489548393) + GetActiveProduct().UiName + StringTable.GetString(-489548696), false);
            }
            return true;
        }
        // Progress restarts for extraction, and ExtractArchive then adds to it once per entry
        // through ReportExtractProgress.
        totalProgress = 0;
        ReportProgress(1, StringTable.GetString(-489548731));
        string zipPath = downloadFilePath;
        // The extract folder is the archive name without its extension inside the download folder,
        // so pack.zip extracts into a folder named pack.
        string extractFolder = FileUtilities.NormalizePath(Path.Combine(downloadFolder, Path.GetFileNameWithoutExtension(GetArchivePath())));
        // Waits up to 10 seconds for exclusive access to the archive, which cannot be had while
        // another handle is open on it.
        if (!WaitForFileUnlocked(zipPath, 10000))
        {
            FileLogger.Log(StringTable.GetString(-489548761) + GetActiveProduct().UiName + StringTable.GetString(-489548774));
            ToastNotifier.ShowToast(StringTable.GetString(-489548363), StringTable.GetString(-489548576) + GetActiveProduct().UiName + StringTable.GetString(-489548594), false);
            return true;
        }
        // An archive that fails validation gets one retry after a one second pause; a second
        // failure gives up with a log line and a toast.
        if (FileUtil.ValidateZipArchive(zipPath))
        {
            ExtractArchive(zipPath, extractFolder);
        }
        else
        {
            Thread.Sleep(1000);
            if (FileUtil.ValidateZipArchive(zipPath))
            {
                ExtractArchive(zipPath, extractFolder);
            }
            else
            {
                FileLogger.Log(StringTable.GetString(-489548641) + GetActiveProduct().UiName + StringTable.GetString(-489548661));
                ToastNotifier.ShowToast(StringTable.GetString(-489547998), StringTable.GetString(-489548028) + GetActiveProduct().UiName + StringTable.GetString(-489547851), false);
                return true;
            }
        }
        ReportProgress(1, StringTable.GetString(-489547868));
        // Copies the extracted folders into place, then passes the archive path and the extract
        // folder to AppContext's cleanup of the download folder.
        DeployExtractedFiles(extractFolder, GetActiveProduct());
        AppContext.AppContext.CleanupFolders(downloadFolder, new string[2] { downloadFilePath, extractFolder });
        return false;
    }

    /// <summary>
    /// Tries an exclusive read open every 200 ms; on the first success the handle is closed at once
    /// and true returned. With 10000 ms that is about 50 tries before false. A file that does not
    /// exist also throws on open, so the loop keeps going until the timeout.
    /// </summary>
    private static bool WaitForFileUnlocked(string path, int timeoutMilliseconds)
    {
        DateTime utcNow = DateTime.UtcNow;
        while ((DateTime.UtcNow - utcNow).TotalMilliseconds < timeoutMilliseconds)
        {
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch
            {
                Thread.Sleep(200);
            }
        }
        return false;
    }

    /// <summary>
    /// Runs IsIncludedFile on each line; the simulator's deg folder is the place checked for files
    /// that already exist.
    /// </summary>
    private static List<string> FilterExistingFiles(Simulator sim, List<string> files)
    {
        List<string> excludedNames = new List<string>
        {
            StringTable.GetString(-489545559),
            StringTable.GetString(-489545593),
            StringTable.GetString(-489545591),
            StringTable.GetString(-489544840)
        };
        string simFolder = sim.deg().FullName;
        return files.Where(file => IsIncludedFile(file, simFolder, excludedNames)).ToList();
    }

    /// <summary>
    /// A line is dropped when it contains one of the kept file names and that file already exists
    /// under simFolder, or when it contains any excluded name. So a kept file that is already on
    /// disk is not downloaded again, even if its hash differs.
    /// </summary>
    private static bool IsIncludedFile(string file, string simFolder, List<string> excludedNames)
    {
        string[] keptFiles = new string[]
        {
            StringTable.GetString(-489549634),
            StringTable.GetString(-489549656),
            StringTable.GetString(-489457324),
            StringTable.GetString(-489549682),
            StringTable.GetString(-489548944),
            StringTable.GetString(-489548952),
            StringTable.GetString(-489548980),
            StringTable.GetString(-489549000),
            StringTable.GetString(-489549029),
            StringTable.GetString(-489462570)
        };
        foreach (string keptFile in keptFiles)
        {
            if (file.Contains(keptFile) && File.Exists(Path.Combine(simFolder, keptFile)))
            {
                return false;
            }
        }
        return !excludedNames.Any(excluded => file.Contains(excluded));
    }

    /// <summary>
    /// Rewrites each local line into the server layout for the specially named package. Prefix
    /// tests run in order and the first match wins. A line starting with a table prefix plus the
    /// simulator type has that part replaced. Lines starting with one of four other prefixes get a
    /// built prefix in front. Every other line passes through unchanged, and nothing is dropped.
    /// </summary>
    private List<string> RemapSimulatorPaths(List<string> files)
    {
        string entry = "";
        List<string> list = new List<string>();
        foreach (string item in files)
        {
            entry = item;
            string mapped = (entry.StartsWith(StringTable.GetString(-489544875) + simulator.ddg()) ? entry.Replace(StringTable.GetString(-489544875) + simulator.ddg(), StringTable.GetString(-489480422) + simulator.ddg() + StringTable.GetString(-489544900)) : (entry.StartsWith(StringTable.GetString(-489544937)) ? (StringTable.GetString(-489480422) + simulator.ddg() + StringTable.GetString(-489544958) + entry) : (entry.StartsWith(StringTable.GetString(-489544715)) ? (StringTable.GetString(-489480422) + simulator.ddg() + StringTable.GetString(-489544731) + entry) : (entry.StartsWith(StringTable.GetString(-489544741)) ? (StringTable.GetString(-489480422) + simulator.ddg() + StringTable.GetString(-489544731) + entry) : (entry.StartsWith(StringTable.GetString(-489544756)) ? (StringTable.GetString(-489480422) + simulator.ddg() + StringTable.GetString(-489544731) + entry) : entry)))));
            list.Add(mapped);
        }
        return list;
    }

    /// <summary>
    /// Removes, in place, every line starting with the prefix tied to the given simulator type
    /// name, and returns the same list object, so the caller's list changes too. A name that
    /// matches neither table string leaves the list untouched.
    /// </summary>
    private static List<string> RemoveFilesForSimulator(List<string> files, string simName)
    {
        if (simName == StringTable.GetString(-489544774))
        {
            string prefix = StringTable.GetString(-489544792);
            files.RemoveAll(file => file.StartsWith(prefix));
        }
        else if (simName == StringTable.GetString(-489544797))
        {
            string prefix = StringTable.GetString(-489544802);
            files.RemoveAll(file => file.StartsWith(prefix));
        }
        return files;
    }

    /// <summary>
    /// Adds the increment to the static total and notifies listeners with the new total, which is
    /// also returned; a zero increment only repeats the current total with a new message.
    /// </summary>
    public int ReportProgress(int increment, string message)
    {
        totalProgress += increment;
        progressChanged?.Invoke(totalProgress, message);
        return totalProgress;
    }

    /// <summary>
    /// Builds a scan job from the package's three folder lists with simulatorPath as base, then
    /// runs the scan, which replaces installedFileList. For the specially named package, the base
    /// becomes simulatorFolderPath and the job name a fixed table string, which ScanProductFolder
    /// checks to choose its relative base.
    /// </summary>
    public int PrepareInstallJob(AddonPackage package)
    {
        InstallJob job = new InstallJob();
        job.ProductName = package.Name;
        job.SetFolders(package.Folders);
        job.SetBasePath(simulatorPath);
        job.SetBaseFolders(package.BaseFolders);
        job.SetAdditionalFolders(package.AdditionalFolders);
        if (package.Name == StringTable.GetString(-489551205))
        {
            job.SetBasePath(simulatorFolderPath);
            job.ProductName = StringTable.GetString(-489549048);
        }
        ScanInstalledFiles(job);
        return 1;
    }

    /// <summary>
    /// Runs three parallel passes, one per folder list, all adding into one ConcurrentBag. Each
    /// scan returns the bag it was given, so the assignments in the lambdas keep the same object.
    /// Null base or additional lists are skipped, but the product folder list goes straight to
    /// Parallel.ForEach, which throws on null.
    /// </summary>
    private void ScanInstalledFiles(InstallJob job)
    {
        List<string> folders = job.GetFolders();
        ConcurrentBag<string> results = new ConcurrentBag<string>();
        Parallel.ForEach(folders, folder => results = ScanProductFolder(job, folder, results));
        if (job.GetBaseFolders() != null)
        {
            Parallel.ForEach(job.GetBaseFolders(), folder => results = ScanBaseFolder(job, folder, results));
        }
        if (job.GetAdditionalFolders() != null)
        {
            Parallel.ForEach(job.GetAdditionalFolders(), folder => results = ScanAdditionalFolder(job, folder, results));
        }
        List<string> source = results.ToList();
        // For job names containing a table string, one path fragment is swapped for another in
        // every line before the list is stored.
        if (job.ProductName.Contains(StringTable.GetString(-489544828)))
        {
            source = source.Select(path => path.Replace(StringTable.GetString(-489549584), StringTable.GetString(-489549600))).ToList();
        }
        installedFileList = source;
    }

    /// <summary>
    /// Product folders are joined to the job's base path and scanned recursively; lines are made
    /// relative to simulatorPath, or, for the specially named job, to simulatorFolderPath plus a
    /// fixed part.
    /// </summary>
    private ConcurrentBag<string> ScanProductFolder(InstallJob job, string folder, ConcurrentBag<string> results)
    {
        string relativeFolder = folder.Trim();
        string basePath = simulatorPath;
        if (job.ProductName == StringTable.GetString(-489549048))
        {
            basePath = FileUtilities.NormalizePath(simulatorFolderPath + StringTable.GetString(-489548807));
        }
        string fullPath = FileUtilities.NormalizePath(job.GetBasePath() + relativeFolder);
        return ScanDirectory(fullPath, results, basePath, job.ProductName);
    }

    /// <summary>
    /// Base folders are resolved against the simulator's ddo folder, or against the app data folder
    /// when the path contains a given table string. Only full paths containing one of three table
    /// strings are scanned recursively; the rest are scanned one level deep by ScanFlatDirectory.
    /// </summary>
    private ConcurrentBag<string> ScanBaseFolder(InstallJob job, string folder, ConcurrentBag<string> results)
    {
        string normalizedFolder = FileUtilities.NormalizePath(folder.Trim());
        string basePath = simulator.ddo().FullName;
        if (normalizedFolder.Contains(StringTable.GetString(-489473949), StringComparison.OrdinalIgnoreCase))
        {
            basePath = FileUtilities.NormalizePath(ProductManager.GetAppDataFolder());
        }
        string relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
        string fullPath = FileUtilities.CombinePath(basePath, relativePath);
        FileLogger.LogMessage(StringTable.GetString(-489548841) + basePath + StringTable.GetString(-489548878) + relativePath + StringTable.GetString(-489548895) + fullPath + StringTable.GetString(-489485353), AppContext.AppContext.GetStoreLayoutEnabled(), false);
        if (fullPath.Contains(StringTable.GetString(-489473100), StringComparison.OrdinalIgnoreCase) || fullPath.Contains(StringTable.GetString(-489548912), StringComparison.OrdinalIgnoreCase) || fullPath.Contains(StringTable.GetString(-489468590), StringComparison.OrdinalIgnoreCase))
        {
            return ScanDirectory(fullPath, results, basePath, job.ProductName);
        }
        return ScanFlatDirectory(fullPath, results, basePath);
    }

    /// <summary>
    /// Picks the base for an additional folder from four table-string tests in order, and the first
    /// match wins. The four bases are app data, ddo plus a separator string, the registry install
    /// path and local app data; anything else keeps simulatorPath. The relative part is always the
    /// stripped folder, and the scan is recursive.
    /// </summary>
    private ConcurrentBag<string> ScanAdditionalFolder(InstallJob job, string folder, ConcurrentBag<string> results)
    {
        string normalizedFolder = FileUtilities.NormalizePath(folder.Trim());
        string basePath = simulatorPath;
        string relativePath;
        if (normalizedFolder.Contains(StringTable.GetString(-489473949), StringComparison.OrdinalIgnoreCase))
        {
            basePath = FileUtilities.NormalizePath(ProductManager.GetAppDataFolder());
            relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
        }
        else if (normalizedFolder.Contains(StringTable.GetString(-489469810), StringComparison.OrdinalIgnoreCase))
        {
            basePath = FileUtilities.NormalizePath(simulator.ddo() + StringTable.GetString(-489480422));
            relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
        }
        else if (normalizedFolder.Contains(StringTable.GetString(-489548914), StringComparison.OrdinalIgnoreCase))
        {
            basePath = FileUtilities.NormalizePath(AppContext.AppContext.GetRegistryInstallPath());
            relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
        }
        else if (normalizedFolder.Contains(StringTable.GetString(-489549600), StringComparison.OrdinalIgnoreCase))
        {
            basePath = FileUtilities.NormalizePath(ProductManager.GetLocalAppDataFolder());
            relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
        }
        else
        {
            relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
        }
        string fullPath = FileUtilities.CombinePath(basePath, relativePath);
        FileLogger.LogMessage(StringTable.GetString(-489549190) + basePath + StringTable.GetString(-489548878) + relativePath + StringTable.GetString(-489548895) + fullPath + StringTable.GetString(-489485353), AppContext.AppContext.GetStoreLayoutEnabled(), false);
        return ScanDirectory(fullPath, results, basePath, job.ProductName);
    }

    /// <summary>
    /// Hashes files into the bag, folder by folder. A missing directory is logged and skipped.
    /// Files directly inside a directory whose path contains a given table string are not recorded,
    /// but its subfolders are still visited unless IsExcludedFolder rejects them. Any exception,
    /// including one from a single file, is logged and ends this call, skipping the rest of that
    /// directory and its subtree.
    /// </summary>
    public ConcurrentBag<string> ScanDirectory(string directory, ConcurrentBag<string> results, string basePath, string productName)
    {
        try
        {
            if (!Directory.Exists(directory))
            {
                FileLogger.LogMessage(StringTable.GetString(-489544821) + productName + StringTable.GetString(-489545129) + directory + StringTable.GetString(-489545123) + basePath + StringTable.GetString(-489422880), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                return results;
            }
            string[] files = Directory.GetFiles(directory);
            for (int i = 0; i < files.Length; i++)
            {
                string text = files[i];
                if (!directory.Contains(StringTable.GetString(-489478921), StringComparison.OrdinalIgnoreCase))
                {
                    results = AddFileEntry(text, results, basePath, productName);
                }
            }
            string[] directories = Directory.GetDirectories(directory);
            foreach (string text2 in directories)
            {
                if (!IsExcludedFolder(text2))
                {
                    results = ScanDirectory(text2, results, basePath, productName);
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489545139) + product.UiName);
            FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
        return results;
    }

    /// <summary>
    /// Turns one full file path into a line of relative path, table separator and MD5. At most one
    /// rewrite applies, chosen by the first table string the path contains: a profile rewrite, a
    /// swap from livery to product name for non-modular packages, an insertion of the simulator
    /// type, or plain replacements. The rewritten path is then cut after basePath and may get a
    /// leading table string.
    /// </summary>
    private ConcurrentBag<string> AddFileEntry(string file, ConcurrentBag<string> results, string basePath, string productName)
    {
        string text = file;
        // The hash is taken from the original path before any rewrite, so it matches the file on
        // disk.
        string hash = ComputeFileHash(file);
        if (text.Contains(StringTable.GetString(-489551217)))
        {
            RewriteProfilePath(ref text, productName);
        }
        else if (text.Contains(StringTable.GetString(-489545202)))
        {
            results.Add(StringTable.GetString(-489480422) + text.Substring(basePath.Length) + StringTable.GetString(-489470136) + hash);
        }
        else if (!product.IsModular && text.Contains(StringTable.GetString(-489480422) + product.LiveryName + StringTable.GetString(-489544980)))
        {
            text = text.Replace(StringTable.GetString(-489480422) + product.LiveryName + StringTable.GetString(-489480422), StringTable.GetString(-489480422) + product.Name + StringTable.GetString(-489480422));
        }
        else if (text.Contains(StringTable.GetString(-489544998)))
        {
            text = text.Replace(StringTable.GetString(-489429778), StringTable.GetString(-489545035) + simulator.ddg() + StringTable.GetString(-489480422));
        }
        else if (text.Contains(StringTable.GetString(-489545049)))
        {
            text = text.Replace(StringTable.GetString(-489545049), StringTable.GetString(-489545062));
        }
        else if (text.Contains(StringTable.GetString(-489545074), StringComparison.OrdinalIgnoreCase))
        {
            text = text.Replace(FileUtilities.NormalizePath(ProductManager.GetLocalAppDataFolder()) + StringTable.GetString(-489549600), StringTable.GetString(-489549600), StringComparison.OrdinalIgnoreCase);
        }
        // No leading string is added when the relative part already starts with the table string
        // and the line holds no marker. Substring needs the rewritten path to be at least basePath
        // long; a shorter one throws into ScanDirectory's catch.
        if (text.Substring(basePath.Length).StartsWith(StringTable.GetString(-489480422)) && !text.Contains(StringTable.GetString(-489549605)))
        {
            results.Add(text.Substring(basePath.Length) + StringTable.GetString(-489470136) + hash);
        }
        else
        {
            results.Add(StringTable.GetString(-489480422) + text.Substring(basePath.Length) + StringTable.GetString(-489470136) + hash);
        }
        ReportScanProgress();
        return results;
    }

    /// <summary>
    /// Hashes the whole file with MD5. BitConverter.ToString gives uppercase hex pairs joined by
    /// hyphens; a table string is then removed from that text and the result lowercased. A file
    /// that cannot be opened throws to the caller.
    /// </summary>
    private static string ComputeFileHash(string path)
    {
        using MD5 md5 = MD5.Create();
        using FileStream fileStream = File.OpenRead(path);
        return BitConverter.ToString(md5.ComputeHash(fileStream)).Replace(StringTable.GetString(-489468266), string.Empty).ToLowerInvariant();
    }

    /// <summary>
    /// Rewrites the path in place through ref. Where dfg is true, the profile table string followed
    /// by the livery name and a separator becomes one fixed string. Otherwise the profile string
    /// and then a second fragment are replaced, and both replacements depend on whether the product
    /// name equals one table string. Both branches normalize the result.
    /// </summary>
    private void RewriteProfilePath(ref string path, string productName)
    {
        if (simulator.dfg())
        {
            path = path.Replace(StringTable.GetString(-489551217) + product.LiveryName + StringTable.GetString(-489480422), StringTable.GetString(-489544213));
            path = FileUtilities.NormalizePath(path);
        }
        else
        {
            path = path.Replace(StringTable.GetString(-489551217), (productName == StringTable.GetString(-489448243)) ? StringTable.GetString(-489544341) : StringTable.GetString(-489544374));
            path = path.Replace((productName != StringTable.GetString(-489448243)) ? StringTable.GetString(-489544442) : StringTable.GetString(-489544416), (productName != StringTable.GetString(-489448243)) ? StringTable.GetString(-489544217) : StringTable.GetString(-489544202));
            path = FileUtilities.NormalizePath(path);
        }
    }

    /// <summary>
    /// A subfolder is skipped when its path contains the first table string but not the second. A
    /// path with the third string but not the fourth is skipped for every product except the one
    /// named by a table string. Anything else is scanned.
    /// </summary>
    private bool IsExcludedFolder(string path)
    {
        if (path.Contains(StringTable.GetString(-489478954)) && !path.Contains(StringTable.GetString(-489544242)))
        {
            return true;
        }
        if (path.Contains(StringTable.GetString(-489425933)) && !path.Contains(StringTable.GetString(-489544260)))
        {
            return product.Name != StringTable.GetString(-489448243);
        }
        return false;
    }

    /// <summary>
    /// Set difference of server lines minus local lines by exact string equality. Except also
    /// removes duplicates, so server [A, B, B] against local [A] gives [B]. Without a hardware
    /// panel, lines containing a given marker are removed as well.
    /// </summary>
    private List<string> GetMissingFiles(List<string> serverFiles, List<string> localFiles)
    {
        FileLogger.Log(StringTable.GetString(-489544276) + product.UiName + StringTable.GetString(-489544310) + serverFiles.Count + StringTable.GetString(-489455153) + localFiles.Count + StringTable.GetString(-489455189));
        List<string> missing = serverFiles.Except(localFiles).ToList();
        FileLogger.Log(missing.Count + StringTable.GetString(-489455204));
        if (!AppContext.AppContext.HardwarePanel)
        {
            missing.RemoveAll(line => line.Contains(StringTable.GetString(-489549605)));
        }
        return missing;
    }

    /// <summary>
    /// Hashes only the files directly in the directory, without recursion. Each file has its own
    /// try, so an unreadable file is skipped silently and the rest are still recorded. Unlike
    /// AddFileEntry, a line is added only when its relative path already starts with the table
    /// string and holds no marker; no leading string is added.
    /// </summary>
    private static ConcurrentBag<string> ScanFlatDirectory(string directory, ConcurrentBag<string> results, string basePath)
    {
        if (!Directory.Exists(directory))
        {
            FileLogger.Log(StringTable.GetString(-489544581) + directory);
            return results;
        }
        string[] files = Directory.GetFiles(directory);
        foreach (string file in files)
        {
            try
            {
                string text = file;
                string hash = ComputeFileHash(file);
                if (text.Contains(StringTable.GetString(-489545049)))
                {
                    text = text.Replace(StringTable.GetString(-489545049), StringTable.GetString(-489545062));
                }
                else if (text.Contains(StringTable.GetString(-489549584)))
                {
                    text = text.Replace(StringTable.GetString(-489549584), StringTable.GetString(-489549600));
                }

                if (text.Substring(basePath.Length).StartsWith(StringTable.GetString(-489480422)) && !text.Contains(StringTable.GetString(-489549605)))
                {
                    results.Add(text.Substring(basePath.Length) + StringTable.GetString(-489470136) + hash);
                }
            }
            catch (Exception)
            {
            }
        }
        return results;
    }

    /// <summary>
    /// Builds the server request path for each local path, and the first matching rule applies. A
    /// non-modular path ending in a table string becomes a fixed prefix plus its third segment. Two
    /// markers are kept only for MSFS2024. Paths ending in another string are filtered and may be
    /// prefixed. The specially named product's paths stay unchanged. Then come one plain
    /// replacement, the pathReplacements table and a default prefix. Skipped paths are left out of
    /// the result.
    /// </summary>
    private static List<string> MapServerPaths(List<string> paths, string productName, Simulator.SimType simType, string liveryName, bool isModular)
    {
        List<string> list = new List<string>();
        foreach (string path in paths)
        {
            string entry = path;
            if (entry.EndsWith(StringTable.GetString(-489544615)) && !isModular)
            {
                // RemoveEmptyEntries drops empty segments, so array[2] is the third non-empty one;
                // a path with fewer than three segments throws IndexOutOfRangeException.
                string[] array = entry.Split(new string[1] { StringTable.GetString(-489480422) }, StringSplitOptions.RemoveEmptyEntries);
                entry = StringTable.GetString(-489544650) + array[2];
            }
            else if (entry.Contains(StringTable.GetString(-489544645)))
            {
                if (simType != Simulator.SimType.MSFS2024)
                {
                    continue;
                }
            }
            else if (entry.Contains(StringTable.GetString(-489544663)))
            {
                if (simType != Simulator.SimType.MSFS2024)
                {
                    continue;
                }
            }
            else if (entry.EndsWith(StringTable.GetString(-489472735)))
            {
                // The path is dropped when its marker does not fit the hardware panel setting or
                // the simulator type; InstallAsync removes the same markers from missing lines.
                if ((AppContext.AppContext.HardwarePanel && (entry.Contains(StringTable.GetString(-489549751)) || entry.Contains(StringTable.GetString(-489549768)))) || (!AppContext.AppContext.HardwarePanel && entry.Contains(StringTable.GetString(-489549781))) || (simType == Simulator.SimType.v4 && entry.Contains(StringTable.GetString(-489549751))) || (simType == Simulator.SimType.v5 && entry.Contains(StringTable.GetString(-489549768))) || ((simType == Simulator.SimType.MSFS || simType == Simulator.SimType.MSFS2024) && (entry.Contains(StringTable.GetString(-489549768)) || entry.Contains(StringTable.GetString(-489549751)))))
                {
                    continue;
                }
                if (entry.Contains(StringTable.GetString(-489448243)))
                {
                    entry = StringTable.GetString(-489544700) + entry;
                    entry = entry.Replace(StringTable.GetString(-489544458), StringTable.GetString(-489544700));
                }
            }
            else if (productName == StringTable.GetString(-489551205))
            {
            }
            else if (entry.EndsWith(StringTable.GetString(-489544477)))
            {
                entry = entry.Replace(StringTable.GetString(-489545049), StringTable.GetString(-489545062));
            }
            else if (pathReplacements.Any(pair => entry.Contains(pair.Key)))
            {
                foreach (KeyValuePair<string, string> item in pathReplacements)
                {
                    if (entry.Contains(item.Key))
                    {
                        entry = entry.Replace(item.Key, item.Value);
                        break;
                    }
                }
            }
            else
            {
                // Fallback: adds a default prefix, replaces one fragment with that prefix, and on
                // MSFS types swaps one more fragment.
                entry = StringTable.GetString(-489544700) + entry;
                entry = entry.Replace(StringTable.GetString(-489544458), StringTable.GetString(-489544700));
                if (simType == Simulator.SimType.MSFS || simType == Simulator.SimType.MSFS2024)
                {
                    entry = entry.Replace(StringTable.GetString(-489544511), StringTable.GetString(-489544540));
                }
            }
            list.Add(entry);
        }
        return list;
    }

    /// <summary>
    /// Copies each known top-level folder of the extracted archive to its target under the
    /// simulator and user folders, after deleting matched file pairs under deg. A mapping whose
    /// target is null is skipped; this happens for folders that depend on the hardware panel
    /// setting. Also skipped is a source folder missing from the archive, or one holding either of
    /// two table markers while dfd is false.
    /// </summary>
    private void DeployExtractedFiles(string extractFolder, AddonPackage package)
    {
        try
        {
            FileLogger.Log(StringTable.GetString(-489544555) + simulator.deg());
            FileUtilities.DeleteMatchedFilePairs(simulator.deg().FullName, extractFolder);
            ReportProgress(1, StringTable.GetString(-489547868));
            // Targets come from AppContext's active simulator deg folder, while the pair deletion
            // above uses the simulator field.
            string installDir = AppContext.AppContext.GetActiveSimulator().deg().FullName;
            // The initializer and the Add calls below throw ArgumentException on a duplicate key,
            // so every key, including the two built from the simulator type, must differ from the
            // rest.
            Dictionary<string, string> mappings = new Dictionary<string, string>
            {
                {
                    StringTable.GetString(-489543831),
                    installDir
                },
                {
                    StringTable.GetString(-489543872),
                    installDir + StringTable.GetString(-489480422) + package.LiveryName + StringTable.GetString(-489543875)
                },
                {
                    StringTable.GetString(-489543903),
                    AppContext.AppContext.HardwarePanel ? null : (installDir + StringTable.GetString(-489543930))
                },
                {
                    StringTable.GetString(-489543686),
                    AppContext.AppContext.HardwarePanel ? null : (installDir + StringTable.GetString(-489543930))
                },
                {
                    StringTable.GetString(-489543725),
                    AppContext.AppContext.HardwarePanel ? (installDir + StringTable.GetString(-489543930)) : null
                },
                {
                    StringTable.GetString(-489543736),
                    installDir + StringTable.GetString(-489543772)
                },
                {
                    StringTable.GetString(-489543765),
                    installDir + StringTable.GetString(-489543794)
                },
                {
                    StringTable.GetString(-489544068),
                    installDir
                },
                {
                    StringTable.GetString(-489544112),
                    installDir
                },
                {
                    StringTable.GetString(-489544119),
                    installDir
                },
                {
                    StringTable.GetString(-489544146),
                    installDir
                },
                {
                    StringTable.GetString(-489544178),
                    installDir
                },
                {
                    StringTable.GetString(-489543965),
                    installDir + StringTable.GetString(-489543971)
                },
                {
                    StringTable.GetString(-489543986),
                    FileUtilities.NormalizePath(simulator.ddo() + StringTable.GetString(-489545505))
                },
                {
                    StringTable.GetString(-489544025),
                    FileUtilities.NormalizePath(simulator.ddo() + StringTable.GetString(-489545521))
                },
                {
                    StringTable.GetString(-489544037),
                    FileUtilities.NormalizePath(simulator.ddo() + StringTable.GetString(-489545542))
                },
                {
                    StringTable.GetString(-489429871) + simulator.ddg() + StringTable.GetString(-489544900),
                    AppContext.AppContext.GetRegistryInstallPath() + StringTable.GetString(-489544875) + simulator.ddg()
                },
                {
                    StringTable.GetString(-489429871) + simulator.ddg() + StringTable.GetString(-489544731),
                    simulatorFolderPath + StringTable.GetString(-489544937)
                },
                {
                    StringTable.GetString(-489539201),
                    ProductManager.GetAppDataFolder() + StringTable.GetString(-489539221)
                },
                {
                    StringTable.GetString(-489539263),
                    simulator.ddo() + StringTable.GetString(-489539291)
                },
                {
                    StringTable.GetString(-489539299),
                    simulator.ddo() + StringTable.GetString(-489539074)
                },
                {
                    StringTable.GetString(-489539109),
                    FileUtilities.NormalizePath(ProductManager.GetLocalAppDataFolder() + StringTable.GetString(-489539150))
                }
            };
            // One more mapping depends on dfg: a livery-named profile folder when true, a fixed
            // folder otherwise.
            if (simulator.dfg())
            {
                mappings.Add(StringTable.GetString(-489539163), installDir + StringTable.GetString(-489551217) + package.LiveryName);
            }
            else
            {
                mappings.Add(StringTable.GetString(-489539200), installDir + StringTable.GetString(-489539486));
            }
            foreach (KeyValuePair<string, string> item in mappings)
            {
                if (item.Value != null)
                {
                    // Keys are added to extractFolder by plain concatenation rather than
                    // Path.Combine.
                    string source = extractFolder + item.Key;
                    string target = FileUtilities.NormalizePath(item.Value);
                    if (Directory.Exists(source) && (!source.Contains(StringTable.GetString(-489544645)) || simulator.dfd()) && (!source.Contains(StringTable.GetString(-489544663)) || simulator.dfd()))
                    {
                        CopyDirectory(source, target, true);
                    }
                }
            }
            // After copying, one table-named file under deg is removed if present.
            if (File.Exists(FileUtilities.NormalizePath(installDir + StringTable.GetString(-489539489))))
            {
                File.Delete(FileUtilities.NormalizePath(installDir + StringTable.GetString(-489539489)));
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489539546) + ex.Message);
            // Rethrown, so a failed copy stops the install before its registry entries are
            // written.
            throw;
        }
    }

    /// <summary>
    /// True when the path has the reparse-point attribute, which symbolic links carry; other
    /// reparse points match as well.
    /// </summary>
    private bool IsSymbolicLink(string path)
    {
        return (new FileInfo(path).Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
    }

    /// <summary>
    /// Writes the package version and the current release under a per-package key ending in a
    /// suffix for the simulator type. Two accessory types use a separate key path and a fixed value
    /// name. All others use the profile folder path with the package's own value name. On non-MSFS
    /// types they also delete and re-create a second key holding the version. Every error is logged
    /// and swallowed.
    /// </summary>
    private void WriteRegistryEntries(AddonPackage package, Simulator.SimType simType)
    {
        try
        {
            ReportProgress(1, StringTable.GetString(-489547868));
            string subKey = StringTable.GetString(-489539584);
            string baseKey = StringTable.GetString(-489539375);
            string simSuffix = string.Empty;
            string registryValueName = string.Empty;
            string registryPath = string.Empty;
            // Types without a case, such as None, keep the empty suffix, so the key name ends with
            // the registry name alone.
            switch (simType)
            {
                case Simulator.SimType.FSX:
                    simSuffix = StringTable.GetString(-489446714);
                    break;
                case Simulator.SimType.v4:
                case Simulator.SimType.v5:
                case Simulator.SimType.v6:
                    simSuffix = StringTable.GetString(-489446707) + simType;
                    break;
                case Simulator.SimType.MSFS:
                    simSuffix = StringTable.GetString(-489539391);
                    break;
                case Simulator.SimType.MSFS2024:
                    simSuffix = StringTable.GetString(-489539403);
                    break;
            }

            switch (package.Aircraft)
            {
                case ProductManager.AircraftType.EVDERIATablet:
                case ProductManager.AircraftType.Spotlights:
                    registryPath = StringTable.GetString(-489539419) + package.RegistryName + simSuffix;
                    registryValueName = StringTable.GetString(-489479982);
                    break;
                default:
                    registryPath = ProductManager.GetProfileFolder() + StringTable.GetString(-489539449) + package.RegistryName + simSuffix;
                    registryValueName = package.RegistrySubKeyName;
                    if (simType != Simulator.SimType.MSFS2024 && simType != Simulator.SimType.MSFS)
                    {
                        // A failure on the second key is logged on its own, so the main values
                        // below are still written.
                        try
                        {
                            RegistryHelper.DeleteRegistryKey(subKey, baseKey, package.Is2RegistryName + StringTable.GetString(-489538713));
                            RegistryHelper.EnsureRegistryValue(subKey, baseKey, package.Is2RegistryName + StringTable.GetString(-489538713), StringTable.GetString(-489538731), package.LatestServerVersion.ToString());
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Log(StringTable.GetString(-489538738) + ex);
                        }
                    }
                    break;
            }
            RegistryHelper.CreateAndSetRegistryValueChecked(registryPath, true, registryValueName, package.LatestServerVersion.ToString());
            RegistryHelper.CreateAndSetRegistryValueChecked(registryPath, true, StringTable.GetString(-489461976), updateInfo.GetCurrentRelease().ToString());
        }
        catch (Exception ex2)
        {
            FileLogger.Log(StringTable.GetString(-489538814) + ex2.Message);
        }
    }

    /// <summary>
    /// Only v5 does anything: it logs the normalized path of a file under dds inside fixed text,
    /// and errors there are logged and swallowed.
    /// </summary>
    private void LogSimulatorConfig(Simulator sim)
    {
        switch (sim.ddg())
        {
            case Simulator.SimType.v4:
            case Simulator.SimType.MSFS:
            case Simulator.SimType.MSFS2024:
            case Simulator.SimType.None:
                break;
            case Simulator.SimType.v5:
                try
                {
                    string configPath = FileUtilities.NormalizePath(sim.dds().FullName + StringTable.GetString(-489459256));
                    string text = StringTable.GetString(-489538608) + configPath + StringTable.GetString(-489476785);
                    FileLogger.Log(StringTable.GetString(-489538684) + text + StringTable.GetString(-489538975));
                }
                catch (Exception ex)
                {
                    FileLogger.Log(StringTable.GetString(-489459659) + ex);
                }
                break;
            // Types not listed, such as FSX or v6, log nothing, and the install carries on.
            default:
                break;
        }
    }

    /// <summary>
    /// Adds, rather than sets, 45 times the finished fraction, truncated. With 4 entries the calls
    /// add 11, 22, 33 and 45. total must be non-zero; ExtractArchive makes no calls for an empty
    /// archive.
    /// </summary>
    public void ReportExtractProgress(int current, int total, string entryName)
    {
        double num = (double)current / (double)total;
        double num2 = num * 45.0;
        ReportProgress((int)num2, StringTable.GetString(-489538982) + Path.GetFileName(entryName));
    }

    /// <summary>
    /// Extracts each entry only after checking that its resolved path stays inside destination,
    /// compared case-insensitively. An entry such as "../x" that resolves outside stops the whole
    /// extraction with InvalidDataException, and entries already written stay. Entries with an
    /// empty name are folders; files overwrite existing ones.
    /// </summary>
    public void ExtractArchive(string archiveFile, string destination)
    {
        string fullDestination = Path.GetFullPath(destination);
        // The trailing separator keeps a sibling such as "C:\out2" from passing the prefix test
        // for "C:\out".
        string path = (fullDestination.EndsWith(Path.DirectorySeparatorChar) ? fullDestination : (fullDestination + Path.DirectorySeparatorChar));
        using ZipArchive zipArchive = ZipFile.OpenRead(archiveFile);
        int count = zipArchive.Entries.Count;
        int num = 0;
        foreach (ZipArchiveEntry entry in zipArchive.Entries)
        {
            string text = Path.GetFullPath(Path.Combine(fullDestination, entry.FullName));
            if (text != fullDestination && !text.StartsWith(path, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(StringTable.GetString(-489539024) + entry.FullName);
            }
            if (string.IsNullOrWhiteSpace(entry.Name))
            {
                Directory.CreateDirectory(text);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(text));
                entry.ExtractToFile(text, overwrite: true);
            }
            num++;
            ReportExtractProgress(num, count, entry.FullName);
        }
    }

    /// <summary>
    /// Copies a folder tree, overwriting files. A missing source is only logged, and the method
    /// returns without copying. Any other error is logged with the product name and rethrown; with
    /// recursion, an error from a subfolder is logged again at each level it passes through.
    /// </summary>
    public void CopyDirectory(string source, string target, bool recursive)
    {
        try
        {
            if (!Directory.Exists(source))
            {
                FileLogger.Log(StringTable.GetString(-489426474) + source);
            }
            else
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(source);
                DirectoryInfo[] directories = directoryInfo.GetDirectories();
                if (!directoryInfo.Exists)
                {
                    throw new DirectoryNotFoundException(StringTable.GetString(-489426504) + source);
                }
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }
                // Files are copied in parallel, and each copy loses its read-only flag so a later
                // install can overwrite it. A failed copy surfaces as AggregateException, is
                // logged and rethrown; files already copied stay.
                Parallel.ForEach(directoryInfo.GetFiles(), delegate (FileInfo file)
                {
                    string destFileName = Path.Combine(target, file.Name);
                    file.CopyTo(destFileName, overwrite: true);
                    File.SetAttributes(destFileName, File.GetAttributes(destFileName) & ~FileAttributes.ReadOnly);
                });
                if (recursive)
                {
                    // Each subfolder's recursive call has its own catch, so a failing subfolder is
                    // logged there and its error passed up.
                    Parallel.ForEach(directories, delegate (DirectoryInfo subDir)
                    {
                        string subTarget = Path.Combine(target, subDir.Name);
                        CopyDirectory(subDir.FullName, subTarget, recursive);
                    });
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489539066) + product.UiName + StringTable.GetString(-489478327) + ex.Message);
            FileLogger.LogMessage(StringTable.GetString(-489426868) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            throw;
        }
    }

    /// <summary>
    /// Copies one file, overwriting the target, and clears its read-only flag the same way
    /// CopyDirectory does for each file.
    /// </summary>
    private static void CopyFileWritable(string source, string target)
    {
        File.Copy(source, target, overwrite: true);
        File.SetAttributes(target, File.GetAttributes(target) & ~FileAttributes.ReadOnly);
    }

    /// <summary>
    /// Deletes files that the server lists as obsolete. Lines containing a given table string are
    /// ignored. The rest are resolved by SimulatorHelpers from the text before the first '|', and
    /// unresolved ones are logged. After a delete, and also when the file is already gone, empty
    /// parent folders are pruned upward. Each failure is logged and the next path is tried.
    /// </summary>
    private void RemoveObsoleteFiles(List<string> entries)
    {
        if (entries.Count == 0)
        {
            return;
        }
        List<string> list = new List<string>();
        foreach (string text in entries)
        {
            if (text.Contains(StringTable.GetString(-489538839)))
            {
                continue;
            }
            string text2 = SimulatorHelpers.ResolveFilePath(text.Split('|')[0], simulator, simulatorFolderPath, simulator.ddg().ToString(), product.RegistryName);
            if (text2 != null)
            {
                list.Add(text2);
            }
            else
            {
                FileLogger.Log(StringTable.GetString(-489538875) + text);
            }
        }
        foreach (string item in list)
        {
            try
            {
                string text3 = Path.GetDirectoryName(item);
                if (File.Exists(item))
                {
                    File.Delete(item);
                    if (Directory.Exists(text3))
                    {
                        DeleteEmptyFolders(text3, StringTable.GetString(-489486472));
                    }
                }
                else if (Directory.Exists(text3))
                {
                    DeleteEmptyFolders(text3, StringTable.GetString(-489486472));
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489538928) + ex.Message);
            }
        }
    }

    /// <summary>
    /// Walks upward from startFolder and stops before the drive root, deleting each folder while it
    /// is empty. The walk ends at the first folder that is not empty or that has the stop name or
    /// one of the protected names, and that folder is kept.
    /// </summary>
    private static void DeleteEmptyFolders(string startFolder, string stopFolderName)
    {
        // The loop stops at the drive root of startFolder, so from C:\a\b\c it can delete c, b and
        // a at most, never C:\ itself.
        for (DirectoryInfo directoryInfo = new DirectoryInfo(startFolder); directoryInfo != null && directoryInfo.FullName != Path.GetPathRoot(startFolder); directoryInfo = directoryInfo.Parent)
        {
            if (directoryInfo.Name.Equals(stopFolderName, StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(StringTable.GetString(-489473100), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(StringTable.GetString(-489468590), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(StringTable.GetString(-489472766), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(StringTable.GetString(-489487235), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(StringTable.GetString(-489473949), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (!IsDirectoryEmpty(directoryInfo.FullName))
            {
                return;
            }
            // The delete is not recursive, so a folder that gained an entry after the emptiness
            // check throws, and RemoveObsoleteFiles logs it.
            Directory.Delete(directoryInfo.FullName);
            FileLogger.Log(StringTable.GetString(-489538186) + directoryInfo.FullName);
        }
    }

    private static bool IsDirectoryEmpty(string path)
    {
        return !Directory.EnumerateFileSystemEntries(path).Any();
    }

    /// <summary>
    /// Does nothing unless the product is one of two table-named products; then it reports one
    /// progress step and logs the name.
    /// </summary>
    private void FinalizeInstall(Simulator sim, string productName)
    {
        if (productName != StringTable.GetString(-489483388) && productName != StringTable.GetString(-489551205))
        {
            return;
        }
        ReportProgress(1, StringTable.GetString(-489538238));
        FileLogger.Log(StringTable.GetString(-489538259) + productName);
    }

    /// <summary>
    /// Gets the list URL from ActivationService, then makes up to three GET attempts and returns
    /// the non-blank lines of the first successful response. A blank, table-string or non-absolute
    /// URL returns an empty list with no request. A non-success status goes straight to the next
    /// attempt without waiting. An exception waits 1 s after the first attempt and 2 s after the
    /// second; after the third, it returns an empty list.
    /// </summary>
    public async Task<List<string>> FetchFileListAsync(string channel, string productName, string version, CancellationToken cancellationToken)
    {
        List<string> lines = new List<string>();
        string listUrl = await ActivationService.LookupValueAsync(productName, channel, version);
        if (string.IsNullOrWhiteSpace(listUrl) || listUrl == StringTable.GetString(-489463889))
        {
            FileLogger.Log(StringTable.GetString(-489549241) + productName + StringTable.GetString(-489480046) + channel + StringTable.GetString(-489485256));
            return lines;
        }
        if (!Uri.TryCreate(listUrl, UriKind.Absolute, out Uri listUri))
        {
            FileLogger.Log(StringTable.GetString(-489549279) + productName + StringTable.GetString(-489470136) + channel + StringTable.GetString(-489470136) + version);
            FileLogger.LogMessage(StringTable.GetString(-489549312) + listUrl, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            return lines;
        }
        for (int attempt = 1; attempt <= 3; attempt++)
        {
            try
            {
                FileLogger.Log(StringTable.GetString(-489549088) + attempt + StringTable.GetString(-489467396) + productName + StringTable.GetString(-489470136) + channel + StringTable.GetString(-489470136) + version);
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, listUri);
                using HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    FileLogger.Log(StringTable.GetString(-489549107) + (int)response.StatusCode + StringTable.GetString(-489549147) + productName + StringTable.GetString(-489470136) + channel + StringTable.GetString(-489470136) + version);
                    // If all three attempts get a non-success status, the loop ends and the empty
                    // list is returned.
                    continue;
                }
                using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                using StreamReader reader = new StreamReader(stream);
                // ResponseHeadersRead lets the body be read as a stream, line by line; blank and
                // whitespace-only lines are skipped.
                while (!reader.EndOfStream)
                {
                    string line = await reader.ReadLineAsync().ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        lines.Add(line);
                    }
                }
                FileLogger.Log(StringTable.GetString(-489549168) + lines.Count + StringTable.GetString(-489548425));
                return lines;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                FileLogger.Log(StringTable.GetString(-489548442));
                return new List<string>();
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489548477) + attempt + StringTable.GetString(-489548506) + ex.Message);
                if (attempt == 3)
                {
                    FileLogger.Log(StringTable.GetString(-489548522) + 3 + StringTable.GetString(-489463873));
                    return new List<string>();
                }
                // The delay observes the token, and a cancellation during it is outside this try,
                // so it leaves the method as an exception.
                await Task.Delay(1000 * attempt, cancellationToken).ConfigureAwait(false);
            }
        }
        return lines;
    }

    /// <summary>
    /// Adds one progress point for every 200 files hashed, so 1000 files give 5 points. Interlocked
    /// keeps the count exact across parallel scan threads, so only one thread reports at each
    /// multiple of 200.
    /// </summary>
    private void ReportScanProgress()
    {
        if (Interlocked.Increment(ref scannedFileCount) % 200 == 0)
        {
            ReportProgress(1, StringTable.GetString(-489543283));
        }
    }

    /// <summary>
    /// Looks for packagesPath joined with two fixed table segments and the aircraft folder name;
    /// true means that folder does not exist.
    /// </summary>
    internal static bool IsAircraftFolderMissing(string aircraftFolder, string packagesPath)
    {
        string text = StringTable.GetString(-489478590);
        string text2 = StringTable.GetString(-489478605);
        return !Directory.Exists(Path.Combine(packagesPath, text, text2, aircraftFolder));
    }

    /// <summary>
    /// Holder for one scan: the product name, the base path, and three folder lists whose entries
    /// are resolved against different bases by the Scan methods.
    /// </summary>
    private sealed class InstallJob
    {
        private string productName;

        private List<string> folders;

        private string basePath;

        private List<string> baseFolders;

        private List<string> additionalFolders;

        public string ProductName
        {
            get
            {
                return productName;
            }
            set
            {
                productName = value;
            }
        }

        public List<string> GetFolders()
        {
            return folders;
        }

        public void SetFolders(List<string> value)
        {
            folders = value;
        }

        public string GetBasePath()
        {
            return basePath;
        }

        public void SetBasePath(string value)
        {
            basePath = value;
        }

        public List<string> GetBaseFolders()
        {
            return baseFolders;
        }

        public void SetBaseFolders(List<string> value)
        {
            baseFolders = value;
        }

        public List<string> GetAdditionalFolders()
        {
            return additionalFolders;
        }

        public void SetAdditionalFolders(List<string> value)
        {
            additionalFolders = value;
        }
    }
}
