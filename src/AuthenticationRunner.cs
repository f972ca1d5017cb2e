/*
 * Checks a licence for an email and returns an integer status with an error string, runs a script
 * stream through a dispatcher with the same licence arguments, builds package paths under a
 * simulator's install directory, and ends the current process once a watched process exits.
 * RunAuthentication returns 1 only when both ValidateLicense and IsValid succeed, and -1
 * otherwise. Any exception is logged, shown as a toast and ends the process with code 5.
 * ExitWatcher must be constructed before WaitForExitAsync is awaited.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Linq;

public sealed class AuthenticationRunner
{
    public string Tag;

    public static int RunAuthentication(string email, SimInstallLocator locator, string licensed, string activated, [MarshalAs(UnmanagedType.BStr)] out string error)
    {
        bool needsActivation = false;
        error = "";
        try
        {
            // The return value alone never means the licence is valid; IsValid decides.
            LicenseManager licenseManager = new LicenseManager(email);
            // The && short-circuits, so IsValid is called only after ValidateLicense returns true.
            if (licenseManager.ValidateLicense(locator.GetExePath(), activated, licensed, ref needsActivation, ref error) && licenseManager.IsValid())
            {
                error = "";
                return 1;
            }
            return -1;
        }
        catch (Exception ex)
        {
            Logger.Log("" + ex.ToString());
            ToastNotifier.ShowToast("", ex.Message, false);
            error = "";
            Environment.Exit(5);
            return 0;
        }
    }

    public static int InvokeScript(string tooken, string licensed, string activated, [MarshalAs(UnmanagedType.BStr)] out string error)
    {
        // The fourth slot starts as null and is read back as the error after Invoke.
        object[] arg = new object[] { tooken, licensed, activated, null };
        ComDispatcher dispatcher = Host.CreateDispatcher();
        Stream Tool = Host.GetScriptStream();
        // Reading arg[3] in finally assigns the out parameter even when Invoke throws.
        try { return (int)dispatcher.Invoke(Tool, "", arg); } finally { error = (string)arg[3]; }
    }
}

public static class PackagePaths
{
    public static string GetPackageRoot(Simulators simulator, Product product) => FileUtilities.NormalizePath(Path.Combine(simulator.GetInstallDirectory().FullName, product.PackageFolder));
    /// <summary>
    /// The data and cache suffixes are joined to the folder name by plain concatenation, not as
    /// separate Path.Combine segments, so any separator must be part of the resource string.
    /// </summary>
    public static string GetPackageDataPath(Simulators simulator, Product product) => FileUtilities.NormalizePath(Path.Combine(simulator.GetInstallDirectory().FullName, product.PackageFolder + ResourceStrings.GetString(-489478375)));
    public static string GetPackageCachePath(Simulators simulator, Product product) => FileUtilities.NormalizePath(Path.Combine(simulator.GetInstallDirectory().FullName, product.PackageFolder + ResourceStrings.GetString(-489478356)));
    public static string GetPackageConfigPath(Simulators simulator, Product product) => FileUtilities.NormalizePath(Path.Combine(GetPackageRoot(simulator, product), ResourceStrings.GetString(-489478590), ResourceStrings.GetString(-489478605)));
    public static string GetPackageManifestPath(Simulators simulator, Product product) => FileUtilities.NormalizePath(Path.Combine(GetPackageRoot(simulator, product), ResourceStrings.GetString(-489478208)));
}

internal sealed class ExitWatcher
{
    /// <summary>
    /// Stays null when no matching process is found, and WaitForExitAsync checks for that case.
    /// </summary>
    private readonly TaskCompletionSource<bool> tcs;

    public ExitWatcher()
    {
        // If the first name has no match, the second name is tried.
        Process process = GetProcessByName(ResourceStrings.GetString(-489440680));
        if (process == null)
            process = GetMainProcessByName(ResourceStrings.GetString(-489487268));

        if (process == null)
        {
            Logger.Log(ResourceStrings.GetString(-489439500));
            return;
        }

        tcs = new TaskCompletionSource<bool>();

        // Exited is raised only when EnableRaisingEvents is true.
        process.EnableRaisingEvents = true;
        process.Exited += Process_Exited;
    }

    public async Task WaitForExitAsync()
    {
        if (tcs == null)
        {
            Logger.Log(ResourceStrings.GetString(-489439326));
            return;
        }

        await tcs.Task;
        Logger.Log(ResourceStrings.GetString(-489439697));
        // Ends this process with code 0 after the watched process has exited.
        Environment.Exit(0);
    }

    private static Process GetProcessByName(string name)
    {
        // Matches the name case-insensitively, keeps only processes with a non-zero main window
        // handle, and returns the first such process, or null if none match.
        return Process.GetProcesses()
                      .Where(p => p.ProcessName.Equals(name, StringComparison.OrdinalIgnoreCase))
                      .Select(p => new { Process = p, Handle = p.MainWindowHandle })
                      .Where(p => p.Handle != IntPtr.Zero)
                      .Select(p => p.Process)
                      .FirstOrDefault();
    }

    private static Process GetMainProcessByName(string name)
    {
        // Uses the same filter as GetProcessByName, so the fallback differs only in the name
        // passed in.
        return Process.GetProcesses()
                      .Where(p => p.ProcessName.Equals(name, StringComparison.OrdinalIgnoreCase))
                      .Select(p => new { Process = p, Handle = p.MainWindowHandle })
                      .Where(p => p.Handle != IntPtr.Zero)
                      .Select(p => p.Process)
                      .FirstOrDefault();
    }

    private void Process_Exited(object sender, EventArgs e)
    {
        tcs.SetResult(true);
    }
}
