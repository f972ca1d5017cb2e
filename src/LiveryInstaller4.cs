/*
 * Removes an add-on product from one simulator install. It downloads the product's file list from
 * a server, filters it and resolves it to absolute paths, then deletes those files and the
 * product's folders. After that it clears registry values, start menu entries, the license
 * activation and directories left empty. InstallProduct runs every step in a fixed order, and most
 * steps catch and log their own exceptions so one failure does not stop the rest. Subscribers
 * added through AddProgressHandler receive a running counter and a status text from
 * ReportProgress. Predicate delegates built from the small nested filter classes are cached in
 * static fields of FilterPredicates and reused across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using AddonManager;
using Microsoft.Win32;

internal sealed partial class LiveryInstaller4
{
    /// <summary>
    /// Running total handed to progress subscribers. ReportProgress adds each step to it and
    /// nothing here resets it, so a second removal on the same instance continues from the previous
    /// total.
    /// </summary>
    private int progress;
    /// <summary>
    /// Multicast delegate holding every subscriber. Only the add and remove methods replace it,
    /// atomically, and ReportProgress reads it once per report.
    /// </summary>
    private LiveryInstaller4.ProgressHandler progressChanged;

    /// <summary>
    /// Adds a subscriber without a lock. Each pass combines the handler with the value last seen
    /// and stores the result only if the field still holds that value. If another thread changed
    /// the field in between, CompareExchange returns the newer value and the loop retries from it,
    /// so no concurrent addition or removal is lost.
    /// </summary>
    public void AddProgressHandler(LiveryInstaller4.ProgressHandler handler)
    {
        LiveryInstaller4.ProgressHandler current = this.progressChanged;
        LiveryInstaller4.ProgressHandler previous;
        do
        {
            previous = current;
            LiveryInstaller4.ProgressHandler value = (LiveryInstaller4.ProgressHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<LiveryInstaller4.ProgressHandler>(ref this.progressChanged, value, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Mirror of AddProgressHandler built on Delegate.Remove. Removing a handler that was never
    /// added leaves the list as it was. Removing the last one leaves the field null, which
    /// ReportProgress treats as having no subscribers.
    /// </summary>
    public void RemoveProgressHandler(LiveryInstaller4.ProgressHandler handler)
    {
        LiveryInstaller4.ProgressHandler current = this.progressChanged;
        LiveryInstaller4.ProgressHandler previous;
        do
        {
            previous = current;
            LiveryInstaller4.ProgressHandler value = (LiveryInstaller4.ProgressHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<LiveryInstaller4.ProgressHandler>(ref this.progressChanged, value, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Runs the whole removal of one product from one simulator. The order matters: the file list
    /// is fetched and resolved before anything is deleted, single files go before whole folders,
    /// and the parent folders gathered by DeleteFiles are pruned only at the end, after the
    /// registry, license and tool steps. The flags on info steer several branches: GetIsCancelled
    /// keeps status-file entries in the delete list and lets Libs remove whole folders, while
    /// GetIsLoaded and GetIsValid gate registry-key and tool handling.
    /// </summary>
    public void InstallProduct(Simulator sim, AddonPackage product, UpdateInfo2 info)
    {
        // SimFilter carries the simulator so that its SupportsProductSim method can serve as the
        // Any predicate near the end. Every later step reads the sim through this object.
        LiveryInstaller4.SimFilter simFilter = new LiveryInstaller4.SimFilter();
        simFilter.sim = sim;
        FileLogger.Log(StringTable.GetString(-489530374) + product.UiName + StringTable.GetString(-489452553) + simFilter.sim.SimName);
        // The first report adds 0, so subscribers see the starting total together with the product
        // name before any work begins.
        this.ReportProgress(0, StringTable.GetString(-489530402) + product.UiName);
        try
        {
            // Registry values are written before any file work, inside their own try, so a
            // registry failure is only logged and the file removal still runs. The same call
            // repeats after the folders are gone.
            LiveryInstaller4.UpdateRegistryEntries(simFilter.sim, product, StringTable.GetString(-489539584), StringTable.GetString(-489539375));
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489530422) + product.UiName + StringTable.GetString(-489530453) + ex.Message);
        }
        // The channel recorded for this product and sim picks which server file list is
        // downloaded. GetReleaseChannel catches its own errors and falls back to Public.
        ProductManager.ReleaseChannel channel = LiveryInstaller4.GetReleaseChannel(product, simFilter.sim.GetSimType());
        // info.GetIsCancelled() is passed as keepAll. When it is true, GetFileList returns before
        // the status-file filters, so those entries stay in the list and are deleted with
        // everything else.
        List<string> files = this.GetFileList(simFilter.sim, product, channel, info.GetIsCancelled());
        FileLogger.Log(StringTable.GetString(-489530483) + product.UiName);
        FileLogger.Log(StringTable.GetString(-489530799) + product.UiName);
        // Read-only attributes are cleared first because File.Delete and Directory.Delete refuse
        // read-only entries.
        LiveryInstaller4.ClearReadOnlyAttributes(simFilter.sim);
        this.ReportProgress(1, StringTable.GetString(-489530832));
        FileLogger.Log(StringTable.GetString(-489530835) + product.UiName);
        // Runs on the raw entries, before path resolution, and removes shared entries from files
        // in place.
        LiveryInstaller4.ExcludeSharedSharkletFiles(simFilter.sim, product, files);
        if (files.Count == 0)
        {
            FileLogger.Log(StringTable.GetString(-489530633) + product.UiName + StringTable.GetString(-489530666));
        }
        // Resolution can yield nothing, for example when a required simulator folder is null and
        // every entry resolves to an empty string. In that case the raw list is kept so
        // DeleteFiles still has entries to try.
        List<string> resolved = LiveryInstaller4.ResolvePaths(simFilter.sim, files, product, info.GetIsCancelled());
        if (resolved.Count != 0)
        {
            files = resolved;
        }
        LiveryInstaller4.DeletePackageManifests(simFilter.sim, product);
        // For MSFS-type sims, when IsLastAircraftInstalled is false, entries whose paths contain
        // any excluded name are dropped. The three subsets taken from the full list beforehand are
        // then added back, each only for the aircraft type it belongs to.
        if (!LiveryInstaller4.IsLastAircraftInstalled(product, simFilter.sim) && simFilter.sim.IsMsfs())
        {
            LiveryInstaller4.ExclusionFilter exclusionFilter = new LiveryInstaller4.ExclusionFilter();
            // The subsets are taken from the complete list before the exclusion filter runs, so
            // entries that filter is about to drop can still be restored. For example, an A321
            // entry that both matches ContainsSharedFolderName and contains an excluded name is
            // removed at the Where below and then returned by AddRange. Each ?? assignment builds
            // its delegate on first use and stores it in the static field, so later runs reuse the
            // same instance.
            List<string> sharedFiles = files.Where(LiveryInstaller4.FilterPredicates.ExpansionFilter ?? (LiveryInstaller4.FilterPredicates.ExpansionFilter = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.ContainsSharedFolderName))).ToList<string>();
            List<string> legacyFiles = files.Where(LiveryInstaller4.FilterPredicates.ExpansionFilterB ?? (LiveryInstaller4.FilterPredicates.ExpansionFilterB = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.ContainsLegacyFolderName))).ToList<string>();
            List<string> oldFiles = files.Where(LiveryInstaller4.FilterPredicates.ExpansionFilterC ?? (LiveryInstaller4.FilterPredicates.ExpansionFilterC = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.ContainsOldFolderName))).ToList<string>();
            // Sixteen names. An entry is dropped when it contains any one of them, ignoring case;
            // see ExclusionFilter and TextFilter.
            exclusionFilter.excludedNames = new string[]
            {
                StringTable.GetString(-489530696), StringTable.GetString(-489530731), StringTable.GetString(-489530012), StringTable.GetString(-489530019), StringTable.GetString(-489530053), StringTable.GetString(-489530107), StringTable.GetString(-489529861), StringTable.GetString(-489545251), StringTable.GetString(-489529911), StringTable.GetString(-489529954),
                StringTable.GetString(-489544715), StringTable.GetString(-489530265), StringTable.GetString(-489549600), StringTable.GetString(-489530278), StringTable.GetString(-489530317), StringTable.GetString(-489530347)
            };
            files = files.Where(new Func<string, bool>(exclusionFilter.IsAllowedName)).ToList<string>();
            if (product.Aircraft == ProductManager.AircraftType.A321)
            {
                files.AddRange(sharedFiles);
            }
            if (product.Aircraft == ProductManager.AircraftType.A321SL)
            {
                files.AddRange(legacyFiles);
            }
            if (product.Aircraft == ProductManager.AircraftType.A321Neo)
            {
                files.AddRange(oldFiles);
            }
        }
        // DeleteFiles returns the parent folder of each deleted file, one per file and possibly
        // repeated. The list is deduplicated near the end before CleanupDirectories prunes the
        // folders that became empty.
        List<string> deletedFolders = this.DeleteFiles(files, simFilter.sim);
        try
        {
            // For modular products this removes the module folders and the listed package folders,
            // then returns without trying the official-folder or Libs branches.
            LiveryInstaller4.DeleteProductFolders(simFilter.sim, product, info);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489530365) + ex);
        }
        // Acts only for Concorde and logs its own failures.
        LiveryInstaller4.DeleteConcordeFolder(simFilter.sim, product);
        this.ReportProgress(1, StringTable.GetString(-489530119));
        // Second registry pass, made after the files are gone. There is no try here, but
        // UpdateRegistryEntries catches and logs its own exceptions.
        LiveryInstaller4.UpdateRegistryEntries(simFilter.sim, product, StringTable.GetString(-489539584), StringTable.GetString(-489539375));
        try
        {
            // Calls UpdateRegistryEntries a third time, then deletes the registry keys or logs
            // matching tools depending on the info flags.
            LiveryInstaller4.CleanupRegistryAndTools(product, simFilter.sim, info);
        }
        catch (Exception ex)
        {
            FileLogger.Log(product.UiName + StringTable.GetString(-489530151) + ex);
        }
        this.ReportProgress(1, StringTable.GetString(-489530219));
        // Utility products skip deactivation. ReleaseLicense itself also acts only for the
        // Basepack and Addon categories.
        if (product.ProdType != AddonPackage.ProductCategory.Utility)
        {
            LiveryInstaller4.ReleaseLicense(product);
        }
        // Acts only for Spots. It receives the resolved list, and the version filter inside
        // removes entries from that same list object.
        this.RemoveSpotsFiles(simFilter.sim, product, files);
        // Only A3202 and Concorde can run the simulator tool here, subject to the v5 pairing rule
        // inside.
        LiveryInstaller4.RunRemovalTool(simFilter.sim, product);
        try
        {
            this.ReportUninstall(product, simFilter.sim.GetSimType());
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489530231) + ex);
        }
        try
        {
            // Applies only to v4 and v5 sims. When the product catalog exists and no product in it
            // is registered for this sim type, the ModStore entries for that sim type are removed.
            // For example, if no catalog product reports IsRegisteredInRegistry for v5, Any
            // returns false and the removal runs.
            Simulator.SimType simType = simFilter.sim.GetSimType();
            bool isV4OrV5 = simType == Simulator.SimType.v4 || simType == Simulator.SimType.v5;
            if (isV4OrV5 && AppContext.AppContext.Products != null && !AppContext.AppContext.Products.Any(new Func<AddonPackage, bool>(simFilter.SupportsProductSim)))
            {
                ModStore.RemoveMatchingEntries(simFilter.sim.GetSimType());
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489529506) + ex.Message);
        }
        this.ReportProgress(1, StringTable.GetString(-489529543));
        // Distinct collapses repeated parent folders: a folder that held 30 deleted files appears
        // once.
        List<string> folders = deletedFolders.Distinct<string>().ToList<string>();
        try
        {
            // Exceptions from the fixed per-aircraft deletions inside CleanupDirectories end up
            // here, and whatever that call had left undone is skipped.
            this.CleanupDirectories(folders, product, simFilter.sim);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489529575) + product.UiName + StringTable.GetString(-489529364) + ex.Message);
        }
        // Acts only when info.GetIsCancelled() is true.
        LiveryInstaller4.DeleteRemainingFolders(simFilter.sim, product, info);
        this.CleanupStartMenu(simFilter.sim, product);
        // Last progress step. The status and log line that follow run whatever the earlier steps
        // logged as failures.
        this.ReportProgress(1, StringTable.GetString(-489529395));
        FileLogger.Log(StringTable.GetString(-489529440) + product.UiName);
    }

    /// <summary>
    /// Deletes a directory tree bottom-up, removing each directory that is empty once its children
    /// have been handled. Children are visited first, so a parent whose only content was empty
    /// subfolders becomes empty and goes in the same pass. A null or missing path returns at once.
    /// Any exception ends the work for that one directory silently, while sibling branches, handled
    /// in their own recursive calls, continue.
    /// </summary>
    private static void DeleteEmptyDirectories(string directory)
    {
        try
        {
            if (!Directory.Exists(directory))
            {
                return;
            }
            foreach (string subDirectory in Directory.GetDirectories(directory))
            {
                LiveryInstaller4.DeleteEmptyDirectories(subDirectory);
            }
            // Tested after the recursion, because the subfolders may just have been deleted.
            if (!Directory.EnumerateFileSystemEntries(directory).Any<string>())
            {
                Directory.Delete(directory);
                Console.WriteLine(StringTable.GetString(-489529472) + directory);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Deactivates the license online for base packs and add-ons, identifying it by product name,
    /// order number and machine id. It logs the numeric result and, when one is returned, the
    /// message. Other categories are left untouched.
    /// </summary>
    private static void ReleaseLicense(AddonPackage product)
    {
        if (product.ProdType == AddonPackage.ProductCategory.Basepack || product.ProdType == AddonPackage.ProductCategory.Addon)
        {
            string message;
            int result = ActivationValidator.Deactivate(product.Name, product.OrderDetails.GetOrderNumber(), MachineReporter.GetMachineGuid(), out message);
            FileLogger.Log(string.Concat(new string[]
            {
                StringTable.GetString(-489529760),
                product.Name,
                StringTable.GetString(-489478327),
                result.ToString()
            }));
            if (!string.IsNullOrEmpty(message))
            {
                FileLogger.Log(StringTable.GetString(-489529802) + message);
            }
        }
    }

    /// <summary>
    /// Sends the uninstall report with the product's version for this sim type. Any exception is
    /// logged here with its full text instead of reaching the caller.
    /// </summary>
    private void ReportUninstall(AddonPackage product, Simulator.SimType simType)
    {
        try
        {
            MachineReporter.ReportMachine(product, product.GetSimVersion(simType).ToString() ?? StringTable.GetString(-489462785), null, StringTable.GetString(-489539375));
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489530231) + ex.ToString());
        }
    }

    /// <summary>
    /// Runs the simulator's tool with an argument built from the sim root folder, and only for
    /// A3202 and Concorde. On v5, each of these two runs it only when the other one is not
    /// installed on v5, so the tool runs once the second of the pair is removed. On every other sim
    /// type it runs for either product. Errors are logged.
    /// </summary>
    private static void RunRemovalTool(Simulator sim, AddonPackage product)
    {
        try
        {
            string arguments = StringTable.GetString(-489529816) + sim.GetRootFolder();
            if (product.Aircraft == ProductManager.AircraftType.A3202 || product.Aircraft == ProductManager.AircraftType.Concorde)
            {
                if (sim.GetSimType() == Simulator.SimType.v5)
                {
                    if (product.Aircraft == ProductManager.AircraftType.A3202 && !AppContext.AppContext.FindProduct(ProductManager.AircraftType.Concorde).IsSimInstalled(Simulator.SimType.v5))
                    {
                        LiveryInstaller4.RunSimTool(sim, arguments);
                    }
                    if (product.Aircraft == ProductManager.AircraftType.Concorde && !AppContext.AppContext.FindProduct(ProductManager.AircraftType.A3202).IsSimInstalled(Simulator.SimType.v5))
                    {
                        LiveryInstaller4.RunSimTool(sim, arguments);
                    }
                }
                else
                {
                    LiveryInstaller4.RunSimTool(sim, arguments);
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489529655) + ex);
        }
    }

    /// <summary>
    /// Rewrites the registry values, then deletes the product's registry keys when
    /// info.GetIsLoaded() is true. When info.GetIsValid() is true, it logs the channel of each tool
    /// whose release info equals this sim type, that is installed, and whose model is in the
    /// product's aircraft group. TaskContext holds the sim and that group so MatchesSimulator can
    /// act as the Where predicate. Exceptions are logged with the product name.
    /// </summary>
    private static void CleanupRegistryAndTools(AddonPackage product, Simulator sim, UpdateInfo2 info)
    {
        LiveryInstaller4.TaskContext context = new LiveryInstaller4.TaskContext();
        context.sim = sim;
        try
        {
            LiveryInstaller4.UpdateRegistryEntries(context.sim, product, StringTable.GetString(-489539584), StringTable.GetString(-489539375));
            if (info.GetIsLoaded())
            {
                LiveryInstaller4.DeleteRegistryKeys(product, context.sim);
                FileLogger.Log(StringTable.GetString(-489529724) + product.UiName);
            }
            if (info.GetIsValid())
            {
                // The group must be set before the Where below runs, because MatchesSimulator
                // reads it.
                context.aircraftTypes = product.GetAircraftGroup();
                foreach (AddonInstaller tool in AppContext.AppContext.Tools.Where(new Func<AddonInstaller, bool>(context.MatchesSimulator)).ToList<AddonInstaller>())
                {
                    FileLogger.Log(StringTable.GetString(-489533083) + tool.GetChannel());
                    tool.IsBeta();
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(product.UiName + StringTable.GetString(-489530151) + ex);
        }
    }

    /// <summary>
    /// Acts only for Concorde. It recursively deletes one fixed folder under the sim root, checking
    /// that the folder exists first, and logs failures instead of throwing.
    /// </summary>
    private static void DeleteConcordeFolder(Simulator sim, AddonPackage product)
    {
        if (product.Aircraft == ProductManager.AircraftType.Concorde)
        {
            try
            {
                string folder = FileUtilities.NormalizePath(sim.GetRootFolder() + StringTable.GetString(-489533099));
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489533132) + ex.Message);
            }
        }
    }

    /// <summary>
    /// Deletes the product's folders by one of three routes. Modular products lose their module and
    /// module-data folders plus every folder listed in product.Folders under the packages folder,
    /// and then the method returns. Other products may lose the official folder, when
    /// ShouldDeleteOfficialFolder agrees, and Libs on MSFS-type sims removes content and data
    /// folders. Each route logs its own failures.
    /// </summary>
    private static void DeleteProductFolders(Simulator sim, AddonPackage product, UpdateInfo2 info)
    {
        if (product.IsModular)
        {
            try
            {
                string moduleFolder = ModPaths.GetModuleFolder(sim, product);
                if (Directory.Exists(moduleFolder))
                {
                    Directory.Delete(moduleFolder, true);
                }
                string moduleDataFolder = ModPaths.GetModuleDataFolder(sim, product);
                if (Directory.Exists(moduleDataFolder))
                {
                    Directory.Delete(moduleDataFolder, true);
                }
                if (product.Folders != null && sim.GetPackagesFolder() != null)
                {
                    string rootFolder = sim.GetPackagesFolder().FullName;
                    foreach (string folder in product.Folders)
                    {
                        // Surrounding whitespace and slashes of either kind are stripped so the
                        // entry combines as a relative path; Path.Combine returns the second
                        // argument alone when it is rooted. Example: " \Foo/ " becomes "Foo",
                        // giving rootFolder\Foo. Null or blank entries are skipped.
                        string trimmed = folder?.Trim().Trim(new char[] { '\\', '/' });
                        if (string.IsNullOrEmpty(trimmed))
                        {
                            continue;
                        }
                        string fullPath = FileUtilities.NormalizePath(Path.Combine(rootFolder, trimmed));
                        // The case-insensitive prefix test lets through only paths whose
                        // normalized form still begins with the packages folder. A failure to
                        // delete one folder is logged and the loop moves on.
                        if (Directory.Exists(fullPath) && fullPath.StartsWith(rootFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                Directory.Delete(fullPath, true);
                            }
                            catch (Exception ex)
                            {
                                FileLogger.Log(StringTable.GetString(-489533173) + fullPath + StringTable.GetString(-489462531) + ex.Message);
                            }
                        }
                    }
                }
                // This log line and the return also run when nothing existed to delete.
                FileLogger.Log(StringTable.GetString(-489532972) + moduleFolder + StringTable.GetString(-489533003) + product.UiName);
                return;
            }
            catch (Exception ex2)
            {
                FileLogger.Log(StringTable.GetString(-489533032) + product.UiName + StringTable.GetString(-489478327) + ex2);
                return;
            }
        }
        // Non-modular products continue here. The official-folder step and the Libs step are
        // independent, and both may run.
        if (LiveryInstaller4.ShouldDeleteOfficialFolder(product, sim))
        {
            try
            {
                sim.GetOfficialFolder()?.Delete(true);
            }
            catch (Exception ex3)
            {
                FileLogger.Log(StringTable.GetString(-489533344) + product.UiName + StringTable.GetString(-489478327) + ex3);
            }
        }
        if (product.Aircraft == ProductManager.AircraftType.Libs && sim.IsMsfs())
        {
            try
            {
                // Only when info.GetIsCancelled() is true does Libs remove the whole content
                // folder. It then removes the content folder's grandparent, after first deleting a
                // fixed subfolder of it, but only when that grandparent has one particular name,
                // compared ignoring case.
                if (info.GetIsCancelled())
                {
                    sim.GetContentFolder()?.Delete(true);
                    // Parent is computed from the path string, so it is still available after the
                    // content folder itself was deleted.
                    DirectoryInfo parentFolder = sim.GetContentFolder()?.Parent?.Parent;
                    if (parentFolder != null && string.Equals(parentFolder.Name, StringTable.GetString(-489487235), StringComparison.OrdinalIgnoreCase))
                    {
                        string subFolder = Path.Combine(parentFolder.FullName, StringTable.GetString(-489533362));
                        if (Directory.Exists(subFolder))
                        {
                            Directory.Delete(subFolder, true);
                        }
                        Directory.Delete(parentFolder.FullName, true);
                    }
                }
                // Runs for Libs on MSFS-type sims whatever the cancelled flag says.
                if (Directory.Exists(sim.GetDataFolder() + StringTable.GetString(-489533381)))
                {
                    Directory.Delete(sim.GetDataFolder() + StringTable.GetString(-489533381), true);
                }
            }
            catch (Exception ex4)
            {
                FileLogger.Log(StringTable.GetString(-489533417) + ex4);
            }
        }
    }

    /// <summary>
    /// For the A320SL2 and A321SL pair on v4 or v5: when the sibling product is installed for the
    /// same sim type, entries matched by IsAddonFolder are removed from the list in place. Those
    /// entries are then not deleted while the sibling remains. For every other product or sim type
    /// the list is untouched.
    /// </summary>
    private static void ExcludeSharedSharkletFiles(Simulator sim, AddonPackage product, List<string> list)
    {
        if (LiveryInstaller4.IsSharkletVariant(sim.GetSimType(), product.Aircraft))
        {
            ProductManager.AircraftType aircraft = product.Aircraft;
            AddonPackage sibling;
            if (aircraft == ProductManager.AircraftType.A320SL2)
            {
                sibling = AppContext.AppContext.FindProduct(ProductManager.AircraftType.A321SL);
            }
            else if (aircraft == ProductManager.AircraftType.A321SL)
            {
                sibling = AppContext.AppContext.FindProduct(ProductManager.AircraftType.A320SL2);
            }
            else
            {
                sibling = null;
            }
            if (sibling != null && sibling.IsSimInstalled(sim.GetSimType()))
            {
                LiveryInstaller4.RemoveSharedEntries(list);
            }
        }
    }

    /// <summary>
    /// True only for A321SL or A320SL2 on v4 or v5. Any other sim type returns false whatever the
    /// aircraft.
    /// </summary>
    private static bool IsSharkletVariant(Simulator.SimType simType, ProductManager.AircraftType aircraft)
    {
        if (simType != Simulator.SimType.v4 && simType != Simulator.SimType.v5)
        {
            return false;
        }
        return aircraft == ProductManager.AircraftType.A321SL || aircraft == ProductManager.AircraftType.A320SL2;
    }

    /// <summary>
    /// Removes in place every entry matched by IsAddonFolder. The predicate is created once and
    /// cached in a static field.
    /// </summary>
    private static void RemoveSharedEntries(List<string> list)
    {
        Predicate<string> predicate;
        if ((predicate = LiveryInstaller4.FilterPredicates.DirectoryCleanupFilter) == null)
        {
            predicate = (LiveryInstaller4.FilterPredicates.DirectoryCleanupFilter = new Predicate<string>(LiveryInstaller4.FilterPredicates.Instance.IsAddonFolder));
        }
        list.RemoveAll(predicate);
    }

    /// <summary>
    /// Only the Spots product gets this extra removal. Exceptions are logged with their full text.
    /// </summary>
    private void RemoveSpotsFiles(Simulator sim, AddonPackage product, List<string> list)
    {
        if (product.Aircraft == ProductManager.AircraftType.Spots)
        {
            try
            {
                this.RemoveSpotsInstallation(sim, product, list);
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489533185) + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Turns raw list entries into absolute paths. For Spots it first removes entries containing a
    /// marker chosen per sim type, one for v4 and one for v5, and it does so in the caller's list
    /// itself. Each entry is then resolved on its own. Empty results are dropped, and an exception
    /// skips only that entry after being logged twice, once as a message and once as full text. The
    /// result can be shorter than the input, or empty.
    /// </summary>
    private static List<string> ResolvePaths(Simulator sim, List<string> list, AddonPackage product, bool cancelled)
    {
        if (product.Aircraft == ProductManager.AircraftType.Spots)
        {
            if (sim.GetSimType() == Simulator.SimType.v4)
            {
                LiveryInstaller4.KeywordFilter keywordFilter = new LiveryInstaller4.KeywordFilter();
                keywordFilter.keyword = StringTable.GetString(-489533257);
                list.RemoveAll(new Predicate<string>(keywordFilter.ContainsKeyword));
            }
            if (sim.GetSimType() == Simulator.SimType.v5)
            {
                LiveryInstaller4.MarkerFilter markerFilter = new LiveryInstaller4.MarkerFilter();
                markerFilter.marker = StringTable.GetString(-489533254);
                list.RemoveAll(new Predicate<string>(markerFilter.ContainsMarker));
            }
        }
        // A new list is built, so entries that fail to resolve never reach the caller.
        List<string> resolved = new List<string>();
        foreach (string entry in list)
        {
            try
            {
                string path = LiveryInstaller4.ResolvePath(sim, entry, product);
                if (!string.IsNullOrEmpty(path))
                {
                    resolved.Add(path);
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogMessage(StringTable.GetString(-489530365) + ex.Message, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }
        return resolved;
    }

    /// <summary>
    /// Picks a resolver by how the entry ends. One suffix goes to ResolveSimPath. Another goes to
    /// ResolveLiveryPath, but only for A320SL2 or A321SL. Everything else goes to
    /// ResolveVariablePath.
    /// </summary>
    private static string ResolvePath(Simulator sim, string entry, AddonPackage product)
    {
        string path = string.Empty;
        if (entry.EndsWith(StringTable.GetString(-489472735)))
        {
            path = LiveryInstaller4.ResolveSimPath(sim, entry);
        }
        else
        {
            // The suffix test is combined with the aircraft check, so an entry with this suffix
            // belonging to any other aircraft falls through to ResolveVariablePath.
            bool isLivery = entry.EndsWith(StringTable.GetString(-489544615));
            if (isLivery)
            {
                isLivery = product.Aircraft == ProductManager.AircraftType.A320SL2 || product.Aircraft == ProductManager.AircraftType.A321SL;
            }
            if (isLivery)
            {
                path = LiveryInstaller4.ResolveLiveryPath(sim, entry, product);
            }
            else
            {
                path = LiveryInstaller4.ResolveVariablePath(sim, entry);
            }
        }
        return path;
    }

    /// <summary>
    /// Expands variables in the entry through FileUtilities.ResolveVariable, passing a base folder,
    /// the data folder and the sim type name. All four sim folders must be non-null; otherwise the
    /// result is empty and ResolvePaths drops the entry. On MSFS and MSFS2024 the base is the
    /// normalized packages folder unless the entry contains a certain token, in which case it is
    /// the root folder. Every other sim uses the root folder.
    /// </summary>
    private static string ResolveVariablePath(Simulator sim, string entry)
    {
        if (sim != null && sim.GetDataFolder() != null && sim.GetRootFolder() != null && sim.GetPackagesFolder() != null)
        {
            if (sim.GetSimType() == Simulator.SimType.MSFS || sim.GetSimType() == Simulator.SimType.MSFS2024)
            {
                if (!entry.Contains(StringTable.GetString(-489533279)))
                {
                    return FileUtilities.ResolveVariable(entry, FileUtilities.NormalizePath(sim.GetPackagesFolder().FullName), sim.GetDataFolder().ToString(), sim.GetSimType().ToString());
                }
                return FileUtilities.ResolveVariable(entry, sim.GetRootFolder().FullName, sim.GetDataFolder().ToString(), sim.GetSimType().ToString());
            }
            else
            {
                return FileUtilities.ResolveVariable(entry, sim.GetRootFolder().FullName, sim.GetDataFolder().ToString(), sim.GetSimType().ToString());
            }
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Replaces every occurrence of the product name in the entry with the livery name. It then
    /// prefixes the packages folder on MSFS-type sims, or the root folder elsewhere. The prefix is
    /// joined by plain concatenation, so the entry must begin with a separator to form a child
    /// path: "C:\Root" plus "\x" gives "C:\Root\x".
    /// </summary>
    private static string ResolveLiveryPath(Simulator sim, string entry, AddonPackage product)
    {
        string path = string.Empty;
        if (product.Name != null)
        {
            path = entry.Replace(product.Name, product.LiveryName);
        }
        if (sim.GetSimType() == Simulator.SimType.MSFS || sim.GetSimType() == Simulator.SimType.MSFS2024)
        {
            // On MSFS-type sims with no packages folder, the replaced entry is returned without
            // any prefix.
            if (sim.GetPackagesFolder() != null)
            {
                path = FileUtilities.NormalizePath(sim.GetPackagesFolder().FullName + path);
            }
        }
        else
        {
            path = sim.GetRootFolder().FullName + path;
        }
        return path;
    }

    /// <summary>
    /// Throws ArgumentNullException for a null entry. It swaps a fixed prefix followed by the sim
    /// type name for other fixed text. It returns empty for v4 entries containing one marker and
    /// for v5 entries containing another. Otherwise it combines the rest with the normalized data
    /// folder on MSFS-type sims, or the root folder elsewhere. An empty return makes ResolvePaths
    /// drop the entry.
    /// </summary>
    private static string ResolveSimPath(Simulator sim, string entry)
    {
        if (entry == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489533282));
        }
        string relative = entry.Replace(StringTable.GetString(-489545035) + sim.GetSimType(), StringTable.GetString(-489429143));
        string path = string.Empty;
        Simulator.SimType simType = sim.GetSimType();
        if (simType == Simulator.SimType.v4 && relative.Contains(StringTable.GetString(-489549751)))
        {
            return path;
        }
        if (simType == Simulator.SimType.v5 && relative.Contains(StringTable.GetString(-489549768)))
        {
            return path;
        }
        path = FileUtilities.CombinePath(sim.IsMsfs() ? FileUtilities.NormalizePath(sim.GetDataFolder().FullName) : sim.GetRootFolder().FullName, relative);
        return path;
    }

    /// <summary>
    /// Removes the Spots installation in a fixed order. It narrows the list to this sim version,
    /// expands path prefixes and deletes each file that lies under an allowed root. Then it prunes
    /// the emptied parent folders, deletes a data subfolder, writes registry values for the product
    /// and sim, deletes one file and runs the simulator tool. Any exception outside the per-file
    /// loop is logged and ends the remaining steps.
    /// </summary>
    private void RemoveSpotsInstallation(Simulator sim, AddonPackage product, List<string> list)
    {
        try
        {
            List<string> folders = new List<string>();
            // RemoveOtherVersionEntries removes from the caller's list in place and returns that
            // same object. ExpandPathPrefixes then builds a new list.
            list = LiveryInstaller4.RemoveOtherVersionEntries(list, sim.GetSimType());
            list = this.ExpandPathPrefixes(list, sim);
            List<string> roots = LiveryInstaller4.GetAllowedRoots(sim);
            // The application's install folder for this sim type is added as an allowed root,
            // because ExpandPathPrefixes maps some entries there.
            roots.Add(AppContext.AppContext.GetRegistryInstallPath() + StringTable.GetString(-489544875) + sim.GetSimType().ToString());
            foreach (string file in list)
            {
                try
                {
                    // A file is deleted only when it lies under one of the roots; anything else is
                    // logged and skipped. A failure on one file only skips that file.
                    if (!roots.Any((string root) => FileUtil.IsSubPathOf(file, root)))
                    {
                        FileLogger.Log(StringTable.GetString(-489526490) + file);
                        continue;
                    }
                    File.Delete(file);
                    folders.Add(Path.GetDirectoryName(file));
                }
                catch (Exception ex)
                {
                    FileLogger.Log(StringTable.GetString(-489533307) + ex.Message);
                }
            }
            // Parent folders are deduplicated and ordered shortest path first before being handed
            // to CleanupDirectories.
            folders = (from x in folders.Distinct<string>()
                       orderby x.Length
                       select x).ToList<string>();
            this.CleanupDirectories(folders, product, sim);
            LiveryInstaller4.DeleteDataSubfolder(sim);
            // Same per-sim product key layout as the one UpdateRegistryEntries builds. A string
            // value is written under it and a DWORD is reset to 0.
            string productKey = ProductManager.GetProfileFolder() + StringTable.GetString(-489539449) + product.RegistryName + StringTable.GetString(-489446707) + sim.GetSimType();
            RegistryHelper.CreateAndSetRegistryValue(productKey, true, StringTable.GetString(-489479982), StringTable.GetString(-489462785));
            RegistryHelper.SetRegistryDword(productKey, StringTable.GetString(-489446767), 0);
            // The tool argument points at a path under the data folder. A nearby file is deleted
            // before the tool runs last.
            string arguments = StringTable.GetString(-489532570) + FileUtilities.NormalizePath(sim.GetDataFolder() + StringTable.GetString(-489544937));
            LiveryInstaller4.DeleteFileIfExists(FileUtilities.NormalizePath(sim.GetDataFolder() + StringTable.GetString(-489532646)));
            LiveryInstaller4.RunSimTool(sim, arguments);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489532417) + ex.Message);
        }
    }

    /// <summary>
    /// Recursively deletes one fixed subfolder of the data folder, the same subfolder
    /// ExpandPathPrefixes maps entries into. Failures are logged with the data folder path.
    /// </summary>
    private static void DeleteDataSubfolder(Simulator sim)
    {
        try
        {
            string folder = FileUtilities.NormalizePath(sim.GetDataFolder() + StringTable.GetString(-489548807));
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(string.Concat(new string[]
            {
                StringTable.GetString(-489532473),
                sim.GetDataFolder()?.ToString(),
                StringTable.GetString(-489532484),
                ex.Message
            }));
        }
    }

    /// <summary>
    /// Deletes a file when it exists and logs any error instead of throwing.
    /// </summary>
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
            FileLogger.Log(StringTable.GetString(-489532504) + ex.Message);
        }
    }

    /// <summary>
    /// Runs the tool executable with its own folder as the working folder, and only when the sim,
    /// the tool folder and the executable are all present. The completion line is logged either
    /// way, so it does not prove the tool ran.
    /// </summary>
    private static void RunSimTool(Simulator sim, string arguments)
    {
        try
        {
            if (sim != null && sim.GetToolFolder() != null && sim.GetToolExecutable() != null)
            {
                FileUtilities.RunExecutable(sim.GetToolExecutable().FullName, arguments, sim.GetToolFolder().FullName);
            }
            FileLogger.Log(StringTable.GetString(-489532813));
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489532874) + ex.Message);
        }
    }

    /// <summary>
    /// On MSFS-type sims clears the attribute under three locations, one below the packages folder
    /// and two below the data folder. Other sims get their whole root folder cleared recursively.
    /// </summary>
    private static void ClearReadOnlyAttributes(Simulator sim)
    {
        if (sim.IsMsfs())
        {
            FileUtilities.ClearReadOnlyRecursive(new DirectoryInfo(FileUtilities.NormalizePath(sim.GetPackagesFolder().FullName + StringTable.GetString(-489480422))));
            FileUtilities.ClearReadOnlyRecursive(new DirectoryInfo(FileUtilities.NormalizePath(sim.GetDataFolder() + StringTable.GetString(-489533279))));
            FileUtilities.ClearReadOnlyRecursive(new DirectoryInfo(FileUtilities.NormalizePath(sim.GetDataFolder() + StringTable.GetString(-489532898))));
            return;
        }
        FileUtilities.ClearReadOnlyRecursive(sim.GetRootFolder());
    }

    /// <summary>
    /// Cleans the start menu. It removes the product-specific folder, the shortcut for four
    /// aircraft types, and the shared folders when the Spots and Libs pair is gone from this sim.
    /// The Spots folder goes last. Any exception stops the remaining steps and is logged once.
    /// </summary>
    private void CleanupStartMenu(Simulator sim, AddonPackage product)
    {
        try
        {
            FileLogger.Log(StringTable.GetString(-489532915) + product.UiName);
            this.DeleteStartMenuFolder(product.Aircraft, sim);
            ProductManager.AircraftType aircraft = product.Aircraft;
            if (aircraft == ProductManager.AircraftType.A320SL2 || aircraft == ProductManager.AircraftType.A321SL || aircraft == ProductManager.AircraftType.A321Neo || aircraft == ProductManager.AircraftType.Concorde)
            {
                this.DeleteShortcut(product.Aircraft, sim.GetSimType());
            }
            // Shared folders go only when ShouldRemoveSharedShortcuts confirms the partner product
            // is absent for this sim type.
            if (this.ShouldRemoveSharedShortcuts(product.Aircraft, sim.GetSimType()))
            {
                this.DeleteSharedStartMenuFolders(sim);
                if (Directory.Exists(FileUtilities.NormalizePath(ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532696))))
                {
                    Directory.Delete(FileUtilities.NormalizePath(ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532696)), true);
                }
            }
            this.DeleteSpotsStartMenuFolder(product.Aircraft, sim.GetSimType());
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489532745) + ex.Message);
        }
    }

    /// <summary>
    /// The shortcut path is the common start menu folder, a fixed part, the sim type name, a
    /// separator, the name from GetShortcutName and an extension. CleanupStartMenu calls this only
    /// for the four aircraft that GetShortcutName maps to a name. Exceptions reach
    /// CleanupStartMenu.
    /// </summary>
    private void DeleteShortcut(ProductManager.AircraftType aircraft, Simulator.SimType simType)
    {
        string name = this.GetShortcutName(aircraft, simType);
        if (File.Exists(FileUtilities.NormalizePath(ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532794) + simType.ToString() + StringTable.GetString(-489480422) + name + StringTable.GetString(-489535614))))
        {
            File.Delete(FileUtilities.NormalizePath(ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532794) + simType.ToString() + StringTable.GetString(-489480422) + name + StringTable.GetString(-489535614)));
        }
    }

    /// <summary>
    /// Deletes, recursively, the folder whose name comes from GetSpotsFolderName, and logs failures
    /// with the aircraft type.
    /// </summary>
    private void DeleteStartMenuFolder(ProductManager.AircraftType aircraft, Simulator sim)
    {
        try
        {
            string folderName = this.GetSpotsFolderName(aircraft, sim.GetSimType());
            string folder = ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532063) + folderName;
            if (Directory.Exists(FileUtilities.NormalizePath(folder)))
            {
                Directory.Delete(FileUtilities.NormalizePath(folder), true);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489532083) + aircraft.ToString() + StringTable.GetString(-489478327) + ex.Message);
        }
    }

    /// <summary>
    /// Returns one name for Spots on v5, another for Spots on v4, and empty for every other pair.
    /// With an empty name, DeleteStartMenuFolder builds its path from the common start menu folder
    /// and the fixed part alone.
    /// </summary>
    private string GetSpotsFolderName(ProductManager.AircraftType aircraft, Simulator.SimType simType)
    {
        if (aircraft != ProductManager.AircraftType.Spots || simType != Simulator.SimType.v5)
        {
            if (aircraft == ProductManager.AircraftType.Spots)
            {
                if (simType == Simulator.SimType.v4)
                {
                    return StringTable.GetString(-489531916);
                }
            }
            return string.Empty;
        }
        return StringTable.GetString(-489532130);
    }

    /// <summary>
    /// Only Spots and Libs can return true, and only when the other one of the two is not installed
    /// for this sim type. Example: removing Libs from v4 checks whether Spots is installed on v4.
    /// </summary>
    private bool ShouldRemoveSharedShortcuts(ProductManager.AircraftType aircraft, Simulator.SimType simType)
    {
        if (aircraft != ProductManager.AircraftType.Spots)
        {
            if (aircraft != ProductManager.AircraftType.Libs)
            {
                return false;
            }
        }
        return LiveryInstaller4.IsNotInstalled(aircraft == ProductManager.AircraftType.Spots ? ProductManager.AircraftType.Libs : ProductManager.AircraftType.Spots, simType);
    }

    /// <summary>
    /// Acts for Spots only. It picks the v5 name on v5 and the v4 name on every other sim type, so
    /// unlike GetSpotsFolderName it never yields an empty name.
    /// </summary>
    private void DeleteSpotsStartMenuFolder(ProductManager.AircraftType aircraft, Simulator.SimType simType)
    {
        if (aircraft == ProductManager.AircraftType.Spots)
        {
            string folderName = ((simType == Simulator.SimType.v5) ? StringTable.GetString(-489532130) : StringTable.GetString(-489531916));
            if (Directory.Exists(FileUtilities.NormalizePath(ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532063) + folderName)))
            {
                Directory.Delete(FileUtilities.NormalizePath(ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532063) + folderName), true);
            }
        }
    }

    /// <summary>
    /// Maps A320SL2, A321SL, A321Neo and Concorde to their shortcut names, and every other aircraft
    /// to an empty string.
    /// </summary>
    private string GetShortcutName(ProductManager.AircraftType aircraft, Simulator.SimType simType)
    {
        switch (aircraft)
        {
            case ProductManager.AircraftType.A320SL2:
                return StringTable.GetString(-489531936);
            case ProductManager.AircraftType.A321SL:
                return StringTable.GetString(-489531961);
            case ProductManager.AircraftType.A321Neo:
                return StringTable.GetString(-489531974);
            default:
                if (aircraft == ProductManager.AircraftType.Concorde)
                {
                    return StringTable.GetString(-489448243);
                }
                return string.Empty;
        }
    }

    /// <summary>
    /// True when the product found for this aircraft is installed on v4 or on v5.
    /// </summary>
    private static bool IsInstalledInAnyVersion(ProductManager.AircraftType aircraft)
    {
        return AppContext.AppContext.FindProduct(aircraft).IsSimInstalled(Simulator.SimType.v4) || AppContext.AppContext.FindProduct(aircraft).IsSimInstalled(Simulator.SimType.v5);
    }

    /// <summary>
    /// True when the product found for this aircraft is not installed for the given sim type.
    /// </summary>
    private static bool IsNotInstalled(ProductManager.AircraftType aircraft, Simulator.SimType simType)
    {
        return !AppContext.AppContext.FindProduct(aircraft).IsSimInstalled(simType);
    }

    /// <summary>
    /// Deletes the shared folder's subfolder for the current sim type, and then two subfolders that
    /// go for every sim type. v6, FSX and any other type get only the two common ones. A failure
    /// logs a fixed message without exception detail and skips the deletions that were still to
    /// come.
    /// </summary>
    private void DeleteSharedStartMenuFolders(Simulator sim)
    {
        try
        {
            string baseFolder = ProductManager.CommonStartMenuFolder + StringTable.GetString(-489532696);
            switch (sim.GetSimType())
            {
                case Simulator.SimType.v4:
                    this.DeleteDirectoryIfExists(baseFolder + StringTable.GetString(-489531992));
                    break;
                case Simulator.SimType.v5:
                    this.DeleteDirectoryIfExists(baseFolder + StringTable.GetString(-489532003));
                    break;
                case Simulator.SimType.MSFS:
                    this.DeleteDirectoryIfExists(baseFolder + StringTable.GetString(-489532018));
                    break;
                case Simulator.SimType.MSFS2024:
                    this.DeleteDirectoryIfExists(baseFolder + StringTable.GetString(-489532302));
                    break;
            }
            this.DeleteDirectoryIfExists(baseFolder + StringTable.GetString(-489532318));
            this.DeleteDirectoryIfExists(baseFolder + StringTable.GetString(-489532332));
        }
        catch (Exception)
        {
            FileLogger.Log(StringTable.GetString(-489532327));
        }
    }

    /// <summary>
    /// Normalizes the path before both the existence test and the recursive delete. Exceptions
    /// reach the caller.
    /// </summary>
    private void DeleteDirectoryIfExists(string folder)
    {
        if (Directory.Exists(FileUtilities.NormalizePath(folder)))
        {
            Directory.Delete(FileUtilities.NormalizePath(folder), true);
        }
    }

    /// <summary>
    /// Acts only when info.GetIsCancelled() is true. For Libs it deletes the whole root folder when
    /// it exists, and on MSFS-type sims also the content and official folders and a data subfolder.
    /// For Concorde it deletes one subfolder of the root. The first exception is logged and skips
    /// whatever deletions remain.
    /// </summary>
    private static void DeleteRemainingFolders(Simulator sim, AddonPackage product, UpdateInfo2 info)
    {
        try
        {
            if (info.GetIsCancelled())
            {
                if (product.Aircraft == ProductManager.AircraftType.Libs)
                {
                    if (info.GetIsCancelled() && sim.GetRootFolder().Exists)
                    {
                        sim.GetRootFolder().Delete(true);
                    }
                    if (sim.IsMsfs())
                    {
                        sim.GetContentFolder().Delete(true);
                        sim.GetOfficialFolder().Delete(true);
                        if (Directory.Exists(FileUtilities.NormalizePath(sim.GetDataFolder() + StringTable.GetString(-489533381))))
                        {
                            Directory.Delete(FileUtilities.NormalizePath(sim.GetDataFolder() + StringTable.GetString(-489533381)), true);
                        }
                    }
                }
                else if (product.Aircraft == ProductManager.AircraftType.Concorde && Directory.Exists(sim.GetRootFolder() + StringTable.GetString(-489532383)))
                {
                    Directory.Delete(FileUtilities.NormalizePath(sim.GetRootFolder() + StringTable.GetString(-489532383)), true);
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489532162) + ex);
        }
    }

    /// <summary>
    /// First prunes empty directories under each collected folder, in the order given by
    /// FileUtil.SortBySlashCount. Then it removes fixed items under the packages folder, and on
    /// MSFS-type sims under the official folder, for A321SL, A321 and A321Neo; Spots and other
    /// aircraft skip this. It then deletes one packages subfolder and sweeps the packages folder
    /// for empty directories. Shared items go only on MSFS-type sims when IsLastAircraftInstalled
    /// is true.
    /// </summary>
    private void CleanupDirectories(List<string> list, AddonPackage product, Simulator sim)
    {
        foreach (string folder in FileUtil.SortBySlashCount(list))
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    // Each folder is handled in its own try, so one locked folder does not stop
                    // the others.
                    LiveryInstaller4.DeleteEmptyDirectories(folder);
                }
            }
            catch
            {
            }
        }
        // The fixed per-aircraft deletions below have no try of their own, so their exceptions
        // reach the caller's catch.
        if (product.Aircraft != ProductManager.AircraftType.Spots)
        {
            if (product.Aircraft == ProductManager.AircraftType.A321SL)
            {
                if (File.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489532195)))
                {
                    File.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489532195));
                }
                if (File.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489532228)))
                {
                    File.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489532228));
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489532257)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489532257), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531531)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531531), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489424376)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489424376), true);
                }
                // Official-folder items are removed only on MSFS-type sims.
                if (sim.IsMsfs())
                {
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531544)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531544), true);
                    }
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531590)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531590), true);
                    }
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531636)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531636), true);
                    }
                }
            }
            if (product.Aircraft == ProductManager.AircraftType.A321)
            {
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531438)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531438), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531443)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531443), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489480316)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489480316), true);
                }
                if (sim.IsMsfs())
                {
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531483)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531483), true);
                    }
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531512)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531512), true);
                    }
                }
            }
            if (product.Aircraft == ProductManager.AircraftType.A321Neo)
            {
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531809)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531809), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531850)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531850), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531871)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531871), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531877)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531877), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489477221)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489477221), true);
                }
                if (sim.IsMsfs())
                {
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531659)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531659), true);
                    }
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531707)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531707), true);
                    }
                    if (Directory.Exists(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531753)))
                    {
                        Directory.Delete(sim.GetOfficialFolder()?.ToString() + StringTable.GetString(-489531753), true);
                    }
                }
            }
        }
        try
        {
            if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489526918)))
            {
                Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489526918), true);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489526929) + ex.Message);
        }
        // This sweep targets the packages folder of the sim passed in.
        LiveryInstaller4.DeleteEmptyDirectories(sim.GetPackagesFolder()?.ToString());
        // Evaluated after all file and folder deletions above, just before the decision on shared
        // items.
        bool isLastAircraft = LiveryInstaller4.IsLastAircraftInstalled(product, sim);
        if (sim.GetSimType() == Simulator.SimType.MSFS || sim.GetSimType() == Simulator.SimType.MSFS2024)
        {
            if (isLastAircraft)
            {
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489424376)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489424376), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489480316)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489480316), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489526979)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489526979), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489437462)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489437462), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531387)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489531387), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489533578)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489533578), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489468150)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489468150), true);
                }
                if (Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489486483)))
                {
                    Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489486483), true);
                }
                // Two shared files go too. The first uses the same table entry as the last name in
                // InstallProduct's exclusion list, which is why it was kept out of the file pass.
                if (File.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489530347)))
                {
                    File.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489530347));
                }
                if (File.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489430432)))
                {
                    File.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489430432));
                }
            }
            // Libs removes one more packages subfolder on MSFS-type sims, whether or not it was
            // the last aircraft.
            if (product.Aircraft == ProductManager.AircraftType.Libs && Directory.Exists(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489540393)))
            {
                Directory.Delete(sim.GetPackagesFolder()?.ToString() + StringTable.GetString(-489540393), true);
            }
        }
    }

    /// <summary>
    /// Rewrites entries that start with a separator, the sim type name and one of two prefixes. The
    /// first prefix maps to the application's install folder for this sim type, and the second maps
    /// to the data subfolder that DeleteDataSubfolder removes. Other entries pass through
    /// unchanged. Replace swaps every occurrence of the prefix text, not only the leading one. A
    /// new list is returned.
    /// </summary>
    private List<string> ExpandPathPrefixes(List<string> list, Simulator sim)
    {
        List<string> expanded = new List<string>();
        foreach (string entry in list)
        {
            string path;
            if (entry.StartsWith(StringTable.GetString(-489480422) + sim.GetSimType().ToString() + StringTable.GetString(-489544900)))
            {
                path = entry.Replace(StringTable.GetString(-489480422) + sim.GetSimType().ToString() + StringTable.GetString(-489544900), AppContext.AppContext.GetRegistryInstallPath() + StringTable.GetString(-489544875) + sim.GetSimType().ToString());
            }
            else if (entry.StartsWith(StringTable.GetString(-489480422) + sim.GetSimType().ToString() + StringTable.GetString(-489544731)))
            {
                path = entry.Replace(StringTable.GetString(-489480422) + sim.GetSimType().ToString() + StringTable.GetString(-489544731), sim.GetDataFolder() + StringTable.GetString(-489548807));
            }
            else
            {
                path = entry;
            }
            expanded.Add(path);
        }
        return expanded;
    }

    /// <summary>
    /// For v4 removes entries starting with one prefix, and for v5 entries starting with another.
    /// Every other sim type leaves the list untouched. The work is done in place and the same list
    /// object is returned.
    /// </summary>
    private static List<string> RemoveOtherVersionEntries(List<string> list, Simulator.SimType simType)
    {
        switch (simType)
        {
            case Simulator.SimType.v4:
                {
                    Predicate<string> predicate;
                    if ((predicate = LiveryInstaller4.FilterPredicates.StartsWithFilterA) == null)
                    {
                        predicate = (LiveryInstaller4.FilterPredicates.StartsWithFilterA = new Predicate<string>((string entry) => entry.StartsWith(StringTable.GetString(-489544792))));
                    }
                    list.RemoveAll(predicate);
                    break;
                }
            case Simulator.SimType.v5:
                {
                    Predicate<string> predicate;
                    if ((predicate = LiveryInstaller4.FilterPredicates.StartsWithFilterB) == null)
                    {
                        predicate = (LiveryInstaller4.FilterPredicates.StartsWithFilterB = new Predicate<string>((string entry) => entry.StartsWith(StringTable.GetString(-489544802))));
                    }
                    list.RemoveAll(predicate);
                    break;
                }
        }
        return list;
    }

    /// <summary>
    /// For non-MSFS sims, deletes livery-related folders under the root folder, each attempt in its
    /// own try with its own log message. On MSFS-type sims it only logs a fixed line.
    /// </summary>
    private static void DeleteLiveryFolders(AddonPackage product, Simulator sim)
    {
        if (sim.GetSimType() != Simulator.SimType.MSFS && sim.GetSimType() != Simulator.SimType.MSFS2024)
        {
            DirectoryInfo rootFolder = sim.GetRootFolder();
            string baseFolder = FileUtilities.NormalizePath(rootFolder + StringTable.GetString(-489429143));
            try
            {
                if (Directory.Exists(rootFolder + StringTable.GetString(-489480422) + product.LiveryName))
                {
                    Directory.Delete(rootFolder + StringTable.GetString(-489480422) + product.LiveryName, true);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log(string.Concat(new string[]
                {
                    StringTable.GetString(-489527007),
                    rootFolder?.ToString(),
                    StringTable.GetString(-489480422),
                    product.LiveryName,
                    StringTable.GetString(-489527038),
                    product.UiName,
                    StringTable.GetString(-489526800),
                    ex.ToString()
                }));
            }
            try
            {
                // The subfolder is chosen by product name. For the second name, the method returns
                // right after, skipping the two livery-suffix deletions below. If that delete
                // throws, the catch logs it and the later deletions still run. Any other name
                // removes baseFolder plus a fixed part plus UiName.
                if (product.Name == StringTable.GetString(-489483388))
                {
                    Directory.Delete(baseFolder + StringTable.GetString(-489526810), true);
                }
                else if (product.Name == StringTable.GetString(-489448243))
                {
                    Directory.Delete(baseFolder + StringTable.GetString(-489526827), true);
                    return;
                }
                else
                {
                    Directory.Delete(baseFolder + StringTable.GetString(-489526840) + product.UiName, true);
                }
            }
            catch (Exception ex2)
            {
                FileLogger.Log(StringTable.GetString(-489526853) + product.UiName + StringTable.GetString(-489526800) + ex2);
            }
            try
            {
                Directory.Delete(baseFolder + StringTable.GetString(-489526840) + product.LiveryName + StringTable.GetString(-489540409), true);
            }
            catch (Exception ex3)
            {
                FileLogger.Log(StringTable.GetString(-489527172) + product.UiName + StringTable.GetString(-489526800) + ex3);
            }
            try
            {
                Directory.Delete(baseFolder + StringTable.GetString(-489526840) + product.LiveryName + StringTable.GetString(-489540406), true);
            }
            catch (Exception ex4)
            {
                FileLogger.Log(StringTable.GetString(-489527242) + product.UiName + StringTable.GetString(-489526800) + ex4);
            }
            return;
        }
        FileLogger.Log(StringTable.GetString(-489527296));
    }

    /// <summary>
    /// Deletes the product's registry subkey tree under a user key opened for writing. Non-MSFS
    /// sims first remove the subkey built from the registry name and the sim type name. Each sim
    /// type then has its own branch. Any exception is logged with its full text.
    /// </summary>
    private static void DeleteRegistryKeys(AddonPackage product, Simulator sim)
    {
        string rootKey = StringTable.GetString(-489527082);
        string subKeyName = product.RegistryName + StringTable.GetString(-489446707) + sim.GetSimType();
        try
        {
            if (sim.GetSimType() != Simulator.SimType.MSFS && sim.GetSimType() != Simulator.SimType.MSFS2024)
            {
                using (RegistryKey registryKey = RegistryHelper2.OpenUserKey(rootKey, true))
                {
                    // With throwOnMissingSubKey set to true, a missing subkey raises
                    // ArgumentException. The outer catch logs it, and the switch below is skipped.
                    // A null key makes both calls no-ops.
                    registryKey?.DeleteSubKeyTree(subKeyName, true);
                    registryKey?.Close();
                }
            }
            switch (sim.GetSimType())
            {
                case Simulator.SimType.v4:
                    // Runs only when v5 is not installed. The subkey name is built exactly as
                    // above, from the current sim type.
                    if (!AppContext.AppContext.SimV5.IsInstalled())
                    {
                        using (RegistryKey registryKey2 = RegistryHelper2.OpenUserKey(rootKey, true))
                        {
                            string otherSubKey = product.RegistryName + StringTable.GetString(-489446707) + sim.GetSimType();
                            registryKey2?.DeleteSubKeyTree(otherSubKey, true);
                            registryKey2?.Close();
                        }
                    }
                    break;
                case Simulator.SimType.v5:
                    if (!AppContext.AppContext.SimV4.IsInstalled())
                    {
                        using (RegistryKey registryKey3 = RegistryHelper2.OpenUserKey(rootKey, true))
                        {
                            string otherSubKey = product.RegistryName + StringTable.GetString(-489446707) + sim.GetSimType();
                            registryKey3?.DeleteSubKeyTree(otherSubKey, true);
                            registryKey3?.Close();
                        }
                    }
                    break;
                // MSFS and MSFS2024 use the registry name plus a fixed suffix per sim type instead
                // of the sim type name.
                case Simulator.SimType.MSFS:
                    using (RegistryKey registryKey4 = RegistryHelper2.OpenUserKey(rootKey, true))
                    {
                        string msfsSubKey = product.RegistryName + StringTable.GetString(-489539391);
                        registryKey4?.DeleteSubKeyTree(msfsSubKey, true);
                        registryKey4?.Close();
                    }
                    break;
                case Simulator.SimType.MSFS2024:
                    using (RegistryKey registryKey5 = RegistryHelper2.OpenUserKey(rootKey, true))
                    {
                        string msfsSubKey = product.RegistryName + StringTable.GetString(-489539403);
                        registryKey5?.DeleteSubKeyTree(msfsSubKey, true);
                        registryKey5?.Close();
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489530365) + ex.ToString());
        }
    }

    /// <summary>
    /// Writes the product's per-sim registry values. A key path is built under the profile folder;
    /// non-MSFS sims append a separator and the sim type name, and MSFS-type sims use a different
    /// separator. For seven aircraft types the key is rebuilt per sim type, and Libs removes
    /// per-sim values under the base key. Finally it writes a string value when RegistryName is set
    /// and a DWORD of 0. Errors are logged.
    /// </summary>
    private static void UpdateRegistryEntries(Simulator sim, AddonPackage product, string section, string defaultValue)
    {
        try
        {
            string productKey;
            if (!sim.IsMsfs())
            {
                productKey = string.Concat(new string[]
                {
                    ProductManager.GetProfileFolder(),
                    StringTable.GetString(-489487320),
                    product.RegistryName,
                    StringTable.GetString(-489446707),
                    sim.GetSimType().ToString()
                });
            }
            else
            {
                productKey = ProductManager.GetProfileFolder() + StringTable.GetString(-489487320) + product.RegistryName + StringTable.GetString(-489468266) + sim.GetSimType();
            }
            string baseKey = ProductManager.GetProfileFolder() + StringTable.GetString(-489487320);
            // For the seven listed aircraft, v4, v5 and v6 use a separator plus the sim type name,
            // while MSFS and MSFS2024 use one fixed suffix each. Other sim types keep the first
            // key.
            switch (product.Aircraft)
            {
                case ProductManager.AircraftType.A3202:
                case ProductManager.AircraftType.A320SL2:
                case ProductManager.AircraftType.A321:
                case ProductManager.AircraftType.A321SL:
                case ProductManager.AircraftType.A321Neo:
                case ProductManager.AircraftType.Bridge:
                case ProductManager.AircraftType.Concorde:
                    {
                        switch (sim.GetSimType())
                        {
                            case Simulator.SimType.v4:
                            case Simulator.SimType.v5:
                            case Simulator.SimType.v6:
                                productKey = baseKey + product.RegistryName + StringTable.GetString(-489446707) + sim.GetSimType();
                                break;
                            case Simulator.SimType.MSFS:
                                productKey = baseKey + product.RegistryName + StringTable.GetString(-489539391);
                                break;
                            case Simulator.SimType.MSFS2024:
                                productKey = baseKey + product.RegistryName + StringTable.GetString(-489539403);
                                break;
                        }
                        break;
                    }
                // Libs removes a per-sim value under the base key. On v4 and v5 it also removes
                // the other version's value when that simulator is not installed. Example:
                // removing Libs from v4 with v5 absent deletes both values.
                case ProductManager.AircraftType.Libs:
                    {
                        switch (sim.GetSimType())
                        {
                            case Simulator.SimType.v4:
                                RegistryHelper.DeleteRegistryValue(baseKey, StringTable.GetString(-489433507), StringTable.GetString(-489527093));
                                if (!AppContext.AppContext.SimV5.IsInstalled())
                                {
                                    RegistryHelper.DeleteRegistryValue(baseKey, StringTable.GetString(-489433507), StringTable.GetString(-489527107));
                                }
                                break;
                            case Simulator.SimType.v5:
                                RegistryHelper.DeleteRegistryValue(baseKey, StringTable.GetString(-489433507), StringTable.GetString(-489527107));
                                if (!AppContext.AppContext.SimV4.IsInstalled())
                                {
                                    RegistryHelper.DeleteRegistryValue(baseKey, StringTable.GetString(-489433507), StringTable.GetString(-489527093));
                                }
                                break;
                            case Simulator.SimType.v6:
                                RegistryHelper.DeleteRegistryValue(baseKey, StringTable.GetString(-489433507), StringTable.GetString(-489527121));
                                break;
                            case Simulator.SimType.MSFS2024:
                                RegistryHelper.DeleteRegistryValue(baseKey, StringTable.GetString(-489433507), StringTable.GetString(-489527151));
                                break;
                            case Simulator.SimType.MSFS:
                                RegistryHelper.DeleteRegistryValue(baseKey, StringTable.GetString(-489433507), StringTable.GetString(-489527155));
                                break;
                        }
                        break;
                    }
            }
            if (product.RegistryName != null)
            {
                RegistryHelper.CreateAndSetRegistryValueChecked(productKey, true, product.RegistrySubKeyName, StringTable.GetString(-489462785));
            }
            // Utility products reset a DWORD with a fixed name; every other category resets one
            // named after the sim type. Both are set to 0.
            RegistryHelper.SetRegistryDword(productKey, (product.ProdType == AddonPackage.ProductCategory.Utility) ? StringTable.GetString(-489446767) : sim.GetSimType().ToString(), 0);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489530365) + ex);
        }
    }

    /// <summary>
    /// Collects the non-blank full paths of the five sim folders. A null sim or folder is skipped
    /// through the null-conditional calls, so the list can hold anywhere from zero to five roots.
    /// </summary>
    private static List<string> GetAllowedRoots(Simulator sim)
    {
        LiveryInstaller4.PathCollection roots = default(LiveryInstaller4.PathCollection);
        roots.paths = new List<string>();
        LiveryInstaller4.AddPath(sim?.GetRootFolder()?.FullName, ref roots);
        LiveryInstaller4.AddPath(sim?.GetPackagesFolder()?.FullName, ref roots);
        LiveryInstaller4.AddPath(sim?.GetDataFolder()?.FullName, ref roots);
        LiveryInstaller4.AddPath(sim?.GetOfficialFolder()?.FullName, ref roots);
        LiveryInstaller4.AddPath(sim?.GetContentFolder()?.FullName, ref roots);
        return roots.paths;
    }

    /// <summary>
    /// Deletes each listed file that exists and lies under an allowed root, and returns the parent
    /// folder of every file deleted. Entries that do not exist are counted as missing, apart from
    /// blank ones and those containing a marker, and reported in one summary line. Each entry has
    /// its own try, so one failure only skips that entry.
    /// </summary>
    private List<string> DeleteFiles(List<string> list, Simulator sim)
    {
        List<string> folders = new List<string>();
        List<string> roots = LiveryInstaller4.GetAllowedRoots(sim);
        int missingCount = 0;
        foreach (string entry in list)
        {
            try
            {
                LiveryInstaller4.PathEntry pathEntry = new LiveryInstaller4.PathEntry();
                pathEntry.path = entry;
                // Entries starting with a certain token are relative to the official folder. That
                // folder is prepended, and one substring is swapped back to the token.
                if (pathEntry.path.StartsWith(StringTable.GetString(-489533279)))
                {
                    pathEntry.path = sim.GetOfficialFolder().FullName + pathEntry.path;
                    if (pathEntry.path.Contains(StringTable.GetString(-489526403)))
                    {
                        pathEntry.path = pathEntry.path.Replace(StringTable.GetString(-489526403), StringTable.GetString(-489533279));
                    }
                }
                if (File.Exists(pathEntry.path))
                {
                    // Progress rises by one per existing file, so the final total depends on how
                    // many files are found.
                    this.ReportProgress(1, StringTable.GetString(-489526445));
                    if (pathEntry.path.Contains(StringTable.GetString(-489526452)))
                    {
                        pathEntry.path = pathEntry.path.Replace(StringTable.GetString(-489526452), StringTable.GetString(-489469262));
                    }
                    // PathEntry.MatchesPath reads the path after the rewrites, so the root check
                    // applies to the path that is deleted. A path outside every root is logged and
                    // left alone.
                    if (roots.Count > 0 && !roots.Any(new Func<string, bool>(pathEntry.MatchesPath)))
                    {
                        FileLogger.Log(StringTable.GetString(-489526490) + pathEntry.path);
                    }
                    else
                    {
                        string directoryName = Path.GetDirectoryName(pathEntry.path);
                        File.Delete(pathEntry.path);
                        if (directoryName != null)
                        {
                            folders.Add(directoryName);
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(pathEntry.path) && !pathEntry.path.Contains(StringTable.GetString(-489526275)))
                {
                    if (!string.IsNullOrWhiteSpace(pathEntry.path))
                    {
                        missingCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489530365) + ex);
            }
        }
        // Example: if 3 of 120 entries were missing, the line carries 3 and 120.
        if (missingCount > 0)
        {
            FileLogger.LogMessage(string.Concat(new string[]
            {
                StringTable.GetString(-489526315),
                missingCount.ToString(),
                StringTable.GetString(-489526333),
                list.Count.ToString(),
                StringTable.GetString(-489526346)
            }), true, false);
        }
        return folders;
    }

    /// <summary>
    /// Deletes two files named after the product, each with its own suffix, in a fixed folder under
    /// the packages folder, and logs each deletion. An exception on the first skips the second and
    /// is logged with the product name.
    /// </summary>
    private static void DeletePackageManifests(Simulator sim, AddonPackage product)
    {
        string baseFolder = FileUtilities.NormalizePath(sim.GetPackagesFolder() + StringTable.GetString(-489429143));
        try
        {
            if (File.Exists(baseFolder + StringTable.GetString(-489526840) + product.Name + StringTable.GetString(-489541918)))
            {
                File.Delete(baseFolder + StringTable.GetString(-489526840) + product.Name + StringTable.GetString(-489541918));
                FileLogger.Log(StringTable.GetString(-489526705) + product.Name + StringTable.GetString(-489526753));
            }
            if (File.Exists(baseFolder + StringTable.GetString(-489526840) + product.Name + StringTable.GetString(-489541950)))
            {
                File.Delete(baseFolder + StringTable.GetString(-489526840) + product.Name + StringTable.GetString(-489541950));
                FileLogger.Log(StringTable.GetString(-489526705) + product.Name + StringTable.GetString(-489526542));
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489526551) + product.Name + StringTable.GetString(-489526800) + ex);
        }
    }

    /// <summary>
    /// Downloads the product's file list for the channel, falling back to other channels when it is
    /// short. It then deduplicates the list and removes entries that must not be deleted. Unless
    /// keepAll is set, status-file entries are removed as well, which keeps those files on disk.
    /// </summary>
    private List<string> GetFileList(Simulator sim, AddonPackage product, ProductManager.ReleaseChannel channel, bool keepAll)
    {
        this.ReportProgress(1, StringTable.GetString(-489526609));
        List<string> list = this.DownloadFileList(channel, product, sim.GetSimType());
        // Thresholds differ. A first list of 10 or fewer triggers the Experimental download, and
        // that replaces it even if shorter. Beta follows only when Experimental has fewer than 10.
        // Example: 10 from the channel and then exactly 10 from Experimental keeps the
        // Experimental list.
        if (list.Count <= 10)
        {
            list = this.DownloadFileList(ProductManager.ReleaseChannel.Experimental, product, sim.GetSimType());
            if (list.Count < 10)
            {
                list = this.DownloadFileList(ProductManager.ReleaseChannel.Beta, product, sim.GetSimType());
            }
        }
        // Distinct keeps the first occurrence of each entry, in the original order.
        list = list.Distinct<string>().ToList<string>();
        Predicate<string> predicate;
        if ((predicate = LiveryInstaller4.FilterPredicates.DuplicateNameFilter) == null)
        {
            predicate = (LiveryInstaller4.FilterPredicates.DuplicateNameFilter = new Predicate<string>((string entry) => entry.Contains(StringTable.GetString(-489549754))));
        }
        list.RemoveAll(predicate);
        Simulator.SimType simType = sim.GetSimType();
        // When the product is also installed on the other of v4 and v5, entries containing a
        // marker are removed from the delete list, so those files stay on disk. Both directions
        // test the same table entry.
        if (simType == Simulator.SimType.v4)
        {
            if (product.IsSimInstalled(Simulator.SimType.v5))
            {
                list.RemoveAll(LiveryInstaller4.FilterPredicates.ExcludeFilterA ?? (LiveryInstaller4.FilterPredicates.ExcludeFilterA = new Predicate<string>(LiveryInstaller4.FilterPredicates.Instance.ContainsUpdateMarker)));
            }
        }
        else if (simType == Simulator.SimType.v5)
        {
            if (product.IsSimInstalled(Simulator.SimType.v4))
            {
                list.RemoveAll(LiveryInstaller4.FilterPredicates.ExcludeFilterB ?? (LiveryInstaller4.FilterPredicates.ExcludeFilterB = new Predicate<string>(LiveryInstaller4.FilterPredicates.Instance.ContainsUpdateMarkerB)));
            }
        }
        // With keepAll set, the list returns before the status filters below.
        if (keepAll)
        {
            return list;
        }
        // Every entry that matches is dropped, so its file is kept. When no entry matches, the list
        // stays as it was.
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterA ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterA = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileA))).Invoke);
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterB ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterB = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileB))).Invoke);
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterC ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterC = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileC))).Invoke);
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterD ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterD = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileD))).Invoke);
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterE ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterE = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileE))).Invoke);
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterF ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterF = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileF))).Invoke);
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterG ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterG = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileG))).Invoke);
        // Entries are lowercased before each of these tests, so only lowercase table text can
        // match.
        list.RemoveAll((string entry) => entry.ToLowerInvariant().Contains(StringTable.GetString(-489530533)));
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterI ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterI = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileH))).Invoke);
        list.RemoveAll((string entry) => entry.ToLowerInvariant().Contains(StringTable.GetString(-489530589)));
        list.RemoveAll((LiveryInstaller4.FilterPredicates.StatusFileFilterK ?? (LiveryInstaller4.FilterPredicates.StatusFileFilterK = new Func<string, bool>(LiveryInstaller4.FilterPredicates.Instance.IsStatusFileI))).Invoke);
        return list;
    }

    /// <summary>
    /// Reads the release channel stored in the registry for this product and sim. v4, v5 and v6
    /// build the sim key from a prefix plus the type name; FSX, MSFS and MSFS2024 use the type name
    /// alone.
    /// </summary>
    private static ProductManager.ReleaseChannel GetReleaseChannel(AddonPackage product, Simulator.SimType simType)
    {
        ProductManager.ReleaseChannel channel;
        try
        {
            string simKey;
            switch (simType)
            {
                case Simulator.SimType.v4:
                case Simulator.SimType.v5:
                case Simulator.SimType.v6:
                    simKey = StringTable.GetString(-489551602) + simType;
                    break;
                case Simulator.SimType.FSX:
                case Simulator.SimType.MSFS:
                case Simulator.SimType.MSFS2024:
                    simKey = simType.ToString();
                    break;
                default:
                    // Any other sim type throws here, lands in the catch and yields Public.
                    throw new ArgumentOutOfRangeException(StringTable.GetString(-489526649), simType, null);
            }
            string key = ProductManager.GetProfileFolder() + ProductManager.GetAppKey() + StringTable.GetString(-489480422) + product.RegistryName + StringTable.GetString(-489468266) + simKey;
            ProductManager.ReleaseChannel parsed;
            // A missing or unknown registry value makes TryParse fail and set parsed to default,
            // the enum's zero value. The boolean result is not checked.
            Enum.TryParse<ProductManager.ReleaseChannel>(RegistryHelper.GetRegistryString(key, StringTable.GetString(-489461976)), out parsed);
            channel = parsed;
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489526646) + product.Name + StringTable.GetString(-489525944) + ex.Message);
            channel = ProductManager.ReleaseChannel.Public;
        }
        return channel;
    }

    /// <summary>
    /// Looks up a download URL for the product, channel and latest server version, downloads the
    /// list file to the app data folder, and reads each line's path part. Any failure shows a toast
    /// and yields an empty or partial list instead of throwing. The downloaded file is deleted
    /// afterwards.
    /// </summary>
    private List<string> DownloadFileList(ProductManager.ReleaseChannel channel, AddonPackage product, Simulator.SimType simType)
    {
        string url;
        try
        {
            // An exception on the first lookup triggers one identical retry. An exception from
            // that retry leaves this method uncaught.
            url = ActivationService.LookupValue(product.Name, channel.ToString(), product.LatestServerVersion.ToString());
        }
        catch (Exception)
        {
            url = ActivationService.LookupValue(product.Name, channel.ToString(), product.LatestServerVersion.ToString());
        }
        // When the lookup returns a particular value, the lookup runs once more and the second
        // answer is used as it is.
        if (url == StringTable.GetString(-489464122))
        {
            url = ActivationService.LookupValue(product.Name, channel.ToString(), product.LatestServerVersion.ToString());
        }
        List<string> result = new List<string>();
        Uri uri;
        // A null or non-absolute URL fails TryCreate. The user is notified and the list comes back
        // empty, which GetFileList counts as short, so it tries the other channels.
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
        {
            ToastNotifier.ShowToast(StringTable.GetString(-489525973), StringTable.GetString(-489526011), false);
            FileLogger.Log(StringTable.GetString(-489525812) + url);
            return result;
        }
        // Every call writes to the same file name for a product. It is deleted after reading, even
        // when the download failed.
        string fileName = product.Name + StringTable.GetString(-489451872);
        string localPath = FileUtilities.CombinePath(ProductManager.GetAppDataFolder(), fileName);
        WebClient webClient = new WebClient();
        try
        {
            webClient.DownloadFile(uri, localPath);
            // ToList reads the whole file before the delete below runs. Each line keeps only the
            // text before its first '|'.
            List<string> lines = File.ReadLines(localPath).Select(LiveryInstaller4.FilterPredicates.ReadPackageLines ?? (LiveryInstaller4.FilterPredicates.ReadPackageLines = new Func<string, string>(LiveryInstaller4.FilterPredicates.Instance.ParsePackageLine))).ToList<string>();
            result.AddRange(lines);
        }
        catch (Exception ex)
        {
            ToastNotifier.ShowToast(StringTable.GetString(-489525973), StringTable.GetString(-489526011), false);
            FileLogger.Log(StringTable.GetString(-489526150) + ex.Message);
        }
        finally
        {
            webClient.Dispose();
        }
        try
        {
            File.Delete(localPath);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489526233) + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Adds the step to the running total and notifies subscribers. The field is copied to a local
    /// first, so a handler removed concurrently between the null test and the call cannot cause a
    /// null invocation.
    /// </summary>
    private void ReportProgress(int step, string status)
    {
        this.progress += step;
        LiveryInstaller4.ProgressHandler handler = this.progressChanged;
        if (handler != null)
        {
            handler(this.progress, status);
        }
    }

    /// <summary>
    /// Skips null, empty and whitespace paths. Only the list inside the struct changes.
    /// </summary>
    private static void AddPath(string path, ref LiveryInstaller4.PathCollection collection)
    {
        if (!string.IsNullOrWhiteSpace(path))
        {
            collection.paths.Add(path);
        }
    }

    /// <summary>
    /// Holds the sim and the aircraft group for CleanupRegistryAndTools. MatchesSimulator is true
    /// only for a tool whose release info equals the sim type, that reports itself installed, and
    /// whose model is in the group.
    /// </summary>
    private sealed class TaskContext
    {
        public Simulator sim;
        public List<ProductManager.AircraftType> aircraftTypes;
        internal bool MatchesSimulator(AddonInstaller tool)
        {
            if (tool.GetReleaseInfo() != this.sim.GetSimType() || !tool.GetInstalled())
            {
                return false;
            }
            return this.aircraftTypes.Contains(tool.GetModel());
        }
    }

    /// <summary>
    /// Holds a product. IsOtherAircraft is true for every aircraft type different from the
    /// product's own.
    /// </summary>
    private sealed class AircraftFilter
    {
        public AddonPackage product;
        public Func<ProductManager.AircraftType, bool> aircraftPredicate;
        internal bool IsOtherAircraft(ProductManager.AircraftType aircraft)
        {
            return aircraft != this.product.Aircraft;
        }
    }

    /// <summary>
    /// Wraps the list that GetAllowedRoots fills through AddPath.
    /// </summary>
    private struct PathCollection
    {
        public List<string> paths;
    }

    /// <summary>
    /// Holds the excluded names. IsAllowedName is true when none of them occurs in the entry,
    /// ignoring case. Example: an entry "X\Foo\a.dll" with an excluded name "foo" is not allowed.
    /// </summary>
    private sealed class ExclusionFilter
    {
        public string[] excludedNames;
        internal bool IsAllowedName(string name)
        {
            LiveryInstaller4.TextFilter textFilter = new LiveryInstaller4.TextFilter();
            textFilter.text = name;
            return !this.excludedNames.Any(new Func<string, bool>(textFilter.ContainsText));
        }
    }

    /// <summary>
    /// Holds the path that DeleteFiles rewrites in place. MatchesPath tests it against one root
    /// through FileUtil.IsSubPathOf.
    /// </summary>
    private sealed class PathEntry
    {
        public string path;
        internal bool MatchesPath(string root)
        {
            return FileUtil.IsSubPathOf(this.path, root);
        }
    }

    /// <summary>
    /// Instance is the one target object for all cached delegates. Each static delegate field
    /// starts null and is filled on first use by the ?? assignments at the call sites. The fields
    /// are not synchronized, so two threads may each build a delegate, and either instance behaves
    /// the same.
    /// </summary>
    [Serializable]
    private sealed class FilterPredicates
    {
        public static readonly LiveryInstaller4.FilterPredicates Instance = new LiveryInstaller4.FilterPredicates();
        public static Func<string, bool> ExpansionFilter;
        public static Func<string, bool> ExpansionFilterB;
        public static Func<string, bool> ExpansionFilterC;
        public static Func<string, int> NameLengthKey;
        public static Predicate<string> DirectoryCleanupFilter;
        public static Func<string, int> PathLengthKey;
        public static Predicate<string> StartsWithFilterA;
        public static Predicate<string> StartsWithFilterB;
        public static Predicate<string> DuplicateNameFilter;
        public static Predicate<string> ExcludeFilterA;
        public static Predicate<string> ExcludeFilterB;
        public static Func<string, bool> StatusFileFilterA;
        public static Func<string, bool> StatusFileFilterB;
        public static Func<string, bool> StatusFileFilterC;
        public static Func<string, bool> StatusFileFilterD;
        public static Func<string, bool> StatusFileFilterE;
        public static Func<string, bool> StatusFileFilterF;
        public static Func<string, bool> StatusFileFilterG;
        public static Func<string, bool> StatusFileFilterH;
        public static Func<string, bool> StatusFileFilterI;
        public static Func<string, bool> StatusFileFilterJ;
        public static Func<string, bool> StatusFileFilterK;
        public static Func<string, string> ReadPackageLines;

        /// <summary>
        /// Case-insensitive test for either of two table strings; InstallProduct re-adds these
        /// entries for A321.
        /// </summary>
        internal bool ContainsSharedFolderName(string entry)
        {
            return entry.Contains(StringTable.GetString(-489530922), StringComparison.OrdinalIgnoreCase) || entry.Contains(StringTable.GetString(-489530973), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Case-insensitive test for one table string; InstallProduct re-adds these entries for
        /// A321SL.
        /// </summary>
        internal bool ContainsLegacyFolderName(string entry)
        {
            return entry.Contains(StringTable.GetString(-489531268), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Case-insensitive test for one table string; InstallProduct re-adds these entries for
        /// A321Neo.
        /// </summary>
        internal bool ContainsOldFolderName(string entry)
        {
            return entry.Contains(StringTable.GetString(-489531320), StringComparison.OrdinalIgnoreCase);
        }

        internal int MeasureNameLength(string entry)
        {
            return entry.Length;
        }

        /// <summary>
        /// Case-sensitive test for either of two table strings; used by RemoveSharedEntries.
        /// </summary>
        internal bool IsAddonFolder(string entry)
        {
            return entry.Contains(StringTable.GetString(-489531387)) || entry.Contains(StringTable.GetString(-489531381));
        }

        internal int MeasurePathLength(string entry)
        {
            return entry.Length;
        }

        /// <summary>
        /// Both update-marker tests use the same table entry, so the v4 and v5 filters drop the
        /// same entries.
        /// </summary>
        internal bool ContainsUpdateMarker(string entry)
        {
            return entry.Contains(StringTable.GetString(-489531151));
        }

        internal bool ContainsUpdateMarkerB(string entry)
        {
            return entry.Contains(StringTable.GetString(-489531151));
        }

        /// <summary>
        /// Each IsStatusFile test lowercases the entry and checks one table string. GetFileList
        /// removes the matches so those files are kept.
        /// </summary>
        internal bool IsStatusFileA(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489531165));
        }

        internal bool IsStatusFileB(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489531173));
        }

        internal bool IsStatusFileC(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489531210));
        }

        internal bool IsStatusFileD(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489531226));
        }

        internal bool IsStatusFileE(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489531248));
        }

        internal bool IsStatusFileF(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489531252));
        }

        internal bool IsStatusFileG(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489530525));
        }

        internal bool IsStatusFileH(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489530547));
        }

        internal bool IsStatusFileI(string entry)
        {
            return entry.ToLowerInvariant().Contains(StringTable.GetString(-489530617));
        }

        /// <summary>
        /// Keeps the text before the first '|' and trims trailing whitespace. Example:
        /// "dir\file.dll   |42" gives "dir\file.dll". A line without '|' is kept whole, trimmed
        /// only at the end.
        /// </summary>
        internal string ParsePackageLine(string line)
        {
            return line.Split('|', StringSplitOptions.None)[0].TrimEnd();
        }
    }

    /// <summary>
    /// True when the product's aircraft equals the stored type.
    /// </summary>
    private sealed class AircraftMatcher
    {
        public ProductManager.AircraftType aircraftType;
        internal bool IsAircraftMatch(AddonPackage product)
        {
            return product.Aircraft == this.aircraftType;
        }
    }

    /// <summary>
    /// Holds a product. IsNotProductAircraft is true for every aircraft type different from the
    /// product's own.
    /// </summary>
    private sealed class NonProductAircraftFilter
    {
        public AddonPackage product;
        public Func<ProductManager.AircraftType, bool> aircraftPredicate;
        internal bool IsNotProductAircraft(ProductManager.AircraftType aircraft)
        {
            return aircraft != this.product.Aircraft;
        }
    }

    /// <summary>
    /// Ordinal, case-sensitive containment test against one keyword; ResolvePaths uses it to drop
    /// Spots entries on v4.
    /// </summary>
    private sealed class KeywordFilter
    {
        public string keyword;
        internal bool ContainsKeyword(string entry)
        {
            return entry.Contains(this.keyword);
        }
    }

    /// <summary>
    /// The direction is reversed from the other filters: text holds the entry and value is the
    /// searched name, compared ignoring case.
    /// </summary>
    private sealed class TextFilter
    {
        public string text;
        internal bool ContainsText(string value)
        {
            return this.text.Contains(value, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Ordinal, case-sensitive containment test against one marker; ResolvePaths uses it to drop
    /// Spots entries on v5.
    /// </summary>
    private sealed class MarkerFilter
    {
        public string marker;
        internal bool ContainsMarker(string entry)
        {
            return entry.Contains(this.marker);
        }
    }

    /// <summary>
    /// True when the product's aircraft equals the stored type.
    /// </summary>
    private sealed class AircraftTypeFilter
    {
        public ProductManager.AircraftType aircraftType;
        internal bool IsAircraftTypeMatch(AddonPackage product)
        {
            return product.Aircraft == this.aircraftType;
        }
    }

    /// <summary>
    /// True when the product's aircraft equals the stored type.
    /// </summary>
    private sealed class AircraftTypeMatcher
    {
        public ProductManager.AircraftType aircraftType;
        internal bool IsSameAircraftType(AddonPackage product)
        {
            return product.Aircraft == this.aircraftType;
        }
    }

    /// <summary>
    /// Holds the sim being processed. SupportsProductSim asks whether a product is registered for
    /// that sim's type; InstallProduct uses it to decide whether ModStore entries go.
    /// </summary>
    private sealed class SimFilter
    {
        public Simulator sim;
        internal bool SupportsProductSim(AddonPackage product)
        {
            return product.IsRegisteredInRegistry(this.sim.GetSimType());
        }
    }

    /// <summary>
    /// Receives the cumulative progress total and a status text.
    /// </summary>
    public delegate void ProgressHandler(int progress, string status);
}
