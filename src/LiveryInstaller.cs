/*
 * Removes installed liveries and livery packages, and resets their registry state, when a
 * component job changes state. HandleStateChange dispatches on the job's source kind. Single
 * liveries go to UninstallLivery, whole packages go to CleanLiveries, and anything else is
 * ignored. UninstallLivery resolves the product for the aircraft and sim. It then either deletes
 * modular livery folders through RemoveModularLiveries, or reads the livery's folder name from a
 * registry key and deletes that folder along with its config traces. Both branches reset registry
 * values under the profile folder and write to the log, and the non-modular branch can also show
 * toast notifications.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Launcher;

internal sealed partial class LiveryInstaller
{
    /// <summary>
    /// Only the Livery and Package source kinds lead to any work. For a livery, the job's enabled
    /// flag decides whether UninstallLivery shows toasts.
    /// </summary>
    public void HandleStateChange(ComponentInstaller job, Simulators simulator)
    {
        var context = job.GetSourceKind();
        switch (context)
        {
            case InstallerBase.SourceKind.Livery:
                UninstallLivery(job, job.IsEnabled());
                break;
            case InstallerBase.SourceKind.Package:
                CleanLiveries(job);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Removes one livery for the sim returned by job.GetComponent(). Modular products are handled
    /// by RemoveModularLiveries and end early. Otherwise the livery's folder name is read from a
    /// registry key built from product, airline, registration and variant, and that folder is
    /// deleted. Any exception in the main body is logged and, when notify is set, reported by
    /// toast; it is not rethrown.
    /// </summary>
    private static void UninstallLivery(ComponentInstaller job, bool notify)
    {
        // The cast sits outside the try, so a product context of another type throws to the caller
        // instead of being logged here.
        AircraftInstaller2 installer = (AircraftInstaller2)job.GetProductContext();

        try
        {
            string registrySection = ResourceStrings.GetString(-489462467);
            // Repeats the source-kind check so a direct caller with a non-livery job leaves before
            // any file or registry change. This return is inside the try, so it also skips the
            // closing log line at the end of the method.
            switch (job.GetSourceKind())
            {
                case InstallerBase.SourceKind.Livery:
                    break;
                default:
                    return;
            }

            string simSuffix;
            // simSuffix is appended to the product's registry name to form productKey. Its prefix
            // differs between package-based and folder-based sims, and the sim kind follows it.
            if (!job.GetComponent().IsPackageBased())
            {
                simSuffix = $"{ResourceStrings.GetString(-489446707)}{job.GetComponent().GetKind()}";
            }
            else
            {
                simSuffix = $"{ResourceStrings.GetString(-489468266)}{job.GetComponent().GetKind()}";
            }

            // For A320Neo and A320SL on MSFS2024 the product is looked up as A320 for that sim
            // type. Every other case uses the installer's own model.
            bool isMsfs2024Flagship;
            if (installer.GetModel() == AddonManager.AircraftType.A320Neo || installer.GetModel() == AddonManager.AircraftType.A320SL)
            {
                isMsfs2024Flagship =
                    job.GetComponent().GetKind() == Simulators.SimulatorKind.MSFS2024;
            }
            else
            {
                isMsfs2024Flagship = false;
            }

            // Unless the A320 substitution applies, productKey comes from a lookup by aircraft
            // alone, while simProduct below is looked up by aircraft and sim, so the two lookups
            // can return different products.
            Product product = isMsfs2024Flagship
                ? AppContext.Current2.FindProductByAircraftAndSim(AddonManager.AircraftType.A320, job.GetComponent().GetKind())
                : AppContext.Current2.FindProductByAircraft(installer.GetModel());

            // If no product is found, product?.RegistryName is null and string concatenation
            // treats null as empty, so productKey becomes just simSuffix and the lookup carries on
            // with that key.
            string productKey = product?.RegistryName + simSuffix;

            Logger.Log($"{ResourceStrings.GetString(-489426700)}{installer.GetAuthor()}{ResourceStrings.GetString(-489480228)}{installer.GetRegistration()}{ResourceStrings.GetString(-489452553)}{installer.GetModel()}{ResourceStrings.GetString(-489480075)}{job.GetComponent().SimName}");

            Product simProduct;
            if (isMsfs2024Flagship)
            {
                simProduct = AppContext.Current2.FindProductByAircraftAndSim(AddonManager.AircraftType.A320,
                    job.GetComponent().GetKind());
            }
            else
            {
                simProduct = AppContext.Current2.FindProductByAircraftAndSim(installer.GetModel(), job.GetComponent().GetKind());
            }

            // Modular products skip the registry-keyed folder removal entirely. After their
            // folders are removed, the same two registry writes as the non-modular branch are made
            // and the method returns, so this branch shows no toast and writes no closing log
            // line.
            if (simProduct?.IsModular == true)
            {
                try
                {
                    List<string> removedLiveries = RemoveModularLiveries(job.GetComponent(), simProduct, installer);
                    string settingsKey = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489487320);

                    RegistryHelper.WriteRegistryDword($"{settingsKey}{ResourceStrings.GetString(-489480422)}{installer.GetInstallPath()}{ResourceStrings.GetString(-489480422)}{installer.GetSimName()}", ResourceStrings.GetString(-489446767), 0);

                    RegistryHelper.UpdateRegistryValue($"{settingsKey}{ResourceStrings.GetString(-489480422)}{installer.GetInstallPath()}{ResourceStrings.GetString(-489480422)}{installer.GetSimName()}", ResourceStrings.GetString(-489479982), ResourceStrings.GetString(-489462785));

                    if (removedLiveries.Count > 0)
                    {
                        Logger.Log($"{ResourceStrings.GetString(-489426712)}{installer.GetBuildNumber()}{ResourceStrings.GetString(-489480046)}{string.Join(ResourceStrings.GetString(-489485237), removedLiveries)}{ResourceStrings.GetString(-489485256)}");
                    }
                    else
                    {
                        Logger.Log(ResourceStrings.GetString(-489426712) + installer.GetBuildNumber() + ResourceStrings.GetString(-489426761));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log($"{ResourceStrings.GetString(-489426811)}{installer.GetBuildNumber()}{ResourceStrings.GetString(-489478327)}{ex}");
                }
                return;
            }

            string liveryKey;
            // The key path is profile folder, section, productKey, then airline ICAO, registration
            // and variant joined by one separator. The Concorde branch adds the revision as a
            // fourth part.
            if (installer.GetModel() != AddonManager.AircraftType.Concorde)
            {
                liveryKey = $"{AddonManager.GetProfileFolder()}{registrySection}{ResourceStrings.GetString(-489480422)}{productKey}{ResourceStrings.GetString(-489480422)}{installer.AirlineIcao}{ResourceStrings.GetString(-489473335)}{installer.GetRegistration()}{ResourceStrings.GetString(-489473335)}{installer.GetVariant()}";
            }
            else
            {
                liveryKey = $"{AddonManager.GetProfileFolder()}{registrySection}{ResourceStrings.GetString(-489480422)}{productKey}{ResourceStrings.GetString(-489480422)}{installer.AirlineIcao}{ResourceStrings.GetString(-489473335)}{installer.GetRegistration()}{ResourceStrings.GetString(-489473335)}{installer.GetVariant()}{ResourceStrings.GetString(-489473335)}{installer.GetRevision()}";
            }

            // FlightSimulator2020 always uses the rank-bearing key, whatever was chosen above.
            if (installer.GetPlatform() == PackageBase.SimPlatform.MSFS)
            {
                liveryKey = $"{AddonManager.GetProfileFolder()}{registrySection}{ResourceStrings.GetString(-489480422)}{productKey}{ResourceStrings.GetString(-489480422)}{installer.AirlineIcao}{ResourceStrings.GetString(-489473335)}{installer.GetRegistration()}{ResourceStrings.GetString(-489473335)}{installer.GetVariant()}{ResourceStrings.GetString(-489473335)}{installer.GetRevision()}";
            }

            // installPath is the livery's own folder name as stored in the registry. It can be
            // null or empty when the key or value is absent, and the folder deletions further down
            // check for that.
            string installPath = RegistryHelper.ReadRegistryString(liveryKey, ResourceStrings.GetString(-489446025));
            string packageFolder = string.Empty;
            string liveryName = GetLiveryName(installer, job.GetComponent());
            string configFolder;
            string liveryFolder;
            // Folder-based sims keep the livery under the selected sim's install folder, with a
            // separate layout for Concorde. Package-based sims keep it under the community folder,
            // with the latest version in the path, and also get a packageFolder named from the
            // product's LiveryName.
            if (!job.GetComponent().IsPackageBased())
            {
                if (installer.GetModel() != AddonManager.AircraftType.Concorde)
                {
                    configFolder = FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetInstallFolder()}{ResourceStrings.GetString(-489424853)}{installer.GetModel()}{ResourceStrings.GetString(-489480228)}{installer.GetVariant()}{ResourceStrings.GetString(-489423786)}");
                    liveryFolder = $"{AppContext.Current2.GetSelectedSim().GetInstallFolder()}{ResourceStrings.GetString(-489424853)}{installer.GetModel()}{ResourceStrings.GetString(-489480228)}{installer.GetVariant()}{ResourceStrings.GetString(-489424665)}{installPath}";
                }
                else
                {
                    configFolder = FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetInstallFolder()}{ResourceStrings.GetString(-489426069)}");
                    liveryFolder = $"{AppContext.Current2.GetSelectedSim().GetInstallFolder()}{ResourceStrings.GetString(-489424681)}{installPath}";
                }
            }
            else
            {
                configFolder = FileUtilities.NormalizePath($"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489424853)}{installer.GetModel()}{ResourceStrings.GetString(-489480228)}{installer.GetVariant()}{ResourceStrings.GetString(-489423786)}");
                liveryFolder = $"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489424853)}{installer.GetModel()}{ResourceStrings.GetString(-489480228)}{installer.GetVariant()}{ResourceStrings.GetString(-489480228)}{installer.GetLatestVersion()}{ResourceStrings.GetString(-489424665)}{installPath}";
                packageFolder = $"{AppContext.Current2.GetSelectedSim().GetCommunityFolder()}{ResourceStrings.GetString(-489424853)}{liveryName}{ResourceStrings.GetString(-489480228)}{installer.GetVariant()}{ResourceStrings.GetString(-489480228)}{installer.GetLatestVersion()}";
            }

            liveryFolder = FileUtilities.NormalizePath(liveryFolder);
            // Config cleanup runs only when a specific file exists inside the livery folder. The
            // registration's entries in a shared config file are blanked and the per-registration
            // file is deleted. This happens before any folder is deleted.
            if (File.Exists(liveryFolder + ResourceStrings.GetString(-489426135)))
            {
                if (File.Exists(configFolder + ResourceStrings.GetString(-489426169)))
                {
                    FileUtilities.ReplaceFileLineContaining(configFolder, installer.GetRegistration(), string.Empty, ResourceStrings.GetString(-489426169));
                }
                if (File.Exists(configFolder + installer.GetRegistration() + ResourceStrings.GetString(-489423793)))
                {
                    File.Delete(configFolder + installer.GetRegistration() + ResourceStrings.GetString(-489423793));
                }
            }

            // Same registry reset as the modular branch: a DWORD is set to 0 and a second value is
            // updated, under a key built from the installer's install path and sim name.
            string updateKey = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489487320);
            RegistryHelper.WriteRegistryDword($"{updateKey}{ResourceStrings.GetString(-489480422)}{installer.GetInstallPath()}{ResourceStrings.GetString(-489480422)}{installer.GetSimName()}", ResourceStrings.GetString(-489446767), 0);
            RegistryHelper.UpdateRegistryValue($"{updateKey}{ResourceStrings.GetString(-489480422)}{installer.GetInstallPath()}{ResourceStrings.GetString(-489480422)}{installer.GetSimName()}", ResourceStrings.GetString(-489479982), ResourceStrings.GetString(-489462785));

            if (!job.GetComponent().IsPackageBased())
            {
                // The installPath check matters here. With an empty name, liveryFolder would point
                // at the parent folder rather than at this livery, and the recursive delete would
                // remove that parent.
                if (!string.IsNullOrWhiteSpace(installPath) && Directory.Exists(liveryFolder))
                {
                    Directory.Delete(liveryFolder, recursive: true);
                }

                // A second copy of the path, with one segment swapped, is also removed. Its
                // failure is logged and swallowed, unlike the main delete, whose failure goes to
                // the outer catch.
                string legacyFolder = liveryFolder.Replace(ResourceStrings.GetString(-489478954), ResourceStrings.GetString(-489425933));
                if (!string.IsNullOrWhiteSpace(installPath) && Directory.Exists(legacyFolder))
                {
                    try
                    {
                        Directory.Delete(legacyFolder, recursive: true);
                    }
                    catch (Exception)
                    {
                        Logger.Log(ResourceStrings.GetString(-489425948) + legacyFolder);
                    }
                }
            }
            else
            {
                // For package-based sims only packageFolder is removed; this delete does not
                // depend on installPath.
                if (Directory.Exists(packageFolder))
                {
                    Directory.Delete(packageFolder, recursive: true);
                }
            }

            // The success toast is shown only when notify is set, which HandleStateChange takes
            // from job.IsEnabled().
            if (notify)
            {
                string title = ResourceStrings.GetString(-489446066) + installer.GetBuildNumber() + ResourceStrings.GetString(-489425972);

                ToastNotifier.ShowToast(title, $"{ResourceStrings.GetString(-489446066)}{installer.GetBuildNumber()}{ResourceStrings.GetString(-489424486)}{installer.GetModel()}{ResourceStrings.GetString(-489480075)}{job.GetComponent().SimName}{ResourceStrings.GetString(-489425988)}", false);
            }
        }
        catch (Exception ex)
        {
            // On failure, the toast uses a different title and text. The exception is then logged
            // twice: first the message only, then the full exception with the Steam-install flag
            // passed through.
            if (notify)
            {
                string title = ResourceStrings.GetString(-489426006) + installer.GetBuildNumber();

                ToastNotifier.ShowToast(title, $"{ResourceStrings.GetString(-489426046)}{installer.GetBuildNumber()}{ResourceStrings.GetString(-489424486)}{installer.GetModel()}{ResourceStrings.GetString(-489480075)}{job.GetComponent().SimName}{ResourceStrings.GetString(-489426311)}", false);
            }

            var message = ResourceStrings.GetString(-489426340) + ex.Message;

            Logger.Log(message);
            Logger.Log($"{ResourceStrings.GetString(-489426340)}{ex}", AppContext.Current2.IsSteamInstall(), false);
        }

        // Runs after success or after a caught failure, using the same text as the success toast
        // body. The early returns inside the try skip it.
        Logger.Log($"{ResourceStrings.GetString(-489446066)}{installer.GetBuildNumber()}{ResourceStrings.GetString(-489424486)}{installer.GetModel()}{ResourceStrings.GetString(-489480075)}{job.GetComponent().SimName}{ResourceStrings.GetString(-489425988)}");
    }

    /// <summary>
    /// Deletes the folders that LiveryInstaller2.InstallModular made for this livery, under every
    /// variant of the product's data path, and returns their names.
    /// </summary>
    private static List<string> RemoveModularLiveries(Simulators simulator, Product product, AircraftInstaller2 installer)
    {
        // An empty list is returned when the variants folder is missing, so the caller logs that
        // nothing was removed.
        List<string> removed = new List<string>();
        string variantsRoot = FileUtilities.NormalizePath(Path.Combine(PackagePaths.GetPackageDataPath(simulator, product), ResourceStrings.GetString(-489478590), ResourceStrings.GetString(-489478605)));
        if (!Directory.Exists(variantsRoot))
        {
            return removed;
        }
        // InstallModular names each folder ending with the airline code and the registration.
        string suffix = $"{ResourceStrings.GetString(-489480228)}{installer.AirlineIcao}{ResourceStrings.GetString(-489480228)}{installer.GetRegistration()}";
        // Each variant folder is checked for its own liveries subfolder, and variants without one
        // are skipped.
        foreach (string variantFolder in Directory.GetDirectories(variantsRoot))
        {
            string liveriesFolder = FileUtilities.NormalizePath(Path.Combine(variantFolder, ResourceStrings.GetString(-489478162), ResourceStrings.GetString(-489478147)));
            if (!Directory.Exists(liveriesFolder))
            {
                continue;
            }
            foreach (string liveryFolder in Directory.GetDirectories(liveriesFolder))
            {
                string name = Path.GetFileName(liveryFolder);
                // Matching is by the end of the folder name and ignores case. Any folder ending in
                // separator, ICAO, separator and registration is deleted, whatever comes before.
                // Delete errors are not caught here and reach the caller's catch.
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    Directory.Delete(liveryFolder, recursive: true);
                    removed.Add(name);
                }
            }
        }
        return removed;
    }

    /// <summary>
    /// LiveryName is read directly from the lookup result, so a missing product raises an exception
    /// in the caller. In UninstallLivery that exception lands in its catch.
    /// </summary>
    private static string GetLiveryName(AircraftInstaller2 installer, Simulators simulator)
    {
        AddonManager manager = AppContext.Current2;
        AddonManager.AircraftType model = installer.GetModel();
        string liveryName = manager.FindProductByAircraftAndSim(model, simulator.GetKind()).LiveryName;
        return liveryName;
    }

    /// <summary>
    /// Removes an airline's folders for a package job and clears the package's registry flags for
    /// the component's sim. On package-based sims, one community folder named after the airline
    /// code is removed. On folder-based sims, the airline folder under each of five install
    /// subfolders is removed.
    /// </summary>
    public static void CleanLiveries(ComponentInstaller job)
    {
        var pack = (AircraftPackage)job.GetProductContext();
        string profileKey = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489487320);
        AircraftPackage.AircraftModel aircraftType = pack.GetModel();
        // productKey defaults to the model name. The package-based branch replaces it with the
        // model plus a suffix that depends on whether the sim is MSFS2024.
        string productKey = aircraftType.ToString();
        // subkeyName ties the registry entry to both the airline code and the sim kind.
        string subkeyName = $"{pack.AirlineIcao}{ResourceStrings.GetString(-489473335)}{job.GetComponent().GetKind()}";

        List<string> subfolders = new List<string>
            {
                ResourceStrings.GetString(-489426205),
                ResourceStrings.GetString(-489426255),
                ResourceStrings.GetString(-489426289),
                ResourceStrings.GetString(-489425571),
                ResourceStrings.GetString(-489425642)
            };

        if (job.GetComponent().IsPackageBased())
        {
            var prodPath = $"{job.GetComponent().GetCommunityFolder()}{ResourceStrings.GetString(-489480422)}{pack.AirlineIcao}";
            if (Directory.Exists(prodPath))
            {
                Directory.Delete(prodPath, recursive: true);
            }

            if (job.GetComponent().GetKind() != Simulators.SimulatorKind.MSFS2024)
            {
                productKey = $"{pack.GetModel()}{ResourceStrings.GetString(-489429667)}";
            }
            else
            {
                productKey = $"{pack.GetModel()}{ResourceStrings.GetString(-489429695)}";
            }

            // CombinePath may return null. The first write substitutes an empty string inline, and
            // the null check then does the same for the second write, so both writes target the
            // same key.
            string? msfsPackKey = FileUtilities.CombinePath(profileKey, productKey, subkeyName);

            // Two DWORD flags, each named with the sim kind appended, are set to 0. A third value,
            // also named with the sim kind, is then set through SetRegistryValueAtPath, which
            // takes the key parts separately.
            RegistryHelper.WriteRegistryDword(msfsPackKey ?? string.Empty, $"{ResourceStrings.GetString(-489429728)}{job.GetComponent().GetKind()}", 0);

            if (msfsPackKey == null)
            {
                msfsPackKey = string.Empty;
            }

            RegistryHelper.WriteRegistryDword(msfsPackKey, $"{ResourceStrings.GetString(-489423067)}{job.GetComponent().GetKind()}", 0);
            RegistryHelper.SetRegistryValueAtPath(profileKey, productKey, subkeyName, $"{ResourceStrings.GetString(-489429711)}{job.GetComponent().GetKind()}", ResourceStrings.GetString(-489462785));

            // Returning here keeps the five-subfolder loop, which is meant for folder-based
            // installs, from running.
            return;
        }

        // A missing airline folder in any subfolder is skipped, so partially installed packages
        // still clean up.
        foreach (string subfolder in subfolders)
        {
            var airlineFolder = FileUtilities.NormalizePath($"{job.GetComponent().GetInstallFolder()}{subfolder}{pack.AirlineIcao}");

            if (Directory.Exists(airlineFolder))
            {
                Directory.Delete(airlineFolder, recursive: true);
            }
        }

        string? packKey = FileUtilities.CombinePath(profileKey, productKey, subkeyName);

        RegistryHelper.WriteRegistryDword(packKey ?? string.Empty, $"{ResourceStrings.GetString(-489429728)}{job.GetComponent().GetKind()}", 0);

        if (packKey == null)
        {
            packKey = string.Empty;
        }

        RegistryHelper.WriteRegistryDword(packKey, $"{ResourceStrings.GetString(-489423067)}{job.GetComponent().GetKind()}", 0);
        // Unlike the package-based branch, this value's name carries no sim kind; it is the same
        // name UninstallLivery updates under its own key.
        RegistryHelper.SetRegistryValueAtPath(profileKey, productKey, subkeyName, ResourceStrings.GetString(-489479982), ResourceStrings.GetString(-489462785));
    }
}
