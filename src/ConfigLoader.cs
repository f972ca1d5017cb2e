/*
 * Reads an aircraft configuration from plain-text key and value lines, and writes the same kind of
 * file back. LoadConfig checks that the file exists and reads all of its lines. ParseFsiFile then
 * fills a new FSLCCAircyaftConfigData by comparing each lowercased key with strings from
 * ResourceStrings and converting the value with the small Parse helpers. WriteFsiToFile goes the
 * other way: it deletes the target, builds the version value from four parts, and writes one line
 * per field as a ResourceStrings prefix followed by the value, plus four lines that carry only a
 * ResourceStrings text. Both sides rely on the same boolean true string, the same version
 * separator token and lowercase enum names, so a format change on one side needs the matching
 * change on the other.
 */
using System;
using System.Linq;
using System.IO;
using Launcher;

/// <summary>
/// Has no fields. LoadConfig is the only instance member and every helper is static, so one
/// instance can serve any number of loads.
/// </summary>
sealed class ConfigLoader
{
    /// <summary>
    /// Returns null only when the path does not exist. Otherwise it always returns a config object,
    /// even when no line matched. Errors inside single lines are logged, not thrown, but I/O errors
    /// from File.ReadAllLines are not caught here and reach the caller.
    /// </summary>
    public FSLCCAircyaftConfigData LoadConfig(string path)
    {
        if (!File.Exists(path))
        {
            // Callers must handle this null, because a missing file is not reported in any other
            // way.
            return null;
        }

        // The whole file is read into memory before parsing. Line order matters, because a later
        // line with the same key overwrites the earlier value.
        return ParseFsiFile(File.ReadAllLines(path));
    }

    private static bool ParseBool(string value)
    {
        // True only when the trimmed value equals that string exactly, using ordinal,
        // case-sensitive comparison. Any other text, including a different letter case, gives
        // false. WriteFsiToFile writes this same string id for true, so saved booleans read back
        // unchanged.
        return value.Trim() == ResourceStrings.GetString(-489459709);
    }

    private static decimal ParseDecimal(string value)
    {
        // Uses decimal.TryParse with the current culture. Text that cannot be parsed gives 0
        // instead of an exception, unlike the Int32.Parse fields, which throw and get logged.
        return decimal.TryParse(value.Trim(), out var result) ? result : 0;
    }

    private static FSLCCAircyaftConfigData.UnitWeightEnum ParseEnumWeights(string value)
    {
        // Enum.Parse ignores case here, so the lowercase names written by WriteFsiToFile match the
        // enum members. A name that is not defined throws ArgumentException, and the per-line
        // catch in ParseFsiFile logs it. The other enum helpers below work the same way for their
        // own types.
        return (FSLCCAircyaftConfigData.UnitWeightEnum)Enum.Parse(typeof(FSLCCAircyaftConfigData.UnitWeightEnum), value.Trim(), true);
    }

    private static FSLCCAircyaftConfigData.TemperatureUnit ParseEnumTemperature(string value)
    {
        return (FSLCCAircyaftConfigData.TemperatureUnit)Enum.Parse(typeof(FSLCCAircyaftConfigData.TemperatureUnit), value.Trim(), true);
    }

    private static FSLCCAircyaftConfigData.VolumeUnit ParseEnumVolume(string value)
    {
        return (FSLCCAircyaftConfigData.VolumeUnit)Enum.Parse(typeof(FSLCCAircyaftConfigData.VolumeUnit), value.Trim(), true);
    }

    private static FSLCCAircyaftConfigData.UnitBaroEnum ParseEnumBaro(string value)
    {
        return (FSLCCAircyaftConfigData.UnitBaroEnum)Enum.Parse(typeof(FSLCCAircyaftConfigData.UnitBaroEnum), value.Trim(), true);
    }

    private static FSLCCAircyaftConfigData.CabinMemo ParseEnumCabinMemos(string value)
    {
        return (FSLCCAircyaftConfigData.CabinMemo)Enum.Parse(typeof(FSLCCAircyaftConfigData.CabinMemo), value.Trim(), true);
    }

    private static FSLCCAircyaftConfigData.CargoBeltMode ParseEnumCargoBelts(string value)
    {
        return (FSLCCAircyaftConfigData.CargoBeltMode)Enum.Parse(typeof(FSLCCAircyaftConfigData.CargoBeltMode), value.Trim(), true);
    }

