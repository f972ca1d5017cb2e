/*
 * Collects an order number, customer name, email and license key for one product, checks their
 * format and passes them to AuthenticationRunner for activation. Construction records the instance
 * name, order type and simulator kind, then LoadOrderDetails pre-fills the four text boxes, either
 * from the product's stored OrderDetails or from a per-simulator location under the profile
 * folder. When no key is found, it falls back to the MSFS or MSFS2024 sibling location. The
 * Activate click checks its inputs in a fixed order and stops at the first failure. On result 1 it
 * writes the details through RegistryHelper, locks the boxes, stores the locator, marks the window
 * activated and closes. Callers read the outcome after closing through IsActivated, GetRequest and
 * the other public getters.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Launcher
{
    public sealed partial class ActivationWindow : Window
    {
		/// <summary>
		/// The four entered values hold the trimmed text box contents captured at the start of each
		/// Activate click, and they stay null until the first click.
		/// </summary>
		private string licenseKey;
		private string email;
		private string orderNumber;
		private string customerName;
		/// <summary>
		/// Fixed at construction; it is passed to AuthenticationRunner and appears in log lines.
		/// </summary>
		private readonly string instanceName;
		private AddonManager.AircraftType orderType;
		private readonly Simulators.SimulatorKind simType;
		/// <summary>
		/// Stays false until authentication returns 1, and is reset to false on every failed
		/// authentication.
		/// </summary>
		private bool activated;
		/// <summary>
		/// Set either by the second constructor or, after a successful activation, to the locator
		/// that was authenticated.
		/// </summary>
		private SimInstallLocator request;
		/// <summary>
		/// Read by LoadOrderDetails and the activation path for RegistryName, OrderDetails, SimType
		/// and LatestServerVersion.
		/// </summary>
		private Product product;
		
		public ActivationWindow(Product instance, AddonManager.AircraftType orderType, Simulators.SimulatorKind simType)
		{
			InitializeComponent();
			Logger.Log(ResourceStrings.GetString(-489436749) + instance.UiName, AppContext.Current2.IsSteamInstall(), false);
			this.instanceName = instance.Name;
			// Order type and product are stored before LoadOrderDetails runs, because that method
			// reads GetProduct() for the folder name and stored order details.
			this.SetOrderType(orderType);
			this.simType = simType;
			this.SetProduct(instance);
			
			Logger.Log(ResourceStrings.GetString(-489436759), AppContext.Current2.IsSteamInstall(), false);
			
			// Label failures are swallowed so that LoadOrderDetails still runs.
			try
			{
				this.ProductLabel.Content = ResourceStrings.GetString(-489436789) + instance.UiName;
				this.SimTypeLabel.Content = ResourceStrings.GetString(-489437096) + instance.SimType;
			}
			catch (Exception)
			{
			}
			LoadOrderDetails();
		}
		
		/// <summary>
		/// Stores reuseSimSetup as the request instead of a product; LoadOrderDetails runs in the
		/// same way, and any exception inside it is logged rather than thrown.
		/// </summary>
		public ActivationWindow(string instanceName, AddonManager.AircraftType orderType, Simulators.SimulatorKind simType, SimInstallLocator reuseSimSetup)
		{
			InitializeComponent();
			this.instanceName = instanceName;
			this.SetOrderType(orderType);
			this.simType = simType;
			this.SetRequest(reuseSimSetup);
			LoadOrderDetails();
		}

		/// <summary>
		/// Public getters let the caller read the entered values after the window closes; the
		/// setters are private, so only the Activate click changes them.
		/// </summary>
		public string GetLicenseKey() => this.licenseKey;

		private void SetLicenseKey(string value)
		{
			this.licenseKey = value;
		}

		public string GetEmail() => this.email;

		private void SetEmail(string value)
		{
			this.email = value;
		}

		public string GetOrderNumber() => this.orderNumber;

		private void SetOrderNumber(string value)
		{
			this.orderNumber = value;
		}

		public string GetCustomerName() => this.customerName;

		private void SetCustomerName(string value)
		{
			this.customerName = value;
		}

		private string GetInstanceName() => this.instanceName;

		private AddonManager.AircraftType GetOrderType() => this.orderType;

		private void SetOrderType(AddonManager.AircraftType value)
		{
			this.orderType = value;
		}

		private Simulators.SimulatorKind GetSimType() => this.simType;

		public bool IsActivated() => this.activated;

		private void SetActivated(bool value)
		{
			this.activated = value;
		}

		public SimInstallLocator GetRequest() => this.request;

		public void SetRequest(SimInstallLocator value)
		{
			this.request = value;
		}

		public Product GetProduct() => this.product;

		public void SetProduct(Product value)
		{
			this.product = value;
		}
		
		#pragma warning disable 8622
		private void ActivateButton_Click(object? sender, RoutedEventArgs e)
		{
			// All four values are read and trimmed before any check, so the fields hold the latest
			// input even when validation rejects it.
			this.SetOrderNumber(this.OrderNumberBox.Text.Trim());
			this.SetCustomerName(this.CustomerNameBox.Text.Trim());
			this.SetEmail(this.EmailBox.Text.Trim());
			this.SetLicenseKey(this.LicenseKeyBox.Text.Trim());
			
			// The order number must be exactly 20 characters after trimming; a 19-character entry
			// shows the message, and nothing further runs.
			if (string.IsNullOrEmpty(this.GetOrderNumber()) || (this.GetOrderNumber().Length != 20))
			{
				MessageBox.Show(ResourceStrings.GetString(-489437105));
				return;
			}

			if (string.IsNullOrEmpty(this.GetCustomerName()))
			{
				MessageBox.Show(ResourceStrings.GetString(-489436941));
				return;
			}

			Logger.Log(ResourceStrings.GetString(-489436978) + this.GetCustomerName());

			// The email must contain the separator string loaded from ResourceStrings; an empty
			// email fails before Contains is called.
			if (string.IsNullOrEmpty(this.GetEmail()) || !this.GetEmail().Contains(ResourceStrings.GetString(-489467835)))
			{
				MessageBox.Show(ResourceStrings.GetString(-489437013));
				return;
			}

			Logger.Log(ResourceStrings.GetString(-489436330) + this.GetEmail());

			// The license key must be exactly 35 characters, which also makes the Substring at the
			// logging step safe.
			if (string.IsNullOrEmpty(this.GetLicenseKey()) || (this.GetLicenseKey().Length != 35))
			{
				MessageBox.Show(ResourceStrings.GetString(-489436368));
				return;
			}
			
			// Keys with any of these three prefixes are rejected; the method returns whichever
			// button is chosen.
			if (this.GetLicenseKey().StartsWith(ResourceStrings.GetString(-489436167)) || 
			    this.GetLicenseKey().StartsWith(ResourceStrings.GetString(-489436179)) || 
			    this.GetLicenseKey().StartsWith(ResourceStrings.GetString(-489436207)))
			{
				MessageBox.Show(ResourceStrings.GetString(-489436219), ResourceStrings.GetString(-489436489), 
				                MessageBoxButton.YesNo);
				return;
			}

			// Only the last four key characters are logged, so a key ending in ABCD is written as
			// ****ABCD.
			Logger.Log(ResourceStrings.GetString(-489436498) + "****" + this.GetLicenseKey().Substring(this.GetLicenseKey().Length - 4));
			
			// Substring(0, 2) cannot throw here because the length check has already guaranteed 20
			// characters.
			if (this.GetOrderNumber().Substring(0, 2) == ResourceStrings.GetString(-489435790))
			{
				MessageBox.Show(ResourceStrings.GetString(-489436219), ResourceStrings.GetString(-489436489), 
				                MessageBoxButton.YesNo);
				return;
			}

			if (!this.GetOrderNumber().StartsWith(ResourceStrings.GetString(-489435781)))
			{
				MessageBox.Show(ResourceStrings.GetString(-489435807));
				return;
			}
			
			this.StatusText.Text = ResourceStrings.GetString(-489435860);
			
			// Packs the values into the locator's setters: email as package path, order number as
			// executable name, key as exe path, and name as config path. LoadOrderDetails reads
			// them back through the matching getters, so both mappings must change together.
			SimInstallLocator prevInstanceSetup = new SimInstallLocator();

			prevInstanceSetup.SetPackagePath(this.GetEmail());
			prevInstanceSetup.SetExecutableName(this.GetOrderNumber());
			prevInstanceSetup.SetExePath(this.GetLicenseKey());
			prevInstanceSetup.SetConfigPath(this.GetCustomerName());

			// Return code 1 is treated as success, 100 to 102 as a known rejection, and anything
			// else as an error reported with outMessage.
			var rc = AuthenticationRunner.RunAuthentication(this.GetInstanceName(), prevInstanceSetup, TelemetryReporter.GetMachineGuid(), string.Empty, out var outMessage);
			if (rc == 1)
			{
				var launchArguments = new List<string>();
				this.StatusText.Text = ResourceStrings.GetString(-489435677);
				var userProfileFolder = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489462467);

				string fsRegistryFolder;
				string logFileArguments;

				// Chooses the folder name and target path per simulator kind. Kinds v4 to v6 use
				// one separator string, while MSFS, MSFS2024 and FSX use another. Any other kind
				// throws before anything is written.
				switch (this.GetSimType())
				{
					case Simulators.SimulatorKind.v4:
					case Simulators.SimulatorKind.v5:
					case Simulators.SimulatorKind.v6:
						fsRegistryFolder = this.GetProduct().RegistryName ?? string.Empty;
						logFileArguments = $"{fsRegistryFolder}{ResourceStrings.GetString(-489446707)}{this.GetSimType()}";
						break;
					case Simulators.SimulatorKind.MSFS:
					case Simulators.SimulatorKind.MSFS2024:
						fsRegistryFolder = this.GetProduct().RegistryName ?? string.Empty;
						logFileArguments = $"{fsRegistryFolder}{ResourceStrings.GetString(-489468266)}{this.GetSimType()}";
						break;
					case Simulators.SimulatorKind.FSX:
						fsRegistryFolder = this.GetProduct().RegistryName ?? string.Empty;
						logFileArguments = $"{fsRegistryFolder}{ResourceStrings.GetString(-489468266)}{this.GetSimType()}";
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				Logger.Log(ResourceStrings.GetString(-489435705) + this.GetInstanceName());
				// Each entry is a resource prefix joined to a value, and the list is written in
				// one call.
				launchArguments.Add(fsRegistryFolder + ResourceStrings.GetString(-489435755));
				launchArguments.Add(ResourceStrings.GetString(-489435762) + this.GetCustomerName());
				launchArguments.Add(ResourceStrings.GetString(-489436034) + this.GetOrderNumber());
				launchArguments.Add(ResourceStrings.GetString(-489436063) + this.GetEmail());

				launchArguments.Add(ResourceStrings.GetString(-489436078) + fsRegistryFolder +
				                    ResourceStrings.GetString(-489436082));

				// The key's prefix depends on the product's own SimType, matching the key name
				// that LoadOrderDetailsFromRegistry reads for the MSFS family.
				launchArguments.Add(this.GetProduct().SimType == Simulators.SimulatorKind.MSFS || this.GetProduct().SimType == Simulators.SimulatorKind.MSFS2024
					                    ? ResourceStrings.GetString(-489436135) + this.GetLicenseKey()
					                    : ResourceStrings.GetString(-489436114) + this.GetLicenseKey());

				launchArguments.Add(
					$"{ResourceStrings.GetString(-489435906)}{AppContext.Current2.GetChannel()}");

				RegistryHelper.WriteRegistryValueList(launchArguments, userProfileFolder, true, logFileArguments);

				// The boxes are locked so the displayed values stay equal to what was just
				// written.
				this.EmailBox.IsEnabled = false;
				this.OrderNumberBox.IsEnabled = false;
				this.LicenseKeyBox.IsEnabled = false;
				this.CustomerNameBox.IsEnabled = false;
				// The request and activated flag are set before the report and Close, so the
				// caller sees them once the window has closed.
				this.SetRequest(prevInstanceSetup);
				this.SetActivated(true);
				this.SendActivationReport(this.GetProduct(), ResourceStrings.GetString(-489435935));
				this.Close();
				return;
			}

			// For these codes a fixed status text is shown without outMessage, and the window
			// stays open for another attempt.
			if ((rc == 100) || (rc == 102) || (rc == 101))
			{
				this.StatusText.Text = ResourceStrings.GetString(-489435951);
				this.SetActivated(false);
				this.SendActivationReport(this.GetProduct(), ResourceStrings.GetString(-489435277));
				return;
			}
			
			// Any other code is logged with outMessage, which is also shown in the status text.
			Logger.Log(ResourceStrings.GetString(-489435296) + rc + ResourceStrings.GetString(-489435301), AppContext.Current2.IsSteamInstall(), false);
			Logger.Log(ResourceStrings.GetString(-489435317) + this.GetInstanceName() + ResourceStrings.GetString(-489435363) + outMessage);
			
			this.StatusText.Text = ResourceStrings.GetString(-489435381) + outMessage;
			this.SetActivated(false);
			this.SendActivationReport(this.GetProduct(), ResourceStrings.GetString(-489435167));
		}
		#pragma warning restore 8622
		
		/// <summary>
		/// Exceptions from the report are only logged, so a telemetry failure never changes the
		/// activation outcome.
		/// </summary>
		private void SendActivationReport(Product instance, string status)
		{
			try
			{
				TelemetryReporter.SendReport(instance, instance.LatestServerVersion.ToString() ?? ResourceStrings.GetString(-489462785), null, status);
			}
			catch (Exception ex)
			{
				Logger.Log(ResourceStrings.GetString(-489435175) + ex);
			}
		}

		#pragma warning disable 8622
		private void CloseButton_Click(object? sender, RoutedEventArgs e) => this.Close();
		
		/// <summary>
		/// Builds the lookup path from the profile folder, a separator, the registry name and the
		/// simulator kind, following the same per-kind split as activation. The whole body is
		/// wrapped so any failure is logged and leaves the boxes as they were.
		/// </summary>
		private void LoadOrderDetails()
		{
			string associatedFolder, xmlFile;

			try
			{
				var userProfileFolderBase = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489462467);
				
				switch (this.GetSimType())
				{
					case Simulators.SimulatorKind.v4:
					case Simulators.SimulatorKind.v5:
					case Simulators.SimulatorKind.v6:
					
						associatedFolder = this.GetProduct().RegistryName ?? string.Empty;
						xmlFile = $"{userProfileFolderBase}{ResourceStrings.GetString(-489480422)}{associatedFolder}{ResourceStrings.GetString(-489446707)}{this.GetSimType()}";

						break;
					case Simulators.SimulatorKind.MSFS:
					case Simulators.SimulatorKind.MSFS2024:
					
						associatedFolder = this.GetProduct().RegistryName ?? string.Empty;
						xmlFile = $"{userProfileFolderBase}{ResourceStrings.GetString(-489480422)}{associatedFolder}{ResourceStrings.GetString(-489468266)}{this.GetSimType()}";

						break;
					case Simulators.SimulatorKind.FSX:
					
						associatedFolder = this.GetProduct().RegistryName ?? string.Empty;
						xmlFile = $"{userProfileFolderBase}{ResourceStrings.GetString(-489480422)}{associatedFolder}{ResourceStrings.GetString(-489468266)}{this.GetSimType()}";

						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				// Stored OrderDetails take priority, and the registry is read only when they are
				// null.
				if (this.GetProduct().OrderDetails == null)
				{
					this.LoadOrderDetailsFromRegistry(xmlFile);
				}
				else
				{
					this.EmailBox.Text = this.GetProduct().OrderDetails.GetPackagePath() ?? string.Empty;
					this.LicenseKeyBox.Text = this.GetProduct().OrderDetails.GetExePath() ?? string.Empty;
					this.OrderNumberBox.Text = this.GetProduct().OrderDetails.GetExecutableName() ?? string.Empty;
					this.CustomerNameBox.Text = this.GetProduct().OrderDetails.GetConfigPath() ?? string.Empty;
				}

				// Runs after either source, so the fallback applies only when the key box is still
				// empty.
				this.LoadOtherSimulatorOrderDetails(userProfileFolderBase, associatedFolder);
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
			}
		}
		#pragma warning restore 8622

		private void LoadOtherSimulatorOrderDetails(string userProfileFolderBase, string associatedFolder)
		{
			// For an MSFS2024 product with no key yet, reads the MSFS location if that simulator
			// is installed, and the second check does the reverse. Since the simulator kind can
			// match only one condition, at most one fallback read happens.
			if (string.IsNullOrEmpty(this.LicenseKeyBox.Text) && this.GetSimType() == Simulators.SimulatorKind.MSFS2024 && AppContext.Current2.MsfsSimulator.IsInstalled())
			{
				this.LoadOrderDetailsFromRegistry($"{userProfileFolderBase}{ResourceStrings.GetString(-489480422)}{associatedFolder}{ResourceStrings.GetString(-489468266)}{Simulators.SimulatorKind.MSFS}");
			}

			if (string.IsNullOrEmpty(this.LicenseKeyBox.Text) && this.GetSimType() == Simulators.SimulatorKind.MSFS && AppContext.Current2.Msfs2024Simulator.IsInstalled())
			{
				this.LoadOrderDetailsFromRegistry($"{userProfileFolderBase}{ResourceStrings.GetString(-489480422)}{associatedFolder}{ResourceStrings.GetString(-489468266)}{Simulators.SimulatorKind.MSFS2024}");
			}
		}

		private void LoadOrderDetailsFromRegistry(string xmlFile)
		{
			// Each value read as null becomes an empty string, so an empty key box after this call
			// is what triggers the fallback.
			this.EmailBox.Text = RegistryHelper.ReadRegistryString(xmlFile, ResourceStrings.GetString(-489435232)) ?? string.Empty;
			this.LicenseKeyBox.Text = this.GetProduct().SimType is Simulators.SimulatorKind.MSFS or Simulators.SimulatorKind.MSFS2024
				                ? RegistryHelper.ReadRegistryString(xmlFile, ResourceStrings.GetString(-489435250)) ?? string.Empty
				                : RegistryHelper.ReadRegistryString(xmlFile, ResourceStrings.GetString(-489435244)) ?? string.Empty;
			this.OrderNumberBox.Text = RegistryHelper.ReadRegistryString(xmlFile, ResourceStrings.GetString(-489435546)) ?? string.Empty;
			this.CustomerNameBox.Text = RegistryHelper.ReadRegistryString(xmlFile, ResourceStrings.GetString(-489462141)) ?? string.Empty;
		}
    }
}
