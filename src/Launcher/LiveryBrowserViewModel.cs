/*
 * Lets the user pick an aircraft type and engine variant, then lists the matching liveries as a
 * sortable, text-filtered set of package view models. The aircraft and engine setters drive
 * everything: they rebuild the engine list, query the application's resource items into Liveries,
 * and then sync LiveryPackageViewModels on the UI thread. Sync changes the bound collection in
 * place, so the WPF default view keeps its filter. Typing in the search box goes through a 200 ms
 * debounce timer before the view refreshes. Column count and title width follow the main window's
 * width, and a simulator change resets all of this state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace Launcher;

internal sealed class LiveryBrowserViewModel : ViewModelBase
{
	private int columns;

	private Product selectedAircraft;

	private AddonManager.EngineType? selectedEngineVariant;

	private double titleWidth;

	private string liverySearch;

	private RelayCommand updateColumnsCommand;

	private ObservableCollection<AddonManager.EngineType> engines = new ObservableCollection<AddonManager.EngineType>();

	private ObservableCollection<ProductViewModel> liveryPackageViewModelsTemp = new ObservableCollection<ProductViewModel>();

	private ObservableCollection<ProductViewModel> liveryPackageViewModels = new ObservableCollection<ProductViewModel>();

	private ObservableCollection<AircraftInstaller2> liveries = new ObservableCollection<AircraftInstaller2>();

	private ObservableCollection<Product> aircraftTypes = new ObservableCollection<Product>();

	/// <summary>
	/// Debounce timer for LiverySearch: each keystroke restarts it, and only its tick refreshes the
	/// filtered view.
	/// </summary>
	private readonly DispatcherTimer searchTimer = new DispatcherTimer
	{
		Interval = TimeSpan.FromMilliseconds(200.0)
	};

	public ObservableCollection<ProductViewModel> LiveryPackageViewModelsTemp
	{
		get
		{
			return liveryPackageViewModelsTemp;
		}
		set
		{
			liveryPackageViewModelsTemp = value;
		}
	}

	public ObservableCollection<ProductViewModel> LiveryPackageViewModels
	{
		get
		{
			return liveryPackageViewModels;
		}
		set
		{
			liveryPackageViewModels = value;
		}
	}

	public ObservableCollection<AircraftInstaller2> Liveries
	{
		get
		{
			return liveries;
		}
		set
		{
			liveries = value;
		}
	}

	public ObservableCollection<AddonManager.EngineType> Engines
	{
		get
		{
			return engines;
		}
		set
		{
			// Equals on collections compares references, so a new instance with the same items
			// still raises the notification.
			if (!Equals(value, engines))
			{
				engines = value;
				OnPropertyChanged(ResourceStrings.GetString(-489437462));
			}
		}
	}

	public ObservableCollection<Product> AircraftTypes
	{
		get
		{
			return aircraftTypes;
		}
		set
		{
			aircraftTypes = value;
		}
	}

	public Product SelectedAircraft
	{
		get
		{
			return selectedAircraft;
		}
		set
		{
			if (selectedAircraft != value)
			{
				selectedAircraft = value;
				// Engines must be rebuilt before clearing the variant, because the code that
				// follows reads Engines to pick the default variant.
				UpdateEngines();
				// Going through the property setter runs its own liveries update and refresh for
				// the null variant before the first engine is chosen.
				SelectedEngineVariant = null;
				RefreshLiveries();
				if (Engines.Count > 0)
				{
					SelectedEngineVariant = Engines[0];
				}
				OnPropertyChanged(ResourceStrings.GetString(-489437476));
			}
		}
	}

	public AddonManager.EngineType? SelectedEngineVariant
	{
		get
		{
			return selectedEngineVariant;
		}
		set
		{
			AddonManager.EngineType? oldVariant = selectedEngineVariant;
			AddonManager.EngineType? newVariant = value;
			// Expanded nullable comparison: the variant counts as changed when the values differ
			// or when only one side is null, so null to null is a no-op.
			if (!(oldVariant.GetValueOrDefault() == newVariant.GetValueOrDefault() && oldVariant.HasValue == newVariant.HasValue))
			{
				selectedEngineVariant = value;
				if (selectedAircraft != null)
				{
					UpdateLiveries();
				}
				RefreshLiveries();
				OnPropertyChanged(ResourceStrings.GetString(-489437513));
			}
		}
	}

	public int Columns
	{
		get
		{
			return columns;
		}
		set
		{
			if (columns != value)
			{
				columns = value;
				OnPropertyChanged(ResourceStrings.GetString(-489437608));
			}
		}
	}

	public string LiverySearch
	{
		get
		{
			return liverySearch;
		}
		set
		{
			// The timer is stopped and started again so that a burst of edits gives one refresh,
			// 200 ms after the last edit.
			if (liverySearch != value)
			{
				liverySearch = value;
				OnPropertyChanged(ResourceStrings.GetString(-489437525));
				searchTimer.Stop();
				searchTimer.Start();
			}
		}
	}

	public double TitleWidth
	{
		get
		{
			return titleWidth;
		}
		set
		{
			if (titleWidth != value)
			{
				titleWidth = value;
				OnPropertyChanged(ResourceStrings.GetString(-489437638));
			}
		}
	}

	public RelayCommand UpdateColumnsCommand
	{
		get
		{
			return updateColumnsCommand;
		}
		set
		{
			updateColumnsCommand = value;
		}
	}

	public LiveryBrowserViewModel()
	{
		// The command and the first column calculation are set up before any data loads, so
		// Columns and TitleWidth have values from the start.
		UpdateColumnsCommand = new RelayCommand(UpdateColumns, null);
		UpdateColumns(null);
		AircraftTypes = ExpandAircraftTypes(AppContext.Current2.GetSelectedSim().Products);
		LiveryPackageViewModels = new ObservableCollection<ProductViewModel>();
		// The filter is attached to the default view of this exact collection instance, so the
		// collection is later changed in place and not replaced.
		CollectionViewSource.GetDefaultView(LiveryPackageViewModels).Filter = FilterLiveryPackage;
		MainViewModel.AddStaticChangeHandler(OnSimulatorChanged);
		OnPropertyChanged(ResourceStrings.GetString(-489437442));
		OnPropertyChanged(ResourceStrings.GetString(-489437462));
		if (AircraftTypes.Count > 0)
		{
			SelectedAircraft = AircraftTypes[0];
			if (Engines.Count > 0)
			{
				SelectedEngineVariant = Engines[0];
			}
		}
		searchTimer.Tick += OnSearchTimerTick;
	}

	private void RefreshLiveries()
	{
		UpdateLiveries();
		// Invoke is synchronous: the collection sync and the view refresh finish on the UI thread
		// before the property notifications below are raised.
		Application.Current.Dispatcher.Invoke(SyncAndRefreshView);
		OnPropertyChanged(ResourceStrings.GetString(-489437562));
		OnPropertyChanged(ResourceStrings.GetString(-489437442));
		OnPropertyChanged(ResourceStrings.GetString(-489437239));
	}

	private void SyncLiveryPackageViewModels()
	{
		List<AircraftInstaller2> ordered = Liveries.OrderBy((AircraftInstaller2 a) => a.GetBuildNumber()).ToList();
		// Existing view models keyed by Id; ToDictionary throws if two of them share an Id.
		Dictionary<int, ProductViewModel> existing = LiveryPackageViewModels.ToDictionary((ProductViewModel a) => a.Id);
		// Each livery's GetRevision value is compared against view model Ids to decide which
		// entries to keep, remove or add.
		HashSet<int> ids = ordered.Select((AircraftInstaller2 a) => a.GetRevision()).ToHashSet();
		// Walking backwards means RemoveAt never shifts an index that has not been visited yet.
		for (int index = LiveryPackageViewModels.Count - 1; index >= 0; index--)
		{
			ProductViewModel viewModel = LiveryPackageViewModels[index];
			if (!ids.Contains(viewModel.Id))
			{
				// Removed view models are told to stop refreshing before they leave the
				// collection.
				viewModel.StopRefreshing();
				LiveryPackageViewModels.RemoveAt(index);
			}
		}
		// New view models are appended in build-number order, which is only their temporary
		// position before the name sort below.
		foreach (AircraftInstaller2 livery in ordered)
		{
			if (!existing.ContainsKey(livery.GetRevision()))
			{
				LiveryPackageViewModels.Add(new ProductViewModel(livery));
			}
		}
		// Sorting uses Move calls on the live collection, not a reset, so existing items and the
		// attached filter stay in place. Example: with names [C, A, B], A moves from index 1 to 0,
		// giving [A, C, B], and then B moves from 2 to 1.
		List<ProductViewModel> list = LiveryPackageViewModels.OrderBy((ProductViewModel a) => a.PackageName).ToList();
		for (int i = 0; i < list.Count; i++)
		{
			ProductViewModel item = list[i];
			int currentIndex = LiveryPackageViewModels.IndexOf(item);
			if (currentIndex != i && currentIndex >= 0)
			{
				LiveryPackageViewModels.Move(currentIndex, i);
			}
		}
	}

	private bool FilterLiveryPackage(object item)
	{
		// Items that are not ProductViewModel, and an empty or whitespace search, always pass the
		// filter.
		if (!(item is ProductViewModel viewModel))
		{
			return true;
		}
		if (string.IsNullOrWhiteSpace(LiverySearch))
		{
			return true;
		}
		string text = LiverySearch.Trim();
		// A case-insensitive substring match on any of these fields, or on UpdateText, keeps the
		// item. A null field is skipped because its null result compares as false.
		if (!(viewModel.PackageName?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) && !(viewModel.AircraftUiType?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) && !(viewModel.Author?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) && !(viewModel.Blurb?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) && !(viewModel.AirlineICAO?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) && !(viewModel.AirlineIATA?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
		{
			return viewModel.UpdateText?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
		}
		return true;
	}

	private void OnSimulatorChanged(object sender, EventArgs e)
	{
		AircraftTypes = ExpandAircraftTypes(AppContext.Current2.GetSelectedSim().Products);
		RefreshLiveries();
		// Clearing the selection first makes the assignment that follows count as a change, so the
		// setter rebuilds engines and liveries even if the same product reference comes back.
		SelectedAircraft = null;
		if (AircraftTypes.Count > 0)
		{
			SelectedAircraft = AircraftTypes[0];
			if (Engines.Count > 0)
			{
				SelectedEngineVariant = Engines[0];
			}
		}
		OnPropertyChanged(ResourceStrings.GetString(-489437442));
		OnPropertyChanged(ResourceStrings.GetString(-489437462));
		OnPropertyChanged(ResourceStrings.GetString(-489437476));
		OnPropertyChanged(ResourceStrings.GetString(-489437513));
	}

	private static ObservableCollection<Product> ExpandAircraftTypes(ObservableCollection<Product> products)
	{
		ObservableCollection<Product> observableCollection = new ObservableCollection<Product>();
		foreach (Product product in products)
		{
			List<AddonManager.AircraftType> types = product.GetAircraftGroup();
			// A modular product with more than one aircraft type is split into one clone per type,
			// each with a suffixed display name. Any other product is listed as it is.
			if (product.IsModular && types.Count > 1)
			{
				foreach (AddonManager.AircraftType type in types)
				{
					observableCollection.Add(product.CloneFor(type, GetVariantName(product.UiName, type)));
				}
			}
			else
			{
				observableCollection.Add(product);
			}
		}
		return observableCollection;
	}

	private static string GetVariantName(string name, AddonManager.AircraftType aircraftType)
	{
		string text = aircraftType.ToString();
		// The suffix is chosen by how the aircraft type's enum name ends. If neither ending
		// matches, the name is returned unchanged.
		if (text.EndsWith(ResourceStrings.GetString(-489477187), StringComparison.OrdinalIgnoreCase))
		{
			return name + ResourceStrings.GetString(-489432712);
		}
		if (text.EndsWith(ResourceStrings.GetString(-489432727), StringComparison.OrdinalIgnoreCase))
		{
			return name + ResourceStrings.GetString(-489432737);
		}
		return name;
	}

	private void UpdateLiveries()
	{
		// Items are filtered to the MSFS platform when either MSFS kind is selected, and to the
		// enum's default platform for any other simulator.
		PackageBase.SimPlatform platform = (AppContext.Current2.GetSelectedSim().GetKind() != Simulators.SimulatorKind.MSFS && AppContext.Current2.GetSelectedSim().GetKind() != Simulators.SimulatorKind.MSFS2024) ? default(PackageBase.SimPlatform) : PackageBase.SimPlatform.MSFS;
		if (SelectedAircraft == null && AircraftTypes.Count > 0)
		{
			// Assigning here re-enters the SelectedAircraft setter, which runs its own engine and
			// livery refresh before the query below.
			SelectedAircraft = AircraftTypes[0];
			OnPropertyChanged(ResourceStrings.GetString(-489437476));
		}
		// A livery must match the selected variant, the selected aircraft's model and the
		// platform. A null variant matches only items whose variant is also null.
		List<AircraftInstaller2> list = AppContext.Current2.ResourceItems.Where((AircraftInstaller2 a) => a.GetVariant() == SelectedEngineVariant && a.GetModel() == SelectedAircraft.Aircraft && a.GetPlatform() == platform).ToList();
		Liveries = new ObservableCollection<AircraftInstaller2>(list);
	}

	private void UpdateEngines()
	{
		ObservableCollection<AddonManager.EngineType> observableCollection = new ObservableCollection<AddonManager.EngineType>();
		foreach (Product aircraft in AircraftTypes)
		{
			// The comparison is by reference, so only the selected product instance, including an
			// expanded clone, contributes engine variants.
			if (aircraft != selectedAircraft)
			{
				continue;
			}
			foreach (AddonManager.EngineType engineVariant in aircraft.EngineVariants)
			{
				observableCollection.Add(engineVariant);
			}
		}
		// Distinct drops repeated variants, and assigning through the Engines setter raises its
		// change notification.
		Engines = new ObservableCollection<AddonManager.EngineType>(observableCollection.Distinct());
	}

	private void UpdateColumns(object parameter)
	{
		double columnWidth = 350.0;
		try
		{
			// The main window can only be read on the dispatcher thread. Other threads hand the
			// same calculation to UpdateColumnsCore through a synchronous Invoke.
			if (Application.Current.Dispatcher.CheckAccess())
			{
				double availableWidth = Application.Current.MainWindow.ActualWidth - 200.0;
				// 200 px is reserved and each column needs 350 px, with at least one column.
				// Example: a width of 1300 gives 1100 / 350 = 3.14, truncated to 3, so TitleWidth
				// is 980. A width of 1700 gives 4 columns, so TitleWidth is 980 + 340 = 1320.
				int columns = Math.Max((int)(availableWidth / columnWidth), 1);
				Columns = columns;
				if (Columns == 3)
				{
					TitleWidth = 980.0;
				}
				else if (Columns == 2)
				{
					TitleWidth = 660.0;
				}
				else
				{
					TitleWidth = 980 + 340 * (Columns - 3);
				}
				return;
			}
			Application.Current.Dispatcher.Invoke(UpdateColumnsCore);
		}
		catch (Exception ex)
		{
			Logger.Log(ResourceStrings.GetString(-489437653) + ex.Message, AppContext.Current2.IsSteamInstall(), false);
			Logger.Log($"{ex}", AppContext.Current2.IsSteamInstall(), false);
			// If reading the window or invoking fails, the error is logged and the layout falls
			// back to three columns.
			Columns = 3;
			TitleWidth = 980.0;
		}
	}

	public override void SetInstallState(AddonManager.InstallState state)
	{
	}

	private void OnSearchTimerTick(object sender, EventArgs e)
	{
		// Stopping the timer on its first tick makes each debounced search refresh the view only
		// once.
		searchTimer.Stop();
		CollectionViewSource.GetDefaultView(LiveryPackageViewModels).Refresh();
	}

	private void SyncAndRefreshView()
	{
		SyncLiveryPackageViewModels();
		CollectionViewSource.GetDefaultView(LiveryPackageViewModels).Refresh();
	}

	/// <summary>
	/// Runs the same width calculation as the on-thread branch of UpdateColumns, for calls
	/// marshalled onto the dispatcher.
	/// </summary>
	private void UpdateColumnsCore()
	{
		double columnWidth = 350.0;
		double availableWidth = Application.Current.MainWindow.ActualWidth - 200.0;
		int columns = Math.Max((int)(availableWidth / columnWidth), 1);
		Columns = columns;
		if (Columns == 3)
		{
			TitleWidth = 980.0;
		}
		else if (Columns == 2)
		{
			TitleWidth = 660.0;
		}
		else
		{
			TitleWidth = 980 + 340 * (Columns - 3);
		}
	}
}
