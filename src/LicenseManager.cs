/*
 * Wraps one QlmLicense instance for a product chosen by name: the constructor picks that product's
 * definition and key pair, then applies shared engine, storage and server settings to the same
 * instance. ValidateLicense runs a key through the instance and reads the returned status bit
 * flags. It turns those flags into cached results (valid, trial, invalid, days left), which the
 * getters then report, so the getters reflect only the most recent validation. The other methods
 * reuse the configured instance to delete stored keys, read or write a product properties XML
 * file, and register or remove this install with the analytics service.
 */
using System;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// 定制的第三方授权服务系统
/// </summary>
public sealed class LicenseManager
{
    /// <summary>
    /// 授权引擎库。
    /// </summary>
    private const QlmLicenseLib.ELicenseEngineLibrary LicenseEngine = (QlmLicenseLib.ELicenseEngineLibrary)1;

    /// <summary>
    /// 默认的许可证密钥存储位置。
    /// </summary>
    private const QlmLicenseLib.EStoreKeysTo DefaultKeyStore = (QlmLicenseLib.EStoreKeysTo)1;

    /// <summary>
    /// 另一个需要清理的许可证密钥存储位置。
    /// </summary>
    private const QlmLicenseLib.EStoreKeysTo AlternateKeyStore = (QlmLicenseLib.EStoreKeysTo)0;

    /// <summary>
    /// 许可证密钥存储选项。
    /// </summary>
    private const QlmLicenseLib.EStoreKeysOptions KeyStoreOptions = (QlmLicenseLib.EStoreKeysOptions)3;

    /// <summary>
    /// 直接结束验证的授权状态。
    /// </summary>
    private const QlmLicenseLib.ELicenseStatus StatusFinalMask =
        (QlmLicenseLib.ELicenseStatus)(8 | 16 | 128 | 256 | 1024);

    /// <summary>
    /// 授权被篡改的状态。
    /// </summary>
    private const QlmLicenseLib.ELicenseStatus StatusTampered = (QlmLicenseLib.ELicenseStatus)32;

    /// <summary>
    /// 授权有效的状态。
    /// </summary>
    private const QlmLicenseLib.ELicenseStatus StatusValid = (QlmLicenseLib.ELicenseStatus)4;

    /// <summary>
    /// 试用版授权的状态。
    /// </summary>
    private const QlmLicenseLib.ELicenseStatus StatusEvaluation = (QlmLicenseLib.ELicenseStatus)64;

    /// <summary>
    /// 仅检测授权类型的状态。
    /// </summary>
    private const QlmLicenseLib.ELicenseStatus StatusKeyAccepted = (QlmLicenseLib.ELicenseStatus)2;

    /// <summary>
    /// 大容量授权类型。
    /// </summary>
    private const QlmLicenseLib.ELicenseType VolumeLicenseType = (QlmLicenseLib.ELicenseType)65;

    /// <summary>
    /// 注册服务基类实例。
    /// </summary>
    private readonly QlmLicenseLib.QlmLicense license = new QlmLicenseLib.QlmLicense();

    /// <summary>
    /// 本机安装的应用名。
    /// </summary>
    private string appName;

    /// <summary>
    /// 本机安装的版本名。
    /// </summary>
    private string appVersion;

    /// <summary>
    /// 指示许可证注册是否有效。
    /// </summary>
    private bool isValid;

    /// <summary>
    /// 是否属于试用版
    /// </summary>
    private bool isTrial;

    /// <summary>
    /// 授权剩余天数
    /// </summary>
    private int daysLeft = -1;

    /// <summary>
    /// 授权是否无效。
    /// </summary>
    private bool isInvalid;

    /// <summary>
    /// licenseKey, userName and email start as empty strings and are only read and written through
    /// their accessors; ValidateLicense takes its key as a parameter and never reads these fields.
    /// </summary>
    private string licenseKey = string.Empty;

    private string userName = string.Empty;

    private string email = string.Empty;

