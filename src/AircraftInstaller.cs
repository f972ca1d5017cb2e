/*
 * Installs a downloaded aircraft package into a flight simulator. InstallPackage unzips the
 * archive into a work folder under the addon root and copies its subfolders into the simulator's
 * community, root and app-data folders, choosing by aircraft type, product type, simulator kind
 * and remix setting. It then links configs, writes registry values, syncs version files and
 * deletes the addon folder. InstallFromArchive is a separate, shorter path that unzips an archive
 * and installs shader files, registry values and shortcuts. Both report through one progress value
 * on a 0 to 1000 scale, updated under progressLock and passed to listeners added with
 * AddProgressListener: extraction fills 0 to 250, file copies 250 to 750, and the end of
 * InstallPackage sets 1000.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.IO;

using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using Launcher;

internal sealed class AircraftInstaller
{
    /// <summary>
    /// Receives the clamped progress (0 to 1000) and a status message; listeners run on whichever
    /// thread calls SetProgress or AdvanceProgress, while progressLock is held.
    /// </summary>
    public delegate void ProgressCallback(int progress, string message);


    /// <summary>
    /// Number of files under the current work folder, set by ResetCopyProgress and never below 1;
    /// it is the divisor in ReportCopyProgress.
    /// </summary>
    private int totalFiles;


    /// <summary>
    /// Files copied since the last ResetCopyProgress, incremented atomically in ReportCopyProgress;
    /// copies from folders outside the counted work folder can push it past totalFiles, and
    /// SetProgress's clamp then holds the reported value at 1000.
    /// </summary>
    private int copiedFiles;


    /// <summary>
    /// Current progress in the 0 to 1000 range; SetProgress overwrites it and AdvanceProgress adds
    /// to it, both under progressLock.
    /// </summary>
    private int progress;


    /// <summary>
    /// Multicast listener chain, replaced as a whole by AddProgressListener and
    /// RemoveProgressListener rather than changed in place, so a reader that copies it into a local
    /// sees one consistent chain.
    /// </summary>
    private ProgressCallback progressCallback;


    /// <summary>
    /// Guards progress and makes SetProgress and AdvanceProgress call the listeners one at a time.
    /// </summary>
    private readonly object progressLock = new();


    public AircraftInstaller()
    {
    }


    /// <summary>
    /// Adds a listener without a lock: it combines the chain it last read with callback and
    /// publishes the result only if the field still holds that same chain. If another thread
    /// swapped the field in between, the loop retries with the newer chain, so no concurrent
    /// addition is lost. Adding the same callback twice makes it run twice per report.
    /// </summary>
    public void AddProgressListener(ProgressCallback callback)
    {
        var current = progressCallback;
        ProgressCallback previous;
        do
        {
            previous = current;
            var combined = (ProgressCallback)Delegate.Combine(previous, callback);
            // CompareExchange returns the field's value from before the call; the loop ends when
            // that equals previous, meaning this swap took effect. The object cast forces a
            // reference comparison, so a different but equal chain still counts as a change.
            current = Interlocked.CompareExchange(ref progressCallback, combined, previous);
        } while ((object)current != previous);
    }

    /// <summary>
    /// Mirror of AddProgressListener using Delegate.Remove, which takes out the last occurrence of
    /// callback. Removing a callback that is not in the chain leaves it unchanged, and removing the
    /// only one leaves the field null, so later reports invoke nothing.
    /// </summary>
    public void RemoveProgressListener(ProgressCallback callback)
    {
        var current = progressCallback;
        ProgressCallback previous;
        do
        {
            previous = current;
            var remaining = (ProgressCallback)Delegate.Remove(previous, callback);
            current = Interlocked.CompareExchange(ref progressCallback, remaining, previous);
        } while ((object)current != previous);
    }

    /// <summary>
    /// Runs the install in a fixed order: validation, drive-space check, extraction into
    /// workFolder, copying by aircraft type, config links, product-type steps, registry and cache
    /// updates, deletion of the addon folder, version sync, then final registry and telemetry
    /// steps. Most later steps catch and log their own errors. CopyDirectory calls made directly
    /// here or in InstallOpenXrModules and CopyDefaultShaders rethrow, as do unknown enum values
    /// and ApplyConfiguration's tool-link failure, and any of these ends the install at that point.
    /// </summary>
    public void InstallPackage(Simulators simulator, Product product, int packageIndex, PackageInfo package, ViewModelBase viewModel)
    {

        // The view model's bar uses the same 0 to 1000 scale as SetProgress and is reset before
        // any validation, so even a rejected package resets it.
        viewModel.ProgressBarValue = 0.0;
        viewModel.ProgressBarMaxValue = 1000.0;

        
        // A null simulator or product ends the install with only a log line, whereas a missing
        // community folder below throws to the caller.
        if (simulator == null || product == null)
        {
            Logger.Log("<<<< INVALID PACKAGE - NULL REFERENCE RECEIVED >>>>");
            return;
        }
        
        if (simulator.GetCommunityFolder() == null)
        {
            throw new Exception("Failed to apply livery, least rank sim not found!");
        }

        // addonRoot holds the downloaded archives; archivePath and workFolder below are both built
        // under it.
        string addonRoot = AppContext.Current2.ResolveAddonPath();

        string packageName = package.GetFullPath();
        // Replace removes every ".zip" in the path, not only a trailing one; e.g. "Packs\A320.zip"
        // becomes "Packs\A320", the name the archive is opened under below.
        if (packageName.Contains(".zip"))
        {
            packageName = packageName.Replace(".zip", string.Empty);
        }

        // Set directly before SetProgress so the first report starts from zero.
        progress = 0;
        SetProgress(0, "Determining Packaging Requirements");
        Logger.Log("==============<<<< ADVANCED SIM INSTALLATION>>>>==============");
        Logger.Log($"{ResourceStrings.GetString(-489538553)}{product.UiName}{ResourceStrings.GetString(-489538305)}{simulator.SimName}{ResourceStrings.GetString(-489452553)}{AppContext.Current2.GetChannel()}");
        Logger.Log("===================<<<< PACKAGE FOLDERS>>>>===================");
        Logger.Log($"    Final Package Destination - {simulator.GetCommunityFolder()}");
        
        if (simulator.IsRemixEnabled())
        {
            Logger.Log($"    Destination for Steam Remix Sims - {simulator.GetRemixSourceFolder()}");
        }

        Logger.Log("==============<<<< ADVANCED SIM INSTALLATION>>>>==============");

        // With remix enabled, free space is checked on the drives of the remix source and
        // community folders before anything is extracted; a failed check deletes the file at
        // package.GetSubfolder() if present and returns without installing.
        if (simulator.IsRemixEnabled())
        {

            // The two drive names are compared as strings below, so folders on one drive compare
            // equal.
            var sourceDrive = CacheCleaner.GetDriveName(simulator.GetRemixSourceFolder());
            var destinationDrive = CacheCleaner.GetDriveName(simulator.GetCommunityFolder());


            // 16106127360 is 15 × 1024³ bytes (15 GiB) and 20401094656 is 19 × 1024³ (19 GiB).
            // 4724464025 is about 4.4 GiB. CheckDriveSpace reports them in whole GB by integer
            // division, giving 15, 4 and 19.
            long sourceRequired = 16106127360L;
            long destinationRequired = 4724464025L;
            var combinedRequired = 20401094656L;
            // When both folders share a drive, the combined amount replaces both figures and the
            // destination check below is skipped, so one check of the larger amount covers the
            // drive instead of two smaller ones.
            if (destinationDrive == sourceDrive)
            {
                sourceRequired = combinedRequired;
                destinationRequired = combinedRequired;
            }

            // CheckDriveSpace also returns true when the space query itself throws, so only a
            // confirmed shortage stops the install here.
            if (!CheckDriveSpace(sourceDrive, sourceRequired, "Remix Source Folder"))
            {
                try
                {
                    if (File.Exists(package.GetSubfolder()))
                    {
                        File.Delete(package.GetSubfolder());
                    }
                }
                catch (Exception deleteError)
                {
                    Logger.Log("Failed to delete installer - " + package.GetSubfolder() + ".\n -- Maybe already deleted?:- " + deleteError.Message);
                    Logger.Log(deleteError.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }

                return;
            }

            // Only reached for separate drives; the same-drive case was fully covered by the
            // source check above.
            if (destinationDrive != sourceDrive && !CheckDriveSpace(destinationDrive, destinationRequired, "Sim Destination Folder"))
            {
                try
                {
                    if (File.Exists(package.GetSubfolder()))
                    {
                        File.Delete(package.GetSubfolder());
                    }
                }
                catch (Exception deleteError)
                {
                    Logger.Log("Failed to delete installer - " + package.GetSubfolder() + ".\n -- Maybe already deleted?:- " + deleteError.Message);
                    Logger.Log(deleteError.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }

                return;
            }
        }

        // workFolder is addonRoot\<product.Name>\<archiveName>\, e.g. addonRoot\A320\A320_Pack\
        // for product name A320 and package A320_Pack.
        var archivePath = FileUtilities.NormalizePath($"{addonRoot}\\{packageName}");
        // GetFileNameWithoutExtension also drops anything after a last dot left in the name, e.g.
        // "Pack.v2" becomes "Pack".
        var archiveName = Path.GetFileNameWithoutExtension(packageName);
        var workFolder = FileUtilities.NormalizePath($"{addonRoot}\\{product.Name}\\{archiveName}\\");
        try
        {
            // Extraction fills progress 0 to 250 through ReportExtractProgress.
            if (FileUtilities.IsValidZipArchive(archivePath))
            {
                try
                {
                    ExtractZipArchive(archivePath, workFolder);
                }
                catch (Exception extractError)
                {

                    Logger.Log("Error while unzipping installer:- " + extractError.Message);
                    Logger.Log(extractError.ToString(), AppContext.Current2.IsSteamInstall(), false);
                    
                    // This exception is caught by the outer handler below, which logs again, shows
                    // a toast and returns, so extraction failures never reach the caller of
                    // InstallPackage.
                    throw new Exception("Error while Extracting " + product.UiName + " package.");
                }
            }
            else
            {
                Logger.Log("--> The installer file does not exist. Have you downloaded " + product.UiName + "? <--");
                // A missing or invalid archive takes the same path: the outer catch and a return,
                // not an exception to the caller.
                throw new Exception("--> The installer file does not exist. Have you downloaded " + product.UiName + "? <--");
            }
        }
        catch (Exception unzipError)
        {
            Logger.Log("Error while unzipping installer:- " + unzipError.Message);
            Logger.Log(unzipError.ToString(), AppContext.Current2.IsSteamInstall(), false);
            ToastNotifier.ShowToast("Error while unzipping files. The package installation will now shutdown.", unzipError.Message, false);
            return;
        }

        // Counts the extracted files so each later copied file moves progress from 250 toward 750;
        // it must follow extraction because it counts workFolder as it now exists.
        ResetCopyProgress(workFolder);
        SetProgress(250, "A copy of the files will be used for this installation.");
        Logger.Log("<<<< Copying Content to Workspace >>>>");
        try
        {
            // A failure here only logs, so copying continues over whatever legacy files remain.
            FileUtilities.DeleteLegacyFiles(simulator.GetCommunityFolder().FullName, workFolder);
        }
        catch (Exception legacyError)
        {
            Logger.Log($"Please check for a manifest.json file in your package folder - ERROR:- {legacyError}");
        }

        // Not wrapped: if workFolder has no SimObjects folder, CopyDirectory throws and the
        // install stops here.
        CopyDirectory(workFolder + "\\SimObjects", simulator.GetCommunityFolder().FullName, true);
        Logger.Log("COPIED - " + simulator.GetCommunityFolder().FullName);

        if (Directory.Exists(workFolder + "\\Rolling_Cache") && !simulator.IsRemixEnabled())
        {
            CopyDirectory(workFolder + "\\Rolling_Cache", $"{AddonManager.GetAppDataPath()}\\Steam_Remix\\rtx.conf",
                true);
            Logger.Log("<<<< Replaced Rolling_Cache with Remix rtx.conf. Use Shaders.Required.rtx.conf if you have issues. >>>>");
        }

        // Catches its own errors, so a missing shader folder is logged and the install continues.
        CopyShaderFolders(simulator, product, workFolder);
        Logger.Log("<<<< SPECIAL FILES AND COPYING >>>>");
        // Per-aircraft extras. The A319/A320/A321 group copies default shaders only when remix is
        // enabled, while the SL and Neo group always does; an aircraft type outside the listed
        // cases throws after the files above are already copied.
        switch (product.Aircraft)
        {
            case AddonManager.AircraftType.A319:
            case AddonManager.AircraftType.A320:
            case AddonManager.AircraftType.A321:
                CopyRemixAssets(simulator, product, workFolder);
                InstallOpenXrModules(workFolder, simulator.GetCommunityFolder().FullName, simulator.GetKind());
                Logger.Log("<<<< DEFAULT SHADERS >>>>");
                if (simulator.IsRemixEnabled())
                {
                    CopyDefaultShaders(simulator, package, workFolder, product);
                    Logger.Log("<<<< REMIX Assets Adjustment >>>>");
                }

                // The rtx-remix copy into local app data is optional: it runs only if the package
                // has that folder and the simulator is one of the two MSFS kinds.
                if (Directory.Exists(workFolder + "\\rtx-remix") && (simulator.GetKind() == Simulators.SimulatorKind.MSFS || simulator.GetKind() == Simulators.SimulatorKind.MSFS2024))
                {
                    CopyDirectory($"{workFolder}\\rtx-remix", FileUtilities.NormalizePath($"{AddonManager.GetLocalAppDataPath()}\\MOD\\rtx-remix"), true);
                }
                break;
            case AddonManager.AircraftType.A320SL:
            case AddonManager.AircraftType.A321SL:
            case AddonManager.AircraftType.A321Neo:
            case AddonManager.AircraftType.A320Neo:
                CopyRemixAssets(simulator, product, workFolder);
                Logger.Log("<<<< DEFAULT SHADERS >>>>");
                CopyDefaultShaders(simulator, package, workFolder, product);
                Logger.Log("<<<< REMIX Assets Adjustment >>>>");
                InstallOpenXrModules(workFolder, simulator.GetCommunityFolder().FullName, simulator.GetKind());

                if (Directory.Exists(workFolder + "\\rtx-remix") && (simulator.GetKind() == Simulators.SimulatorKind.MSFS || simulator.GetKind() == Simulators.SimulatorKind.MSFS2024))
                {
                    CopyDirectory($"{workFolder}\\rtx-remix", FileUtilities.NormalizePath($"{AddonManager.GetLocalAppDataPath()}\\MOD\\rtx-remix"), true);
                }
                break;
            case AddonManager.AircraftType.Concorde:
                // Concorde copies its three folders without existence checks, so each must be in
                // the package or CopyDirectory throws and ends the install.
                if (!Directory.Exists(FileUtilities.NormalizePath($"{AddonManager.CommonDocumentsPath}\\Shaders\\")))
                {
                    Directory.CreateDirectory(FileUtilities.NormalizePath($"{AddonManager.CommonDocumentsPath}\\Shaders\\"));
                }

                CopyDirectory(workFolder + "\\Shaders_Legacy", simulator.GetCommunityFolder().FullName, true);
                CopyDirectory(workFolder + "\\Shaders_Remastered", simulator.GetCommunityFolder().FullName, true);
                CopyDirectory(workFolder + "\\rtx-remix", FileUtilities.NormalizePath($"{AddonManager.GetLocalAppDataPath()}\\MOD\\rtx-remix"), true);
                break;
            // Library packages add nothing for the legacy kinds; for the two MSFS kinds the MOD
            // folder goes both to the root rtx-remix\mods folder through CopyModFiles and to the
            // community rtx-remix folder, each failure logged without stopping.
            case AddonManager.AircraftType.Libs:
                
                switch (simulator.GetKind())
                {
                    case Simulators.SimulatorKind.FSX:
                    case Simulators.SimulatorKind.v4:
                    case Simulators.SimulatorKind.v5:
                    case Simulators.SimulatorKind.v6:
                        break;
                    case Simulators.SimulatorKind.MSFS:
                    case Simulators.SimulatorKind.MSFS2024:
                        CopyModFiles(simulator, workFolder);
                        Logger.Log("<<<< REMIX Assets Adjustment >>>>");
                        try
                        {
                            CopyDirectory($"{workFolder}\\MOD",$"{simulator.GetCommunityFolder().FullName}\\rtx-remix", true);
                            Logger.Log("<<<< COPING FILES COMPLETE >>>>");
                        }
                        catch (Exception copyError)
                        {
                            Logger.Log("<<<< ADDITIONAL AIRCRAFT FILE COPY FAILED. CONTINUING... " + copyError.Message);
                        }                        
                        break;
                    default:
                        // A simulator kind not listed throws here, after the earlier copies.
                        throw new ArgumentOutOfRangeException();
                }
                break;
            case AddonManager.AircraftType.Spots:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Called for every product type; the method itself decides by aircraft and remix setting
        // whether any link is made.
        LinkAircraftConfigs(simulator, product, simulator.GetCommunityFolder().FullName);
        Logger.Log("<<<< CONFIG CHANGES COMPLETE >>>>");

        // Basepack takes one of three paths: without remix it swaps in the package's OpenXR
        // runtime and enables the uber shader lines in the remix config; with remix, a modular
        // product copies its own Steam_Remix subfolder, and a non-modular one copies the common
        // basepack plus MSFS2024 extras into the simulator root.
        switch (product.ProdType)
        {
            case Product.ProductType.Basepack:
                if (!simulator.IsRemixEnabled())
                {
                    ConfigureOpenXrRuntime(simulator, package, workFolder);
                    // GetRemixConfigFolder().FullName is the folder EnableUberShaders edits; ??
                    // turns a null name into an empty string.
                    EnableUberShaders(simulator.GetRemixConfigFolder().FullName ?? string.Empty);
                }
                else if (product.IsModular)
                {
                    CopyDirectory($"{workFolder}\\Steam_Remix\\{product.PackageFolder}", PackagePaths.GetPackageRoot(simulator, product), true);
                    Logger.Log(product.PackageFolder + " is Modular, so used the Modular Installer.");
                }
                else
                {
                    CopyDirectory(
                        workFolder + "\\Steam_Remix\\common\\\\FlyElroviaBasepack",
                        $"{simulator.GetRootFolder()}\\rtx-remix", true);
                    Logger.Log("<<<< REMIX Game Folder >>>>");
                    // CreateDirectory returns normally when the folder already exists, so these
                    // calls only fill gaps left by the copy above.
                    Directory.CreateDirectory($"{simulator.GetRootFolder()}\\rtx-remix");
                    Directory.CreateDirectory($"{simulator.GetRootFolder()}\\rtx-remix\\mods");
                    CopyMsfs2024Config(simulator, product, workFolder);
                    CopyMsfs2024Mods(simulator, product, workFolder);
                }

                Logger.Log("<<<< APPLYING CONFIG FILE >>>>");
                // Runs for all three Basepack paths; for the MSFS kinds it rethrows a tool-link
                // failure, which ends InstallPackage before the registry steps below.
                ApplyConfiguration(workFolder, simulator, package, product);
                Logger.Log("<<<< PHEW!! BASE PACKAGE INSTALL COMPLETE <<<<");
                break;
            case Product.ProductType.Addon:
                // Only the SL and Neo aircraft get the Mods_MOD.zip copy and shortcuts from
                // InstallModsArchive; the legacy v4 to v6 kinds also run the tool in
                // RunLegacySimTool.
                if (product.Aircraft == AddonManager.AircraftType.A320SL || product.Aircraft == AddonManager.AircraftType.A321SL || product.Aircraft == AddonManager.AircraftType.A321Neo || product.Aircraft == AddonManager.AircraftType.A320Neo)
                {
                    InstallModsArchive(product, workFolder, simulator.GetKind());
                }

                if (simulator.GetKind() == Simulators.SimulatorKind.v4 || simulator.GetKind() == Simulators.SimulatorKind.v5 || simulator.GetKind() == Simulators.SimulatorKind.v6)
                {
                    RunLegacySimTool(simulator);
                }

                break;
            case Product.ProductType.Utility:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Basepack installs leave the simulator cache alone; addons and utilities clear it.
        if (product.ProdType is Product.ProductType.Addon or Product.ProductType.Utility)
        {
            CacheCleaner.ClearCache(simulator);
        }

        // Registry values are written before the addon folder is deleted; nothing after this point
        // reads workFolder.
        WritePackageRegistry(AppContext.Current2, simulator, product, package);
        Logger.Log("==================<<<< EXIT LIVERY INSTALLATION>>>>=================");
        // With a custom path only the product subfolder under addonRoot, which contains
        // workFolder, is removed; otherwise the default addon path from AppContext is deleted as a
        // whole.
        if (!AppContext.Current2.IsCustomPathEnabled())
        {
            FileUtilities2.DeleteDirectory(AppContext.Current2.GetDefaultAddonPath());
        }
        else
        {
            FileUtilities2.DeleteDirectory(addonRoot + "\\" + product.Name + "\\");
        }

        // A failed SimConnect file write is logged, and the install continues.
        try
        {
            CacheCleaner.WriteLocalSimXmlFile(AppContext.Current2.IsRefreshing());
        }
        catch (Exception versionError)
        {
            Logger.Log("Simulator Version Fix - Permission Error.");
            Logger.Log("Unable to update MSFS version number due to file permissions. Please manually locate the file and make it writable.   " + versionError.ToString(), AppContext.Current2.IsSteamInstall(), false);
        }

        // For MSFS the primary source picks the sync; the three checks are independent but the
        // source has one value, so at most one sync runs. The schema update has its own try so its
        // failure is logged apart from a sync failure, and neither stops the install.
        if (simulator.GetKind() == Simulators.SimulatorKind.MSFS)
        {
            try
            {
                if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Single)
                {
                    InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                }

                if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Store)
                {
                    InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                }

                if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Steam)
                {
                    InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                }

                try
                {
                    CacheCleaner.UpdateSchema();
                    Logger.Log("Simulator Version Fix - Market Versions");
                }
                catch (Exception marketError)
                {
                    Logger.Log("Unable to booster MSFS version check. Version warning may show on sim load.");
                    Logger.Log("Simulator Version Fix - Market Versions:- " + marketError.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }
            }
            catch (Exception syncError)
            {
                Logger.Log($"Simulator Version Fix - Unexpected Basic Error:- {syncError}");
            }
        }

        // Same sequence for MSFS2024, keyed on GetStoreSource instead of GetPrimarySource and
        // using the Msfs2024 channel.
        if (simulator.GetKind() == Simulators.SimulatorKind.MSFS2024)
        {
            try
            {

                if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Single)
                {
                    InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                }

                if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Store)
                {
                    InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                }

                if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Steam)
                {
                    InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                }

                try
                {
                    CacheCleaner.UpdateSchema();
                    Logger.Log("Simulator Version Fix - Market Versions");
                }
                catch (Exception marketError)
                {
                    Logger.Log("Unable to booster MSFS version check. Version warning may show on sim load.");
                    Logger.Log("Simulator Version Fix - Market Versions:- " + marketError.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }
            }
            catch (Exception syncError)
            {
                Logger.Log($"Simulator Version Fix - Unexpected Basic Error:- {syncError}");
            }
        }

        // Stores whether HardwareInfo.CheckGpuMemoryLimit passed as a DWORD of 1 or 0 under the
        // product's per-kind registry key; remix installs skip this.
        if (product.Aircraft == AddonManager.AircraftType.Concorde && !simulator.IsRemixEnabled())
        {
            if (HardwareInfo.CheckGpuMemoryLimit())
            {
                RegistryHelper.WriteRegistryDword($"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489539449)}{product.RegistryName}\\{simulator.GetKind()}", "Concorde Registered", 1);
            }
            else
            {
                RegistryHelper.WriteRegistryDword($"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489539449)}{product.RegistryName}\\{simulator.GetKind()}", "Concorde Registered", 0);
            }
        }

        // The is-pattern binds tighter than &&, so this reads (ProdType is Addon or Utility) &&
        // remix enabled && not modular.
        if (product.ProdType is Product.ProductType.Addon or Product.ProductType.Utility && simulator.IsRemixEnabled() && !product.IsModular)
        {
            CacheCleaner.RegisterRemixAircraft(true, product.Aircraft, simulator);
        }

        try
        {
            // For non-modular MSFS installs, makes sure the official folder exists, has
            // ChangeLog.xml, and gets a SimObjects folder copied from the remix source when it
            // lacks one and the source has one; any failure is logged only.
            if ((simulator.GetKind() == Simulators.SimulatorKind.MSFS || simulator.GetKind() == Simulators.SimulatorKind.MSFS2024) && !product.IsModular)
            {
                if (!Directory.Exists(simulator.GetOfficialFolder().FullName))
                {
                    Directory.CreateDirectory(simulator.GetOfficialFolder().FullName);
                }

                if (!File.Exists(FileUtilities.CombinePath(simulator.GetOfficialFolder().FullName, "ChangeLog.xml")))
                {
                    CacheCleaner.CreateChangeLog(simulator.GetPackagesInfo());
                }

                if (!Directory.Exists(FileUtilities.CombinePath(simulator.GetOfficialFolder().FullName, "SimObjects") ?? string.Empty) &&
                    Directory.Exists(FileUtilities.CombinePath(simulator.GetRemixSourceFolder().FullName, "SimObjects")))
                {
                    CopyDirectory(FileUtilities.CombinePath(simulator.GetRemixSourceFolder().FullName, "SimObjects"), FileUtilities.CombinePath(simulator.GetOfficialFolder().FullName, "SimObjects") ?? string.Empty, true);
                }
            }
        }
        catch (Exception detectionError)
        {
            Logger.Log("MSFS Version Detection Error:- " + detectionError.Message);
            Logger.Log("MSFS Version Detection Error:- " + detectionError.ToString(), AppContext.Current2.IsSteamInstall(), false);
        }

        // Legacy kinds get a version value: the key is deleted first and then recreated with
        // LatestServerVersion, so an older value never survives a reinstall; errors are logged
        // only.
        if (simulator.GetKind() != Simulators.SimulatorKind.MSFS2024 && simulator.GetKind() != Simulators.SimulatorKind.MSFS)
        {
            var sequenceKey = ResourceStrings.GetString(-489539584);
            var registryHive = "HKEY_CURRENT_USER";

            try
            {
                RegistryHelper.DeleteMachineKeyTree(sequenceKey, registryHive, product.Is2RegistryName + ResourceStrings.GetString(-489538713));
                RegistryHelper.EnsureRegistryValue(sequenceKey, registryHive, product.Is2RegistryName + ResourceStrings.GetString(-489538713), ResourceStrings.GetString(-489538731), product.LatestServerVersion.ToString());
            }
            catch (Exception registryError)
            {
                Logger.Log("Package V2 configuration failed. This may or may not be a problem. Error:- " + registryError);
            }
        }

        // The bar reaches 1000 before the PIC folder and telemetry report, which are not counted
        // in progress.
        SetProgress(1000, "PROCESS COMPLETED SUCCESSFULLY!!");
        if (product.ProdType != Product.ProductType.Utility)
        {
            // Utility products get no PIC folder.
            Directory.CreateDirectory($"{simulator.GetCommunityFolder()}\\{product.LiveryName}\\PIC");
        }

        PostInstallReport(product);
        Logger.Log("          ------" + product.UiName);
        Logger.Log("=========================================================");
        Logger.Log("=========================================================");
    }

    /// <summary>
    /// Sends one telemetry report per install with the product's latest server version, or "Unknown
    /// Version" when that is null; a failed send is logged and does not affect the install.
    /// </summary>
    private void PostInstallReport(Product product)
    {
        try
        {
            TelemetryReporter.SendReport(product, product.LatestServerVersion?.ToString() ?? "Unknown Version", null, "PACKAGE");
        }
        catch (Exception e)
        {
            Logger.Log("Unable to post Community Folder installation drive record to central inventory. Error: " + e);
        }
    }

    /// <summary>
    /// Runs a tool inside the community folder for non-remix installs only; the working folder,
    /// executable path and arguments all come from ResourceStrings. Any exception from RunProcess
    /// is logged and the install continues.
    /// </summary>
    private static void RunLegacySimTool(Simulators simulator)
    {
        try
        {
            if (!simulator.IsRemixEnabled())
            {
                var workingFolder = FileUtilities.NormalizePath($"{simulator.GetCommunityFolder()}{ResourceStrings.GetString(-489459256)}");
                var toolPath = FileUtilities.NormalizePath($"{simulator.GetCommunityFolder()}{ResourceStrings.GetString(-489459290)}");
                var arguments = ResourceStrings.GetString(-489538608) + workingFolder + ResourceStrings.GetString(-489476785);
                FileUtilities.RunProcess(toolPath, arguments, workingFolder);
            }
        }
        catch (Exception e)
        {
            Logger.Log($"{ResourceStrings.GetString(-489459659)}{e}");
        }
    }

    /// <summary>
    /// Copies Assets\Mods_MOD.zip from the package into the app-data Steam_Remix\rtx-remix folder,
    /// replacing an older copy, then adds desktop and Start menu shortcuts named after the product,
    /// e.g. "A321Neo_MOD.zip". A missing archive or a shortcut failure is logged only.
    /// </summary>
    private static void InstallModsArchive(Product product, string workFolder, Simulators.SimulatorKind kind)
    {
        var modsFolder = FileUtilities.NormalizePath(AddonManager.GetAppDataPath() + "\\Steam_Remix\\rtx-remix");
        // The folder is created outside the try, so a failure creating it propagates to
        // InstallPackage.
        if (!Directory.Exists(modsFolder))
        {
            Directory.CreateDirectory(modsFolder);
        }

        try
        {
            var sourceArchive = workFolder + "\\Assets\\Mods_MOD.zip";
            var targetArchive = modsFolder + "\\Mods_MOD.zip";
            var overwrite = true;
            File.Copy(sourceArchive, targetArchive, overwrite);
            FileUtilities.CreateShortcutFile(product.UiName + "_MOD.zip", modsFolder + "\\Mods_MOD.zip", "$Elrovia", string.Empty, AddonManager.GetDesktopPath());
            // MSFS kinds use the kind name alone as the Start menu folder; other kinds prefix it
            // with a resource string.
            if (kind == Simulators.SimulatorKind.MSFS || kind == Simulators.SimulatorKind.MSFS2024)
            {
                FileUtilities.CreateStartMenuShortcut("$Elrovia", $"{kind}", modsFolder + "\\Mods_MOD.zip", product.UiName + "_MOD.zip");
            }
            else
            {
                FileUtilities.CreateStartMenuShortcut("$Elrovia", $"{ResourceStrings.GetString(-489551602)}{kind}", modsFolder + "\\Mods_MOD.zip", product.UiName + "_MOD.zip");
            }
        }
        catch (Exception e)
        {
            Logger.Log($"{ResourceStrings.GetString(-489541100)}{e}");
        }
    }

    /// <summary>
    /// Replaces the OpenXR runtime.json with the package's runtime.json.legacy, but only when the
    /// package is pinned. The current file is first copied to a backup beside it with overwrite on,
    /// so each run replaces the previous backup; after two installs the backup holds the file the
    /// first install wrote. Progress moves by 5 before the copy, so it advances even if the copy
    /// fails.
    /// </summary>
    private void ConfigureOpenXrRuntime(Simulators simulator, PackageInfo package, string workFolder)
    {
        if (package.IsPinned())
        {
            Logger.Log(ResourceStrings.GetString(-489538495));
            Logger.Log("=================>>>> HANDLING OPENXR INSTALL <<<<=================");
            Logger.Log(ResourceStrings.GetString(-489538495));
            AdvanceProgress(5, "Completed OpenXR Config");
            try
            {
                var runtimeSource = FileUtilities.NormalizePath($"{workFolder}\\OpenXR_Profile\\runtime.json.legacy");
                // A null OpenXR folder skips the copy without logging.
                if (simulator.GetOpenXrFolder() != null)
                {
                    var runtimeFile = FileUtilities.NormalizePath(simulator.GetOpenXrFolder().FullName + "\\runtime.json");
                    var backupFile = FileUtilities.NormalizePath(simulator.GetOpenXrFolder().FullName + "\\runtime.json.elrovia-backup");
                    if (File.Exists(runtimeFile))
                    {
                        File.Copy(runtimeFile, backupFile, true);
                        Logger.Log("    Backed up runtime.json - " + backupFile);
                    }
                    else
                    {
                        Logger.Log("    No Pre-Existing runtime.json (OpenXR) file found.");
                    }

                    File.Copy(runtimeSource, runtimeFile, true);
                    Logger.Log("            Copied - " + runtimeFile);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error backup-up 'runtime.json' and Copying new one:- " + ex.Message);
                Logger.Log($"Error backup-up 'runtime.json' and Copying new one:- {ex}", AppContext.Current2.IsSteamInstall(), false);
            }
        }
        else
        {
            Logger.Log("Skipping OpenXR implementation due to installer setting. See installer settings.");
        }
    }

    /// <summary>
    /// Chooses one shader folder: remix installs copy Steam_Remix into the livery's folder under
    /// SimObjects\Airplanes, except library packages, which copy nothing; non-remix Concorde copies
    /// Default_Shaders into SimObjects\Airplanes; other non-remix products copy Shaders_RTX.
    /// Because CopyDirectory rethrows, a missing source lands in the catch here and the install
    /// goes on.
    /// </summary>
    private void CopyShaderFolders(Simulators simulator, Product product, string workFolder)
    {
        try
        {
            if (simulator.IsRemixEnabled())
            {
                if (product.Aircraft != AddonManager.AircraftType.Libs)
                {
                    CopyDirectory(workFolder + "\\Steam_Remix",
                        simulator.GetCommunityFolder().FullName + "\\SimObjects\\Airplanes\\" + product.LiveryName + "\\", true);
                }
            }
            else if (product.Aircraft != AddonManager.AircraftType.Concorde)
            {
                CopyDirectory(workFolder + "\\Shaders_RTX",
                    simulator.GetCommunityFolder().FullName + ResourceStrings.GetString(-489539486), true);
            }
            else
            {
                CopyDirectory(workFolder + "\\Default_Shaders",
                    simulator.GetCommunityFolder().FullName + "\\SimObjects\\Airplanes\\", true);
            }
        }
        catch (Exception e)
        {
            Logger.Log("Shader Folder Management Failed!:- " + e.Message);
            Logger.Log($"Failed while Managing Shader Folders:- {e}", AppContext.Current2.IsSteamInstall(), false);
        }
    }

    /// <summary>
    /// Replaces aircraft config files with symbolic links to the Airplanes1 folder under
    /// SimObjects. Non-remix, non-Concorde products get two links (Aircraft.CFG and Aircraft2.CFG
    /// on the livery path), non-remix Concorde gets one, and remix installs get none. Existing
    /// files are deleted first so each link is created at a free path; errors are logged and
    /// swallowed.
    /// </summary>
    private static void LinkAircraftConfigs(Simulators simulator, Product product, string communityPath)
    {
        try
        {
            var linkRoot = FileUtilities.CombinePath(communityPath, "SimObjects",
                "Airplanes1");
            var linkTarget = FileUtilities.NormalizePath(linkRoot);
            if (product.Aircraft != AddonManager.AircraftType.Concorde)
            {
                if (!simulator.IsRemixEnabled())
                {
                    var primaryConfig = FileUtilities.CombinePath(communityPath, "Aircraft.cfg", "Aircraft.CFG",
                        ResourceStrings.GetString(-489477567) + product.LiveryName + "\\Aircraft.CFG", "Default", "Airplanes1");
                    var secondaryConfig = FileUtilities.CombinePath(communityPath, "Aircraft.cfg", "Aircraft.CFG",
                        ResourceStrings.GetString(-489477567) + product.LiveryName + "\\Aircraft2.CFG", "Default", "Airplanes1");
                    // Both deletions happen before either link is made.
                    DeleteIfExists(secondaryConfig);
                    DeleteIfExists(primaryConfig);
                    CreateLink(primaryConfig, linkTarget, FileUtilities.LinkType.File);
                    Logger.Log(".CFG PROCESS COMPLETE! -- Source:- " + linkTarget + " ..... Destination:- " + primaryConfig,
                        AppContext.Current2.IsSteamInstall(), false);
                    CreateLink(secondaryConfig, linkTarget, FileUtilities.LinkType.File);
                    Logger.Log(".CFG PROCESS COMPLETE! -- Source:- " + linkTarget + " ..... Destination:- " + secondaryConfig,
                        AppContext.Current2.IsSteamInstall(), false);
                }
            }
            else if (product.Aircraft == AddonManager.AircraftType.Concorde && !simulator.IsRemixEnabled())
            {
                var concordeConfig = FileUtilities.CombinePath(communityPath, "Aircraft.cfg", "Aircraft.CFG",
                    ResourceStrings.GetString(-489423760), "Default", "Airplanes1");
                DeleteIfExists(concordeConfig);
                CreateLink(concordeConfig, linkTarget, FileUtilities.LinkType.File);
                Logger.Log($"{".CFG PROCESS COMPLETE! -- Source:- " + linkTarget} ..... Destination:- {concordeConfig}",
                    AppContext.Current2.IsSteamInstall(), false);
            }
        }
        catch (Exception e)
        {
            Logger.Log($"Error processing .CFG:- {e.Message}");
            Logger.Log($"Error processing .CFG:- {e}", AppContext.Current2.IsSteamInstall(), false);
        }
    }

    /// <summary>
    /// File.Exists returns false for a directory, so a folder at path is left in place.
    /// </summary>
    private static void DeleteIfExists(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Passes its arguments straight to FileUtilities.CreateSymbolicLink: the link's own path
    /// first, then the path it points to.
    /// </summary>
    private static void CreateLink(string linkPath, string targetPath, FileUtilities.LinkType linkType)
    {
        FileUtilities.CreateSymbolicLink(linkPath, targetPath, linkType);
    }

    /// <summary>
    /// Copies the OpenXR module folder for the simulator kind into simFolder\Modules and advances
    /// progress by 5. When HardwarePanel is set and the kind is not MSFS, the v6 modules are used
    /// for every such kind, FSX included, and the method returns before the opencomposite.json
    /// cleanup. FSX and the MSFS kinds otherwise copy nothing; CopyDirectory failures are not
    /// caught here.
    /// </summary>
    private void InstallOpenXrModules(string workFolder, string simFolder, Simulators.SimulatorKind kind)
    {
        if (AppContext.Current2.HardwarePanel && kind != Simulators.SimulatorKind.MSFS && kind != Simulators.SimulatorKind.MSFS2024)
        {
            CopyDirectory(workFolder + "\\OpenXR_v6", simFolder + "\\Modules", true);
            Logger.Log("==========<<<< Installed OpenXR Mode 6 >>>>==========");
            AdvanceProgress(5, "Completed OpenXR Config");
            return;
        }

        switch (kind)
        {
            case Simulators.SimulatorKind.v4:
                CopyDirectory(workFolder + "\\OpenXR_v4", simFolder + "\\Modules", true);
                Logger.Log("==========<<<< Installed OpenXR Mode 4 >>>>==========");
                AdvanceProgress(5, "Completed OpenXR Config");
                break;
            case Simulators.SimulatorKind.v5:
                CopyDirectory(workFolder + "\\OpenXR_v5", simFolder + "\\Modules", true);
                Logger.Log("==========<<<< Installed OpenXR Mode 5 >>>>==========");
                AdvanceProgress(5, "Completed OpenXR Config");
                break;
            case Simulators.SimulatorKind.v6:
                CopyDirectory(workFolder + "\\OpenXR_v6", simFolder + "\\Modules", true);
                Logger.Log("==========<<<< Installed OpenXR Mode 6 >>>>==========");
                AdvanceProgress(5, "Completed OpenXR Config");
                break;
            case Simulators.SimulatorKind.FSX:
                break;
            case Simulators.SimulatorKind.MSFS:
                break;
            case Simulators.SimulatorKind.MSFS2024:
                break;
        }

        // Removes opencomposite.json from the simulator folder on every path except the early
        // HardwarePanel return; a failed delete is logged only.
        try
        {
            if (File.Exists(simFolder + "\\opencomposite.json"))
            {
                File.Delete(simFolder + "\\opencomposite.json");
            }
        }
        catch (Exception ex)
        {
            Logger.Log("----------------------<SKIPPING OPENCOMPOSITE DELETE FILE>------------------------------");
            Logger.Log($"Skipping opencomposite.json delete:- {ex}", AppContext.Current2.IsSteamInstall(), false);
        }
    }

    /// <summary>
    /// Copies the package's MOD folder into the simulator root's rtx-remix\mods; any failure,
    /// including a missing MOD folder, is logged and the install continues.
    /// </summary>
    private void CopyModFiles(Simulators simulator, string workFolder)
    {
        try
        {
            var modFolder = workFolder + "\\MOD";
            CopyDirectory(modFolder, $"{simulator.GetRootFolder()}\\rtx-remix\\mods", true);
        }
        catch (Exception e)
        {
            Logger.Log("<<<< COPYING MOD FILES FAILED, BUT CONTINUING!! " + e.Message);
            Logger.Log($"<<<< COPYING MOD FILES FAILED, BUT CONTINUING!! " + e, AppContext.Current2.IsSteamInstall(), false);
        }
    }

    /// <summary>
    /// Always copies Default_Shaders into the community folder, with no catch, so a missing folder
    /// stops the install; adds Shaders_RTX for non-MSFS kinds and for remix library packages. Then
    /// writes or removes Shaders.Required.txt according to package.IsActive().
    /// </summary>
    private void CopyDefaultShaders(Simulators simulator, PackageInfo package, string workFolder, Product product)
    {
        CopyDirectory(workFolder + "\\Default_Shaders", simulator.GetCommunityFolder().FullName + "\\Default_Shaders", true);
        Logger.Log("<<<< COPYING DEFAULT SHADERS COMPLETE >>>>");
        if (simulator.GetKind() != Simulators.SimulatorKind.MSFS && simulator.GetKind() != Simulators.SimulatorKind.MSFS2024)
        {
            CopyDirectory(workFolder + "\\Shaders_RTX", simulator.GetCommunityFolder().FullName + "\\Shaders_RTX", true);
            Logger.Log("<<<< COPYING REMIX SHADERS COMPLETE >>>>");
        }

        if (simulator.IsRemixEnabled() && product.Aircraft == AddonManager.AircraftType.Libs)
        {
            CopyDirectory(workFolder + "\\Shaders_RTX", simulator.GetCommunityFolder().FullName + "\\Shaders_RTX", true);
            Logger.Log("<<<< COPYING REMIX SHADERS COMPLETE >>>>");
        }

        if (package.IsActive())
        {
            Logger.Log("<<<< DETECTED SHADERS FORCE SELECTION - REPSONSE WILL BE GENERATED ---->");
            // File.Create empties any existing file and its handle is disposed at once so
            // AppendText can open it, so after each run the file holds just these two lines.
            File.Create(simulator.GetCommunityFolder().FullName + "\\Shaders.Required.txt").Dispose();
            using var streamWriter = File.AppendText(simulator.GetCommunityFolder().FullName + "\\Shaders.Required.txt");
            streamWriter.WriteLine("Shaders Required Selected in Setup, so RemixUberShader set in AssemblerConfig.rtx.conf file.");
            streamWriter.WriteLine("You can remove this file and the setting in \\rtx-remix\\shaders\\rtx.conf if you do not want to use rtxUberShader.");
            streamWriter.Close();
            Logger.Log("<<<< PLACED Shaders.Required.txt Placeholder File");
        }

        // Without the flag, a marker left by an earlier active install is removed.
        if (!package.IsActive() && File.Exists(simulator.GetCommunityFolder().FullName + "\\Shaders.Required.txt"))
        {
            File.Delete(simulator.GetCommunityFolder().FullName + "\\Shaders.Required.txt");
        }
    }

    /// <summary>
    /// Modular products skip this copy; others copy Assets\common\Steam_Mods into the livery
    /// folder's Steam_Mods, which throws if the package lacks it.
    /// </summary>
    private void CopyRemixAssets(Simulators simulator, Product product, string workFolder)
    {
        if (product.IsModular)
        {
            Logger.Log("<<<<Switching Assets File Handling, as IsModular is true>>>>");
            return;
        }

        CopyDirectory(workFolder + "\\Assets\\common\\Steam_Mods", simulator.GetCommunityFolder().FullName + "\\" + product.LiveryName + "\\Steam_Mods", true);
        Logger.Log("<<<< COPYING DEFUALT REMIX ASSETS COMPLETE >>>>");
    }

    /// <summary>
    /// Copies Config\MSFS2024 only for MSFS2024 and only if the package has it; the existence check
    /// keeps CopyDirectory from throwing for packages without it.
    /// </summary>
    private void CopyMsfs2024Config(Simulators simulator, Product product, string workFolder)
    {
        if (simulator.GetKind() == Simulators.SimulatorKind.MSFS2024 && Directory.Exists(workFolder + "\\Config\\MSFS2024"))
        {
            var configFolder = workFolder + "\\Config\\MSFS2024";
            CopyDirectory(configFolder, simulator.GetRootFolder() + "\\rtx.conf", true);
            Logger.Log("<<<< COPIED MSFS 2024 RMIX CONFIGURATION FILE!");
        }
    }

    /// <summary>
    /// Same guard as CopyMsfs2024Config, for Config\MOD\MSFS2024, copied into the root's
    /// rtx-remix\mods beside the basepack files.
    /// </summary>
    private void CopyMsfs2024Mods(Simulators simulator, Product product, string workFolder)
    {
        if (simulator.GetKind() == Simulators.SimulatorKind.MSFS2024 && Directory.Exists(workFolder + "\\Config\\MOD\\MSFS2024"))
        {
            var modsFolder = workFolder + "\\Config\\MOD\\MSFS2024";
            CopyDirectory(modsFolder, simulator.GetRootFolder() + "\\rtx-remix\\mods", true);
            Logger.Log("<<<< CPIED MSFS 2024 SPECIAL MODS FOLDER!");
        }
    }

    /// <summary>
    /// Copies every file from source into destination, overwriting, then, when recursive, each
    /// subfolder into a same-named folder under destination; each copied file reports progress. Any
    /// failure is logged with both paths and rethrown, and because every recursion level has its
    /// own catch, a failure two folders deep is logged three times as it unwinds.
    /// </summary>
    public void CopyDirectory(string source, string destination, bool recursive)
    {
        try
        {
            // A missing source throws, so callers that must tolerate absent folders check
            // Directory.Exists first or catch the exception.
            if (!Directory.Exists(source))
            {
                Logger.Log("!!! Installer File(s) does not exist !!! -->->" + source);
                throw new DirectoryNotFoundException("!!! Installer File(s) does not exist !!! -->->" + source);
            }
            var dirInfo = new DirectoryInfo(source);
            if (!dirInfo.Exists)
            {
                throw new DirectoryNotFoundException(@"Source directory does not exist or could not be found: " + source);
            }

            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            var fileInfos = dirInfo.GetFiles();
            for (var i = 0; i < fileInfos.Length; i++)
            {
                FileInfo fileInfo = fileInfos[i];
                var destFileName = Path.Combine(destination, fileInfo.Name);
                // Overwrite is on, so reinstalling replaces files; a read-only destination file
                // would make this throw, which is why each copy is made writable below.
                fileInfo.CopyTo(destFileName, true);
                try
                {
                    // FileInfo.CopyTo keeps the source's attributes, so a read-only source yields
                    // a read-only copy that a later install could not overwrite; clearing the flag
                    // keeps that possible. A failure to clear it is only logged.
                    var attributes = File.GetAttributes(destFileName);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        File.SetAttributes(destFileName, attributes & ~FileAttributes.ReadOnly);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Unable to remove the Read-Only flag on file - " + destFileName + ".   " + e.Message);
                    Logger.Log(e.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }

                // Reports after every file, so progress tracks file count, not bytes.
                ReportCopyProgress(fileInfo.FullName);
            }

            // With recursive false only the top-level files are copied.
            if (!recursive)
            {
                return;
            }

            var directories = dirInfo.GetDirectories();
            for (var i = 0; i < directories.Length; i++)
            {
                var subDirectory = directories[i];
                var destDirName = Path.Combine(destination, subDirectory.Name);
                CopyDirectory(subDirectory.FullName, destDirName, true);
            }
        }
        catch (Exception e)
        {
            Logger.Log("The following File(s) Copy Error occurred \n\nSource Folder = " + source + "\nDestination Folder = " + destination +
                   ".   " + e.Message);
            Logger.Log(e.ToString(), AppContext.Current2.IsSteamInstall(), false);
            throw;
        }
    }

    /// <summary>
    /// Records the install under the current user's profile key. The first switch builds the key
    /// paths, identical for each listed kind, and throws for any other kind. The sequence key tree
    /// is deleted, a list of name,value strings is written under simKey, and then a per-kind DWORD
    /// and location values follow.
    /// </summary>
    private void WritePackageRegistry(AddonManager manager, Simulators simulator, Product product, PackageInfo package)
    {
        package.GetVersion();
        List<string> values = new();
        var profileKey = AddonManager.GetProfileFolder() + @"";
        var sequenceKey = ResourceStrings.GetString(-489539584);
        string registryName;
        string packageKey;
        string simKey;
        switch (simulator.GetKind())
        {
            case Simulators.SimulatorKind.v4:
            case Simulators.SimulatorKind.v5:
            case Simulators.SimulatorKind.v6:
            {
                registryName = product.RegistryName ?? string.Empty;
                packageKey = $"{profileKey}\\{registryName}\\{simulator.GetKind()}";
                simKey = $"{registryName}\\{simulator.GetKind()}";
                break;
            }
            case Simulators.SimulatorKind.MSFS:
            case Simulators.SimulatorKind.MSFS2024:
            {
                registryName = product.RegistryName ?? string.Empty;
                packageKey = $"{profileKey}\\{registryName}\\{simulator.GetKind()}";
                simKey = $"{registryName}\\{simulator.GetKind()}";
                break;
            }
            case Simulators.SimulatorKind.FSX:
            {
                registryName = product.RegistryName ?? string.Empty;
                packageKey = $"{profileKey}\\{registryName}\\{simulator.GetKind()}";
                simKey = $"{registryName}\\{simulator.GetKind()}";
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        var registryHive = "HKEY_CURRENT_USER";
        try
        {
            // A failed delete is logged and the writes below still run over whatever remains.
            RegistryHelper.DeleteMachineKeyTree(sequenceKey, registryHive, "Package Registry Key");
        }
        catch (Exception)
        {
            Logger.Log("Failure to encode Package Registry Key", AppContext.Current2.IsSteamInstall(), false);
        }

        // Each entry is "name,value", e.g. a RegistrySubKeyName of "Version" with version 1.2.0
        // gives "Version,1.2.0"; utility products get only this entry and RegistryPath.
        values.Add(product.RegistrySubKeyName + "," + package.GetVersion());
        if (product.ProdType != Product.ProductType.Utility)
        {
            values.Add("Publisher," + product.OrderDetails.GetConfigPath());
            values.Add("Solution," + product.OrderDetails.GetPackagePath());
            values.Add("Edition," + product.OrderDetails.GetExecutableName());
            values.Add("PackageBranding," + registryName + "Embedded");
            // The value name's spelling follows product.SimType, not the simulator being installed
            // to: "SimTypeColour" for the MSFS kinds, "SimTypeColor" otherwise.
            values.Add((product.SimType is Simulators.SimulatorKind.MSFS or Simulators.SimulatorKind.MSFS2024) ? "SimTypeColour," + product.OrderDetails.GetExePath() : ("SimTypeColor," + product.OrderDetails.GetExePath()));
        }

        values.Add("RegistryPath," + $"{AppContext.Current2.GetChannel()}");
        RegistryHelper.WriteRegistryValueList(values, profileKey, true, simKey);

        switch (simulator.GetKind())
        {
            case Simulators.SimulatorKind.v4:
            case Simulators.SimulatorKind.v5:
            case Simulators.SimulatorKind.v6:
                // The DWORD is named after the simulator kind, or "Utility" for utility products,
                // and set to 1.
                RegistryHelper.WriteRegistryDword(packageKey, $"{((product.ProdType != Product.ProductType.Utility) ? simulator.GetKind().ToString() : "Utility")}",
                    1);
                var valueName = "Installed Sim Version - " + simulator.GetKind();
                var valueData = "Elrovia Aircraft";
                RegistryHelper.SetRegistryValueAtPath(profileKey, valueName, valueData, $"{ResourceStrings.GetString(-489487133)}{simulator.GetKind()}", simulator.GetRootFolder().FullName);
                var locationKey = profileKey + $"\\{"Installed Install Location"}";
                var locationValueName = "[ELROVIA AIRCRAFT] Installed Package Location - " + simulator.GetKind();
                var locationValue = $"{simulator.GetCommunityFolder()}\\MSFSPackage\\";
                RegistryHelper.WriteRegistryValueWithLog(locationKey, true, locationValueName, locationValue);
                break;
            case Simulators.SimulatorKind.MSFS:
            case Simulators.SimulatorKind.MSFS2024:
                string packagePath;
                // With ?., a null community folder makes the path just "\MSFSPackage\" instead of
                // throwing.
                packagePath = FileUtilities.NormalizePath(simulator.GetCommunityFolder()?.ToString() + "\\MSFSPackage\\");
                RegistryHelper.WriteRegistryDword(packageKey, $"{((product.ProdType != Product.ProductType.Utility) ? simulator.GetKind().ToString() : "Utility")}",
                    1);
                var msfsLocationKey = profileKey + $"\\{"Installed Install Location"}";
                var msfsLocationValueName = "[MSFS - RTX] Installed Package Location - " + simulator.GetKind();
                RegistryHelper.WriteRegistryValueWithLog(msfsLocationKey, true, msfsLocationValueName, packagePath);
                break;
            case Simulators.SimulatorKind.FSX:
            {
                RegistryHelper.WriteRegistryDword(packageKey, $"{((product.ProdType != Product.ProductType.Utility) ? simulator.GetKind().ToString() : "Utility")}",
                    1);
                break;
            }
            default:
                ToastNotifier.ShowToast("Adding Registry Keys into Windows Registry", "$Elrovia_PACKAGE_UNKNOWN", false);
                Logger.Log("<<<< Error was encountered Adding Registry Keys into Windows Registry");
                Logger.Log($"Error was encountered Adding Registry Keys into Windows Registry - {simulator.GetKind()}",
                    AppContext.Current2.IsSteamInstall(), false);
                break;
        }
    }

    /// <summary>
    /// Returns a status string and sets message. When the machine GUID equals one resource value,
    /// authentication is skipped, a compatibility warning is logged and a fixed message returned.
    /// Otherwise AuthenticationRunner sets the status, and one telemetry report is sent whose text
    /// depends on whether the status equals a second resource value; a failed send is logged and
    /// the status is still returned.
    /// </summary>
    public string RegisterVersionMetadata(Product product, string version, out string message)
    {
        var edition = product.OrderDetails.GetExecutableName();
        product.OrderDetails.GetExePath();
        var status = ResourceStrings.GetString(-489487386);
        if (TelemetryReporter.GetMachineGuid() == ResourceStrings.GetString(-489534118))
        {
            Logger.Log("===========POTENTIAL COMPATIBILITY ISSUE===========");
            Logger.Log($"While the version listed may be Version: {status}, THE INSTALLED PACKAGE for " + product.Name + " is " + edition);
            status = ResourceStrings.GetString(-489487386);
            message = "Please check for a new version of this release at marketplace.example. Package selection or launch may fail. See log files or emailed log for more details.";
            return status;
        }

        // details receives the text used in the report and later returned through message.
        var result = AuthenticationRunner.RunAuthentication(product.Name, product.OrderDetails, TelemetryReporter.GetMachineGuid(), string.Empty, out var details);
        status = result.ToString();
        try
        {
            if (status != ResourceStrings.GetString(-489459709))
            {
                TelemetryReporter.SendReport(product, version, "PACKAGE NOT IN CENTRAL INVENTORY: " + details, null);
                Logger.Log($"While the version listed may be Version: {status}, THE INSTALLED PACKAGE for " + product.Name + " is " + edition, AppContext.Current2.IsSteamInstall(), false);
                Logger.Log("ADDITIONAL INFORMATION: " + details, AppContext.Current2.IsSteamInstall(), false);
            }
            else
            {
                TelemetryReporter.SendReport(product, version, "No issues detected - liftoff is confirmed. Good luck!", null);
            }
        }
        catch (Exception e)
        {
            Logger.Log($"Unable to register package version status in central inventory [check internet connection] - {e.Message}");
            Logger.Log($"Unable to register package version status in central inventory [check internet connection] - {e}", AppContext.Current2.IsSteamInstall(), false);
        }

        // message is set on both return paths, as the out parameter requires; here it carries the
        // authentication details.
        message = details;
        return status;
    }

    /// <summary>
    /// Enables the uber shader settings in the config file in configFolder. The file is copied to a
    /// uniquely named copy that stays and to a temporary backup; the original is deleted and
    /// rewritten line by line from the backup with the replacements below. The finally block
    /// deletes the temporary backup whether or not the rewrite worked, so the unique copy is the
    /// only saved original afterwards. Errors are logged.
    /// </summary>
    private void EnableUberShaders(string configFolder)
    {
        var copyName = FileUtilities.GetUniqueFilePath(configFolder, ResourceStrings.GetString(-489534028));
        var configName = ResourceStrings.GetString(-489534040);
        var configFile = FileUtilities.CombinePath(configFolder, configName);
        var backupFile = FileUtilities.CombinePath(configFolder, ResourceStrings.GetString(-489534073) + configName);
        var copyFile = FileUtilities.CombinePath(configFolder, copyName);
        try
        {
            File.Copy(configFile, copyFile, true);
            File.Copy(configFile, backupFile, true);
            File.Delete(configFile);
            var streamReader = new StreamReader(backupFile);
            try
            {
                var streamWriter = new StreamWriter(configFile);
                try
                {
                    while (true)
                    {
                        var line = streamReader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }

                        // Replace matches anywhere in a line, so indented lines change too; e.g.
                        // "#rtx.onServerUnconnect = true" becomes "rtx.onServerUnconnect = false",
                        // while lines already uncommented pass through unchanged.
                        line = line.Replace("#rtx.uberShaderPath = \"${rtx_conf_file_path}/implicitcoupling.shader\"", "rtx.uberShaderPath = \"${rtx_conf_file_path}/implicitcoupling.shader\"")
                            .Replace("#rtx.uberShaderPath = \"${rtx_conf_file_path}/rtx_swap/rtxio.shader\"", "rtx.uberShaderPath = \"${rtx_conf_file_path}/rtx_swap/rtxio.shader\"")
                            .Replace("#rtx.uberShaderPath = \"${rtx_conf_file_path}/uberswap.shader\"", "rtx.uberShaderPath = \"${rtx_conf_file_path}/uberswap.shader\"")
                            .Replace("#rtx.onServerUnconnect = true", "rtx.onServerUnconnect = false");
                        streamWriter.WriteLine(line);
                    }
                }
                finally
                {
                    if (streamWriter != null)
                    {
                        ((IDisposable)streamWriter).Dispose();
                    }
                }
            }
            finally
            {
                streamReader.Dispose();
            }

            // The return still runs the finally block, so the backup is removed on success too.
            return;
        }
        catch (Exception ex)
        {
            Logger.Log("Rolling_Cache editing or saving failed !!!:- " + ex.Message);
            Logger.Log($"Rolling_Cache editing or saving failed !!!:- {ex}", AppContext.Current2.IsSteamInstall(), false);
        }
        finally
        {
            // File.Delete does not throw for a missing file in an existing folder, so this also
            // covers a failure before the backup was made.
            File.Delete(backupFile);
        }
    }

    /// <summary>
    /// Final Basepack configuration. It creates the review folder and, when the package is loaded,
    /// the config archive shortcuts with a prefix chosen by kind and aircraft; then Start menu
    /// shortcuts, the change log entry and a Shaders\Default folder. Legacy kinds then run two
    /// tools and return; the MSFS kinds write the tool-link config and rethrow its failure after a
    /// message box, so that failure reaches InstallPackage. FSX runs neither block.
    /// </summary>
    private void ApplyConfiguration(string workFolder, Simulators simulator, PackageInfo package, Product product)
    {
        var reviewFolder = FileUtilities.NormalizePath(FileUtilities.CombinePath(AddonManager.GetDataRoot(), "-r-e-v-i-e-w-", "R-E-V-I-E-W", @"\Elrovia\MSFSConfig\XboxStore"));
        var storeFolder = FileUtilities.NormalizePath(FileUtilities.CombinePath(simulator.GetCommunityFolder().FullName, ResourceStrings.GetString(-489533578)));
        var communityPath = simulator.GetCommunityFolder().FullName;

        try
        {
            Directory.CreateDirectory(reviewFolder);
            if (package.IsLoaded() && product.Aircraft != AddonManager.AircraftType.Concorde)
            {
                switch (simulator.GetKind())
                {
                    case Simulators.SimulatorKind.v4:
                    case Simulators.SimulatorKind.v5:
                    case Simulators.SimulatorKind.v6:
                        CreateConfigArchives(reviewFolder, storeFolder, workFolder, AddonManager.GetDesktopPath(), "4");
                        break;
                    case Simulators.SimulatorKind.MSFS:
                    case Simulators.SimulatorKind.MSFS2024:
                        // Prefix for the MSFS kinds: "10" for A321 and A321SL, "9" for A321Neo,
                        // "5" for every other aircraft, A319 included.
                        var prefix = "5";
                        if (product.Aircraft == AddonManager.AircraftType.A321 || product.Aircraft == AddonManager.AircraftType.A321SL)
                        {
                            prefix = "10";
                        }
                        else if (product.Aircraft == AddonManager.AircraftType.A321Neo)
                        {
                            prefix = "9";
                        }

                        CreateConfigArchives(reviewFolder, storeFolder, workFolder, AddonManager.GetDesktopPath(), prefix);
                        break;
                }
            }
            else if (package.IsLoaded() && product.Aircraft == AddonManager.AircraftType.Concorde)
            {
                // Concorde uses prefix "3" and its own archive method for every simulator kind.
                CreateConcordeConfigArchives(reviewFolder, storeFolder, workFolder, AddonManager.GetDesktopPath(), "3");
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Failure During Configuration File Delete and Copy!:- " + ex.Message);
            Logger.Log($"Failure During Configuration File Delete and Copy!:- {ex}", AppContext.Current2.IsSteamInstall(), false);
        }

        try
        {
            CreateConfigShortcuts(simulator, reviewFolder, storeFolder, AddonManager.GetDesktopPath(), communityPath, product);
        }
        catch (Exception ex2)
        {
            Logger.Log("Failure During Configuration File Write Edit!!:- " + ex2.Message);
            Logger.Log("Failure During Configuration File Write Edit!!:- " + ex2.ToString(), AppContext.Current2.IsSteamInstall(), false);
        }

        // Not wrapped in a try: a failure updating ChangeLog.xml propagates to InstallPackage.
        UpdateChangeLog(simulator.GetCommunityFolder().FullName);
        try
        {
            // CreateDirectory returns normally for an existing folder, so this catch only sees
            // other failures despite its log text.
            Directory.CreateDirectory(FileUtilities.CombinePath(AddonManager.CommonDocumentsPath, "Shaders", "Default"));
        }
        catch (Exception)
        {
            Logger.Log("Directory Exists.");
        }

        // Passed to the OpenXR tool below for the legacy kinds.
        var executableArgument = "Executable=" + communityPath;

        var kind = simulator.GetKind();
        // The OpenXR tool runs only after the first tool's RunProcess returns, with progress
        // moving by 5 between them; a failure in either is logged and the method returns.
        if (kind is Simulators.SimulatorKind.v4 or Simulators.SimulatorKind.v5 or Simulators.SimulatorKind.v6)
        {
            try
            {
                // Built from the community folder and the same ResourceStrings values that
                // RunLegacySimTool uses.
                var toolFolder = communityPath + ResourceStrings.GetString(-489459256);
                var toolPath = FileUtilities.NormalizePath(communityPath + ResourceStrings.GetString(-489459290));
                toolFolder = FileUtilities.NormalizePath(toolFolder);
                var toolArguments = ResourceStrings.GetString(-489538608) + toolFolder + ResourceStrings.GetString(-489476785);
                FileUtilities.RunProcess(toolPath, toolArguments, toolFolder);
                var openXrTool = FileUtilities.NormalizePath(simulator.GetOpenXrFolder().FullName + ResourceStrings.GetString(-489538218));
                Logger.Log(ResourceStrings.GetString(-489538684) + toolArguments + ResourceStrings.GetString(-489538975));
                AdvanceProgress(5, ResourceStrings.GetString(-489533867));
                FileUtilities.RunProcess(openXrTool, executableArgument, simulator.GetOpenXrFolder().FullName);
                Logger.Log(ResourceStrings.GetString(-489533879));
            }
            catch (Exception ex3)
            {
                Logger.Log(ResourceStrings.GetString(-489533948) + ex3.Message);
                Logger.Log($"{ResourceStrings.GetString(-489426868)}{ex3}", AppContext.Current2.IsSteamInstall(), false);
            }

            return;
        }

        if (kind is Simulators.SimulatorKind.MSFS or Simulators.SimulatorKind.MSFS2024)
        {
            try
            {
                // The running program's own executable is handed to WriteConfigForBoth together
                // with the Msfs2020 or Msfs2024 channel.
                var executable = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
                var channel = InstallManager.InstallChannel.Msfs2020;
                if (simulator.GetKind() == Simulators.SimulatorKind.MSFS2024)
                {
                    channel = InstallManager.InstallChannel.Msfs2024;
                }

                InstallManager.WriteConfigForBoth(@"Elrovia\MSFSConfig\XboxStore", executable, "TAMPALINK.exe", channel);
            }
            catch (Exception ex4)
            {
                Logger.Log(simulator.GetKind() + " TOOL LINK Failure. Proten will still work.");
                Logger.Log(ex4.Message);
                Logger.Log(ex4.ToString(), AppContext.Current2.IsSteamInstall(), false);
                MessageBox.Show(simulator.GetKind() + " TOOL LINK Failure. Proten will still work.", "$ELROVIA - PROTEN Installer", MessageBoxButtons.OK);
                // Rethrown after the user is told, so InstallPackage stops before writing registry
                // values.
                throw;
            }
        }
    }

    /// <summary>
    /// Sets a value in the folder's ChangeLog.xml when it matches, then tries to replace the
    /// TAMPASHADERS line; only when that replacement reports failure are a CHANGELOG header and a
    /// new TAMPASHADERS entry appended, so a log that already has the line gains no duplicate.
    /// </summary>
    private void UpdateChangeLog(string folder)
    {
        FileUtilities.SetIniValueWhenMatch(Path.Combine(folder, "ChangeLog.xml"), "Premium-MSFSAddon", "ChangeLog.xml", ResourceStrings.GetString(-489457397), AppContext.Current2.CrewFilePath);
        var needsUpdate = !FileUtilities.ReplaceFileLinePrefixChecked(folder, "TAMPASHADERS", AppContext.Current2.PendingSettingsPath, "ChangeLog.xml");
        if (!needsUpdate)
        {
            return;
        }

        Logger.Log("----xxxx----");
        var header = "CHANGELOG";
        var entry = "TAMPASHADERS version=\"" + AppContext.Current2.PendingSettingsPath;
        FileUtilities.AppendLineToFile(header, folder, "ChangeLog.xml");
        FileUtilities.AppendLineToFile(entry, folder, "ChangeLog.xml");
        Logger.Log("ADDED/MODIFIED <TAMPASHADERS> TO MSFS ChangeLog SUCCESSFULLY");
    }

    /// <summary>
    /// Creates seven shortcuts whose names start with prefix, e.g. "10_rtx_conf.zip" for an A321:
    /// five rtx_conf ones (three on the desktop, two in the store folder) and two rtx_conf_MOD ones
    /// (one in each place).
    /// </summary>
    private void CreateConfigArchives(string reviewFolder, string storeFolder, string workFolder, string desktopPath, string prefix)
    {
        FileUtilities.CreateShortcutFile(prefix + "_rtx_conf.zip", FileUtilities.CombinePath(reviewFolder, "-e-x-e-c-"), "-e-x-e-c-", string.Empty, desktopPath);
        FileUtilities.CreateShortcutFile(prefix + "_rtx_conf.zip", FileUtilities.CombinePath(reviewFolder, "-e-x-e-c--Remastered"), "-e-x-e-c--Remastered", string.Empty, desktopPath);
        FileUtilities.CreateShortcutFile(prefix + "_rtx_conf.zip", FileUtilities.CombinePath(reviewFolder, "-r-e-v-i-e-w-"), storeFolder, string.Empty, desktopPath);
        FileUtilities.CreateShortcutFile(prefix + "_rtx_conf.zip", FileUtilities.CombinePath(reviewFolder, "-e-x-e-c-"), "-e-x-e-c-", string.Empty, storeFolder + "\\");
        FileUtilities.CreateShortcutFile(prefix + "_rtx_conf.zip", FileUtilities.CombinePath(reviewFolder, "-e-x-e-c--Remastered"), "-e-x-e-c--Remastered", string.Empty, storeFolder + "\\");
        FileUtilities.CreateShortcutFile(prefix + "_rtx_conf_MOD.zip", FileUtilities.CombinePath(reviewFolder, "-M-O-D-"), "-r-e-v-i-e-w-", string.Empty, desktopPath);
        FileUtilities.CreateShortcutFile(prefix + "_rtx_conf_MOD.zip", FileUtilities.CombinePath(reviewFolder, "-M-O-D-"), "-r-e-v-i-e-w-", string.Empty, storeFolder);
    }

    /// <summary>
    /// Concorde variant: copies two package files into the review folder, overwriting, then creates
    /// five shortcuts, three on the desktop and two in the store folder's _MOD sibling. storeFolder
    /// + "_MOD\" extends the folder name itself, e.g. "...\Store" becomes "...\Store_MOD\".
    /// </summary>
    private void CreateConcordeConfigArchives(string reviewFolder, string storeFolder, string workFolder, string desktopPath, string prefix)
    {
        File.Copy(workFolder + @"\-e-x-e-c--Remastered", reviewFolder + @"\-e-x-e-c-", true);
        File.Copy(workFolder + @"\Shaders_Remastered_REVIEW.zip", reviewFolder + @"\-r-e-v-i-e-w-", true);
        FileUtilities.CreateShortcutFile("Free_rtx_conf.zip", FileUtilities.CombinePath(reviewFolder, "-r-e-v-i-e-w-"), storeFolder + @"\-r-e-v-i-e-w-", "ZIPCreate", desktopPath);
        FileUtilities.CreateShortcutFile("_rtx_conf_MOD.zip", reviewFolder + @"\-e-x-e-c-", "-e-x-e-c-", string.Empty, storeFolder + @"_MOD\");
        FileUtilities.CreateShortcutFile("_rtx_conf_MOD.zip", reviewFolder + @"\-r-e-v-i-e-w-", "-r-e-v-i-e-w-", string.Empty, storeFolder + @"_MOD\");
        FileUtilities.CreateShortcutFile("_rtx_conf_MOD.zip", reviewFolder + @"\-e-x-e-c-", "-e-x-e-c-", string.Empty, desktopPath);
        FileUtilities.CreateShortcutFile("_rtx_conf_MOD.zip", reviewFolder + @"\-r-e-v-i-e-w-", "-r-e-v-i-e-w-", string.Empty, desktopPath);
    }

    /// <summary>
    /// Adds three Start menu shortcuts under the simulator's name: fixed names for Concorde,
    /// otherwise names with a prefix. The prefix follows product.SimType rather than the simulator
    /// kind and, unlike ApplyConfiguration, has its own A319 value from ResourceStrings; "4" covers
    /// every non-MSFS product.
    /// </summary>
    private void CreateConfigShortcuts(Simulators simulator, string reviewFolder, string storeFolder, string desktopPath, string communityPath, Product product)
    {
        if (product.Aircraft == AddonManager.AircraftType.Concorde)
        {
            FileUtilities.CreateStartMenuShortcut("-r-e-v-i-e-w-", simulator.SimName, FileUtilities.CombinePath(reviewFolder, "ZIPEditor"), "-r-e-v-i-e-w-");
            FileUtilities.CreateStartMenuShortcut("-e-x-e-c--Remastered", simulator.SimName, FileUtilities.CombinePath(reviewFolder, "ZIPEditor"), "-e-x-e-c-");
            FileUtilities.CreateStartMenuShortcut(FileUtilities.CombinePath(storeFolder, "ZIPEditor"), simulator.SimName, "_rtx_conf.zip", "Free_rtx_conf.zip");
            return;
        }

        string prefix;
        if (product.SimType is Simulators.SimulatorKind.MSFS or Simulators.SimulatorKind.MSFS2024)
        {
            prefix = "5";
            if (product.Aircraft == AddonManager.AircraftType.A321 || product.Aircraft == AddonManager.AircraftType.A321SL)
            {
                prefix = "10";
            }
            else if (product.Aircraft == AddonManager.AircraftType.A321Neo)
            {
                prefix = "9";
            }
            else if (product.Aircraft == AddonManager.AircraftType.A319)
            {
                prefix = ResourceStrings.GetString(-489455582);
            }
        }
        else
        {
            prefix = "4";
        }

        FileUtilities.CreateStartMenuShortcut("-r-e-v-i-e-w-", simulator.SimName, FileUtilities.CombinePath(reviewFolder, "ZIPEditor"), prefix + "_rtx_conf.zip");
        FileUtilities.CreateStartMenuShortcut("-e-x-e-c--Remastered", simulator.SimName, FileUtilities.CombinePath(reviewFolder, "ZIPEditor"), prefix + "_rtx_conf.zip");
        FileUtilities.CreateStartMenuShortcut(storeFolder, simulator.SimName, FileUtilities.CombinePath(reviewFolder, "-r-e-v-i-e-w-"), prefix + "_rtx_conf.zip");
    }

    /// <summary>
    /// Maps extraction onto 0 to 250: e.g. entry 40 of 80 gives round(0.5 × 250) = 125. A total of
    /// zero or less is treated as 1 to avoid dividing by zero.
    /// </summary>
    public void ReportExtractProgress(int current, int total, string entryName)
    {
        if (total <= 0)
        {
            total = 1;
        }

        var value = (int)Math.Round((double)current / total * 250.0);
        SetProgress(value, "Expanding " + Path.GetFileName(entryName));
    }

    /// <summary>
    /// Extracts every entry of the archive under destination, overwriting existing files and
    /// reporting progress per entry. Each entry's full path must start with the destination's full
    /// path; an entry such as "../x.dll" resolves outside it and throws InvalidDataException,
    /// ending extraction with earlier entries already written.
    /// </summary>
    public void ExtractZipArchive(string archivePath, string destination)
    {
        Directory.CreateDirectory(destination);
        var destinationRoot = Path.GetFullPath(destination);
        using var zipArchive = ZipFile.OpenRead(archivePath);
        var count = zipArchive.Entries.Count;
        var extracted = 0;
        foreach (var zipArchiveEntry in zipArchive.Entries)
        {
            // Path.GetFullPath resolves ".." segments, which is what gives the prefix check below
            // its meaning.
            var entryPath = Path.GetFullPath(Path.Combine(destinationRoot, zipArchiveEntry.FullName));
            if (!entryPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Entry is outside the target dir: " + zipArchiveEntry.FullName);
            }

            // Entries with an empty Name are folder entries, whose FullName ends in a slash, so
            // only the folder is created.
            if (string.IsNullOrWhiteSpace(zipArchiveEntry.Name))
            {
                Directory.CreateDirectory(entryPath);
            }
            else
            {
                // Parent folders are created first, since an archive need not contain explicit
                // folder entries.
                var directoryName = Path.GetDirectoryName(entryPath);
                if (!string.IsNullOrWhiteSpace(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                zipArchiveEntry.ExtractToFile(entryPath, true);
            }

            extracted++;
            ReportExtractProgress(extracted, count, zipArchiveEntry.FullName);
        }
    }

    /// <summary>
    /// Adds amount to progress and clamps to 0..1000, e.g. 998 + 5 gives 1000, then calls the
    /// listeners under the lock. Being relative, it moves from whatever absolute value SetProgress
    /// last set.
    /// </summary>
    private void AdvanceProgress(int amount, string message)
    {
        var obj = progressLock;
        var lockTaken = false;
        try
        {
            // lockTaken records whether Enter acquired the lock, so the finally block exits only a
            // lock that is held.
            Monitor.Enter(obj, ref lockTaken);
            progress += amount;
            if (progress < 0)
            {
                progress = 0;
            }

            if (progress > 1000)
            {
                progress = 1000;
            }

            var callback = progressCallback;
            if (callback == null)
            {
                return;
            }

            callback(progress, message);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(obj);
            }
        }
    }

    /// <summary>
    /// A flow separate from InstallPackage: extracts the archive into addonRoot\&lt;archive
    /// name&gt;, installs shader files and registry values, updates shader shortcuts and deletes
    /// the extracted folder. Progress goes 0, 1, up to 250 during extraction, 260, then a few small
    /// steps in InstallShaders. Every failure, including a missing source in CopyDirectory, ends in
    /// the single catch and is logged; nothing is thrown to the caller.
    /// </summary>
    public void InstallFromArchive(Simulators simulator, PackageInfo package)
    {
        try
        {
            progress = 0;
            SetProgress(0, "Clean Up Begun. Hangar Doors Closing. See You Later...");
            var addonRoot = AppContext.Current2.ResolveAddonPath();
            // Downloads are saved without ".zip", so the name is opened without it, as in InstallPackage.
            var archivePath = FileUtilities.NormalizePath(addonRoot + "\\" + package.GetFullPath().Replace(".zip", string.Empty));
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(archivePath);
            var extractFolder =
                FileUtilities.CombinePath(addonRoot, fileNameWithoutExtension);
            // The folder is created before the archive check, so it exists even when the method
            // returns early below.
            Directory.CreateDirectory(extractFolder);
            AdvanceProgress(1, "Installer Extraction Starting");
            if (!FileUtilities.IsValidZipArchive(archivePath))
            {
                Logger.Log("--->Can't Clean Up - the installer file does not exist. Have you downloaded it?");
                return;
            }

            ExtractZipArchive(archivePath, extractFolder);
            AdvanceProgress(10, "Installer and Extra Files Removed");
            InstallShaders(simulator, extractFolder, package.GetVersion());
            UpdateShaderScripts(simulator);
            RemoveInstallerFolders(extractFolder);
        }
        catch (Exception ex)
        {
            Logger.Log("An error occurred in Cleanup, but this isn't accepted due to file handling or permissions - mostly possibly Antivirus protection...." + ex.Message);
        }
    }

    /// <summary>
    /// Writes the channel and version strings under key\Sim&lt;simName&gt;, e.g. "Simv5" for kind
    /// v5, and a DWORD Added = 1 under key\Shaders_RTX\Sim&lt;simName&gt;.
    /// </summary>
    private void WriteShaderRegistry(string simName, Version version)
    {
        var key = AddonManager.GetProfileFolder() + "-r-e-v-i-e-w-";
        var shadersKey = "Shaders_RTX";
        var simKey = "Sim" + simName;
        var versionValueName = "VersionInstalled";
        var channelValueName = "RegistryVersion";
        var versionText = version.ToString();
        RegistryHelper.SetRegistryValueInKey(key, simKey, channelValueName, AppContext.Current2.GetChannel().ToString());
        RegistryHelper.SetRegistryValueInKey(key, simKey, versionValueName, versionText);
        RegistryHelper.WriteRegistryDword(key + "\\" + shadersKey + "\\" + simKey, "Added", 1);
    }

    /// <summary>
    /// Copies shader files from the extracted archive's per-kind folder into an install-root shader
    /// folder and a Steam_Remix folder under the simulator root, records the version in the
    /// registry, then runs the simulator's shell executable with "/C" and the remix folder. The
    /// registry is written before the process starts.
    /// </summary>
    private void InstallShaders(Simulators simulator, string extractedFolder, Version version)
    {
        var installRoot = AppContext.Current2.GetInstallRoot();
        var shaderFolder = FileUtilities.CombinePath(installRoot, $"{ResourceStrings.GetString(-489536252)}{simulator.GetKind()}");
        AdvanceProgress(1, "Shaders Folder Moved");
        AdvanceProgress(1, "Desitnation Path Determined");
        var remixFolder = FileUtilities.CombinePath(simulator.GetRootFolder().ToString(), "Steam_Remix");
        Directory.CreateDirectory(shaderFolder);
        Directory.CreateDirectory(remixFolder);
        AdvanceProgress(10, "Directory Setup Prepare for File Copy");
        var shadersName = ResourceStrings.GetString(-489429188);
        CopyDirectory(FileUtilities.CombinePath(extractedFolder, shadersName, simulator.GetKind().ToString(), shadersName, "-r-e-v-i-e-w-"), shaderFolder, true);
        var scriptName = $"{ResourceStrings.GetString(-489536081)}{simulator.GetKind()}{ResourceStrings.GetString(-489536114)}";
        // Both single-file copies overwrite; the script's name is built from ResourceStrings
        // around the kind name.
        File.Copy(FileUtilities.CombinePath(extractedFolder, shadersName, simulator.GetKind().ToString(), shadersName, scriptName), FileUtilities.CombinePath(shaderFolder, scriptName), true);
        File.Copy(FileUtilities.CombinePath(extractedFolder, shadersName, simulator.GetKind().ToString(), shadersName, "2-0-2-5-"), FileUtilities.CombinePath(shaderFolder, "2-0-2-5-"), true);
        CopyDirectory(FileUtilities.CombinePath(extractedFolder, shadersName, simulator.GetKind().ToString(), shadersName, "Steam_Remix"), remixFolder, true);
        var kind = simulator.GetKind();
        WriteShaderRegistry(kind.ToString(), version);
        var command = "/C " + FileUtilities.NormalizePath(remixFolder);
        AdvanceProgress(1, "Shaders Command Prepared");
        FileUtilities.RunProcess(simulator.GetShellExecutable().FullName, command, simulator.GetRootFolder().ToString());
        Logger.Log("----->>>" + command + "<<<-------");
    }

    /// <summary>
    /// Creates two Start menu shortcuts when a script is missing from scriptsRoot, then deletes an
    /// obsolete script if present; all names come from ResourceStrings around the kind name. Any
    /// failure is logged only.
    /// </summary>
    private void UpdateShaderScripts(Simulators simulator)
    {
        try
        {
            var scriptsRoot = ResourceStrings.GetString(-489536294);
            var launcherScript = FileUtilities.NormalizePath(FileUtilities.CombinePath(AppContext.Current2.GetInstallRoot(), $"{ResourceStrings.GetString(-489536372)}{simulator.GetKind()}{ResourceStrings.GetString(-489464531)}"));
            var scriptName = $"{ResourceStrings.GetString(-489535664)}{simulator.GetKind()}{ResourceStrings.GetString(-489535672)}";
            if (!File.Exists(FileUtilities.CombinePath(scriptsRoot, $"{ResourceStrings.GetString(-489535685)}{simulator.GetKind()}{ResourceStrings.GetString(-489535728)}")))
            {
                FileUtilities.CreateStartMenuShortcut(launcherScript, $"{ResourceStrings.GetString(-489535729)}{simulator.GetKind()}", launcherScript, scriptName);
                var shaderFolder = FileUtilities.CombinePath(AppContext.Current2.GetInstallRoot(), $"{ResourceStrings.GetString(-489535502)}{simulator.GetKind()}{ResourceStrings.GetString(-489536114)}");
                FileUtilities.CreateStartMenuShortcut(shaderFolder, $"{ResourceStrings.GetString(-489535729)}{simulator.GetKind()}", shaderFolder, $"{ResourceStrings.GetString(-489535664)}{simulator.GetKind()}{ResourceStrings.GetString(-489535563)}");
            }

            var obsoleteScript = FileUtilities.CombinePath(scriptsRoot, $"{ResourceStrings.GetString(-489535577)}{simulator.GetKind()}{ResourceStrings.GetString(-489535614)}");
            if (File.Exists(obsoleteScript))
            {
                File.Delete(obsoleteScript);
            }
        }
        catch (Exception ex)
        {
            Logger.Log("SHADER CLEANUP ERROR:- " + ex);
        }
    }

    /// <summary>
    /// Deletes the extracted folder and, when no custom path is set, the default addon folder, both
    /// recursively; missing folders are skipped and a failed delete is logged.
    /// </summary>
    private void RemoveInstallerFolders(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            if (!AppContext.Current2.IsCustomPathEnabled() && Directory.Exists(AppContext.Current2.GetDefaultAddonPath()))
            {
                Directory.Delete(AppContext.Current2.GetDefaultAddonPath(), true);
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Folder Clean Up Error - " + ex.Message);
        }
    }

    /// <summary>
    /// Returns true when the drive has requiredBytes free, and false after a toast and a blocking
    /// message box otherwise. If the check itself throws, the error is logged and true is returned,
    /// so the install proceeds without a confirmed check.
    /// </summary>
    private bool CheckDriveSpace(string drive, long requiredBytes, string label)
    {
        try
        {
            if (CacheCleaner.HasFreeSpace(drive, requiredBytes))
            {
                Logger.Log("<<< Drive Check Passed and Continuing with Remix Source Folder - " + label + " >>>");
                return true;
            }

            Logger.Log("<<< Drive Check FAILED - " + label + " >>>");
            ToastNotifier.ShowToast(ResourceStrings.GetString(-489535832), $"{ResourceStrings.GetString(-489535859)}{label}{ResourceStrings.GetString(-489531046)}{requiredBytes / 1024L / 1024L / 1024L}{ResourceStrings.GetString(-489531063)}", false);
            MessageBox.Show($"{ResourceStrings.GetString(-489535859)}{label}{ResourceStrings.GetString(-489531046)}{requiredBytes / 1024L / 1024L / 1024L}{ResourceStrings.GetString(-489531076)}", ResourceStrings.GetString(-489531108), MessageBoxButtons.OK);
            return false;
        }
        catch (Exception e)
        {
            Logger.Log("Disk space detection issue - Installation will continue :- " + e.Message);
            Logger.Log(e.ToString(), AppContext.Current2.IsSteamInstall(), false);
        }

        return true;
    }

    /// <summary>
    /// Resets the copied count and recounts the files in folder; the floor of 1 keeps
    /// ReportCopyProgress from dividing by zero when the folder is empty or missing.
    /// </summary>
    private void ResetCopyProgress(string folder)
    {
        copiedFiles = 0;
        totalFiles = CountFiles(folder);
        if (totalFiles <= 0)
        {
            totalFiles = 1;
        }
    }

    /// <summary>
    /// Counts files in all subfolders; a missing folder counts as 0, and "*.*" matches files
    /// without an extension as well.
    /// </summary>
    private int CountFiles(string folder)
    {
        if (!Directory.Exists(folder))
        {
            return 0;
        }

        var searchPattern = "*.*";
        var searchOption = SearchOption.AllDirectories;
        return Directory.GetFiles(folder, searchPattern, searchOption).Length;
    }

    /// <summary>
    /// Maps copies onto 250 to 750: e.g. the 30th file of 120 gives round(30/120 × 500) = 125, so
    /// progress 375. The atomic increment gives concurrent copies distinct counts.
    /// </summary>
    private void ReportCopyProgress(string fileName)
    {
        var value = (int)Math.Round((double)Interlocked.Increment(ref copiedFiles) / totalFiles * 500.0);
        SetProgress(250 + value, "COPIED: " + Path.GetFileName(fileName));
    }

    /// <summary>
    /// Sets progress absolutely, clamped to 0..1000 (e.g. 1200 becomes 1000, -5 becomes 0), and
    /// calls the listener chain while holding the lock, so listeners receive reports one at a time
    /// and in order. The chain is read after locking, so a listener added concurrently takes effect
    /// from the next report.
    /// </summary>
    private void SetProgress(int value, string message)
    {
        var obj = progressLock;
        var lockTaken = false;
        try
        {
            Monitor.Enter(obj, ref lockTaken);
            progress = Math.Max(0, Math.Min(1000, value));
            var callback = progressCallback;
            if (callback == null)
            {
                return;
            }

            // Monitor is reentrant, so a listener that reports progress again on the same thread
            // does not deadlock.
            callback(progress, message);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(obj);
            }
        }
    }
}
