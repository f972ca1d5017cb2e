/*
 * Wraps one QlmLicense instance, set up for one of several products, and offers license state, key
 * deletion, product-properties file I/O and optional install analytics. The constructor picks the
 * product definition and keys by comparing the product name with StringTable strings, then applies
 * settings shared by all products. Every other member goes through GetLicense, so they all act on
 * that one configured instance. licenseStatus starts at -1 and the user name, email and serial
 * number start as empty strings.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using AddonManager;
using QlmLicenseLib;

public sealed class LicenseManager
{
    private string productId;

    private string productVersion;

    private bool isActivated;

    private bool isTrial;

    /// <summary>
    /// Every method reaches the license through GetLicense. Because the field is readonly, the
    /// reference never changes, though the object's settings can still be changed through it.
    /// </summary>
    private readonly QlmLicense license = new QlmLicense();

    private int licenseStatus = -1;

    private bool isRegistered;

    private string userName = string.Empty;

    private string userEmail = string.Empty;

    private string serialNumber = string.Empty;

    /// <summary>
    /// Each branch passes a distinct numeric id, a name, a version pair and a further string to
    /// DefineProduct, then sets both public keys. A product name that matches no branch leaves the
    /// product undefined but still gets the shared settings below.
    /// </summary>
    public LicenseManager(string product)
    {
        if (product == StringTable.GetString(-489455582))
        {
            GetLicense().DefineProduct(3, StringTable.GetString(-489455575), 2, 0, string.Empty, StringTable.GetString(-489455614));
            GetLicense().PublicKey = StringTable.GetString(-489455401);
            GetLicense().RsaPublicKey = StringTable.GetString(-489455410);
        }
        else if (product == StringTable.GetString(-489483388))
        {
            GetLicense().DefineProduct(1, StringTable.GetString(-489454652), 2, 0, string.Empty, StringTable.GetString(-489454671));
            GetLicense().PublicKey = StringTable.GetString(-489454718);
            GetLicense().RsaPublicKey = StringTable.GetString(-489454979);
        }
        else if (product == StringTable.GetString(-489480316))
        {
            GetLicense().DefineProduct(4, StringTable.GetString(-489454221), 2, 0, string.Empty, StringTable.GetString(-489454228));
            GetLicense().PublicKey = StringTable.GetString(-489454287);
            GetLicense().RsaPublicKey = StringTable.GetString(-489454296);
        }
        else if (product == StringTable.GetString(-489454546))
        {
            GetLicense().DefineProduct(16, StringTable.GetString(-489454573), 2, 0, string.Empty, StringTable.GetString(-489454584));
            GetLicense().PublicKey = StringTable.GetString(-489454371);
            GetLicense().RsaPublicKey = StringTable.GetString(-489454412);
        }
        else if (product == StringTable.GetString(-489453622))
        {
            GetLicense().DefineProduct(18, StringTable.GetString(-489453633), 2, 0, string.Empty, StringTable.GetString(-489453676));
            GetLicense().PublicKey = StringTable.GetString(-489453959);
            GetLicense().RsaPublicKey = StringTable.GetString(-489454000);
        }
        else if (product == StringTable.GetString(-489449130))
        {
            GetLicense().DefineProduct(23, StringTable.GetString(-489449148), 1, 0, string.Empty, StringTable.GetString(-489449154));
            GetLicense().PublicKey = StringTable.GetString(-489449213);
            GetLicense().RsaPublicKey = StringTable.GetString(-489448966);
        }
        else if (product == StringTable.GetString(-489449232))
        {
            GetLicense().DefineProduct(20, StringTable.GetString(-489449247), 1, 0, string.Empty, StringTable.GetString(-489449254));
            GetLicense().PublicKey = StringTable.GetString(-489449297);
            GetLicense().RsaPublicKey = StringTable.GetString(-489449338);
        }
        else if (product == StringTable.GetString(-489448548))
        {
            GetLicense().DefineProduct(22, StringTable.GetString(-489448561), 1, 0, string.Empty, StringTable.GetString(-489448839));
            GetLicense().PublicKey = StringTable.GetString(-489448886);
            GetLicense().RsaPublicKey = StringTable.GetString(-489448923);
        }
        else if (product == StringTable.GetString(-489448133))
        {
            GetLicense().DefineProduct(24, StringTable.GetString(-489448170), 1, 0, string.Empty, StringTable.GetString(-489448181));
            GetLicense().PublicKey = StringTable.GetString(-489447972);
            GetLicense().RsaPublicKey = StringTable.GetString(-489448009);
        }
        else if (product == StringTable.GetString(-489448243))
        {
            GetLicense().DefineProduct(17, StringTable.GetString(-489448260), 5, 0, string.Empty, StringTable.GetString(-489448302));
            GetLicense().PublicKey = StringTable.GetString(-489447577);
            GetLicense().RsaPublicKey = StringTable.GetString(-489447586);
        }
        else if (product == StringTable.GetString(-489447852))
        {
            GetLicense().DefineProduct(21, StringTable.GetString(-489447869), 1, 0, string.Empty, StringTable.GetString(-489447875));
            GetLicense().PublicKey = StringTable.GetString(-489447922);
            GetLicense().RsaPublicKey = StringTable.GetString(-489447687);
        }

        // These settings apply whichever branch matched, or none. Keys are stored at machine
        // level, validation is done on the server, and evaluations are counted per user.
        GetLicense().LicenseEngineLibrary = ELicenseEngineLibrary.qeleNetClassLibrary;
        GetLicense().CommunicationEncryptionKey = StringTable.GetString(-489451009);
        GetLicense().DefaultWebServiceUrl = StringTable.GetString(-489451072);
        GetLicense().StoreKeysLocation = EStoreKeysTo.eskMachine;
        GetLicense().StoreKeysOptions = EStoreKeysOptions.eskoDontVerifyBitOffsets | EStoreKeysOptions.eskoKeepExistingUser;
        GetLicense().ValidateOnServer = true;
        // With this set to false, RecordInstall and RemoveInstall do nothing unless a caller turns
        // PublishAnalytics on through GetLicense.
        GetLicense().PublishAnalytics = false;
        GetLicense().EvaluationPerUser = true;
        GetLicense().EnableMultibyte = true;
        GetLicense().ExpiryDateRoundHoursUp = true;
        GetLicense().EnableSoapExtension = true;
        GetLicense().EnableClientLanguageDetection = false;
    }

    public QlmLicense GetLicense()
    {
        return license;
    }

    /// <summary>
    /// Runs a script from ScriptBridge, passing this instance and the arguments packed into an
    /// object array. The script returns a bool and may replace the last two slots. The finally
    /// block copies those slots back into the ref parameters, so they are updated even if the
    /// script throws.
    /// </summary>
    public bool InvokeGuarded(string logFileName, string physicalStoragePath, string remoteAddress, ref bool writeXmlFileSuccess, ref string reason)
    {
        object[] array = new object[6]
        {
            this,
            logFileName,
            physicalStoragePath,
            remoteAddress,
            writeXmlFileSuccess,
            reason
        };
        ScriptRunner runner = ScriptBridge.CreateRunner();
        Stream scriptStream = ScriptBridge.GetScriptStream();
        try
        {
            return (bool)runner.Run(scriptStream, string.Empty, array);
        }
        finally
        {
            writeXmlFileSuccess = (bool)array[4];
            reason = (string)array[5];
        }
    }

    /// <summary>
    /// Deletes stored keys at user level and then at machine level by switching StoreKeysLocation
    /// before each DeleteKeys call. The original location is restored in finally. Every exception
    /// is swallowed, so a failure at user level silently skips the machine-level delete.
    /// </summary>
    public void DeleteStoredKeys()
    {
        EStoreKeysTo storeKeysLocation = GetLicense().StoreKeysLocation;
        try
        {
            GetLicense().StoreKeysLocation = EStoreKeysTo.eskUser;
            GetLicense().DeleteKeys();
            GetLicense().StoreKeysLocation = EStoreKeysTo.eskMachine;
            GetLicense().DeleteKeys();
        }
        catch
        {
        }
        finally
        {
            GetLicense().StoreKeysLocation = storeKeysLocation;
        }
    }

    /// <summary>
    /// Deletes keys only at the current StoreKeysLocation, which is machine level unless it has
    /// been changed.
    /// </summary>
    public void ClearKeys()
    {
        GetLicense().DeleteKeys();
    }

    public string GetProductId()
    {
        return productId;
    }

    public string GetProductVersion()
    {
        return productVersion;
    }

    public bool GetIsActivated()
    {
        return isActivated;
    }

    public bool GetIsTrial()
    {
        return isTrial;
    }

    public int GetLicenseStatus()
    {
        return licenseStatus;
    }

    public bool GetIsRegistered()
    {
        return isRegistered;
    }

    public void SetIsRegistered(bool value)
    {
        isRegistered = value;
    }

    public string GetUserName()
    {
        return userName;
    }

    public void SetUserName(string value)
    {
        userName = value;
    }

    public string GetUserEmail()
    {
        return userEmail;
    }

    public void SetUserEmail(string value)
    {
        userEmail = value;
    }

    public string GetSerialNumber()
    {
        return serialNumber;
    }

    public void SetSerialNumber(string value)
    {
        serialNumber = value;
    }

    /// <summary>
    /// Writes the product properties file under a fixed name in ProductManager's documents folder,
    /// and an exception's message becomes the error. The method returns false in every case, so
    /// callers have only the error to go on.
    /// </summary>
    public bool TrySaveProductProperties(out string error)
    {
        bool result = false;
        error = string.Empty;
        try
        {
            string physicalStoragePath = FileUtilities.CombinePath(ProductManager.GetDocumentsFolder(), StringTable.GetString(-489451126));
            GetLicense().WriteProductPropertiesFile(GetProductId(), physicalStoragePath, out error);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Builds the path from the MyDocuments special folder, with the same file name the save uses.
    /// It returns null with the exception's message in error if anything throws.
    /// </summary>
    public IQlmProductProperties TryReadProductProperties(out string error)
    {
        error = string.Empty;
        IQlmProductProperties result = null;
        try
        {
            string path = FileUtilities.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), StringTable.GetString(-489451126));
            result = GetLicense().ReadProductPropertiesFile(path, out error);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Runs only while analytics publishing is on. A stored install id is reused to update the
    /// existing record. Without one, a new record is added and its returned id is stored, so later
    /// calls update instead of adding. pdc1 to pdc4 are passed through unchanged, and exceptions go
    /// to the console.
    /// </summary>
    public void RecordInstall(string pdc1, string pdc2, string pdc3, string pdc4)
    {
        if (GetLicense().PublishAnalytics)
        {
            try
            {
                QlmAnalytics qlmAnalytics = new QlmAnalytics(GetLicense());
                string id = qlmAnalytics.ReadInstallID(out string error);
                // The version reported is the entry assembly's, not this class's assembly's.
                string softwareVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                if (!string.IsNullOrEmpty(id))
                {
                    qlmAnalytics.UpdateInstallEx(id, softwareVersion, qlmAnalytics.GetOperatingSystem(), Environment.MachineName, pdc1, GetProductId(), GetProductVersion(), GetLicense().IsEvaluation(), GetLicense().ProductName, GetLicense().MajorVersion, GetLicense().MinorVersion, pdc2, pdc3, pdc4);
                }
                else if (qlmAnalytics.AddInstallEx(softwareVersion, qlmAnalytics.GetOperatingSystem(), Environment.MachineName, pdc1, GetProductId(), GetProductVersion(), GetLicense().IsEvaluation(), GetLicense().ProductName, GetLicense().MajorVersion, GetLicense().MinorVersion, pdc2, pdc3, pdc4, ref id))
                {
                    qlmAnalytics.WriteInstallID(id, out error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }

    /// <summary>
    /// Removes the record for the stored install id, and only when analytics are on and an id
    /// exists. All exceptions are ignored.
    /// </summary>
    public void RemoveInstall()
    {
        if (!GetLicense().PublishAnalytics)
        {
            return;
        }

        try
        {
            QlmAnalytics qlmAnalytics = new QlmAnalytics(GetLicense());
            string id = qlmAnalytics.ReadInstallID(out string error);
            if (!string.IsNullOrEmpty(id))
            {
                qlmAnalytics.RemoveInstall(id, out error);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Matches the RemoteCertificateValidationCallback signature. It returns true only when the TLS
    /// check reported no policy errors, so any certificate problem rejects the connection.
    /// </summary>
    public static bool AcceptAllCertificates(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
