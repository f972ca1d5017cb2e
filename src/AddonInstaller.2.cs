/*
 * Works out, for one airline livery of a product, which registry key records its install state.
 * From that key it reads the installed version, the installed flag, the release simulator and the
 * source name, then points the download path at a staged file. IsDisabled does all of this in one
 * pass: it builds the checksum key, picks a platform suffix from the active simulator, finds the
 * product package (falling back to a modular base on MSFS 2024), and finishes with EvaluateStatus.
 * The getters and setters hold the livery identity fields that make up that key. IsBeta instead
 * queues an uninstall job for this entry.
 */
using System;
using System.IO;
using AddonManager;

/// <summary>
/// The model, airline, livery code, package and rank feed the registry key and the staging file
/// names that IsDisabled builds.
/// </summary>
public sealed class AddonInstaller : UpdateInfo
{
    private ProductManager.EngineType _package;

    private ProductManager.AircraftType _model;

    private string _airlineIcao;

    private string _aircraftTitle;

    private string _variant;

    private string _liveryCode;

    /// <summary>
    /// IsDisabled sets this from the registry once a product package is found, using an empty
    /// string when the value is absent.
    /// </summary>
    private string _sourceName;

    private string _countryCode;

    private string _suffix;

    private string _directory;

    private string _sourcePath;

    public ProductManager.EngineType GetPackage() => _package;

    public void SetPackage(ProductManager.EngineType value)
    {
        _package = value;
    }

    public ProductManager.AircraftType GetModel() => _model;

    public void SetModel(ProductManager.AircraftType value)
    {
        _model = value;
    }

    public string GetAirlineIcao()
    {
        return _airlineIcao;
    }

    public void SetAirlineIcao(string value)
    {
        _airlineIcao = value;
    }

    public string GetAircraftTitle()
    {
        return _aircraftTitle;
    }

    public void SetAircraftTitle(string value)
    {
        _aircraftTitle = value;
    }

    public string GetVariant()
    {
        return _variant;
    }

    public void SetVariant(string value)
    {
        _variant = value;
    }

    public string GetLiveryCode() => _liveryCode;

    public void SetLiveryCode(string value) => _liveryCode = value;

    public string GetSourceName() => _sourceName;

    public void SetSourceName(string value) => _sourceName = value;

    public string GetCountryCode() => _countryCode;

    public void SetCountryCode(string value) => _countryCode = value;

    public string GetSuffix() => _suffix;

    public void SetSuffix(string value) => _suffix = value;

    public string GetDirectory() => _directory;

    public void SetDirectory(string value) => _directory = value;

    public string SourcePath
    {
        get => _sourcePath;
        set => _sourcePath = value;
    }

