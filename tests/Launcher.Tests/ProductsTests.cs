using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

public class ProductsTests : IDisposable
{
    private readonly string root;

    public ProductsTests()
    {
        root = Path.Combine(Path.GetTempPath(), "products-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(root, true);
        }
        catch (IOException)
        {
        }
    }

    private static void WriteZip(string zipPath, Dictionary<string, string> entries)
    {
        using ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
        foreach (var entry in entries)
        {
            using var writer = new StreamWriter(archive.CreateEntry(entry.Key).Open());
            writer.Write(entry.Value);
        }
    }

    [Fact]
    public void AircraftInstallerExtractsAProductZipIntoTheSimulatorFolder()
    {
        string zipPath = Path.Combine(root, "product.zip");
        WriteZip(zipPath, new Dictionary<string, string>
        {
            ["SimObjects/Airplanes/Test/aircraft.cfg"] = "[GENERAL]",
            ["SimObjects/Airplanes/Test/panel/panel.cfg"] = "[WINDOW]",
        });
        string simFolder = Path.Combine(root, "sim", "Community");

        new AircraftInstaller().ExtractZipArchive(zipPath, simFolder);

        Assert.Equal("[GENERAL]", File.ReadAllText(Path.Combine(simFolder, "SimObjects", "Airplanes", "Test", "aircraft.cfg")));
        Assert.Equal("[WINDOW]", File.ReadAllText(Path.Combine(simFolder, "SimObjects", "Airplanes", "Test", "panel", "panel.cfg")));
    }

    [Fact]
    public void AircraftInstallerRefusesACorruptZip()
    {
        string zipPath = Path.Combine(root, "corrupt.zip");
        File.WriteAllBytes(zipPath, Encoding.ASCII.GetBytes("PK this is not a zip archive"));
        string simFolder = Path.Combine(root, "sim", "Community");

        Assert.ThrowsAny<InvalidDataException>(() => new AircraftInstaller().ExtractZipArchive(zipPath, simFolder));
        Assert.Empty(Directory.GetFileSystemEntries(simFolder));
    }
}
