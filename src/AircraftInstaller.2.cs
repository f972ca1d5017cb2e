/*
 * Installs downloaded aircraft add-on archives into a flight simulator. InstallPackage checks free
 * disk space, extracts the archive into a work folder, and copies its subfolders into simulator
 * and app-data locations chosen by aircraft type, simulator type and product category. It then
 * writes registry values and shortcuts and deletes the downloaded files. InstallFromArchive is a
 * separate, shorter path that extracts a module archive and installs it for the current sim type.
 * Both report progress on a 0 to 1000 scale to handlers added with AddProgressHandler: extraction
 * fills 0 to 250, per-file copies in InstallPackage fill 250 to 750, and AddProgress/SetProgress
 * steps move it from there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using AddonManager;


/// <summary>
/// Progress state lives in the instance fields below and is reset to 0 at the start of each
/// install. The two install entry points share that state and the CopyDirectory helper.
/// </summary>
internal sealed class AircraftInstaller
{
    /// <summary>
    /// Denominator used by ReportFileMoved. InitFileCount sets it from the extracted work folder
    /// and never lets it fall below 1, so the division always has a non-zero divisor.
    /// </summary>
    private int totalFileCount;
    /// <summary>
    /// Counts files copied by CopyDirectory. It is incremented atomically in ReportFileMoved and
    /// reset by InitFileCount. Every copy counts, including files copied into several destinations
    /// or taken from outside the work folder, so it can pass totalFileCount.
    /// </summary>
    private int movedFileCount;
    /// <summary>
    /// Guards progress in AddProgress and SetProgress. This stops a read-add-clamp in one from
    /// interleaving with a write-and-notify in the other.
    /// </summary>
    private readonly object progressLock = new object();
    /// <summary>
    /// Current value on the 0 to 1000 scale, which is the value last sent to handlers. It is
    /// written without the lock only where an install resets it to 0.
    /// </summary>
    private int progress;

    /// <summary>
    /// Multicast handler list. It is changed only through the compare-exchange loops below, so
    /// concurrent add and remove calls don't overwrite each other's changes.
    /// </summary>
    private AircraftInstaller.ProgressHandler progressChanged;

    /// <summary>
    /// Builds a new combined delegate and publishes it only if the field still holds the delegate
    /// read before combining. If another thread swapped it in between, CompareExchange returns that
    /// newer value, which becomes the base for the next try. Delegates are immutable, so a
    /// notification already running keeps the list it started with.
    /// </summary>
    public void AddProgressHandler(AircraftInstaller.ProgressHandler handler)
    {
        AircraftInstaller.ProgressHandler current = this.progressChanged;
        AircraftInstaller.ProgressHandler previous;
        do
        {
            previous = current;
            AircraftInstaller.ProgressHandler value = (AircraftInstaller.ProgressHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<AircraftInstaller.ProgressHandler>(ref this.progressChanged, value, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Same retry loop as AddProgressHandler, using Delegate.Remove. Removing a handler that isn't
    /// subscribed leaves the list unchanged. Removing the last one leaves null, which SetProgress
    /// treats as no subscribers.
    /// </summary>
    public void RemoveProgressHandler(AircraftInstaller.ProgressHandler handler)
    {
        AircraftInstaller.ProgressHandler current = this.progressChanged;
        AircraftInstaller.ProgressHandler previous;
        do
        {
            previous = current;
            AircraftInstaller.ProgressHandler value = (AircraftInstaller.ProgressHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<AircraftInstaller.ProgressHandler>(ref this.progressChanged, value, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Runs the whole package install in order: space check, extract, copy by aircraft type, extra
    /// steps by product category, registry writes, temp cleanup, MSFS config cleanup and final
    /// markers. Most steps log and continue on failure. Unguarded CopyDirectory calls,
    /// RegisterProduct and the MSFS config step inside InstallAdditionalFiles can throw out of this
    /// method. index is not read.
    /// </summary>
    public void InstallPackage(Simulator simulator, AddonPackage package, int index, UpdateInfo2 update, ProgressBarBase progressBar)
    {
        // Resets the bar to 0 with a maximum of 1000, the same scale passed to the progress
        // handlers.
        progressBar.ProgressBarValue = 0.0;
        progressBar.ProgressBarMaxValue = 1000.0;
        // A missing simulator or package is logged and the method returns without throwing or
        // touching files. update is dereferenced without a check, so it must be non-null.
        if (simulator == null || package == null)
        {
            FileLogger.Log("No video data for this livery");
        }
        else
        {
            // Stops before any file work, since almost every destination below is built from the
            // install folder.
            if (simulator.GetInstallFolder() == null)
            {
                throw new Exception("Sim Install folder cannot be null; sim not installed");
            }

            string path = AppContext.AppContext.GetActivePath();
            string text = update.GetLocalPath();
            // Replace strips every occurrence of getvoice, not just the first. The stripped path
            // is used for both the archive path and the work-folder name.
            if (text.Contains("getvoice"))
            {
                text = text.Replace("getvoice", string.Empty);
            }

            FileUtilities.NormalizePath(path + "/" + text);
            // Sets the field directly, then SetProgress(0) publishes the reset and the first
            // status message to handlers.
            progress = 0;
            SetProgress(0, "Listing files in downloaded file");
            FileLogger.Log("");
            FileLogger.Log("Starting Download and install of " + package.UiName + " for " + simulator.SimName + " registry value: " + AppContext.AppContext.GetCurrentChannel());
            FileLogger.Log("");
            FileLogger.Log("Sim Executable: " + simulator.GetInstallFolder());
            if (simulator.IsMsfs())
            {
                FileLogger.Log("MSFS Packages folder: " + simulator.GetPackagesFolder());
            }

            FileLogger.Log("");
            // Only MSFS installs get a space check. When the packages folder and the install
            // folder are on the same drive letter, that one drive must hold the larger combined
            // figure and the second check is skipped. Otherwise each drive is checked against its
            // own figure.
            if (simulator.IsMsfs())
            {
                string text3 = SimulatorHelpers.GetDriveLetter(simulator.GetPackagesFolder());
                string text4 = SimulatorHelpers.GetDriveLetter(simulator.GetInstallFolder());
                long num = 16106127360L;
                long bytesrequired_fs = 4724464025L;
                long bytesrequired_fs_addon = 20401094656L;
                if (text4 == text3)
                {
                    num = bytesrequired_fs_addon;
                    bytesrequired_fs = bytesrequired_fs_addon;
                }

                // A failed check has already shown a toast and a blocking message box. The
                // downloaded archive is deleted if present and the install ends. A failed delete
                // is only logged.
                if (!this.CheckFreeSpace(text3, num, "MSFS Packages Folder Drive"))
                {
                    try
                    {
                        if (File.Exists(update.GetArchiveName()))
                        {
                            File.Delete(update.GetArchiveName());
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Log("Failed to delete zip file after failed space check: " + update.GetArchiveName() + " Error: " + ex.Message);
                        FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    }

                    return;
                }

                // Runs only when the two folders are on different drives. It then checks the
                // install drive against the smaller of the two figures.
                if (text4 != text3 && !this.CheckFreeSpace(text4, bytesrequired_fs, "MSFS Executable Folder drive"))
                {
                    try
                    {
                        if (File.Exists(update.GetArchiveName()))
                        {
                            File.Delete(update.GetArchiveName());
                        }
                    }
                    catch (Exception ex2)
                    {
                        FileLogger.Log("Failed to delete zip file after failed space check: " + update.GetArchiveName() + " Error: " + ex2.Message);
                        FileLogger.LogMessage(ex2.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    }

                    return;
                }
            }

            // archivePath is the downloaded zip; text2 is the work folder
            // activePath/package.Name/archive-name-without-extension. For example, active path
            // C:/dl, package Foo and local path Foo_1.zip give C:/dl/Foo/Foo_1/ before
            // NormalizePath.
            string archivePath = FileUtilities.NormalizePath(path + "/" + text);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text);
            string text2 = FileUtilities.NormalizePath(path + "/" + package.Name + "/" + fileNameWithoutExtension + "/");
            // Both inner failure paths throw into the outer catch, which logs a second time, shows
            // a toast and returns. An unreadable or invalid archive therefore never reaches the
            // caller as an exception.
            try
            {
                // The archive is validated before extraction, so a truncated download is reported
                // as invalid rather than failing partway through ExtractArchive.
                if (FileUtilities.IsValidZipArchive(archivePath))
                {
                    try
                    {
                        this.ExtractArchive(archivePath, text2);
                    }
                    catch (Exception extractException)
                    {
                        FileLogger.Log(StringTable.GetString(-489537718) + extractException.Message);
                        FileLogger.LogMessage(extractException.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                        throw new Exception(StringTable.GetString(-489537749) + package.UiName + StringTable.GetString(-489537791));
                    }
                }
                else
                {
                    FileLogger.Log(StringTable.GetString(-489548641) + package.UiName + StringTable.GetString(-489548661));
                    throw new Exception(StringTable.GetString(-489548641) + package.UiName + StringTable.GetString(-489537580));
                }
            }
            catch (Exception installException)
            {
                FileLogger.Log(StringTable.GetString(-489537621) + installException.Message);
                FileLogger.LogMessage(installException.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                ToastNotifier.ShowToast(StringTable.GetString(-489537935), installException.Message, false);
                return;
            }

            // Must run after extraction and before the first CopyDirectory below. It counts the
            // extracted files so ReportFileMoved can spread the copies across the 250 to 750 band.
            this.InitFileCount(text2);
            SetProgress(250, "Extracting");
            FileLogger.Log("Extracting files");
            try
            {
                // Failure here is logged and the copies still go ahead.
                FileUtilities.DeleteMatchedFilePairs(simulator.GetInstallFolder().FullName, text2);
            }
            catch (Exception ex3)
            {
                FileLogger.Log("Exception during ExtractEbzipWithCleanup: " + ex3);
            }

            // Not wrapped in a try. CopyDirectory logs and rethrows, so a work folder without
            // simobjects ends InstallPackage with an exception.
            CopyDirectory(text2 + "\\simobjects\\", simulator.GetInstallFolder().FullName, true);
            FileLogger.Log("Copied simobjects to " + simulator.GetInstallFolder().FullName);
            // Non-MSFS installs also keep a copy of the aircraft folder under the app-data
            // Uninstaller folder.
            if (Directory.Exists(text2 + "\\aircraft\\") && !simulator.IsMsfs())
            {
                CopyDirectory(text2 + "\\aircraft\\", ProductManager.GetAppDataFolder() + "\\Uninstaller\\Aircraft\\", true);
                FileLogger.Log("Copied Aircraft folder for Uninstall");
            }

            // CopyAircraftFolder catches its own errors, so a missing aircraft folder is only
            // logged.
            this.CopyAircraftFolder(simulator, package, text2);
            FileLogger.Log("Modifying json files");
            // The aircraft type picks the extra folders. The A319/A3202/A321 group copies models
            // only on MSFS types, and the SL/Neo group always copies models. Concorde copies three
            // fixed folders, Libs acts only on MSFS types, Spots copies nothing, and any other
            // value throws ArgumentOutOfRangeException.
            switch (package.Aircraft)
            {
                case ProductManager.AircraftType.A319:
                case ProductManager.AircraftType.A3202:
                case ProductManager.AircraftType.A321:
                    this.CopyLiveries(simulator, package, text2);
                    // For MSFS types CopyHighResTextures copies nothing and only attempts its
                    // HighRes file cleanup. The texture folders are copied only for the v4, v5 and
                    // v6 sim types or when HardwarePanel is set.
                    this.CopyHighResTextures(text2, simulator.GetInstallFolder().FullName, simulator.GetSimType());
                    FileLogger.Log("Copying models folder");
                    if (simulator.IsMsfs())
                    {
                        this.CopyModels(simulator, update, text2, package);
                        FileLogger.Log("Copying high resolution textures");
                    }

                    // visualfx is optional here. It is copied to the local app-data uninstaller
                    // folder only if the work folder has it and the sim is an MSFS type.
                    if (Directory.Exists(text2 + "\\visualfx\\") && (simulator.GetSimType() == Simulator.SimType.MSFS || simulator.GetSimType() == Simulator.SimType.MSFS2024))
                    {
                        CopyDirectory(text2 + "\\visualfx\\", FileUtilities.NormalizePath(ProductManager.GetLocalAppDataFolder() + "\\uninstaller\\Visualfx"), true);
                    }

                    break;
                case ProductManager.AircraftType.A320SL2:
                case ProductManager.AircraftType.A321SL:
                case ProductManager.AircraftType.A321Neo:
                case ProductManager.AircraftType.A320Neo2:
                    this.CopyLiveries(simulator, package, text2);
                    FileLogger.Log("Copying models folder");
                    this.CopyModels(simulator, update, text2, package);
                    FileLogger.Log("Copying high resolution textures");
                    this.CopyHighResTextures(text2, simulator.GetInstallFolder().FullName, simulator.GetSimType());
                    // Same optional visualfx copy as in the first aircraft group.
                    if (Directory.Exists(text2 + "\\visualfx\\") && (simulator.GetSimType() == Simulator.SimType.MSFS || simulator.GetSimType() == Simulator.SimType.MSFS2024))
                    {
                        CopyDirectory(text2 + "\\visualfx\\", FileUtilities.NormalizePath(ProductManager.GetLocalAppDataFolder() + "\\uninstaller\\Visualfx"), true);
                    }

                    break;
                case ProductManager.AircraftType.Concorde:
                    // Creates the uninstaller folder for this product if needed. The three copies
                    // that follow don't check that their source exists, so any missing folder
                    // throws out of InstallPackage.
                    if (!Directory.Exists(FileUtilities.NormalizePath(ProductManager.CommonDocumentsFolder + "\\Uninstaller\\WelvaTro_A330")))
                    {
                        Directory.CreateDirectory(FileUtilities.NormalizePath(ProductManager.CommonDocumentsFolder + "\\Uninstaller\\WelvaTro_A330"));
                    }

                    CopyDirectory(text2 + "\\OrbxOpt_NAIAD_AP3D\\", simulator.GetInstallFolder().FullName, true);
                    CopyDirectory(text2 + "\\Models\\", simulator.GetInstallFolder().FullName, true);
                    CopyDirectory(text2 + "\\visualfx\\", FileUtilities.NormalizePath(ProductManager.GetLocalAppDataFolder() + "\\uninstaller\\Visualfx"), true);
                    break;
                case ProductManager.AircraftType.Libs:
                    // For Libs, the non-MSFS sim types skip all copying and an unlisted sim type
                    // throws.
                    switch (simulator.GetSimType())
                    {
                        case Simulator.SimType.FSX:
                        case Simulator.SimType.v4:
                        case Simulator.SimType.v5:
                        case Simulator.SimType.v6:
                            break;
                        case Simulator.SimType.MSFS:
                        case Simulator.SimType.MSFS2024:
                            this.CopyCameraFiles(simulator, text2);
                            FileLogger.Log("Copied Camera");
                            // A failed visualfx copy is logged and skipped, so the install goes on
                            // without it.
                            try
                            {
                                CopyDirectory(text2 + "\\visualfx\\", simulator.GetInstallFolder().FullName + "\\SimObjects\\Airplanes\\FSLTL_A350_Pro\\", true);
                                FileLogger.Log("Copied VisualFX");
                            }
                            catch (Exception ex4)
                            {
                                FileLogger.Log("Unable to copy visualfx - most likely MSFS is running - Error: " + ex4.Message);
                            }

                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                case ProductManager.AircraftType.Spots:
                    break;
            }

            // Runs for every aircraft type. The method decides itself whether links are needed and
            // logs its own failures.
            CreateEffectAliases(simulator, package, simulator.GetInstallFolder().FullName);
            FileLogger.Log("Updating Config files and adding registry keys");
            // The product category picks the follow-up: Basepack copies or patches the base
            // package, Addon adds shortcuts and uninstaller registration, Utility does nothing
            // here, and any other value throws.
            switch (package.ProdType)
            {
                case AddonPackage.ProductCategory.Basepack:
                    // Non-MSFS base packs patch the .air file and the script file in place instead
                    // of copying a package folder.
                    if (!simulator.IsMsfs())
                    {
                        this.PatchAirFile(simulator, update, text2);
                        this.PatchScriptFile(simulator.GetAircraftFolder().FullName ?? string.Empty);
                    }
                    else if (package.IsModular)
                    {
                        CopyDirectory(text2 + "\\" + package.PackageFolder, ModPaths.GetModularPath(simulator, package), true);
                        FileLogger.Log(package.PackageFolder + " copied Modular");
                    }
                    else
                    {
                        // Non-modular MSFS base packs copy the whole SimObjects\Airplanes tree and
                        // create two folders under the simulator folder. They then run both panel
                        // copies, which do nothing unless the sim is MSFS2024 and the package has
                        // Panel.MSFS2024.
                        CopyDirectory(text2 + "\\SimObjects\\Airplanes\\", $"{simulator.GetSimulatorFolder()}\\SimObjects\\Airplanes\\", true);
                        FileLogger.Log("Copied base WelvaTro Package");
                        Directory.CreateDirectory($"{simulator.GetSimulatorFolder()}{StringTable.GetString(-489541412)}");
                        Directory.CreateDirectory($"{simulator.GetSimulatorFolder()}{StringTable.GetString(-489541451)}");
                        this.CopyPanel2024(simulator, package, text2);
                        this.CopyPanelFolder2024(simulator, package, text2);
                    }

                    FileLogger.Log("Adding Additional Files if any");
                    // Runs on all three base-pack branches. For MSFS types it rethrows when the
                    // config step fails, which ends InstallPackage.
                    this.InstallAdditionalFiles(text2, simulator, update, package);
                    FileLogger.Log("Base pack install complete");
                    break;
                case AddonPackage.ProductCategory.Addon:
                    // MCDU shortcuts are made only for the four SL/Neo aircraft types.
                    if (package.Aircraft == ProductManager.AircraftType.A320SL2 || package.Aircraft == ProductManager.AircraftType.A321SL || package.Aircraft == ProductManager.AircraftType.A321Neo || package.Aircraft == ProductManager.AircraftType.A320Neo2)
                    {
                        CreateMcduShortcuts(package, text2, simulator.GetSimType());
                    }

                    // Uninstaller registration runs only for the v4, v5 and v6 sim types. It also
                    // returns early for MSFS types.
                    if (simulator.GetSimType() == Simulator.SimType.v4 || simulator.GetSimType() == Simulator.SimType.v5 || simulator.GetSimType() == Simulator.SimType.v6)
                    {
                        RunUninstallerRegistration(simulator);
                    }

                    break;
                case AddonPackage.ProductCategory.Utility:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Base packs skip this step; Addon and Utility packages run it.
            if (package.ProdType == AddonPackage.ProductCategory.Addon || package.ProdType == AddonPackage.ProductCategory.Utility)
            {
                SimulatorHelpers.CopyPackageDirectories(simulator);
            }

            // Writes the product's registry values before the downloaded files are deleted. It
            // throws for a sim type it doesn't list.
            this.RegisterProduct(AppContext.AppContext, simulator, package, update);
            FileLogger.Log("Added aircraft as utility in registry");
            // Deletes the downloaded files. Without a custom path the whole default download path
            // is removed. With a custom path only this package's subfolder is removed, so other
            // content in that folder stays.
            if (!AppContext.AppContext.IsCustomPathEnabled())
            {
                FileUtil.DeleteDirectoryPath(AppContext.AppContext.GetDefaultPath());
            }
            else
            {
                FileUtil.DeleteDirectoryPath(path + "/" + package.Name + "/");
            }

            try
            {
                // A failure in ApplyAircraftConfig is logged and the install continues.
                SimulatorHelpers.ApplyAircraftConfig(AppContext.AppContext.GetShowAdvancedOptions());
            }
            catch (Exception ex5)
            {
                FileLogger.Log("Unable to find msfs path");
                FileLogger.LogMessage("No .fs>https://downloads.example/releases/latest path found: " + ex5.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }

            // The MSFS source setting picks the cleanup. Single runs RunFullCleanup, Store runs
            // CleanSecondaryInstall, one other listed value runs CleanPrimaryInstall, and any
            // remaining value runs none. StartBackgroundWorker has its own try, so its failure is
            // logged apart. A cleanup failure skips StartBackgroundWorker and goes to the outer
            // catch.
            if (simulator.GetSimType() == Simulator.SimType.MSFS)
            {
                try
                {
                    if (AppContext.AppContext.GetMsfsSource() != ProductManager.StoreKind.Single)
                    {
                        if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Store)
                        {
                            InstallManager.CleanSecondaryInstall(new InstallManager.GameEdition?(InstallManager.GameEdition.Msfs2020), AppContext.AppContext.GetShowAdvancedOptions());
                        }

                        if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Steam)
                        {
                            InstallManager.CleanPrimaryInstall(new InstallManager.GameEdition?(InstallManager.GameEdition.Msfs2020), AppContext.AppContext.GetShowAdvancedOptions());
                        }
                    }
                    else
                    {
                        InstallManager.RunFullCleanup(new InstallManager.GameEdition?(InstallManager.GameEdition.Msfs2020), AppContext.AppContext.GetShowAdvancedOptions());
                    }

                    try
                    {
                        SimulatorHelpers.StartBackgroundWorker();
                        FileLogger.Log("Removed fs.cfg path file for MSFS");
                    }
                    catch (Exception ex6)
                    {
                        FileLogger.Log("Failed to remove fs.cfg path file for MSFS");
                        FileLogger.LogMessage("Error: " + ex6.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    }
                }
                catch (Exception ex7)
                {
                    FileLogger.Log("MSFS Config path could not be added. Error: " + ex7);
                }
            }

            // Same sequence for MSFS2024, reading the separate MSFS2024 source setting and passing
            // the 2024 edition.
            if (simulator.GetSimType() == Simulator.SimType.MSFS2024)
            {
                try
                {
                    if (AppContext.AppContext.GetMsfs2024Source() != ProductManager.StoreKind.Single)
                    {
                        if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Store)
                        {
                            InstallManager.CleanSecondaryInstall(new InstallManager.GameEdition?(InstallManager.GameEdition.Msfs2024), AppContext.AppContext.GetShowAdvancedOptions());
                        }

                        if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Steam)
                        {
                            InstallManager.CleanPrimaryInstall(new InstallManager.GameEdition?(InstallManager.GameEdition.Msfs2024), AppContext.AppContext.GetShowAdvancedOptions());
                        }
                    }
                    else
                    {
                        InstallManager.RunFullCleanup(new InstallManager.GameEdition?(InstallManager.GameEdition.Msfs2024), AppContext.AppContext.GetShowAdvancedOptions());
                    }

                    try
                    {
                        SimulatorHelpers.StartBackgroundWorker();
                        FileLogger.Log("Removed fs.cfg path file for MSFS");
                    }
                    catch (Exception ex8)
                    {
                        FileLogger.Log("Failed to remove fs.cfg path file for MSFS");
                        FileLogger.LogMessage("Error: " + ex8.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    }
                }
                catch (Exception ex9)
                {
                    FileLogger.Log("MSFS Config path could not be added. Error: " + ex9);
                }
            }

            // For non-MSFS Concorde installs, the Simulator DWORD under
            // profile\RegistryName\SimType is set to 1 when HasSufficientMemory is true and to 0
            // otherwise.
            if (package.Aircraft == ProductManager.AircraftType.Concorde && !simulator.IsMsfs())
            {
                if (HardwareInfo.HasSufficientMemory())
                {
                    RegistryHelper.SetRegistryDword(ProductManager.GetProfileFolder() + "\\" + package.RegistryName + "\\" + simulator.GetSimType(), "Simulator", 1);
                }
                else
                {
                    RegistryHelper.SetRegistryDword(ProductManager.GetProfileFolder() + "\\" + package.RegistryName + "\\" + simulator.GetSimType(), "Simulator", 0);
                }
            }

            // Addon and Utility packages on MSFS types get their aircraft files patched, unless
            // the package is modular.
            if ((package.ProdType == AddonPackage.ProductCategory.Addon || package.ProdType == AddonPackage.ProductCategory.Utility) && simulator.IsMsfs() && !package.IsModular)
            {
                SimulatorHelpers.PatchAircraftFiles(true, package.Aircraft, simulator);
            }

            try
            {
                // For non-modular MSFS installs, creates the community folder and writes the flag
                // file when manifest.json is missing. It copies the shared containers folder only
                // when the community copy is absent and the packages-folder source exists. Any
                // failure is logged, not thrown.
                if ((simulator.GetSimType() == Simulator.SimType.MSFS || simulator.GetSimType() == Simulator.SimType.MSFS2024) && !package.IsModular)
                {
                    if (!Directory.Exists(simulator.GetCommunityFolder().FullName))
                    {
                        Directory.CreateDirectory(simulator.GetCommunityFolder().FullName);
                    }

                    if (!File.Exists(FileUtilities.CombinePath(simulator.GetCommunityFolder().FullName, "\\manifest.json")))
                    {
                        SimulatorHelpers.WriteSimulatorFlagFileAlt(simulator.GetGameEdition());
                    }

                    if (!Directory.Exists(FileUtilities.CombinePath(simulator.GetCommunityFolder().FullName, "\\containers") ?? string.Empty) && Directory.Exists(FileUtilities.CombinePath(simulator.GetPackagesFolder().FullName, "\\evderia-common-containers-welvatro")))
                    {
                        CopyDirectory(FileUtilities.CombinePath(simulator.GetPackagesFolder().FullName, "\\evderia-common-containers-welvatro"), FileUtilities.CombinePath(simulator.GetCommunityFolder().FullName, "\\containers") ?? string.Empty, true);
                    }
                }
            }
            catch (Exception ex10)
            {
                FileLogger.Log("Unable to create community folder. Error: " + ex10.Message);
                FileLogger.LogMessage("Unable to create community folder. Error: " + ex10.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }

            // Non-MSFS sims only. DeleteRegistryKey runs first and EnsureRegistryValue then writes
            // Version as the latest server version. Both are in one try, so a failed delete also
            // skips the write.
            if (simulator.GetSimType() != Simulator.SimType.MSFS2024 && simulator.GetSimType() != Simulator.SimType.MSFS)
            {
                string text5 = "SOFTWARE\\Microsoft\\Microsoft Games\\Flight Simulator";
                string text6 = "Default";
                try
                {
                    RegistryHelper.DeleteRegistryKey(text5, text6, package.Is2RegistryName + "\\User Defined");
                    RegistryHelper.EnsureRegistryValue(text5, text6, package.Is2RegistryName + "\\User Defined", "Version", package.LatestServerVersion.ToString());
                }
                catch (Exception ex11)
                {
                    FileLogger.Log("Failure to set registry key, Error: " + ex11);
                }
            }

            // Sets the end value directly, whatever AddProgress steps and file counts reached
            // before.
            SetProgress(1000, "Finished Install");
            if (package.ProdType != AddonPackage.ProductCategory.Utility)
            {
                // Non-utility packages get a marker, created as a directory rather than a file,
                // named after LiveryName. CreateDirectory does not throw if it already exists, so
                // reinstalls pass this step.
                Directory.CreateDirectory(simulator.GetInstallFolder()?.ToString() + "\\" + package.LiveryName + " version number.updateTicker");
            }

            this.ReportInstall(package);
            FileLogger.Log("Download and Install of " + package.UiName);
            FileLogger.Log("");
            FileLogger.Log("");
        }
    }

    /// <summary>
    /// Sends the package and its latest server version to MachineReporter. Any failure, including a
    /// null version, is caught and logged, so reporting can't fail an install.
    /// </summary>
    private void ReportInstall(AddonPackage package)
    {
        try
        {
            string latestServerVersion = package.LatestServerVersion.ToString() ?? "";
            MachineReporter.ReportMachine(package, latestServerVersion, null, "");
        }
        catch (Exception ex)
        {
            FileLogger.Log("Failure with AircraftKey " + ex);
        }
    }

    /// <summary>
    /// Non-MSFS only. Builds a working folder and an executable path from the install folder plus
    /// two table strings, then runs the executable with arguments that wrap the folder path. Errors
    /// are logged, not thrown.
    /// </summary>
    private static void RunUninstallerRegistration(Simulator simulator)
    {
        try
        {
            if (!simulator.IsMsfs())
            {
                string text = FileUtilities.NormalizePath($"{simulator.GetInstallFolder()}{StringTable.GetString(-489459256)}");
                string executable = FileUtilities.NormalizePath($"{simulator.GetInstallFolder()}{StringTable.GetString(-489459290)}");
                string arguments = StringTable.GetString(-489538608) + text + StringTable.GetString(-489476785);
                FileUtilities.RunExecutable(executable, arguments, text);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("Could not update the uninstall directory " + ex);
        }
    }

    /// <summary>
    /// Copies the MCDU dll into the app-data mcdus folder, overwriting any earlier copy. It then
    /// creates a desktop shortcut and a Start menu shortcut to that copy. Creating the folder
    /// happens outside the try, so a failure there propagates. Failures from the copy on are only
    /// logged.
    /// </summary>
    private static void CreateMcduShortcuts(AddonPackage package, string sourcePath, Simulator.SimType simType)
    {
        string text = FileUtilities.NormalizePath(ProductManager.GetAppDataFolder() + "\\uninstaller\\mcdus");
        if (!Directory.Exists(text))
        {
            _ = Directory.CreateDirectory(text);
        }

        try
        {
            string text2 = sourcePath + "//boeingmcdu.dll";
            string text3 = text + "\\boeingmcdu.dll";
            bool overwrite_0 = true;
            File.Copy(text2, text3, overwrite_0);
            string text6 = "SimConnect";
            string text7 = string.Empty;
            string text8 = ProductManager.GetDesktopFolder();
            FileUtilities.CreateShortcut2(package.UiName + "\\" + "\\", text3, text6, text7, text8);
            // MSFS types use the enum name as is for the Start menu group; every other sim type
            // gets a leading v in front of the enum name.
            switch (simType)
            {
                case Simulator.SimType.MSFS:
                case Simulator.SimType.MSFS2024:
                {
                    FileUtilities.CreateStartMenuShortcut(text6, $"{simType}", text3, package.UiName + "\\" + "\\");
                    break;
                }

                default:
                    FileUtilities.CreateStartMenuShortcut(text6, $"v{simType}", text3, package.UiName + "\\" + "\\");
                    break;
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("Could not copy MCDU files to the Uninstall folder " + ex);
        }
    }

    /// <summary>
    /// Runs only when update reports the package as installed. It backs up the simulator's
    /// A350_Pro.air as A350_Pro.orig.air and then overwrites it with the .air from the work folder.
    /// A null air-file folder skips the step silently, and any IO error is logged.
    /// </summary>
    private void PatchAirFile(Simulator simulator, UpdateInfo2 update, string zWorkDir)
    {
        if (update.GetIsInstalled())
        {
            FileLogger.Log("***********************************************************");
            FileLogger.Log("* Copying the two data files for patching the Aircraft Model file *2");
            FileLogger.Log("***********************************************************");
            AddProgress(5, "Patching Aircraft Model files");
            try
            {
                string text = FileUtilities.NormalizePath(zWorkDir + "\\SimObjects\\Airplanes\\A350_Pro\\A350_Pro.air");
                if (simulator.GetAirFileFolder() != null)
                {
                    string text2 = FileUtilities.NormalizePath(simulator.GetAirFileFolder().FullName + "\\A350_Pro.air");
                    string text3 = FileUtilities.NormalizePath(simulator.GetAirFileFolder().FullName + "\\A350_Pro.orig.air");
                    // If no original .air exists, the patched file is still copied in and only a
                    // log line records the missing original.
                    if (File.Exists(text2))
                    {
                        File.Copy(text2, text3, true);
                        FileLogger.Log("Created backup file " + text3);
                    }
                    else
                    {
                        FileLogger.Log("Original .air file not previously saved - this indicates a major issue with the Installation");
                    }

                    // Overwrites any existing file. A re-run therefore also refreshes the backup
                    // from the previously patched file.
                    File.Copy(text, text2, true);
                    FileLogger.Log("Applied patch file " + text2);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log("Unable to patch desired file: " + ex.Message);
                FileLogger.LogMessage("Exception in code: " + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }
        else
        {
            FileLogger.Log("--No Patch needed--");
        }
    }

    /// <summary>
    /// Picks where the package's aircraft folder goes. On MSFS types it goes under
    /// SimObjects\Airplanes\LiveryName, except Libs, which copies nothing. Non-MSFS Concorde takes
    /// its FS2020 folder into SimObjects\Airplanes instead. Other non-MSFS packages copy aircraft
    /// onto the install root. The rethrow from CopyDirectory is caught and logged here.
    /// </summary>
    private void CopyAircraftFolder(Simulator simulator, AddonPackage package, string text)
    {
        try
        {
            if (simulator.IsMsfs())
            {
                if (package.Aircraft != ProductManager.AircraftType.Libs)
                {
                    CopyDirectory(text + "\\aircraft\\", simulator.GetInstallFolder().FullName + "\\SimObjects\\Airplanes\\" + package.LiveryName + "\\", true);
                }
            }
            else if (package.Aircraft == ProductManager.AircraftType.Concorde)
            {
                CopyDirectory(text + "\\FS2020\\", simulator.GetInstallFolder().FullName + "\\SimObjects\\Airplanes\\", true);
            }
            else
            {
                CopyDirectory(text + "\\aircraft\\", simulator.GetInstallFolder().FullName + "\\", true);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("Could not move the Aircraft file to the right folder " + ex.Message);
            FileLogger.LogMessage("Could not move the Aircraft file to the right folder " + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    /// <summary>
    /// Creates symbolic links for N_Scripts.fx on non-MSFS sims only: two links for non-Concorde
    /// aircraft and one for Concorde. On MSFS types it does nothing. Any failure, including missing
    /// rights to create links, is logged and not rethrown.
    /// </summary>
    private static void CreateEffectAliases(Simulator simulator, AddonPackage package, string aircraftDestPath)
    {
        try
        {
            // text is the link target that every alias in this method points at.
            string text = FileUtilities.NormalizePath(FileUtilities.CombinePath(aircraftDestPath, StringTable.GetString(-489540393), "\\N_Scripts.fx"));
            if (package.Aircraft != ProductManager.AircraftType.Concorde && !simulator.IsMsfs())
            {
                string alias3 = FileUtilities.CombinePath(aircraftDestPath, "\\simobjects\\", "\\airplanes\\", StringTable.GetString(-489477567) + package.LiveryName + StringTable.GetString(-489540409), "\\simobjects\\Airplanes\\Concorde\\visualfx", "\\N_Scripts.fx");
                string alias2 = FileUtilities.CombinePath(aircraftDestPath, "\\simobjects\\", "\\airplanes\\", StringTable.GetString(-489477567) + package.LiveryName + StringTable.GetString(-489540406), "\\simobjects\\Airplanes\\Concorde\\visualfx", "\\N_Scripts.fx");
                // Existing files at the link paths are deleted first, so a leftover from an
                // earlier install doesn't block the new link.
                DeleteFileIfExists(alias2);
                DeleteFileIfExists(alias3);
                CreateAlias(alias3, text, FileUtilities.SymbolicLinkFlags.File);
                FileLogger.LogMessage("Added fx alias " + text + " => " + alias3, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                CreateAlias(alias2, text, FileUtilities.SymbolicLinkFlags.File);
                FileLogger.LogMessage("Added fx alias " + text + " => " + alias2, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
            else if (package.Aircraft == ProductManager.AircraftType.Concorde && !simulator.IsMsfs())
            {
                string text2 = FileUtilities.CombinePath(aircraftDestPath, "\\simobjects\\", "\\airplanes\\", "aircraft\\visualfx\\", "\\simobjects\\Airplanes\\Concorde\\visualfx", "\\N_Scripts.fx");
                DeleteFileIfExists(text2);
                CreateAlias(text2, text, FileUtilities.SymbolicLinkFlags.File);
                FileLogger.LogMessage("Added fx alias " + text + " => " + text2, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("Could not update the fx alias " + ex.Message);
            FileLogger.LogMessage("Could not update the fx alias " + ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    /// <summary>
    /// File.Exists is false for a missing path or a directory, so only an existing file is deleted.
    /// </summary>
    private static void DeleteFileIfExists(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Thin wrapper over FileUtilities.CreateSymbolicLink. linkPath is the new link and targetPath
    /// is the file it points to.
    /// </summary>
    private static void CreateAlias(string linkPath, string targetPath, FileUtilities.SymbolicLinkFlags type)
    {
        FileUtilities.CreateSymbolicLink(linkPath, targetPath, type);
    }

    /// <summary>
    /// With HardwarePanel set on a non-MSFS sim, only the Highres folder is copied and the method
    /// returns before the cleanup below. Otherwise the v4, v5 and v6 sim types each copy their own
    /// texture folder, and any other type copies nothing. Each copy adds 5 to progress.
    /// </summary>
    private void CopyHighResTextures(string EVDERIAApath, string SimPath, Simulator.SimType simulatorType)
    {
        if (AppContext.AppContext.HardwarePanel && simulatorType != Simulator.SimType.MSFS && simulatorType != Simulator.SimType.MSFS2024)
        {
            CopyDirectory(EVDERIAApath + "\\Visualfx\\Highres\\", SimPath + "\\SimObjects\\Airplanes\\", true);
            FileLogger.Log("Copied High res texture to SimObjects/Airplanes for priority");
            AddProgress(5, "Copying G0 high resolution texture files");
            return;
        }

        switch (simulatorType)
        {
            case Simulator.SimType.v4:
                CopyDirectory(EVDERIAApath + "\\Visualfx\\HighResAF\\", SimPath + "\\SimObjects\\Airplanes\\", true);
                FileLogger.Log("Copied High res texture to SimObjects/Airplanes for priority");
                AddProgress(5, "Copying AF2 (A32NX) high resolution texture files");
                break;
            case Simulator.SimType.v5:
                CopyDirectory(EVDERIAApath + "\\Visualfx\\HighresHybrid\\", SimPath + "\\SimObjects\\Airplanes\\", true);
                FileLogger.Log("Copied High res texture to SimObjects/Airplanes for priority");
                AddProgress(5, "Copying AF2 (A32NX) high resolution texture files");
                break;
            case Simulator.SimType.v6:
                CopyDirectory(EVDERIAApath + "\\Visualfx\\Highres_FSLMCDU\\", SimPath + "\\SimObjects\\Airplanes\\", true);
                FileLogger.Log("Copied High res texture to SimObjects/Airplanes for priority");
                AddProgress(5, "Copying AF2 (A32NX) high resolution texture files");
                break;
        }

        // Runs on every path except the HardwarePanel return. File.Exists is false for a
        // directory, so only a file at that path is removed, and errors are logged.
        try
        {
            string path = SimPath + "\\SimObjects\\Airplanes\\WelvaTro_Common\\HighRes";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("It is possible your system is using a symbolic link for WelvaTro Common: ");
            FileLogger.LogMessage("It is possible your system is using a symbolic link for WelvaTro Common: " + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    /// <summary>
    /// Copies CamViewCenterPatch over the simulator folder. Failures, including a missing source
    /// folder, are logged and not rethrown.
    /// </summary>
    private void CopyCameraFiles(Simulator simulator, string sourceFolder)
    {
        try
        {
            string path = sourceFolder + "\\CamViewCenterPatch\\";
            CopyDirectory(path, $"{simulator.GetSimulatorFolder()}\\", true);
        }
        catch (Exception ex)
        {
            FileLogger.Log("Could not copy Camera Files " + ex.Message);
            FileLogger.LogMessage("Could not copy Camera Files " + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    /// <summary>
    /// Models always goes to wten32\Models. For non-MSFS sims, and for MSFS Libs packages, it also
    /// goes to wten32_FBW\Models. The copies are not caught, so a missing Models folder throws to
    /// the caller.
    /// </summary>
    private void CopyModels(Simulator simulator, UpdateInfo2 update, string path, AddonPackage package)
    {
        CopyDirectory(path + "\\Models\\", simulator.GetInstallFolder().FullName + "\\wten32\\Models\\", true);
        FileLogger.Log("Copied models folder from Addon to wten32");
        if (simulator.GetSimType() != Simulator.SimType.MSFS)
        {
            if (simulator.GetSimType() != Simulator.SimType.MSFS2024)
            {
                CopyDirectory(path + "\\Models\\", simulator.GetInstallFolder().FullName + "\\wten32_FBW\\Models\\", true);
                FileLogger.Log("Copied models folder from Addon to wten32_FBW");
            }
        }

        if (simulator.IsMsfs() && package.Aircraft == ProductManager.AircraftType.Libs)
        {
            CopyDirectory(path + "\\Models\\", simulator.GetInstallFolder().FullName + "\\wten32_FBW\\Models\\", true);
            FileLogger.Log("Copied models folder from Addon to wten32_FBW");
        }

        // When update marks the fix as required, the cfg file is written fresh. File.Create
        // truncates or creates it and is disposed at once, so AppendText then writes the two lines
        // into an empty file.
        if (update.GetIsRequired())
        {
            FileLogger.Log("Model causes Oveheat faults. Adding Model Tweak...");
            File.Create(simulator.GetInstallFolder().FullName + "\\A320_NEO_Overheat_Fix.cfg").Dispose();
            using (StreamWriter streamWriter = File.AppendText(simulator.GetInstallFolder().FullName + "\\A320_NEO_Overheat_Fix.cfg"))
            {
                streamWriter.WriteLine("[VERSION]");
                streamWriter.WriteLine("major=1");
                streamWriter.Close();
            }

            FileLogger.Log("Model Tweak applied");
        }

        // When the fix is not required, a cfg left by an earlier install is removed, so the file's
        // presence always matches the current update.
        if (!update.GetIsRequired() && File.Exists(simulator.GetInstallFolder().FullName + "\\A320_NEO_Overheat_Fix.cfg"))
        {
            File.Delete(simulator.GetInstallFolder().FullName + "\\A320_NEO_Overheat_Fix.cfg");
        }
    }

    /// <summary>
    /// Modular packages skip the liveries copy. Others copy liveries into the install folder under
    /// LiveryName, and a missing liveries folder throws.
    /// </summary>
    private void CopyLiveries(Simulator simulator, AddonPackage package, string EVDERIAPath)
    {
        if (package.IsModular)
        {
            FileLogger.Log("Modular Addon no need to move literies folder");
            return;
        }

        CopyDirectory(EVDERIAPath + "\\liveries\\", simulator.GetInstallFolder().FullName + "\\" + package.LiveryName + "\\", true);
        FileLogger.Log("Copied Liveries folder to Addon");
    }

    /// <summary>
    /// Runs only on MSFS2024 and only when the work folder has Panel.MSFS2024. It copies that
    /// folder to a location under the simulator folder.
    /// </summary>
    private void CopyPanel2024(Simulator simulator, AddonPackage package, string path)
    {
        if (simulator.GetSimType() == Simulator.SimType.MSFS2024 && Directory.Exists(path + "\\Panel.MSFS2024"))
        {
            string text = path + "\\Panel.MSFS2024";
            string text2 = $"{simulator.GetSimulatorFolder()}{StringTable.GetString(-489535273)}";
            bool overwrite_0 = true;
            CopyDirectory(text, text2, overwrite_0);
            FileLogger.Log("Moved Panel Sim Panel for SimVar MSFS2024 to bxg");
        }
    }

    /// <summary>
    /// Copies the same Panel.MSFS2024 source as CopyPanel2024, under the same conditions, to a
    /// second destination under the simulator folder.
    /// </summary>
    private void CopyPanelFolder2024(Simulator simulator, AddonPackage package, string path)
    {
        if (simulator.GetSimType() == Simulator.SimType.MSFS2024 && Directory.Exists(path + "\\Panel.MSFS2024"))
        {
            string srcDirName = path + "\\Panel.MSFS2024";
            string destDirName = $"{simulator.GetSimulatorFolder()}{StringTable.GetString(-489535352)}";
            bool overwrite_0 = true;
            CopyDirectory(srcDirName, destDirName, overwrite_0);
            FileLogger.Log("Moved Panel Sim Panel for SimVar MSFS2024 to bxg");
        }
    }

    /// <summary>
    /// Copies a folder's files, and with recursive set its subfolders, overwriting existing files.
    /// Each file copied moves progress by ReportFileMoved. Any failure is logged and rethrown, so
    /// the caller decides whether it is fatal. In a recursive copy, each enclosing call logs the
    /// same failure again with its own paths.
    /// </summary>
    public void CopyDirectory(string sourceDir, string destDir, bool recursive)
    {
        try
        {
            // A missing source is logged and thrown as DirectoryNotFoundException, which the catch
            // below logs again and rethrows.
            if (!Directory.Exists(sourceDir))
            {
                FileLogger.Log("Failed to find expected folder " + sourceDir);
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDir);
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(sourceDir);
            if (!directoryInfo.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDir);
            }

            // The destination is created on demand, including missing parent folders.
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            FileInfo[] files = directoryInfo.GetFiles();
            foreach (FileInfo fileInfo in files)
            {
                string text = Path.Combine(destDir, fileInfo.Name);
                // Overwrites any file of the same name in the destination.
                _ = fileInfo.CopyTo(text, true);

                try
                {
                    // Clears ReadOnly on the copy so a later install can overwrite it with CopyTo.
                    // A failure here is logged and doesn't stop the copy.
                    FileAttributes fileAttributes = File.GetAttributes(text);
                    if ((fileAttributes & FileAttributes.ReadOnly) != 0)
                    {
                        File.SetAttributes(text, fileAttributes & ~FileAttributes.ReadOnly);
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Log("Failed to remove ReadOnly attribute from file " + text + ": " + ex.Message);
                    FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                }

                // Progress is reported per file, using the source name in the message.
                ReportFileMoved(fileInfo.FullName);
            }

            if (recursive)
            {
                DirectoryInfo[] directories = directoryInfo.GetDirectories();
                // Each subfolder maps to a same-named folder under destDir, and the recursion
                // always passes true.
                for (int j = 0; j < directories.Length; j++)
                {
                    DirectoryInfo directoryInfo2 = directories[j];
                    string destDirName = Path.Combine(destDir, directoryInfo2.Name);
                    CopyDirectory(directoryInfo2.FullName, destDirName, true);
                }
            }
        }
        catch (Exception ex2)
        {
            // Logs the source and destination before rethrowing, so the log shows the failing pair
            // even when a caller swallows the exception.
            FileLogger.Log(string.Concat(new string[]
            {
                "ERROR: Failed to move files from ",
                sourceDir,
                " to ",
                destDir,
                ": ",
                ex2.Message
            }));
            FileLogger.LogMessage(ex2.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            throw;
        }
    }

    /// <summary>
    /// Writes the product's registry values. These are a list of values under the profile key, then
    /// per-sim values for the sim type: a DWORD, plus pointer and install-path values for the v4,
    /// v5, v6 and MSFS types. The manager argument is not read.
    /// </summary>
    private void RegisterProduct(ProductManager manager, Simulator simulator, AddonPackage package, UpdateInfo2 update)
    {
        _ = update.GetVersion();
        List<string> list = new List<string>();
        string text = ProductManager.GetProfileFolder() + StringTable.GetString(-489462467);
        string text3 = "SOFTWARE\\Microsoft\\Microsoft Games\\Flight Simulator";
        string value = package.RegistryName ?? string.Empty;
        string str_1;
        string a;
        // All three arms build the same pair. str_1 is profile-key\RegistryName\SimType and a is
        // RegistryName\SimType; with RegistryName Foo and sim type v5, a is Foo\v5. An unlisted
        // sim type throws before any registry write.
        switch (simulator.GetSimType())
        {
            default:
                throw new ArgumentOutOfRangeException();
            case Simulator.SimType.v4:
            case Simulator.SimType.v5:
            case Simulator.SimType.v6:
                str_1 = $"{text}\\{value}\\{simulator.GetSimType()}";
                a = $"{value}\\{simulator.GetSimType()}";
                break;
            case Simulator.SimType.MSFS:
            case Simulator.SimType.MSFS2024:
                str_1 = $"{text}\\{value}\\{simulator.GetSimType()}";
                a = $"{value}\\{simulator.GetSimType()}";
                break;
            case Simulator.SimType.FSX:
                str_1 = $"{text}\\{value}\\{simulator.GetSimType()}";
                a = $"{value}\\{simulator.GetSimType()}";
                break;
        }

        string text2 = "Default";
        try
        {
            // A failed delete is taken to mean the key was absent. It is only logged and the
            // writes go on.
            RegistryHelper.DeleteRegistryKey(text3, text2, StringTable.GetString(-489534892));
        }
        catch (Exception)
        {
            FileLogger.LogMessage("No Dlls Directory registry key exists, Adding One", AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }

        // The first entry joins RegistrySubKeyName and the update's version with a dash. For
        // example, Sub and version 1.2.3 give Sub-1.2.3.
        list.Add(package.RegistrySubKeyName + "-" + update.GetVersion());
        if (package.ProdType != AddonPackage.ProductCategory.Utility)
        {
            // Order details are written for every product except Utility.
            list.Add("LatestVersion=" + package.OrderDetails.GetLatestVersion());
            list.Add("LatestAirac=" + package.OrderDetails.GetLatestAirac());
            list.Add("FlightPlan=" + package.OrderDetails.GetFlightPlan());
            list.Add("Sim=" + value + ".FLT");
            // The cycle value is stored as Cycle for non-MSFS packages and as NavDataDate for MSFS
            // ones. The choice uses the package's own SimType, not the simulator's.
            list.Add((package.SimType != Simulator.SimType.MSFS && package.SimType != Simulator.SimType.MSFS2024) ? ("Cycle=" + package.OrderDetails.GetCycle()) : ("NavDataDate=" + package.OrderDetails.GetCycle()));
        }

        // PendingSim is written for every product, after the version and order entries.
        list.Add("PendingSim=" + AppContext.AppContext.GetCurrentChannel());
        RegistryHelper.SetRegistryValues(list, text, true, a);
        // The DWORD value name is the sim type for non-utility packages and empty (the key's
        // default value) for utilities.
        switch (simulator.GetSimType())
        {
            case Simulator.SimType.v4:
            case Simulator.SimType.v5:
            case Simulator.SimType.v6:
                RegistryHelper.SetRegistryDword(str_1, (package.ProdType != AddonPackage.ProductCategory.Utility) ? simulator.GetSimType().ToString() : string.Empty, 1);
                RegistryHelper.WriteRegistryValueWithData(text, "Pointers\\" + simulator.GetSimType(), StringTable.GetString(-489534932), StringTable.GetString(-489487133) + simulator.GetSimType(), simulator.GetSimulatorFolder().FullName);
                RegistryHelper.CreateAndSetRegistryValueChecked(text + StringTable.GetString(-489436838), true, StringTable.GetString(-489534951) + simulator.GetSimType(), simulator.GetInstallFolder() + "\\");
                break;
            case Simulator.SimType.MSFS:
            case Simulator.SimType.MSFS2024:
            {
                string left = FileUtilities.NormalizePath(simulator.GetInstallFolder()?.ToString() + "\\");
                RegistryHelper.SetRegistryDword(str_1, (package.ProdType != AddonPackage.ProductCategory.Utility) ? simulator.GetSimType().ToString() : string.Empty, 1);
                RegistryHelper.CreateAndSetRegistryValueChecked(text + StringTable.GetString(-489436838), true, StringTable.GetString(-489534951) + simulator.GetSimType(), left);
                break;
            }

            case Simulator.SimType.FSX:
                RegistryHelper.SetRegistryDword(str_1, (package.ProdType != AddonPackage.ProductCategory.Utility) ? simulator.GetSimType().ToString() : string.Empty, 1);
                break;
            default:
                ToastNotifier.ShowToast("Sim Incorrect Error", "Sim Detected Incorrectly using base P3Dv5", false);
                FileLogger.Log("Error no Sim detected");
                FileLogger.LogMessage("Sim type as defined by EVDERIA Core is: " + simulator.GetSimType(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                break;
        }
    }

    /// <summary>
    /// Returns an activation result as a string and hands back the package type through the out
    /// parameter. On the test machine GUID it returns -01 without contacting validation. Otherwise
    /// the int from ActivationValidator.Validate becomes the result. Reporting failures are logged
    /// and don't change the result.
    /// </summary>
    public string RunPackageRegistration(AddonPackage package, string signature, out string packageType)
    {
        string text = package.OrderDetails.GetFlightPlan();
        _ = package.OrderDetails.GetCycle();
        string result = "-01";
        // The test GUID short-circuits with a fixed result and package type, so no validation call
        // or machine report is made.
        if (MachineReporter.GetMachineGuid() == "testtest")
        {
            FileLogger.Log("Online Database not Used, checking Registration key");
            FileLogger.Log("aircraftVersion:" + result + "aircraftFile name: " + package.Name + "flightPlan: " + text);
            result = "-01";
            packageType = "fslapackage";
            return result;
        }

        int num = ActivationValidator.Validate(package.Name, package.OrderDetails, MachineReporter.GetMachineGuid(), string.Empty, out packageType);
        result = num.ToString();
        try
        {
            if (result != "Issue Encountered")
            {
                MachineReporter.ReportMachine(package, signature, "fslapackage=" + packageType, null);
                FileLogger.LogMessage("aircraftVersion:" + result + "aircraftFile name: " + package.Name + "flightPlan: " + text, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                FileLogger.LogMessage("Package Type: " + packageType, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
            else
            {
                MachineReporter.ReportMachine(package, signature, "fslapackage=Unknown", null);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("Connection Issue" + ex.Message);
            FileLogger.LogMessage(StringTable.GetString(-489426868) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }

        return result;
    }

    /// <summary>
    /// Rewrites fcu.js line by line with four text replacements. The original is first copied to a
    /// unique backup name and a temp copy, then deleted and written anew from the temp copy. Errors
    /// are logged, and the temp copy is deleted in all cases.
    /// </summary>
    private void PatchScriptFile(string folder)
    {
        string text = "fcu.js";
        string name = "fcu.js";
        // Gives the backup a name that doesn't clash with existing files in the folder, so earlier
        // backups are kept.
        text = FileUtilities.GetUniqueFileName(folder, text);
        string text2 = FileUtilities.CombinePath(folder, name);
        string text3 = FileUtilities.CombinePath(folder, "temp" + "\\" + name);
        string backupPath = FileUtilities.CombinePath(folder, text);
        try
        {
            // The backup and the temp copy both exist before the original is deleted. A failure
            // here or in the copy to temp leaves the original in place.
            File.Copy(text2, backupPath, true);
            File.Copy(text2, text3, true);
            File.Delete(text2);
            using StreamReader streamReader = new StreamReader(text3);
            using StreamWriter streamWriter = new StreamWriter(text2);
            // The reader and writer are using declarations, so both close when the try block ends.
            // That happens before the finally deletes the temp file the reader held open.
            string line;
            while ((line = streamReader.ReadLine()) != null)
            {
                // The four replacements apply in order to each line, so a later pattern can match
                // text inserted by an earlier one.
                string val = line.Replace(StringTable.GetString(-489534348), StringTable.GetString(-489534356))
                    .Replace(StringTable.GetString(-489534395), StringTable.GetString(-489534403))
                    .Replace(StringTable.GetString(-489534446), StringTable.GetString(-489534449))
                    .Replace(StringTable.GetString(-489534215), StringTable.GetString(-489534251));
                streamWriter.WriteLine(val);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("Unable to make changes to fcu.js file: " + ex.Message);
            FileLogger.LogMessage("Unable to make changes to fcu.js file: " + ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
        finally
        {
            File.Delete(text3);
        }
    }

    /// <summary>
    /// Post-install steps for base packs: shortcuts from the work folder, Start menu shortcuts,
    /// crew config, a backup folder, then a per-sim config step. Most steps catch and log their own
    /// errors. UpdateCrewConfig and the MSFS config step can throw to the caller.
    /// </summary>
    private void InstallAdditionalFiles(string extractPath, Simulator simulator, UpdateInfo2 update, AddonPackage package)
    {
        string selectorFolder = FileUtilities.NormalizePath(FileUtilities.CombinePath(ProductManager.GetDataFolder(), "wten32", "wten32_FBW", "Aircraft Selector"));
        string targetFolder = FileUtilities.NormalizePath(FileUtilities.CombinePath(simulator.GetInstallFolder().FullName, StringTable.GetString(-489533578)));
        string simFolder = simulator.GetInstallFolder().FullName;
        try
        {
            Directory.CreateDirectory(selectorFolder);
            // Localisation shortcuts are made only when update reports the package as downloaded.
            // Concorde takes its own shortcut set.
            if (update.GetIsDownloaded() && package.Aircraft != ProductManager.AircraftType.Concorde)
            {
                switch (simulator.GetSimType())
                {
                    case Simulator.SimType.v4:
                    case Simulator.SimType.v5:
                    case Simulator.SimType.v6:
                        CreateLocalisationShortcuts(selectorFolder, targetFolder, extractPath, ProductManager.GetDesktopFolder(), "Cockpit32_");
                        break;
                    case Simulator.SimType.MSFS:
                    case Simulator.SimType.MSFS2024:
                    {
                        // The name prefix depends on the aircraft: A321 and A321SL use Replace_,
                        // A321Neo uses Alt_8.11_, and every other type uses Alt_. The v4, v5 and
                        // v6 branch always uses Cockpit32_.
                        string str = "Alt_";
                        if (package.Aircraft == ProductManager.AircraftType.A321 || package.Aircraft == ProductManager.AircraftType.A321SL)
                        {
                            str = "Replace_";
                        }
                        else if (package.Aircraft == ProductManager.AircraftType.A321Neo)
                        {
                            str = "Alt_8.11_";
                        }

                        CreateLocalisationShortcuts(selectorFolder, targetFolder, extractPath, ProductManager.GetDesktopFolder(), str);
                        break;
                    }
                }
            }
            else if (update.GetIsDownloaded() && package.Aircraft == ProductManager.AircraftType.Concorde)
            {
                CreateConcordeShortcuts(selectorFolder, targetFolder, extractPath, ProductManager.GetDesktopFolder(), StringTable.GetString(-489448243));
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log("Problem copying Core mod: " + ex.Message);
            FileLogger.LogMessage("Problem copying Core mod: " + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }

        try
        {
            // Start menu shortcuts have their own try, so a failure in the desktop shortcuts above
            // doesn't skip them.
            CreateSimShortcuts(simulator, selectorFolder, targetFolder, ProductManager.GetDesktopFolder(), simFolder, package);
        }
        catch (Exception ex2)
        {
            FileLogger.Log("Failed to copy Core mod " + ex2.Message);
            FileLogger.LogMessage("Failed to copy Core mod " + ex2, AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }

        // Not wrapped in a try, so an exception from the crew-config helpers ends this method and
        // InstallPackage.
        UpdateCrewConfig(simulator.GetInstallFolder().FullName);
        try
        {
            // Failure is logged and ignored.
            Directory.CreateDirectory(FileUtilities.CombinePath(ProductManager.CommonDocumentsFolder, "\\tempFolderForVisualFXEdit\\", "\\backup"));
        }
        catch (Exception)
        {
            FileLogger.Log("Unable to create a fake backup folder, as might already exist");
        }

        // text8 is passed as the argument string to the config executable in the v4, v5 and v6
        // branch.
        string text8 = "Core Mod copied to " + simFolder;
        switch (simulator.GetSimType())
        {
            case Simulator.SimType.v4:
            case Simulator.SimType.v5:
            case Simulator.SimType.v6:
                // Runs the same uninstaller executable as RunUninstallerRegistration, then the
                // config executable in the air-file folder. Both are in one try, so a failure in
                // the first skips the second. Either failure is logged.
                try
                {
                    string text9 = simFolder + StringTable.GetString(-489459256);
                    string text10 = FileUtilities.NormalizePath(simFolder + StringTable.GetString(-489459290));
                    text9 = FileUtilities.NormalizePath(text9);
                    string text11 = StringTable.GetString(-489538608) + text9 + StringTable.GetString(-489476785);
                    FileUtilities.RunExecutable(text10, text11, text9);
                    string configExecutable = FileUtilities.NormalizePath(simulator.GetAirFileFolder().FullName + StringTable.GetString(-489538218));
                    FileLogger.Log(string.Concat(new string[]
                    {
                        "&lt;p:",
                        text11,
                        " Return:"
                    }));
                    AddProgress(5, "Patching Aircraft config file");
                    FileUtilities.RunExecutable(configExecutable, text8, simulator.GetAirFileFolder().FullName);
                    FileLogger.Log(StringTable.GetString(-489533879));
                }
                catch (Exception ex3)
                {
                    FileLogger.Log("Editing Model Config File -" + ex3.Message);
                    FileLogger.LogMessage(StringTable.GetString(-489426868) + ex3, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                }

                break;
            case Simulator.SimType.MSFS:
            case Simulator.SimType.MSFS2024:
                try
                {
                    // Passes the running installer's own executable file to ApplyConfigForEdition.
                    // The edition is chosen from the sim type, with MSFS2024 the only one mapped
                    // to the 2024 edition.
                    FileInfo executableFile = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
                    InstallManager.GameEdition edition = InstallManager.GameEdition.Msfs2020;
                    if (simulator.GetSimType() == Simulator.SimType.MSFS2024)
                    {
                        edition = InstallManager.GameEdition.Msfs2024;
                    }

                    InstallManager.ApplyConfigForEdition(StringTable.GetString(-489475364), executableFile, StringTable.GetString(-489533713), new InstallManager.GameEdition?(edition));
                }
                catch (Exception ex4)
                {
                    FileLogger.Log(simulator.GetSimType().ToString() + StringTable.GetString(-489533743));
                    FileLogger.Log(ex4.Message);
                    FileLogger.LogMessage(ex4.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    MessageBox.Show(simulator.GetSimType().ToString() + StringTable.GetString(-489533743), StringTable.GetString(-489537169), MessageBoxButtons.OK);
                    throw;
                }

                break;
        }
    }

    /// <summary>
    /// Updates one value in a config file under folder to the install directory. It then tries to
    /// set a prefixed line to the crew folder. If that setter returns false, two lines (the second
    /// holding the crew folder) are appended to the same file instead.
    /// </summary>
    private void UpdateCrewConfig(string folder)
    {
        FileUtilities.UpdateIniValueMatching(Path.Combine(folder, StringTable.GetString(-489457324)), StringTable.GetString(-489472200), StringTable.GetString(-489457402), StringTable.GetString(-489457397), AppContext.AppContext.InstallDirectory);
        if (!FileUtilities.SetLineValueByPrefixLogged(folder, StringTable.GetString(-489462141), AppContext.AppContext.CrewFolder, StringTable.GetString(-489457324)))
        {
            FileLogger.Log(StringTable.GetString(-489537207));
            FileUtilities.AppendTextToFile(StringTable.GetString(-489463747), folder, StringTable.GetString(-489457324));
            FileUtilities.AppendTextToFile(StringTable.GetString(-489456455) + AppContext.AppContext.CrewFolder, folder, StringTable.GetString(-489457324));
            FileLogger.Log(StringTable.GetString(-489537272));
        }
    }

    /// <summary>
    /// Creates seven shortcuts whose names start with prefix. The last argument alternates between
    /// desktopFolder and targetFolder, and the final pair point at the same selector file with
    /// SimConnect as the third argument. sourceFolder is not read.
    /// </summary>
    private void CreateLocalisationShortcuts(string selectorFolder, string targetFolder, string sourceFolder, string desktopFolder, string prefix)
    {
        FileUtilities.CreateShortcut2(prefix + StringTable.GetString(-489537060), FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537088)), StringTable.GetString(-489537101), string.Empty, desktopFolder);
        FileUtilities.CreateShortcut2(prefix + StringTable.GetString(-489537146), FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537422)), StringTable.GetString(-489537437), string.Empty, desktopFolder);
        FileUtilities.CreateShortcut2(prefix + StringTable.GetString(-489537473), FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537501)), targetFolder, string.Empty, desktopFolder);
        FileUtilities.CreateShortcut2(prefix + StringTable.GetString(-489537060), FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537088)), StringTable.GetString(-489537101), string.Empty, targetFolder + "\\");
        FileUtilities.CreateShortcut2(prefix + StringTable.GetString(-489537146), FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537422)), StringTable.GetString(-489537437), string.Empty, targetFolder + "\\");
        FileUtilities.CreateShortcut2(prefix + "\\" + "\\", FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537520)), "SimConnect", string.Empty, desktopFolder);
        FileUtilities.CreateShortcut2(prefix + "\\" + "\\", FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537520)), "SimConnect", string.Empty, targetFolder);
    }

    /// <summary>
    /// Copies two files from the extracted package into the selector folder, overwriting older
    /// copies, then creates five shortcuts to them. The copies are not caught here, so failures
    /// reach the try in InstallAdditionalFiles.
    /// </summary>
    private void CreateConcordeShortcuts(string selectorFolder, string targetFolder, string sourceFolder, string desktopFolder, string prefix)
    {
        File.Copy(sourceFolder + StringTable.GetString(-489537534), selectorFolder + StringTable.GetString(-489537288), true);
        File.Copy(sourceFolder + StringTable.GetString(-489537321), selectorFolder + StringTable.GetString(-489537343), true);
        FileUtilities.CreateShortcut2(StringTable.GetString(-489537360), FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537501)), targetFolder + StringTable.GetString(-489537364), StringTable.GetString(-489537380), desktopFolder);
        FileUtilities.CreateShortcut2(StringTable.GetString(-489536689), selectorFolder + StringTable.GetString(-489537288), StringTable.GetString(-489536730), string.Empty, targetFolder + StringTable.GetString(-489544202));
        FileUtilities.CreateShortcut2(StringTable.GetString(-489536525), selectorFolder + StringTable.GetString(-489537343), StringTable.GetString(-489536530), string.Empty, targetFolder + StringTable.GetString(-489544202));
        FileUtilities.CreateShortcut2(StringTable.GetString(-489536689), selectorFolder + StringTable.GetString(-489537288), StringTable.GetString(-489536730), string.Empty, desktopFolder);
        FileUtilities.CreateShortcut2(StringTable.GetString(-489536525), selectorFolder + StringTable.GetString(-489537343), StringTable.GetString(-489536530), string.Empty, desktopFolder);
    }

    /// <summary>
    /// Creates Start menu shortcuts grouped under the simulator's name. Concorde gets three fixed
    /// entries and returns. Other aircraft get three entries whose names start with a prefix chosen
    /// below.
    /// </summary>
    private void CreateSimShortcuts(Simulator simulator, string selectorFolder, string targetFolder, string desktopFolder, string simFolder, AddonPackage package)
    {
        if (package.Aircraft == ProductManager.AircraftType.Concorde)
        {
            FileUtilities.CreateStartMenuShortcut(StringTable.GetString(-489536730), simulator.SimName, FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489536577)), StringTable.GetString(-489536689));
            FileUtilities.CreateStartMenuShortcut(StringTable.GetString(-489536530), simulator.SimName, FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489536595)), StringTable.GetString(-489536525));
            FileUtilities.CreateStartMenuShortcut(FileUtilities.CombinePath(targetFolder, StringTable.GetString(-489536609)), simulator.SimName, StringTable.GetString(-489536625), StringTable.GetString(-489537360));
            return;
        }

        string replace_0;
        // The prefix choice here uses package.SimType rather than the simulator's type. Unlike the
        // mapping in InstallAdditionalFiles, A319 gets NotNeo_.
        if (package.SimType == Simulator.SimType.MSFS || package.SimType == Simulator.SimType.MSFS2024)
        {
            replace_0 = "Alt_";
            ProductManager.AircraftType aircraft = package.Aircraft;
            if (aircraft == ProductManager.AircraftType.A321 || aircraft == ProductManager.AircraftType.A321SL)
            {
                replace_0 = "Replace_";
            }
            else if (package.Aircraft == ProductManager.AircraftType.A321Neo)
            {
                replace_0 = "Alt_8.11_";
            }
            else if (package.Aircraft == ProductManager.AircraftType.A319)
            {
                replace_0 = "NotNeo_";
            }
        }
        else
        {
            replace_0 = "Cockpit32_";
        }

        FileUtilities.CreateStartMenuShortcut(StringTable.GetString(-489537101), simulator.SimName, FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537088)), replace_0 + StringTable.GetString(-489537060));
        FileUtilities.CreateStartMenuShortcut(StringTable.GetString(-489537437), simulator.SimName, FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537422)), replace_0 + StringTable.GetString(-489537146));
        FileUtilities.CreateStartMenuShortcut(targetFolder, simulator.SimName, FileUtilities.CombinePath(selectorFolder, StringTable.GetString(-489537501)), replace_0 + StringTable.GetString(-489537473));
    }

    /// <summary>
    /// Maps extraction onto 0 to 250. For example, entry 3 of 12 gives round(3/12*250) =
    /// round(62.5), which Math.Round's default to-even rounding makes 62. A total of 0 or less is
    /// treated as 1, so the division stays finite.
    /// </summary>
    public void ReportExtractProgress(int current, int total, string entryName)
    {
        if (total <= 0)
        {
            total = 1;
        }

        int num = (int)Math.Round(current / (double)total * 250.0);
        SetProgress(num, "Extracting " + Path.GetFileName(entryName));
    }

    /// <summary>
    /// Extracts every entry of the zip under zPathTarget, creating folders as needed and
    /// overwriting existing files. After each entry it reports progress in the 0 to 250 band. An
    /// entry whose resolved path falls outside the target throws InvalidDataException and stops
    /// extraction. Entries already written stay on disk.
    /// </summary>
    public void ExtractArchive(string zip, string zPathTarget)
    {
        _ = Directory.CreateDirectory(zPathTarget);
        // The trailing separator makes the prefix test exact. With root C:\work\ an entry
        // resolving to C:\work2\x fails the test, whereas a root of C:\work would have matched it.
        string root = Path.GetFullPath(zPathTarget);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            root += Path.DirectorySeparatorChar;
        }

        using (ZipArchive zipArchive = ZipFile.OpenRead(zip))
        {
            int entries_0 = zipArchive.Entries.Count;
            int zProgressThrottle = 0;
            foreach (ZipArchiveEntry zipArchiveEntry in zipArchive.Entries)
            {
                // GetFullPath resolves .. segments, so an entry like ..\x is checked by where it
                // actually lands. The comparison ignores case, as Windows paths do.
                string fullRoot = Path.GetFullPath(Path.Combine(root, zipArchiveEntry.FullName));
                if (!fullRoot.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException("Invalid zip entry " + zipArchiveEntry.FullName);
                }

                // An entry with an empty Name is a folder entry, since its FullName ends in a
                // separator, so only the folder is created.
                if (string.IsNullOrWhiteSpace(zipArchiveEntry.Name))
                {
                    _ = Directory.CreateDirectory(fullRoot);
                }
                else
                {
                    // Parent folders are created first, because ExtractToFile doesn't create them.
                    string directoryName = Path.GetDirectoryName(fullRoot);
                    if (!string.IsNullOrWhiteSpace(directoryName))
                    {
                        _ = Directory.CreateDirectory(directoryName);
                    }

                    zipArchiveEntry.ExtractToFile(fullRoot, true);
                }

                // Counts entries, not bytes, so one large file moves the bar as far as one small
                // one.
                zProgressThrottle++;
                ReportExtractProgress(zProgressThrottle, entries_0, zipArchiveEntry.FullName);
            }
        }
    }

    /// <summary>
    /// Adds amount to the current value under the lock, clamps it to 0..1000 and notifies handlers
    /// while still holding the lock. For example, 998 plus 5 gives 1000. Handlers run on the
    /// calling thread before the lock is released.
    /// </summary>
    private void AddProgress(int amount, string message)
    {
        object obj = progressLock;
        bool lockTaken_0 = false;
        try
        {
            Monitor.Enter(obj, ref lockTaken_0);
            progress += amount;
            if (progress < 0)
            {
                progress = 0;
            }

            if (progress > 1000)
            {
                progress = 1000;
            }

            progressChanged?.Invoke(progress, message);
        }
        finally
        {
            if (lockTaken_0)
            {
                Monitor.Exit(obj);
            }
        }
    }

    /// <summary>
    /// Installs a module archive: extracts it under the active path into a folder named after the
    /// archive, installs the module files for the sim type, adds shortcuts and deletes the
    /// temporary folders. Progress is reset to 0, and any exception is caught with only its message
    /// logged, so callers can't tell success from failure.
    /// </summary>
    public void InstallFromArchive(Simulator simulator, UpdateInfo2 update)
    {
        try
        {
            progress = 0;
            SetProgress(0, "Starting to Download ");
            string activePath = AppContext.AppContext.GetActivePath();
            string zText = FileUtilities.NormalizePath(activePath + "/" + update.GetLocalPath());
            string zPackageName = Path.GetFileNameWithoutExtension(zText);
            string zPaths = FileUtilities.CombinePath(activePath, zPackageName);
            // Creates the extraction folder before validating the archive, so an invalid archive
            // leaves this empty folder behind.
            _ = Directory.CreateDirectory(zPaths);
            AddProgress(1, "Completed Download - extracting file to ");
            // An invalid archive is logged and ends the install before extraction, skipping the
            // cleanup at the end.
            if (!FileUtilities.IsValidZipArchive(zText))
            {
                FileLogger.Log("Insufficient disk space to install package");
                return;
            }

            // ExtractArchive moves progress to an absolute 0 to 250, and the later AddProgress
            // calls count up from where extraction left it.
            ExtractArchive(zText, zPaths);
            AddProgress(10, "Tidying up temporary directories");
            // Any throw from here, such as a missing folder in the extracted archive, skips the
            // shortcut and cleanup steps. The catch below only logs it.
            InstallSimulatorModule(simulator, zPaths, update.GetVersion());
            CreateModuleShortcuts(simulator);
            CleanUpTemporaryFolders(zPaths);
        }
        catch (Exception ex)
        {
            FileLogger.Log("Issue while extracting and installing files: " + ex.Message);
        }
    }

    /// <summary>
    /// Writes two string values, the current channel and the version, under a subkey named after
    /// the sim. It also sets a DWORD of 1 as the default value of InstalledData\simKey under the
    /// same profile key.
    /// </summary>
    private void WriteInstalledDataKeys(string simName, Version version)
    {
        string text = ProductManager.GetProfileFolder() + StringTable.GetString(-489536197);
        string text2 = "InstalledData";
        string simKey = StringTable.GetString(-489536213) + simName;
        string str_1 = "VersionSeen";
        string text3 = "EVDERIAJetDataVersion";
        string text4 = version.ToString();
        RegistryHelper.WriteRegistryStringValue(text, simKey, text3, AppContext.AppContext.GetCurrentChannel().ToString());
        RegistryHelper.WriteRegistryStringValue(text, simKey, str_1, text4);
        RegistryHelper.SetRegistryDword(text + "\\" + text2 + "\\" + simKey, string.Empty, 1);
    }

    /// <summary>
    /// Copies the module files for the sim type from the extracted archive into an app folder and
    /// the simulator folder. It then records the install in the registry and runs the simulator's
    /// executable with an argument naming the copied module folder. Copy failures throw, so the
    /// registry keys and the executable run happen only after every copy has succeeded.
    /// </summary>
    private void InstallSimulatorModule(Simulator simulator, string extractPath, Version version)
    {
        string registryInstallPath = AppContext.AppContext.GetRegistryInstallPath();
        // The module folder's name ends with the sim type, so each sim type gets its own folder
        // under the registry install path.
        string moduleFolder = FileUtilities.CombinePath(registryInstallPath, StringTable.GetString(-489536252) + simulator.GetSimType());
        AddProgress(1, "Copying activation files to client temporary location");
        AddProgress(1, "Updating Dlls.xml file to use updated or required version of module");
        string simulatorModuleFolder = FileUtilities.CombinePath(simulator.GetSimulatorFolder().ToString(), StringTable.GetString(-489549048));
        Directory.CreateDirectory(moduleFolder);
        Directory.CreateDirectory(simulatorModuleFolder);
        AddProgress(10, StringTable.GetString(-489536062));
        string separator = StringTable.GetString(-489429188);
        string simType = simulator.GetSimType().ToString();
        // Source paths follow extractPath, separator, sim type, separator, then the item name. The
        // archive is therefore expected to hold one top-level folder per sim type.
        CopyDirectory(FileUtilities.CombinePath(extractPath, separator, simType, separator, StringTable.GetString(-489536067)), moduleFolder, true);
        string configFileName = StringTable.GetString(-489536081) + simulator.GetSimType() + StringTable.GetString(-489536114);
        File.Copy(FileUtilities.CombinePath(extractPath, separator, simType, separator, configFileName), FileUtilities.CombinePath(moduleFolder, configFileName), true);
        File.Copy(FileUtilities.CombinePath(extractPath, separator, simType, separator, StringTable.GetString(-489536395)), FileUtilities.CombinePath(moduleFolder, StringTable.GetString(-489536395)), true);
        CopyDirectory(FileUtilities.CombinePath(extractPath, separator, simType, separator, StringTable.GetString(-489549048)), simulatorModuleFolder, true);
        WriteInstalledDataKeys(simType, version);
        string arguments = StringTable.GetString(-489536418) + FileUtilities.NormalizePath(simulatorModuleFolder);
        AddProgress(1, "Patching Aircraft config file");
        // Runs with the simulator folder as working folder, after all files are in place and the
        // keys are written.
        FileUtilities.RunExecutable(simulator.GetExecutableFile().FullName, arguments, simulator.GetSimulatorFolder().ToString());
        FileLogger.Log(StringTable.GetString(-489536265) + arguments + " Return:");
    }

    /// <summary>
    /// Creates two Start menu shortcuts, one to the module folder and one to its config file, only
    /// when a shortcut file for this sim type is missing from the shortcut folder. It then deletes
    /// an obsolete shortcut if present. Errors are logged.
    /// </summary>
    private void CreateModuleShortcuts(Simulator simulator)
    {
        try
        {
            string shortcutFolder = StringTable.GetString(-489536294);
            string moduleFolder = FileUtilities.NormalizePath(FileUtilities.CombinePath(AppContext.AppContext.GetRegistryInstallPath(), StringTable.GetString(-489536372) + simulator.GetSimType() + StringTable.GetString(-489464531)));
            string shortcutName = StringTable.GetString(-489535664) + simulator.GetSimType() + StringTable.GetString(-489535672);
            // Checking one shortcut file keeps reinstalls from adding duplicate Start menu
            // entries.
            if (!File.Exists(FileUtilities.CombinePath(shortcutFolder, StringTable.GetString(-489535685) + simulator.GetSimType() + StringTable.GetString(-489535728))))
            {
                FileUtilities.CreateStartMenuShortcut(moduleFolder, StringTable.GetString(-489535729) + simulator.GetSimType(), moduleFolder, shortcutName);
                string configPath = FileUtilities.CombinePath(AppContext.AppContext.GetRegistryInstallPath(), StringTable.GetString(-489535502) + simulator.GetSimType() + StringTable.GetString(-489536114));
                FileUtilities.CombinePath(shortcutFolder, StringTable.GetString(-489535664) + simulator.GetSimType() + StringTable.GetString(-489535545));
                FileUtilities.CreateStartMenuShortcut(configPath, StringTable.GetString(-489535729) + simulator.GetSimType(), configPath, StringTable.GetString(-489535664) + simulator.GetSimType() + StringTable.GetString(-489535563));
            }

            string obsoleteShortcut = FileUtilities.CombinePath(shortcutFolder, StringTable.GetString(-489535577) + simulator.GetSimType() + StringTable.GetString(-489535614));
            if (File.Exists(obsoleteShortcut))
            {
                File.Delete(obsoleteShortcut);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489535607) + ex?.ToString());
        }
    }

    /// <summary>
    /// Deletes the extraction folder and, when no custom path is set, the whole default download
    /// path. Failures are logged so cleanup never fails the install.
    /// </summary>
    private void CleanUpTemporaryFolders(string APath)
    {
        try
        {
            if (Directory.Exists(APath))
            {
                Directory.Delete(APath, true);
            }

            if (!AppContext.AppContext.IsCustomPathEnabled() && Directory.Exists(AppContext.AppContext.GetDefaultPath()))
            {
                Directory.Delete(AppContext.AppContext.GetDefaultPath(), true);
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489535942) + ex.Message);
        }
    }

    /// <summary>
    /// Returns true when the drive has at least the required bytes. On a shortfall it shows a toast
    /// and a blocking message box and returns false. If the check itself throws, it logs and
    /// returns true, so the install goes ahead.
    /// </summary>
    private bool CheckFreeSpace(string targetDrive, long bytesrequired_fs, string whichFolderIsFull)
    {
        try
        {
            if (SimulatorHelpers.HasEnoughFreeSpace(targetDrive, bytesrequired_fs))
            {
                FileLogger.Log("Space check: OK, target folder " + whichFolderIsFull + " has sufficient space");
                return true;
            }

            FileLogger.Log("Space check: FAILED, target folder " + whichFolderIsFull + " does not have sufficient space");
            ToastNotifier.ShowToast("Out of Disk space for ", string.Concat(new string[]
            {
                "Error: Insufficient Space: At least ",
                whichFolderIsFull,
                " requires at least ",
                $"{bytesrequired_fs / 1024L / 1024L / 1024L}",
                " GB free to install this product"
            }), false);
            MessageBox.Show(string.Concat(new string[]
            {
                "Error: Insufficient Space: At least ",
                whichFolderIsFull,
                " requires at least ",
                $"{bytesrequired_fs / 1024L / 1024L / 1024L}",
                " GB free to install this product\nExiting program"
            }), "Free up Some Disk Space", MessageBoxButtons.OK);
            return false;
        }
        catch (Exception ex)
        {
            FileLogger.Log("Could not check free space on the target drive " + ex.Message);
            FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            return true;
        }
    }

    /// <summary>
    /// Resets the moved count and sets the total from a recursive file count of the work folder. An
    /// empty or missing folder gives 1, so ReportFileMoved never divides by zero.
    /// </summary>
    private void InitFileCount(string zPath)
    {
        movedFileCount = 0;
        totalFileCount = CountFiles(zPath);
        if (totalFileCount <= 0)
        {
            totalFileCount = 1;
        }
    }

    /// <summary>
    /// Counts files in all subfolders; folders themselves don't count. A missing folder counts as
    /// 0.
    /// </summary>
    private int CountFiles(string zPath)
    {
        if (!Directory.Exists(zPath))
        {
            return 0;
        }

        return Directory.GetFiles(zPath, "*", SearchOption.AllDirectories).Length;
    }

    /// <summary>
    /// Maps copies onto 250 to 750. For example, the 50th file of 200 gives round(50/200*500) =
    /// 125, so progress becomes 375. Because the count covers every CopyDirectory call, the sum can
    /// pass 750; SetProgress caps it at 1000.
    /// </summary>
    private void ReportFileMoved(string zPath)
    {
        int num = (int)Math.Round(Interlocked.Increment(ref movedFileCount) / (double)totalFileCount * 500.0);
        SetProgress(250 + num, "Moving " + Path.GetFileName(zPath));
    }

    /// <summary>
    /// Replaces progress with value clamped to 0..1000; for example, 1200 becomes 1000 and -5
    /// becomes 0. It then notifies handlers under the lock. The handler list is read into a local
    /// once, so a concurrent RemoveProgressHandler can't change it between the null check and the
    /// call.
    /// </summary>
    private void SetProgress(int value, string message)
    {
        object obj = progressLock;
        bool lockTaken_0 = false;
        try
        {
            Monitor.Enter(obj, ref lockTaken_0);
            int num = Math.Max(0, Math.Min(1000, value));
            progress = num;
            AircraftInstaller.ProgressHandler handler = progressChanged;
            if (handler == null)
            {
                return;
            }

            handler(progress, message);
        }
        finally
        {
            if (lockTaken_0)
            {
                Monitor.Exit(obj);
            }
        }
    }

    /// <summary>
    /// Receives a progress value from 0 to 1000 and a status message. It is called while
    /// progressLock is held.
    /// </summary>
    public delegate void ProgressHandler(int progress, string message);
}
