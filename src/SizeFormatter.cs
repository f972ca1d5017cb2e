/// <summary>
/// Converts gigabytes to bytes with 1024-based units, truncating, so 1.5 gives 1610612736.
/// FormatBytes and FormatSize have the same body. They divide by 1024 until the count drops below
/// 1024, and each step moves one unit along a five-label table. The double keeps only the last
/// step's fraction: 1572864 becomes 1536, then 1.5 with unit index 2.
/// </summary>
internal sealed class SizeFormatter
{
    public static long GigabytesToBytes(double b)
    {
        return (long)(b * 1024.0 * 1024.0 * 1024.0);
    }

    public static string FormatBytes(long a)
    {
        string[] array = new string[5]
        {
            StringTable.GetString(-489506629),
            StringTable.GetString(-489506653),
            StringTable.GetString(-489506648),
            StringTable.GetString(-489512863),
            StringTable.GetString(-489506671)
        };
        double num2 = a;
        int num3 = 0;
        while (num3 < array.Length && a >= 1024)
        {
            num2 = (double)a / 1024.0;
            num3++;
            a /= 1024;
        }
        return $"{num2.ToString(StringTable.GetString(-489506682))}{StringTable.GetString(-489480228)}{array[num3]}";
    }

    public static string FormatSize(long a)
    {
        string[] array = new string[5]
        {
            StringTable.GetString(-489506629),
            StringTable.GetString(-489506653),
            StringTable.GetString(-489506648),
            StringTable.GetString(-489512863),
            StringTable.GetString(-489506671)
        };
        double num2 = a;
        int num3 = 0;
        while (num3 < array.Length && a >= 1024)
        {
            num2 = (double)a / 1024.0;
            num3++;
            a /= 1024;
        }
        return $"{num2.ToString(StringTable.GetString(-489506682))}{StringTable.GetString(-489480228)}{array[num3]}";
    }
}
