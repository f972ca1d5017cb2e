/*
 * Uninstalls one product from one simulator. UninstallProduct runs a fixed sequence of steps. It
 * marks the product in the registry, downloads a file manifest and filters it, then resolves the
 * entries to absolute paths and deletes those files and the product's folders. After that it runs
 * the related uninstallers and scripts, reports telemetry, prunes the emptied directories and
 * removes Start-menu entries. Choices about shared folders depend on which other products
 * AppContext.Current2 still reports as installed on the same simulator kind. The _progress counter
 * and _progressChanged delegate carry progress to subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Launcher;
using static ResourceStrings;
using AircraftType = Launcher.AddonManager.AircraftType;
using ReleaseChannel = Launcher.AddonManager.ReleaseChannel;
using SimulatorKind = Simulators.SimulatorKind;
using ProductType = Product.ProductType;

internal sealed partial class ProductRemover
{
    /// <summary>
    /// Running total that only ReportProgress changes, and always by adding. Nothing shown resets
    /// it, so a second UninstallProduct on the same instance continues from the previous total. On
    /// a fresh instance, one run ends at 7 plus one for each manifest file that DeleteFiles finds
    /// on disk.
    /// </summary>
    private int _progress;

    /// <summary>
    /// Subscribers receive the cumulative total, not the increment, along with a status text.
    /// </summary>
    public delegate void ProgressCallback(int value, string text);

    /// <summary>
    /// Multicast delegate that stays null until a handler is added, which is why ReportProgress
    /// invokes it with ?.
    /// </summary>
    private ProgressCallback _progressChanged;

    /// <summary>
    /// Delegate += appends, so a handler added twice is called twice for each report.
    /// </summary>
    public void AddProgressHandler(ProgressCallback handler) => _progressChanged += handler;
    /// <summary>
    /// Delegate -= removes the last matching registration. Removing a handler that was never added
    /// leaves the list unchanged.
    /// </summary>
    public void RemoveProgressHandler(ProgressCallback handler) => _progressChanged -= handler;

    /// <summary>
    /// The order matters. The manifest list is filtered in place by several helpers before
    /// DeleteFiles uses it, and the pruning of directories runs only after all file and folder
    /// deletions. Only some steps are guarded here. An exception from an unguarded step such as
    /// ResetAttributes or GetManifestFiles ends the run and reaches the caller.
    /// </summary>
    public void UninstallProduct(Simulators simulator, Product product, PackageInfo package)
    {
        Logger.Log(GetString(-489530374) + product.UiName + GetString(-489452553) + simulator.SimName);

        // An increment of 0 publishes the current total without advancing it. On a fresh instance
        // subscribers see 0.
        ReportProgress(0, GetString(-489530402) + product.UiName);

        try
        {
            // WriteRegistryEntries catches and logs its own exceptions, so this catch only sees
            // what escapes it. The same registry write happens again after the files are removed.
            WriteRegistryEntries(simulator, product, GetString(-489539584), GetString(-489539375));
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489530422) + product.UiName + GetString(-489530453) + ex.Message);
        }

        // Falls back to ReleaseChannel.Public only when reading the registry throws.
        var channel = GetReleaseChannel(product, simulator.GetKind());
        // For read-only packages GetManifestFiles returns before its marker filtering, so more
        // entries remain to be deleted.
        var files = GetManifestFiles(simulator, product, channel, package.IsReadOnly());

        Logger.Log(GetString(-489530483) + product.UiName);
        Logger.Log(GetString(-489530799) + product.UiName);

        // Runs before any file is deleted. It walks the community and documents subfolders for
        // package-based simulators, or the install folder otherwise.
        ResetAttributes(simulator);
        ReportProgress(1, GetString(-489530832));

        Logger.Log(GetString(-489530835) + product.UiName);

        // Works on the raw manifest entries, before path resolution, and removes the sibling's
        // shared entries from the same list.
        RemoveVariantFiles(simulator, product, files);

        // An empty manifest is only logged. The folder-based deletions below still run.
        if (files.Count == 0)
        {
            Logger.Log(GetString(-489530633) + product.UiName + GetString(-489530666));
        }

        // For Spots, ResolvePaths also removes entries from files itself before it builds the
        // resolved list.
        var resolved = ResolvePaths(simulator, files, product, package.IsReadOnly());

        // When nothing resolves, the unresolved manifest entries are kept and handed to
        // DeleteFiles. DeleteFiles then prefixes the packages folder only to entries that start
        // with its particular marker.
        if (resolved.Count != 0)
        {
            files = resolved;
        }

        // Deletes up to two model files under the community folder that are named after
        // product.Name.
        DeleteLegacyModelFiles(simulator, product);

        // Applies only to package-based simulators where some other aircraft (Libs aside) is still
        // installed. In that case the shared files must stay on disk.
        if (!CanRemoveSharedFiles(product, simulator) && simulator.IsPackageBased())
        {
            // The three aircraft groups are collected before the exclusion filter, so the group
            // for this aircraft can be put back after the filter.
            var variantFiles = files.Where(f =>
                f.Contains(GetString(-489530922), StringComparison.OrdinalIgnoreCase) ||
                f.Contains(GetString(-489530973), StringComparison.OrdinalIgnoreCase)).ToList();
            var secondaryFiles = files.Where(f =>
                f.Contains(GetString(-489531268), StringComparison.OrdinalIgnoreCase)).ToList();
            var tertiaryFiles = files.Where(f =>
                f.Contains(GetString(-489531320), StringComparison.OrdinalIgnoreCase)).ToList();

            // Sixteen names. Any entry that contains one of them, ignoring case, leaves the delete
            // list and its file stays on disk.
            var excludedNames = new[]
            {
                GetString(-489530696), GetString(-489530731), GetString(-489530012), GetString(-489530019),
                GetString(-489530053), GetString(-489530107), GetString(-489529861), GetString(-489545251),
                GetString(-489529911), GetString(-489529954), GetString(-489544715), GetString(-489530265),
                GetString(-489549600), GetString(-489530278), GetString(-489530317), GetString(-489530347)
            };

            files = files.Where(f =>
                !excludedNames.Any(name => f.Contains(name, StringComparison.OrdinalIgnoreCase))).ToList();

            // At most one group is restored, the one matching product.Aircraft. A restored entry
            // that no excluded name had matched is now listed twice. The second pass in
            // DeleteFiles finds the file gone and may count it as missing.
            if (product.Aircraft == AircraftType.A321)
            {
                files.AddRange(variantFiles);
            }

            if (product.Aircraft == AircraftType.A321SL)
            {
                files.AddRange(secondaryFiles);
            }

            if (product.Aircraft == AircraftType.A321Neo)
            {
                files.AddRange(tertiaryFiles);
            }
        }

        // The returned list holds the parent folder of every file actually deleted, with repeats.
        // These folders are pruned near the end.
        var directories = DeleteFiles(files, simulator);

        try
        {
            // Removes whole package folders for modular products, or the shared content and Libs
            // folders otherwise.
            DeleteModularFolders(simulator, product, package);
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489530365)}{ex}");
        }

        // Acts only for Concorde.
        DeleteConcordeFolder(simulator, product);

        ReportProgress(1, GetString(-489530119));

        // A second write after the files are gone. UninstallRelatedPackages writes the same
        // entries a third time.
        WriteRegistryEntries(simulator, product, GetString(-489539584), GetString(-489539375));

        try
        {
            // May uninstall other installed resource items, so it runs after this product's own
            // files are deleted.
            UninstallRelatedPackages(product, simulator, package);
        }
        catch (Exception ex)
        {
            Logger.Log($"{product.UiName}{GetString(-489530151)}{ex}");
        }

        ReportProgress(1, GetString(-489530219));

        // Utility products skip this call, and RunAuthentication itself acts only for Basepack and
        // Addon.
        if (product.ProdType != ProductType.Utility)
        {
            RunAuthentication(product);
        }

        // Passes the list after the exclusion filter and resolution, not the raw manifest.
        // DeleteSpotsFiles may shrink this same list further.
        RemoveSpotsFiles(simulator, product, files);

        // Acts only for A320 and Concorde, and on v5 only when the other of that pair is not
        // installed there.
        RunSimulatorUninstall(simulator, product);

        try
        {
            // ReportUninstall also catches internally. This catch only covers what escapes it.
            ReportUninstall(product, simulator.GetKind());
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489530231)}{ex}");
        }

        try
        {
            var kind = simulator.GetKind();
            // Only the two package-based simulator kinds are considered for clearing config
            // entries.
            var isPackageSimulator = kind is SimulatorKind.MSFS or SimulatorKind.MSFS2024;

            // The config entries for this kind are cleared only when the product list exists and
            // no product is still registered for the kind. A null product list leaves the config
            // untouched.
            if (isPackageSimulator && AppContext.Current2.Products != null &&
                !AppContext.Current2.Products.Any(p => p.IsRegisteredInRegistry(simulator.GetKind())))
            {
                ConfigStore.RemoveMatchingEntries(simulator.GetKind());
            }
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489529506) + ex.Message);
        }

        ReportProgress(1, GetString(-489529543));

        // Many deleted files share a folder, so repeats are removed before the costly recursive
        // pruning.
        var distinctDirectories = directories.Distinct().ToList();

        try
        {
            // Also deletes the aircraft-specific and shared community items. An exception from
            // those deletions stops the rest of that method and is logged here.
            DeleteEmptyDirectories(distinctDirectories, product, simulator);
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489529575) + product.UiName + GetString(-489529364) + ex.Message);
        }

        // Acts only for read-only packages, and only for Libs or Concorde.
        DeleteLibraryFolders(simulator, product, package);

        // Catches its own exceptions, so the final progress report and log line always run when
        // this point is reached.
        RemoveStartMenuEntries(simulator, product);

        ReportProgress(1, GetString(-489529395));

        Logger.Log(GetString(-489529440) + product.UiName);
    }

    /// <summary>
    /// Post-order walk: children are pruned first, so a folder holding only empty subfolders
    /// becomes empty and is removed in the same call. For example, with empty folders a\b\c, c is
    /// removed, then b, then a. A null or missing path returns at once. Any exception is swallowed,
    /// which stops pruning at that level without a log entry.
    /// </summary>
    private static void DeleteEmptyFolders(string path)
    {
        try
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            foreach (var subDirectory in Directory.GetDirectories(path))
            {
                DeleteEmptyFolders(subDirectory);
            }

            if (!Directory.EnumerateFileSystemEntries(path).Any())
            {
                Directory.Delete(path);
                // Writes to the console, not to Logger, so these deletions are absent from the log
                // file.
                Console.WriteLine(GetString(-489529472) + path);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs the authentication script only for Basepack and Addon products. The script gets the
    /// product name, the executable name from the order details and the machine GUID. The exit code
    /// is always logged, and the script output only when it is non-empty.
    /// </summary>
    private static void RunAuthentication(Product product)
    {
        if (product.ProdType == ProductType.Basepack || product.ProdType == ProductType.Addon)
        {
            var exitCode = AuthenticationRunner.InvokeScript(product.Name, product.OrderDetails.GetExecutableName(),
                TelemetryReporter.GetMachineGuid(), out string output);

            Logger.Log($"{GetString(-489529760)}{product.Name}{GetString(-489478327)}{exitCode}");

            if (!string.IsNullOrEmpty(output))
            {
                Logger.Log(GetString(-489529802) + output);
            }
        }
    }

    /// <summary>
    /// The ?? fallback applies only if ToString itself returns null. An exception anywhere in the
    /// call, including a null version value, is caught and logged.
    /// </summary>
    private void ReportUninstall(Product product, SimulatorKind kind)
    {
        try
        {
            TelemetryReporter.SendReport(product, product.GetSimVersion(kind).ToString() ?? GetString(-489462785), null,
                GetString(-489539375));
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489530231)}{ex}");
        }
    }

    /// <summary>
    /// Runs only for A320 and Concorde. On v5, each of the pair runs the process only when the
    /// other is not installed on v5. For example, uninstalling A320 from v5 while Concorde is still
    /// installed there runs nothing. On any other kind the process runs unconditionally for these
    /// two.
    /// </summary>
    private static void RunSimulatorUninstall(Simulators simulator, Product product)
    {
        try
        {
            // The arguments are a fixed resource prefix followed directly by the install folder
            // path, with no quoting added.
            var arguments = $"{GetString(-489529816)}{simulator.GetInstallFolder()}";

            if (product.Aircraft == AircraftType.A320 || product.Aircraft == AircraftType.Concorde)
            {
                if (simulator.GetKind() == SimulatorKind.v5)
                {
                    if (product.Aircraft == AircraftType.A320 &&
                        !AppContext.Current2.FindProductByAircraft(AircraftType.Concorde).IsSimInstalled(SimulatorKind.v5))
                    {
                        RunSimulatorProcess(simulator, arguments);
                    }

                    if (product.Aircraft == AircraftType.Concorde &&
                        !AppContext.Current2.FindProductByAircraft(AircraftType.A320).IsSimInstalled(SimulatorKind.v5))
                    {
                        RunSimulatorProcess(simulator, arguments);
                    }
                }
                else
                {
                    RunSimulatorProcess(simulator, arguments);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489529655)}{ex}");
        }
    }

    /// <summary>
    /// An optional package loses its registry keys. A primary package uninstalls every installed
    /// resource item for this simulator kind whose model is in the product's aircraft group. A
    /// package that is both gets both treatments.
    /// </summary>
    private static void UninstallRelatedPackages(Product product, Simulators simulator, PackageInfo package)
    {
        try
        {
            WriteRegistryEntries(simulator, product, GetString(-489539584), GetString(-489539375));

            if (package.IsOptional())
            {
                DeleteRegistryKeys(product, simulator);
                Logger.Log(GetString(-489529724) + product.UiName);
            }

            if (package.IsPrimaryPackage())
            {
                var aircraftKinds = product.GetAircraftGroup();

                // ToList takes a snapshot first, so if Uninstall changes ResourceItems the loop
                // keeps enumerating the original matches.
                foreach (var installer in AppContext.Current2.ResourceItems
                             .Where(i => i.GetSimulator() == simulator.GetKind() && i.GetIsInstalled() &&
                                         aircraftKinds.Contains(i.GetModel()))
                             .ToList())
                {
                    Logger.Log(GetString(-489533083) + installer.GetBuildNumber());
                    installer.Uninstall();
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{product.UiName}{GetString(-489530151)}{ex}");
        }
    }

    /// <summary>
    /// Only for Concorde. It recursively deletes a fixed subfolder of the install folder, and a
    /// failure is logged without stopping the uninstall.
    /// </summary>
    private static void DeleteConcordeFolder(Simulators simulator, Product product)
    {
        if (product.Aircraft == AircraftType.Concorde)
        {
            try
            {
                var path = FileUtilities.NormalizePath($"{simulator.GetInstallFolder()}{GetString(-489533099)}");

                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetString(-489533132) + ex.Message);
            }
        }
    }

    /// <summary>
    /// Modular products take the first branch and return, so the content-folder and Libs branches
    /// apply only to non-modular products. Within the modular branch, one exception skips any
    /// deletions after it. Only the individual community-folder deletions have their own catch.
    /// </summary>
    private static void DeleteModularFolders(Simulators simulator, Product product, PackageInfo package)
    {
        if (product.IsModular)
        {
            try
            {
                var packageRoot = PackagePaths.GetPackageRoot(simulator, product);

                if (Directory.Exists(packageRoot))
                {
                    Directory.Delete(packageRoot, true);
                }

                var dataPath = PackagePaths.GetPackageDataPath(simulator, product);

                if (Directory.Exists(dataPath))
                {
                    Directory.Delete(dataPath, true);
                }

                // Without a folder list or a community folder, only the package root and data path
                // are removed.
                if (product.Folders != null && simulator.GetCommunityFolder() != null)
                {
                    var communityPath = simulator.GetCommunityFolder().FullName;

                    foreach (var folder in product.Folders)
                    {
                        // Trims whitespace and then slashes at both ends. For example, " \Foo\ "
                        // becomes "Foo". Without this, a rooted name would make Path.Combine
                        // discard the community path.
                        var name = folder?.Trim().Trim('\\', '/');

                        if (string.IsNullOrEmpty(name))
                        {
                            continue;
                        }

                        var fullPath = FileUtilities.NormalizePath(Path.Combine(communityPath, name));

                        if (!Directory.Exists(fullPath))
                        {
                            continue;
                        }

                        // Deletes only when the normalized path starts with the community path
                        // text, compared without case.
                        if (fullPath.StartsWith(communityPath, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                Directory.Delete(fullPath, true);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(string.Concat(GetString(-489533173), fullPath, GetString(-489462531), ex.Message));
                            }
                        }
                    }
                }

                // Logged whether or not any folder actually existed.
                Logger.Log(string.Concat(GetString(-489532972), packageRoot, GetString(-489533003), product.UiName));
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489533032)}{product.UiName}{GetString(-489478327)}{ex}");
            }

            return;
        }

        // True only on package-based simulators where no other aircraft (Libs aside) remains
        // installed.
        if (ShouldDeleteContentFolder(product, simulator))
        {
            try
            {
                // The null-conditional call skips the deletion when the simulator reports no
                // packages folder.
                simulator.GetPackagesFolder()?.Delete(true);
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489533344)}{product.UiName}{GetString(-489478327)}{ex}");
            }
        }

        if (product.Aircraft == AircraftType.Libs && simulator.IsPackageBased())
        {
            try
            {
                // The addon folder, and the grandparent checked below, are removed only for
                // read-only packages. The documents subfolder further down is removed either way.
                if (package.IsReadOnly())
                {
                    simulator.GetAddonFolder()?.Delete(true);

                    // DirectoryInfo.Parent is computed from the path text, so the grandparent is
                    // still found after the addon folder has been deleted from disk.
                    var parent = simulator.GetAddonFolder()?.Parent?.Parent;

                    // The grandparent is removed only when its name equals a particular resource
                    // string, ignoring case.
                    if (parent != null && string.Equals(parent.Name, GetString(-489487235), StringComparison.OrdinalIgnoreCase))
                    {
                        var subFolder = Path.Combine(parent.FullName, GetString(-489533362));

                        if (Directory.Exists(subFolder))
                        {
                            Directory.Delete(subFolder, true);
                        }

                        Directory.Delete(parent.FullName, true);
                    }
                }

                if (Directory.Exists($"{simulator.GetDocumentsFolder()}{GetString(-489533381)}"))
                {
                    Directory.Delete($"{simulator.GetDocumentsFolder()}{GetString(-489533381)}", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489533417)}{ex}");
            }
        }
    }

    /// <summary>
    /// On v4 or v5, for A320SL or A321SL, the other SL aircraft is looked up. If that sibling is
    /// installed on the same kind, the entries it shares leave the delete list. Any other aircraft
    /// leaves the list unchanged.
    /// </summary>
    private static void RemoveVariantFiles(Simulators simulator, Product product, List<string> files)
    {
        if (IsSlVariant(simulator.GetKind(), product.Aircraft))
        {
            Product sibling;

            switch (product.Aircraft)
            {
                case AircraftType.A320SL:
                    sibling = AppContext.Current2.FindProductByAircraft(AircraftType.A321SL);
                    break;
                case AircraftType.A321SL:
                    sibling = AppContext.Current2.FindProductByAircraft(AircraftType.A320SL);
                    break;
                default:
                    sibling = null;
                    break;
            }

            if (sibling != null && sibling.IsSimInstalled(simulator.GetKind()))
            {
                RemoveVariantMarkers(files);
            }
        }
    }

    /// <summary>
    /// The files and folders the aircraft share may go only with the last aircraft installed: no
    /// other aircraft product (Libs aside) is still installed on this simulator.
    /// </summary>
    private static bool CanRemoveSharedFiles(Product product, Simulators simulator)
    {
        var kind = simulator.GetKind();
        // The product itself is skipped, and only products whose SimType is this simulator's kind
        // count.
        return !AppContext.Current2.Products.Any(p => p != product && p.SimType == kind &&
            p.Aircraft != AircraftType.Libs && p.IsSimInstalled(kind));
    }

    /// <summary>
    /// The simulator's shared content folder goes with the last product installed on it.
    /// </summary>
    private static bool ShouldDeleteContentFolder(Product product, Simulators simulator)
    {
        var kind = simulator.GetKind();
        // Always false on simulators that are not package-based, whatever else is installed.
        return simulator.IsPackageBased() && !AppContext.Current2.Products.Any(p => p != product && p.SimType == kind &&
            p.Aircraft != AircraftType.Libs && p.IsSimInstalled(kind));
    }

    /// <summary>
    /// True only for the two SL aircraft on v4 or v5.
    /// </summary>
    private static bool IsSlVariant(SimulatorKind kind, AircraftType aircraft)
    {
        return (kind == SimulatorKind.v4 || kind == SimulatorKind.v5) &&
               (aircraft == AircraftType.A321SL || aircraft == AircraftType.A320SL);
    }

    private static void RemoveVariantMarkers(List<string> files)
    {
        // string.Contains(string) compares ordinally, so unlike the exclusion filter in
        // UninstallProduct, this match is case-sensitive. The caller's list is changed in place.
        files.RemoveAll(f => f.Contains(GetString(-489531387)) || f.Contains(GetString(-489531381)));
    }

    /// <summary>
    /// Only Spots products continue, and any exception from DeleteSpotsFiles is logged here.
    /// </summary>
    private void RemoveSpotsFiles(Simulators simulator, Product product, List<string> files)
    {
        if (product.Aircraft == AircraftType.Spots)
        {
            try
            {
                DeleteSpotsFiles(simulator, product, files);
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489533185)}{ex}");
            }
        }
    }

    /// <summary>
    /// For Spots on v4 or v5, a kind-specific marker first removes entries from the caller's own
    /// list. Each entry is then resolved. Empty results are dropped, and an entry whose resolution
    /// throws is logged and dropped, so one bad entry does not stop the rest.
    /// </summary>
    private static List<string> ResolvePaths(Simulators simulator, List<string> files, Product product, bool readOnly)
    {
        if (product.Aircraft == AircraftType.Spots)
        {
            if (simulator.GetKind() == SimulatorKind.v4)
            {
                var needle = GetString(-489533257);
                files.RemoveAll(f => f.Contains(needle));
            }

            if (simulator.GetKind() == SimulatorKind.v5)
            {
                var marker = GetString(-489533254);
                files.RemoveAll(f => f.Contains(marker));
            }
        }

        var result = new List<string>();

        foreach (var file in files)
        {
            try
            {
                var path = ResolvePath(simulator, file, product);

                if (!string.IsNullOrEmpty(path))
                {
                    result.Add(path);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetString(-489530365) + ex.Message, AppContext.Current2.IsSteamInstall(), false);
                Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            }
        }

        return result;
    }

    /// <summary>
    /// Three cases by suffix. Entries with the first suffix resolve under the simulator's object
    /// root. Entries with the livery suffix resolve as liveries, but only for the SL aircraft.
    /// Everything else is expanded with variables.
    /// </summary>
    private static string ResolvePath(Simulators simulator, string file, Product product)
    {
        string path;

        if (file.EndsWith(GetString(-489472735)))
        {
            path = ResolveSimObjectPath(simulator, file);
        }
        else
        {
            // For aircraft other than A320SL and A321SL, a livery-suffixed entry falls through to
            // ExpandPath like any other entry.
            var isLivery = file.EndsWith(GetString(-489544615)) &&
                           product.Aircraft is AircraftType.A320SL or AircraftType.A321SL;

            path = isLivery ? ResolveLiveryPath(simulator, file, product) : ExpandPath(simulator, file);
        }

        return path;
    }

    /// <summary>
    /// Returns an empty string, which ResolvePaths drops, unless all four folders are known. On the
    /// two package-based kinds, entries without a particular marker expand against the community
    /// folder and entries with it against the install folder. Every other kind always expands
    /// against the install folder.
    /// </summary>
    private static string ExpandPath(Simulators simulator, string file)
    {
        if (simulator != null && simulator.GetDocumentsFolder() != null && simulator.GetInstallFolder() != null &&
            simulator.GetCommunityFolder() != null)
        {
            if (simulator.GetKind() == SimulatorKind.MSFS || simulator.GetKind() == SimulatorKind.MSFS2024)
            {
                if (!file.Contains(GetString(-489533279)))
                {
                    return FileUtilities.ExpandVariables(file,
                        FileUtilities.NormalizePath(simulator.GetCommunityFolder().FullName),
                        simulator.GetDocumentsFolder().ToString(), simulator.GetKind().ToString());
                }

                return FileUtilities.ExpandVariables(file, simulator.GetInstallFolder().FullName,
                    simulator.GetDocumentsFolder().ToString(), simulator.GetKind().ToString());
            }

            return FileUtilities.ExpandVariables(file, simulator.GetInstallFolder().FullName,
                simulator.GetDocumentsFolder().ToString(), simulator.GetKind().ToString());
        }

        return string.Empty;
    }

    /// <summary>
    /// Swaps every occurrence of the product name for the livery name, then prefixes the folder
    /// root by plain concatenation, so no separator is inserted. If Name is null, the path stays
    /// empty and the result is the bare install folder path on non-MSFS kinds. On MSFS kinds with
    /// no community folder, the result is the replaced relative entry.
    /// </summary>
    private static string ResolveLiveryPath(Simulators simulator, string file, Product product)
    {
        var path = string.Empty;

        if (product.Name != null)
        {
            path = file.Replace(product.Name, product.LiveryName);
        }

        if (simulator.GetKind() != SimulatorKind.MSFS && simulator.GetKind() != SimulatorKind.MSFS2024)
        {
            path = simulator.GetInstallFolder().FullName + path;
        }
        else if (simulator.GetCommunityFolder() != null)
        {
            path = FileUtilities.NormalizePath(simulator.GetCommunityFolder().FullName + path);
        }

        return path;
    }

    /// <summary>
    /// Removes the kind-specific prefix and bases the rest on the documents folder for
    /// package-based simulators, or the install folder otherwise. On v4 and v5, an entry holding a
    /// kind-specific marker returns an empty string, which ResolvePaths drops.
    /// </summary>
    private static string ResolveSimObjectPath(Simulators simulator, string file)
    {
        if (file == null)
        {
            throw new ArgumentNullException(GetString(-489533282));
        }

        var prefix = $"{GetString(-489545035)}{simulator.GetKind()}";
        // Replace removes the prefix everywhere in the entry, not only at the start.
        var relativePath = file.Replace(prefix, GetString(-489429143));
        var path = string.Empty;
        var kind = simulator.GetKind();

        if ((kind == SimulatorKind.v4 && relativePath.Contains(GetString(-489549751))) ||
            (kind == SimulatorKind.v5 && relativePath.Contains(GetString(-489549768))))
        {
            return path;
        }

        path = FileUtilities.CombinePath(
            simulator.IsPackageBased()
                ? FileUtilities.NormalizePath(simulator.GetDocumentsFolder().FullName)
                : simulator.GetInstallFolder().FullName,
            relativePath);

        return path;
    }

    /// <summary>
    /// Filters and remaps the entries, deletes each file and prunes the parent folders. It then
    /// removes a documents subfolder, marks the registry, deletes one documents file and runs the
    /// simulator with an argument. Each file deletion is caught separately. Any other exception
    /// skips the remaining steps and is logged once.
    /// </summary>
    private void DeleteSpotsFiles(Simulators simulator, Product product, List<string> files)
    {
        try
        {
            var directories = new List<string>();

            // RemoveOtherSimulatorFiles filters in place and returns the same list, so
            // UninstallProduct's list shrinks too. MapToInstallRoot then builds a new list.
            files = RemoveOtherSimulatorFiles(files, simulator.GetKind());
            files = MapToInstallRoot(files, simulator);

            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                    // File.Delete does not throw for a file that is already absent, so that file's
                    // folder is still queued for pruning.
                    directories.Add(Path.GetDirectoryName(file));
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Concat(GetString(-489533307), ex.Message));
                }
            }

            // The shortest paths come first here, but DeleteEmptyDirectories orders the list again
            // by segment count.
            directories = directories.Distinct().OrderBy(d => d.Length).ToList();

            DeleteEmptyDirectories(directories, product, simulator);
            DeleteDocumentsSubfolder(simulator);

            var keyPath =
                $"{AddonManager.GetProfileFolder()}{GetString(-489539449)}{product.RegistryName}{GetString(-489446707)}{simulator.GetKind()}";

            // Writes a value under the product's per-kind key and sets a fixed DWORD there to 0,
            // the same value WriteRegistryEntries uses for Utility products.
            RegistryHelper.WriteRegistryValue(keyPath, true, GetString(-489479982), GetString(-489462785));
            RegistryHelper.WriteRegistryDword(keyPath, GetString(-489446767), 0);

            var arguments = string.Concat(GetString(-489532570),
                FileUtilities.NormalizePath($"{simulator.GetDocumentsFolder()}{GetString(-489544937)}"));

            // The file is removed before the simulator is started with the documents-based
            // argument.
            DeleteFileIfExists(FileUtilities.NormalizePath($"{simulator.GetDocumentsFolder()}{GetString(-489532646)}"));

            RunSimulatorProcess(simulator, arguments);
        }
        catch (Exception ex)
        {
            Logger.Log(string.Concat(GetString(-489532417), ex.Message));
        }
    }

    private static void DeleteDocumentsSubfolder(Simulators simulator)
    {
        try
        {
            var path = FileUtilities.NormalizePath($"{simulator.GetDocumentsFolder()}{GetString(-489548807)}");

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489532473)}{simulator.GetDocumentsFolder()}{GetString(-489532484)}{ex.Message}");
        }
    }

    private static void DeleteFileIfExists(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489532504) + ex.Message);
        }
    }

    /// <summary>
    /// When the executable or working folder is unknown, nothing runs, but the success message is
    /// still logged. Start failures are logged and swallowed.
    /// </summary>
    private static void RunSimulatorProcess(Simulators simulator, string arguments)
    {
        try
        {
            if (simulator != null && simulator.GetWorkingFolder() != null && simulator.GetExecutable() != null)
            {
                FileUtilities.RunProcess(simulator.GetExecutable().FullName, arguments,
                    simulator.GetWorkingFolder().FullName);
            }

            Logger.Log(GetString(-489532813));
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489532874) + ex.Message);
        }
    }

    /// <summary>
    /// Package-based simulators get three subtrees reset: one under the community folder and two
    /// under the documents folder. Other simulators get the whole install folder reset. There is no
    /// catch here, and UninstallProduct does not guard this call either.
    /// </summary>
    private static void ResetAttributes(Simulators simulator)
    {
        if (simulator.IsPackageBased())
        {
            FileUtilities.ResetAttributesRecursive(new DirectoryInfo(
                FileUtilities.NormalizePath(simulator.GetCommunityFolder().FullName + GetString(-489480422))));
            FileUtilities.ResetAttributesRecursive(new DirectoryInfo(
                FileUtilities.NormalizePath($"{simulator.GetDocumentsFolder()}{GetString(-489533279)}")));
            FileUtilities.ResetAttributesRecursive(new DirectoryInfo(
                FileUtilities.NormalizePath($"{simulator.GetDocumentsFolder()}{GetString(-489532898)}")));
            return;
        }

        FileUtilities.ResetAttributesRecursive(simulator.GetInstallFolder());
    }

    /// <summary>
    /// Everything is inside one try block, so an exception in an early step skips the later
    /// Start-menu steps.
    /// </summary>
    private void RemoveStartMenuEntries(Simulators simulator, Product product)
    {
        try
        {
            Logger.Log(string.Concat(GetString(-489532915), product.UiName));

            // For aircraft other than Spots the folder name is empty, so the path is the
            // Start-menu path plus the resource segment alone.
            DeleteStartMenuFolder(product.Aircraft, simulator);

            var aircraft = product.Aircraft;

            // Exactly the four aircraft that GetShortcutName maps to a non-empty name.
            if (aircraft is AircraftType.A320SL or AircraftType.A321SL or AircraftType.A321Neo ||
                aircraft == AircraftType.Concorde)
            {
                DeleteStartMenuShortcut(product.Aircraft, simulator.GetKind());
            }

            // True only when removing Spots while Libs is not installed on this kind, or removing
            // Libs while Spots is not.
            if (IsLastDependentProduct(product.Aircraft, simulator.GetKind()))
            {
                DeleteSharedStartMenuFolders(simulator);

                // After the per-kind subfolders are gone, the whole shared base folder is removed
                // recursively.
                var sharedFolder = FileUtilities.NormalizePath(string.Concat(AddonManager.CommonStartMenuPath, GetString(-489532696)));

                if (Directory.Exists(sharedFolder))
                {
                    Directory.Delete(sharedFolder, true);
                }
            }

            // For Spots, this targets the same folder DeleteStartMenuFolder already tried on v4
            // and v5. On kinds other than v5 it uses the v4 name.
            DeleteSpotsStartMenuFolder(product.Aircraft, simulator.GetKind());
        }
        catch (Exception ex)
        {
            Logger.Log(string.Concat(GetString(-489532745), ex.Message));
        }
    }

    /// <summary>
    /// The path is the Start-menu path, a resource segment, the kind, a separator, the shortcut
    /// name and an extension resource. A missing file is silently ignored.
    /// </summary>
    private void DeleteStartMenuShortcut(AircraftType aircraft, SimulatorKind kind)
    {
        var shortcutName = GetShortcutName(aircraft, kind);
        var path = FileUtilities.NormalizePath(
            $"{AddonManager.CommonStartMenuPath}{GetString(-489532794)}{kind}{GetString(-489480422)}{shortcutName}{GetString(-489535614)}");

        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    private void DeleteStartMenuFolder(AircraftType aircraft, Simulators simulator)
    {
        try
        {
            var folderName = GetStartMenuFolderName(aircraft, simulator.GetKind());
            var path = AddonManager.CommonStartMenuPath + GetString(-489532063) + folderName;

            if (Directory.Exists(FileUtilities.NormalizePath(path)))
            {
                Directory.Delete(FileUtilities.NormalizePath(path), true);
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489532083)}{aircraft}{GetString(-489478327)}{ex.Message}");
        }
    }

    /// <summary>
    /// Gives a name only for Spots on v4 or v5. Every other combination returns an empty string.
    /// </summary>
    private string GetStartMenuFolderName(AircraftType aircraft, SimulatorKind kind)
    {
        if (aircraft == AircraftType.Spots && kind == SimulatorKind.v5)
        {
            return GetString(-489532130);
        }

        if (aircraft == AircraftType.Spots && kind == SimulatorKind.v4)
        {
            return GetString(-489531916);
        }

        return string.Empty;
    }

    /// <summary>
    /// Spots and Libs depend on each other. Each is the last of the pair when the other is not
    /// installed on the given kind. Every other aircraft returns false.
    /// </summary>
    private bool IsLastDependentProduct(AircraftType aircraft, SimulatorKind kind)
    {
        if (aircraft == AircraftType.Spots || aircraft == AircraftType.Libs)
        {
            return IsNotInstalled(aircraft == AircraftType.Spots ? AircraftType.Libs : AircraftType.Spots, kind);
        }

        return false;
    }

    private void DeleteSpotsStartMenuFolder(AircraftType aircraft, SimulatorKind kind)
    {
        if (aircraft == AircraftType.Spots)
        {
            var folderName = kind == SimulatorKind.v5 ? GetString(-489532130) : GetString(-489531916);
            var path = FileUtilities.NormalizePath(AddonManager.CommonStartMenuPath + GetString(-489532063) + folderName);

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

    /// <summary>
    /// Gives a name only for A320SL, A321SL, A321Neo and Concorde. Any other aircraft returns an
    /// empty string.
    /// </summary>
    private string GetShortcutName(AircraftType aircraft, SimulatorKind kind)
    {
        switch (aircraft)
        {
            case AircraftType.A320SL:
                return GetString(-489531936);
            case AircraftType.A321SL:
                return GetString(-489531961);
            case AircraftType.A321Neo:
                return GetString(-489531974);
            case AircraftType.Concorde:
                return GetString(-489448243);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Short-circuits: when the aircraft is not installed on v4, v5 is never queried.
    /// </summary>
    private static bool IsInstalledOnBoth(AircraftType aircraft)
    {
        if (!AppContext.Current2.FindProductByAircraft(aircraft).IsSimInstalled(SimulatorKind.v4))
        {
            return false;
        }

        return AppContext.Current2.FindProductByAircraft(aircraft).IsSimInstalled(SimulatorKind.v5);
    }

    /// <summary>
    /// True when the product found for the aircraft is not installed on the given kind.
    /// </summary>
    private static bool IsNotInstalled(AircraftType aircraft, SimulatorKind kind)
    {
        return !AppContext.Current2.FindProductByAircraft(aircraft).IsSimInstalled(kind);
    }

    /// <summary>
    /// Removes the subfolder for this kind (v6 and unlisted kinds have none), then two subfolders
    /// common to all kinds. The catch logs a fixed message without the exception details.
    /// </summary>
    private void DeleteSharedStartMenuFolders(Simulators simulator)
    {
        try
        {
            var basePath = string.Concat(AddonManager.CommonStartMenuPath, GetString(-489532696));

            switch (simulator.GetKind())
            {
                case SimulatorKind.v4:
                    DeleteFolderIfExists(string.Concat(basePath, GetString(-489531992)));
                    break;
                case SimulatorKind.v5:
                    DeleteFolderIfExists(string.Concat(basePath, GetString(-489532003)));
                    break;
                case SimulatorKind.MSFS:
                    DeleteFolderIfExists(string.Concat(basePath, GetString(-489532018)));
                    break;
                case SimulatorKind.MSFS2024:
                    DeleteFolderIfExists(string.Concat(basePath, GetString(-489532302)));
                    break;
                case SimulatorKind.v6:
                    break;
            }

            DeleteFolderIfExists(string.Concat(basePath, GetString(-489532318)));
            DeleteFolderIfExists(string.Concat(basePath, GetString(-489532332)));
        }
        catch (Exception)
        {
            Logger.Log(GetString(-489532327));
        }
    }

    /// <summary>
    /// The path is normalized before both the existence test and the recursive delete, so both act
    /// on the same location.
    /// </summary>
    private void DeleteFolderIfExists(string path)
    {
        if (Directory.Exists(FileUtilities.NormalizePath(path)))
        {
            Directory.Delete(FileUtilities.NormalizePath(path), true);
        }
    }

    /// <summary>
    /// Acts only for read-only packages. Libs loses the whole install folder and, on package-based
    /// simulators, the addon folder, the packages folder and a documents subfolder. Concorde loses
    /// one install subfolder. The addon and packages folders are deleted without an existence
    /// check. DirectoryInfo.Delete throws for a missing folder, which is logged and skips the later
    /// deletions.
    /// </summary>
    private static void DeleteLibraryFolders(Simulators simulator, Product product, PackageInfo package)
    {
        try
        {
            if (package.IsReadOnly())
            {
                if (product.Aircraft == AircraftType.Libs)
                {
                    if (package.IsReadOnly() && simulator.GetInstallFolder().Exists)
                    {
                        simulator.GetInstallFolder().Delete(true);
                    }

                    if (simulator.IsPackageBased())
                    {
                        simulator.GetAddonFolder().Delete(true);
                        simulator.GetPackagesFolder().Delete(true);

                        var documentsPath = FileUtilities.NormalizePath($"{simulator.GetDocumentsFolder()}{GetString(-489533381)}");

                        if (Directory.Exists(documentsPath))
                        {
                            Directory.Delete(documentsPath, true);
                        }
                    }
                }
                else if (product.Aircraft == AircraftType.Concorde)
                {
                    // The existence test uses the raw path, while the delete uses the normalized
                    // form of the same text.
                    if (Directory.Exists($"{simulator.GetInstallFolder()}{GetString(-489532383)}"))
                    {
                        Directory.Delete(FileUtilities.NormalizePath($"{simulator.GetInstallFolder()}{GetString(-489532383)}"), true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489532162)}{ex}");
        }
    }

    /// <summary>
    /// First prunes every collected directory, ignoring failures one by one. It then deletes the
    /// items for this aircraft under the community and packages folders, and prunes the community
    /// folder. Shared items are deleted only when no other aircraft remains on an MSFS kind.
    /// Failures in the later steps, except one guarded deletion, reach the caller.
    /// </summary>
    private void DeleteEmptyDirectories(List<string> directories, Product product, Simulators simulator)
    {
        // Each folder is pruned in the order SortBySegmentCount returns. A folder already removed
        // by an earlier prune fails the Exists test and is skipped.
        foreach (var directory in FileUtilities2.SortBySegmentCount(directories))
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    DeleteEmptyFolders(directory);
                }
            }
            catch
            {
            }
        }

        void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        // A folder that is not there gives null, and concatenating null with a string yields just
        // the string. The later paths would then be relative to the process's current directory.
        var community = simulator.GetCommunityFolder()?.ToString();
        var packages = simulator.GetPackagesFolder()?.ToString();

        // Spots has no aircraft-specific items, but still reaches the shared steps below.
        if (product.Aircraft != AircraftType.Spots)
        {
            if (product.Aircraft == AircraftType.A321SL)
            {
                DeleteFile(community + GetString(-489532195));
                DeleteFile(community + GetString(-489532228));
                DeleteDirectory(community + GetString(-489532257));
                DeleteDirectory(community + GetString(-489531531));
                // This item is also on the shared list below. For A321SL it is deleted even while
                // other aircraft remain.
                DeleteDirectory(community + GetString(-489424376));

                if (simulator.IsPackageBased())
                {
                    DeleteDirectory(packages + GetString(-489531544));
                    DeleteDirectory(packages + GetString(-489531590));
                    DeleteDirectory(packages + GetString(-489531636));
                }
            }

            if (product.Aircraft == AircraftType.A321)
            {
                DeleteDirectory(community + GetString(-489531438));
                DeleteDirectory(community + GetString(-489531443));
                DeleteDirectory(community + GetString(-489480316));

                if (simulator.IsPackageBased())
                {
                    DeleteDirectory(packages + GetString(-489531483));
                    DeleteDirectory(packages + GetString(-489531512));
                }
            }

            if (product.Aircraft == AircraftType.A321Neo)
            {
                DeleteDirectory(community + GetString(-489531809));
                DeleteDirectory(community + GetString(-489531850));
                DeleteDirectory(community + GetString(-489531871));
                DeleteDirectory(community + GetString(-489531877));
                DeleteDirectory(community + GetString(-489477221));

                if (simulator.IsPackageBased())
                {
                    DeleteDirectory(packages + GetString(-489531659));
                    DeleteDirectory(packages + GetString(-489531707));
                    DeleteDirectory(packages + GetString(-489531753));
                }
            }
        }

        // The only deletion in this part with its own catch. A failure here does not stop the
        // pruning and the shared-item removal that follow.
        try
        {
            DeleteDirectory(community + GetString(-489526918));
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489526929) + ex.Message);
        }

        // Prunes every empty subfolder of the community folder, and the folder itself if it ends
        // up empty.
        DeleteEmptyFolders(community);

        // Computed after the deletions. It depends only on which other products report themselves
        // installed, not on what is left on disk.
        var removeShared = CanRemoveSharedFiles(product, simulator);

        if (simulator.GetKind() == SimulatorKind.MSFS || simulator.GetKind() == SimulatorKind.MSFS2024)
        {
            if (removeShared)
            {
                DeleteDirectory(community + GetString(-489424376));
                DeleteDirectory(community + GetString(-489480316));
                DeleteDirectory(community + GetString(-489526979));
                DeleteDirectory(community + GetString(-489437462));
                DeleteDirectory(community + GetString(-489531387));
                DeleteDirectory(community + GetString(-489533578));
                DeleteDirectory(community + GetString(-489468150));
                DeleteDirectory(community + GetString(-489486483));
                DeleteFile(community + GetString(-489530347));
                DeleteFile(community + GetString(-489430432));
            }

            if (product.Aircraft == AircraftType.Libs)
            {
                DeleteDirectory(community + GetString(-489540393));
            }
        }
    }

    /// <summary>
    /// Rewrites entries that start with one of two kind-specific prefixes. The first maps to the
    /// application install root plus the kind. The second maps to the same documents subfolder that
    /// DeleteDocumentsSubfolder removes. Other entries pass through unchanged. Replace acts on
    /// every occurrence of the prefix, not only the leading one.
    /// </summary>
    private List<string> MapToInstallRoot(List<string> files, Simulators simulator)
    {
        var result = new List<string>();

        foreach (var file in files)
        {
            string mapped;
            var primaryPrefix = $"{GetString(-489480422)}{simulator.GetKind()}{GetString(-489544900)}";

            if (file.StartsWith(primaryPrefix))
            {
                mapped = file.Replace(primaryPrefix,
                    $"{AppContext.Current2.GetInstallRoot()}{GetString(-489544875)}{simulator.GetKind()}");
            }
            else
            {
                var secondaryPrefix = $"{GetString(-489480422)}{simulator.GetKind()}{GetString(-489544731)}";

                mapped = file.StartsWith(secondaryPrefix)
                    ? file.Replace(secondaryPrefix, $"{simulator.GetDocumentsFolder()}{GetString(-489548807)}")
                    : file;
            }

            result.Add(mapped);
        }

        return result;
    }

    /// <summary>
    /// Only v4 and v5 drop the other simulator's entries, by prefix. Other kinds get the list back
    /// untouched. Either way it is the same list instance, changed in place.
    /// </summary>
    private static List<string> RemoveOtherSimulatorFiles(List<string> files, SimulatorKind kind)
    {
        switch (kind)
        {
            case SimulatorKind.v4:
                files.RemoveAll(f => f.StartsWith(GetString(-489544792)));
                break;
            case SimulatorKind.v5:
                files.RemoveAll(f => f.StartsWith(GetString(-489544802)));
                break;
        }

        return files;
    }

    /// <summary>
    /// Only for simulators that are not MSFS kinds, where it deletes the livery folder, the
    /// aircraft's object folder and two livery subfolders. Each deletion has its own catch, so a
    /// missing folder is logged and the next one is still tried. A product whose name equals the
    /// resource used as Concorde's shortcut name returns early, keeping its livery subfolders.
    /// </summary>
    private static void DeleteLiveryFolders(Product product, Simulators simulator)
    {
        if (simulator.GetKind() != SimulatorKind.MSFS && simulator.GetKind() != SimulatorKind.MSFS2024)
        {
            var installFolder = simulator.GetInstallFolder();
            var simObjectsPath = FileUtilities.NormalizePath($"{installFolder}{GetString(-489429143)}");

            try
            {
                if (Directory.Exists($"{installFolder}{GetString(-489480422)}{product.LiveryName}"))
                {
                    Directory.Delete($"{installFolder}{GetString(-489480422)}{product.LiveryName}", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(
                    $"{GetString(-489527007)}{installFolder}{GetString(-489480422)}{product.LiveryName}{GetString(-489527038)}{product.UiName}{GetString(-489526800)}{ex}");
            }

            try
            {
                if (product.Name == GetString(-489483388))
                {
                    Directory.Delete(simObjectsPath + GetString(-489526810), true);
                }
                else
                {
                    if (product.Name == GetString(-489448243))
                    {
                        Directory.Delete(simObjectsPath + GetString(-489526827), true);
                        return;
                    }

                    Directory.Delete(simObjectsPath + GetString(-489526840) + product.UiName, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489526853)}{product.UiName}{GetString(-489526800)}{ex}");
            }

            try
            {
                Directory.Delete(simObjectsPath + GetString(-489526840) + product.LiveryName + GetString(-489540409), true);
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489527172)}{product.UiName}{GetString(-489526800)}{ex}");
            }

            try
            {
                Directory.Delete(simObjectsPath + GetString(-489526840) + product.LiveryName + GetString(-489540406), true);
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489527242)}{product.UiName}{GetString(-489526800)}{ex}");
            }
        }
        else
        {
            Logger.Log(GetString(-489527296));
        }
    }

    /// <summary>
    /// Non-MSFS kinds use a subkey named after the registry name, a separator and the kind. The two
    /// MSFS kinds use the registry name with a fixed suffix. For v4 and v5, the same subkey name is
    /// computed again under the condition that the other of that pair is not installed.
    /// </summary>
    private static void DeleteRegistryKeys(Product product, Simulators simulator)
    {
        var rootKey = GetString(-489527082);
        var subKey = $"{product.RegistryName}{GetString(-489446707)}{simulator.GetKind()}";

        void DeleteSubKey(string name)
        {
            // Opens the root key writable. A null key skips both the deletion and the close.
            using (var key = RegistryHelper2.OpenKey(rootKey, true))
            {
                key?.DeleteSubKeyTree(name, true);
                key?.Close();
            }
        }

        try
        {
            if (simulator.GetKind() != SimulatorKind.MSFS && simulator.GetKind() != SimulatorKind.MSFS2024)
            {
                DeleteSubKey(subKey);
            }

            switch (simulator.GetKind())
            {
                case SimulatorKind.v4:
                    if (!AppContext.Current2.V5Simulator.IsInstalled())
                    {
                        DeleteSubKey($"{product.RegistryName}{GetString(-489446707)}{simulator.GetKind()}");
                    }
                    break;
                case SimulatorKind.v5:
                    if (!AppContext.Current2.V4Simulator.IsInstalled())
                    {
                        DeleteSubKey($"{product.RegistryName}{GetString(-489446707)}{simulator.GetKind()}");
                    }
                    break;
                case SimulatorKind.MSFS:
                    DeleteSubKey(product.RegistryName + GetString(-489539391));
                    break;
                case SimulatorKind.MSFS2024:
                    DeleteSubKey(product.RegistryName + GetString(-489539403));
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489530365)}{ex}");
        }
    }

    /// <summary>
    /// The key path depends on whether the simulator is package-based. After that, the value named
    /// by RegistrySubKeyName is written, and a DWORD is set to 0. That DWORD is named by a fixed
    /// resource for Utility products, or after the simulator kind otherwise. For example, a
    /// non-Utility product on MSFS gets a DWORD named "MSFS" set to 0.
    /// </summary>
    private static void WriteRegistryEntries(Simulators simulator, Product product, string status, string version)
    {
        try
        {
            string keyPath;

            if (!simulator.IsPackageBased())
            {
                keyPath =
                    $"{AddonManager.GetProfileFolder()}{GetString(-489487320)}{product.RegistryName}{GetString(-489446707)}{simulator.GetKind()}";
            }
            else
            {
                keyPath =
                    $"{AddonManager.GetProfileFolder()}{GetString(-489487320)}{product.RegistryName}{GetString(-489468266)}{simulator.GetKind()}";
            }

            var basePath = AddonManager.GetProfileFolder() + GetString(-489487320);
            var aircraft = product.Aircraft;

            // Enum comparison uses the underlying numbers, so this branch depends on where each
            // member is declared relative to Concorde in AircraftType. Among the later members
            // only Libs does extra work, and the default key path is kept.
            if (aircraft > AircraftType.Concorde)
            {
                if (aircraft == AircraftType.Libs)
                {
                    var valueName = GetString(-489433507);

                    switch (simulator.GetKind())
                    {
                        // Each of v4 and v5 always removes its own Libs value. It also removes the
                        // other's value when the other simulator is not installed.
                        case SimulatorKind.v4:
                            RegistryHelper.DeleteRegistryValue(basePath, valueName, GetString(-489527093));
                            if (!AppContext.Current2.V5Simulator.IsInstalled())
                            {
                                RegistryHelper.DeleteRegistryValue(basePath, valueName, GetString(-489527107));
                            }
                            break;
                        case SimulatorKind.v5:
                            RegistryHelper.DeleteRegistryValue(basePath, valueName, GetString(-489527107));
                            if (!AppContext.Current2.V4Simulator.IsInstalled())
                            {
                                RegistryHelper.DeleteRegistryValue(basePath, valueName, GetString(-489527093));
                            }
                            break;
                        case SimulatorKind.v6:
                            RegistryHelper.DeleteRegistryValue(basePath, valueName, GetString(-489527121));
                            break;
                        case SimulatorKind.MSFS2024:
                            RegistryHelper.DeleteRegistryValue(basePath, valueName, GetString(-489527151));
                            break;
                        case SimulatorKind.MSFS:
                            RegistryHelper.DeleteRegistryValue(basePath, valueName, GetString(-489527155));
                            break;
                    }
                }
            }
            else
            {
                // Kinds not listed here, such as FSX, keep the key path chosen above.
                switch (simulator.GetKind())
                {
                    case SimulatorKind.v4:
                    case SimulatorKind.v5:
                    case SimulatorKind.v6:
                        keyPath = $"{basePath}{product.RegistryName}{GetString(-489446707)}{simulator.GetKind()}";
                        break;
                    case SimulatorKind.MSFS:
                        keyPath = basePath + product.RegistryName + GetString(-489539391);
                        break;
                    case SimulatorKind.MSFS2024:
                        keyPath = basePath + product.RegistryName + GetString(-489539403);
                        break;
                }
            }

            // The named value is skipped when RegistryName is null, but the DWORD is written
            // either way.
            if (product.RegistryName != null)
            {
                RegistryHelper.WriteRegistryValueWithLog(keyPath, true, product.RegistrySubKeyName, GetString(-489462785));
            }

            RegistryHelper.WriteRegistryDword(keyPath,
                product.ProdType == ProductType.Utility ? GetString(-489446767) : simulator.GetKind().ToString(), 0);
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489530365)}{ex}");
        }
    }

    /// <summary>
    /// Collects up to five simulator folders and skips any that are null, empty or blank. A null
    /// simulator yields an empty list.
    /// </summary>
    private static List<string> GetKnownRoots(Simulators simulator)
    {
        var roots = new List<string>();

        void AddRoot(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                roots.Add(path);
            }
        }

        AddRoot(simulator?.GetInstallFolder()?.FullName);
        AddRoot(simulator?.GetCommunityFolder()?.FullName);
        AddRoot(simulator?.GetDocumentsFolder()?.FullName);
        AddRoot(simulator?.GetPackagesFolder()?.FullName);
        AddRoot(simulator?.GetAddonFolder()?.FullName);

        return roots;
    }

    /// <summary>
    /// For each entry: optionally prefix the packages folder, test that the file exists, optionally
    /// rewrite the path, check containment, then delete. Every existing file advances progress by
    /// 1, even if it is then skipped as outside the known roots. One entry's exception is logged
    /// and the loop continues.
    /// </summary>
    private List<string> DeleteFiles(List<string> files, Simulators simulator)
    {
        var directories = new List<string>();
        var roots = GetKnownRoots(simulator);
        var missingCount = 0;

        foreach (var file in files)
        {
            try
            {
                var path = file;

                // Entries beginning with this marker are relative to the packages folder. A second
                // marker inside them is then swapped for the first.
                if (path.StartsWith(GetString(-489533279)))
                {
                    path = simulator.GetPackagesFolder().FullName + path;

                    if (path.Contains(GetString(-489526403)))
                    {
                        path = path.Replace(GetString(-489526403), GetString(-489533279));
                    }
                }

                if (File.Exists(path))
                {
                    ReportProgress(1, GetString(-489526445));

                    // This replacement runs after the existence test, so File.Exists checked the
                    // path as it was before the rewrite.
                    if (path.Contains(GetString(-489526452)))
                    {
                        path = path.Replace(GetString(-489526452), GetString(-489469262));
                    }

                    // With no known roots the containment check is skipped entirely. Otherwise a
                    // path under none of them is logged and kept on disk.
                    if (roots.Count > 0 && !roots.Any(root => FileUtilities2.IsSubPathOf(path, root)))
                    {
                        Logger.Log(GetString(-489526490) + path);
                        continue;
                    }

                    // Taken before the deletion, so the parent folder can be pruned later.
                    var directory = Path.GetDirectoryName(path);
                    File.Delete(path);

                    if (directory != null)
                    {
                        directories.Add(directory);
                    }
                }
                else if (string.IsNullOrWhiteSpace(path) || !path.Contains(GetString(-489526275)))
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        missingCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"{GetString(-489530365)}{ex}");
            }
        }

        if (missingCount > 0)
        {
            // Reports the missing count against the total number of entries passed in, not against
            // the number attempted.
            Logger.Log($"{GetString(-489526315)}{missingCount}{GetString(-489526333)}{files.Count}{GetString(-489526346)}", true, false);
        }

        return directories;
    }

    private static void DeleteLegacyModelFiles(Simulators simulator, Product product)
    {
        // A null community folder interpolates as empty, leaving only the resource segment.
        var simObjectsPath = FileUtilities.NormalizePath($"{simulator.GetCommunityFolder()}{GetString(-489429143)}");

        try
        {
            // If deleting the first file throws, the second is not tried.
            if (File.Exists(simObjectsPath + GetString(-489526840) + product.Name + GetString(-489541918)))
            {
                File.Delete(simObjectsPath + GetString(-489526840) + product.Name + GetString(-489541918));
                Logger.Log(GetString(-489526705) + product.Name + GetString(-489526753));
            }

            if (File.Exists(simObjectsPath + GetString(-489526840) + product.Name + GetString(-489541950)))
            {
                File.Delete(simObjectsPath + GetString(-489526840) + product.Name + GetString(-489541950));
                Logger.Log(GetString(-489526705) + product.Name + GetString(-489526542));
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"{GetString(-489526551)}{product.Name}{GetString(-489526800)}{ex}");
        }
    }

    /// <summary>
    /// Downloads the manifest for the stored channel. Up to 10 entries is treated as too few, and
    /// the Experimental channel is tried. Fewer than 10 from Experimental moves on to Beta, whose
    /// result is taken whatever its size. For example, 4 then 10 keeps the Experimental list, and 4
    /// then 9 uses Beta.
    /// </summary>
    private List<string> GetManifestFiles(Simulators simulator, Product product, ReleaseChannel channel, bool readOnly)
    {
        ReportProgress(1, GetString(-489526609));

        var files = DownloadManifest(channel, product, simulator.GetKind());

        if (files.Count <= 10)
        {
            files = DownloadManifest(ReleaseChannel.Experimental, product, simulator.GetKind());

            if (files.Count < 10)
            {
                files = DownloadManifest(ReleaseChannel.Beta, product, simulator.GetKind());
            }
        }

        // Duplicates go before filtering, so the later RemoveAll calls and DeleteFiles see each
        // entry once.
        files = files.Distinct().ToList();

        files.RemoveAll(f => f.Contains(GetString(-489549754)));

        var kind = simulator.GetKind();

        // When the product is also installed on the other of v4 and v5, entries that hold a marker
        // leave the list, so those files remain for that installation.
        if (kind == SimulatorKind.v4)
        {
            if (product.IsSimInstalled(SimulatorKind.v5))
            {
                files.RemoveAll(f => f.Contains(GetString(-489531151)));
            }
        }
        else if (kind == SimulatorKind.v5)
        {
            if (product.IsSimInstalled(SimulatorKind.v4))
            {
                files.RemoveAll(f => f.Contains(GetString(-489531151)));
            }
        }

        // Read-only packages return before the marker loop below, so the marked entries stay in
        // the delete list.
        if (readOnly)
        {
            return files;
        }

        // Eleven marker ids, each resolved to its string inside the loop.
        var markerIds = new[]
        {
            -489531165, -489531173, -489531210, -489531226, -489531248, -489531252,
            -489530525, -489530533, -489530547, -489530589, -489530617
        };

        foreach (var markerId in markerIds)
        {
            var marker = GetString(markerId);
            // Every entry that holds the marker is dropped, so its file is kept; when nothing
            // matches, the list stays as it was. Entries are lower-cased before the test, so a
            // marker containing upper-case letters can never match.
            files.RemoveAll(f => f.ToLowerInvariant().Contains(marker));
        }

        return files;
    }

    /// <summary>
    /// Reads the channel name from a per-product registry key whose path joins the profile folder,
    /// AddonManager.GetLogFileName() and the simulator name. When parsing fails, Enum.TryParse
    /// leaves the enum's zero value and its false result is not checked. Only an exception,
    /// including an unhandled kind, yields Public.
    /// </summary>
    private static ReleaseChannel GetReleaseChannel(Product product, SimulatorKind kind)
    {
        ReleaseChannel channel;

        try
        {
            string simulatorName;

            // v4, v5 and v6 get a resource prefix before the kind. FSX and the MSFS kinds use the
            // kind name alone. Any other kind throws, and the catch below turns that into Public.
            switch (kind)
            {
                case SimulatorKind.v4:
                case SimulatorKind.v5:
                case SimulatorKind.v6:
                    simulatorName = $"{GetString(-489551602)}{kind}";
                    break;
                case SimulatorKind.FSX:
                case SimulatorKind.MSFS:
                case SimulatorKind.MSFS2024:
                    simulatorName = $"{kind}";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(GetString(-489526649), kind, null);
            }

            var keyPath =
                $"{AddonManager.GetProfileFolder()}{AddonManager.GetLogFileName()}{GetString(-489480422)}{product.RegistryName}{GetString(-489468266)}{simulatorName}";

            Enum.TryParse(RegistryHelper.ReadRegistryString(keyPath, GetString(-489461976)), out channel);
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489526646) + product.Name + GetString(-489525944) + ex.Message);
            channel = ReleaseChannel.Public;
        }

        return channel;
    }

    /// <summary>
    /// Fetches the manifest URL. On an exception it asks once more, and a second exception is not
    /// caught here. It makes one more request if the URL equals a particular resource. An invalid
    /// URL shows a toast and returns an empty list. Otherwise the file is downloaded to app data,
    /// read into a list and deleted.
    /// </summary>
    private List<string> DownloadManifest(ReleaseChannel channel, Product product, SimulatorKind kind)
    {
        string url;

        try
        {
            url = LicenseClient.ReadResponseField(product.Name, channel.ToString(), product.LatestServerVersion.ToString());
        }
        catch (Exception)
        {
            url = LicenseClient.ReadResponseField(product.Name, channel.ToString(), product.LatestServerVersion.ToString());
        }

        // The result of this extra request is used as is, even if it is the same value again.
        if (url == GetString(-489464122))
        {
            url = LicenseClient.ReadResponseField(product.Name, channel.ToString(), product.LatestServerVersion.ToString());
        }

        var files = new List<string>();

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            ToastNotifier.ShowToast(GetString(-489525973), GetString(-489526011), false);
            Logger.Log(GetString(-489525812) + url);
            return files;
        }

        // The local file name is the product name plus a suffix, so a later download for the same
        // product overwrites an earlier file.
        var fileName = product.Name + GetString(-489451872);
        var localPath = FileUtilities.CombinePath(AddonManager.GetAppDataPath(), fileName);

        using (var client = new WebClient())
        {
            try
            {
                client.DownloadFile(uri, localPath);

                // Keeps the text before the first '|' on each line and trims trailing whitespace.
                // For example, "a\b.dds|123" becomes "a\b.dds". Blank lines become empty entries.
                // All lines are read before AddRange, so a failed read adds nothing.
                var lines = File.ReadLines(localPath).Select(line => line.Split('|')[0].TrimEnd()).ToList();
                files.AddRange(lines);
            }
            catch (Exception ex)
            {
                ToastNotifier.ShowToast(GetString(-489525973), GetString(-489526011), false);
                Logger.Log(GetString(-489526150) + ex.Message);
            }
        }

        try
        {
            // Runs even after a failed download. File.Delete does not throw when the file is
            // absent.
            File.Delete(localPath);
        }
        catch (Exception ex)
        {
            Logger.Log(GetString(-489526233) + ex.Message);
        }

        return files;
    }

    /// <summary>
    /// Adds the increment, then calls every handler synchronously on the current thread with the
    /// new total. For example, a total of 5 and an increment of 1 reports 6. A handler that throws
    /// stops the remaining handlers, and the exception reaches the step that reported.
    /// </summary>
    private void ReportProgress(int increment, string text)
    {
        _progress += increment;
        _progressChanged?.Invoke(_progress, text);
    }
}
