/*
 * Holds a single static queue of install jobs and runs them one at a time, in the order they were
 * added, on one long-running background task. Enqueue marks a job as queued and may show a toast.
 * The worker marks it in progress, starts it, and then calls OnJobFinished. That method re-reads
 * every product's versions, raises the changed event and resets the job's observer. When no job is
 * left waiting, it also writes the local sim file, syncs files for the selected simulator and
 * deletes the default addon folder. Stop ends intake and waits for the queued jobs to drain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Launcher;

public static class JobQueue
{
    /// <summary>
    /// The worker starts the first time the class is touched, so a job is never added without a
    /// consumer running.
    /// </summary>
    static JobQueue()
    {
        JobQueue.StartWorker();
    }

    /// <summary>
    /// Adds the handler without a lock. CompareExchange stores the combined delegate only if the
    /// field still holds the value that was read. If another thread changed the field in between,
    /// the loop retries with the newer value.
    /// </summary>
    public static void AddChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler = JobQueue.changed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref JobQueue.changed, (EventHandler)Delegate.Combine(comparand, handler), comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// Removes the handler with the same retry loop. Removing a handler that is not subscribed
    /// leaves the delegate as it was, and the loop ends after one pass.
    /// </summary>
    public static void RemoveChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler = JobQueue.changed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref JobQueue.changed, (EventHandler)Delegate.Remove(comparand, handler), comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// GetConsumingEnumerable blocks while the queue is empty and ends only once CompleteAdding has
    /// been called and every remaining job has been taken. LongRunning suits a loop that occupies
    /// its thread for the life of the queue.
    /// </summary>
    private static void StartWorker()
    {
        JobQueue.worker = Task.Factory.StartNew(() =>
        {
            foreach (InstallerBase job in JobQueue.jobs.GetConsumingEnumerable())
            {
                if (job.Observer != null)
                {
                    job.Observer.SetInstallState(AddonManager.InstallState.InProgress);
                }
                job.Start();
                JobQueue.OnJobFinished(job);
            }
        }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// The observer is set to Queued before the Add, so the UI shows Queued before the worker can
    /// switch it to InProgress. A job without an observer is queued with no state change and no
    /// toast.
    /// </summary>
    public static void Enqueue(InstallerBase job)
    {
        if (job.Observer != null)
        {
            job.Observer.SetInstallState(AddonManager.InstallState.Queued);
            if (job.IsEnabled())
            {
                string title = $"{job.GetAction()}{ResourceStrings.GetString(-489521358)}";
                string message = $"{job.GetAction()}{ResourceStrings.GetString(-489526333)}{job.GetProductName()}{ResourceStrings.GetString(-489452553)}{job.GetComponent().SimName}{ResourceStrings.GetString(-489521367)}";
                ToastNotifier.ShowToast(title, message, false);
            }
        }
        JobQueue.jobs.Add(job);
    }

    /// <summary>
    /// The count snapshot bounds the loop, so jobs that have been re-added are not taken a second
    /// time. If the job is absent, every item goes back in its old order. Every copy of the same
    /// job reference is dropped.
    /// </summary>
    public static void Dequeue(InstallerBase job)
    {
        InstallerBase taken;
        // Each waiting job is taken once and put back behind the others, except the given one, so
        // the rest keep their order.
        for (int count = JobQueue.jobs.Count; count > 0 && JobQueue.jobs.TryTake(out taken); count--)
        {
            if (taken != job)
            {
                JobQueue.jobs.Add(taken);
            }
        }
    }

    /// <summary>
    /// Jobs already queued still run before the worker exits. After this call, Add on the completed
    /// collection throws, so Enqueue fails.
    /// </summary>
    public static void Stop()
    {
        JobQueue.jobs.CompleteAdding();
        JobQueue.worker.Wait();
    }

    /// <summary>
    /// Returns a snapshot copy. The job being run has already been taken from the collection, so it
    /// is not in the list.
    /// </summary>
    public static List<InstallerBase> GetPendingJobs()
    {
        return JobQueue.jobs.ToList();
    }

    /// <summary>
    /// Runs on the worker thread after each job. Products are refreshed before listeners hear of
    /// the change, so handlers see the new versions and status.
    /// </summary>
    private static void OnJobFinished(InstallerBase job)
    {
        foreach (Product product in AppContext.Current2.Products)
        {
            product.ReadVersions();
            product.UpdateStatus();
        }
        EventHandler eventHandler = JobQueue.changed;
        if (eventHandler != null)
        {
            eventHandler(null, null);
        }
        if (job.Observer != null)
        {
            job.Observer.ResetProgress();
            job.Observer.OnTaskFinished();
        }
        // The batch-end work runs only when nothing else is waiting, so a run of queued jobs
        // triggers it once, after the last one.
        if (JobQueue.jobs.Count == 0)
        {
            try
            {
                CacheCleaner.WriteLocalSimXmlFile(AppContext.Current2.IsRefreshing());
            }
            catch (Exception ex)
            {
                // A failed SimConnect file write is logged and the sync below still runs.
                Logger.Log("Failed to clear out products and install new ones.");
                Logger.Log(ResourceStrings.GetString(-489428758) + ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            }
            try
            {
                // Any exception from the syncs or from the folder deletion below is swallowed by
                // the outer catch with nothing logged.
                if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS)
                {
                    // For MSFS the primary source decides the sync. Single runs RunSyncAll, Store
                    // syncs secondary files and Steam syncs primary files. Any other value runs no
                    // sync, though the schema update still runs.
                    if (AppContext.Current2.GetPrimarySource() != AddonManager.InstallSource.Single)
                    {
                        if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Store)
                        {
                            InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                        }
                        if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Steam)
                        {
                            InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                        }
                    }
                    else
                    {
                        InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                    }
                    try
                    {
                        // A failed schema update is logged and does not stop the folder deletion
                        // below.
                        CacheCleaner.UpdateSchema();
                        Logger.Log("Schema Updated");
                    }
                    catch (Exception ex2)
                    {
                        Logger.Log("Schema Update Failed");
                        Logger.Log("Schema Update Failed - " + ex2.ToString(), AppContext.Current2.IsSteamInstall(), false);
                    }
                }
                if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
                {
                    // The MSFS2024 branch follows the same pattern but takes its source from
                    // GetStoreSource.
                    if (AppContext.Current2.GetStoreSource() != AddonManager.InstallSource.Single)
                    {
                        if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Store)
                        {
                            InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                        }
                        if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Steam)
                        {
                            InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                        }
                    }
                    else
                    {
                        InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                    }
                    try
                    {
                        CacheCleaner.UpdateSchema();
                        Logger.Log("Schema Updated");
                    }
                    catch (Exception ex3)
                    {
                        Logger.Log("Schema Update Failed");
                        Logger.Log("Schema Update Failed - " + ex3.ToString(), AppContext.Current2.IsSteamInstall(), false);
                    }
                }
                // The default addon folder is deleted recursively once the queue is empty.
                if (Directory.Exists(AppContext.Current2.GetDefaultAddonPath()))
                {
                    Directory.Delete(AppContext.Current2.GetDefaultAddonPath(), true);
                }
            }
            catch (Exception)
            {
            }
        }
        // Logged for each finished job, whether or not the batch-end work ran.
        Logger.Log(ResourceStrings.GetString(-489521164) + job.GetOptions().GetFileName());
    }

    /// <summary>
    /// Reading the field into a local means a handler removed on another thread cannot leave a null
    /// delegate to be called. Listeners get a null sender and null args.
    /// </summary>
    public static void NotifyChanged()
    {
        EventHandler eventHandler = JobQueue.changed;
        if (eventHandler != null)
        {
            eventHandler(null, null);
        }
    }

    /// <summary>
    /// Shared by the callers of Enqueue and Dequeue and by the worker. The collection's default
    /// backing queue gives first-in, first-out order.
    /// </summary>
    private static readonly BlockingCollection<InstallerBase> jobs = new BlockingCollection<InstallerBase>();

    private static Task worker;

    private static EventHandler changed;
}
