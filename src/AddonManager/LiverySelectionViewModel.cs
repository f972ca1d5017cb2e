/*
 * Drives a livery picker: it builds the aircraft list from the active simulator, works out the
 * engine variants of the chosen aircraft and picks the matching installers from AppContext.Tools.
 * Changing SelectedAircraft or SelectedEngineVariant sets off UpdateEngineList, UpdatePackageList
 * and RefreshLiveries in turn. RefreshLiveries updates LiveryPackageViewModels in place and reruns
 * its view filter on the UI thread. Search text waits behind a 200 ms DispatcherTimer before the
 * filter runs again, and the main window's width sets the column count and title width.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace AddonManager {
    internal sealed class LiverySelectionViewModel : ProgressBarBase {
        public LiverySelectionViewModel() {
            UpdateColumnsCommand = new RelayCommand(UpdateColumns, null);
            // The layout is computed first. If it throws, UpdateColumns logs the error and falls
            // back to 3 columns and a title width of 980.
            UpdateColumns(null);
            AircraftTypes = FilterPreviewTypes(AppContext.AppContext.GetActiveSimulator().haz);
            LiveryPackageViewModels = new ObservableCollection<ProductViewModel>();
            // The filter is attached to the default view before any items exist, so every package
            // view model added later goes through FilterLiveryPackages.
            CollectionViewSource.GetDefaultView(LiveryPackageViewModels).Filter = FilterLiveryPackages;
            InstallEvents.eox(OnAircraftCollectionChanged);
            OnPropertyChanged(StringTable.GetString(-489437442));
            OnPropertyChanged(nameof(Engines));
            // Assigning the first aircraft runs the SelectedAircraft setter, which fills Engines.
            // That is why Engines is only checked after this assignment.
            if (AircraftTypes.Count > 0) {
                SelectedAircraft = AircraftTypes[0];
                if (Engines.Count > 0)
                    SelectedEngineVariant = Engines[0];
            }
            // The Tick handler is attached last, so no search refresh can fire while the
            // constructor is still running.
            _liverySearchTimer.Tick += LiverySearchTimer_Tick;
        }

        public ObservableCollection<ProductViewModel> LiveryPackageViewModelsTemp
        {
            get; set;
        } = new();


        ObservableCollection<ProductViewModel> _liveryPackageViewModels = new();
        public ObservableCollection<ProductViewModel> LiveryPackageViewModels {
            get => _liveryPackageViewModels;
            set {
                _liveryPackageViewModels = value;
            }
        }
        ObservableCollection<AddonInstaller> _liveries = new();
        public ObservableCollection<AddonInstaller> Liveries {
            get => _liveries;
            set {
                _liveries = value;
            }
        }

        /// <summary>
        /// ObservableCollection does not override Equals, so this is a reference check. Each new
        /// collection built by UpdateEngineList raises the notification.
        /// </summary>
        public ObservableCollection<ProductManager.EngineType> Engines {
            get => _engines;
            set {
                if (Equals(value, _engines)) return;
                _engines = value;
                OnPropertyChanged(nameof(Engines));
            }
        }
        ObservableCollection<ProductManager.EngineType> _engines = new();

        ObservableCollection<AddonPackage> _aircraftTypes = new();
        public ObservableCollection<AddonPackage> AircraftTypes {
            get => _aircraftTypes;
            set {
                _aircraftTypes = value;
            }
        }

        AddonPackage _selectedAircraft;
        public AddonPackage SelectedAircraft {
            get => _selectedAircraft;
            set {
                if (_selectedAircraft != value) {
                    _selectedAircraft = value;
                    // The order matters. Engines is rebuilt for the new aircraft first. The
                    // variant is then cleared so it cannot refer to the old aircraft. The liveries
                    // are refreshed, and only then is the first engine picked, which refreshes the
                    // liveries again for that variant.
                    UpdateEngineList();
                    SelectedEngineVariant = null;
                    RefreshLiveries();

                    if (Engines.Count > 0)
                        SelectedEngineVariant = Engines[0];

                    OnPropertyChanged(nameof(SelectedAircraft));
                }
            }
        }
        ProductManager.EngineType? _selectedEngineVariant;
        public ProductManager.EngineType? SelectedEngineVariant {
            get => _selectedEngineVariant;
            set {
                if (_selectedEngineVariant != value) {
                    _selectedEngineVariant = value;
                    // UpdatePackageList reads SelectedAircraft.Aircraft, so it runs here only when
                    // an aircraft is set. RefreshLiveries still runs either way.
                    if (_selectedAircraft is not null)
                        UpdatePackageList();
                    RefreshLiveries();
                    OnPropertyChanged(nameof(SelectedEngineVariant));
                }
            }
        }
        int _columns;
        public int Columns {
            get => _columns;
            set {
                if (_columns != value) {
                    _columns = value;
                    OnPropertyChanged(nameof(Columns));
                }
            }
        }

        private string _liverySearch;
        public string LiverySearch {
            get => _liverySearch;
            set {
                if (_liverySearch != value) {
                    _liverySearch = value;
                    OnPropertyChanged(nameof(LiverySearch));

                    // Stopping and then starting the timer restarts the 200 ms wait on every
                    // change. The filter only refreshes once typing has paused for 200 ms.
                    _liverySearchTimer.Stop();
                    _liverySearchTimer.Start();
                }
            }
        }

        double _titleWidth;
        public double TitleWidth {
            get => _titleWidth;
            set {
                if (_titleWidth != value) {
                    _titleWidth = value;
                    OnPropertyChanged(nameof(TitleWidth));
                }
            }
        }
        RelayCommand _updateColumnsCommand;
        public RelayCommand UpdateColumnsCommand {
            get => _updateColumnsCommand;
            set {
                _updateColumnsCommand = value;
            }
        }

        private readonly DispatcherTimer _liverySearchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

        /// <summary>
        /// This is called from both setters and from OnAircraftCollectionChanged. It rebuilds
        /// Liveries, syncs the view models and raises three change notifications whose names come
        /// from StringTable.
        /// </summary>
        private void RefreshLiveries() {
            UpdatePackageList();
            Application.Current.Dispatcher.Invoke(UpdateFilters); // If we run asynchronously we need to access LiveryPackageViewModels from the UI thread
            OnPropertyChanged(StringTable.GetString(-489437562));
            OnPropertyChanged(StringTable.GetString(-489437442));
            OnPropertyChanged(StringTable.GetString(-489437239));
        }

        private void UpdatePackageViewModels() {
            // Ordering by GetChannel decides the order in which new view models are appended. The
            // PackageName sort below then sets the final order.
            var visibleLiveries = Liveries.OrderBy(l => l.GetChannel()).ToList();

            // This is built before any removals, so it is a snapshot of the ids that already had
            // view models. ToDictionary throws if two view models share an Id.
            var existingViewModels = LiveryPackageViewModels.ToDictionary(vm => vm.Id);
            var livery = visibleLiveries.Select(l => l.GetRank()).ToHashSet();

            // The loop walks backwards so that RemoveAt does not shift the items still to be
            // checked. StopListening is called before each stale view model is dropped.
            for (int i = LiveryPackageViewModels.Count - 1; i >= 0; i--) {
                var vm = LiveryPackageViewModels[i];
                if (!livery.Contains(vm.Id)) {
                    vm.StopListening();
                    LiveryPackageViewModels.RemoveAt(i);
                }
            }

            foreach (var liveryPackage in visibleLiveries) {
                int id = liveryPackage.GetRank();
                if (!existingViewModels.ContainsKey(id)) {
                    LiveryPackageViewModels.Add(new ProductViewModel(liveryPackage));
                }
            }

            // Items are reordered with Move instead of being cleared and re-added, so surviving
            // view models are kept. For example, with [C, A, B] and the sort [A, B, C]: i=0 moves
            // A from 1 to 0, giving [A, C, B]; i=1 moves B from 2 to 1, giving [A, B, C]; i=2
            // needs no move.
            var sorted = LiveryPackageViewModels
                .OrderBy(vm => vm.PackageName)
                .ToList();
            for (int i = 0; i < sorted.Count; i++) {
                var vm = sorted[i];
                int currentIndex = LiveryPackageViewModels.IndexOf(vm);
                if (currentIndex != i && currentIndex >= 0) {
                    LiveryPackageViewModels.Move(currentIndex, i);
                }
            }
        }

        /// <summary>
        /// Items that are not ProductViewModel, and any blank search, always pass. Otherwise the
        /// trimmed search text must appear as a substring, ignoring case, in at least one of these
        /// fields. A null field gives null from ?. and null &gt;= 0 is false, so that field just
        /// doesn't match.
        /// </summary>
        private bool FilterLiveryPackages(object item) {
            if (item is not ProductViewModel lpvm)
                return true;

            if (string.IsNullOrWhiteSpace(LiverySearch))
                return true;

            var searchTerm = LiverySearch.Trim();
            return lpvm.PackageName?.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                || lpvm.AircraftUiType?.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                || lpvm.Author?.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                || lpvm.Blurb?.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                || lpvm.AirlineICAO?.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                || lpvm.AirlineIATA?.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                || lpvm.UpdateText?.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// This runs when InstallEvents.eox raises the callback registered in the constructor. It
        /// rebuilds the aircraft list from the simulator and then sets the selection again.
        /// </summary>
        private void OnAircraftCollectionChanged(object o, EventArgs e) {
            AircraftTypes = FilterPreviewTypes(AppContext.AppContext.GetActiveSimulator().haz);
            RefreshLiveries();
            // Clearing the selection first means the next assignment is never skipped as
            // unchanged. The setter's rebuild then runs for the new list even if the same object
            // is picked again.
            SelectedAircraft = null;
            if (AircraftTypes.Count > 0) {
                SelectedAircraft = AircraftTypes[0];
                if (Engines.Count > 0)
                    SelectedEngineVariant = Engines[0];
            }
            OnPropertyChanged(StringTable.GetString(-489437442));
            OnPropertyChanged(nameof(Engines));
            OnPropertyChanged(nameof(SelectedAircraft));
            OnPropertyChanged(nameof(SelectedEngineVariant));
        }

        /// <summary>
        /// A modular aircraft whose GetAircraftGroup has more than one entry is split into one
        /// clone per entry, each with a derived name. For example, a modular aircraft with two
        /// previews becomes two list entries. Every other aircraft, including a modular one with a
        /// single preview, is added as it is.
        /// </summary>
        private static ObservableCollection<AddonPackage> FilterPreviewTypes(ObservableCollection<AddonPackage> src) {
            var list = new ObservableCollection<AddonPackage>();
            foreach (var aircraft in src) {
                var previews = aircraft.GetAircraftGroup();
                if (aircraft.IsModular && previews.Count > 1) {
                    foreach (var preview in previews)
                        list.Add(aircraft.CloneFor(preview, GetAircraftTypeName(aircraft.UiName, preview)));

                    continue;
                }
                list.Add(aircraft);
            }
            return list;
        }

        /// <summary>
        /// The preview's ToString result is tested against two endings from StringTable, ignoring
        /// case. Each ending adds its own suffix to baseName. Any other preview keeps baseName
        /// unchanged.
        /// </summary>
        private static string GetAircraftTypeName(string baseName, ProductManager.AircraftType preview) {
            string name = preview.ToString();
            if (name.EndsWith(StringTable.GetString(-489477187), StringComparison.OrdinalIgnoreCase)) return baseName + StringTable.GetString(-489432712);
            else if (name.EndsWith(StringTable.GetString(-489432727), StringComparison.OrdinalIgnoreCase)) return baseName + StringTable.GetString(-489432737);
            return baseName;
        }

        private void UpdatePackageList() {
            Simulator.SimType runtime = AppContext.AppContext.GetActiveSimulator().ddg();
            // Only MSFS and MSFS2024 map to FlightSimulator2020. Every other SimType is treated as
            // Prepar3D.
            var requiredType = (runtime == Simulator.SimType.MSFS || runtime == Simulator.SimType.MSFS2024) ? UpdateInfo.TargetPlatform.FlightSimulator2020 : UpdateInfo.TargetPlatform.Prepar3D;

            // Set the SelectedAircraft to the first Aircraft in the list if there is no selected aircraft
            if (SelectedAircraft == null) {
                if (AircraftTypes.Count > 0) {
                    SelectedAircraft = AircraftTypes[0];
                    OnPropertyChanged(nameof(SelectedAircraft));
                }
            }

            // An installer is kept only if its package, model and platform all match the current
            // selection.
            var packages = AppContext.AppContext.Tools.Where(l => l.GetPackage() == SelectedEngineVariant && l.GetModel() == SelectedAircraft.Aircraft && l.GetPlatform() == requiredType).ToList();
            // The Liveries setter raises no notification. Callers read the new list through
            // RefreshLiveries.
            Liveries = new ObservableCollection<AddonInstaller>(packages);
        }

        /// <summary>
        /// This copies the EngineVariants of the first AircraftTypes entry equal to
        /// SelectedAircraft and removes duplicates. If nothing matches, for example when the
        /// selection is null, Engines becomes empty.
        /// </summary>
        private void UpdateEngineList() {
            AddonPackage selected = null;
            var variants = new ObservableCollection<ProductManager.EngineType>();
            foreach (var aircraft in AircraftTypes)
                if (aircraft == SelectedAircraft) {
                    selected = aircraft;
                    foreach (var ev in selected.EngineVariants)
                        variants.Add(ev);
                    break;
                }

            Engines = new ObservableCollection<ProductManager.EngineType>(variants.Distinct());
        }

        private void UpdateColumns(object? parameter) {
            // Simple column adjustment logic
            try {
                if (Application.Current.Dispatcher.CheckAccess()) {
                    // We're on the UI thread
                    double width = Application.Current.MainWindow.ActualWidth - 200;
                    double minWidth = 350;
                    int newColumns = Math.Max((int)(width / minWidth), 1);
                    Columns = newColumns;

                    if (Columns == 3)
                        TitleWidth = 980;
                    else if (Columns == 2)
                        TitleWidth = 660;
                    else
                        TitleWidth = 980 + 340 * (Columns - 3);
                }
                else {
                    // We're not on the UI thread, so invoke the OnResize method on the dispatcher thread
                    Application.Current.Dispatcher.Invoke(OnResize);
                }
            }
            catch (Exception ex) {
                FileLogger.LogMessage($"Failed to update columns: {ex.Message}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
                FileLogger.LogMessage($"{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false); // more detail to log
                                                             // Set some reasonable defaults
                Columns = 3;
                TitleWidth = 980;
            }
        }
        /// <summary>
        /// Update-state messages are ignored by this view model.
        /// </summary>
        public override void HandleMessage(ProductManager.UpdateState _value) {
        }

        private void LiverySearchTimer_Tick(object? sender, EventArgs e) {
            // Stopping the timer makes each burst of typing trigger only one refresh.
            _liverySearchTimer.Stop();
            CollectionViewSource.GetDefaultView(LiveryPackageViewModels).Refresh();
        }

        /// <summary>
        /// UpdatePackageViewModels changes a collection bound to the view, so RefreshLiveries runs
        /// this through the UI dispatcher.
        /// </summary>
        private void UpdateFilters() {
            UpdatePackageViewModels();
            CollectionViewSource.GetDefaultView(LiveryPackageViewModels).Refresh();
        }
        /// <summary>
        /// This repeats the UI-thread branch of UpdateColumns. Any change to the column or width
        /// rules must be made in both places.
        /// </summary>
        private void OnResize() {
            double width = Application.Current.MainWindow.ActualWidth - 200;
            double minWidth = 350;

            int newColumns = Math.Max((int)(width / minWidth), 1);
            Columns = newColumns;
            if (Columns == 3)
                TitleWidth = 980;
            else if (Columns == 2)
                TitleWidth = 660;
            else
                TitleWidth = 980 + 340 * (Columns - 3);
        }
    }
}
