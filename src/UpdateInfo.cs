/*
 * Holds one add-on's update record: versions, channel, download and installer details, icon and
 * display text, mostly as plain get/set pairs. Three state methods set the status. EvaluateStatus
 * sets only the status from comparing the latest version with the installed one. CheckForUpdates
 * makes the same comparison and also sets the action and display text. ApplyStatus sets all three
 * from a status the caller passes in. The installed version starts at a sentinel read from
 * StringTable, and both comparing methods treat that sentinel, or a false installed flag, as not
 * installed, so InstalledVersion and SetInstalled must be set before either is called.
 */
using AddonManager;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public class UpdateInfo
{
    public string Changelog;
    private int _rank;
    private string _airlineIcao;
    private string _airlineIata;
    private string _channel;
    private Version _version;
    private ProductManager.UpdateState status;
    private bool installed;
    private string _author;
    private Simulator.SimType releaseInfo;
    private string _downloadUrl;
    private ProductManager.PackType _installer;
    private string _checksum;
    private string _fileName;
    private string _updateText;
    private bool _pending;
    private TargetPlatform _platform;
    /// <summary>
    /// Initial sentinel value. EvaluateStatus and CheckForUpdates parse the same string id into a
    /// new Version and compare with it; Version equality compares components, so a record whose
    /// installed version was never set reads as not installed.
    /// </summary>
    private Version installedVersion = new Version(StringTable.GetString(-489462785));
    private AddonPackage.ActionKind _action = AddonPackage.ActionKind.None;
    /// <summary>
    /// The default icon is looked up in the running WPF application's resources each time an
    /// instance is constructed, so Application.Current must be set at that point; the cast throws
    /// if the resource exists but is not a BitmapImage.
    /// </summary>
    private ImageSource _icon = (BitmapImage)Application.Current.Resources[StringTable.GetString(-489429511)];
    private string _remarks = string.Empty;

    public UpdateInfo()
    {
    }

    public int GetRank()
    {
        return _rank;
    }

    public void SetRank(int rank)
    {
        _rank = rank;
    }

    public string AirlineIcao
    {
        get
        {
            return _airlineIcao;
        }
        set
        {
            _airlineIcao = value;
        }
    }

    public string AirlineIata
    {
        get
        {
            return _airlineIata;
        }
        set
        {
            _airlineIata = value;
        }
    }

    public string GetChannel()
    {
        return _channel;
    }

    public void SetChannel(string channel)
    {
        _channel = channel;
    }

    public Version GetLatestVersion()
    {
        return _version;
    }

    public void SetLatestVersion(Version version)
    {
        _version = version;
    }

    public Version InstalledVersion
    {
        get
        {
            return installedVersion;
        }
        set
        {
            installedVersion = value;
        }
    }

    public ProductManager.UpdateState GetStatus()
    {
        return status;
    }

    public void SetStatus(ProductManager.UpdateState status)
    {
        this.status = status;
    }

    public bool GetInstalled()
    {
        return installed;
    }

    public void SetInstalled(bool installed)
    {
        this.installed = installed;
    }

    public string Author
    {
        get
        {
            return _author;
        }
        set
        {
            _author = value;
        }
    }

    public AddonPackage.ActionKind GetAction()
    {
        return _action;
    }

    public void SetAction(AddonPackage.ActionKind action)
    {
        _action = action;
    }

    public Simulator.SimType GetReleaseInfo()
    {
        return releaseInfo;
    }

    public void SetReleaseInfo(Simulator.SimType releaseInfo)
    {
        this.releaseInfo = releaseInfo;
    }

    public ImageSource Icon
    {
        get
        {
            return _icon;
        }
        set
        {
            _icon = value;
        }
    }

    public string GetDownloadUrl()
    {
        return _downloadUrl;
    }

    public void SetDownloadUrl(string downloadUrl)
    {
        _downloadUrl = downloadUrl;
    }

    public ProductManager.PackType GetInstaller()
    {
        return _installer;
    }

    public void SetInstaller(ProductManager.PackType installer)
    {
        _installer = installer;
    }

    public string GetChecksum()
    {
        return _checksum;
    }

    public void SetChecksum(string checksum)
    {
        _checksum = checksum;
    }

    public string GetFileName()
    {
        return _fileName;
    }

    public void SetFileName(string fileName)
    {
        _fileName = fileName;
    }

    public string UpdateText
    {
        get
        {
            return _updateText;
        }
        set
        {
            _updateText = value;
        }
    }

    public bool GetPending()
    {
        return _pending;
    }

    public void SetPending(bool pending)
    {
        _pending = pending;
    }

    public TargetPlatform GetPlatform()
    {
        return _platform;
    }

    public void SetPlatform(TargetPlatform platform)
    {
        _platform = platform;
    }

    public string Remarks
    {
        get
        {
            return _remarks;
        }
        set
        {
            _remarks = value;
        }
    }

    public void EvaluateStatus()
    {
        // A sentinel installed version or a false flag both mean not installed; this branch also
        // clears the flag so the two stay consistent.
        if (InstalledVersion == new Version(StringTable.GetString(-489462785)) || !GetInstalled())
        {
            SetStatus(ProductManager.UpdateState.NotInstalled);
            SetInstalled(false);
            return;
        }

        if (GetLatestVersion() == InstalledVersion)
        {
            SetStatus(ProductManager.UpdateState.UptoDate);
            return;
        }

        // Example: latest 1.2.0 against installed 1.1.5 gives UpdateRequired; against installed
        // 1.3.0 the next check gives RollbackAvailable.
        if (GetLatestVersion() > InstalledVersion)
        {
            SetStatus(ProductManager.UpdateState.UpdateRequired);
            return;
        }

        if (GetLatestVersion() < InstalledVersion)
        {
            SetStatus(ProductManager.UpdateState.RollbackAvailable);
        }
    }

    public void CheckForUpdates()
    {
        // Gets the installed version through GetInstalledVersion for the active simulator, which
        // returns InstalledVersion whatever simulator it is given. Unlike EvaluateStatus, this
        // path leaves the installed flag unchanged when it reports not installed.
        Version current = GetInstalledVersion(AppContext.AppContext.GetActiveSimulator().ddg());
        if (current == new Version(StringTable.GetString(-489462785)) || !GetInstalled())
        {
            SetStatus(ProductManager.UpdateState.NotInstalled);
            // Each branch sets status, action and display text together so the three always match
            // for the chosen case.
            SetAction(AddonPackage.ActionKind.Install);
            UpdateText = StringTable.GetString(-489429552);
            return;
        }

        if (GetLatestVersion() == current)
        {
            SetStatus(ProductManager.UpdateState.UptoDate);
            SetAction(AddonPackage.ActionKind.None);
            UpdateText = StringTable.GetString(-489429577);
            return;
        }

        if (GetLatestVersion() > current)
        {
            SetStatus(ProductManager.UpdateState.UpdateRequired);
            SetAction(AddonPackage.ActionKind.Update);
            UpdateText = StringTable.GetString(-489429590);
            return;
        }

        if (GetLatestVersion() < current)
        {
            SetStatus(ProductManager.UpdateState.RollbackAvailable);
            SetAction(AddonPackage.ActionKind.Rollback);
            UpdateText = StringTable.GetString(-489429628);
        }
    }

    /// <summary>
    /// Maps the given status straight to an action and display text without looking at versions.
    /// Update, rollback and not-installed use the same text ids as CheckForUpdates, while up to
    /// date and None use their own.
    /// </summary>
    public void ApplyStatus(ProductManager.UpdateState status)
    {
        switch (status)
        {
            case ProductManager.UpdateState.UpdateRequired:
                SetStatus(ProductManager.UpdateState.UpdateRequired);
                SetAction(AddonPackage.ActionKind.Update);
                UpdateText = StringTable.GetString(-489429590);
                break;
            case ProductManager.UpdateState.UptoDate:
                SetStatus(ProductManager.UpdateState.UptoDate);
                SetAction(AddonPackage.ActionKind.None);
                UpdateText = StringTable.GetString(-489429892);
                break;
            case ProductManager.UpdateState.RollbackAvailable:
                SetStatus(ProductManager.UpdateState.RollbackAvailable);
                SetAction(AddonPackage.ActionKind.Rollback);
                UpdateText = StringTable.GetString(-489429628);
                break;
            case ProductManager.UpdateState.NotInstalled:
                SetStatus(ProductManager.UpdateState.NotInstalled);
                SetAction(AddonPackage.ActionKind.Install);
                UpdateText = StringTable.GetString(-489429552);
                break;
            case ProductManager.UpdateState.None:
                SetStatus(ProductManager.UpdateState.None);
                SetAction(AddonPackage.ActionKind.None);
                UpdateText = StringTable.GetString(-489462670);
                break;
            default:
                // Any status outside the five handled values, such as an undefined integer cast to
                // the enum, throws ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException(StringTable.GetString(-489429907), status, null);
        }
    }

    /// <summary>
    /// The base record is never disabled and never beta; these virtual methods let a subclass
    /// override that.
    /// </summary>
    public virtual bool IsDisabled()
    {
        return false;
    }

    public Version GetInstalledVersion(Simulator.SimType sim)
    {
        return InstalledVersion;
    }

    public virtual bool IsBeta()
    {
        return false;
    }

    /// <summary>
    /// Members carry explicit values 0 and 1, so code that relies on the numeric value keeps
    /// working if members are reordered.
    /// </summary>
    public enum TargetPlatform
    {
        Prepar3D = 0,
        FlightSimulator2020 = 1
    }
}
