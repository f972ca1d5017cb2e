/*
 * Keeps a bindable list of product view models, one per item in AppContext.Current2.FileItems,
 * plus a column count and title width derived from the main window's width. The constructor fills
 * the list once, ordered by build number, and then registers with MainViewModel's static change
 * handler. Each later notification runs Reload, which marshals SyncPackages onto the UI thread to
 * remove, add and reorder items in place. UpdateColumns is also exposed as a command so that width
 * changes can recompute the layout.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Launcher
{
    /// <summary>
    /// 飞机包列表视图模型
    /// </summary>

    internal sealed class PackageListViewModel : ViewModelBase
    {

        private int columns;
        private string titleText;
        private double titleWidth;

        private RelayCommand updateColumnsCommand;
        private ObservableCollection<ProductViewModel> airlinePackageViewModels = new ObservableCollection<ProductViewModel>();
        private readonly ObservableCollection<ProductViewModel> cachedViewModels = new ObservableCollection<ProductViewModel>();
        /// <summary>
        /// The command exists before the first layout pass, and the list is filled before the
        /// change handler is registered, so Reload runs against a filled list.
        /// </summary>
        public PackageListViewModel()
        {
            // 初始化 UpdateColumnsCommand 以触发订阅
            UpdateColumnsCommand = new RelayCommand(UpdateColumns, null);

            // 页面初始化时重置一次列
            UpdateColumns(null);

            AirlinePackageViewModels = new ObservableCollection<ProductViewModel>();
            foreach (var airline in AppContext.Current2.FileItems.OrderBy(p => p.GetBuildNumber()))
            {
                AirlinePackageViewModels.Add(new ProductViewModel(airline));
            }
            // The AirlinePackageViewModels setter raises no notification, so one is raised here
            // under a name taken from ResourceStrings.
            OnPropertyChanged(ResourceStrings.GetString(-489437575));

            // 订阅全局事件，当有文件变动时，自动刷新列表
            GetCachedViewModels().Clear();

            MainViewModel.AddStaticChangeHandler(OnPackagesChanged);
        }

        /// <summary>
        /// 获取当前显示的飞机包列表。  
        /// 返回一个 ObservableCollection 类型的集合，便于在UI中自动同步数据刷新。  
        /// </summary>
        public ObservableCollection<ProductViewModel> AirlinePackageViewModels
        {
            get => airlinePackageViewModels; set { airlinePackageViewModels = value; }
        }
        /// <summary>
        /// 获取缓存的视图模型集合。
        /// </summary>
        private ObservableCollection<ProductViewModel> GetCachedViewModels()
        {
            return cachedViewModels;
        }

        /// <summary>
        /// 一行显示的列数
        /// </summary>
        public int Columns { get => columns; set { if (columns != value) { columns = value; OnPropertyChanged(ResourceStrings.GetString(-489437608)); } } }
        /// <summary>
        /// 标题文本
        /// </summary>
        public string TitleText { get => titleText; set { if (titleText != value) { titleText = value; OnPropertyChanged(ResourceStrings.GetString(-489437622)); } } }
        /// <summary>
        /// 标题宽度
        /// </summary>
        public double TitleWidth { get => titleWidth; set { if (titleWidth != value) { titleWidth = value; OnPropertyChanged(ResourceStrings.GetString(-489437638)); } } }

        // 用于响应全局事件（如MainWindow的SizeChanged）
        public RelayCommand UpdateColumnsCommand { get => updateColumnsCommand; set => updateColumnsCommand = value; }
        /// <summary>
        /// 在UI线程上刷新飞机包列表
        /// </summary>
        private void Reload()
        {
            // Invoke is synchronous, so SyncPackages finishes on the UI thread before the
            // notification below; a bound ObservableCollection has to be changed on the thread
            // that owns it.
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            dispatcher.Invoke(RefreshPackages);
            OnPropertyChanged(ResourceStrings.GetString(-489437575));
        }
        private void SyncPackages()
        {
            var newAirlines = AppContext.Current2.FileItems.OrderBy(p => p.GetBuildNumber()).ToList();
            var existing = AirlinePackageViewModels;

            // Keyed by the view model's Id, which is compared against the GetRevision values of
            // the new items; ToDictionary throws if two existing items share an Id.
            var existingById = existing.ToDictionary(p => p.Id);
            var newIds = newAirlines.Select(p => p.GetRevision()).ToHashSet();

            // Remove deleted
            for (int i = existing.Count - 1; i >= 0; i--)
            {
                var item = existing[i];
                if (!newIds.Contains(item.Id))
                {
                    item.StopRefreshing();
                    existing.RemoveAt(i);
                }
            }

            // Add new
            foreach (var airline in newAirlines)
            {
                // existingById predates the removals, but removed Ids are absent from newIds, so
                // no new item matches them; a revision repeated within newAirlines is added once
                // per occurrence.
                if (!existingById.ContainsKey(airline.GetRevision()))
                {
                    existing.Add(new ProductViewModel(airline));
                }
            }

            // Reorder by package name
            var ordered = AirlinePackageViewModels.OrderBy(p => p.PackageName).ToList();
            // Moves each sorted item into slot i, and slots before i already match; for example
            // [B, A] becomes [A, B] with one Move(1, 0), after which B is skipped. Moving in place
            // keeps the existing item objects instead of rebuilding the collection.
            for (int i = 0; i < ordered.Count; i++)
            {
                var vm = ordered[i];
                int currentIndex = AirlinePackageViewModels.IndexOf(vm);
                if (currentIndex != i && currentIndex >= 0)
                {
                    AirlinePackageViewModels.Move(currentIndex, i);
                }
            }
        }
        private void OnPackagesChanged(object sender, EventArgs e)
        {
            Reload();
        }
        private void UpdateColumns(object parameter)
        {
            try
            {
                // On the UI thread the layout is computed directly; otherwise
                // UpdateColumnsOnUiThread repeats the same arithmetic through a synchronous
                // Invoke.
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    double availableWidth = System.Windows.Application.Current.MainWindow.ActualWidth - 200;
                    
                    // 计算当前能放下的列数（向下取整）
                    double columnWidth = 350;
                    // Width minus 200, divided by 350, truncated, at least 1: a 1300-wide window
                    // gives 1100 / 350 = 3.14, so 3 columns, and any window narrower than 550
                    // gives 1.
                    int cols = Math.Max((int)(availableWidth / columnWidth), 1);
                    Columns = cols;

                    if (Columns != 3)
                    {
                        if (Columns == 2)
                        {
                            TitleWidth = 660;
                        }
                        else
                        {
                            // Each column beyond three adds 340: 4 columns give 1320, and 1 column
                            // gives 980 - 680 = 300.
                            TitleWidth = 980 + (Columns - 3) * 340;
                        }
                    }
                    else
                    {
                        TitleWidth = 980;
                    }
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(UpdateColumnsOnUiThread);
                }
            }
            catch (Exception ex)
            {
                // Logs the message and then the full exception text before falling back to the
                // three-column layout.
                Logger.Log(ResourceStrings.GetString(-489437653) + ex.Message, AppContext.Current2.IsSteamInstall(), false);
                Logger.Log($"{ex}", AppContext.Current2.IsSteamInstall(), false);

                Columns = 3;
                TitleWidth = 980;
            }
        }

        public override void SetInstallState(AddonManager.InstallState state)
        {

        }

        private void RefreshPackages()
        {
            SyncPackages();
        }

        private void UpdateColumnsOnUiThread()
        {
            // Same arithmetic as the UI-thread branch of UpdateColumns, but without its own
            // try/catch.
            double availableWidth = System.Windows.Application.Current.MainWindow.ActualWidth - 200;

            double columnWidth = 350;
            int cols = Math.Max((int)(availableWidth / columnWidth), 1);
            Columns = cols;
            // 固定标题宽度
            if (Columns == 3)
            {
                TitleWidth = 980;
                return;
            }
            if (Columns == 2)
            {
                TitleWidth = 660;
            }
            else
            {
                // 按列数计算标题宽度
                TitleWidth = 980 + (Columns - 3) * 340;
            }
        }
    }
}
