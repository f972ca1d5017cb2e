/*
 * Keeps a bindable list of product view models in step with the notifications held by AppContext,
 * and works out how many cards fit per row and how wide the title is from the main window's width.
 * The constructor builds the list once, then subscribes to InstallEvents. Each install event makes
 * RefreshPackages run SyncViewModels on the UI thread, which removes, adds and reorders entries in
 * place. Column and title-width values are always written on the UI thread because they read
 * MainWindow.ActualWidth.
 */
namespace AddonManager
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    internal sealed class PackageListViewModel : ProgressBarBase
    {
        private int columns;

        private string titleText;

        private double titleWidth;

        private RelayCommand updateColumnsCommand;

        /// <summary>
        /// The list that is bound to the view. It is edited in place by SyncViewModels, so bindings
        /// see item-level changes rather than a new collection.
        /// </summary>
        private ObservableCollection<ProductViewModel> airlinePackageViewModels = new ObservableCollection<ProductViewModel>();

        private readonly ObservableCollection<ProductViewModel> cachedViewModels = new ObservableCollection<ProductViewModel>();

        public PackageListViewModel()
        {
            // UpdateColumns runs once here so that Columns and TitleWidth have values before the
            // view first binds.
            UpdateColumnsCommand = new RelayCommand(new Action<object>(this.UpdateColumns), null);
            UpdateColumns(null);
            AirlinePackageViewModels = new ObservableCollection<ProductViewModel>();
            // The first fill orders notifications by GetChannel, and later refreshes re-sort the
            // list by PackageName.
            foreach (var ew in from x in global::AppContext.AppContext.Notifications
                               orderby x.GetChannel()
                               select x)
            {
                AirlinePackageViewModels.Add(new ProductViewModel(ew));
            }

            OnPropertyChanged(StringTable.GetString(-489437575));
            GetCachedViewModels().Clear();
            // From here on, every install event triggers a full resync through OnPackagesChanged.
            InstallEvents.Subscribe(this.OnPackagesChanged);
        }

        public ObservableCollection<ProductViewModel> AirlinePackageViewModels
        {
            get
            {
                return this.airlinePackageViewModels;
            }

            set
            {
                airlinePackageViewModels = value;
            }
        }

        private ObservableCollection<ProductViewModel> GetCachedViewModels()
        {
            return this.cachedViewModels;
        }

        public int Columns
        {
            get
            {
                return this.columns;
            }

            set
            {
                // Setting the same value again raises no PropertyChanged. The TitleText and
                // TitleWidth setters follow the same rule.
                if (columns != value)
                {
                    columns = value;
                    OnPropertyChanged(StringTable.GetString(-489437608));
                }
            }
        }

        public string TitleText
        {
            get
            {
                return this.titleText;
            }

            set
            {
                if (titleText != value)
                {
                    titleText = value;
                    OnPropertyChanged(StringTable.GetString(-489437622));
                }
            }
        }

        public double TitleWidth
        {
            get
            {
                return this.titleWidth;
            }

            set
            {
                if (titleWidth != value)
                {
                    titleWidth = value;
                    OnPropertyChanged(StringTable.GetString(-489437638));
                }
            }
        }

        public RelayCommand UpdateColumnsCommand
        {
            get
            {
                return this.updateColumnsCommand;
            }

            set
            {
                updateColumnsCommand = value;
            }
        }

        private void RefreshPackages()
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            var action = this.RefreshOnUiThread;

            // Dispatcher.Invoke blocks until the sync has finished on the UI thread, so the change
            // notification below follows a completed update.
            dispatcher.Invoke(action);
            OnPropertyChanged(StringTable.GetString(-489437575));
        }
        private void SyncViewModels()
        {
            var first = global::AppContext.AppContext.Notifications;
            var key = first.OrderBy(x => x.GetChannel());
            var second = key.ToList();
            // Existing entries are keyed by Id. ToDictionary throws ArgumentException if two view
            // models share an Id.
            var length = AirlinePackageViewModels.ToDictionary(keySelector: x => x.Id);
            // Ids of the current notifications are taken from GetRank. The hash set drops
            // duplicates, so each rank is looked up once.
            var source = second.Select(x => x.GetRank()).ToHashSet();
            // The loop walks backwards so that RemoveAt does not shift entries that are still to
            // be checked. StopListening is called before a view model is dropped.
            for (var i = AirlinePackageViewModels.Count - 1; i >= 0; i--)
            {
                var dojoDevicePolicyViewModel = AirlinePackageViewModels[i];
                if (!source.Contains(dojoDevicePolicyViewModel.Id))
                {
                    dojoDevicePolicyViewModel.StopListening();
                    AirlinePackageViewModels.RemoveAt(i);
                }
            }

            // Only notifications whose rank had no view model before this sync are added, so
            // entries that already exist keep their instances.
            foreach (var second2 in second)
            {
                if (!length.ContainsKey(second2.GetRank()))
                {
                    AirlinePackageViewModels.Add(new ProductViewModel(second2));
                }
            }

            // Move reorders items in place. For example, with items [B, A], sorted = [A, B], and A
            // found at index 1 is moved to 0. Because only Move is used, bound views get moves
            // instead of a reset.
            var second3 = AirlinePackageViewModels.OrderBy(x => x.PackageName).ToList();
            for (var j = 0; j < second3.Count; j++)
            {
                var item = second3[j];
                var num = AirlinePackageViewModels.IndexOf(item);
                // An item already in its sorted place is skipped. An index below zero means the
                // item is absent and is ignored.
                if (num != j && num >= 0)
                {
                    AirlinePackageViewModels.Move(num, j);
                }
            }
        }

        private void OnPackagesChanged(object sender, EventArgs e)
        {
            RefreshPackages();
        }

        private void UpdateColumns(object parameter)
        {
            try
            {
                // MainWindow belongs to the UI thread, so a call from any other thread is handed
                // over with Invoke and waits for the result.
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    double packageWidth = 350;
                    double availableWidth = System.Windows.Application.Current.MainWindow.ActualWidth - 200;
                    // Cards are 350 wide with 200 reserved for margins. A width of 1300 gives 1100
                    // / 350 = 3 columns. The result is never below 1: a width of 500 gives 0,
                    // which becomes 1.
                    var cardsPerRow = Math.Max((int)(availableWidth / packageWidth), 1);
                    Columns = cardsPerRow;

                    if (Columns == 3)
                    {
                        TitleWidth = 980.0;
                    }
                    else if (packageWidth == 2)
                    {
                        TitleWidth = 660.0;
                    }
                    else
                    {
                        // Every column beyond three adds 340. Four columns give 980 + 340 = 1320;
                        // one column gives 980 - 680 = 300.
                        TitleWidth = 980 + ((Columns - 3) * 340);
                    }
                }
                else
                {
                    // Need to invoke on UI thread
                    System.Windows.Application.Current.Dispatcher.Invoke(UpdateColumnsOnUiThread);
                }
            }
            catch (Exception e)
            {
                // On any failure the message and the full exception are logged, and the layout
                // falls back to three columns with a title width of 980.
                FileLogger.LogMessage(StringTable.GetString(-489437653) + e.Message, global::AppContext.AppContext.GetStoreLayoutEnabled(), false);
                FileLogger.LogMessage($"{e}", global::AppContext.AppContext.GetStoreLayoutEnabled(), false);
                Columns = 3;
                TitleWidth = 980.0;
            }
        }

        /// <summary>
        /// Update-state messages from ProductManager change nothing here. The list refreshes only
        /// through InstallEvents.
        /// </summary>
        public override void HandleMessage(ProductManager.UpdateState state)
        {
        }

        private void RefreshOnUiThread()
        {
            SyncViewModels();
        }

        /// <summary>
        /// Runs the same calculation as UpdateColumns when it is called on the UI thread, but
        /// without the fallback for exceptions.
        /// </summary>
        private void UpdateColumnsOnUiThread()
        {
            double packageWidth = 350;
            var availableWidth = System.Windows.Application.Current.MainWindow.ActualWidth - 200;
            var cardsPerRow = Math.Max((int)(availableWidth / packageWidth), 1);
            var num = cardsPerRow;
            Columns = num;
            if (Columns == 3)
            {
                TitleWidth = 980.0;
                return;
            }

            if (packageWidth == 2)
            {
                TitleWidth = 660.0;
                return;
            }

            TitleWidth = 980 + ((Columns - 3) * 340);
        }
    }
}
