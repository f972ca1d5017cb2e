/*
 * Holds install state for an airline pack tied to one of three aircraft types, mostly as get/set
 * pairs over private fields, and extends UpdateInfo with two overrides. IsDisabled refreshes the
 * pack for the active simulator: it derives the file name and checksum, reads the installed
 * version and flag from the registry under a key built from both, then sets release info and a
 * staging download path before EvaluateStatus runs. IsBeta queues an uninstall job for the active
 * simulator.
 */
using System;
using AddonManager;

public sealed class AirlinePackInstaller : UpdateInfo
{
	/// <summary>
	/// Each Get/Set pair below reads or writes one private field with no checks, so any value, null
	/// strings included, is stored as given.
	/// </summary>
	public AircraftType GetAircraftType()
	{
		return this.aircraftType;
	}

	public void SetAircraftType(AircraftType value)
	{
		this.aircraftType = value;
	}

	public int GetPriority()
	{
		return this.priority;
	}

	public void SetPriority(int value)
	{
		this.priority = value;
	}

	public string GetInstallPath()
	{
		return this.installPath;
	}

	public void SetInstallPath(string value)
	{
		this.installPath = value;
	}

	public string GetPackageName()
	{
		return this.packageName;
	}

	public void SetPackageName(string value)
	{
		this.packageName = value;
	}

	public bool GetIsVerified()
	{
		return this.isVerified;
	}

	public void SetIsVerified(bool value)
	{
		this.isVerified = value;
	}

	public bool GetIsInstalled()
	{
		return this.isInstalled;
	}

	public void SetIsInstalled(bool value)
	{
		this.isInstalled = value;
	}

	public bool GetIsUpdateAvailable()
	{
		return this.isUpdateAvailable;
	}

	public void SetIsUpdateAvailable(bool value)
	{
		this.isUpdateAvailable = value;
	}

	public bool GetIsEnabled()
	{
		return this.isEnabled;
	}

	public void SetIsEnabled(bool value)
	{
		this.isEnabled = value;
	}

	public bool GetIsLocked()
	{
		return this.isLocked;
	}

	public void SetIsLocked(bool value)
	{
		this.isLocked = value;
	}

	public bool GetIsVisible()
	{
		return this.isVisible;
	}

	public void SetIsVisible(bool value)
	{
		this.isVisible = value;
	}

	public bool GetIsSelected()
	{
		return this.isSelected;
	}

	public void SetIsSelected(bool value)
	{
		this.isSelected = value;
	}

	public bool GetIsDefault()
	{
		return this.isDefault;
	}

	public void SetIsDefault(bool value)
	{
		this.isDefault = value;
	}

	public bool GetIsRequired()
	{
		return this.isRequired;
	}

	public void SetIsRequired(bool value)
	{
		this.isRequired = value;
	}

	public bool GetIsHidden()
	{
		return this.isHidden;
	}

	public void SetIsHidden(bool value)
	{
		this.isHidden = value;
	}

	public bool GetIsFeatured()
	{
		return this.isFeatured;
	}

	public void SetIsFeatured(bool value)
	{
		this.isFeatured = value;
	}

	public bool GetIsPending()
	{
		return this.isPending;
	}

	public void SetIsPending(bool value)
	{
		this.isPending = value;
	}

	public bool GetIsFailed()
	{
		return this.isFailed;
	}

	public void SetIsFailed(bool value)
	{
		this.isFailed = value;
	}

	public bool GetIsCompleted()
	{
		return this.isCompleted;
	}

	public void SetIsCompleted(bool value)
	{
		this.isCompleted = value;
	}

	public bool GetIsCancelled()
	{
		return this.isCancelled;
	}

	public void SetIsCancelled(bool value)
	{
		this.isCancelled = value;
	}

	public bool GetIsReady()
	{
		return this.isReady;
	}

	public void SetIsReady(bool value)
	{
		this.isReady = value;
	}

	public string GetDownloadUrl2()
	{
		return this.downloadUrl2;
	}

	public void SetDownloadUrl2(string value)
	{
		this.downloadUrl2 = value;
	}

	public string GetChangelog()
	{
		return this.changelog;
	}

	public void SetChangelog(string value)
	{
		this.changelog = value;
	}

