/*
 * Opens an installer file as a read-only ZIP archive and, when it holds a "Contents/" directory
 * entry, looks up each installerCheckList name beneath it.
 */
using System.IO.Compression;

internal sealed class ZipEntryScanner
{
    public void ScanArchiveEntries(string sProductInstallerFile)
    {
        string contentsFolder = "Contents/";
        var installerCheckList = new string[] { "sim.cfg", "FlightSimulator2024.exe" };

        using ZipArchive zipFile = System.IO.Compression.ZipFile.OpenRead(sProductInstallerFile);
        var entry = zipFile.GetEntry(contentsFolder);

        // GetEntry finds only an explicit directory entry, so archives without one skip the
        // lookups.
        if (entry != null && entry.FullName == contentsFolder)
        {
            foreach (string componentFilePath in installerCheckList)
            {
                zipFile.GetEntry(contentsFolder + componentFilePath);
            }
        }
    }
}
