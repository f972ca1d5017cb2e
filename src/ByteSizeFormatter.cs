/// <summary>
/// Converts gigabytes to bytes with 1024-based units, and renders a byte count as two-decimal text
/// with a unit from bytes to TB. Both formatting methods use the same loop and give the same output
/// for the same input.
/// </summary>
internal sealed class ByteSizeFormatter
{
    public static long GigabytesToBytes(double valueGB)
    {
        // The cast truncates toward zero, so 1.5 gives 1610612736.
        long GB = (long)(valueGB * 1024 * 1024 * 1024);
        return GB;
    }

    public static string FormatByteSize(long bytes)
    {
        string[] suffixes =
        {
            "bytes", "KB", "MB", "GB", "TB"
        };
        double value = bytes;
        int index = 0;
        // Each pass divides the previous whole quotient by 1024.0, so only the final step keeps a
        // fraction: 1572864 goes to 1536 and then 1.5, giving "1.50 MB".
        for (; (index < suffixes.Length) && (bytes >= 1024); index++, bytes /= 1024)
        {
            value = bytes / 1024.0;
        }

        var result = $"{value:0.00} {suffixes[index]}";
        return result;
    }
    
    public static string FormatByteSizeText(long bytes)
    {
        string[] suf =
        {
            "bytes", "KB", "MB", "GB", "TB"
        };
        double value = bytes;
        int i = 0;
        // Negative values and values under 1024 skip the loop and print as "bytes".
        for (; (i < suf.Length) && (bytes >= 1024); i++, bytes /= 1024)
        {
            value = bytes / 1024.0;
        }

        return $"{value:0.00} {suf[i]}";
    }
}
