/*
 * Supplies assemblies to the AppDomain's ResourceResolve event, but only for requests made by this
 * assembly. A requested name is looked up in a map from names to AssemblyEntry objects, and the
 * matching entry produces the result. Unknown names return null, which leaves the request to other
 * handlers. The map is built once, from a single table string, under a lock on this assembly. A
 * per-thread flag stops a resolve that is triggered during resolution from re-entering.
 * RegisterResolver must be called before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class AssemblyResolver
{
    private sealed partial class AssemblyEntry
    {
        private readonly string name;

        private volatile Assembly assembly;

        internal AssemblyEntry(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Tries the embedded loader first and falls back to Assembly.Load by name only when that
        /// loader returns null.
        /// </summary>
        private static Assembly LoadByName(string assemblyName)
        {
            Assembly assembly = EmbeddedAssemblyLoader.LoadAssembly(assemblyName);
            if (assembly != null)
            {
                return assembly;
            }
            return Assembly.Load(assemblyName);
        }
    }

    private static readonly Assembly ownAssembly = typeof(AssemblyResolver).Assembly;

    /// <summary>
    /// ThreadStatic gives each thread its own flag, so a resolve running on one thread does not
    /// turn away requests from another thread.
    /// </summary>
    [global::System.ThreadStatic]
    private static bool isResolving;

    /// <summary>
    /// Stays null until the first Resolve. It is volatile so the unlocked check in EnsureEntries
    /// sees a fully built dictionary once it is published.
    /// </summary>
    private static volatile global::System.Collections.Generic.Dictionary<string, AssemblyEntry> entries;

    internal static void RegisterResolver()
    {
        AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
    {
        if (args.RequestingAssembly != ownAssembly)
        {
            return null;
        }
        // Loading inside Resolve can raise ResourceResolve again on the same thread, and returning
        // null here stops that recursion.
        if (isResolving)
        {
            return null;
        }
        return Resolve(args.Name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Assembly Resolve(string name)
    {
        Assembly result;
        // The finally below clears the flag even when building the map or producing the entry's
        // result throws.
        isResolving = true;
        try
        {
            EnsureEntries();
            if (!entries.TryGetValue(name, out var value))
            {
                result = null;
            }
            else
            {
                result = value.chq();
            }
        }
        finally
        {
            isResolving = false;
        }
        return result;
    }

    private static void EnsureEntries()
    {
        if (entries != null)
        {
            return;
        }
        Assembly assembly = ownAssembly;
        global::System.Threading.Monitor.Enter(assembly);
        try
        {
            if (entries != null)
            {
                return;
            }
            // Segments separated by ':' each start with an entry name followed by '|'-separated
            // keys. For example, "A|x|y:B|z" maps x and y to one entry named A, and z to an entry
            // named B. A segment with only a name adds no keys. A repeated key makes Add throw,
            // which leaves entries null so that the next call tries the build again.
            string text = StringTable.GetString(-489506114);
            string[] array = text.Split(':');
            Dictionary<string, AssemblyEntry> dictionary = new Dictionary<string, AssemblyEntry>(array.Length, StringComparer.Ordinal);
            for (int i = 0; i < array.Length; i++)
            {
                string[] array2 = array[i].Split('|');
                AssemblyEntry value = new AssemblyEntry(array2[0]);
                int num = array2.Length;
                for (int j = 1; j != num; j++)
                {
                    string key = array2[j];
                    dictionary.Add(key, value);
                }
            }
            // Published only after the dictionary is complete, so readers that skip the lock never
            // see a partly filled map.
            entries = dictionary;
        }
        finally
        {
            global::System.Threading.Monitor.Exit(assembly);
        }
    }
}
