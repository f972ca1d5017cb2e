/*
 * Runs queued install steps one at a time on a single long-running background task. Enqueue marks
 * a step queued and adds it to a blocking collection. ConsumeJobs takes the steps in turn, runs
 * each to completion and then calls OnJobCompleted. That call refreshes every product, fires the
 * cleanup handlers and, if nothing else is waiting, does the batch-end work for the active
 * simulator. Shutdown stops new steps and waits for the worker to drain the rest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AddonManager;

public static class JobWorker
{
    /// <summary>
    /// Backed by a queue by default, so steps run in the order they were added.
    /// </summary>
    private static readonly BlockingCollection<InstallStepBase> jobs;
    private static Task workerTask;
    /// <summary>
    /// Invoked with a null sender and null args after each finished step and by
    /// InvokeCleanupHandlers.
    /// </summary>
    private static EventHandler? cleanupHandlers;

    static JobWorker()
    {
        jobs = new BlockingCollection<InstallStepBase>();
        // The consumer starts here, so the worker exists from the first use of any member.
        StartWorker();
    }

    public static void AddCleanupHandler(EventHandler handler)
    {
        cleanupHandlers += handler;
    }

    public static void RemoveCleanupHandler(EventHandler handler)
    {
        cleanupHandlers -= handler;
    }

    private static void StartWorker()
    {
        workerTask = Task.Factory.StartNew(ConsumeJobs, TaskCreationOptions.LongRunning);
    }

    public static void Enqueue(InstallStepBase job)
    {
        // A step without a progress object is queued with no state change and no toast.
        if (job.Settings != null)
        {
            job.Settings.HandleMessage(ProductManager.UpdateState.Queued);
            if (job.GetEnabled())
            {
                string title = $"{job.GetAction()}{StringTable.GetString(-489521358)}";
                string message = $"{job.GetAction()}{StringTable.GetString(-489526333)}{job.GetLabel()}{StringTable.GetString(-489452553)}{job.GetState().SimName}{StringTable.GetString(-489521367)}";
                ToastNotifier.ShowToast(title, message, false);
            }
        }

        // Throws InvalidOperationException once Shutdown has called CompleteAdding.
        jobs.Add(job);
    }

    public static void TakeJob(InstallStepBase job)
    {
        // Each waiting step is taken once and put back behind the others, except the given one,
        // so the rest keep their order.
        for (int count = jobs.Count; count > 0 && jobs.TryTake(out var taken); count--)
        {
            // With [A, B, C] and job B, A goes to the back, B is dropped and C goes to the back,
            // giving [A, C]. The Count snapshot stops the loop before re-added steps are seen
            // again.
            if (taken != job)
            {
                jobs.Add(taken);
            }
        }
    }

    public static void Shutdown()
    {
        // The consumer still runs the steps already queued and then its loop ends. Wait returns
        // after that and rethrows any worker failure as an AggregateException.
        jobs.CompleteAdding();
        workerTask.Wait();
    }

    public static List<InstallStepBase> GetPendingJobs()
    {
        // This is a snapshot of waiting steps, and the step now executing has already been taken,
        // so it is not included.
        return jobs.ToList();
    }

    private static void OnJobCompleted(InstallStepBase job)
    {
        foreach (AddonPackage product in AppContext.AppContext.Products)
        {
            product.ReadVersions();
            product.UpdateStatus();
        }

        cleanupHandlers?.Invoke(null, null);

        if (job.Settings != null)
        {
            job.Settings.Start();
        }

        // Count is read after the refresh, so the batch-end work runs only when no step is waiting
        // right now. A step added meanwhile defers it to that step's completion.
        if (jobs.Count == 0)
        {
            try
            {
                bool showAdvancedOptions = AppContext.AppContext.GetShowAdvancedOptions();
                SimulatorHelpers.ApplyAircraftConfig(showAdvancedOptions);
            }
            catch (Exception ex)
            {
                FileLogger.Log(StringTable.GetString(-489428986));
                FileLogger.LogMessage(StringTable.GetString(-489428758) + ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }

            try
            {
                if (AppContext.AppContext.GetActiveSimulator().GetSimType() == Simulator.SimType.MSFS)
                {
                    // Single runs the full cleanup, Store cleans the secondary install and Steam
                    // the primary one. Any other source cleans nothing but still starts the
                    // background worker.
                    if (AppContext.AppContext.GetMsfsSource() != ProductManager.StoreKind.Single)
                    {
                        if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Store)
                        {
                            InstallManager.CleanSecondaryInstall(InstallManager.GameEdition.Msfs2020, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                        if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Steam)
                        {
                            InstallManager.CleanPrimaryInstall(InstallManager.GameEdition.Msfs2020, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                    }
                    else
                    {
                        InstallManager.RunFullCleanup(InstallManager.GameEdition.Msfs2020, AppContext.AppContext.GetShowAdvancedOptions());
                    }

                    StartBackgroundWorkerLogged();
                }
                else if (AppContext.AppContext.GetActiveSimulator().GetSimType() == Simulator.SimType.MSFS2024)
                {
                    if (AppContext.AppContext.GetMsfs2024Source() != ProductManager.StoreKind.Single)
                    {
                        if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Store)
                        {
                            InstallManager.CleanSecondaryInstall(InstallManager.GameEdition.Msfs2024, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                        if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Steam)
                        {
                            InstallManager.CleanPrimaryInstall(InstallManager.GameEdition.Msfs2024, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                    }
                    else
                    {
                        InstallManager.RunFullCleanup(InstallManager.GameEdition.Msfs2024, AppContext.AppContext.GetShowAdvancedOptions());
                    }

                    StartBackgroundWorkerLogged();
                }

                // This runs for any simulator type, but it is skipped if an earlier call in this
                // try throws, since the empty catch ends the block silently.
                if (Directory.Exists(AppContext.AppContext.GetDefaultPath()))
                {
                    Directory.Delete(AppContext.AppContext.GetDefaultPath(), true);
                }
            }
            catch (Exception)
            {
            }
        }

        // Logged for every step, whether or not the batch-end work ran.
        FileLogger.Log(StringTable.GetString(-489521164) + job.GetContext().GetChecksum());
    }

    private static void StartBackgroundWorkerLogged()
    {
        try
        {
            SimulatorHelpers.StartBackgroundWorker();
            FileLogger.Log(StringTable.GetString(-489471750));
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489471778));
            FileLogger.LogMessage(StringTable.GetString(-489446377) + ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    public static void InvokeCleanupHandlers()
    {
        cleanupHandlers?.Invoke(null, null);
    }

    private static void ConsumeJobs()
    {
        // Blocks while the queue is empty, and ends only after CompleteAdding once all steps are
        // taken.
        foreach (InstallStepBase job in jobs.GetConsumingEnumerable())
        {
            if (job.Settings != null)
            {
                job.Settings.HandleMessage(ProductManager.UpdateState.InProgress);
            }

            job.Execute();
            OnJobCompleted(job);
        }
    }
}
