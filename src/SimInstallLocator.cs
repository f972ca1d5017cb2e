/*
 * Finds where a simulator is installed and keeps four strings for it, exposed through getters and
 * setters. LocateInstall builds a per-simulator key suffix. It then either reads saved values from
 * a profile-folder location or, for utility installs, tries two installer registry locations in
 * turn. When neither yields an install path, it restores the default string. WriteConfig writes
 * the four current values, the folder name and the app channel as prefixed lines through
 * RegistryHelper into the profile folder. Every field starts as the same resource string that the
 * not-found path restores.
 */
using System;
using System.Collections.Generic;
using Launcher;
using Microsoft.Win32;

public sealed class SimInstallLocator
{
    private string exePath;

    private string packagePath;

    private string configPath;

    private string executableName;

    public SimInstallLocator()
    {
        // All four fields share one initial resource string, the same one
        // SearchForSimulatorRegistryInfo restores when no install path is found.
        exePath = ResourceStrings.GetString(-489551576);
        packagePath = ResourceStrings.GetString(-489551576);
        configPath = ResourceStrings.GetString(-489551576);
        executableName = ResourceStrings.GetString(-489551576);
    }

    /// <summary>
    /// 设置模拟器安装信息
    /// </summary>
    /// <param name="simPrgrmDataDir">模拟器配置目录</param>
    /// <param name="simType">模拟器类型</param>
    /// <param name="installationType">安装类型</param>
    public SimInstallLocator LocateInstall(string simPrgrmDataDir, Simulators.SimulatorKind simType, Product.ProductType installationType)
    {
        // Returns this so the lookup can be chained onto construction; an
        // ArgumentOutOfRangeException for an unsupported simType is thrown outside any try and
        // reaches the caller.
        SearchForSimulatorRegistryInfo(simPrgrmDataDir, simType, installationType);
        return this;
    }

    public string GetExePath()
    {
        return exePath;
    }

    public void SetExePath(string value)
    {
        exePath = value;
    }

    public string GetPackagePath()
    {
        return packagePath;
    }

    public void SetPackagePath(string value)
    {
        packagePath = value;
    }

    public string GetConfigPath()
    {
        return configPath;
    }

    public void SetConfigPath(string value)
    {
        configPath = value;
    }

    public string GetExecutableName()
    {
        return executableName;
    }

    public void SetExecutableName(string value)
    {
        executableName = value;
    }

