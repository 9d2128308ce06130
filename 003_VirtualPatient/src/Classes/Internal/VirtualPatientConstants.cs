/*
 * Fixed counts, default values and per-lung-part tables for the virtual patient model. The counts
 * size arrays elsewhere; GasesAmount, for one, sets the length of every per-gas array in
 * PulmonaryToSystemicData and SystemicToPulmonaryData. Names ending in DEF hold scalar defaults,
 * and each of the four static tables holds 80 values, one for each of the LungsParts entries.
 */
namespace VirtualPatient.Classes.Internal
{
   
    /// <summary>
    /// Every member is const or static readonly, so the values are ready without any setup call and
    /// the const counts can serve as array lengths.
    /// </summary>
    internal static class VirtualPatientConstants
    {
        /// <summary>
        /// Number of lobes of the lung
        /// </summary>
        public const int NoLobes = 5;

        /// <summary>
        /// Number of different size parts of the lobe
        /// </summary>
        public const int NoPartsPerLobe = 16;

        /// <summary>
        /// Number of lung parts
        /// </summary>
        public const int LungsParts = NoLobes * NoPartsPerLobe;

        /// <summary>
        /// These are plain literals, not derived from NoPartsPerLobe: 32 is 2 × 16 and 48 is 3 ×
        /// 16, and together they make 80, equal to LungsParts. Editing the lobe counts leaves these
        /// two unchanged.
        /// </summary>
        public const int LeftLungParts = 32;
        public const int RightLungParts = 48;

        /// <summary>
        /// Number of different gasses in the model
        /// </summary>
        public const int GasesAmount = 5;

        /// <summary>
        /// Maximum length of trachea and tube
        /// </summary>
        public const int MaxTracheaAndTubeLength = 32;

        /// <summary>
        /// Number of nodes in left bronchi
        /// </summary>
        public const int LeftBronchiLength = 8;

        /// <summary>
        /// Number of nodes in right bronchi
        /// </summary>
        public const int RightBronchiLength = 5;

        /// <summary>
        /// Scale factor for transforming the lung geometry from meters to a relative scale
        /// </summary>
        public const double LungsGeometryInMetersToRelative = 0.30;

        /// <summary>
        /// This literal is separate from LungsGeometryInMetersToRelative (0.30), and the code does
        /// not link the two.
        /// </summary>
        public const double LungsSize = 30;

        /// <summary>
        /// quasi lungs hydrostatic
        /// </summary>
        public const double QuasiLungsHydrostatic = 0.05;

        public const double gH2O = 0.73556;

        public const int NoBodyPositions = 6;

        /// <summary>
        /// Both start times are negative, and SpirometryInitTime starts 15 units earlier than
        /// SimulationInitTime.
        /// </summary>
        public const double SimulationInitTime = -5.0;
        public const double SpirometryInitTime = -20.0;
        /// <summary>
        /// 0.009 m3/s equals 9 l/s, so comparing it with the l/s flows in SystemicToPulmonaryData
        /// needs a factor of 1000.
        /// </summary>
        public const double SpirometryForcedExpirationMinFlow = 0.009; //in m3/sec
        /// <summary>
        /// epsilonD is ten times epsilonM (1.0E-3 against 1.0E-4).
        /// </summary>
        public const double epsilonM = 0.1E-03;
        public const double epsilonD = 1.0E-03;
        public const double RapDEF = 0.30;
        /// <summary>
        /// These are integer lengths, like the bronchi node counts above.
        /// </summary>
        public const int VeinSLength = 8;
        public const int AortaSLegth = 6;
        /// <summary>
        /// rlDEF and rrDEF share 0.57E-3, just as llDEF and lrDEF share 2.50E-3. Each is a separate
        /// literal, so changing one of a pair leaves the other as it is.
        /// </summary>
        public const double rlDEF = 0.57E-3;
        public const double rrDEF = 0.57E-3;
        public const double llDEF = 2.50E-3;
        public const double lrDEF = 2.50E-3;
        public const double rDEF = 6.70E-5;
        public const double l1DEF = 5.60E-4;
        public const double RUoDEF = 0.0455;
        public const double vRvDEF = 1.65;
        public const double aRvDEF = 40.0;
        public const double rRpDEF = 0.0567;
        public const double pRpDEF = 0.40;
        public const double SlopeCaDEF = 1.515;
        public const double InterCaDEF = 4.182;
        public const double rtDEF = 0.04;
        public const double VdoDEF = 0.032;
        public const double CdDEF = 3.2E-3;
        public const double LungSizeDEF = 6.2;
        public const double ComplDEF = 1.0;
        /// <summary>
        /// This is written to full double precision, so rounding the literal shifts results
        /// slightly; it stays above MinVCwDEF (1.5).
        /// </summary>
        public const double VCwDEF = 4.686690374525147;
        public const double MinVCwDEF = 1.5;
        /// <summary>
        /// 3.3333333333333335 is the nearest double to 10/3.
        /// </summary>
        public const double SlopeCwDEF = 3.3333333333333335;
        public const double CmDEF = 200;
        public const double RwDEF = 0.03;
        public const double SizeDEF = 1.0;


