/*
 * Presents one SyncState as a bindable list item. The constructor copies the state's title and
 * path into display properties. It then picks one of two looks, based on whether the state's
 * progress is zero: the visibility of the mark-as-read control, an image resource and a status
 * text. Each display property notifies through ViewModelBase when it changes, so WPF bindings
 * follow updates. The MarkAsRead command switches the item to the zero-progress look and then
 * calls RecordIndex on the wrapped SyncState, so the constructor argument must not be null.
 */
#nullable disable
using Downloader;
using Newtonsoft.Json;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Launcher
{
    public sealed class MessageItemViewModel : ViewModelBase
    {
        private Visibility markAsReadVisibility;

        private SyncState message;

        private string messageText;

        private Visibility progressBarVisibility;

        private ImageSource imageSource;

        private string title;

        private string updateText;

        private RelayCommand markAsRead;

        public MessageItemViewModel(SyncState message)
        {
            MarkAsRead = new RelayCommand(OnMarkAsRead, null);
            Message = message;
            // Title and MessageText are read from the SyncState only here, and nothing in this
            // class refreshes them if that state changes later.
            Title = Message.Title;
            MessageText = Message.GetPath();
            // Hidden keeps the progress bar's layout space while it is invisible, and no code in
            // this class ever makes it visible.
            ProgressBarVisibility = Visibility.Hidden;
            // A progress of exactly zero selects the first look, and any other value, negative
            // ones included, selects the second look with the mark-as-read control shown.
            if (Message.GetProgress() == 0)
            {
                MarkAsReadVisibility = Visibility.Collapsed;
                // The image is fetched from application resources by key and cast to BitmapImage,
                // so a resource of any other ImageSource type would throw InvalidCastException
                // here.
                ImageSource = (BitmapImage)(System.Windows.Application.Current.Resources[ResourceStrings.GetString(-489432390)]);
                UpdateText = ResourceStrings.GetString(-489487933);
            }
            else
            {
                MarkAsReadVisibility = Visibility.Visible;
                ImageSource = (BitmapImage)(System.Windows.Application.Current.Resources[ResourceStrings.GetString(-489432401)]);
                UpdateText = ResourceStrings.GetString(-489432419);
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return imageSource;
            }
            set
            {
                // Each setter raises PropertyChanged only when the value actually changes, so assigning the
                // same value again does not refresh bindings.
                if (imageSource != value)
                {
                    imageSource = value;
                    OnPropertyChanged(ResourceStrings.GetString(-489432434));
                }
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged(ResourceStrings.GetString(-489450193));
                }
            }
        }

        public string UpdateText
        {
            get
            {
                return updateText;
            }
            set
            {
                if (updateText != value)
                {
                    updateText = value;
                    OnPropertyChanged(ResourceStrings.GetString(-489431684));
                }
            }
        }

        public string MessageText
        {
            get
            {
                return messageText;
            }
            set
            {
                if (messageText != value)
                {
                    messageText = value;
                    OnPropertyChanged(ResourceStrings.GetString(-489431699));
                }
            }
        }

        public SyncState Message
        {
            get
            {
                return message;
            }
            set
            {
                if (message != value)
                {
                    message = value;
                    OnPropertyChanged(ResourceStrings.GetString(-489450221));
                }
            }
        }

        public Visibility MarkAsReadVisibility
        {
            get
            {
                return markAsReadVisibility;
            }
            set
            {
                if (markAsReadVisibility != value)
                {
                    markAsReadVisibility = value;
                    OnPropertyChanged(ResourceStrings.GetString(-489431717));
                }
            }
        }

        public Visibility ProgressBarVisibility
        {
            get
            {
                return progressBarVisibility;
            }
            set
            {
                if (progressBarVisibility != value)
                {
                    progressBarVisibility = value;
                    OnPropertyChanged(ResourceStrings.GetString(-489450803));
                }
            }
        }

        /// <summary>
        /// The setter raises no change notification, so replacing the command after a binding has
        /// read it leaves the view using the old one.
        /// </summary>
        public RelayCommand MarkAsRead
        {
            get
            {
                return markAsRead;
            }
            set
            {
                markAsRead = value;
            }
        }

        /// <summary>
        /// Left empty, so install state changes have no effect on a message item.
        /// </summary>
        public override void SetInstallState(AddonManager.InstallState state)
        {
        }

        /// <summary>
        /// Uses the same resource keys as the constructor's zero-progress branch, so a marked item
        /// looks like one created with zero progress. The display changes happen before
        /// RecordIndex, so if that call throws, the item still appears marked.
        /// </summary>
        private void OnMarkAsRead(object parameter)
        {
            MarkAsReadVisibility = Visibility.Collapsed;
            ImageSource = (BitmapImage)(System.Windows.Application.Current.Resources[ResourceStrings.GetString(-489432390)]);
            UpdateText = ResourceStrings.GetString(-489487933);
            message.RecordIndex();
        }
    }
}
