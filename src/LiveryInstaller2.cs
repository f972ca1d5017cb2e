/*
 * Installs aircraft livery add-ons for flight simulators from zip archives. Install looks at the
 * component's source kind and takes one of two paths. A livery source goes through
 * InstallAircraft: it extracts the archive into the addon path, copies livery and texture folders
 * (or, for modular products, one livery folder) into the simulator, writes config and layout
 * files, records the install in the registry and reports progress. A package source goes through
 * ExtractAndInstall: it extracts into a scratch folder, copies per-variant folders, registers the
 * package in the registry and deletes the scratch folder. CopyDirectory is the copy routine both
 * paths use, and every ReportProgress call adds to the shared Progress counter, which nothing in
 * this class resets.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Launcher;

/// <summary>
/// Holds no per-install state apart from the Progress counter and the subscribed progress handlers,
/// so one instance reused for several installs keeps adding to the same counter.
/// </summary>
public sealed class LiveryInstaller2
{
    /// <summary>
    /// Running total raised only through ReportProgress. InstallAircraft adds to it in steps of 5
    /// and then of 10 until it reaches at least 100. It is a public field, so a caller can read or
    /// reset it between installs.
    /// </summary>
    public int Progress;

    /// <summary>
    /// Computed once per instance: the application's default addon path joined with a resource
    /// suffix, then normalized.
    /// </summary>
    private readonly string defaultAddonFolder = FileUtilities.NormalizePath(string.Concat(AppContext.Current2.GetDefaultAddonPath(), ResourceStrings.GetString(-489442710)));

    /// <summary>
    /// Private, so subscribers can attach only through AddProgressHandler and
    /// RemoveProgressHandler.
    /// </summary>
    private event ProgressHandler ProgressChanged;

    /// <summary>
    /// The progress argument is the cumulative Progress value after the increment, not the amount
    /// added by that step.
    /// </summary>
    public delegate void ProgressHandler(int progress, string message);

    public void AddProgressHandler(ProgressHandler handler)
    {
        ProgressChanged += handler;
    }

    public void RemoveProgressHandler(ProgressHandler handler)
    {
        ProgressChanged -= handler;
    }

    /// <summary>
    /// Resets the observer's progress bar before dispatching. A livery source requires the product
    /// context to be an AircraftInstaller2, or the cast throws. Source kinds other than Livery and
    /// Package do nothing.
    /// </summary>
    public void Install(ComponentInstaller component, Simulators simulator, PackageInfo package)
    {
        component.Observer.ProgressBarValue = 0d;
        InstallerBase.SourceKind kind = component.GetSourceKind();
        if (kind == InstallerBase.SourceKind.Livery)
        {
            InstallAircraft((AircraftInstaller2)component.GetProductContext(), simulator, package);
        }
        else if (kind == InstallerBase.SourceKind.Package)
        {
            ExtractAndInstall(component, simulator, package);
        }
    }

    public void ExtractAndInstall(ComponentInstaller component, Simulators simulator, PackageInfo package)
    {
        string addonPath = AppContext.Current2.ResolveAddonPath();
        string archivePath = FileUtilities.CombinePath(addonPath, package.GetFullPath());
        string archiveName = Path.GetFileNameWithoutExtension(archivePath);
        string extractFolder = FileUtilities.CombinePath(addonPath, archiveName);
        // Deletes any previous scratch folder so that files from an earlier run do not mix into
        // this extraction.
        if (Directory.Exists(extractFolder))
        {
            Directory.Delete(extractFolder, true);
        }
        Directory.CreateDirectory(extractFolder);
        // ValidateArchive throws InvalidOperationException itself on a bad archive, so that is the
        // exception callers see.
        if (!ValidateArchive(archivePath))
        {
            throw new Exception(ResourceStrings.GetString(-489429936));
        }
        ExtractArchive(archivePath, extractFolder);
        // Variants are copied before the registry entry is written, so an exception from
        // InstallVariants leaves the package unregistered.
        InstallVariants(component, extractFolder);
        // The simulator kind's enum name is passed as the name used in registry key and value
        // names.
        RegisterPackage(component.GetComponent().GetKind().ToString(), component);
        // Reached only when nothing above threw. After a failure the scratch folder stays on disk
        // until the next run deletes it at the start.
        if (Directory.Exists(extractFolder))
        {
            Directory.Delete(extractFolder, true);
        }
    }

    /// <summary>
    /// Two branches. MSFS kinds copy whole folders into the component's package folder and return.
    /// Any other kind installs up to five variants according to the aircraft's flags. Any exception
    /// is logged twice, once as a message and once as full detail, and then rethrown.
    /// </summary>
    private void InstallVariants(ComponentInstaller component, string extractFolder)
    {
        try
        {
            // The cast yields null when the product context is null. Only the non-MSFS branch
            // checks for that.
            AircraftPackage aircraft = (AircraftPackage)component.GetProductContext();
            if (component.GetComponent().GetKind() == Simulators.SimulatorKind.MSFS || component.GetComponent().GetKind() == Simulators.SimulatorKind.MSFS2024)
            {
                Simulators.SimulatorKind kind = component.GetComponent().GetKind();
                if (kind == Simulators.SimulatorKind.MSFS || kind == Simulators.SimulatorKind.MSFS2024)
                {
                    // When the marker file is absent from the selected simulator's package folder,
                    // it is created before copying.
                    if (!File.Exists(FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetPackageFolder().FullName, ResourceStrings.GetString(-489479001))))
                    {
                        CacheCleaner.CreateChangeLog(component.GetComponent().GetCachePath());
                    }
                    // Copies from the selected simulator's official folder only when the target
                    // subfolder does not exist yet and the source does. An existing copy in the
                    // package folder is therefore never refreshed here.
                    if (!Directory.Exists(FileUtilities.CombinePath(component.GetComponent().GetPackageFolder().FullName, ResourceStrings.GetString(-489462034)) ?? string.Empty) && Directory.Exists(FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetOfficialFolder().FullName, ResourceStrings.GetString(-489429821))))
                    {
                        CopyDirectory(FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetOfficialFolder().FullName, ResourceStrings.GetString(-489429821)), FileUtilities.CombinePath(component.GetComponent().GetPackageFolder().FullName, ResourceStrings.GetString(-489462034)) ?? string.Empty, true);
                    }
                    // The existence test includes the airline ICAO folder, but the copy takes its
                    // parent folder. Every airline folder extracted there is copied whenever this
                    // airline's folder exists.
                    if (Directory.Exists(string.Concat(extractFolder, ResourceStrings.GetString(-489429871), aircraft.AirlineIcao)))
                    {
                        CopyDirectory(string.Concat(extractFolder, ResourceStrings.GetString(-489429871)), component.GetComponent().GetPackageFolder().FullName ?? string.Empty, true);
                    }
                }
                // MSFS kinds stop here, so the flag-driven variant installation below applies only
                // to other simulators.
                return;
            }

            // Passed to every InstallVariant call as the destination for optional extras, relative
            // to the simulator's root folder.
            string targetFolder = ResourceStrings.GetString(-489429778);
            // For non-MSFS kinds, a missing aircraft package returns quietly without copying
            // anything.
            if (aircraft == null)
            {
                return;
            }
            // Each flag is tested on its own, so one call can install several variants, always in
            // this fixed order. A variant whose source folder is absent is skipped inside
            // InstallVariant.
            if (aircraft.GetIsEnabled())
            {
                InstallVariant(aircraft, extractFolder, ResourceStrings.GetString(-489483388), targetFolder, component.GetRetryCount());
            }
            if (aircraft.GetIsRemovable())
            {
                InstallVariant(aircraft, extractFolder, ResourceStrings.GetString(-489455582), targetFolder, component.GetRetryCount());
            }
            if (aircraft.GetIsHidden())
            {
                InstallVariant(aircraft, extractFolder, ResourceStrings.GetString(-489480316), targetFolder, component.GetRetryCount());
            }
            if (aircraft.GetIsSelected())
            {
                InstallVariant(aircraft, extractFolder, ResourceStrings.GetString(-489454546), targetFolder, component.GetRetryCount());
            }
            if (aircraft.GetIsLocked())
            {
                InstallVariant(aircraft, extractFolder, ResourceStrings.GetString(-489453622), targetFolder, component.GetRetryCount());
            }
        }
        catch (Exception ex)
        {
            Logger.Log(string.Concat(ResourceStrings.GetString(-489429887), ex.Message));
            Logger.Log($"{ResourceStrings.GetString(-489429887)}{ex}", AppContext.Current2.IsSteamInstall(), false);
            // Rethrowing stops ExtractAndInstall before RegisterPackage, so a failed copy is never
            // recorded in the registry.
            throw;
        }
    }

    /// <summary>
    /// Copies one variant's required subfolders, its optional extras and, when the aircraft has a
    /// revision, a revision overlay. Paths are built from the model folder, the airline ICAO and
    /// the variant name.
    /// </summary>
    private void InstallVariant(AircraftPackage aircraft, string extractFolder, string variant, string targetFolder, int retryCount)
    {
        string modelFolder = $"{ResourceStrings.GetString(-489477567)}{aircraft.GetModel()}";
        string simObjectsPath = FileUtilities.CombinePath(FileUtilities.CombinePath(ResourceStrings.GetString(-489429143), modelFolder), ResourceStrings.GetString(-489429171));
        string sourceFolder = FileUtilities.CombinePath(extractFolder, ResourceStrings.GetString(-489429188), aircraft.AirlineIcao, variant);
        string airlineFolder = FileUtilities.CombinePath(extractFolder, ResourceStrings.GetString(-489429188), aircraft.AirlineIcao);
        string destination = FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetRootFolder().FullName, simObjectsPath, aircraft.AirlineIcao, variant);
        // The variant passed for IsEnabled is the base variant. Its files sit directly in the
        // airline folder and install into the airline folder under the SimObjects path, not into a
        // variant subfolder.
        if (variant == ResourceStrings.GetString(-489483388))
        {
            sourceFolder = FileUtilities.CombinePath(extractFolder, ResourceStrings.GetString(-489429188), aircraft.AirlineIcao);
            destination = FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetRootFolder().FullName, simObjectsPath, aircraft.AirlineIcao);
        }
        // A variant folder missing from the archive is skipped without error. Only missing
        // required subfolders inside an existing variant folder raise an exception.
        if (!Directory.Exists(sourceFolder))
        {
            return;
        }
        // These two subfolders are required. CopyRequired throws when either is missing, and
        // InstallVariants then logs and rethrows.
        CopyRequired(FileUtilities.CombinePath(sourceFolder, ResourceStrings.GetString(-489429202), ResourceStrings.GetString(-489459260)), FileUtilities.CombinePath(destination, ResourceStrings.GetString(-489429202), ResourceStrings.GetString(-489459260)));
        CopyRequired(FileUtilities.CombinePath(sourceFolder, ResourceStrings.GetString(-489429229)), FileUtilities.CombinePath(destination, ResourceStrings.GetString(-489429229)));

        // Each known variant maps to its own aircraft flag, which decides whether an extras folder
        // is copied. A variant string matching none of the five gets no extras.
        bool hasExtras;
        if (variant == ResourceStrings.GetString(-489455582))
        {
            hasExtras = aircraft.GetIsOptional();
        }
        else if (variant == ResourceStrings.GetString(-489483388))
        {
            hasExtras = aircraft.GetIsPreview();
        }
        else if (variant == ResourceStrings.GetString(-489480316))
        {
            hasExtras = aircraft.GetIsDownloaded();
        }
        else if (variant == ResourceStrings.GetString(-489454546))
        {
            hasExtras = aircraft.GetIsExtracted();
        }
        else if (variant == ResourceStrings.GetString(-489453622))
        {
            hasExtras = aircraft.GetIsPatched();
        }
        else
        {
            hasExtras = false;
        }

        if (hasExtras)
        {
            // The extras folder sits beside the variant folders in the airline folder. Its name is
            // the variant name plus a resource suffix, and it copies to targetFolder under the
            // simulator root.
            CopyRequired(FileUtilities.CombinePath(airlineFolder, variant + ResourceStrings.GetString(-489429244)), FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetRootFolder().FullName, targetFolder));
        }
        // A positive revision copies an overlay onto the same destination as the first required
        // copy. It must run after that copy so that its files overwrite the base files.
        if (aircraft.GetRevision2() > 0)
        {
            // A retry count of 0 is treated as 1. The overlay folder name is a resource prefix
            // plus this count, so counts 0 and 1 both select the folder ending in 1, and count 3
            // selects the one ending in 3.
            if (retryCount == 0)
            {
                retryCount = 1;
            }
            string revisionSource = FileUtilities.CombinePath(airlineFolder, ResourceStrings.GetString(-489429003), $"{ResourceStrings.GetString(-489429020)}{retryCount}", variant, ResourceStrings.GetString(-489429202), ResourceStrings.GetString(-489459260));
            CopyRequired(revisionSource, FileUtilities.CombinePath(destination, ResourceStrings.GetString(-489429202), ResourceStrings.GetString(-489459260)));
        }

        // Local function that captures variant for its error message. It throws rather than
        // skipping, which makes a missing source fatal for the package install.
        void CopyRequired(string source, string target)
        {
            if (Directory.Exists(source))
            {
                CopyDirectory(source, target, true);
                return;
            }
            throw new Exception($"{ResourceStrings.GetString(-489426888)}{source}{ResourceStrings.GetString(-489452553)}{variant}{ResourceStrings.GetString(-489426920)}");
        }
    }

    /// <summary>
    /// Runs the whole livery install. Every exception is caught and logged at the end and never
    /// rethrown, so callers learn of failure only through logs and toasts. Three early returns (no
    /// config file, modular install failure, no installed folder) skip the registry writes and
    /// leave Progress below 100.
    /// </summary>
    public void InstallAircraft(AircraftInstaller2 aircraft, Simulators simulator, PackageInfo package)
    {
        try
        {
            ReportProgress(5, ResourceStrings.GetString(-489429034));
            string addonPath = AppContext.Current2.ResolveAddonPath();
            // The package subfolder value is used as the archive path. An invalid archive throws
            // and ends the install in the outer catch.
            ValidateArchive(package.GetSubfolder());
            ReportProgress(5, ResourceStrings.GetString(-489429053));
            // Extracts into the addon path itself. The helper returns the folder that receives the
            // files, and all later searches run inside it.
            string extractedFolder = ExtractArchive(package.GetSubfolder(), addonPath);
            Simulators.SimulatorKind kind = simulator.GetKind();
            string simSuffix;
            // The registry subkey suffix is one of two resource prefixes followed by the simulator
            // kind's name. v4 to v6 share one prefix, and FSX and both MSFS kinds share the other.
            // Any other kind throws after extraction but before any files are copied.
            switch (kind)
            {
                case Simulators.SimulatorKind.v4:
                case Simulators.SimulatorKind.v5:
                case Simulators.SimulatorKind.v6:
                    simSuffix = $"{ResourceStrings.GetString(-489446707)}{simulator.GetKind()}";
                    break;
                case Simulators.SimulatorKind.FSX:
                case Simulators.SimulatorKind.MSFS:
                case Simulators.SimulatorKind.MSFS2024:
                    simSuffix = $"{ResourceStrings.GetString(-489468266)}{simulator.GetKind()}";
                    break;
                default:
                    throw new NotSupportedException($"{ResourceStrings.GetString(-489429063)}{simulator.GetKind()}{ResourceStrings.GetString(-489429101)}");
            }

            // Searches every file under the extracted folder, at any depth, that matches the
            // resource pattern. It keeps the first whose parent folder passes IsLiveryFolder. With
            // several matches, the pick depends on the order in which the file system enumerates
            // them.
            string configFile = Directory.GetFiles(extractedFolder, ResourceStrings.GetString(-489446661), SearchOption.AllDirectories).FirstOrDefault(IsLiveryFolder);
            if (string.IsNullOrEmpty(configFile))
            {
                // Without a config file the install ends here. The extracted files remain and
                // nothing is written to the registry.
                Logger.Log($"{ResourceStrings.GetString(-489429107)}{aircraft.GetAuthor()}{ResourceStrings.GetString(-489429425)}{aircraft.GetRevision()}");
                return;
            }

            // A320Neo or A320SL on MSFS2024 is handled as an A320 product for the registry name
            // and the product lookup, and its livery name is the model's own enum name.
            bool isNeoIn2024 = (aircraft.GetModel() == AddonManager.AircraftType.A320Neo || aircraft.GetModel() == AddonManager.AircraftType.A320SL) && simulator.GetKind() == Simulators.SimulatorKind.MSFS2024;

            string registrySubKey;
            string profileKey = string.Concat(AddonManager.GetProfileFolder(), ResourceStrings.GetString(-489462467));
            if (isNeoIn2024)
            {
                registrySubKey = string.Concat(GetRegistryName(AddonManager.AircraftType.A320, simulator), simSuffix);
            }
            else
            {
                registrySubKey = string.Concat(GetRegistryName(aircraft, simulator), simSuffix);
            }

            // Each config key has its own fallback when ReadKeyValue returns null. Here the
            // fallback is airline ICAO, separator, registration.
            string latestVersion = FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489480287), configFile) ?? string.Concat(aircraft.AirlineIcao, ResourceStrings.GetString(-489480228), aircraft.GetRegistration());
            aircraft.SetEdition(FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489483990), configFile) ?? aircraft.GetAuthor() ?? string.Empty);
            aircraft.SetLivery(FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489484019), configFile) ?? aircraft.GetBuildNumber() ?? string.Empty);
            // A particular config value is replaced with the build number.
            if (aircraft.GetLivery() == ResourceStrings.GetString(-489486472))
            {
                aircraft.SetLivery(aircraft.GetBuildNumber());
            }
            aircraft.SetCategory(FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489483784), configFile) ?? string.Concat(aircraft.GetAuthor(), ResourceStrings.GetString(-489480046), aircraft.GetRegistration(), ResourceStrings.GetString(-489485256)));
            // Stored before any copying because CopyLiveryFolders, CopyTextureFolders and
            // WriteAircraftConfig all read GetLatestVersion for their folder names.
            aircraft.SetLatestVersion(latestVersion);

            string registryName;
            // Concorde and versioned simulators add the revision as a fourth part. With the
            // separator written as S, ICAO ABC, registration R1, engine CFM and revision 2, the
            // name becomes ABCSR1SCFMS2.
            if (aircraft.GetModel() != AddonManager.AircraftType.Concorde && !simulator.IsVersioned())
            {
                registryName = $"{aircraft.AirlineIcao}{ResourceStrings.GetString(-489473335)}{aircraft.GetRegistration()}{ResourceStrings.GetString(-489473335)}{aircraft.GetVariant()}";
            }
            else
            {
                registryName = $"{aircraft.AirlineIcao}{ResourceStrings.GetString(-489473335)}{aircraft.GetRegistration()}{ResourceStrings.GetString(-489473335)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489473335)}{aircraft.GetRevision()}";
            }
            // WriteAircraftConfig compares this description against fixed values to choose the
            // A321Neo variant details, and an empty string matches none of them.
            aircraft.Description = FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489483863), configFile) ?? string.Empty;
            ReportProgress(5, string.Concat(ResourceStrings.GetString(-489429453), aircraft.GetBuildNumber()));

            string liveryName;
            if (isNeoIn2024)
            {
                liveryName = aircraft.GetModel().ToString();
            }
            else
            {
                liveryName = GetLiveryName(aircraft, simulator);
            }
            ReportProgress(5, string.Concat(ResourceStrings.GetString(-489429453), aircraft.GetBuildNumber()));

            Product product;
            if (isNeoIn2024)
            {
                product = AppContext.Current2.FindProductByAircraftAndSim(AddonManager.AircraftType.A320, simulator.GetKind());
            }
            else
            {
                product = AppContext.Current2.FindProductByAircraftAndSim(aircraft.GetModel(), simulator.GetKind());
            }

            // A null product takes the non-modular path.
            if (product?.IsModular ?? false)
            {
                // A failed modular install shows a failure toast, logs and returns before any
                // registry values are written.
                if (!InstallModular(configFile, aircraft, simulator, product))
                {
                    ToastNotifier.ShowToast(string.Concat(aircraft.GetBuildNumber(), ResourceStrings.GetString(-489429471)), string.Concat(ResourceStrings.GetString(-489429477), aircraft.GetBuildNumber()), false);
                    Logger.Log(string.Concat(ResourceStrings.GetString(-489429279), aircraft.GetBuildNumber()));
                    return;
                }
            }
            else
            {
                // Returns the relative path of the last matching folder copied, or null when no
                // extracted folder name matched.
                string installedFolder = CopyLiveryFolders(extractedFolder, liveryName, aircraft, simulator);
                CopyTextureFolders(extractedFolder, liveryName, aircraft, simulator);
                // The marker file and config writing are best-effort. Their failures are logged,
                // and the install still goes on to the registry writes.
                try
                {
                    if (!File.Exists(FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetCommunityFolder().FullName, ResourceStrings.GetString(-489479001))))
                    {
                        CacheCleaner.CreateCommunityChangeLog(simulator.GetCachePath());
                    }
                    WriteAircraftConfig(liveryName, aircraft);
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(-489429324));
                    Logger.Log(ex.ToString());
                }
                // Checked only after the config step above has already run, so config files may
                // exist even when no livery folder was copied.
                if (string.IsNullOrEmpty(installedFolder))
                {
                    ToastNotifier.ShowToast(string.Concat(aircraft.GetBuildNumber(), ResourceStrings.GetString(-489429471)), string.Concat(ResourceStrings.GetString(-489424514), aircraft.GetBuildNumber()), false);
                    Logger.Log(string.Concat(ResourceStrings.GetString(-489424567), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489424611)));
                    return;
                }
                ReportProgress(5, string.Concat(ResourceStrings.GetString(-489429453), aircraft.GetBuildNumber()));
                // The thumbnail is copied only after a folder was installed, and it is looked for
                // in the extracted folder root.
                CopyThumbnail(extractedFolder, installedFolder, aircraft, liveryName);
            }

            ReportProgress(5, string.Concat(ResourceStrings.GetString(-489429453), aircraft.GetBuildNumber()));
            ReportProgress(5, string.Concat(ResourceStrings.GetString(-489424632), aircraft.GetBuildNumber()));

            // Four string values go under profileKey, then registrySubKey, then registryName. The
            // DWORD flag below is written at the same location, joined with the path separator
            // resource.
            RegistryHelper.SetRegistryValueAtPath(profileKey, registrySubKey, registryName, ResourceStrings.GetString(-489446025), latestVersion);
            RegistryHelper.SetRegistryValueAtPath(profileKey, registrySubKey, registryName, ResourceStrings.GetString(-489479982), aircraft.GetInstalledVersion().ToString());
            RegistryHelper.SetRegistryValueAtPath(profileKey, registrySubKey, registryName, ResourceStrings.GetString(-489424404), aircraft.GetRevision().ToString());
            RegistryHelper.SetRegistryValueAtPath(profileKey, registrySubKey, registryName, ResourceStrings.GetString(-489446783), simulator.GetKind().ToString());
            RegistryHelper.WriteRegistryDword($"{profileKey}{ResourceStrings.GetString(-489480422)}{registrySubKey}{ResourceStrings.GetString(-489480422)}{registryName}", ResourceStrings.GetString(-489446767), 1);

            ReportProgress(5, string.Concat(ResourceStrings.GetString(-489424632), aircraft.GetBuildNumber()));
            // Other versions under the addon path are removed only when no custom path is
            // configured. The current archive and its extracted folder are passed so they are
            // kept.
            if (!AppContext.Current2.IsCustomPathEnabled())
            {
                AppContext.Current2.DeleteOtherVersions(addonPath, new string[] { package.GetSubfolder(), extractedFolder });
            }
            ReportProgress(5, ResourceStrings.GetString(-489424420));
            // Pads Progress to at least 100 in steps of 10, pausing 50 ms each step. Starting from
            // 0, a non-modular install reaches 45 through nine steps of 5, then loops six times
            // (55 to 105), taking about 300 ms.
            while (Progress < 100)
            {
                ReportProgress(10, ResourceStrings.GetString(-489424459));
                Thread.Sleep(50);
            }
            ToastNotifier.ShowToast(string.Concat(aircraft.GetBuildNumber(), ResourceStrings.GetString(-489424467)), $"{aircraft.GetBuildNumber()}{ResourceStrings.GetString(-489424486)}{aircraft.GetModel()}{ResourceStrings.GetString(-489424502)}{simulator.SimName}", false);
        }
        catch (Exception ex)
        {
            Logger.Log(string.Concat(ResourceStrings.GetString(-489424796), ex.Message));
            Logger.Log($"{ex}", AppContext.Current2.IsSteamInstall(), false);
        }
    }

    /// <summary>
    /// Tests the name of the file's immediate parent folder: an exact match with one resource name
    /// or a prefix match with another, both case-insensitive. For a path x/y/file the tested name
    /// is y. A null directory name is treated as empty.
    /// </summary>
    private static bool IsLiveryFolder(string path)
    {
        string folderName = Path.GetFileName(Path.GetDirectoryName(path)) ?? string.Empty;
        return folderName.Equals(ResourceStrings.GetString(-489478940), StringComparison.OrdinalIgnoreCase) || folderName.StartsWith(ResourceStrings.GetString(-489478954), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reports an invalid archive by throwing InvalidOperationException, and the only value it
    /// returns is true.
    /// </summary>
    private bool ValidateArchive(string archivePath)
    {
        if (!FileUtilities.IsValidZipArchive(archivePath))
        {
            throw new InvalidOperationException(ResourceStrings.GetString(-489429936));
        }
        return true;
    }

    /// <summary>
    /// Logs extraction failures and rethrows them unchanged. On success it passes back the folder
    /// path returned by the extraction helper.
    /// </summary>
    private string ExtractArchive(string archivePath, string targetFolder)
    {
        try
        {
            return FileUtilities.ExtractZipToFolder(archivePath, targetFolder);
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489424806) + ex.Message, AppContext.Current2.IsSteamInstall(), false);
            throw;
        }
    }

    /// <summary>
    /// Looks up the product for the aircraft's model and the simulator's kind and returns its
    /// livery name.
    /// </summary>
    private string GetLiveryName(AircraftInstaller2 aircraft, Simulators simulator)
    {
        return AppContext.Current2.FindProductByAircraftAndSim(aircraft.GetModel(), simulator.GetKind()).LiveryName;
    }

    private string GetRegistryName(AircraftInstaller2 aircraft, Simulators simulator)
    {
        return AppContext.Current2.FindProductByAircraftAndSim(aircraft.GetModel(), simulator.GetKind()).RegistryName;
    }

    /// <summary>
    /// Takes the model separately from the aircraft, which lets InstallAircraft substitute A320 for
    /// the A320Neo and A320SL models on MSFS2024.
    /// </summary>
    private string GetRegistryName(AddonManager.AircraftType model, Simulators simulator)
    {
        return AppContext.Current2.FindProductByAircraftAndSim(model, simulator.GetKind()).RegistryName;
    }

    /// <summary>
    /// Only MSFS kinds copy texture folders. Errors are logged and rethrown. The path of the
    /// last folder copied is returned, or null if none was.
    /// </summary>
    private string CopyTextureFolders(string sourceRoot, string liveryName, AircraftInstaller2 aircraft, Simulators simulator)
    {
        string installedFolder = null;
        try
        {
            foreach (string directory in Directory.GetDirectories(sourceRoot))
            {
                // The substring test runs on the full directory path, including sourceRoot, not
                // only on the folder's own name.
                if (directory.IndexOf(ResourceStrings.GetString(-489424840), StringComparison.OrdinalIgnoreCase) >= 0
                    && (simulator.GetKind() == Simulators.SimulatorKind.MSFS || simulator.GetKind() == Simulators.SimulatorKind.MSFS2024))
                {
                    // Relative path ending with the separator. Each matching folder overwrites it,
                    // so the last match in enumeration order is returned.
                    installedFolder = $"{ResourceStrings.GetString(-489424853)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489480228)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489424649)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489480422)}";
                    CopyDirectory(directory, $"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489480422)}{installedFolder}", true);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            throw;
        }
        return installedFolder;
    }

    /// <summary>
    /// Copies every extracted folder whose path contains a resource substring. MSFS kinds copy into
    /// the community folder under a name, variant and version layout. Concorde copies into the root
    /// folder under its latest version. Anything else copies into the root folder under a name and
    /// variant folder with ICAO and registration. It returns the last relative path used, or null
    /// when none matched.
    /// </summary>
    private string CopyLiveryFolders(string sourceRoot, string liveryName, AircraftInstaller2 aircraft, Simulators simulator)
    {
        string installedFolder = null;
        foreach (string directory in Directory.GetDirectories(sourceRoot))
        {
            if (directory.IndexOf(ResourceStrings.GetString(-489478951), StringComparison.OrdinalIgnoreCase) < 0)
            {
                continue;
            }
            if (simulator.GetKind() == Simulators.SimulatorKind.MSFS || simulator.GetKind() == Simulators.SimulatorKind.MSFS2024)
            {
                installedFolder = $"{ResourceStrings.GetString(-489424853)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489480228)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489424665)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489480422)}";
                CopyDirectory(directory, $"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489480422)}{installedFolder}", true);
            }
            else if (aircraft.GetModel() == AddonManager.AircraftType.Concorde)
            {
                installedFolder = ResourceStrings.GetString(-489424681) + aircraft.GetLatestVersion() + ResourceStrings.GetString(-489480422);
                CopyDirectory(directory, $"{AppContext.Current2.GetSelectedSim().GetRootFolder()}{ResourceStrings.GetString(-489480422)}{installedFolder}", true);
            }
            else
            {
                installedFolder = $"{ResourceStrings.GetString(-489424853)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489424665)}{aircraft.AirlineIcao}{ResourceStrings.GetString(-489480228)}{aircraft.GetRegistration()}{ResourceStrings.GetString(-489480422)}";
                CopyDirectory(directory, $"{AppContext.Current2.GetSelectedSim().GetRootFolder()}{ResourceStrings.GetString(-489480422)}{installedFolder}", true);
            }
        }
        return installedFolder;
    }

    /// <summary>
    /// Copies the official aircraft config into a versioned community folder when it exists, then
    /// builds a TrafficReport from the model, engine and config values, writes a layout file and
    /// saves the report. Its caller catches any exception from here, logs it, and carries on to the
    /// registry writes.
    /// </summary>
    private void WriteAircraftConfig(string liveryName, AircraftInstaller2 aircraft)
    {
        string officialSource = $"{AppContext.Current2.GetSelectedSim().GetOfficialFolder()}{ResourceStrings.GetString(-489424724)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489424757)}";
        string communityTarget = $"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489424724)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489480228)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489472783)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489480422)}";
        string layoutFolder = $"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489424724)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489480228)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489424004)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489480422)}";
        if (Directory.Exists(officialSource))
        {
            CopyDirectory(officialSource, communityTarget, true);
        }

        // Only Concorde keeps this starting value, and its branch in the second switch does not
        // use typeNumber.
        int typeNumber = 111;
        string typeName;
        AddonManager.EngineType engine = aircraft.GetVariant();
        switch (aircraft.GetModel())
        {
            case AddonManager.AircraftType.A319:
                // Example: A319 with CFM gives 115, and any other engine gives 131. The other
                // models follow the same pattern, except A321Neo, which tests for LEAP instead.
                typeNumber = engine == AddonManager.EngineType.CFM ? 115 : 131;
                typeName = $"{ResourceStrings.GetString(-489424018)}{typeNumber}{ResourceStrings.GetString(-489424035)}";
                break;
            case AddonManager.AircraftType.A320:
                typeNumber = engine == AddonManager.EngineType.CFM ? 214 : 232;
                typeName = $"{ResourceStrings.GetString(-489424062)}{typeNumber}{ResourceStrings.GetString(-489424035)}";
                break;
            case AddonManager.AircraftType.A321:
                typeNumber = engine == AddonManager.EngineType.CFM ? 211 : 231;
                typeName = $"{ResourceStrings.GetString(-489424079)}{typeNumber}{ResourceStrings.GetString(-489424035)}";
                break;
            case AddonManager.AircraftType.A320SL:
                typeNumber = engine == AddonManager.EngineType.CFM ? 214 : 232;
                typeName = $"{ResourceStrings.GetString(-489424062)}{typeNumber}{ResourceStrings.GetString(-489424084)}";
                break;
            case AddonManager.AircraftType.A321SL:
                typeNumber = engine == AddonManager.EngineType.CFM ? 211 : 231;
                typeName = $"{ResourceStrings.GetString(-489424079)}{typeNumber}{ResourceStrings.GetString(-489424084)}";
                break;
            case AddonManager.AircraftType.A321Neo:
                typeNumber = engine == AddonManager.EngineType.LEAP ? 251 : 271;
                typeName = $"{ResourceStrings.GetString(-489424079)}{typeNumber}{ResourceStrings.GetString(-489424111)}";
                break;
            case AddonManager.AircraftType.Concorde:
                typeName = ResourceStrings.GetString(-489424121);
                break;
            default:
                // A model outside these seven throws before any report field is set.
                throw new ArgumentOutOfRangeException();
        }

        TrafficReport report = new TrafficReport();
        // Base title is the type name, separator and build number. A321Neo variants may replace it
        // through ApplyNeoVariant.
        report.Title = typeName + ResourceStrings.GetString(-489480228) + aircraft.GetBuildNumber();
        report.SetLabel($"{ResourceStrings.GetString(-489423877)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}");
        report.SetNote(aircraft.GetLatestVersion() ?? string.Empty);
        report.SetRemark(aircraft.GetLatestVersion() ?? string.Empty);
        report.SetSubtitle(aircraft.GetLatestVersion() ?? string.Empty);
        report.SetCategory(ResourceStrings.GetString(-489423896) + aircraft.Author);
        report.SetComment(aircraft.AirlineIata);
        report.SetCarrierNote(aircraft.AirlineIcao);
        report.AtcAirline = aircraft.GetEdition() ?? string.Empty;
        report.SetGate(aircraft.GetLivery() ?? string.Empty);
        report.AtcId = aircraft.GetRegistration();
        report.SetFlightNumber(ResourceStrings.GetString(-489480613));
        report.SetHandler(aircraft.GetCategory());

        // Set only by some A321Neo description matches. It selects which content WriteLayoutFile
        // writes.
        bool isAlternate = false;
        switch (aircraft.GetModel())
        {
            case AddonManager.AircraftType.A319:
                // The classic models differ only in the arguments they pass. A321SL is the only
                // one with load factor 1, and the SL models are the only ones with a non-empty
                // status suffix.
                ApplyClassicDetails(report, aircraft.GetVariant(), typeNumber, ResourceStrings.GetString(-489423929), ResourceStrings.GetString(-489423925), string.Empty,
                    ResourceStrings.GetString(-489423940), ResourceStrings.GetString(-489423977), ResourceStrings.GetString(-489455582), 0, ResourceStrings.GetString(-489455582),
                    ResourceStrings.GetString(-489424000), ResourceStrings.GetString(-489424272));
                break;
            case AddonManager.AircraftType.A320:
                ApplyClassicDetails(report, aircraft.GetVariant(), typeNumber, ResourceStrings.GetString(-489424285), ResourceStrings.GetString(-489423925), string.Empty,
                    ResourceStrings.GetString(-489424297), ResourceStrings.GetString(-489424306), ResourceStrings.GetString(-489483388), 0, ResourceStrings.GetString(-489483388),
                    ResourceStrings.GetString(-489482925), ResourceStrings.GetString(-489483748));
                break;
            case AddonManager.AircraftType.A321:
                ApplyClassicDetails(report, aircraft.GetVariant(), typeNumber, ResourceStrings.GetString(-489424325), ResourceStrings.GetString(-489423925), string.Empty,
                    ResourceStrings.GetString(-489480645), ResourceStrings.GetString(-489480686), ResourceStrings.GetString(-489480316), 0, ResourceStrings.GetString(-489480316),
                    ResourceStrings.GetString(-489477390), ResourceStrings.GetString(-489477581));
                break;
            case AddonManager.AircraftType.A320SL:
                ApplyClassicDetails(report, aircraft.GetVariant(), typeNumber, ResourceStrings.GetString(-489424285), ResourceStrings.GetString(-489424337), ResourceStrings.GetString(-489424365),
                    ResourceStrings.GetString(-489424297), ResourceStrings.GetString(-489424306), ResourceStrings.GetString(-489483388), 0, ResourceStrings.GetString(-489424378),
                    ResourceStrings.GetString(-489482925), ResourceStrings.GetString(-489483748));
                break;
            case AddonManager.AircraftType.A321SL:
                ApplyClassicDetails(report, aircraft.GetVariant(), typeNumber, ResourceStrings.GetString(-489424325), ResourceStrings.GetString(-489424337), ResourceStrings.GetString(-489424365),
                    ResourceStrings.GetString(-489480645), ResourceStrings.GetString(-489480686), ResourceStrings.GetString(-489480316), 1, ResourceStrings.GetString(-489424376),
                    ResourceStrings.GetString(-489477390), ResourceStrings.GetString(-489477581));
                break;
            case AddonManager.AircraftType.A321Neo:
                // A321Neo fields set here apply to every engine. The title, service class and
                // arrival code then depend on engine and description.
                report.SetDepartureCode(ResourceStrings.GetString(-489480301));
                report.SetRegion(ResourceStrings.GetString(-489480645));
                report.SetAgency(ResourceStrings.GetString(-489480686));
                report.SetStatus(ResourceStrings.GetString(-489482353));
                report.Memo = ResourceStrings.GetString(-489482353);
                report.SetBoardingGroup(ResourceStrings.GetString(-489480301));
                report.SetLoadFactor(1);
                report.Reference = ResourceStrings.GetString(-489477221);
                report.SetIssueCount(1);
                report.SetWeightLimit(4000);
                string description = aircraft.Description;
                // Engines other than LEAP and PW leave the title, service class and arrival code
                // as set above, so no arrival code is written for them.
                switch (aircraft.GetVariant())
                {
                    case AddonManager.EngineType.LEAP:
                        if (description == ResourceStrings.GetString(-489483512))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489424134), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489482583), ResourceStrings.GetString(-489477773));
                        }
                        else if (description == ResourceStrings.GetString(-489483356))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489424176), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489482583), ResourceStrings.GetString(-489477810));
                            isAlternate = true;
                        }
                        else if (description == ResourceStrings.GetString(-489483448))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489424201), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489482724), ResourceStrings.GetString(-489482522));
                        }
                        else if (description == ResourceStrings.GetString(-489483322))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489424211), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489482724), ResourceStrings.GetString(-489482571));
                            isAlternate = true;
                        }
                        else if (description == ResourceStrings.GetString(-489483272))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489424256), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489482340), ResourceStrings.GetString(-489482696));
                            isAlternate = true;
                        }
                        else
                        {
                            // LEAP descriptions that match none of the listed values fall back to
                            // these details, with isAlternate left false.
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489423513), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489482340), ResourceStrings.GetString(-489482643));
                        }
                        break;
                    case AddonManager.EngineType.PW:
                        if (description == ResourceStrings.GetString(-489483464))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489423523), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489477710), ResourceStrings.GetString(-489477729));
                        }
                        else if (description == ResourceStrings.GetString(-489483337))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489423565), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489477710), ResourceStrings.GetString(-489478036));
                            isAlternate = true;
                        }
                        else if (description == ResourceStrings.GetString(-489483287))
                        {
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489423594), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489477854), ResourceStrings.GetString(-489477876));
                            isAlternate = true;
                        }
                        else
                        {
                            // PW descriptions that match none of the listed values fall back to
                            // these details, with isAlternate left false.
                            ApplyNeoVariant(report, ResourceStrings.GetString(-489423603), aircraft.GetBuildNumber(), ResourceStrings.GetString(-489477854), ResourceStrings.GetString(-489477667));
                        }
                        break;
                }
                break;
            case AddonManager.AircraftType.Concorde:
                // Concorde uses fixed values only, with no dependence on engine or description.
                report.SetDepartureCode(ResourceStrings.GetString(-489423389));
                report.SetArrivalCode(ResourceStrings.GetString(-489448243));
                report.SetRegion(ResourceStrings.GetString(-489423383));
                report.SetAgency(ResourceStrings.GetString(-489423422));
                report.SetStatus(ResourceStrings.GetString(-489448243));
                report.Memo = ResourceStrings.GetString(-489423426);
                report.Tag = ResourceStrings.GetString(-489423451);
                report.SetBoardingGroup(ResourceStrings.GetString(-489423389));
                report.SetLoadFactor(0);
                report.Reference = ResourceStrings.GetString(-489448243);
                report.SetServiceClass(ResourceStrings.GetString(-489423469));
                report.SetVersionCode(4);
                report.Source = ResourceStrings.GetString(-489423480);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The layout file is written before the report. Layout failures are logged inside
        // WriteLayoutFile and do not stop the report from saving.
        WriteLayoutFile(isAlternate, liveryName, aircraft, layoutFolder);
        report.SaveReport(FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489424853)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489480228)}{aircraft.GetLatestVersion()}{ResourceStrings.GetString(-489483931)}"));
    }

    /// <summary>
    /// Shared filler for the five classic models. The arrival code is prefix, type number, engine
    /// separator, engine name and a closing resource; with prefix P, number 214, separator S and
    /// CFM it starts P214SCFM. The status is prefix, number and status suffix.
    /// </summary>
    private static void ApplyClassicDetails(TrafficReport report, AddonManager.EngineType engine, int typeNumber, string typePrefix, string engineSeparator, string statusSuffix,
        string region, string agency, string memo, int loadFactor, string reference, string iaeClass, string cfmClass)
    {
        report.SetDepartureCode(ResourceStrings.GetString(-489480301));
        report.SetArrivalCode($"{typePrefix}{typeNumber}{engineSeparator}{engine.ToString()}{ResourceStrings.GetString(-489485256)}");
        report.SetRegion(region);
        report.SetAgency(agency);
        report.SetStatus($"{typePrefix}{typeNumber}{statusSuffix}");
        report.SetBoardingGroup(ResourceStrings.GetString(-489480301));
        report.Memo = memo;
        report.SetLoadFactor(loadFactor);
        report.Reference = reference;
        // Only IAE and CFM set a service class. Any other engine leaves it unset.
        switch (engine)
        {
            case AddonManager.EngineType.IAE:
                report.SetServiceClass(iaeClass);
                break;
            case AddonManager.EngineType.CFM:
                report.SetServiceClass(cfmClass);
                break;
        }
    }

    /// <summary>
    /// Replaces the title set earlier in WriteAircraftConfig and sets the class and arrival code
    /// that the A321Neo branch does not set itself.
    /// </summary>
    private static void ApplyNeoVariant(TrafficReport report, string titlePrefix, string buildNumber, string serviceClass, string arrivalCode)
    {
        report.Title = titlePrefix + buildNumber;
        report.SetServiceClass(serviceClass);
        report.SetArrivalCode(arrivalCode);
    }

    /// <summary>
    /// Copies a registration-named image from the extracted folder into a texture folder under the
    /// simulator root. The target folder is created even when there is no source file, and an
    /// existing file is overwritten.
    /// </summary>
    private void CopyThumbnail(string sourceFolder, string installedFolder, AircraftInstaller2 aircraft, string liveryName)
    {
        string textureFolder;
        if (aircraft.GetModel() != AddonManager.AircraftType.Concorde)
        {
            // Non-Concorde models use a folder built from the model prefix, livery name and
            // engine. Concorde uses one fixed folder.
            textureFolder = $"{ResourceStrings.GetString(-489477567)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}";
        }
        else
        {
            textureFolder = ResourceStrings.GetString(-489423760);
        }
        string targetFolder = $"{AppContext.Current2.GetSelectedSim().GetRootFolder()}{ResourceStrings.GetString(-489429778)}{textureFolder}{ResourceStrings.GetString(-489423786)}";
        Directory.CreateDirectory(targetFolder);
        string sourceFile = sourceFolder + ResourceStrings.GetString(-489480422) + aircraft.GetRegistration() + ResourceStrings.GetString(-489423793);
        if (File.Exists(sourceFile))
        {
            File.Copy(sourceFile, targetFolder + aircraft.GetRegistration() + ResourceStrings.GetString(-489423793), true);
        }
    }

    /// <summary>
    /// The two contents differ only in the resource between the two name and variant pairs. Any
    /// existing file is deleted before writing. Errors are logged and not rethrown.
    /// </summary>
    private void WriteLayoutFile(bool isAlternate, string liveryName, AircraftInstaller2 aircraft, string folder)
    {
        string content;
        if (isAlternate)
        {
            content = $"{ResourceStrings.GetString(-489423822)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489423703)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489478897)}";
        }
        else
        {
            content = $"{ResourceStrings.GetString(-489423822)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489423006)}{liveryName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489478897)}";
        }
        try
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            string filePath = Path.Combine(folder, ResourceStrings.GetString(-489479129));
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            File.WriteAllText(filePath, content);
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489479145) + ex.Message);
        }
    }

    /// <summary>
    /// Writes the package's registry entry under the profile key. The model key gets one of two
    /// suffixes for two particular simulator names, and the entry is named from ICAO, separator and
    /// simulator name. Three string values and two DWORD flags are written, with the version and
    /// flag names suffixed by the simulator name.
    /// </summary>
    private void RegisterPackage(string simName, ComponentInstaller component)
    {
        AircraftPackage aircraft = (AircraftPackage)component.GetProductContext();
        string profileKey = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489487320);
        string modelKey = aircraft.GetModel().ToString();
        string entryName = aircraft.AirlineIcao + ResourceStrings.GetString(-489473335) + simName;
        string airlineValueName = ResourceStrings.GetString(-489423053);
        string versionValueName = ResourceStrings.GetString(-489429711) + simName;
        string revisionValueName = ResourceStrings.GetString(-489424404);
        string airlineIcao = aircraft.AirlineIcao;
        string installedVersion = aircraft.GetInstalledVersion().ToString();
        if (simName == ResourceStrings.GetString(-489487255))
        {
            modelKey = aircraft.GetModel().ToString() + ResourceStrings.GetString(-489429667);
        }
        else if (simName == ResourceStrings.GetString(-489487310))
        {
            modelKey = aircraft.GetModel().ToString() + ResourceStrings.GetString(-489429695);
        }
        RegistryHelper.SetRegistryValueAtPath(profileKey, modelKey, entryName, airlineValueName, airlineIcao);
        RegistryHelper.SetRegistryValueAtPath(profileKey, modelKey, entryName, versionValueName, installedVersion);
        RegistryHelper.SetRegistryValueAtPath(profileKey, modelKey, entryName, revisionValueName, aircraft.GetRevision().ToString());
        string keyPath = $"{profileKey}{ResourceStrings.GetString(-489480422)}{modelKey}{ResourceStrings.GetString(-489480422)}{entryName}";
        RegistryHelper.WriteRegistryDword(keyPath, ResourceStrings.GetString(-489429728) + simName, 1);
        RegistryHelper.WriteRegistryDword(keyPath, ResourceStrings.GetString(-489423067) + simName, 1);
    }

    /// <summary>
    /// Installs a livery into a modular product's package data folder. It returns false on any
    /// failure after logging it, so InstallAircraft can show a failure toast instead of an
    /// exception.
    /// </summary>
    private bool InstallModular(string configFile, AircraftInstaller2 aircraft, Simulators simulator, Product product)
    {
        try
        {
            string configFolder = Path.GetDirectoryName(configFile);
            // The livery folder is the parent of the folder that holds the config file. For a
            // config at .../L/cfg/file, the livery folder is .../L.
            string liveryFolder = string.IsNullOrEmpty(configFolder) ? null : Directory.GetParent(configFolder)?.FullName;
            if (string.IsNullOrEmpty(liveryFolder) || !Directory.Exists(liveryFolder))
            {
                Logger.Log($"{ResourceStrings.GetString(-489423064)}{aircraft.GetBuildNumber()}{ResourceStrings.GetString(-489422863)}{configFile}{ResourceStrings.GetString(-489422880)}");
                return false;
            }

            string configPath = PackagePaths.GetPackageConfigPath(simulator, product);
            // Uses the first subfolder of the product's package config path as the variant name.
            // The order of GetDirectories is not guaranteed, so with several subfolders the choice
            // depends on the file system.
            string variantName = Directory.Exists(configPath) ? ArrayHelpers.FirstOrDefault(new DirectoryInfo(configPath).GetDirectories())?.Name : null;
            if (string.IsNullOrWhiteSpace(variantName))
            {
                variantName = ResourceStrings.GetString(-489477567) + product.LiveryName;
            }
            string title = FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489480122), configFile);
            string liveryFolderName;
            // Without a title in the config, the folder name is variant name, engine, ICAO and
            // registration. With a title, the title replaces variant name and engine.
            if (string.IsNullOrWhiteSpace(title))
            {
                liveryFolderName = $"{variantName}{ResourceStrings.GetString(-489480228)}{aircraft.GetVariant()}{ResourceStrings.GetString(-489480228)}{aircraft.AirlineIcao}{ResourceStrings.GetString(-489480228)}{aircraft.GetRegistration()}";
            }
            else
            {
                liveryFolderName = $"{title}{ResourceStrings.GetString(-489480228)}{aircraft.AirlineIcao}{ResourceStrings.GetString(-489480228)}{aircraft.GetRegistration()}";
            }

            string dataPath = PackagePaths.GetPackageDataPath(simulator, product);
            Directory.CreateDirectory(dataPath);
            // Runs before the copy, so the data folder always has a layout file even when the copy
            // then fails.
            EnsureLayoutFile(dataPath);
            string targetFolder = FileUtilities.NormalizePath(Path.Combine(dataPath, ResourceStrings.GetString(-489478590), ResourceStrings.GetString(-489478605), variantName, ResourceStrings.GetString(-489478162), ResourceStrings.GetString(-489478147), liveryFolderName));
            Directory.CreateDirectory(targetFolder);
            CopyDirectory(new DirectoryInfo(liveryFolder).FullName, targetFolder, true);

            Version version = aircraft.GetInstalledVersion();
            int major = 1;
            // Major is fixed at 1. Build takes the first non-negative of Revision, Build and
            // Minor, or 0 for a null version. Version 2.3.4 gives 4, and 2.3 gives 3.
            int build = version == null ? 0 : version.Revision >= 0 ? version.Revision : version.Build >= 0 ? version.Build : version.Minor >= 0 ? version.Minor : 0;
            FileSystemHelper.UpdateLayoutVersion(targetFolder, major, build);
            Logger.Log($"{ResourceStrings.GetString(-489422871)}{aircraft.GetBuildNumber()}{ResourceStrings.GetString(-489473701)}{targetFolder}{ResourceStrings.GetString(-489422902)}{major}{ResourceStrings.GetString(-489484874)}{build}{ResourceStrings.GetString(-489485256)}");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log($"{ResourceStrings.GetString(-489422928)}{aircraft.GetBuildNumber()}{ResourceStrings.GetString(-489478327)}{ex}");
            return false;
        }
    }

    /// <summary>
    /// Creates the layout file with fixed content only when it is missing, so an existing file and
    /// its content are kept. Errors are logged and swallowed.
    /// </summary>
    private static void EnsureLayoutFile(string folder)
    {
        try
        {
            string filePath = FileUtilities.NormalizePath(Path.Combine(folder, ResourceStrings.GetString(-489468447)));
            if (File.Exists(filePath))
            {
                return;
            }
            File.WriteAllText(filePath, ResourceStrings.GetString(-489422948));
            Logger.Log(ResourceStrings.GetString(-489426639) + filePath);
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489426682) + folder + ResourceStrings.GetString(-489478327) + ex.Message);
        }
    }

    /// <summary>
    /// A missing source is logged and returns without throwing. Any error during copying is logged
    /// and rethrown.
    /// </summary>
    public void CopyDirectory(string source, string destination, bool recursive)
    {
        try
        {
            if (!Directory.Exists(source))
            {
                Logger.Log(ResourceStrings.GetString(-489426474) + source);
                return;
            }
            DirectoryInfo sourceInfo = new DirectoryInfo(source);
            // Subfolders are listed before the files are copied. Only this list is used for the
            // recursion below.
            DirectoryInfo[] subdirectories = sourceInfo.GetDirectories();
            if (!sourceInfo.Exists)
            {
                throw new DirectoryNotFoundException(ResourceStrings.GetString(-489426504) + source);
            }
            // Creates the destination, including any missing parent folders, so callers may pass
            // deep paths that do not exist yet.
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }
            // Files are copied in parallel and overwrite existing targets. The read-only flag is
            // cleared on each copy so that a later install can overwrite it. If any copy throws,
            // Parallel.ForEach raises an AggregateException that the catch below logs and
            // rethrows. Subfolders at that level are then skipped.
            Parallel.ForEach(sourceInfo.GetFiles(), file =>
            {
                string targetFile = Path.Combine(destination, file.Name);
                file.CopyTo(targetFile, true);
                File.SetAttributes(targetFile, File.GetAttributes(targetFile) & ~FileAttributes.ReadOnly);
            });
            if (recursive)
            {
                // Each subfolder recurses in parallel and has its own catch, so a failure in one
                // subtree is logged there and then rethrown to this level. Callers of CopyDirectory
                // see a copy failure as an exception.
                Parallel.ForEach(subdirectories, directory => CopyDirectory(directory.FullName, Path.Combine(destination, directory.Name), recursive));
            }
        }
        catch (Exception ex)
        {
            // With nested calls, one failure is logged at every level it passes through. Outer
            // levels receive it wrapped in an AggregateException from Parallel.ForEach.
            Logger.Log(ResourceStrings.GetString(-489426822) + ex.Message);
            Logger.Log($"{ResourceStrings.GetString(-489426868)}{ex}", AppContext.Current2.IsSteamInstall(), false);
            throw;
        }
    }

    /// <summary>
    /// Adds the amount and raises the event with the new total. There is no cap, so a total of 95
    /// plus a step of 10 is reported as 105.
    /// </summary>
    private void ReportProgress(int amount, string message)
    {
        Progress += amount;
        ProgressChanged?.Invoke(Progress, message);
    }
}
