/*
 * View model for one product card: it wraps an UpdateInfo record and exposes its name, versions,
 * badge, configuration list and install button state as bindable properties that raise change
 * notifications. The constructor wires the commands, checks for updates, registers a JobWorker
 * cleanup handler and calls ProductState to fill in the display. Clicking the install button reads
 * the product status and either installs or uninstalls by queuing a SyncJob on JobWorker. Each
 * time the cleanup handler fires, ProductState is re-run on the UI dispatcher so the card reflects
 * the new installed version. StopListening drops that registration and must be called before the
 * view model is discarded.
 */
using Microsoft.Xaml.Behaviors.Core;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AddonManager;

/// <summary>
/// The progress bar members set here (ProgressBarValue, ProgressBarText, ProgressBarMaxValue,
/// ProgressBarVisibility) come from ProgressBarBase; the enqueued SyncJob is also handed this
/// instance.
/// </summary>
public sealed class ProductViewModel : ProgressBarBase
{
    private ImageSource _image;
    private Visibility _installButtonVisibility;
    /// <summary>
    /// The wrapped record; PackageName, Blurb, Image1 and Id read or write straight through to it
    /// rather than keeping their own copies.
    /// </summary>
    private UpdateInfo products;

    private string _updatetext;
    private string _aircraftUiType = string.Empty;
    private string _configuration = string.Empty;
    private bool _verified;
    private string _currentVersion;
    private string _serverVersion;
    private string _author;
    private ImageSource _image1;
    private ImageSource _actImage;
    private string _actText;
    private string _buttonText;
    private Brush _buttonBackgroundColor;
    private bool _taskUnderway;
    private Visibility _actVisibility;
    private Visibility _infoVisibility;
    private string _airlineICAO;
    private string _airlineIATA;
    private double _titleFontSize;

    /// <summary>
    /// Order matters here: products must be assigned before TitleFontSizeFontSize reads
    /// PackageName, CheckForUpdates runs before UpdateText is copied, and ProductState runs last,
    /// when TaskUnderway is still false, so the install button starts visible.
    /// </summary>
    public ProductViewModel(UpdateInfo a)
    {
        products = a;
        InstallCommand = new RelayCommand(InstallClicked, null);
        UpdateCommand = new RelayCommand(UpdateClicked, null);
        RepairCommand = new RelayCommand(UpdateClicked, null);
        InfoCommand = new RelayCommand(InfoClicked, null);
        this.InfoVisibility = Visibility.Hidden;
        this.products.CheckForUpdates();
        this.UpdateText = this.products.UpdateText;
        this.ProgressBarVisibility = Visibility.Hidden;
        // Registration pairs with StopListening; until that is called, JobWorker keeps a reference
        // to this instance through the handler.
        JobWorker.AddCleanupHandler(Application_Launch);
        this.Author = "Author: " + a.Author;
        this.IconSource = (BitmapImage)Application.Current.Resources["FenixIcon"];
        this.ACCTIcon = (BitmapImage)Application.Current.Resources["FENIXSmall"];
        this.ACTVisibility = Visibility.Hidden;
        this.TitleFontSize = TitleFontSizeFontSize();
        this.AircraftUiType = products.Remarks;
        if (products.AirlineIcao != null)
        {
            this.AirlineICAO = products.AirlineIcao;
        }
        if (products.AirlineIata != null)
        {
            this.AirlineIATA = products.AirlineIata;
        }
        this.ProductState();
    }

    /// <summary>
    /// The sort or display key is whatever GetRank returns for the wrapped record.
    /// </summary>
    public int Id
    {
        get { return this.products.GetRank(); }
    }

    public ImageSource IconSource
    {
        get { return this._image; }
        set
        {
            if (_image != value) { _image = value; OnPropertyChanged("IconSource"); }
        }
    }

    /// <summary>
    /// Picks a smaller title font for longer names; for example, a 40-character name falls in
    /// 34..43 and gets 12, and a 60-character name gets 10. Every non-negative length matches one
    /// of the first four cases.
    /// </summary>
    private double TitleFontSizeFontSize()
    {
        int length = PackageName.Length;
        switch (length)
        {
            case <= 33 and >= 0: return 15;
            case <= 43 and >= 34: return 12;
            case <= 54 and >= 44: return 11;
            case >= 55: return 10;
            default: return 15;
        }
    }

