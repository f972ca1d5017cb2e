using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Records the server's answer for a watched simulator process in the log.
/// </summary>
public static class ProcessHelper
{
    public static void ReportProcessJson(Process target, JObject json)
    {
        Logger.Log(target.ProcessName + " (" + target.Id + "): " + json.ToString(Formatting.None));
    }
}
