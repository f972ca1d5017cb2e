using System;
using System.Threading.Tasks;
using Launcher;
using Microsoft.Win32;

/// <summary>
/// Identifies this machine and reports install results for a product to the licence server.
/// </summary>
public static class TelemetryReporter
{
    /// <summary>
    /// The machine's MachineGuid from the registry, or null when it cannot be read.
    /// </summary>
    public static string GetMachineGuid()
    {
        try
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
            {
                return key?.GetValue("MachineGuid") as string;
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return null;
        }
    }

    /// <summary>
    /// Sends the product's name, the version, this machine's id and the optional details and
    /// status through the signed request of LicenseClient, in the background. A failure is
    /// logged only.
    /// </summary>
    public static void SendReport(Product product, string version, string details, string status)
    {
        string machineId = AppContext.Current2?.GetInstalledPath() ?? GetMachineGuid();
        string arguments = ResourceStrings.GetString(-489467817) + product?.Name + ResourceStrings.GetString(-489479361) + version + ResourceStrings.GetString(-489479361) + machineId + ResourceStrings.GetString(-489479361) + details + ResourceStrings.GetString(-489479361) + status;
        Task.Run(() =>
        {
            try
            {
                LicenseClient.SendSignedRequest(arguments);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            }
        });
    }
}
