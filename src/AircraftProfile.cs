/*
 * Builds a profile for an aircraft package folder and writes the result back to disk. ImportFolder
 * drives the run and needs this order: TryDetectProduct must succeed first, because it sets the
 * folder name, manufacturer, counts and variant fields through ApplyMatchedKey.
 * ReadAircraftConfigs then reads a config file from each scanned subdirectory. Each later
 * directory overwrites the fields an earlier one set, and the path of the last config found is
 * kept for UpdateConfigFile. Last, either a new profile file is written, or the found config and a
 * version file are edited. All of this state lives in the instance fields, so one instance holds
 * the outcome of its latest import.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

internal sealed class AircraftProfile
{
	/// <summary>
	/// Set by ApplyVariant when a key or type code matches, and falls back to the folder name in
	/// ReadAircraftConfigs only while still empty. It forms the first part of Title.
	/// </summary>
	private string displayName;

	/// <summary>
	/// Written as-is into both the profile file and a new version file, and into an existing
	/// version file when backups are enabled. It defaults to 1 unless a setter changes it.
	/// </summary>
	private int formatVersion = 1;

	private int minorVersion;

	/// <summary>
	/// Only gates one thing: whether WriteVersionFile rewrites the two version values inside a
	/// version file that already exists.
	/// </summary>
	private bool backupEnabled;

	/// <summary>
	/// ApplyMatchedKey sets this to a fixed prefix followed by the matched key. WriteVersionFile
	/// strips that prefix again to derive its name tokens, and ImportFolder writes nothing while
	/// this is null or empty.
	/// </summary>
	private string folderName;

	private string title;

	/// <summary>
	/// Starts empty but is overwritten with the config code for every directory whose config file
	/// exists.
	/// </summary>
	private string description = string.Empty;

	private string subtitle;

	private string notes = string.Empty;

	/// <summary>
	/// The value ReadConfigValue returns for the code key. It can be null when no line matches, and
	/// ImportFolder then skips all output.
	/// </summary>
	private string code;

	private string alias;

	private string category;

	/// <summary>
	/// Written as a bare number into the profile file; nothing in this class changes it from 2
	/// apart from its setter.
	/// </summary>
	private int loadOrder = 2;

	private string sourceUrl = ResourceStrings.GetString(-489480301);

	private string logoPath = ResourceStrings.GetString(-489480316);

	private string shortName;

	private string iconPath = ResourceStrings.GetString(-489480309);

	private string location = ResourceStrings.GetString(-489480607);

	/// <summary>
	/// These numeric defaults reach the profile file unchanged unless a caller uses the setters;
	/// the import itself never assigns them.
	/// </summary>
	private int capacity = 39000;

	private int range = 3500;

	private int weight = 7;

	private int ceiling = 5300;

	private string atcId;

	private string atcAirline;

	private string callsign = ResourceStrings.GetString(-489480613);

	/// <summary>
	/// Stays 0 unless set externally; it is written bare into the profile file.
	/// </summary>
	private int priority;

	private string registration = ResourceStrings.GetString(-489480639);

	private string identifier;

	private int engineCount = 1;

	private int seatCount;

	private int crewCount;

	private string variant = ResourceStrings.GetString(-489480316);

	private string tailPrefix = ResourceStrings.GetString(-489480645);

	private string tailSuffix = ResourceStrings.GetString(-489480686);

	private string manufacturer = ResourceStrings.GetString(-489480316);

	private string model = ResourceStrings.GetString(-489480301);

	/// <summary>
	/// Set to 1 by TryDetectProduct when the matched key contains one of two markers. It feeds the
	/// INI write and, when the tank flag is not 1, the type label in WriteVersionFile.
	/// </summary>
	private int wingCount;

	/// <summary>
	/// Set to 1 together with wingCount when the matched key contains the second marker. In
	/// WriteVersionFile a value of 1 takes precedence over wingCount when the type label is picked.
	/// </summary>
	private int tankCapacity;

	private string family;

	private string engineType = ResourceStrings.GetString(-489480689);

	private string fuelType = ResourceStrings.GetString(-489480462);

	private int doorCount = 1;

	private string airframe;

	/// <summary>
	/// Written with default double formatting, so 477.0 appears as 477. Fractional values use the
	/// current culture's decimal separator.
	/// </summary>
	private double massRatio = 477.0;

	/// <summary>
	/// Held only through GetLivery and SetLivery; the import never touches it.
	/// </summary>
	private LiveryInfo livery;

	/// <summary>
	/// ReadAircraftConfigs parses a value from the config, but later in the same iteration replaces
	/// it with 1 or 0 based on the logo path. The stored value therefore reflects the logo check.
	/// </summary>
	private int slotCount;

	/// <summary>
	/// TryDetectProduct overwrites this with a manufacturer-like value when a key matches. Its
	/// initializer is used only when detection never reaches those branches.
	/// </summary>
	private string primaryCode = ResourceStrings.GetString(-489480316);

	private string secondaryCode = ResourceStrings.GetString(-489480474);

	private int passengerCount = 2;

	private string modelName = ResourceStrings.GetString(-489480469);

	/// <summary>
	/// Read from each config file. It selects which ApplyVariant arguments apply, both in
	/// ReadAircraftConfigs and in the series helpers called during detection.
	/// </summary>
	private string typeCode;

	/// <summary>
	/// Path of the last existing config file seen by ReadAircraftConfigs. UpdateConfigFile edits
	/// exactly this file and refuses to run while it is empty or missing on disk.
	/// </summary>
	private string configFilePath;

	public string DisplayName
	{
		get
		{
			return displayName;
		}
		set
		{
			displayName = value;
		}
	}

	public int GetFormatVersion()
	{
		return formatVersion;
	}

	public void SetFormatVersion(int value)
	{
		formatVersion = value;
	}

	public int GetMinorVersion()
	{
		return minorVersion;
	}

	public void SetMinorVersion(int value)
	{
		minorVersion = value;
	}

	public bool GetBackupEnabled()
	{
		return backupEnabled;
	}

	public void SetBackupEnabled(bool value)
	{
		backupEnabled = value;
	}

	public string GetFolderName()
	{
		return folderName;
	}

	public void SetFolderName(string value)
	{
		folderName = value;
	}

	public string Title
	{
		get
		{
			return title;
		}
		set
		{
			title = value;
		}
	}

	public string GetDescription()
	{
		return description;
	}

	public void SetDescription(string value)
	{
		description = value;
	}

	public string GetSubtitle()
	{
		return subtitle;
	}

	public void SetSubtitle(string value)
	{
		subtitle = value;
	}

	public string GetNotes()
	{
		return notes;
	}

	public void SetNotes(string value)
	{
		notes = value;
	}

	public string GetCode()
	{
		return code;
	}

	public void SetCode(string value)
	{
		code = value;
	}

	public string GetAlias()
	{
		return alias;
	}

	public void SetAlias(string value)
	{
		alias = value;
	}

	public string GetCategory()
	{
		return category;
	}

	public void SetCategory(string value)
	{
		category = value;
	}

	public int GetLoadOrder()
	{
		return loadOrder;
	}

	public void SetLoadOrder(int value)
	{
		loadOrder = value;
	}

	public string GetSourceUrl()
	{
		return sourceUrl;
	}

	public void SetSourceUrl(string value)
	{
		sourceUrl = value;
	}

	public string GetLogoPath()
	{
		return logoPath;
	}

	public void SetLogoPath(string value)
	{
		logoPath = value;
	}

	public string GetShortName()
	{
		return shortName;
	}

	public void SetShortName(string value)
	{
		shortName = value;
	}

	public string GetIconPath()
	{
		return iconPath;
	}

	public void SetIconPath(string value)
	{
		iconPath = value;
	}

	public string GetLocation()
	{
		return location;
	}

	public void SetLocation(string value)
	{
		location = value;
	}

	public int GetCapacity()
	{
		return capacity;
	}

	public void SetCapacity(int value)
	{
		capacity = value;
	}

	public int GetRange()
	{
		return range;
	}

	public void SetRange(int value)
	{
		range = value;
	}

	public int GetWeight()
	{
		return weight;
	}

	public void SetWeight(int value)
	{
		weight = value;
	}

	public int GetCeiling()
	{
		return ceiling;
	}

	public void SetCeiling(int value)
	{
		ceiling = value;
	}

	public string AtcId
	{
		get
		{
			return atcId;
		}
		set
		{
			atcId = value;
		}
	}

	public string AtcAirline
	{
		get
		{
			return atcAirline;
		}
		set
		{
			atcAirline = value;
		}
	}

	public string GetCallsign()
	{
		return callsign;
	}

	public void SetCallsign(string value)
	{
		callsign = value;
	}

	public int GetPriority()
	{
		return priority;
	}

	public void SetPriority(int value)
	{
		priority = value;
	}

	public string GetRegistration()
	{
		return registration;
	}

	public void SetRegistration(string value)
	{
		registration = value;
	}

	public string GetIdentifier()
	{
		return identifier;
	}

	public void SetIdentifier(string value)
	{
		identifier = value;
	}

	public int GetEngineCount()
	{
		return engineCount;
	}

	public void SetEngineCount(int value)
	{
		engineCount = value;
	}

	public int GetSeatCount()
	{
		return seatCount;
	}

	public void SetSeatCount(int value)
	{
		seatCount = value;
	}

	public int GetCrewCount()
	{
		return crewCount;
	}

	public void SetCrewCount(int value)
	{
		crewCount = value;
	}

	public string Variant
	{
		get
		{
			return variant;
		}
		set
		{
			variant = value;
		}
	}

	public string GetTailPrefix()
	{
		return tailPrefix;
	}

	public void SetTailPrefix(string value)
	{
		tailPrefix = value;
	}

	public string GetTailSuffix()
	{
		return tailSuffix;
	}

	public void SetTailSuffix(string value)
	{
		tailSuffix = value;
	}

	public string GetManufacturer()
	{
		return manufacturer;
	}

	public void SetManufacturer(string value)
	{
		manufacturer = value;
	}

	public string GetModel()
	{
		return model;
	}

	public void SetModel(string value)
	{
		model = value;
	}

	public int GetWingCount()
	{
		return wingCount;
	}

	public void SetWingCount(int value)
	{
		wingCount = value;
	}

	public int GetTankCapacity()
	{
		return tankCapacity;
	}

	public void SetTankCapacity(int value)
	{
		tankCapacity = value;
	}

	public string GetFamily()
	{
		return family;
	}

	public void SetFamily(string value)
	{
		family = value;
	}

	public string GetEngineType()
	{
		return engineType;
	}

	public void SetEngineType(string value)
	{
		engineType = value;
	}

	public string GetFuelType()
	{
		return fuelType;
	}

	public void SetFuelType(string value)
	{
		fuelType = value;
	}

	public int GetDoorCount()
	{
		return doorCount;
	}

	public void SetDoorCount(int value)
	{
		doorCount = value;
	}

	public string GetAirframe()
	{
		return airframe;
	}

	public void SetAirframe(string value)
	{
		airframe = value;
	}

	public double GetMassRatio()
	{
		return massRatio;
	}

	public void SetMassRatio(double value)
	{
		massRatio = value;
	}

	public LiveryInfo GetLivery()
	{
		return livery;
	}

	public void SetLivery(LiveryInfo value)
	{
		livery = value;
	}

	public int GetSlotCount()
	{
		return slotCount;
	}

	public void SetSlotCount(int value)
	{
		slotCount = value;
	}

	public string PrimaryCode
	{
		get
		{
			return primaryCode;
		}
		set
		{
			primaryCode = value;
		}
	}

	public string SecondaryCode
	{
		get
		{
			return secondaryCode;
		}
		set
		{
			secondaryCode = value;
		}
	}

	public int GetPassengerCount()
	{
		return passengerCount;
	}

	public void SetPassengerCount(int value)
	{
		passengerCount = value;
	}

	public string ModelName
	{
		get
		{
			return modelName;
		}
		set
		{
			modelName = value;
		}
	}

	/// <summary>
	/// The series helpers read this during TryDetectProduct, which runs before ReadAircraftConfigs
	/// assigns it. On a fresh instance they therefore see null or whatever an earlier import or
	/// setter left.
	/// </summary>
	public string TypeCode
	{
		get
		{
			return typeCode;
		}
		set
		{
			typeCode = value;
		}
	}

	/// <summary>
	/// Runs one import. It detects the product, reads the configs, then writes output only when
	/// both a code and a folder name were found. When updateExisting is true it edits files in
	/// place; otherwise it writes a fresh profile file.
	/// </summary>
	public void ImportFolder(string folder, bool updateExisting)
	{
		// Detection must come first: it fills the folder name and variant fields that the config
		// pass and every writer depend on. On failure nothing is read or written.
		if (!TryDetectProduct(folder))
		{
			ListenerRegistry.Broadcast(ResourceStrings.GetString(-489480493) + folder);
			return;
		}
		ReadAircraftConfigs(folder, updateExisting);
		// The code comes from the last config read and the folder name from detection. If either
		// is missing, the method ends silently apart from any warnings already broadcast.
		if (!string.IsNullOrEmpty(GetCode()) && !string.IsNullOrEmpty(GetFolderName()))
		{
			if (updateExisting)
			{
				// The config is edited before the version file is written. A version file that
				// already exists is left alone unless backups are enabled.
				UpdateConfigFile(folder);
				WriteVersionFile(folder);
				Console.WriteLine(ResourceStrings.GetString(-489480555) + GetCode());
			}
			else
			{
				// The profile path joins the folder and a fixed suffix by plain concatenation, so
				// no separator is inserted between them. WriteProfileFile receives false here
				// because this is the else branch.
				WriteProfileFile(folder + ResourceStrings.GetString(-489483931), updateExisting);
				Console.WriteLine(ResourceStrings.GetString(-489483951) + GetCode());
			}
		}
	}

	/// <summary>
	/// Visits every matching subdirectory that has a config file. For each one it reads values,
	/// applies type-code specific names and logos, writes a loader file on fresh imports, and
	/// rebuilds Title. Because the fields are shared, the last matching directory determines the
	/// final profile.
	/// </summary>
	private void ReadAircraftConfigs(string folder, bool updateExisting)
	{
		// Searches recursively, then keeps only directories whose lower-cased path starts with the
		// lower-cased folder joined to a fixed child name. This makes the prefix test
		// case-insensitive. A missing folder makes Directory.GetDirectories throw.
		foreach (string directory in Directory.GetDirectories(folder, ResourceStrings.GetString(-489487749), SearchOption.AllDirectories).Where((string dir) => dir.ToLowerInvariant().StartsWith(Path.Combine(folder, ResourceStrings.GetString(-489480287)).ToLowerInvariant())))
		{
			string configPath = Path.Combine(directory, ResourceStrings.GetString(-489483971));
			// Directories without the config file are skipped quietly, unlike in TryDetectProduct,
			// which reports them.
			if (!File.Exists(configPath))
			{
				continue;
			}
			// Remembered before any value is read, so UpdateConfigFile later targets the last
			// existing config even if some of its keys are absent.
			configFilePath = configPath;
			// Subtitle, description and alias all copy the code read here, so they can be null
			// when the key is missing.
			SetCode(ReadConfigValue(ResourceStrings.GetString(-489480287), configPath));
			SetSubtitle(GetCode());
			SetDescription(GetCode());
			SetAlias(GetCode());
			AtcAirline = ReadConfigValue(ResourceStrings.GetString(-489483990), configPath);
			AtcId = ReadConfigValue(ResourceStrings.GetString(-489484008), configPath);
			SetShortName(ReadConfigValue(ResourceStrings.GetString(-489484019), configPath));
			SetFuelType(ReadConfigValue(ResourceStrings.GetString(-489483784), configPath));
			SetIdentifier(ReadConfigValue(ResourceStrings.GetString(-489483800), configPath));
			SetAirframe(ReadConfigValue(ResourceStrings.GetString(-489483840), configPath));
			// Convert.ToInt32 yields 0 for a null string, and non-numeric text throws
			// FormatException, which the catch maps to 0 as well. For example, "12" gives 12 and
			// "abc" gives 0.
			try
			{
				SetSlotCount(Convert.ToInt32(ReadConfigValue(ResourceStrings.GetString(-489483848), configPath)));
			}
			catch
			{
				SetSlotCount(0);
			}
			// Type code values are compared exactly and the first equal branch wins. A code
			// matching no branch leaves family, manufacturer, display name and logo as detection
			// set them.
			TypeCode = ReadConfigValue(ResourceStrings.GetString(-489483863), configPath);
			string code = TypeCode;
			if (code == ResourceStrings.GetString(-489483898))
				ApplyVariant(ResourceStrings.GetString(-489483371), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483381), ResourceStrings.GetString(-489483675), string.Empty);
			else if (code == ResourceStrings.GetString(-489483895))
				ApplyVariant(ResourceStrings.GetString(-489483632), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483648), ResourceStrings.GetString(-489482886), string.Empty);
			else if (code == ResourceStrings.GetString(-489484168))
				ApplyVariant(ResourceStrings.GetString(-489483686), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483699), ResourceStrings.GetString(-489483737), string.Empty);
			else if (code == ResourceStrings.GetString(-489484181))
				ApplyVariant(ResourceStrings.GetString(-489482925), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489482941), ResourceStrings.GetString(-489482947), string.Empty);
			else if (code == ResourceStrings.GetString(-489484198))
				ApplyVariant(ResourceStrings.GetString(-489483748), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483761), ResourceStrings.GetString(-489483527), string.Empty);
			else if (code == ResourceStrings.GetString(-489484211))
				ApplyVariant(ResourceStrings.GetString(-489483554), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483583), ResourceStrings.GetString(-489483589), string.Empty);
			else if (code == ResourceStrings.GetString(-489484228))
				ApplyVariant(ResourceStrings.GetString(-489482990), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483005), ResourceStrings.GetString(-489482755), string.Empty);
			else if (code == ResourceStrings.GetString(-489484241))
				ApplyVariant(ResourceStrings.GetString(-489483371), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489482798), ResourceStrings.GetString(-489482808), string.Empty);
			else if (code == ResourceStrings.GetString(-489484262))
				ApplyVariant(ResourceStrings.GetString(-489483632), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483018), ResourceStrings.GetString(-489483028), string.Empty);
			else if (code == ResourceStrings.GetString(-489484279))
				ApplyVariant(ResourceStrings.GetString(-489483686), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489482835), ResourceStrings.GetString(-489482877), string.Empty);
			else if (code == ResourceStrings.GetString(-489484060))
				ApplyVariant(ResourceStrings.GetString(-489482925), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483071), ResourceStrings.GetString(-489483097), string.Empty);
			else if (code == ResourceStrings.GetString(-489484077))
				ApplyVariant(ResourceStrings.GetString(-489483748), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483164), ResourceStrings.GetString(-489483174), string.Empty);
			else if (code == ResourceStrings.GetString(-489484082))
				ApplyVariant(ResourceStrings.GetString(-489483554), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483201), ResourceStrings.GetString(-489483243), string.Empty);
			else if (code == ResourceStrings.GetString(-489484099))
				ApplyVariant(ResourceStrings.GetString(-489482990), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483112), ResourceStrings.GetString(-489482370), string.Empty);
			else if (code == ResourceStrings.GetString(-489484120))
				ApplyVariant(ResourceStrings.GetString(-489482413), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482423), ResourceStrings.GetString(-489482464), string.Empty);
			else if (code == ResourceStrings.GetString(-489484136))
				ApplyVariant(ResourceStrings.GetString(-489482247), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482261), ResourceStrings.GetString(-489482302), string.Empty);
			else if (code == ResourceStrings.GetString(-489484152))
				ApplyVariant(ResourceStrings.GetString(-489482340), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482638), ResourceStrings.GetString(-489482643), string.Empty);
			else if (code == ResourceStrings.GetString(-489483400))
				ApplyVariant(ResourceStrings.GetString(-489477854), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477662), ResourceStrings.GetString(-489477667), string.Empty);
			else if (code == ResourceStrings.GetString(-489483416))
				ApplyVariant(ResourceStrings.GetString(-489482489), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482423), ResourceStrings.GetString(-489482464), string.Empty);
			else if (code == ResourceStrings.GetString(-489483432))
				ApplyVariant(ResourceStrings.GetString(-489482312), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482261), ResourceStrings.GetString(-489482302), string.Empty);
			else if (code == ResourceStrings.GetString(-489483448))
				ApplyVariant(ResourceStrings.GetString(-489482724), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482737), ResourceStrings.GetString(-489482522), string.Empty);
			else if (code == ResourceStrings.GetString(-489483464))
				ApplyVariant(ResourceStrings.GetString(-489477710), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477724), ResourceStrings.GetString(-489477729), string.Empty);
			else if (code == ResourceStrings.GetString(-489483480))
				ApplyVariant(ResourceStrings.GetString(-489482250), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482423), ResourceStrings.GetString(-489482464), string.Empty);
			else if (code == ResourceStrings.GetString(-489483496))
				ApplyVariant(ResourceStrings.GetString(-489482326), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482261), ResourceStrings.GetString(-489482302), string.Empty);
			else if (code == ResourceStrings.GetString(-489483512))
				ApplyVariant(ResourceStrings.GetString(-489482583), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482600), ResourceStrings.GetString(-489477773), string.Empty);
			else if (code == ResourceStrings.GetString(-489483272))
				ApplyVariant(ResourceStrings.GetString(-489482340), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482688), ResourceStrings.GetString(-489482696), string.Empty);
			else if (code == ResourceStrings.GetString(-489483287))
				ApplyVariant(ResourceStrings.GetString(-489477854), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477868), ResourceStrings.GetString(-489477876), string.Empty);
			else if (code == ResourceStrings.GetString(-489483322))
				ApplyVariant(ResourceStrings.GetString(-489482724), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482531), ResourceStrings.GetString(-489482571), string.Empty);
			else if (code == ResourceStrings.GetString(-489483337))
				ApplyVariant(ResourceStrings.GetString(-489477710), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489478028), ResourceStrings.GetString(-489478036), string.Empty);
			else if (code == ResourceStrings.GetString(-489483356))
				ApplyVariant(ResourceStrings.GetString(-489482583), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477802), ResourceStrings.GetString(-489477810), string.Empty);
			if (string.IsNullOrEmpty(folder))
			{
				ListenerRegistry.Broadcast(ResourceStrings.GetString(-489478078) + directory + ResourceStrings.GetString(-489478098) + folder);
			}
			// A missing folder name is only reported; processing continues and the loader file
			// still receives the empty or null name.
			if (string.IsNullOrEmpty(GetFolderName()))
			{
				ListenerRegistry.Broadcast($"{ResourceStrings.GetString(-489478078)}{folder}{ResourceStrings.GetString(-489478134)}{GetFolderName()}{ResourceStrings.GetString(-489477911)}");
			}
			// The target child name is a fixed prefix followed directly by the code. With code Q7,
			// the loader directory is the folder joined with that prefix plus Q7.
			string targetFolder = Path.Combine(folder, ResourceStrings.GetString(-489477922) + GetCode());
			if (string.IsNullOrEmpty(folder))
			{
				ListenerRegistry.Broadcast($"{ResourceStrings.GetString(-489478078)}{directory}{ResourceStrings.GetString(-489477949)}{targetFolder}{ResourceStrings.GetString(-489484874)}");
			}
			// A logo path containing a fixed marker selects the alternate loader template and slot
			// count 1; any other logo path selects the standard template and slot count 0.
			if (GetLogoPath().Contains(ResourceStrings.GetString(-489477984)))
			{
				// Loader files are written only on fresh imports, while the slot count is reset on
				// both paths.
				if (!updateExisting)
				{
					WriteLoaderFile(alternate: true, GetFolderName(), targetFolder);
				}
				SetSlotCount(1);
			}
			else
			{
				if (!updateExisting)
				{
					WriteLoaderFile(alternate: false, GetFolderName(), targetFolder);
				}
				SetSlotCount(0);
			}
			// The short name falls back to the code only when the config gave none, so Title
			// always has a second part when a code exists.
			if (string.IsNullOrEmpty(GetShortName()))
			{
				SetShortName(GetCode());
			}
			// Usually ApplyVariant has already filled DisplayName, so this fallback applies only
			// when neither the matched key nor the type code chose a display name.
			if (string.IsNullOrEmpty(DisplayName))
			{
				DisplayName = GetFolderName();
			}
			// Rebuilt for every directory from the current display and short names, so the last
			// directory's values end up in Title.
			Title = DisplayName + ResourceStrings.GetString(-489477975) + GetShortName();
		}
	}

	/// <summary>
	/// Returns true at the first scanned directory whose product file contains one of the keys and
	/// whose match passes a marker check. It applies that key's variant and adjusts manufacturer,
	/// primary code, variant and the two count flags. It returns false after broadcasting when no
	/// directory qualifies.
	/// </summary>
	private bool TryDetectProduct(string folder)
	{
		string[] keys = new string[12]
		{
			ResourceStrings.GetString(-489477985),
			ResourceStrings.GetString(-489478002),
			ResourceStrings.GetString(-489477263),
			ResourceStrings.GetString(-489477265),
			ResourceStrings.GetString(-489477283),
			ResourceStrings.GetString(-489477303),
			ResourceStrings.GetString(-489477337),
			ResourceStrings.GetString(-489477354),
			ResourceStrings.GetString(-489477351),
			ResourceStrings.GetString(-489477129),
			ResourceStrings.GetString(-489477147),
			ResourceStrings.GetString(-489477167)
		};
		// Uses the same recursive, case-insensitive prefix filter as ReadAircraftConfigs, so both
		// passes visit the same set of directories.
		foreach (string item in Directory.GetDirectories(folder, ResourceStrings.GetString(-489487749), SearchOption.AllDirectories).Where((string dir) => dir.ToLowerInvariant().StartsWith(Path.Combine(folder, ResourceStrings.GetString(-489480287)).ToLowerInvariant())))
		{
			// This is a different file from the config file that ReadAircraftConfigs reads.
			string text = Path.Combine(item, ResourceStrings.GetString(-489477169));
			if (!File.Exists(text))
			{
				// A scanned directory without this file is reported and skipped, so a later
				// directory can still match.
				ListenerRegistry.Broadcast(ResourceStrings.GetString(-489477238) + text);
				continue;
			}
			string[] lines = File.ReadAllLines(text);
			// A match is a case-insensitive substring test, so a key embedded inside a longer word
			// on any line still counts.
			string match = keys.FirstOrDefault((string key) => lines.Any((string line) => line.Contains(key, StringComparison.OrdinalIgnoreCase)));
			// A file with none of the keys skips the directory without a message.
			if (match == null)
			{
				continue;
			}
			// ApplyMatchedKey runs first, so the fixed manufacturer, primary code and variant
			// assigned afterwards override what ApplyVariant set.
			if (match.Contains(ResourceStrings.GetString(-489483388)))
			{
				ApplyMatchedKey(match);
				PrimaryCode = ResourceStrings.GetString(-489483388);
				SetManufacturer(ResourceStrings.GetString(-489483388));
				Variant = ResourceStrings.GetString(-489483388);
				if (match.Contains(ResourceStrings.GetString(-489477187)))
				{
					SetWingCount(1);
				}
				// This second marker overrides the first: both flags become 1, and the primary
				// code, manufacturer and variant switch to another value set.
				if (match.Contains(ResourceStrings.GetString(-489477214)))
				{
					SetWingCount(1);
					SetTankCapacity(1);
					PrimaryCode = ResourceStrings.GetString(-489482430);
					SetManufacturer(ResourceStrings.GetString(-489482430));
					Variant = ResourceStrings.GetString(-489477208);
				}
				return true;
			}
			// A key that contains neither family marker is ignored, and the search moves on to the
			// next directory.
			if (!match.Contains(ResourceStrings.GetString(-489480316)))
			{
				continue;
			}
			// In this branch the primary code and variant keep their earlier values unless the
			// second marker matches.
			ApplyMatchedKey(match);
			if (match.Contains(ResourceStrings.GetString(-489477187)))
			{
				SetWingCount(1);
			}
			if (match.Contains(ResourceStrings.GetString(-489477214)))
			{
				SetWingCount(1);
				SetTankCapacity(1);
				PrimaryCode = ResourceStrings.GetString(-489482353);
				SetManufacturer(ResourceStrings.GetString(-489482353));
				Variant = ResourceStrings.GetString(-489477221);
			}
			return true;
		}
		// Reached only after every directory failed, whether through a missing file, no key or no
		// marker.
		ListenerRegistry.Broadcast(ResourceStrings.GetString(-489477523) + folder);
		return false;
	}

	/// <summary>
	/// Sets the folder name from the key, then picks variant values. Each of the twelve detection
	/// keys has a branch: the first four call ApplyVariant directly, and the rest defer to a series
	/// helper that chooses by TypeCode.
	/// </summary>
	private void ApplyMatchedKey(string key)
	{
		// The folder name is stored before the null check, so even a null key leaves the prefix as
		// the folder name.
		SetFolderName(ResourceStrings.GetString(-489477567) + key);
		if (key == null)
		{
			return;
		}
		if (key == ResourceStrings.GetString(-489477985))
		{
			// Keys with direct branches pass an empty logo, so ApplyVariant falls back to the
			// manufacturer value for the logo path.
			ApplyVariant(ResourceStrings.GetString(-489477581), ResourceStrings.GetString(-489480316), ResourceStrings.GetString(-489477598), string.Empty, string.Empty);
		}
		else if (key == ResourceStrings.GetString(-489478002))
		{
			ApplyVariant(ResourceStrings.GetString(-489477390), ResourceStrings.GetString(-489480316), ResourceStrings.GetString(-489477406), string.Empty, string.Empty);
		}
		else if (key == ResourceStrings.GetString(-489477263))
		{
			ApplyVariant(ResourceStrings.GetString(-489477581), ResourceStrings.GetString(-489480316), ResourceStrings.GetString(-489477604), string.Empty, string.Empty);
		}
		else if (key == ResourceStrings.GetString(-489477265))
		{
			ApplyVariant(ResourceStrings.GetString(-489477390), ResourceStrings.GetString(-489480316), ResourceStrings.GetString(-489477412), string.Empty, string.Empty);
		}
		else if (key == ResourceStrings.GetString(-489477283) || key == ResourceStrings.GetString(-489477147))
		{
			// Two keys share each series helper; the helper decides by TypeCode, so different type
			// codes can give different results for the same key.
			ApplySecondSeriesVariant();
		}
		else if (key == ResourceStrings.GetString(-489477303) || key == ResourceStrings.GetString(-489477167))
		{
			ApplyThirdSeriesVariant();
		}
		else if (key == ResourceStrings.GetString(-489477337) || key == ResourceStrings.GetString(-489477354) || key == ResourceStrings.GetString(-489477351) || key == ResourceStrings.GetString(-489477129))
		{
			ApplyFirstSeriesVariant();
		}
	}

	/// <summary>
	/// Sets family, manufacturer, display name and logo path in one step, so a later call fully
	/// replaces an earlier one. An empty or null logo value becomes the manufacturer value.
	/// </summary>
	private void ApplyVariant(string familyValue, string manufacturerValue, string displayNameValue, string logoPathValue, string extra)
	{
		SetFamily(familyValue);
		SetManufacturer(manufacturerValue);
		DisplayName = displayNameValue;
		if (string.IsNullOrEmpty(logoPathValue))
		{
			logoPathValue = manufacturerValue;
		}
		SetLogoPath(logoPathValue);
	}

	/// <summary>
	/// Has no default branch: an unmatched TypeCode, including null, leaves the fields unchanged.
	/// </summary>
	private void ApplySecondSeriesVariant()
	{
		string code = TypeCode;
		if (code == ResourceStrings.GetString(-489484120))
		{
			ApplyVariant(ResourceStrings.GetString(-489482413), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482423), ResourceStrings.GetString(-489482464), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484152))
		{
			ApplyVariant(ResourceStrings.GetString(-489482340), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482638), ResourceStrings.GetString(-489482643), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483416))
		{
			ApplyVariant(ResourceStrings.GetString(-489482489), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482423), ResourceStrings.GetString(-489482464), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483448))
		{
			ApplyVariant(ResourceStrings.GetString(-489482724), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482737), ResourceStrings.GetString(-489482522), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483480))
		{
			ApplyVariant(ResourceStrings.GetString(-489482250), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482423), ResourceStrings.GetString(-489482464), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483512))
		{
			ApplyVariant(ResourceStrings.GetString(-489482583), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482600), ResourceStrings.GetString(-489477773), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483272))
		{
			ApplyVariant(ResourceStrings.GetString(-489482340), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482688), ResourceStrings.GetString(-489482696), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483322))
		{
			ApplyVariant(ResourceStrings.GetString(-489482724), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489482531), ResourceStrings.GetString(-489482571), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483356))
		{
			ApplyVariant(ResourceStrings.GetString(-489482583), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477802), ResourceStrings.GetString(-489477810), string.Empty);
		}
	}

	/// <summary>
	/// Also has no default branch. It mirrors the ReadAircraftConfigs chain, but for two codes the
	/// family argument differs; since the config pass runs later with a matching type code, its
	/// family value is the one that remains.
	/// </summary>
	private void ApplyFirstSeriesVariant()
	{
		string code = TypeCode;
		if (code == ResourceStrings.GetString(-489483898))
		{
			ApplyVariant(ResourceStrings.GetString(-489483371), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483381), ResourceStrings.GetString(-489483675), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483895))
		{
			ApplyVariant(ResourceStrings.GetString(-489483632), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483648), ResourceStrings.GetString(-489482886), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484168))
		{
			ApplyVariant(ResourceStrings.GetString(-489483686), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483699), ResourceStrings.GetString(-489483737), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484181))
		{
			ApplyVariant(ResourceStrings.GetString(-489482925), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489482941), ResourceStrings.GetString(-489482947), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484198))
		{
			ApplyVariant(ResourceStrings.GetString(-489483748), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483761), ResourceStrings.GetString(-489483527), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484211))
		{
			ApplyVariant(ResourceStrings.GetString(-489483554), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483583), ResourceStrings.GetString(-489483589), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484228))
		{
			ApplyVariant(ResourceStrings.GetString(-489482990), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483005), ResourceStrings.GetString(-489482755), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484241))
		{
			ApplyVariant(ResourceStrings.GetString(-489483371), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489482798), ResourceStrings.GetString(-489482808), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484262))
		{
			ApplyVariant(ResourceStrings.GetString(-489483632), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483018), ResourceStrings.GetString(-489483028), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484279))
		{
			ApplyVariant(ResourceStrings.GetString(-489483686), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489482835), ResourceStrings.GetString(-489482877), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484060))
		{
			ApplyVariant(ResourceStrings.GetString(-489477467), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483071), ResourceStrings.GetString(-489483097), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484077))
		{
			ApplyVariant(ResourceStrings.GetString(-489483748), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483164), ResourceStrings.GetString(-489483174), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484082))
		{
			ApplyVariant(ResourceStrings.GetString(-489477454), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483201), ResourceStrings.GetString(-489483243), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489484099))
		{
			ApplyVariant(ResourceStrings.GetString(-489482990), ResourceStrings.GetString(-489483388), ResourceStrings.GetString(-489483112), ResourceStrings.GetString(-489482370), string.Empty);
		}
	}

	/// <summary>
	/// Unlike the other two series helpers, it always applies something: the else branch repeats
	/// the arguments of the second branch.
	/// </summary>
	private void ApplyThirdSeriesVariant()
	{
		string code = TypeCode;
		if (code == ResourceStrings.GetString(-489484136))
		{
			ApplyVariant(ResourceStrings.GetString(-489482247), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482261), ResourceStrings.GetString(-489482302), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483400))
		{
			ApplyVariant(ResourceStrings.GetString(-489477854), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477662), ResourceStrings.GetString(-489477667), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483432))
		{
			ApplyVariant(ResourceStrings.GetString(-489482312), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482261), ResourceStrings.GetString(-489482302), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483464))
		{
			ApplyVariant(ResourceStrings.GetString(-489477710), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477724), ResourceStrings.GetString(-489477729), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483496))
		{
			ApplyVariant(ResourceStrings.GetString(-489482326), ResourceStrings.GetString(-489482430), ResourceStrings.GetString(-489482261), ResourceStrings.GetString(-489482302), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483287))
		{
			ApplyVariant(ResourceStrings.GetString(-489477854), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477868), ResourceStrings.GetString(-489477876), string.Empty);
		}
		else if (code == ResourceStrings.GetString(-489483337))
		{
			ApplyVariant(ResourceStrings.GetString(-489477710), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489478028), ResourceStrings.GetString(-489478036), string.Empty);
		}
		else
		{
			ApplyVariant(ResourceStrings.GetString(-489477854), ResourceStrings.GetString(-489482353), ResourceStrings.GetString(-489477662), ResourceStrings.GetString(-489477667), string.Empty);
		}
	}

	/// <summary>
	/// Deletes any existing file, then builds the profile text in memory and writes it in one call.
	/// String values are wrapped with a shared closing suffix, while numbers and a few values are
	/// written bare.
	/// </summary>
	private void WriteProfileFile(string path, bool updateExisting)
	{
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-489477488));
		stringBuilder.AppendLine();
		// Both version numbers follow the header, each on its own line.
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477504)}{GetFormatVersion()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476747)}{GetMinorVersion()}");
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(ResourceStrings.GetString(-489476762));
		// The folder name line uses one of two prefixes depending on the mode.
		if (updateExisting)
		{
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476780)}{GetFolderName()}{ResourceStrings.GetString(-489476785)}");
		}
		else
		{
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476809)}{GetFolderName()}{ResourceStrings.GetString(-489476785)}");
		}
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(ResourceStrings.GetString(-489476819));
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476838)}{Title}{ResourceStrings.GetString(-489476785)}");
		// In update mode, only the description is emitted plus four fixed lines; otherwise
		// subtitle, notes, code and alias are written as well.
		if (updateExisting)
		{
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476852)}{GetDescription()}");
			stringBuilder.AppendLine(ResourceStrings.GetString(-489476623));
			stringBuilder.AppendLine(ResourceStrings.GetString(-489476638));
			stringBuilder.AppendLine(ResourceStrings.GetString(-489476649));
			stringBuilder.AppendLine(ResourceStrings.GetString(-489476666));
		}
		else
		{
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476663)}{GetDescription()}{ResourceStrings.GetString(-489476785)}");
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476677)}{GetSubtitle()}{ResourceStrings.GetString(-489476785)}");
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476691)}{GetNotes()}{ResourceStrings.GetString(-489476785)}");
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476705)}{GetCode()}{ResourceStrings.GetString(-489476785)}");
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476721)}{GetAlias()}{ResourceStrings.GetString(-489476785)}");
		}
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476993)}{GetCategory()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477013)}{GetLoadOrder()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477052)}{GetSourceUrl()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477060)}{GetLogoPath()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477076)}{GetShortName()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477095)}{GetIconPath()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476875)}{GetLocation()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476895)}{GetCapacity()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476923)}{GetRange()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476943)}{GetWeight()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476948)}{GetCeiling()}");
		// These fields are read from the config and can be null, which interpolation renders as
		// empty text.
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476987)}{AtcId}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476236)}{AtcAirline}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476256)}{GetCallsign()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476282)}{GetPriority()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476297)}{GetRegistration()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476307)}{GetIdentifier()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476349)}{GetEngineCount()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476101)}{GetSeatCount()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476137)}{GetCrewCount()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476149)}{Variant}");
		// Tail prefix and suffix appear only on fresh writes.
		if (!updateExisting)
		{
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476162)}{GetTailPrefix()}");
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476181)}{GetTailSuffix()}");
		}
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476217)}{GetManufacturer()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476492)}{GetModel()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476508)}{PrimaryCode}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476520)}{SecondaryCode}");
		stringBuilder.AppendLine(ResourceStrings.GetString(-489476559));
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476588)}{GetPassengerCount()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476595)}{ModelName}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476355)}{GetWingCount()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476374)}{GetTankCapacity()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476399)}{GetFamily()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476405)}{GetEngineType()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476443)}{GetFuelType()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476462)}{GetDoorCount()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476475)}{GetAirframe()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479814)}{GetMassRatio()}");
		// The identifier appears twice in the file, once here and once earlier, each under a
		// different label.
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479850)}{GetIdentifier()}");
		// These trailing lines reuse family and tank capacity and are produced only in update
		// mode.
		if (updateExisting)
		{
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479870)}{GetFamily()}{ResourceStrings.GetString(-489479899)}");
			stringBuilder.AppendLine(ResourceStrings.GetString(-489479913));
			stringBuilder.AppendLine(ResourceStrings.GetString(-489479694));
			stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479737)}{GetTankCapacity()}");
		}
		// File.WriteAllText writes UTF-8 without a byte order mark.
		File.WriteAllText(path, stringBuilder.ToString());
	}

	/// <summary>
	/// Removes a fixed file in the package folder, then writes five values into the config found
	/// during the scan. The deletion happens before the config check, so it occurs even when the
	/// method then returns early.
	/// </summary>
	private void UpdateConfigFile(string folder)
	{
		string path = Path.Combine(folder, ResourceStrings.GetString(-489479736));
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		// configFilePath is set only when ReadAircraftConfigs found an existing config. Without
		// one, a message naming the code and folder is broadcast and nothing is written.
		if (string.IsNullOrEmpty(configFilePath) || !File.Exists(configFilePath))
		{
			ListenerRegistry.Broadcast($"{ResourceStrings.GetString(-489479769)}{GetCode()}{ResourceStrings.GetString(-489480075)}{folder}{ResourceStrings.GetString(-489480072)}");
			return;
		}
		IniFile iniFile = new IniFile(configFilePath);
		// Every call passes the same third argument, and the count flags are written as their
		// integer text, such as "1" or "0".
		iniFile.WriteValue(ResourceStrings.GetString(-489480122), GetFolderName(), ResourceStrings.GetString(-489480141));
		iniFile.WriteValue(ResourceStrings.GetString(-489480156), GetManufacturer(), ResourceStrings.GetString(-489480141));
		iniFile.WriteValue(ResourceStrings.GetString(-489480172), GetFamily(), ResourceStrings.GetString(-489480141));
		iniFile.WriteValue(ResourceStrings.GetString(-489480191), GetWingCount().ToString(), ResourceStrings.GetString(-489480141));
		iniFile.WriteValue(ResourceStrings.GetString(-489477214), GetTankCapacity().ToString(), ResourceStrings.GetString(-489480141));
	}

	/// <summary>
	/// If the version file exists, only the two version values are rewritten, and only when backups
	/// are enabled; otherwise it is left untouched. A new file is composed from the ATC values, the
	/// identifier and a derived name.
	/// </summary>
	private void WriteVersionFile(string folder)
	{
		string path = Path.Combine(folder, ResourceStrings.GetString(-489479951));
		if (File.Exists(path))
		{
			if (GetBackupEnabled())
			{
				IniFile iniFile = new IniFile(path);
				iniFile.WriteValue(ResourceStrings.GetString(-489479954), GetFormatVersion().ToString(), ResourceStrings.GetString(-489479982));
				iniFile.WriteValue(ResourceStrings.GetString(-489479996), GetMinorVersion().ToString(), ResourceStrings.GetString(-489479982));
				ListenerRegistry.Broadcast($"{ResourceStrings.GetString(-489479992)}{GetFormatVersion()}{ResourceStrings.GetString(-489484874)}{GetMinorVersion()}{ResourceStrings.GetString(-489480046)}{folder}{ResourceStrings.GetString(-489485256)}");
			}
			return;
		}
		// A new file needs the folder name, because the derived name comes from it.
		if (string.IsNullOrEmpty(GetFolderName()))
		{
			ListenerRegistry.Broadcast(ResourceStrings.GetString(-489480037) + folder + ResourceStrings.GetString(-489479320));
			return;
		}
		// Removes the prefix that ApplyMatchedKey added, leaving the matched key text.
		string folderName = GetFolderName().Replace(ResourceStrings.GetString(-489477567), string.Empty).Trim();
		// Splits on spaces and hyphens with empty entries dropped, then takes the first token. For
		// "Alpha-Beta Gamma" the result is "Alpha"; a fixed value is used when no token is
		// returned.
		string firstToken = ArrayHelpers.FirstOrDefault(folderName.Split(new char[2]
		{
			'\u0020',
			'-'
		}, StringSplitOptions.RemoveEmptyEntries)) ?? ResourceStrings.GetString(-489483388);
		// Splits on spaces only, so "Alpha-Beta Gamma" gives "Gamma".
		string lastToken = (folderName.Split(' ').LastOrDefault() ?? GetFamily()) ?? string.Empty;
		// A tank flag of 1 wins. Otherwise a wing flag of 1 picks the second label, and anything
		// else picks a third.
		string typeLabel = ((GetTankCapacity() == 1) ? ResourceStrings.GetString(-489477214) : ((GetWingCount() == 1) ? ResourceStrings.GetString(-489477187) : ResourceStrings.GetString(-489479351)));
		// Joins the three parts with the same separator, such as Alpha, separator, Gamma,
		// separator, label.
		string composedName = $"{firstToken}{ResourceStrings.GetString(-489479361)}{lastToken}{ResourceStrings.GetString(-489479361)}{typeLabel}";
		// Picks the short name, then Title, then the code, taking the first that is not blank.
		string displayName = (string.IsNullOrWhiteSpace(GetShortName()) ? (string.IsNullOrWhiteSpace(Title) ? GetCode() : Title) : GetShortName());
		StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-489479385));
		stringBuilder.AppendLine();
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479401)}{GetFormatVersion()}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479418)}{GetMinorVersion()}");
		stringBuilder.AppendLine();
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479415)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479175)}{displayName}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479192)}{AtcAirline}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479230)}{GetIdentifier()}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(ResourceStrings.GetString(-489479235));
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479252)}{AtcId}{ResourceStrings.GetString(-489476785)}");
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(ResourceStrings.GetString(-489479267));
		stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479285)}{composedName}{ResourceStrings.GetString(-489476785)}");
		File.WriteAllText(path, stringBuilder.ToString());
		// The broadcast repeats the chosen display name, both version numbers and the composed
		// name.
		ListenerRegistry.Broadcast($"{ResourceStrings.GetString(-489479581)}{displayName}{ResourceStrings.GetString(-489479613)}{GetFormatVersion()}{ResourceStrings.GetString(-489484874)}{GetMinorVersion()}{ResourceStrings.GetString(-489479607)}{composedName}{ResourceStrings.GetString(-489476785)}");
	}

	/// <summary>
	/// Returns the text after the first '=' on the first line that contains the adjusted key and
	/// does not start with a fixed prefix. It returns null when the file exists but no line
	/// matches, and an empty string when the file is missing. The key is matched as a substring
	/// anywhere in the line.
	/// </summary>
	public static string ReadConfigValue(string key, string path)
	{
		string result = null;
		// A fixed suffix is appended to the key before matching, and a fixed substring inside it
		// is then replaced.
		key += ResourceStrings.GetString(-489487712);
		if (key.Contains(ResourceStrings.GetString(-489479648)))
		{
			key = key.Replace(ResourceStrings.GetString(-489479648), ResourceStrings.GetString(-489487712));
		}
		if (File.Exists(path))
		{
			StreamReader streamReader = new StreamReader(path);
			// Reads until either a line matches or the end of the file is reached; both paths
			// leave through the break.
			while (true)
			{
				string text = streamReader.ReadLine();
				if (text != null)
				{
					if (!text.Contains(key) || text.StartsWith(ResourceStrings.GetString(-489479639)))
					{
						continue;
					}
					result = text;
					// Splitting with a count of 2 keeps any later '=' in the value, so "k = a=b"
					// yields "a=b". A matched line must contain '=', or the [1] index throws.
					result = result.Split(new char[1] { '=' }, 2)[1].Trim();
				}
				break;
			}
			streamReader.Close();
			return result;
		}
		result = string.Empty;
		return result;
	}

	/// <summary>
	/// Chooses one of three loader text templates based on markers in the name, then writes it into
	/// the target folder, creating the folder if needed. alternate matters only when the first
	/// marker is present.
	/// </summary>
	private void WriteLoaderFile(bool alternate, string name, string targetFolder)
	{
		string last;
		// The first marker is tested before the second, so a name containing both uses the first
		// branch. This check runs outside the try, so a null name throws to the caller.
		if (name.Contains(ResourceStrings.GetString(-489480316)))
		{
			last = ((!alternate) ? ($"{ResourceStrings.GetString(-489479650)}{name}{ResourceStrings.GetString(-489478855)}{name}{ResourceStrings.GetString(-489478897)}") : ($"{ResourceStrings.GetString(-489479650)}{name}{ResourceStrings.GetString(-489479539)}{name}{ResourceStrings.GetString(-489478817)}"));
		}
		else if (name.Contains(ResourceStrings.GetString(-489483388)))
		{
			last = $"{ResourceStrings.GetString(-489478675)}{name}{ResourceStrings.GetString(-489479087)}{name}{ResourceStrings.GetString(-489478897)}";
		}
		else
		{
			last = $"{ResourceStrings.GetString(-489479650)}{name}{ResourceStrings.GetString(-489478855)}{name}{ResourceStrings.GetString(-489478897)}";
		}
		// Creating the directory, deleting the old file or writing the new one can fail. Any such
		// exception is broadcast with its message and swallowed, so the import keeps going.
		try
		{
			if (!Directory.Exists(targetFolder))
			{
				Directory.CreateDirectory(targetFolder);
			}
			string text = Path.Combine(targetFolder, ResourceStrings.GetString(-489479129));
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			File.WriteAllText(text, last);
		}
		catch (Exception ex)
		{
			ListenerRegistry.Broadcast(ResourceStrings.GetString(-489479145) + ex.Message);
		}
	}
}

/// <summary>
/// The livery an aircraft profile is tied to. The profile only stores and returns it; no member
/// of it is read anywhere.
/// </summary>
internal sealed class LiveryInfo
{
}
