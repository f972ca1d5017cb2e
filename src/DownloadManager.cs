using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Downloader;
using Launcher;


/// <summary>
/// Each entrypoint overwrites the per-transfer fields (start time, speed, percentage trackers,
/// current package), so one instance carries one download at a time.
/// </summary>
public sealed class DownloadManager : IDisposable
{
    private CancellationTokenSource linkedCancellationSource;
    private Downloader.DownloadService downloadService;
    private bool isDisposed;
    /// <summary>
    /// Bytes per second from the latest progress report. Only the entrypoints reset it, so the
    /// retry starts with the first pass's value.
    /// </summary>
    private double averageSpeed;
    private DateTime startedUtc;
    private PackageInfo currentPackage;
    private Product currentProduct;
    private ComponentInstaller currentInstaller;
    private Simulators currentSimulators;
    private ViewModelBase progressViewModel;
    private PackageInstaller packageInstaller;
    public AddonManager.ContentKind productBundle;
    public Product.ProductType productKind;
    private EventHandler completedHandlers;
    private EventHandler<Downloader.DownloadProgressChangedEventArgs> progressChangedHandlers;
    private ProgressUpdateHandler progressUpdatedHandlers;

    private readonly object syncRoot = new object();

    // Suppresses repeated progress callbacks for the same percentage on the progress-update path.
    private int lastReportedPercentage = -1;

    // Tracks last emitted progress milestone (0..100) for the installer path. Initialized to -1 so the first 0% update still fires.
    private int lastInstallerPercentage = -1;

    public DownloadManager()
    {
    }

