using System;
using System.IO;
using System.Collections.Generic;
using AddonManager;

internal sealed partial class LiveryInstaller
{
    public void HandleInstallRequest(SyncJob job, Simulator simulator)
    {
        var context = job.GetStepContext();
        switch (context)
        {
            case InstallStepBase.StepContext.Uninstall:
                UninstallLivery(job, job.GetEnabled());
                break;
            case InstallStepBase.StepContext.Update:
                CleanLiveries(job);
                break;
            default:
                return;
        }
    }

    private static void UninstallLivery(SyncJob job, bool notify)
    {
        AddonInstaller installer = (AddonInstaller)job.Context();

        try
        {
            string registrySection = StringTable.GetString(-489462467);
            switch (job.GetStepContext())
            {
                case InstallStepBase.StepContext.Uninstall:
                    break;
                default:
                    return;
            }

            string suffix;
            bool flag = !job.GetState().IsMsfs();
            if (flag)
            {
                suffix = $"{StringTable.GetString(-489446707)}{job.GetState().GetSimType()}";
            }
            else
            {
                suffix = $"{StringTable.GetString(-489468266)}{job.GetState().GetSimType()}";
            }

            string simSuffix = suffix;
            // For A320Neo2 and A320SL2 on MSFS2024 the product is looked up as A3202 for that sim
            // type. Every other case uses the installer's own model.
            bool flag2 = installer.GetModel() == ProductManager.AircraftType.A320Neo2 || installer.GetModel() == ProductManager.AircraftType.A320SL2;
            bool flag3 = flag2;
            bool flag4 = flag3;
            bool isMsfs2024Flagship;
            if (flag4)
            {
                isMsfs2024Flagship =
                    job.GetState().GetSimType() == Simulator.SimType.MSFS2024;
            }
            else
            {
                isMsfs2024Flagship = false;
            }

            // This lookup has no sim type, unlike the one below. If it finds nothing, productKey
            // is just simSuffix, because a null string concatenates as empty.
            AddonPackage gzVar = isMsfs2024Flagship
                ? AppContext.AppContext.FindProduct(ProductManager.AircraftType.A3202, job.GetState().GetSimType())
                : AppContext.AppContext.FindProduct(installer.GetModel());

            AddonPackage gzVar2 = gzVar;
            string text = gzVar2?.RegistryName + simSuffix;
            string productKey = text;

            FileLogger.Log($"{StringTable.GetString(-489426700)}{installer.GetVariant()}{StringTable.GetString(-489480228)}{installer.GetLiveryCode()}{StringTable.GetString(-489452553)}{installer.GetModel()}{StringTable.GetString(-489480075)}{job.GetState().SimName}");

            AddonPackage modularLocation;
            if (isMsfs2024Flagship)
            {
                modularLocation = AppContext.AppContext.FindProduct(ProductManager.AircraftType.A3202,
                    job.GetState().GetSimType());
            }
            else
            {
                modularLocation = AppContext.AppContext.FindProduct(installer.GetModel(), job.GetState().GetSimType());
            }

            // Modular products leave the method here. Errors in this branch are only logged, with
            // no toast, and the closing log line at the end of the method is skipped.
            if (modularLocation?.IsModular == true)
            {
                try
                {
                    List<string> list = RemoveModularLiveries(job.GetState(), modularLocation, installer);
                    // This clears the same stored install state as the non-modular path further
                    // down, so both paths leave the file/checksum entry reset.
                    string settingsKey = ProductManager.GetProfileFolder() + StringTable.GetString(-489487320);

                    RegistryHelper.SetRegistryDword($"{settingsKey}{StringTable.GetString(-489480422)}{installer.GetFileName()}{StringTable.GetString(-489480422)}{installer.GetChecksum()}", StringTable.GetString(-489446767), 0);

                    RegistryHelper.SetAndReadRegistryValue($"{settingsKey}{StringTable.GetString(-489480422)}{installer.GetFileName()}{StringTable.GetString(-489480422)}{installer.GetChecksum()}", StringTable.GetString(-489479982), StringTable.GetString(-489462785));

                    bool flag8 = list.Count > 0;
                    bool flag9 = flag8;
                    bool flag10 = flag9;
                    if (flag10)
                    {
                        FileLogger.Log($"{StringTable.GetString(-489426712)}{installer.GetChannel()}{StringTable.GetString(-489480046)}{string.Join(StringTable.GetString(-489485237), (IEnumerable<string>)list)}{StringTable.GetString(-489485256)}");
                    }
                    else
                    {
                        FileLogger.Log(StringTable.GetString(-489426712) + installer.GetChannel() + StringTable.GetString(-489426761));
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Log($"{StringTable.GetString(-489426811)}{installer.GetChannel()}{StringTable.GetString(-489478327)}{ex}");
                }
                return;
            }

            // Concorde keys add the rank as a last segment; other models stop at the package.
            bool flag11 = installer.GetModel() != ProductManager.AircraftType.Concorde;
            bool flag12 = flag11;
            bool flag13 = flag12;
            string regPath;
            if (flag13)
            {
                regPath = $"{ProductManager.GetProfileFolder()}{registrySection}{StringTable.GetString(-489480422)}{productKey}{StringTable.GetString(-489480422)}{installer.AirlineIcao}{StringTable.GetString(-489473335)}{installer.GetLiveryCode()}{StringTable.GetString(-489473335)}{installer.GetPackage()}";
            }
            else
            {
                regPath = $"{ProductManager.GetProfileFolder()}{registrySection}{StringTable.GetString(-489480422)}{productKey}{StringTable.GetString(-489480422)}{installer.AirlineIcao}{StringTable.GetString(-489473335)}{installer.GetLiveryCode()}{StringTable.GetString(-489473335)}{installer.GetPackage()}{StringTable.GetString(-489473335)}{installer.GetRank()}";
            }

            string liveryKey = regPath;
            // FlightSimulator2020 always uses the rank-bearing key, whatever regPath chose above.
            bool flag14 = installer.GetPlatform() == UpdateInfo.TargetPlatform.FlightSimulator2020;
            bool flag15 = flag14;
            bool flag16 = flag15;
            if (flag16)
            {
                liveryKey = $"{ProductManager.GetProfileFolder()}{registrySection}{StringTable.GetString(-489480422)}{productKey}{StringTable.GetString(-489480422)}{installer.AirlineIcao}{StringTable.GetString(-489473335)}{installer.GetLiveryCode()}{StringTable.GetString(-489473335)}{installer.GetPackage()}{StringTable.GetString(-489473335)}{installer.GetRank()}";
            }

            string installPath = RegistryHelper.GetRegistryString(liveryKey, StringTable.GetString(-489446025));
            // This is only filled for MSFS, and it is only read in the MSFS delete branch.
            string packageFolder = string.Empty;
            // This runs for every sim type. If FindProduct returns null it throws
            // NullReferenceException, which the outer catch reports as a failed uninstall.
            string liveryName = GetLiveryName(installer, job.GetState());
            string configFolder;
            string liveryFolder;
            bool flag17 = job.GetState().IsMsfs();
            bool flag18 = !flag17;
            bool flag19 = flag18;
            if (flag19)
            {
                bool flag20 = installer.GetModel() != ProductManager.AircraftType.Concorde;
                bool flag21 = flag20;
                bool flag22 = flag21;
                if (flag22)
                {
                    configFolder = FileUtilities.NormalizePath($"{AppContext.AppContext.GetActiveSimulator().GetInstallFolder()}{StringTable.GetString(-489424853)}{installer.GetModel()}{StringTable.GetString(-489480228)}{installer.GetPackage()}{StringTable.GetString(-489423786)}");
                    liveryFolder = $"{AppContext.AppContext.GetActiveSimulator().GetInstallFolder()}{StringTable.GetString(-489424853)}{installer.GetModel()}{StringTable.GetString(-489480228)}{installer.GetPackage()}{StringTable.GetString(-489424665)}{installPath}";
                }
                else
                {
                    configFolder = FileUtilities.NormalizePath($"{AppContext.AppContext.GetActiveSimulator().GetInstallFolder()}{StringTable.GetString(-489426069)}");
                    liveryFolder = $"{AppContext.AppContext.GetActiveSimulator().GetInstallFolder()}{StringTable.GetString(-489424681)}{installPath}";
                }
            }
            else
            {
                configFolder = FileUtilities.NormalizePath($"{AppContext.AppContext.GetActiveSimulator().GetPackagesFolder()}{StringTable.GetString(-489424853)}{installer.GetModel()}{StringTable.GetString(-489480228)}{installer.GetPackage()}{StringTable.GetString(-489423786)}");
                liveryFolder = $"{AppContext.AppContext.GetActiveSimulator().GetPackagesFolder()}{StringTable.GetString(-489424853)}{installer.GetModel()}{StringTable.GetString(-489480228)}{installer.GetPackage()}{StringTable.GetString(-489480228)}{installer.GetSourceName()}{StringTable.GetString(-489424665)}{installPath}";
                packageFolder = $"{AppContext.AppContext.GetActiveSimulator().GetPackagesFolder()}{StringTable.GetString(-489424853)}{liveryName}{StringTable.GetString(-489480228)}{installer.GetPackage()}{StringTable.GetString(-489480228)}{installer.GetSourceName()}";
            }

            // Normalize before the existence checks so that they and the later Directory.Delete
            // see the same path.
            liveryFolder = FileUtilities.NormalizePath(liveryFolder);
            // The aircraft config is only edited when this file is present in the livery folder.
            // Without it, the list entry and per-livery file stay in place.
            bool flag23 = File.Exists(liveryFolder + StringTable.GetString(-489426135));
            bool flag24 = flag23;
            bool flag25 = flag24;
            if (flag25)
            {
                bool flag26 = File.Exists(configFolder + StringTable.GetString(-489426169));
                bool flag27 = flag26;
                bool flag28 = flag27;
                if (flag28)
                {
                    // Every line holding the livery code is replaced with an empty string, so any
                    // other line that contains that code is cleared too.
                    FileUtilities.ReplaceLineContaining(configFolder, installer.GetLiveryCode(), string.Empty, StringTable.GetString(-489426169));
                }
                bool flag29 = File.Exists(configFolder + installer.GetLiveryCode() + StringTable.GetString(-489423793));
                bool flag30 = flag29;
                bool flag31 = flag30;
                if (flag31)
                {
                    File.Delete(configFolder + installer.GetLiveryCode() + StringTable.GetString(-489423793));
                }
            }

            // The stored state is reset before any folder is deleted. If a delete below throws,
            // the entry is already marked uninstalled even though files may remain.
            string updateKey = ProductManager.GetProfileFolder() + StringTable.GetString(-489487320);
            RegistryHelper.SetRegistryDword($"{updateKey}{StringTable.GetString(-489480422)}{installer.GetFileName()}{StringTable.GetString(-489480422)}{installer.GetChecksum()}", StringTable.GetString(-489446767), 0);
            RegistryHelper.SetAndReadRegistryValue($"{updateKey}{StringTable.GetString(-489480422)}{installer.GetFileName()}{StringTable.GetString(-489480422)}{installer.GetChecksum()}", StringTable.GetString(-489479982), StringTable.GetString(-489462785));

            bool flag32 = job.GetState().IsMsfs();
            bool flag33 = !flag32;
            bool flag34 = flag33;
            if (flag34)
            {
                bool flag35 = Directory.Exists(liveryFolder);
                bool flag36 = flag35;
                bool flag37 = flag36;
                if (flag37)
                {
                    // A failure here goes to the outer catch and the failure toast. A failure on
                    // the derived folder below is only logged.
                    Directory.Delete(liveryFolder, recursive: true);
                }

                // The second folder is made by text substitution on liveryFolder. It is only
                // touched if it exists.
                string legacyFolder = liveryFolder.Replace(StringTable.GetString(-489478954), StringTable.GetString(-489425933));
                bool flag38 = Directory.Exists(legacyFolder);
                bool flag39 = flag38;
                bool flag40 = flag39;
                if (flag40)
                {
                    try
                    {
                        Directory.Delete(legacyFolder, recursive: true);
                    }
                    catch (Exception)
                    {
                        FileLogger.Log(StringTable.GetString(-489425948) + legacyFolder);
                    }
                }
            }
            else
            {
                bool flag41 = Directory.Exists(packageFolder);
                bool flag42 = flag41;
                bool flag43 = flag42;
                if (flag43)
                {
                    Directory.Delete(packageFolder, recursive: true);
                }
            }

            // The success toast appears only when the job asked for notification; logging is
            // unconditional.
            bool flag44 = notify;
            bool flag45 = flag44;
            bool flag46 = flag45;
            if (flag46)
            {
                string arg = StringTable.GetString(-489446066) + installer.GetChannel() + StringTable.GetString(-489425972);

                ToastNotifier.ShowToast(arg, $"{StringTable.GetString(-489446066)}{installer.GetChannel()}{StringTable.GetString(-489424486)}{installer.GetModel()}{StringTable.GetString(-489480075)}{job.GetState().SimName}{StringTable.GetString(-489425988)}", false);
            }
        }
        catch (Exception ex)
        {
            bool flag47 = notify;
            bool flag48 = flag47;
            bool flag49 = flag48;
            if (flag49)
            {
                string arg2 = StringTable.GetString(-489426006) + installer.GetChannel();

                ToastNotifier.ShowToast(arg2, $"{StringTable.GetString(-489426046)}{installer.GetChannel()}{StringTable.GetString(-489424486)}{installer.GetModel()}{StringTable.GetString(-489480075)}{job.GetState().SimName}{StringTable.GetString(-489426311)}", false);
            }

            var message = StringTable.GetString(-489426340) + ex.Message;

            FileLogger.Log(message);
            FileLogger.LogMessage($"{StringTable.GetString(-489426340)}{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }

        // This runs after both success and a caught failure, but not after the early returns
        // above.
        FileLogger.Log($"{StringTable.GetString(-489446066)}{installer.GetChannel()}{StringTable.GetString(-489424486)}{installer.GetModel()}{StringTable.GetString(-489480075)}{job.GetState().SimName}{StringTable.GetString(-489425988)}");
    }

    private static string GetLiveryName(AddonInstaller installer, Simulator simulator)
    {
        ProductManager manager = AppContext.AppContext;
        ProductManager.AircraftType model = installer.GetModel();
        string liveryName = manager.FindProduct(model, simulator.GetSimType()).LiveryName;
        return liveryName;
    }

    /// <summary>
    /// This clears a whole airline pack for the job's sim. It deletes its folders and resets its
    /// stored entries under profileKey.
    /// </summary>
    public static void CleanLiveries(SyncJob job)
    {
        var pack = (AirlinePackInstaller)job.Context();
        string profileKey = ProductManager.GetProfileFolder() + StringTable.GetString(-489487320);
        AirlinePackInstaller.AircraftType aircraftType = pack.GetAircraftType();
        string productKey = aircraftType.ToString();
        // Subkey name: the ICAO, a separator, then the sim type name. For example, ICAO ABC on
        // MSFS2024 gives ABC, separator, MSFS2024.
        string text = $"{pack.AirlineIcao}{StringTable.GetString(-489473335)}{job.GetState().GetSimType()}";

        List<string> list = new List<string>
            {
                StringTable.GetString(-489426205),
                StringTable.GetString(-489426255),
                StringTable.GetString(-489426289),
                StringTable.GetString(-489425571),
                StringTable.GetString(-489425642)
            };

        // MSFS keeps the pack in one community folder named by ICAO. Other sims spread it across
        // the subfolders listed above.
        bool flag = job.GetState().IsMsfs();
        if (flag)
        {
            var prodPath = $"{job.GetState().GetCommunityFolder()}{StringTable.GetString(-489480422)}{pack.AirlineIcao}";
            if (Directory.Exists(prodPath))
            {
                Directory.Delete(prodPath, recursive: true);
            }

            string text3;
            // MSFS2024 and other MSFS sims store the pack under different product keys, so
            // productKey is replaced here.
            if (job.GetState().GetSimType() != Simulator.SimType.MSFS2024)
            {
                text3 = $"{pack.GetAircraftType()}{StringTable.GetString(-489429667)}";
            }
            else
            {
                text3 = $"{pack.GetAircraftType()}{StringTable.GetString(-489429695)}";
            }

            productKey = text3;

            string? folder = FileUtilities.CombinePath(profileKey, productKey, text);

            string? text4 = folder;
            // A null combined path is passed on as an empty key string.
            if (text4 == null)
            {
                text4 = string.Empty;
            }

            RegistryHelper.SetRegistryDword(text4, $"{StringTable.GetString(-489429728)}{job.GetState().GetSimType()}", 0);

            if (folder == null)
            {
                folder = string.Empty;
            }

            RegistryHelper.SetRegistryDword(folder, $"{StringTable.GetString(-489423067)}{job.GetState().GetSimType()}", 0);
            // On MSFS the value name carries the sim type. The non-MSFS path below writes a fixed
            // name instead.
            RegistryHelper.WriteRegistryValueWithData(profileKey, productKey, text, $"{StringTable.GetString(-489429711)}{job.GetState().GetSimType()}", StringTable.GetString(-489462785));

            return;
        }

        // Each listed subfolder gets the ICAO appended with no separator added here, so the list
        // entries must end in a path separator.
        foreach (string text5 in (IEnumerable<string>)list)
        {
            var text2 = FileUtilities.NormalizePath($"{job.GetState().GetInstallFolder()}{text5}{pack.AirlineIcao}");

            if (Directory.Exists(text2))
            {
                Directory.Delete(text2, recursive: true);
            }
        }

        // On non-MSFS sims productKey is still the plain aircraft type name.
        string? folder2 = FileUtilities.CombinePath(profileKey, productKey, text);

        string? text7 = folder2;
        if (text7 == null)
        {
            text7 = string.Empty;
        }

        RegistryHelper.SetRegistryDword(text7, $"{StringTable.GetString(-489429728)}{job.GetState().GetSimType()}", 0);

        if (folder2 == null)
        {
            folder2 = string.Empty;
        }

        RegistryHelper.SetRegistryDword(folder2, $"{StringTable.GetString(-489423067)}{job.GetState().GetSimType()}", 0);
        RegistryHelper.WriteRegistryValueWithData(profileKey, productKey, text, StringTable.GetString(-489479982), StringTable.GetString(-489462785));
    }
}
