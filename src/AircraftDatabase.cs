/*
 * Reads rows from a local SQLite database file under the add-on data root and turns each row into
 * in-memory package or state objects. Each public method opens its own connection through
 * OpenConnection, runs one text command, reads columns by name and maps them onto
 * AircraftInstaller2, SyncState or AircraftPackage objects. OpenConnection checks that the
 * directory and the file exist before opening, so a missing database becomes an exception that the
 * calling method catches and logs. On failure, SearchRecords, GetAllRecords and GetEntries return
 * null, while GetFleet returns the packages it built before the error.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.IO;
internal sealed class AircraftDatabase {
	/// <summary>
	/// The path is the data root plus three fixed segments, normalized. OpenConnection needs the
	/// result to name an existing file inside an existing directory.
	/// </summary>
	private static String GetDatabasePath() {
		return FileUtilities.NormalizePath(Path.Combine(Launcher.AddonManager.GetDataRoot(), ResourceStrings.GetString(-489462281), ResourceStrings.GetString(-489462275), ResourceStrings.GetString(-489450136)));
	}

	/// <summary>
	/// Runs the same query as GetEntries and fills one SyncState per row. Any exception, including
	/// a missing database reported by OpenConnection, is logged by its message and not propagated.
	/// </summary>
	public void LoadEntries() {
		try {
			// The nested try/finally blocks dispose the reader, the command and the connection in
			// reverse order of creation, as the using blocks in the other methods do.
			SQLiteConnection connection=OpenConnection();try {
				SQLiteCommand command=connection.CreateCommand();try {
					command.CommandText=ResourceStrings.GetString(-489450171);
					command.CommandType=CommandType.Text;
					SQLiteDataReader reader=command.ExecuteReader();try {
						while (reader.Read()) {
							// The raw column value is converted here, whereas GetEntries converts
							// its string form.
							SyncState state=new SyncState();state.SetCurrentIndex(Convert.ToInt32(reader[ResourceStrings.GetString(-489450202)]));
							state.Title=reader[ResourceStrings.GetString(-489450193)].ToString();state.SetPath(reader[ResourceStrings.GetString(-489450221)].ToString());
						}
					} finally { if ((reader!=null)) { reader.Dispose(); } }
				} finally { if ((command!=null)) { command.Dispose(); } }
			} finally { if ((connection!=null)) { connection.Dispose(); } }
		} catch (Exception e) {
			Logger.Log(ResourceStrings.GetString(-489450235)+e.Message);
		}
	}

	/// <summary>
	/// The query must be comma-separated with at least five fields. Field 0 is the model, field 4
	/// is the variant, and fields 1 to 3 are ignored. For example, "A,b,c,d,E" searches for model
	/// "A" and variant "E", while "A,b" is logged and gives null. A null query throws inside the
	/// try, so it is logged and also gives null.
	/// </summary>
	public static List<AircraftInstaller2> SearchRecords(String query) {
		List<AircraftInstaller2> result;
		try {
			String[] parts=query.Split(',');
			if (parts.Length<5) {
				Logger.Log(ResourceStrings.GetString(-489450026)+query);result=null;
			} else {
				// When the model field contains a fixed substring, every occurrence is replaced
				// with another fixed string before the model is bound.
				String model=(parts[0].Contains(ResourceStrings.GetString(-489450052)))?parts[0].Replace(ResourceStrings.GetString(-489450052), ResourceStrings.GetString(-489450078)):parts[0];
				String variant=parts[4];
				List<AircraftInstaller2> records=new List<AircraftInstaller2>();
				using (SQLiteConnection connection=OpenConnection())
				using (SQLiteCommand command=connection.CreateCommand()) {
					command.CommandText=ResourceStrings.GetString(-489450072);
					command.CommandType=CommandType.Text;
					// Model and variant go in as command parameters, so commas or quotes inside
					// the fields cannot change the command text.
					command.Parameters.AddWithValue(ResourceStrings.GetString(-489450283), model);
					command.Parameters.AddWithValue(ResourceStrings.GetString(-489450300), variant);
					using (SQLiteDataReader reader=command.ExecuteReader()) {
						while (reader.Read()) {
							AircraftInstaller2 installer=new AircraftInstaller2();
							// The value is unboxed with a direct int cast, so the column's runtime
							// type must be exactly Int32. Otherwise an InvalidCastException ends
							// the whole search and the method returns null.
							installer.SetRevision((int)reader[ResourceStrings.GetString(-489450314)]);
							installer.SetBuildNumber(reader[ResourceStrings.GetString(-489472188)].ToString());
							installer.SetReleaseNote(reader[ResourceStrings.GetString(-489450310)].ToString());
							// The Version constructor throws on a malformed string, and the outer
							// catch then discards every row read so far.
							installer.LatestVersion=new Version(reader[ResourceStrings.GetString(-489450323)].ToString());
							installer.SetAuthor(reader[ResourceStrings.GetString(-489450342)].ToString());
							installer.SetRegistration(reader[ResourceStrings.GetString(-489450356)].ToString());
							installer.AirlineIcao=reader[ResourceStrings.GetString(-489449614)].ToString();
							installer.AirlineIata=reader[ResourceStrings.GetString(-489449631)].ToString();
							installer.Author=reader[ResourceStrings.GetString(-489449636)].ToString();
							// The column is named by the same string as the variant parameter, and
							// its text is parsed into EngineType. When TryParse fails it leaves
							// the enum's default value and does not throw.
							installer.DownloadUrl=reader[ResourceStrings.GetString(-489449663)].ToString();Launcher.AddonManager.EngineType engineType;Enum.TryParse<Launcher.AddonManager.EngineType>(reader[ResourceStrings.GetString(-489450300)].ToString(), out engineType);installer.SetVariant(engineType);
							// An unrecognized platform text likewise leaves the default
							// SimPlatform.
							PackageBase.SimPlatform platform;Enum.TryParse<PackageBase.SimPlatform>(reader[ResourceStrings.GetString(-489449675)].ToString(), out platform);installer.SetPlatform(platform);
							records.Add(installer);
						}
						// The list is assigned only after every row has been read. An exception in
						// the middle of reading therefore yields null, never a partial list.
						result=records;
					}
				}
			}
		} catch (Exception e) {
			Logger.Log(ResourceStrings.GetString(-489449691)+e.Message);result=null;
		}
		return result;
	}

	/// <summary>
	/// Loads every row of a fixed query into AircraftInstaller2 objects, each marked as livery
	/// content. Install is called on each object before it is added to the list.
	/// </summary>
	public static List<AircraftInstaller2> GetAllRecords() {
		List<AircraftInstaller2> result;
		try {
			List<AircraftInstaller2> records=new List<AircraftInstaller2>();
			using (SQLiteConnection connection=OpenConnection())
			using (SQLiteCommand command=connection.CreateCommand()) {
				command.CommandText=ResourceStrings.GetString(-489449719);
				command.CommandType=CommandType.Text;
				using (SQLiteDataReader reader=command.ExecuteReader()) {
					while (reader.Read()) {
						AircraftInstaller2 installer=new AircraftInstaller2();
						// The revision is parsed from the column's string form, so any column type
						// whose text is an integer is accepted.
						installer.SetRevision(Convert.ToInt32(reader[ResourceStrings.GetString(-489450314)].ToString()));
						installer.SetBuildNumber(reader[ResourceStrings.GetString(-489472188)].ToString());
						installer.SetAuthor(reader[ResourceStrings.GetString(-489450342)].ToString());
						installer.SetRegistration(reader[ResourceStrings.GetString(-489450356)].ToString());
						installer.AirlineIcao=reader[ResourceStrings.GetString(-489449614)].ToString();
						installer.AirlineIata=reader[ResourceStrings.GetString(-489449631)].ToString();
						installer.Author=reader[ResourceStrings.GetString(-489449636)].ToString();
						// Version.Parse throws on malformed text, so one bad row makes the method
						// return null.
						installer.DownloadUrl=reader[ResourceStrings.GetString(-489449663)].ToString();Launcher.AddonManager.EngineType engineType;Enum.TryParse<Launcher.AddonManager.EngineType>(reader[ResourceStrings.GetString(-489450300)].ToString(), out engineType);installer.SetVariant(engineType);installer.SetInstalledVersion(Version.Parse(reader[ResourceStrings.GetString(-489450323)].ToString()));
						PackageBase.SimPlatform platform;Enum.TryParse<PackageBase.SimPlatform>(reader[ResourceStrings.GetString(-489449675)].ToString(), out platform);installer.SetPlatform(platform);
						String aircraftName=reader[ResourceStrings.GetString(-489450283)].ToString();
						if (aircraftName!=null) {
							// A fixed substring is stripped from the name before it is parsed into
							// AircraftType.
							if (aircraftName.Contains(ResourceStrings.GetString(-489468266))) {
								aircraftName=aircraftName.Replace(ResourceStrings.GetString(-489468266), string.Empty);
							}
						}
						// The parse ignores case, so a lower-case name still matches its enum
						// member. A name that matches nothing leaves the default AircraftType.
						Launcher.AddonManager.AircraftType aircraftType;Enum.TryParse<Launcher.AddonManager.AircraftType>(aircraftName, true, out aircraftType);installer.SetModel(aircraftType);installer.SetPackType(Launcher.AddonManager.ContentKind.Livery);installer.StatusText=reader[ResourceStrings.GetString(-489450310)].ToString();
						// If Install throws, the remaining rows are skipped and the method returns
						// null.
						installer.Install();records.Add(installer);
					}
					result=records;
				}
			}
		} catch (Exception e) {
			Logger.Log(ResourceStrings.GetString(-489449878)+e.Message);result=null;
		}
		return result;
	}

	/// <summary>
	/// Runs the same query as LoadEntries but returns the SyncState objects. On failure the full
	/// exception text is logged and the method returns null, even if some rows were already read.
	/// </summary>
	public static List<SyncState> GetEntries() {
		List<SyncState> entries=new List<SyncState>();try {
			using (SQLiteConnection connection=OpenConnection())
			using (SQLiteCommand command=connection.CreateCommand()) {
				command.CommandText=ResourceStrings.GetString(-489450171);
				command.CommandType=CommandType.Text;
				using (SQLiteDataReader reader=command.ExecuteReader()) {
					while (reader.Read()) {
						SyncState state=new SyncState();
						state.SetCurrentIndex(Convert.ToInt32(reader[ResourceStrings.GetString(-489450202)].ToString()));
						state.Title=reader[ResourceStrings.GetString(-489450193)].ToString();
						state.SetPath(reader[ResourceStrings.GetString(-489450221)].ToString());
						entries.Add(state);
					}
				}
			}
			// The return sits inside the try, so the list reaches the caller only after every row
			// has been read.
			return entries;
		} catch (Exception e) {
			Logger.Log(e.ToString());
		}
		return null;
	}

	/// <summary>
	/// Maps each row into an AircraftPackage marked as an airline pack. Enabled is set to true
	/// whatever the row holds. After a failure the method still returns a non-null list.
	/// </summary>
	public static List<AircraftPackage> GetFleet() {
		List<AircraftPackage> packages=new List<AircraftPackage>();try {
			using (SQLiteConnection connection=OpenConnection())
			using (SQLiteCommand command=connection.CreateCommand()) {
				command.CommandText=ResourceStrings.GetString(-489449926);
				command.CommandType=CommandType.Text;
				using (SQLiteDataReader reader=command.ExecuteReader()) {
					while (reader.Read()) {
						// The model is parsed first. A name that matches nothing leaves the
						// default model and does not stop the row.
						AircraftPackage.AircraftModel model;Enum.TryParse<AircraftPackage.AircraftModel>(reader[ResourceStrings.GetString(-489449957)].ToString(), out model);
						// The flags use Convert.ToBoolean, so boolean columns and numeric columns
						// (nonzero means true) convert. A value that cannot convert throws, and
						// the loop ends with the packages added so far.
						AircraftPackage package=new AircraftPackage();package.SetRevision(Convert.ToInt32(reader[ResourceStrings.GetString(-489450202)].ToString()));
						package.AirlineIcao=reader[ResourceStrings.GetString(-489449739)].ToString();package.SetBuildNumber(reader[ResourceStrings.GetString(-489472188)].ToString());
						package.SetInstalledVersion(Version.Parse(reader[ResourceStrings.GetString(-489479982)].ToString()));
						package.SetRevision2(Convert.ToInt32(reader[ResourceStrings.GetString(-489449757)].ToString()));
						package.SetBuildNumber2(reader[ResourceStrings.GetString(-489449764)].ToString());package.SetReleaseNote2(reader[ResourceStrings.GetString(-489449780)].ToString());
						package.SetIsRemovable(Convert.ToBoolean(reader[ResourceStrings.GetString(-489449796)]));package.SetIsEnabled(true);
						package.SetIsHidden(Convert.ToBoolean(reader[ResourceStrings.GetString(-489449815)]));
						package.SetIsSelected(Convert.ToBoolean(reader[ResourceStrings.GetString(-489449854)]));
						package.SetIsLocked(Convert.ToBoolean(reader[ResourceStrings.GetString(-489444995)]));
						package.SetIsOptional(Convert.ToBoolean(reader[ResourceStrings.GetString(-489445036)]));
						package.SetIsPreview(Convert.ToBoolean(reader[ResourceStrings.GetString(-489445043)]));
						package.SetIsDownloaded(Convert.ToBoolean(reader[ResourceStrings.GetString(-489445086)]));
						package.SetIsExtracted(Convert.ToBoolean(reader[ResourceStrings.GetString(-489445093)]));
						package.SetIsPatched(Convert.ToBoolean(reader[ResourceStrings.GetString(-489444866)]));
						package.SetReleaseNote(reader[ResourceStrings.GetString(-489444907)].ToString());package.SetStatusLabel(reader[ResourceStrings.GetString(-489444903)].ToString());package.SetModel(model);
						package.Author=reader[ResourceStrings.GetString(-489444920)].ToString();package.SetPackType(Launcher.AddonManager.ContentKind.AirlinePack);
						// An unrecognized platform text leaves the default SimPlatform.
						PackageBase.SimPlatform platform;Enum.TryParse<PackageBase.SimPlatform>(reader[ResourceStrings.GetString(-489449675)].ToString(), out platform);package.SetPlatform(platform);
						package.Install();packages.Add(package);
					}
				}
			}
		} catch (Exception e) {
			// Only the rows fully processed before the exception are in the returned list.
			Logger.Log(e.ToString());
		}
		return packages;
	}

	/// <summary>
	/// The caller owns the returned open connection and must dispose it. The connection string is a
	/// fixed prefix, then the database path, then a fixed suffix.
	/// </summary>
	private static SQLiteConnection OpenConnection() {
		SQLiteConnection result;
		String databasePath=GetDatabasePath();
		String directory=Path.GetDirectoryName(databasePath);
		// The directory is checked before the file, so a missing folder raises
		// DirectoryNotFoundException with the folder path rather than a file error.
		if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory)) {
			throw new DirectoryNotFoundException(ResourceStrings.GetString(-489444931)+directory);
		}
		if (!File.Exists(databasePath)) {
			throw new FileNotFoundException(ResourceStrings.GetString(-489444978), databasePath);
		}
		try {
			SQLiteConnection connection=new SQLiteConnection(ResourceStrings.GetString(-489445271)+databasePath+ResourceStrings.GetString(-489487688));
			connection.Open();
			result=connection;
		} catch (SQLiteException ex) {
			Logger.Log($"{ResourceStrings.GetString(-489445308)}{ex}");
			// A bare throw rethrows with the original stack trace after the failure has been
			// logged.
			throw;
		}
		return result;
	}
}
