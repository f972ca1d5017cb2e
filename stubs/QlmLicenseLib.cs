// Stand-in for the licensing library QlmLicenseLib, which no registry here serves. It is a licence
// server's stand-in: it always refuses. No key, date, setting or file makes a licence valid:
// ValidateLicenseEx returns an error message, GetStatus never carries the valid bit, ReadKeys finds
// no stored keys and the product properties file is neither written nor read.
using System;

namespace QlmLicenseLib
{
    /// <summary>
    /// Which licence engine the library uses. The callers set value 1.
    /// </summary>
    public enum ELicenseEngineLibrary
    {
        qeleNetClassLibrary = 1,
    }

    /// <summary>
    /// Where licence keys are stored. The callers use values 0 and 1.
    /// </summary>
    public enum EStoreKeysTo
    {
        eskUser = 0,
        eskMachine = 1,
    }

    /// <summary>
    /// Options for storing licence keys. The callers set value 3.
    /// </summary>
    [Flags]
    public enum EStoreKeysOptions
    {
        None = 0,
        eskoDontVerifyBitOffsets = 1,
        eskoKeepExistingUser = 2,
    }

    /// <summary>
    /// Licence status bits. The callers test these values cast from ints; the names are this
    /// stand-in's own. Refused is the only status the stand-in ever reports after validation.
    /// </summary>
    [Flags]
    public enum ELicenseStatus
    {
        None = 0,
        KeyAccepted = 2,
        Valid = 4,
        Refused = 16,
        Tampered = 32,
        Evaluation = 64,
    }

    /// <summary>
    /// Licence types. The callers compare against value 65.
    /// </summary>
    public enum ELicenseType
    {
        None = 0,
        Volume = 65,
    }

    /// <summary>
    /// Properties read from a product properties file. The stand-in never produces one.
    /// </summary>
    public interface IQlmProductProperties
    {
    }

    public class QlmLicense
    {
        private const string RefusalMessage = "No licence server is available: the licence was not validated.";

        private ELicenseStatus status = ELicenseStatus.None;

        public string ProductName { get; private set; } = string.Empty;

        public int MajorVersion { get; private set; }

        public int MinorVersion { get; private set; }

        public string PublicKey { get; set; }

        public string RsaPublicKey { get; set; }

        public ELicenseEngineLibrary LicenseEngineLibrary { get; set; }

        public string CommunicationEncryptionKey { get; set; }

        public string DefaultWebServiceUrl { get; set; }

        public EStoreKeysTo StoreKeysLocation { get; set; }

        public EStoreKeysOptions StoreKeysOptions { get; set; }

        public bool ValidateOnServer { get; set; }

        public bool PublishAnalytics { get; set; }

        public bool EvaluationPerUser { get; set; }

        public bool EnableMultibyte { get; set; }

        public bool ExpiryDateRoundHoursUp { get; set; }

        public bool EnableSoapExtension { get; set; }

        public bool EnableClientLanguageDetection { get; set; }

        /// <summary>
        /// Always 0: no licence has any days left.
        /// </summary>
        public int DaysLeft
        {
            get { return 0; }
        }

        /// <summary>
        /// Always None: no licence has a type.
        /// </summary>
        public ELicenseType LicenseType
        {
            get { return ELicenseType.None; }
        }

        public void DefineProduct(int productId, string productName, int majorVersion, int minorVersion, string encryptionKey, string guid)
        {
            this.ProductName = productName ?? string.Empty;
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
        }

        /// <summary>
        /// Refuses every key: returns an error message and leaves the status without the valid bit.
        /// </summary>
        public string ValidateLicenseEx(string licenseKey, string computerId)
        {
            this.status = ELicenseStatus.Refused;
            return RefusalMessage;
        }

        /// <summary>
        /// Never reports the valid bit.
        /// </summary>
        public ELicenseStatus GetStatus()
        {
            return this.status;
        }

        public bool IsEvaluation()
        {
            return false;
        }

        /// <summary>
        /// The stand-in stores no keys, so it finds none and leaves both arguments as they were.
        /// </summary>
        public bool ReadKeys(ref string activationKey, ref string computerKey)
        {
            return false;
        }

        /// <summary>
        /// The stand-in stores no keys, so there is nothing to delete.
        /// </summary>
        public void DeleteKeys()
        {
        }

        /// <summary>
        /// Writes nothing and reports why through error.
        /// </summary>
        public bool WriteProductPropertiesFile(string computerId, string path, out string error)
        {
            error = RefusalMessage;
            return false;
        }

        /// <summary>
        /// Reads nothing: returns null and reports why through error.
        /// </summary>
        public IQlmProductProperties ReadProductPropertiesFile(string path, out string error)
        {
            error = RefusalMessage;
            return null;
        }
    }

    /// <summary>
    /// Install analytics. With no server, nothing is recorded: no install ID is stored, adds fail
    /// and updates and removals do nothing.
    /// </summary>
    public class QlmAnalytics
    {
        private const string NoServerMessage = "No licence server is available: analytics were not sent.";

        public QlmAnalytics(QlmLicense license)
        {
        }

        public string GetOperatingSystem()
        {
            return Environment.OSVersion.VersionString;
        }

        public string ReadInstallID(out string error)
        {
            error = NoServerMessage;
            return string.Empty;
        }

        public bool WriteInstallID(string installId, out string error)
        {
            error = NoServerMessage;
            return false;
        }

        public bool AddInstallEx(string softwareVersion, string operatingSystem, string computerName, string computerId,
            string appName, string appVersion, bool isEvaluation, string productName, int majorVersion, int minorVersion,
            string customData1, string customData2, string customData3, ref string installId)
        {
            return false;
        }

        public bool UpdateInstallEx(string installId, string softwareVersion, string operatingSystem, string computerName,
            string computerId, string appName, string appVersion, bool isEvaluation, string productName, int majorVersion,
            int minorVersion, string customData1, string customData2, string customData3)
        {
            return false;
        }

        public bool RemoveInstall(string installId, out string error)
        {
            error = NoServerMessage;
            return false;
        }
    }
}
