/*
 * Wraps one package job for a simulator, with its action resolved by InstallerBase, and runs it
 * through AddonInstaller. Each constructor stores the session or package as the product context
 * and fills the InstallerBase settings. It then derives the product name and the resolved action
 * from that context's build number, so the context must be set first. Start on the base class
 * calls Execute, which runs the operation on a pool thread and blocks until it ends, turning any
 * failure into a toast and log entries.
 */
using System;
using System.Threading.Tasks;

public sealed class ComponentInstaller : InstallerBase
{
    private AircraftPackage _source;
    private AircraftInstaller2 _session;
    private PackageBase _productContext;
    private int _retryCount;

    public ComponentInstaller(AircraftInstaller2 session, Simulators simulators, PackageInfo packageInfo, Product.ActionKind action, ViewModelBase observer = null, bool enabled = true) : base()
    {
        SetProductContext(session);
        SetComponent(simulators);
        SetOptions(packageInfo);
        // Marks a session-based installer as a livery source; the package constructor uses
        // SourceKind.Package instead.
        SetSourceKind(SourceKind.Livery);
        Observer = observer;
        SetProductName(GetProductContext().GetBuildNumber());
        SetEnabled(enabled);
        SetAction(ResolveAction(action, GetProductContext().GetBuildNumber()));
    }

    public ComponentInstaller(AircraftInstaller2 session, Simulators simulators, PackageInfo packageInfo, Product.ActionKind action, bool enabled = true)
    {
        SetProductContext(session);
        SetComponent(simulators);
        SetOptions(packageInfo);
        SetSourceKind(SourceKind.Livery);
        Observer = null;
        SetProductName(GetProductContext().GetBuildNumber());
        SetEnabled(enabled);
        SetAction(ResolveAction(action, GetProductContext().GetBuildNumber()));
    }

    /// <summary>
    /// Leaves the enabled flag at its field default of true, since this overload takes no enabled
    /// argument.
    /// </summary>
    public ComponentInstaller(AircraftPackage package, Simulators simulators, PackageInfo packageInfo, Product.ActionKind action, ViewModelBase observer = null)
    {
        SetProductContext(package);
        SetComponent(simulators);
        SetOptions(packageInfo);
        SetSourceKind(SourceKind.Package);
        Observer = observer;
        SetProductName(GetProductContext().GetBuildNumber());
        SetAction(ResolveAction(action, GetProductContext().GetBuildNumber()));
    }

    /// <summary>
    /// No constructor here sets Source or Session; the session or package passed in goes to the
    /// product context instead.
    /// </summary>
    public AircraftPackage Source
    {
        get
        {
            return _source;
        }
        set
        {
            _source = value;
        }
    }

    public AircraftInstaller2 Session
    {
        get
        {
            return _session;
        }
        set
        {
            _session = value;
        }
    }

    public PackageBase GetProductContext()
    {
        return _productContext;
    }

    public void SetProductContext(PackageBase value)
    {
        _productContext = value;
    }

    public int GetRetryCount()
    {
        return _retryCount;
    }

    public void SetRetryCount(int value)
    {
        _retryCount = value;
    }

    protected override void Execute()
    {
        // Wait blocks the caller until the operation finishes. Exceptions from RunOperationAsync
        // are caught inside the task, so they are reported here rather than surfacing from Wait.
        Task.Run(async () =>
        {
            try
            {
                await AddonInstaller.RunOperationAsync(this, GetComponent(), GetOptions(), GetAction(), Observer);
            }
            catch (Exception ex)
            {
                ToastNotifier.ShowToast(ResourceStrings.GetString(-489521324), ResourceStrings.GetString(-489522305) + GetProductContext().GetBuildNumber() + ResourceStrings.GetString(-489452553) + GetComponent().SimName, true);
                Logger.Log($"{ResourceStrings.GetString(-489522305)}{GetProductContext().GetBuildNumber()}{ResourceStrings.GetString(-489452553)}{GetComponent().SimName}{ResourceStrings.GetString(-489478327)}{ex.Message}");
                // The full exception text is logged with the IsSteamInstall flag, separately from the
                // short message above.
                Logger.Log($"{ResourceStrings.GetString(-489426868)}{ex}", AppContext.Current2.IsSteamInstall(), false);
            }
        }).Wait();
    }
}
