/*
 * Imports an aircraft profile from a folder tree and turns it into generated files. ImportProfile
 * first calls FindConfiguration, which scans matching subfolders for a configuration file, takes
 * the first known marker it contains, and fills profile fields through ApplyKnownProfile, the
 * three preset methods and SetProfilePaths. LoadProfile then walks the same subfolders, reads
 * values from each settings file with ReadSettingValue, picks paths from the model identifier and,
 * outside detail mode, writes a per-model settings file. All results live in the instance fields,
 * which the writers read afterwards: WriteProfileDetails and ExportProfile in detail mode, and
 * WriteMacroFile otherwise. Later steps overwrite fields set by earlier ones, so the call order
 * inside ImportProfile decides the final values.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;

internal sealed partial class AircraftProfileImporter
{
    /// <summary>
    /// Revision number that WriteMacroFile writes on the line after its header; index follows on
    /// the next line.
    /// </summary>
    private int revision = 1;
    private int index;
    private bool verbose;
    /// <summary>
    /// Set by ApplyKnownProfile to a fixed prefix plus the matched marker. ImportProfile writes
    /// output only when both this and modelName are non-empty. LoadProfile passes it to
    /// WriteSettingsFile, which calls Contains on it before its try block, so it must not be null
    /// by then.
    /// </summary>
    private string profileName;
    private string description = string.Empty;
    private string author;
    private string license = string.Empty;
    /// <summary>
    /// Read from each settings file by LoadProfile. It also seeds author, description and note,
    /// names the per-model settings folder and is the fallback for alias. If the key is absent,
    /// ReadSettingValue returns null, and ImportProfile then writes nothing.
    /// </summary>
    private string modelName;
    private string note;
    private string livery;
    private int seatCount = 2;
    private string typeCode = StringTable.GetString(-489480301);
    /// <summary>
    /// Starts with the same StringTable entry that is the default for departureCode, Classification
    /// and Grade. SetProfilePaths replaces it, and LoadProfile tests it to choose the extended
    /// settings template and priority 1.
    /// </summary>
    private string flagText = StringTable.GetString(-489480316);
    private string alias;
    private string registration = StringTable.GetString(-489480309);
    private string category = StringTable.GetString(-489480607);
    private int maxTakeoffWeight = 39000;
    private int minimumWeight = 3500;
    private int doorCount = 7;
    private int range = 5300;
    private string engine = StringTable.GetString(-489480613);
    private int wingspan;
    private string aircraftType = StringTable.GetString(-489480639);
    private string serialNumber;
    private int crewCount = 1;
    private int length;
    private int height;
    private string operatorName = StringTable.GetString(-489480645);
    private string equipment = StringTable.GetString(-489480686);
    private string departureCode = StringTable.GetString(-489480316);
    private string arrivalCode = StringTable.GetString(-489480301);
    /// <summary>
    /// Set to 1 by FindConfiguration when the matched marker contains certain fixed substrings,
    /// together with cycles in one of those cases; otherwise it stays 0. WriteProfileDetails passes
    /// both as decimal text.
    /// </summary>
    private int hoursFlown;
    private int cycles;
    private string owner;
    private string baseCode = StringTable.GetString(-489480689);
    private string station = StringTable.GetString(-489480462);
    private int batch = 1;
    private string source;
    private double rate = 477d;
    private ProfileTarget target;
    /// <summary>
    /// LoadProfile first tries to parse this from the settings file, but later in the same
    /// iteration it always replaces it with 1 or 0 from the flag-text test.
    /// </summary>
    private int priority;
    private int passengerLimit = 2;
    /// <summary>
    /// Path of the last settings file LoadProfile found. WriteProfileDetails reports and returns
    /// early when this is empty or the file no longer exists, so LoadProfile must run before it.
    /// </summary>
    private string layoutsPath;

    /// <summary>
    /// Assigned directly by SetProfilePaths. LoadProfile fills it with the profile name only when
    /// it is still empty, so a model-table match takes precedence. It forms the first part of
    /// Title.
    /// </summary>
    public string AircraftName { get; set; } = null;
    public int GetRevision() { return revision; }
    public void SetRevision(int value) { revision = value; }
    public int GetIndex() { return index; }
    public void SetIndex(int value) { index = value; }
    public bool IsVerbose() { return verbose; }
    public void SetVerbose(bool value) { verbose = value; }
    public string GetProfileName() { return profileName; }
    public void SetProfileName(string value) { profileName = value; }
    public string Title { get; set; } = null;
    public string GetDescription() { return description; }
    public void SetDescription(string value) { description = value; }
    public string GetAuthor() { return author; }
    public void SetAuthor(string value) { author = value; }
    public string GetLicense() { return license; }
    public void SetLicense(string value) { license = value; }
    public string GetModelName() { return modelName; }
    public void SetModelName(string value) { modelName = value; }
    public string GetNote() { return note; }
    public void SetNote(string value) { note = value; }
    public string GetLivery() { return livery; }
    public void SetLivery(string value) { livery = value; }
    public int GetSeatCount() { return seatCount; }
    public void SetSeatCount(int value) { seatCount = value; }
    public string GetTypeCode() { return typeCode; }
    public void SetTypeCode(string value) { typeCode = value; }
    public string GetFlagText() { return flagText; }
    public void SetFlagText(string value) { flagText = value; }
    public string GetAlias() { return alias; }
    public void SetAlias(string value) { alias = value; }
    public string GetRegistration() { return registration; }
    public void SetRegistration(string value) { registration = value; }
    public string GetCategory() { return category; }
    public void SetCategory(string value) { category = value; }
    public int GetMaxTakeoffWeight() { return maxTakeoffWeight; }
    public void SetMaxTakeoffWeight(int value) { maxTakeoffWeight = value; }
    public int GetMinimumWeight() { return minimumWeight; }
    public void SetMinimumWeight(int value) { minimumWeight = value; }
    public int GetDoorCount() { return doorCount; }
    public void SetDoorCount(int value) { doorCount = value; }
    public int GetRange() { return range; }
    public void SetRange(int value) { range = value; }
    public string AtcId { get; set; } = null;
    public string AtcAirline { get; set; } = null;
    public string GetEngine() { return engine; }
    public void SetEngine(string value) { engine = value; }
    public int GetWingspan() { return wingspan; }
    public void SetWingspan(int value) { wingspan = value; }
    public string GetAircraftType() { return aircraftType; }
    public void SetAircraftType(string value) { aircraftType = value; }
    public string GetSerialNumber() { return serialNumber; }
    public void SetSerialNumber(string value) { serialNumber = value; }
    public int GetCrewCount() { return crewCount; }
    public void SetCrewCount(int value) { crewCount = value; }
    public int GetLength() { return length; }
    public void SetLength(int value) { length = value; }
    public int GetHeight() { return height; }
    public void SetHeight(int value) { height = value; }
    /// <summary>
    /// Overwritten by FindConfiguration only for markers of the first kind or markers containing
    /// the cycle substring; otherwise WriteMacroFile writes this default.
    /// </summary>
    public string Classification { get; set; } = StringTable.GetString(-489480316);
    public string GetOperatorName() { return operatorName; }
    public void SetOperatorName(string value) { operatorName = value; }
    public string GetEquipment() { return equipment; }
    public void SetEquipment(string value) { equipment = value; }
    public string GetDepartureCode() { return departureCode; }
    public void SetDepartureCode(string value) { departureCode = value; }
    public string GetArrivalCode() { return arrivalCode; }
    public void SetArrivalCode(string value) { arrivalCode = value; }
    public int GetHoursFlown() { return hoursFlown; }
    public void SetHoursFlown(int value) { hoursFlown = value; }
    public int GetCycles() { return cycles; }
    public void SetCycles(int value) { cycles = value; }
    public string GetOwner() { return owner; }
    public void SetOwner(string value) { owner = value; }
    public string GetBaseCode() { return baseCode; }
    public void SetBaseCode(string value) { baseCode = value; }
    public string GetStation() { return station; }
    public void SetStation(string value) { station = value; }
    public int GetBatch() { return batch; }
    public void SetBatch(int value) { batch = value; }
    public string GetSource() { return source; }
    public void SetSource(string value) { source = value; }
    public double GetRate() { return rate; }
    public void SetRate(double value) { rate = value; }
    public ProfileTarget GetTarget() { return target; }
    public void SetTarget(ProfileTarget value) { target = value; }
    public int GetPriority() { return priority; }
    public void SetPriority(int value) { priority = value; }
    /// <summary>
    /// FindConfiguration overwrites it in the same cases as Classification; WriteMacroFile writes
    /// it on its own line.
    /// </summary>
    public string Grade { get; set; } = StringTable.GetString(-489480316);
    public string Variant { get; set; } = StringTable.GetString(-489480474);
    public int GetPassengerLimit() { return passengerLimit; }
    public void SetPassengerLimit(int value) { passengerLimit = value; }
    public string Region { get; set; } = StringTable.GetString(-489480469);
    /// <summary>
    /// Assigned only by LoadProfile from the settings file. The preset methods compare it against
    /// their tables, so its value at the moment they run decides which paths apply.
    /// </summary>
    public string ModelIdentifier { get; set; } = null;

    /// <summary>
    /// Runs the whole import for one folder tree. path must name an existing folder, because
    /// Directory.GetDirectories in the scans below throws otherwise and nothing here catches the
    /// exception. exportDetails chooses between the details-and-export route and the macro-file
    /// route.
    /// </summary>
    public void ImportProfile(string path, bool exportDetails)
    {
        if (FindConfiguration(path) == false)
        {
            // FindConfiguration has already reported each folder lacking the configuration file
            // and the overall miss, so a failed search produces at least two notifications and no
            // output.
            ListenerHub.NotifyAll(StringTable.GetString(-489480493) + path);
            return;
        }

        // Runs after FindConfiguration, so values read from the settings files can override the
        // marker-based paths; the profile name, however, is set only by FindConfiguration.
        LoadProfile(path, exportDetails);

        // The model name comes from a settings file in LoadProfile, and the profile name from
        // ApplyKnownProfile. If either is empty, the import ends here without a message.
        if (string.IsNullOrEmpty(GetModelName()) == false && string.IsNullOrEmpty(GetProfileName()) == false)
        {
            if (exportDetails)
            {
                // Detail mode works on the settings file that LoadProfile recorded and then calls
                // ExportProfile; the macro file is not written on this branch.
                WriteProfileDetails(path);
                ExportProfile(path);
                System.Console.WriteLine(StringTable.GetString(-489480555) + GetModelName());
            }
            else
            {
                // The target is path with a fixed suffix appended as plain text, not through
                // Path.Combine. exportDetails is false on this branch, so WriteMacroFile uses its
                // non-detail line forms.
                WriteMacroFile(path + StringTable.GetString(-489483931), exportDetails);
                Console.WriteLine(StringTable.GetString(-489483951) + GetModelName());
            }
        }
    }

    /// <summary>
    /// Reads the profile from every filtered subfolder that holds a settings file. Each such folder
    /// overwrites the same fields, so when several qualify, the last one enumerated wins. A folder
    /// without the file is skipped silently, unlike in FindConfiguration. Each processed folder
    /// also gets a settings file written unless exportDetails is set.
    /// </summary>
    private void LoadProfile(string path, bool exportDetails)
    {
        // Recursively lists subfolders, then keeps those whose lower-cased path starts with path
        // joined to a fixed name. For path C:\Sim and name X, the folders C:\Sim\X, C:\Sim\Xtra
        // and C:\Sim\X\Y all pass, because this is a plain prefix test rather than a match on the
        // folder name.
        foreach (string directory in Directory.GetDirectories(path, StringTable.GetString(-489487749), SearchOption.AllDirectories).Where(p => p.ToLowerInvariant().StartsWith(Path.Combine(path, StringTable.GetString(-489480287)).ToLowerInvariant())))
        {
            string settingsPath = Path.Combine(directory, StringTable.GetString(-489483971));
            if (!File.Exists(settingsPath))
            {
                continue;
            }

            // Remembered for WriteProfileDetails, which opens this same file through
            // ManifestJSONReader.
            layoutsPath = settingsPath;
            SetModelName(ReadSettingValue(StringTable.GetString(-489480287), settingsPath));
            // Author, description and note all start as copies of the model name; this method
            // never gives them separate values.
            SetAuthor(GetModelName());
            SetDescription(GetModelName());
            SetNote(GetModelName());
            AtcAirline = ReadSettingValue(StringTable.GetString(-489483990), settingsPath);
            AtcId = ReadSettingValue(StringTable.GetString(-489484008), settingsPath);
            SetAlias(ReadSettingValue(StringTable.GetString(-489484019), settingsPath));
            SetStation(ReadSettingValue(StringTable.GetString(-489483784), settingsPath));
            SetSerialNumber(ReadSettingValue(StringTable.GetString(-489483800), settingsPath));
            SetSource(ReadSettingValue(StringTable.GetString(-489483840), settingsPath));
            try
            {
                // Convert.ToInt32 returns 0 for a null string. A non-numeric value throws and is
                // caught as 0. Either way, the flag-text check below overwrites the result.
                SetPriority(Convert.ToInt32(ReadSettingValue(StringTable.GetString(-489483848), settingsPath)));
            }
            catch
            {
                SetPriority(0);
            }

            ModelIdentifier = ReadSettingValue(StringTable.GetString(-489483863), settingsPath);
            // Chooses owner, departure code, aircraft name and flag text from a table keyed on the
            // identifier. Its rows equal those of the three preset methods, except two
            // short-preset rows whose first argument differs. There is no final else, so an
            // unknown identifier keeps whatever FindConfiguration or an earlier folder set.
            string model = ModelIdentifier;
            if (model == StringTable.GetString(-489483898))
            {
                SetProfilePaths(StringTable.GetString(-489483371), StringTable.GetString(-489483388), StringTable.GetString(-489483381), StringTable.GetString(-489483675), string.Empty);
            }
            else if (model == StringTable.GetString(-489483895))
            {
                SetProfilePaths(StringTable.GetString(-489483632), StringTable.GetString(-489483388), StringTable.GetString(-489483648), StringTable.GetString(-489482886), string.Empty);
            }
            else if (model == StringTable.GetString(-489484168))
            {
                SetProfilePaths(StringTable.GetString(-489483686), StringTable.GetString(-489483388), StringTable.GetString(-489483699), StringTable.GetString(-489483737), string.Empty);
            }
            else if (model == StringTable.GetString(-489484181))
            {
                SetProfilePaths(StringTable.GetString(-489482925), StringTable.GetString(-489483388), StringTable.GetString(-489482941), StringTable.GetString(-489482947), string.Empty);
            }
            else if (model == StringTable.GetString(-489484198))
            {
                SetProfilePaths(StringTable.GetString(-489483748), StringTable.GetString(-489483388), StringTable.GetString(-489483761), StringTable.GetString(-489483527), string.Empty);
            }
            else if (model == StringTable.GetString(-489484211))
            {
                SetProfilePaths(StringTable.GetString(-489483554), StringTable.GetString(-489483388), StringTable.GetString(-489483583), StringTable.GetString(-489483589), string.Empty);
            }
            else if (model == StringTable.GetString(-489484228))
            {
                SetProfilePaths(StringTable.GetString(-489482990), StringTable.GetString(-489483388), StringTable.GetString(-489483005), StringTable.GetString(-489482755), string.Empty);
            }
            else if (model == StringTable.GetString(-489484241))
            {
                SetProfilePaths(StringTable.GetString(-489483371), StringTable.GetString(-489483388), StringTable.GetString(-489482798), StringTable.GetString(-489482808), string.Empty);
            }
            else if (model == StringTable.GetString(-489484262))
            {
                SetProfilePaths(StringTable.GetString(-489483632), StringTable.GetString(-489483388), StringTable.GetString(-489483018), StringTable.GetString(-489483028), string.Empty);
            }
            else if (model == StringTable.GetString(-489484279))
            {
                SetProfilePaths(StringTable.GetString(-489483686), StringTable.GetString(-489483388), StringTable.GetString(-489482835), StringTable.GetString(-489482877), string.Empty);
            }
            else if (model == StringTable.GetString(-489484060))
            {
                SetProfilePaths(StringTable.GetString(-489482925), StringTable.GetString(-489483388), StringTable.GetString(-489483071), StringTable.GetString(-489483097), string.Empty);
            }
            else if (model == StringTable.GetString(-489484077))
            {
                SetProfilePaths(StringTable.GetString(-489483748), StringTable.GetString(-489483388), StringTable.GetString(-489483164), StringTable.GetString(-489483174), string.Empty);
            }
            else if (model == StringTable.GetString(-489484082))
            {
                SetProfilePaths(StringTable.GetString(-489483554), StringTable.GetString(-489483388), StringTable.GetString(-489483201), StringTable.GetString(-489483243), string.Empty);
            }
            else if (model == StringTable.GetString(-489484099))
            {
                SetProfilePaths(StringTable.GetString(-489482990), StringTable.GetString(-489483388), StringTable.GetString(-489483112), StringTable.GetString(-489482370), string.Empty);
            }
            else if (model == StringTable.GetString(-489484120))
            {
                SetProfilePaths(StringTable.GetString(-489482413), StringTable.GetString(-489482430), StringTable.GetString(-489482423), StringTable.GetString(-489482464), string.Empty);
            }
            else if (model == StringTable.GetString(-489484136))
            {
                SetProfilePaths(StringTable.GetString(-489482247), StringTable.GetString(-489482430), StringTable.GetString(-489482261), StringTable.GetString(-489482302), string.Empty);
            }
            else if (model == StringTable.GetString(-489484152))
            {
                SetProfilePaths(StringTable.GetString(-489482340), StringTable.GetString(-489482353), StringTable.GetString(-489482638), StringTable.GetString(-489482643), string.Empty);
            }
            else if (model == StringTable.GetString(-489483400))
            {
                SetProfilePaths(StringTable.GetString(-489477854), StringTable.GetString(-489482353), StringTable.GetString(-489477662), StringTable.GetString(-489477667), string.Empty);
            }
            else if (model == StringTable.GetString(-489483416))
            {
                SetProfilePaths(StringTable.GetString(-489482489), StringTable.GetString(-489482430), StringTable.GetString(-489482423), StringTable.GetString(-489482464), string.Empty);
            }
            else if (model == StringTable.GetString(-489483432))
            {
                SetProfilePaths(StringTable.GetString(-489482312), StringTable.GetString(-489482430), StringTable.GetString(-489482261), StringTable.GetString(-489482302), string.Empty);
            }
            else if (model == StringTable.GetString(-489483448))
            {
                SetProfilePaths(StringTable.GetString(-489482724), StringTable.GetString(-489482353), StringTable.GetString(-489482737), StringTable.GetString(-489482522), string.Empty);
            }
            else if (model == StringTable.GetString(-489483464))
            {
                SetProfilePaths(StringTable.GetString(-489477710), StringTable.GetString(-489482353), StringTable.GetString(-489477724), StringTable.GetString(-489477729), string.Empty);
            }
            else if (model == StringTable.GetString(-489483480))
            {
                SetProfilePaths(StringTable.GetString(-489482250), StringTable.GetString(-489482430), StringTable.GetString(-489482423), StringTable.GetString(-489482464), string.Empty);
            }
            else if (model == StringTable.GetString(-489483496))
            {
                SetProfilePaths(StringTable.GetString(-489482326), StringTable.GetString(-489482430), StringTable.GetString(-489482261), StringTable.GetString(-489482302), string.Empty);
            }
            else if (model == StringTable.GetString(-489483512))
            {
                SetProfilePaths(StringTable.GetString(-489482583), StringTable.GetString(-489482353), StringTable.GetString(-489482600), StringTable.GetString(-489477773), string.Empty);
            }
            else if (model == StringTable.GetString(-489483272))
            {
                SetProfilePaths(StringTable.GetString(-489482340), StringTable.GetString(-489482353), StringTable.GetString(-489482688), StringTable.GetString(-489482696), string.Empty);
            }
            else if (model == StringTable.GetString(-489483287))
            {
                SetProfilePaths(StringTable.GetString(-489477854), StringTable.GetString(-489482353), StringTable.GetString(-489477868), StringTable.GetString(-489477876), string.Empty);
            }
            else if (model == StringTable.GetString(-489483322))
            {
                SetProfilePaths(StringTable.GetString(-489482724), StringTable.GetString(-489482353), StringTable.GetString(-489482531), StringTable.GetString(-489482571), string.Empty);
            }
            else if (model == StringTable.GetString(-489483337))
            {
                SetProfilePaths(StringTable.GetString(-489477710), StringTable.GetString(-489482353), StringTable.GetString(-489478028), StringTable.GetString(-489478036), string.Empty);
            }
            else if (model == StringTable.GetString(-489483356))
            {
                SetProfilePaths(StringTable.GetString(-489482583), StringTable.GetString(-489482353), StringTable.GetString(-489477802), StringTable.GetString(-489477810), string.Empty);
            }

            if (string.IsNullOrEmpty(path))
            {
                ListenerHub.NotifyAll(string.Concat(StringTable.GetString(-489478078), directory, StringTable.GetString(-489478098), path));
            }

            // Only reports a missing profile name; the loop carries on with the same folder.
            if (string.IsNullOrEmpty(GetProfileName()))
            {
                ListenerHub.NotifyAll($"{StringTable.GetString(-489478078)}{path}{StringTable.GetString(-489478134)}{GetProfileName()}{StringTable.GetString(-489477911)}");
            }

            // The per-model folder is path joined to a fixed prefix concatenated with the model
            // name; for prefix P and model M this gives path\PM. string.Concat treats a null model
            // name as empty, giving path\P.
            string settingsFolder = Path.Combine(path, string.Concat(StringTable.GetString(-489477922), GetModelName()));
            if (string.IsNullOrEmpty(path))
            {
                ListenerHub.NotifyAll($"{StringTable.GetString(-489478078)}{directory}{StringTable.GetString(-489477949)}{settingsFolder}{StringTable.GetString(-489484874)}");
            }

            // A flag text containing this fixed string selects the extended settings template and
            // priority 1; any other text gives the plain template and priority 0. The flag here is
            // whatever SetProfilePaths last stored, which is the departure code when no separate
            // flag was supplied.
            if (GetFlagText().Contains(StringTable.GetString(-489477984)))
            {
                // In detail mode no settings file is written, but the priority is still set.
                if (!exportDetails)
                {
                    WriteSettingsFile(true, GetProfileName(), settingsFolder);
                }
                SetPriority(1);
            }
            else
            {
                if (!exportDetails)
                {
                    WriteSettingsFile(false, GetProfileName(), settingsFolder);
                }
                SetPriority(0);
            }

            // When the settings file has no alias, the model name is used, so Title still gets a
            // second part whenever a model name exists.
            if (string.IsNullOrEmpty(GetAlias()))
            {
                SetAlias(GetModelName());
            }
            // Reached only when no SetProfilePaths call has supplied a name, either in this import
            // or an earlier one on the same instance.
            if (string.IsNullOrEmpty(AircraftName))
            {
                AircraftName = GetProfileName();
            }
            // Title joins the aircraft name and alias with a fixed separator; WriteMacroFile
            // writes it on its own line.
            Title = string.Concat(AircraftName, StringTable.GetString(-489477975), GetAlias());
        }
    }

    /// <summary>
    /// Searches the configuration folders below the given path for a layout file that names a supported profile
    /// </summary>
    /// <param name="path">The folder to search</param>
    /// <returns>True if a supported profile was found</returns>
    private bool FindConfiguration(string path)
    {
        // Markers are tried in this array order, not in the order they appear in the file.
        // FirstOrDefault returns the first marker that any line contains, ignoring case. So if a
        // file mentions the second marker on its first line and the first marker later, the first
        // marker is still chosen.
        string[] fileToLookFor = { StringTable.GetString(-489477985), StringTable.GetString(-489478002), StringTable.GetString(-489477263), StringTable.GetString(-489477265), StringTable.GetString(-489477283), StringTable.GetString(-489477303), StringTable.GetString(-489477337), StringTable.GetString(-489477354), StringTable.GetString(-489477351), StringTable.GetString(-489477129), StringTable.GetString(-489477147), StringTable.GetString(-489477167) };
        string configPath;
        // Uses the same prefix filter on subfolders as LoadProfile, so both methods visit the same
        // folders.
        foreach (string directory in Directory.GetDirectories(path, StringTable.GetString(-489487749), SearchOption.AllDirectories).Where(p => p.ToLowerInvariant().StartsWith(Path.Combine(path, StringTable.GetString(-489480287)).ToLowerInvariant())))
        {
            configPath = Path.Combine(directory, StringTable.GetString(-489477169));
            if (!File.Exists(configPath))
            {
                // A configuration folder without the file is reported and skipped; later folders
                // are still tried.
                ListenerHub.NotifyAll(StringTable.GetString(-489477238) + configPath);
                continue;
            }

            string[] lines = File.ReadAllLines(configPath);
            // Each call reads the whole file into memory, so every marker can be tested against
            // all lines.
            string val = fileToLookFor.FirstOrDefault(str => lines.Any(line => line.Contains(str, StringComparison.OrdinalIgnoreCase)));
            // The file holds none of the markers; the next folder is tried without a notification.
            if (val == null)
            {
                continue;
            }

            // For markers containing this fixed string, ApplyKnownProfile runs first. Grade,
            // departure code and Classification are then all forced to that same string, replacing
            // any departure code SetProfilePaths just stored.
            if (val.Contains(StringTable.GetString(-489483388)))
            {
                ApplyKnownProfile(val);
                Grade = StringTable.GetString(-489483388);
                SetDepartureCode(StringTable.GetString(-489483388));
                Classification = StringTable.GetString(-489483388);
                // The two substring checks run in order. When the second also matches, it sets
                // cycles too and replaces Grade, departure code and Classification, so a marker
                // containing both substrings ends with the second set of values.
                if (val.Contains(StringTable.GetString(-489477187)))
                {
                    SetHoursFlown(1);
                }
                if (val.Contains(StringTable.GetString(-489477214)))
                {
                    SetHoursFlown(1); SetCycles(1); Grade = StringTable.GetString(-489482430); SetDepartureCode(StringTable.GetString(-489482430)); Classification = StringTable.GetString(-489477208);
                }
                // Returns at the first folder with a usable marker; later folders are not
                // inspected, even if they hold other markers.
                return true;
            }

            // A marker containing neither fixed string is ignored, and the search moves on to the
            // next folder.
            if (!val.Contains(StringTable.GetString(-489480316)))
            {
                continue;
            }

            // This branch keeps the departure code chosen by ApplyKnownProfile unless the cycle
            // substring matches below.
            ApplyKnownProfile(val);
            if (val.Contains(StringTable.GetString(-489477187)))
            {
                SetHoursFlown(1);
            }
            if (val.Contains(StringTable.GetString(-489477214)))
            {
                // Same override pattern as the first branch, but with a different set of fixed
                // values for Grade, departure code and Classification.
                SetHoursFlown(1); SetCycles(1); Grade = StringTable.GetString(-489482353); SetDepartureCode(StringTable.GetString(-489482353)); Classification = StringTable.GetString(-489477221);
            }
            return true;
        }

        // Reached when no folder yielded a usable marker, including when no subfolder passes the
        // filter at all.
        ListenerHub.NotifyAll(StringTable.GetString(-489477523) + path);
        return false;
    }

    /// <summary>
    /// Sets the profile name to a fixed prefix plus the marker, then fills paths by exact
    /// comparison with the marker. It handles each of the twelve markers FindConfiguration searches
    /// for: four go to ApplyShortPreset, two each go to the standard and extended presets, and four
    /// map directly to fixed values.
    /// </summary>
    private void ApplyKnownProfile(string match)
    {
        SetProfileName(StringTable.GetString(-489477567) + match);
        // The presets read ModelIdentifier. ImportProfile calls FindConfiguration before
        // LoadProfile, so at this point the identifier is the one left by an earlier import on
        // this instance, or null on a new one.
        if (match == StringTable.GetString(-489477337) || match == StringTable.GetString(-489477354) || match == StringTable.GetString(-489477129) || match == StringTable.GetString(-489477351))
        {
            ApplyShortPreset();
        }
        else if (match == StringTable.GetString(-489477985))
        {
            // These direct rows pass an empty flag, so SetProfilePaths copies the departure code
            // into the flag text.
            SetProfilePaths(StringTable.GetString(-489477581), StringTable.GetString(-489480316), StringTable.GetString(-489477598), string.Empty, string.Empty);
        }
        else if (match == StringTable.GetString(-489478002))
        {
            SetProfilePaths(StringTable.GetString(-489477390), StringTable.GetString(-489480316), StringTable.GetString(-489477406), string.Empty, string.Empty);
        }
        else if (match == StringTable.GetString(-489477265))
        {
            SetProfilePaths(StringTable.GetString(-489477390), StringTable.GetString(-489480316), StringTable.GetString(-489477412), string.Empty, string.Empty);
        }
        else if (match == StringTable.GetString(-489477263))
        {
            SetProfilePaths(StringTable.GetString(-489477581), StringTable.GetString(-489480316), StringTable.GetString(-489477604), string.Empty, string.Empty);
        }
        else if (match == StringTable.GetString(-489477283) || match == StringTable.GetString(-489477147))
        {
            ApplyStandardPreset();
        }
        else if (match == StringTable.GetString(-489477303) || match == StringTable.GetString(-489477167))
        {
            ApplyExtendedPreset();
        }
    }

    /// <summary>
    /// Stores one table row: owner, departure code, aircraft name and flag text. A null or empty
    /// flag falls back to the code; for example, arguments (o, c, n, "") leave FlagText equal to c.
    /// </summary>
    private void SetProfilePaths(string ownerPath, string code, string name, string flag, string unused)
    {
        SetOwner(ownerPath);
        SetDepartureCode(code);
        this.AircraftName = name;
        SetFlagText(!string.IsNullOrEmpty(flag) ? flag : code);
    }

    /// <summary>
    /// Chooses paths by ModelIdentifier using the same rows that LoadProfile uses for these
    /// identifiers. With no match, it leaves the current values unchanged.
    /// </summary>
    private void ApplyStandardPreset()
    {
        string val = ModelIdentifier;
        if (val == StringTable.GetString(-489484120))
        {
            SetProfilePaths(StringTable.GetString(-489482413), StringTable.GetString(-489482430), StringTable.GetString(-489482423), StringTable.GetString(-489482464), string.Empty);
        }
        else if (val == StringTable.GetString(-489483416))
        {
            SetProfilePaths(StringTable.GetString(-489482489), StringTable.GetString(-489482430), StringTable.GetString(-489482423), StringTable.GetString(-489482464), string.Empty);
        }
        else if (val == StringTable.GetString(-489483480))
        {
            SetProfilePaths(StringTable.GetString(-489482250), StringTable.GetString(-489482430), StringTable.GetString(-489482423), StringTable.GetString(-489482464), string.Empty);
        }
        else if (val == StringTable.GetString(-489484152))
        {
            SetProfilePaths(StringTable.GetString(-489482340), StringTable.GetString(-489482353), StringTable.GetString(-489482638), StringTable.GetString(-489482643), string.Empty);
        }
        else if (val == StringTable.GetString(-489483272))
        {
            SetProfilePaths(StringTable.GetString(-489482340), StringTable.GetString(-489482353), StringTable.GetString(-489482688), StringTable.GetString(-489482696), string.Empty);
        }
        else if (val == StringTable.GetString(-489483448))
        {
            SetProfilePaths(StringTable.GetString(-489482724), StringTable.GetString(-489482353), StringTable.GetString(-489482737), StringTable.GetString(-489482522), string.Empty);
        }
        else if (val == StringTable.GetString(-489483322))
        {
            SetProfilePaths(StringTable.GetString(-489482724), StringTable.GetString(-489482353), StringTable.GetString(-489482531), StringTable.GetString(-489482571), string.Empty);
        }
        else if (val == StringTable.GetString(-489483512))
        {
            SetProfilePaths(StringTable.GetString(-489482583), StringTable.GetString(-489482353), StringTable.GetString(-489482600), StringTable.GetString(-489477773), string.Empty);
        }
        else if (val == StringTable.GetString(-489483356))
        {
            SetProfilePaths(StringTable.GetString(-489482583), StringTable.GetString(-489482353), StringTable.GetString(-489477802), StringTable.GetString(-489477810), string.Empty);
        }
    }

    /// <summary>
    /// Handles the identifiers LoadProfile lists first. Two rows differ from LoadProfile only in
    /// their owner argument, so after LoadProfile runs with the same identifier, those rows end
    /// with LoadProfile's owner. With no match, it changes nothing.
    /// </summary>
    private void ApplyShortPreset()
    {
        string val = ModelIdentifier;
        if (val == StringTable.GetString(-489483898))
        {
            SetProfilePaths(StringTable.GetString(-489483371), StringTable.GetString(-489483388), StringTable.GetString(-489483381), StringTable.GetString(-489483675), string.Empty);
        }
        else if (val == StringTable.GetString(-489483895))
        {
            SetProfilePaths(StringTable.GetString(-489483632), StringTable.GetString(-489483388), StringTable.GetString(-489483648), StringTable.GetString(-489482886), string.Empty);
        }
        else if (val == StringTable.GetString(-489484168))
        {
            SetProfilePaths(StringTable.GetString(-489483686), StringTable.GetString(-489483388), StringTable.GetString(-489483699), StringTable.GetString(-489483737), string.Empty);
        }
        else if (val == StringTable.GetString(-489484181))
        {
            SetProfilePaths(StringTable.GetString(-489482925), StringTable.GetString(-489483388), StringTable.GetString(-489482941), StringTable.GetString(-489482947), string.Empty);
        }
        else if (val == StringTable.GetString(-489484198))
        {
            SetProfilePaths(StringTable.GetString(-489483748), StringTable.GetString(-489483388), StringTable.GetString(-489483761), StringTable.GetString(-489483527), string.Empty);
        }
        else if (val == StringTable.GetString(-489484211))
        {
            SetProfilePaths(StringTable.GetString(-489483554), StringTable.GetString(-489483388), StringTable.GetString(-489483583), StringTable.GetString(-489483589), string.Empty);
        }
        else if (val == StringTable.GetString(-489484228))
        {
            SetProfilePaths(StringTable.GetString(-489482990), StringTable.GetString(-489483388), StringTable.GetString(-489483005), StringTable.GetString(-489482755), string.Empty);
        }
        else if (val == StringTable.GetString(-489484241))
        {
            SetProfilePaths(StringTable.GetString(-489483371), StringTable.GetString(-489483388), StringTable.GetString(-489482798), StringTable.GetString(-489482808), string.Empty);
        }
        else if (val == StringTable.GetString(-489484262))
        {
            SetProfilePaths(StringTable.GetString(-489483632), StringTable.GetString(-489483388), StringTable.GetString(-489483018), StringTable.GetString(-489483028), string.Empty);
        }
        else if (val == StringTable.GetString(-489484279))
        {
            SetProfilePaths(StringTable.GetString(-489483686), StringTable.GetString(-489483388), StringTable.GetString(-489482835), StringTable.GetString(-489482877), string.Empty);
        }
        else if (val == StringTable.GetString(-489484060))
        {
            // One of the two rows whose owner differs from LoadProfile's row for the same
            // identifier.
            SetProfilePaths(StringTable.GetString(-489477467), StringTable.GetString(-489483388), StringTable.GetString(-489483071), StringTable.GetString(-489483097), string.Empty);
        }
        else if (val == StringTable.GetString(-489484077))
        {
            SetProfilePaths(StringTable.GetString(-489483748), StringTable.GetString(-489483388), StringTable.GetString(-489483164), StringTable.GetString(-489483174), string.Empty);
        }
        else if (val == StringTable.GetString(-489484082))
        {
            SetProfilePaths(StringTable.GetString(-489477454), StringTable.GetString(-489483388), StringTable.GetString(-489483201), StringTable.GetString(-489483243), string.Empty);
        }
        else if (val == StringTable.GetString(-489484099))
        {
            SetProfilePaths(StringTable.GetString(-489482990), StringTable.GetString(-489483388), StringTable.GetString(-489483112), StringTable.GetString(-489482370), string.Empty);
        }
    }

    /// <summary>
    /// Unlike the other two presets, this one ends with an else, so any identifier, including null,
    /// produces paths.
    /// </summary>
    private void ApplyExtendedPreset()
    {
        string val = ModelIdentifier;
        if (val == StringTable.GetString(-489484136))
        {
            SetProfilePaths(StringTable.GetString(-489482247), StringTable.GetString(-489482430), StringTable.GetString(-489482261), StringTable.GetString(-489482302), string.Empty);
        }
        else if (val == StringTable.GetString(-489483432))
        {
            SetProfilePaths(StringTable.GetString(-489482312), StringTable.GetString(-489482430), StringTable.GetString(-489482261), StringTable.GetString(-489482302), string.Empty);
        }
        else if (val == StringTable.GetString(-489483496))
        {
            SetProfilePaths(StringTable.GetString(-489482326), StringTable.GetString(-489482430), StringTable.GetString(-489482261), StringTable.GetString(-489482302), string.Empty);
        }
        else if (val == StringTable.GetString(-489483400))
        {
            SetProfilePaths(StringTable.GetString(-489477854), StringTable.GetString(-489482353), StringTable.GetString(-489477662), StringTable.GetString(-489477667), string.Empty);
        }
        else if (val == StringTable.GetString(-489483287))
        {
            SetProfilePaths(StringTable.GetString(-489477854), StringTable.GetString(-489482353), StringTable.GetString(-489477868), StringTable.GetString(-489477876), string.Empty);
        }
        else if (val == StringTable.GetString(-489483464))
        {
            SetProfilePaths(StringTable.GetString(-489477710), StringTable.GetString(-489482353), StringTable.GetString(-489477724), StringTable.GetString(-489477729), string.Empty);
        }
        else if (val == StringTable.GetString(-489483337))
        {
            SetProfilePaths(StringTable.GetString(-489477710), StringTable.GetString(-489482353), StringTable.GetString(-489478028), StringTable.GetString(-489478036), string.Empty);
        }
        else
        {
            // The fallback repeats the values of the row for the fourth identifier compared above.
            SetProfilePaths(StringTable.GetString(-489477854), StringTable.GetString(-489482353), StringTable.GetString(-489477662), StringTable.GetString(-489477667), string.Empty);
        }
    }

    /// <summary>
    /// Builds the whole file in a StringBuilder and writes it with one call. Lines come in a fixed
    /// order: a header line, revision, index, section markers, then one labelled line per field.
    /// Some lines end with a shared fixed suffix and others do not, so the form of each line must
    /// be kept when it is edited.
    /// </summary>
    private void WriteMacroFile(string path, bool exportDetails)
    {
        // The old file is removed before the content is built, so an exception while building
        // leaves no file at all.
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        var gfmContents = new StringBuilder(StringTable.GetString(-489477488));
        gfmContents.AppendLine();

        gfmContents.AppendLine($"{StringTable.GetString(-489477504)}{GetRevision()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476747)}{GetIndex()}");

        gfmContents.AppendLine();
        gfmContents.AppendLine(StringTable.GetString(-489476762));
        // exportDetails picks the profile line form. Below, it chooses between a short description
        // block and separate description, author, license, model and note lines. It also drops the
        // operator and equipment lines and adds trailing owner and cycle lines.
        if (exportDetails)
        {
            gfmContents.AppendLine($"{StringTable.GetString(-489476780)}{GetProfileName()}{StringTable.GetString(-489476785)}");
        }
        else
        {
            gfmContents.AppendLine($"{StringTable.GetString(-489476809)}{GetProfileName()}{StringTable.GetString(-489476785)}");
        }
        gfmContents.AppendLine();
        gfmContents.AppendLine(StringTable.GetString(-489476819));
        gfmContents.AppendLine($"{StringTable.GetString(-489476838)}{Title}{StringTable.GetString(-489476785)}");
        if (exportDetails)
        {
            gfmContents.AppendLine($"{StringTable.GetString(-489476852)}{GetDescription()}");
            gfmContents.AppendLine(StringTable.GetString(-489476623));
            gfmContents.AppendLine(StringTable.GetString(-489476638));
            gfmContents.AppendLine(StringTable.GetString(-489476649));
            gfmContents.AppendLine(StringTable.GetString(-489476666));
        }
        else
        {
            gfmContents.AppendLine($"{StringTable.GetString(-489476663)}{GetDescription()}{StringTable.GetString(-489476785)}");
            gfmContents.AppendLine($"{StringTable.GetString(-489476677)}{GetAuthor()}{StringTable.GetString(-489476785)}");
            gfmContents.AppendLine($"{StringTable.GetString(-489476691)}{GetLicense()}{StringTable.GetString(-489476785)}");
            gfmContents.AppendLine($"{StringTable.GetString(-489476705)}{GetModelName()}{StringTable.GetString(-489476785)}");
            gfmContents.AppendLine($"{StringTable.GetString(-489476721)}{GetNote()}{StringTable.GetString(-489476785)}");
        }
        gfmContents.AppendLine($"{StringTable.GetString(-489476993)}{GetLivery()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489477013)}{GetSeatCount()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489477052)}{GetTypeCode()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489477060)}{GetFlagText()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489477076)}{GetAlias()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489477095)}{GetRegistration()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476875)}{GetCategory()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476895)}{GetMaxTakeoffWeight()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476923)}{GetMinimumWeight()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476943)}{GetDoorCount()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476948)}{GetRange()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476987)}{AtcId}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476236)}{AtcAirline}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476256)}{GetEngine()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476282)}{GetWingspan()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476297)}{GetAircraftType()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476307)}{GetSerialNumber()}{StringTable.GetString(-489476785)}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476349)}{GetCrewCount()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476101)}{GetLength()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476137)}{GetHeight()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476149)}{Classification}");
        // The operator and equipment lines are written only outside detail mode.
        if (!exportDetails)
        {
            gfmContents.AppendLine($"{StringTable.GetString(-489476162)}{GetOperatorName()}");
            gfmContents.AppendLine($"{StringTable.GetString(-489476181)}{GetEquipment()}");
        }
        gfmContents.AppendLine($"{StringTable.GetString(-489476217)}{GetDepartureCode()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476492)}{GetArrivalCode()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476508)}{Grade}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476520)}{Variant}");
        gfmContents.AppendLine(StringTable.GetString(-489476559));
        gfmContents.AppendLine($"{StringTable.GetString(-489476588)}{GetPassengerLimit()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476595)}{Region}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476355)}{GetHoursFlown()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476374)}{GetCycles()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476399)}{GetOwner()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476405)}{GetBaseCode()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476443)}{GetStation()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476462)}{GetBatch()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489476475)}{GetSource()}");
        // String interpolation formats the double with the current culture, so a fractional rate
        // such as 0.5 can appear with a comma separator on some systems; the default of 477 prints
        // as 477.
        gfmContents.AppendLine($"{StringTable.GetString(-489479814)}{GetRate()}");
        gfmContents.AppendLine($"{StringTable.GetString(-489479850)}{GetSerialNumber()}");
        // These four lines come last, after the serial-number line, and only in detail mode.
        if (exportDetails)
        {
            gfmContents.AppendLine($"{StringTable.GetString(-489479870)}{GetOwner()}{StringTable.GetString(-489479899)}");
            gfmContents.AppendLine(StringTable.GetString(-489479913));
            gfmContents.AppendLine(StringTable.GetString(-489479694));
            gfmContents.AppendLine($"{StringTable.GetString(-489479737)}{GetCycles()}");
        }
        // This File.WriteAllText overload writes UTF-8 without a byte order mark and replaces any
        // existing file.
        File.WriteAllText(path, gfmContents.ToString());
    }

    /// <summary>
    /// Removes any existing file with a fixed name under path. If LoadProfile recorded a settings
    /// file that still exists, it opens that file with ManifestJSONReader and passes five key/value
    /// pairs: profile name, departure code, owner, hours flown and cycles. The last two are passed
    /// as decimal text, and all five share the same third argument. Without a recorded file, it
    /// reports the model and folder and returns.
    /// </summary>
    private void WriteProfileDetails(string path)
    {
        // Joined with Path.Combine, so this file sits inside path, unlike the macro file, whose
        // name is formed by appending a suffix to path.
        string b = Path.Combine(path, StringTable.GetString(-489479736));

        if (File.Exists(b))
        {
            File.Delete(b);
        }

        // layoutsPath holds the last settings file LoadProfile saw, so calling this before
        // LoadProfile, or on a tree without settings files, ends here.
        if (string.IsNullOrEmpty(layoutsPath) || !File.Exists(layoutsPath))
        {
            ListenerHub.NotifyAll($"{StringTable.GetString(-489479769)}{GetModelName()}{StringTable.GetString(-489480075)}{path}{StringTable.GetString(-489480072)}");
            return;
        }

        var profile = new ManifestJSONReader(layoutsPath);
        profile.DataWriter(StringTable.GetString(-489480122), GetProfileName(), StringTable.GetString(-489480141));
        profile.DataWriter(StringTable.GetString(-489480156), GetDepartureCode(), StringTable.GetString(-489480141));
        profile.DataWriter(StringTable.GetString(-489480172), GetOwner(), StringTable.GetString(-489480141));
        profile.DataWriter(StringTable.GetString(-489480191), GetHoursFlown().ToString(), StringTable.GetString(-489480141));
        // The key is the same fixed string that FindConfiguration looks for in a marker before it
        // sets cycles.
        profile.DataWriter(StringTable.GetString(-489477214), GetCycles().ToString(), StringTable.GetString(-489480141));
    }

    /// <summary>
    /// Parses the value of designated key from any .ini files
    /// </summary>
    /// <param name="key">Any key of .ini file</param>
    /// <param name="filePath">The file path of the .ini file</param>
    /// <returns>The value corresponding to the key (if found)</returns>
    /// <remarks></remarks>
    public static string ReadSettingValue(string key, string filePath)
    {
        // Stays null unless a matching line is found in an existing file.
        string block = null;
        // A fixed suffix is appended, so the key matches only where it is followed by that text;
        // key K becomes K plus the suffix. Any occurrence of a second fixed substring in the key
        // is then replaced by the same suffix.
        key = key + StringTable.GetString(-489487712);

        if (key.Contains(StringTable.GetString(-489479648)))
        {
            key = key.Replace(StringTable.GetString(-489479648), StringTable.GetString(-489487712));
        }

        if (File.Exists(filePath))
        {
            var streamReader = new StreamReader(filePath);
            {
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    // Lines starting with a fixed prefix are skipped even when they contain the
                    // key. Matching is a case-sensitive substring test, so the key can also match
                    // inside a longer name. The first qualifying line wins.
                    if (!line.Contains(key) || line.StartsWith(StringTable.GetString(-489479639)))
                    {
                        continue;
                    }

                    block = line;
                    // Only the first '=' splits the line, so a value that itself contains '='
                    // stays whole; the line "k = a=b" yields "a=b".
                    block = block.Split(new[] { '=' }, 2)[1].Trim();
                    break;
                }
            }
            streamReader.Close();
            return block;
        }
        // A missing file gives an empty string, while an existing file without a matching line
        // gives null; callers that use string.IsNullOrEmpty treat both the same.
        block = string.Empty;
        return block;
    }

    /// <summary>
    /// Writes a fixed-name settings file into folder, creating the folder if needed and replacing
    /// any existing file. The content comes from one of three templates chosen by the name.
    /// extended matters only when the name contains the first fixed string; names containing the
    /// second get their own form, and all others get the plain non-extended form.
    /// </summary>
    private void WriteSettingsFile(bool extended, string name, string folder)
    {
        string settingsiniValue;
        // name is tested before the try block, so it must not be null. Failures in the folder and
        // file operations below are reported rather than thrown.
        if (name.Contains(StringTable.GetString(-489480316)))
        {
            if (extended)
            {
                settingsiniValue = $"{StringTable.GetString(-489479650)}{name}{StringTable.GetString(-489479539)}{name}{StringTable.GetString(-489478817)}";
            }
            else
            {
                settingsiniValue = $"{StringTable.GetString(-489479650)}{name}{StringTable.GetString(-489478855)}{name}{StringTable.GetString(-489478897)}";
            }
        }
        else if (name.Contains(StringTable.GetString(-489483388)))
        {
            settingsiniValue = $"{StringTable.GetString(-489478675)}{name}{StringTable.GetString(-489479087)}{name}{StringTable.GetString(-489478897)}";
        }
        else
        {
            settingsiniValue = $"{StringTable.GetString(-489479650)}{name}{StringTable.GetString(-489478855)}{name}{StringTable.GetString(-489478897)}";
        }
        try
        {
            // CreateDirectory also creates any missing parent folders, so a per-model folder under
            // a new path can be written in one step.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // The variable holds the full file path inside folder, not a directory.
            var dir = Path.Combine(folder, StringTable.GetString(-489479129));
            if (File.Exists(dir))
            {
                File.Delete(dir);
            }

            File.WriteAllText(dir, settingsiniValue);
        }
        catch (Exception ex)
        {
            // Exceptions from creating the folder, deleting the old file or writing the new one
            // are reported with their message and not rethrown, so LoadProfile goes on with the
            // rest of the folder.
            ListenerHub.NotifyAll(StringTable.GetString(-489479145) + ex.Message);
        }
    }
}
