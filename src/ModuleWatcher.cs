/*
 * Wraps one process module with an index, a type label and an observable state string, and exposes
 * the module's name and base address. The constructor starts a timer that calls OnPollTick at once
 * and then every second.
 */
using System;
using System.Diagnostics;

internal sealed class ModuleWatcher : ObservableBase
{
	public ModuleWatcher(ProcessModule module, int index)
	{
		Module = module;
		Index = index;
		State = new ObservableValue<string>(ResourceStrings.GetString(-489486896), this);
		this.PollTimer = new System.Threading.Timer(OnPollTick, null, 0, (int)TimeSpan.FromSeconds(1.0).TotalMilliseconds);
	}
	private int _index;
	private string _moduleType = ResourceStrings.GetString(-489486866);
	private ObservableValue<string> _state;
	private ProcessModule _module;
	private void OnPollTick(object state)
	{
	}
	protected System.Threading.Timer PollTimer;
	public int Index
	{
		get
		{
			return this._index;
		}
		set
		{
			this._index = value;
		}
	}
	public string ModuleName
	{
		get
		{
			// Falls back to an empty string when either the module or its name is null, so this
			// getter never returns null.
			string r = (Module == null) ? null : Module.ModuleName;
			if (r == null)
			{
				r = string.Empty;
			}
			return r;
		}
	}
	public ulong ImageBase
	{
		get
		{
			// Goes through Int64, so the address bits are kept and read as unsigned.
			return (ulong)Module.BaseAddress.ToInt64();
		}
	}
	public string ModuleType
	{
		get
		{
			return this._moduleType;
		}
		set
		{
			this._moduleType = value;
		}
	}
	public ObservableValue<string> State
	{
		get
		{
			return this._state;
		}
		set
		{
			this._state = value;
		}
	}
	public ProcessModule Module
	{
		get
		{
			return this._module;
		}
		set
		{
			this._module = value;
		}
	}
}
