/*
 * Holds one product entry of the launcher, keyed by an AircraftType and its own target
 * SimulatorKind, and turns registry data into install status for the UI. Reload drives the
 * refresh: ReadVersions reads the installed version and a registration flag for the product's own
 * simulator through ReadRegistryVersion and IsRegisteredInRegistry, and then product type, engine
 * list, order details, licence and family are derived. UpdateStatus compares the installed version
 * for the simulator selected in AppContext.Current2 against LatestServerVersion to set State,
 * ActionType, UpdateText and StatusIcon, while ApplyState sets the same four from a given state.
 * Only the Installed*, Version*, UpdateText and StatusIcon setters raise PropertyChanged, so
 * bindings on the other properties do not refresh on their own.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Launcher;
using static Launcher.AddonManager;
using SimulatorKind = Simulators.SimulatorKind;

public sealed partial class Product : INotifyPropertyChanged
{
    /// <summary>
    /// Backing delegate for PropertyChanged; subscriptions are swapped in atomically by the custom
    /// add/remove accessors, and RaisePropertyChanged invokes it directly.
    /// </summary>
    private PropertyChangedEventHandler _propertyChanged;
    /// <summary>
    /// Backing delegate for Refreshed, raised only through RaiseRefreshed and managed the same way
    /// as _propertyChanged.
    /// </summary>
    private EventHandler _refreshed;
    private SimInstallLocator _orderDetails;
    /// <summary>
    /// Set explicitly because default(ActionKind) would be Update, the first enum member, which
    /// would show an update action on a fresh product.
    /// </summary>
    private ActionKind _actionType = ActionKind.None;
    private AircraftType _aircraft;
    /// <summary>
    /// Left at default(ProductType) until Reload assigns it; that value is 0, which is not a named
    /// member because ProductType starts at 1.
    /// </summary>
    private ProductType _prodType;
    /// <summary>
    /// Compared against the installed version in UpdateStatus; it is only assigned from outside,
    /// since nothing in this class writes it.
    /// </summary>
    private System.Version _latestServerVersion;
    private int? _prodNumber;
    private string _name;
    private string _uiName;
    private string _liveryName;
    private string _is2RegistryName;
    private string _registryName;
    private string _registrySubKeyName;
    /// <summary>
    /// Backs the InnoRegistryName property despite the field name.
    /// </summary>
    private string _prodRegName;
    private bool _installedMsfs;
    private bool _installedMsfs2024;
    private bool _installedV4;
    private bool _installedV5;
    private System.Version _versionMsfs2024;
    private System.Version _versionMsfs;
    private System.Version _versionv4;
    private System.Version _versionv5;
    private bool _validLicence;
    private string _blurb;
    private string _headerImage1;
    private string _headerImage2;
    private string _url;
    private string _readmeLink;
    private List<string> _folders;
    private List<string> _additionalfolders;
    private List<string> _basefolders;
    private bool _isModular;
    /// <summary>
    /// Starts with a fixed resource string, so PackageFolder has a value before any caller assigns
    /// one.
    /// </summary>
    private string _packageFolder = ResourceStrings.GetString(-489473100);
    private bool _isAvailable;
    private SimulatorKind _simType;
    private bool _betaAccess;
    private AircraftFamily _family;
    private InstallState _state;
    private bool _bulkUninstall;
    private bool _bulkIsInstalled;
    private ImageSource _statusIcon;
    private string _updateText;
    /// <summary>
    /// Starts as an empty list so EngineVariants is never null for products whose Reload returns
    /// before engines are computed.
    /// </summary>
    private List<EngineType> _engineVariants = new List<EngineType>();

    /// <summary>
    /// Refreshes derived state in a fixed order; PackageImages entries skip everything, and
    /// Spots/Libs stop after versions and product type, so their engine list, order details,
    /// licence and family are never set here.
    /// </summary>
    public void Reload()
    {
        if(Aircraft == AircraftType.PackageImages)
            return;

        // Runs first because it sets the Installed* flag that IsSimInstalled checks a few lines
        // below.
        ReadVersions();
        
        // ProdType must be assigned before GetOrderDetails, which branches on ProductType.Utility.
        ProdType = GetProductType(Name);
        switch(Aircraft)
        {
            case AircraftType.Spots or AircraftType.Libs:
                return;

            default:
                EngineVariants = GetValidEngines(Aircraft);
                break;
        }

        // A Utility product borrows order details from another loaded product, so those products
        // need to be reloaded before utilities.
        OrderDetails = GetOrderDetails();
        // The licence is checked only when the product's own simulator is registered; otherwise
        // ValidLicence keeps whatever value it already had.
        if(IsSimInstalled(SimType))
        {
            ValidLicence = IsLicensed(OrderDetails);
        }
       
        // Any aircraft matched by neither case nor the inner check leaves Family unchanged, so it
        // keeps its earlier value or default(AircraftFamily), which is Airbus.
        switch(Aircraft)
        {
            case AircraftType.A319 or AircraftType.A320 or AircraftType.A321 or AircraftType.A320SL or AircraftType.A321SL or
                AircraftType.A321Neo or AircraftType.A320Neo or AircraftType.A319Neo:
                Family = AircraftFamily.Airbus;
                break;

            case AircraftType.Concorde:
                Family = AircraftFamily.Concorde;
                break;

            default:
                if(Aircraft is AircraftType.A332 or AircraftType.A332F or AircraftType.A333 or AircraftType.A332Neo or
                   AircraftType.A333Neo)
                {
                    Family = AircraftFamily.Boeing;
                }
                break;
        }
    }

    /// <summary>
    /// Maps a simulator to the matching Installed* flag, whatever this product's own SimType is;
    /// FSX, v6 and any other kind give false.
    /// </summary>
    public bool IsSimInstalled(SimulatorKind simType)
    {
        return simType switch
               {
                   SimulatorKind.v4 => InstalledV4,
                   SimulatorKind.v5 => InstalledV5,
                   SimulatorKind.MSFS => InstalledMsfs,
                   SimulatorKind.MSFS2024 => InstalledMsfs2024,
                   _ => false
               };
    }

    /// <summary>
    /// Unlike IsSimInstalled, returns true only when the requested simulator is also this product's
    /// SimType; for example, a product with SimType v5 asked about v4 gives false even if
    /// InstalledV4 is set.
    /// </summary>
    public bool IsInstalledFor(SimulatorKind simType)
    {
       return simType switch
            {
                SimulatorKind.v4 when SimType == SimulatorKind.v4 => InstalledV4,
                SimulatorKind.v5 when SimType == SimulatorKind.v5 => InstalledV5,
                SimulatorKind.MSFS when SimType == SimulatorKind.MSFS => InstalledMsfs,
                SimulatorKind.MSFS2024 when SimType == SimulatorKind.MSFS2024=> InstalledMsfs2024,
                _ => false
            };
    }

    /// <summary>
    /// Same mapping as IsSimInstalled, applied to the simulator currently selected in
    /// AppContext.Current2 rather than to a parameter.
    /// </summary>
    public bool IsInstalledForCurrentSim()
    {
        SimulatorKind simType = AppContext.Current2.GetSelectedSim().GetSimType();
        bool installed=simType switch
        {
            SimulatorKind.v4 => InstalledV4,
            SimulatorKind.v5 => InstalledV5,
            SimulatorKind.MSFS => InstalledMsfs,
            SimulatorKind.MSFS2024 => InstalledMsfs2024,
            _ => false
        };
        
        return installed;

    }

    /// <summary>
    /// Returns the cached Version* property for the simulator, which is null when ReadVersions
    /// never read it or the registry value did not parse; kinds without a property also give null.
    /// </summary>
    public Version GetSimVersion(SimulatorKind simType)
    {
        try
        {
            return simType switch
                   {
                       SimulatorKind.v4    => Versionv4,
                       SimulatorKind.v5    => Versionv5,
                       SimulatorKind.MSFS   => VersionMsfs,
                       SimulatorKind.MSFS2024   => VersionMsfs2024,
                       _             => null
                   };
        }
        catch
        {
           // A fixed version from a resource string; UpdateStatus treats that same version as "not
           // installed".
           return new Version(ResourceStrings.GetString(-489462785));
        }

    }

    /// <summary>
    /// Builds a per-simulator registry key under the product's RegistryName and returns true only
    /// when the value read there equals one specific resource string; any other text, or no value,
    /// gives false.
    /// </summary>
    public bool IsRegisteredInRegistry(SimulatorKind simType)
    {
        string regKey = string.Empty;

        switch (simType)
        {
            // FSX uses one fixed key segment, while v4, v5 and v6 share a prefix followed by the
            // enum name, for example prefix + "v5".
            case SimulatorKind.FSX:
                regKey = ResourceStrings.GetString(-489551592);

                break;
            
            case SimulatorKind.v4:
            case SimulatorKind.v5:
            case SimulatorKind.v6:
                regKey = $"{ResourceStrings.GetString(-489551602)}{simType}";
                break;
            case SimulatorKind.MSFS:
            case SimulatorKind.MSFS2024:
                regKey = simType.ToString();
                break;
            // Kinds other than FSX, v4, v5, v6, MSFS and MSFS2024 throw instead of returning
            // false, so callers must pass only those kinds.
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489550874), simType, null);
        }

        // Key path is profile folder + separator + RegistryName + separator + the simulator
        // segment chosen above.
        string installedPath = $"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489487320)}{RegistryName}{ResourceStrings.GetString(-489468266)}{regKey}";
        string product = string.Empty;

        // Utilities are recorded under one fixed value name, and every other product type under
        // the simulator's enum name.
        if (ProdType == ProductType.Utility)
        {
            product = ResourceStrings.GetString(-489446767);
        }
        else
        {
            product = simType.ToString();
        }
        

        if (RegistryHelper.ReadRegistryString(installedPath, product) == ResourceStrings.GetString(-489459709))
        {
            return true;
        }

        return false;

    }

    /// <summary>
    /// Reads only the product's own SimType, so the version and flag of other simulators stay as
    /// they were; FSX, v6 and other kinds update nothing.
    /// </summary>
    public void ReadVersions()
    {
        if (Aircraft == AircraftType.PackageImages)
            return;

        switch (SimType)
        {
            // Each case sets the version before the flag; both setters raise PropertyChanged only
            // when the value actually changes.
            case SimulatorKind.MSFS:
            {
                VersionMsfs = ReadRegistryVersion(SimType);
                InstalledMsfs = IsRegisteredInRegistry(SimType);
            }

                break;
            case SimulatorKind.MSFS2024:
            {
                VersionMsfs2024 = ReadRegistryVersion(SimType);
                InstalledMsfs2024 = IsRegisteredInRegistry(SimType);
            }

                break;
            case SimulatorKind.v4:
                {
                    Versionv4 = ReadRegistryVersion(SimType);
                    InstalledV4 = IsRegisteredInRegistry(SimType);
                }

                break;
            case SimulatorKind.v5:
                {
                    Versionv5 = ReadRegistryVersion(SimType);
                    InstalledV5 = IsRegisteredInRegistry(SimType);
                }

                break;
        }
    }

    /// <summary>
    /// Classifies the install for the selected simulator; the checks run in order and the first
    /// match wins, so the not-installed test must stay ahead of the comparisons.
    /// </summary>
    public void UpdateStatus()
    {
        // The selected simulator can differ from this product's SimType, in which case
        // GetSimVersion returns a version ReadVersions did not refresh for it.
        Version version = GetSimVersion(AppContext.Current2.GetSelectedSim().GetSimType());

        // Counts as not installed when the version equals the fixed sentinel version or the
        // registration flag for the selected simulator is false.
        if (version == new Version(ResourceStrings.GetString(-489462785)) || !IsSimInstalled(AppContext.Current2.GetSelectedSim().GetSimType()))
        {
            State = InstallState.NotInstalled;
            ActionType = ActionKind.Install;
            UpdateText = ResourceStrings.GetString(-489429552);
            StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489429511)];
            return;
        }

        // System.Version compares component by component, and an unset component counts as lower,
        // so "1.2" and "1.2.0" are not equal: installed 1.2.0 against server 1.2 falls through to
        // the rollback branch.
        if (LatestServerVersion == version)
        {
            State = InstallState.UptoDate;
            ActionType = ActionKind.None;
            UpdateText = ResourceStrings.GetString(-489429892);
            StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489432390)];
            return;
        }

        // Example: installed 1.4.2 with server 1.5.0 gives UpdateRequired and ActionKind.Update.
        if (LatestServerVersion > version)
        {
            State = InstallState.UpdateRequired;
            ActionType = ActionKind.Update;
            UpdateText = ResourceStrings.GetString(-489429590);
            StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489432401)];
            return;
        }

        // Example: installed 1.5.1 with server 1.5.0 gives RollbackAvailable; UpdateRequired and
        // RollbackAvailable share the same icon resource.
        if (LatestServerVersion < version)
        {
            State = InstallState.RollbackAvailable;
            ActionType = ActionKind.Rollback;
            UpdateText = ResourceStrings.GetString(-489429628);
            StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489432401)];
        }

    }

    /// <summary>
    /// Sets display state from a known state without reading versions; the texts and icons for the
    /// four states shared with UpdateStatus must stay identical in both methods.
    /// </summary>
    public void ApplyState(InstallState state)
    {
        switch (state)
        {
            case InstallState.UpdateRequired:
                State = InstallState.UpdateRequired;
                ActionType = ActionKind.Update;
                UpdateText = ResourceStrings.GetString(-489429590);
                StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489432401)];
                break;
            case InstallState.UptoDate:
                State = InstallState.UptoDate;
                ActionType = ActionKind.None;
                UpdateText = ResourceStrings.GetString(-489429892);
                StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489432390)];
                break;

            case InstallState.RollbackAvailable:
                State = InstallState.RollbackAvailable;
                ActionType = ActionKind.Rollback;
                UpdateText = ResourceStrings.GetString(-489429628);
                StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489432401)];
                break;
            case InstallState.NotInstalled:
                State = InstallState.NotInstalled;
                ActionType = ActionKind.Install;
                UpdateText = ResourceStrings.GetString(-489429552);
                StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489429511)];
                break;
            // None shows its own text but reuses the not-installed icon.
            case InstallState.None:
                State = InstallState.None;
                ActionType = ActionKind.None;
                UpdateText = ResourceStrings.GetString(-489462670);
                StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489429511)];
                break;
            // InProgress and Queued change only text and icon, so State and ActionType keep the
            // values from before the operation started.
            case InstallState.InProgress:
                UpdateText = ResourceStrings.GetString(-489550867);
                StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489550885)];
                break;
            case InstallState.Queued:
                UpdateText = ResourceStrings.GetString(-489550924);
                StatusIcon = (BitmapImage)Application.Current.Resources[ResourceStrings.GetString(-489550942)];
                break;
            // Any InstallState value not listed here throws, so adding a state requires a case
            // here.
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489550958), state, null);
        }
    }

    /// <summary>
    /// The ?. reads the delegate once, so nothing is raised and no exception occurs when there are
    /// no subscribers.
    /// </summary>
    public void RaisePropertyChanged(string info) => _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));

    public event PropertyChangedEventHandler PropertyChanged
    {
        // Lock-free subscribe: builds the combined delegate from a snapshot and swaps it in only
        // if the field still holds that snapshot, retrying otherwise so a concurrent add or remove
        // is not lost.
        add
        {
            PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = propertyChangedEventHandler;
                PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                propertyChangedEventHandler =
                    Interlocked.CompareExchange(ref _propertyChanged, value2, comparand);
            } while (propertyChangedEventHandler != comparand);
        }
        // Same compare-and-swap retry as add, using Delegate.Remove instead of Delegate.Combine.
        remove
        {
            PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = propertyChangedEventHandler;
                PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                propertyChangedEventHandler =
                    Interlocked.CompareExchange(ref _propertyChanged, value2, comparand);
            } while (propertyChangedEventHandler != comparand);
        }
    }

    /// <summary>
    /// Assigns and notifies only on a real change, judged by the default equality comparer; Version
    /// compares by value, so assigning an equal but distinct Version raises nothing and returns
    /// false.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, string info)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        RaisePropertyChanged(info);
        return true;
    }

    /// <summary>
    /// Uses the same compare-and-swap subscription loop as PropertyChanged.
    /// </summary>
    public event EventHandler Refreshed
    {
        add
        {
            EventHandler eventHandler = _refreshed;
            EventHandler comparand;
            do
            {
                comparand = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                eventHandler = Interlocked.CompareExchange(ref _refreshed, value2, comparand);
            } while (eventHandler != comparand);
        }
        remove
        {
            EventHandler eventHandler = _refreshed;
            EventHandler comparand;
            do
            {
                comparand = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                eventHandler = Interlocked.CompareExchange(ref _refreshed, value2, comparand);
            } while (eventHandler != comparand);
        }
    }

    /// <summary>
    /// Order Details
    /// </summary>
    public SimInstallLocator OrderDetails
    {
        get => _orderDetails;
        set => _orderDetails = value;
    }
    /// <summary>
    /// Plain property with no change notification; UI bound to it does not update when UpdateStatus
    /// or ApplyState sets it.
    /// </summary>
    public ActionKind ActionType
    {
        get => _actionType;
        set => _actionType = value;
    }
    public AircraftType Aircraft
    {
        get => _aircraft;
        set => _aircraft = value;
    }
    public ProductType ProdType
    {
        get => _prodType;
        set => _prodType = value;
    }
    /// <summary>
    /// No notification; set it before calling UpdateStatus so the comparison uses the current
    /// server version.
    /// </summary>
    public Version LatestServerVersion
    {
        get => _latestServerVersion;
        set => _latestServerVersion = value;
    }
    public int? ProductNumber
    {
        get => _prodNumber;
        set => _prodNumber = value;
    }
    public string Name
    {
        get => _name;
        set => _name = value;
    }
    public string UiName
    {
        get => _uiName;
        set => _uiName = value;
    }
    public string LiveryName
    {
        get => _liveryName;
        set => _liveryName = value;
    }
    public string Is2RegistryName
    {
        get => _is2RegistryName;
        set => _is2RegistryName = value;
    }
    public string RegistryName
    {
        get => _registryName;
        set => _registryName = value;
    }
    public string RegistrySubKeyName
    {
        get => _registrySubKeyName;
        set => _registrySubKeyName = value;
    }
    /// <summary>
    /// Backed by _prodRegName.
    /// </summary>
    public string InnoRegistryName
    {
        get => _prodRegName;
        set => _prodRegName = value;
    }
    /// <summary>
    /// The Installed* and Version* setters notify through SetField under property names taken from
    /// resource strings.
    /// </summary>
    public bool InstalledMsfs
    {
        get => _installedMsfs;
        set => SetField( ref _installedMsfs, value, ResourceStrings.GetString(-489551727) );
    }
    public bool InstalledMsfs2024
    {
        get => _installedMsfs2024;
        set => SetField( ref _installedMsfs2024, value, ResourceStrings.GetString(-489551731) );
    }
    public bool InstalledV4
    {
        get => _installedV4;
        set => SetField( ref _installedV4, value, ResourceStrings.GetString(-489551003) );
    }
    public bool InstalledV5
    {
        get => _installedV5;
        set => SetField( ref _installedV5, value, ResourceStrings.GetString(-489551021) );
    }
    public Version VersionMsfs2024
    {
        get => _versionMsfs2024;
        set => SetField( ref _versionMsfs2024, value, ResourceStrings.GetString(-489551039) );
    }
    public Version VersionMsfs
    {
        get => _versionMsfs;
        set => SetField( ref _versionMsfs, value, ResourceStrings.GetString(-489551045) );
    }
    public Version Versionv4
    {
        get => _versionv4;
        set => SetField( ref _versionv4, value, ResourceStrings.GetString(-489551063) );
    }
    public Version Versionv5
    {
        get => _versionv5;
        set => SetField( ref _versionv5, value, ResourceStrings.GetString(-489551079) );
    }
    public bool ValidLicence 
    {
        get => _validLicence;
        set => _validLicence = value;
    }
    public string Blurb
    {
        get => _blurb;
        set => _blurb = value;
    }
    public string HeaderImage1
    {
        get => _headerImage1;
        set => _headerImage1 = value;
    }
    public string HeaderImage2
    {
        get => _headerImage2;
        set => _headerImage2 = value;
    }
    public string Url
    {
        get => _url;
        set => _url = value;
    }
    public string ReadmeLink
    {
        get => _readmeLink;
        set => _readmeLink = value;
    }
    public List<string> Folders
    {
        get => _folders;
        set => _folders = value;
    }
    public List<string> AdditionalFolders
    {
        get => _additionalfolders;
        set => _additionalfolders = value;
    }
    public List<string> BaseFolders
    {
        get => _basefolders;
        set => _basefolders = value;
    }
    /// <summary>
    /// When true, GetAircraftGroup returns the full variant group instead of only this aircraft.
    /// </summary>
    public bool IsModular
    {
        get => _isModular;
        set => _isModular = value;
    }
    public string PackageFolder
    {
        get => _packageFolder;
        set => _packageFolder = value;
    }
    public bool IsAvailable
    {
        get => _isAvailable;
        set => _isAvailable = value;
    }
    public SimulatorKind SimType
    {
        get => _simType;
        set => _simType = value;
    }
    public bool BetaAccess
    {
        get => _betaAccess;
        set => _betaAccess = value;
    }
    public AircraftFamily Family
    {
        get => _family;
        set => _family = value;
    }
    /// <summary>
    /// Plain property; only UpdateText and StatusIcon notify the UI when a state is applied.
    /// </summary>
    public InstallState State
    {
        get => _state;
        set => _state = value;
    }
    public bool BulkUninstall
    {
        get => _bulkUninstall;
        set => _bulkUninstall = value;
    }
    public bool BulkIsInstalled
    {
        get => _bulkIsInstalled;
        set => _bulkIsInstalled = value;
    }
    /// <summary>
    /// Returns early when the same value is assigned, so reapplying a state does not raise a second
    /// notification.
    /// </summary>
    public ImageSource StatusIcon
    {
        get => _statusIcon;
        set
        {
            if (_statusIcon == value)
                return;
            _statusIcon = value;
            RaisePropertyChanged(ResourceStrings.GetString(-489551095));
        }
    }
    /// <summary>
    /// Raises only when the text changes, using ordinal string inequality.
    /// </summary>
    public string UpdateText
    {
        get => _updateText;
        set
        {
            if (!(_updateText != value))
                return;
            _updateText = value;
            RaisePropertyChanged(ResourceStrings.GetString(-489431684));
        }
    }

    public List<EngineType> EngineVariants
    {
        get => _engineVariants;
        set => _engineVariants = value;
    }

    /// <summary>
    /// Raised only when a caller invokes it; nothing in this class calls RaiseRefreshed.
    /// </summary>
    public void RaiseRefreshed() => _refreshed?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Reads the version text from a per-simulator subkey under RegistryName, using
    /// RegistrySubKeyName as the value name; when RegistrySubKeyName is null the text stays empty
    /// and the method returns null.
    /// </summary>
    public Version ReadRegistryVersion(SimulatorKind simType)
    {
        string installedPath = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489487320) + RegistryName + ResourceStrings.GetString(-489468266);
        string regVersion = string.Empty;
        if (RegistrySubKeyName != null)
        {
            switch (simType)
            {
                case SimulatorKind.MSFS:

                    regVersion = RegistryHelper.ReadRegistryString(installedPath + ResourceStrings.GetString(-489487255), RegistrySubKeyName);
                    break;
                case SimulatorKind.MSFS2024:

                    regVersion = RegistryHelper.ReadRegistryString(installedPath + ResourceStrings.GetString(-489487310), RegistrySubKeyName);
                    break;
                case SimulatorKind.v4:
                    regVersion = RegistryHelper.ReadRegistryString(installedPath + ResourceStrings.GetString(-489550951), RegistrySubKeyName);
                    break;
                case SimulatorKind.v5:
                    regVersion = RegistryHelper.ReadRegistryString(installedPath + ResourceStrings.GetString(-489550963), RegistrySubKeyName);
                    break;
                // Any other simulator kind sets null, which TryParse rejects, so the result is
                // null.
                default:
                    regVersion = null;
                    break;
            }
        }

        // TryParse needs at least two components: "1.2.3" parses, while "1", empty text or null
        // give null.
        if (Version.TryParse( regVersion ,  out Version v ))
        {
            return v;
        }
        else
        {
          return null;  
        } 
       
    }

    /// <summary>
    /// Thin instance wrapper that passes this product to the static check.
    /// </summary>
    private bool IsLicensed(SimInstallLocator serialNumber)=>
        IsLicensedV2( this, serialNumber );

    // Reads the state of the stored key only. Not through RunAuthentication: that one ends the
    // program on an exception, and this runs on every product load. A failure leaves it unlicensed.
    private static bool IsLicensedV2(Product product, SimInstallLocator serialNumber)
    {
        try
        {
            bool isVolume = false;
            string error = string.Empty;
            // Both ValidateLicense and IsValid must succeed; the volume flag and error text it
            // fills in are discarded.
            LicenseManager licenseManager = new LicenseManager(product.Name);
            return licenseManager.ValidateLicense(serialNumber.GetExePath(), string.Empty, TelemetryReporter.GetMachineGuid(), ref isVolume, ref error) && licenseManager.IsValid();
        }
        catch (Exception ex)
        {
            Logger.Log(ex.ToString());
            return false;
        }
    }
        
    /// <summary>
    /// Classifies by exact, case-sensitive match against fixed name lists: twelve names give
    /// Basepack, three give Utility, and anything else, including null, gives Addon; Hidden is
    /// never returned here.
    /// </summary>
    private static ProductType GetProductType(string typeName)
    {
        if (typeName == ResourceStrings.GetString(-489483388) ||
            typeName == ResourceStrings.GetString(-489448243) ||
            typeName == ResourceStrings.GetString(-489448548) ||
            typeName == ResourceStrings.GetString(-489551113) ||
            typeName == ResourceStrings.GetString(-489551130) ||
            typeName == ResourceStrings.GetString(-489551127) ||
            typeName == ResourceStrings.GetString(-489551144) ||
            typeName == ResourceStrings.GetString(-489551157) ||
            typeName == ResourceStrings.GetString(-489449130) ||
            typeName == ResourceStrings.GetString(-489551187) ||
            typeName == ResourceStrings.GetString(-489449232) ||
            typeName == ResourceStrings.GetString(-489448133))
        {
            return ProductType.Basepack;
        }

        if (typeName == ResourceStrings.GetString(-489551360) ||
            typeName == ResourceStrings.GetString(-489551174) ||
            typeName == ResourceStrings.GetString(-489551205))
        {
            return ProductType.Utility;
        }

        return ProductType.Addon;
    }

    /// <summary>
    /// Utilities take the order details of the first of the A320, Concorde and A321SL products that
    /// has them; otherwise, or if none has them, a new locator searches by RegistryName, SimType
    /// and ProdType.
    /// </summary>
    private SimInstallLocator GetOrderDetails()
    {
        if( ProdType == ProductType.Utility )
        {
            Product aof = AppContext.Current2.FindProductByAircraft(AircraftType.A320);

            // Each lookup reads OrderDetails directly, so it finds details only if that product's
            // Reload has already run.
            if( aof.OrderDetails != null )
            {
                return aof.OrderDetails;
            }
            
            aof = AppContext.Current2.FindProductByAircraft(AircraftType.Concorde);

            if( aof.OrderDetails != null )
            {
                return aof.OrderDetails;
            }

           aof = AppContext.Current2.FindProductByAircraft(AircraftType.A321SL);

            if( aof.OrderDetails != null )
            {
                return aof.OrderDetails;
            }
        }

        SimInstallLocator orderDetails = new SimInstallLocator();
        orderDetails.LocateInstall( RegistryName , SimType, ProdType );
        return orderDetails;
    }

    /// <summary>
    /// Does nothing when ReadmeLink is null or empty; if the file is missing, a toast naming UiName
    /// is shown instead of opening anything.
    /// </summary>
    public void OpenReadme()
    {
        if(!string.IsNullOrEmpty(ReadmeLink))
        {
            // For MSFS and MSFS2024 the readme lies in a LiveryName subfolder of the selected
            // sim's livery folder; for other sims it sits directly under that folder.
            if( SimType == SimulatorKind.MSFS || SimType == SimulatorKind.MSFS2024)
            {
                if(File.Exists( FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetLiveryFolder()}{ResourceStrings.GetString(-489551217)}{LiveryName}{ResourceStrings.GetString(-489480422)}{ReadmeLink}") ) )
                {
                    SimulatorHelpers.OpenPath( FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetLiveryFolder()}{ResourceStrings.GetString(-489551217)}{LiveryName}{ResourceStrings.GetString(-489480422)}{ReadmeLink}") );
                }
                else
                {
                    ToastNotifier.ShowToast( ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489550471) + UiName + ResourceStrings.GetString(-489550522) , false );
                }
            }
            else
            {
                if(File.Exists( FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetLiveryFolder()}{ResourceStrings.GetString(-489551217)}{ReadmeLink}") ) )
                {
                    SimulatorHelpers.OpenPath( FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetLiveryFolder()}{ResourceStrings.GetString(-489551217)}{ReadmeLink}") );
                }
                else
                {
                    ToastNotifier.ShowToast( ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489550471) + UiName + ResourceStrings.GetString(-489550522) , false );
                }
            }
        }
    }

    /// <summary>
    /// Builds a new list on each call; aircraft without a case, such as Spots or Libs, get an empty
    /// list.
    /// </summary>
    private List<EngineType> GetValidEngines(AircraftType aircraftType)
    {
       
        List<EngineType> engineVariants = new List<EngineType>();
        switch (aircraftType)
        {
            case AircraftType.A319:
            case AircraftType.A320:
            case AircraftType.A321:
            case AircraftType.A320SL:
            case AircraftType.A321SL:
                engineVariants.Add(EngineType.CFM);
                engineVariants.Add(EngineType.IAE);
                break;
            case AircraftType.A321Neo:
            case AircraftType.A320Neo:
            case AircraftType.A319Neo:
                engineVariants.Add(EngineType.LEAP);
                engineVariants.Add(EngineType.PW);
                break;
            case AircraftType.A332:
            case AircraftType.A332F:
            case AircraftType.A333:
                engineVariants.Add(EngineType.PW4000);
                engineVariants.Add(EngineType.RR700);
                engineVariants.Add(EngineType.CF6);
                break;
            case AircraftType.A332Neo:
            case AircraftType.A333Neo:
                engineVariants.Add(EngineType.RR7000);
                break;
            case AircraftType.Concorde:
                engineVariants.Add(EngineType.RR);
                break;
        }

        return engineVariants;
    }

    /// <summary>
    /// Non-modular products return only their own aircraft; a modular A320SL, for example, returns
    /// A320, A320SL and A320Neo. The own aircraft is always in the result, and the list is new on
    /// each call.
    /// </summary>
    public List<AircraftType> GetAircraftGroup()
    {
        if (!IsModular)
        {
           return new List<AircraftType>() { Aircraft };
        }

        List<AircraftType> variants = new List<AircraftType>();

        switch (Aircraft)
        {
            case AircraftType.A320:
            case AircraftType.A320SL:
            case AircraftType.A320Neo:
                variants = new List<AircraftType>() { AircraftType.A320, AircraftType.A320SL, AircraftType.A320Neo };
                break;
            case AircraftType.A321:
            case AircraftType.A321SL:
            case AircraftType.A321Neo:
                variants = new List<AircraftType>() { AircraftType.A321, AircraftType.A321SL, AircraftType.A321Neo };
                break;
            case AircraftType.A319:
            case AircraftType.A319Neo:
                variants = new List<AircraftType>() { AircraftType.A319, AircraftType.A319Neo };
                break;
            default:
                variants = new List<AircraftType>() { Aircraft };
                break;
        }

        return variants;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so Folders, AdditionalFolders, BaseFolders and
    /// OrderDetails are shared with the original, while EngineVariants gets a fresh list for the
    /// new aircraft.
    /// </summary>
    public Product CloneFor(AircraftType aircraft, string uiname )
    {
        Product copy = (Product)this.MemberwiseClone();
        // Clearing the handler keeps the original's PropertyChanged subscribers from receiving the
        // copy's notifications; _refreshed is not cleared, so Refreshed subscribers are carried
        // over.
        copy._propertyChanged = null;
        copy.Aircraft = aircraft;
        copy.UiName = uiname;
        copy.EngineVariants = GetValidEngines(aircraft);
        return copy;
    }

    /// <summary>
    /// Starts at 1, so default(ProductType) is 0 and matches no member.
    /// </summary>
    public enum ProductType
    {
        Basepack = 1,
        Addon = 2,
        Utility = 3,
        Hidden = 4
    }

    public enum AircraftFamily
    {
        Airbus,
        Boeing,
        Concorde
    }

    /// <summary>
    /// None is last, so its value is not the default; see the explicit initialiser on _actionType.
    /// </summary>
    public enum ActionKind
    {
        Update,
        Install,
        Rollback,
        Uninstall,
        Repair,
        None
    }
}
