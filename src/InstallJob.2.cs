/*
 * Runs one add-on package install as a queued step. The constructor fills the base step with the
 * package, simulator, update info and progress object, and derives the action from the package's
 * action type and name. Execution runs PackageInstaller.ApplyAsync on the thread pool and waits
 * for it, and a failure becomes a toast and log entries.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

public sealed class InstallJob : InstallStepBase
{
    private AddonPackage product;

    public InstallJob(AddonPackage product, Simulator simulator, UpdateInfo2 updateInfo, ProgressBarBase progress)
    {
        SetProduct(product);
        SetState(simulator);
        SetContext(updateInfo);
        Settings = progress;
        // product must not be null, because its ActionType, Name and UiName are read here.
        SetAction(ResolveAction(product.ActionType, product.Name));
        SetLabel(product.UiName);
    }

    public AddonPackage GetProduct()
    {
        return product;
    }

    public void SetProduct(AddonPackage value)
    {
        product = value;
    }

    protected override void ExecuteCore()
    {
        // Blocks the calling thread until the install ends, so the step counts as finished only
        // afterwards.
        Task.Run(RunAsync).Wait();
    }

    private async Task RunAsync()
    {
        try
        {
            Settings.ProgressBarVisibility = Visibility.Visible;
            Settings.OnPropertyChanged(StringTable.GetString(-489450803));
            await PackageInstaller.ApplyAsync(GetProduct(), GetState(), GetContext(), GetAction(), Settings);
        }
        catch (Exception ex)
        {
            ToastNotifier.ShowToast(StringTable.GetString(-489523055), string.Concat(StringTable.GetString(-489522305), GetProduct().UiName, StringTable.GetString(-489452553), GetState().SimName), false);
            FileLogger.Log($"{StringTable.GetString(-489522305)}{GetProduct().UiName}{StringTable.GetString(-489452553)}{GetState().SimName}{StringTable.GetString(-489478327)}{ex.Message}");
            FileLogger.LogMessage($"{StringTable.GetString(-489426868)}{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }
}
