/*
 * Converts between a text profile of key and value lines and a ProductManagement object.
 * LoadProfile reads every line of an existing file and hands them to ParseSettings. ParseSettings
 * splits each line on '=' into a lowercased key and a value, picks a candidate property by key
 * length and one character, confirms it by exact comparison with a StringTable string, and
 * converts the value with the small Parse helpers. A failing line is logged and skipped, so the
 * result keeps defaults for anything missing or unreadable. SaveSettings goes the other way,
 * writing prefixed lines in a fixed order, with booleans and enum names in forms the Parse helpers
 * read back.
 */
using System;
using System.IO;
using AddonManager;

/// <summary>
/// Holds no fields, so separate loads and saves share no state and each load builds a new
/// ProductManagement.
/// </summary>
internal sealed class ProfileFiles
{
    /// <summary>
    /// Hole die Einstellungen aus Datei
    /// </summary>
    /// <param name="path">Pfad zur Datei</param>
    /// <returns>ProductManagement</returns>
    public ProductManagement LoadProfile(string path)
    {
        // When no file exists at path the method returns null, not an empty profile, so callers
        // must check for null. Read errors from File.ReadAllLines are not caught here, unlike the
        // per-line errors inside ParseSettings, so they reach the caller.
        if(File.Exists(path))
            return ParseSettings(File.ReadAllLines(path));
        return null;
    }

    /// <summary>
    /// Gibt bool des Strings zurück, prüft auf den Text für wahr
    /// </summary>
    /// <param name="str">Wert</param>
    /// <returns>bool mit dem geparsten Wert</returns>
    private static bool ParseBool(string str)
    {
        // After trimming surrounding whitespace, only an exact, case-sensitive match with this one
        // StringTable string counts as true. Any other text reads as false rather than raising an
        // error, so a mistyped value silently becomes false instead of being logged by
        // ParseSettings.
        return str.Trim() == StringTable.GetString(-489459709);
    }

    /// <summary>
    /// Holt decimal aus String raus
    /// </summary>
    /// <param name="str">String mit Zahl</param>
    /// <returns>decimal mit dem umgewandelten Wert, falls nicht, dann decimal.Zero</returns>
    private static decimal ParseDecimal(string str)
    {
        // decimal.TryParse without a format provider uses the current culture, so the decimal
        // separator it expects depends on the machine. Text that does not parse becomes
        // decimal.Zero instead of throwing, so a bad factor turns into 0 and, unlike int values,
        // is not logged by ParseSettings.
        return decimal.TryParse(str.Trim(), out var d) ? d : decimal.Zero;
    }

    /// <summary>
    /// Liest einen bestimmten Wert aus der Datei aus in Enum
    /// </summary>
    /// <param name="str">Wert in String</param>
    /// <returns>ProductManagement.WeightUnit</returns>
    private static ProductManagement.WeightUnit ParseWeightUnit(string str)
    {
        // Enum.Parse with ignoreCase true accepts any casing of a member name, which is why
        // SaveSettings can write names lowercased. An unknown name throws ArgumentException, which
        // the try block in ParseSettings catches and logs, leaving the property unchanged.
        // Enum.Parse also accepts numeric text, and a number outside the defined members is
        // returned as-is. The four parsers below behave the same way for their own enum types.
        return (ProductManagement.WeightUnit)Enum.Parse(typeof(ProductManagement.WeightUnit), str.Trim(), true);
    }

    /// <summary>
    /// Liest einen bestimmten Wert aus der Datei aus in Enum
    /// </summary>
    /// <param name="str">Wert in String</param>
    /// <returns>ProductManagement.TemperatureUnit</returns>
    private static ProductManagement.TemperatureUnit ParseTemperatureUnit(string str)
    {
        return (ProductManagement.TemperatureUnit)Enum.Parse(typeof(ProductManagement.TemperatureUnit), str.Trim(), true);
    }

