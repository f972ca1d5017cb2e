using System;
using System.Linq;

internal sealed class CommandLineArgs
{
    public static bool HasArgument(string name)
    {
        return Environment.GetCommandLineArgs().Any(s =>
            s.StartsWith(name, StringComparison.InvariantCultureIgnoreCase));
    }

    public static string? GetArgumentValue(string name)
    {
        // Prefix match ignoring case; throws if more than one argument matches.
        var keyValuePair = Environment.GetCommandLineArgs()
            .Where(s => s.StartsWith(name, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
        if (keyValuePair == null)
            return null;

        // Returns the text after the last '=': "/p=a=b" gives "b", and an argument without '='
        // comes back whole.
        var strArray = keyValuePair.Split('=');
        return strArray != null ? strArray.LastOrDefault() : null;
    }
}
