/*
 * Backs a settings dialog with one bound flag. The constructor seeds the flag from the app
 * context's offline-mode check, and the save command hands it back to the context and then closes
 * the open update-policy dialog.
 */
using System.Linq;
using System.Windows;
using Launcher;

public sealed class CabinSettingsViewModel : ViewModelBase
{
    public CabinSettingsViewModel()
    {
        IsCabinSelected = AppContext.Current2.ShouldUseOfflineMode();
        SaveCommand = new RelayCommand(Save, null);
    }

    public RelayCommand SaveCommand { get; set; }

    bool isCabinSelected;
    public bool IsCabinSelected
    {
        get { return isCabinSelected; }
        set { isCabinSelected = value; OnPropertyChanged("IsCabinSelected"); }
    }

    public override void SetInstallState(AddonManager.InstallState state)
    {
    }

    private void Save(object obj)
    {
        AppContext.Current2.CopyLibrarySettings(IsCabinSelected);
        var dialogs = Application.Current.Windows.OfType<Window>();
        // Compares the exact runtime type, so a window of a subclass of the dialog is not closed.
        // If no such window is open, the setting is still saved.
        var matchedDialog = dialogs.FirstOrDefault(x => x.GetType() == typeof(CabinUpdatePolicyDialog));
        if (matchedDialog != null)
        {
            matchedDialog.Close();
        }
    }
}