        /// <summary>
        /// Static readonly fixes only the array reference, so any code in the assembly can still
        /// overwrite elements and change the table for every later user. It has 80 entries, indexed
        /// 0 to LungsParts − 1.
        /// </summary>
        public static readonly double[] u0 = { 0.01207222, 0.0281696, 0.00742019, 0.01965351, 0.021257, 0.01447665, 0.02465415, 0.0178202, 0.01786395, 0.01641226, 0.00773415, 0.02375122, 0.02168322, 0.00507267, 0.01753701, 0.01112715, 0.00996471, 0.02141833, 0.00939335, 0.01460878, 0.01686128, 0.01352, 0.0222441, 0.01355779, 0.01918529, 0.01766415, 0.02139619, 0.01642814, 0.01310226, 0.01962342, 0.01346243, 0.01826413, 0.01357881, 0.01816268, 0.00813698, 0.01390361, 0.0178723, 0.01337471, 0.01768167, 0.01734255, 0.01756579, 0.02011108, 0.01209273, 0.01902327, 0.01700904, 0.01131438, 0.01890877, 0.01502508, 0.00236217, 0.00373098, 0.00160458, 0.00418728, 0.00394095, 0.00155265, 0.00264123, 0.00291684, 0.00242782, 0.00209444, 0.00089978, 0.00369684, 0.00333869, 0.00062643, 0.00171383, 0.00112455, 0.00537022, 0.01661071, 0.00635148, 0.01043381, 0.01084842, 0.0105712, 0.01766708, 0.00771794, 0.01174532, 0.014553, 0.01667536, 0.0101843, 0.00553133, 0.01610228, 0.01181168, 0.01046387 };
        /// <summary>
        /// This table also has 80 entries, one per lung part index, with signed values running from
        /// about 0.06 down to about −0.11.
        /// </summary>
        public static readonly double[] Gvertical0 = { 5.7285E-2, 6.2850E-2, 4.9376E-2, 5.6456E-2, 1.8537E-2, 2.2282E-2, 1.7412E-2, 2.1491E-2, -1.9497E-2, -1.7074E-2, -2.3689E-2, -1.8968E-2, -7.4208E-2, -6.1229E-2, -7.6273E-2, -6.0502E-2, -5.8420E-3, 8.2820E-3, -6.5730E-3, 4.7250E-3, -3.7767E-2, -3.6413E-2, -3.8271E-2, -3.7163E-2, -7.0560E-2, -6.9005E-2, -7.0508E-2, -6.9493E-2, -9.7167E-2, -1.0594E-1, -9.5818E-2, -1.03811E-1, 6.3897E-2, 6.6722E-2, 5.7040E-2, 6.1035E-2, 2.9961E-2, 3.0608E-2, 2.9775E-2, 3.0412E-2, 4.9490E-3, 4.6460E-3, 3.5800E-3, 4.2370E-3, -2.4167E-2, -1.8991E-2, -2.4685E-2, -2.0986E-2, -4.5944E-2, -4.2902E-2, -4.5463E-2, -4.3398E-2, -5.7178E-2, -5.6291E-2, -5.7692E-2, -5.6818E-2, -7.3754E-2, -7.3889E-2, -7.5803E-2, -7.3958E-2, -1.05317E-1, -9.3157E-2, -1.0276E-1, -9.2693E-2, -3.5975E-2, -2.5331E-2, -3.6563E-2, -2.6954E-2, -5.8942E-2, -5.8205E-2, -5.9623E-2, -5.8513E-2, -8.3837E-2, -8.2741E-2, -8.3491E-2, -8.2881E-2, -1.00513E-1, -1.11039E-1, -1.04809E-1, -1.09279E-1 };
        /// <summary>
        /// This table has 80 signed entries, the same length as Gvertical0.
        /// </summary>
        public static readonly double[] GhorizontalSupine0 = { -1.1636E-2, -4.9531E-2, -1.1897E-2, -5.1900E-2, 1.0082E-2, -4.5806E-2, -3.6800E-4, -4.5227E-2, 3.7192E-2, -4.6710E-3, 3.1349E-2, -5.7310E-3, 4.3280E-2, 7.8250E-3, 3.5252E-2, 7.6930E-3, -5.0986E-2, -8.1359E-2, -5.0129E-2, -7.9380E-2, -4.3028E-2, -8.1164E-2, -3.9638E-2, -8.0549E-2, -2.7363E-2, -7.1784E-2, -2.3353E-2, -7.1640E-2, -2.9862E-2, -7.1946E-2, -1.5666E-2, -7.3591E-2, -1.6713E-2, -5.5020E-2, -1.8151E-2, -5.6502E-2, 1.0110E-3, -6.3988E-2, -8.8440E-3, -6.0480E-2, 1.5297E-2, -5.8515E-2, 5.4050E-3, -5.0276E-2, 2.2637E-2, -4.3241E-2, 1.0997E-2, -3.9264E-2, 2.5758E-2, -1.2566E-2, 1.9792E-2, -1.1595E-2, 3.5953E-2, -5.2700E-3, 2.1510E-2, -4.3960E-3, 4.1338E-2, 1.2820E-2, 3.2468E-2, 1.2517E-2, 3.9130E-2, 2.1550E-2, 3.3806E-2, 2.1203E-2, -5.3416E-2, -8.4186E-2, -5.1628E-2, -8.1045E-2, -4.6154E-2, -8.1381E-2, -3.7945E-2, -7.9538E-2, -2.8105E-2, -7.2207E-2, -1.9529E-2, -6.9187E-2, -2.8272E-2, -7.6126E-2, -7.2400E-3, -7.4210E-2 };
        /// <summary>
        /// The first 32 entries are positive and the remaining 48 are negative, a split that
        /// matches LeftLungParts followed by RightLungParts.
        /// </summary>
        public static readonly double[] Gleft = {5.2556E-2, 4.9046E-2, 8.6488E-2, 8.8160E-2, 5.0690E-2, 4.7061E-2, 9.4122E-2, 9.8079E-2, 5.9293E-2, 6.8785E-2, 9.9889E-2, 1.0922E-1, 6.6163E-2, 7.4434E-2, 1.03231E-1, 1.10362E-1, 5.2654E-2, 5.9784E-2, 1.05891E-1, 9.6730E-2, 5.6814E-2, 6.0436E-2, 1.08636E-1, 1.00825E-1, 5.9152E-2, 6.2986E-2, 1.14302E-1, 1.08487E-1, 4.7328E-2, 6.2551E-2, 1.25825E-1, 1.1059E-1, -1.9600E-2, -1.9179E-2, -5.2114E-2, -5.3106E-2, -1.6353E-2, -1.9874E-2, -5.9439E-2, -5.9337E-2, -2.4173E-2, -2.5749E-2, -6.7632E-2, -6.9761E-2, -3.1874E-2, -2.8112E-2, -6.8934E-2, -7.3524E-2, -5.0078E-2, -4.9891E-2, -7.7638E-2, -8.3567E-2, -5.0272E-2, -5.6180E-2, -7.7783E-2, -8.3932E-2, -5.5777E-2, -6.1585E-2, -7.6598E-2, -8.3899E-2, -6.0097E-2, -6.2180E-2, -7.7014E-2, -8.3034E-2, -2.4254E-2, -2.5179E-2, -7.3090E-2, -6.4057E-2, -2.6047E-2, -2.5222E-2, -7.4963E-2, -6.5100E-2, -2.7577E-2, -2.8103E-2, -7.8962E-2, -7.1793E-2, -2.0330E-2, -2.7006E-2, -8.6494E-2, -7.3435E-2 };
    }
}
