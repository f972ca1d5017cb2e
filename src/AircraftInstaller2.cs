/*
 * Reads an aircraft livery's install state from registry values and queues its removal, and
 * compares version strings. AircraftInstaller2 holds livery metadata through get/set pairs.
 * Install builds a sim name from the airline code, registration and variant, finds the product for
 * the selected simulator, and reads version, installed, simulator and source values from a
 * registry path built from the profile folder, install path and sim name. It returns the installed
 * flag, or false when no product is found or a step throws. Uninstall only enqueues a job.
 * VersionChecker parses and compares version strings, with StripVersionPrefix feeding
 * CompareVersions.
 */
using System;
using System.Text;
using Launcher;
using File = System.IO.File;

public sealed class AircraftInstaller2 : PackageBase
{
    /// <summary>
    /// Plain backing values with no validation; Install reads the model, registration and variant
    /// to build names and keys.
    /// </summary>
    private AddonManager.EngineType variant;
    private AddonManager.AircraftType model;
    private string title;
    private string folder;
    private string author;
    private string registration;
    private string latestVersion;
    private string edition;
    private string livery;
    private string category;
    private string description;

    public AddonManager.EngineType GetVariant()
    {
        return variant;
    }

    public void SetVariant(AddonManager.EngineType value)
    {
        variant = value;
    }

    public AddonManager.AircraftType GetModel()
    {
        return model;
    }

    public void SetModel(AddonManager.AircraftType value)
    {
        model = value;
    }

    public string GetTitle()
    {
        return title;
    }

    public void SetTitle(string value)
    {
        title = value;
    }

    public string GetFolder()
    {
        return folder;
    }

    public void SetFolder(string value)
    {
        folder = value;
    }

    public string GetAuthor()
    {
        return author;
    }

    public void SetAuthor(string value)
    {
        author = value;
    }

    public string GetRegistration()
    {
        return registration;
    }

    public void SetRegistration(string value)
    {
        registration = value;
    }

    public string GetLatestVersion()
    {
        return latestVersion;
    }

    public void SetLatestVersion(string value)
    {
        latestVersion = value;
    }

    public string GetEdition()
    {
        return edition;
    }

    public void SetEdition(string value)
    {
        edition = value;
    }

    public string GetLivery()
    {
        return livery;
    }

    public void SetLivery(string value)
    {
        livery = value;
    }

    public string GetCategory()
    {
        return category;
    }

    public void SetCategory(string value)
    {
        category = value;
    }

    public string Description
    {
        get
        {
            return description;
        }

        set => description = value;
    }


