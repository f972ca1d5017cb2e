/*
 * A WPF window collects four activation values for an add-on package, checks their format, sends
 * them with the machine GUID to ActivationValidator.Activate, and on success saves them to a
 * per-product key file. Both constructors record the profile name, aircraft type and sim type, and
 * both end by calling LoadSavedKeys to prefill the text boxes. LoadSavedKeys fills them from the
 * package's OrderDetails or from the saved key file. ActivateButton_Click copies the trimmed boxes
 * into fields and runs its checks in a fixed order, stopping at the first failure with a message
 * box. The key file name is shared by saving and loading: RegistryName, an underscore and the sim
 * type, in the profile's ControlCenter\Products folder. Callers read the outcome through
 * IsActivated, Request and the value getters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ProductManagement;

namespace AddonManager
{
    /// <summary>
    /// LicensingForm.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class ActivationWindow : Window
    {
        /// <summary>
        /// The four value fields hold the trimmed box contents from the last ActivateButton_Click
        /// and stay null until it runs.
        /// </summary>
        private string serialKey;
        private string email;
        private string customerId;
        private string orderNumber;
        /// <summary>
        /// Passed to ActivationValidator.Activate and written to the log; it comes from plan.Name
        /// or from the name argument.
        /// </summary>
        private readonly string profileName;
        private ProductManager.AircraftType aircraftType;
        private readonly Simulator.SimType simType;
        /// <summary>
        /// Becomes true only when Activate returns 1; every other server result sets it back to
        /// false.
        /// </summary>
        private bool isActivated;
        /// <summary>
        /// Set by the second constructor, and replaced by the InstallInfoReader sent to the server
        /// after a successful activation.
        /// </summary>
        private InstallInfoReader request;

        /// <summary>
        /// Read by LoadSavedKeys, ReportEvent and the success path for RegistryName, SimType,
        /// OrderDetails and LatestServerVersion.
        /// </summary>
        private AddonPackage product;

        public ActivationWindow(
            AddonPackage plan, ProductManager.AircraftType aircraftType, Simulator.SimType simType)
        {
            InitializeComponent();
            // The log call passes the store-layout flag as its second argument.
            FileLogger.LogMessage("InstallationKey: " + plan.UiName, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            this.profileName = plan.Name;
            this.SetAircraftType(aircraftType);
            this.simType = simType;
            // The package must be stored before LoadSavedKeys on the last line of this
            // constructor, because LoadSavedKeys reads it.
            this.SetProduct(plan);
            FileLogger.LogMessage("End of InstallationKeyForm", AppContext.AppContext.GetStoreLayoutEnabled(), false);
            // A failure while setting the labels is swallowed, so the window still opens and the
            // saved keys still load.
            try
            {
                (this.productLabel).Content = ("SimType: " + plan.UiName);
                (this.simTypeLabel).Content = ("PlanType: " + plan.SimType.ToString());
            }
            catch (Exception ex)
            {
            }
            LoadSavedKeys();
        }

        /// <summary>
        /// This constructor does not set the package, and the success path and ReportEvent both
        /// read it, so SetProduct has to be called before activating.
        /// </summary>
        public ActivationWindow(
          string name, ProductManager.AircraftType aircraftType, Simulator.SimType simType, InstallInfoReader request)
        {
            InitializeComponent();
            this.profileName = name;
            this.SetAircraftType(aircraftType);
            this.simType = simType;
            this.SetRequest(request);
            LoadSavedKeys();
        }

        /// <summary>
        /// The public getters expose results to the caller; the setters for the four values are
        /// private, so only ActivateButton_Click writes them.
        /// </summary>
        public string SerialKey() => this.serialKey;

        private void SetSerialKey(string value) => this.serialKey = value;

        public string Email() => this.email;

        private void SetEmail(string value) => this.email = value;

        public string CustomerId() => this.customerId;

        private void SetCustomerId(string value) => this.customerId = value;

        public string OrderNumber() => this.orderNumber;

        private void SetOrderNumber(string value) => this.orderNumber = value;

        private string GetProfileName() => this.profileName;

        private ProductManager.AircraftType GetAircraftType() => this.aircraftType;

        private void SetAircraftType(ProductManager.AircraftType value) => this.aircraftType = value;

        private Simulator.SimType GetSimType() => this.simType;

        public bool IsActivated() => this.isActivated;

        private void SetIsActivated(bool value) => this.isActivated = value;

        public InstallInfoReader Request() => this.request;

        public void SetRequest(InstallInfoReader value) => this.request = value;

        public AddonPackage Product() => this.product;

        public void SetProduct(AddonPackage value) => this.product = value;

        /// <summary>
        /// Validates the four values in a fixed order and, if they pass, calls the server and acts
        /// on its status code: 1 saves and closes, 100 to 102 waits, and any other code reports a
        /// failure.
        /// </summary>
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Trimming happens before the length checks, so leading or trailing spaces don't count
            // toward the 20 or 35 characters.
            this.SetCustomerId(this.customerIdBox.Text.Trim());
            this.SetOrderNumber(this.orderNumberBox.Text.Trim());
            this.SetEmail(this.emailBox.Text.Trim());
            this.SetSerialKey(this.serialKeyBox.Text.Trim());

            // The customer ID must be exactly 20 characters; for example, 19 or 21 characters stop
            // here.
            if (string.IsNullOrEmpty(this.CustomerId()) || this.CustomerId().Length != 20)
            {
                MessageBox.Show(
                    "Please make sure the product key you entered actually exists OR you've clicked on your actual product key. If you are still facing issues, please contact support.");
            }
            else if (string.IsNullOrEmpty(this.OrderNumber()))
            {
                MessageBox.Show("Email Address cannot be empty.");
            }
            else
            {
                FileLogger.Log("Email Address: " + this.OrderNumber());
                // Only an '@' somewhere in the text is required, so "a@b" passes and an empty box
                // fails.
                if (string.IsNullOrEmpty(this.Email()) || !this.Email().Contains("@"))
                {
                    MessageBox.Show("Please enter a valid email address.");
                }
                else
                {
                    FileLogger.Log("Email: " + this.Email());
                    // The serial key must be exactly 35 characters long.
                    if (string.IsNullOrEmpty(this.SerialKey()) || this.SerialKey().Length != 35)
                        MessageBox.Show("Organization Key can not be null or wrong.");
                    else if (this.SerialKey().StartsWith("VPC") || this.SerialKey().StartsWith("CUS") ||
                             this.SerialKey().StartsWith("ACT"))
                    {
                        // The Yes/No answer is not read, so either button just ends the handler
                        // with nothing saved.
                        MessageBox.Show(
                            "There's something wrong with your configuration profile. Please restart your PC and if it is an issue again, please contact our support.",
                            "EVDERIA Control Center - Onboarding",
                            MessageBoxButton.YesNo);
                    }
                    else
                    {
                        // Substring(0, 4) can't throw here because the length was checked to be
                        // 35; only those four characters are logged.
                        FileLogger.Log("Onboarding Id: " + this.SerialKey().Substring(0, 4) + "...");
                        // Substring(0, 2) can't throw because the ID is known to be 20 characters.
                        // An ID starting with "GF" stops here; the next branch then requires the
                        // "FSLA310" prefix, which leaves 13 further characters.
                        if (this.CustomerId().Substring(0, 2) == "GF")
                            MessageBox.Show(
                                "There's something wrong with your configuration profile. Please restart your PC and if it is an issue again, please contact our support.",
                                "EVDERIA Control Center - Onboarding",
                                MessageBoxButton.YesNo);
                        else if (!this.CustomerId().StartsWith("FSLA310"))
                        {
                            MessageBox.Show("Please enter a valid Product Key.");
                        }
                        else
                        {
                            this.statusText.Text = "We're creating your installation key. You will receive your product key by email!";
                            // Each value goes into a fixed slot: Email into InstallVersion,
                            // CustomerId into InstallSource, SerialKey into InstallFolder and
                            // OrderNumber into InstallName. LoadSavedKeys reads the same slots
                            // back from OrderDetails.
                            InstallInfoReader installInfo = new InstallInfoReader();
                            installInfo.SetInstallVersion(this.Email());
                            installInfo.SetInstallSource(this.CustomerId());
                            installInfo.SetInstallFolder(this.SerialKey());
                            installInfo.SetInstallName(this.OrderNumber());

                            string message;
                            // The call sends the profile name, the packed values, the machine GUID
                            // and an empty string, and returns a status code plus a message
                            // through the out parameter.
                            int statusCode = ActivationValidator.Activate(this.GetProfileName(), installInfo, MachineReporter.GetMachineGuid(), string.Empty, out message);
                            if (statusCode == 1)
                            {
                                List<string> stringList = new List<string>();
                                this.statusText.Text = "Response recieved from server...";
                                // The folder string is concatenated without adding a separator, so
                                // GetProfileFolder's result supplies any trailing backslash.
                                string productDir = ProductManager.GetProfileFolder() + "ControlCenter\\Products";
                                string registryName;
                                string keyFileName;
                                // Every listed sim type gives the same name; any other value
                                // throws ArgumentOutOfRangeException, which this handler does not
                                // catch, before anything is saved.
                                switch (this.GetSimType())
                                {
                                    case Simulator.SimType.v4:
                                    case Simulator.SimType.v5:
                                    case Simulator.SimType.v6:
                                        registryName = this.Product().RegistryName ?? string.Empty;
                                        // For example, RegistryName "ABC" with SimType.MSFS2024
                                        // gives "ABC_MSFS2024", and a null RegistryName gives
                                        // "_MSFS2024".
                                        keyFileName = $"{registryName}_{this.GetSimType()}";
                                        break;
                                    case Simulator.SimType.MSFS:
                                    case Simulator.SimType.MSFS2024:
                                        registryName = this.Product().RegistryName ?? string.Empty;
                                        keyFileName = $"{registryName}_{this.GetSimType()}";
                                        break;
                                    case Simulator.SimType.FSX:
                                        registryName = this.Product().RegistryName ?? string.Empty;
                                        keyFileName = $"{registryName}_{this.GetSimType()}";
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                                FileLogger.Log("Current active profile is: " + this.GetProfileName());
                                stringList.Add(registryName + " registered:");
                                stringList.Add("    PRODUCT KEY: " + this.OrderNumber());
                                stringList.Add("    LICENSE KEY: " + this.CustomerId());
                                stringList.Add("    ORG  KEY   : " + this.Email());
                                stringList.Add("    Store Key: " + registryName + " ");
                                // The label is chosen from the package's own SimType, not the
                                // window's sim type.
                                stringList.Add(this.Product().SimType == Simulator.SimType.MSFS || this.Product().SimType == Simulator.SimType.MSFS2024
                                    ? "    MSFS  KEY   : " + this.SerialKey()
                                    : "    FSXP3D KEY   : " + this.SerialKey());
                                stringList.Add($"_ AppVersion: {AppContext.AppContext.GetCurrentChannel()}");
                                // The folder and file name are passed separately; LoadSavedKeys
                                // rebuilds the same file as productDir\keyFileName.
                                RegistryHelper.SetRegistryValues(stringList, productDir, true, keyFileName);
                                // The boxes are locked before closing, so the saved values can't
                                // be edited in this window again.
                                this.serialKeyBox.IsEnabled = false;
                                this.customerIdBox.IsEnabled = false;
                                this.orderNumberBox.IsEnabled = false;
                                this.emailBox.IsEnabled = false;
                                // Request and the activated flag are set before Close, so a caller
                                // reading them after the window closes sees the new values.
                                this.SetRequest(installInfo);
                                this.SetIsActivated(true);
                                this.ReportEvent(this.Product(), "DISOWN_PRODUCT");
                                this.Close();
                            }
                            else if (statusCode == 100 || statusCode == 101 || statusCode == 102)
                            {
                                // For codes 100, 101 and 102 the window stays open with editable
                                // boxes, and nothing is written to the key file.
                                this.statusText.Text =
                                    "You can now close this window and wait for your product key. You can use this organization key once you receive it.";
                                this.SetIsActivated(false);
                                this.ReportEvent(this.Product(), "DISOWN_PRODUCT_ALREADY_REGISTERED");
                            }
                            else
                            {
                                // Any other code, including 0 or a negative value, logs the code
                                // and server message and shows the message, leaving the window
                                // open so the user can retry.
                                FileLogger.LogMessage(
                                    $"Failed to call server. Statuscode: {statusCode}, Statusmessage: ", AppContext.AppContext.GetStoreLayoutEnabled(), false);
                                FileLogger.Log("Current active profile is: " + this.GetProfileName() + ", message: " + message);
                                this.statusText.Text = "Failed to register, maybe server overloaded: " + message;
                                this.SetIsActivated(false);
                                this.ReportEvent(this.Product(), "DISOWN_MSG");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a usage event for the package. Any exception, including one from a null package or
        /// a null LatestServerVersion, is logged and swallowed, so reporting never interrupts the
        /// activation flow.
        /// </summary>
        private void ReportEvent(AddonPackage plan, string @event)
        {
            try
            {
                MachineReporter.ReportMachine(plan,
                    plan.LatestServerVersion.ToString() ?? "", null, @event);
            }
            catch (Exception ex)
            {
                FileLogger.Log($"MetricsApiHandler SendAsync FAILED: {ex}");
            }
        }

        /// <summary>
        /// Closing here leaves isActivated as it was, which is false unless activation already
        /// returned 1.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// Prefills the four boxes. Any exception in the whole method is logged, and boxes set
        /// before the failure keep their values.
        /// </summary>
        private void LoadSavedKeys()
        {
            try
            {
                string productDir = ProductManager.GetProfileFolder() + "ControlCenter\\Products";
                string fileName;
                // This switch matches the one in ActivateButton_Click. It builds
                // productDir\RegistryName_SimType, for example ...\Products\ABC_v5; an unlisted
                // sim type throws into the catch below.
                switch (this.simType)
                {
                    case Simulator.SimType.v4:
                    case Simulator.SimType.v5:
                    case Simulator.SimType.v6:
                        string registryName1 = this.product.RegistryName;
                        if (registryName1 == null)
                            registryName1 = string.Empty;
                        string registryName2 = registryName1;
                        fileName = $"{productDir}\\{registryName2}_{this.simType}";
                        break;
                    case Simulator.SimType.MSFS:
                    case Simulator.SimType.MSFS2024:
                        string registryName3 = this.product.RegistryName ?? string.Empty;
                        fileName = $"{productDir}\\{registryName3}_{this.simType}";
                        break;
                    case Simulator.SimType.FSX:
                        string registryName4 = this.product.RegistryName ?? string.Empty;
                        fileName = $"{productDir}\\{registryName4}_{this.simType}";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Without OrderDetails, the four saved values are read from the key file, and a
                // null read becomes an empty string.
                if (this.product.OrderDetails == null)
                {
                    this.emailBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_PRODUCT_KEY") ?? string.Empty;
                    // The value name depends on the package's SimType: SAVED_MSFS_KEY for both
                    // MSFS types, SAVED_FSXP3D_KEY otherwise.
                    this.serialKeyBox.Text = this.product.SimType != Simulator.SimType.MSFS && this.product.SimType != Simulator.SimType.MSFS2024
                        ? RegistryHelper.GetRegistryString(fileName, "SAVED_FSXP3D_KEY") ?? string.Empty
                        : RegistryHelper.GetRegistryString(fileName, "SAVED_MSFS_KEY") ?? string.Empty;
                    this.customerIdBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_EMAIL_KEY") ?? string.Empty;
                    this.orderNumberBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_OPERATOR_KEY") ?? string.Empty;
                    // When no serial key was found for MSFS2024 and MSFS is installed, all four
                    // boxes are reloaded from the MSFS key file. They are overwritten even if that
                    // file is empty too.
                    if (string.IsNullOrEmpty(this.serialKeyBox.Text) && this.GetSimType() == Simulator.SimType.MSFS2024 && AppContext.AppContext.SimMsfs.IsInstalled())
                    {
                        fileName = $"{productDir}\\{this.product.RegistryName ?? string.Empty}_{Simulator.SimType.MSFS}";
                        this.emailBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_PRODUCT_KEY") ?? string.Empty;
                        this.serialKeyBox.Text = this.product.SimType != Simulator.SimType.MSFS && this.product.SimType != Simulator.SimType.MSFS2024
                            ? RegistryHelper.GetRegistryString(fileName, "SAVED_FSXP3D_KEY") ?? string.Empty
                            : RegistryHelper.GetRegistryString(fileName, "SAVED_MSFS_KEY") ?? string.Empty;
                        this.customerIdBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_EMAIL_KEY") ?? string.Empty;
                        this.orderNumberBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_OPERATOR_KEY") ?? string.Empty;
                    }
                    // This mirrors the previous block for MSFS reading the MSFS2024 file. The two
                    // blocks depend on different window sim types, so at most one of them runs.
                    if (string.IsNullOrEmpty(this.serialKeyBox.Text) && this.GetSimType() == Simulator.SimType.MSFS && AppContext.AppContext.SimMsfs2024.IsInstalled())
                    {
                        fileName = $"{productDir}\\{this.product.RegistryName ?? string.Empty}_{Simulator.SimType.MSFS2024}";
                        this.emailBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_PRODUCT_KEY") ?? string.Empty;
                        this.serialKeyBox.Text = this.product.SimType != Simulator.SimType.MSFS && this.product.SimType != Simulator.SimType.MSFS2024
                            ? RegistryHelper.GetRegistryString(fileName, "SAVED_FSXP3D_KEY") ?? string.Empty
                            : RegistryHelper.GetRegistryString(fileName, "SAVED_MSFS_KEY") ?? string.Empty;
                        this.customerIdBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_EMAIL_KEY") ?? string.Empty;
                        this.orderNumberBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_OPERATOR_KEY") ?? string.Empty;
                    }
                }
                else
                {
                    // With OrderDetails present, the boxes come from the same slots the success
                    // path packs: InstallVersion, InstallFolder, InstallSource and InstallName.
                    this.emailBox.Text = this.product.OrderDetails.GetInstallVersion() ?? string.Empty;
                    this.serialKeyBox.Text = this.product.OrderDetails.GetInstallFolder() ?? string.Empty;
                    this.customerIdBox.Text = this.product.OrderDetails.GetInstallSource() ?? string.Empty;
                    this.orderNumberBox.Text = this.product.OrderDetails.GetInstallName() ?? string.Empty;
                    // If OrderDetails has no serial key, the same cross-simulator fallback to the
                    // other MSFS key file applies.
                    if (string.IsNullOrEmpty(this.serialKeyBox.Text) && this.GetSimType() == Simulator.SimType.MSFS2024 && AppContext.AppContext.SimMsfs.IsInstalled())
                    {
                        fileName = $"{productDir}\\{this.product.RegistryName ?? string.Empty}_{Simulator.SimType.MSFS}";
                        this.emailBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_PRODUCT_KEY") ?? string.Empty;
                        this.serialKeyBox.Text = this.product.SimType != Simulator.SimType.MSFS && this.product.SimType != Simulator.SimType.MSFS2024
                            ? RegistryHelper.GetRegistryString(fileName, "SAVED_FSXP3D_KEY") ?? string.Empty
                            : RegistryHelper.GetRegistryString(fileName, "SAVED_MSFS_KEY") ?? string.Empty;
                        this.customerIdBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_EMAIL_KEY") ?? string.Empty;
                        this.orderNumberBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_OPERATOR_KEY") ?? string.Empty;
                    }
                    if (string.IsNullOrEmpty(this.serialKeyBox.Text) && this.GetSimType() == Simulator.SimType.MSFS && AppContext.AppContext.SimMsfs2024.IsInstalled())
                    {
                        fileName = $"{productDir}\\{this.product.RegistryName ?? string.Empty}_{Simulator.SimType.MSFS2024}";
                        this.emailBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_PRODUCT_KEY") ?? string.Empty;
                        this.serialKeyBox.Text = this.product.SimType != Simulator.SimType.MSFS && this.product.SimType != Simulator.SimType.MSFS2024
                            ? RegistryHelper.GetRegistryString(fileName, "SAVED_FSXP3D_KEY") ?? string.Empty
                            : RegistryHelper.GetRegistryString(fileName, "SAVED_MSFS_KEY") ?? string.Empty;
                        this.customerIdBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_EMAIL_KEY") ?? string.Empty;
                        this.orderNumberBox.Text = RegistryHelper.GetRegistryString(fileName, "SAVED_OPERATOR_KEY") ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // The logged exception uses the same store-layout flag as the constructor's log
                // calls.
                FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }
    };
}