    /// <summary>
    /// Liest einen bestimmten Wert aus der Datei aus in Enum
    /// </summary>
    /// <param name="str">Wert in String</param>
    /// <returns>ProductManagement.VolumeUnit</returns>
    private static ProductManagement.VolumeUnit ParseVolumeUnit(string str)
    {
        return (ProductManagement.VolumeUnit)Enum.Parse(typeof(ProductManagement.VolumeUnit), str.Trim(), true);
    }

    /// <summary>
    /// Liest einen bestimmten Wert aus der Datei aus in Enum
    /// </summary>
    /// <param name="str">Wert in String</param>
    /// <returns>ProductManagement.BaroUnit</returns>
    private static ProductManagement.BaroUnit ParseBaroUnit(string str)
    {
        return (ProductManagement.BaroUnit)Enum.Parse(typeof(ProductManagement.BaroUnit), str.Trim(), true);
    }

    /// <summary>
    /// Liest einen bestimmten Wert aus der Datei aus in Enum
    /// </summary>
    /// <param name="str">Wert in String</param>
    /// <returns>ProductManagement.CabinMemoMode</returns>
    private static ProductManagement.CabinMemoMode ParseCabinMemoMode(string str)
    {
        return (ProductManagement.CabinMemoMode)Enum.Parse(typeof(ProductManagement.CabinMemoMode), str.Trim(), true);
    }

    /// <summary>
    /// Liest einen bestimmten Wert aus der Datei aus in Enum
    /// </summary>
    /// <param name="str">Wert in String</param>
    /// <returns>ProductManagement.CargoBeltsMode</returns>
    private static ProductManagement.CargoBeltsMode ParseCargoBeltsMode(string str)
    {
        return (ProductManagement.CargoBeltsMode)Enum.Parse(typeof(ProductManagement.CargoBeltsMode), str.Trim(), true);
    }