    public override bool Install()
    {
        try
        {
            string simName;
            // Name parts are joined by the same resource separator: airline code, registration,
            // variant, and for Concorde also the revision.
            if (GetModel() == AddonManager.AircraftType.Concorde)
                simName = $"{AirlineIcao}{ResourceStrings.GetString(-489473335)}{GetRegistration()}{ResourceStrings.GetString(-489473335)}{GetVariant()}{ResourceStrings.GetString(-489473335)}{GetRevision()}";
            else simName = $"{AirlineIcao}{ResourceStrings.GetString(-489473335)}{GetRegistration()}{ResourceStrings.GetString(-489473335)}{GetVariant()}";
            SetSimName(simName);
            // On MSFS the name always carries the revision, replacing the shorter non-Concorde
            // name set just above, so later lookups and file paths use the suffixed form.
            if (GetPlatform() == SimPlatform.MSFS)
                SetSimName($"{AirlineIcao}{ResourceStrings.GetString(-489473335)}{GetRegistration()}{ResourceStrings.GetString(-489473335)}{GetVariant()}{ResourceStrings.GetString(-489473335)}{GetRevision()}");
            // Stays empty for any simulator kind not listed below, so the install path is then
            // just the product's registry name.
            var simSuffix = string.Empty;
            switch (AppContext.Current2.GetSelectedSim().GetKind())
            {
                case Simulators.SimulatorKind.FSX:
                    simSuffix = ResourceStrings.GetString(-489446714);
                    break;
                case Simulators.SimulatorKind.v4:
                case Simulators.SimulatorKind.v5:
                case Simulators.SimulatorKind.v6:
                    // The suffix ends with the enum name of the selected kind, so v4, v5 and v6
                    // each get their own install path.
                    simSuffix = $"{ResourceStrings.GetString(-489446707)}{AppContext.Current2.GetSelectedSim().GetKind()}";
                    break;
                case Simulators.SimulatorKind.MSFS:
                case Simulators.SimulatorKind.MSFS2024:
                    simSuffix = $"{ResourceStrings.GetString(-489468266)}{AppContext.Current2.GetSelectedSim().GetKind()}";
                    break;
            }

            string profileKey = null;
            // If the log file name cannot be read, entries are looked up under another fixed key
            // of the profile folder instead.
            try
            {
                profileKey = AddonManager.GetProfileFolder() +
                     AddonManager.GetLogFileName() + ResourceStrings.GetString(-489480422);
            }
            catch
            {
                profileKey = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489487320);
            }

            // An MSFS platform looks up the MSFS2024 product only when that simulator is selected,
            // and MSFS otherwise; every other platform looks up the v4 product whatever simulator
            // is selected.
            var simKind = GetPlatform() == SimPlatform.MSFS
                ? AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024
                    ? Simulators.SimulatorKind.MSFS2024
                    : Simulators.SimulatorKind.MSFS
                : Simulators.SimulatorKind.v4;
            var aircraft = AppContext.Current2.FindProductByAircraftAndSim(GetModel(), simKind);
            // The fallback applies only when MSFS2024 has no product for this model and the model
            // is A320SL or A320Neo.
            var useFallback = aircraft is null && simKind == Simulators.SimulatorKind.MSFS2024;
            if (useFallback)
            {
                var model = GetModel();
                useFallback = model == AddonManager.AircraftType.A320SL || model == AddonManager.AircraftType.A320Neo;
            }

            if (useFallback)
            {
                var fallback = AppContext.Current2.FindProductByAircraftAndSim(AddonManager.AircraftType.A320, simKind);
                // The A320 product replaces the missing one only if it is modular and installed
                // for the current simulator; otherwise aircraft stays null and Install returns
                // false.
                if (!(fallback is null) && fallback.IsModular && fallback.IsInstalledForCurrentSim())
                    aircraft = fallback;
            }

            if (aircraft is null)
                return false;

            // The install path is the product's registry name plus the simulator suffix chosen
            // above, and it is part of every key read below.
            SetInstallPath(aircraft.RegistryName + simSuffix);
            if (GetPlatform() == SimPlatform.MSFS)
            {
                // Renames the key without the revision suffix to the suffixed name that the
                // MSFS sim name uses. A failure is only logged, and the values are still read
                // from the suffixed key.
                var sourceKey =
                    $"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489487320)}{GetInstallPath()}{ResourceStrings.GetString(-489480422)}{AirlineIcao}{ResourceStrings.GetString(-489473335)}{GetRegistration()}{ResourceStrings.GetString(-489473335)}{GetVariant()}";
                var target =
                    $"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489487320)}{GetInstallPath()}{ResourceStrings.GetString(-489480422)}{AirlineIcao}{ResourceStrings.GetString(-489473335)}{GetRegistration()}{ResourceStrings.GetString(-489473335)}{GetVariant()}{ResourceStrings.GetString(-489473335)}{GetRevision()}";
                try
                {
                    RegistryHelper.MoveRegistryKey(sourceKey, target);
                }
                catch (Exception ex)
                {
                    Logger.Log("Message Renaming Folder: " + GetRevision() + " | " + ex.Message);
                }
            }

            // Built from profileKey, which may be the fallback key from the catch above, followed
            // by the install path, a separator string and the sim name, which on MSFS already
            // includes the revision.
            var manifestPath = profileKey + GetInstallPath() + ResourceStrings.GetString(-489480422) + GetSimName();
            var versionText = RegistryHelper.ReadRegistryString(manifestPath, ResourceStrings.GetString(-489479982));
            var installedText = RegistryHelper.ReadRegistryString(manifestPath, ResourceStrings.GetString(-489446767));
            var simulatorText = RegistryHelper.ReadRegistryString(manifestPath, ResourceStrings.GetString(-489446783));
            var sourceText = RegistryHelper.ReadRegistryString(manifestPath, ResourceStrings.GetString(-489446025));
            // The source value, which the installer fills with the livery's latest version string,
            // is stored as the latest version string, while the version value fills LatestVersion.
            SetLatestVersion(sourceText ?? string.Empty);
            // A missing version gives 0.0.0.0. A malformed one throws, and the outer catch then
            // returns false.
            LatestVersion = versionText is null ? new System.Version("0.0.0.0") : new System.Version(versionText);
            // The livery counts as installed only when its installed flag is exactly this value.
            SetIsInstalled(installedText == ResourceStrings.GetString(-489459709));
            if (!(simulatorText is null))
            {
                // If the text does not parse, result keeps the enum's zero value, and that is
                // still stored.
                Enum.TryParse<Simulators.SimulatorKind>(simulatorText, out var result);
                SetSimulator(result);
            }
            else
            {
                SetSimulator(Simulators.SimulatorKind.None);
            }

            // Prefers airline.cfg in a folder named after the sim name plus a dash and the
            // revision; for sim name N and revision 3 it checks "N-3\airline.cfg" under the log
            // path and otherwise uses "N\airline.cfg" without checking that it exists.
            if (!File.Exists($@"{AppContext.Current2.GetLogPath()}{GetSimName()}-{GetRevision()}\airline.cfg"))
                SetReleaseNote(AppContext.Current2.GetLogPath() + GetSimName() + @"\airline.cfg");
            else
                SetReleaseNote($@"{AppContext.Current2.GetLogPath()}{GetSimName()}-{GetRevision()}\airline.cfg");
            // Runs after every value above has been set, so it sees the new installed flag,
            // simulator and release note.
            RefreshStatus();
            return GetIsInstalled();
        }
        catch (Exception ex)
        {
            // The first entry logs only the exception message; the second logs the full exception
            // with the Steam-install flag and false as extra arguments.
            Logger.Log(
                $"{ResourceStrings.GetString(-489446033)}{GetBuildNumber()}{ResourceStrings.GetString(-489480075)}{GetSimulator()} Livery - {ex.Message}");
            Logger.Log(
                $"{ResourceStrings.GetString(-489446033)}{GetBuildNumber()}{ResourceStrings.GetString(-489480075)}{GetSimulator()} Livery - {ex}",
                AppContext.Current2.IsSteamInstall(), false);
            return false;
        }
    }

    /// <summary>
    /// Returns true as soon as the job is queued, not when the removal finishes; nothing here
    /// checks whether the livery is installed.
    /// </summary>
    public override bool Uninstall()
    {
        var packageInfo = new PackageInfo();
        var stringBuilder = new StringBuilder();
        // The text, such as "Removing <build> Livery - <pack type> - from <sim name>", is stored
        // as the package info's file name for the queued job.
        stringBuilder.Append("Removing " + GetBuildNumber());
        stringBuilder.Append(" Livery - " + GetPackType() + " - from " + AppContext.Current2.GetSelectedSim().SimName);
        packageInfo.SetFileName(stringBuilder.ToString());
        var installer = new ComponentInstaller(this, AppContext.Current2.GetSelectedSim(), packageInfo,
            Product.ActionKind.Uninstall, false);
        installer.SetAction(Product.ActionKind.Uninstall);
        JobQueue.Enqueue(installer);
        return true;
    }
}

