// Stand-in for the download library Downloader, which no registry here serves. It does a real
// download over HTTP with System.Net.Http.HttpClient, in a single stream: the body is written to
// "<path><DownloadFileExtension>" and moved to the target path when complete. Chunking, parallel
// and resume settings are accepted but not used, and a download is tried once. The partial file
// is removed after a failure or cancel when ClearPackageOnCompletionWithFailure is set.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader
{
    public class DownloadConfiguration
    {
        public int ChunkCount { get; set; } = 1;

        public bool ParallelDownload { get; set; }

        public int ParallelCount { get; set; } = 1;

        public int MaxTryAgainOnFailure { get; set; }

        /// <summary>
        /// Time allowed for the response headers, in milliseconds.
        /// </summary>
        public int HttpClientTimeout { get; set; } = 100000;

        /// <summary>
        /// Time allowed for each read from the response body, in milliseconds.
        /// </summary>
        public int BlockTimeout { get; set; } = 30000;

        public int BufferBlockSize { get; set; } = 8192;

        public long MaximumMemoryBufferBytes { get; set; }

        public long MinimumSizeOfChunking { get; set; }

        public bool ClearPackageOnCompletionWithFailure { get; set; }

        public bool EnableAutoResumeDownload { get; set; }

        public string DownloadFileExtension { get; set; } = ".download";
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long receivedBytesSize, long totalBytesToReceive,
            double bytesPerSecondSpeed, double averageBytesPerSecondSpeed)
        {
            this.ReceivedBytesSize = receivedBytesSize;
            this.TotalBytesToReceive = totalBytesToReceive;
            this.BytesPerSecondSpeed = bytesPerSecondSpeed;
            this.AverageBytesPerSecondSpeed = averageBytesPerSecondSpeed;
        }

        public long ReceivedBytesSize { get; }

        /// <summary>
        /// -1 when the server did not send a length.
        /// </summary>
        public long TotalBytesToReceive { get; }

        public double BytesPerSecondSpeed { get; }

        public double AverageBytesPerSecondSpeed { get; }

        /// <summary>
        /// 0..100, or 0 when the total is unknown.
        /// </summary>
        public double ProgressPercentage
        {
            get
            {
                if (this.TotalBytesToReceive <= 0)
                {
                    return 0.0;
                }

                return this.ReceivedBytesSize * 100.0 / this.TotalBytesToReceive;
            }
        }
    }

    public class DownloadService : IDisposable
    {
        private readonly DownloadConfiguration configuration;
        private readonly HttpClient client;
        private readonly object syncRoot = new object();
        private CancellationTokenSource cancellationSource;
        private bool isDisposed;

        public DownloadService(DownloadConfiguration configuration)
        {
            this.configuration = configuration ?? new DownloadConfiguration();
            this.client = new HttpClient();
            if (this.configuration.HttpClientTimeout > 0)
            {
                this.client.Timeout = TimeSpan.FromMilliseconds(this.configuration.HttpClientTimeout);
            }
        }

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        /// <summary>
        /// Downloads address to fileName. Raises DownloadFileCompleted in every case. A cancelled
        /// download throws OperationCanceledException; a failed one, including a non-success HTTP
        /// status or a timeout, throws the error it reports.
        /// </summary>
        public async Task DownloadFileTaskAsync(string address, string fileName, CancellationToken cancellationToken)
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(nameof(DownloadService));
            }

            CancellationTokenSource source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            lock (this.syncRoot)
            {
                this.cancellationSource?.Dispose();
                this.cancellationSource = source;
            }

            CancellationToken token = source.Token;
            string partPath = fileName + (this.configuration.DownloadFileExtension ?? string.Empty);
            try
            {
                await this.DownloadToPartFileAsync(address, partPath, token).ConfigureAwait(false);
                if (partPath != fileName)
                {
                    File.Move(partPath, fileName, true);
                }
            }
            catch (OperationCanceledException ex) when (token.IsCancellationRequested)
            {
                this.DeletePartFileOnFailure(partPath);
                this.OnDownloadFileCompleted(new AsyncCompletedEventArgs(ex, true, null));
                throw;
            }
            catch (OperationCanceledException ex)
            {
                // Cancelled without a cancel request: a timeout ran out.
                TimeoutException timeout = new TimeoutException("The download timed out: " + address, ex);
                this.DeletePartFileOnFailure(partPath);
                this.OnDownloadFileCompleted(new AsyncCompletedEventArgs(timeout, false, null));
                throw timeout;
            }
            catch (Exception ex)
            {
                this.DeletePartFileOnFailure(partPath);
                this.OnDownloadFileCompleted(new AsyncCompletedEventArgs(ex, false, null));
                throw;
            }

            this.OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, false, null));
        }

        public async Task DownloadFileTaskAsync(string address, string fileName)
        {
            await this.DownloadFileTaskAsync(address, fileName, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Cancels the running download, if any. The download itself ends on its own task.
        /// </summary>
        public Task CancelTaskAsync()
        {
            lock (this.syncRoot)
            {
                if (this.cancellationSource != null && !this.isDisposed)
                {
                    this.cancellationSource.Cancel();
                }
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            lock (this.syncRoot)
            {
                if (this.isDisposed)
                {
                    return;
                }

                this.isDisposed = true;
                this.cancellationSource?.Cancel();
                this.cancellationSource?.Dispose();
                this.cancellationSource = null;
            }

            this.client.Dispose();
        }

        protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            this.DownloadProgressChanged?.Invoke(this, e);
        }

        protected virtual void OnDownloadFileCompleted(AsyncCompletedEventArgs e)
        {
            this.DownloadFileCompleted?.Invoke(this, e);
        }

        private async Task DownloadToPartFileAsync(string address, string partPath, CancellationToken token)
        {
            using (HttpResponseMessage response = await this.client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(
                        $"The server returned {(int)response.StatusCode} ({response.ReasonPhrase}) for {address}.",
                        null, response.StatusCode);
                }

                long total = response.Content.Headers.ContentLength ?? -1;
                int bufferSize = Math.Max(this.configuration.BufferBlockSize, 4096);
                byte[] buffer = new byte[bufferSize];
                long received = 0;
                Stopwatch watch = Stopwatch.StartNew();
                long lastBytes = 0;
                TimeSpan lastTime = TimeSpan.Zero;
                double speed = 0.0;

                using (Stream body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                using (FileStream file = new FileStream(partPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true))
                {
                    while (true)
                    {
                        int read = await this.ReadBlockAsync(body, buffer, token).ConfigureAwait(false);
                        if (read == 0)
                        {
                            break;
                        }

                        await file.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                        received += read;

                        TimeSpan now = watch.Elapsed;
                        double interval = (now - lastTime).TotalSeconds;
                        if (interval >= 0.25)
                        {
                            speed = (received - lastBytes) / interval;
                            lastBytes = received;
                            lastTime = now;
                        }

                        double average = now.TotalSeconds > 0 ? received / now.TotalSeconds : 0.0;
                        this.OnDownloadProgressChanged(new DownloadProgressChangedEventArgs(received, total, speed, average));
                    }
                }

                if (total >= 0 && received != total)
                {
                    throw new IOException($"The download ended after {received} of {total} bytes: {address}.");
                }
            }
        }

        private async Task<int> ReadBlockAsync(Stream body, byte[] buffer, CancellationToken token)
        {
            if (this.configuration.BlockTimeout <= 0)
            {
                return await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
            }

            using (CancellationTokenSource blockSource = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                blockSource.CancelAfter(this.configuration.BlockTimeout);
                return await body.ReadAsync(buffer, 0, buffer.Length, blockSource.Token).ConfigureAwait(false);
            }
        }

        private void DeletePartFileOnFailure(string partPath)
        {
            if (!this.configuration.ClearPackageOnCompletionWithFailure)
            {
                return;
            }

            try
            {
                if (File.Exists(partPath))
                {
                    File.Delete(partPath);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
