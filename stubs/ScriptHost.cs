// Stand-in for the script host behind Host and ComDispatcher, which can't be had here. No script
// is shipped: GetScriptStream returns an empty stream, and Invoke runs nothing, leaves its
// arguments as they were (so no success is set) and returns the failure code -1.
using System.IO;

public static class Host
{
    public static ComDispatcher CreateDispatcher()
    {
        return new ComDispatcher();
    }

    public static Stream GetScriptStream()
    {
        return new MemoryStream(new byte[0], false);
    }
}

public sealed class ComDispatcher
{
    public const int FailureCode = -1;

    /// <summary>
    /// Runs nothing and returns FailureCode, boxed as an int.
    /// </summary>
    public object Invoke(Stream script, string entryPoint, object[] arguments)
    {
        return FailureCode;
    }
}
