/*
 * An install step that holds an installer, a simulator and update info, and when executed passes
 * them to PackageInstaller.ApplyAsync. The three constructors differ in the type of the first
 * argument, the step context (Addon or AirlinePack) and whether a progress bar is taken. Only the
 * addon constructors call SetEnabled. ExecuteCore blocks until the async work ends, and failures
 * are reported by toast and log instead of being thrown.
 */
using System.Threading.Tasks;

public sealed class SyncJob : InstallStepBase
{
    private AirlinePackInstaller host;
    private AddonInstaller profile;
    private UpdateInfo context;
    private int attempts;

    public SyncJob(AddonInstaller sim, Simulator eventArgs, UpdateInfo2 providerName, AddonPackage.ActionKind simControlError, ProgressBarBase levelChange = null, bool showPrompt = true)
    {
        SetContext(sim);
        SetState(eventArgs);
        SetContext(providerName);
        SetStepContext(StepContext.Addon);
        Settings = levelChange;
        // The label and action come from the channel of Context(), so they must follow the context
        // setup above.
        SetLabel(Context().GetChannel());
        SetEnabled(showPrompt);
        SetAction(ResolveAction(simControlError, Context().GetChannel()));
    }

    public SyncJob(AddonInstaller sim, Simulator eventArgs, UpdateInfo2 providerName, AddonPackage.ActionKind simControlError, bool showPrompt = true)
    {
        SetContext(sim);
        SetState(eventArgs);
        SetContext(providerName);
        SetStepContext(StepContext.Addon);
        Settings = null;
        SetLabel(Context().GetChannel());
        SetEnabled(showPrompt);
        SetAction(ResolveAction(simControlError, Context().GetChannel()));
    }

    public SyncJob(AirlinePackInstaller gameDefinition, Simulator eventArgs, UpdateInfo2 providerName, AddonPackage.ActionKind simControlError, ProgressBarBase levelChange = null)
    {
        SetContext(gameDefinition);
        SetState(eventArgs);
        SetContext(providerName);
        SetStepContext(StepContext.AirlinePack);
        Settings = levelChange;
        SetLabel(Context().GetChannel());
        SetAction(ResolveAction(simControlError, Context().GetChannel()));
    }

    public AirlinePackInstaller Host
    {
        get
        {
            return host;
        }

        set
        {
            host = value;
        }
    }

    public AddonInstaller Profile
    {
        get
        {
            return profile;
        }

        set
        {
            profile = value;
        }
    }

    public UpdateInfo Context()
    {
        return context;
    }

    public void SetContext(UpdateInfo value)
    {
        context = value;
    }

    public int GetAttempts()
    {
        return attempts;
    }

    /// <summary>
    /// The attempts counter is only stored and read here. Nothing in this class changes it.
    /// </summary>
    public void SetAttempts(int value)
    {
        attempts = value;
    }

    protected override void ExecuteCore()
    {
        // Task.Run runs the async body on a thread-pool thread, so its awaits do not need the
        // caller's synchronization context, which Wait keeps blocked. Exceptions from ApplyAsync
        // are handled inside RunAsync.
        System.Threading.Tasks.Task.Run(RunAsync).Wait();
    }

    private async Task RunAsync()
    {
        try
        {
            await PackageInstaller.ApplyAsync(this, GetState(), GetContext(), GetAction(), Settings);
        }
        catch (System.Exception exception)
        {
            // A failure is reported three ways: a toast naming the channel and simulator, a log
            // line with the exception message, and the full exception text through LogMessage.
            ToastNotifier.ShowToast(StringTable.GetString(-489521324), StringTable.GetString(-489522305) + Context().GetChannel() + StringTable.GetString(-489452553) + GetState().SimName, true);
            FileLogger.Log(StringTable.GetString(-489522305) + Context().GetChannel() + StringTable.GetString(-489452553) + GetState().SimName + StringTable.GetString(-489478327) + exception.Message);
            FileLogger.LogMessage(StringTable.GetString(-489426868) + exception, AppContext.AppContext.fnv(), false);
        }
    }
}