internal sealed partial class VersionChecker
{
    /// <summary>
    /// Parses newVersion before the try, so a malformed or null newVersion throws to the caller.
    /// With a range of 1.0 to 2.5: "2.0" gives true, "0.9" gives false, and "3.0" also gives true.
    /// </summary>
    public static bool IsVersionInRange(string newVersion, Version localVersion, Version maximumSupportedSimulatorVersion)
    {
        bool result;
        var requestedVersion = new Version(newVersion);
        try
        {
            // Both bounds are inclusive, so a version equal to localVersion or to the maximum
            // counts as in range.
            if (requestedVersion >= localVersion && requestedVersion <= maximumSupportedSimulatorVersion)
            {
                Logger.Log("External Version is Equal or Newer!");
                result = true;
            }
            else
            {
                if (requestedVersion < localVersion)
                {
                    Logger.Log("External Version is Older! : " + requestedVersion);
                    return false;
                }

                if (requestedVersion > maximumSupportedSimulatorVersion)
                {
                    Logger.Log("External Version is higher than we can track : " + requestedVersion);
                    return true;
                }

                Logger.Log("External Version is Older! : " + requestedVersion);
                result = false;
            }
        }
        catch (Exception)
        {
            Logger.Log("External Version is Older! : " + requestedVersion);
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Removes every v or V anywhere in the string, not just a leading one: "v1.2" gives "1.2" and
    /// "dev1" gives "de1". A null version throws on Contains.
    /// </summary>
    public static string StripVersionPrefix(string version)
    {
        var result = version;
        if (result.Contains("v") || result.Contains("V"))
            result = result.Replace("v", string.Empty).Replace("V", string.Empty);
        return result;
    }

    /// <summary>
    /// Only latest is stripped of v/V; current must already parse as a Version. For "1.2.0" against
    /// "v1.3" the result is OutOfDate, while a current newer than latest, an unparsable value, an
    /// empty latest or "-" all give Unknown.
    /// </summary>
    public static VersionStatus CompareVersions(string current, string latest)
    {
        if (string.IsNullOrEmpty(latest) || latest == "-")
            return VersionStatus.Unknown;
        try
        {
            // Version compares missing parts as lower, so current "1.2" against latest "1.2.0"
            // counts as older and gives OutOfDate.
            var currentVersion = new Version(current);
            var latestStripped = StripVersionPrefix(latest);
            var latestVersion = new Version(latestStripped);
            if (currentVersion > latestVersion)
                return VersionStatus.Unknown;
            if (currentVersion < latestVersion)
                return VersionStatus.OutOfDate;
            return currentVersion == latestVersion ? VersionStatus.UpToDate : VersionStatus.Unknown;
        }
        catch
        {
            return VersionStatus.Unknown;
        }
    }
}
