/*
 * Wraps a remote service behind static methods that each build a query string from their arguments
 * and a command name, send it through Request, and then match the reply against a few marker
 * strings or split it into fields. Request either fetches a plain URL directly, or AES-encrypts
 * the query, adds the stored session value from AppContext.Current2.GetLocale for most commands,
 * and decrypts the reply. Depending on the reply, Request may recreate the session, log in again
 * with saved credentials and resend, or record a server note with its time. Session creation and
 * login both run under syncLock and both store their reply through SetLocale. The async variants
 * pass a small request object's builder method to RetryHelper.RetryAsync instead of calling
 * Request directly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal sealed class LicenseClient
{
    /// <summary>
    /// Written only by RecordServerNote, when a session-bound reply equals one particular marker;
    /// it stays null until then, and it is also null when the query had no usable '|' part.
    /// </summary>
    private static string serverNote;

    /// <summary>
    /// UTC time of the last RecordServerNote call; it holds default(DateTime) until the first note
    /// is recorded.
    /// </summary>
    private static DateTime serverNoteTime;

    /// <summary>
    /// Only PickRandomServer uses this shared instance, to choose an index into the server list.
    /// </summary>
    private static readonly Random random = new Random();

    /// <summary>
    /// SendEncrypted puts the encrypted query between UrlPrefix and UrlSuffix. The direct path in
    /// Request uses its own resource-string prefix but the same UrlSuffix, so changing the suffix
    /// affects both paths.
    /// </summary>
    public static string UrlPrefix = ResourceStrings.GetString(-489467720);

    public static string UrlSuffix = ResourceStrings.GetString(-489467729);

    /// <summary>
    /// Guards session creation and login. C# lock is re-entrant on the same thread, so TryLogin can
    /// hold it while EnsureSession and Request, via CreateSessionLocked, lock it again.
    /// </summary>
    private static readonly object syncLock = new object();

    /// <summary>
    /// Sends productName and machineId with no try/catch. A null reply throws from the split
    /// helpers, and an empty reply makes SplitValues return an empty array, so indexing [0] throws
    /// to the caller.
    /// </summary>
    public static string[] FetchLicenseList(string productName, string machineId)
    {
        string response = Request($"{ResourceStrings.GetString(-489467757)}{ResourceStrings.GetString(-489467817)}{productName}{ResourceStrings.GetString(-489479361)}{machineId}", ResourceStrings.GetString(-489467757), false, null);
        // Any of the three replies that Request also reacts to becomes a one-element array holding
        // a fixed resource string, instead of parsed fields.
        if (response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467898))
        {
            return new string[1] { ResourceStrings.GetString(-489463889) };
        }
        // Keeps only the first segment from SplitValues and splits it into fields with
        // SplitFields. For example, a reply of two segments with three fields in the first returns
        // just those three fields.
        return SplitFields(SplitValues(response, TextOperation.SplitPipes)[0], TextOperation.SplitComma);
    }

    /// <summary>
    /// Uses the direct path, so the query is neither encrypted nor given the session value. A null
    /// or empty reply, or a reply matching any of the three marker tests, returns null; any other
    /// reply is returned untouched.
    /// </summary>
    public static string CheckForUpdate()
    {
        string response = Request($"{ResourceStrings.GetString(-489467751)}{ResourceStrings.GetString(-489467817)}{AppContext.Current2.GetAppVersion()}", ResourceStrings.GetString(-489467751), true, null);
        // The second test ignores case and uses the Contains(string, StringComparison) overload;
        // the first test is an ordinal substring check, and the last test is a prefix check.
        if (string.IsNullOrEmpty(response) || response.Contains(ResourceStrings.GetString(-489467761)) || response.Contains(ResourceStrings.GetString(-489463889), StringComparison.OrdinalIgnoreCase) || response.StartsWith(ResourceStrings.GetString(-489467019)))
        {
            return null;
        }
        return response;
    }

    /// <summary>
    /// Direct, unencrypted fetch whose query prefix and command name are different resource
    /// strings. The reply is returned without any marker checks.
    /// </summary>
    public static string SendSignedRequest(string arguments)
    {
        return Request(ResourceStrings.GetString(-489467011) + arguments, ResourceStrings.GetString(-489467040), true, null);
    }

    /// <summary>
    /// Its command is in IsPublicCommand, so no session is created or appended. Each reply line
    /// must hold at least three comma-separated values: mode, version and a secure flag. A single
    /// bad line throws, lands in the catch and discards the whole list.
    /// </summary>
    public static List<ServerInfo> LoadServerList(string arguments)
    {
        try
        {
            string response = Request(ResourceStrings.GetString(-489467050) + arguments, ResourceStrings.GetString(-489467047), false, null);
            if (response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467898))
            {
                // Marker replies are logged together with the arguments and return null. Unlike
                // the catch below, this path leaves OfflineMode unchanged.
                Logger.Log($"{ResourceStrings.GetString(-489467057)}{response}{ResourceStrings.GetString(-489467118)}{arguments}{ResourceStrings.GetString(-489484874)}");
                return null;
            }
            string[] lines = response.Split(new string[1] { ResourceStrings.GetString(-489467726) }, StringSplitOptions.RemoveEmptyEntries);
            List<ServerInfo> servers = new List<ServerInfo>();
            foreach (string line in lines)
            {
                string[] fields = line.Split(',');
                // Convert.ToBoolean(int) treats any nonzero value as true. For example, the line
                // "1,2.3.4,0" gives mode 1, version 2.3.4 and secure false.
                int secure = Convert.ToInt32(fields[2]);
                ServerInfo server = new ServerInfo();
                server.SetProtocolMode(Convert.ToInt32(fields[0]));
                server.ServerVersion = Version.Parse(fields[1]);
                server.SetSecureFlag(Convert.ToBoolean(secure));
                servers.Add(server);
            }
            return servers;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489467124));
            Logger.Log($"{ex}", AppContext.Current2.IsSteamInstall(), false);
            // Every exception from the request or the parsing, including Version.Parse and Convert
            // format errors, switches the application into offline mode.
            AppContext.Current2.OfflineMode = true;
            return null;
        }
    }

    /// <summary>
    /// Reads only the first reply line and returns its second field when the first field equals
    /// keyName. Any other reply, and any exception (null reply, no lines, fewer than two fields),
    /// returns the same fallback resource string.
    /// </summary>
    public static string ReadResponseField(string keyName, string fieldName, string scope)
    {
        try
        {
            // String.Split(string) keeps empty entries, whereas FetchValueForKey removes them. An
            // empty first field therefore stays in place here, and the key comparison fails.
            string[] fields = Request($"{ResourceStrings.GetString(-489467807)}{ResourceStrings.GetString(-489467817)}{keyName}{ResourceStrings.GetString(-489479361)}{fieldName}{ResourceStrings.GetString(-489479361)}{scope}", ResourceStrings.GetString(-489467807), false, null).Split(new string[1] { ResourceStrings.GetString(-489467726) }, StringSplitOptions.RemoveEmptyEntries)[0].Split(ResourceStrings.GetString(-489479361));
            if (fields[0] == keyName)
            {
                return fields[1];
            }
            return ResourceStrings.GetString(-489464122);
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489466949) + ex.Message);
            Logger.Log($"{ResourceStrings.GetString(-489467005)}{keyName}{ResourceStrings.GetString(-489480228)}{fieldName}{ResourceStrings.GetString(-489480228)}{scope}");
            return ResourceStrings.GetString(-489464122);
        }
    }

    /// <summary>
    /// RetryHelper.RetryAsync calls query.BuildValueQuery, which runs the full Request path,
    /// possibly several times. Nothing here catches exceptions, so a null reply or a RetryAsync
    /// failure propagates to the awaiting caller.
    /// </summary>
    public static async Task<string> ReadResponseFieldAsync(string keyName, string fieldName, string scope)
    {
        ValueQuery query = new ValueQuery();
        query.keyName = keyName;
        query.fieldName = fieldName;
        query.scope = scope;
        string response = await RetryHelper.RetryAsync(query.BuildValueQuery, null, ResourceStrings.GetString(-489467687), default(CancellationToken));
        // This check uses four markers, one more than the sync readers check. Each of them maps to
        // the plain fallback value.
        if (response == ResourceStrings.GetString(-489463889) || response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467898))
        {
            return ResourceStrings.GetString(-489464122);
        }
        // Unlike ReadResponseField, every line is scanned, and lines are split on ',' instead of
        // on the resource-string separator. The first line whose first field matches wins.
        foreach (string line in response.Split(new string[1] { ResourceStrings.GetString(-489467726) }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] fields = line.Split(',');
            if (fields[0] == query.keyName)
            {
                return fields[1];
            }
        }
        return ResourceStrings.GetString(-489464122);
    }

    /// <summary>
    /// Same query as ReadResponseField, but it scans all reply lines and drives OfflineMode. An
    /// empty reply turns offline mode on, a matching key turns it off, and the marker replies
    /// return a different fallback string from the one used for no match.
    /// </summary>
    public static string FetchValueForKey(string keyName, string fieldName, string scope)
    {
        try
        {
            string response = Request($"{ResourceStrings.GetString(-489467807)}{ResourceStrings.GetString(-489467817)}{keyName}{ResourceStrings.GetString(-489479361)}{fieldName}{ResourceStrings.GetString(-489479361)}{scope}", ResourceStrings.GetString(-489467807), false, null);
            if (string.IsNullOrEmpty(response))
            {
                AppContext.Current2.OfflineMode = true;
                return ResourceStrings.GetString(-489464122);
            }
            if (response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467898))
            {
                return ResourceStrings.GetString(-489467288);
            }
            string[] lines = response.Split(new string[1] { ResourceStrings.GetString(-489467726) }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                // RemoveEmptyEntries drops empty fields, so an empty value between two separators
                // shifts the next field into position 1.
                string[] fields = line.Split(new string[1] { ResourceStrings.GetString(-489479361) }, StringSplitOptions.RemoveEmptyEntries);
                if (fields[0] == keyName)
                {
                    // Only a found key clears offline mode. A reply that is present but has no
                    // matching key leaves the flag as it was.
                    if (AppContext.Current2.OfflineMode)
                    {
                        AppContext.Current2.OfflineMode = false;
                    }
                    return fields[1];
                }
            }
            return ResourceStrings.GetString(-489464122);
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489466949) + ex.Message);
            Logger.Log($"{ResourceStrings.GetString(-489467005)}{keyName}{ResourceStrings.GetString(-489480228)}{fieldName}{ResourceStrings.GetString(-489480228)}{scope}");
            return ResourceStrings.GetString(-489464122);
        }
    }

    /// <summary>
    /// The query puts product, machine and email between field separators and then the order id
    /// after a different separator. That layout must match
    /// RegistrationRequest.BuildRegistrationRequest.
    /// </summary>
    public static string SendRegistrationRequest(string orderId, string productName, string machineId, string email)
    {
        string response = Request($"{ResourceStrings.GetString(-489467809)}{ResourceStrings.GetString(-489467817)}{productName}{ResourceStrings.GetString(-489479361)}{machineId}{ResourceStrings.GetString(-489479361)}{email}{ResourceStrings.GetString(-489467835)}{orderId}", ResourceStrings.GetString(-489467809), false, null);
        if (response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467898))
        {
            return ResourceStrings.GetString(-489463889);
        }
        // Removes every occurrence of a resource string from the reply. A null reply reaches
        // Replace and throws, because no marker matched.
        return response.Replace(ResourceStrings.GetString(-489467896), string.Empty);
    }

    /// <summary>
    /// Does the same work as SendRegistrationRequest, but through RetryHelper.RetryAsync, with
    /// RegistrationRequest holding the arguments so that the delegate takes no parameters.
    /// </summary>
    public static async Task<string> SendRegistrationRequestAsync(string orderId, string productName, string machineId, string email)
    {
        RegistrationRequest request = new RegistrationRequest();
        request.productName = productName;
        request.machineId = machineId;
        request.email = email;
        request.orderId = orderId;
        string response = await RetryHelper.RetryAsync(request.BuildRegistrationRequest, null, ResourceStrings.GetString(-489467853), default(CancellationToken));
        if (response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467898))
        {
            return ResourceStrings.GetString(-489463889);
        }
        return response.Replace(ResourceStrings.GetString(-489467896), string.Empty);
    }

    /// <summary>
    /// userToken is always the same resource string, not the stored session value. The session is
    /// still appended inside Request unless the command is public.
    /// </summary>
    public static async Task<string> SendDeviceRequestAsync(string productName, string machineId, string serverName)
    {
        DeviceRequest request = new DeviceRequest();
        request.productName = productName;
        request.machineId = machineId;
        request.serverName = serverName;
        request.userToken = ResourceStrings.GetString(-489467663);
        string response = await RetryHelper.RetryAsync(request.BuildDeviceRequest, null, ResourceStrings.GetString(-489467666), default(CancellationToken));
        if (response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467898))
        {
            return ResourceStrings.GetString(-489463889);
        }
        return response.Replace(ResourceStrings.GetString(-489467896), string.Empty);
    }

    /// <summary>
    /// Builds the same query as DeviceRequest.BuildDeviceRequest but sends it once, without
    /// RetryHelper; the two query layouts must stay identical.
    /// </summary>
    public static string SendDeviceRequest(string productName, string machineId, string serverName)
    {
        string userToken = ResourceStrings.GetString(-489467663);
        string response = Request($"{ResourceStrings.GetString(-489467827)}{ResourceStrings.GetString(-489467817)}{productName}{ResourceStrings.GetString(-489479361)}{machineId}{ResourceStrings.GetString(-489479361)}{serverName}{ResourceStrings.GetString(-489467835)}{userToken}", ResourceStrings.GetString(-489467827), false, null);
        if (response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467898))
        {
            return ResourceStrings.GetString(-489463889);
        }
        return response.Replace(ResourceStrings.GetString(-489467896), string.Empty);
    }

    /// <summary>
    /// Joins the two arguments with a resource-string separator and escapes the whole joined text
    /// with Uri.EscapeDataString. The reply is trimmed, so a null reply throws in TransformValue.
    /// </summary>
    public static string QueryStatusField(string first, string second)
    {
        string escaped = Uri.EscapeDataString(first + ResourceStrings.GetString(-489467322) + second);
        return TransformValue(Request(ResourceStrings.GetString(-489467317) + escaped, ResourceStrings.GetString(-489464204), false, null), TextOperation.Trim);
    }

    /// <summary>
    /// Same layout as QueryStatusField, but with a different query prefix and command name; here
    /// the prefix and the command are also different strings from each other.
    /// </summary>
    public static string QueryLicenseField(string first, string second)
    {
        string escaped = Uri.EscapeDataString(first + ResourceStrings.GetString(-489467322) + second);
        return TransformValue(Request(ResourceStrings.GetString(-489467330) + escaped, ResourceStrings.GetString(-489467355), false, null), TextOperation.Trim);
    }

    /// <summary>
    /// The command is public, so this works before any session exists. Marker replies give an empty
    /// array, and any other reply gives every non-empty segment.
    /// </summary>
    public static string[] FetchProductLines(string productName)
    {
        string response = Request($"{ResourceStrings.GetString(-489467349)}{ResourceStrings.GetString(-489467817)}{productName}{ResourceStrings.GetString(-489479361)}{AppContext.Current2.GetAppVersion()}", ResourceStrings.GetString(-489467349), false, null);
        if (response == ResourceStrings.GetString(-489467884) || response == ResourceStrings.GetString(-489467869) || response == ResourceStrings.GetString(-489467898))
        {
            return Array.Empty<string>();
        }
        return SplitValues(response, TextOperation.SplitPipes);
    }

    /// <summary>
    /// The command is public, and unlike QueryStatusField the arguments are inserted without URI
    /// escaping. The trimmed reply is returned.
    /// </summary>
    public static string QueryActivationField(string first, string second)
    {
        return TransformValue(Request($"{ResourceStrings.GetString(-489467375)}{ResourceStrings.GetString(-489467817)}{first}{ResourceStrings.GetString(-489479361)}{second}", ResourceStrings.GetString(-489467375), false, null), TextOperation.Trim);
    }

    /// <summary>
    /// Returns the second comma-separated part of the reply, trimmed. For example, "ok, 42 ,x"
    /// gives "42", and a reply without a comma gives null.
    /// </summary>
    public static string QueryOrderField(string arguments)
    {
        return TransformValue(Request(ResourceStrings.GetString(-489467385) + arguments, ResourceStrings.GetString(-489467382), false, null), TextOperation.SplitComma);
    }

    /// <summary>
    /// Same parsing as QueryOrderField for a different command. For example, "a,b" gives "b".
    /// </summary>
    public static string QueryOwnerField(string arguments)
    {
        return TransformValue(Request(ResourceStrings.GetString(-489467152) + arguments, ResourceStrings.GetString(-489467161), false, null), TextOperation.SplitComma);
    }

    /// <summary>
    /// Direct fetch with a fixed resource string as the server override. The reply is a comma list:
    /// one entry is returned whole, and with three entries random.Next(3) picks index 0, 1 or 2.
    /// Entries are not trimmed.
    /// </summary>
    public static string PickRandomServer()
    {
        string response = Request($"{ResourceStrings.GetString(-489467155)}{ResourceStrings.GetString(-489467817)}{AppContext.Current2.GetAppVersion()}", ResourceStrings.GetString(-489467155), true, ResourceStrings.GetString(-489467181));
        if (string.IsNullOrEmpty(response))
        {
            return null;
        }
        string[] servers = response.Split(',');
        if (servers.Length <= 1)
        {
            return response;
        }
        return servers[random.Next(servers.Length)];
    }

    /// <summary>
    /// Blocks the calling thread; the first request happens before the try, so its exceptions reach
    /// the caller. If that reply fails IsValidResponse, up to five more requests follow at
    /// one-second intervals, giving at most six requests and about five seconds of waiting.
    /// </summary>
    public static JObject FetchJsonWithRetry(string name, int index, string scope, string serverOverride)
    {
        string currentOverride = null;
        int attempt = 0;
        string response = Request($"{ResourceStrings.GetString(-489467215)}{ResourceStrings.GetString(-489467817)}{name}{ResourceStrings.GetString(-489479361)}{index}{ResourceStrings.GetString(-489479361)}{scope}", ResourceStrings.GetString(-489467215), false, serverOverride);
        try
        {
            if (!IsValidResponse(response))
            {
                while (attempt < 5)
                {
                    Thread.Sleep(1000);
                    attempt++;
                    // Odd attempts reuse serverOverride and even attempts pass null. The overrides
                    // run override, override, null, override, null, override across the six
                    // possible requests.
                    currentOverride = ((attempt % 2 == 0) ? null : serverOverride);
                    response = Request($"{ResourceStrings.GetString(-489467215)}{ResourceStrings.GetString(-489467817)}{name}{ResourceStrings.GetString(-489479361)}{index}{ResourceStrings.GetString(-489479361)}{scope}", ResourceStrings.GetString(-489467215), false, currentOverride);
                    if (IsValidResponse(response))
                    {
                        break;
                    }
                }
                if (!IsValidResponse(response))
                {
                    // A failure where the final reply equals this marker logs the index and scope;
                    // every other failure logs a generic line. Both return null.
                    if (response == ResourceStrings.GetString(-489463889))
                    {
                        Logger.Log($"{ResourceStrings.GetString(-489467225)}{index}{ResourceStrings.GetString(-489467263)}{scope}");
                    }
                    else
                    {
                        Logger.Log(ResourceStrings.GetString(-489466500));
                    }
                    return null;
                }
                // Reached only when one of the retries, not the first request, produced a valid
                // reply.
                Logger.Log(ResourceStrings.GetString(-489466547), AppContext.Current2.IsSteamInstall(), false);
            }
            // A reply starting with this prefix (ordinal, after leading whitespace) is parsed as
            // JSON itself. Any other valid reply is treated as a URL, downloaded, and the download
            // is parsed.
            if (response.TrimStart().StartsWith(ResourceStrings.GetString(-489466581), StringComparison.Ordinal))
            {
                Logger.Log(ResourceStrings.GetString(-489466605), AppContext.Current2.IsSteamInstall(), false);
                return JObject.Parse(response);
            }
            using (WebClient client = new WebClient())
            {
                // WebClient is disposed by the using block. Download or parse errors fall to the
                // catch and return null.
                return JObject.Parse(client.DownloadString(response));
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489466370) + name);
            Logger.Log(ResourceStrings.GetString(-489466407) + ex.Message, AppContext.Current2.IsSteamInstall(), false);
            return null;
        }
    }

    /// <summary>
    /// Returns the note stored by RecordServerNote, or null if none has been recorded.
    /// </summary>
    public static string GetServerNote()
    {
        return serverNote;
    }

    private static void SetServerNote(string note)
    {
        serverNote = note;
    }

    public static DateTime GetServerNoteTime()
    {
        return serverNoteTime;
    }

    private static void SetServerNoteTime(DateTime time)
    {
        serverNoteTime = time;
    }

    /// <summary>
    /// Commands listed here skip EnsureSession and are sent without the session value.
    /// CreateSession's own command must stay in this list, or Request would call EnsureSession from
    /// inside CreateSession while the session is still empty and recurse.
    /// </summary>
    private static bool IsPublicCommand(string command)
    {
        return command == ResourceStrings.GetString(-489466436) || command == ResourceStrings.GetString(-489467349) || command == ResourceStrings.GetString(-489467375) || command == ResourceStrings.GetString(-489467047);
    }

    /// <summary>
    /// True only for exact equality with the marker that makes Request recreate the session.
    /// </summary>
    public static bool IsErrorResponse(string response)
    {
        return response == ResourceStrings.GetString(-489467884);
    }

    /// <summary>
    /// With direct set, the query is fetched as a plain URL with no session handling, encryption or
    /// decryption. Otherwise the query is encrypted, and for non-public commands the reply is
    /// checked for three markers, so one call can send the same query up to three times.
    /// </summary>
    private static string Request(string query, string command, bool direct, string serverOverride)
    {
        if (direct)
        {
            string url = ResourceStrings.GetString(-489466462) + query + UrlSuffix;
            string result = new SecureFetcher().Fetch(url, true, serverOverride, command);
            // An empty result gets exactly one retry after a one-second sleep; a second empty
            // result is returned as it is.
            if (string.IsNullOrEmpty(result))
            {
                LogRetry();
                Thread.Sleep(1000);
                result = new SecureFetcher().Fetch(url, true, serverOverride, command);
            }
            return result;
        }
        bool needsSession = !IsPublicCommand(command);
        if (needsSession)
        {
            EnsureSession();
        }
        // The separator and the session value are appended after EnsureSession, so the value just
        // created is the one sent. A null context adds an empty string.
        string response = SendEncrypted(needsSession ? (query + ResourceStrings.GetString(-489467817) + AppContext.Current2?.GetLocale()) : query, command, serverOverride);
        if (needsSession && response == ResourceStrings.GetString(-489467884))
        {
            Logger.Log(ResourceStrings.GetString(-489466466), AppContext.Current2?.IsSteamInstall() ?? false, false);
            // Replaces the existing session even though one exists. When this fails, the marker
            // reply is returned unchanged and no resend happens.
            if (CreateSessionLocked())
            {
                // The login command is excluded so that a rejected login reply never starts
                // another TryLogin from inside TryLogin. The login result is ignored before the
                // resend.
                if (command != ResourceStrings.GetString(-489466814) && CacheCleaner.TryGetSavedCredentials(out string username, out string password))
                {
                    TryLogin(username, password);
                }
                response = SendEncrypted(query + ResourceStrings.GetString(-489467817) + AppContext.Current2?.GetLocale(), command, serverOverride);
            }
        }
        // This runs after the first branch, so a resend that comes back with this marker can still
        // trigger a credential login and a third send. The resend happens only if the login
        // succeeds.
        if (needsSession && response == ResourceStrings.GetString(-489467898) && command != ResourceStrings.GetString(-489466814) && CacheCleaner.TryGetSavedCredentials(out string cachedUser, out string cachedPassword) && TryLogin(cachedUser, cachedPassword))
        {
            Logger.Log(ResourceStrings.GetString(-489466808), AppContext.Current2?.IsSteamInstall() ?? false, false);
            response = SendEncrypted(query + ResourceStrings.GetString(-489467817) + AppContext.Current2?.GetLocale(), command, serverOverride);
        }
        if (needsSession && response == ResourceStrings.GetString(-489467869))
        {
            RecordServerNote(query, command);
        }
        return response;
    }

    /// <summary>
    /// Takes the text after the first '|' in the query, up to the first comma, and trims it; for
    /// example, "X|abc , def" gives "abc". Without a '|', or with '|' as the last character, the
    /// note is null, yet the note and time are still overwritten.
    /// </summary>
    private static void RecordServerNote(string query, string command)
    {
        string note = null;
        try
        {
            int index = query.IndexOf('|');
            if (index >= 0 && index + 1 < query.Length)
            {
                note = query.Substring(index + 1).Split(',')[0].Trim();
            }
        }
        catch
        {
        }
        SetServerNote(note);
        SetServerNoteTime(DateTime.UtcNow);
        // For the login command the note is still stored, but the log line shows a fixed resource
        // string in its place.
        string loggedNote = command == ResourceStrings.GetString(-489466814) ? null : note;
        Logger.Log($"{ResourceStrings.GetString(-489466632)}{loggedNote ?? ResourceStrings.GetString(-489466701)}{ResourceStrings.GetString(-489466693)}{command}{ResourceStrings.GetString(-489477911)}" + ResourceStrings.GetString(-489466709), AppContext.Current2?.IsSteamInstall() ?? false, false);
    }

    /// <summary>
    /// Blank credentials return false without any network call. The body runs under syncLock, so
    /// only one login or session creation runs at a time.
    /// </summary>
    public static bool TryLogin(string username, string password)
    {
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
        {
            return false;
        }
        lock (syncLock)
        {
            EnsureSession();
            // GetLocale holds the session value here. If session creation failed, login is not
            // attempted.
            string session = AppContext.Current2?.GetLocale();
            if (string.IsNullOrEmpty(session))
            {
                return false;
            }
            LoginCredentials credentials = new LoginCredentials();
            credentials.Username = username;
            credentials.Password = password;
            string json = JsonConvert.SerializeObject(credentials);
            // The credentials become UTF-8 JSON with the keys "Username" and "Password", then
            // Base64, before Request encrypts the whole query.
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            // The login command is not public, so Request appends the current session value. Its
            // own marker handling cannot call TryLogin again because of the login-command
            // exclusions.
            string response = Request(ResourceStrings.GetString(-489466030) + encoded, ResourceStrings.GetString(-489466814), false, null);
            if (string.IsNullOrEmpty(response) || response == ResourceStrings.GetString(-489466023) || response == ResourceStrings.GetString(-489467884) || response.StartsWith(ResourceStrings.GetString(-489467019)))
            {
                Logger.Log(ResourceStrings.GetString(-489466040), AppContext.Current2?.IsSteamInstall() ?? false, false);
                return false;
            }
            if (AppContext.Current2 != null)
            {
                // The trimmed reply replaces the session value used by every later non-public
                // request.
                AppContext.Current2.SetLocale(response.Trim());
            }
            Logger.Log(ResourceStrings.GetString(-489465858), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return true;
        }
    }

    /// <summary>
    /// The encryption key and the decryption key are different resource strings. Encryption also
    /// takes the installed path, or the machine GUID when no context exists, which must match what
    /// the server expects for this machine.
    /// </summary>
    private static string SendEncrypted(string query, string command, string serverOverride)
    {
        string encrypted = CryptoHelper.AesEncrypt(query, ResourceStrings.GetString(-489465912), AppContext.Current2?.GetInstalledPath() ?? TelemetryReporter.GetMachineGuid());
        string url = UrlPrefix + encrypted + UrlSuffix;
        string result = new SecureFetcher().Fetch(url, false, serverOverride, command);
        if (string.IsNullOrEmpty(result))
        {
            LogRetry();
            Thread.Sleep(1000);
            result = new SecureFetcher().Fetch(url, false, serverOverride, command);
        }
        // Decryption runs on whatever the second fetch returned, including an empty result.
        return CryptoHelper.AesDecrypt(result, ResourceStrings.GetString(-489461445));
    }

    /// <summary>
    /// Double-checked: the unlocked test skips the lock in the common case, and the second test
    /// inside the lock makes threads that waited together create only one session. A failed
    /// creation leaves the value empty, so the next call tries again.
    /// </summary>
    private static void EnsureSession()
    {
        if (!string.IsNullOrEmpty(AppContext.Current2?.GetLocale()))
        {
            return;
        }
        lock (syncLock)
        {
            if (string.IsNullOrEmpty(AppContext.Current2?.GetLocale()))
            {
                CreateSession();
            }
        }
    }

    /// <summary>
    /// Creates a session only when none is stored. An existing session value is left as it is.
    /// </summary>
    public static void RefreshSession()
    {
        EnsureSession();
    }

    /// <summary>
    /// Always creates a new session under the lock, whether or not one exists. Request uses this
    /// after the server rejects the current session.
    /// </summary>
    private static bool CreateSessionLocked()
    {
        lock (syncLock)
        {
            return CreateSession();
        }
    }

    /// <summary>
    /// Clears the session first, so CreateSession replaces it. The saved-credential login runs only
    /// after a successful creation, and its result is ignored.
    /// </summary>
    public static void ReLogin()
    {
        if (AppContext.Current2 != null)
        {
            AppContext.Current2.SetLocale(null);
        }
        if (CreateSessionLocked() && CacheCleaner.TryGetSavedCredentials(out string username, out string password))
        {
            TryLogin(username, password);
        }
    }

    /// <summary>
    /// Returns false without any request when there is no machine payload. The command used is
    /// public, which keeps Request from calling back into EnsureSession.
    /// </summary>
    private static bool CreateSession()
    {
        string payload = BuildMachinePayload();
        if (payload == null)
        {
            Logger.Log(ResourceStrings.GetString(-489459750), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return false;
        }
        string response = Request(ResourceStrings.GetString(-489459799) + payload, ResourceStrings.GetString(-489466436), false, null);
        // The same rejection tests as TryLogin, so an empty reply, a reply equal to either of two
        // markers, or a reply with the prefix leaves the stored session untouched.
        if (string.IsNullOrEmpty(response) || response == ResourceStrings.GetString(-489466023) || response == ResourceStrings.GetString(-489467884) || response.StartsWith(ResourceStrings.GetString(-489467019)))
        {
            Logger.Log(ResourceStrings.GetString(-489459812), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return false;
        }
        if (AppContext.Current2 != null)
        {
            AppContext.Current2.SetLocale(response.Trim());
        }
        Logger.Log(ResourceStrings.GetString(-489460137), AppContext.Current2?.IsSteamInstall() ?? false, false);
        return true;
    }

    /// <summary>
    /// Builds Base64 of the UTF-8 JSON of a MachineInfo listing one entry per product that yields
    /// an activation key. It returns null when no product does, so CreateSession never sends an
    /// empty license list.
    /// </summary>
    private static string BuildMachinePayload()
    {
        MachineInfo info = new MachineInfo();
        info.MachineGuid = AppContext.Current2?.GetInstalledPath() ?? TelemetryReporter.GetMachineGuid();
        info.MachineName = Environment.MachineName;
        info.Email = string.Empty;
        info.Licenses = new List<LicenseEntry>();
        List<Product> products = AppContext.Current2?.Products;
        if (products != null)
        {
            foreach (Product product in products)
            {
                if (product == null || string.IsNullOrWhiteSpace(product.Name))
                {
                    continue;
                }
                try
                {
                    LicenseManager manager = new LicenseManager(product.Name);
                    string activationKey = string.Empty;
                    string computerKey = string.Empty;
                    // Both keys start empty and are filled through ref. If ReadKeys throws, the
                    // catch below skips this product only and continues with the next.
                    manager.GetLicense().ReadKeys(ref activationKey, ref computerKey);
                    if (string.IsNullOrEmpty(activationKey))
                    {
                        // This fills an empty activation key from OrderDetails.GetExePath; a
                        // product is skipped only when both sources are empty.
                        activationKey = product.OrderDetails?.GetExePath();
                    }
                    if (string.IsNullOrEmpty(activationKey))
                    {
                        continue;
                    }
                    LicenseEntry entry = new LicenseEntry();
                    entry.Product = product.Name;
                    entry.ActivationKey = activationKey;
                    entry.ComputerKey = computerKey;
                    entry.OrderId = product.OrderDetails?.GetExecutableName();
                    info.Licenses.Add(entry);
                    // Email is taken from the first product that sets it; a product returning null
                    // here leaves the slot open for later products.
                    if (string.IsNullOrEmpty(info.Email))
                    {
                        info.Email = product.OrderDetails?.GetPackagePath();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(-489460161) + product.Name + ResourceStrings.GetString(-489478327) + ex.Message, AppContext.Current2?.IsSteamInstall() ?? false, false);
                }
            }
        }
        if (info.Licenses.Count == 0)
        {
            return null;
        }
        string json = JsonConvert.SerializeObject(info);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
    }

    /// <summary>
    /// SplitComma gives the trimmed second comma part or null, and Trim gives, for example, "abc"
    /// from " abc \n". A null value throws NullReferenceException, and any other operation throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static string TransformValue(string value, TextOperation operation)
    {
        switch (operation)
        {
            case TextOperation.SplitComma:
                string[] parts = value.Split(',');
                if (parts.Length <= 1)
                {
                    return null;
                }
                return parts[1].Trim();
            case TextOperation.Trim:
                return value.Trim();
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489460200), operation, null);
        }
    }

    /// <summary>
    /// Only SplitPipes is accepted. RemoveEmptyEntries means adjacent separators produce no empty
    /// items, and an empty input gives an empty array.
    /// </summary>
    private static string[] SplitValues(string value, TextOperation operation)
    {
        if (operation == TextOperation.SplitPipes)
        {
            return value.Split(new string[1] { ResourceStrings.GetString(-489467726) }, StringSplitOptions.RemoveEmptyEntries);
        }
        throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489460209), operation, null);
    }

    /// <summary>
    /// Only SplitComma is accepted, yet the split uses the resource-string separator placed between
    /// query arguments, not ','. Empty fields are dropped.
    /// </summary>
    private static string[] SplitFields(string value, TextOperation operation)
    {
        if (operation == TextOperation.SplitComma)
        {
            return value.Split(new string[1] { ResourceStrings.GetString(-489479361) }, StringSplitOptions.RemoveEmptyEntries);
        }
        throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489459982), operation, null);
    }

    /// <summary>
    /// Called just before the single one-second retry in both Request's direct path and
    /// SendEncrypted.
    /// </summary>
    private static void LogRetry()
    {
        Logger.Log(ResourceStrings.GetString(-489459975), AppContext.Current2.IsSteamInstall(), false);
    }

    /// <summary>
    /// Rejects null, empty and two specific markers. The other markers that Request handles count
    /// as valid here, so FetchJsonWithRetry stops retrying on them.
    /// </summary>
    internal static bool IsValidResponse(string response)
    {
        if (string.IsNullOrEmpty(response) || response == ResourceStrings.GetString(-489463889))
        {
            return false;
        }
        return response != ResourceStrings.GetString(-489467884);
    }

    /// <summary>
    /// Holds the arguments so RetryHelper can call the parameterless BuildDeviceRequest repeatedly;
    /// each call runs the full Request path, including any session recovery.
    /// </summary>
    private sealed class DeviceRequest
    {
        public string productName;

        public string machineId;

        public string serverName;

        public string userToken;

        internal string BuildDeviceRequest()
        {
            return Request($"{ResourceStrings.GetString(-489467827)}{ResourceStrings.GetString(-489467817)}{productName}{ResourceStrings.GetString(-489479361)}{machineId}{ResourceStrings.GetString(-489479361)}{serverName}{ResourceStrings.GetString(-489467835)}{userToken}", ResourceStrings.GetString(-489467827), false, null);
        }
    }

    /// <summary>
    /// Argument holder for SendRegistrationRequestAsync. Its query layout must match the sync
    /// SendRegistrationRequest.
    /// </summary>
    private sealed class RegistrationRequest
    {
        public string productName;

        public string machineId;

        public string email;

        public string orderId;

        internal string BuildRegistrationRequest()
        {
            return Request($"{ResourceStrings.GetString(-489467809)}{ResourceStrings.GetString(-489467817)}{productName}{ResourceStrings.GetString(-489479361)}{machineId}{ResourceStrings.GetString(-489479361)}{email}{ResourceStrings.GetString(-489467835)}{orderId}", ResourceStrings.GetString(-489467809), false, null);
        }
    }

    /// <summary>
    /// Serialized by TryLogin; the JsonProperty names fix the JSON keys whatever the property names
    /// become.
    /// </summary>
    private sealed class LoginCredentials
    {
        [JsonProperty("Username")]
        public string Username { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// Serialized by BuildMachinePayload into the session-creation query. Licenses is never empty
    /// when sent, because an empty list makes the payload null.
    /// </summary>
    private sealed class MachineInfo
    {
        [JsonProperty("MachineGuid")]
        public string MachineGuid { get; set; }

        [JsonProperty("MachineName")]
        public string MachineName { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("Licenses")]
        public List<LicenseEntry> Licenses { get; set; }
    }

    /// <summary>
    /// Argument holder for ReadResponseFieldAsync; its query matches the one built by
    /// ReadResponseField and FetchValueForKey.
    /// </summary>
    private sealed class ValueQuery
    {
        public string keyName;

        public string fieldName;

        public string scope;

        internal string BuildValueQuery()
        {
            return Request($"{ResourceStrings.GetString(-489467807)}{ResourceStrings.GetString(-489467817)}{keyName}{ResourceStrings.GetString(-489479361)}{fieldName}{ResourceStrings.GetString(-489479361)}{scope}", ResourceStrings.GetString(-489467807), false, null);
        }
    }

    /// <summary>
    /// One product's keys within MachineInfo.Licenses. OrderId may be null when the product has no
    /// OrderDetails.
    /// </summary>
    private sealed class LicenseEntry
    {
        [JsonProperty("Product")]
        public string Product { get; set; }

        [JsonProperty("ActivationKey")]
        public string ActivationKey { get; set; }

        [JsonProperty("ComputerKey")]
        public string ComputerKey { get; set; }

        [JsonProperty("OrderId")]
        public string OrderId { get; set; }
    }

    /// <summary>
    /// Selects the branch in TransformValue, SplitValues and SplitFields. Each helper accepts only
    /// some values and throws ArgumentOutOfRangeException for the rest.
    /// </summary>
    public enum TextOperation
    {
        SplitComma = 0,
        Trim = 1,
        SplitPipes = 2
    }
}
