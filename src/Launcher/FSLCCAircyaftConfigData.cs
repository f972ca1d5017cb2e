/*
 * Holds one set of configuration values as plain mutable state, with no validation, no persistence
 * and no behaviour of its own. Six values sit in private fields behind Get/Set method pairs, and
 * the rest are auto-properties with initializers, so a new instance starts with the defaults
 * shown. Callers may read or overwrite any value in any order. Nested enums define the allowed
 * choices for the unit and mode settings.
 */
namespace Launcher
{
    /// <summary>
    /// Being internal and sealed, it can be used only inside this assembly and cannot be
    /// subclassed.
    /// </summary>
    internal sealed class FSLCCAircyaftConfigData
    {
        /// <summary>
        /// The two string fields start non-null, so their getters return a string even before any
        /// setter runs.
        /// </summary>
        private string flightCode = "";
        private string tailNumber = "";
        /// <summary>
        /// The four int fields have no initializer and read as 0 until set.
        /// </summary>
        private int variant;
        private int generation;
        private int revision;
        private int series;

        public string GetFlightCode()
        {
            return flightCode;
        }

        /// <summary>
        /// No check is made, so passing null stores null, and GetFlightCode then returns null.
        /// </summary>
        public void SetFlightCode(string value)
        {
            flightCode = value;
        }

        public string AtcId { get; set; } = "";
        public string AtcAirline { get; set; } = "";
        public string Secal { get; set; } = "";
        public string AirlineIcao { get; set; } = "";
        public string AirlineIata { get; set; } = "";

        public string GetTailNumber()
        {
            return tailNumber;
        }

        public void SetTailNumber(string value)
        {
            tailNumber = value;
        }

        public int GetVariant()
        {
            return variant;
        }

        /// <summary>
        /// Any int is accepted, including negative values. None of these setters enforces a range.
        /// </summary>
        public void SetVariant(int value)
        {
            variant = value;
        }

        public int GetGeneration()
        {
            return generation;
        }

        public void SetGeneration(int value)
        {
            generation = value;
        }

        public int GetRevision()
        {
            return revision;
        }

        public void SetRevision(int value)
        {
            revision = value;
        }

        public int GetSeries()
        {
            return series;
        }

        public void SetSeries(int value)
        {
            series = value;
        }

        public int Msn { get; set; } = 1200;
        public int MaximumPassengers { get; set; } = 0;
        public UnitWeightEnum UnitWeights { get; set; } = UnitWeightEnum.Kg;
        public TemperatureUnit UnitTemperature { get; set; } = TemperatureUnit.C;
        public VolumeUnit UnitVolume { get; set; } = VolumeUnit.Qt;
        public bool MetricAltitude { get; set; } = false;
        public UnitBaroEnum UnitBaro { get; set; } = UnitBaroEnum.HPA;
        public CabinMemo CidsCabinMemo { get; set; } = CabinMemo.NoMemo;
        public bool CidsBoardingMusic { get; set; } = false;
        public bool FwcIcingDetectors { get; set; } = false;
        public bool SdacV1Call { get; set; } = false;
        public bool SdacPressureMonitor { get; set; } = false;
        /// <summary>
        /// Nothing ties these values together. For example, setting FmgcThrAcc to 1000 while
        /// FmgcThrRed stays at 1200 is accepted.
        /// </summary>
        public int FmgcThrRed { get; set; } = 1200;
        public int FmgcThrAcc { get; set; } = 1500;
        public int FmgcEngOutAcc { get; set; } = 1500;
        public int FmgcAirportRwyLimit { get; set; } = 12000;
        /// <summary>
        /// The M suffix makes these decimal literals, so 0.125 and 0.617 are held exactly in base
        /// 10 rather than as binary doubles.
        /// </summary>
        public decimal FmgcIdleFac { get; set; } = 0.125M;
        public decimal FmgcPerfFac { get; set; } = 0.617M;
        public bool BrakeFans { get; set; } = false;
        public bool AdmBuss { get; set; } = false;
        public CargoBeltMode CargoBelts { get; set; } = CargoBeltMode.AKH;
        public bool Dcdu { get; set; } = false;
        public bool DdrmiInstalled { get; set; } = false;
        public bool Chevrons { get; set; } = false;
        public bool SatdomInstalled { get; set; } = false;
        public bool EfbInstalled { get; set; } = false;
        /// <summary>
        /// This is a count rather than a flag. It defaults to 3 and has no upper or lower bound.
        /// </summary>
        public int ActsInstalled { get; set; } = 3;
        public bool IsisNewModel { get; set; } = false;
        public bool StrobeBlocker { get; set; } = false;

        // Airframe Hours

        public bool TwoThousandFiveHundred { get; set; } = false;
        /// <summary>
        /// Each flag is independent. Nothing keeps them consistent with each other or with
        /// AirframeHours.
        /// </summary>
        public bool TwentyFiveHundred { get; set; } = false;
        public bool TwoThousand { get; set; } = false;
        public bool OneThousand { get; set; } = false;
        public bool FiveHundred { get; set; } = false;
        public bool FourHundred { get; set; } = false;
        public bool ThreeHundred { get; set; } = false;
        public bool TwoHundred { get; set; } = false;
        public bool OneHundred { get; set; } = false;
        public bool Fifty { get; set; } = false;
        public bool Forty { get; set; } = false;
        public bool Thirty { get; set; } = false;
        public bool Twenty { get; set; } = false;
        public bool Ten { get; set; } = false;
        public bool Five { get; set; } = false;
        /// <summary>
        /// Hours and AirframeCycles are doubles that start at 0.0. Cycles can therefore hold
        /// fractions.
        /// </summary>
        public double AirframeHours { get; set; } = 0.0;
        public double EngineOneHours { get; set; } = 0.0;
        public double EngineTwoHours { get; set; } = 0.0;
        public double AirframeCycles { get; set; } = 0.0;

        // Weight Tracking

        public int BasicAirframeWeight { get; set; } = 65000;

        /// <summary>
        /// The weights are bare ints, and UnitWeights is not applied to them. Nothing checks that
        /// MaxLandingWeight stays at or below MaxTakeOffWeight.
        /// </summary>
        public int MaxZeroFuelWeight { get; set; } = 182000;
        public int MaxTakeOffWeight { get; set; } = 204000;
        public int MaxLandingWeight { get; set; } = 182000;

        /// <summary>
        /// Outside the class these nested enums are named through FSLCCAircyaftConfigData. In each
        /// enum the first member is 0, the value an uninitialised field of that type would hold.
        /// </summary>
        public enum UnitBaroEnum
        {
            HPA,
            Hg,
        }
        public enum UnitWeightEnum
        {
            Kg,
            Lbs
        }
        public enum TemperatureUnit
        {
            C,
            F
        }
        public enum VolumeUnit
        {
            Qt,
            Lt
        }
        public enum CabinMemo
        {
            NoMemo,
            RightMemo,
            LeftMemo
        }
        public enum CargoBeltMode
        {
            AKH,
            Belts
        }
    }
}