    /// <summary>
    /// Returns whether the livery is installed, and also refreshes the version, release, source and
    /// download path. Any exception is logged and yields false, so a malformed stored version reads
    /// as not installed.
    /// </summary>
    public override bool IsDisabled()
    {
        try
        {
            string checksum;

            // Concorde keys add the rank as a fourth segment, while other models stop after the
            // package; the segments are joined by the same table separator.
            if (GetModel() == ProductManager.AircraftType.Concorde)
            {
                checksum = $"{AirlineIcao}{StringTable.GetString(-489473335)}{GetLiveryCode()}{StringTable.GetString(-489473335)}{GetPackage()}{StringTable.GetString(-489473335)}{GetRank()}";
            }
            else
            {
                checksum = $"{AirlineIcao}{StringTable.GetString(-489473335)}{GetLiveryCode()}{StringTable.GetString(-489473335)}{GetPackage()}";
            }
            SetChecksum(checksum);

            // FS2020-platform entries always get the ranked key, which replaces the one just set
            // whatever the model.
            if (GetPlatform() == UpdateInfo.TargetPlatform.FlightSimulator2020)
            {
                SetChecksum($"{AirlineIcao}{StringTable.GetString(-489473335)}{GetLiveryCode()}{StringTable.GetString(-489473335)}{GetPackage()}{StringTable.GetString(-489473335)}{GetRank()}");
            }

            // Simulators not listed below leave the suffix empty, so the file name is then the
            // bare registry name.
            string platform = string.Empty;
            switch (AppContext.AppContext.GetActiveSimulator().GetSimType())
            {
                case Simulator.SimType.FSX:
                    platform = StringTable.GetString(-489446714);
                    break;

                case Simulator.SimType.v4:
                case Simulator.SimType.v5:
                case Simulator.SimType.v6:
                    platform = $"{StringTable.GetString(-489446707)}{AppContext.AppContext.GetActiveSimulator().GetSimType()}";
                    break;

                case Simulator.SimType.MSFS:
                case Simulator.SimType.MSFS2024:
                    platform = $"{StringTable.GetString(-489468266)}{AppContext.AppContext.GetActiveSimulator().GetSimType()}";
                    break;
            }

            string registryRoot;
            // If the app key can't be fetched, the root falls back to a fixed subkey under the
            // profile folder. That subkey is also the prefix used for the key copy below.
            try
            {
                registryRoot = ProductManager.GetProfileFolder() + ProductManager.GetAppKey() + StringTable.GetString(-489480422);
            }
            catch
            {
                registryRoot = ProductManager.GetProfileFolder() + StringTable.GetString(-489487320);
            }

            // FS2020-platform entries look up the MSFS or MSFS 2024 product, depending on the
            // running simulator; all other entries use the v5 product.
            Simulator.SimType searchSim = GetPlatform() == UpdateInfo.TargetPlatform.FlightSimulator2020
                ? (AppContext.AppContext.GetActiveSimulator().GetSimType() == Simulator.SimType.MSFS2024 ? Simulator.SimType.MSFS2024 : Simulator.SimType.MSFS)
                : Simulator.SimType.v5;

            AddonPackage latestLivery = AppContext.AppContext.FindProduct(GetModel(), searchSim);

            // Fallback: for MSFS 2024 variants without their own package, use the installed modular base
            bool useModularBase = latestLivery == null && searchSim == Simulator.SimType.MSFS2024;
            // Only A320SL2 and A320Neo2 qualify. The A3202 base must be modular and installed for
            // the current simulator, otherwise latestLivery stays null.
            if (useModularBase)
            {
                ProductManager.AircraftType model = GetModel();
                useModularBase = model == ProductManager.AircraftType.A320SL2 || model == ProductManager.AircraftType.A320Neo2;
            }

            if (useModularBase)
            {
                AddonPackage modularBase = AppContext.AppContext.FindProduct(ProductManager.AircraftType.A3202, searchSim);
                if (modularBase != null && modularBase.IsModular && modularBase.IsInstalledForCurrentSim())
                {
                    latestLivery = modularBase;
                }
            }

            // Without a package there is no file name to key on, so the entry reports not
            // installed and no status field is touched.
            if (latestLivery == null)
            {
                return false;
            }
            SetFileName(latestLivery.RegistryName + platform);

            if (GetPlatform() == UpdateInfo.TargetPlatform.FlightSimulator2020)
            {
                // Copies the unranked livery key to its ranked counterpart so the ranked checksum
                // read below can find values stored under the unranked key. A failed copy is only
                // logged, and reading continues.
                string sourceKey = $"{ProductManager.GetProfileFolder()}{StringTable.GetString(-489487320)}{GetFileName()}{StringTable.GetString(-489480422)}{AirlineIcao}{StringTable.GetString(-489473335)}{GetLiveryCode()}{StringTable.GetString(-489473335)}{GetPackage()}";
                string targetKey = $"{ProductManager.GetProfileFolder()}{StringTable.GetString(-489487320)}{GetFileName()}{StringTable.GetString(-489480422)}{AirlineIcao}{StringTable.GetString(-489473335)}{GetLiveryCode()}{StringTable.GetString(-489473335)}{GetPackage()}{StringTable.GetString(-489473335)}{GetRank()}";
                try
                {
                    RegistryHelper.CopyRegistryKey(sourceKey, targetKey);
                }
                catch (Exception ex)
                {
                    FileLogger.Log($"{StringTable.GetString(-489446736)}{GetRank()}{StringTable.GetString(-489478327)}{ex.Message}");
                }
            }

            // All four values come from one key made of root, file name, separator and checksum; a
            // null result is treated as missing.
            string registryVersion = RegistryHelper.GetRegistryString(registryRoot + GetFileName() + StringTable.GetString(-489480422) + GetChecksum(), StringTable.GetString(-489479982));
            string registryInstalled = RegistryHelper.GetRegistryString(registryRoot + GetFileName() + StringTable.GetString(-489480422) + GetChecksum(), StringTable.GetString(-489446767));
            string registryRelease = RegistryHelper.GetRegistryString(registryRoot + GetFileName() + StringTable.GetString(-489480422) + GetChecksum(), StringTable.GetString(-489446783));
            string registrySource = RegistryHelper.GetRegistryString(registryRoot + GetFileName() + StringTable.GetString(-489480422) + GetChecksum(), StringTable.GetString(-489446025));

            SetSourceName(registrySource ?? string.Empty);
            // A stored version string that Version can't parse throws and is caught by the outer
            // handler.
            InstalledVersion = registryVersion != null ? new Version(registryVersion) : new Version(StringTable.GetString(-489462785));
            SetInstalled(registryInstalled == StringTable.GetString(-489459709));

            if (registryRelease != null)
            {
                // If the stored text isn't a SimType name, TryParse leaves result at the enum's
                // default value, and that value is stored.
                Enum.TryParse(registryRelease, out Simulator.SimType result);
                SetReleaseInfo(result);
            }
            else
            {
                SetReleaseInfo(Simulator.SimType.None);
            }

            // A staged file with the rank in its name wins; otherwise the unranked path is used,
            // whether or not that file exists.
            string rankedFile = $"{AppContext.AppContext.GetStagingFolder()}{GetChecksum()}{StringTable.GetString(-489473335)}{GetRank()}{StringTable.GetString(-489446024)}";
            string downloadUrl;
            if (!File.Exists(rankedFile))
            {
                downloadUrl = AppContext.AppContext.GetStagingFolder() + GetChecksum() + StringTable.GetString(-489446024);
            }
            else
            {
                downloadUrl = $"{AppContext.AppContext.GetStagingFolder()}{GetChecksum()}{StringTable.GetString(-489473335)}{GetRank()}{StringTable.GetString(-489446024)}";
            }
            SetDownloadUrl(downloadUrl);

            // Called only after the version, installed flag, release and download path have all
            // been set.
            EvaluateStatus();

            return GetInstalled();
        }
        catch (Exception ex)
        {
            // Logs a short message first, then the full exception through the second logger,
            // before reporting not installed.
            FileLogger.Log($"{StringTable.GetString(-489446033)}{GetChannel()}{StringTable.GetString(-489480075)}{GetReleaseInfo()}{StringTable.GetString(-489480228)}{ex.Message}");
            FileLogger.LogMessage($"{StringTable.GetString(-489446033)}{GetChannel()}{StringTable.GetString(-489480075)}{GetReleaseInfo()}{StringTable.GetString(-489480228)}{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
            return false;
        }
    }

    /// <summary>
    /// Queues an uninstall of this entry on the job worker and returns true at once, without
    /// waiting for the job.
    /// </summary>
    public override bool IsBeta()
    {
        UpdateInfo2 request = new UpdateInfo2();
        // The request's checksum field carries the channel, the installer and the active
        // simulator's name, joined with table strings.
        request.SetChecksum($"{StringTable.GetString(-489446066)}{GetChannel()}{StringTable.GetString(-489480228)}{GetInstaller()}{StringTable.GetString(-489452553)}{AppContext.AppContext.GetActiveSimulator().SimName}");

        SyncJob job = new(
                this,
                AppContext.AppContext.GetActiveSimulator(),
                request,
                AddonPackage.ActionKind.Uninstall,
                false);

        job.SetAction(AddonPackage.ActionKind.Uninstall);
        JobWorker.Enqueue(job);

        return true;
    }
}