    /// <summary>
    /// 实例化注册服务基类
    /// </summary>
    /// <param name="name">此产品的名称。</param>
    public LicenseManager(string name)
    {
        // Each branch compares the name with a stored resource string, and the first match defines
        // the product and sets both keys. A name that matches none leaves the product undefined,
        // while the shared settings below still apply.
        if (name == ResourceStrings.GetString(-489455582))
        {
            // Only the first number and the resource strings differ in most branches. The second
            // number is 2 in the first five branches, 1 in most later ones and 5 in one.
            this.GetLicense().DefineProduct(3, ResourceStrings.GetString(-489455575),
                2, 0, string.Empty,
                ResourceStrings.GetString(-489455614));
            // Each branch supplies its own PublicKey and RsaPublicKey right after DefineProduct,
            // so the product name switches the definition and both keys together.
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489455401);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489455410);
        }
        else if (name == ResourceStrings.GetString(-489483388))
        {
            this.GetLicense().DefineProduct(1, ResourceStrings.GetString(-489454652),
                2, 0, string.Empty,
                ResourceStrings.GetString(-489454671));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489454718);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489454979);
        }
        else if (name == ResourceStrings.GetString(-489480316))
        {
            this.GetLicense().DefineProduct(4, ResourceStrings.GetString(-489454221),
                2, 0, string.Empty,
                ResourceStrings.GetString(-489454228));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489454287);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489454296);
        }
        else if (name == ResourceStrings.GetString(-489454546))
        {
            this.GetLicense().DefineProduct(16, ResourceStrings.GetString(-489454573),
                2, 0, string.Empty,
                ResourceStrings.GetString(-489454584));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489454371);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489454412);
        }
        else if (name == ResourceStrings.GetString(-489453622))
        {
            this.GetLicense().DefineProduct(18, ResourceStrings.GetString(-489453633),
                2, 0, string.Empty,
                ResourceStrings.GetString(-489453676));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489453959);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489454000);
        }
        else if (name == ResourceStrings.GetString(-489449130))
        {
            this.GetLicense().DefineProduct(23, ResourceStrings.GetString(-489449148), 1, 0, string.Empty,
                ResourceStrings.GetString(-489449154));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489449213);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489448966);
        }
        else if (name == ResourceStrings.GetString(-489449232))
        {
            this.GetLicense().DefineProduct(20, ResourceStrings.GetString(-489449247), 1, 0,
                string.Empty,
                ResourceStrings.GetString(-489449254));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489449297);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489449338);
        }
        else if (name == ResourceStrings.GetString(-489448548))
        {
            this.GetLicense().DefineProduct(22, ResourceStrings.GetString(-489448561), 1, 0,
                string.Empty,
                ResourceStrings.GetString(-489448839));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489448886);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489448923);
        }
        else if (name == ResourceStrings.GetString(-489448133))
        {
            this.GetLicense().DefineProduct(24, ResourceStrings.GetString(-489448170), 1, 0,
                string.Empty,
                ResourceStrings.GetString(-489448181));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489447972);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489448009);
        }
        else if (name == ResourceStrings.GetString(-489448243))
        {
            // This is the only branch passing 5 as the second DefineProduct number.
            this.GetLicense().DefineProduct(17, ResourceStrings.GetString(-489448260), 5, 0, string.Empty,
                ResourceStrings.GetString(-489448302));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489447577);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489447586);
        }
        else if (name == ResourceStrings.GetString(-489447852))
        {
            this.GetLicense().DefineProduct(21, ResourceStrings.GetString(-489447869), 1, 0,
                string.Empty,
                ResourceStrings.GetString(-489447875));
            this.GetLicense().PublicKey = ResourceStrings.GetString(-489447922);
            this.GetLicense().RsaPublicKey = ResourceStrings.GetString(-489447687);
        }

        // These settings run for every name, including an unmatched one, and fix the engine, the
        // encryption key, the web service URL and how keys are stored. DeleteStoredKeys saves and
        // restores whatever StoreKeysLocation holds, so this default survives a delete.
        this.GetLicense().LicenseEngineLibrary = LicenseEngine;
        this.GetLicense().CommunicationEncryptionKey = ResourceStrings.GetString(-489451009);
        this.GetLicense().DefaultWebServiceUrl = ResourceStrings.GetString(-489451072);
        this.GetLicense().StoreKeysLocation = DefaultKeyStore;
        this.GetLicense().StoreKeysOptions = KeyStoreOptions;
        this.GetLicense().ValidateOnServer = true;
        // With PublishAnalytics false, PublishAnalyticsData and RemoveAnalyticsInstall return at
        // once unless a caller turns it on through the instance returned by GetLicense.
        this.GetLicense().PublishAnalytics = false;
        this.GetLicense().EvaluationPerUser = true;
        this.GetLicense().EnableMultibyte = true;
        this.GetLicense().ExpiryDateRoundHoursUp = true;
        this.GetLicense().EnableSoapExtension = true;
        this.GetLicense().EnableClientLanguageDetection = false;
    }

    /// <summary>
    /// 实例化的 QlmLicense 授权。
    /// </summary>
    public QlmLicenseLib.QlmLicense GetLicense()
    {
        // Returns the same instance on every call, so any setting a caller changes on it stays in
        // effect for all later calls of this class.
        return this.license;
    }

    /// <summary>
    /// 验证许可证密钥并记录授权状态。
    /// </summary>
    /// <param name="licenseKey">激活密钥为空时使用的许可证密钥。</param>
    /// <param name="activationKey">优先使用的激活密钥。</param>
    /// <param name="computerId">参与验证的机器标识。</param>
    /// <param name="isVolume">当前授权是否为大容量授权。</param>
    /// <param name="validationResult">验证返回的结果。</param>
    /// <returns>没有可验证的密钥时为 false，大容量授权时为 false，其余为 true。</returns>
    public bool ValidateLicense(string licenseKey, string activationKey, string computerId, ref bool isVolume,
        ref string validationResult)
    {
        //默认情況下授權為失效狀態
        this.isValid = false;
        // Resetting every cached result first means a call that ends early leaves all flags false
        // and daysLeft at -1 rather than stale values from an earlier call. Early ends include an
        // empty key, a final status or an unrecognized status.
        this.isTrial = false;
        this.daysLeft = -1;
        this.isInvalid = false;
        isVolume = false;

        //获取授权码
        string key = string.IsNullOrEmpty(activationKey) ? licenseKey : activationKey;
        // If both activationKey and licenseKey are null or empty, the method returns false before
        // any library call, and validationResult keeps whatever the caller passed in.
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        // GetStatus is read right after validation, and its bit flags are tested below in a fixed
        // order: final bits, then tampered, then valid, then key accepted.
        validationResult = this.GetLicense().ValidateLicenseEx(key, computerId);
        QlmLicenseLib.ELicenseStatus status = this.GetLicense().GetStatus();

        // StatusFinalMask is 8|16|128|256|1024 = 1432. If any of those bits is set, the method
        // returns true with isValid, isTrial and isInvalid all still false, and this test wins
        // even when the valid bit 4 is also set.
        if ((status & StatusFinalMask) != 0)
        {
            return true;
        }

        // Example: status 34 (2|32) has no final bit, so it reaches this test, sets only isInvalid
        // and returns true; the key-accepted bit 2 is never examined.
        if ((status & StatusTampered) != 0)
        {
            this.isInvalid = true;
            return true;
        }

        //授权注册完成, 检测授权时间类型
        if ((status & StatusValid) != 0)
        {
            // Example: status 68 (4|64) passes the two checks above, sets isValid here and isTrial
            // below, then returns true without reading DaysLeft or the license type, so a trial
            // keeps daysLeft at -1 and isVolume false.
            this.isValid = true;

            //试用版授权
            if ((status & StatusEvaluation) != 0)
            {
                this.isTrial = true;
                return true;
            }

            // For a valid non-trial key, DaysLeft is copied from the library and LicenseType is
            // compared with 65. Status 4 with type 65 sets isVolume and returns false even though
            // isValid is already true.
            this.daysLeft = this.GetLicense().DaysLeft;
            isVolume = this.GetLicense().LicenseType == VolumeLicenseType;
            return !isVolume;
        }

        // This branch runs only when none of the earlier bits are set. isValid stays false, and
        // the return is false only for the volume license type.
        if ((status & StatusKeyAccepted) != 0)
        {
            isVolume = this.GetLicense().LicenseType == VolumeLicenseType;
            return !isVolume;
        }

        // Any other status, including 0, returns true with every cached flag left in its reset
        // state, so the return value alone does not show whether the key was accepted.
        return true;
    }

    /// <summary>
    /// 删除此产品在各存储位置的全部已存储许可证信息。
    /// 出错时不抛出异常。
    /// </summary>
    public void DeleteStoredKeys()
    {
        // The current location is captured before switching, so the finally block can restore it
        // whether or not a delete throws.
        QlmLicenseLib.EStoreKeysTo currentKeyLocation = this.GetLicense().StoreKeysLocation;

        try
        {
            // Keys are deleted from AlternateKeyStore first and then from DefaultKeyStore. If the
            // first DeleteKeys throws, the empty catch skips the second delete, and the method
            // still returns normally.
            this.GetLicense().StoreKeysLocation = AlternateKeyStore;
            this.GetLicense().DeleteKeys();
            this.GetLicense().StoreKeysLocation = DefaultKeyStore;
            this.GetLicense().DeleteKeys();
        }
        catch
        {
        }
        finally
        {
            this.GetLicense().StoreKeysLocation = currentKeyLocation;
        }
    }

    /// <summary>
    ///  删除许可证密钥
    /// </summary>
    public void ClearKeys()
    {
        // Deletes keys only at the current StoreKeysLocation, whereas DeleteStoredKeys clears both
        // locations.
        this.GetLicense().DeleteKeys();
    }

    /// <summary>
    /// 本机安装的应用名。
    /// </summary>
    public string GetAppName()
    {
        // appName starts as null and is assigned only by the private SetAppName, so
        // SaveProductProperties and the analytics calls pass whatever it holds, null included.
        return this.appName;
    }

    private void SetAppName(string value)
    {
        this.appName = value;
    }

    /// <summary>
    /// 本机安装的版本名。
    /// </summary>
    public string GetAppVersion()
    {
        return this.appVersion;
    }

    private void SetAppVersion(string value)
    {
        this.appVersion = value;
    }

    /// <summary>
    /// 指示许可证注册是否有效。
    /// </summary>
    public bool IsValid()
    {
        return this.isValid;
    }

    private void SetValid(bool value)
    {
        this.isValid = value;
    }

    /// <summary>
    /// 是否属于试用版
    /// </summary>
    public bool IsTrial()
    {
        return this.isTrial;
    }

    private void SetTrial(bool value)
    {
        this.isTrial = value;
    }

    /// <summary>
    /// 授权到期剩余天数
    /// </summary>
    public int GetDaysLeft()
    {
        // Holds -1 until a validation reaches the valid non-trial branch, so -1 is also what
        // trials, tampered keys and final statuses report.
        return this.daysLeft;
    }

    private void SetDaysLeft(int value)
    {
        this.daysLeft = value;
    }

    /// <summary>
    /// 授权是否无效。
    /// </summary>
    public bool IsInvalid()
    {
        return this.isInvalid;
    }

    /// <summary>
    /// Unlike SetValid, SetTrial and SetDaysLeft, this setter is public, so a caller can override
    /// isInvalid; the next ValidateLicense call resets it to false.
    /// </summary>
    public void SetInvalid(bool value)
    {
        this.isInvalid = value;
    }

    /// <summary>
    /// 激活该产品的密钥。
    /// </summary>
    public string GetLicenseKey()
    {
        return this.licenseKey;
    }

    public void SetLicenseKey(string value)
    {
        this.licenseKey = value;
    }

    public string GetUserName()
    {
        return this.userName;
    }

    public void SetUserName(string value)
    {
        this.userName = value;
    }

    public string GetEmail()
    {
        return this.email;
    }

    public void SetEmail(string value)
    {
        this.email = value;
    }

    /// <summary>
    /// 写入产品的特性文件
    /// </summary>
    /// <param name="error">出错时的错误信息。</param>
    public bool SaveProductProperties(out string error)
    {
        // The return value reflects only whether an exception occurred. Any message
        // WriteProductPropertiesFile places in error is passed back alongside true.
        error = string.Empty;
        try
        {
            // The path joins the add-on manager's documents path with a file name from resources;
            // LoadProductProperties uses the same resource file name.
            string xmlFilePath = FileUtilities.CombinePath(Launcher.AddonManager.GetDocumentsPath(),
                ResourceStrings.GetString(-489451126));
            this.GetLicense().WriteProductPropertiesFile(this.GetAppName(), xmlFilePath, out error);
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// 从属性文件读取应用程序的特征属性
    /// </summary>
    /// <param name="error">出错时的错误信息。</param>
    public QlmLicenseLib.IQlmProductProperties LoadProductProperties(out string error)
    {
        // Returns null when reading throws, with the exception message in error. Otherwise both
        // the object and error come from ReadProductPropertiesFile.
        QlmLicenseLib.IQlmProductProperties productProperties = null;
        error = string.Empty;

        try
        {
            string xmlFilePath = FileUtilities.CombinePath(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                ResourceStrings.GetString(-489451126));
            productProperties = this.GetLicense().ReadProductPropertiesFile(xmlFilePath, out error);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }

        return productProperties;
    }

    /// <summary>
    /// 向许可证服务器登记或更新本机的安装信息
    /// </summary>
    public void PublishAnalyticsData(string computerId, string customData1, string customData2, string customData3)
    {
        // Returns before creating any analytics object whenever PublishAnalytics is off, which is
        // the value the constructor sets.
        if (!this.GetLicense().PublishAnalytics)
        {
            return;
        }

        try
        {
            QlmLicenseLib.QlmAnalytics analytics = new QlmLicenseLib.QlmAnalytics(this.GetLicense());
            // A stored install ID decides the path. With one, the install record is updated and
            // the method returns; without one, a new install is added and its ID is written back,
            // so the next call takes the update path.
            string installId = analytics.ReadInstallID(out string error);
            // If GetEntryAssembly returns null, the resulting exception is caught below and only
            // its message is printed.
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();

            if (!string.IsNullOrEmpty(installId))
            {
                analytics.UpdateInstallEx(installId, version, analytics.GetOperatingSystem(),
                    Environment.MachineName, computerId, this.GetAppName(), this.GetAppVersion(),
                    this.GetLicense().IsEvaluation(), this.GetLicense().ProductName,
                    this.GetLicense().MajorVersion, this.GetLicense().MinorVersion,
                    customData1, customData2, customData3);
                return;
            }

            // AddInstallEx fills installId through its ref parameter. WriteInstallID runs only
            // when AddInstallEx returns true, so a failed add stores nothing and the next call
            // tries to add again.
            if (analytics.AddInstallEx(version, analytics.GetOperatingSystem(), Environment.MachineName,
                    computerId, this.GetAppName(), this.GetAppVersion(), this.GetLicense().IsEvaluation(),
                    this.GetLicense().ProductName, this.GetLicense().MajorVersion,
                    this.GetLicense().MinorVersion, customData1, customData2, customData3, ref installId))
            {
                analytics.WriteInstallID(installId, out error);
            }
        }
        catch (Exception ex)
        {
            // Any exception is written to the console and not rethrown, so analytics failures do
            // not reach the caller.
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// 从许可证管理器删除安装ID。
    /// </summary>
    public void RemoveAnalyticsInstall()
    {
        // 产品适用性分析
        if (!this.GetLicense().PublishAnalytics)
        {
            return;
        }

        try
        {
            QlmLicenseLib.QlmAnalytics analytics = new QlmLicenseLib.QlmAnalytics(this.GetLicense());
            string installId = analytics.ReadInstallID(out string error);
            // Without a stored install ID there is nothing to remove, so the method returns.
            // Errors from reading or removing are dropped by the empty catch.
            if (string.IsNullOrEmpty(installId))
            {
                return;
            }

            analytics.RemoveInstall(installId, out error);
        }
        catch
        {
        }
    }

    /// <summary>
    /// 检查两个标志值是否相互包含
    /// </summary>
    private bool HasFlags(int value, int flags)
    {
        // True when the set bits of either argument are all contained in the other. For value 2
        // and flags 6, 2 & 6 = 2, which equals value, so true. For value 6 and flags 2, the result
        // is 2, which equals flags, so true. For value 5 and flags 6, the result is 4, matching
        // neither, so false. A value of 0 always gives true.
        if ((value & flags) == value)
        {
            return true;
        }

        return (value & flags) == flags;
    }

    /// <summary>
    /// 证书验证
    /// </summary>
    public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        // Accepts the server certificate only when SslPolicyErrors is None, so a name mismatch,
        // chain error or missing certificate rejects the connection. The signature matches
        // RemoteCertificateValidationCallback, so the method can be used where that delegate is
        // expected.
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
