using EnvDTE;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

#pragma warning disable
internal sealed class VsDebuggerHelper
{
    [DllImport("User32")]
    private static extern int ShowWindow(int hwnd, int nCmdShow);

    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    public static extern int CreateBindCtx(int reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);

    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    public static extern int GetRunningObjectTable(int reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable prot);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr SetFocus(IntPtr hWnd);

    /// <summary>
    /// Gets the Visual Studio solution full path for a given process.
    /// </summary>
    public static string GetSolutionName(Process process)
    {
        _DTE dte;

        if (TryGetDTE(process.Id, out dte))
        {
            try
            {
                return dte.Solution.FullName;
            }
            catch (Exception)
            {

            }
        }
        return null;
    }

    /// <summary>
    /// Gets the Visual Studio process that is currently debugging the given process.
    /// </summary>
    public static Process FindHostProcess(Process process)
    {
        //Get all Visual Studio instances and check if any process is being debugged;
        foreach (Process visualStudioProcess in GetDevenvProcesses())
        {
            _DTE dte;
            if (!TryGetDTE(visualStudioProcess.Id, out dte))
            {
                continue;
            }
            // COM calls into another instance can throw, for example while it is busy. Swallowing
            // the exception lets the search move on to the next instance.
            try
            {
                foreach (EnvDTE.Process item in dte.Debugger.DebuggedProcesses)
                {
                    if (item.ProcessID == process.Id)
                    {
                        return visualStudioProcess;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        return null;
    }

    /// <summary>
    /// Attaches a Visual Studio to a both processes
    /// </summary>
    public static void AttachDebugger(Process process, Process vsProcess, bool brake)
    {
        _DTE dte;

        // The DTE comes from process, and that instance attaches to vsProcess. If process has no
        // registered DTE, nothing happens and nothing is thrown.
        if (TryGetDTE(process.Id, out dte))
        {
            //Check if VS is attached to process.
            var processToDebug = dte.Debugger.LocalProcesses.Cast<EnvDTE.Process>().FirstOrDefault(p => p.ProcessID == vsProcess.Id);

            if (processToDebug != null)
            {
                //attach VS process
                processToDebug.Attach();

                if (brake)
                {
                    //brake VS process debugger
                    processToDebug.Break(true);
                }
                //Brings the window to front.
                ShowWindow((int)process.MainWindowHandle, 3);
                SetForegroundWindow(process.MainWindowHandle);
            }
            else
            {
                throw new InvalidOperationException("An instance of Visual Studio with Process ID '" + vsProcess.Id + "' is not currently being debugged. Please make sure the first instance of visual studio is debugging at least one process.");
            }
        }
    }

    /// <summary>
    /// Gets a Visual Studio process by giving a filter with solution names list. the returned process is the main instance of Visual Studio, not child process.
    /// </summary>
    public static Process FindBySolutionNames(List<string> solutionFiles)
    {
        Process visualStudioProcess = null;

        // List order sets priority: the first name matched by any instance wins. An empty list
        // returns null.
        foreach (string item in solutionFiles)
        {
            var res = FindBySolutionName(item);

            if (res == null)
            {
                continue;
            }
            else
            {
                visualStudioProcess = res;
                break;
            }
        }


        return visualStudioProcess;
    }

    /// <summary>
    /// Gets a Visual Studio Process by the loaded solution name. the returned process is the main instance of Visual Studio, not child process.
    /// </summary>
    public static Process FindBySolutionName(string fileName)
    {
        Process visualStudioProcess = null;

        foreach (Process process in GetDevenvProcesses())
        {
            _DTE dte;
            if (!TryGetDTE(process.Id, out dte))
            {
                continue;
            }
            try
            {
                // Only the file name is compared, case-insensitively, so fileName must include the
                // extension. Same-named solutions in different folders match the first instance
                // enumerated.
                if (string.Compare(Path.GetFileName(dte.Solution.FullName), fileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    visualStudioProcess = process;
                    break;
                }
            }
            catch (Exception)
            {

            }
        }

        return visualStudioProcess;
    }

    /// <summary>
    /// Gets all Visual Studio processes.
    /// </summary>
    public static IEnumerable<Process> GetDevenvProcesses()
    {
        // The substring match is case-sensitive and evaluated lazily on each enumeration.
        return Process.GetProcesses().Where(x => x.ProcessName.Contains("devenv"));
    }

    /// <summary>
    /// Gets the Visual Studio instance by the given visual studio process ID.
    /// </summary>
    private static bool TryGetDTE(int processId, out _DTE visualStudio)
    {
        // A zero pointer tells Next not to report the fetched count; the return code alone drives
        // the loop.
        IntPtr numFetched = IntPtr.Zero;
        IMoniker[] monikers = new IMoniker[1];
        IRunningObjectTable runningObjectTable;

        GetRunningObjectTable(0, out runningObjectTable);
        runningObjectTable.EnumRunning(out IEnumMoniker monikerEnumerator);
        monikerEnumerator.Reset();

        // Next returns 0 only while one moniker was fetched into monikers[0], so the loop ends
        // once the table is exhausted.
        while (monikerEnumerator.Next(1, monikers, numFetched) == 0)
        {
            IBindCtx ctx;
            CreateBindCtx(0, out ctx);

            string runningObjectName;
            monikers[0].GetDisplayName(ctx, null, out runningObjectName);

            object runningObjectVal;
            runningObjectTable.GetObject(monikers[0], out runningObjectVal);

            // Conditions short-circuit in this order so only Visual Studio DTE entries reach
            // int.Parse. The text after the first ':' in the display name must be the owning
            // process ID; anything else would throw here.
            if (runningObjectVal is _DTE && runningObjectName.StartsWith("!VisualStudio") && int.Parse(runningObjectName.Split(':')[1]) == processId)
            {
                visualStudio = (_DTE)runningObjectVal;
                return true;
            }
        }

        visualStudio = null;
        return false;
    }
}
