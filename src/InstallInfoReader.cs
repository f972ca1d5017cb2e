/*
 * Looks up an installed product's name, version, folder and source for a process name, simulator
 * type and product category, and can write those values back to the registry. Configure runs
 * LoadInstallInfo, which turns the simulator type into a path suffix. Aircraft and add-ons are
 * then read from a per-product key through RegistryHelper, and utilities from one of two user keys
 * through RegistryHelper2. All four fields start as one StringTable string and go back to it when
 * a utility lookup finds no name. WriteSimConfig reads the fields through their getters, so it
 * writes whatever Configure or the setters stored last.
 */
using System;
using System.Collections.Generic;
using AddonManager;
using Microsoft.Win32;

public sealed class InstallInfoReader
{
    /// <summary>
    /// All four fields share this initial string, which LoadInstallInfo also uses as its reset
    /// value when a utility lookup finds no name.
    /// </summary>
    private string installFolder = StringTable.GetString(-489551576);

    private string installVersion = StringTable.GetString(-489551576);

    private string installName = StringTable.GetString(-489551576);

    private string installSource = StringTable.GetString(-489551576);

    public InstallInfoReader()
    {
    }

    /// <summary>
    /// Loads the install info into this instance and returns the instance, so the getters can be
    /// chained. It throws for SimType.None, because LoadInstallInfo does.
    /// </summary>
    public InstallInfoReader Configure(string processName, Simulator.SimType simType, AddonPackage.ProductCategory category)
    {
        LoadInstallInfo(processName, simType, category);
        return this;
    }

    public string GetInstallFolder()
    {
        return installFolder;
    }

    public void SetInstallFolder(string value)
    {
        installFolder = value;
    }

    public string GetInstallVersion()
    {
        return installVersion;
    }

    public void SetInstallVersion(string value)
    {
        installVersion = value;
    }

    public string GetInstallName()
    {
        return installName;
    }

    public void SetInstallName(string value)
    {
        installName = value;
    }

    public string GetInstallSource()
    {
        return installSource;
    }

    public void SetInstallSource(string value)
    {
        installSource = value;
    }

    private void LoadInstallInfo(string processName, Simulator.SimType simType, AddonPackage.ProductCategory category)
    {
        string simFolder = string.Empty;
        // Builds the suffix used in registry paths. FSX gets a fixed string, v4 to v6 get a prefix
        // followed by the enum name (v5 gives the prefix then "v5"), and both MSFS values use the
        // enum name alone. None or any unlisted value throws before the registry is touched.
        switch (simType)
        {
            case Simulator.SimType.FSX:
                simFolder = StringTable.GetString(-489551592);
                break;
            case Simulator.SimType.v4:
            case Simulator.SimType.v5:
            case Simulator.SimType.v6:
                simFolder = $"{StringTable.GetString(-489551602)}{simType}";
                break;
            case Simulator.SimType.MSFS:
            case Simulator.SimType.MSFS2024:
                simFolder = simType.ToString();
                break;
            case Simulator.SimType.None:
            default:
                throw new ArgumentOutOfRangeException(StringTable.GetString(-489551372), simType, null);
        }

        // Joins the profile folder, the process name and the simulator suffix. Only the Aircraft
        // and Addon categories use this key.
        string productKey = $"{ProductManager.GetProfileFolder()}{StringTable.GetString(-489487320)}{processName}{StringTable.GetString(-489468266)}{simFolder}";
        if (category == AddonPackage.ProductCategory.Aircraft || category == AddonPackage.ProductCategory.Addon)
        {
            ReadProductKey(productKey, simType);
            return;
        }

        // Categories other than Aircraft, Addon and Utility return here and leave the fields as
        // they were.
        if (category != AddonPackage.ProductCategory.Utility)
        {
            return;
        }

        string keyPath = StringTable.GetString(-489551365) + simFolder;
        string name = string.Empty;
        string version = string.Empty;
        string folder = string.Empty;
        string source = string.Empty;
        // Reads the primary user key first and tries a second key only when the primary gave no
        // name. Any exception is logged and then falls through to the reset below.
        try
        {
            RegistryKey registryKey = RegistryHelper2.OpenUserKey(keyPath, false);
            try
            {
                if (registryKey != null)
                {
                    name = registryKey.GetValue(StringTable.GetString(-489462141))?.ToString();
                    version = registryKey.GetValue(StringTable.GetString(-489435232))?.ToString();
                    // The folder is a fixed StringTable string, not a registry value like name,
                    // version and source.
                    folder = StringTable.GetString(-489551419);
                    source = registryKey.GetValue(StringTable.GetString(-489435546))?.ToString();
                    // The setters run as soon as the key opens, so a key with no name value still
                    // overwrites the fields with null before the fallback runs.
                    SetInstallName(name);
                    SetInstallVersion(version);
                    SetInstallFolder(folder);
                    SetInstallSource(source);
                }
            }
            finally
            {
                registryKey?.Dispose();
            }

            // A missing key and a null or empty name value both lead to the fallback key.
            if (string.IsNullOrEmpty(name))
            {
                keyPath = StringTable.GetString(-489551455) + simFolder;
                RegistryKey fallbackKey = RegistryHelper2.OpenUserKey(keyPath, false);
                try
                {
                    if (fallbackKey != null)
                    {
                        name = fallbackKey.GetValue(StringTable.GetString(-489462141))?.ToString();
                        version = fallbackKey.GetValue(StringTable.GetString(-489435232))?.ToString();
                        folder = StringTable.GetString(-489551476);
                        source = fallbackKey.GetValue(StringTable.GetString(-489435546))?.ToString();
                        SetInstallName(name);
                        SetInstallVersion(version);
                        SetInstallFolder(folder);
                        SetInstallSource(source);
                    }
                }
                finally
                {
                    fallbackKey?.Dispose();
                }
            }
        }
        catch (Exception)
        {
            FileLogger.Log(StringTable.GetString(-489551766));
        }

        // If no name was found, either because both keys lacked one or because an exception came
        // first, all four fields go back to their initial string. Partial values, such as a
        // version read without a name, are dropped.
        if (string.IsNullOrEmpty(name))
        {
            SetInstallName(StringTable.GetString(-489551576));
            SetInstallVersion(StringTable.GetString(-489551576));
            SetInstallFolder(StringTable.GetString(-489551576));
            SetInstallSource(StringTable.GetString(-489551576));
        }
    }