    /// <summary>
    /// 搜索模拟器注册表信息
    /// </summary>
    /// <param name="prgmDataD">模拟器配置目录</param>
    /// <param name="simType">模拟器类型</param>
    /// <param name="appInstallType">安装类型</param>
    private void SearchForSimulatorRegistryInfo(string prgmDataD, Simulators.SimulatorKind simType, Product.ProductType appInstallType)
    {
        string simSubKeyPath = string.Empty;
        // FSX maps to one fixed suffix, v4 to v6 to a fixed prefix plus the enum name (v5 gives
        // that prefix followed by "v5"), and both MSFS kinds to their bare enum names; None and
        // unknown values throw before any field changes.
        switch (simType)
        {
            case Simulators.SimulatorKind.FSX:
                simSubKeyPath = ResourceStrings.GetString(-489551592);
                break;

            case Simulators.SimulatorKind.v4:
            case Simulators.SimulatorKind.v5:
            case Simulators.SimulatorKind.v6:
                simSubKeyPath = $"{ResourceStrings.GetString(-489551602)}{simType}";
                break;

            case Simulators.SimulatorKind.MSFS:
            case Simulators.SimulatorKind.MSFS2024:
                simSubKeyPath = simType.ToString();
                break;

            case Simulators.SimulatorKind.None:
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489551372), simType, null);
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489551372), simType, null);
        }

        // The profile-folder location joins the profile folder, prgmDataD and the suffix with two
        // resource-string separators.
        string fSLauncherConfigFolderPath = $"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489487320)}{prgmDataD}{ResourceStrings.GetString(-489468266)}{simSubKeyPath}";

        // Basepack (aircraft) and Addon read the launcher's own saved config under the profile folder. Only
        // Utility reads the installer registry keys. Any other product type returns with the
        // fields unchanged.
        if (appInstallType == Product.ProductType.Basepack || appInstallType == Product.ProductType.Addon)
        {
            ReadConfig(fSLauncherConfigFolderPath, simType);
            return;
        }
        if (appInstallType != Product.ProductType.Utility)
        {
            return;
        }

        // Default values
        string installationRegistryPath = ResourceStrings.GetString(-489551365) + simSubKeyPath;
        string installPath = string.Empty;
        string subFolder = string.Empty;
        string installType = string.Empty;
        string appVersion = string.Empty;

        try
        {
            using (RegistryKey regkeyClassInstaller = RegistryHelper2.OpenKey(installationRegistryPath, false))
            {
                if (regkeyClassInstaller != null)
                {
                    // RegistryKey.GetValue returns null for a missing value name, and ?. turns
                    // that into a null string, so installPath can be null here.
                    installPath = regkeyClassInstaller.GetValue(ResourceStrings.GetString(-489462141))?.ToString();
                    subFolder = regkeyClassInstaller.GetValue(ResourceStrings.GetString(-489435232))?.ToString();
                    // installType is a fixed resource string, different from the one set in the
                    // second branch, rather than a value read from the key.
                    installType = ResourceStrings.GetString(-489551419);
                    appVersion = regkeyClassInstaller.GetValue(ResourceStrings.GetString(-489435546))?.ToString();

                    // Fields are written as soon as the key opens, even when its values are
                    // missing; the check at the end decides whether they are kept.
                    SetConfigPath(installPath);
                    SetPackagePath(subFolder);
                    SetExePath(installType);
                    SetExecutableName(appVersion);
                }
            }

            // The second registry location is tried only when the first key was absent or gave a
            // null or empty install path.
            if (string.IsNullOrEmpty(installPath))
            {
                installationRegistryPath = ResourceStrings.GetString(-489551455) + simSubKeyPath;
                using (RegistryKey registryKey = RegistryHelper2.OpenKey(installationRegistryPath, false))
                {
                    if (registryKey != null)
                    {
                        installPath = registryKey.GetValue(ResourceStrings.GetString(-489462141))?.ToString();
                        subFolder = registryKey.GetValue(ResourceStrings.GetString(-489435232))?.ToString();
                        installType = ResourceStrings.GetString(-489551476);
                        appVersion = registryKey.GetValue(ResourceStrings.GetString(-489435546))?.ToString();

                        SetConfigPath(installPath);
                        SetPackagePath(subFolder);
                        SetExePath(installType);
                        SetExecutableName(appVersion);
                    }
                }
            }
        }
        catch (Exception)
        {
            // Registry errors are logged without details; fields set before the failure stay
            // unless the install-path check below resets them.
            Logger.Log(ResourceStrings.GetString(-489551766));
        }

        // With no install path from either location, all four fields go back to the initial
        // resource string, discarding anything set above.
        if (string.IsNullOrEmpty(installPath))
        {
            SetConfigPath(ResourceStrings.GetString(-489551576));
            SetPackagePath(ResourceStrings.GetString(-489551576));
            SetExePath(ResourceStrings.GetString(-489551576));
            SetExecutableName(ResourceStrings.GetString(-489551576));
        }
    }

    private void ReadConfig(string configFilePath, Simulators.SimulatorKind simType)
    {
        // Only the value name read into the exe path differs per simulator family; the other three
        // values use the same value names as the registry branch.
        switch (simType)
        {
            case Simulators.SimulatorKind.FSX:
                SetExePath(RegistryHelper.ReadRegistryString(configFilePath, ResourceStrings.GetString(-489551827)));
                break;
            case Simulators.SimulatorKind.v4:
            case Simulators.SimulatorKind.v5:
            case Simulators.SimulatorKind.v6:
                SetExePath(RegistryHelper.ReadRegistryString(configFilePath, ResourceStrings.GetString(-489435244)));
                break;
            case Simulators.SimulatorKind.MSFS:
            case Simulators.SimulatorKind.MSFS2024:
                SetExePath(RegistryHelper.ReadRegistryString(configFilePath, ResourceStrings.GetString(-489435250)));
                break;
            case Simulators.SimulatorKind.None:
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489551848), simType, null);
        }
        SetConfigPath(RegistryHelper.ReadRegistryString(configFilePath, ResourceStrings.GetString(-489462141)));
        SetPackagePath(RegistryHelper.ReadRegistryString(configFilePath, ResourceStrings.GetString(-489435232)));
        SetExecutableName(RegistryHelper.ReadRegistryString(configFilePath, ResourceStrings.GetString(-489435546)));
    }

    public void WriteConfig(Simulators.SimulatorKind simType, AddonManager.AircraftType aircraftType, string folder)
    {
        try
        {
            List<string> list = new List<string>();
            string configFolder = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489462467);
            string folderName;
            string fileName;
            // v4 to v6 use one separator between folder and enum name, and the other three kinds
            // use the separator also used in the lookup's profile-folder path; a null folder
            // becomes empty, so only separator and enum name remain.
            switch (simType)
            {
                case Simulators.SimulatorKind.v4:
                case Simulators.SimulatorKind.v5:
                case Simulators.SimulatorKind.v6:
                    folderName = folder ?? string.Empty;
                    fileName = $"{folderName}{ResourceStrings.GetString(-489446707)}{simType}";
                    break;
                case Simulators.SimulatorKind.MSFS:
                case Simulators.SimulatorKind.MSFS2024:
                case Simulators.SimulatorKind.FSX:
                    folderName = folder ?? string.Empty;
                    fileName = $"{folderName}{ResourceStrings.GetString(-489468266)}{simType}";
                    break;
                default:
                    // None and unknown kinds throw here, and the catch turns that into log entries
                    // and a toast instead of passing it on.
                    throw new ArgumentOutOfRangeException();
            }
            // Each line is a resource-string prefix followed by a current value; the exe path line
            // gets one of two prefixes depending on whether simType is an MSFS kind, and the last
            // line records the app channel.
            list.Add(ResourceStrings.GetString(-489435762) + GetConfigPath());
            list.Add(ResourceStrings.GetString(-489436034) + GetExecutableName());
            list.Add(ResourceStrings.GetString(-489436063) + GetPackagePath());
            list.Add(ResourceStrings.GetString(-489436078) + folderName + ResourceStrings.GetString(-489436082));
            list.Add((simType == Simulators.SimulatorKind.MSFS || simType == Simulators.SimulatorKind.MSFS2024) ? (ResourceStrings.GetString(-489436135) + GetExePath()) : (ResourceStrings.GetString(-489436114) + GetExePath()));
            list.Add($"{ResourceStrings.GetString(-489435906)}{AppContext.Current2.GetChannel()}");
            RegistryHelper.WriteRegistryValueList(list, configFolder, true, fileName);
        }
        catch (Exception ex)
        {
            // Failures are reported three ways: the message to the log, the full exception to the
            // log, and a toast showing the message.
            Logger.Log(ResourceStrings.GetString(-489551857) + ex.Message);
            Logger.Log($"{ResourceStrings.GetString(-489551665)}{ex}");
            ToastNotifier.ShowToast(ResourceStrings.GetString(-489551695), ResourceStrings.GetString(-489551857) + ex.Message, false);
        }
    }
}