    /// <summary>
    /// Returns the card to its idle layout (install button shown, progress bar hidden, TaskUnderway
    /// false) and logs the channel name.
    /// </summary>
    public override void Start()
    {
        SetProgressBarVisible(false);
        FileLogger.LogMessage($"Product {products.GetChannel()} Simconnect Connected", AppContext.AppContext.GetStoreLayoutEnabled(), false);
    }

    public override void HandleMessage(ProductManager.UpdateState a)
    {
    }

    private void UpdateClicked(object a)
    {
    }

    /// <summary>
    /// Toggles the info panel; Hidden rather than Collapsed keeps its layout space reserved while
    /// it is not shown.
    /// </summary>
    private void InfoClicked(object a)
    {
        if (this.InfoVisibility == Visibility.Visible)
        {
            this.InfoVisibility = Visibility.Hidden; return;
        }
        this.InfoVisibility = Visibility.Visible;
    }


    /// <summary>
    /// Shows the progress bar at 0 of 100 and queues an uninstall job for the active simulator. The
    /// text must be set after SetProgressBarVisible(true), because that call clears
    /// ProgressBarText.
    /// </summary>
    private void InstallUninstall()
    {
        ProgressBarMaxValue = 100;
        SetProgressBarVisible(true);
        ProgressBarText = "Checking ...";
        ProgressBarValue = 0;
        UpdateInfo2 progress = new UpdateInfo2();
        // The descriptive string is passed through SetChecksum on the progress object that the job
        // receives.
        progress.SetChecksum($"UnInstall Start Product Code {products.GetChannel()} PlatformType {products.GetInstaller()} Sim {AppContext.AppContext.GetActiveSimulator().SimName}");
        // The cast must match the pack type: when GetInstaller reports Addon the record has to be
        // an AddonInstaller, otherwise an AirlinePackInstaller, or the cast throws
        // InvalidCastException. Only the Addon path passes the extra true argument.
        if (products.GetInstaller() == ProductManager.PackType.Addon)
            {
            SyncJob job = new SyncJob((AddonInstaller)products, AppContext.AppContext.GetActiveSimulator(), progress, AddonPackage.ActionKind.Uninstall, this, true);
                job.SetAction(AddonPackage.ActionKind.Uninstall);
                JobWorker.Enqueue(job);
            }
            else
            {
            SyncJob job = new SyncJob((AirlinePackInstaller)products, AppContext.AppContext.GetActiveSimulator(), progress, AddonPackage.ActionKind.Uninstall, this);
                job.SetAction(AddonPackage.ActionKind.Uninstall);
                JobWorker.Enqueue(job);
                    }
    }

    /// <summary>
    /// UptoDate is the only state that uninstalls; Queued and InProgress deliberately do nothing,
    /// so repeated clicks while a job is pending queue nothing new, and any unlisted state is
    /// ignored as well.
    /// </summary>
    private void InstallClicked(object a)
    {
        switch (products.GetStatus())
        {
            case ProductManager.UpdateState.NotInstalled: InstallOnly(); break;
            case ProductManager.UpdateState.UptoDate: InstallUninstall(); break;
            case ProductManager.UpdateState.UpdateRequired: InstallOnly(); break;
            case ProductManager.UpdateState.RollbackAvailable: InstallOnly(); break;
            case ProductManager.UpdateState.None: InstallOnly(); break;
            case ProductManager.UpdateState.Queued: break;
            case ProductManager.UpdateState.InProgress: break;
        }
    }

    /// <summary>
    /// Same steps as InstallUninstall, but the job is built and flagged with ActionKind.Install.
    /// </summary>
    private void InstallOnly()
    {
        ProgressBarMaxValue = 100;
        SetProgressBarVisible(true);
        ProgressBarText = "Checking ...";
        ProgressBarValue = 0;
        UpdateInfo2 progress = new UpdateInfo2();
        progress.SetChecksum($"Install Start Product Code {products.GetChannel()} PlatformType {products.GetInstaller()} Sim {AppContext.AppContext.GetActiveSimulator().SimName}");
        if (products.GetInstaller() == ProductManager.PackType.Addon)
        {
            SyncJob job = new SyncJob((AddonInstaller)products, AppContext.AppContext.GetActiveSimulator(), progress, AddonPackage.ActionKind.Install, this, true);
            job.SetAction(AddonPackage.ActionKind.Install);
            JobWorker.Enqueue(job);
        }
        else
        {
            SyncJob job = new SyncJob((AirlinePackInstaller)products, AppContext.AppContext.GetActiveSimulator(), progress, AddonPackage.ActionKind.Install, this);
            job.SetAction(AddonPackage.ActionKind.Install);
            JobWorker.Enqueue(job);
        }
    }

