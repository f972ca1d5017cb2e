/*
 * Backs one WPF add-on entry: it wraps a PackageBase and exposes bindable text, images, colours,
 * visibilities and commands, each raising a change notification under a name taken from
 * ResourceStrings. The install button routes through OnInstallCommand, which picks install or
 * uninstall from the package status. Either choice builds a ComponentInstaller and enqueues it on
 * JobQueue, with the progress bar shown meanwhile. Every JobQueue change re-runs RefreshState on
 * the UI dispatcher, recomputing button text and colour, version lines and tags read from
 * DownloadUrl. The constructor subscribes to JobQueue, and the handler stays registered until
 * StopRefreshing is called.
 */
using Launcher;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public sealed class ProductViewModel : ViewModelBase
{
    /// <summary>
    /// Carries the version text computed in RefreshState so ApplyUpdateInfo can be handed to
    /// Dispatcher.Invoke as a parameterless delegate; owner must be set before that call.
    /// </summary>
    private sealed class VersionUpdater
    {
        public ProductViewModel owner;

        public string latestVersion;

        /// <summary>
        /// CurrentVersion gets a prefix plus latestVersion, and ServerVersion gets another prefix
        /// plus what the package reports as installed. Both setters notify only when the composed
        /// text differs.
        /// </summary>
        internal void ApplyUpdateInfo()
        {
            owner.UpdateText = owner.Products.UpdateText;
            owner.CurrentVersion = ResourceStrings.GetString(-489431786) + latestVersion;
            owner.ServerVersion = ResourceStrings.GetString(-489431796) + owner.Products.GetInstalledVersion();
        }
    }

    /// <summary>
    /// Mirrors whether an install or uninstall started here is still running; RefreshState reads it
    /// to choose between the install button and the progress bar.
    /// </summary>
    private bool taskUnderway;

    /// <summary>
    /// Starts empty rather than null so the first comparison in the AircraftUiType setter works on
    /// a string.
    /// </summary>
    private string aircraftUiType = string.Empty;

    /// <summary>
    /// Rebuilt from empty on each RefreshState that sees a non-empty DownloadUrl.
    /// </summary>
    private string configuration = string.Empty;

    private ImageSource iconSource;

    private bool isVerified;

    private Visibility installButtonVisibility;

    private PackageBase product;

    private string updateText;

    private string actText;

    private RelayCommand installCommand;

    private RelayCommand updateCommand;

    private RelayCommand uninstallCommand;

    private RelayCommand repairCommand;

    private RelayCommand readMeCommand;

    private RelayCommand infoCommand;

    private ImageSource imageSource;

    private ImageSource acctIcon;

    private Visibility actVisibility;

    private Visibility infoVisibility;

    private string author;

    private string currentVersion;

    private string serverVersion;

    private Brush buttonBackgroundColor;

    private string airlineIcao;

    private string airlineIata;

    private string buttonText;

    private double titleFontSize;

    /// <summary>
    /// Reads the revision straight from the wrapped package on each access, so it follows any
    /// package swapped in through Products.
    /// </summary>
    public int Id => product.GetRevision();

    public ImageSource IconSource
    {
        get
        {
            return iconSource;
        }
        set
        {
            if (iconSource != value)
            {
                iconSource = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431604));
            }
        }
    }

    /// <summary>
    /// Order matters here: product is assigned first because PackageName, Products and RefreshState
    /// all read it. RefreshStatusForSim runs before UpdateText is copied. The JobQueue handler is
    /// attached before the closing RefreshState, so queue changes from then on keep the entry
    /// current.
    /// </summary>
    public ProductViewModel(PackageBase package)
    {
        product = package;
        InstallCommand = new RelayCommand(OnInstallCommand, null);
        UpdateCommand = new RelayCommand(OnUpdateCommand, null);
        RepairCommand = new RelayCommand(OnUpdateCommand, null);
        InfoCommand = new RelayCommand(ToggleInfo, null);
        InfoVisibility = Visibility.Hidden;
        product.RefreshStatusForSim();
        UpdateText = product.UpdateText;
        ProgressBarVisibility = Visibility.Hidden;
        // Stays subscribed until StopRefreshing removes the handler.
        JobQueue.AddChangedHandler(OnJobQueueChanged);
        Author = ResourceStrings.GetString(-489431577) + package.Author;
        IconSource = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489431594)];
        ACCTIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489431591)];
        ACTVisibility = Visibility.Hidden;
        // Depends on PackageName, which reads the build number from product.
        TitleFontSize = GetTitleFontSize();
        AircraftUiType = package.StatusText;
        // The null checks keep the airline fields at their default null instead of assigning null
        // through the setters.
        if (package.AirlineIcao != null)
        {
            AirlineICAO = package.AirlineIcao;
        }
        if (package.AirlineIata != null)
        {
            AirlineIATA = package.AirlineIata;
        }
        RefreshState();
    }

    /// <summary>
    /// Picks a smaller title size for longer names by checking the length against 33, 43 and 54 in
    /// turn. For example, a 40-character name fails the first test and matches the second, giving
    /// 12.0. A 33-character name gives 15.0, and a 60-character name falls through to 10.0.
    /// </summary>
    private double GetTitleFontSize()
    {
        return PackageName.Length switch
        {
            <= 33 => 15.0,
            <= 43 => 12.0,
            <= 54 => 11.0,
            _ => 10.0,
        };
    }

    /// <summary>
    /// Ends the running task by restoring the install button and hiding the progress bar. It then
    /// logs a message built around the build number, passing the Steam-install flag along.
    /// </summary>
    public override void OnTaskFinished()
    {
        SetTaskUnderway(start: false);
        Logger.Log(ResourceStrings.GetString(-489431619) + product.GetBuildNumber() + ResourceStrings.GetString(-489431679), AppContext.Current2.IsSteamInstall(), false);
    }

    public override void SetInstallState(AddonManager.InstallState state)
    {
    }

    private void OnUpdateCommand(object parameter)
    {
    }

    /// <summary>
    /// Any state other than Visible, including Collapsed, switches the panel to Visible; the
    /// constructor starts it Hidden.
    /// </summary>
    private void ToggleInfo(object parameter)
    {
        if (InfoVisibility == Visibility.Visible)
        {
            InfoVisibility = Visibility.Hidden;
        }
        else
        {
            InfoVisibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// SetTaskUnderway runs before the progress text is set because it clears ProgressBarText;
    /// setting the text first would wipe it.
    /// </summary>
    private void StartUninstall()
    {
        ProgressBarMaxValue = 100.0;
        SetTaskUnderway(start: true);
        ProgressBarText = ResourceStrings.GetString(-489431940);
        ProgressBarValue = 0.0;
        PackageInfo packageInfo = new PackageInfo();
        // The job file name is a prefix, build number, separator, pack type, separator and
        // selected simulator name; it differs from StartInstall only in its prefix.
        packageInfo.SetFileName(ResourceStrings.GetString(-489446066) + product.GetBuildNumber() + ResourceStrings.GetString(-489480228) + product.GetPackType() + ResourceStrings.GetString(-489452553) + AppContext.Current2.GetSelectedSim().SimName);
        // Liveries are cast to AircraftInstaller2 and use the constructor overload with a trailing
        // true. Everything else is cast to AircraftPackage, and a product that is not that type
        // throws InvalidCastException here.
        if (product.GetPackType() == AddonManager.ContentKind.Livery)
        {
            ComponentInstaller installer = new ComponentInstaller((AircraftInstaller2)product, AppContext.Current2.GetSelectedSim(), packageInfo, Product.ActionKind.Uninstall, this, true);
            installer.SetAction(Product.ActionKind.Uninstall);
            JobQueue.Enqueue(installer);
        }
        else
        {
            ComponentInstaller installer = new ComponentInstaller((AircraftPackage)product, AppContext.Current2.GetSelectedSim(), packageInfo, Product.ActionKind.Uninstall, this);
            installer.SetAction(Product.ActionKind.Uninstall);
            JobQueue.Enqueue(installer);
        }
    }

    /// <summary>
    /// Dispatches on the current status. An up-to-date package is uninstalled, while not-installed,
    /// update-required, rollback-available and None all start an install. Any other status does
    /// nothing.
    /// </summary>
    private void OnInstallCommand(object parameter)
    {
        switch (product.GetStatus())
        {
            case AddonManager.InstallState.NotInstalled:
                StartInstall();
                break;
            case AddonManager.InstallState.UptoDate:
                StartUninstall();
                break;
            case AddonManager.InstallState.UpdateRequired:
            case AddonManager.InstallState.RollbackAvailable:
            case AddonManager.InstallState.None:
                StartInstall();
                break;
        }
    }

    /// <summary>
    /// Mirrors StartUninstall step for step, differing only in the file name prefix and the Install
    /// action passed to the installer and to SetAction.
    /// </summary>
    private void StartInstall()
    {
        ProgressBarMaxValue = 100.0;
        SetTaskUnderway(start: true);
        ProgressBarText = ResourceStrings.GetString(-489431940);
        ProgressBarValue = 0.0;
        PackageInfo packageInfo = new PackageInfo();
        packageInfo.SetFileName(ResourceStrings.GetString(-489431967) + product.GetBuildNumber() + ResourceStrings.GetString(-489480228) + product.GetPackType() + ResourceStrings.GetString(-489452553) + AppContext.Current2.GetSelectedSim().SimName);
        if (product.GetPackType() == AddonManager.ContentKind.Livery)
        {
            ComponentInstaller installer = new ComponentInstaller((AircraftInstaller2)product, AppContext.Current2.GetSelectedSim(), packageInfo, Product.ActionKind.Install, this, true);
            installer.SetAction(Product.ActionKind.Install);
            JobQueue.Enqueue(installer);
        }
        else
        {
            ComponentInstaller installer = new ComponentInstaller((AircraftPackage)product, AppContext.Current2.GetSelectedSim(), packageInfo, Product.ActionKind.Install, this);
            installer.SetAction(Product.ActionKind.Install);
            JobQueue.Enqueue(installer);
        }
    }

    /// <summary>
    /// The handler detaches itself while the refresh runs, so a queue change raised on this thread
    /// during RefreshState does not re-enter it. Dispatcher.Invoke is synchronous, so the handler
    /// is attached again only after RefreshState has finished on the UI thread.
    /// </summary>
    private void OnJobQueueChanged(object sender, EventArgs e)
    {
        JobQueue.RemoveChangedHandler(OnJobQueueChanged);
        Application.Current.Dispatcher.Invoke(RefreshState);
        JobQueue.AddChangedHandler(OnJobQueueChanged);
    }

    /// <summary>
    /// Starting hides the install button and shows a progress bar reset to zero with empty text.
    /// Stopping swaps the two visibilities back and leaves the bar's value and text as they were.
    /// </summary>
    private void SetTaskUnderway(bool start)
    {
        TaskUnderway = start;
        if (start)
        {
            InstallButtonVisibility = Visibility.Hidden;
            ProgressBarValue = 0.0;
            ProgressBarText = string.Empty;
            ProgressBarVisibility = Visibility.Visible;
        }
        else
        {
            InstallButtonVisibility = Visibility.Visible;
            ProgressBarVisibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Rebuilds every derived display value from the package. It is called from the constructor
    /// and, through the dispatcher, after each JobQueue change.
    /// </summary>
    private void RefreshState()
    {
        VersionUpdater updater = new VersionUpdater();
        updater.owner = this;
        // The visibility pair is recomputed from TaskUnderway so a refresh after a queue change
        // cannot leave both the button and the bar showing.
        if (TaskUnderway)
        {
            InstallButtonVisibility = Visibility.Hidden;
            ProgressBarVisibility = Visibility.Visible;
        }
        else
        {
            InstallButtonVisibility = Visibility.Visible;
            ProgressBarVisibility = Visibility.Hidden;
        }
        // The button text and colour come from the status only when Install() returns true. In
        // that branch, a status other than the three listed leaves the previous text and colour in
        // place.
        if (product.Install())
        {
            switch (product.GetStatus())
            {
                case AddonManager.InstallState.UpdateRequired:
                case AddonManager.InstallState.RollbackAvailable:
                    ButtonText = ResourceStrings.GetString(-489431969);
                    SetButtonColor(ResourceStrings.GetString(-489432000));
                    break;
                case AddonManager.InstallState.UptoDate:
                    ButtonText = ResourceStrings.GetString(-489432014);
                    SetButtonColor(ResourceStrings.GetString(-489432025));
                    break;
            }
        }
        else
        {
            ButtonText = ResourceStrings.GetString(-489432023);
            SetButtonColor(ResourceStrings.GetString(-489432037));
        }
        // Status is refreshed here, after the button text was chosen, and before the version for
        // the simulator is read.
        Products.RefreshStatusForSim();
        updater.latestVersion = ResourceStrings.GetString(-489432051);
        Version version = product.GetVersionFor(Products.GetSimulator());
        // A missing version, or one equal to the fixed version parsed from ResourceStrings, falls
        // back to the same placeholder assigned just above; any other version is shown through
        // Version.ToString.
        if (version == null || version == new Version(ResourceStrings.GetString(-489462785)))
        {
            updater.latestVersion = ResourceStrings.GetString(-489432051);
        }
        else
        {
            updater.latestVersion = version.ToString();
        }
        // When RefreshState already runs on the UI thread, as from the constructor or
        // OnJobQueueChanged, Dispatcher.Invoke runs ApplyUpdateInfo inline.
        Application.Current.Dispatcher.Invoke(updater.ApplyUpdateInfo);
        // With a null or empty DownloadUrl, only the tag badge is collapsed; IsVerified and
        // Configuration keep whatever the previous refresh set.
        if (!string.IsNullOrEmpty(product.DownloadUrl))
        {
            // The three substring tests run in order and the first match wins. All three show the
            // same icon with different text, so a URL holding several tags shows only the first
            // one checked.
            if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431815)))
            {
                ACTVisibility = Visibility.Visible;
                ACCTIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489431828)];
                ACTText = ResourceStrings.GetString(-489431842);
            }
            else if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431868)))
            {
                ACTVisibility = Visibility.Visible;
                ACCTIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489431828)];
                ACTText = ResourceStrings.GetString(-489431861);
            }
            else if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431887)))
            {
                ACTVisibility = Visibility.Visible;
                ACCTIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489431828)];
                ACTText = ResourceStrings.GetString(-489431900);
            }
            else
            {
                ACTVisibility = Visibility.Collapsed;
            }
            // Verification is set from a single substring test and is recomputed on every refresh
            // that has a DownloadUrl.
            if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431894)))
            {
                IsVerified = true;
            }
            else
            {
                IsVerified = false;
            }
            // Cleared on every refresh so tags no longer in the text drop out. When Configuration
            // is empty, a match sets the bare text. Otherwise the match appends its own variant.
            Configuration = string.Empty;
            // Configuration was just cleared, so this first test always takes the bare-text
            // branch. Of the next two tests, the second is an else-if, so at most one of them adds
            // text. For example, a URL matching the first and third tags yields the first tag's
            // bare text followed by the third tag's appended variant.
            if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431917)))
            {
                if (Configuration.Length == 0)
                {
                    Configuration = ResourceStrings.GetString(-489431932);
                }
                else
                {
                    Configuration += ResourceStrings.GetString(-489431176);
                }
            }
            if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431213)))
            {
                if (Configuration.Length == 0)
                {
                    Configuration = ResourceStrings.GetString(-489431225);
                }
                else
                {
                    Configuration += ResourceStrings.GetString(-489431245);
                }
            }
            else if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431259)))
            {
                if (Configuration.Length == 0)
                {
                    Configuration = ResourceStrings.GetString(-489431256);
                }
                else
                {
                    Configuration += ResourceStrings.GetString(-489431289);
                }
            }
            if (product.DownloadUrl.Contains(ResourceStrings.GetString(-489431288)))
            {
                if (Configuration.Length == 0)
                {
                    Configuration = ResourceStrings.GetString(-489431042);
                }
                else
                {
                    Configuration += ResourceStrings.GetString(-489431064);
                }
            }
        }
        else
        {
            ACTVisibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Detaches the JobQueue handler added in the constructor, so later queue changes no longer
    /// refresh this entry.
    /// </summary>
    public void StopRefreshing()
    {
        JobQueue.RemoveChangedHandler(OnJobQueueChanged);
    }

    /// <summary>
    /// ColorConverter parses the colour text and throws on text it cannot read. A new brush is
    /// built each call, so ButtonBackgroundColor always raises a change, since the setter compares
    /// brushes by reference.
    /// </summary>
    public void SetButtonColor(string colorText)
    {
        Color color = (Color)ColorConverter.ConvertFromString(colorText);
        ButtonBackgroundColor = new SolidColorBrush(color);
    }

    /// <summary>
    /// None of the command properties raise change notifications, so commands must be assigned
    /// before the view binds to them, as the constructor does.
    /// </summary>
    public RelayCommand InstallCommand
    {
        get
        {
            return installCommand;
        }
        set
        {
            installCommand = value;
        }
    }

    public RelayCommand UpdateCommand
    {
        get
        {
            return updateCommand;
        }
        set
        {
            updateCommand = value;
        }
    }

    public RelayCommand UninstallCommand
    {
        get
        {
            return uninstallCommand;
        }
        set
        {
            uninstallCommand = value;
        }
    }

    public RelayCommand RepairCommand
    {
        get
        {
            return repairCommand;
        }
        set
        {
            repairCommand = value;
        }
    }

    public RelayCommand ReadMeCommand
    {
        get
        {
            return readMeCommand;
        }
        set
        {
            readMeCommand = value;
        }
    }

    public RelayCommand InfoCommand
    {
        get
        {
            return infoCommand;
        }
        set
        {
            infoCommand = value;
        }
    }

    /// <summary>
    /// Swapping the package raises a notification only for this property; values derived from the
    /// package are not recomputed until the next RefreshState.
    /// </summary>
    public PackageBase Products
    {
        get
        {
            return product;
        }
        set
        {
            if (product != value)
            {
                product = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431080));
            }
        }
    }

    public bool TaskUnderway
    {
        get
        {
            return taskUnderway;
        }
        set
        {
            if (taskUnderway != value)
            {
                taskUnderway = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431093));
            }
        }
    }

    /// <summary>
    /// Reads and writes the build number stored on the package rather than a field here;
    /// TitleFontSize is not recomputed when it changes.
    /// </summary>
    public string PackageName
    {
        get
        {
            return product.GetBuildNumber();
        }
        set
        {
            if (product.GetBuildNumber() != value)
            {
                product.SetBuildNumber(value);
                OnPropertyChanged(ResourceStrings.GetString(-489431130));
            }
        }
    }

    public string AircraftUiType
    {
        get
        {
            return aircraftUiType;
        }
        set
        {
            if (aircraftUiType != value)
            {
                aircraftUiType = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431148));
            }
        }
    }

    public string Configuration
    {
        get
        {
            return configuration;
        }
        set
        {
            if (configuration != value)
            {
                configuration = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431167));
            }
        }
    }

    public bool IsVerified
    {
        get
        {
            return isVerified;
        }
        set
        {
            if (isVerified != value)
            {
                isVerified = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431427));
            }
        }
    }

    public string UpdateText
    {
        get
        {
            return updateText;
        }
        set
        {
            if (updateText != value)
            {
                updateText = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431684));
            }
        }
    }

    public double TitleFontSize
    {
        get
        {
            return titleFontSize;
        }
        set
        {
            if (titleFontSize != value)
            {
                titleFontSize = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431446));
            }
        }
    }

    public ImageSource ImageSource
    {
        get
        {
            return imageSource;
        }
        set
        {
            if (imageSource != value)
            {
                imageSource = value;
                OnPropertyChanged(ResourceStrings.GetString(-489432434));
            }
        }
    }

    public ImageSource ACCTIcon
    {
        get
        {
            return acctIcon;
        }
        set
        {
            if (acctIcon != value)
            {
                acctIcon = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431482));
            }
        }
    }

    public string ACTText
    {
        get
        {
            return actText;
        }
        set
        {
            if (actText != value)
            {
                actText = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431479));
            }
        }
    }

    public Visibility ACTVisibility
    {
        get
        {
            return actVisibility;
        }
        set
        {
            if (actVisibility != value)
            {
                actVisibility = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431493));
            }
        }
    }

    public Visibility InstallButtonVisibility
    {
        get
        {
            return installButtonVisibility;
        }
        set
        {
            if (installButtonVisibility != value)
            {
                installButtonVisibility = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431529));
            }
        }
    }

    public Visibility InfoVisibility
    {
        get
        {
            return infoVisibility;
        }
        set
        {
            if (infoVisibility != value)
            {
                infoVisibility = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431543));
            }
        }
    }

    public string CurrentVersion
    {
        get
        {
            return currentVersion;
        }
        set
        {
            if (currentVersion != value)
            {
                currentVersion = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431326));
            }
        }
    }

    public string Author
    {
        get
        {
            return author;
        }
        set
        {
            if (author != value)
            {
                author = value;
                OnPropertyChanged(ResourceStrings.GetString(-489444920));
            }
        }
    }

    public string ServerVersion
    {
        get
        {
            return serverVersion;
        }
        set
        {
            if (serverVersion != value)
            {
                serverVersion = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431329));
            }
        }
    }

    /// <summary>
    /// Stored on the package as DownloadUrl, which is the same string RefreshState scans for badge,
    /// verification and configuration tags; setting it does not trigger a refresh.
    /// </summary>
    public string Blurb
    {
        get
        {
            return product.DownloadUrl;
        }
        set
        {
            if (product.DownloadUrl != value)
            {
                product.DownloadUrl = value;
                OnPropertyChanged(ResourceStrings.GetString(-489449663));
            }
        }
    }

    /// <summary>
    /// Forwards to the package's release note getter and setter and notifies only when the note
    /// text differs.
    /// </summary>
    public string Image1
    {
        get
        {
            return product.GetReleaseNote();
        }
        set
        {
            if (product.GetReleaseNote() != value)
            {
                product.SetReleaseNote(value);
                OnPropertyChanged(ResourceStrings.GetString(-489431349));
            }
        }
    }

    /// <summary>
    /// Compared by reference, so only a different brush instance raises a change notification.
    /// </summary>
    public Brush ButtonBackgroundColor
    {
        get
        {
            return buttonBackgroundColor;
        }
        set
        {
            if (buttonBackgroundColor != value)
            {
                buttonBackgroundColor = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431364));
            }
        }
    }

    public string AirlineICAO
    {
        get
        {
            return airlineIcao;
        }
        set
        {
            if (airlineIcao != value)
            {
                airlineIcao = value;
                OnPropertyChanged(ResourceStrings.GetString(-489449739));
            }
        }
    }

    public string AirlineIATA
    {
        get
        {
            return airlineIata;
        }
        set
        {
            if (airlineIata != value)
            {
                airlineIata = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431408));
            }
        }
    }

    public string ButtonText
    {
        get
        {
            return buttonText;
        }
        set
        {
            if (buttonText != value)
            {
                buttonText = value;
                OnPropertyChanged(ResourceStrings.GetString(-489431410));
            }
        }
    }
}
