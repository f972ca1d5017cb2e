/*
 * Starts the WPF launcher and decides how this process should run. The constructor hooks global
 * exception logging and builds a dependency-injection container of windows and view models.
 * OnStartup applies folder and profile overrides from "switch:value" command-line arguments and
 * logs diagnostics. It then runs a startup flow that ends in one of four results: continue, run in
 * the background, exit after starting an elevated copy, or exit because another copy is running.
 * When startup continues, it validates a GUID from the product context and shows a splash window
 * while UpdateViewModel works. It then replaces the splash with MainWindow2 as the application's
 * MainWindow.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace Launcher
{
    public sealed partial class LauncherApplication : Application
    {
        /// <summary>
        /// Built once at the end of the constructor. Every singleton registered in it lives as long
        /// as the application, so each GetRequiredService call for one of them returns the same
        /// instance.
        /// </summary>
        private readonly ServiceProvider services;

        public LauncherApplication()
        {
            // Runs before anything else in the constructor, so a failure later in construction or
            // startup still reaches the log through the AppDomain and task-scheduler hooks.
            RegisterGlobalExceptionHandlers(); // Global exception handling

            // Exceptions on the UI thread go to OnDispatcherUnhandledException, which shows them
            // to the user and shuts the application down.
            DispatcherUnhandledException += OnDispatcherUnhandledException;

            // This local shadows the field of the same name; the field is only assigned from it
            // through this.services once registration is done.
            var services = new ServiceCollection();

            // Dispatcher.CurrentDispatcher is read when the view model is resolved, not here, so
            // it picks up the dispatcher of the resolving thread. OnStartup resolves it on the UI
            // thread.
            services.AddTransient<UpdateViewModel>(provider => new UpdateViewModel(Dispatcher.CurrentDispatcher));
            services.AddSingleton<SplashWindow>();
            // The first request creates the window with the singleton MainViewModel as its
            // DataContext; later requests return that same window.
            services.AddSingleton<MainWindow2>(provider =>
            {
                var window = new MainWindow2
                {
                    DataContext = provider.GetRequiredService<MainViewModel>()
                };
                return window;
            });
            services.AddSingleton<MainViewModel>();
            services.AddSingleton<MessageListViewModel>();
            services.AddSingleton<ProductListViewModel>();
            services.AddSingleton<ConfigService>();
            services.AddSingleton<LiveryBrowserViewModel>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<PackageListViewModel>();
            // Each message item is built from its SyncState, so the container holds the factory
            // that MessageListViewModel uses.
            services.AddSingleton<Func<SyncState, MessageItemViewModel>>(provider => message => new MessageItemViewModel(message));

            // The navigator gets view models through the factory registered below rather than
            // holding the container itself.
            services.AddSingleton<IViewNavigator, ViewNavigator>();
            // Resolves a view model from its type. GetRequiredService throws if the type is not
            // registered, and the cast throws if the registered object is not a ViewModelBase.
            services.AddSingleton<Func<Type, ViewModelBase>>(provider => type => (ViewModelBase)provider.GetRequiredService(type));

            this.services = services.BuildServiceProvider();
        }

        /// <summary>
        /// As an async void override, nothing awaits this method. The outer try/catch is what turns
        /// a startup failure into a message box and a shutdown. base.OnStartup is reached only
        /// after the main window is shown.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            try
            {
                var cmdArgs = Environment.GetCommandLineArgs();
                // Matching requires the colon, so the key "--setup-helper" does not match
                // "--setup-helper-file:C:\x". The longer key returns "C:\x".
                var hlpFile = GetArgumentValue(cmdArgs, "--setup-helper-file");
                if (!string.IsNullOrWhiteSpace(hlpFile))
                {
                    AddonManager.SetAppDataOverride(hlpFile);
                }
                var hlpFlag = GetArgumentValue(cmdArgs, "--setup-helper");
                if (!string.IsNullOrWhiteSpace(hlpFlag))
                {
                    AddonManager.SetDocumentsOverride(hlpFlag);
                }
                var helperFlag = GetArgumentValue(cmdArgs, "--file-helper");
                if (!string.IsNullOrWhiteSpace(helperFlag))
                {
                    AddonManager.SetLocalAppDataOverride(helperFlag);
                }
                var gpHelperFlag = GetArgumentValue(cmdArgs, "--group-policy-helper");
                if (!string.IsNullOrWhiteSpace(gpHelperFlag))
                {
                    AddonManager.SetDesktopOverride(gpHelperFlag);
                }
                
                // The profile name is read here but applied after the temp-path override. A blank
                // or absent value leaves the profile unchanged.
                var windowsUserOverride = GetArgumentValue(cmdArgs, "--windows-user");
                var installerFlag = GetArgumentValue(cmdArgs, "--installer");
                if (!string.IsNullOrWhiteSpace(installerFlag))
                {
                    AddonManager.SetTempPathOverride(installerFlag);
                }
                if (!string.IsNullOrWhiteSpace(windowsUserOverride))
                {
                    AddonManager.SetActiveProfileName(windowsUserOverride);
                }
                // Runs only after every override above has been applied, so it sees the final
                // locations.
                AddonManager.EnsureDataDirectory();
                
                try
                {
                    // A failure to register the forwarder is logged, and startup carries on
                    // without it.
                    ListenerRegistry.Register(new CallbackForwarder(message => Logger.Log(ResourceStrings.GetString(-489471730) + message)));
                }
                catch (Exception ex)
                {
                    Logger.Log("[WIN11-UPDATE] Failed to subscribe to UpdateCompleted event: " + ex.Message);
                }
                
                Logger.Log("Starting application initialization...", false, true);
                Logger.Log("=== System Diagnostic Information ===");
                var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                Logger.Log($"[DIAG] Build: Debug (WPF App)  Version: {ver}");
                Logger.Log("=== System Diagnostic Information ===");
                Logger.Log("appdatapath=" + System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                Logger.Log("documentpath=" + RegistryHelper2.GetUserSid());
                Logger.Log("processid=" + Process.GetCurrentProcess().Id);
                Logger.Log("windowsUserOverride=" + IsRunningElevated());
                Logger.Log("processpathpath=" + System.Environment.ProcessPath);
                Logger.Log("installfolder=" + AddonManager.GetAppDataPath());
                Logger.Log("allargs=" + string.Join(" ", Environment.GetCommandLineArgs()));
                if (!string.IsNullOrWhiteSpace(hlpFile))
                {
                    Logger.Log("install file=" + hlpFile);
                }
                if (!string.IsNullOrWhiteSpace(windowsUserOverride))
                { 
                    Logger.Log("windows user override=" + windowsUserOverride);
                }

            // Copies the locations AddonManager settled on into FolderPaths. This must come after
            // the overrides are applied; if it fails, the failure is logged and startup continues.
            try
            {
                FolderPaths.SetAppDataOverride(AddonManager.GetAppDataPath());
                FolderPaths.SetLocalAppDataOverride(AddonManager.GetLocalAppDataPath());
                FolderPaths.SetDocumentsOverride(AddonManager.GetDocumentsPath());
                FolderPaths.SetRegistryRootOverride(AddonManager.GetProfileFolder());
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489470875) + ex.Message);
            }

            try
            {
                CacheCleaner.CleanCache();
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489470902) + ex.Message);
            }

            Logger.Log(ResourceStrings.GetString(-489470950));
            // Both Relaunched and BlockedAnother end this process before any window is created.
            // Background and Continue go on to the same UI path below.
            var startupResult = await RunStartupFlowAsync();
            if (startupResult == StartupResult.Relaunched)
            {
                Logger.Log(ResourceStrings.GetString(-489470730));
                System.Windows.Application.Current.Shutdown();
                return;
            }
            if (startupResult == StartupResult.BlockedAnother)
            {
                Logger.Log(ResourceStrings.GetString(-489470786));
                System.Windows.Application.Current.Shutdown();
                return;
            }

            bool isBackgroundInstance = startupResult == StartupResult.Background;
            Logger.Log(ResourceStrings.GetString(-489470086));
            
            // The context is published through AppContext before Initialize runs. SetFirstRun
            // receives whether this is a background instance.
            AppContext.Current2 = new AddonManager();
            AppContext.Current2.SetFirstRun(isBackgroundInstance);
            Logger.Log($"[INSTANCE] UpdateRequiresElevation={AppContext.Current2.IsFirstRun()}, hasUpdate={isBackgroundInstance}", AppContext.Current2.IsSteamInstall(), false);
            
            AppContext.Current2.Initialize();

            // Validate GuidId early; fail fast if missing/invalid
            var guidStr = AppContext.Current2.GetInstalledPath();
            // TryParse fails on null, empty or malformed text, so any of these stops startup with
            // an error dialog before a window is shown.
            if (!System.Guid.TryParse(guidStr, out _))
            {
                Logger.Log("[STARTUP] GuidId invalid or missing: '" + guidStr + "'. Product context missing.", true, false);
                System.Windows.MessageBox.Show(
                    "Product context missing (GuidId). Please launch Control Center from the intended product or restore InstallInfo.xml.",
                    "Startup Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Initialize ViewModel 
            Logger.Log("Initializing main view model...");
            // Resolved here on the UI thread, so its captured dispatcher is the UI dispatcher.
            var mainVM = services.GetRequiredService<UpdateViewModel>();

            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string assemblyName = executingAssembly.GetName().Name;
            // A relative pack URI of the form "/AssemblyName;component/file.xaml". Merging it
            // before any window is created lets the windows resolve the styles it defines.
            var dict = new ResourceDictionary
            {
                Source = new Uri("/" + assemblyName + ";component/EvderiaControlsCss.xaml", UriKind.Relative)
            };
            Application.Current.Resources.MergedDictionaries.Add(dict);

            // Create the window
            var mainView = services.GetRequiredService<SplashWindow>();
            
            // The splash shows the progress of UpdateViewModel.
            mainView.DataContext = mainVM;
            
            // Show window based on launch mode
            if (isBackgroundInstance)
            {
                // Background mode: launch minimized
                mainView.WindowState = WindowState.Minimized;
            }
            else
            {
                // Normal mode: show window
                mainView.Show();
            }
            
            JobQueue.GetPendingJobs();

            // The splash, shown or minimized, stays up until the background work finishes. The
            // service window is only created after that.
            var updateTask = mainVM.StartInBackground();
            await updateTask;

            var serviceCenterWindow = services.GetRequiredService<MainWindow2>();
            // The splash, created first, is MainWindow until it closes; the pages and dialogs
            // read MainWindow for their width and centring, so it becomes this window.
            MainWindow = serviceCenterWindow;
            mainView.Close();
            // Shown on the taskbar so the window stays reachable once the splash is gone.
            serviceCenterWindow.ShowInTaskbar = true;
            serviceCenterWindow.Show();
            
            // Minimizing after Show keeps a background instance out of the way. The window still
            // exists and is still on the taskbar.
            if (isBackgroundInstance)
            {
                // Minimize the service center window too
                serviceCenterWindow.WindowState = WindowState.Minimized;
            }

            base.OnStartup(e);
            }
            catch (Exception initEx)
            {
                // The first entry records only the message; the second records the full exception
                // with its stack trace.
                Logger.Log($"Critical initialization error: {initEx.Message}");
                Logger.Log($"Critical initialization error: {initEx}", true, false);
                
                // Show user-friendly error and shutdown gracefully
                MessageBox.Show($"Application initialization failed:\n\n{initEx.Message}\n\nThe application will now exit.", 
                              "Startup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
            }
        }

        /// <summary>
        /// Picks one of four results. With the command-line flag and more than one matching
        /// process, it appends a UTC timestamp line to a signal file and returns BlockedAnother.
        /// With the flag and exactly one, it starts two fire-and-forget tasks and returns
        /// Background. Without the flag, it returns Relaunched if an elevated copy was started, and
        /// otherwise registers context menus and returns Continue. With the flag and zero matching
        /// processes, neither flag branch matches and the flow falls through to the relaunch path.
        /// </summary>
        private static async Task<StartupResult> RunStartupFlowAsync()
        {
            Logger.Log(ResourceStrings.GetString(-489471958));
            bool isPrimaryInstance = false;
            // The settings value is compared ignoring case. The result is only passed as the
            // second argument of later log calls.
            if (string.Equals(FileUtilities.ReadKeyValue(ResourceStrings.GetString(-489471976), AddonManager.GetSettingsFilePath()), ResourceStrings.GetString(-489471753), StringComparison.OrdinalIgnoreCase))
            {
                isPrimaryInstance = true;
            }

            try
            {
                // A schema failure is logged with its full exception, and the startup decision
                // goes ahead regardless.
                CacheCleaner.UpdateSchema();
                Logger.Log(ResourceStrings.GetString(-489471750));
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489471778));
                Logger.Log(ex.ToString());
            }

            bool hasFlag = Environment.GetCommandLineArgs().Any(arg => string.Equals(arg, ResourceStrings.GetString(-489471504), StringComparison.OrdinalIgnoreCase));
            // Counts every running process with this name, including this one when the name
            // matches it.
            int processCount = Process.GetProcessesByName(ResourceStrings.GetString(-489471849)).Length;

            if (hasFlag && processCount > 1)
            {
                try
                {
                    var dataFolder = Path.Combine(AddonManager.GetAppDataPath(), ResourceStrings.GetString(-489487235));
                    var signalFile = Path.Combine(dataFolder, ResourceStrings.GetString(-489471858));
                    Directory.CreateDirectory(dataFolder);
                    // Creating the folder first lets the append succeed on a first run. Each
                    // blocked start adds one line.
                    await File.AppendAllTextAsync(signalFile, DateTime.UtcNow.ToString() + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Logger.Log($"{ResourceStrings.GetString(-489471109)}{ex}");
                }

                Logger.Log(ResourceStrings.GetString(-489471166));
                Logger.Log($"{ResourceStrings.GetString(-489471205)}{Process.GetCurrentProcess().Id}{ResourceStrings.GetString(-489471231)}", isPrimaryInstance, false);
                return StartupResult.BlockedAnother;
            }

            if (hasFlag && processCount == 1)
            {
                Logger.Log(ResourceStrings.GetString(-489470980));
                Logger.Log($"{ResourceStrings.GetString(-489471026)}{processCount}", isPrimaryInstance, false);
                // Started without awaiting; the task runs on the thread pool while startup returns
                // Background.
                Task.Run(() =>
                {
                    try
                    {
                        SimLauncher.HandleFileChangedAsync(null, null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"{ResourceStrings.GetString(-489471518)}{ex}");
                    }
                });
                // Also not awaited. It logs before and after ExitWatcher finishes waiting, and
                // logs any exception instead of letting it go unobserved.
                Task.Run(async () =>
                {
                    try
                    {
                        Logger.Log(ResourceStrings.GetString(-489471875), isPrimaryInstance, false);
                        await new ExitWatcher().WaitForExitAsync();
                        Logger.Log(ResourceStrings.GetString(-489471916), isPrimaryInstance, false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"{ResourceStrings.GetString(-489471922)}{ex}");
                    }
                });
                return StartupResult.Background;
            }

            Logger.Log(ResourceStrings.GetString(-489471078));
            // When an elevated copy has been started, this process reports Relaunched so that
            // OnStartup shuts it down.
            if (TryRelaunchElevated())
            {
                return StartupResult.Relaunched;
            }

            try
            {
                RegisterContextMenu();
            }
            catch (Exception ex)
            {
                Logger.Log($"{ResourceStrings.GetString(-489471361)}{ex}");
            }

            return StartupResult.Continue;
        }

        /// <summary>
        /// Acts only when the process is not an administrator and at most one process of this name
        /// is running. It returns true only when Process.Start succeeded. If the path is blank,
        /// elevation is already in place or the start fails, it returns false, and startup
        /// continues in the current process.
        /// </summary>
        private static bool TryRelaunchElevated()
        {
            if (!IsRunningElevated() && Process.GetProcessesByName(ResourceStrings.GetString(-489471849)).Length <= 1)
            {
                var processPath = Environment.ProcessPath;
                if (string.IsNullOrWhiteSpace(processPath))
                {
                    Logger.Log(ResourceStrings.GetString(-489465603));
                    MessageBox.Show(ResourceStrings.GetString(-489465671), "Control Center", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var userSid = RegistryHelper2.GetUserSid();
                // The trailing backslash is trimmed because the value is wrapped in quotes. Under
                // Windows argument parsing, "C:\Temp\" followed by the closing quote would read as
                // an escaped quote rather than the end of the argument.
                var tempPath = Path.GetTempPath().TrimEnd('\\');

                // Skip(1) drops the executable path, which is argv[0]. Each remaining argument is
                // quoted for the command line before the folder values are appended.
                var args = string.Join(ResourceStrings.GetString(-489480228), Environment.GetCommandLineArgs().Skip(1).Select(QuoteArgument));
                args = args + ResourceStrings.GetString(-489465022) + appDataPath + "\"";
                args = args + ResourceStrings.GetString(-489465050) + documentsPath + "\"";
                args = args + ResourceStrings.GetString(-489465057) + localAppDataPath + "\"";
                args = args + ResourceStrings.GetString(-489464836) + desktopPath + "\"";
                // The SID pair is left out entirely when no SID was found.
                if (!string.IsNullOrWhiteSpace(userSid))
                {
                    args = args + ResourceStrings.GetString(-489464880) + userSid + "\"";
                }
                args = args + ResourceStrings.GetString(-489464908) + tempPath + "\"";

                Logger.Log(ResourceStrings.GetString(-489464915));
                Logger.Log(ResourceStrings.GetString(-489465221) + processPath);
                Logger.Log(ResourceStrings.GetString(-489465264) + args);

                if (RelaunchElevatedMinimal(processPath, args))
                {
                    Logger.Log(ResourceStrings.GetString(-489465269));
                    return true;
                }

                Logger.Log(ResourceStrings.GetString(-489465326));
                MessageBox.Show(ResourceStrings.GetString(-489465093), "Control Center", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }

        /// <summary>
        /// With UAC, a filtered token is not in the Administrators role until the process runs
        /// elevated, so this reports false for a normal start by an administrator.
        /// </summary>
        private static bool IsRunningElevated()
        {
            using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        enum StartupResult
        {
            Continue = 0,
            Background = 1,
            Relaunched = 2,
            BlockedAnother = 3
        }

        /// <summary>
        /// The "runas" verb only works through the shell, which is why UseShellExecute is true. A
        /// declined UAC prompt surfaces as a Win32Exception and yields false. True means only that
        /// the process was started.
        /// </summary>
        private static bool RelaunchElevatedMinimal(string? processPath, string? args)
        {
            var startInfo = new ProcessStartInfo
            {
                Verb = "runas",
                FileName = processPath,
                Arguments = args,
                UseShellExecute = true
            };

            try
            {
                Process.Start(startInfo);
                Logger.Log("[APP-LOOP-DEBUG] UAC relaunch with resource release executed");
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logger.Log($"[APP-LOOP-DEBUG] UAC elevation failed: {ex.Message}");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log($"[APP-LOOP-DEBUG] Elevation error: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Applies the Windows command-line quoting rules. Backslashes before a quote are doubled
        /// and the quote is escaped; trailing backslashes are doubled because a closing quote
        /// follows them. For example, say "hi" becomes "say \"hi\"", and a b\ becomes "a b\\". An
        /// empty argument becomes "", and text without spaces, tabs or quotes passes through
        /// unchanged.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            if (string.IsNullOrEmpty(argument)) return "\"\"";
            if (argument.Contains('"') || argument.Contains(' ') || argument.Contains('\t'))
                return '"' + Regex.Replace(Regex.Replace(argument, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + '"';
            return argument;
        }

        /// <summary>
        /// Runs two independent steps, each with its own try, so a failure in the system-wide check
        /// does not prevent the desktop step. If the system-wide entry exists, it is refreshed when
        /// it does not point at this executable. The desktop entry is added only when the desktop
        /// is accessible and no entry with that name exists yet.
        /// </summary>
        private static void RegisterContextMenu()
        {
            var processPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Assembly.Location names the managed .dll when the app runs through a native host.
            // The extension is swapped to point at the host, so C:\App\Launcher.dll becomes
            // C:\App\Launcher.exe.
            if (processPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                processPath = processPath.Substring(0, processPath.Length - 4) + ".exe";
            }

            try
            {
                if (CacheCleaner.HasSystemWideContextMenu())
                {
                    Logger.Log("Found existing system-wide context menu registration");
                    if (!CacheCleaner.IsSystemWideContextMenuCurrent(processPath))
                    {
                        Logger.Log(CacheCleaner.UpdateSystemWideContextMenu(processPath) ? "Updated stale system-wide context menu registration" : "Failed to update stale system-wide context menu registration");
                    }
                }
                else
                {
                    Logger.Log("No existing system-wide context menu registration found");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Failed to update/remove system-wide context menu registration: " + ex.Message);
                Logger.Log(ex.ToString());
            }

            try
            {
                if (!CacheCleaner.IsDesktopAccessible())
                {
                    Logger.Log("Desktop not accessible, skipping context menu registration");
                    return;
                }

                // The existence check looks only at the entry's name, not at the path it launches.
                bool contextMenuExists = CacheCleaner.ContextMenuExists("Control Center");
                if (contextMenuExists)
                {
                    Logger.Log("Context menu already exists, skipping registration");
                    return;
                }

                const string contextMenuName = "Control Center";
                CacheCleaner.AddDesktopContextMenu(contextMenuName, processPath);
                Logger.Log("Added Control Center context menu to desktop");
            }
            catch (Exception ex)
            {
                Logger.Log("Failed to add desktop context menu: " + ex.Message);
                Logger.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Each handler wraps its log call in an empty catch, so a logger that throws cannot raise
        /// a second exception from inside the handler.
        /// </summary>
        private static void RegisterGlobalExceptionHandlers()
        {
            // Logging here cannot stop the process from terminating; it only records why.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                try
                {
                    Logger.Log($"[GLOBAL-EXCEPTION] UnhandledException: {args.ExceptionObject}");
                }
                catch
                {
                }
            };

            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                try
                {
                    Logger.Log($"[GLOBAL-EXCEPTION] UnobservedTask: {args.Exception}");
                }
                catch
                {
                }
                // Marks the exception as observed so the runtime does not escalate it.
                args.SetObserved();
            };
        }

        /// <summary>
        /// Return the value of a "switch:value" command-line argument, or null when not present.
        /// </summary>
        private static string? GetArgumentValue(string[] argv, string key)
        {
            // Returns the first matching argument, argv[0] included. An argument that is the bare
            // key with no colon does not match. Substring(key.Length + 1) skips the key and the
            // colon, and Trim removes quotes at both ends, so --installer:"C:\Tmp" yields C:\Tmp.
            // --installer: yields an empty string, which the callers' IsNullOrWhiteSpace checks
            // treat as absent.
            foreach (var raw in argv)
            {
                var prefix = key + ":";
                if (raw.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return raw.Substring(key.Length + 1).Trim('"');          // switch:value
                }
            }
            return null;
        }

        /// <summary>
        /// Setting Handled stops WPF's default crash handling, and Shutdown then closes the
        /// application in an orderly way. The error is shown to the user before the shutdown
        /// begins.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Logger.Log($"[GLOBAL-EXCEPTION] UI-unhandled-UI: {e.Exception}");
            }
            catch
            {
            }

            MessageBox.Show($"An error occurred: {e.Exception.Message}", "Control Center", MessageBoxButton.OK, MessageBoxImage.Error);
            
            Logger.Log("[SHUTDOWN] Initiating graceful shutdown to ensure log flush");
            e.Handled = true;
            Shutdown();
        }
    }
}
