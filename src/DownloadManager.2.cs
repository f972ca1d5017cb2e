/*
 * Downloads installer files over HTTP or HTTPS with the Downloader library, reporting progress,
 * writing logs and returning results. Three entry points (DownloadProduct, DownloadProductInfo,
 * StartDownload) store per-run state, such as the update info, target objects, start time and last
 * reported percentages, then hand off to DownloadWithFallbackAsync. That method tries a parallel
 * chunked download and, on any failure other than cancellation, one single-connection retry. Each
 * attempt creates its own DownloadService and linked cancellation source, published under syncRoot
 * so CancelDownload and Dispose can reach them from another thread. Outcomes come back as
 * DownloadResult objects; only argument checks, path setup and disposal errors throw.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AddonManager;
using Downloader;

public sealed partial class DownloadManager : IDisposable
{
	/// <summary>
	/// Signature of TextProgressChanged; receives the clamped whole percentage (0–100) and a speed
	/// text built in OnDownloadProgressChanged.
	/// </summary>
	public delegate void TextProgressCallback(int p0, string p1);

	/// <summary>
	/// Outcome of one download call; CreateResult and CreateFailure never set succeeded and
	/// cancelled both true. ErrorMessage and Exception are init-only, so they must go in the object
	/// initializer, while the other values are set through the setters after construction.
	/// </summary>
	public sealed class DownloadResult
	{
		private bool succeeded;

		private bool cancelled;

		private string filePath = string.Empty;

		private string url = string.Empty;

		private readonly string errorMessage = string.Empty;

		private readonly Exception? exception;

		/// <summary>
		/// Size of the file at filePath when the result was built, read from disk rather than
		/// counted during transfer; stays 0 if the file is absent or unreadable, and for
		/// CreateFailure results.
		/// </summary>
		private long bytesDownloaded;

		private TimeSpan elapsed;

		/// <summary>
		/// Bytes per second as last reported by the library, not Mbps.
		/// </summary>
		private double averageSpeed;

		public bool IsSucceeded()
		{
			return succeeded;
		}

		public void SetSucceeded(bool value)
		{
			succeeded = value;
		}

		public bool IsCancelled()
		{
			return cancelled;
		}

		public void SetCancelled(bool value)
		{
			cancelled = value;
		}

		public string GetFilePath()
		{
			return filePath;
		}

		public void SetFilePath(string value)
		{
			filePath = value;
		}

		public string GetUrl()
		{
			return url;
		}

		public void SetUrl(string value)
		{
			url = value;
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
			init
			{
				errorMessage = value;
			}
		}

		public Exception? Exception
		{
			get
			{
				return exception;
			}
			init
			{
				exception = value;
			}
		}

		public long GetBytesDownloaded()
		{
			return bytesDownloaded;
		}

		public void SetBytesDownloaded(long value)
		{
			bytesDownloaded = value;
		}

		public TimeSpan GetElapsed()
		{
			return elapsed;
		}

		public void SetElapsed(TimeSpan value)
		{
			elapsed = value;
		}

		public double GetAverageSpeed()
		{
			return averageSpeed;
		}

		public void SetAverageSpeed(double value)
		{
			averageSpeed = value;
		}
	}

	/// <summary>
	/// Linked to the caller's token for the current attempt only; DownloadFileAsync disposes and
	/// replaces it on every call, so CancelDownload reaches just the latest attempt.
	/// </summary>
	private CancellationTokenSource? cancellationSource;

	/// <summary>
	/// Guards downloadService so CancelDownload on another thread sees either the live service or
	/// null, never a half-swapped value.
	/// </summary>
	private readonly object syncRoot = new object();

	private DownloadService? downloadService;

	private bool disposed;

	/// <summary>
	/// Latest average bytes per second from progress events; each entry point resets it to 0, and
	/// OnDownloadFinished and result building read it.
	/// </summary>
	private double averageSpeed;

	private DateTime startTime;

	/// <summary>
	/// -1 means nothing reported yet, so the first event at 0% still passes the change check; this
	/// one gates the text callback, the next one the LiveryInstaller3 path.
	/// </summary>
	private int lastReportedPercent = -1;

	private int lastInstallerPercent = -1;

	private UpdateInfo2 updateInfo;

	private AddonPackage? addonPackage;

	private SyncJob? syncJob;

	private Simulator? simulator;

	private ProgressBarBase? progressBar;

	private LiveryInstaller3? liveryInstaller;

	public ProductManager.PackType sourceInfo;

	public AddonPackage.ProductCategory productType;

	private EventHandler? completedHandler;

	private EventHandler<DownloadProgressChangedEventArgs>? progressChangedHandler;

	private TextProgressCallback? textProgressChangedHandler;

	/// <summary>
	/// Add and remove swap the delegate with a compare-exchange loop: if another thread changed the
	/// field between the read and the swap, the loop reads the new value and retries, so concurrent
	/// subscriptions are not lost. The other two events work the same way.
	/// </summary>
	public event EventHandler Completed
	{
		add
		{
			EventHandler current = completedHandler;
			EventHandler eventHandler;
			do
			{
				eventHandler = current;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler, value);
				current = Interlocked.CompareExchange(ref completedHandler, value2, eventHandler);
			}
			while ((object)current != eventHandler);
		}
		remove
		{
			EventHandler current = completedHandler;
			EventHandler eventHandler;
			do
			{
				eventHandler = current;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler, value);
				current = Interlocked.CompareExchange(ref completedHandler, value2, eventHandler);
			}
			while ((object)current != eventHandler);
		}
	}

	public event EventHandler<DownloadProgressChangedEventArgs> ProgressChanged
	{
		add
		{
			EventHandler<DownloadProgressChangedEventArgs> current = progressChangedHandler;
			EventHandler<DownloadProgressChangedEventArgs> eventHandler;
			do
			{
				eventHandler = current;
				EventHandler<DownloadProgressChangedEventArgs> value2 = (EventHandler<DownloadProgressChangedEventArgs>)Delegate.Combine(eventHandler, value);
				current = Interlocked.CompareExchange(ref progressChangedHandler, value2, eventHandler);
			}
			while ((object)current != eventHandler);
		}
		remove
		{
			EventHandler<DownloadProgressChangedEventArgs> current = progressChangedHandler;
			EventHandler<DownloadProgressChangedEventArgs> eventHandler;
			do
			{
				eventHandler = current;
				EventHandler<DownloadProgressChangedEventArgs> value2 = (EventHandler<DownloadProgressChangedEventArgs>)Delegate.Remove(eventHandler, value);
				current = Interlocked.CompareExchange(ref progressChangedHandler, value2, eventHandler);
			}
			while ((object)current != eventHandler);
		}
	}

	public event TextProgressCallback TextProgressChanged
	{
		add
		{
			TextProgressCallback current = textProgressChangedHandler;
			TextProgressCallback callback;
			do
			{
				callback = current;
				TextProgressCallback value2 = (TextProgressCallback)Delegate.Combine(callback, value);
				current = Interlocked.CompareExchange(ref textProgressChangedHandler, value2, callback);
			}
			while ((object)current != callback);
		}
		remove
		{
			TextProgressCallback current = textProgressChangedHandler;
			TextProgressCallback callback;
			do
			{
				callback = current;
				TextProgressCallback value2 = (TextProgressCallback)Delegate.Remove(callback, value);
				current = Interlocked.CompareExchange(ref textProgressChangedHandler, value2, callback);
			}
			while ((object)current != callback);
		}
	}

	/// <summary>
	/// Sets the flag first so a second call returns at once; errors from cancelling are swallowed
	/// so the source and service are still disposed.
	/// </summary>
	public void Dispose()
	{
		if (disposed)
		{
			return;
		}
		disposed = true;
		try
		{
			CancelDownload();
		}
		catch
		{
		}
		cancellationSource?.Dispose();
		downloadService?.Dispose();
		downloadService = null;
	}

	/// <summary>
	/// Runs under the lock so DownloadFileAsync's finally cannot clear the service between the null
	/// check and the call; the task from CancelTaskAsync is not awaited.
	/// </summary>
	public void CancelDownload()
	{
		lock (syncRoot)
		{
			cancellationSource?.Cancel();
			if (downloadService != null)
			{
				downloadService.CancelTaskAsync();
			}
		}
	}

	/// <summary>
	/// Resets per-run state, builds the installer path in the active directory and records it on
	/// info as the archive name. If custom paths are enabled and the cached file checks out, it
	/// returns success without downloading; otherwise it downloads from the manifest URL. Null
	/// progress, product, info or sim throws.
	/// </summary>
	public async Task<DownloadResult> DownloadProduct(ProgressBarBase? progress, AddonPackage product, UpdateInfo2 info, Simulator sim, CancellationToken cancellationToken)
	{
		if (info == null)
		{
			throw new ArgumentNullException("kernel");
		}
		updateInfo = info;
		if (progress == null)
		{
			throw new ArgumentNullException("progressBar");
		}
		progressBar = progress;
		if (product == null)
		{
			throw new ArgumentNullException("product");
		}
		addonPackage = product;
		syncJob = null;
		simulator = sim ?? throw new ArgumentNullException("device");
		averageSpeed = 0.0;
		startTime = DateTime.UtcNow;
		lastReportedPercent = -1;
		lastInstallerPercent = -1;
		productType = product.ProdType;
		// Keeps only the file name of the local path, e.g. "pkg/My%20Setup.exe" gives
		// "MySetup.exe".
		string installerFileName = GetRemoteFileName(info.GetLocalPath());
		progressBar.ProgressBarVisibility = Visibility.Visible;
		string filePath = GetInstallerPath(installerFileName);
		info.SetArchiveName(filePath);
		if (AppContext.AppContext.IsCustomPathEnabled() && SimulatorHelpers.IsCacheFileValid(info.GetLocalPath(), AppContext.AppContext.GetCachePath()))
		{
			FileLogger.Log("FlexLM installer already present (verified); skipping download.");
			return CreateResult(succeeded: true, cancelled: false, filePath, info.GetManifest(), null);
		}
		FileLogger.Log("FlexLM installer missing or invalid; starting download to " + filePath);
		return await DownloadWithFallbackAsync(info.GetManifest(), filePath, DownloadMode.Product, info, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	/// <summary>
	/// Same flow as DownloadProduct but driven by a sync job. A null progress keeps the bar from a
	/// previous run, and addonPackage is cleared so OnDownloadFinished takes its log label from the
	/// job. sourceInfo comes from the job's context.
	/// </summary>
	public async Task<DownloadResult> DownloadProductInfo(ProgressBarBase? progress, SyncJob? job, UpdateInfo2 info, Simulator sim, CancellationToken cancellationToken)
	{
		if (info == null)
		{
			throw new ArgumentNullException("kernel");
		}
		updateInfo = info;
		if (job == null)
		{
			throw new ArgumentNullException("token");
		}
		syncJob = job;
		if (progress != null)
		{
			progressBar = progress;
		}
		addonPackage = null;
		simulator = sim ?? throw new ArgumentNullException("device");
		averageSpeed = 0.0;
		startTime = DateTime.UtcNow;
		lastReportedPercent = -1;
		lastInstallerPercent = -1;
		sourceInfo = job.Context().GetPackType();
		string installerFileName = GetRemoteFileName(info.GetLocalPath());
		if (progressBar != null)
		{
			progressBar.ProgressBarVisibility = Visibility.Visible;
		}
		string filePath = GetInstallerPath(installerFileName);
		info.SetArchiveName(filePath);
		if (AppContext.AppContext.IsCustomPathEnabled() && SimulatorHelpers.IsCacheFileValid(info.GetLocalPath(), AppContext.AppContext.GetCachePath()))
		{
			FileLogger.Log("Single Use License/Token installer already present (verified); skipping download.");
			return CreateResult(succeeded: true, cancelled: false, filePath, info.GetManifest(), null);
		}
		FileLogger.Log("SUL/Token installer missing or invalid; starting download to " + filePath);
		return await DownloadWithFallbackAsync(info.GetManifest(), filePath, DownloadMode.Product, info, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	/// <summary>
	/// Direct download to a caller-given path with no cache check. Setting liveryInstaller routes
	/// later progress events to it, and Standalone mode keeps OnDownloadFinished from raising
	/// Completed.
	/// </summary>
	public Task<DownloadResult> StartDownload(string url, string filePath, LiveryInstaller3 installer, UpdateInfo2 info, CancellationToken cancellationToken)
	{
		LiveryInstaller3 dispatcher = installer ?? throw new ArgumentNullException("dispatcher");
		liveryInstaller = dispatcher;
		updateInfo = info;
		averageSpeed = 0.0;
		startTime = DateTime.UtcNow;
		lastReportedPercent = -1;
		lastInstallerPercent = -1;
		return DownloadWithFallbackAsync(url, filePath, DownloadMode.Standalone, info, cancellationToken);
	}

	/// <summary>
	/// Validation failures return a failure result without touching the network. Runs parallel
	/// first (4 connections, 8 chunks); a result that is neither success nor cancellation triggers
	/// one retry with 1 connection and 1 chunk, after the ".tmp" package is deleted so the retry
	/// starts from scratch.
	/// </summary>
	private async Task<DownloadResult> DownloadWithFallbackAsync(string downloadUrl, string destinationPath, DownloadMode mode, UpdateInfo2 info, CancellationToken ct)
	{
		if (string.IsNullOrWhiteSpace(downloadUrl))
		{
			return CreateFailure("Download URL is missing or invalid.", destinationPath, downloadUrl);
		}
		if (!Uri.TryCreate(downloadUrl, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			return CreateFailure("Download URL is not a valid HTTP/HTTPS address: " + downloadUrl, destinationPath, downloadUrl);
		}
		string destinationDirectory = destinationPath;
		// Creates the parent directory of the destination file; a path with no directory part
		// throws.
		EnsureDirectoryExists(destinationDirectory);
		DownloadConfiguration configuration = CreateConfiguration(paralel: true, 4, 8);
		DownloadResult result = await DownloadFileAsync(uri.ToString(), destinationPath, mode, info, configuration, ct).ConfigureAwait(continueOnCapturedContext: false);
		if (result.IsSucceeded() || result.IsCancelled())
		{
			return result;
		}
		FileLogger.Log("Parallel Downloader failed for '" + Path.GetFileName(destinationPath) + "'; trying single-thread fallback: " + result.ErrorMessage);
		DeletePartialFile(destinationPath);
		DownloadConfiguration configuration2 = CreateConfiguration(paralel: false, 1, 1);
		return await DownloadFileAsync(uri.ToString(), destinationPath, mode, info, configuration2, ct).ConfigureAwait(continueOnCapturedContext: false);
	}

	/// <summary>
	/// Each call owns one DownloadService: published for CancelDownload, wired to both handlers,
	/// awaited, then unwired and disposed in finally. A transfer that ends without throwing after
	/// the linked token was cancelled is still reported as cancelled.
	/// </summary>
	private async Task<DownloadResult> DownloadFileAsync(string url, string filePath, DownloadMode mode, UpdateInfo2 info, DownloadConfiguration configuration, CancellationToken ct)
	{
		ThrowIfDisposed();
		DownloadService? service = null;
		cancellationSource?.Dispose();
		// The linked source lets both the caller's token and CancelDownload stop this attempt.
		cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
		try
		{
			service = new DownloadService(configuration);
			lock (syncRoot)
			{
				downloadService = service;
			}
			service.DownloadProgressChanged += OnDownloadProgressChanged;
			service.DownloadFileCompleted += OnDownloadFileCompleted;
			FileLogger.Log("Starting " + (mode == DownloadMode.Standalone ? "direct" : "product") + " download: " + Path.GetFileName(filePath));
			await service.DownloadFileTaskAsync(url, filePath, cancellationSource.Token).ConfigureAwait(continueOnCapturedContext: false);
			if (cancellationSource.IsCancellationRequested)
			{
				FileLogger.Log("Download cancelled: " + Path.GetFileName(filePath));
				return CreateResult(succeeded: false, cancelled: true, filePath, url, null);
			}
			// Verification errors fall into the general catch below, so they yield a failed,
			// non-cancelled result and trigger the fallback.
			VerifyDownloadedFile(filePath);
			OnDownloadFinished(mode);
			return CreateResult(succeeded: true, cancelled: false, filePath, url, null);
		}
		catch (OperationCanceledException ex)
		{
			FileLogger.Log("Download cancelled: " + Path.GetFileName(filePath));
			return CreateResult(succeeded: false, cancelled: true, filePath, url, ex);
		}
		catch (Exception ex)
		{
			FileLogger.Log("Download failed for " + Path.GetFileName(filePath) + ": " + ex.Message);
			FileLogger.LogMessage($"Error: {ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
			NotifyDownloadError(ex, mode);
			return CreateResult(succeeded: false, cancelled: false, filePath, url, ex);
		}
		finally
		{
			if (service != null)
			{
				service.DownloadProgressChanged -= OnDownloadProgressChanged;
				service.DownloadFileCompleted -= OnDownloadFileCompleted;
				service.Dispose();
			}
			lock (syncRoot)
			{
				// Clears the shared field only if it still holds this attempt's service, so a
				// newer attempt's service stays published.
				if (downloadService == service)
				{
					downloadService = null;
				}
			}
		}
	}

	/// <summary>
	/// 5 retries on failure, 15 s HTTP timeout, 5 s block timeout, 128 KiB buffers, 50 MiB memory
	/// cap, 8 MiB minimum size for chunking. The ".tmp" extension is what DeletePartialFile and
	/// VerifyDownloadedFile look for next to the target.
	/// </summary>
	private static DownloadConfiguration CreateConfiguration(bool paralel, int cpu, int chunkCount)
	{
		return new DownloadConfiguration
		{
			ChunkCount = chunkCount,
			ParallelDownload = paralel,
			ParallelCount = cpu,
			MaxTryAgainOnFailure = 5,
			HttpClientTimeout = 15000,
			BlockTimeout = 5000,
			BufferBlockSize = 128 * 1024,
			MaximumMemoryBufferBytes = 50 * 1024 * 1024,
			MinimumSizeOfChunking = 8 * 1024 * 1024,
			ClearPackageOnCompletionWithFailure = true,
			EnableAutoResumeDownload = true,
			DownloadFileExtension = ".tmp"
		};
	}

	/// <summary>
	/// Speed is converted to megabits: 1,250,000 B/s × 8 / 1,000,000 = 10 Mbps. The percent is
	/// clamped (e.g. 100.4 becomes 100) and truncated to int, and a report goes out only when that
	/// whole number changes, so many events within one percent produce one report.
	/// </summary>
	private void OnDownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
	{
		averageSpeed = e.AverageBytesPerSecondSpeed;
		int val = (int)Math.Clamp(e.ProgressPercentage, 0.0, 100.0);
		double value = Math.Round(e.BytesPerSecondSpeed * 8.0 / 1000000.0, 2);
		// Once StartDownload has set a LiveryInstaller3, it gets the report and ProgressChanged
		// subscribers get the raw event; otherwise only TextProgressChanged fires.
		if (liveryInstaller != null)
		{
			if (val != lastInstallerPercent)
			{
				lastInstallerPercent = val;
				this.progressChangedHandler?.Invoke(this, e);
				liveryInstaller.ReportProgress(1, $"Downloading: {value} Mbps");
			}
		}
		else if (val != lastReportedPercent)
		{
			lastReportedPercent = val;
			this.textProgressChangedHandler?.Invoke(val, $"Downloading: {value} Mbps");
		}
	}

	/// <summary>
	/// Logging only; DownloadFileAsync decides the result from the awaited task and the token.
	/// </summary>
	private void OnDownloadFileCompleted(object? sender, AsyncCompletedEventArgs e)
	{
		if (e.Cancelled)
		{
			FileLogger.Log("Download cancelled by user.");
		}
		else if (e.Error != null)
		{
			FileLogger.Log("Download error reported: " + e.Error.Message);
			FileLogger.LogMessage($"Download error details: {e.Error}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
		}
		else
		{
			FileLogger.Log("Download completed (event handler).");
		}
	}

	/// <summary>
	/// Elapsed time runs from the entry point's start, so it includes a fallback attempt if one
	/// ran. Standalone mode logs and returns before Completed is raised; product mode labels the
	/// log with the package name, else the job label, else a default text.
	/// </summary>
	private void OnDownloadFinished(DownloadMode mode)
	{
		TimeSpan timeSpan = DateTime.UtcNow - startTime;
		double value = Math.Round(averageSpeed * 8.0 / 1000000.0, 2);
		if (mode == DownloadMode.Standalone)
		{
			FileLogger.Log($"Token installer download and extraction completed in {Math.Round(timeSpan.TotalSeconds, 2)}s | Average speed: {value} Mbps");
			return;
		}
		string value2 = addonPackage != null ? addonPackage.UiName : (syncJob?.GetLabel() ?? "FlexLM product");
		string value3 = simulator?.SimName ?? "FlexLM device";
		FileLogger.Log($"{value2} installer for {value3} download and extraction completed in {Math.Round(timeSpan.TotalSeconds, 2)}s | Average speed: {value} Mbps");
		this.completedHandler?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Shows a toast only when the exception message contains "token" in any case, with text chosen
	/// by mode; other errors are only logged by the caller.
	/// </summary>
	private void NotifyDownloadError(Exception exception, DownloadMode mode)
	{
		string message = exception.Message ?? string.Empty;
		if (message.Contains("token", StringComparison.OrdinalIgnoreCase))
		{
			if (mode == DownloadMode.Standalone)
			{
				ToastNotifier.ShowToast("Token installer error", "SOLIDWORKS Token installer download failed. Check network/TLS/.NET policy before retrying.", false);
			}
			else
			{
				ToastNotifier.ShowToast("Token installer error", "FlexLM product token installer download failed. Token-server installers can fail when .NET requires legacy TLS 1.0/1.1 where server TLS is disabled. Set TLS 1.2 only if enforcement is clear, keep TLS 1.0/1.1 enabled for token-server installers, or switch Downloader to System.Net.WebClient for these downloads.", false);
			}
		}
	}

	/// <summary>
	/// Waits up to 10 s for exclusive access and continues to the checks whether or not that wait
	/// succeeded. It then requires a non-empty file and no leftover ".tmp" package beside it.
	/// </summary>
	private static void VerifyDownloadedFile(string filePath)
	{
		WaitForFileRelease(filePath, 10000);
		if (!File.Exists(filePath))
		{
			throw new IOException("Download finished but file was not found: " + filePath);
		}
		FileInfo fileInfo = new FileInfo(filePath);
		if (fileInfo.Length <= 0)
		{
			throw new IOException("Download finished but file is empty: " + filePath);
		}
		string text = filePath + ".tmp";
		if (File.Exists(text))
		{
			throw new IOException("Download cleanup failed because Downloader metadata still exists: " + text);
		}
	}

	/// <summary>
	/// Polls every 200 ms by opening the file with FileShare.None; any exception, whether locked or
	/// missing, counts as not yet released. With 10,000 ms that is about 50 tries before returning
	/// false.
	/// </summary>
	private static bool WaitForFileRelease(string filePath, int timeoutMilliseconds)
	{
		DateTime utcNow = DateTime.UtcNow;
		while ((DateTime.UtcNow - utcNow).TotalMilliseconds < (double)timeoutMilliseconds)
		{
			try
			{
				using FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
				return true;
			}
			catch
			{
				Thread.Sleep(200);
			}
		}
		return false;
	}

	/// <summary>
	/// Best effort: a failed delete is ignored so the fallback attempt still runs.
	/// </summary>
	private static void DeletePartialFile(string filePath)
	{
		try
		{
			string partialPath = filePath + ".tmp";
			if (File.Exists(partialPath))
			{
				File.Delete(partialPath);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Removes "%20" entirely rather than decoding it to a space, then keeps the last path segment;
	/// a name ending in a separator leaves nothing and throws.
	/// </summary>
	private static string GetRemoteFileName(string fileName)
	{
		if (string.IsNullOrWhiteSpace(fileName))
		{
			throw new ArgumentException("Remote file name is empty.", "fileName");
		}
		string text = Path.GetFileName(fileName.Replace("%20", string.Empty, StringComparison.OrdinalIgnoreCase));
		if (string.IsNullOrWhiteSpace(text))
		{
			throw new InvalidOperationException("Remote file name is invalid: " + fileName + ".");
		}
		return text;
	}

	/// <summary>
	/// Creates the active directory if needed; a blank setting throws before any download starts.
	/// </summary>
	private static string GetInstallerPath(string installerFileName)
	{
		string text = AppContext.AppContext.GetActivePath();
		if (string.IsNullOrWhiteSpace(text))
		{
			throw new InvalidOperationException("FlexLM installer backup directory is invalid.");
		}
		Directory.CreateDirectory(text);
		return FileUtilities.NormalizePath(Path.Combine(text, installerFileName));
	}

	private static void EnsureDirectoryExists(string filePath)
	{
		string fileName = filePath;
		string directoryName = Path.GetDirectoryName(fileName);
		if (string.IsNullOrWhiteSpace(directoryName))
		{
			throw new InvalidOperationException("The destination directory is invalid: " + filePath + ".");
		}
		DirectoryInfo directoryInfo = Directory.CreateDirectory(directoryName);
	}

	/// <summary>
	/// BytesDownloaded is the file's size on disk at this moment, and 0 if reading it fails.
	/// ErrorMessage is empty when no exception is passed, including cancellations detected through
	/// the token.
	/// </summary>
	private DownloadResult CreateResult(bool succeeded, bool cancelled, string filePath, string url, Exception? exception)
	{
		TimeSpan timeSpan = DateTime.UtcNow - startTime;
		long num = 0L;
		try
		{
			if (File.Exists(filePath))
			{
				num = new FileInfo(filePath).Length;
			}
		}
		catch
		{
		}
		DownloadResult result = new DownloadResult
		{
			Exception = exception,
			ErrorMessage = (exception?.Message ?? string.Empty)
		};
		result.SetSucceeded(succeeded);
		result.SetCancelled(cancelled);
		result.SetFilePath(filePath);
		result.SetUrl(url);
		result.SetBytesDownloaded(num);
		result.SetElapsed(timeSpan);
		result.SetAverageSpeed(averageSpeed);
		return result;
	}

	/// <summary>
	/// Used for validation failures before any attempt, so there is no exception and
	/// BytesDownloaded stays 0.
	/// </summary>
	private DownloadResult CreateFailure(string message, string filePath, string url)
	{
		FileLogger.Log(message);
		DownloadResult result = new DownloadResult
		{
			ErrorMessage = message
		};
		result.SetSucceeded(false);
		result.SetCancelled(false);
		result.SetFilePath(filePath);
		result.SetUrl(url);
		result.SetElapsed(DateTime.UtcNow - startTime);
		result.SetAverageSpeed(averageSpeed);
		return result;
	}

	private void ThrowIfDisposed()
	{
		if (disposed)
		{
			throw new ObjectDisposedException("DownloadManager");
		}
	}
}
