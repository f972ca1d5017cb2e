/*
 * Declares an instance field for error text marshalled as a BSTR, and two native entry points in
 * SafeguardCodeChecker.dll that read and write a registry value, each returning a 32-bit status
 * code.
 */
using System.Management;
using System.Runtime.InteropServices;

public sealed class ActivationValidator
{
    [MarshalAs(UnmanagedType.BStr)] public string error;

    /// <summary>
    /// The value that is read comes back through RV as a BSTR, and Scopes is passed straight
    /// through as a SimInstallLocator.
    /// </summary>
    [DllImport("SafeguardCodeChecker.dll")]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern int GetRegistryValueHardLockException(
        [MarshalAs(UnmanagedType.LPWStr)] string RootKeyDss,
        SimInstallLocator Scopes,
        [MarshalAs(UnmanagedType.LPWStr)] string SubKey,
        [MarshalAs(UnmanagedType.LPWStr)] string Value,
        [MarshalAs(UnmanagedType.BStr)] out string RV);

    [DllImport("SafeguardCodeChecker.dll")]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern int SetRegistryValueHardLockException(
        [MarshalAs(UnmanagedType.LPWStr)] string RootKeyDss,
        [MarshalAs(UnmanagedType.LPWStr)] string SubKey,
        [MarshalAs(UnmanagedType.LPWStr)] string Value,
        [MarshalAs(UnmanagedType.BStr)] out string error);
}
