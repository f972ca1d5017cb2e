/*
 * Describes an aircraft add-on package and fills in its install state for the simulator the app
 * has selected. Install copies no files. It derives an install path and a simulator name, reads a
 * version string and an installed flag from the registry under a path built from them, then hands
 * the result to the base RefreshStatus. Uninstall instead queues a ComponentInstaller job and
 * returns at once. Both read AppContext.Current2's selected simulator, so that selection must be
 * set before either is called.
 */
using System;
using Launcher;

/// <summary>
/// Adds a model and a set of plain flags and labels to PackageBase; the accessors store whatever
/// they are given, with no checks.
/// </summary>
public sealed class AircraftPackage : PackageBase
{
    #region "Enums"

    /// <summary>
    /// Install builds the start of the install path from a member's name via ToString, not from its
    /// number, so renaming a member changes the registry path that is read.
    /// </summary>
    public enum AircraftModel : int
    {
        A32X = 0,
        Concorde = 1,
        A330 = 2
    }

    #endregion

    #region "Properties"

    /// <summary>
    /// Defaults to A32X (value 0) until SetModel is called, so an unset package builds its path
    /// from "A32X".
    /// </summary>
    private AircraftModel _model;
    private int _revision2;
    private string _buildNumber2;
    private string _releaseNote2;
    private bool _isRemovable;
    private bool _isEnabled;
    private bool _isHidden;
    private bool _isSelected;
    private bool _isLocked;
    private bool _isInstalledByUser;
    private bool _isBackedUp;
    private bool _isVerified;
    private bool _isOptional;
    private bool _isPreview;
    private bool _isDownloaded;
    private bool _isExtracted;
    private bool _isPatched;
    private bool _isActive;
    private bool _isPending;
    private bool _isCompleted;
    private string _installerLabel;
    private string _statusLabel;

    public AircraftModel GetModel()
    {
        return _model;
    }

    public void SetModel(AircraftModel model)
    {
        _model = model;
    }

    public int GetRevision2()
    {
        return _revision2;
    }

    public void SetRevision2(int revision)
    {
        _revision2 = revision;
    }

    public string GetBuildNumber2()
    {
        return _buildNumber2;
    }

    public void SetBuildNumber2(string buildNumber)
    {
        _buildNumber2 = buildNumber;
    }

    public string GetReleaseNote2()
    {
        return _releaseNote2;
    }

    public void SetReleaseNote2(string releaseNote)
    {
        _releaseNote2 = releaseNote;
    }

    public bool GetIsRemovable()
    {
        return _isRemovable;
    }

    public void SetIsRemovable(bool value)
    {
        _isRemovable = value;
    }

    public bool GetIsEnabled()
    {
        return _isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        _isEnabled = value;
    }

    public bool GetIsHidden()
    {
        return _isHidden;
    }

    public void SetIsHidden(bool value)
    {
        _isHidden = value;
    }

    public bool GetIsSelected()
    {
        return _isSelected;
    }

    public void SetIsSelected(bool value)
    {
        _isSelected = value;
    }

    public bool GetIsLocked()
    {
        return _isLocked;
    }

    public void SetIsLocked(bool value)
    {
        _isLocked = value;
    }

    public bool GetIsInstalledByUser()
    {
        return _isInstalledByUser;
    }

    public void SetIsInstalledByUser(bool value)
    {
        _isInstalledByUser = value;
    }

    public bool GetIsBackedUp()
    {
        return _isBackedUp;
    }

    public void SetIsBackedUp(bool value)
    {
        _isBackedUp = value;
    }

    public bool GetIsVerified()
    {
        return _isVerified;
    }

    public void SetIsVerified(bool value)
    {
        _isVerified = value;
    }

    public bool GetIsOptional()
    {
        return _isOptional;
    }

    public void SetIsOptional(bool value)
    {
        _isOptional = value;
    }

    public bool GetIsPreview()
    {
        return _isPreview;
    }

    public void SetIsPreview(bool value)
    {
        _isPreview = value;
    }

    public bool GetIsDownloaded()
    {
        return _isDownloaded;
    }

    public void SetIsDownloaded(bool value)
    {
        _isDownloaded = value;
    }

    public bool GetIsExtracted()
    {
        return _isExtracted;
    }

    public void SetIsExtracted(bool value)
    {
        _isExtracted = value;
    }

    public bool GetIsPatched()
    {
        return _isPatched;
    }

    public void SetIsPatched(bool value)
    {
        _isPatched = value;
    }

    public bool GetIsActive()
    {
        return _isActive;
    }

    public void SetIsActive(bool value)
    {
        _isActive = value;
    }

    public bool GetIsPending()
    {
        return _isPending;
    }

    public void SetIsPending(bool value)
    {
        _isPending = value;
    }