    /// <summary>
    /// The folder comes from a value whose name depends on the simulator family, while name,
    /// version and source use the same value names as the utility path. There is no fallback or
    /// reset here, so whatever RegistryHelper returns is stored as it is.
    /// </summary>
    private void ReadProductKey(string productKey, Simulator.SimType simType)
    {
        switch (simType)
        {
            case Simulator.SimType.FSX:
                SetInstallFolder(RegistryHelper.GetRegistryString(productKey, StringTable.GetString(-489551827)));
                break;
            case Simulator.SimType.v4:
            case Simulator.SimType.v5:
            case Simulator.SimType.v6:
                SetInstallFolder(RegistryHelper.GetRegistryString(productKey, StringTable.GetString(-489435244)));
                break;
            case Simulator.SimType.MSFS:
            case Simulator.SimType.MSFS2024:
                SetInstallFolder(RegistryHelper.GetRegistryString(productKey, StringTable.GetString(-489435250)));
                break;
            case Simulator.SimType.None:
            default:
                // Not reached from LoadInstallInfo, which throws on these cases before calling
                // this method.
                throw new ArgumentOutOfRangeException(StringTable.GetString(-489551848), simType, null);
        }

        SetInstallName(RegistryHelper.GetRegistryString(productKey, StringTable.GetString(-489462141)));
        SetInstallVersion(RegistryHelper.GetRegistryString(productKey, StringTable.GetString(-489435232)));
        SetInstallSource(RegistryHelper.GetRegistryString(productKey, StringTable.GetString(-489435546)));
    }

    /// <summary>
    /// Writes six "label + value" lines from the current fields to the registry under the profile
    /// folder, keyed by the folder argument and the simulator name. Any failure is caught, logged
    /// as a message and as the full exception, and shown as a toast. A caller never gets an
    /// exception from here.
    /// </summary>
    public void WriteSimConfig(Simulator.SimType simType, ProductManager.AircraftType aircraftType, string folder)
    {
        try
        {
            List<string> list = new List<string>();
            string profileFolder = ProductManager.GetProfileFolder() + StringTable.GetString(-489462467);
            string processName;
            string keyPath;
            // v4 to v6 use a different separator string than FSX and MSFS. A null folder becomes
            // empty, so the key then starts with the separator. SimType.None throws in the default
            // case, and the catch below turns that into a log entry and a toast.
            switch (simType)
            {
                case Simulator.SimType.v4:
                case Simulator.SimType.v5:
                case Simulator.SimType.v6:
                    processName = folder ?? string.Empty;
                    keyPath = $"{processName}{StringTable.GetString(-489446707)}{simType}";
                    break;
                case Simulator.SimType.MSFS:
                case Simulator.SimType.MSFS2024:
                    processName = folder ?? string.Empty;
                    keyPath = $"{processName}{StringTable.GetString(-489468266)}{simType}";
                    break;
                case Simulator.SimType.FSX:
                    processName = folder ?? string.Empty;
                    keyPath = $"{processName}{StringTable.GetString(-489468266)}{simType}";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            list.Add(StringTable.GetString(-489435762) + GetInstallName());
            list.Add(StringTable.GetString(-489436034) + GetInstallSource());
            list.Add(StringTable.GetString(-489436063) + GetInstallVersion());
            list.Add(StringTable.GetString(-489436078) + processName + StringTable.GetString(-489436082));
            // MSFS and MSFS2024 put a different label before the folder than the other simulators
            // do.
            list.Add((simType == Simulator.SimType.MSFS || simType == Simulator.SimType.MSFS2024) ? (StringTable.GetString(-489436135) + GetInstallFolder()) : (StringTable.GetString(-489436114) + GetInstallFolder()));
            list.Add($"{StringTable.GetString(-489435906)}{AppContext.AppContext.GetCurrentChannel()}");
            RegistryHelper.SetRegistryValues(list, profileFolder, true, keyPath);
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489551857) + ex.Message);
            FileLogger.Log($"{StringTable.GetString(-489551665)}{ex}");
            ToastNotifier.ShowToast(StringTable.GetString(-489551695), StringTable.GetString(-489551857) + ex.Message, false);
        }
    }
}
