using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class ProductsTests : IDisposable
{
    private readonly string root;

    public ProductsTests()
    {
        root = Path.Combine(Path.GetTempPath(), "products-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        // The pipeline reads the program context (product list, log settings). The constructor
        // probes the registry and the simulators, which this machine lacks, so an empty context
        // object is used instead.
        if (AppContext.Current2 == null)
        {
            AppContext.Current2 = (Launcher.AddonManager)RuntimeHelpers.GetUninitializedObject(typeof(Launcher.AddonManager));
        }
        if (AppContext.Current2.Products == null)
        {
            AppContext.Current2.Products = new List<Product>();
        }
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

    private sealed class RecordingJob : InstallerBase
    {
        private readonly Action work;

        public RecordingJob(Action work)
        {
            this.work = work;
            SetOptions(new PackageInfo());
        }

        protected override void Execute()
        {
            work();
        }
    }

    [Fact]
    public void QueuedJobRunsAndTheNextStartsOnlyAfterItEnds()
    {
        var events = new ConcurrentQueue<string>();
        using var firstStarted = new ManualResetEventSlim();
        using var releaseFirst = new ManualResetEventSlim();
        using var secondDone = new ManualResetEventSlim();

        JobQueue.Enqueue(new RecordingJob(() =>
        {
            events.Enqueue("first start");
            firstStarted.Set();
            releaseFirst.Wait(TimeSpan.FromSeconds(10));
            events.Enqueue("first end");
        }));
        JobQueue.Enqueue(new RecordingJob(() =>
        {
            events.Enqueue("second start");
            secondDone.Set();
        }));

        Assert.True(firstStarted.Wait(TimeSpan.FromSeconds(10)));
        Thread.Sleep(200);
        Assert.DoesNotContain("second start", events);
        releaseFirst.Set();

        Assert.True(secondDone.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(new[] { "first start", "first end", "second start" }, events.ToArray());
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Serves body at /file.bin and 404 everywhere else, on 127.0.0.1 only.
    /// </summary>
    private static HttpListener StartServer(byte[] body, out string prefix)
    {
        prefix = $"http://127.0.0.1:{FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                if (context.Request.Url.AbsolutePath == "/file.bin")
                {
                    context.Response.StatusCode = 200;
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        });
        return listener;
    }

    [Fact]
    public async Task DownloadManagerDownloadsAFileFromALocalServer()
    {
        byte[] body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("product payload ", 5000)));
        using HttpListener server = StartServer(body, out string prefix);
        string destination = Path.Combine(root, "downloads", "file.bin");

        using var manager = new DownloadManager();
        var result = await manager.DownloadAsync(prefix + "file.bin", destination, new PackageInstaller(), new PackageInfo(), CancellationToken.None);

        Assert.True(result.IsSuccess());
        Assert.Equal(body, File.ReadAllBytes(destination));
    }

    [Fact]
    public async Task DownloadManagerReportsFailureOnNotFound()
    {
        using HttpListener server = StartServer(new byte[] { 1, 2, 3 }, out string prefix);
        string destination = Path.Combine(root, "downloads", "missing.bin");

        using var manager = new DownloadManager();
        var result = await manager.DownloadAsync(prefix + "missing.bin", destination, new PackageInstaller(), new PackageInfo(), CancellationToken.None);

        Assert.False(result.IsSuccess());
        Assert.False(result.IsCancelled());
        Assert.False(File.Exists(destination));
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

    [Fact]
    public void PackageInstallerDiffPicksExactlyTheChangedAndMissingFiles()
    {
        // The server's list is built by the same scan over the released files, so both sides use
        // the program's own "path + hash" entries.
        string released = Path.Combine(root, "released");
        string installed = Path.Combine(root, "installed");
        Directory.CreateDirectory(Path.Combine(released, "panel"));
        Directory.CreateDirectory(Path.Combine(installed, "panel"));
        File.WriteAllText(Path.Combine(released, "same.cfg"), "unchanged");
        File.WriteAllText(Path.Combine(installed, "same.cfg"), "unchanged");
        File.WriteAllText(Path.Combine(released, "panel", "changed.cfg"), "version 2");
        File.WriteAllText(Path.Combine(installed, "panel", "changed.cfg"), "version 1");
        File.WriteAllText(Path.Combine(released, "missing.cfg"), "new file");

        var installer = new PackageInstaller();
        typeof(PackageInstaller).GetField("currentProduct", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(installer, new Product { Name = "Test", UiName = "Test" });
        List<string> serverFiles = installer.ScanDirectory(released, new ConcurrentBag<string>(), released, "Test").ToList();
        List<string> localFiles = installer.ScanDirectory(installed, new ConcurrentBag<string>(), installed, "Test").ToList();

        var missing = (List<string>)typeof(PackageInstaller).GetMethod("GetMissingFiles", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(installer, new object[] { serverFiles, localFiles });

        Assert.Equal(3, serverFiles.Count);
        Assert.Equal(
            serverFiles.Where(f => f.Contains("changed.cfg") || f.Contains("missing.cfg")).OrderBy(f => f),
            missing.OrderBy(f => f));
    }
}
