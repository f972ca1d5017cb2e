public abstract partial class InstallerBase
{
    public enum SourceKind
    {
        Package,
        Livery
    }

    /// <summary>
    /// Configuration shared by every installer; derived constructors fill these through the setters
    /// before Start is called.
    /// </summary>
    private Simulators _component;
    private PackageInfo _options;
    private Product.ActionKind _action;
    private SourceKind _sourceKind;
    private ViewModelBase _observer;
    private string _productName;

    /// <summary>
    /// Each derived installer supplies the actual work here, and it is only invoked through Start.
    /// </summary>
    protected abstract void Execute();

    /// <summary>
    /// Defaults to true, so a derived constructor that never calls SetEnabled yields an enabled
    /// installer.
    /// </summary>
    private bool _enabled = true;

    protected InstallerBase() { }

    public Simulators GetComponent()
    {
        return _component;
    }

    public void SetComponent(Simulators value)
    {
        _component = value;
    }

    public PackageInfo GetOptions()
    {
        return _options;
    }

    public void SetOptions(PackageInfo value)
    {
        _options = value;
    }

    public Product.ActionKind GetAction()
    {
        return _action;
    }

    public void SetAction(Product.ActionKind value)
    {
        _action = value;
    }

    public SourceKind GetSourceKind()
    {
        return _sourceKind;
    }

    public void SetSourceKind(SourceKind value)
    {
        _sourceKind = value;
    }

    public ViewModelBase Observer
    {
        get
        {
            return _observer;
        }
        set
        {
            _observer = value;
        }
    }

    public string GetProductName()
    {
        return _productName;
    }

    public void SetProductName(string value)
    {
        _productName = value;
    }

    public bool IsEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool value)
    {
        _enabled = value;
    }

    /// <summary>
    /// Maps each known action to itself. None is logged with the given path text, and any undefined
    /// enum value falls to default and also becomes None, without logging. The second argument is
    /// used only in that log message.
    /// </summary>
    public Product.ActionKind ResolveAction(Product.ActionKind action, string jobsFilePath)
    {
        switch (action)
        {
            case Product.ActionKind.Install:
                return Product.ActionKind.Install;
            case Product.ActionKind.Update:
                return Product.ActionKind.Update;
            case Product.ActionKind.Rollback:
                return Product.ActionKind.Rollback;
            case Product.ActionKind.Repair:
                return Product.ActionKind.Repair;
            case Product.ActionKind.Uninstall:
                return Product.ActionKind.Uninstall;
            case Product.ActionKind.None:
                Logger.Log("FLOW: JobType is None for file: " + jobsFilePath);
                return Product.ActionKind.None;
            default:
                return Product.ActionKind.None;
        }
    }

    /// <summary>
    /// Runs Execute synchronously on the caller's thread; whether it returns before the work ends
    /// depends on the derived class.
    /// </summary>
    public void Start()
    {
        Execute();
    }
}
