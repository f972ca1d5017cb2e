/*
 * Holds the shared state of an installable add-on package and turns version data into a status, a
 * suggested action and display text. Derived packages fill in LatestVersion, the installed version
 * and the installed flag, as AircraftPackage does from the registry, then call RefreshStatus or
 * RefreshStatusForSim. SetState sets the same three values directly from a status the caller
 * chooses. A fixed sentinel version read from resources stands for "no version known", and each
 * refresh tests for it before comparing versions. Install and Uninstall return false here and are
 * overridden by AircraftPackage.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Launcher;

public class PackageBase
{
    #region "Enums"

    /// <summary>
    /// Only SetPlatform and GetPlatform use this. It is separate from Simulators.SimulatorKind,
    /// which drives the status and install logic.
    /// </summary>
    public enum SimPlatform : int
    {
        P3D = 0,
        MSFS = 1
    }

    #endregion

    public string DownloadUrl;
    private int _revision;
    private string _airlineIcao;
    private string _airlineIata;
    private string _buildNumber;
    private Version _installedVersion;
    /// <summary>
    /// Starts at the sentinel version, so a package whose latest version is never set reports
    /// NotInstalled from both refresh methods.
    /// </summary>
    private Version _latestVersion = new Version(ResourceStrings.GetString(-489462785));
    private AddonManager.InstallState _status;
    private bool _isInstalled;
    private string _author;
    /// <summary>
    /// Stays None until a refresh or SetState picks an action.
    /// </summary>
    private Product.ActionKind _action = Product.ActionKind.None;
    private Simulators.SimulatorKind _simulator;
    /// <summary>
    /// Read from Application.Current.Resources when the instance is constructed, so creating a
    /// package needs Application.Current to be set. A resource under that key that is not a
    /// BitmapImage makes the cast throw.
    /// </summary>
    private ImageSource _icon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489429511)];
    private string _releaseNote;
    private AddonManager.ContentKind _packType;
    private string _simName;
    private string _installPath;
    private string _updateText;
    private bool _isUpdateAvailable;
    private SimPlatform _platform;
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    private string _statusText = string.Empty;

    #region "Revision"

    public int GetRevision()
    {
        return _revision;
    }

    public void SetRevision(int value)
    {
        _revision = value;
    }

    #endregion

    #region "AirlineIcao"

    public string AirlineIcao
    {
        get => _airlineIcao;
        set => _airlineIcao = value;
    }

    public string AirlineIata
    {
        get => _airlineIata;
        set => _airlineIata = value;
    }

    #endregion

    #region "BuildNumber"

    public string GetBuildNumber()
    {
        return _buildNumber;
    }

    public void SetBuildNumber(string value)
    {
        _buildNumber = value;
    }

    #endregion

    #region "InstalledVersion"

    public Version GetInstalledVersion()
    {
        return _installedVersion;
    }

    public void SetInstalledVersion(Version value)
    {
        _installedVersion = value;
    }

    public Version LatestVersion
    {
        get => _latestVersion;
        set => _latestVersion = value;
    }

    #endregion

    #region "UpdateStatus"

    public AddonManager.InstallState GetStatus()
    {
        return _status;
    }

    public void SetStatus(AddonManager.InstallState value)
    {
        _status = value;
    }

    public bool GetIsInstalled()
    {
        return _isInstalled;
    }

    public void SetIsInstalled(bool value)
    {
        _isInstalled = value;
    }

    #endregion

    #region "Author"

    public string Author
    {
        get => _author;
        set => _author = value;
    }

    #endregion

    #region "Action"

    public Product.ActionKind GetAction()
    {
        return _action;
    }

    public void SetAction(Product.ActionKind value)
    {
        _action = value;
    }

    #endregion

    #region "Simulator"

    public Simulators.SimulatorKind GetSimulator()
    {
        return _simulator;
    }

    public void SetSimulator(Simulators.SimulatorKind value)
    {
        _simulator = value;
    }

    #endregion

    #region "Image"

    public ImageSource Icon
    {
        get => _icon;
        set => _icon = value;
    }

    #endregion

    #region "ReleaseNote"

    public string GetReleaseNote()
    {
        return _releaseNote;
    }

    public void SetReleaseNote(string value)
    {
        _releaseNote = value;
    }

    #endregion

    #region "PackType"

    public AddonManager.ContentKind GetPackType()
    {
        return _packType;
    }

    public void SetPackType(AddonManager.ContentKind value)
    {
        _packType = value;
    }

    #endregion

    #region "SimName"

    public string GetSimName()
    {
        return _simName;
    }

    public void SetSimName(string value)
    {
        _simName = value;
    }

    #endregion

    #region "InstallationPath"

    public string GetInstallPath()
    {
        return _installPath;
    }

    public void SetInstallPath(string value)
    {
        _installPath = value;
    }

    #endregion

    #region "Text"

    public string UpdateText
    {
        get => _updateText;
        set => _updateText = value;
    }

    #endregion

    #region "UpdateAvailable"

    public bool GetIsUpdateAvailable()
    {
        return _isUpdateAvailable;
    }

    public void SetIsUpdateAvailable(bool value)
    {
        _isUpdateAvailable = value;
    }

    #endregion

    #region "Platform"

    public SimPlatform GetPlatform()
    {
        return _platform;
    }

    public void SetPlatform(SimPlatform value)
    {
        _platform = value;
    }

    #endregion

    public string StatusText
    {
        get => _statusText;
        set => _statusText = value;
    }

    /// <summary>
    /// Sets only the status; the action and UpdateText keep their old values, unlike in
    /// RefreshStatusForSim. Version's == and comparison operators compare by value, not by
    /// reference.
    /// </summary>
    public void RefreshStatus()
    {
        // The sentinel or a cleared installed flag is checked before any version comparison. The
        // flag is then forced false so callers such as AircraftPackage.Install read not installed.
        if (LatestVersion == new Version(ResourceStrings.GetString(-489462785)) || !GetIsInstalled())
        {
            SetStatus(AddonManager.InstallState.NotInstalled);
            SetIsInstalled(false);
        }
        else if (GetInstalledVersion() == LatestVersion)
        {
            SetStatus(AddonManager.InstallState.UptoDate);
        }
        else if (GetInstalledVersion() > LatestVersion)
        {
            SetStatus(AddonManager.InstallState.UpdateRequired);
        }
        else if (GetInstalledVersion() < LatestVersion)
        {
            SetStatus(AddonManager.InstallState.RollbackAvailable);
        }
    }

    /// <summary>
    /// Uses the same branch order as RefreshStatus, but takes the version from GetVersionFor for
    /// the selected simulator, and each branch also sets the action and UpdateText. The installed
    /// flag is not cleared here.
    /// </summary>
    public void RefreshStatusForSim()
    {
        // GetVersionFor returns LatestVersion for any simulator passed, so this compares against
        // the same value RefreshStatus uses.
        Version version = GetVersionFor(AppContext.Current2.GetSelectedSim().GetKind());

        if (version == new Version(ResourceStrings.GetString(-489462785)) || !GetIsInstalled())
        {
            SetStatus(AddonManager.InstallState.NotInstalled);
            SetAction(Product.ActionKind.Install);
            UpdateText = ResourceStrings.GetString(-489429552);
        }
        else if (GetInstalledVersion() == version)
        {
            SetStatus(AddonManager.InstallState.UptoDate);
            SetAction(Product.ActionKind.None);
            UpdateText = ResourceStrings.GetString(-489429577);
        }
        else if (GetInstalledVersion() > version)
        {
            SetStatus(AddonManager.InstallState.UpdateRequired);
            SetAction(Product.ActionKind.Update);
            UpdateText = ResourceStrings.GetString(-489429590);
        }
        else if (GetInstalledVersion() < version)
        {
            SetStatus(AddonManager.InstallState.RollbackAvailable);
            SetAction(Product.ActionKind.Rollback);
            UpdateText = ResourceStrings.GetString(-489429628);
        }
    }

    /// <summary>
    /// Sets the status, action and text together for a status the caller chooses, without comparing
    /// versions. The UptoDate text here comes from a different resource than in
    /// RefreshStatusForSim.
    /// </summary>
    public void SetState(AddonManager.InstallState status)
    {
        switch (status)
        {
            case AddonManager.InstallState.UpdateRequired:
                SetStatus(AddonManager.InstallState.UpdateRequired);
                SetAction(Product.ActionKind.Update);
                UpdateText = ResourceStrings.GetString(-489429590);
                break;
            case AddonManager.InstallState.UptoDate:
                SetStatus(AddonManager.InstallState.UptoDate);
                SetAction(Product.ActionKind.None);
                UpdateText = ResourceStrings.GetString(-489429892);
                break;
            case AddonManager.InstallState.RollbackAvailable:
                SetStatus(AddonManager.InstallState.RollbackAvailable);
                SetAction(Product.ActionKind.Rollback);
                UpdateText = ResourceStrings.GetString(-489429628);
                break;
            case AddonManager.InstallState.NotInstalled:
                SetStatus(AddonManager.InstallState.NotInstalled);
                SetAction(Product.ActionKind.Install);
                UpdateText = ResourceStrings.GetString(-489429552);
                break;
            case AddonManager.InstallState.None:
                SetStatus(AddonManager.InstallState.None);
                SetAction(Product.ActionKind.None);
                UpdateText = ResourceStrings.GetString(-489462670);
                break;
            default:
                // Any status outside the five handled values throws, naming the parameter from
                // resources and passing the rejected status as the actual value.
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489429907), status, null);
        }
    }

    /// <summary>
    /// A base package reports false without doing anything; AircraftPackage overrides this.
    /// </summary>
    public virtual bool Install()
    {
        return false;
    }

    public Version GetVersionFor(Simulators.SimulatorKind simulator)
    {
        return LatestVersion;
    }

    /// <summary>
    /// Reports false without doing anything; AircraftPackage overrides it to queue an uninstall
    /// job.
    /// </summary>
    public virtual bool Uninstall()
    {
        return false;
    }
}
