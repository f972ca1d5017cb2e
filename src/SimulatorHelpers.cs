using System.Diagnostics;

public static class SimulatorHelpers
{
    /// <summary>
    /// Opens a file or folder with the program the shell associates with it.
    /// </summary>
    public static void OpenPath(string path)
    {
        using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }))
        {
        }
    }
}
