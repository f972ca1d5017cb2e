/// <summary>
/// Holds the program's one context. It lives in the global namespace so that it wins over
/// System.AppContext in every file.
/// </summary>
public static class AppContext
{
    public static Launcher.AddonManager Current2 { get; set; }
}
