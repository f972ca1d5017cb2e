/*
 * Holds the launcher's settings and simulator selection in one instance and keeps them in step
 * with three stores: Settings.ini under the application-data root, Utils.ini and Install_Path.ini
 * under the selected simulator's root folder, and values read and written through RegistryHelper
 * under a path built from GetProfileFolder. The constructor builds the four simulator objects and
 * reads the install root. Initialize then runs the startup sequence, and its later steps depend on
 * LoadSettings having chosen the selected simulator. The persisting setters write the store
 * together with the in-memory field, and several write only when the value changes. Path overrides
 * and the state-changed event are static, so every instance shares them. FetchProductList measures
 * server latency and turns the server's reply into a ServerRegion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;

namespace Launcher
{
	public sealed partial class AddonManager
	{
		public enum EngineType
		{
			IAE = 0,
			CFM = 1,
			RR = 2,
			LEAP = 3,
			PW = 4,
			CF6 = 5,
			RR700 = 6,
			RR7000 = 7,
			PW4000 = 8
		}

		public enum ReleaseChannel
		{
			Beta = 0,
			Experimental = 1,
			Public = 2
		}

		public enum ContentKind
		{
			Livery = 0,
			AirlinePack = 1,
			Spotlights = 2
		}

		public enum ServerRegion
		{
			Europe = 0,
			USA = 1,
			Asia = 2,
			EuropeTwo = 3,
			EuropeThree = 4,
			Australia = 5,
			Beta = 6,
			Offsets = 7,
			USAWest = 8,
			USAEast = 9,
			None = 10
		}

		public enum InstallSource
		{
			Steam = 0,
			Store = 1,
			Single = 2
		}

		public enum AircraftType
		{
			A319 = 0,
			A320 = 1,
			A321 = 2,
			A320SL = 3,
			A321SL = 4,
			A321Neo = 5,
			A320Neo = 6,
			A319Neo = 7,
			A332 = 8,
			A332F = 9,
			A333 = 10,
			A332Neo = 11,
			A333Neo = 12,
			Concorde = 13,
			Spots = 14,
			Libs = 15,
			PackageImages = 16
		}

		public enum LibraryKind
		{
			EVDERIA = 0,
			Default = 1
		}

		/// <summary>
		/// The state of the simulator add-on entries: the settings page reads the same values as
		/// disabled, enabled or mixed.
		/// </summary>
		public enum AvailabilityState
		{
			UpdateRequired = 0,
			UptoDate = 1,
			NotInstalled = 2,
			/// <summary>
			/// These aliases share values with the install states above, so a value is Disabled
			/// exactly when it is UpdateRequired. GetAvailabilityFromProducts returns the
			/// install-state names.
			/// </summary>
			Disabled = UpdateRequired,
			Enabled = UptoDate,
			Mixed = NotInstalled
		}

		public enum InstallState
		{
			UpdateRequired = 0,
			UptoDate = 1,
			RollbackAvailable = 2,
			NotInstalled = 3,
			Queued = 4,
			InProgress = 5,
			None = 6
		}

		/// <summary>
		/// Because this field is static, every instance shares it. The add and remove methods below
		/// update it without a lock, and RaiseStateChanged passes the raising instance as sender.
		/// </summary>
		private static EventHandler stateChanged;

		public Color AccentColor = Colors.White;

		/// <summary>
		/// SortAddons replaces this list rather than reordering it in place, so a reference taken
		/// before sorting keeps the old order. ApplyDisabledFlags walks whatever list is current.
		/// </summary>
		public List<SyncState> Addons = new List<SyncState>();

		/// <summary>
		/// LoadSettings fills this from the BlockMsgIDs key and SaveDisabledIds writes it back.
		/// ApplyDisabledFlags hides each addon whose GetCurrentIndex() appears in it.
		/// </summary>
		public List<int> DisabledIds = new List<int>();

		public string BuildTag = "false";

		public static bool CatalogReady = false;

		public static string AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;

		public static string CommonDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

		/// <summary>
		/// Resolved once, when the type is first used, and returned unchanged by GetLogFileName.
		/// </summary>
		private static readonly string logFileName = ResourceStrings.GetString(-489462467);

		public static string CommonStartMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

		private LibraryKind libraryKind;

		private string installRoot;

		private List<ReleaseChannel> allowedChannels;

		private ReleaseChannel channel;

		private ReleaseChannel selectedChannel;

		/// <summary>
		/// Holds either a folder path or the string "false", which LoadSettings and SetAddonFolder
		/// use to mean that no local folder is set.
		/// </summary>
		private string addonPath;

		/// <summary>
		/// Initialize sets this to a new GUID-named folder under the temp path.
		/// ClearDefaultAddonFolder deletes it when the custom path is switched off, and
		/// DeleteOtherVersions removes whole roots that lie inside it.
		/// </summary>
		private string defaultAddonPath;

		private bool customPathEnabled;

		private string crewFilePath;

		private string activeSettingsPath;

		private string pendingSettingsPath;

		private string cacheSizeText;

		/// <summary>
		/// Last size measured by RefreshCacheSize. It is 0 whenever the custom path is off or its
		/// folder is missing.
		/// </summary>
		private long cacheSizeBytes;

		private int refreshSeconds;

		/// <summary>
		/// Byte limit that TrimCache compares with cacheSizeBytes. LoadSettings sets it from the
		/// gigabyte value in ReceivingCastTime, or from 10 when that value is missing or
		/// unparseable.
		/// </summary>
		private long maxCacheBytes;

		private string cacheLimitText;

		private string serverRegionName;

		private string loadStatus;

		private bool autoUpdate;

		private bool hardwarePanel;

		private bool verboseLogging;

		private string steamFolder;

		private string storeFolder;

		private string singleFolder;

		/// <summary>
		/// SetSteamMode stores this in Settings.ini under the ConfirmShutdown key. It also gates
		/// some log lines in FetchProductList.
		/// </summary>
		private bool steamInstall;

		private Version appVersion = new Version("0.0.0");

		/// <summary>
		/// Stays None until FetchProductList maps a server reply to a region, and is set back to
		/// None when that fetch ends in offline mode.
		/// </summary>
		private ServerRegion serverRegion = ServerRegion.None;

		private string forumUsername;

		/// <summary>
		/// Holds the protected form of the password, as both SetForumPassword and LoadSettings
		/// store it.
		/// </summary>
		private string forumPassword;

		private bool forumRemember;

		private bool downloadCaching;

		private bool offlineMode;

		private bool productsLoaded;

		private bool showTips;

		private bool checkForUpdates;

		private AvailabilityState availabilityState;

		public List<ReportSettings> Licenses = new List<ReportSettings>();

		private PackageUpdater settings = new PackageUpdater();

		/// <summary>
		/// Static, and rebuilt by LoadSimulators in a fixed order. It may contain null entries,
		/// which RefreshAvailableSimulators filters out.
		/// </summary>
		private static List<Simulators> simulators = new List<Simulators>();

		/// <summary>
		/// Bindable list of the installed, non-null simulators only. EnsureSimulatorSelected
		/// chooses from it.
		/// </summary>
		public static ObservableCollection<Simulators> AvailableSimulators = new ObservableCollection<Simulators>();

		/// <summary>
		/// Set by LoadSettings from SimVersion and by SelectSimulator. The Install_Path.ini and
		/// Utils.ini methods return early while it or its root folder is null.
		/// </summary>
		private Simulators selectedSim = null;

		private string crewCode;

		private string installedPath;

		private bool firstRun;

		private string locale;

		private InstallSource primarySource;

		private InstallSource storeSource;

		/// <summary>
		/// Each of the four simulator fields stays null when its constructor throws in the
		/// AddonManager constructor.
		/// </summary>
		public Simulators V4Simulator;

		public Simulators V5Simulator;

		public Simulators MsfsSimulator;

		public Simulators Msfs2024Simulator;

		private static bool toastsDisabled = false;

		public List<AircraftInstaller2> ResourceItems = new List<AircraftInstaller2>();

		public List<AircraftPackage> FileItems = new List<AircraftPackage>();

		/// <summary>
		/// Null until assigned, so Products must be set before the product lookups and
		/// GetProductsForSim are called.
		/// </summary>
		private List<Product> products = null;

		/// <summary>
		/// SetRefreshingState persists this under the OfflineMode key of Settings.ini. That key is
		/// separate from the OfflineMode property, which FetchProductList sets.
		/// </summary>
		private bool refreshing = false;

		private string extraFilter = string.Empty;

		/// <summary>
		/// FetchProductList fills this from GetServerUrls, or sets an empty list when that call
		/// throws or returns null.
		/// </summary>
		private static List<string> serverList;

		private static string appDataOverride;

		private static string documentsOverride;

		private static string localAppDataOverride;

		private static string desktopOverride;

		/// <summary>
		/// GetProfileFolder uses this to build the prefix of every RegistryHelper path in this
		/// class.
		/// </summary>
		private static string activeProfileName;

		private static string tempPathOverride;

		/// <summary>
		/// Each simulator is built in its own try block. A constructor that throws leaves only its
		/// own field null, the other simulators are still created, and the failure is logged with
		/// its full exception text.
		/// </summary>
		public AddonManager()
		{
			try
			{
				V4Simulator = new Simulators(Simulators.SimulatorKind.v4);
			}
			catch (Exception ex)
			{
				Logger.Log(ResourceStrings.GetString(-489462815));
				Logger.Log(ex.ToString());
			}
			try
			{
				V5Simulator = new Simulators(Simulators.SimulatorKind.v5);
			}
			catch (Exception ex)
			{
				Logger.Log(ResourceStrings.GetString(-489462862));
				Logger.Log(ex.ToString());
			}
			try
			{
				MsfsSimulator = new Simulators(Simulators.SimulatorKind.MSFS);
			}
			catch (Exception ex)
			{
				Logger.Log(ResourceStrings.GetString(-489462905));
				Logger.Log(ex.ToString());
			}
			try
			{
				Msfs2024Simulator = new Simulators(Simulators.SimulatorKind.MSFS2024);
			}
			catch (Exception ex)
			{
				Logger.Log(ResourceStrings.GetString(-489463189));
				Logger.Log(ex.ToString());
			}
			try
			{
				// Reads a string value from the 64-bit view of HKEY_LOCAL_MACHINE. A missing
				// subkey or value falls through the null-conditional chain to the built-in
				// default. Any exception uses the same default and logs only the message.
				SetInstallRoot(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(ResourceStrings.GetString(-489463237))?.GetValue(ResourceStrings.GetString(-489463285))?.ToString() ?? ResourceStrings.GetString(-489463067));
			}
			catch (Exception ex)
			{
				SetInstallRoot(ResourceStrings.GetString(-489463067));
				Logger.Log(ResourceStrings.GetString(-489463076) + ex.Message);
			}
			try
			{
				// Stores the result of GetMachineGuid as the installed path. A built-in fallback
				// is used when that call returns null or throws.
				SetInstalledPath(TelemetryReporter.GetMachineGuid() ?? ResourceStrings.GetString(-489463123));
			}
			catch (Exception ex)
			{
				SetInstalledPath(ResourceStrings.GetString(-489463123));
				Logger.Log(ResourceStrings.GetString(-489463137) + ex?.ToString());
			}
			Logger.Log(ResourceStrings.GetString(-489462432) + CultureInfo.CurrentCulture.Name + ResourceStrings.GetString(-489462461) + CultureInfo.CurrentUICulture.Name);
		}

		/// <summary>
		/// Settable only through SetActiveProfileName; GetProfileFolder reads it.
		/// </summary>
		public static string ActiveProfileName
		{
			get
			{
				return activeProfileName;
			}
			private set
			{
				activeProfileName = value;
			}
		}

		/// <summary>
		/// Lock-free add. It reads the current delegate, builds a combined one, and swaps it in
		/// with CompareExchange only if the field still holds what was read. If another thread
		/// changed the field in the meantime, the loop retries with the new value, so no handler is
		/// lost.
		/// </summary>
		public static void AddStateChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = stateChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref stateChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Uses the same compare-and-swap loop as AddStateChangedHandler, but with Delegate.Remove.
		/// Removing a handler that was never added leaves the list as it was, and the loop ends
		/// after one pass.
		/// </summary>
		public static void RemoveStateChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = stateChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref stateChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// The path getters below share one pattern: a non-null override set through the static
		/// setters wins, otherwise the system folder is returned.
		/// </summary>
		public static string GetDocumentsPath()
		{
			return documentsOverride ?? Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
		}

		public static string GetLocalAppDataPath()
		{
			return localAppDataOverride ?? Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
		}

		public static string GetDesktopPath()
		{
			return desktopOverride ?? Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
		}

		public static string GetAppDataPath()
		{
			return appDataOverride ?? Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
		}

		public static string GetTempPath()
		{
			return tempPathOverride ?? Path.GetTempPath();
		}

		/// <summary>
		/// Every settings, cache and log path is built on this root, so SetAppDataOverride moves
		/// all of them at once. The extra backslash is appended before NormalizePath runs.
		/// </summary>
		public static string GetDataRoot()
		{
			return FileUtilities.NormalizePath(Path.Combine(GetAppDataPath(), "WelvaTro Control Center\\") + "\\");
		}

		/// <summary>
		/// Settings.ini is read through this path but written through ReplaceFileLinePrefix with
		/// GetDataRoot() and the bare file name, so both must resolve to the same folder.
		/// </summary>
		public static string GetSettingsFilePath()
		{
			return Path.Combine(GetDataRoot(), "Settings.ini");
		}

		public static string GetCachePath()
		{
			return Path.Combine(GetDataRoot(), "Temp", "Autopilot", "autopilot.EVDERIA.dll");
		}

		public string GetPackagesPath()
		{
			return Path.Combine(GetDataRoot(), "Temp", "Autopilot", "b0e0daea-e61e-4de5-9f97-d79fae770b63.EVDERIA.dll");
		}

		public LibraryKind GetLibrarySource()
		{
			return libraryKind;
		}

		public void SetLibrarySource(LibraryKind value)
		{
			libraryKind = value;
		}

		public string GetLogPath()
		{
			return Path.Combine(GetDataRoot(), "Temp", ResourceStrings.GetString(-489462349));
		}

		public static string GetLogFileName()
		{
			return logFileName;
		}

		public string GetInstallRoot()
		{
			return installRoot;
		}

		public void SetInstallRoot(string value)
		{
			installRoot = value;
		}

		public List<ReleaseChannel> GetAllowedChannels()
		{
			return allowedChannels;
		}

		public void SetAllowedChannels(List<ReleaseChannel> value)
		{
			allowedChannels = value;
		}

		public ReleaseChannel GetChannel()
		{
			return channel;
		}

		public void SetChannel(ReleaseChannel value)
		{
			channel = value;
		}

		public ReleaseChannel GetSelectedChannel()
		{
			return selectedChannel;
		}

		public void SetSelectedChannel(ReleaseChannel value)
		{
			selectedChannel = value;
		}

		public string GetAddonPath()
		{
			return addonPath;
		}

		public void SetAddonPath(string value)
		{
			addonPath = value;
		}

		public string GetDefaultAddonPath()
		{
			return defaultAddonPath;
		}

		public void SetDefaultAddonPath(string value)
		{
			defaultAddonPath = value;
		}

		public bool IsCustomPathEnabled()
		{
			return customPathEnabled;
		}

		public void SetCustomPathEnabled(bool value)
		{
			customPathEnabled = value;
		}

		public string CrewFilePath
		{
			get
			{
				return crewFilePath;
			}
			set
			{
				crewFilePath = value;
			}
		}

		public string ActiveSettingsPath
		{
			get
			{
				return activeSettingsPath;
			}
			set
			{
				activeSettingsPath = value;
			}
		}

		public string PendingSettingsPath
		{
			get
			{
				return pendingSettingsPath;
			}
			set
			{
				pendingSettingsPath = value;
			}
		}

		public string CacheSizeText
		{
			get
			{
				return cacheSizeText;
			}
			set
			{
				cacheSizeText = value;
			}
		}

		public long GetCacheSizeBytes()
		{
			return cacheSizeBytes;
		}

		public void SetCacheSizeBytes(long value)
		{
			cacheSizeBytes = value;
		}

		public int GetRefreshSeconds()
		{
			return refreshSeconds;
		}

		public void SetRefreshSeconds(int value)
		{
			refreshSeconds = value;
		}

		public long GetMaxCacheBytes()
		{
			return maxCacheBytes;
		}

		public void SetMaxCacheBytes(long value)
		{
			maxCacheBytes = value;
		}

		public string CacheLimitText
		{
			get
			{
				return cacheLimitText;
			}
			set
			{
				cacheLimitText = value;
			}
		}

		public string ServerRegionName
		{
			get
			{
				return serverRegionName;
			}
			set
			{
				serverRegionName = value;
			}
		}

		public string LoadStatus
		{
			get
			{
				return loadStatus;
			}
			set
			{
				loadStatus = value;
			}
		}

		public bool IsAutoUpdate()
		{
			return autoUpdate;
		}

		public void SetAutoUpdate(bool value)
		{
			autoUpdate = value;
		}

		public bool HardwarePanel
		{
			get
			{
				return hardwarePanel;
			}
			set
			{
				hardwarePanel = value;
			}
		}

		public bool IsVerboseLogging()
		{
			return verboseLogging;
		}

		public void SetVerboseLogging(bool value)
		{
			verboseLogging = value;
		}

		public string GetSteamFolder()
		{
			return steamFolder;
		}

		public void SetSteamFolder(string value)
		{
			steamFolder = value;
		}

		public string GetStoreFolder()
		{
			return storeFolder;
		}

		public void SetStoreFolder(string value)
		{
			storeFolder = value;
		}

		public string GetSingleFolder()
		{
			return singleFolder;
		}

		public void SetSingleFolder(string value)
		{
			singleFolder = value;
		}

		public bool IsSteamInstall()
		{
			return steamInstall;
		}

		public void SetSteamInstall(bool value)
		{
			steamInstall = value;
		}

		public Version GetAppVersion()
		{
			return appVersion;
		}

		public void SetAppVersion(Version value)
		{
			appVersion = value;
		}

		public ServerRegion GetServerRegion()
		{
			return serverRegion;
		}

		public void SetServerRegion(ServerRegion value)
		{
			serverRegion = value;
		}

		public string ForumUsername
		{
			get
			{
				return forumUsername;
			}
			set
			{
				forumUsername = value;
			}
		}

		public string ForumPassword
		{
			get
			{
				return forumPassword;
			}
			set
			{
				forumPassword = value;
			}
		}

		public bool ForumRemember
		{
			get
			{
				return forumRemember;
			}
			set
			{
				forumRemember = value;
			}
		}

		public bool DownloadCaching
		{
			get
			{
				return downloadCaching;
			}
			set
			{
				downloadCaching = value;
			}
		}

		public bool OfflineMode
		{
			get
			{
				return offlineMode;
			}
			set
			{
				offlineMode = value;
			}
		}

		public bool IsProductsLoaded()
		{
			return productsLoaded;
		}

		public void SetProductsLoaded(bool value)
		{
			productsLoaded = value;
		}

		public bool IsShowTips()
		{
			return showTips;
		}

		public void SetShowTips(bool value)
		{
			showTips = value;
		}

		public bool IsCheckForUpdates()
		{
			return checkForUpdates;
		}

		public void SetCheckForUpdates(bool value)
		{
			checkForUpdates = value;
		}

		public AvailabilityState GetAvailabilityState()
		{
			return availabilityState;
		}

		public void SetAvailabilityState(AvailabilityState value)
		{
			availabilityState = value;
		}

		/// <summary>
		/// The server SecureFetcher connects to; empty until the default is taken.
		/// </summary>
		public string MailServer { get; set; }

		public string GetDefaultMailServer()
		{
			return ResourceStrings.GetString(-489463915);
		}

		public PackageUpdater GetSettings()
		{
			return settings;
		}

		public void SetSettings(PackageUpdater value)
		{
			settings = value;
		}

		public static List<Simulators> GetSimulators()
		{
			return simulators;
		}

		public static void SetSimulators(List<Simulators> value)
		{
			simulators = value;
		}

		public Simulators GetSelectedSim()
		{
			return selectedSim;
		}

		public void SetSelectedSim(Simulators value)
		{
			selectedSim = value;
		}

		public string CrewCode
		{
			get
			{
				return crewCode;
			}
			set
			{
				crewCode = value;
			}
		}

		public string GetInstalledPath()
		{
			return installedPath;
		}

		public void SetInstalledPath(string value)
		{
			installedPath = value;
		}

		public bool IsFirstRun()
		{
			return firstRun;
		}

		public void SetFirstRun(bool value)
		{
			firstRun = value;
		}

		public string GetLocale()
		{
			return locale;
		}

		public void SetLocale(string value)
		{
			locale = value;
		}

		public InstallSource GetPrimarySource()
		{
			return primarySource;
		}

		public void SetPrimarySource(InstallSource value)
		{
			primarySource = value;
		}

		public InstallSource GetStoreSource()
		{
			return storeSource;
		}

		public void SetStoreSource(InstallSource value)
		{
			storeSource = value;
		}

		public List<Product> Products
		{
			get
			{
				return products;
			}
			set
			{
				products = value;
			}
		}

		public bool IsRefreshing()
		{
			return refreshing;
		}

		public void SetRefreshing(bool value)
		{
			refreshing = value;
		}

		public string GetExtraFilter()
		{
			return extraFilter;
		}

		public void SetExtraFilter(string value)
		{
			extraFilter = value;
		}

		/// <summary>
		/// Returns "Unknown" for a null, empty or whitespace profile name; otherwise it prefixes
		/// "0x", so a name of "1A" gives "0x1A". The result starts every RegistryHelper path in
		/// this class.
		/// </summary>
		public static string GetProfileFolder()
		{
			if (string.IsNullOrWhiteSpace(ActiveProfileName))
			{
				return "Unknown";
			}
			return "0x" + ActiveProfileName;
		}

		public static bool AreToastsDisabled()
		{
			return toastsDisabled;
		}

		public static void SetToastsDisabled(bool value)
		{
			toastsDisabled = value;
		}

		public static void SetAppDataOverride(string value)
		{
			appDataOverride = value;
		}

		public static void SetTempPathOverride(string value)
		{
			tempPathOverride = value;
		}

		public void Initialize()
		{
			SetSteamInstall(value: false);
			// Each run gets a fresh GUID-named temp folder as the default add-on path.
			SetDefaultAddonPath(CreateTempWorkFolder());
			// The add-on path starts as the sentinel "false", so that LoadSettings decides it from
			// Settings.ini.
			SetAddonPath("false");
			SetAppVersion(Assembly.GetExecutingAssembly().GetName().Version);
			// Throws when another copy of the process is running, before any settings file is
			// created or read.
			EnsureSingleInstance();
			// Settings.ini must exist with every key before LoadSettings reads it; any missing
			// keys get their defaults here.
			EnsureSettingsFile();
			LoadSettings();
			CacheCleaner.DeletePartialDownloads();
			// The three loaders below read files under the selected simulator's root, which
			// LoadSettings has just chosen. With no selection they return without doing anything.
			LoadCrewCode();
			LoadPendingSettings();
			LoadUtilsSettings();
			// The Beta channel forces Steam mode on and download caching off. ApplyReleaseChannel
			// applies the same rule when the channel changes later.
			if (GetChannel() == ReleaseChannel.Beta)
			{
				SetSteamMode(enabled: true);
				SetDownloadCachingState(enabled: false);
			}
			// The license sources are read last. A source other than Single initializes the
			// matching simulator.
			LoadPrimarySource();
			LoadStoreSource();
		}

		/// <summary>
		/// The static list is rebuilt in a fixed order: v4, v5, MSFS, MSFS2024. A simulator whose
		/// construction failed in the constructor is still a null entry here, and is never available.
		/// </summary>
		public void LoadSimulators()
		{
			GetSimulators().Clear();
			GetSimulators().Add(V4Simulator);
			GetSimulators().Add(V5Simulator);
			GetSimulators().Add(MsfsSimulator);
			GetSimulators().Add(Msfs2024Simulator);
			RefreshAvailableSimulators();
		}

		/// <summary>
		/// Rebuilds the bindable list from the static one, dropping null entries and those whose
		/// IsInstalled() is false. The order of the static list is kept.
		/// </summary>
		private static void RefreshAvailableSimulators()
		{
			AvailableSimulators.Clear();
			foreach (Simulators simulator in GetSimulators().Where((Simulators s) => s != null && s.IsInstalled()))
			{
				AvailableSimulators.Add(simulator);
			}
		}

		/// <summary>
		/// Returns the first product for the aircraft on any simulator, or null when none matches;
		/// Products must be non-null.
		/// </summary>
		public Product FindProductByAircraft(AircraftType aircraft)
		{
			return Products.Find((Product p) => p.Aircraft == aircraft);
		}

		/// <summary>
		/// Works like FindProductByAircraft but also requires the simulator kind to match; returns
		/// null when nothing does.
		/// </summary>
		public Product FindProductByAircraftAndSim(AircraftType aircraft, Simulators.SimulatorKind simKind)
		{
			return Products.Find((Product p) => p.Aircraft == aircraft && p.SimType == simKind);
		}

		/// <summary>
		/// The sentinel "false" is stored as it is; any other folder gets a backslash appended
		/// before NormalizePath runs. The Settings.ini line is written before the in-memory path is
		/// set.
		/// </summary>
		public void SetAddonFolder(string folder)
		{
			if (folder != "false")
			{
				folder = FileUtilities.NormalizePath(folder + "\\");
			}
			FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "LocalDir", folder, "Settings.ini");
			Logger.Log("Set Local Dir: " + folder);
			SetAddonPath(folder);
		}

		/// <summary>
		/// A real folder in AddonPath is returned first. The default temp folder from Initialize is
		/// the fallback, for example when AddonPath is blank.
		/// </summary>
		public string ResolveAddonPath()
		{
			if (!string.IsNullOrWhiteSpace(GetAddonPath()) && GetAddonPath() != "false")
			{
				return GetAddonPath();
			}
			if (IsCustomPathEnabled() && !string.IsNullOrWhiteSpace(GetAddonPath()))
			{
				return GetAddonPath();
			}
			return GetDefaultAddonPath();
		}

		/// <summary>
		/// Works in two modes. When root itself lies within the default add-on folder, the whole
		/// root is deleted and paths is ignored. Otherwise each entry is deleted only if it lies
		/// within root. Blank entries and entries outside root are skipped, missing entries do
		/// nothing, and a failed delete is logged while the loop moves on to the next entry.
		/// </summary>
		public void DeleteOtherVersions(string root, string[] paths)
		{
			if (string.IsNullOrWhiteSpace(root))
			{
				return;
			}
			if (!string.IsNullOrWhiteSpace(GetDefaultAddonPath()) && FileUtilities2.IsSubPathOf(root, GetDefaultAddonPath()))
			{
				FileUtilities2.DeleteDirectory(root);
				return;
			}
			foreach (string path in paths)
			{
				if (string.IsNullOrWhiteSpace(path))
				{
					continue;
				}
				// IsSubPathOf(path, root) keeps deletions inside root; a sibling folder of root,
				// for instance, is logged and left alone.
				if (!FileUtilities2.IsSubPathOf(path, root))
				{
					Logger.Log($"Skipping path outside controlled scope: path='{path}' root='{root}'");
					continue;
				}
				try
				{
					if (Directory.Exists(path))
					{
						Directory.Delete(path, recursive: true);
					}
					else if (File.Exists(path))
					{
						File.Delete(path);
					}
				}
				catch (Exception ex)
				{
					Logger.Log("Failed target=" + path + " error=" + ex.Message);
				}
			}
		}

		/// <summary>
		/// Writes the InstalledDir key of Utils.ini under the selected simulator's root and mirrors
		/// it in the store folder field, the same pairing LoadUtilsSettings uses when reading. A
		/// simulator must be selected.
		/// </summary>
		public void SaveSteamFolder(string folder)
		{
			FileUtilities.ReplaceFileLinePrefix(GetSelectedSim().GetRootFolder().FullName, "InstalledDir", folder, "Utils.ini");
			SetStoreFolder(folder);
		}

		/// <summary>
		/// Pairs the SBAircraftToDeleteAfterUpdate key with the single folder field, matching
		/// LoadUtilsSettings.
		/// </summary>
		public void SaveStoreFolder(string folder)
		{
			FileUtilities.ReplaceFileLinePrefix(GetSelectedSim().GetRootFolder().FullName, "SBAircraftToDeleteAfterUpdate", folder, "Utils.ini");
			SetSingleFolder(folder);
		}

		/// <summary>
		/// Pairs the EVDERIAToDeleteAfterUpdate key with the Steam folder field, matching
		/// LoadUtilsSettings.
		/// </summary>
		public void SaveSingleFolder(string folder)
		{
			FileUtilities.ReplaceFileLinePrefix(GetSelectedSim().GetRootFolder().FullName, "EVDERIAToDeleteAfterUpdate", folder, "Utils.ini");
			SetSteamFolder(folder);
		}

		/// <summary>
		/// Makes sure a simulator is selected among the installed ones, or throws
		/// InvalidOperationException. An empty list is refreshed once from the static list before
		/// giving up. If the current selection's kind is no longer available, the first available
		/// simulator replaces it, and SelectSimulator also writes that choice to SimVersion.
		/// </summary>
		public void EnsureSimulatorSelected()
		{
			if (AvailableSimulators == null || AvailableSimulators.Count == 0)
			{
				RefreshAvailableSimulators();
				if (AvailableSimulators == null || AvailableSimulators.Count == 0)
				{
					Logger.Log("No sim profiles discovered in eligible locations");
					throw new InvalidOperationException("No sim profiles discovered in eligible locations");
				}
			}
			// The null check must come first because IsSelectedSimulator dereferences the current
			// selection. The selection is kept when any available simulator has the same GetKind()
			// value.
			if (GetSelectedSim() != null && AvailableSimulators.Any(IsSelectedSimulator))
			{
				return;
			}
			Simulators simulator = AvailableSimulators.FirstOrDefault();
			if (simulator == null)
			{
				Logger.Log("No valid sim profile could be selected");
				throw new InvalidOperationException("No valid sim profile could be selected");
			}
			SelectSimulator(simulator.GetKind());
		}

		/// <summary>
		/// EVDERIAClosingDirSocket is also the key SetDownloadCachingState writes, so the
		/// custom-path and caching flags share one stored value. The default folder is only cleared
		/// when the flag is off.
		/// </summary>
		public void ApplyCustomPathSetting(bool enabled)
		{
			FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "EVDERIAClosingDirSocket", enabled.ToString(), "Settings.ini");
			SetCustomPathEnabled(enabled);
			ClearDefaultAddonFolder();
		}

		/// <summary>
		/// Joins the ids with "|", so [3, 7] is written as "3|7" and an empty list as an empty
		/// value. LoadSettings splits on the same character.
		/// </summary>
		public void SaveDisabledIds()
		{
			FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "BlockMsgIDs", string.Join<int>("|", this.DisabledIds), "Settings.ini");
		}

		/// <summary>
		/// Settings.ini is touched only when the flag actually changes. The value is stored as
		/// "True" or "False", and bool.TryParse in LoadSettings reads either case back.
		/// </summary>
		public void SetAutoUpdateFlag(bool enabled)
		{
			if (IsAutoUpdate() != enabled)
			{
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "AltPoll", enabled.ToString(), "Settings.ini");
				SetAutoUpdate(enabled);
			}
		}

		/// <summary>
		/// Rewrites PollingPercentage only when the stored text differs from the channel name, for
		/// example "Experimental". LoadSettings treats any text other than "Beta" or "Experimental"
		/// as Public.
		/// </summary>
		public void SyncReleaseChannel()
		{
			if (FileUtilities.ReadKeyValue("PollingPercentage", GetSettingsFilePath()) != GetChannel().ToString())
			{
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "PollingPercentage", GetChannel().ToString(), "Settings.ini");
			}
			Logger.Log("GetPolling Percentage : " + GetChannel());
		}

		/// <summary>
		/// Changes the channel in memory and in Settings.ini, then refreshes each matching
		/// product's latest server version and availability. StateChanged is raised last, so
		/// handlers see the updated products.
		/// </summary>
		public void ApplyReleaseChannel(ReleaseChannel newChannel)
		{
			ReleaseChannel previousChannel = GetChannel();
			SetChannel(newChannel);
			if (FileUtilities.ReadKeyValue("PollingPercentage", GetSettingsFilePath()) != newChannel.ToString())
			{
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "PollingPercentage", GetChannel().ToString(), "Settings.ini");
			}
			List<ServerInfo> list = new List<ServerInfo>();
			// In offline mode the list stays empty and no product changes. Online, the server list
			// is requested for the channel of AppContext.Current2, not of this instance.
			if (!AppContext.Current2.OfflineMode)
			{
				ReleaseChannel serverChannel = AppContext.Current2.GetChannel();
				list = LicenseClient.LoadServerList(serverChannel.ToString());
			}
			// A null list from LoadServerList is skipped without error.
			if (list != null)
			{
				foreach (ServerInfo server in list)
				{
					// A server entry is matched to a product whose ProductNumber equals its
					// GetProtocolMode() value. Entries with no matching product are ignored, and
					// when product numbers repeat only the first product is updated.
					Product product = AppContext.Current2.Products.FirstOrDefault((Product p) => p.ProductNumber == server.GetProtocolMode());
					if (product != null)
					{
						product.LatestServerVersion = server.ServerVersion;
						product.IsAvailable = server.GetSecureFlag();
					}
				}
			}
			// Switching to Beta forces Steam mode on and caching off; leaving Beta does not turn
			// them back.
			if (GetChannel() == ReleaseChannel.Beta)
			{
				SetSteamMode(enabled: true);
				SetDownloadCachingState(enabled: false);
			}
			Logger.Log($"Changed Polling Percentage from {previousChannel} to {GetChannel()}");
			RaiseStateChanged();
		}

		/// <summary>
		/// Writes SimVersion only when it differs, then maps the kind to the matching simulator
		/// field. FSX, v6 and None leave the current selection as it was, and a value outside the
		/// enum throws ArgumentOutOfRangeException.
		/// </summary>
		public void SelectSimulator(Simulators.SimulatorKind kind)
		{
			if (FileUtilities.ReadKeyValue("SimVersion", GetSettingsFilePath()) != kind.ToString())
			{
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "SimVersion", kind.ToString(), "Settings.ini");
			}
			switch (kind)
			{
			case Simulators.SimulatorKind.v4:
				SetSelectedSim(V4Simulator);
				break;
			case Simulators.SimulatorKind.v5:
				SetSelectedSim(V5Simulator);
				break;
			case Simulators.SimulatorKind.MSFS:
				SetSelectedSim(MsfsSimulator);
				break;
			case Simulators.SimulatorKind.MSFS2024:
				SetSelectedSim(Msfs2024Simulator);
				break;
			case Simulators.SimulatorKind.FSX:
			case Simulators.SimulatorKind.v6:
			case Simulators.SimulatorKind.None:
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
			// This log line reads the current selection, so a simulator must be selected here,
			// including after the FSX, v6 and None cases.
			Logger.Log($"Simversion {GetSelectedSim().GetKind()} is not supported");
		}

		/// <summary>
		/// A changed value is written to Settings.ini before the property is set; an unchanged
		/// value writes nothing.
		/// </summary>
		public void SetHardwarePanel(bool enabled)
		{
			if (HardwarePanel != enabled)
			{
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "HardwarePanel", enabled.ToString(), "Settings.ini");
				HardwarePanel = enabled;
			}
		}

		/// <summary>
		/// The refreshing flag is persisted under the OfflineMode key, and LoadSettings reads it
		/// back from there into SetRefreshing.
		/// </summary>
		public void SetRefreshingState(bool enabled)
		{
			if (IsRefreshing() != enabled)
			{
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "OfflineMode", enabled.ToString(), "Settings.ini");
				SetRefreshing(enabled);
			}
		}

		/// <summary>
		/// Stores the gigabyte figure with the invariant culture, so 2.5 is written as "2.5" in
		/// every locale, matching the invariant parse in LoadSettings. The display text is rebuilt
		/// from the byte value.
		/// </summary>
		public void SetCacheLimitGb(double gigabytes)
		{
			SetMaxCacheBytes(ByteSizeFormatter.GigabytesToBytes(gigabytes));
			FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "ReceivingCastTime", gigabytes.ToString(CultureInfo.InvariantCulture), "Settings.ini");
			CacheLimitText = ByteSizeFormatter.FormatByteSize(GetMaxCacheBytes());
		}

		/// <summary>
		/// Stored under ReceivingSleepTime. LoadSettings falls back to 60 seconds when the value is
		/// missing or not an integer.
		/// </summary>
		public void SetRefreshInterval(int seconds)
		{
			SetRefreshSeconds(seconds);
			FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "ReceivingSleepTime", seconds.ToString(), "Settings.ini");
		}

		/// <summary>
		/// Persisted under ConfirmShutdown as "True" or "False", and LoadSettings compares that
		/// text with "true" ignoring case. Nothing is written when the mode is unchanged.
		/// </summary>
		public void SetSteamMode(bool enabled)
		{
			if (enabled != IsSteamInstall())
			{
				SetSteamInstall(enabled);
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "ConfirmShutdown", IsSteamInstall().ToString(), "Settings.ini");
			}
		}

		/// <summary>
		/// Shares the EVDERIAClosingDirSocket key with ApplyCustomPathSetting, so turning caching
		/// off here also stores the custom-path flag as off for the next LoadSettings.
		/// </summary>
		public void SetDownloadCachingState(bool enabled)
		{
			if (enabled != DownloadCaching)
			{
				DownloadCaching = enabled;
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "EVDERIAClosingDirSocket", DownloadCaching.ToString(), "Settings.ini");
			}
		}

		/// <summary>
		/// An empty or missing LicenseType is written back as Single and returns early, so Initialize is
		/// not called. An unparseable value becomes Single in memory only. TryParse also accepts
		/// numbers and any letter case, so "1" or "store" gives Store.
		/// </summary>
		public void LoadPrimarySource()
		{
			string storedSource = RegistryHelper.ReadRegistryString(GetProfileFolder() + "\\Settings.json", "LicenseType");
			if (string.IsNullOrEmpty(storedSource))
			{
				RegistryHelper.WriteRegistryValueWithLog(GetProfileFolder() + "\\Settings.json", true, "LicenseType", InstallSource.Single.ToString());
				SetPrimarySource(InstallSource.Single);
				return;
			}
			if (Enum.TryParse<InstallSource>(storedSource, ignoreCase: true, out var source))
			{
				SetPrimarySource(source);
			}
			else
			{
				SetPrimarySource(InstallSource.Single);
			}
			// Only a source other than Single initializes a simulator: first the selected one when
			// its kind is MSFS, then MsfsSimulator itself when it is non-null.
			if (GetPrimarySource() != InstallSource.Single)
			{
				if (GetSelectedSim() != null && GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS)
				{
					GetSelectedSim().Initialize();
				}
				MsfsSimulator?.Initialize();
			}
		}

		/// <summary>
		/// Writes the source before updating memory, under the same store path that
		/// LoadPrimarySource reads.
		/// </summary>
		public void SavePrimarySource(InstallSource source)
		{
			RegistryHelper.WriteRegistryValueWithLog(GetProfileFolder() + "\\Settings.json", true, "LicenseType", source.ToString());
			SetPrimarySource(source);
		}

		public void SaveStoreSource(InstallSource source)
		{
			RegistryHelper.WriteRegistryValueWithLog(GetProfileFolder() + ResourceStrings.GetString(-489462233), true, "LicenseType", source.ToString());
			SetStoreSource(source);
		}

		/// <summary>
		/// Mirrors LoadPrimarySource for the store source. An empty value is written back as
		/// Single, an unparseable value becomes Single in memory only, and a source other than
		/// Single initializes the MSFS2024 simulator.
		/// </summary>
		public void LoadStoreSource()
		{
			string storedSource = RegistryHelper.ReadRegistryString(GetProfileFolder() + ResourceStrings.GetString(-489473476), "LicenseType");
			if (string.IsNullOrEmpty(storedSource))
			{
				RegistryHelper.WriteRegistryValueWithLog(GetProfileFolder() + ResourceStrings.GetString(-489462233), true, "LicenseType", InstallSource.Single.ToString());
				SetStoreSource(InstallSource.Single);
				return;
			}
			if (Enum.TryParse<InstallSource>(storedSource, ignoreCase: true, out var source))
			{
				SetStoreSource(source);
			}
			else
			{
				SetStoreSource(InstallSource.Single);
			}
			if (GetStoreSource() != InstallSource.Single)
			{
				if (GetSelectedSim() != null && GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
				{
					GetSelectedSim().Initialize();
				}
				Msfs2024Simulator?.Initialize();
			}
		}

		/// <summary>
		/// The subkey is MSFS_2024_Server when GetPackageType() is true and MSFS_2020_Server otherwise. A
		/// blank value is written back as Default. Only the name EVDERIA, as SaveLibraryKind writes
		/// it, in any case, maps to EVDERIA; every other value maps to Default.
		/// </summary>
		public void LoadLibraryKind()
		{
			// The simulator comes from AppContext.Current2, not from this instance, and one must
			// be selected there for this line to run.
			string serverKey = AppContext.Current2.GetSelectedSim().GetPackageType() ? "MSFS_2024_Server" : "MSFS_2020_Server";
			string storedServer = RegistryHelper.ReadRegistryString(GetProfileFolder() + ResourceStrings.GetString(-489462257) + serverKey, ResourceStrings.GetString(-489473529));
			if (string.IsNullOrWhiteSpace(storedServer))
			{
				RegistryHelper.WriteRegistryValueWithLog(GetProfileFolder() + ResourceStrings.GetString(-489462257) + serverKey + "\\", true, ResourceStrings.GetString(-489473529), LibraryKind.Default.ToString());
				SetLibrarySource(LibraryKind.Default);
			}
			else
			{
				SetLibrarySource(string.Equals(storedServer, LibraryKind.EVDERIA.ToString(), StringComparison.OrdinalIgnoreCase) ? LibraryKind.EVDERIA : LibraryKind.Default);
			}
			Logger.Log("Server = " + GetLibrarySource().ToString());
		}

		/// <summary>
		/// The subkey is MSFS_2024_Server when GetPackageType() is true and MSFS_2020_Server otherwise.
		/// </summary>
		public void SaveLibraryKind(LibraryKind kind)
		{
			string serverKey = "MSFS_2020_Server";
			if (!AppContext.Current2.GetSelectedSim().GetPackageType())
			{
				serverKey = "MSFS_2020_Server";
			}
			else if (AppContext.Current2.GetSelectedSim().GetPackageType())
			{
				serverKey = "MSFS_2024_Server";
			}
			// The key path ends in a backslash, as in the default write of LoadLibraryKind.
			string path = GetProfileFolder() + ResourceStrings.GetString(-489462257) + serverKey + "\\";
			RegistryHelper.WriteRegistryValueWithLog(path, true, ResourceStrings.GetString(-489473529), kind.ToString());
			SetLibrarySource(kind);
			Logger.Log("Set DOWNLOAD SERVER = " + GetLibrarySource().ToString());
		}

		/// <summary>
		/// The username is stored as plain text in Settings.ini, unlike the password.
		/// </summary>
		public void SetForumUsername(string username)
		{
			ForumUsername = username;
			FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "ForumUsername", ForumUsername, "Settings.ini");
		}

		/// <summary>
		/// ForumPassword always holds the protected form, in memory and in Settings.ini, or nothing
		/// when protection fails.
		/// LoadSettings unprotects it only when handing it to CheckForumLogin.
		/// </summary>
		public void SetForumPassword(string password)
		{
			ForumPassword = SecretProtector.ProtectString(password);
			FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "ForumPasswordNEW", ForumPassword, "Settings.ini");
		}

		/// <summary>
		/// Writes only when the flag changes. LoadSettings reads it back with bool.TryParse, so a
		/// missing value means false.
		/// </summary>
		public void SetForumRemember(bool remember)
		{
			if (ForumRemember != remember)
			{
				FileUtilities.ReplaceFileLinePrefix(GetDataRoot(), "ForumRemember", remember.ToString(), "Settings.ini");
				ForumRemember = remember;
			}
		}

		/// <summary>
		/// Measures only when the custom path is on and AddonPath exists. Otherwise the size is 0
		/// and the text is "Unknown", which lets the loop in TrimCache end.
		/// </summary>
		public void RefreshCacheSize()
		{
			if (IsCustomPathEnabled() && Directory.Exists(GetAddonPath()))
			{
				SetCacheSizeBytes(FileUtilities2.GetTotalFileSize(GetAddonPath()));
				CacheSizeText = ByteSizeFormatter.FormatByteSize(GetCacheSizeBytes());
			}
			else
			{
				CacheSizeText = "Unknown";
				SetCacheSizeBytes(0L);
			}
		}

		/// <summary>
		/// Does nothing unless the custom path is on. Otherwise it deletes the oldest file and
		/// measures again until the size is at or below the limit. For example, with a 10 GB limit
		/// and 12 GB of files, files go oldest first until the total is at most 10 GB.
		/// </summary>
		public void TrimCache()
		{
			if (!IsCustomPathEnabled())
			{
				return;
			}
			RefreshCacheSize();
			if (GetCacheSizeBytes() > GetMaxCacheBytes())
			{
				while (GetCacheSizeBytes() > GetMaxCacheBytes())
				{
					DeleteOldestCacheEntry();
					RefreshCacheSize();
				}
			}
		}

		/// <summary>
		/// Orders by GetCurrentIndex(), highest first, so indices 2, 9, 5 become 9, 5, 2.
		/// OrderByDescending is stable, so equal indices keep their old relative order. The sorted
		/// result is a new list assigned to Addons.
		/// </summary>
		public void SortAddons()
		{
			AircraftDatabase aircraftDatabase = new AircraftDatabase();
			aircraftDatabase.LoadEntries();
			Addons = Addons.OrderByDescending((SyncState s) => s.GetCurrentIndex()).ToList();
		}

		/// <summary>
		/// Basepacks for the simulator are always included. Addons are included only when IsSimInstalled(simKind)
		/// also holds.
		/// </summary>
		public List<Product> GetProductsForSim(Simulators.SimulatorKind simKind)
		{
			List<Product> list = new List<Product>();
			foreach (Product product in Products)
			{
				bool isAddon = product.IsSimInstalled(simKind) && product.ProdType == Product.ProductType.Addon;
				if ((isAddon || product.ProdType == Product.ProductType.Basepack) && product.SimType == simKind)
				{
					list.Add(product);
				}
			}
			return list;
		}

		/// <summary>
		/// Returns true as soon as one product for this simulator kind is the Libs aircraft and
		/// reports itself installed for that kind. Products for other kinds are skipped first.
		/// </summary>
		public bool HasLibsProduct(Simulators.SimulatorKind simKind)
		{
			foreach (Product product in Products)
			{
				if (product.SimType != simKind)
				{
					continue;
				}
				if (product.Aircraft == AircraftType.Libs && product.IsSimInstalled(simKind))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reconciles Install_Path.ini entries with the profile store, then reads the crew code.
		/// For the sim path and the community path, the ini value wins and is copied to the store
		/// when they differ. With no ini value, a stored value is written into the ini, creating
		/// the file and appending a section if needed. With neither value, an empty section is
		/// appended. An edition section is added when it is missing.
		/// </summary>
		public void LoadCrewCode()
		{
			if (GetSelectedSim()?.GetRootFolder() == null)
			{
				return;
			}
			// The ini path is built before the try block because the second try, which reads the
			// crew code, needs it even after the first try fails.
			string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
			try
			{
				string storePath = GetProfileFolder() + "\\Settings.json";
				string storedSimPath = RegistryHelper.ReadRegistryString(storePath, "SimPath");
				string iniSimPath = FileUtilities.FindIniValueByMatch(iniPath, "Install_Path", "welvatro_activities", ResourceStrings.GetString(-489457397));
				if (!string.IsNullOrEmpty(iniSimPath))
				{
					CrewFilePath = iniSimPath;
					if (storedSimPath != iniSimPath)
					{
						RegistryHelper.UpdateRegistryValue(storePath, "SimPath", iniSimPath);
					}
				}
				else if (!string.IsNullOrEmpty(storedSimPath))
				{
					if (File.Exists($"{GetSelectedSim().GetRootFolder()}\\Install_Path.ini") && GetSelectedSim().GetRootFolder().Exists)
					{
						FileUtilities.SetIniValueWhenMatch(iniPath, "Install_Path", "welvatro_activities", ResourceStrings.GetString(-489457397), storedSimPath);
					}
					else if (GetSelectedSim().GetRootFolder().Exists)
					{
						Logger.Log("Settings.json not found so creating it.");
						EnsureInstallPathFile();
						// storedSimPath is non-empty in this branch, so the stored path itself is
						// appended.
						AppendSimPathSection(string.IsNullOrEmpty(storedSimPath) ? string.Empty : storedSimPath);
					}
				}
				else if (GetSelectedSim().GetRootFolder().Exists)
				{
					EnsureInstallPathFile();
					// Both values are empty here, so the appended section carries an empty path.
					AppendSimPathSection(string.IsNullOrEmpty(storedSimPath) ? string.Empty : storedSimPath);
				}
				string iniCommunityPath = FileUtilities.FindIniValueByMatch(iniPath, "Install_Path", "community", ResourceStrings.GetString(-489457397));
				string storedCommunityPath = RegistryHelper.ReadRegistryString(storePath, "CommunityPath");
				if (!string.IsNullOrEmpty(iniCommunityPath))
				{
					ActiveSettingsPath = iniCommunityPath;
					// UpdateRegistryValue returning null or an empty string counts as a failed
					// update, and the value is then written afresh with WriteRegistryValueWithLog.
					if (storedCommunityPath != iniCommunityPath && string.IsNullOrEmpty(RegistryHelper.UpdateRegistryValue(storePath, "CommunityPath", iniCommunityPath)))
					{
						RegistryHelper.WriteRegistryValueWithLog(storePath, true, "CommunityPath", iniCommunityPath);
					}
				}
				else if (!string.IsNullOrEmpty(storedCommunityPath))
				{
					if (File.Exists(iniPath) && GetSelectedSim().GetRootFolder().Exists)
					{
						FileUtilities.SetIniValueWhenMatch(iniPath, "Install_Path", "community", ResourceStrings.GetString(-489457397), storedCommunityPath);
					}
					else if (GetSelectedSim().GetRootFolder().Exists)
					{
						Logger.Log("Settings.json not found so creating it.");
						EnsureInstallPathFile();
						AppendCommunitySection(string.IsNullOrEmpty(storedCommunityPath) ? string.Empty : storedCommunityPath);
					}
				}
				else if (GetSelectedSim().GetRootFolder().Exists)
				{
					EnsureInstallPathFile();
					AppendCommunitySection(string.IsNullOrEmpty(storedCommunityPath) ? string.Empty : storedCommunityPath);
				}
				// The edition section is appended only when its lookup comes back empty.
				// AppendEditionSection also skips a file that already has an [Edition] line.
				if (string.IsNullOrEmpty(FileUtilities.FindIniValueByMatch(iniPath, "Install_Path", "edition", ResourceStrings.GetString(-489457552))))
				{
					AppendEditionSection();
				}
			}
			catch (Exception ex)
			{
				Logger.Log("FATAL ERROR");
				Logger.Log($"Error for path: {ex}");
			}
			// The crew code is read in its own try, so a failure above still lets it load. A
			// failure here is swallowed and leaves CrewCode unchanged.
			try
			{
				FileUtilities.UpsertIniEntry(iniPath, "URLs", "AircraftSetupURL", string.Empty);
				CrewCode = FileUtilities.FindIniValue(iniPath, "URLs", "AircraftSetupURL");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The sentinel "false" is ignored entirely. Any other code is kept in memory even when the
		/// ini file cannot be created, which happens when the selected simulator's root folder does
		/// not exist.
		/// </summary>
		public void SaveCrewCode(string code)
		{
			if (code != "false")
			{
				CrewCode = code;
				if (EnsureInstallPathFile())
				{
					FileUtilities.SetIniValue($"{GetSelectedSim().GetRootFolder()}\\Install_Path.ini", "AircraftSetupURL", code, "URLs");
					Logger.Log("CrewCode : " + code);
				}
			}
		}

		/// <summary>
		/// Applies the same reconciliation as LoadCrewCode to the Simbrief value in [URLs]. The ini
		/// value wins and is copied to the store, a stored value fills the ini, and with neither an
		/// empty entry is appended. Errors are logged, and the in-memory value stays as it was.
		/// </summary>
		public void LoadPendingSettings()
		{
			if (GetSelectedSim()?.GetRootFolder() == null)
			{
				return;
			}
			string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
			try
			{
				string storePath = GetProfileFolder() + "\\Settings.json";
				string iniSimbrief = FileUtilities.FindIniValue(iniPath, "URLs", "Simbrief");
				string storedSimbrief = RegistryHelper.ReadRegistryString(storePath, "Simbrief");
				if (!string.IsNullOrEmpty(iniSimbrief))
				{
					PendingSettingsPath = iniSimbrief;
					if (storedSimbrief != iniSimbrief)
					{
						RegistryHelper.UpdateRegistryValue(storePath, "Simbrief", iniSimbrief);
					}
				}
				else if (!string.IsNullOrEmpty(storedSimbrief))
				{
					if (File.Exists(iniPath) && GetSelectedSim().GetRootFolder().Exists)
					{
						FileUtilities.SetIniValue(iniPath, "Simbrief", storedSimbrief, "URLs");
					}
					else if (GetSelectedSim().GetRootFolder().Exists)
					{
						EnsureInstallPathFile();
						AppendSimbriefSection(string.IsNullOrEmpty(storedSimbrief) ? string.Empty : storedSimbrief);
					}
				}
				else if (GetSelectedSim().GetRootFolder().Exists)
				{
					EnsureInstallPathFile();
					AppendSimbriefSection(string.IsNullOrEmpty(storedSimbrief) ? string.Empty : storedSimbrief);
				}
			}
			catch (Exception ex)
			{
				Logger.Log("Unexpected error linking SimBrief with your CC");
				Logger.Log($"Error for path checking simbrief: {ex}");
			}
		}

		/// <summary>
		/// Writes the store first, then the ini, then memory. If the store update returns null, the
		/// value is written with WriteRegistryValueWithLog. If the ini cannot be created, the
		/// method returns with only the store changed. If no matching ini entry is updated, a
		/// section is appended. CrewFilePath changes only when every step before it has completed.
		/// </summary>
		public void SetCrewFilePath(string newPath)
		{
			if (GetSelectedSim()?.GetRootFolder() == null)
			{
				return;
			}
			string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
			try
			{
				string storePath = GetProfileFolder() + "\\Settings.json";
				string storedSimPath = RegistryHelper.ReadRegistryString(storePath, "SimPath");
				string iniSimPath = FileUtilities.FindIniValueByMatch(iniPath, "Install_Path", "welvatro_activities", ResourceStrings.GetString(-489457397));
				if (newPath != storedSimPath && RegistryHelper.UpdateRegistryValue(storePath, "SimPath", newPath) == null)
				{
					RegistryHelper.WriteRegistryValueWithLog(storePath, false, "SimPath", newPath);
				}
				if (!EnsureInstallPathFile())
				{
					return;
				}
				if (newPath != iniSimPath && !FileUtilities.SetIniValueWhenMatch(iniPath, "Install_Path", "welvatro_activities", ResourceStrings.GetString(-489457397), newPath))
				{
					AppendSimPathSection(newPath);
				}
				CrewFilePath = newPath;
			}
			catch (Exception ex)
			{
				Logger.Log("Unexpected error setting simpath:");
				Logger.Log($"Error for path changing path: {ex}");
			}
		}

		/// <summary>
		/// Community-path counterpart of SetCrewFilePath, in the same order: store, then
		/// Install_Path.ini, then ActiveSettingsPath.
		/// </summary>
		public void SetActiveSettingsPath(string newPath)
		{
			if (GetSelectedSim()?.GetRootFolder() == null)
			{
				return;
			}
			string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
			try
			{
				Logger.Log($"Setting Sim Path (welvatro_activities) to : {newPath}");
				string storePath = GetProfileFolder() + "\\Settings.json";
				string storedCommunityPath = RegistryHelper.ReadRegistryString(storePath, "CommunityPath");
				string iniCommunityPath = FileUtilities.FindIniValueByMatch(iniPath, "Install_Path", "community", ResourceStrings.GetString(-489457397));
				if (newPath != storedCommunityPath && RegistryHelper.UpdateRegistryValue(storePath, "CommunityPath", newPath) == null)
				{
					RegistryHelper.WriteRegistryValueWithLog(storePath, false, "CommunityPath", newPath);
				}
				if (!EnsureInstallPathFile())
				{
					return;
				}
				if (newPath != iniCommunityPath && !FileUtilities.SetIniValueWhenMatch(iniPath, "Install_Path", "community", ResourceStrings.GetString(-489457397), newPath))
				{
					AppendCommunitySection(newPath);
				}
				ActiveSettingsPath = newPath;
			}
			catch (Exception ex)
			{
				Logger.Log("Unexpected error setting community path:");
				Logger.Log($"Error for path changing path: {ex}");
			}
		}

		/// <summary>
		/// Simbrief counterpart of SetCrewFilePath, except that the ini file is created and written
		/// only when its current value differs from newPath. If SetIniValue returns false, a
		/// section is appended instead.
		/// </summary>
		public void SetPendingSettingsPath(string newPath)
		{
			if (GetSelectedSim()?.GetRootFolder() == null)
			{
				return;
			}
			string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
			try
			{
				string storePath = GetProfileFolder() + "\\Settings.json";
				string storedSimbrief = RegistryHelper.ReadRegistryString(storePath, "Simbrief");
				string iniSimbrief = FileUtilities.FindIniValue(iniPath, "URLs", "Simbrief");
				if (storedSimbrief != newPath && RegistryHelper.UpdateRegistryValue(storePath, "Simbrief", newPath) == null)
				{
					RegistryHelper.WriteRegistryValueWithLog(storePath, false, "Simbrief", newPath);
				}
				if (iniSimbrief != newPath)
				{
					if (!EnsureInstallPathFile())
					{
						return;
					}
					if (!FileUtilities.SetIniValue(iniPath, "Simbrief", newPath, "URLs"))
					{
						AppendSimbriefSection(newPath);
					}
				}
				PendingSettingsPath = newPath;
			}
			catch (Exception ex)
			{
				Logger.Log("Unexpected error setting simbrief url");
				Logger.Log($"Error for path changing path: {ex}");
			}
		}

		/// <summary>
		/// Sets every addon's progress from DisabledIds: Hide when its GetCurrentIndex() is listed,
		/// Show otherwise. An id removed from the list therefore makes its addon visible again on
		/// the next call.
		/// </summary>
		public void ApplyDisabledFlags()
		{
			foreach (SyncState addon in this.Addons)
			{
				if (DisabledIds.Contains(addon.GetCurrentIndex()))
				{
					addon.SetProgress(SyncState.SyncProgress.Hide);
				}
				else
				{
					addon.SetProgress(SyncState.SyncProgress.Show);
				}
			}
		}

		/// <summary>
		/// The four append helpers share the same guards. They return when there is no simulator
		/// root or when Install_Path.ini does not exist, so callers run EnsureInstallPathFile
		/// first. They also skip the file when the section header already appears on any trimmed
		/// line, compared without case.
		/// </summary>
		private void AppendSimPathSection(string path)
		{
			try
			{
				if (GetSelectedSim()?.GetRootFolder() == null)
				{
					return;
				}
				string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
				if (!File.Exists(iniPath))
				{
					return;
				}
				string[] lines = File.ReadAllLines(iniPath);
				// Both this helper and AppendSimbriefSection test for a [URLs] header, so once
				// either one has appended, the other writes nothing.
				if (lines.Any((string line) => line.Trim().Equals("[URLs]", StringComparison.OrdinalIgnoreCase)))
				{
					Logger.Log("[URLs] section already exists");
					return;
				}
				StringBuilder stringBuilder = new StringBuilder("[URLs]");
				stringBuilder.AppendLine();
				stringBuilder.AppendLine("[URLs]");
				stringBuilder.AppendLine(string.Format("{0}={1}", "welvatro_activities", path));
				stringBuilder.AppendLine("[URLs]");
				// File.AppendText opens the file in append mode, and the using block flushes and
				// closes it even if WriteLine throws; the catch below logs any failure.
				using (StreamWriter writer = File.AppendText(iniPath))
				{
					writer.WriteLine(stringBuilder.ToString());
				}
				Logger.Log("[URLs] section successfully appended to the Install_Path.ini file.");
			}
			catch (Exception ex)
			{
				Logger.Log("The file could not be appended to");
				Logger.Log($"The process failed: {ex}");
			}
		}

		/// <summary>
		/// Appends only when no [Install_Path] line exists yet; the community path goes into that
		/// section.
		/// </summary>
		private void AppendCommunitySection(string path)
		{
			try
			{
				if (GetSelectedSim()?.GetRootFolder() == null)
				{
					return;
				}
				string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
				if (!File.Exists(iniPath))
				{
					return;
				}
				string[] lines = File.ReadAllLines(iniPath);
				if (lines.Any((string line) => line.Trim().Equals("[Install_Path]", StringComparison.OrdinalIgnoreCase)))
				{
					Logger.Log("[Install_Path] section already exists");
					return;
				}
				StringBuilder stringBuilder = new StringBuilder("[Install_Path]");
				stringBuilder.AppendLine();
				stringBuilder.AppendLine("[Install_Path]");
				stringBuilder.AppendLine(string.Format("{0}={1}", "community", path));
				stringBuilder.AppendLine("[URLs]");
				using (StreamWriter writer = File.AppendText(iniPath))
				{
					writer.WriteLine(stringBuilder.ToString());
				}
				Logger.Log("[Install_Path] section successfully appended to the Install_Path.ini file.");
			}
			catch (Exception ex)
			{
				Logger.Log("The file could not be appended to");
				Logger.Log($"The process failed: {ex}");
			}
		}

		/// <summary>
		/// Adds an [Edition] section once; a file that already has an [Edition] line is left as it
		/// is.
		/// </summary>
		private void AppendEditionSection()
		{
			try
			{
				if (GetSelectedSim()?.GetRootFolder() == null)
				{
					return;
				}
				string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
				if (!File.Exists(iniPath))
				{
					return;
				}
				string[] lines = File.ReadAllLines(iniPath);
				if (lines.Any((string line) => line.Trim().Equals("[Edition]", StringComparison.OrdinalIgnoreCase)))
				{
					Logger.Log("Edition Already exists.");
					return;
				}
				StringBuilder stringBuilder = new StringBuilder("[Edition]");
				stringBuilder.AppendLine();
				stringBuilder.AppendLine("[Edition]");
				stringBuilder.AppendLine("Pro Version");
				using (StreamWriter writer = File.AppendText(iniPath))
				{
					writer.WriteLine(stringBuilder.ToString());
				}
				Logger.Log("[Pro Version] successfully appended to the Install_Path.ini file.");
			}
			catch (Exception ex)
			{
				Logger.Log("The file could not be appended to!!");
				Logger.Log($"The process failed: {ex}");
			}
		}

		/// <summary>
		/// Writes a Simbrief line under a [URLs] header, but only when the file has no [URLs] line
		/// at all.
		/// </summary>
		private void AppendSimbriefSection(string value)
		{
			try
			{
				if (GetSelectedSim()?.GetRootFolder() == null)
				{
					return;
				}
				string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
				if (!File.Exists(iniPath))
				{
					return;
				}
				string[] lines = File.ReadAllLines(iniPath);
				if (lines.Any((string line) => line.Trim().Equals("[URLs]", StringComparison.OrdinalIgnoreCase)))
				{
					Logger.Log("Simbrief Already exists.");
					return;
				}
				StringBuilder stringBuilder = new StringBuilder("[URLs]");
				stringBuilder.AppendLine();
				stringBuilder.AppendLine($"Simbrief={value}");
				using (StreamWriter writer = File.AppendText(iniPath))
				{
					writer.WriteLine(stringBuilder.ToString());
				}
				Logger.Log("[Simbrief] successfully appended to the Install_Path.ini file.");
			}
			catch (Exception ex)
			{
				Logger.Log("The file could not be appended to");
				Logger.Log($"The process failed: {ex}");
			}
		}

		/// <summary>
		/// Returns true when the selected simulator's root folder exists and Install_Path.ini
		/// exists in it, creating the file empty if it was missing. Returns false for no simulator,
		/// no root, or a missing root folder, and then no file is created.
		/// </summary>
		private bool EnsureInstallPathFile()
		{
			if (GetSelectedSim()?.GetRootFolder() == null)
			{
				return false;
			}
			if (!GetSelectedSim().GetRootFolder().Exists)
			{
				return false;
			}
			string iniPath = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Install_Path.ini");
			if (!File.Exists(iniPath))
			{
				// The using block closes the handle that File.Create returns, so later reads and
				// appends can open the file.
				using (File.Create(iniPath))
				{
				}
			}
			return true;
		}

		/// <summary>
		/// Creates the data root when needed. An existing Settings.ini only gets missing keys
		/// appended at its end with their defaults, so values the user set are kept. A new file is
		/// written whole, with a [Settings] header and 13 keys. OfflineMode is not in a new file;
		/// the existing-file branch appends it on a later start.
		/// </summary>
		private void EnsureSettingsFile()
		{
			if (!Directory.Exists(GetDataRoot()))
			{
				Directory.CreateDirectory(GetDataRoot());
			}
			if (File.Exists(GetSettingsFilePath()))
			{
				EnsureSettingValue("PollingPercentage", "Public");
				EnsureSettingValue("ForumUsername", string.Empty);
				EnsureSettingValue("ForumPasswordNEW", string.Empty);
				EnsureSettingValue("ForumRemember", "false");
				EnsureSettingValue("LocalDir", "false");
				EnsureSettingValue("SimVersion", "false");
				EnsureSettingValue("InstalledDir", "false");
				EnsureSettingValue("EVDERIAClosingDirSocket", "true");
				EnsureSettingValue("ReceivingCastTime", "10");
				EnsureSettingValue("ReceivingSleepTime", "60");
				EnsureSettingValue("AltPoll", "false");
				EnsureSettingValue("HardwarePanel", "false");
				EnsureSettingValue("BlockMsgIDs", string.Empty);
				EnsureSettingValue("OfflineMode", "false");
				return;
			}
			// The File.Create handle is disposed at once to release it before WriteAllLines, which
			// replaces the file's contents.
			File.Create(GetSettingsFilePath()).Dispose();
			string[] contents = new string[14]
			{
				"[Settings]", "PollingPercentage=Public", "ForumUsername=", "ForumPasswordNEW=", "ForumRemember=false", "LocalDir=false", "SimVersion=false", "InstalledDir=false", "EVDERIAClosingDirSocket=true", "ReceivingCastTime=10",
				"ReceivingSleepTime=60", "AltPoll=false", "BlockMsgIDs=", "HardwarePanel=false"
			};
			File.WriteAllLines(GetSettingsFilePath(), contents);
		}

		/// <summary>
		/// A null read means the key is absent; the key is then appended as key=value on a new line
		/// at the end of the file.
		/// </summary>
		private void EnsureSettingValue(string key, string defaultValue)
		{
			if (FileUtilities.ReadKeyValue(key, GetSettingsFilePath()) == null)
			{
				using StreamWriter streamWriter = File.AppendText(GetSettingsFilePath());
				streamWriter.WriteLine(key + "=" + defaultValue);
				streamWriter.Close();
			}
		}

		/// <summary>
		/// Reads every Settings.ini value into memory in a fixed order and fills in defaults for
		/// missing or unparseable ones. The order matters: the LocalDir step can switch the
		/// custom-path flags set just before it, and the forum step can change the channel read
		/// earlier.
		/// </summary>
		private void LoadSettings()
		{
			string localDir = FileUtilities.ReadKeyValue("LocalDir", GetSettingsFilePath());
			// The custom-path flag and DownloadCaching both come from EVDERIAClosingDirSocket; any
			// text that is not a bool counts as false.
			if (!bool.TryParse(FileUtilities.ReadKeyValue("EVDERIAClosingDirSocket", GetSettingsFilePath()), out var useCustomPath))
			{
				useCustomPath = false;
			}
			SetCustomPathEnabled(useCustomPath);
			DownloadCaching = useCustomPath;
			// A stored LocalDir is only used while its folder still exists. Otherwise the sentinel
			// "false" is kept in memory and both flags derived from EVDERIAClosingDirSocket are
			// forced off.
			if (!string.IsNullOrWhiteSpace(localDir) && localDir != "false" && Directory.Exists(localDir))
			{
				SetAddonPath(localDir);
			}
			else
			{
				SetAddonPath("false");
				SetCustomPathEnabled(value: false);
				DownloadCaching = false;
			}
			// A LocalDir of exactly "false", the default in a new Settings.ini, creates an
			// OnlineUpdate folder under the data root and stores it as LocalDir, with the custom
			// path and caching turned on. A LocalDir that names a folder which no longer exists
			// does not reach this branch and stays off.
			if (localDir == "false")
			{
				string onlineUpdateFolder = Path.Combine(GetDataRoot(), "OnlineUpdate");
				if (!Directory.Exists(onlineUpdateFolder))
				{
					Directory.CreateDirectory(onlineUpdateFolder);
				}
				SetAddonFolder(onlineUpdateFolder);
				// With the flag now on, ApplyCustomPathSetting writes true and leaves the default
				// temp folder in place.
				ApplyCustomPathSetting(enabled: true);
				SetAddonPath(onlineUpdateFolder);
				SetCustomPathEnabled(value: true);
				DownloadCaching = true;
			}
			// Only the exact texts "Beta" and "Experimental" select those channels. A missing
			// value or any other text, including "beta", gives Public.
			switch (FileUtilities.ReadKeyValue("PollingPercentage", GetSettingsFilePath()))
			{
			case "Beta":
				SetChannel(ReleaseChannel.Beta);
				SetSelectedChannel(ReleaseChannel.Beta);
				break;
			case "Experimental":
				SetChannel(ReleaseChannel.Experimental);
				SetSelectedChannel(ReleaseChannel.Experimental);
				break;
			default:
				SetChannel(ReleaseChannel.Public);
				SetSelectedChannel(ReleaseChannel.Public);
				break;
			}
			// A failed bool.TryParse leaves its out value false, so missing keys turn these flags
			// off.
			bool.TryParse(FileUtilities.ReadKeyValue("HardwarePanel", GetSettingsFilePath()), out var hardwarePanelEnabled);
			HardwarePanel = hardwarePanelEnabled;
			bool.TryParse(FileUtilities.ReadKeyValue("OfflineMode", GetSettingsFilePath()), out var refreshingEnabled);
			SetRefreshing(refreshingEnabled);
			string cacheLimitGbText = FileUtilities.ReadKeyValue("ReceivingCastTime", GetSettingsFilePath());
			// NumberStyles.Any with the invariant culture reads "2.5" as 2.5. A blank or
			// unparseable value uses the default of 10 gigabytes.
			if (!string.IsNullOrWhiteSpace(cacheLimitGbText) && double.TryParse(cacheLimitGbText, NumberStyles.Any, CultureInfo.InvariantCulture, out var cacheLimitGb))
			{
				SetMaxCacheBytes(ByteSizeFormatter.GigabytesToBytes(cacheLimitGb));
				CacheLimitText = ByteSizeFormatter.FormatByteSize(GetMaxCacheBytes());
			}
			else
			{
				SetMaxCacheBytes(ByteSizeFormatter.GigabytesToBytes(10.0));
				CacheLimitText = ByteSizeFormatter.FormatByteSize(GetMaxCacheBytes());
			}
			string refreshIntervalText = FileUtilities.ReadKeyValue("ReceivingSleepTime", GetSettingsFilePath());
			if (!string.IsNullOrWhiteSpace(refreshIntervalText) && int.TryParse(refreshIntervalText, out var refreshInterval))
			{
				SetRefreshSeconds(refreshInterval);
			}
			else
			{
				SetRefreshSeconds(60);
			}
			bool.TryParse(FileUtilities.ReadKeyValue("AltPoll", GetSettingsFilePath()), out var autoUpdateEnabled);
			SetAutoUpdate(autoUpdateEnabled);
			// The extra filter is kept, trimmed, only when the stored text contains both
			// resource-string markers, compared without case; otherwise it is cleared.
			string extraFilterText = FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489455928), GetSettingsFilePath());
			if (!string.IsNullOrWhiteSpace(extraFilterText) && extraFilterText.Contains(ResourceStrings.GetString(-489455963), StringComparison.OrdinalIgnoreCase) && extraFilterText.Contains(ResourceStrings.GetString(-489455978), StringComparison.OrdinalIgnoreCase))
			{
				SetExtraFilter(extraFilterText.Trim());
			}
			else
			{
				SetExtraFilter(string.Empty);
			}
			// The list is rebuilt from scratch on every load. Entries are split on "|", as SaveDisabledIds writes them, and
			// non-integers are logged and dropped, so "3|x|7" gives [3, 7]. Duplicates are kept.
			DisabledIds.Clear();
			string disabledIdsText = FileUtilities.ReadKeyValue("BlockMsgIDs", GetSettingsFilePath());
			if (!string.IsNullOrEmpty(disabledIdsText))
			{
				string[] array = disabledIdsText.Split('|');
				foreach (string idText in array)
				{
					if (int.TryParse(idText, out var id))
					{
						DisabledIds.Add(id);
						continue;
					}
					Logger.Log("Invalid msgId value: " + idText);
				}
			}
			string simVersionText = FileUtilities.ReadKeyValue("SimVersion", GetSettingsFilePath());
			// ParseSimulatorKind turns a missing value or the default "false" into None, which
			// clears the selection. A number such as "99" parses to a value outside the enum,
			// reaches the default case and throws.
			Simulators.SimulatorKind kind = ParseSimulatorKind(simVersionText);
			switch (kind)
			{
			case Simulators.SimulatorKind.v4:
				SetSelectedSim(V4Simulator);
				break;
			case Simulators.SimulatorKind.v5:
				SetSelectedSim(V5Simulator);
				break;
			case Simulators.SimulatorKind.MSFS:
				SetSelectedSim(MsfsSimulator);
				break;
			case Simulators.SimulatorKind.MSFS2024:
				SetSelectedSim(Msfs2024Simulator);
				break;
			case Simulators.SimulatorKind.v6:
			case Simulators.SimulatorKind.FSX:
			case Simulators.SimulatorKind.None:
				SetSelectedSim(null);
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
			string steamInstallText = FileUtilities.ReadKeyValue("ConfirmShutdown", GetSettingsFilePath());
			// Steam mode is on only for the text "true" in any case, so the "True" written by
			// SetSteamMode reads back as on.
			SetSteamInstall(string.Equals(steamInstallText, "true", StringComparison.OrdinalIgnoreCase));
			string forumUsernameText = FileUtilities.ReadKeyValue("ForumUsername", GetSettingsFilePath());
			// Empty stored credentials leave the in-memory values as they were.
			if (!string.IsNullOrEmpty(forumUsernameText))
			{
				ForumUsername = forumUsernameText;
			}
			string forumPasswordText = FileUtilities.ReadKeyValue("ForumPasswordNEW", GetSettingsFilePath());
			if (!string.IsNullOrEmpty(forumPasswordText))
			{
				ForumPassword = forumPasswordText;
			}
			bool.TryParse(FileUtilities.ReadKeyValue("ForumRemember", GetSettingsFilePath()), out var rememberEnabled);
			ForumRemember = rememberEnabled;
			// With both credentials present, the stored password is unprotected only for the
			// CheckForumLogin call. If that call throws, Beta is dropped from the allowed channels
			// but the current channel is kept. Without credentials, the allowed list is
			// Experimental and Public, and a stored Beta channel is switched to Public through
			// ApplyReleaseChannel, which also writes the change and raises StateChanged.
			if (!string.IsNullOrEmpty(ForumPassword) && !string.IsNullOrEmpty(ForumUsername))
			{
				try
				{
					CacheCleaner.CheckForumLogin(ForumUsername, SecretProtector.UnprotectString(ForumPassword));
				}
				catch (Exception ex)
				{
					Logger.Log("Error setting IPS user: " + ex.Message);
					SetAllowedChannels(new List<ReleaseChannel>
					{
						ReleaseChannel.Experimental,
						ReleaseChannel.Public
					});
				}
			}
			else
			{
				SetAllowedChannels(new List<ReleaseChannel>
				{
					ReleaseChannel.Experimental,
					ReleaseChannel.Public
				});
				if (GetChannel() == ReleaseChannel.Beta)
				{
					SetChannel(ReleaseChannel.Public);
					SetSelectedChannel(ReleaseChannel.Public);
					ApplyReleaseChannel(ReleaseChannel.Public);
				}
			}
			// Beta sets Steam mode in memory only, so the later SetSteamMode call in Initialize
			// finds no change and writes nothing.
			if (GetChannel() == ReleaseChannel.Beta)
			{
				SetSteamInstall(value: true);
			}
			try
			{
				// An optional key with no default in EnsureSettingsFile; without it, the
				// ProcessMonitor timeout is left alone.
				string dataHttpRefreshText = FileUtilities.ReadKeyValue("DataHttpRefreshSeconds", GetSettingsFilePath());
				if (!string.IsNullOrEmpty(dataHttpRefreshText) && int.TryParse(dataHttpRefreshText, out var dataHttpRefreshSeconds))
				{
					// Clamped to the range 300 to 3600 seconds: 120 becomes 300, 5000 becomes
					// 3600, and 900 stays 900.
					if (dataHttpRefreshSeconds < 300)
					{
						dataHttpRefreshSeconds = 300;
					}
					if (dataHttpRefreshSeconds > 3600)
					{
						dataHttpRefreshSeconds = 3600;
					}
					ProcessMonitor.SetDefaultTimeout(TimeSpan.FromSeconds(dataHttpRefreshSeconds));
				}
			}
			catch (Exception ex2)
			{
				Logger.Log("Data HTTP refresh period setting error: " + ex2.Message);
			}
		}

		/// <summary>
		/// Looks only at the first entry whose agent name matches the resource string. A disabled
		/// entry gives UpdateRequired, the Disabled alias; an enabled one gives UptoDate, the
		/// Enabled alias. A null list, an empty list or no match gives NotInstalled, the Mixed
		/// alias.
		/// </summary>
		public AvailabilityState GetAvailabilityFromProducts()
		{
			List<ReportSettings> list = ConfigStore.LoadEntries();
			if (list == null)
			{
				return AvailabilityState.NotInstalled;
			}
			if (list.Count != 0)
			{
				using IEnumerator<ReportSettings> enumerator = list.Where((ReportSettings r) => r.GetAgentName() == ResourceStrings.GetString(-489464979)).GetEnumerator();
				while (enumerator.MoveNext())
				{
					return (!enumerator.Current.GetIsEnabled()) ? AvailabilityState.UpdateRequired : AvailabilityState.UptoDate;
				}
			}
			return AvailabilityState.NotInstalled;
		}

		/// <summary>
		/// The IsBeta flag is written as a DWORD, 1 or 0, before anything else, so it is stored
		/// even when the process launch below fails. The launch uses the V5 simulator's root
		/// folder, not the selected one. A null V5 simulator or any launch error is caught and
		/// logged.
		/// </summary>
		public void CopyLibrarySettings(bool enabled)
		{
			RegistryHelper.WriteRegistryDword(GetProfileFolder() + "\\Settings.json", "IsBeta", enabled ? 1 : 0);
			try
			{
				string rootFolder = V5Simulator.GetRootFolder().FullName;
				string iniPath = rootFolder + "\\Installed_Path.ini";
				string programPath = FileUtilities.NormalizePath(rootFolder + "\\Temp\\Autopilot\\autopilot.EVDERIA.dll");
				iniPath = FileUtilities.NormalizePath(iniPath);
				string arguments = ResourceStrings.GetString(-489459328) + iniPath + ResourceStrings.GetString(-489476785);
				FileUtilities.RunProcess(programPath, arguments, iniPath);
			}
			catch (Exception ex)
			{
				Logger.Log("Error in launching Air Manager hard-link = " + ex);
			}
		}

		/// <summary>
		/// Reads IsOffline under the profile store. A missing, empty or "undefined" value defers to
		/// CheckGpuMemoryLimit, exactly "true" gives true, and any other text, including "True",
		/// gives false.
		/// </summary>
		public bool ShouldUseOfflineMode()
		{
			string text = RegistryHelper.ReadRegistryString(GetProfileFolder() + "\\Settings.json" + "\\OperationMode.json", "IsOffline");
			bool result = false;
			if (string.IsNullOrEmpty(text) || text == "undefined")
			{
				result = HardwareInfo.CheckGpuMemoryLimit();
			}
			else if (text == "true")
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Enum.Parse is case-sensitive, so "msfs" does not match MSFS. A null text throws
		/// ArgumentNullException, which derives from ArgumentException, so both cases are logged
		/// and return None.
		/// </summary>
		private static Simulators.SimulatorKind ParseSimulatorKind(string text)
		{
			try
			{
				return (Simulators.SimulatorKind)Enum.Parse(typeof(Simulators.SimulatorKind), text);
			}
			catch (ArgumentException)
			{
				Logger.Log("ModulePart.TryParse Enum : " + text);
			}
			return Simulators.SimulatorKind.None;
		}

		/// <summary>
		/// Runs only while the custom path is off. A folder that was removed in the meantime is
		/// ignored, and other errors are logged rather than thrown.
		/// </summary>
		private void ClearDefaultAddonFolder()
		{
			if (!IsCustomPathEnabled())
			{
				try
				{
					if (Directory.Exists(GetDefaultAddonPath()))
					{
						Directory.Delete(GetDefaultAddonPath(), recursive: true);
					}
				}
				catch (DirectoryNotFoundException)
				{
				}
				catch (Exception ex)
				{
					Logger.Log("Exception Clear Directory - " + ex.Message);
				}
			}
		}

		/// <summary>
		/// The null-conditional Invoke reads the static field once, so a handler removed on another
		/// thread during the call cannot cause a null dereference here.
		/// </summary>
		protected void RaiseStateChanged()
		{
			stateChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Picks the file with the earliest creation time. Only the top-level files that
		/// RefreshCacheSize measures are candidates, so each call lowers the measured size.
		/// </summary>
		private void DeleteOldestCacheEntry()
		{
			FileSystemInfo fileSystemInfo = new DirectoryInfo(GetAddonPath()).GetFiles().OrderBy((FileSystemInfo f) => f.CreationTime).FirstOrDefault();
			Logger.Log("Delete Path : " + fileSystemInfo.FullName);
			if (File.Exists(fileSystemInfo.FullName))
			{
				File.Delete(fileSystemInfo.FullName);
			}
		}

		/// <summary>
		/// Measures the latency to each server from GetServerUrls, sends the joined scores in a
		/// signed request, and maps the reply to a ServerRegion. An empty server list sets
		/// OfflineMode and returns a fixed string instead of a reply. An empty or error-like reply
		/// is retried once after three seconds, and if it fails again OfflineMode is set. The reply
		/// text is returned either way.
		/// </summary>
		public string FetchProductList()
		{
			string hostName;
			string text;
			List<string> list;
			string clientInfo = CacheCleaner.GetClientInfo();
			Logger.Log("SERVERS CLIENT : " + clientInfo);
			list = new List<string>();
			LoadStatus = "10.0.2";
			ServerRegionName = LoadStatus;
			try
			{
				serverList = CacheCleaner.GetServerUrls() ?? new List<string>();
			}
			catch (Exception)
			{
				serverList = new List<string>();
				Logger.Log("Error parsing SimBrief server list");
				OfflineMode = true;
			}
			if (serverList.Count == 0)
			{
				Logger.Log("Error parsing SimBrief server list");
				OfflineMode = true;
				return "2024-01-01 00:00:01";
			}
			// The host name is used only in log lines. An unknown prefix leaves it empty, is
			// logged only in Steam mode, and the server is still measured.
			foreach (string server in serverList)
			{
				if (server.ToLowerInvariant().StartsWith("https://simbrief.com/"))
				{
					hostName = "simbrief.com";
				}
				else if (server.ToLowerInvariant().StartsWith("https://mirror-one.example/"))
				{
					hostName = "mirror-one.example";
				}
				else if (server.ToLowerInvariant().StartsWith("https://mirror-two.example/"))
				{
					hostName = "mirror-two.example";
				}
				else if (server.ToLowerInvariant().StartsWith("https://mirror-three.example/"))
				{
					hostName = "mirror-three.example";
				}
				else if (server.ToLowerInvariant().StartsWith("https://mirror-four.example/"))
				{
					hostName = "mirror-four.example";
				}
				else if (server.ToLowerInvariant().StartsWith("https://mirror-five.example/"))
				{
					hostName = "mirror-five.example";
				}
				else if (server.ToLowerInvariant().StartsWith("https://mirror-six.example/"))
				{
					hostName = "mirror-six.example";
				}
				else
				{
					hostName = string.Empty;
					if (IsSteamInstall())
					{
						Logger.Log("host did not match known domains: " + server);
					}
				}
				try
				{
					double latency = NetworkLatency.MeasureLatency(server, 4);
					Logger.Log("Ping for host: " + hostName + " is " + latency + "ms");
					// Each score has the form server=latency, and scores are joined with "|", so
					// two servers give text such as "serverA=12|serverB=2147483647".
					list.Add($"{server}={latency}");
				}
				catch
				{
					Logger.Log("Error parsing host IP: " + hostName);
					// A failed measurement records int.MaxValue as the score, so the server still
					// appears in the request.
					list.Add(server + "=2147483647");
				}
			}
			text = string.Join("|", list);
			Logger.Log("Scores " + text, AppContext.Current2.IsSteamInstall(), false);
			string response = LicenseClient.SendSignedRequest(text);
			// A reply counts as failed when it is empty or contains any of four error texts,
			// compared without case. One retry follows after a three-second pause on the calling
			// thread.
			if (string.IsNullOrEmpty(response) || response.Contains("Not Found", StringComparison.OrdinalIgnoreCase) || response.Contains("GetStringMD5", StringComparison.OrdinalIgnoreCase) || response.Contains("OutOfMemory", StringComparison.OrdinalIgnoreCase) || response.Contains("Unable to load DLL", StringComparison.OrdinalIgnoreCase))
			{
				Thread.Sleep(3000);
				response = LicenseClient.SendSignedRequest(text);
			}
			Logger.Log("200 request ContentReceived : " + response, AppContext.Current2.IsSteamInstall(), false);
			if (string.IsNullOrEmpty(response) || response.Contains("Not Found", StringComparison.OrdinalIgnoreCase) || response.Contains("GetStringMD5", StringComparison.OrdinalIgnoreCase) || response.Contains("OutOfMemory", StringComparison.OrdinalIgnoreCase) || response.Contains("Unable to load DLL", StringComparison.OrdinalIgnoreCase))
			{
				Logger.Log("Error getting OFFLINE download server");
				OfflineMode = true;
			}
			// If OfflineMode is already true, whether set by this reply or before the call, the
			// mapping is skipped and the region is set to None.
			if (!OfflineMode)
			{
				// Eight reply texts map to regions; any other text gives None and is logged. No
				// case here sets Asia or Australia.
				switch (response)
				{
				case "FSLegacy_EUROPE":
					SetServerRegion(ServerRegion.Europe);
					break;
				case "FSLegacy_USA":
					SetServerRegion(ServerRegion.USA);
					break;
				case "FSLegacy_EUROPE2":
					SetServerRegion(ServerRegion.EuropeTwo);
					break;
				case "FSLegacy_EUROPE3":
					SetServerRegion(ServerRegion.EuropeThree);
					break;
				case "FSLegacy_OFFSETS":
					SetServerRegion(ServerRegion.Offsets);
					break;
				case "FSLegacy_BETA":
					SetServerRegion(ServerRegion.Beta);
					break;
				case "FSLegacy_USAWEST":
					SetServerRegion(ServerRegion.USAWest);
					break;
				case "FSLegacy_USAEAST":
					SetServerRegion(ServerRegion.USAEast);
					break;
				default:
					SetServerRegion(ServerRegion.None);
					Logger.Log("Model Name Manipulated -> " + response);
					break;
				}
				ServerRegionName = response;
				// A non-blank extra filter is pinged only for the log; it does not change the
				// region chosen above.
				if (!string.IsNullOrEmpty(AppContext.Current2.GetExtraFilter().Trim()))
				{
					Logger.Log("Getting Updates " + AppContext.Current2.GetExtraFilter());
					double latency2 = NetworkLatency.MeasureLatency(AppContext.Current2.GetExtraFilter().Trim(), 4);
					Logger.Log("Ping for host: " + AppContext.Current2.GetExtraFilter().Trim() + " is " + latency2 + "ms");
				}
				else
				{
					Logger.Log("No specific DOWNLOAD server. Downloading updates from: " + GetServerRegion());
				}
			}
			else
			{
				SetServerRegion(ServerRegion.None);
				Logger.Log("ERROR Downloading updates setting Custom modelname to NONE SERVER NAME --> None");
			}
			return response;
		}

		public static void EnsureDataDirectory()
		{
			// Directory.CreateDirectory does nothing when the folder already exists, so this can
			// be called repeatedly.
			Directory.CreateDirectory(GetDataRoot());
		}

		/// <summary>
		/// The count includes this process, so more than one LorviLio process means another copy is
		/// running. Startup is aborted by the exception after the toast.
		/// </summary>
		private static void EnsureSingleInstance()
		{
			if (Process.GetProcessesByName("LorviLio").Length <= 1)
			{
				return;
			}
			ToastNotifier.ShowToast(ResourceStrings.GetString(-489458538), "LorviLio Window is already running!", false);
			throw new InvalidOperationException("LorviLio Window is already running!");
		}

		/// <summary>
		/// Asks the license server whether this version and channel must update. "Public" is
		/// removed from the reply, so "truePublic" counts as "true". Only exactly "true" triggers
		/// the gate: the message is then shown on the UI thread, directly or through
		/// Dispatcher.Invoke, and an InvalidOperationException always follows to stop the caller. A
		/// null reply passes.
		/// </summary>
		public void EnforceVersionGate()
		{
			string text = GetAppVersion().ToString();
			ReleaseChannel currentChannel = GetChannel();
			string text2 = LicenseClient.QueryActivationField(text, currentChannel.ToString());
			try
			{
				text2 = text2?.Replace("Public", string.Empty);
			}
			catch
			{
			}
			if (text2 != "true")
			{
				return;
			}
			Dispatcher dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null)
			{
				MessageBox.Show("There is a new version of the EVDERIA Control Center that is required", "UPDATE", MessageBoxButton.OK, MessageBoxImage.Hand);
				throw new InvalidOperationException("The EVDERIA Control Center has to be updated.");
			}
			if (dispatcher.CheckAccess())
			{
				MessageBox.Show("There is a new version of the EVDERIA Control Center that is required", "UPDATE", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			else
			{
				dispatcher.Invoke(delegate
				{
					MessageBox.Show("There is a new version of the EVDERIA Control Center that is required", "UPDATE", MessageBoxButton.OK, MessageBoxImage.Hand);
				});
			}
			throw new InvalidOperationException("The EVDERIA Control Center has to be updated.");
		}

		/// <summary>
		/// Creates a folder named by a new GUID under GetTempPath; if that name already exists, a
		/// second GUID is used.
		/// </summary>
		private string CreateTempWorkFolder()
		{
			string folder = FileUtilities.CombinePath(GetTempPath(), Guid.NewGuid().ToString());
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			else
			{
				folder = FileUtilities.CombinePath(GetTempPath(), Guid.NewGuid().ToString());
				Directory.CreateDirectory(folder);
			}
			Logger.Log("Local Directory Created : ", AppContext.Current2.IsSteamInstall(), false);
			return folder;
		}

		/// <summary>
		/// Reads three Utils.ini keys into the folder fields: InstalledDir into the store folder,
		/// EVDERIAToDeleteAfterUpdate into the Steam folder, and SBAircraftToDeleteAfterUpdate into
		/// the single folder. A missing file is created with placeholder lines when the root folder
		/// exists, and all three fields become empty. A missing key appends a placeholder line and
		/// uses an empty value. Errors are logged, not thrown.
		/// </summary>
		private void LoadUtilsSettings()
		{
			try
			{
				if (GetSelectedSim() == null || GetSelectedSim().GetRootFolder() == null)
				{
					return;
				}
				string text = Path.Combine(GetSelectedSim().GetRootFolder().FullName, "Utils.ini");
				if (!File.Exists(text))
				{
					if (GetSelectedSim() == null)
					{
						return;
					}
					if (Directory.Exists(GetSelectedSim().GetRootFolder().FullName))
					{
						File.Create(text).Dispose();
						string[] contents = new string[4] { "[Utils]", "KUNZITE_MANAGER_UPDATED=undefined", "LorviLio_UPDATED=undefined", "EVDERIA_UPDATED=undefined" };
						File.WriteAllLines(text, contents);
					}
					SetSingleFolder(string.Empty);
					SetSteamFolder(string.Empty);
					SetStoreFolder(string.Empty);
					return;
				}
				string text2 = FileUtilities.ReadKeyValue("InstalledDir", text);
				string text3 = FileUtilities.ReadKeyValue("EVDERIAToDeleteAfterUpdate", text);
				string text4 = FileUtilities.ReadKeyValue("SBAircraftToDeleteAfterUpdate", text);
				if (text2 == null)
				{
					using (StreamWriter streamWriter = File.AppendText(text))
					{
						streamWriter.WriteLine("KUNZITE_MANAGER_UPDATED=undefined");
					}
					text2 = string.Empty;
				}
				if (text3 == null)
				{
					using (StreamWriter streamWriter2 = File.AppendText(text))
					{
						streamWriter2.WriteLine("LorviLio_UPDATED=undefined");
					}
					text3 = string.Empty;
				}
				if (text4 == null)
				{
					using (StreamWriter streamWriter3 = File.AppendText(text))
					{
						streamWriter3.WriteLine("EVDERIA_UPDATED=undefined");
					}
					text4 = string.Empty;
				}
				SetSingleFolder(text4);
				SetSteamFolder(text3);
				SetStoreFolder(text2);
			}
			catch (Exception)
			{
				Logger.Log("The file could not be appended to");
			}
		}

		public static void SetDocumentsOverride(string value)
		{
			documentsOverride = value;
		}

		public static void SetLocalAppDataOverride(string value)
		{
			localAppDataOverride = value;
		}

		public static void SetDesktopOverride(string value)
		{
			desktopOverride = value;
		}

		public static void SetActiveProfileName(string value)
		{
			ActiveProfileName = value;
		}

		/// <summary>
		/// Compares kinds only, so two different objects of the same kind count as the selection.
		/// The caller must first check that a simulator is selected.
		/// </summary>
		private bool IsSelectedSimulator(Simulators simulator)
		{
			return simulator.GetKind() == GetSelectedSim().GetKind();
		}
	}
}
