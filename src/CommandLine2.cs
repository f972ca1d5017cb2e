/*
 * Checks the process's command-line arguments for one starting with a given prefix, ignoring case
 * under the invariant culture, either to report that it is present or to return its value.
 */
using System;
using System.Linq;

internal sealed class CommandLine2
{
	public static bool HasArgument(string a)
	{
		ArgPrefixMatcher matcher = new ArgPrefixMatcher();
		matcher.Prefix = a;
		return Enumerable.Any(Environment.GetCommandLineArgs(), matcher.MatchesPrefix);
	}

	public static string GetArgumentValue(string a)
	{
		ArgValueMatcher matcher = new ArgValueMatcher();
		matcher.Prefix = a;
		// With no match this yields null and the method returns null, while more than one match
		// throws from SingleOrDefault. The value is the last split piece, so an argument without
		// the separator comes back whole.
		string[] array = Enumerable.SingleOrDefault(Enumerable.Where(Environment.GetCommandLineArgs(), matcher.MatchesPrefix))?.Split(StringTable.GetString(-489487712), StringSplitOptions.None);
		if (array == null)
		{
			return null;
		}
		return Enumerable.LastOrDefault(array);
	}

	private sealed class ArgPrefixMatcher
	{
		public string Prefix;

		internal bool MatchesPrefix(string argument)
		{
			return argument.StartsWith(Prefix, StringComparison.InvariantCultureIgnoreCase);
		}
	}

	private sealed class ArgValueMatcher
	{
		public string Prefix;

		internal bool MatchesPrefix(string argument)
		{
			return argument.StartsWith(Prefix, StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