	/// <summary>
	/// Returns GetInstalled() after the refresh; if any step throws, it returns whatever installed
	/// state was set before.
	/// </summary>
	public override bool
	IsDisabled()
	{
		// Only an AirlinePack under MSFS or MSFS2024 gets a looked-up suffix after the aircraft
		// type, e.g. Concorde under MSFS2024 becomes "Concorde" plus the second suffix; any other
		// pack type or simulator keeps the bare enum name.
		if (this.GetInstaller() == ProductManager.PackType.AirlinePack && AppContext.
		AppContext.GetActiveSimulator().ddg() == Simulator.SimType.MSFS)
		{
			this.SetFileName(this.GetAircraftType().ToString() + StringTable.GetString(-489429667));
		}
		else if (this.GetInstaller() == ProductManager.PackType.AirlinePack && AppContext.
		AppContext.GetActiveSimulator().ddg() == Simulator.SimType.MSFS2024)
		{
			this.SetFileName(this.GetAircraftType().ToString() + StringTable.GetString(-489429695));
		}
		else
		{
			this.SetFileName(this.GetAircraftType().ToString());
		}

		string simName = AppContext.AppContext.GetActiveSimulator().ddg().ToString();
		// The checksum joins AirlineIcao and the active sim type, giving each simulator its own
		// registry key; it must be set before the reads below, whose key path includes it.
		this.SetChecksum($"{this.AirlineIcao}{StringTable.GetString(-489473335)}{AppContext.AppContext.GetActiveSimulator().ddg()}");
		try
		{
			// Both reads share one key path: profile folder and app key, then file name and
			// checksum, each preceded by the same looked-up string; only the value names differ,
			// each suffixed with simName.
			string installedVersion = RegistryHelper.GetRegistryString($"{ProductManager.GetProfileFolder()}{ProductManager.GetAppKey()}{StringTable.GetString(-489480422)}{this.GetFileName()}{StringTable.GetString(-489480422)}{this.GetChecksum()}", StringTable.GetString(-489429711) + simName);
			bool isInstalled = RegistryHelper.GetRegistryBool($"{ProductManager.GetProfileFolder()}{ProductManager.GetAppKey()}{StringTable.GetString(-489480422)}{this.GetFileName()}{StringTable.GetString(-489480422)}{this.GetChecksum()}", StringTable.GetString(-489429728) + simName);
			Simulator.SimType simType = AppContext.AppContext.GetActiveSimulator().ddg();
			// A missing value falls back to a fixed default version; a malformed stored string
			// makes the Version constructor throw, so the catch runs and every later step is
			// skipped.
			this.InstalledVersion = ((installedVersion != null) ? new System.Version(installedVersion) : new System.Version(StringTable.GetString(-489462785)));
			this.SetInstalled(isInstalled);
			this.SetReleaseInfo(simType);
			this.SetDownloadUrl(FileUtilities.NormalizePath(AppContext.AppContext.GetStagingFolder() + StringTable.GetString(-489480422) + this.AirlineIcao + StringTable.GetString(-489446024)));
			// Runs last so it sees the version, installed flag, release info and download path
			// just set.
			this.EvaluateStatus();
		}
		catch (Exception ex)
		{
			// The failure is only logged with the channel and message.
			FileLogger.Log(StringTable.GetString(-489429743) + this.GetChannel() + StringTable.GetString(-489480228) + ex.Message);
		}
		return this.GetInstalled();
	}

	public override bool
	IsBeta()
	{
		// This UpdateInfo2 carries only a checksum naming channel, installer and simulator for the
		// job.
		UpdateInfo2 kfVar = new UpdateInfo2();
		kfVar.SetChecksum($"{StringTable.GetString(-489446066)}{this.GetChannel()}{StringTable.GetString(-489480228)}{this.GetInstaller()}{StringTable.GetString(-489452553)}{AppContext.AppContext.GetActiveSimulator().SimName}");
		SyncJob job = new SyncJob(this, AppContext.AppContext.GetActiveSimulator(), kfVar, AddonPackage.ActionKind.Uninstall, null);
		job.SetAction(AddonPackage.ActionKind.Uninstall);
		// The job is only queued, so true means it was enqueued, not that the uninstall finished.
		JobWorker.Enqueue(job);
		return true;
	}

	private AircraftType
	aircraftType;

	private int
	priority;

	private string
	installPath;

	private string
	packageName;

	private bool
	isVerified;

	private bool
	isInstalled;

	private bool
	isUpdateAvailable;

	private bool
	isEnabled;

	private bool
	isLocked;

	private bool
	isVisible;

	private bool
	isSelected;

	private bool
	isDefault;

	private bool
	isRequired;

	private bool
	isHidden;

	private bool
	isFeatured;

	private bool
	isPending;

	private bool
	isFailed;

	private bool
	isCompleted;

	private bool
	isCancelled;

	private bool
	isReady;

	private string
	downloadUrl2;

	private string
	changelog;

	/// <summary>
	/// IsDisabled turns these names into the start of the file name.
	/// </summary>
	public enum AircraftType
	{
		A32X,
		Concorde,
		A330,
	}
}
