using System;
using System.Security.Cryptography;
using System.Text;

internal static class SecretProtector
{
    /// <summary>
    /// Null or empty input comes back unchanged. Otherwise the result is "DPAPI:" plus Base64 of
    /// the current-user blob, or null if protection throws, so the secret is never stored
    /// readable.
    /// </summary>
    public static string ProtectString(string value)
    {
        byte[] protectedBytes;
        string result;
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        try
        {
            byte[] plaintext = Encoding.UTF8.GetBytes(value);
            protectedBytes = ProtectedData.Protect(plaintext, null, DataProtectionScope.CurrentUser);
            result = "DPAPI:" + Convert.ToBase64String(protectedBytes);
        }
        catch
        {
            result = null;
        }
        return result;
    }

    public static string UnprotectString(string value)
    {
        byte[] unprotectedBytes;
        string result;
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        try
        {
            // The prefix picks the path; text without it is read as bare Base64, as values were
            // stored before.
            if (value.StartsWith("DPAPI:", StringComparison.Ordinal))
            {
                // Skips the six characters of "DPAPI:".
                byte[] protectedData = Convert.FromBase64String(value.Substring(6));
                unprotectedBytes = ProtectedData.Unprotect(protectedData, null, DataProtectionScope.CurrentUser);
                result = Encoding.UTF8.GetString(unprotectedBytes);
            }
            else
            {
                byte[] plaintext = Convert.FromBase64String(value);
                result = Encoding.UTF8.GetString(plaintext);
            }
        }
        catch
        {
            // Bad Base64 or a blob this user cannot unprotect gives null, not an exception.
            result = null;
        }
        return result;
    }
}
