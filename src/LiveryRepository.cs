/*
 * Reads livery, airline pack and list-entry records from a local SQLite database and turns each
 * row into installer or entry objects. Every query goes through OpenConnection, which resolves the
 * path from GetDatabasePath, checks that the folder and file exist, and hands back an open
 * connection that the caller disposes. Query text, column keys and parameter names all come from
 * StringTable. Each method catches its own failures and writes them to FileLogger. The
 * list-returning methods then give null, except GetAircraftLiveries, which returns whatever it had
 * already collected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using AddonManager;

internal sealed class LiveryRepository
{
    // Returns the path of the local SQLite database
    private static string GetDatabasePath()
    {
        // Joins the product data folder with three string-table path segments and normalizes the
        // result; OpenConnection then requires the folder part to exist and the full path to be an
        // existing file.
        return FileUtilities.NormalizePath(Path.Combine(ProductManager.GetDataFolder(), StringTable.GetString(-489462281), StringTable.GetString(-489462275), StringTable.GetString(-489450136)));
    }

    /// <summary>
    /// Runs the same query as GetListItems and builds a ConfigEntry per row; any exception,
    /// including one from OpenConnection, is logged with its message only and not rethrown.
    /// </summary>
    public void LoadTitles()
    {
        try
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetString(-489450171);
                command.CommandType = CommandType.Text;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var entry = new ConfigEntry();
                        entry.SetId(Convert.ToInt32(reader[StringTable.GetString(-489450202)]));
                        entry.Title = reader[StringTable.GetString(-489450193)].ToString();
                        entry.SetDescription(reader[StringTable.GetString(-489450221)].ToString());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489450235) + ex.Message);
        }
    }

    /// <summary>
    /// Splits a comma-separated flight info string, takes the flight number from field 0 and the
    /// registration from field 4, and queries matching liveries with both as parameters. Returns an
    /// empty list when no row matches, and null on short input or any failure.
    /// </summary>
    public static List<AddonInstaller> FindLiveries(string flightInfoString)
    {
        try
        {
            var flightInfoArray = flightInfoString.Split(',');
            // Needs at least five fields: "a,b,c,d,e" passes with regNumber "e", while "a,b,c,d"
            // splits into four and is logged and rejected. A null string throws at Split instead
            // and lands in the catch.
            if (flightInfoArray.Length < 5)
            {
                FileLogger.Log(StringTable.GetString(-489450026) + flightInfoString);
                return null;
            }

            // Replace swaps every occurrence of the string-table substring in the flight number;
            // the Contains check only skips the Replace when the substring is absent.
            var fltNum = flightInfoArray[0].Contains(StringTable.GetString(-489450052))
                ? flightInfoArray[0].Replace(StringTable.GetString(-489450052), StringTable.GetString(-489450078))
                : flightInfoArray[0];
            var regNumber = flightInfoArray[4];

            var fList = new List<AddonInstaller>();

            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetString(-489450072);
                command.CommandType = CommandType.Text;
                // Values go in as bound parameters, so the flight number and registration are
                // never spliced into the SQL text.
                command.Parameters.AddWithValue(StringTable.GetString(-489450283), fltNum);
                command.Parameters.AddWithValue(StringTable.GetString(-489450300), regNumber);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var livery = new AddonInstaller();
                        // A direct unboxing cast, unlike the Convert.ToInt32 used elsewhere: it
                        // succeeds only if the column holds a boxed int, otherwise the
                        // InvalidCastException ends the whole lookup with null.
                        livery.SetRank((int)reader[StringTable.GetString(-489450314)]);
                        livery.SetChannel(reader[StringTable.GetString(-489472188)].ToString());
                        livery.SetDownloadUrl(reader[StringTable.GetString(-489450310)].ToString());
                        // new Version throws on text that is not a valid version string, which
                        // discards every row read so far and returns null.
                        livery.InstalledVersion = new Version(reader[StringTable.GetString(-489450323)].ToString());
                        livery.SetVariant(reader[StringTable.GetString(-489450342)].ToString());
                        livery.SetLiveryCode(reader[StringTable.GetString(-489450356)].ToString());
                        livery.AirlineIcao = reader[StringTable.GetString(-489449614)].ToString();
                        livery.AirlineIata = reader[StringTable.GetString(-489449631)].ToString();
                        livery.Author = reader[StringTable.GetString(-489449636)].ToString();
                        livery.Changelog = reader[StringTable.GetString(-489449663)].ToString();

                        // The TryParse result is ignored; an unknown name leaves engineType at the
                        // enum's default (zero) value, so one bad column does not stop the row.
                        Enum.TryParse<ProductManager.EngineType>(reader[StringTable.GetString(-489450300)].ToString(), out var engineType);
                        livery.SetPackage(engineType);

                        Enum.TryParse<UpdateInfo.TargetPlatform>(reader[StringTable.GetString(-489449675)].ToString(), out var platform);
                        livery.SetPlatform(platform);
                        fList.Add(livery);
                    }
                }
            }

            return fList;
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489449691) + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Reads every livery row without a filter and fills each installer with its latest version,
    /// model and platform, marking it as a Livery pack.
    /// </summary>
    public static List<AddonInstaller> GetAllLiveries()
    {
        try
        {
            var returnList = new List<AddonInstaller>();

            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetString(-489449719);
                command.CommandType = CommandType.Text;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var livery = new AddonInstaller();
                        // Going through ToString and Convert.ToInt32 accepts any column value
                        // whose text is an integer, such as a stored 5 or "5".
                        livery.SetRank(Convert.ToInt32(reader[StringTable.GetString(-489450314)].ToString()));
                        livery.SetChannel(reader[StringTable.GetString(-489472188)].ToString());
                        livery.SetVariant(reader[StringTable.GetString(-489450342)].ToString());
                        livery.SetLiveryCode(reader[StringTable.GetString(-489450356)].ToString());
                        livery.AirlineIcao = reader[StringTable.GetString(-489449614)].ToString();
                        livery.AirlineIata = reader[StringTable.GetString(-489449631)].ToString();
                        livery.Author = reader[StringTable.GetString(-489449636)].ToString();
                        livery.Changelog = reader[StringTable.GetString(-489449663)].ToString();

                        Enum.TryParse<ProductManager.EngineType>(reader[StringTable.GetString(-489450300)].ToString(), out var engineType);
                        livery.SetPackage(engineType);
                        // Version.Parse throws on malformed text, so one bad row makes the method
                        // return null instead of a partial list.
                        livery.SetLatestVersion(Version.Parse(reader[StringTable.GetString(-489450323)].ToString()));

                        Enum.TryParse<UpdateInfo.TargetPlatform>(reader[StringTable.GetString(-489449675)].ToString(), out var platform);
                        livery.SetPlatform(platform);

                        // Strips every occurrence of a string-table marker from the model text,
                        // then parses it ignoring case; a name matching no AircraftType member
                        // leaves the default value.
                        var model = reader[StringTable.GetString(-489450283)].ToString();
                        if (model != null && model.Contains(StringTable.GetString(-489468266)))
                        {
                            model = model.Replace(StringTable.GetString(-489468266), string.Empty);
                        }

                        Enum.TryParse<ProductManager.AircraftType>(model, true, out var aircraftType);
                        livery.SetModel(aircraftType);
                        livery.SetInstaller(ProductManager.PackType.Livery);
                        livery.Remarks = reader[StringTable.GetString(-489450310)].ToString();
                        livery.IsDisabled();
                        returnList.Add(livery);
                    }
                }
            }

            return returnList;
        }
        catch (Exception ex)
        {
            FileLogger.Log(StringTable.GetString(-489449878) + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Runs the list query and returns one ConfigEntry per row: an empty list for an empty table,
    /// or null after any failure, whose full exception text is logged.
    /// </summary>
    public static List<ConfigEntry> GetListItems()
    {
        var items = new List<ConfigEntry>();
        try
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetString(-489450171);
                command.CommandType = CommandType.Text;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var entry = new ConfigEntry();
                        entry.SetId(Convert.ToInt32(reader[StringTable.GetString(-489450202)].ToString()));
                        entry.Title = reader[StringTable.GetString(-489450193)].ToString();
                        entry.SetDescription(reader[StringTable.GetString(-489450221)].ToString());
                        items.Add(entry);
                    }
                }

                // Returning from inside the using blocks still disposes the command and connection
                // before the caller receives the list.
                return items;
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(ex.ToString());
        }

        return null;
    }

    /// <summary>
    /// Reads installed airline packs; every pack is marked installed and typed as AirlinePack,
    /// while its other flags come from the row's columns.
    /// </summary>
    public static List<AirlinePackInstaller> GetAircraftLiveries()
    {
        var packs = new List<AirlinePackInstaller>();
        try
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetString(-489449926);
                command.CommandType = CommandType.Text;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Parsed before the pack exists; an unmatched name leaves the default
                        // AircraftType value, which SetAircraftType later receives.
                        Enum.TryParse<AirlinePackInstaller.AircraftType>(reader[StringTable.GetString(-489449957)].ToString(), out var aircraftType);

                        var pack = new AirlinePackInstaller();
                        pack.SetRank(Convert.ToInt32(reader[StringTable.GetString(-489450202)].ToString()));
                        pack.AirlineIcao = reader[StringTable.GetString(-489449739)].ToString();
                        pack.SetChannel(reader[StringTable.GetString(-489472188)].ToString());
                        pack.SetLatestVersion(Version.Parse(reader[StringTable.GetString(-489479982)].ToString()));
                        pack.SetPriority(Convert.ToInt32(reader[StringTable.GetString(-489449757)].ToString()));
                        pack.SetInstallPath(reader[StringTable.GetString(-489449764)].ToString());
                        pack.SetPackageName(reader[StringTable.GetString(-489449780)].ToString());
                        // Convert.ToBoolean maps a stored number to true when non-zero; a value it
                        // cannot convert throws and ends the loop at this row.
                        pack.SetIsVerified(Convert.ToBoolean(reader[StringTable.GetString(-489449796)]));
                        pack.SetIsInstalled(true);
                        pack.SetIsUpdateAvailable(Convert.ToBoolean(reader[StringTable.GetString(-489449815)]));
                        pack.SetIsEnabled(Convert.ToBoolean(reader[StringTable.GetString(-489449854)]));
                        pack.SetIsLocked(Convert.ToBoolean(reader[StringTable.GetString(-489444995)]));
                        pack.SetIsRequired(Convert.ToBoolean(reader[StringTable.GetString(-489445036)]));
                        pack.SetIsHidden(Convert.ToBoolean(reader[StringTable.GetString(-489445043)]));
                        pack.SetIsFeatured(Convert.ToBoolean(reader[StringTable.GetString(-489445086)]));
                        pack.SetIsPending(Convert.ToBoolean(reader[StringTable.GetString(-489445093)]));
                        pack.SetIsFailed(Convert.ToBoolean(reader[StringTable.GetString(-489444866)]));
                        pack.SetDownloadUrl(reader[StringTable.GetString(-489444907)].ToString());
                        pack.SetChangelog(reader[StringTable.GetString(-489444903)].ToString());
                        pack.SetAircraftType(aircraftType);
                        pack.Author = reader[StringTable.GetString(-489444920)].ToString();
                        pack.SetInstaller(ProductManager.PackType.AirlinePack);

                        Enum.TryParse<UpdateInfo.TargetPlatform>(reader[StringTable.GetString(-489449675)].ToString(), out var platform);
                        pack.SetPlatform(platform);
                        pack.IsDisabled();
                        packs.Add(pack);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.Log(ex.ToString());
        }

        // Unlike the other readers, this returns the list even after an exception, so callers get
        // an empty or partial result rather than null: if the third row fails, the first two packs
        // are returned.
        return packs;
    }

    /// <summary>
    /// Opens a new connection on each call; the caller owns it and must dispose it, as every method
    /// here does with using.
    /// </summary>
    private static SQLiteConnection OpenConnection()
    {
        var databasePath = GetDatabasePath();
        var directory = Path.GetDirectoryName(databasePath);
        // Checking the folder and then the file first reports a missing database as
        // DirectoryNotFoundException or FileNotFoundException, which the callers' catch blocks
        // log.
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            throw new DirectoryNotFoundException(StringTable.GetString(-489444931) + directory);
        }

        if (!File.Exists(databasePath))
        {
            throw new FileNotFoundException(StringTable.GetString(-489444978), databasePath);
        }

        try
        {
            // The connection string is the database path placed between two string-table
            // fragments.
            var connection = new SQLiteConnection(StringTable.GetString(-489445271) + databasePath + StringTable.GetString(-489487688));
            connection.Open();
            return connection;
        }
        catch (SQLiteException ex)
        {
            // Open errors are logged here with the full exception and rethrown, so the calling
            // method's catch logs them a second time.
            FileLogger.Log(StringTable.GetString(-489445308) + ex);
            throw;
        }
    }
}
