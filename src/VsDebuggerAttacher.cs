/*
 * Finds running development-environment processes through the COM Running Object Table and uses
 * each one's EnvDTE automation object to read its open solution path, find which instance is
 * debugging a given process, or attach that instance's debugger to a target. Every public lookup
 * filters processes with GetCandidateProcesses and resolves each one to its DTE through TryGetDTE,
 * skipping processes that have no matching registration. Lookups return the first match, or null
 * if nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using EnvDTE;
using Process = System.Diagnostics.Process;

#nullable disable

#pragma warning disable SYSLIB1054

internal sealed class VsDebuggerAttacher
{
  [DllImport("User32", EntryPoint = "ShowWindow")]
  private static extern int ShowWindow(int hWnd, int nCmdShow);

  [DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
  public static extern int CreateBindCtx(int reserved, out IBindCtx bindCtx);

  [DllImport("ole32.dll", EntryPoint = "GetRunningObjectTable")]
  public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable runningObjectTable);

  [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", CharSet = CharSet.Auto, SetLastError = true)]
  public static extern bool SetForegroundWindow(nint hWnd);

  [DllImport("user32.dll", EntryPoint = "SetFocus", CharSet = CharSet.Auto, SetLastError = true)]
  public static extern nint SetFocus(nint hWnd);

  public static string GetSolutionPath(Process process)
  {
    _DTE dte;
    if (TryGetDTE(process.Id, out dte))
    {
      // If reading the solution throws, the exception is swallowed and null is returned, the same
      // result as when no DTE is registered.
      try
      {
        return ((_Solution) ((DTE) dte).Solution).FullName;
      }
      catch (Exception)
      {
      }
    }
    return null;
  }

  public static Process FindDebuggingHost(Process process)
  {
    foreach (Process localProcess in GetCandidateProcesses())
    {
      _DTE dte;
      if (!TryGetDTE(localProcess.Id, out dte))
        continue;
      // A failure while reading one instance's debugged processes skips only that instance, and
      // the search moves on to the next candidate.
      try
      {
        foreach (EnvDTE.Process debuggedProcess in ((DTE) dte).Debugger.DebuggedProcesses)
        {
          if (debuggedProcess.ProcessID == process.Id)
            return localProcess;
        }
      }
      catch (Exception)
      {
      }
    }
    return null;
  }

  public static void AttachDebuggerTo(
    Process visualStudioProcess,
    Process targetProcess,
    bool pause)
  {
    _DTE dte;
    if (!TryGetDTE(visualStudioProcess.Id, out dte))
      return;
    // The target must appear in this instance's local process list; otherwise an
    // InvalidOperationException carrying the target's id is thrown.
    EnvDTE.Process process = ((DTE) dte).Debugger.LocalProcesses
      .Cast<EnvDTE.Process>()
      .FirstOrDefault(localProcess => localProcess.ProcessID == targetProcess.Id);
    if (process != null)
    {
      process.Attach();
      // Break(true) waits until the debugger is in break mode before returning.
      if (pause)
        process.Break(true);
      // The window is shown and brought forward only after a successful attach.
      ShowWindow((int) visualStudioProcess.MainWindowHandle, 3);
      SetForegroundWindow(visualStudioProcess.MainWindowHandle);
    }
    else
    {
      string message = string.Concat(StringTable.GetString(-489487019), targetProcess.Id.ToString(), StringTable.GetString(-489485353));
      throw new InvalidOperationException(message);
    }
  }

  public static Process FindProcessBySolutionFiles(List<string> solutionNames)
  {
    // Names are tried in list order, so earlier names win when several instances match; an empty
    // list yields null.
    foreach (string solutionName in solutionNames)
    {
      Process process = FindProcessBySolutionFileName(solutionName);
      if (process != null)
        return process;
    }
    return null;
  }

  public static Process FindProcessBySolutionFileName(string solutionName)
  {
    foreach (Process process in GetCandidateProcesses())
    {
      _DTE dte;
      if (!TryGetDTE(process.Id, out dte))
        continue;
      try
      {
        // Only the file-name part of the path is compared, ignoring case, so same-named solutions
        // in different folders match the first candidate found.
        if (string.Compare(Path.GetFileName(((_Solution) ((DTE) dte).Solution).FullName), solutionName, StringComparison.InvariantCultureIgnoreCase) == 0)
          return process;
      }
      catch (Exception)
      {
      }
    }
    return null;
  }

  public static IEnumerable<Process> GetCandidateProcesses()
  {
    Process[] processes = Process.GetProcesses();
    return processes.Where(process => process.ProcessName.Contains(StringTable.GetString(-489487008)));
  }

  private static bool TryGetDTE(int processId, out _DTE dte)
  {
    nint fetched = IntPtr.Zero;
    IMoniker[] monikerArray = new IMoniker[1];
    IRunningObjectTable table;
    GetRunningObjectTable(0, out table);
    IEnumMoniker enumMoniker;
    table.EnumRunning(out enumMoniker);
    enumMoniker.Reset();
    // Next fetches one moniker per call, and the loop ends when it stops returning zero.
    while (enumMoniker.Next(1, monikerArray, fetched) == 0)
    {
      IBindCtx bindCtx;
      CreateBindCtx(0, out bindCtx);
      string displayName;
      monikerArray[0].GetDisplayName(bindCtx, null, out displayName);
      object obj;
      table.GetObject(monikerArray[0], out obj);
      // Split(':')[1] is the text between the first and second colon, so a display name such as
      // "name:1234" matches process 1234.
      if (obj is _DTE && displayName.StartsWith(StringTable.GetString(-489487083)) && int.Parse(displayName.Split(':', StringSplitOptions.None)[1]) == processId)
      {
        dte = (_DTE) obj;
        return true;
      }
    }
    // When no entry matches, dte is null and the method returns false.
    dte = null;
    return false;
  }
}