    /// <summary>
    /// Lock-free add and remove. The new handler list is swapped in only if no other thread changed
    /// the field in between. Otherwise the loop retries with the newer list.
    /// </summary>
    public event EventHandler Completed
    {
        add
        {
            EventHandler current = completedHandlers;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref completedHandlers, combined, previous);
            }
            while ((object)current != previous);
        }
        remove
        {
            EventHandler current = completedHandlers;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref completedHandlers, remaining, previous);
            }
            while ((object)current != previous);
        }
    }

    /// <summary>
    /// Same lock-free swap as Completed. Raised once per new percentage, and only while a package
    /// installer is attached.
    /// </summary>
    public event EventHandler<Downloader.DownloadProgressChangedEventArgs> ProgressChanged
    {
        add
        {
            EventHandler<Downloader.DownloadProgressChangedEventArgs> current = progressChangedHandlers;
            EventHandler<Downloader.DownloadProgressChangedEventArgs> previous;
            do
            {
                previous = current;
                EventHandler<Downloader.DownloadProgressChangedEventArgs> combined = (EventHandler<Downloader.DownloadProgressChangedEventArgs>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref progressChangedHandlers, combined, previous);
            }
            while ((object)current != previous);
        }
        remove
        {
            EventHandler<Downloader.DownloadProgressChangedEventArgs> current = progressChangedHandlers;
            EventHandler<Downloader.DownloadProgressChangedEventArgs> previous;
            do
            {
                previous = current;
                EventHandler<Downloader.DownloadProgressChangedEventArgs> remaining = (EventHandler<Downloader.DownloadProgressChangedEventArgs>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref progressChangedHandlers, remaining, previous);
            }
            while ((object)current != previous);
        }
    }

    /// <summary>
    /// Same lock-free swap as Completed. Raised with a 0..100 percentage and a "&lt;n&gt; Mbps"
    /// text, and only when no package installer is attached.
    /// </summary>
    public event ProgressUpdateHandler ProgressUpdated
    {
        add
        {
            ProgressUpdateHandler current = progressUpdatedHandlers;
            ProgressUpdateHandler previous;
            do
            {
                previous = current;
                ProgressUpdateHandler combined = (ProgressUpdateHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref progressUpdatedHandlers, combined, previous);
            }
            while ((object)current != previous);
        }
        remove
        {
            ProgressUpdateHandler current = progressUpdatedHandlers;
            ProgressUpdateHandler previous;
            do
            {
                previous = current;
                ProgressUpdateHandler remaining = (ProgressUpdateHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref progressUpdatedHandlers, remaining, previous);
            }
            while ((object)current != previous);
        }
    }

    public void Dispose()
    {
        // Idempotent guard keeps Dispose safe for repeated calls in both UI and disposal-on-close paths.
        if (isDisposed)
        {
            return;
        }

        isDisposed = true;

        // Errors from cancelling are swallowed so that disposal always reaches the disposes below.
        try
        {
            CancelActiveDownload();
        }
        catch
        {
        }

        // Dispose linked token source first so in-flight callbacks observe a stable cancellation lifecycle.
        linkedCancellationSource?.Dispose();

        // Dispose the hosted downloader service and drop the reference to prevent reuse after disposal.
        downloadService?.Dispose();
        downloadService = null;
    }

    public void CancelActiveDownload()
    {
        // Shares syncRoot with the service hand-off in ExecuteDownloadAsync, so this cancels
        // either the service of the running attempt or nothing.
        lock (syncRoot)
        {
            // Cancel workflow and transport operations so async downloads stop promptly on user-driven close.
            linkedCancellationSource?.Cancel();

            // Request immediate transport shutdown to force underlying HTTP operations to observe cancellation.
            if (downloadService != null)
            {
                // The returned task is not awaited, so this call returns before the transport has
                // stopped. ExecuteDownloadAsync disposes the service itself.
                downloadService.CancelTaskAsync();
            }
        }
    }

    // Download entrypoint for a product selection; the product and its progress view are required.
    public async Task<DownloadResult> StartProductDownloadAsync(ViewModelBase viewModel, Product product, PackageInfo package, Simulators simulators, System.Threading.CancellationToken cancellationToken)
    {
        currentPackage = package ?? throw new ArgumentNullException(nameof(package));
        progressViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        currentProduct = product ?? throw new ArgumentNullException(nameof(product));
        currentInstaller = null;
        currentSimulators = simulators ?? throw new ArgumentNullException(nameof(simulators));
        averageSpeed = 0.0;
        startedUtc = DateTime.UtcNow;
        lastReportedPercentage = -1;
        lastInstallerPercentage = -1;
        // Store the selected product type before the progress bar is shown.
        productKind = product.ProdType;
        var normalizedPath = GetLocalFileName(package.GetFullPath());

        // Reveal the download progress bar so the user sees immediate transfer feedback.
        progressViewModel.ProgressBarVisibility = System.Windows.Visibility.Visible;

        // Resolve the full destination file path before starting the transfer.
        var destinationFilePath = GetDestinationPath(normalizedPath);
        package.SetSubfolder(destinationFilePath);

        // Skip the transfer when a custom addon path is in use and the file is already present there.
        if (AppContext.Current2.IsCustomPathEnabled() && CacheCleaner.IsAlreadyPresent(package.GetFullPath(), AppContext.Current2.GetAddonPath()))
        {
            Logger.Log("QLM auto download is blocked by policy.");
            // A skipped transfer counts as success with no error. The URL field holds the package
            // name, and the size is read from the destination file if it exists.
            return CreateResult(true, false, destinationFilePath, package.GetName(), null);
        }

        // Inform the host visibly that transfer has begun.
        Logger.Log($"Downloading qlm license file to {destinationFilePath}");
        // The package name is passed as the download URI. It must be an absolute http or https
        // address, or the call returns a failure result instead of throwing.
        var result = await DownloadFileAsync(package.GetName(), destinationFilePath, DownloadMode.DriverQlm, package, cancellationToken).ConfigureAwait(false);
        return result;
    }

    // Download entrypoint for a component installer; the progress view is optional.
    public async Task<DownloadResult> StartPackageDownloadAsync(ViewModelBase viewModel, ComponentInstaller installer, PackageInfo package, Simulators simulators, System.Threading.CancellationToken cancellationToken)
    {
        currentPackage = package ?? throw new ArgumentNullException(nameof(package));
        currentInstaller = installer ?? throw new ArgumentNullException(nameof(installer));
        // A null view model keeps the one set by an earlier call. The progress bar shown below may
        // then belong to that earlier view.
        if (viewModel != null)
        {
            progressViewModel = viewModel;
        }

        // Cleared so that the transfer summary takes its name from the installer, not from a
        // previous product.
        currentProduct = null;
        currentSimulators = simulators ?? throw new ArgumentNullException(nameof(simulators));
        averageSpeed = 0.0;
        startedUtc = DateTime.UtcNow;
        lastReportedPercentage = -1;
        lastInstallerPercentage = -1;
        productBundle = installer.GetProductContext().GetPackType();
        // Livery and pack archives keep their name: LiveryInstaller2 opens them by it and extracts
        // beside them into a folder named without the extension.
        var normalizedPath = package.GetFullPath();

        // Reveal the download progress bar so the user sees immediate transfer feedback.
        if (progressViewModel != null)
        {
            // Show the progress bar since a download is starting now and the user needs to see it.
            progressViewModel.ProgressBarVisibility = System.Windows.Visibility.Visible;
        }

        // Resolve the full destination file path before starting the transfer.
        var destinationFilePath = GetDestinationPath(normalizedPath);
        package.SetSubfolder(destinationFilePath);

        // Skip the transfer when a custom addon path is in use and the file is already present there.
        if (AppContext.Current2.IsCustomPathEnabled() && CacheCleaner.IsAlreadyPresent(package.GetFullPath(), AppContext.Current2.GetAddonPath()))
        {
            Logger.Log("QLM auto download is blocked by policy.");
            return CreateResult(true, false, destinationFilePath, package.GetName(), null);
        }

        // Inform the host visibly that transfer has begun.
        Logger.Log($"Downloading qlm license file to {destinationFilePath}");
        var result = await DownloadFileAsync(package.GetName(), destinationFilePath, DownloadMode.DriverQlm, package, cancellationToken).ConfigureAwait(false);
        return result;
    }

    // Downloads a file for a package installer, which receives the progress reports.
    public Task<DownloadResult> DownloadAsync(string url, string destinationFilePath, PackageInstaller installer, PackageInfo package, System.Threading.CancellationToken cancellationToken)
    {
        if (installer is null)
        {
            throw new ArgumentNullException(nameof(installer));
        }

        // packageInstaller is never cleared in this class. After one call, every later transfer on
        // this instance reports progress through the installer branch, including those from the
        // Start entrypoints.
        packageInstaller = installer;
        currentPackage = package;
        averageSpeed = 0.0;

        // Cache the current start time before launching the request for elapsed-time reporting.
        startedUtc = DateTime.UtcNow;
        lastReportedPercentage = -1;
        lastInstallerPercentage = -1;

        // Qlm mode gives the short summary, raises no Completed, and picks the network-check
        // toast wording.
        return DownloadFileAsync(url, destinationFilePath, DownloadMode.Qlm, package, cancellationToken);
    }

    /// <summary>
    /// Bad input yields a failure result, not an exception. A disposed instance still throws
    /// ObjectDisposedException from ExecuteDownloadAsync. Path errors raised by the entrypoints'
    /// helpers propagate before this runs.
    /// </summary>
    private async Task<DownloadResult> DownloadFileAsync(string downloadUri, string destinationFilePath, DownloadMode operation, PackageInfo selectedProduct, CancellationToken cancellationToken)
    {
        // Validate required inputs early and bail out with a failure result instead of an exception.
        if (string.IsNullOrWhiteSpace(downloadUri))
        {
            return CreateFailureResult("Download URI is missing.", destinationFilePath, downloadUri);
        }

        // Validate that the URI is usable before creating any download service instance.
        if (!Uri.TryCreate(downloadUri, UriKind.Absolute, out var resolvedUri) || (resolvedUri.Scheme != Uri.UriSchemeHttp && resolvedUri.Scheme != Uri.UriSchemeHttps))
        {
            // Only absolute http and https addresses pass. Relative paths and other schemes such
            // as file or ftp are rejected.
            return CreateFailureResult($"Malformed download URI: {downloadUri}", destinationFilePath, downloadUri);
        }

        // Prepare the destination directory before transfer.
        EnsureDirectory(destinationFilePath);

        // Execute the parallel-first pass used as the primary speed path for cloud transfers.
        var parallelConfiguration = CreateConfiguration(true, 4, 8);
        // In this pass four workers share eight ranges.
        var firstAttempt = await ExecuteDownloadAsync(resolvedUri.ToString(), destinationFilePath, operation, selectedProduct, parallelConfiguration, cancellationToken).ConfigureAwait(false);
        // Cancellation is returned as it is and only a real failure earns the retry, so a file is
        // attempted at most twice.
        if (firstAttempt.IsSuccess() || firstAttempt.IsCancelled())
        {
            return firstAttempt;
        }

        // Retry once in a conservative single-stream mode because some hosts reject or stall segmented requests.
        Logger.Log($"Primary transfer profile failed for {Path.GetFileName(destinationFilePath)}. Executing compatibility retry. Reason: {firstAttempt.ErrorMessage}");
        // Removing the leftover ".part" file makes the single-stream pass start from nothing
        // instead of resuming data written under the eight-range layout. A failed delete is
        // ignored and the retry runs anyway.
        DeletePartialFile(destinationFilePath);
        // One worker and one range.
        var fallbackConfiguration = CreateConfiguration(false, 1, 1);
        return await ExecuteDownloadAsync(resolvedUri.ToString(), destinationFilePath, operation, selectedProduct, fallbackConfiguration, cancellationToken).ConfigureAwait(false);
    }

    private async Task<DownloadResult> ExecuteDownloadAsync(string downloadUri, string localFilePath, DownloadMode operation, PackageInfo selectedProduct, Downloader.DownloadConfiguration configuration, CancellationToken cancellationToken)
    {
        // Checked outside the try block, so a disposed instance throws to the caller instead of
        // returning a result.
        ThrowIfDisposed();
        Downloader.DownloadService downloader = null;

        // Reset linked cancellation state before every attempt so a cancelled first pass does not leak cancellation into the retry profile.
        linkedCancellationSource?.Dispose();
        // Linked to the caller's token, so either that token or CancelActiveDownload stops this
        // attempt.
        linkedCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        try
        {
            // Create the concrete downloader service using the explicitly selected configuration profile.
            downloader = new Downloader.DownloadService(configuration);

            // Protect field assignment because disposal may race with startup if the host tears down quickly during a long request.
            lock (syncRoot)
            {
                downloadService = downloader;
            }

            // Subscribe to transport progress and completion events before starting the transfer.
            downloader.DownloadProgressChanged += OnDownloadProgressChanged;
            downloader.DownloadFileCompleted += OnDownloadFileCompleted;

            Logger.Log(
                $"Initiating {(operation == DownloadMode.Qlm ? "qlm" : "flu")} download for {Path.GetFileName(localFilePath)}");

            await downloader.DownloadFileTaskAsync(downloadUri, localFilePath, linkedCancellationSource.Token).ConfigureAwait(false);

            // Check whether the caller asked to abort so the transfer does not continue in the background after shutdown or navigation.
            if (linkedCancellationSource.IsCancellationRequested)
            {
                // This path handles cancellation that ends the await without an exception. It
                // reports the transfer as cancelled and skips file verification.
                Logger.Log($"Download was cancelled for {Path.GetFileName(localFilePath)}");
                return CreateResult(false, true, localFilePath, downloadUri, null);
            }

            // VerifyDownloadedFile throws IOException on a missing, empty or still-partial file.
            // The general catch below turns that into a failure result, which makes
            // DownloadFileAsync run the single-stream retry.
            VerifyDownloadedFile(localFilePath);
            ReportTransferSummary(operation);
            return CreateResult(true, false, localFilePath, downloadUri, null);
        }
        catch (OperationCanceledException cancellation)
        {
            // OperationCanceledException is caught before Exception, and TaskCanceledException
            // derives from it. A cancelled transfer therefore comes back as cancelled rather than
            // failed, and is never retried.
            Logger.Log($"Download was cancelled for {Path.GetFileName(localFilePath)}");
            return CreateResult(false, true, localFilePath, downloadUri, cancellation);
        }
        catch (Exception error)
        {
            Logger.Log($"Download failed for {Path.GetFileName(localFilePath)}. Reason: {error.Message}");
            Logger.Log($"Download exception: {error}", AppContext.Current2.IsSteamInstall(), false);
            // This runs for every failed attempt, so a host lookup failure on both passes shows
            // the toast twice.
            NotifyConnectivityFailure(error, operation);
            return CreateResult(false, false, localFilePath, downloadUri, error);
        }
        finally
        {
            if (downloader != null)
            {
                // Remove event handlers first so final service disposal does not race with callback dispatch during close-out.
                downloader.DownloadProgressChanged -= OnDownloadProgressChanged;
                downloader.DownloadFileCompleted -= OnDownloadFileCompleted;

                // Dispose the transport instance deterministically at request completion or cancellation to release handles and buffers.
                downloader.Dispose();
            }

            // Clear the shared service reference only when it still points at this request instance.
            lock (syncRoot)
            {
                if (ReferenceEquals(downloadService, downloader))
                {
                    downloadService = null;
                }
            }
        }
    }

    // Build a DownloadConfiguration profile for one transfer attempt.
    private static Downloader.DownloadConfiguration CreateConfiguration(bool parallel, int parallelCount, int chunkCount)
    {
        // The ".part" extension must stay in step with VerifyDownloadedFile and DeletePartialFile,
        // which build the temporary name by appending ".part" to the destination path. Timeouts
        // are in milliseconds: 15 s for the HTTP client and 5 s per block. Sizes: a 128 KiB buffer
        // block (131,072 bytes), a 50 MiB memory ceiling (52,428,800 bytes) and an 8 MiB chunking
        // minimum (8,388,608 bytes).
        var config = new Downloader.DownloadConfiguration
        {
            // Chunk count decides how many ranges the file is split into when resuming or parallelizing.
            ChunkCount = chunkCount,

            // Keep transport-level parallel downloading enabled only when the caller requests it, allowing a safe non-parallel fallback.
            ParallelDownload = parallel,

            // Parallel worker count affects simultaneous download ranges and is the main speed lever when the endpoint supports multipart transfer.
            ParallelCount = parallelCount,

            // Retry and timeout tuning improves resilience against transient network hiccups that commonly interrupt long downloads.
            MaxTryAgainOnFailure = 5,
            HttpClientTimeout = 15000,
            BlockTimeout = 5000,

            // Buffer sizing and memory ceilings bound the downloader's memory use.
            BufferBlockSize = 128 * 1024,
            MaximumMemoryBufferBytes = 50L * 1024L * 1024L,
            MinimumSizeOfChunking = 8L * 1024L * 1024L,

            // Cleanup and resume settings reduce wasted bandwidth after failures.
            ClearPackageOnCompletionWithFailure = true,
            EnableAutoResumeDownload = true,

            DownloadFileExtension = ".part"
        };

        return config;
    }

    /// <summary>
    /// Nothing here switches to the UI thread, so handlers that touch WPF elements must dispatch
    /// themselves. With an installer attached, only ProgressChanged and the installer see updates.
    /// Otherwise only ProgressUpdated does.
    /// </summary>
    private void OnDownloadProgressChanged(object sender, Downloader.DownloadProgressChangedEventArgs args)
    {
        averageSpeed = args.AverageBytesPerSecondSpeed;
        // The cast truncates, so 99.7% reports as 99. Clamping keeps out-of-range values inside
        // 0..100.
        var percentage = (int)Math.Clamp(args.ProgressPercentage, 0.0, 100.0);
        // Converts bytes per second to megabits per second, rounded to two places: 2,500,000 B/s
        // gives 20 Mbps.
        var mbps = Math.Round(args.BytesPerSecondSpeed * 8.0 / 1_000_000.0, 2);

        // When an installer is attached, report to it and raise the detailed progress event, once per percentage.
        if (packageInstaller is not null)
        {
            if (percentage == lastInstallerPercentage)
            {
                return;
            }

            lastInstallerPercentage = percentage;
            progressChangedHandlers?.Invoke(this, args);
            packageInstaller.ReportProgress(1, $"{mbps} Mbps");
            return;
        }

        if (percentage == lastReportedPercentage)
        {
            return;
        }

        lastReportedPercentage = percentage;
        progressUpdatedHandlers?.Invoke(percentage, $"{mbps} Mbps");
    }

    // Report download completion details so the user can see whether the transfer was cancelled or failed.
    private void OnDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs args)
    {
        // Logging only. The result returned to callers is decided in ExecuteDownloadAsync.
        if (args.Cancelled)
        {
            Logger.Log("Download cancelled.");
            return;
        }

        if (args.Error != null)
        {
            Logger.Log($"Download failed. Reason: {args.Error.Message}");
            Logger.Log($"Downloader reported file completion error.\n{args.Error}", AppContext.Current2.IsSteamInstall(), false);
            return;
        }

        Logger.Log("Download completed successfully.");
    }

    /// <summary>
    /// Only DriverQlm transfers raise Completed, and only after the file passed verification. Qlm
    /// transfers return before the event.
    /// </summary>
    private void ReportTransferSummary(DownloadMode mode)
    {
        // startedUtc is set by the entrypoint, so the elapsed time covers a failed first pass, the
        // retry and the file-release wait. For example, 12 s on the parallel pass plus 30 s on the
        // retry reports about 42 s.
        var elapsed = DateTime.UtcNow - startedUtc;
        // averageSpeed is in bytes per second: 1,250,000 B/s × 8 / 1,000,000 gives 10 Mbps.
        var mbps = Math.Round(averageSpeed * 8.0 / 1_000_000.0, 2);

        // Qlm transfers get a short summary without product details.
        if (mode == DownloadMode.Qlm)
        {
            Logger.Log(
                $"Qlm transfer complete. Time elapsed: {Math.Round(elapsed.TotalSeconds, 2)} sec. Avg speed: {mbps} Mbps.");
            return;
        }

        // Resolve names from the product or installer recorded for this download.
        var productName = currentProduct == null ? (currentInstaller?.GetProductName() ?? "CCOS") : currentProduct.UiName;
        var modelName = currentSimulators?.SimName ?? "MoneyWorks";


        Logger.Log(
            $"{productName} {modelName} transfer complete. Time elapsed: {Math.Round(elapsed.TotalSeconds, 2)} sec. Avg speed: {mbps} Mbps.");

        // Raise completion notification for any listener interested in managing progress bar states.
        completedHandlers?.Invoke(this, EventArgs.Empty);
    }

    private void NotifyConnectivityFailure(System.Exception error, DownloadMode mode)
    {
        // A "No such host is known" failure means there is no connection; show the user a notification.
        var detail = error.Message ?? string.Empty;
        // Only the outer exception's message is matched, case-insensitively. Inner exceptions are
        // not inspected.
        if (detail.Contains("No such host is known", StringComparison.OrdinalIgnoreCase))
        {
            if (mode == DownloadMode.Qlm)
            {
                ToastNotifier.ShowToast("Connection Failed", "Check network, please ensure you have an internet connection.", false);
                return;
            }

            ToastNotifier.ShowToast("Connection Failed", "\t\tNo internet.\nPlease update Datebase.", false);
        }
    }

    private static void VerifyDownloadedFile(string filePath)
    {
        // Wait for the filesystem to release any handles held by downloader or antivirus scanners before checking the file.
        WaitForFileRelease(filePath, 10_000);

        // The release wait's result is ignored, so these checks run even after a timeout. A
        // missing file makes every open attempt fail, so this error comes only after the full 10
        // s, roughly 50 polls of 200 ms.
        if (!File.Exists(filePath))
        {
            throw new IOException($"Downloaded file was not found: {filePath}");
        }

        var destInfo = new FileInfo(filePath);
        if (destInfo.Length <= 0)
        {
            throw new IOException($"Downloaded file is empty: {filePath}");
        }

        // A ".part" file beside the target counts as an incomplete transfer even when the target
        // itself is non-empty.
        var partialPath = filePath + ".part";
        if (File.Exists(partialPath))
        {
            throw new IOException($"Temporary download file still exists: {partialPath}");
        }
    }

    /// <summary>
    /// Opening with FileShare.None succeeds only once no other handle is open on the file. The
    /// method polls every 200 ms and blocks the calling thread while it waits. It returns false
    /// after the timeout.
    /// </summary>
    private static bool WaitForFileRelease(string filePath, int timeoutMs)
    {
        var waitStarted = DateTime.UtcNow;
        while ((DateTime.UtcNow - waitStarted).TotalMilliseconds < timeoutMs)
        {
            try
            {
                using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch
            {
                Thread.Sleep(200);
            }
        }

        return false;
    }

    /// <summary>
    /// Failures are swallowed, so a locked or undeletable ".part" file does not stop the retry.
    /// </summary>
    private static void DeletePartialFile(string filePath)
    {
        try
        {
            var part = filePath + ".part";
            if (File.Exists(part))
            {
                File.Delete(part);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Removes every ".zip" occurrence, case-insensitively, then keeps the last path segment:
    /// "addons/Livery.ZIP" becomes "Livery".
    /// </summary>
    private static string GetLocalFileName(string fileName)
    {
        // Reject empty destination names before they can accidentally target the staging root as a file path.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("Destination file name cannot be empty.", nameof(fileName));
        }

        // Strip the archive suffix so the file lands under the expected local name.
        var localName = Path.GetFileName(fileName.Replace(".zip", string.Empty, StringComparison.OrdinalIgnoreCase));
        if (string.IsNullOrWhiteSpace(localName))
        {
            throw new InvalidOperationException($"Unable to determine a valid local file name for {fileName}.");
        }

        return localName;
    }

    private static string GetDestinationPath(string fileName)
    {
        // Resolve the app-managed addon root in one place so every file download request writes into a predictable path.
        var profileTemp = AppContext.Current2.ResolveAddonPath();
        // Throws instead of returning a result, so this reaches the entrypoint's caller before any
        // transfer starts.
        if (string.IsNullOrWhiteSpace(profileTemp))
        {
            throw new InvalidOperationException("The app temp/profile directory could not be resolved for downloads.");
        }

        // Ensure the directory exists up front so later file transfers do not race on missing parents.
        Directory.CreateDirectory(profileTemp);

        // Combine and normalize the target path so a single canonical path representation is used going forward.
        return FileUtilities.NormalizePath(Path.Combine(profileTemp, fileName));
    }

    private static void EnsureDirectory(string filePath)
    {
        // A bare root such as "C:\" has no parent directory and is rejected here.
        var path = Path.GetDirectoryName(filePath);
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException($"Unable to resolve directory path for {filePath}.");
        }

        // Ensure destination directories exist before the download starts.
        var directory = Directory.CreateDirectory(path);
    }

    // Build the transfer outcome payload so the UI and callers can inspect success, cancellation, and failure details.
    private DownloadResult CreateResult(bool succeeded, bool cancelled, string localFile, string uri, Exception error)
    {
        // Size is read on failure and cancellation too. It may reflect a leftover or previously
        // installed file, or be 0 when no file exists.
        var duration = DateTime.UtcNow - startedUtc;
        long size = 0;

        // Read the file size when the file exists; metadata errors are ignored.
        try
        {
            if (File.Exists(localFile))
            {
                size = new System.IO.FileInfo(localFile).Length;
            }
        }
        catch
        {
        }

        var result = new DownloadResult
        {
            FailureException = error,
            ErrorMessage = error?.Message ?? string.Empty
        };
        result.SetSuccess(succeeded);
        result.SetCancelled(cancelled);
        result.SetFilePath(localFile);
        result.SetUrl(uri);
        result.SetFileSize(size);
        result.SetElapsed(duration);
        result.SetAverageSpeed(averageSpeed);
        return result;
    }

    // Build a standard operation outcome for early validation failures before a transfer attempt is created.
    private DownloadResult CreateFailureResult(string message, string filePath, string uri)
    {
        // FileSize and FailureException stay at their defaults, 0 and null.
        Logger.Log(message);

        // Return a non-throwing result object so the caller can surface preflight failures through the same status path as transfer failures.
        var result = new DownloadResult
        {
            ErrorMessage = message
        };
        result.SetSuccess(false);
        result.SetCancelled(false);
        result.SetFilePath(filePath);
        result.SetUrl(uri);
        result.SetElapsed(DateTime.UtcNow - startedUtc);
        result.SetAverageSpeed(averageSpeed);
        return result;
    }

    // Guard against use after dispose so stale UI events do not start transfers unexpectedly.
    private void ThrowIfDisposed()
    {
        if (isDisposed)
        {
            throw new ObjectDisposedException(nameof(DownloadManager));
        }
    }

    // Structured outcome object for download service
    public sealed class DownloadResult
    {
        /// <summary>
        /// A result with success and cancelled both false means failure. ErrorMessage and
        /// FailureException are fixed at construction, while the other fields have public setters.
        /// </summary>
        private bool success;
        private bool cancelled;
        private string filePath = string.Empty;
        private string url = string.Empty;
        private readonly string errorMessage = string.Empty;
        private readonly Exception failureException;
        private long fileSize;
        private TimeSpan elapsed;
        private double averageSpeed;


        public DownloadResult()
        {
        }

        // Expose whether the transfer completed successfully so the caller can branch on outcome.
        public bool IsSuccess()
        {
            return success;
        }

        public void SetSuccess(bool value)
        {
            success = value;
        }

        // Expose whether the user aborted the transfer so the caller can distinguish cancellation from an actual failure.
        public bool IsCancelled()
        {
            return cancelled;
        }

        public void SetCancelled(bool value)
        {
            cancelled = value;
        }

        // Expose the local output path of the download.
        public string GetFilePath()
        {
            return filePath;
        }

        public void SetFilePath(string value)
        {
            filePath = value;
        }

        // Expose the resolved remote URI used for the transfer.
        public string GetUrl()
        {
            return url;
        }

        public void SetUrl(string value)
        {
            url = value;
        }

        // Expose the human-readable error summary so the wider workflow can report why a download failed.
        public string ErrorMessage
        {
            get => errorMessage;
            init => errorMessage = value;
        }

        // Expose the underlying exception so diagnostic/logging layers can preserve stack details.
        public Exception FailureException
        {
            get => failureException;
            init => failureException = value;
        }

        // Expose the recorded file size.
        public long GetFileSize()
        {
            return fileSize;
        }

        public void SetFileSize(long value)
        {
            fileSize = value;
        }

        // Expose total operation duration.
        public TimeSpan GetElapsed()
        {
            return elapsed;
        }

        public void SetElapsed(TimeSpan value)
        {
            elapsed = value;
        }

        // Expose observed average speed in bytes per second.
        public double GetAverageSpeed()
        {
            return averageSpeed;
        }

        public void SetAverageSpeed(double value)
        {
            averageSpeed = value;
        }
    }

    // Delegate used to forward normalized progress payloads to UI code.
    public delegate void ProgressUpdateHandler(int progress, string message);

    /// <summary>
    /// DriverQlm is used by both Start entrypoints and Qlm by DownloadAsync. The mode picks the log
    /// label, the summary form, whether Completed fires and the toast text.
    /// </summary>
    private enum DownloadMode
    {
        DriverQlm,
        Qlm,
    }
}
