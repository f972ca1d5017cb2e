/*
 * Holds one aircraft profile's settings in memory, loads them from a key=value text file, and
 * writes them back out in three forms. LoadFromPath first records the file path and then calls
 * ResetDefaults. ResetDefaults picks weight and fuel limits from the variant, so SetVariant has to
 * be called before loading. Each line that is not a comment is split on '=' and ApplySetting
 * routes it to a setter. Save fills in empty output and secondary paths, moves any existing file
 * aside as a backup, and writes BuildLines to the same path. WriteReport and WriteSummary write
 * BuildLines and BuildSummaryLines to derived locations, and report failures by logging and
 * returning a status string.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AddonManager
{
	internal sealed partial class AircraftConfig
	{
		/// <summary>
		/// ResetDefaults and WriteSummary have a case for each of these five values, while
		/// BuildLines adds optional lines only for some of them. Adding a member means revisiting
		/// all three switches.
		/// </summary>
		public enum AircraftVariant
		{
			A32NEO_Std,
			A320_4813Tc,
			A330_Std,
			A330_MCDU_14Tc,
			A340_Std
		}

		/// <summary>
		/// This and the other unit enums are written by the FormatUnit overloads as short tokens,
		/// such as Meters as "M" or Pounds as "Lbs", and not as integers.
		/// </summary>
		public enum DistanceUnit
		{
			Meters,
			Feet
		}

		public enum WeightUnit
		{
			Kilograms,
			Pounds
		}

		/// <summary>
		/// BuildLines and BuildSummaryLines store this as its integer value, so NoMemo=0,
		/// RightMemo=1 and LeftMemo=2 are part of the saved format. Reordering the members changes
		/// what existing files mean.
		/// </summary>
		public enum CabinMemoMode
		{
			NoMemo,
			RightMemo,
			LeftMemo
		}

		/// <summary>
		/// This is saved as an integer, with Bulk=0 and Belts=1. ParseCargoMode casts the integer
		/// it reads straight back, so "1" gives Belts.
		/// </summary>
		public enum CargoMode
		{
			Bulk,
			Belts
		}

		public enum PressureUnit
		{
			Hectopascals,
			InchesMercury
		}

		public enum VolumeUnit
		{
			Quarts,
			Liters
		}

		public enum TemperatureUnit
		{
			Celsius,
			Fahrenheit
		}

		/// <summary>
		/// Must be set before LoadFromPath, because ResetDefaults reads it to choose the weights,
		/// fuel capacity and fuel limits.
		/// </summary>
		private AircraftVariant variant;

		/// <summary>
		/// Appears in log messages, in the default output and secondary paths built by Save, and in
		/// the report file name built by WriteReport.
		/// </summary>
		private string profileName;

		private ConfigFamily family;

		/// <summary>
		/// Written as a line by BuildLines and included in failure messages. It is not the location
		/// the profile is read from or saved to, which is filePath. Save builds a value for it only
		/// when it is null or empty.
		/// </summary>
		private string outputPath;

		/// <summary>
		/// When this is empty, Save fills it with the flight number, a separator and the profile
		/// name.
		/// </summary>
		private string secondaryPath;

		/// <summary>
		/// ResetDefaults does not touch this, so a value from an earlier load stays if a later file
		/// lacks the key.
		/// </summary>
		private string atcId;

		private string atcAirline;

		private string signalCode;

		private string registration;

		private string operatorCode;

		private string flightNumber;

		/// <summary>
		/// Defaults to 2 and is read from the file with an integer conversion. BuildLines writes it
		/// only for A32NEO_Std.
		/// </summary>
		private int primaryLimit;

		/// <summary>
		/// The first number of the slash-separated fuel value. ParseFuelLoads clamps it to
		/// maxFuelLoad.
		/// </summary>
		private int fuelLoad;

		/// <summary>
		/// The three tank values follow fuelLoad in the same slash-separated list. ResetDefaults
		/// sets them to 0, and they stay 0 when the list has fewer than four parts.
		/// </summary>
		private int tankLeft;

		private int tankCenter;

		private int tankRight;

		/// <summary>
		/// ResetDefaults gives this a default of 45.
		/// </summary>
		private int transponderMode;

		private int speedCode;

		private WeightUnit unitWeights;

		private TemperatureUnit unitTemperature;

		private PressureUnit unitBaro;

		private VolumeUnit unitVolume;

		private bool windowHeatOn;

		private DistanceUnit distanceUnit;

		private CabinMemoMode cidsCabinMemo;

		private bool packOn;

		private bool cidsBoardingMusic;

		private bool fwcIcingDetectors;

		private bool sdacV1Call;

		private bool engineAntiIce;

		private int fmgcThrRed;

		private int fmgcThrAcc;

		private int fmgcEngOutAcc;

		private int fmgcAirportRwyLimit;

		private double fmgcIdleFac;

		private double fmgcPerfFac;

		private bool brakeFans;

		private bool admBuss;

		private CargoMode cargoBelts;

		private bool dcdu;

		private bool ddrmiInstalled;

		private bool chevrons;

		private bool landingLightsOn;

		private bool isisNewModel;

		private bool strobeBlocker;

		private bool radioAltEnabled;

		private double trimAngle;

		/// <summary>
		/// The callout flags from here down to five all default to true except
		/// twoThousandFiveHundred. Only BuildSummaryLines writes them, each as 1 or 0.
		/// </summary>
		private bool twoThousandFiveHundred;

		private bool twentyFiveHundred;

		private bool twoThousand;

		private bool oneThousand;

		private bool fiveHundred;

		private bool fourHundred;

		private bool threeHundred;

		private bool twoHundred;

		private bool oneHundred;

		private bool fifty;

		private bool forty;

		private bool thirty;

		private bool twenty;

		private bool ten;

		private bool five;

		private int basicAirframeWeight;

		private int maxZeroFuelWeight;

		private int maxTakeoffWeight;

		private int maxLandingWeight;

		private int fuelCapacity;

		/// <summary>
		/// The upper bound ParseFuelLoads applies to fuelLoad. ResetDefaults sets it per variant
		/// before any file line is parsed, so the clamp always uses the current variant's limit.
		/// </summary>
		private int maxFuelLoad;

		private string gearCode;

		private string wingCode;

		/// <summary>
		/// The path of the profile file itself. LoadFromPath reads it and Save overwrites it, and
		/// the backup and report locations are derived from it.
		/// </summary>
		private string filePath;

		public AircraftVariant GetVariant()
		{
			return variant;
		}

		public void SetVariant(AircraftVariant value)
		{
			variant = value;
		}

		public string GetProfileName()
		{
			return profileName;
		}

		public void SetProfileName(string value)
		{
			profileName = value;
		}

		public ConfigFamily GetFamily()
		{
			return family;
		}

		public void SetFamily(ConfigFamily value)
		{
			family = value;
		}

		public string GetOutputPath()
		{
			return outputPath;
		}

		public void SetOutputPath(string value)
		{
			outputPath = value;
		}

		public string GetSecondaryPath()
		{
			return secondaryPath;
		}

		public void SetSecondaryPath(string value)
		{
			secondaryPath = value;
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

		public string GetSignalCode()
		{
			return signalCode;
		}

		public void SetSignalCode(string value)
		{
			signalCode = value;
		}

		public string GetRegistration()
		{
			return registration;
		}

		public void SetRegistration(string value)
		{
			registration = value;
		}

		public string GetOperatorCode()
		{
			return operatorCode;
		}

		public void SetOperatorCode(string value)
		{
			operatorCode = value;
		}

		public string GetFlightNumber()
		{
			return flightNumber;
		}

		public void SetFlightNumber(string value)
		{
			flightNumber = value;
		}

		public int GetPrimaryLimit()
		{
			return primaryLimit;
		}

		public void SetPrimaryLimit(int value)
		{
			primaryLimit = value;
		}

		public int GetFuelLoad()
		{
			return fuelLoad;
		}

		public void SetFuelLoad(int value)
		{
			fuelLoad = value;
		}

		public int GetTankLeft()
		{
			return tankLeft;
		}

		public void SetTankLeft(int value)
		{
			tankLeft = value;
		}

		public int GetTankCenter()
		{
			return tankCenter;
		}

		public void SetTankCenter(int value)
		{
			tankCenter = value;
		}

		public int GetTankRight()
		{
			return tankRight;
		}

		public void SetTankRight(int value)
		{
			tankRight = value;
		}

		public int GetTransponderMode()
		{
			return transponderMode;
		}

		public void SetTransponderMode(int value)
		{
			transponderMode = value;
		}

		public int GetSpeedCode()
		{
			return speedCode;
		}

		public void SetSpeedCode(int value)
		{
			speedCode = value;
		}

		public WeightUnit UnitWeights
		{
			get
			{
				return unitWeights;
			}
			set
			{
				unitWeights = value;
			}
		}

		public TemperatureUnit UnitTemperature
		{
			get
			{
				return unitTemperature;
			}
			set
			{
				unitTemperature = value;
			}
		}

		public PressureUnit UnitBaro
		{
			get
			{
				return unitBaro;
			}
			set
			{
				unitBaro = value;
			}
		}

		public VolumeUnit UnitVolume
		{
			get
			{
				return unitVolume;
			}
			set
			{
				unitVolume = value;
			}
		}

		public bool IsWindowHeatOn()
		{
			return windowHeatOn;
		}

		public void SetWindowHeatOn(bool value)
		{
			windowHeatOn = value;
		}

		public DistanceUnit GetDistanceUnit()
		{
			return distanceUnit;
		}

		public void SetDistanceUnit(DistanceUnit value)
		{
			distanceUnit = value;
		}

		public CabinMemoMode CidsCabinMemo
		{
			get
			{
				return cidsCabinMemo;
			}
			set
			{
				cidsCabinMemo = value;
			}
		}

		public bool IsPackOn()
		{
			return packOn;
		}

		public void SetPackOn(bool value)
		{
			packOn = value;
		}

		public bool CidsBoardingMusic
		{
			get
			{
				return cidsBoardingMusic;
			}
			set
			{
				cidsBoardingMusic = value;
			}
		}

		public bool FwcIcingDetectors
		{
			get
			{
				return fwcIcingDetectors;
			}
			set
			{
				fwcIcingDetectors = value;
			}
		}

		public bool SdacV1Call
		{
			get
			{
				return sdacV1Call;
			}
			set
			{
				sdacV1Call = value;
			}
		}

		public bool IsEngineAntiIce()
		{
			return engineAntiIce;
		}

		public void SetEngineAntiIce(bool value)
		{
			engineAntiIce = value;
		}

		public int FmgcThrRed
		{
			get
			{
				return fmgcThrRed;
			}
			set
			{
				fmgcThrRed = value;
			}
		}

		public int FmgcThrAcc
		{
			get
			{
				return fmgcThrAcc;
			}
			set
			{
				fmgcThrAcc = value;
			}
		}

		public int FmgcEngOutAcc
		{
			get
			{
				return fmgcEngOutAcc;
			}
			set
			{
				fmgcEngOutAcc = value;
			}
		}

		public int FmgcAirportRwyLimit
		{
			get
			{
				return fmgcAirportRwyLimit;
			}
			set
			{
				fmgcAirportRwyLimit = value;
			}
		}

		public double FmgcIdleFac
		{
			get
			{
				return fmgcIdleFac;
			}
			set
			{
				fmgcIdleFac = value;
			}
		}

		public double FmgcPerfFac
		{
			get
			{
				return fmgcPerfFac;
			}
			set
			{
				fmgcPerfFac = value;
			}
		}

		public bool BrakeFans
		{
			get
			{
				return brakeFans;
			}
			set
			{
				brakeFans = value;
			}
		}

		public bool AdmBuss
		{
			get
			{
				return admBuss;
			}
			set
			{
				admBuss = value;
			}
		}

		public CargoMode CargoBelts
		{
			get
			{
				return cargoBelts;
			}
			set
			{
				cargoBelts = value;
			}
		}

		public bool Dcdu
		{
			get
			{
				return dcdu;
			}
			set
			{
				dcdu = value;
			}
		}

		public bool DdrmiInstalled
		{
			get
			{
				return ddrmiInstalled;
			}
			set
			{
				ddrmiInstalled = value;
			}
		}

		public bool Chevrons
		{
			get
			{
				return chevrons;
			}
			set
			{
				chevrons = value;
			}
		}

		public bool IsLandingLightsOn()
		{
			return landingLightsOn;
		}

		public void SetLandingLightsOn(bool value)
		{
			landingLightsOn = value;
		}

		public bool IsisNewModel
		{
			get
			{
				return isisNewModel;
			}
			set
			{
				isisNewModel = value;
			}
		}

		public bool StrobeBlocker
		{
			get
			{
				return strobeBlocker;
			}
			set
			{
				strobeBlocker = value;
			}
		}

		public bool IsRadioAltEnabled()
		{
			return radioAltEnabled;
		}

		public void SetRadioAltEnabled(bool value)
		{
			radioAltEnabled = value;
		}

		public double GetTrimAngle()
		{
			return trimAngle;
		}

		public void SetTrimAngle(double value)
		{
			trimAngle = value;
		}

		public bool TwoThousandFiveHundred
		{
			get
			{
				return twoThousandFiveHundred;
			}
			set
			{
				twoThousandFiveHundred = value;
			}
		}

		public bool TwentyFiveHundred
		{
			get
			{
				return twentyFiveHundred;
			}
			set
			{
				twentyFiveHundred = value;
			}
		}

		public bool TwoThousand
		{
			get
			{
				return twoThousand;
			}
			set
			{
				twoThousand = value;
			}
		}

		public bool OneThousand
		{
			get
			{
				return oneThousand;
			}
			set
			{
				oneThousand = value;
			}
		}

		public bool FiveHundred
		{
			get
			{
				return fiveHundred;
			}
			set
			{
				fiveHundred = value;
			}
		}

		public bool FourHundred
		{
			get
			{
				return fourHundred;
			}
			set
			{
				fourHundred = value;
			}
		}

		public bool ThreeHundred
		{
			get
			{
				return threeHundred;
			}
			set
			{
				threeHundred = value;
			}
		}

		public bool TwoHundred
		{
			get
			{
				return twoHundred;
			}
			set
			{
				twoHundred = value;
			}
		}

		public bool OneHundred
		{
			get
			{
				return oneHundred;
			}
			set
			{
				oneHundred = value;
			}
		}

		public bool Fifty
		{
			get
			{
				return fifty;
			}
			set
			{
				fifty = value;
			}
		}

		public bool Forty
		{
			get
			{
				return forty;
			}
			set
			{
				forty = value;
			}
		}

		public bool Thirty
		{
			get
			{
				return thirty;
			}
			set
			{
				thirty = value;
			}
		}

		public bool Twenty
		{
			get
			{
				return twenty;
			}
			set
			{
				twenty = value;
			}
		}

		public bool Ten
		{
			get
			{
				return ten;
			}
			set
			{
				ten = value;
			}
		}

		public bool Five
		{
			get
			{
				return five;
			}
			set
			{
				five = value;
			}
		}

		public int BasicAirframeWeight
		{
			get
			{
				return basicAirframeWeight;
			}
			set
			{
				basicAirframeWeight = value;
			}
		}

		public int MaxZeroFuelWeight
		{
			get
			{
				return maxZeroFuelWeight;
			}
			set
			{
				maxZeroFuelWeight = value;
			}
		}

		public int GetMaxTakeoffWeight()
		{
			return maxTakeoffWeight;
		}

		public void SetMaxTakeoffWeight(int value)
		{
			maxTakeoffWeight = value;
		}

		public int MaxLandingWeight
		{
			get
			{
				return maxLandingWeight;
			}
			set
			{
				maxLandingWeight = value;
			}
		}

		public int GetFuelCapacity()
		{
			return fuelCapacity;
		}

		public void SetFuelCapacity(int value)
		{
			fuelCapacity = value;
		}

		public int GetMaxFuelLoad()
		{
			return maxFuelLoad;
		}

		public void SetMaxFuelLoad(int value)
		{
			maxFuelLoad = value;
		}

		public string GetGearCode()
		{
			return gearCode;
		}

		public void SetGearCode(string value)
		{
			gearCode = value;
		}

		public string GetWingCode()
		{
			return wingCode;
		}

		public void SetWingCode(string value)
		{
			wingCode = value;
		}

		public string GetFilePath()
		{
			return filePath;
		}

		public void SetFilePath(string value)
		{
			filePath = value;
		}

		/// <summary>
		/// Most settings go back to defaults before reading, so keys missing from the file take the
		/// current variant's default rather than an earlier load's value. A missing file leaves
		/// only defaults. Any exception is logged with the profile name and stops reading,
		/// including one thrown partway through the lines. Settings already applied keep their
		/// values.
		/// </summary>
		public void LoadFromPath(string path)
		{
			try
			{
				// Stored before the existence check, so even when the file is absent a later Save
				// writes to this path.
				SetFilePath(path);
				ResetDefaults();
				if (File.Exists(GetFilePath()))
				{
					string[] lines = File.ReadAllLines(path);
					foreach (string line in lines)
					{
						if (!IsCommentOrEmpty(line))
						{
							// Only the text between the first and second '=' counts as the value:
							// "k=a=b" gives the value "a". A line with no '=' makes parts[1]
							// throw. The outer catch logs that, and no further lines are read.
							string[] parts = StripComment(line).Split('=');
							string key = parts[0].Trim();
							string value = parts[1].Trim();
							ApplySetting(key, value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.Log(StringTable.GetString(-489425437) + GetProfileName() + StringTable.GetString(-489425482) + ex);
			}
		}

		/// <summary>
		/// Lines that are null, empty or whitespace are skipped. So are lines that start with
		/// either of two StringTable prefixes. The first prefix is the same marker StripComment
		/// cuts on.
		/// </summary>
		private bool IsCommentOrEmpty(string line)
		{
			if (string.IsNullOrWhiteSpace(line))
			{
				return true;
			}
			if (line.StartsWith(StringTable.GetString(-489479639)))
			{
				return true;
			}
			return line.StartsWith(StringTable.GetString(-489425479));
		}

		/// <summary>
		/// Keeps only the text before the first occurrence of the marker, so a trailing comment on
		/// a setting line is gone before the split on '='. Lines without the marker come back
		/// unchanged.
		/// </summary>
		private string StripComment(string line)
		{
			if (!line.Contains(StringTable.GetString(-489479639)))
			{
				return line;
			}
			return line.Split(new string[1] { StringTable.GetString(-489479639) }, StringSplitOptions.None)[0];
		}

		/// <summary>
		/// The trimmed key is compared with == against eleven StringTable keys, which is an
		/// ordinal, case-sensitive match. Only these keys change state. Any other key is logged and
		/// ignored, so its value from ResetDefaults stands.
		/// </summary>
		private void ApplySetting(string key, string value)
		{
			if (key == StringTable.GetString(-489483784))
			{
				SetSignalCode(value);
			}
			else if (key == StringTable.GetString(-489484019))
			{
				SetOutputPath(value);
			}
			else if (key == StringTable.GetString(-489480287))
			{
				SetSecondaryPath(value);
			}
			else if (key == StringTable.GetString(-489484008))
			{
				AtcId = value;
			}
			else if (key == StringTable.GetString(-489483990))
			{
				AtcAirline = value;
			}
			else if (key == StringTable.GetString(-489444060))
			{
				SetRegistration(value);
			}
			else if (key == StringTable.GetString(-489483800))
			{
				SetFlightNumber(value);
			}
			else if (key == StringTable.GetString(-489483840))
			{
				SetOperatorCode(value);
			}
			else if (key == StringTable.GetString(-489425503))
			{
				// A value that is not an integer, such as "two" or "", is logged with the flight
				// number and profile name. In that case primaryLimit keeps its default of 2.
				try
				{
					SetPrimaryLimit(Convert.ToInt32(value));
				}
				catch
				{
					FileLogger.Log(StringTable.GetString(-489425510) + GetFlightNumber() + StringTable.GetString(-489480228) + GetProfileName() + StringTable.GetString(-489425822) + value);
				}
			}
			else if (key == StringTable.GetString(-489443969))
			{
				ParseFuelLoads(value);
			}
			else if (key == StringTable.GetString(-489444005))
			{
				ParseCargoMode(value);
			}
			else
			{
				FileLogger.Log(StringTable.GetString(-489425835) + key + StringTable.GetString(-489425846));
			}
		}

		/// <summary>
		/// Expects "fuel/left/center/right", for example "150/50/40/60". The first part is
		/// converted outside any try here, so a non-numeric fuel value throws to LoadFromPath,
		/// which logs it and stops reading. With A32NEO_Std (max 160), "170" is clamped to 160, and
		/// "160" stays 160 because the test is &lt;=.
		/// </summary>
		private void ParseFuelLoads(string value)
		{
			string[] array = value.Split('/');
			SetFuelLoad(Convert.ToInt32(array[0]));
			if (GetMaxFuelLoad() <= GetFuelLoad())
			{
				SetFuelLoad(GetMaxFuelLoad());
			}
			// The tank parts are optional. For "150", array[1] throws, the empty catch swallows
			// it, and all three tanks keep 0. If the conversion fails on the center part, the left
			// tank is already set and the others stay 0.
			try
			{
				SetTankLeft(Convert.ToInt32(array[1]));
				SetTankCenter(Convert.ToInt32(array[2]));
				SetTankRight(Convert.ToInt32(array[3]));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Casting an int to an enum does no range check, so "7" is kept as an unnamed CargoMode. A
		/// non-integer value is logged, and the Belts default from ResetDefaults remains.
		/// </summary>
		private void ParseCargoMode(string value)
		{
			try
			{
				CargoBelts = (CargoMode)Convert.ToInt32(value);
			}
			catch
			{
				FileLogger.Log(StringTable.GetString(-489425875) + GetFlightNumber() + StringTable.GetString(-489480228) + GetProfileName() + StringTable.GetString(-489425822) + value);
			}
		}

		/// <summary>
		/// Sets the shared defaults first and the variant-specific limits second. Fuel load is set
		/// to 180 here and then overwritten by whichever variant case matches. The variant, profile
		/// name, output and secondary paths, ATC id, trim angle, brake fans and AdmBuss are not
		/// changed here.
		/// </summary>
		private void ResetDefaults()
		{
			SetRegistration(StringTable.GetString(-489425680));
			SetSignalCode(StringTable.GetString(-489480462));
			SetOperatorCode(StringTable.GetString(-489462034));
			SetFlightNumber(StringTable.GetString(-489462034));
			AtcAirline = StringTable.GetString(-489425689);
			SetFuelLoad(180);
			CargoBelts = CargoMode.Belts;
			UnitWeights = WeightUnit.Kilograms;
			SetDistanceUnit(DistanceUnit.Meters);
			UnitBaro = PressureUnit.Hectopascals;
			FmgcThrRed = 1500;
			FmgcThrAcc = 1500;
			FmgcEngOutAcc = 1500;
			FmgcAirportRwyLimit = 1300;
			CidsCabinMemo = CabinMemoMode.NoMemo;
			SetPackOn(true);
			CidsBoardingMusic = false;
			SetRadioAltEnabled(false);
			FwcIcingDetectors = true;
			UnitTemperature = TemperatureUnit.Celsius;
			UnitVolume = VolumeUnit.Quarts;
			SetWindowHeatOn(false);
			SetEngineAntiIce(false);
			SdacV1Call = false;
			SetPrimaryLimit(2);
			FmgcPerfFac = 0.0;
			FmgcIdleFac = 0.0;
			// A330_MCDU_14Tc uses the same numbers as A320_4813Tc, and A340_Std uses the same as
			// A330_Std. A variant value outside the enum matches no case and keeps whatever limits
			// were set before.
			switch (GetVariant())
			{
			case AircraftVariant.A32NEO_Std:
				BasicAirframeWeight = 39932;
				MaxZeroFuelWeight = 58500;
				MaxLandingWeight = 62500;
				SetMaxTakeoffWeight(75500);
				SetFuelCapacity(41150);
				SetMaxFuelLoad(160);
				SetFuelLoad(155);
				break;
			case AircraftVariant.A320_4813Tc:
				BasicAirframeWeight = 42338;
				MaxZeroFuelWeight = 62500;
				MaxLandingWeight = 64500;
				SetMaxTakeoffWeight(73500);
				SetFuelCapacity(43842);
				SetMaxFuelLoad(195);
				SetFuelLoad(180);
				break;
			case AircraftVariant.A330_Std:
				BasicAirframeWeight = 48500;
				MaxZeroFuelWeight = 71500;
				MaxLandingWeight = 77800;
				SetMaxTakeoffWeight(93500);
				SetFuelCapacity(50288);
				SetMaxFuelLoad(230);
				SetFuelLoad(202);
				break;
			case AircraftVariant.A330_MCDU_14Tc:
				BasicAirframeWeight = 42338;
				MaxZeroFuelWeight = 62500;
				MaxLandingWeight = 64500;
				SetMaxTakeoffWeight(73500);
				SetFuelCapacity(43842);
				SetMaxFuelLoad(195);
				SetFuelLoad(180);
				break;
			case AircraftVariant.A340_Std:
				BasicAirframeWeight = 48500;
				MaxZeroFuelWeight = 71500;
				MaxLandingWeight = 77800;
				SetMaxTakeoffWeight(93500);
				SetFuelCapacity(50288);
				SetMaxFuelLoad(230);
				SetFuelLoad(202);
				break;
			}
			// The callout defaults are every flag on except TwoThousandFiveHundred.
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
			SetLandingLightsOn(false);
			IsisNewModel = false;
			SetSpeedCode(0);
			SetTransponderMode(45);
			SetGearCode(StringTable.GetString(-489487386));
			SetWingCode(StringTable.GetString(-489487386));
			SetTankLeft(0);
			SetTankCenter(0);
			SetTankRight(0);
		}

		/// <summary>
		/// Returns one StringTable status string on success and other status strings, ending in the
		/// output path, on failure. It does not throw to the caller. When AtcAirline is "X" and the
		/// profile is "P", an empty output path becomes "X" + separator + "P" + suffix.
		/// </summary>
		public string Save()
		{
			try
			{
				if (string.IsNullOrEmpty(GetOutputPath()))
				{
					SetOutputPath(AtcAirline + StringTable.GetString(-489480046) + GetProfileName() + StringTable.GetString(-489485256));
				}
				if (string.IsNullOrEmpty(GetSecondaryPath()))
				{
					SetSecondaryPath(GetFlightNumber() + StringTable.GetString(-489480228) + GetProfileName());
				}
				// The backup only happens when a file already exists at filePath. It is moved to a
				// fixed-name file in the same directory, and any older backup there is deleted
				// first, so at most one previous version is kept. If this step fails, the method
				// returns before writing, so it never overwrites a file it could not back up.
				if (File.Exists(GetFilePath()))
				{
					try
					{
						string path = FileUtilities.CombinePath(Path.GetDirectoryName(GetFilePath()), StringTable.GetString(-489425686));
						if (File.Exists(path))
						{
							File.Delete(path);
						}
						File.Move(GetFilePath(), FileUtilities.NormalizePath(path));
						if (File.Exists(GetFilePath()))
						{
							File.Delete(GetFilePath());
						}
					}
					catch (Exception ex)
					{
						LogSaveError(ex);
						return StringTable.GetString(-489425723) + GetOutputPath();
					}
				}
				try
				{
					// Lines are joined with Environment.NewLine, so the last line has no trailing
					// newline. WriteAllText creates or replaces the file at filePath.
					File.WriteAllText(GetFilePath(), string.Join(Environment.NewLine, BuildLines()));
					return StringTable.GetString(-489425770);
				}
				catch (Exception ex2)
				{
					LogSaveError(ex2);
					return StringTable.GetString(-489425768) + GetOutputPath();
				}
			}
			catch (Exception ex3)
			{
				LogSaveError(ex3);
				return StringTable.GetString(-489425723) + GetOutputPath();
			}
		}

		/// <summary>
		/// Writes two log entries for each failure: one with the output path and one with the
		/// exception message.
		/// </summary>
		private void LogSaveError(Exception exception)
		{
			FileLogger.Log(StringTable.GetString(-489425768) + GetOutputPath());
			FileLogger.Log(StringTable.GetString(-489425057) + exception.Message);
		}

		/// <summary>
		/// Every FormatUnit overload maps each named value to a fixed token. An undefined numeric
		/// value falls back to ToString, which gives its digits, so (WeightUnit)5 becomes "5".
		/// </summary>
		private static string FormatUnit(WeightUnit unit)
		{
			switch (unit)
			{
			case WeightUnit.Kilograms:
				return "Kg";
			case WeightUnit.Pounds:
				return "Lbs";
			default:
				return unit.ToString();
			}
		}

		private static string FormatUnit(DistanceUnit unit)
		{
			switch (unit)
			{
			case DistanceUnit.Meters:
				return "M";
			case DistanceUnit.Feet:
				return "Ft";
			default:
				return unit.ToString();
			}
		}

		private static string FormatUnit(PressureUnit unit)
		{
			switch (unit)
			{
			case PressureUnit.Hectopascals:
				return "Hpa";
			case PressureUnit.InchesMercury:
				return "Hg";
			default:
				return unit.ToString();
			}
		}

		private static string FormatUnit(TemperatureUnit unit)
		{
			switch (unit)
			{
			case TemperatureUnit.Celsius:
				return "C";
			case TemperatureUnit.Fahrenheit:
				return "F";
			default:
				return unit.ToString();
			}
		}

		private static string FormatUnit(VolumeUnit unit)
		{
			switch (unit)
			{
			case VolumeUnit.Quarts:
				return "Qt";
			case VolumeUnit.Liters:
				return "Lt";
			default:
				return unit.ToString();
			}
		}

		/// <summary>
		/// The lines come out in a fixed order. Lines holding only a StringTable string and no
		/// value act as section markers. Booleans are written as 1 or 0, cargo and memo modes as
		/// integers, and units as FormatUnit tokens.
		/// </summary>
		private string[] BuildLines()
		{
			List<string> list = new List<string>
			{
				StringTable.GetString(-489479235),
				StringTable.GetString(-489476649) + GetSecondaryPath(),
				StringTable.GetString(-489443834) + AtcId,
				StringTable.GetString(-489443832) + AtcAirline,
				StringTable.GetString(-489443609) + GetOutputPath(),
				StringTable.GetString(-489476443) + GetSignalCode(),
				StringTable.GetString(-489443629) + GetRegistration(),
				StringTable.GetString(-489476475) + GetOperatorCode(),
				StringTable.GetString(-489443633) + GetFlightNumber()
			};
			// The four fuel numbers share a single StringTable separator, matching the four parts
			// ParseFuelLoads reads, e.g. fuel 155 and tanks 0, 0, 0 when defaults apply.
			list.Add(StringTable.GetString(-489443692) + GetFuelLoad() + StringTable.GetString(-489463331) + GetTankLeft() + StringTable.GetString(-489463331) + GetTankCenter() + StringTable.GetString(-489463331) + GetTankRight());
			// A32NEO_Std adds the primary limit, and A330_Std and A340_Std add the speed code and
			// brake fans. A320_4813Tc and A330_MCDU_14Tc add neither line.
			switch (GetVariant())
			{
			case AircraftVariant.A32NEO_Std:
				list.Add(StringTable.GetString(-489425106) + GetPrimaryLimit());
				break;
			case AircraftVariant.A330_Std:
			case AircraftVariant.A340_Std:
				list.Add(StringTable.GetString(-489443676) + GetSpeedCode());
				list.Add(StringTable.GetString(-489447407) + (BrakeFans ? 1 : 0));
				break;
			}
			list.Add(StringTable.GetString(-489443709));
			list.Add(StringTable.GetString(-489447169) + (int)CargoBelts);
			list.Add(StringTable.GetString(-489447053) + FormatUnit(UnitWeights));
			list.Add(StringTable.GetString(-489425128) + FormatUnit(GetDistanceUnit()));
			list.Add(StringTable.GetString(-489447136) + FormatUnit(UnitBaro));
			list.Add(StringTable.GetString(-489446999) + FmgcThrRed);
			list.Add(StringTable.GetString(-489447035) + FmgcThrAcc);
			list.Add(StringTable.GetString(-489447311) + FmgcEngOutAcc);
			list.Add(StringTable.GetString(-489447319) + FmgcAirportRwyLimit);
			list.Add(StringTable.GetString(-489447349) + FmgcIdleFac);
			list.Add(StringTable.GetString(-489447388) + FmgcPerfFac);
			list.Add(StringTable.GetString(-489447151) + (int)CidsCabinMemo);
			list.Add(StringTable.GetString(-489424905) + (IsPackOn() ? 1 : 0));
			list.Add(StringTable.GetString(-489447160) + (CidsBoardingMusic ? 1 : 0));
			list.Add(StringTable.GetString(-489424914) + (FwcIcingDetectors ? 1 : 0));
			list.Add(StringTable.GetString(-489447057) + FormatUnit(UnitTemperature));
			list.Add(StringTable.GetString(-489447097) + FormatUnit(UnitVolume));
			list.Add(StringTable.GetString(-489447118) + (IsWindowHeatOn() ? 1 : 0));
			list.Add(StringTable.GetString(-489446972) + (SdacV1Call ? 1 : 0));
			list.Add(StringTable.GetString(-489446992) + (IsEngineAntiIce() ? 1 : 0));
			list.Add(StringTable.GetString(-489447279) + (IsisNewModel ? 1 : 0));
			list.Add(StringTable.GetString(-489447190) + (Dcdu ? 1 : 0));
			list.Add(StringTable.GetString(-489424955) + GetTransponderMode());
			list.Add(StringTable.GetString(-489424968) + (IsRadioAltEnabled() ? 1 : 0));
			list.Add(StringTable.GetString(-489447409) + (AdmBuss ? 1 : 0));
			// Only A330_MCDU_14Tc and A340_Std get these four lines, so A340_Std is the one
			// variant that gets both optional groups.
			switch (GetVariant())
			{
			case AircraftVariant.A330_MCDU_14Tc:
			case AircraftVariant.A340_Std:
				list.Add(StringTable.GetString(-489447285) + (StrobeBlocker ? 1 : 0));
				list.Add(StringTable.GetString(-489447223) + (Chevrons ? 1 : 0));
				list.Add(StringTable.GetString(-489447239) + (IsLandingLightsOn() ? 1 : 0));
				list.Add(StringTable.GetString(-489447202) + (DdrmiInstalled ? 1 : 0));
				break;
			}
			// The weights section comes last and is followed by a closing marker line. It holds
			// the airframe weight, fuel capacity and the three maximum weights set per variant.
			list.Add(StringTable.GetString(-489446500));
			list.Add(StringTable.GetString(-489446516) + BasicAirframeWeight);
			list.Add(StringTable.GetString(-489425006) + GetFuelCapacity());
			list.Add(StringTable.GetString(-489446815) + MaxZeroFuelWeight);
			list.Add(StringTable.GetString(-489446843) + GetMaxTakeoffWeight());
			list.Add(StringTable.GetString(-489446853) + MaxLandingWeight);
			list.Add(StringTable.GetString(-489446555));
			return list.ToArray();
		}

		/// <summary>
		/// Unlike BuildLines, this writes every optional setting whatever the variant is, and
		/// leaves out paths, registration, fuel and weights. It ends with the callout flags.
		/// Convert.ToInt32 on a bool yields 1 or 0, the same form BuildLines produces with its
		/// conditionals.
		/// </summary>
		private string[] BuildSummaryLines()
		{
			List<string> list = new List<string>
			{
				StringTable.GetString(-489479235),
				StringTable.GetString(-489443832) + AtcAirline,
				StringTable.GetString(-489476475) + GetOperatorCode(),
				StringTable.GetString(-489443633) + GetFlightNumber(),
				StringTable.GetString(-489443709)
			};
			list.Add(StringTable.GetString(-489447169) + (int)CargoBelts);
			list.Add(StringTable.GetString(-489447053) + FormatUnit(UnitWeights));
			list.Add(StringTable.GetString(-489425128) + FormatUnit(GetDistanceUnit()));
			list.Add(StringTable.GetString(-489447136) + FormatUnit(UnitBaro));
			list.Add(StringTable.GetString(-489446999) + FmgcThrRed);
			list.Add(StringTable.GetString(-489447035) + FmgcThrAcc);
			list.Add(StringTable.GetString(-489447311) + FmgcEngOutAcc);
			list.Add(StringTable.GetString(-489447319) + FmgcAirportRwyLimit);
			list.Add(StringTable.GetString(-489447349) + FmgcIdleFac);
			list.Add(StringTable.GetString(-489447388) + FmgcPerfFac);
			list.Add(StringTable.GetString(-489447151) + (int)CidsCabinMemo);
			list.Add(StringTable.GetString(-489424905) + Convert.ToInt32(IsPackOn()));
			list.Add(StringTable.GetString(-489447160) + Convert.ToInt32(CidsBoardingMusic));
			list.Add(StringTable.GetString(-489424914) + Convert.ToInt32(FwcIcingDetectors));
			list.Add(StringTable.GetString(-489447057) + FormatUnit(UnitTemperature));
			list.Add(StringTable.GetString(-489447097) + FormatUnit(UnitVolume));
			list.Add(StringTable.GetString(-489447118) + Convert.ToInt32(IsWindowHeatOn()));
			list.Add(StringTable.GetString(-489446972) + Convert.ToInt32(SdacV1Call));
			list.Add(StringTable.GetString(-489446992) + Convert.ToInt32(IsEngineAntiIce()));
			list.Add(StringTable.GetString(-489447279) + Convert.ToInt32(IsisNewModel));
			list.Add(StringTable.GetString(-489447190) + Convert.ToInt32(Dcdu));
			list.Add(StringTable.GetString(-489424955) + GetTransponderMode());
			list.Add(StringTable.GetString(-489424968) + Convert.ToInt32(IsRadioAltEnabled()));
			list.Add(StringTable.GetString(-489447409) + Convert.ToInt32(AdmBuss));
			list.Add(StringTable.GetString(-489447285) + Convert.ToInt32(StrobeBlocker));
			list.Add(StringTable.GetString(-489447223) + Convert.ToInt32(Chevrons));
			list.Add(StringTable.GetString(-489447239) + Convert.ToInt32(IsLandingLightsOn()));
			list.Add(StringTable.GetString(-489447202) + Convert.ToInt32(DdrmiInstalled));
			list.Add(StringTable.GetString(-489443676) + GetSpeedCode());
			list.Add(StringTable.GetString(-489447407) + Convert.ToInt32(BrakeFans));
			list.Add(StringTable.GetString(-489446555));
			list.Add(StringTable.GetString(-489425290) + Convert.ToInt32(TwoThousandFiveHundred));
			list.Add(StringTable.GetString(-489425321) + Convert.ToInt32(TwentyFiveHundred));
			list.Add(StringTable.GetString(-489446634) + Convert.ToInt32(TwoThousand));
			list.Add(StringTable.GetString(-489446630) + Convert.ToInt32(OneThousand));
			list.Add(StringTable.GetString(-489446642) + Convert.ToInt32(FiveHundred));
			list.Add(StringTable.GetString(-489446411) + Convert.ToInt32(FourHundred));
			list.Add(StringTable.GetString(-489446408) + Convert.ToInt32(ThreeHundred));
			list.Add(StringTable.GetString(-489446417) + Convert.ToInt32(TwoHundred));
			list.Add(StringTable.GetString(-489446446) + Convert.ToInt32(OneHundred));
			list.Add(StringTable.GetString(-489446439) + Convert.ToInt32(Fifty));
			list.Add(StringTable.GetString(-489446449) + Convert.ToInt32(Forty));
			list.Add(StringTable.GetString(-489446475) + Convert.ToInt32(Thirty));
			list.Add(StringTable.GetString(-489446469) + Convert.ToInt32(Twenty));
			list.Add(StringTable.GetString(-489446495) + Convert.ToInt32(Ten));
			list.Add(StringTable.GetString(-489446505) + Convert.ToInt32(Five));
			return list.ToArray();
		}

		/// <summary>
		/// The report goes two levels above the profile file: for "C:\a\b\c.ini" both
		/// GetDirectoryName calls give "C:\a", followed by a StringTable segment, the profile name
		/// and a suffix. An existing report is deleted first. A failure at either step is logged
		/// and returns a failure status that includes the output path.
		/// </summary>
		public string WriteReport()
		{
			string text = FileUtilities.NormalizePath(Path.GetDirectoryName(Path.GetDirectoryName(GetFilePath())) + StringTable.GetString(-489423786) + GetProfileName() + StringTable.GetString(-489423793));
			try
			{
				if (File.Exists(text))
				{
					File.Delete(text);
				}
			}
			catch (Exception ex2)
			{
				FileLogger.Log(StringTable.GetString(-489425334) + GetOutputPath());
				FileLogger.Log(StringTable.GetString(-489425400) + ex2.Message);
				return StringTable.GetString(-489425334) + GetOutputPath();
			}
			try
			{
				// File.Create followed by Dispose leaves an empty file and releases its handle
				// before WriteAllLines opens it again. WriteAllLines ends every line with a
				// newline, including the last.
				File.Create(text).Dispose();
				File.WriteAllLines(text, BuildLines());
			}
			catch (Exception ex3)
			{
				FileLogger.Log(StringTable.GetString(-489425334) + GetOutputPath());
				FileLogger.Log(StringTable.GetString(-489425400) + ex3.Message);
				return StringTable.GetString(-489425334) + GetOutputPath();
			}
			return StringTable.GetString(-489425770);
		}

		/// <summary>
		/// Picks a folder name from the variant. The default branch is only reached for values
		/// outside the enum, and there nameAircraft is null, which string concatenation treats as
		/// empty. The target path is built from AppContext.AppContext.fop().deg(), StringTable
		/// segments, that name and the flight number.
		/// </summary>
		public string WriteSummary()
		{
			string text;
			switch (GetVariant())
			{
			case AircraftVariant.A32NEO_Std:
				text = StringTable.GetString(-489455582);
				break;
			case AircraftVariant.A330_Std:
				text = StringTable.GetString(-489480316);
				break;
			case AircraftVariant.A330_MCDU_14Tc:
				text = StringTable.GetString(-489424378);
				break;
			case AircraftVariant.A340_Std:
				text = StringTable.GetString(-489424376);
				break;
			case AircraftVariant.A320_4813Tc:
				text = StringTable.GetString(-489425225);
				break;
			default:
				text = null;
				break;
			}
			string nameAircraft = text;
			string text2 = FileUtilities.NormalizePath(AppContext.AppContext.fop().deg() + StringTable.GetString(-489424853) + nameAircraft + StringTable.GetString(-489425222) + GetFlightNumber() + StringTable.GetString(-489425237));
			try
			{
				Path.GetDirectoryName(GetFilePath());
				// Creates the folder path built with a different StringTable suffix than text2
				// before the old summary is deleted. CreateDirectory does nothing when the
				// directory already exists.
				Directory.CreateDirectory(FileUtilities.NormalizePath(AppContext.AppContext.fop().deg() + StringTable.GetString(-489424853) + nameAircraft + StringTable.GetString(-489425222) + GetFlightNumber() + StringTable.GetString(-489425280)));
				if (File.Exists(text2))
				{
					File.Delete(text2);
				}
			}
			catch (Exception ex3)
			{
				FileLogger.Log(StringTable.GetString(-489551501) + GetOutputPath());
				FileLogger.Log(StringTable.GetString(-489551545) + ex3.Message);
				return StringTable.GetString(-489551501) + GetOutputPath();
			}
			try
			{
				// Same sequence as WriteReport: the file is created empty, its handle is released,
				// and then the summary lines are written to it.
				File.Create(text2).Dispose();
				File.WriteAllLines(text2, BuildSummaryLines());
			}
			catch (Exception ex4)
			{
				FileLogger.Log(StringTable.GetString(-489551501) + GetOutputPath());
				FileLogger.Log(StringTable.GetString(-489551545) + ex4.Message);
				return StringTable.GetString(-489425723) + GetOutputPath();
			}
			return StringTable.GetString(-489425770);
		}
	}
}
