// Stand-in for the program's table of hidden strings (ResourceStrings / StringTable), which the
// sources do not hold. It decodes nothing and holds no text: GetString returns the id itself as
// invariant text, so code runs with placeholder strings.
using System.Globalization;

public static class ResourceStrings
{
    public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}

public static class StringTable
{
    public static string GetString(int id) => ResourceStrings.GetString(id);
}
