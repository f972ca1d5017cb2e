using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Launcher
{
    /// <summary>
    /// The messages page: one MessageItemViewModel per message the update pass loaded into
    /// AppContext.Current2.Addons. The read state comes from the ids that SaveDisabledIds keeps.
    /// </summary>
    public sealed class MessageListViewModel : ViewModelBase
    {
        private ObservableCollection<MessageItemViewModel> messages;

        public MessageListViewModel(Func<SyncState, MessageItemViewModel> createItem)
        {
            // Marks each loaded message Hide (read) or Show (unread) from the saved ids first.
            AppContext.Current2.ApplyDisabledFlags();
            Messages = new ObservableCollection<MessageItemViewModel>(AppContext.Current2.Addons.Select(createItem));
        }

        public ObservableCollection<MessageItemViewModel> Messages
        {
            get => messages;
            set
            {
                messages = value;
                OnPropertyChanged(nameof(Messages));
            }
        }

        public override void SetInstallState(AddonManager.InstallState state)
        {
        }
    }
}