    /// <summary>
    /// Handles every line on its own inside a try block, so a bad value loses only that one field
    /// and the rest of the file still loads. Fields that never appear keep whatever the new object
    /// already holds.
    /// </summary>
    private static FSLCCAircyaftConfigData ParseFsiFile(string[] lines)
    {
        // Reassigned for every line that has exactly two parts, so no key carries over from one
        // line to the next.
        string key = null;
        string value;

        // A fresh object for each parse, so nothing from an earlier load leaks into this result.
        var archive = new FSLCCAircyaftConfigData();

        foreach (string archiveLine in lines)
        {
            try
            {
                // For example, "msn = 12" splits into "msn " and " 12". A line with no '=' gives
                // one part, and a value that itself contains '=' gives three or more parts. Both
                // are skipped by the length check below.
                string[] split = archiveLine.Split('=');

                if (split.Length != 2)
                    continue;

                // Lowercasing makes key case in the file irrelevant, so "MSN" and "msn" give the
                // same key. A comparison string in the chain below can match only if it is itself
                // all lowercase.
                key   = split[0].Trim().ToLowerInvariant();
                // The value keeps its case. That matters for ParseBool, which is case-sensitive,
                // but not for the enum helpers, which ignore case.
                value = split[1].Trim();

                if (key == null) continue;

                // The chain sets at most one field per line, taking the first string that matches.
                // Keys that match nothing are ignored silently, with nothing logged.
                if (key == ResourceStrings.GetString(-489480287))
                    archive.SetFlightCode(value.Trim());
                else if (key == ResourceStrings.GetString(-489484008))
                    archive.AtcId = value.Trim();
                else if (key == ResourceStrings.GetString(-489483990))
                    archive.AtcAirline = value.Trim();
                else if (key == ResourceStrings.GetString(-489484019))
                    archive.SetTailNumber(value.Trim());
                else if (key == ResourceStrings.GetString(-489483784))
                    archive.Secal = value.Trim();
                else if (key == ResourceStrings.GetString(-489449614))
                    archive.AirlineIcao = value.Trim();
                else if (key == ResourceStrings.GetString(-489449631))
                    archive.AirlineIata = value.Trim();
                else if (key == ResourceStrings.GetString(-489444060))
                    archive.Msn = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489443880))
                    archive.ActsInstalled = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489443969))
                {
                    // Version values that contain the separator token are split into up to four
                    // parts: variant, generation, revision and series. For example, "3/1" gives
                    // variant 3, generation 1, revision 0 and series 0.
                    if (value.Contains(ResourceStrings.GetString(-489463331)))
                    {
                        // The split is on '/'. Parts after the fourth are ignored, so "3/1/0/2/9"
                        // sets series to 2 and drops the 9.
                        var t = value.Split('/');

                        // If the first part is not an integer, Int32.Parse throws before the
                        // resets below. In that case all four parts keep their earlier values.
                        archive.SetVariant(Int32.Parse(t[0]));
                        // Resetting before the optional parts makes missing trailing parts read as
                        // 0. For example, "5/2/7/4" followed later by "3/1" ends as 3, 1, 0, 0.
                        archive.SetGeneration(0);
                        archive.SetRevision(0);
                        archive.SetSeries(0);
                        // If a later part fails to parse, the parts before it are already set and
                        // the rest stay 0. For example, "3/x" leaves variant 3 and generation 0,
                        // and the failure is logged.
                        if (t.Length > 1)
                            archive.SetGeneration(Int32.Parse(t[1]));
                        if (t.Length > 2)
                            archive.SetRevision(Int32.Parse(t[2]));
                        if (t.Length > 3)
                            archive.SetSeries(Int32.Parse(t[3]));
                    }
                    else
                        archive.SetVariant(Int32.Parse(value));
                }
                else if (key == ResourceStrings.GetString(-489444023))
                    archive.UnitWeights = ParseEnumWeights(value);
                else if (key == ResourceStrings.GetString(-489443923))
                    archive.UnitTemperature = ParseEnumTemperature(value);
                else if (key == ResourceStrings.GetString(-489443987))
                    archive.UnitVolume = ParseEnumVolume(value);
                else if (key == ResourceStrings.GetString(-489444266))
                    archive.MetricAltitude = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443864))
                    archive.UnitBaro = ParseEnumBaro(value);
                else if (key == ResourceStrings.GetString(-489444300))
                    archive.CidsCabinMemo = ParseEnumCabinMemos(value);
                else if (key == ResourceStrings.GetString(-489444328))
                    archive.CidsBoardingMusic = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444140))
                    archive.FwcIcingDetectors = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444077))
                    archive.SdacV1Call = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444148))
                    archive.SdacPressureMonitor = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444082))
                    archive.FmgcThrRed = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489443843))
                    archive.FmgcThrAcc = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489443964))
                    archive.FmgcEngOutAcc = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489444188))
                    archive.FmgcAirportRwyLimit = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489444199))
                    archive.FmgcIdleFac = ParseDecimal(value);
                else if (key == ResourceStrings.GetString(-489443467))
                    archive.FmgcPerfFac = ParseDecimal(value);
                else if (key == ResourceStrings.GetString(-489444281))
                    archive.BrakeFans = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443893))
                    archive.AdmBuss = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444005))
                    archive.CargoBelts = ParseEnumCargoBelts(value);
                else if (key == ResourceStrings.GetString(-489443487))
                    archive.Dcdu = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444306))
                    archive.DdrmiInstalled = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443910))
                    archive.Chevrons = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444225))
                    archive.SatdomInstalled = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443506))
                    archive.IsisNewModel = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443525))
                    archive.StrobeBlocker = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443564))
                    archive.TwoThousandFiveHundred = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489444098))
                    archive.TwentyFiveHundred = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443500))
                    archive.TwoThousand = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443493))
                    archive.OneThousand = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443340))
                    archive.FiveHundred = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443334))
                    archive.FourHundred = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443360))
                    archive.ThreeHundred = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443370))
                    archive.TwoHundred = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443364))
                    archive.OneHundred = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443390))
                    archive.Fifty = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443381))
                    archive.Forty = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443408))
                    archive.Thirty = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443399))
                    archive.Twenty = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489455860))
                    archive.Ten = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443410))
                    archive.Five = ParseBool(value);
                else if (key == ResourceStrings.GetString(-489443434))
                    archive.BasicAirframeWeight = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489443446))
                    archive.MaxZeroFuelWeight = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489443743))
                    archive.MaxTakeOffWeight = Int32.Parse(value);
                else if (key == ResourceStrings.GetString(-489443770))
                    archive.MaxLandingWeight = Int32.Parse(value);
            }
            catch (Exception ex)
            {
                // Logs the fixed prefix followed by the exception text, then continues with the
                // next line.
                Logger.Log(ResourceStrings.GetString(-489443777) + ex.Message);
            }
        }

        // Returned even when every line failed or was skipped.
        return archive;
    }

    /// <summary>
    /// Writes the fields in a fixed order, one per line, in the key and value form that
    /// ParseFsiFile reads. Integers and decimals are formatted with the current culture.
    /// </summary>
    private static void WriteFsiToFile(FSLCCAircyaftConfigData archive, string path)
    {
        int version;

        // The previous file is removed before any new content is written. If creating the writer
        // fails after this, the old file is gone as well.
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        // Version parts up to the last non-zero one are added, joined by the same separator token
        // the reader looks for. For example variant 3 and generation 1, with revision and series
        // at 0, give "3", separator, "1". When all four parts are 0 the value is empty.
        string flightSimulatorVersionString = string.Empty;

        // Each part is written when it, or any later part, is non-zero, so zeros in the middle are
        // kept. Variant 0, generation 0, revision 0 and series 2 give 0, separator, 0, separator,
        // 0, separator, 2, so a part's position still tells which part it is.
        if (archive.GetVariant() != 0 || archive.GetGeneration() != 0 || archive.GetRevision() != 0 || archive.GetSeries() != 0)
        {
            version = archive.GetVariant();
            flightSimulatorVersionString = version.ToString();
        }

        if (archive.GetGeneration() != 0 || archive.GetRevision() != 0 || archive.GetSeries() != 0)
        {
            flightSimulatorVersionString += ResourceStrings.GetString(-489463331) + (version = archive.GetGeneration()).ToString();
        }

        if (archive.GetRevision() != 0 || archive.GetSeries() != 0)
        {
            flightSimulatorVersionString += ResourceStrings.GetString(-489463331) + (version = archive.GetRevision()).ToString();
        }

        if (archive.GetSeries() != 0)
        {
            flightSimulatorVersionString += ResourceStrings.GetString(-489463331) + (version = archive.GetSeries()).ToString();
        }

        // The using block flushes and closes the file when writing ends, including when an
        // exception is thrown.
        using (StreamWriter archiveFile = new StreamWriter(path))
        {
            // Lines that carry only a fixed text are skipped by the reader, unless that text
            // contains exactly one '='.
            archiveFile.WriteLine(ResourceStrings.GetString(-489479235));
            // The value follows the prefix directly, and the reader splits on '='. Text values
            // such as this one must therefore not contain '=', or the whole line is skipped on
            // load.
            archiveFile.WriteLine(ResourceStrings.GetString(-489476649) + archive.GetFlightCode());
            archiveFile.WriteLine(ResourceStrings.GetString(-489443834) + archive.AtcId);
            archiveFile.WriteLine(ResourceStrings.GetString(-489443832) + archive.AtcAirline);
            archiveFile.WriteLine(ResourceStrings.GetString(-489443609) + archive.GetTailNumber());
            archiveFile.WriteLine(ResourceStrings.GetString(-489476443) + archive.Secal);
            // Written as a plain integer, which ParseFsiFile reads back with Int32.Parse. An empty
            // or non-numeric value there throws and is logged.
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489443629)}{archive.Msn}");
            archiveFile.WriteLine(ResourceStrings.GetString(-489443633) + archive.AirlineIcao);
            archiveFile.WriteLine(ResourceStrings.GetString(-489476475) + archive.AirlineIata);
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489443676)}{archive.ActsInstalled}");
            // The version value is empty when all four parts are 0. If that empty value reaches
            // Int32.Parse on load, it throws, gets logged, and the version fields stay as the new
            // object had them.
            archiveFile.WriteLine(ResourceStrings.GetString(-489443692) + flightSimulatorVersionString);
            archiveFile.WriteLine(ResourceStrings.GetString(-489443709));
            // Enum names are written in lowercase. The reader parses them ignoring case, so the
            // enum members can use any case.
            archiveFile.WriteLine(ResourceStrings.GetString(-489447053) + archive.UnitWeights.ToString().ToLowerInvariant());
            archiveFile.WriteLine(ResourceStrings.GetString(-489447057) + archive.UnitTemperature.ToString().ToLowerInvariant());
            archiveFile.WriteLine(ResourceStrings.GetString(-489447097) + archive.UnitVolume.ToString().ToLowerInvariant());
            // Booleans use the same true string that ParseBool checks. Any other text reads back
            // as false, so the exact false string does not affect loading.
            archiveFile.WriteLine(ResourceStrings.GetString(-489447118) + (archive.MetricAltitude ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489447136) + archive.UnitBaro.ToString().ToLowerInvariant());
            archiveFile.WriteLine(ResourceStrings.GetString(-489447151) + archive.CidsCabinMemo.ToString().ToLowerInvariant());
            archiveFile.WriteLine(ResourceStrings.GetString(-489447160) + (archive.CidsBoardingMusic ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446929) + (archive.FwcIcingDetectors ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446972) + (archive.SdacV1Call ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446992) + (archive.SdacPressureMonitor ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489446999)}{archive.FmgcThrRed}");
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489447035)}{archive.FmgcThrAcc}");
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489447311)}{archive.FmgcEngOutAcc}");
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489447319)}{archive.FmgcAirportRwyLimit}");
            // The decimal is formatted with the current culture, and ParseDecimal reads with the
            // current culture too. A file therefore round-trips reliably only under the same
            // culture. For example, 1.5 written as "1,5" under a comma-decimal culture reads back
            // as 15 under a culture that treats the comma as a group separator.
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489447349)}{archive.FmgcIdleFac}");
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489447388)}{archive.FmgcPerfFac}");
            archiveFile.WriteLine(ResourceStrings.GetString(-489447407) + (archive.BrakeFans ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489447409) + (archive.AdmBuss ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            // Written lowercase, to be read back by ParseEnumCargoBelts, which ignores case.
            archiveFile.WriteLine(ResourceStrings.GetString(-489447169) + archive.CargoBelts.ToString().ToLowerInvariant());
            archiveFile.WriteLine(ResourceStrings.GetString(-489447190) + (archive.Dcdu ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489447202) + (archive.DdrmiInstalled ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489447223) + (archive.Chevrons ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489447239) + (archive.SatdomInstalled ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489447279) + (archive.IsisNewModel ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489447285) + (archive.StrobeBlocker ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446555));
            // This block of boolean lines uses the same true and false strings as the booleans
            // above, in the same order as the matching reader branches.
            archiveFile.WriteLine(ResourceStrings.GetString(-489446574) + (archive.TwoThousandFiveHundred ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446605) + (archive.TwentyFiveHundred ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446634) + (archive.TwoThousand ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446630) + (archive.OneThousand ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446642) + (archive.FiveHundred ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446411) + (archive.FourHundred ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446408) + (archive.ThreeHundred ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446417) + (archive.TwoHundred ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446446) + (archive.OneHundred ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446439) + (archive.Fifty ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446449) + (archive.Forty ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446475) + (archive.Thirty ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446469) + (archive.Twenty ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446495) + (archive.Ten ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446505) + (archive.Five ? ResourceStrings.GetString(-489459709) : ResourceStrings.GetString(-489487386)));
            archiveFile.WriteLine(ResourceStrings.GetString(-489446500));
            // These four integer lines close the file. On load, each is read with Int32.Parse, so
            // a value above 2147483647 would throw OverflowException and be logged.
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489446516)}{archive.BasicAirframeWeight}");
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489446815)}{archive.MaxZeroFuelWeight}");
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489446843)}{archive.MaxTakeOffWeight}");
            archiveFile.WriteLine($"{ResourceStrings.GetString(-489446853)}{archive.MaxLandingWeight}");
        }
    }
}
