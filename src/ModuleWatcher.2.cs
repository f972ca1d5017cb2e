/*
 * Wraps one loaded process module together with an index, a type label and a change-notifying
 * state string, and derives from ObservableBase. The constructor sets the label and initial state
 * from StringTable strings and starts a one-second polling timer on OnPollTimer.
 */
using System;
using System.Diagnostics;
using System.Threading;

internal sealed class ModuleWatcher : ObservableBase
{
    private int index;

    private string moduleType;

    private NotifyingValue<string> state;

    private ProcessModule module;

    protected Timer pollTimer;

    public ModuleWatcher(ProcessModule module, int index)
    {
        moduleType = StringTable.GetString(-489486866);
        Module = module;
        Index = index;
        State = new NotifyingValue<string>(StringTable.GetString(-489486896), this);
        // Fires at once (due time 0) and then every 1000 ms. The field keeps the timer referenced
        // so the garbage collector does not collect it.
        pollTimer = new Timer(OnPollTimer, null, 0, (int)TimeSpan.FromSeconds(1.0).TotalMilliseconds);
    }

    private void OnPollTimer(object state)
    {
    }

    public int Index
    {
        get
        {
            return index;
        }
        set
        {
            index = value;
        }
    }

    /// <summary>
    /// Returns an empty string instead of null when no module is set.
    /// </summary>
    public string ModuleName
    {
        get
        {
            ProcessModule current = Module;
            string moduleName = current != null ? current.ModuleName : null;
            return moduleName ?? string.Empty;
        }
    }

    /// <summary>
    /// Unlike ModuleName, this reads Module without a null check, so a module must be set. The
    /// address is widened through Int64 to ulong.
    /// </summary>
    public ulong ImageBase => (ulong)Module.BaseAddress.ToInt64();

    public string ModuleType
    {
        get
        {
            return moduleType;
        }
        set
        {
            moduleType = value;
        }
    }

    public NotifyingValue<string> State
    {
        get
        {
            return state;
        }
        set
        {
            state = value;
        }
    }

    public ProcessModule Module
    {
        get
        {
            return module;
        }
        set
        {
            module = value;
        }
    }
}
