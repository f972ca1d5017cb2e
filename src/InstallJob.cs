/*
 * Runs one install or update of a product as a queued job. The constructor stores the product,
 * simulator, package options and observer, and takes its action from the product's ActionType and
 * Name. Execute blocks until RunAsync has finished. RunAsync shows the observer's progress bar and
 * hands the work to AddonInstaller.
 */
using System;
using System.Threading.Tasks;

public sealed class InstallJob : InstallerBase
{
    public InstallJob(Product product, Simulators simulator, PackageInfo package, ViewModelBase observer)
    {
        this.SetProduct(product);
        this.SetComponent(simulator);
        this.SetOptions(package);
        this.Observer = observer;
        this.SetAction(this.ResolveAction(product.ActionType, product.Name));
        this.SetProductName(product.UiName);
    }

    public Product GetProduct()
    {
        return this.product;
    }

    public void SetProduct(Product product)
    {
        this.product = product;
    }

    protected override void Execute()
    {
        // Blocks the calling thread until the asynchronous operation completes, so Execute returns
        // only after the install has ended.
        Task.Run(new Func<Task>(this.RunAsync)).Wait();
    }

    private async Task RunAsync()
    {
        try
        {
            // The visibility change is made before the installer runs, so the bar appears while it
            // works.
            this.Observer.ProgressBarVisibility = System.Windows.Visibility.Visible;
            this.Observer.OnPropertyChanged(ResourceStrings.GetString(-489450803));
            await AddonInstaller.RunOperationAsync(this.GetProduct(), this.GetComponent(), this.GetOptions(), this.GetAction(), this.Observer);
        }
        catch (Exception ex)
        {
            // A failure is shown as a toast and logged twice, once as a short message and once
            // with the full exception. It is not rethrown, so Execute returns normally.
            ToastNotifier.ShowToast(ResourceStrings.GetString(-489523055), ResourceStrings.GetString(-489522305) + this.GetProduct().UiName + ResourceStrings.GetString(-489452553) + this.GetComponent().SimName, false);
            Logger.Log($"{ResourceStrings.GetString(-489522305)}{this.GetProduct().UiName}{ResourceStrings.GetString(-489452553)}{this.GetComponent().SimName}{ResourceStrings.GetString(-489478327)}{ex.Message}");
            Logger.Log($"{ResourceStrings.GetString(-489426868)}{ex}", AppContext.Current2.IsSteamInstall(), false);
        }
    }

    private Product product;
}