    public bool GetIsCompleted()
    {
        return _isCompleted;
    }

    public void SetIsCompleted(bool value)
    {
        _isCompleted = value;
    }

    public string GetInstallerLabel()
    {
        return _installerLabel;
    }

    public void SetInstallerLabel(string installerLabel)
    {
        _installerLabel = installerLabel;
    }

    public string GetStatusLabel()
    {
        return _statusLabel;
    }

    public void SetStatusLabel(string statusLabel)
    {
        _statusLabel = statusLabel;
    }

    #endregion

    /// <summary>
    /// Returns the installed flag as RefreshStatus leaves it. If any step in the try block throws,
    /// it returns whatever value the flag held before.
    /// </summary>
    public override bool Install()
    {
        // Only airline packs get a simulator-specific suffix after the model name. Any other pack
        // type, or a simulator other than MSFS and MSFS2024, uses the bare model name. For
        // example, an A330 airline pack under MSFS2024 becomes "A330" followed by the second
        // suffix.
        if (GetPackType() == AddonManager.ContentKind.AirlinePack &&
            AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS)
        {
            SetInstallPath(GetModel().ToString() + ResourceStrings.GetString(-489429667));
        }
        else if (GetPackType() == AddonManager.ContentKind.AirlinePack &&
                 AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
        {
            SetInstallPath(GetModel().ToString() + ResourceStrings.GetString(-489429695));
        }
        else
        {
            SetInstallPath(GetModel().ToString());
        }

        // The simulator kind's name is appended to both registry value names below, so each
        // simulator keeps its own version and installed flag under the same key path.
        string simKind = AppContext.Current2.GetSelectedSim().GetKind().ToString();
        // The sim name is the airline ICAO code, a separator, then the simulator kind's name; it
        // also forms the last segment of the registry path.
        SetSimName($"{AirlineIcao}{ResourceStrings.GetString(-489473335)}{AppContext.Current2.GetSelectedSim().GetKind()}");

        try
        {
            // The key path joins the profile folder, log file name, install path and sim name with
            // the same separator, so the install path and sim name must be set above first.
            string registryPath = $"{AddonManager.GetProfileFolder()}{AddonManager.GetLogFileName()}{ResourceStrings.GetString(-489480422)}{GetInstallPath()}{ResourceStrings.GetString(-489480422)}{GetSimName()}";
            string version = RegistryHelper.ReadRegistryString(registryPath, ResourceStrings.GetString(-489429711) + simKind);
            bool isInstalled = RegistryHelper.ReadRegistryBool(registryPath, ResourceStrings.GetString(-489429728) + simKind);
            Simulators.SimulatorKind simulator = AppContext.Current2.GetSelectedSim().GetKind();

            // A missing version string becomes the sentinel version, which RefreshStatus treats as
            // not installed; a malformed string makes the Version constructor throw and ends in
            // the catch.
            LatestVersion = version != null ? new Version(version) : new Version(ResourceStrings.GetString(-489462785));
            SetIsInstalled(isInstalled);
            SetSimulator(simulator);
            SetReleaseNote(FileUtilities.NormalizePath(AppContext.Current2.GetLogPath() + ResourceStrings.GetString(-489480422) + AirlineIcao + ResourceStrings.GetString(-489446024)));
            // Must run after LatestVersion and the installed flag are set, because it compares
            // them and may clear the flag.
            RefreshStatus();
        }
        catch (Exception exception)
        {
            // Failures are only logged, with the build number and the exception message; status
            // and flags keep whatever was set before the throw.
            Logger.Log(ResourceStrings.GetString(-489429743) + GetBuildNumber() + ResourceStrings.GetString(-489480228) + exception.Message);
        }

        return GetIsInstalled();
    }

    /// <summary>
    /// Returns true once the job is queued, before the uninstall itself has run, so the result does
    /// not report success.
    /// </summary>
    public override bool Uninstall()
    {
        PackageInfo packageInfo = new PackageInfo();
        // The file name joins the build number, the pack type and the selected simulator's name,
        // separated by resource strings.
        packageInfo.SetFileName($"{ResourceStrings.GetString(-489446066)}{GetBuildNumber()}{ResourceStrings.GetString(-489480228)}{GetPackType()}{ResourceStrings.GetString(-489452553)}{AppContext.Current2.GetSelectedSim().SimName}");

        // The Uninstall action is passed both to the constructor and again through SetAction, and
        // no view model is attached.
        ComponentInstaller installer = new ComponentInstaller(this, AppContext.Current2.GetSelectedSim(), packageInfo, Product.ActionKind.Uninstall, (ViewModelBase)null);
        installer.SetAction(Product.ActionKind.Uninstall);
        JobQueue.Enqueue(installer);

        return true;
    }
}
