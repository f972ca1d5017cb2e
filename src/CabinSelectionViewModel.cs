/*
 * Backs a notice dialog: the flag starts from the default setting, and saving passes it to the
 * crew config copy and then closes the open NoticeWindow.
 */
using System.Linq;
using System.Windows;
using AddonManager;

public sealed class CabinSelectionViewModel : ProgressBarBase
{
    #region Commands
    private bool _isCabinSelected;
    private RelayCommand _saveCommand;

    public CabinSelectionViewModel()
    {
        IsCabinSelected = AppContext.AppContext.GetUseDefaultSetting();

        SaveCommand = new RelayCommand(SaveClose, null);
    }
    public RelayCommand SaveCommand { get => _saveCommand; set => _saveCommand = value; }
    public bool IsCabinSelected
    {
        get => _isCabinSelected;
        set
        {
            _isCabinSelected = value;
            OnPropertyChanged(nameof(IsCabinSelected));
        }
    }

    private void SaveClose(object sender)
    {
        AppContext.AppContext.CopyCrewConfig(IsCabinSelected);
        // This matches the exact runtime type, so a NoticeWindow subclass is not closed; with no
        // such window open, nothing happens.
        var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.GetType() == typeof(NoticeWindow));
        window?.Close();
    }
    #endregion
}