    /// <summary>
    /// The handler takes itself off JobWorker while ProductState runs and re-registers afterwards.
    /// Over a full call it ends with one registration, as before. Dispatcher.Invoke is synchronous,
    /// so the calling thread waits until the UI thread has finished refreshing.
    /// </summary>
    private void Application_Launch(object? a, EventArgs e)
    {
        JobWorker.RemoveCleanupHandler(Application_Launch);
        Application.Current.Dispatcher.Invoke(ProductState);
        JobWorker.AddCleanupHandler(Application_Launch);
    }


    /// <summary>
    /// TaskUnderway is the flag ProductState later reads to decide which of the button and the
    /// progress bar to show, so it is set first.
    /// </summary>
    private void SetProgressBarVisible(bool a)
    {
        this.TaskUnderway = a;
        if (a)
        {
            this.InstallButtonVisibility = Visibility.Hidden;
            ProgressBarValue = 0;
            ProgressBarText = "";
            ProgressBarVisibility = Visibility.Visible;
        }
        else
        {
            this.InstallButtonVisibility = Visibility.Visible;
            ProgressBarVisibility = Visibility.Hidden;
        }
    }


    /// <summary>
    /// Rebuilds the card from the record: button visibility from TaskUnderway, button label and
    /// colour, installed and server versions, and the badge, verified flag and configuration text
    /// parsed from the changelog.
    /// </summary>
    private void ProductState()
    {
        if (this.TaskUnderway)
        {
            this.InstallButtonVisibility = Visibility.Hidden;
            ProgressBarVisibility = Visibility.Visible;
        }
        else
        {
            this.InstallButtonVisibility = Visibility.Visible;
            ProgressBarVisibility = Visibility.Hidden;
        }
        // When IsDisabled is true, only UpdateRequired, RollbackAvailable and UptoDate change the
        // label. Any other status keeps the previous label and colour. When IsDisabled is false,
        // the label is always Install.
        if (this.products.IsDisabled())
        {
            switch (this.products.GetStatus())
            {
                case ProductManager.UpdateState.UpdateRequired:
                case ProductManager.UpdateState.RollbackAvailable:
                    this.ButtonText = "Update";
                    this.SetButtonBackground("#FF560370");
                    break;
                case ProductManager.UpdateState.UptoDate:
                    this.ButtonText = "Repair";
                    this.SetButtonBackground("#FF070788");
                    break;
                default:
                    break;
            }
        }
        else
        {
            this.ButtonText = "Install";
            this.SetButtonBackground("#FF186C09");
        }
        // Version Update.
        this.Products.CheckForUpdates();
        string loadedVersion = "Not Installed";
        Version? installedVersion = this.products.GetInstalledVersion(this.Products.GetReleaseInfo());
        if (installedVersion == null) { loadedVersion = "Not Installed"; }
        else if (installedVersion == new Version("0.0.0.0")) { loadedVersion = "Not Installed"; }
        else { loadedVersion = installedVersion.ToString(); }
        // These three properties are set through Dispatcher.Invoke, which runs synchronously on
        // the UI thread, so they are in place before the method goes on.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            this.UpdateText = this.Products.UpdateText;
            this.CurrentVersion = $"Product {loadedVersion}";
            this.ServerVersion = $"File {this.Products.GetLatestVersion()}";
        }));
        // The badge uses the first marker found, in the order ACE_TECH, DEVELOPER, LEGACY. A
        // changelog containing both DEVELOPER and LEGACY therefore shows "Approved by the
        // developer". All three share the same icon resource.
        if (!string.IsNullOrEmpty(this.products.Changelog))
        {
            if (this.products.Changelog.Contains("ACE_TECH"))
            {
                this.ACTVisibility = Visibility.Visible;
                this.ACCTIcon = (BitmapImage)Application.Current.Resources["ACTECH"];
                this.ACTText = "Powered by Avsim ACE Tech";
            }
            else if (this.products.Changelog.Contains("DEVELOPER"))
            {
                this.ACTVisibility = Visibility.Visible;
                this.ACCTIcon = (BitmapImage)Application.Current.Resources["ACTECH"];
                this.ACTText = "Approved by the developer";
            }
            else if (this.products.Changelog.Contains("LEGACY"))
            {
                this.ACTVisibility = Visibility.Visible;
                this.ACCTIcon = (BitmapImage)Application.Current.Resources["ACTECH"];
                this.ACTText = "Legacy Scenery";
            }
            else
            {
                this.ACTVisibility = Visibility.Collapsed;
            }
            // The literal tag <FS> anywhere in the changelog sets IsVerified; its absence clears
            // it.
            if (this.products.Changelog.Contains("<FS>"))
            {
                this.IsVerified = true;
            }
            else
            {
                this.IsVerified = false;
            }
            // Configuration is rebuilt from empty on each run and joined with ", ". N180 and N160
            // are exclusive, with N180 taking precedence. For example, "<N200><N160><N132>" gives
            // "N200, N160, N132", while a changelog with both <N180> and <N160> lists only N180.
            this.Configuration = string.Empty;
            if (this.products.Changelog.Contains("<N200>"))
            {
                if (this.Configuration.Length == 0)
                {
                    this.Configuration = "N200";
                }
                else
                {
                    this.Configuration = this.Configuration + ", N200";
                }
            }
            if (this.products.Changelog.Contains("<N180>"))
            {
                if (this.Configuration.Length == 0)
                {
                    this.Configuration = "N180";
                }
                else
                {
                    this.Configuration = this.Configuration + ", N180";
                }
            }
            else if (this.products.Changelog.Contains("<N160>"))
            {
                if (this.Configuration.Length == 0)
                {
                    this.Configuration = "N160";
                }
                else
                {
                    this.Configuration = this.Configuration + ", N160";
                }
            }
            if (this.products.Changelog.Contains("<N132>"))
            {
                if (this.Configuration.Length == 0)
                {
                    this.Configuration = "N132";
                }
                else
                {
                    this.Configuration = this.Configuration + ", N132";
                }
            }
        }
        else
        {
            // With no changelog only the badge is hidden; IsVerified and Configuration keep
            // whatever the previous run set.
            this.ACTVisibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Removes the registration made in the constructor so JobWorker stops calling back into this
    /// instance.
    /// </summary>
    public void StopListening()
    {
        JobWorker.RemoveCleanupHandler(Application_Launch);
    }


    /// <summary>
    /// Expects a string ColorConverter can parse, such as the "#AARRGGBB" literals used above, with
    /// alpha first; a fresh brush is created on every call.
    /// </summary>
    public void SetButtonBackground(string color)
    {
        var parsedColor = (Color)ColorConverter.ConvertFromString(color);
        ButtonBackgroundColor = new SolidColorBrush(parsedColor);
    }

    /// <summary>
    /// Runs InstallClicked, which decides between install and uninstall from the current status.
    /// </summary>
    public RelayCommand InstallCommand { get; set; }
    public RelayCommand UpdateCommand { get; set; }
    public RelayCommand UninstallCommand { get; set; }

    public RelayCommand RepairCommand { get; set; }
    public RelayCommand ReadMeCommand { get; set; }
    public RelayCommand InfoCommand { get; set; }

    /// <summary>
    /// Replacing the record raises only "Products"; dependent properties such as PackageName, Blurb
    /// and the version texts are not re-notified until ProductState runs again.
    /// </summary>
    public UpdateInfo Products
    {
        get { return this.products; }
        set { if (this.products != value) { this.products = value; OnPropertyChanged("Products"); } }
    }
    /// <summary>
    /// Like the other setters, this one raises a change notification only when the value actually
    /// differs, so re-assigning the same value stays silent.
    /// </summary>
    public bool TaskUnderway
    {
        get { return _taskUnderway; }
        set { if (_taskUnderway != value) { _taskUnderway = value; OnPropertyChanged("TaskUnderway"); } }
    }

    /// <summary>
    /// Writes go straight to the record's channel. TitleFontSize is computed only in the
    /// constructor, so renaming does not resize the title.
    /// </summary>
    public string PackageName
    {
        get { return this.products.GetChannel(); }
        set { if (this.products.GetChannel() != value) { this.products.SetChannel(value); OnPropertyChanged("PackageName"); } }
    }

    public string AircraftUiType
    {
        get { return this._aircraftUiType; }
        set { if (this._aircraftUiType != value) { this._aircraftUiType = value; OnPropertyChanged("AircraftUiType"); } }
    }


    public string Configuration
    {
        get { return this._configuration; }
        set { if (this._configuration != value) { this._configuration = value; OnPropertyChanged("Configuration"); } }
    }


    public bool IsVerified
    {
        get { return this._verified; }
        set { if (_verified != value) { this._verified = value; OnPropertyChanged("IsVerified"); } }
    }

    public string UpdateText
    {
        get { return this._updatetext; }
        set { if (this._updatetext != value) { this._updatetext = value; OnPropertyChanged("UpdateText"); } }
    }
    public double TitleFontSize
    {
        get { return this._titleFontSize; }
        set { if (this._titleFontSize != value) { this._titleFontSize = value; OnPropertyChanged("TitleFontSize"); } }
    }

    public ImageSource ImageSource
    {
        get { return _image1; }
        set { if (_image1 != value) { _image1 = value; OnPropertyChanged("ImageSource"); } }
    }

    public ImageSource ACCTIcon
    {
        get { return _actImage; }
        set { if (this._actImage != value) { this._actImage = value; OnPropertyChanged("ACCTIcon"); } }
    }

    public string ACTText
    {
        get { return this._actText; }
        set { if (this._actText != value) { this._actText = value; OnPropertyChanged("ACTText"); } }
    }
    public Visibility ACTVisibility
    {
        get { return _actVisibility; }
        set { if (_actVisibility != value) { _actVisibility = value; OnPropertyChanged("ACTVisibility"); } }
    }

    public Visibility InstallButtonVisibility
    {
        get { return _installButtonVisibility; }
        set { if (this._installButtonVisibility != value) { this._installButtonVisibility = value; OnPropertyChanged("InstallButtonVisibility"); } }
    }

    public Visibility InfoVisibility
    {
        get { return this._infoVisibility; }
        set { if (this._infoVisibility != value) { this._infoVisibility = value; OnPropertyChanged("InfoVisibility"); } }
    }

    public string CurrentVersion
    {
        get { return this._currentVersion; }
        set { if (this._currentVersion != value) { this._currentVersion = value; OnPropertyChanged("CurrentVersion"); } }
    }

    public string Author
    {
        get { return this._author; }
        set { if (this._author != value) { this._author = value; OnPropertyChanged("Author"); } }
    }

    public string ServerVersion
    {
        get { return this._serverVersion; }
        set { if (this._serverVersion != value) { this._serverVersion = value; OnPropertyChanged("ServerVersion"); } }
    }

    /// <summary>
    /// Backed by the same Changelog text that ProductState scans for markers; setting it does not
    /// re-run that scan.
    /// </summary>
    public string Blurb
    {
        get { return products.Changelog; }
        set { if (this.products.Changelog != value) { this.products.Changelog = value; OnPropertyChanged("Blurb"); } }
    }

    /// <summary>
    /// Mapped onto the record's download URL rather than onto the _image1 field.
    /// </summary>
    public string Image1
    {
        get { return this.products.GetDownloadUrl(); }
        set { if (this.products.GetDownloadUrl() != value) { this.products.SetDownloadUrl(value); OnPropertyChanged("Image1"); } }
    }

    /// <summary>
    /// Brushes compare by reference, and SetButtonBackground always creates a new one, so setting
    /// the same colour again still raises the notification.
    /// </summary>
    public Brush ButtonBackgroundColor
    {
        get { return this._buttonBackgroundColor; }
        set { if (this._buttonBackgroundColor != value) { this._buttonBackgroundColor = value; OnPropertyChanged("ButtonBackgroundColor"); } }
    }


    public string AirlineICAO
    {
        get { return this._airlineICAO; }
        set { if (this._airlineICAO != value) { this._airlineICAO = value; OnPropertyChanged("AirlineICAO"); } }
    }

    public string AirlineIATA
    {
        get { return this._airlineIATA; }
        set { if (this._airlineIATA != value) { this._airlineIATA = value; OnPropertyChanged("AirlineIATA"); } }
    }

    public string ButtonText
    {
        get { return this._buttonText; }
        set { if (this._buttonText != value) { this._buttonText = value; OnPropertyChanged("ButtonText"); } }
    }
}
