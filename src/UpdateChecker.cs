/*
 * Finds a running process by either of two names, counting only processes that have a main window,
 * and lets a caller await that process's exit before ending the current application. The
 * constructor creates the completion source and subscribes to Exited. OnProcessExited completes
 * the source, which releases WaitForSafeguardClosureAsync. If no process is found, the source
 * stays null and waiting only logs and returns.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;

internal sealed class UpdateChecker
{
    private readonly TaskCompletionSource<bool> _exitTcs;

    public UpdateChecker()
    {
        // The second name is searched only when the first finds no match.
        var process = FindSafeguardProcess() ?? FindSafeguardProcessAsAdmin();

        if (process == null)
        {
            FileLogger.Log(StringTable.GetString(-489439500));
            return;
        }

        _exitTcs = new TaskCompletionSource<bool>();
        // Exited is not raised unless EnableRaisingEvents is set, so without this line the wait
        // would never finish.
        process.EnableRaisingEvents = true;
        process.Exited += OnProcessExited;
    }

    public async Task WaitForSafeguardClosureAsync()
    {
        if (_exitTcs == null)
        {
            FileLogger.Log(StringTable.GetString(-489439326));
            return;
        }

        await _exitTcs.Task;

        FileLogger.Log(StringTable.GetString(-489439697));
        Environment.Exit(0);
    }

    private static Process FindSafeguardProcess()
    {
        return Process.GetProcesses()
            .Where(p => p.ProcessName.Equals(StringTable.GetString(-489440680), StringComparison.OrdinalIgnoreCase))
            .Select(p => new { Process = p, Handle = p.MainWindowHandle })
            .Where(x => x.Handle != IntPtr.Zero)
            .Select(x => x.Process)
            .FirstOrDefault();
    }

    private static Process FindSafeguardProcessAsAdmin()
    {
        return Process.GetProcesses()
            .Where(p => p.ProcessName.Equals(StringTable.GetString(-489487268), StringComparison.OrdinalIgnoreCase))
            .Select(p => new { Process = p, Handle = p.MainWindowHandle })
            .Where(x => x.Handle != IntPtr.Zero)
            .Select(x => x.Process)
            .FirstOrDefault();
    }

    private void OnProcessExited(object sender, EventArgs e)
    {
        _exitTcs.SetResult(true);
    }
}
