using System.Diagnostics;
using System.IO;

internal static class ProcessLauncher
{
    /// <summary> Execute an exe </summary>
    /// <param name="file">FileInfo of the exe</param>
    /// <param name="wDir">Directory of the exe</param>
    /// <param name="args">command line arguments</param>
    public static Process StartProcess(FileInfo file, DirectoryInfo wDir, string args)
    {
        Process process = new Process();
        process.StartInfo.FileName = file.FullName;
        // Relative paths used by the started program resolve against wDir, not this application's
        // folder.
        process.StartInfo.WorkingDirectory = wDir.FullName;
        process.StartInfo.Arguments = args;
        // The caller owns the returned Process, and Start throws if the file cannot be launched.
        process.Start();

        return process;
    }

    /// <summary> Execute an exe and wait for it to finish </summary>
    /// <param name="file">FileInfo of the exe</param>
    /// <param name="wDir">Directory of the exe</param>
    /// <param name="args">command line arguments</param>
    public static void RunProcessAndWait(FileInfo file, DirectoryInfo wDir, string args)
    {
        // Blocks the calling thread until the program exits, so the UI freezes if called from it.
        StartProcess(file, wDir, args).WaitForExit();
    }

}
