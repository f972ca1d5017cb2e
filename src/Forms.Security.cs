using System;

internal static class SecureStringCodec
{
    /// <summary>
    /// Protected output is the marker plus DPAPI data readable only by the same Windows user. If
    /// protection throws, the result is null, so the text is never stored readable.
    /// </summary>
    public static string Protect(string plainText)
    {
        if (string.IsNullOrEmpty(plainText))
            return plainText;

        try
        {
            byte[] protectedData = System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(plainText), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return StringTable.GetString(-489524209) + Convert.ToBase64String(protectedData);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null and empty input come back unchanged. Bad Base64 or data that cannot be unprotected
    /// gives null.
    /// </summary>
    public static string? Unprotect(string storedValue)
    {
        if (string.IsNullOrEmpty(storedValue))
            return storedValue;

        try
        {
            if (storedValue.StartsWith(StringTable.GetString(-489524209), StringComparison.Ordinal))
            {
                // The slice assumes the marker prefix is six characters long.
                byte[] protectedData = Convert.FromBase64String(storedValue[6..]);
                return System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(protectedData, null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
            }

            // Unmarked values are read as plain Base64, as values were stored before.
            byte[] legacy = Convert.FromBase64String(storedValue);
            return System.Text.Encoding.UTF8.GetString(legacy);
        }
        catch
        {
            return null;
        }
    }
}
