/*
 * Runs a launcher's startup screen. It picks a random background image and places the logo to
 * match, then runs a long startup sequence on a thread-pool thread and reports progress through
 * bindable properties. StartInBackground hands RunStartupAsync to Task.Run, so every UI action
 * (progress updates, message boxes, the download window) goes through the stored Dispatcher. The
 * sequence loads the product catalog, then picks and initializes a simulator. It then checks
 * online for a newer launcher build, loads aircraft and addon records, applies server versions to
 * products, validates simulator files and may start file syncing. Missing products or a missing
 * simulator show an error box and throw InvalidOperationException; most other failures are logged
 * and startup goes on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Data.SQLite;
using System.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace Launcher
{
	internal sealed class UpdateViewModel : ViewModelBase
	{
		public static bool IsFirstRun;

		private string backgroundImageUri;

		/// <summary>
		/// Running total of the steps added by AdvanceProgress. It is never reset, so each call
		/// moves the bar forward, and one step counts as one percent.
		/// </summary>
		private int progressSteps;

		/// <summary>
		/// Label for the latest step, which UpdateProgress joins with the percentage to build
		/// ProgressText.
		/// </summary>
		private string progressMessage;

		private Thickness imageMargin;

		private ImageSource logo;

		private double progress;

		private string progressText;

		private readonly Dispatcher dispatcher;

		public UpdateViewModel(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
			// The background and logo are chosen in the constructor, so they are set before
			// StartInBackground can ever run.
			LoadBackground();
		}

		public string BackgroundImageUri
		{
			get
			{
				return backgroundImageUri;
			}
			set
			{
				backgroundImageUri = value;
				OnPropertyChanged(ResourceStrings.GetString(-489432589));
			}
		}

		public Dispatcher Dispatcher
		{
			get
			{
				return dispatcher;
			}
		}

		public double Progress
		{
			get
			{
				return progress;
			}
			set
			{
				// Only a real change raises a notification, so a repeated value from
				// UpdateProgress does not refresh the binding; the image properties notify on
				// every set.
				if (progress != value)
				{
					progress = value;
					OnPropertyChanged(ResourceStrings.GetString(-489430685));
				}
			}
		}

		public string ProgressText
		{
			get
			{
				return progressText;
			}
			set
			{
				if (progressText != value)
				{
					progressText = value;
					OnPropertyChanged(ResourceStrings.GetString(-489430702));
				}
			}
		}

		public Thickness ImageMargin
		{
			get
			{
				return imageMargin;
			}
			set
			{
				imageMargin = value;
				OnPropertyChanged(ResourceStrings.GetString(-489430719));
			}
		}

		public ImageSource Logo
		{
			get
			{
				return logo;
			}
			set
			{
				logo = value;
				OnPropertyChanged(ResourceStrings.GetString(-489430721));
			}
		}

		/// <summary>
		/// Runs the sequence on a thread-pool thread. The returned task faults with the
		/// InvalidOperationException thrown when no products or no installed simulator are found.
		/// </summary>
		public Task StartInBackground()
		{
			return Task.Run(RunStartupAsync);
		}

		private void LoadBackground()
		{
			try
			{
				// Picks a random file from a folder under the data root; an empty or whitespace
				// result leaves the background URI empty.
				string backgroundFile = FileUtilities.PickRandomFile(Path.Combine(AddonManager.GetDataRoot(), ResourceStrings.GetString(-489462281), ResourceStrings.GetString(-489462275), ResourceStrings.GetString(-489430750)));
				BackgroundImageUri = string.IsNullOrWhiteSpace(backgroundFile) ? string.Empty : backgroundFile;
				string value = string.IsNullOrWhiteSpace(backgroundFile) ? string.Empty : Path.GetFileName(backgroundFile);
				// The file name alone decides the logo: one text in it selects the alternate logo
				// image and another moves the logo down. For example, a name with the second text
				// puts the logo at top 525 instead of 65, while left stays at 387.
				bool useAlternateLogo = value.Contains(ResourceStrings.GetString(-489430754), StringComparison.OrdinalIgnoreCase);
				bool moveLogoDown = value.Contains(ResourceStrings.GetString(-489430780), StringComparison.OrdinalIgnoreCase);
				// Builds the logo URI as an absolute URI from a fixed prefix, the assembly name
				// and one of two suffixes.
				string uriString = (useAlternateLogo ? (ResourceStrings.GetString(-489465379) + AddonManager.AssemblyName + ResourceStrings.GetString(-489430561)) : (ResourceStrings.GetString(-489465379) + AddonManager.AssemblyName + ResourceStrings.GetString(-489430774)));
				Logo = new BitmapImage(new Uri(uriString, UriKind.Absolute));
				ImageMargin = ((moveLogoDown ? new Thickness(387.0, 525.0, 0.0, 0.0) : new Thickness(387.0, 65.0, 0.0, 0.0)));
			}
			catch (Exception ex)
			{
				Logger.Log(ResourceStrings.GetString(-489430621));
				// Failures are only logged, and properties set before the exception keep their
				// values. The null-conditional makes the second argument false when no application
				// context exists.
				Logger.Log(ex.ToString(), (AppContext.Current2?.IsSteamInstall()).GetValueOrDefault(), false);
			}
		}

		public async Task RunStartupAsync()
		{
			// Steps map one-to-one to percent. Without servers the calls below total 77 (65 before
			// the server list, then 1, 1 and 10). Each server adds 2 more, and UpdateProgress caps
			// the result at 100.
			AdvanceProgress(5, ResourceStrings.GetString(-489427859));
			AdvanceProgress(5, ResourceStrings.GetString(-489427878));
			AppContext.Current2.Products = ProductCatalog.LoadProducts();
			// A null or empty catalog is fatal: an error box is shown on the UI thread, and the
			// throw ends startup and faults the task returned by StartInBackground.
			if (AppContext.Current2.Products == null || AppContext.Current2.Products.Count == 0)
			{
				Logger.Log(ResourceStrings.GetString(-489427908));
				Dispatcher.Invoke(() =>
				{
					MessageBox.Show(ResourceStrings.GetString(-489428382), ResourceStrings.GetString(-489428311), MessageBoxButton.OK, MessageBoxImage.Hand);
				});
				throw new InvalidOperationException(ResourceStrings.GetString(-489427955));
			}
			// Session refresh and channel permissions need the server, so offline mode skips them.
			if (!AppContext.Current2.OfflineMode)
			{
				LicenseClient.RefreshSession();
				AppContext.Current2.SetAllowedChannels(CacheCleaner.GetAllowedChannels());
			}
			// The catalog is marked ready only after the products have passed the empty check
			// above.
			AddonManager.CatalogReady = true;
			AdvanceProgress(5, ResourceStrings.GetString(-489427776));
			AppContext.Current2.LoadSimulators();
			AppContext.Current2.EnsureSimulatorSelected();
			AdvanceProgress(5, ResourceStrings.GetString(-489427776));
			AppContext.Current2.FetchProductList();
			AdvanceProgress(5, ResourceStrings.GetString(-489427782));
			// With no simulator selected, the first installed one is chosen in the fixed order V4,
			// V5, MSFS, MSFS 2024. If none is installed, startup stops with an error box and an
			// exception.
			if (AppContext.Current2.GetSelectedSim() == null)
			{
				if (AppContext.Current2.V4Simulator.IsInstalled())
				{
					AppContext.Current2.SetSelectedSim(AppContext.Current2.V4Simulator);
				}
				else if (AppContext.Current2.V5Simulator.IsInstalled())
				{
					AppContext.Current2.SetSelectedSim(AppContext.Current2.V5Simulator);
				}
				else if (AppContext.Current2.MsfsSimulator.IsInstalled())
				{
					AppContext.Current2.SetSelectedSim(AppContext.Current2.MsfsSimulator);
				}
				else if (AppContext.Current2.Msfs2024Simulator.IsInstalled())
				{
					AppContext.Current2.SetSelectedSim(AppContext.Current2.Msfs2024Simulator);
				}
				else
				{
					Logger.Log(ResourceStrings.GetString(-489427812));
					Dispatcher.Invoke(() =>
					{
						MessageBox.Show(ResourceStrings.GetString(-489427596), ResourceStrings.GetString(-489428311), MessageBoxButton.OK, MessageBoxImage.Hand);
					});
					throw new InvalidOperationException(ResourceStrings.GetString(-489427119));
				}
			}
			// The selected simulator is initialized first, and then V4 and V5 are initialized
			// whichever one is selected.
			AppContext.Current2.GetSelectedSim().Initialize();
			AdvanceProgress(5, ResourceStrings.GetString(-489427197));
			AppContext.Current2.V4Simulator.Initialize();
			AdvanceProgress(5, ResourceStrings.GetString(-489426965));
			AppContext.Current2.V5Simulator.Initialize();
			AdvanceProgress(5, ResourceStrings.GetString(-489426965));
			// The version gate, update check, package update and product reload below run only in
			// online mode.
			if (!AppContext.Current2.OfflineMode)
			{
				// CheckForUpdate catches and logs its own failures, so a bad update response never
				// stops startup.
				AppContext.Current2.EnforceVersionGate();
				CheckForUpdate();
			}
			if (!AppContext.Current2.OfflineMode)
			{
				AppContext.Current2.GetSettings().CheckForUpdates();
			}
			if (!AppContext.Current2.OfflineMode)
			{
				// Online, products are read again after the update steps, with the same fatal
				// check as the first load.
				AppContext.Current2.Products = ProductCatalog.LoadProducts();
				if (AppContext.Current2.Products == null || AppContext.Current2.Products.Count == 0)
				{
					Logger.Log(ResourceStrings.GetString(-489427007));
					Dispatcher.Invoke(() =>
					{
						MessageBox.Show(ResourceStrings.GetString(-489428382), ResourceStrings.GetString(-489428311), MessageBoxButton.OK, MessageBoxImage.Hand);
					});
					throw new InvalidOperationException(ResourceStrings.GetString(-489427955));
				}
			}
			// The resource and file lists replace the context's values only when they are not
			// null, so a failed read keeps any earlier lists.
			List<AircraftInstaller2> resourceItems = AircraftDatabase.GetAllRecords();
			if (resourceItems != null)
			{
				AppContext.Current2.ResourceItems = resourceItems;
			}
			AdvanceProgress(5, ResourceStrings.GetString(-489426965));
			List<AircraftPackage> fileItems = AircraftDatabase.GetFleet();
			if (fileItems != null)
			{
				AppContext.Current2.FileItems = fileItems;
			}
			AdvanceProgress(5, ResourceStrings.GetString(-489427339));
			AdvanceProgress(5, ResourceStrings.GetString(-489427356));
			AdvanceProgress(5, ResourceStrings.GetString(-489427349));
			// Addons fall back to an empty list, so the context never holds null addons when
			// ApplyDisabledFlags runs next.
			AppContext.Current2.Addons = AircraftDatabase.GetEntries() ?? new List<SyncState>();
			AppContext.Current2.ApplyDisabledFlags();
			// The library kind is loaded only when at least one of the two MSFS simulators is
			// installed.
			if (AppContext.Current2.MsfsSimulator.IsInstalled() || AppContext.Current2.Msfs2024Simulator.IsInstalled())
			{
				AppContext.Current2.LoadLibraryKind();
			}
			AdvanceProgress(5, ResourceStrings.GetString(-489427384));
			if (!AppContext.Current2.OfflineMode)
			{
				AppContext.Current2.GetChannel();
				AddonManager.ReleaseChannel channel = AppContext.Current2.GetChannel();
				// Server data for the current channel sets each matching product's latest server
				// version and availability. A product matches when its ProductNumber equals the
				// server's protocol mode. Each server adds 2 steps whether or not any product
				// matches.
				List<ServerInfo> servers = LicenseClient.LoadServerList(channel.ToString());
				if (servers != null)
				{
					foreach (ServerInfo server in servers)
					{
						AdvanceProgress(2, ResourceStrings.GetString(-489427438));
						foreach (Product product in AppContext.Current2.Products.Where((Product p) => p.ProductNumber == server.GetProtocolMode()))
						{
							product.LatestServerVersion = server.ServerVersion;
							product.IsAvailable = server.GetSecureFlag();
						}
					}
				}
				else
				{
					// With no server list the products keep their earlier values and only a log
					// line is written.
					Logger.Log(ResourceStrings.GetString(-489427441));
				}
			}
			AdvanceProgress(1, ResourceStrings.GetString(-489427233));
			// Both MSFS simulators, and the selected simulator if it is enabled, are switched off
			// before file validation and syncing.
			if (AppContext.Current2.MsfsSimulator.IsInstalled())
			{
				AppContext.Current2.MsfsSimulator.SetEnabled(enable: false);
			}
			if (AppContext.Current2.Msfs2024Simulator.IsInstalled())
			{
				AppContext.Current2.Msfs2024Simulator.SetEnabled(enable: false);
			}
			if (AppContext.Current2.GetSelectedSim().IsEnabled())
			{
				AppContext.Current2.GetSelectedSim().SetEnabled(enable: false);
			}
			ValidateSimulatorFile(AppContext.Current2.MsfsSimulator);
			ValidateSimulatorFile(AppContext.Current2.Msfs2024Simulator);
			Logger.Log(ResourceStrings.GetString(-489427249) + AppContext.Current2.GetChannel());
			AdvanceProgress(1, ResourceStrings.GetString(-489427233));
			// The availability state is recomputed from the products only when the selected
			// simulator needs an update or a repair.
			if (AppContext.Current2.GetSelectedSim().NeedsUpdate() || AppContext.Current2.GetSelectedSim().NeedsRepair())
			{
				AppContext.Current2.SetAvailabilityState(AppContext.Current2.GetAvailabilityFromProducts());
			}
			try
			{
				// Syncing runs only when auto-sync is on for at least one MSFS simulator and
				// neither of the two named processes is running. Otherwise this block does
				// nothing.
				string firstProcessName = ResourceStrings.GetString(-489440680);
				string secondProcessName = ResourceStrings.GetString(-489487268);
				Process[] firstProcesses = Process.GetProcessesByName(firstProcessName);
				Process[] secondProcesses = Process.GetProcessesByName(secondProcessName);
				if (AppContext.Current2.MsfsSimulator.IsAutoSyncEnabled() || AppContext.Current2.Msfs2024Simulator.IsAutoSyncEnabled())
				{
					if (firstProcesses.Length == 0 && secondProcesses.Length == 0)
					{
						try
						{
							// A failed SimConnect file write is only logged. Syncing still goes ahead.
							CacheCleaner.WriteLocalSimXmlFile(AppContext.Current2.IsRefreshing());
						}
						catch (Exception ex)
						{
							Logger.Log(ResourceStrings.GetString(-489428986));
							Logger.Log(ResourceStrings.GetString(-489428758) + ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
						}
						if (AppContext.Current2.MsfsSimulator.IsAutoSyncEnabled())
						{
							// Single runs the full sync, Store syncs the secondary files and
							// Steam the primary files. Any other source syncs nothing.
							if (AppContext.Current2.GetPrimarySource() != AddonManager.InstallSource.Single)
							{
								if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Store)
								{
									InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
								}
								if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Steam)
								{
									InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
								}
							}
							else
							{
								InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
							}
						}
						// MSFS 2024 follows the same three-way choice but reads its source from
						// GetStoreSource instead of GetPrimarySource.
						if (AppContext.Current2.Msfs2024Simulator.IsAutoSyncEnabled())
						{
							if (AppContext.Current2.GetStoreSource() != AddonManager.InstallSource.Single)
							{
								if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Store)
								{
									InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
								}
								if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Steam)
								{
									InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
								}
							}
							else
							{
								InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure in the process lookup or in syncing is logged, and startup continues
				// to the config watcher.
				Logger.Log(ResourceStrings.GetString(-489427294));
				Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
			}
			SimLauncher.StartWatchingConfig();
			// The config watcher starts before the final 10 steps are added.
			AdvanceProgress(10, ResourceStrings.GetString(-489430660));
		}

		/// <summary>
		/// Can be called from any thread. The counter and message change on the caller's thread,
		/// then UpdateProgress runs directly on the UI thread or through a blocking
		/// Dispatcher.Invoke, so the caller waits until the properties are updated.
		/// </summary>
		private void AdvanceProgress(int steps, string message)
		{
			progressSteps += steps;
			progressMessage = message ?? string.Empty;
			if (Dispatcher.CheckAccess())
			{
				UpdateProgress();
				return;
			}
			Dispatcher.Invoke(UpdateProgress);
		}

		private void UpdateProgress()
		{
			// Dividing the steps by 100 and multiplying by 100 leaves the step count as the
			// percent: 65 steps give 65.0, and a total of 101 is capped at 100.
			double percent = (double)progressSteps / 100.0 * 100.0;
			if (percent > 100.0)
			{
				percent = 100.0;
			}
			Progress = percent;
			// ProgressText is the message, a literal, the whole-number percent and a closing
			// literal; the cast truncates, so 65.0 shows as 65.
			DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(4, 2);
			handler.AppendFormatted(progressMessage);
			handler.AppendLiteral(ResourceStrings.GetString(-489430923));
			handler.AppendFormatted<int>((int)Progress);
			handler.AppendLiteral(ResourceStrings.GetString(-489430917));
			ProgressText = handler.ToStringAndClear();
		}

		private void CheckForUpdate()
		{
			try
			{
				AddonManager.ReleaseChannel channel = AppContext.Current2.GetChannel();
				// The channel name is taken before the range check, so a valid channel is sent to
				// the server under its enum name.
				string channelName = channel.ToString();
				channel = AppContext.Current2.GetChannel();
				// A stored channel outside Beta..Public falls back to Public, and the reset is written
				// back so later GetChannel calls agree.
				if (channel < AddonManager.ReleaseChannel.Beta || channel > AddonManager.ReleaseChannel.Public)
				{
					channelName = ResourceStrings.GetString(-489455835);
					AppContext.Current2.SetChannel(AddonManager.ReleaseChannel.Public);
					AppContext.Current2.SyncReleaseChannel();
					Logger.Log(ResourceStrings.GetString(-489430941));
				}
				string[] array = LicenseClient.FetchProductLines(channelName);
				// A single returned entry that contains the given text is treated as one
				// comma-separated line and split into fields.
				if (array != null && array.Length == 1 && array[0].Contains(ResourceStrings.GetString(-489479361)))
				{
					array = array[0].Split(',');
				}
				// At least three fields with a non-blank first one are needed: package path, mode
				// and latest version. Anything less is logged and the check ends.
				if (array == null || array.Length < 3 || string.IsNullOrWhiteSpace(array[0]))
				{
					Logger.Log(ResourceStrings.GetString(-489430968));
					return;
				}
				// A first field containing any of three given texts is logged in the same way as a
				// bad response, and no prompt follows.
				if (array[0].Contains(ResourceStrings.GetString(-489450571), StringComparison.OrdinalIgnoreCase) || array[0].Contains(ResourceStrings.GetString(-489431030), StringComparison.OrdinalIgnoreCase) || array[0].Contains(ResourceStrings.GetString(-489463889), StringComparison.OrdinalIgnoreCase))
				{
					Logger.Log(ResourceStrings.GetString(-489430968));
				}
				else
				{
					string packagePath = array[0];
					string mode = array[1];
					string latestVersionText = array[2];
					// Version.Parse throws on malformed text; the outer catch logs it and no
					// prompt is shown.
					Version latestVersion = Version.Parse(latestVersionText);
					Version appVersion = AppContext.Current2?.GetAppVersion();
					string registryVersionText = RegistryHelper.ReadRegistryString(AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489457340), ResourceStrings.GetString(-489479982));
					Version version = appVersion;
					Version registryVersion;
					// The version compared is the lower of the app version and a parseable
					// registry version, or whichever one exists. For example, app 2.3.0 with
					// registry 2.1.0 uses 2.1.0, so a latest version of 2.2.0 still prompts.
					if (!string.IsNullOrWhiteSpace(registryVersionText) && Version.TryParse(registryVersionText, out registryVersion))
					{
						if (version == null)
						{
							version = registryVersion;
						}
						else if (registryVersion.CompareTo(version) < 0)
						{
							version = registryVersion;
						}
					}
					// With neither version known there is nothing to compare, so only a log line
					// is written.
					if (version == null)
					{
						Logger.Log(ResourceStrings.GetString(-489430800));
					}
					else
					{
						DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(72, 5);
						handler.AppendLiteral(ResourceStrings.GetString(-489430895));
						handler.AppendFormatted(latestVersion);
						handler.AppendLiteral(ResourceStrings.GetString(-489452553));
						handler.AppendFormatted(channelName);
						handler.AppendLiteral(ResourceStrings.GetString(-489480228));
						handler.AppendLiteral(ResourceStrings.GetString(-489430152));
						handler.AppendFormatted(appVersion);
						handler.AppendLiteral(ResourceStrings.GetString(-489430167));
						handler.AppendFormatted(string.IsNullOrWhiteSpace(registryVersionText) ? ResourceStrings.GetString(-489430201) : registryVersionText);
						handler.AppendLiteral(ResourceStrings.GetString(-489430195));
						handler.AppendFormatted(version);
						handler.AppendLiteral(ResourceStrings.GetString(-489485256));
						Logger.Log(handler.ToStringAndClear());
						// The prompt appears only when the compared version is strictly lower; an
						// equal or newer version does nothing.
						if (version.CompareTo(latestVersion) < 0)
						{
							DefaultInterpolatedStringHandler handler2 = new DefaultInterpolatedStringHandler(28, 2);
							handler2.AppendLiteral(ResourceStrings.GetString(-489430216));
							handler2.AppendFormatted(version);
							handler2.AppendLiteral(ResourceStrings.GetString(-489430225));
							handler2.AppendFormatted(latestVersion);
							Logger.Log(handler2.ToStringAndClear());
							PromptForUpdate(packagePath, latestVersionText, channelName, mode);
						}
					}
				}
			}
			catch (Exception ex)
			{
				DefaultInterpolatedStringHandler handler3 = new DefaultInterpolatedStringHandler(26, 1);
				handler3.AppendLiteral(ResourceStrings.GetString(-489430258));
				handler3.AppendFormatted(ex);
				Logger.Log(handler3.ToStringAndClear());
			}
		}

		/// <summary>
		/// The mode field decides the prompt. One value asks Yes/No, but on the first run shows
		/// only a toast. A second value shows an OK box and then opens the download window without
		/// asking. Any other mode does nothing.
		/// </summary>
		private void PromptForUpdate(string packagePath, string version, string channel, string mode)
		{
			if (mode == ResourceStrings.GetString(-489459709))
			{
				if (!AppContext.Current2.IsFirstRun())
				{
					// Dispatcher.Invoke blocks the startup thread until the box is closed, and
					// until any download window it opens has closed as well.
					Dispatcher.Invoke(() =>
					{
						if (MessageBox.Show(ResourceStrings.GetString(-489427647), ResourceStrings.GetString(-489427462), MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
						{
							ShowDownloadWindow(packagePath);
						}
					});
					return;
				}
				ToastNotifier.ShowToast(ResourceStrings.GetString(-489430033), ResourceStrings.GetString(-489430073), false);
				return;
			}
			if (mode == ResourceStrings.GetString(-489487386))
			{
				Dispatcher.Invoke(() =>
				{
					MessageBox.Show(ResourceStrings.GetString(-489427499), ResourceStrings.GetString(-489427854), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					ShowDownloadWindow(packagePath);
				});
			}
		}

		private void ShowDownloadWindow(string packagePath)
		{
			// The window is created on the application dispatcher, and ShowDialog keeps the
			// calling thread waiting until the window closes.
			Application.Current.Dispatcher.Invoke(() =>
			{
				DownloadWindow downloadWindow = new DownloadWindow(packagePath);
				Window mainWindow = Application.Current.MainWindow;
				if (mainWindow != null)
				{
					// Centers the download window on the main window. For example, a main window
					// at left 100 with width 1000 and a 400-wide download window gives left 100 +
					// (1000 − 400) / 2 = 400. Without a main window the default position stays.
					double left = mainWindow.Left + (mainWindow.Width - downloadWindow.Width) / 2.0;
					double top = mainWindow.Top + (mainWindow.Height - downloadWindow.Height) / 2.0;
					downloadWindow.Left = left;
					downloadWindow.Top = top;
				}
				downloadWindow.ShowDialog();
			});
		}

		/// <summary>
		/// Accepts install state changes and ignores them.
		/// </summary>
		public override void SetInstallState(AddonManager.InstallState status)
		{
		}

		/// <summary>
		/// Checks one file in a simulator's install folder and deletes it when its first non-blank
		/// line does not start with the expected token.
		/// </summary>
		private void ValidateSimulatorFile(Simulators simulator)
		{
			try
			{
				// Disabled or uninstalled simulators, and those without a usable install
				// directory, are skipped.
				if (!simulator.IsEnabled() || !simulator.IsInstalled())
				{
					return;
				}
				if (simulator.GetInstallDirectory() == null || string.IsNullOrWhiteSpace(simulator.GetInstallDirectory().FullName))
				{
					return;
				}
				string path = Path.Combine(simulator.GetInstallDirectory().FullName, ResourceStrings.GetString(-489430432));
				// A missing file is only logged, and nothing is created in its place.
				if (!File.Exists(path))
				{
					Logger.Log(ResourceStrings.GetString(-489430434) + simulator.SimName + ResourceStrings.GetString(-489430483) + path);
					return;
				}
				// ReadLines reads lazily, so reading stops at the first non-blank line.
				string firstLine = File.ReadLines(path).FirstOrDefault((string line) => !string.IsNullOrWhiteSpace(line));
				// A file that is empty or holds only blank lines counts as invalid, so it is
				// logged and deleted.
				if (firstLine == null)
				{
					DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(78, 2);
					handler.AppendLiteral(ResourceStrings.GetString(-489430499));
					handler.AppendFormatted(simulator.SimName);
					handler.AppendLiteral(ResourceStrings.GetString(-489430483));
					handler.AppendFormatted(path);
					handler.AppendLiteral(ResourceStrings.GetString(-489430291));
					Logger.Log(handler.ToStringAndClear());
					File.Delete(path);
					return;
				}
				// The first token, split on spaces and tabs with empty entries dropped, must equal
				// the expected value, ignoring case; otherwise the file is logged and deleted. A
				// line that starts with a tab and then the expected word passes.
				if (!string.Equals(ArrayHelpers.FirstOrDefault(firstLine.Split(new char[2] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)), ResourceStrings.GetString(-489430328), StringComparison.OrdinalIgnoreCase))
				{
					DefaultInterpolatedStringHandler handler2 = new DefaultInterpolatedStringHandler(80, 2);
					handler2.AppendLiteral(ResourceStrings.GetString(-489430499));
					handler2.AppendFormatted(simulator.SimName);
					handler2.AppendLiteral(ResourceStrings.GetString(-489430483));
					handler2.AppendFormatted(path);
					handler2.AppendLiteral(ResourceStrings.GetString(-489430338));
					Logger.Log(handler2.ToStringAndClear());
					File.Delete(path);
				}
			}
			catch (Exception ex)
			{
				// Any IO failure, including a failed delete, is logged with the simulator name;
				// the null-conditional keeps a null simulator from throwing again here.
				DefaultInterpolatedStringHandler handler3 = new DefaultInterpolatedStringHandler(58, 2);
				handler3.AppendLiteral(ResourceStrings.GetString(-489430373));
				handler3.AppendFormatted(simulator?.SimName);
				handler3.AppendLiteral(ResourceStrings.GetString(-489477975));
				handler3.AppendFormatted(ex);
				Logger.Log(handler3.ToStringAndClear());
			}
		}
	}
}