    /// <summary>
    /// Liest die Settings aus dem String-Array aus
    /// </summary>
    /// <param name="settings">Konfiguration in einem Array mit "ParaName=ParaValue"</param>
    /// <returns>ProductManagement</returns>
    private static ProductManagement ParseSettings(string[] settings)
    {
        string key = null, value = null;
        string[] split;
        string[] parts;
        // One object is filled line by line. A property whose line is absent, malformed or fails
        // keeps whatever the constructor set, and when a key appears twice the later line wins.
        var set = new ProductManagement();
        foreach(var setting in settings)
        {
            // The try covers a single line, so an exception from int.Parse, Enum.Parse or a
            // version part stops only that line. Assignments already made on that line stay in
            // place, and the loop moves on to the next line.
            try
            {
                split = setting.Split('=');

                // Lines that do not split into exactly two parts are skipped. That covers lines
                // with no '=' and values that themselves contain '='; for example, "a=b=c" splits
                // into three parts and is dropped.
                if(split.Length != 2) continue;
                // Lowercasing the key with the invariant culture makes key matching
                // case-insensitive, but it also means only a lowercase StringTable string can ever
                // equal key. Only the key is lowercased; the value keeps its case.
                key = split[0].Trim().ToLowerInvariant();
                value = split[1].Trim();
                if(key is null)
                    continue;

                // Switching on length first, then on one character, narrows each key to one or two
                // candidates before the full string comparison. The character chosen is one that
                // differs among keys of that length: index 0 for most lengths, 10 for 12-character
                // keys, 5 for 13 and 4 for 18. The exact comparison still decides, so a key that
                // only shares length and character sets nothing, as does any length not listed.
                switch(key.Length)
                {
                    case 11:
                        switch(key[0])
                        {
                            case 'a':
                                if(key == StringTable.GetString(-489483990))
                                    set.AtcAirline = value.Trim();
                                break;
                            case 'c':
                                if(key == StringTable.GetString(-489444005))
                                    set.CargoBelts = ParseCargoBeltsMode(value);
                                break;
                            case 'm':
                                if(key == StringTable.GetString(-489443969))
                                {
                                    // A value containing this StringTable string is treated as a
                                    // multi-part version and split on '/'; the first part is
                                    // required and becomes the major number.
                                    if(value.Contains(StringTable.GetString(-489463331)))
                                    {
                                        parts = value.Split('/');
                                        set.SetVersionMajor(int.Parse(parts[0]));
                                        // Minor, build and revision are reset before the optional
                                        // parts are read, so nothing from an earlier version line
                                        // survives. For example, parts 3 and 1 give 3, 1, 0, 0. If
                                        // a later part is not a number, int.Parse throws after the
                                        // major and the zeros are set, so the version keeps the
                                        // parts read so far.
                                        set.SetVersionMinor(0);
                                        set.SetVersionBuild(0);
                                        set.SetVersionRevision(0);
                                        if(parts.Length > 1)
                                        {
                                            set.SetVersionMinor(int.Parse(parts[1]));
                                        }

                                        if(parts.Length > 2)
                                        {
                                            set.SetVersionBuild(int.Parse(parts[2]));
                                        }

                                        if(parts.Length > 3)
                                        {
                                            set.SetVersionRevision(int.Parse(parts[3]));
                                        }
                                    }
                                    else
                                    {
                                        // Without the separator the whole value must be one
                                        // integer; the other three parts become 0, so "7" gives 7,
                                        // 0, 0, 0.
                                        set.SetVersionMajor(int.Parse(value));
                                        set.SetVersionMinor(0);
                                        set.SetVersionBuild(0);
                                        set.SetVersionRevision(0);
                                    }
                                }
                                break;
                            case 'u':
                                if(key == StringTable.GetString(-489443987))
                                    set.UnitVolume = ParseVolumeUnit(value);
                                break;
                        }

                        break;
                    case 12:
                        // Index 10 tells the 12-character keys apart, except that case 't' holds
                        // two keys, which the if/else below resolves by full comparison.
                        switch(key[10])
                        {
                            case 'a':
                                if(key == StringTable.GetString(-489449614))
                                    set.AirlineIcao = value.Trim();
                                break;
                            case 'c':
                                if(key == StringTable.GetString(-489443843))
                                    set.FmgcThrAcc = int.Parse(value);
                                break;
                            case 'e':
                                if(key == StringTable.GetString(-489444082))
                                    set.FmgcThrRed = int.Parse(value);
                                break;
                            case 'l':
                                if(key == StringTable.GetString(-489444077))
                                    set.SdacV1Call = ParseBool(value);
                                break;
                            case 'o':
                                if(key == StringTable.GetString(-489484019))
                                    set.SetAircraftType(value.Trim());
                                break;
                            case 's':
                                if(key == StringTable.GetString(-489444060))
                                    set.Msn = int.Parse(value);
                                break;
                            case 't':
                                if(key == StringTable.GetString(-489449631))
                                    set.AirlineIata = value.Trim();
                                else if(key == StringTable.GetString(-489444023))
                                    set.UnitWeights = ParseWeightUnit(value);
                                break;
                        }

                        break;
                    case 9:
                        switch(key[0])
                        {
                            case 's':
                                if(key == StringTable.GetString(-489483784))
                                    set.Secal = value.Trim();
                                break;
                            case 'u':
                                if(key == StringTable.GetString(-489443864))
                                    set.UnitBaro = ParseBaroUnit(value);
                                break;
                        }

                        break;
                    case 8:
                        switch(key[0])
                        {
                            case 'a':
                                if(key == StringTable.GetString(-489443893))
                                    set.AdmBuss = ParseBool(value);
                                break;
                            case 'c':
                                if(key == StringTable.GetString(-489443910))
                                    set.Chevrons = ParseBool(value);
                                break;
                            case 'n':
                                if(key == StringTable.GetString(-489443880))
                                    set.ActsInstalled = int.Parse(value);
                                break;
                        }

                        break;
                    case 16:
                        switch(key[0])
                        {
                            case 'f':
                                if(key == StringTable.GetString(-489443964))
                                    set.FmgcEngOutAcc = int.Parse(value);
                                break;
                            case 's':
                                if(key == StringTable.GetString(-489444225))
                                    set.SatdomInstalled = ParseBool(value);
                                break;
                            case 'u':
                                if(key == StringTable.GetString(-489443923))
                                    set.UnitTemperature = ParseTemperatureUnit(value);
                                break;
                        }

                        break;
                    case 10:
                        switch(key[0])
                        {
                            case 'b':
                                if(key == StringTable.GetString(-489444281))
                                    set.BrakeFans = ParseBool(value);
                                break;
                            case 'm':
                                if(key == StringTable.GetString(-489444266))
                                    set.MetricAltitude = ParseBool(value);
                                break;
                        }

                        break;
                    case 15:
                        switch(key[0])
                        {
                            case 'c':
                                if(key == StringTable.GetString(-489444300))
                                    set.CidsCabinMemo = ParseCabinMemoMode(value);
                                break;
                            case 'd':
                                if(key == StringTable.GetString(-489444306))
                                    set.DdrmiInstalled = ParseBool(value);
                                break;
                        }

                        break;
                    case 19:
                        switch(key[0])
                        {
                            case 'c':
                                if(key == StringTable.GetString(-489444328))
                                    set.CidsBoardingMusic = ParseBool(value);
                                break;
                            case 't':
                                if(key == StringTable.GetString(-489444098))
                                    set.TwentyFiveHundred = ParseBool(value);
                                break;
                        }

                        break;
                    case 17:
                        switch(key[0])
                        {
                            case 'f':
                                if(key == StringTable.GetString(-489444140))
                                    set.FwcIcingDetectors = ParseBool(value);
                                break;
                            case 's':
                                if(key == StringTable.GetString(-489444148))
                                    set.SdacPressureMonitor = ParseBool(value);
                                break;
                        }

                        break;
                    case 13:
                        // The 13-character keys are told apart at index 5, since they share their
                        // first characters.
                        switch(key[5])
                        {
                            case 'i':
                                if(key == StringTable.GetString(-489444199))
                                    set.FmgcIdleFac = ParseDecimal(value);
                                break;
                            case 'p':
                                if(key == StringTable.GetString(-489443467))
                                    set.FmgcPerfFac = ParseDecimal(value);
                                break;
                        }

                        break;
                    case 4:
                        switch(key[0])
                        {
                            case 'd':
                                if(key == StringTable.GetString(-489443487))
                                    set.Dcdu = ParseBool(value);
                                break;
                            case '1':
                                if(key == StringTable.GetString(-489443493))
                                    set.OneThousand = ParseBool(value);
                                break;
                            case '2':
                                if(key == StringTable.GetString(-489443500))
                                    set.TwoThousand = ParseBool(value);
                                break;
                        }

                        break;
                    case 14:
                        switch(key[0])
                        {
                            case 'i':
                                if(key == StringTable.GetString(-489443506))
                                    set.IsisNewModel = ParseBool(value);
                                break;
                            case 's':
                                if(key == StringTable.GetString(-489443525))
                                    set.StrobeBlocker = ParseBool(value);
                                break;
                        }

                        break;
                    case 3:
                        switch(key[0])
                        {
                            case '1':
                                if(key == StringTable.GetString(-489443364))
                                    set.OneHundred = ParseBool(value);
                                break;
                            case '2':
                                if(key == StringTable.GetString(-489443370))
                                    set.TwoHundred = ParseBool(value);
                                break;
                            case '3':
                                if(key == StringTable.GetString(-489443360))
                                    set.ThreeHundred = ParseBool(value);
                                break;
                            case '4':
                                if(key == StringTable.GetString(-489443334))
                                    set.FourHundred = ParseBool(value);
                                break;
                            case '5':
                                if(key == StringTable.GetString(-489443340))
                                    set.FiveHundred = ParseBool(value);
                                break;
                        }

                        break;
                    case 2:
                        switch(key[0])
                        {
                            case '1':
                                if(key == StringTable.GetString(-489455860))
                                    set.Ten = ParseBool(value);
                                break;
                            case '2':
                                if(key == StringTable.GetString(-489443399))
                                    set.Twenty = ParseBool(value);
                                break;
                            case '3':
                                if(key == StringTable.GetString(-489443408))
                                    set.Thirty = ParseBool(value);
                                break;
                            case '4':
                                if(key == StringTable.GetString(-489443381))
                                    set.Forty = ParseBool(value);
                                break;
                            case '5':
                                if(key == StringTable.GetString(-489443390))
                                    set.Fifty = ParseBool(value);
                                break;
                        }

                        break;
                    case 18:
                        // The 18-character keys differ at index 4, so that character picks the
                        // candidate.
                        switch(key[4])
                        {
                            case 'l':
                                if(key == StringTable.GetString(-489443770))
                                    set.MaxLandingWeight = int.Parse(value);
                                break;
                            case 't':
                                if(key == StringTable.GetString(-489443743))
                                    set.MaxTakeOffWeight = int.Parse(value);
                                break;
                        }

                        break;
                    // Lengths with a single key use a when guard instead of a nested switch. A key
                    // of matching length but different text falls out of the switch without
                    // action.
                    case 7 when key == StringTable.GetString(-489480287):
                        set.SetRegistration(value.Trim());
                        break;
                    case 6 when key == StringTable.GetString(-489484008):
                        set.AtcId = value.Trim();
                        break;
                    case 22 when key == StringTable.GetString(-489444188):
                        set.FmgcAirportRwyLimit = int.Parse(value);
                        break;
                    case 25 when key == StringTable.GetString(-489443564):
                        set.TwoThousandFiveHundred = ParseBool(value);
                        break;
                    case 1 when key == StringTable.GetString(-489443410):
                        set.Five = ParseBool(value);
                        break;
                    case 21 when key == StringTable.GetString(-489443434):
                        set.BasicAirframeWeight = int.Parse(value);
                        break;
                    case 20 when key == StringTable.GetString(-489443446):
                        set.MaxZeroFuelWeight = int.Parse(value);
                        break;
                    // Lengths 5, 23 and 24 are listed but do nothing, so such keys are ignored
                    // like any unmatched length.
                    case 5:
                    case 23:
                    case 24:
                        break;
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, after a StringTable prefix; the line's key
                // and text are not part of the entry. The loop then continues with the next line.
                FileLogger.Log(StringTable.GetString(-489443777) + ex.Message);
            }
        }
        // The object is returned even if no line matched, so ParseSettings never returns null;
        // only LoadProfile can return null.
        return set;
    }

    /// <summary>
    /// Schreibt den konfigurierten Wert in die Datei
    /// </summary>
    /// <param name="evderiaSettings">ProductManagement</param>
    /// <param name="path">Pfad zur Datei</param>
    private static void SaveSettings(ProductManagement evderiaSettings, string path)
    {
        int v;
        // Removing any existing file first means each save starts from an empty file; the
        // StreamWriter below then creates it anew.
        if(File.Exists(path))
            File.Delete(path);
        // sliftable stays empty when all four version parts are 0, and the version line is then
        // written with nothing after its prefix.
        var sliftable = string.Empty;
        // Version parts are appended up to the last non-zero one. For example, 3, 1, 0, 0 is
        // written as "3", the separator and "1". A zero part before a non-zero one is written as 0,
        // so the parts after it keep their place when read back.
        if(evderiaSettings.GetVersionMajor() != 0 || evderiaSettings.GetVersionMinor() != 0 || evderiaSettings.GetVersionBuild() != 0 || evderiaSettings.GetVersionRevision() != 0)
        {
            v = evderiaSettings.GetVersionMajor();
            sliftable = v.ToString();
        }

        // For 3, 0, 2, 0 this block appends the minor 0 because build is non-zero, and the next
        // block appends 2, giving three parts. The revision block adds nothing, and ParseSettings
        // fills the missing revision with 0.
        if(evderiaSettings.GetVersionMinor() != 0 || evderiaSettings.GetVersionBuild() != 0 || evderiaSettings.GetVersionRevision() != 0)
        {
            sliftable += StringTable.GetString(-489463331) + (v = evderiaSettings.GetVersionMinor());
        }

        if(evderiaSettings.GetVersionBuild() != 0 || evderiaSettings.GetVersionRevision() != 0)
        {
            sliftable += StringTable.GetString(-489463331) + (v = evderiaSettings.GetVersionBuild());
        }

        if(evderiaSettings.GetVersionRevision() != 0)
        {
            sliftable += StringTable.GetString(-489463331) + (v = evderiaSettings.GetVersionRevision());
        }

        // The using declaration disposes the writer when the method ends, which flushes every
        // line. Lines are written in this fixed order, but ParseSettings matches by key, so the
        // order does not matter when reading.
        using var stream = new StreamWriter(path);
        // This line and the other lines written without a value are used on load only if they
        // split on '=' into exactly two parts and match a key; otherwise ParseSettings skips them.
        stream.WriteLine(StringTable.GetString(-489479235));
        // For a property to be read back, its prefix plus value must split on '=' into two parts
        // whose trimmed, lowercased first part equals the key ParseSettings checks for that
        // property. The registration is read back through SetRegistration, and surrounding spaces
        // in text values are trimmed on load.
        stream.WriteLine(StringTable.GetString(-489476649) + evderiaSettings.GetRegistration());
        stream.WriteLine(StringTable.GetString(-489443834) + evderiaSettings.AtcId);
        stream.WriteLine(StringTable.GetString(-489443832) + evderiaSettings.AtcAirline);
        stream.WriteLine(StringTable.GetString(-489443609) + evderiaSettings.GetAircraftType());
        stream.WriteLine(StringTable.GetString(-489476443) + evderiaSettings.Secal);
        // Integers are written with their default ToString form and read back with int.Parse. A
        // value edited by hand into non-integer text makes that line throw on load, and the
        // property keeps its default.
        stream.WriteLine($"{StringTable.GetString(-489443629)}{evderiaSettings.Msn}");
        stream.WriteLine(StringTable.GetString(-489443633) + evderiaSettings.AirlineIcao);
        stream.WriteLine(StringTable.GetString(-489476475) + evderiaSettings.AirlineIata);
        stream.WriteLine($"{StringTable.GetString(-489443676)}{evderiaSettings.ActsInstalled}");
        // The version string built above goes on this line, in the form the version branch of
        // ParseSettings reads: one part alone, or parts joined by the separator.
        stream.WriteLine(StringTable.GetString(-489443692) + sliftable);
        stream.WriteLine(StringTable.GetString(-489443709));
        // Enum names are lowercased here, and ParseSettings reads them with ignoreCase, so the
        // case change does not matter. A value that is not a named member prints as a number,
        // which Enum.Parse also accepts.
        stream.WriteLine(StringTable.GetString(-489447053) + evderiaSettings.UnitWeights.ToString().ToLowerInvariant());
        stream.WriteLine(StringTable.GetString(-489447057) + evderiaSettings.UnitTemperature.ToString().ToLowerInvariant());
        stream.WriteLine(StringTable.GetString(-489447097) + evderiaSettings.UnitVolume.ToString().ToLowerInvariant());
        // Booleans are written as one of two StringTable strings. The true one is the very string
        // ParseBool compares against, so true round-trips, while any other text reads back as
        // false.
        stream.WriteLine(StringTable.GetString(-489447118) + (evderiaSettings.MetricAltitude ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489447136) + evderiaSettings.UnitBaro.ToString().ToLowerInvariant());
        stream.WriteLine(StringTable.GetString(-489447151) + evderiaSettings.CidsCabinMemo.ToString().ToLowerInvariant());
        stream.WriteLine(StringTable.GetString(-489447160) + (evderiaSettings.CidsBoardingMusic ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446929) + (evderiaSettings.FwcIcingDetectors ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446972) + (evderiaSettings.SdacV1Call ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446992) + (evderiaSettings.SdacPressureMonitor ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine($"{StringTable.GetString(-489446999)}{evderiaSettings.FmgcThrRed}");
        stream.WriteLine($"{StringTable.GetString(-489447035)}{evderiaSettings.FmgcThrAcc}");
        stream.WriteLine($"{StringTable.GetString(-489447311)}{evderiaSettings.FmgcEngOutAcc}");
        stream.WriteLine($"{StringTable.GetString(-489447319)}{evderiaSettings.FmgcAirportRwyLimit}");
        // Decimals are formatted with the current culture and parsed back by ParseDecimal with the
        // current culture. A file saved under one culture and loaded under another can read the
        // decimal separator differently, and falls back to 0 when TryParse fails.
        stream.WriteLine($"{StringTable.GetString(-489447349)}{evderiaSettings.FmgcIdleFac}");
        stream.WriteLine($"{StringTable.GetString(-489447388)}{evderiaSettings.FmgcPerfFac}");
        stream.WriteLine(StringTable.GetString(-489447407) + (evderiaSettings.BrakeFans ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489447409) + (evderiaSettings.AdmBuss ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        // CargoBelts is written lowercased like the other enums and read back through
        // ParseCargoBeltsMode, which ignores case.
        stream.WriteLine(StringTable.GetString(-489447169) + evderiaSettings.CargoBelts.ToString().ToLowerInvariant());
        stream.WriteLine(StringTable.GetString(-489447190) + (evderiaSettings.Dcdu ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489447202) + (evderiaSettings.DdrmiInstalled ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489447223) + (evderiaSettings.Chevrons ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489447239) + (evderiaSettings.SatdomInstalled ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489447279) + (evderiaSettings.IsisNewModel ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489447285) + (evderiaSettings.StrobeBlocker ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446555));
        // These boolean lines go through the same true/false pair as the others, so each reads
        // back through ParseBool under its own key.
        stream.WriteLine(StringTable.GetString(-489446574) + (evderiaSettings.TwoThousandFiveHundred ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446605) + (evderiaSettings.TwentyFiveHundred ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446634) + (evderiaSettings.TwoThousand ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446630) + (evderiaSettings.OneThousand ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446642) + (evderiaSettings.FiveHundred ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446411) + (evderiaSettings.FourHundred ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446408) + (evderiaSettings.ThreeHundred ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446417) + (evderiaSettings.TwoHundred ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446446) + (evderiaSettings.OneHundred ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446439) + (evderiaSettings.Fifty ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446449) + (evderiaSettings.Forty ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446475) + (evderiaSettings.Thirty ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446469) + (evderiaSettings.Twenty ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446495) + (evderiaSettings.Ten ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446505) + (evderiaSettings.Five ? StringTable.GetString(-489459709) : StringTable.GetString(-489487386)));
        stream.WriteLine(StringTable.GetString(-489446500));
        // The weight values come last and are plain integers read back with int.Parse. A missing
        // line leaves the loaded value at its default, and a non-integer value throws and is
        // logged without stopping the other lines.
        stream.WriteLine($"{StringTable.GetString(-489446516)}{evderiaSettings.BasicAirframeWeight}");
        stream.WriteLine($"{StringTable.GetString(-489446815)}{evderiaSettings.MaxZeroFuelWeight}");
        stream.WriteLine($"{StringTable.GetString(-489446843)}{evderiaSettings.MaxTakeOffWeight}");
        stream.WriteLine($"{StringTable.GetString(-489446853)}{evderiaSettings.MaxLandingWeight}");
    }
}
