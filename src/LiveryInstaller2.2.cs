/*
 * Installs a downloaded livery archive or an airline pack into the active simulator's folders and
 * records each install in the registry. Install picks the path from the job's step context. A
 * single livery goes to ProcessLivery, which extracts the archive, reads values from an INI config
 * found inside it, copies aircraft and texture folders, writes aircraft and texture config files
 * and then registry values. An airline pack goes to ExtractAndInstall, which extracts into a fresh
 * work folder, copies the parts that the pack's flags select through UpdateLivery, and then calls
 * SaveLiveryInfo. Progress is reported through OnProgressChange, which adds to the shared Progress
 * total and calls the handlers registered with AddProgressHandler. Livery errors are logged and
 * swallowed, while airline pack errors reach the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using AddonManager;

public sealed partial class LiveryInstaller2
{
    /// <summary>
    /// Handlers receive the running total held in Progress after the increment, not the increment
    /// itself. Starting from 0, two calls of OnProgressChange(5, …) deliver 5 and then 10.
    /// </summary>
    public delegate void ProgressCallback(int progress, string text);

    /// <summary>
    /// Running sum of every increment passed to OnProgressChange. Nothing in this class resets it,
    /// so a second install on the same instance starts from the total the first one left.
    /// ProcessLivery keeps adding 10 until it is at least 100.
    /// </summary>
    public int Progress;
    /// <summary>
    /// Multicast delegate with every registered handler, or null when there are none. It is changed
    /// only through the compare-exchange loops below, so concurrent add and remove calls can't
    /// overwrite each other's changes.
    /// </summary>
    private ProgressCallback? ProgressChanged;
    private readonly string remote = FileUtilities.NormalizePath(string.Concat(AppContext.AppContext.GetDefaultPath(), StringTable.GetString(-489442710)));

    /// <summary>
    /// Adds a handler without a lock. The loop retries until the field still holds the value the
    /// new delegate was built from.
    /// </summary>
    public void AddProgressHandler(ProgressCallback value)
    {
        // Snapshot of the current handlers. It becomes the value CompareExchange expects to find
        // in the field.
        var prev = this.ProgressChanged;
        ProgressCallback? newi;
        do
        {
            newi = prev;
            // When there are no handlers yet, Delegate.Combine with a null first argument returns
            // the new handler itself. Adding the same handler twice makes it run twice.
            ProgressCallback combined = (ProgressCallback)Delegate.Combine(newi, value);
            // The combined delegate is stored only if the field still equals the snapshot.
            // CompareExchange returns the value it found, so if another thread changed the field
            // meanwhile, the loop repeats with that newer delegate.
            prev = System.Threading.Interlocked.CompareExchange(ref this.ProgressChanged, combined, newi);
        } while (prev != newi);
    }

    /// <summary>
    /// Removes a handler with the same lock-free retry pattern as AddProgressHandler.
    /// </summary>
    public void RemoveProgressHandler(ProgressCallback value)
    {
        var prev = this.ProgressChanged;
        ProgressCallback? newi;
        do
        {
            newi = prev;
            // Delegate.Remove takes out the last occurrence of the handler and returns null when
            // no handlers remain. A handler that isn't registered leaves the list unchanged, and
            // the exchange still completes.
            ProgressCallback? removed = (ProgressCallback?)Delegate.Remove(newi, value);
            prev = System.Threading.Interlocked.CompareExchange(ref this.ProgressChanged, removed, newi);
        } while (prev != newi);
    }

    /// <summary>
    /// Dispatches one sync job by its step context. Contexts other than Livery and AirlinePack do
    /// nothing after the progress bar reset.
    /// </summary>
    public void Install(SyncJob job, Simulator simulator, UpdateInfo2 update)
    {
        // Resets the job's own progress bar value. This is separate from the Progress field, which
        // is not touched here.
        job.Settings.ProgressBarValue = 0d;

        InstallStepBase.StepContext context = job.GetStepContext();

        if (context == InstallStepBase.StepContext.Livery)
        {
            // The job's context object is cast to AddonInstaller for a livery. ProcessLivery
            // catches its own exceptions, so this call returns normally even when the install
            // failed.
            ProcessLivery((AddonInstaller)job.Context(), simulator, update);
            return;
        }

        // For airline packs the context holds an AirlinePackInstaller, and any exception from
        // extraction, copying or registry writes reaches the caller of Install.
        if (context == InstallStepBase.StepContext.AirlinePack)
            ExtractAndInstall(job, simulator, update);
    }

    /// <summary>
    /// Runs the airline pack steps in a fixed order: clean work folder, archive check, extraction,
    /// part copy, registry records, cleanup. Any throwing step stops the rest.
    /// </summary>
    public void ExtractAndInstall(SyncJob job, Simulator simulator, UpdateInfo2 update)
    {
        string activePath = AppContext.AppContext.GetActivePath();
        // The archive path comes from the update's local path under the active path. The work
        // folder is named after the archive without its extension, so "pack.zip" is extracted into
        // a sibling folder "pack".
        string zipPath = FileUtilities.CombinePath(activePath, update.GetLocalPath()), filename = Path.GetFileNameWithoutExtension(zipPath);

        string workInProgress = FileUtilities.CombinePath(activePath, filename);

        // Removes any leftover folder, including one left by an earlier run that threw before the
        // final cleanup, so each extraction starts from an empty folder.
        if (Directory.Exists(workInProgress))
            Directory.Delete(workInProgress, true);

        Directory.CreateDirectory(workInProgress);

        // VerifyZipFile throws InvalidOperationException itself when the archive is not valid, so
        // an invalid archive stops here before anything is extracted.
        if (!VerifyZipFile(zipPath))
            throw new Exception(StringTable.GetString(-489429936));

        // Extract
        ExtractRO(zipPath, workInProgress);

        // Install
        UpdateLivery(job, workInProgress);

        // UpdateLivery logs and rethrows its own exceptions, so these registry records are written
        // only when every part was copied.
        SaveLiveryInfo(job.GetState().GetSimType().ToString(), job);

        // Reached only when every step above succeeded. After a failure the extracted files stay
        // until the next run removes them.
        if (Directory.Exists(workInProgress))
            Directory.Delete(workInProgress, true);
    }

    /// <summary>
    /// Copies the extracted airline pack parts into the simulator. Outside MSFS and MSFS2024 it
    /// copies per pack flag, and for those two it prepares the data folder instead. Every error is
    /// logged and rethrown.
    /// </summary>
    private void UpdateLivery(SyncJob job, string folder)
    {
        try
        {
            // The job's context is cast to AirlinePackInstaller. A null pack is checked only in
            // the non-MSFS branch.
            AirlinePackInstaller pack = (AirlinePackInstaller)job.Context();
            Simulator.SimType simType = job.GetState().GetSimType();

            // Non-MSFS branch. Each of the five pack flags adds one part, checked in a fixed
            // order. Several can be true, and each one copies its own part.
            if (simType != Simulator.SimType.MSFS && simType != Simulator.SimType.MSFS2024)
            {
                // Relative folder under the addon folder. CopyAirlinePackPart copies each included
                // part's extra folder there.
                string destination = StringTable.GetString(-489429778);

                // With no pack there is nothing to copy, and the method returns without error.
                if (pack == null)
                    return;

                // The job's attempt count is passed on because it chooses the priority subfolder
                // that CopyAirlinePackPart reads when the pack has a priority.
                if (pack.GetIsInstalled())
                    CopyAirlinePackPart(pack, folder, StringTable.GetString(-489483388), destination, job.GetAttempts());

                if (pack.GetIsVerified())
                    CopyAirlinePackPart(pack, folder, StringTable.GetString(-489455582), destination, job.GetAttempts());

                if (pack.GetIsUpdateAvailable())
                    CopyAirlinePackPart(pack, folder, StringTable.GetString(-489480316), destination, job.GetAttempts());

                if (pack.GetIsEnabled())
                    CopyAirlinePackPart(pack, folder, StringTable.GetString(-489454546), destination, job.GetAttempts());

                if (pack.GetIsLocked())
                    CopyAirlinePackPart(pack, folder, StringTable.GetString(-489453622), destination, job.GetAttempts());

                return;
            }

            // Only MSFS and MSFS2024 reach this point, because the branch above returns for every
            // other type, so the switch sets condition to true.
            bool condition;

            switch (job.GetState().GetSimType())
            {
                case Simulator.SimType.MSFS:
                case Simulator.SimType.MSFS2024:
                    condition = true;
                    break;
                default:
                    condition = false;
                    break;
            }

            if (condition)
            {
                // The flag file is looked up in the active simulator's data folder, but it is
                // written from the job's simulator info. It is written only when missing, so
                // existing contents are kept.
                if (!File.Exists(FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().GetDataFolder().FullName, StringTable.GetString(-489479001))))
                    SimulatorHelpers.WriteSimulatorFlagFileAlt(job.GetState().GetSimulatorInfo());

                // Copies a folder from the active simulator's install folder into the job's data
                // folder once. It is skipped when the target already exists or the source is
                // missing.
                if (!Directory.Exists(FileUtilities.CombinePath(job.GetState().GetDataFolder().FullName, StringTable.GetString(-489462034)) ?? string.Empty)
                    && Directory.Exists(FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().GetInstallFolder().FullName, StringTable.GetString(-489429821))))
                {
                    CopyDirectory(FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().GetInstallFolder().FullName, StringTable.GetString(-489429821)),
                        FileUtilities.CombinePath(job.GetState().GetDataFolder().FullName, StringTable.GetString(-489462034)) ?? string.Empty, true);
                }

                // The check looks for this airline's ICAO subfolder, but the copy takes the whole
                // parent folder, so every airline folder present in the extracted archive is
                // copied into the data folder.
                if (Directory.Exists(string.Concat(folder, StringTable.GetString(-489429871), pack.AirlineIcao)))
                    CopyDirectory(string.Concat(folder, StringTable.GetString(-489429871)), job.GetState().GetDataFolder().FullName ?? string.Empty, true);
            }
        }
        catch (Exception ex)
        {
            // Logs the short message and then the full exception. The bare throw keeps the
            // original stack trace for ExtractAndInstall's caller.
            FileLogger.Log(string.Concat(StringTable.GetString(-489429887), ex.Message));
            FileLogger.LogMessage($"{StringTable.GetString(-489429887)}{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
            throw;
        }
    }

    /// <summary>
    /// Copies one part, named by kind, of an airline pack from the extracted folder into the addon
    /// folder. Required subfolders throw when missing, an optional extra folder is chosen by a
    /// second pack flag, and a priority overlay is chosen by the attempt number.
    /// </summary>
    private void CopyAirlinePackPart(AirlinePackInstaller pack, string folder, string kind, string destination, int attempt)
    {
        string typeFolder = $"{StringTable.GetString(-489477567)}{pack.GetAircraftType()}";
        // Relative target folder made of a fixed folder, the prefixed aircraft type name and
        // another fixed folder. All parts of one aircraft type share it.
        string relativeFolder = FileUtilities.CombinePath(FileUtilities.CombinePath(StringTable.GetString(-489429143), typeFolder), StringTable.GetString(-489429171));
        // Default source and target end in the kind folder under the airline's ICAO folder.
        string source = FileUtilities.CombinePath(folder, StringTable.GetString(-489429188), pack.AirlineIcao, kind);
        string airlineFolder = FileUtilities.CombinePath(folder, StringTable.GetString(-489429188), pack.AirlineIcao);
        string target = FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().GetAddonFolder().FullName, relativeFolder, pack.AirlineIcao, kind);

        // The part that the caller copies for GetIsInstalled uses the airline folder itself as
        // source and target, not a kind subfolder.
        if (kind == StringTable.GetString(-489483388))
        {
            source = FileUtilities.CombinePath(folder, StringTable.GetString(-489429188), pack.AirlineIcao);
            target = FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().GetAddonFolder().FullName, relativeFolder, pack.AirlineIcao);
        }

        // A missing source folder skips the part without error. Once the source exists, the
        // subfolders copied below must also exist, or CopyRequired throws.
        if (!Directory.Exists(source))
            return;

        // Both required copies overwrite existing files in the target through CopyDirectory.
        CopyRequired(FileUtilities.CombinePath(source, StringTable.GetString(-489429202), StringTable.GetString(-489459260)),
            FileUtilities.CombinePath(target, StringTable.GetString(-489429202), StringTable.GetString(-489459260)));
        CopyRequired(FileUtilities.CombinePath(source, StringTable.GetString(-489429229)),
            FileUtilities.CombinePath(target, StringTable.GetString(-489429229)));

        // Each kind is mapped to a second pack flag that decides whether its extra folder is also
        // copied. The flag differs from the one that made the caller copy this part, so the part
        // for GetIsVerified includes its extra folder only when GetIsRequired is true. An unknown
        // kind includes nothing.
        bool include;
        if (kind == StringTable.GetString(-489455582))
            include = pack.GetIsRequired();
        else if (kind == StringTable.GetString(-489483388))
            include = pack.GetIsHidden();
        else if (kind == StringTable.GetString(-489480316))
            include = pack.GetIsFeatured();
        else if (kind == StringTable.GetString(-489454546))
            include = pack.GetIsPending();
        else if (kind == StringTable.GetString(-489453622))
            include = pack.GetIsFailed();
        else
            include = false;

        // The extra folder is named kind plus a fixed suffix and goes into the shared destination
        // folder, so extra folders of several kinds are merged there.
        if (include)
        {
            CopyRequired(FileUtilities.CombinePath(airlineFolder, kind + StringTable.GetString(-489429244)),
                FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().GetAddonFolder().FullName, destination));
        }

        // The priority overlay runs after the regular copy into the same target subfolder, so its
        // files replace files of the same name.
        if (pack.GetPriority() > 0)
        {
            // Attempt 0 is read as 1, so the first run and the first retry both read the same
            // overlay. Attempt 0 reads the prefix plus "1", attempt 3 reads the prefix plus "3",
            // and negative values pass through unchanged.
            if (attempt == 0)
                attempt = 1;

            string prioritySource = FileUtilities.CombinePath(airlineFolder, StringTable.GetString(-489429003), $"{StringTable.GetString(-489429020)}{attempt}", kind,
                StringTable.GetString(-489429202), StringTable.GetString(-489459260));
            CopyRequired(prioritySource, FileUtilities.CombinePath(target, StringTable.GetString(-489429202), StringTable.GetString(-489459260)));
        }

        // Copies a folder that must exist. A missing one throws an exception naming the path and
        // this part's kind, which stops the remaining parts and reaches UpdateLivery's catch.
        void CopyRequired(string from, string to)
        {
            if (Directory.Exists(from))
            {
                CopyDirectory(from, to, true);
                return;
            }

            throw new Exception($"{StringTable.GetString(-489426888)}{from}{StringTable.GetString(-489452553)}{kind}{StringTable.GetString(-489426920)}");
        }
    }

    /// <summary>
    /// Installs one livery end to end. Every exception is logged and swallowed by the outer catch,
    /// so callers see success and failure alike, and a failure leaves any files copied so far in
    /// place.
    /// </summary>
    public void ProcessLivery(AddonInstaller addon, Simulator simulator, UpdateInfo2 update)
    {
        try
        {
            // Each OnProgressChange here adds 5 to the running total and sends the new total to
            // the handlers.
            OnProgressChange(5, StringTable.GetString(-489429034));
            string activePath = AppContext.AppContext.GetActivePath();

            // The result is not checked because VerifyZipFile either returns true or throws, and
            // the outer catch handles the throw.
            VerifyZipFile(update.GetArchiveName());

            OnProgressChange(5, StringTable.GetString(-489429053));
            // Extracts into the active path. The returned folder is searched for the config file
            // and the aircraft and texture folders and is later removed by the cleanup.
            string extractedFolder = ExtractRO(update.GetArchiveName(), activePath);

            string layoutSuffix;
            // The suffix added to the registry key joins one of two fixed prefixes with the
            // simulator type name. Any type outside these six throws NotSupportedException, which
            // the outer catch logs, so nothing is installed.
            switch (simulator.GetSimType())
            {
                case Simulator.SimType.v4:
                case Simulator.SimType.v5:
                case Simulator.SimType.v6:
                    layoutSuffix = $"{StringTable.GetString(-489446707)}{simulator.GetSimType()}";
                    break;
                case Simulator.SimType.FSX:
                case Simulator.SimType.MSFS:
                case Simulator.SimType.MSFS2024:
                    layoutSuffix = $"{StringTable.GetString(-489468266)}{simulator.GetSimType()}";
                    break;
                default:
                    throw new NotSupportedException($"{StringTable.GetString(-489429063)}{simulator.GetSimType()}{StringTable.GetString(-489429101)}");
            }

            // Searches the whole extracted tree and keeps the first match whose parent folder name
            // equals one fixed name or starts with another, ignoring case. When several files
            // qualify, the order returned by GetFiles decides.
            string configFile = Directory.GetFiles(extractedFolder, StringTable.GetString(-489446661), SearchOption.AllDirectories)
                .FirstOrDefault(file =>
                {
                    string parent = Path.GetFileName(Path.GetDirectoryName(file)) ?? string.Empty;
                    return parent.Equals(StringTable.GetString(-489478940), StringComparison.OrdinalIgnoreCase)
                        || parent.StartsWith(StringTable.GetString(-489478954), StringComparison.OrdinalIgnoreCase);
                });

            // No qualifying config file means nothing is copied and no registry value is written.
            // The method only logs and returns, leaving the extracted files in place.
            if (string.IsNullOrEmpty(configFile))
            {
                FileLogger.Log($"{StringTable.GetString(-489429107)}{addon.GetVariant()}{StringTable.GetString(-489429425)}{addon.GetRank()}");
                return;
            }

            string registryKey;
            string profileRoot = string.Concat(ProductManager.GetProfileFolder(), StringTable.GetString(-489462467));

            // A320Neo2 and A320SL2 on MSFS2024 are stored under the A3202 product's registry name,
            // still with the suffix for this simulator type.
            if ((addon.GetModel() == ProductManager.AircraftType.A320Neo2 || addon.GetModel() == ProductManager.AircraftType.A320SL2)
                && simulator.GetSimType() == Simulator.SimType.MSFS2024)
                registryKey = string.Concat(GetRegistryName(ProductManager.AircraftType.A3202, simulator), layoutSuffix);
            else
                registryKey = string.Concat(GetRegistryName(addon, simulator), layoutSuffix);

            // Each INI value falls back to one built from the addon when the key is missing. The
            // source name defaults to the airline ICAO, a separator and the livery code.
            string sourceName = FileUtilities.ReadIniValue(StringTable.GetString(-489480287), configFile)
                ?? string.Concat(addon.AirlineIcao, StringTable.GetString(-489480228), addon.GetLiveryCode());
            // Country code and suffix fall back first to the addon's own value and then to an
            // empty string, so neither is ever null.
            addon.SetCountryCode(FileUtilities.ReadIniValue(StringTable.GetString(-489483990), configFile) ?? addon.GetVariant() ?? string.Empty);
            addon.SetSuffix(FileUtilities.ReadIniValue(StringTable.GetString(-489484019), configFile) ?? addon.GetChannel() ?? string.Empty);

            // One fixed suffix value is replaced by the channel, which the aircraft config later
            // uses as its suffix.
            if (addon.GetSuffix() == StringTable.GetString(-489486472))
                addon.SetSuffix(addon.GetChannel());

            // The directory defaults to the variant, a separator, the livery code and a fixed
            // ending.
            addon.SetDirectory(FileUtilities.ReadIniValue(StringTable.GetString(-489483784), configFile)
                ?? string.Concat(addon.GetVariant(), StringTable.GetString(-489480046), addon.GetLiveryCode(), StringTable.GetString(-489485256)));
            // Must be set before the folder installs and WriteAircraftConfig below, because they
            // build their target paths from GetSourceName.
            addon.SetSourceName(sourceName);

            string valueName;
            // The value name joins ICAO, livery code and package with a separator. For Concorde or
            // an alternate simulator layout, the rank is added as a fourth part.
            if (addon.GetModel() != ProductManager.AircraftType.Concorde && !simulator.IsAlternateLayout())
                valueName = $"{addon.AirlineIcao}{StringTable.GetString(-489473335)}{addon.GetLiveryCode()}{StringTable.GetString(-489473335)}{addon.GetPackage()}";
            else
                valueName = $"{addon.AirlineIcao}{StringTable.GetString(-489473335)}{addon.GetLiveryCode()}{StringTable.GetString(-489473335)}{addon.GetPackage()}{StringTable.GetString(-489473335)}{addon.GetRank()}";

            // Stored on the addon because WriteAircraftConfig uses it to pick the A321Neo title,
            // engine and UI type. A missing key gives an empty string, which takes each engine's
            // fallback branch.
            addon.SourcePath = FileUtilities.ReadIniValue(StringTable.GetString(-489483863), configFile) ?? string.Empty;

            OnProgressChange(5, string.Concat(StringTable.GetString(-489429453), addon.GetChannel()));

            string liveryName;
            // The same A320Neo2 and A320SL2 on MSFS2024 case uses the model's enum name as the
            // livery name instead of the product's one.
            if ((addon.GetModel() == ProductManager.AircraftType.A320Neo2 || addon.GetModel() == ProductManager.AircraftType.A320SL2)
                && simulator.GetSimType() == Simulator.SimType.MSFS2024)
                liveryName = addon.GetModel().ToString();
            else
                liveryName = GetLiveryName(addon, simulator);

            OnProgressChange(5, string.Concat(StringTable.GetString(-489429453), addon.GetChannel()));

            AddonPackage package;
            // The product lookup uses the same remap. A null product counts as non-modular and
            // takes the folder path below.
            if ((addon.GetModel() == ProductManager.AircraftType.A320Neo2 || addon.GetModel() == ProductManager.AircraftType.A320SL2)
                && simulator.GetSimType() == Simulator.SimType.MSFS2024)
                package = AppContext.AppContext.FindProduct(ProductManager.AircraftType.A3202, simulator.GetSimType());
            else
                package = AppContext.AppContext.FindProduct(addon.GetModel(), simulator.GetSimType());

            if (package?.IsModular ?? false)
            {
                // When the modular install reports failure, a toast and a log entry are shown and
                // the method returns before any registry value is written.
                if (!InstallModularPackage(configFile, addon, simulator, package))
                {
                    ToastNotifier.ShowToast(string.Concat(addon.GetChannel(), StringTable.GetString(-489429471)), string.Concat(StringTable.GetString(-489429477), addon.GetChannel()), false);
                    FileLogger.Log(string.Concat(StringTable.GetString(-489429279), addon.GetChannel()));
                    return;
                }
            }
            else
            {
                // InstallAircraftFolder has no catch of its own, so its errors abort the whole
                // livery through the outer catch. InstallTextureFolder logs and rethrows its
                // errors, and its result is ignored.
                string aircraftFolder = InstallAircraftFolder(extractedFolder, liveryName, addon, simulator);
                InstallTextureFolder(extractedFolder, liveryName, addon, simulator);

                try
                {
                    // The flag file and the aircraft config share one try block. A failure in
                    // either is only logged, so the folder copies above are kept and the install
                    // goes on.
                    if (!File.Exists(FileUtilities.CombinePath(AppContext.AppContext.GetActiveSimulator().GetCommunityFolder().FullName, StringTable.GetString(-489479001))))
                        SimulatorHelpers.WriteSimulatorFlagFile(simulator.GetSimulatorInfo());

                    WriteAircraftConfig(liveryName, addon);
                }
                catch (Exception ex)
                {
                    FileLogger.Log(StringTable.GetString(-489429324));
                    FileLogger.Log(ex.ToString());
                }

                // An empty result means no extracted subfolder matched. The texture copy and
                // config above have already run, but no livery file and no registry values are
                // written.
                if (string.IsNullOrEmpty(aircraftFolder))
                {
                    ToastNotifier.ShowToast(string.Concat(addon.GetChannel(), StringTable.GetString(-489429471)), string.Concat(StringTable.GetString(-489424514), addon.GetChannel()), false);
                    FileLogger.Log(string.Concat(StringTable.GetString(-489424567), addon.GetChannel(), StringTable.GetString(-489424611)));
                    return;
                }

                OnProgressChange(5, string.Concat(StringTable.GetString(-489429453), addon.GetChannel()));
                // Copies the single livery file into the aircraft type's folder. It is skipped
                // quietly when the archive has no such file.
                CopyLiveryFile(extractedFolder, aircraftFolder, addon, liveryName);
            }

            OnProgressChange(5, string.Concat(StringTable.GetString(-489429453), addon.GetChannel()));
            OnProgressChange(5, string.Concat(StringTable.GetString(-489424632), addon.GetChannel()));

            // Four values under profile root, registry key and value name record source name,
            // latest version, rank and simulator type, and a DWORD set to 1 under the joined path
            // follows.
            RegistryHelper.WriteRegistryValueWithData(profileRoot, registryKey, valueName, StringTable.GetString(-489446025), sourceName);
            RegistryHelper.WriteRegistryValueWithData(profileRoot, registryKey, valueName, StringTable.GetString(-489479982), addon.GetLatestVersion().ToString());
            RegistryHelper.WriteRegistryValueWithData(profileRoot, registryKey, valueName, StringTable.GetString(-489424404), addon.GetRank().ToString());
            RegistryHelper.WriteRegistryValueWithData(profileRoot, registryKey, valueName, StringTable.GetString(-489446783), simulator.GetSimType().ToString());
            RegistryHelper.SetRegistryDword($"{profileRoot}{StringTable.GetString(-489480422)}{registryKey}{StringTable.GetString(-489480422)}{valueName}", StringTable.GetString(-489446767), 1);

            OnProgressChange(5, string.Concat(StringTable.GetString(-489424632), addon.GetChannel()));

            // With a custom path enabled, the archive and extracted folder are kept, and otherwise
            // they are removed.
            if (!AppContext.AppContext.IsCustomPathEnabled())
                AppContext.AppContext.CleanupFolders(activePath, new[] { update.GetArchiveName(), extractedFolder });

            OnProgressChange(5, StringTable.GetString(-489424420));

            // Fills the bar to at least 100 in steps of 10, with a 50 ms pause each. Starting from
            // 0, the folder path reaches 45 after nine steps of 5, and six more steps give 105.
            // The modular path reaches 40 and stops at exactly 100. When Progress is already 100
            // or more, the loop is skipped.
            while (Progress < 100)
            {
                OnProgressChange(10, StringTable.GetString(-489424459));
                Thread.Sleep(50);
            }

            ToastNotifier.ShowToast(string.Concat(addon.GetChannel(), StringTable.GetString(-489424467)),
                $"{addon.GetChannel()}{StringTable.GetString(-489424486)}{addon.GetModel()}{StringTable.GetString(-489424502)}{simulator.SimName}", false);
        }
        catch (Exception ex)
        {
            // Only the message and the full exception are logged. Nothing is rethrown, so Install
            // and its caller continue as after success.
            FileLogger.Log(string.Concat(StringTable.GetString(-489424796), ex.Message));
            FileLogger.LogMessage($"{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    /// <summary>
    /// Never returns false. An invalid archive throws InvalidOperationException, so callers may
    /// ignore the result.
    /// </summary>
    private bool VerifyZipFile(string value)
    {
        if (FileUtilities.IsValidZipArchive(value))
            return true;
        throw new InvalidOperationException(StringTable.GetString(-489429936));
    }

    /// <summary>
    /// Returns the folder reported by FileUtilities.ExtractZipToFolder. Failures are logged with
    /// the store layout setting and rethrown unchanged.
    /// </summary>
    private string ExtractRO(string archive, string folder)
    {
        try
        {
            return FileUtilities.ExtractZipToFolder(archive, folder);
        }
        catch (Exception ex)
        {
            FileLogger.LogMessage(StringTable.GetString(-489424806) + ex.Message, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            throw;
        }
    }

    /// <summary>
    /// Reads the product for the addon's model and simulator type and dereferences the result
    /// without a null check, so an unknown pair throws and ProcessLivery's outer catch handles it.
    /// </summary>
    private string GetLiveryName(AddonInstaller addon, Simulator simulator)
    {
        return AppContext.AppContext.FindProduct(addon.GetModel(), simulator.GetSimType()).LiveryName;
    }

    private string GetRegistryName(AddonInstaller addon, Simulator simulator)
    {
        return AppContext.AppContext.FindProduct(addon.GetModel(), simulator.GetSimType()).RegistryName;
    }

    /// <summary>
    /// Overload taking the model directly so ProcessLivery can look up the A3202 registry name for
    /// the remapped models.
    /// </summary>
    private string GetRegistryName(ProductManager.AircraftType model, Simulator simulator)
    {
        return AppContext.AppContext.FindProduct(model, simulator.GetSimType()).RegistryName;
    }

    /// <summary>
    /// Copies only for MSFS and MSFS2024; other types always get null. Errors are logged and
    /// rethrown. The last target is returned.
    /// </summary>
    private string InstallTextureFolder(string folder, string liveryName, AddonInstaller addon, Simulator simulator)
    {
        string target = null;

        try
        {
            // Only the top level of the extracted folder is scanned, and subfolders are handled by
            // CopyDirectory's recursion.
            foreach (string directory in Directory.GetDirectories(folder))
            {
                // The case-insensitive match runs on the full path, so a match in the extracted
                // folder's own path makes every subfolder qualify.
                if (directory.IndexOf(StringTable.GetString(-489424840), StringComparison.OrdinalIgnoreCase) < 0)
                    continue;

                if (simulator.GetSimType() == Simulator.SimType.MSFS || simulator.GetSimType() == Simulator.SimType.MSFS2024)
                {
                    // The relative target is built from livery name, package and source name.
                    // Several matching folders get the same target and merge, later ones
                    // overwriting files.
                    target = $"{StringTable.GetString(-489424853)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489480228)}{addon.GetSourceName()}{StringTable.GetString(-489424649)}{addon.GetSourceName()}{StringTable.GetString(-489480422)}";
                    CopyDirectory(directory, $"{AppContext.AppContext.GetActiveSimulator().GetCommunityFolder()}{StringTable.GetString(-489480422)}{target}", true);
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            throw;
        }

        return target;
    }

    /// <summary>
    /// Copies each matching top-level folder to a target chosen by simulator and model and returns
    /// the relative target of the last match. It has no catch, so errors abort ProcessLivery
    /// through its outer catch.
    /// </summary>
    private string InstallAircraftFolder(string folder, string liveryName, AddonInstaller addon, Simulator simulator)
    {
        string target = null;

        foreach (string directory in Directory.GetDirectories(folder))
        {
            // Same full-path, case-insensitive match as the texture search, with a different
            // marker string.
            if (directory.IndexOf(StringTable.GetString(-489478951), StringComparison.OrdinalIgnoreCase) < 0)
                continue;

            // MSFS and MSFS2024 copy into the community folder, under the same livery, package and
            // source name path as the texture folder.
            if (simulator.GetSimType() == Simulator.SimType.MSFS || simulator.GetSimType() == Simulator.SimType.MSFS2024)
            {
                target = $"{StringTable.GetString(-489424853)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489480228)}{addon.GetSourceName()}{StringTable.GetString(-489424665)}{addon.GetSourceName()}{StringTable.GetString(-489480422)}";
                CopyDirectory(directory, $"{AppContext.AppContext.GetActiveSimulator().GetCommunityFolder()}{StringTable.GetString(-489480422)}{target}", true);
            }
            else if (addon.GetModel() == ProductManager.AircraftType.Concorde)
            {
                // Concorde outside MSFS goes into the addon folder under a fixed prefix and the
                // source name only.
                target = StringTable.GetString(-489424681) + addon.GetSourceName() + StringTable.GetString(-489480422);
                CopyDirectory(directory, $"{AppContext.AppContext.GetActiveSimulator().GetAddonFolder()}{StringTable.GetString(-489480422)}{target}", true);
            }
            else
            {
                // Other models outside MSFS go into the addon folder under livery name and
                // package, then ICAO and livery code.
                target = $"{StringTable.GetString(-489424853)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489424665)}{addon.AirlineIcao}{StringTable.GetString(-489480228)}{addon.GetLiveryCode()}{StringTable.GetString(-489480422)}";
                CopyDirectory(directory, $"{AppContext.AppContext.GetActiveSimulator().GetAddonFolder()}{StringTable.GetString(-489480422)}{target}", true);
            }
        }

        // Stays null when no folder matched, which ProcessLivery treats as a failed install.
        return target;
    }

    /// <summary>
    /// Builds and saves the aircraft config for the livery and writes its texture config. Values
    /// are chosen per model and, for A321Neo, per engine and source path. It throws for any model
    /// it does not list.
    /// </summary>
    private void WriteAircraftConfig(string liveryName, AddonInstaller addon)
    {
        // Source under the install folder and two targets under the community folder. The two
        // targets differ only in the fixed string before the repeated source name.
        string sourceFolder = $"{AppContext.AppContext.GetActiveSimulator().GetInstallFolder()}{StringTable.GetString(-489424724)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489424757)}";
        string targetFolder = $"{AppContext.AppContext.GetActiveSimulator().GetCommunityFolder()}{StringTable.GetString(-489424724)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489480228)}{addon.GetSourceName()}{StringTable.GetString(-489472783)}{addon.GetSourceName()}{StringTable.GetString(-489480422)}";
        string layoutFolder = $"{AppContext.AppContext.GetActiveSimulator().GetCommunityFolder()}{StringTable.GetString(-489424724)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489480228)}{addon.GetSourceName()}{StringTable.GetString(-489424004)}{addon.GetSourceName()}{StringTable.GetString(-489480422)}";

        // The copy from the install folder is optional and skipped when that folder does not
        // exist.
        if (Directory.Exists(sourceFolder))
            CopyDirectory(sourceFolder, targetFolder, true);

        // 111 stays only for Concorde, whose title prefix does not use the variant code.
        int variantCode = 111;
        string titlePrefix = string.Empty;

        // The variant code depends on model and engine. An A319 with CFM gets 115 and any other
        // package gets 131, and A3202 and A320SL2 share 214 and 232.
        switch (addon.GetModel())
        {
            case ProductManager.AircraftType.A319:
                variantCode = addon.GetPackage() == ProductManager.EngineType.CFM ? 115 : 131;
                titlePrefix = $"{StringTable.GetString(-489424018)}{variantCode}{StringTable.GetString(-489424035)}";
                break;
            case ProductManager.AircraftType.A3202:
                variantCode = addon.GetPackage() == ProductManager.EngineType.CFM ? 214 : 232;
                titlePrefix = $"{StringTable.GetString(-489424062)}{variantCode}{StringTable.GetString(-489424035)}";
                break;
            case ProductManager.AircraftType.A321:
                variantCode = addon.GetPackage() == ProductManager.EngineType.CFM ? 211 : 231;
                titlePrefix = $"{StringTable.GetString(-489424079)}{variantCode}{StringTable.GetString(-489424035)}";
                break;
            case ProductManager.AircraftType.A320SL2:
                variantCode = addon.GetPackage() == ProductManager.EngineType.CFM ? 214 : 232;
                titlePrefix = $"{StringTable.GetString(-489424062)}{variantCode}{StringTable.GetString(-489424084)}";
                break;
            case ProductManager.AircraftType.A321SL:
                variantCode = addon.GetPackage() == ProductManager.EngineType.CFM ? 211 : 231;
                titlePrefix = $"{StringTable.GetString(-489424079)}{variantCode}{StringTable.GetString(-489424084)}";
                break;
            case ProductManager.AircraftType.A321Neo:
                // A321Neo keys on LEAP instead of CFM. LEAP gives 251 and any other package 271.
                variantCode = addon.GetPackage() == ProductManager.EngineType.LEAP ? 251 : 271;
                titlePrefix = $"{StringTable.GetString(-489424079)}{variantCode}{StringTable.GetString(-489424111)}";
                break;
            case ProductManager.AircraftType.Concorde:
                titlePrefix = StringTable.GetString(-489424121);
                break;
            default:
                // Models not listed here, A320Neo2 among them, throw before anything is written.
                // ProcessLivery's inner catch logs it, so no config or texture file is produced.
                throw new ArgumentOutOfRangeException();
        }

        bool extendedLayout = false;

        AircraftConfig config = new AircraftConfig();
        // Default title: prefix, separator, channel. A321Neo replaces it below with one of several
        // fixed prefixes joined directly to the channel.
        config.Title = titlePrefix + StringTable.GetString(-489480228) + addon.GetChannel();
        config.SetSim($"{StringTable.GetString(-489423877)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}");
        config.SetTexture(addon.GetSourceName() ?? string.Empty);
        config.SetThumbnail(addon.GetSourceName() ?? string.Empty);
        config.SetUiVariation(addon.GetSourceName() ?? string.Empty);
        config.SetCreator(StringTable.GetString(-489423896) + addon.Author);
        config.SetAirlineIata(addon.AirlineIata);
        config.SetAirlineIcao(addon.AirlineIcao);
        config.AtcAirline = addon.GetCountryCode() ?? string.Empty;
        config.SetSuffix(addon.GetSuffix() ?? string.Empty);
        config.AtcId = addon.GetLiveryCode();
        config.SetParkingTypes(StringTable.GetString(-489480613));
        config.SetDirectory(addon.GetDirectory());

        // Sets the model-specific fields. The two SL models share type and ICAO values with their
        // base models but get their own UI type, ATC model and variant key.
        switch (addon.GetModel())
        {
            case ProductManager.AircraftType.A319:
                config.SetManufacturer(StringTable.GetString(-489480301));
                config.SetUiType($"{StringTable.GetString(-489423929)}{variantCode}{StringTable.GetString(-489423925)}{addon.GetPackage().ToString()}{StringTable.GetString(-489485256)}");
                config.SetIcaoTypeDesignator(StringTable.GetString(-489423940));
                config.SetIcaoModel(StringTable.GetString(-489423977));
                config.SetAtcModel($"{StringTable.GetString(-489423929)}{variantCode}");
                config.SetIcaoManufacturer(StringTable.GetString(-489480301));
                config.ModelKey = StringTable.GetString(-489455582);
                config.SetVariantFlag(0);
                config.VariantKey = StringTable.GetString(-489455582);

                // The engine model is set only for IAE and CFM. Other packages leave it unset.
                switch (addon.GetPackage())
                {
                    case ProductManager.EngineType.IAE:
                        config.SetEngineModel(StringTable.GetString(-489424000));
                        break;
                    case ProductManager.EngineType.CFM:
                        config.SetEngineModel(StringTable.GetString(-489424272));
                        break;
                }
                break;

            case ProductManager.AircraftType.A3202:
                config.SetManufacturer(StringTable.GetString(-489480301));
                config.SetUiType($"{StringTable.GetString(-489424285)}{variantCode}{StringTable.GetString(-489423925)}{addon.GetPackage().ToString()}{StringTable.GetString(-489485256)}");
                config.SetIcaoTypeDesignator(StringTable.GetString(-489424297));
                config.SetIcaoModel(StringTable.GetString(-489424306));
                config.SetAtcModel($"{StringTable.GetString(-489424285)}{variantCode}");
                config.SetIcaoManufacturer(StringTable.GetString(-489480301));
                config.ModelKey = StringTable.GetString(-489483388);
                config.SetVariantFlag(0);
                config.VariantKey = StringTable.GetString(-489483388);

                switch (addon.GetPackage())
                {
                    case ProductManager.EngineType.IAE:
                        config.SetEngineModel(StringTable.GetString(-489482925));
                        break;
                    case ProductManager.EngineType.CFM:
                        config.SetEngineModel(StringTable.GetString(-489483748));
                        break;
                }
                break;

            case ProductManager.AircraftType.A321:
                config.SetManufacturer(StringTable.GetString(-489480301));
                config.SetUiType($"{StringTable.GetString(-489424325)}{variantCode}{StringTable.GetString(-489423925)}{addon.GetPackage().ToString()}{StringTable.GetString(-489485256)}");
                config.SetIcaoTypeDesignator(StringTable.GetString(-489480645));
                config.SetIcaoModel(StringTable.GetString(-489480686));
                config.SetAtcModel($"{StringTable.GetString(-489424325)}{variantCode}");
                config.SetIcaoManufacturer(StringTable.GetString(-489480301));
                config.ModelKey = StringTable.GetString(-489480316);
                config.SetVariantFlag(0);
                config.VariantKey = StringTable.GetString(-489480316);

                switch (addon.GetPackage())
                {
                    case ProductManager.EngineType.IAE:
                        config.SetEngineModel(StringTable.GetString(-489477390));
                        break;
                    case ProductManager.EngineType.CFM:
                        config.SetEngineModel(StringTable.GetString(-489477581));
                        break;
                }
                break;

            case ProductManager.AircraftType.A320SL2:
                config.SetManufacturer(StringTable.GetString(-489480301));
                config.SetUiType($"{StringTable.GetString(-489424285)}{variantCode}{StringTable.GetString(-489424337)}{addon.GetPackage().ToString()}{StringTable.GetString(-489485256)}");
                config.SetIcaoTypeDesignator(StringTable.GetString(-489424297));
                config.SetIcaoModel(StringTable.GetString(-489424306));
                config.SetAtcModel($"{StringTable.GetString(-489424285)}{variantCode}{StringTable.GetString(-489424365)}");
                config.SetIcaoManufacturer(StringTable.GetString(-489480301));
                config.ModelKey = StringTable.GetString(-489483388);
                config.SetVariantFlag(0);
                config.VariantKey = StringTable.GetString(-489424378);

                switch (addon.GetPackage())
                {
                    case ProductManager.EngineType.IAE:
                        config.SetEngineModel(StringTable.GetString(-489482925));
                        break;
                    case ProductManager.EngineType.CFM:
                        config.SetEngineModel(StringTable.GetString(-489483748));
                        break;
                }
                break;

            case ProductManager.AircraftType.A321SL:
                config.SetManufacturer(StringTable.GetString(-489480301));
                config.SetUiType($"{StringTable.GetString(-489424325)}{variantCode}{StringTable.GetString(-489424337)}{addon.GetPackage().ToString()}{StringTable.GetString(-489485256)}");
                config.SetIcaoTypeDesignator(StringTable.GetString(-489480645));
                config.SetIcaoModel(StringTable.GetString(-489480686));
                config.SetAtcModel($"{StringTable.GetString(-489424325)}{variantCode}{StringTable.GetString(-489424365)}");
                config.SetIcaoManufacturer(StringTable.GetString(-489480301));
                config.ModelKey = StringTable.GetString(-489480316);
                config.SetVariantFlag(1);
                config.VariantKey = StringTable.GetString(-489424376);

                switch (addon.GetPackage())
                {
                    case ProductManager.EngineType.IAE:
                        config.SetEngineModel(StringTable.GetString(-489477390));
                        break;
                    case ProductManager.EngineType.CFM:
                        config.SetEngineModel(StringTable.GetString(-489477581));
                        break;
                }
                break;

            case ProductManager.AircraftType.A321Neo:
                config.SetManufacturer(StringTable.GetString(-489480301));
                config.SetIcaoTypeDesignator(StringTable.GetString(-489480645));
                config.SetIcaoModel(StringTable.GetString(-489480686));
                config.SetAtcModel(StringTable.GetString(-489482353));
                config.ModelKey = StringTable.GetString(-489482353);
                config.SetIcaoManufacturer(StringTable.GetString(-489480301));
                config.SetVariantFlag(1);
                config.VariantKey = StringTable.GetString(-489477221);
                config.SetExtendedVersion(1);
                config.SetTankCapacity(4000);

                // The INI source path read in ProcessLivery selects title, engine model and UI
                // type. Some values also set extendedLayout, which changes the texture config
                // content.
                string sourcePath = addon.SourcePath;

                switch (addon.GetPackage())
                {
                    case ProductManager.EngineType.LEAP:
                        // Within LEAP, three source path values switch to the extended layout and
                        // two others do not. Any other value, including an empty string, takes the
                        // final default branch.
                        if (sourcePath == StringTable.GetString(-489483512))
                        {
                            config.Title = StringTable.GetString(-489424134) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489482583));
                            config.SetUiType(StringTable.GetString(-489477773));
                        }
                        else if (sourcePath == StringTable.GetString(-489483356))
                        {
                            config.Title = StringTable.GetString(-489424176) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489482583));
                            config.SetUiType(StringTable.GetString(-489477810));
                            extendedLayout = true;
                        }
                        else if (sourcePath == StringTable.GetString(-489483448))
                        {
                            config.Title = StringTable.GetString(-489424201) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489482724));
                            config.SetUiType(StringTable.GetString(-489482522));
                        }
                        else if (sourcePath == StringTable.GetString(-489483322))
                        {
                            config.Title = StringTable.GetString(-489424211) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489482724));
                            config.SetUiType(StringTable.GetString(-489482571));
                            extendedLayout = true;
                        }
                        else if (sourcePath == StringTable.GetString(-489483272))
                        {
                            config.Title = StringTable.GetString(-489424256) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489482340));
                            config.SetUiType(StringTable.GetString(-489482696));
                            extendedLayout = true;
                        }
                        else
                        {
                            config.Title = StringTable.GetString(-489423513) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489482340));
                            config.SetUiType(StringTable.GetString(-489482643));
                        }
                        break;

                    // Within PW, two source path values use the extended layout. Engine packages
                    // other than LEAP and PW keep the default title and set no engine model or UI
                    // type.
                    case ProductManager.EngineType.PW:
                        if (sourcePath == StringTable.GetString(-489483464))
                        {
                            config.Title = StringTable.GetString(-489423523) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489477710));
                            config.SetUiType(StringTable.GetString(-489477729));
                        }
                        else if (sourcePath == StringTable.GetString(-489483337))
                        {
                            config.Title = StringTable.GetString(-489423565) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489477710));
                            config.SetUiType(StringTable.GetString(-489478036));
                            extendedLayout = true;
                        }
                        else if (sourcePath == StringTable.GetString(-489483287))
                        {
                            config.Title = StringTable.GetString(-489423594) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489477854));
                            config.SetUiType(StringTable.GetString(-489477876));
                            extendedLayout = true;
                        }
                        else
                        {
                            config.Title = StringTable.GetString(-489423603) + addon.GetChannel();
                            config.SetEngineModel(StringTable.GetString(-489477854));
                            config.SetUiType(StringTable.GetString(-489477667));
                        }
                        break;
                }
                break;

            // Concorde is the only model here with its own manufacturer, sound key and extra key,
            // and it is the only one that sets an engine count.
            case ProductManager.AircraftType.Concorde:
                config.SetManufacturer(StringTable.GetString(-489423389));
                config.SetUiType(StringTable.GetString(-489448243));
                config.SetIcaoTypeDesignator(StringTable.GetString(-489423383));
                config.SetIcaoModel(StringTable.GetString(-489423422));
                config.SetAtcModel(StringTable.GetString(-489448243));
                config.ModelKey = StringTable.GetString(-489423426);
                config.ExtraKey = StringTable.GetString(-489423451);
                config.SetIcaoManufacturer(StringTable.GetString(-489423389));
                config.SetVariantFlag(0);
                config.VariantKey = StringTable.GetString(-489448243);
                config.SetEngineModel(StringTable.GetString(-489423469));
                config.SetEngineCount(4);
                config.SoundKey = StringTable.GetString(-489423480);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // The texture config is written before the aircraft config is saved. Its errors are only
        // logged, while errors from Save reach ProcessLivery's inner catch.
        WriteTextureConfig(extendedLayout, liveryName, addon, layoutFolder);

        // The config is saved into the community folder under livery name, package and source
        // name, the same base path as the aircraft folder.
        config.Save(FileUtilities.NormalizePath($"{AppContext.AppContext.GetActiveSimulator().GetCommunityFolder()}{StringTable.GetString(-489424853)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489480228)}{addon.GetSourceName()}{StringTable.GetString(-489483931)}"));
    }

    /// <summary>
    /// Copies the single livery file named after the livery code from the extracted folder's root
    /// into the aircraft type folder under the addon folder.
    /// </summary>
    private void CopyLiveryFile(string folder, string aircraftFolder, AddonInstaller addon, string liveryName)
    {
        string typeFolder;
        // Non-Concorde models use a prefixed livery name and package as the folder name, and
        // Concorde uses a fixed name.
        if (addon.GetModel() != ProductManager.AircraftType.Concorde)
            typeFolder = $"{StringTable.GetString(-489477567)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}";
        else
            typeFolder = StringTable.GetString(-489423760);

        string targetFolder = $"{AppContext.AppContext.GetActiveSimulator().GetAddonFolder()}{StringTable.GetString(-489429778)}{typeFolder}{StringTable.GetString(-489423786)}";
        // The target folder is created even when no livery file exists to copy.
        Directory.CreateDirectory(targetFolder);

        string source = folder + StringTable.GetString(-489480422) + addon.GetLiveryCode() + StringTable.GetString(-489423793);
        // A missing file is skipped quietly, and an existing target file is overwritten.
        if (File.Exists(source))
            File.Copy(source, targetFolder + addon.GetLiveryCode() + StringTable.GetString(-489423793), true);
    }

    /// <summary>
    /// Writes the texture config file into the given folder, creating the folder first. The two
    /// possible contents differ only in the fixed text between the repeated livery name and
    /// package.
    /// </summary>
    private void WriteTextureConfig(bool extendedLayout, string liveryName, AddonInstaller addon, string folder)
    {
        string content;
        if (extendedLayout)
            content = $"{StringTable.GetString(-489423822)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489423703)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489478897)}";
        else
            content = $"{StringTable.GetString(-489423822)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489423006)}{liveryName}{StringTable.GetString(-489480228)}{addon.GetPackage()}{StringTable.GetString(-489478897)}";

        try
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            string file = Path.Combine(folder, StringTable.GetString(-489479129));

            // Deletes any existing file first, so only the new content remains.
            if (File.Exists(file))
                File.Delete(file);

            File.WriteAllText(file, content);
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the aircraft config is still saved afterwards.
            FileLogger.Log(StringTable.GetString(-489479145) + ex.Message);
        }
    }

    private void EnsureDirectory(string path)
    {
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Records an installed airline pack in the registry, keyed by aircraft type and by ICAO plus
    /// simulator name. The caller passes the simulator type's enum name.
    /// </summary>
    private void SaveLiveryInfo(string simName, SyncJob job)
    {
        AirlinePackInstaller pack = (AirlinePackInstaller)job.Context();

        string root = ProductManager.GetProfileFolder() + StringTable.GetString(-489487320);
        string typeName = pack.GetAircraftType().ToString();
        // The value name is the ICAO, a separator and the simulator name. ICAO "ABC" with
        // simulator "MSFS" gives "ABC", the separator, then "MSFS".
        string valueName = pack.AirlineIcao + StringTable.GetString(-489473335) + simName;
        string icaoKey = StringTable.GetString(-489423053);
        string versionKey = StringTable.GetString(-489429711) + simName;
        string rankKey = StringTable.GetString(-489424404);
        string icao = pack.AirlineIcao;
        string version = pack.GetLatestVersion().ToString();

        // Two specific simulator names add a fixed suffix to the type key, giving those simulators
        // their own key.
        if (simName == StringTable.GetString(-489487255))
            typeName = pack.GetAircraftType().ToString() + StringTable.GetString(-489429667);
        else if (simName == StringTable.GetString(-489487310))
            typeName = pack.GetAircraftType().ToString() + StringTable.GetString(-489429695);

        // Three string values record ICAO, latest version and rank. The version value's name ends
        // with the simulator name.
        RegistryHelper.WriteRegistryValueWithData(root, typeName, valueName, icaoKey, icao);
        RegistryHelper.WriteRegistryValueWithData(root, typeName, valueName, versionKey, version);
        RegistryHelper.WriteRegistryValueWithData(root, typeName, valueName, rankKey, pack.GetRank().ToString());

        string keyPath = $"{root}{StringTable.GetString(-489480422)}{typeName}{StringTable.GetString(-489480422)}{valueName}";
        // Both DWORD flags are set to 1, and their names end with the simulator name, so each
        // simulator has its own pair under the same key.
        RegistryHelper.SetRegistryDword(keyPath, StringTable.GetString(-489429728) + simName, 1);
        RegistryHelper.SetRegistryDword(keyPath, StringTable.GetString(-489423067) + simName, 1);
    }

    private static void CreateDefaultFile(string folder)
    {
        try
        {
            string path = FileUtilities.NormalizePath(Path.Combine(folder, StringTable.GetString(-489468447)));

            if (File.Exists(path))
                return;

            File.WriteAllText(path, StringTable.GetString(-489422948));
            FileLogger.Log(StringTable.GetString(-489426639) + path);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489426682) + folder + StringTable.GetString(-489478327) + ex.Message);
        }
    }

    /// <summary>
    /// Copies files in parallel and overwrites existing ones. A missing source is only logged, and
    /// any error, including the AggregateException from Parallel.ForEach, is logged and
    /// rethrown.
    /// </summary>
    public void CopyDirectory(string source, string destination, bool recursive)
    {
        try
        {
            // A missing source is only logged and returns without copying, so callers that need
            // the folder check for it first.
            if (!Directory.Exists(source))
            {
                FileLogger.Log(StringTable.GetString(-489426474) + source);
                return;
            }

            DirectoryInfo sourceInfo = new DirectoryInfo(source);
            // Subfolders are listed before the destination is created, so a destination newly
            // created inside the source is not copied into itself.
            DirectoryInfo[] subDirectories = sourceInfo.GetDirectories();

            if (!sourceInfo.Exists)
                throw new DirectoryNotFoundException(StringTable.GetString(-489426504) + source);

            if (!Directory.Exists(destination))
                Directory.CreateDirectory(destination);

            // Files are copied in parallel with overwrite. Each task writes a different file name,
            // so no two tasks share a target.
            Parallel.ForEach(sourceInfo.GetFiles(), file =>
            {
                string target = Path.Combine(destination, file.Name);
                file.CopyTo(target, true);
                // The ReadOnly attribute is cleared on each copy, because File.Copy with overwrite
                // throws on a read-only target and a later run could not replace it.
                File.SetAttributes(target, File.GetAttributes(target) & ~FileAttributes.ReadOnly);
            });

            // Subfolders are copied in parallel by recursive calls. Each level logs and rethrows,
            // so a deep failure is logged once per level and reaches the caller wrapped in
            // AggregateException.
            if (recursive)
                Parallel.ForEach(subDirectories, directory => CopyDirectory(directory.FullName, Path.Combine(destination, directory.Name), recursive));
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489426822) + ex.Message);
            FileLogger.LogMessage($"{StringTable.GetString(-489426868)}{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
            throw;
        }
    }

    /// <summary>
    /// Adds the increment to Progress and calls the handlers with the new total and the status
    /// text.
    /// </summary>
    private void OnProgressChange(int progress, string text)
    {
        Progress += progress;

        // The field is read once by the null-conditional call. With no handlers only the total
        // changes, and a handler's exception reaches the caller of OnProgressChange.
        this.ProgressChanged?.Invoke(Progress, text);
    }
}
