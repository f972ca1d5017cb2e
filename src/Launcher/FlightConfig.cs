/*
 * Holds one flight profile's settings and moves them between memory and text files. LoadFromFile
 * first resets most values through ApplyDefaults, whose weight and fuel figures depend on the
 * variant, then reads key=value lines and hands each to ApplySetting. SaveConfig, ExportReport and
 * ExportLoadSheet each build a list of lines from the same state and write it to a file, reporting
 * failures through the log and a returned status string. The variant must be set before loading or
 * saving, because defaults, fuel clamping and the choice of written lines all branch on it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Launcher
{
    internal sealed partial class FlightConfig
    {
        /// <summary>
        /// Picks the defaults in ApplyDefaults, the extra lines in BuildConfigLines and the folder
        /// in ExportLoadSheet; the loading code reads it but never sets it.
        /// </summary>
        private AirframeVariant variant;
        private string profileName;
        private Product.AircraftFamily configSection;
        /// <summary>
        /// ApplyDefaults does not reset this, so a value from an earlier load stays; when it is
        /// empty at save time, SaveConfig builds it from AtcAirline and the profile name.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Not reset by ApplyDefaults; when it is empty at save time, SaveConfig builds it from the
        /// flight number and profile name.
        /// </summary>
        private string templateName;
        private string origin;
        private string destination;
        private string registration;
        private string flightNumber;
        /// <summary>
        /// Parsed from the file, but written to the config only for the A319 variant.
        /// </summary>
        private int payloadLimit;
        /// <summary>
        /// When loading, ParseFuelAndLoads caps this at maxFuelCapacity.
        /// </summary>
        private int fuelReserve;
        /// <summary>
        /// The three loads are written on the same line as fuelReserve and read back from it in the
        /// same field order.
        /// </summary>
        private int primaryLoad;
        private int secondaryLoad;
        private int tertiaryLoad;
        private int fuelTrim;
        private int compartments;
        private bool ready;
        private AltitudeUnit altitudeUnit;
        private bool pressurized;
        private bool apuAvailable;
        private bool spoilers;
        private bool wingLights;
        private double slopeAngle;
        private int takeoffFuel;
        private int maxTakeoffWeight;
        /// <summary>
        /// Set per variant by ApplyDefaults and used as the upper bound for fuelReserve while
        /// parsing.
        /// </summary>
        private int maxFuelCapacity;
        private string backupPath;
        private string loadSheetPath;
        /// <summary>
        /// Set at the start of LoadFromFile even when the file is missing. SaveConfig writes here
        /// and keeps its backup beside it, and ExportReport places its file two directory levels
        /// above.
        /// </summary>
        private string configPath;

        public AirframeVariant GetVariant() => variant;
        public void SetVariant(AirframeVariant variant) => this.variant = variant;

        public string GetProfileName() => profileName;
        public void SetProfileName(string profileName) => this.profileName = profileName;

        public Product.AircraftFamily GetConfigSection() => configSection;
        public void SetConfigSection(Product.AircraftFamily configSection) => this.configSection = configSection;

        public string GetFileName() => fileName;
        public void SetFileName(string fileName) => this.fileName = fileName;

        public string GetTemplateName() => templateName;
        public void SetTemplateName(string templateName) => this.templateName = templateName;

        /// <summary>
        /// ApplyDefaults does not reset AtcId, so it keeps its previous value unless the loaded
        /// file sets it again.
        /// </summary>
        public string AtcId { get; set; }
        public string AtcAirline { get; set; }

        public string GetOrigin() => origin;
        public void SetOrigin(string origin) => this.origin = origin;

        public string GetDestination() => destination;
        public void SetDestination(string destination) => this.destination = destination;

        public string GetRegistration() => registration;
        public void SetRegistration(string registration) => this.registration = registration;

        public string GetFlightNumber() => flightNumber;
        public void SetFlightNumber(string flightNumber) => this.flightNumber = flightNumber;

        public int GetPayloadLimit() => payloadLimit;
        public void SetPayloadLimit(int payloadLimit) => this.payloadLimit = payloadLimit;

        public int GetFuelReserve() => fuelReserve;
        public void SetFuelReserve(int fuelReserve) => this.fuelReserve = fuelReserve;

        public int GetPrimaryLoad() => primaryLoad;
        public void SetPrimaryLoad(int primaryLoad) => this.primaryLoad = primaryLoad;

        public int GetSecondaryLoad() => secondaryLoad;
        public void SetSecondaryLoad(int secondaryLoad) => this.secondaryLoad = secondaryLoad;

        public int GetTertiaryLoad() => tertiaryLoad;
        public void SetTertiaryLoad(int tertiaryLoad) => this.tertiaryLoad = tertiaryLoad;

        public int GetFuelTrim() => fuelTrim;
        public void SetFuelTrim(int fuelTrim) => this.fuelTrim = fuelTrim;

        public int GetCompartments() => compartments;
        public void SetCompartments(int compartments) => this.compartments = compartments;

        /// <summary>
        /// BuildConfigLines writes this and the other unit properties by enum name, not by number.
        /// </summary>
        public WeightUnit UnitWeights { get; set; }
        public TemperatureUnit UnitTemperature { get; set; }
        public PressureUnit UnitBaro { get; set; }
        public VolumeUnit UnitVolume { get; set; }

        public bool GetReady() => ready;
        public void SetReady(bool ready) => this.ready = ready;

        public AltitudeUnit GetAltitudeUnit() => altitudeUnit;
        public void SetAltitudeUnit(AltitudeUnit altitudeUnit) => this.altitudeUnit = altitudeUnit;

        /// <summary>
        /// Written as its integer value, not its name.
        /// </summary>
        public CabinMemoMode CidsCabinMemo { get; set; }

        public bool GetPressurized() => pressurized;
        public void SetPressurized(bool pressurized) => this.pressurized = pressurized;

        public bool CidsBoardingMusic { get; set; }
        public bool FwcIcingDetectors { get; set; }
        public bool SdacV1Call { get; set; }

        public bool GetApuAvailable() => apuAvailable;
        public void SetApuAvailable(bool apuAvailable) => this.apuAvailable = apuAvailable;

        public int FmgcThrRed { get; set; }
        public int FmgcThrAcc { get; set; }
        public int FmgcEngOutAcc { get; set; }
        public int FmgcAirportRwyLimit { get; set; }
        public double FmgcIdleFac { get; set; }
        public double FmgcPerfFac { get; set; }

        /// <summary>
        /// Not reset by ApplyDefaults. The config includes it only for A321 and A321Sl, and every
        /// load sheet includes it.
        /// </summary>
        public bool BrakeFans { get; set; }
        public bool AdmBuss { get; set; }
        /// <summary>
        /// This is the only enum read back from a file, parsed as an integer by ParseCargoBelts.
        /// </summary>
        public CargoBeltState CargoBelts { get; set; }
        public bool Dcdu { get; set; }
        public bool DdrmiInstalled { get; set; }
        public bool Chevrons { get; set; }

        public bool GetSpoilers() => spoilers;
        public void SetSpoilers(bool spoilers) => this.spoilers = spoilers;

        public bool IsisNewModel { get; set; }
        public bool StrobeBlocker { get; set; }

        public bool GetWingLights() => wingLights;
        public void SetWingLights(bool wingLights) => this.wingLights = wingLights;

        public double GetSlopeAngle() => slopeAngle;
        public void SetSlopeAngle(double slopeAngle) => this.slopeAngle = slopeAngle;

        #region Baro Metering
        /// <summary>
        /// These flags are written only into the load sheet, in this declaration order.
        /// ApplyDefaults turns on all of them except TwoThousandFiveHundred.
        /// </summary>
        public bool TwoThousandFiveHundred { get; set; }
        public bool TwentyFiveHundred { get; set; }
        public bool TwoThousand { get; set; }
        public bool OneThousand { get; set; }
        public bool FiveHundred { get; set; }
        public bool FourHundred { get; set; }
        public bool ThreeHundred { get; set; }
        public bool TwoHundred { get; set; }
        public bool OneHundred { get; set; }
        public bool Fifty { get; set; }
        public bool Forty { get; set; }
        public bool Thirty { get; set; }
        public bool Twenty { get; set; }
        public bool Ten { get; set; }
        public bool Five { get; set; }
        #endregion

        #region Weights (in kg)
        /// <summary>
        /// ApplyDefaults sets these weights per variant, and they are written in the config's final
        /// section.
        /// </summary>
        public int BasicAirframeWeight { get; set; }
        public int MaxZeroFuelWeight { get; set; }

        public int GetTakeoffFuel() => takeoffFuel;
        public void SetTakeoffFuel(int takeoffFuel) => this.takeoffFuel = takeoffFuel;

        public int MaxLandingWeight { get; set; }

        public int GetMaxTakeoffWeight() => maxTakeoffWeight;
        public void SetMaxTakeoffWeight(int maxTakeoffWeight) => this.maxTakeoffWeight = maxTakeoffWeight;

        public int GetMaxFuelCapacity() => maxFuelCapacity;
        public void SetMaxFuelCapacity(int maxFuelCapacity) => this.maxFuelCapacity = maxFuelCapacity;
        #endregion

        public string GetBackupPath() => backupPath;
        public void SetBackupPath(string backupPath) => this.backupPath = backupPath;

        public string GetLoadSheetPath() => loadSheetPath;
        public void SetLoadSheetPath(string loadSheetPath) => this.loadSheetPath = loadSheetPath;

        public string GetConfigPath() => configPath;
        public void SetConfigPath(string configPath) => this.configPath = configPath;

        #region Load
        public void LoadFromFile(string path)
        {
            // Every exception in the block goes to the catch below, which logs and returns. This
            // includes a line with no '=' (parts[1] is out of range) and a non-numeric fuel
            // reserve. Defaults and any lines applied before the failure are kept.
            try
            {
                SetConfigPath(path);
                // Defaults run before the existence check, so a missing file still leaves a
                // complete default profile. They must also come before parsing, because
                // ParseFuelAndLoads clamps against the variant's MaxFuelCapacity.
                ApplyDefaults();
                if (!File.Exists(GetConfigPath()))
                {
                    return;
                }
                string[] lines = File.ReadAllLines(path);
                foreach (string line in lines)
                {
                    if (IsCommentOrEmpty(line))
                    {
                        continue;
                    }
                    // The split happens at every '=', so for 'a=b=c' only 'b' becomes the value.
                    // Whitespace around key and value is trimmed after any trailing comment has
                    // been removed.
                    string[] parts = StripComment(line).Split('=');
                    string key = parts[0].Trim();
                    string value = parts[1].Trim();
                    ApplySetting(key, value);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"{ResourceStrings.GetString(-489425437)}{GetProfileName()}{ResourceStrings.GetString(-489425482)}{ex}");
            }
        }

        /// <summary>
        /// Returns true for blank or whitespace-only lines and for lines starting with either of
        /// two resource-defined prefixes. The line is not trimmed first, so an indented prefix does
        /// not count.
        /// </summary>
        private bool IsCommentOrEmpty(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return true;
            }
            if (line.StartsWith(ResourceStrings.GetString(-489479639)))
            {
                return true;
            }
            return line.StartsWith(ResourceStrings.GetString(-489425479));
        }

        /// <summary>
        /// Keeps only the text before the first occurrence of the marker, so a comment after a
        /// setting is dropped. A line without the marker comes back unchanged.
        /// </summary>
        private string StripComment(string line)
        {
            string marker = ResourceStrings.GetString(-489479639);
            if (line.Contains(marker))
            {
                return line.Split(new string[] { marker }, StringSplitOptions.None)[0];
            }
            return line;
        }

        /// <summary>
        /// Compares the trimmed key exactly and case-sensitively against resource-defined names,
        /// and the first match wins. Text settings are stored verbatim and numeric ones are parsed.
        /// An unknown key is logged and skipped, and the load goes on.
        /// </summary>
        private void ApplySetting(string key, string value)
        {
            if (key == ResourceStrings.GetString(-489483784))
            {
                SetOrigin(value);
            }
            else if (key == ResourceStrings.GetString(-489484019))
            {
                SetFileName(value);
            }
            else if (key == ResourceStrings.GetString(-489480287))
            {
                SetTemplateName(value);
            }
            else if (key == ResourceStrings.GetString(-489484008))
            {
                AtcId = value;
            }
            else if (key == ResourceStrings.GetString(-489483990))
            {
                AtcAirline = value;
            }
            else if (key == ResourceStrings.GetString(-489444060))
            {
                SetDestination(value);
            }
            else if (key == ResourceStrings.GetString(-489483800))
            {
                SetFlightNumber(value);
            }
            else if (key == ResourceStrings.GetString(-489483840))
            {
                SetRegistration(value);
            }
            else if (key == ResourceStrings.GetString(-489425503))
            {
                // A non-numeric value is logged with the flight number and profile name, and the
                // previous payload limit stays (2 after ApplyDefaults).
                try
                {
                    SetPayloadLimit(Convert.ToInt32(value));
                }
                catch
                {
                    Logger.Log($"{ResourceStrings.GetString(-489425510)}{GetFlightNumber()}{ResourceStrings.GetString(-489480228)}{GetProfileName()}{ResourceStrings.GetString(-489425822)}{value}");
                }
            }
            else if (key == ResourceStrings.GetString(-489443969))
            {
                ParseFuelAndLoads(value);
            }
            else if (key == ResourceStrings.GetString(-489444005))
            {
                ParseCargoBelts(value);
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(-489425835) + key + ResourceStrings.GetString(-489425846));
            }
        }

        /// <summary>
        /// Expects 'reserve/primary/secondary/tertiary'. The reserve parse has no guard, so a
        /// non-numeric first field escapes to the catch in LoadFromFile. The reserve is capped at
        /// capacity: with A320 defaults (capacity 195), '200/…' stores 195.
        /// </summary>
        private void ParseFuelAndLoads(string value)
        {
            string[] parts = value.Split('/');
            SetFuelReserve(Convert.ToInt32(parts[0]));
            if (GetMaxFuelCapacity() <= GetFuelReserve())
            {
                SetFuelReserve(GetMaxFuelCapacity());
            }
            // Loads are parsed in order, and the empty catch stops at the first missing or bad
            // field. For example, '150/10' sets the primary load to 10 and leaves secondary and
            // tertiary at their defaulted 0.
            try
            {
                SetPrimaryLoad(Convert.ToInt32(parts[1]));
                SetSecondaryLoad(Convert.ToInt32(parts[2]));
                SetTertiaryLoad(Convert.ToInt32(parts[3]));
            }
            catch
            {
            }
        }

        private void ParseCargoBelts(string value)
        {
            try
            {
                // Convert.ToInt32 accepts any integer and the cast does not check the enum, so '5'
                // is stored as an undefined CargoBeltState. Only non-numeric text reaches the
                // catch, which leaves the Belts default in place.
                CargoBelts = (CargoBeltState)Convert.ToInt32(value);
            }
            catch
            {
                Logger.Log($"{ResourceStrings.GetString(-489425875)}{GetFlightNumber()}{ResourceStrings.GetString(-489480228)}{GetProfileName()}{ResourceStrings.GetString(-489425822)}{value}");
            }
        }

        /// <summary>
        /// Does not touch fileName, templateName, AtcId, BrakeFans, AdmBuss, profileName,
        /// configPath or the variant, so those survive between loads.
        /// </summary>
        private void ApplyDefaults()
        {
            SetDestination(ResourceStrings.GetString(-489425680));
            SetOrigin(ResourceStrings.GetString(-489480462));
            SetRegistration(ResourceStrings.GetString(-489462034));
            SetFlightNumber(ResourceStrings.GetString(-489462034));
            AtcAirline = ResourceStrings.GetString(-489425689);
            SetFuelReserve(180);
            CargoBelts = CargoBeltState.Belts;
            UnitWeights = WeightUnit.Kg;
            SetAltitudeUnit(AltitudeUnit.Meters);
            UnitBaro = PressureUnit.Hpa;
            FmgcThrRed = 1500;
            FmgcThrAcc = 1500;
            FmgcEngOutAcc = 1500;
            FmgcAirportRwyLimit = 1300;
            CidsCabinMemo = CabinMemoMode.NoMemo;
            SetPressurized(true);
            CidsBoardingMusic = false;
            SetWingLights(false);
            FwcIcingDetectors = true;
            UnitTemperature = TemperatureUnit.Celsius;
            UnitVolume = VolumeUnit.Quarts;
            SetReady(false);
            SetApuAvailable(false);
            SdacV1Call = false;
            SetPayloadLimit(2);
            FmgcPerfFac = 0d;
            FmgcIdleFac = 0d;
            // Covers all five variants, and each Sl variant shares its base model's figures. The
            // fuel reserve of 180 set above is overwritten here by each variant's own reserve.
            switch (GetVariant())
            {
                case AirframeVariant.A320:
                case AirframeVariant.A320Sl:
                    BasicAirframeWeight = 42338;
                    MaxZeroFuelWeight = 62500;
                    MaxLandingWeight = 64500;
                    SetTakeoffFuel(73500);
                    SetMaxTakeoffWeight(43842);
                    SetMaxFuelCapacity(195);
                    SetFuelReserve(180);
                    break;
                case AirframeVariant.A321:
                case AirframeVariant.A321Sl:
                    BasicAirframeWeight = 48500;
                    MaxZeroFuelWeight = 71500;
                    MaxLandingWeight = 77800;
                    SetTakeoffFuel(93500);
                    SetMaxTakeoffWeight(50288);
                    SetMaxFuelCapacity(230);
                    SetFuelReserve(202);
                    break;
                case AirframeVariant.A319:
                    BasicAirframeWeight = 39932;
                    MaxZeroFuelWeight = 58500;
                    MaxLandingWeight = 62500;
                    SetTakeoffFuel(75500);
                    SetMaxTakeoffWeight(41150);
                    SetMaxFuelCapacity(160);
                    SetFuelReserve(155);
                    break;
            }
            TwoThousandFiveHundred = false;
            TwentyFiveHundred = true;
            TwoThousand = true;
            OneThousand = true;
            FiveHundred = true;
            FourHundred = true;
            ThreeHundred = true;
            TwoHundred = true;
            OneHundred = true;
            Fifty = true;
            Forty = true;
            Thirty = true;
            Twenty = true;
            Ten = true;
            Five = true;
            StrobeBlocker = false;
            Dcdu = false;
            DdrmiInstalled = false;
            Chevrons = false;
            SetSpoilers(false);
            IsisNewModel = false;
            SetCompartments(0);
            SetFuelTrim(45);
            // BackupPath and LoadSheetPath get the same resource-defined default.
            SetBackupPath(ResourceStrings.GetString(-489487386));
            SetLoadSheetPath(ResourceStrings.GetString(-489487386));
            SetPrimaryLoad(0);
            SetSecondaryLoad(0);
            SetTertiaryLoad(0);
        }
        #endregion

        #region Save
        /// <summary>
        /// Returns a status string: one resource message on success, or an error message followed
        /// by the file name. Every failure is logged through LogSaveError and none is rethrown.
        /// </summary>
        public string SaveConfig()
        {
            try
            {
                // With AtcAirline 'X' and profile 'P', the derived file name is X, a separator, P
                // and a suffix, joined in that order. The template name below is built the same
                // way from the flight number and profile.
                if (string.IsNullOrEmpty(GetFileName()))
                {
                    SetFileName(string.Concat(AtcAirline, ResourceStrings.GetString(-489480046), GetProfileName(), ResourceStrings.GetString(-489485256)));
                }
                if (string.IsNullOrEmpty(GetTemplateName()))
                {
                    SetTemplateName(string.Concat(GetFlightNumber(), ResourceStrings.GetString(-489480228), GetProfileName()));
                }
                // Before writing, the current file is moved to a fixed backup name in the same
                // directory. An existing backup is deleted first because File.Move fails when the
                // target exists. If the move fails, nothing is written and the old file stays
                // where it was.
                if (File.Exists(GetConfigPath()))
                {
                    try
                    {
                        string backup = FileUtilities.CombinePath(Path.GetDirectoryName(GetConfigPath()), ResourceStrings.GetString(-489425686));
                        if (File.Exists(backup))
                        {
                            File.Delete(backup);
                        }
                        File.Move(GetConfigPath(), FileUtilities.NormalizePath(backup));
                        // After a successful move the original path is gone, so this delete runs
                        // only if a file has appeared there again.
                        if (File.Exists(GetConfigPath()))
                        {
                            File.Delete(GetConfigPath());
                        }
                    }
                    catch (Exception ex)
                    {
                        LogSaveError(ex);
                        return ResourceStrings.GetString(-489425723) + GetFileName();
                    }
                }
                try
                {
                    // If this write fails after the move, the previous settings exist only in the
                    // backup file. The lines are joined without a final line break.
                    File.WriteAllText(GetConfigPath(), string.Join(Environment.NewLine, BuildConfigLines()));
                    return ResourceStrings.GetString(-489425770);
                }
                catch (Exception ex)
                {
                    LogSaveError(ex);
                    return ResourceStrings.GetString(-489425768) + GetFileName();
                }
            }
            catch (Exception ex)
            {
                LogSaveError(ex);
                return ResourceStrings.GetString(-489425723) + GetFileName();
            }
        }

        /// <summary>
        /// Writes two log lines: a failure message with the file name, then the exception message.
        /// </summary>
        private void LogSaveError(Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489425768) + GetFileName());
            Logger.Log(ResourceStrings.GetString(-489425057) + ex.Message);
        }

        /// <summary>
        /// Concatenates the prefix with the value's ToString. Enums come out by name (UnitWeights
        /// gives 'Kg'), so callers cast CargoBelts and CidsCabinMemo to int to get numbers. Doubles
        /// such as FmgcIdleFac use the current culture's decimal separator.
        /// </summary>
        private static string Entry(int key, object value) => ResourceStrings.GetString(key) + value;

        /// <summary>
        /// Booleans are written as 1 or 0.
        /// </summary>
        private static int Flag(bool value) => value ? 1 : 0;

        /// <summary>
        /// Both the config and the load sheet use this, so a line added here appears in both files,
        /// in this order.
        /// </summary>
        private void AddSettingLines(List<string> lines)
        {
            lines.Add(Entry(-489447169, (int)CargoBelts));
            lines.Add(Entry(-489447053, UnitWeights));
            lines.Add(Entry(-489425128, GetAltitudeUnit()));
            lines.Add(Entry(-489447136, UnitBaro));
            lines.Add(Entry(-489446999, FmgcThrRed));
            lines.Add(Entry(-489447035, FmgcThrAcc));
            lines.Add(Entry(-489447311, FmgcEngOutAcc));
            lines.Add(Entry(-489447319, FmgcAirportRwyLimit));
            lines.Add(Entry(-489447349, FmgcIdleFac));
            lines.Add(Entry(-489447388, FmgcPerfFac));
            lines.Add(Entry(-489447151, (int)CidsCabinMemo));
            lines.Add(Entry(-489424905, Flag(GetPressurized())));
            lines.Add(Entry(-489447160, Flag(CidsBoardingMusic)));
            lines.Add(Entry(-489424914, Flag(FwcIcingDetectors)));
            lines.Add(Entry(-489447057, UnitTemperature));
            lines.Add(Entry(-489447097, UnitVolume));
            lines.Add(Entry(-489447118, Flag(GetReady())));
            lines.Add(Entry(-489446972, Flag(SdacV1Call)));
            lines.Add(Entry(-489446992, Flag(GetApuAvailable())));
            lines.Add(Entry(-489447279, Flag(IsisNewModel)));
            lines.Add(Entry(-489447190, Flag(Dcdu)));
            lines.Add(Entry(-489424955, GetFuelTrim()));
            lines.Add(Entry(-489424968, Flag(GetWingLights())));
            lines.Add(Entry(-489447409, Flag(AdmBuss)));
        }

        /// <summary>
        /// The config includes these lines only for A320Sl and A321Sl, but every load sheet
        /// includes them.
        /// </summary>
        private void AddEquipmentLines(List<string> lines)
        {
            lines.Add(Entry(-489447285, Flag(StrobeBlocker)));
            lines.Add(Entry(-489447223, Flag(Chevrons)));
            lines.Add(Entry(-489447239, Flag(GetSpoilers())));
            lines.Add(Entry(-489447202, Flag(DdrmiInstalled)));
        }

        /// <summary>
        /// Lines follow a fixed order: a header, the identity values, the fuel and loads line,
        /// extras for the variant, a section line, shared settings, equipment for Sl variants, then
        /// the weights between their own section line and a closing line.
        /// </summary>
        private string[] BuildConfigLines()
        {
            List<string> lines = new List<string>
            {
                ResourceStrings.GetString(-489479235),
                ResourceStrings.GetString(-489476649) + GetTemplateName(),
                ResourceStrings.GetString(-489443834) + AtcId,
                ResourceStrings.GetString(-489443832) + AtcAirline,
                ResourceStrings.GetString(-489443609) + GetFileName(),
                ResourceStrings.GetString(-489476443) + GetOrigin(),
                ResourceStrings.GetString(-489443629) + GetDestination(),
                ResourceStrings.GetString(-489476475) + GetRegistration(),
                ResourceStrings.GetString(-489443633) + GetFlightNumber()
            };
            string separator = ResourceStrings.GetString(-489463331);
            // The fuel reserve and the three loads share one line, joined by a resource-defined
            // separator. ParseFuelAndLoads splits its value on '/' in the same field order.
            lines.Add($"{ResourceStrings.GetString(-489443692)}{GetFuelReserve()}{separator}{GetPrimaryLoad()}{separator}{GetSecondaryLoad()}{separator}{GetTertiaryLoad()}");

            // A319 adds the payload limit, and A321 and A321Sl add compartments and BrakeFans.
            // A320 and A320Sl add nothing here.
            switch (GetVariant())
            {
                case AirframeVariant.A319:
                    lines.Add(Entry(-489425106, GetPayloadLimit()));
                    break;
                case AirframeVariant.A321:
                case AirframeVariant.A321Sl:
                    lines.Add(Entry(-489443676, GetCompartments()));
                    lines.Add(Entry(-489447407, Flag(BrakeFans)));
                    break;
            }

            lines.Add(ResourceStrings.GetString(-489443709));
            AddSettingLines(lines);

            // The equipment lines go in only for the two Sl variants.
            AirframeVariant current = GetVariant();
            if (current == AirframeVariant.A320Sl || current == AirframeVariant.A321Sl)
            {
                AddEquipmentLines(lines);
            }

            // This section line opens the weights block, which the closing line after it ends.
            lines.Add(ResourceStrings.GetString(-489446500));
            lines.Add(Entry(-489446516, BasicAirframeWeight));
            lines.Add(Entry(-489425006, GetMaxTakeoffWeight()));
            lines.Add(Entry(-489446815, MaxZeroFuelWeight));
            lines.Add(Entry(-489446843, GetTakeoffFuel()));
            lines.Add(Entry(-489446853, MaxLandingWeight));
            lines.Add(ResourceStrings.GetString(-489446555));
            return lines.ToArray();
        }

        /// <summary>
        /// Unlike the config, the load sheet includes equipment, compartments and BrakeFans for
        /// every variant and ends with the baro flags. It has no file name, origin, destination,
        /// fuel line or weights.
        /// </summary>
        private string[] BuildLoadSheetLines()
        {
            List<string> lines = new List<string>
            {
                ResourceStrings.GetString(-489479235),
                ResourceStrings.GetString(-489443832) + AtcAirline,
                ResourceStrings.GetString(-489476475) + GetRegistration(),
                ResourceStrings.GetString(-489443633) + GetFlightNumber(),
                ResourceStrings.GetString(-489443709)
            };
            AddSettingLines(lines);
            AddEquipmentLines(lines);
            lines.Add(Entry(-489443676, GetCompartments()));
            lines.Add(Entry(-489447407, Flag(BrakeFans)));
            lines.Add(ResourceStrings.GetString(-489446555));

            // The baro flags are written in descending order, matching the property declarations.
            lines.Add(Entry(-489425290, Flag(TwoThousandFiveHundred)));
            lines.Add(Entry(-489425321, Flag(TwentyFiveHundred)));
            lines.Add(Entry(-489446634, Flag(TwoThousand)));
            lines.Add(Entry(-489446630, Flag(OneThousand)));
            lines.Add(Entry(-489446642, Flag(FiveHundred)));
            lines.Add(Entry(-489446411, Flag(FourHundred)));
            lines.Add(Entry(-489446408, Flag(ThreeHundred)));
            lines.Add(Entry(-489446417, Flag(TwoHundred)));
            lines.Add(Entry(-489446446, Flag(OneHundred)));
            lines.Add(Entry(-489446439, Flag(Fifty)));
            lines.Add(Entry(-489446449, Flag(Forty)));
            lines.Add(Entry(-489446475, Flag(Thirty)));
            lines.Add(Entry(-489446469, Flag(Twenty)));
            lines.Add(Entry(-489446495, Flag(Ten)));
            lines.Add(Entry(-489446505, Flag(Five)));
            return lines.ToArray();
        }

        /// <summary>
        /// With config path C:\a\b\c.ini, the two GetDirectoryName calls give C:\a, and the prefix,
        /// profile name and suffix are appended directly to that. Any existing file is deleted
        /// first. A failure while deleting or writing is logged and returned as the message plus
        /// file name.
        /// </summary>
        public string ExportReport()
        {
            string path = FileUtilities.NormalizePath(Path.GetDirectoryName(Path.GetDirectoryName(GetConfigPath())) + ResourceStrings.GetString(-489423786) + GetProfileName() + ResourceStrings.GetString(-489423793));
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489425334) + GetFileName());
                Logger.Log(ResourceStrings.GetString(-489425400) + ex.Message);
                return ResourceStrings.GetString(-489425334) + GetFileName();
            }
            try
            {
                // Create followed by Dispose leaves an empty file and releases its handle before
                // WriteAllLines opens it.
                File.Create(path).Dispose();
                // Writes the same lines that SaveConfig produces, but without the backup step, and
                // ending with a line break.
                File.WriteAllLines(path, BuildConfigLines());
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489425334) + GetFileName());
                Logger.Log(ResourceStrings.GetString(-489425400) + ex.Message);
                return ResourceStrings.GetString(-489425334) + GetFileName();
            }
            return ResourceStrings.GetString(-489425770);
        }

        /// <summary>
        /// Picks a folder by variant and writes BuildLoadSheetLines beneath the data root, in a
        /// path that includes the flight number. Failures are logged and returned as a message plus
        /// file name instead of being thrown.
        /// </summary>
        public string ExportLoadSheet()
        {
            string folder;
            switch (GetVariant())
            {
                case AirframeVariant.A319:
                    folder = ResourceStrings.GetString(-489455582);
                    break;
                case AirframeVariant.A320:
                    folder = ResourceStrings.GetString(-489425225);
                    break;
                case AirframeVariant.A321:
                    folder = ResourceStrings.GetString(-489480316);
                    break;
                case AirframeVariant.A320Sl:
                    folder = ResourceStrings.GetString(-489424378);
                    break;
                case AirframeVariant.A321Sl:
                    folder = ResourceStrings.GetString(-489424376);
                    break;
                default:
                    // A null folder adds nothing when interpolated, so the path goes straight from
                    // the prefix to the flight-number part.
                    folder = null;
                    break;
            }
            string path = FileUtilities.NormalizePath($"{AddonManager.GetDataRoot()}{ResourceStrings.GetString(-489424853)}{folder}{ResourceStrings.GetString(-489425222)}{GetFlightNumber()}{ResourceStrings.GetString(-489425237)}");
            try
            {
                // The directory path differs from the file path only in its final suffix.
                // CreateDirectory does nothing if the directory already exists, and it runs before
                // the delete so the write below has a folder.
                Directory.CreateDirectory(FileUtilities.NormalizePath($"{AddonManager.GetDataRoot()}{ResourceStrings.GetString(-489424853)}{folder}{ResourceStrings.GetString(-489425222)}{GetFlightNumber()}{ResourceStrings.GetString(-489425280)}"));
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489551501) + GetFileName());
                Logger.Log(ResourceStrings.GetString(-489551545) + ex.Message);
                return ResourceStrings.GetString(-489551501) + GetFileName();
            }
            try
            {
                File.Create(path).Dispose();
                File.WriteAllLines(path, BuildLoadSheetLines());
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489551501) + GetFileName());
                Logger.Log(ResourceStrings.GetString(-489551545) + ex.Message);
                // This failure returns the general save-failure message that SaveConfig also uses,
                // while the log lines carry the export message.
                return ResourceStrings.GetString(-489425723) + GetFileName();
            }
            return ResourceStrings.GetString(-489425770);
        }
        #endregion

        /// <summary>
        /// Each variant has its own defaults, its own extra lines in the settings file and its own
        /// load sheet folder.
        /// </summary>
        public enum AirframeVariant
        {
            /// <summary>
            /// A319 has the value 0, so an unset variant field reads as A319 and gets its defaults.
            /// </summary>
            A319,
            A320,
            A321,
            A320Sl,
            A321Sl
        }

        public enum AltitudeUnit
        {
            Meters = 0,
            Feet = 1
        }

        /// <summary>
        /// Written by name through Entry, so renaming a member changes the saved text.
        /// </summary>
        public enum WeightUnit
        {
            Kg = 0,
            Lbs = 1
        }

        /// <summary>
        /// The numeric values matter because BuildConfigLines writes this enum as an integer.
        /// </summary>
        public enum CabinMemoMode
        {
            NoMemo = 0,
            RightMemo = 1,
            LeftMemo = 2
        }

        /// <summary>
        /// The numbers are the file format: CargoBelts is saved as (int) and restored by casting
        /// Convert.ToInt32 of the value.
        /// </summary>
        public enum CargoBeltState
        {
            Bulk = 0,
            Belts = 1
        }

        public enum PressureUnit
        {
            Hpa = 0,
            Hg = 1
        }

        public enum VolumeUnit
        {
            Quarts = 0,
            Liters = 1
        }

        public enum TemperatureUnit
        {
            Celsius = 0,
            Fahrenheit = 1
        }
    }
}
