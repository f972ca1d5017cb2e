/*
 * Launches an executable in a chosen working directory with one argument string, either handing
 * the running process back to the caller or blocking until it exits.
 */
using System.Diagnostics;
using System.IO;

static class ProcessLauncher
{
    public static Process StartProcess(FileInfo executable, DirectoryInfo workingDirectory, string arguments)
    {
        Process process = new Process();
        process.StartInfo.FileName = executable.FullName;
        process.StartInfo.WorkingDirectory = workingDirectory.FullName;
        // Arguments go through as a single string, so callers must quote any argument containing
        // spaces themselves.
        process.StartInfo.Arguments = arguments;
        process.Start();
        return process;
    }
    public static void RunAndWait(FileInfo executable, DirectoryInfo workingDirectory, string arguments)
    {
        // Blocks the calling thread until the launched process ends.
        StartProcess(executable, workingDirectory, arguments).WaitForExit();
    }
}
