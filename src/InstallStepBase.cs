/// <summary>
/// Base class for an installation step that carries its context and the action to perform.
/// </summary>
public abstract partial class InstallStepBase
{
    // --------------------------------------------------------
    // Declaration of variables
    // --------------------------------------------------------
    private Simulator _simulator;
    /// <summary>
    /// None of the setters validate, so reference fields stay null until assigned and their getters
    /// can return null.
    /// </summary>
    private UpdateInfo2 _updateInfo;
    private AddonPackage.ActionKind _action;
    private StepContext _stepContext;
    private ProgressBarBase _settings;
    private string _label;
    /// <summary>
    /// A new step starts enabled until SetEnabled(false) is called.
    /// </summary>
    private bool _enabled = true;

    /// <summary>
    /// Gets the simulator.
    /// </summary>
    /// <returns>The simulator.</returns>
    public Simulator GetState()
    {
        return this._simulator;
    }

    /// <summary>
    /// Sets the simulator.
    /// </summary>
    /// <param name="value">The simulator.</param>
    public void SetState(Simulator value)
    {
        this._simulator = value;
    }

    /// <summary>
    /// Gets the update information.
    /// </summary>
    /// <returns>The update information.</returns>
    public UpdateInfo2 GetContext()
    {
        return this._updateInfo;
    }

    /// <summary>
    /// Sets the update information.
    /// </summary>
    /// <param name="value">The update information.</param>
    public void SetContext(UpdateInfo2 value)
    {
        this._updateInfo = value;
    }

    /// <summary>
    /// Gets the action.
    /// </summary>
    /// <returns>The action.</returns>
    public AddonPackage.ActionKind GetAction()
    {
        return this._action;
    }

    /// <summary>
    /// Sets the action.
    /// </summary>
    /// <param name="value">The action.</param>
    public void SetAction(AddonPackage.ActionKind value)
    {
        this._action = value;
    }

    /// <summary>
    /// Gets the step context.
    /// </summary>
    /// <returns>The step context.</returns>
    public StepContext GetStepContext()
    {
        return this._stepContext;
    }

    /// <summary>
    /// Sets the step context.
    /// </summary>
    /// <param name="value">The step context.</param>
    public void SetStepContext(StepContext value)
    {
        this._stepContext = value;
    }

    /// <summary>
    /// Gets or sets the progress bar.
    /// </summary>
    public ProgressBarBase Settings
    {
        get => this._settings;
        set => this._settings = value;
    }

    /// <summary>
    /// Gets the label.
    /// </summary>
    /// <returns>The label.</returns>
    public string GetLabel()
    {
        return this._label;
    }

    /// <summary>
    /// Sets the label.
    /// </summary>
    /// <param name="value">The label.</param>
    public void SetLabel(string value)
    {
        this._label = value;
    }

    /// <summary>
    /// Gets whether the step is enabled.
    /// </summary>
    /// <returns>True if the step is enabled.</returns>
    public bool GetEnabled()
    {
        return this._enabled;
    }

    /// <summary>
    /// Sets whether the step is enabled.
    /// </summary>
    /// <param name="value">True to enable the step.</param>
    public void SetEnabled(bool value)
    {
        this._enabled = value;
    }

    /// <summary>
    /// Resolves the action to perform.
    /// </summary>
    /// <param name="action">The requested action.</param>
    /// <param name="empty">Text appended to the log entry when no action is requested.</param>
    /// <returns>The resolved action.</returns>
    public AddonPackage.ActionKind ResolveAction(AddonPackage.ActionKind action, string empty)
    {
        // Known kinds pass through unchanged. The switch only adds logging for None, and turns any
        // other value, such as an integer cast outside the enum, into None without logging.
        switch (action)
        {
            case AddonPackage.ActionKind.Install:
                return AddonPackage.ActionKind.Install;
            case AddonPackage.ActionKind.Update:
                return AddonPackage.ActionKind.Update;
            case AddonPackage.ActionKind.Rollback:
                return AddonPackage.ActionKind.Rollback;
            case AddonPackage.ActionKind.Repair:
                return AddonPackage.ActionKind.Repair;
            case AddonPackage.ActionKind.Uninstall:
                return AddonPackage.ActionKind.Uninstall;
            case AddonPackage.ActionKind.None:
                // The caller's text is appended to the looked-up message as it is; a null value
                // just leaves the message alone.
                FileLogger.Log(StringTable.GetString(-489521169) + empty);
                return AddonPackage.ActionKind.None;
            default:
                return AddonPackage.ActionKind.None;
        }
    }

    /// <summary>
    /// Performs the work of the step.
    /// </summary>
    protected abstract void ExecuteCore();

    /// <summary>
    /// Executes the step.
    /// </summary>
    public void Execute()
    {
        // The enabled flag is not read here, so any skipping of disabled steps has to happen
        // before this call.
        this.ExecuteCore();
    }
}
