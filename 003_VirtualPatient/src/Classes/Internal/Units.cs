/*
 * Converts between pressure, volume, time and flow units using fixed factors. The compound
 * conversions are built from the basic ones, so changing one factor changes every conversion that
 * calls it.
 */
namespace VirtualPatient.Classes.Internal
{
    static class Units
    {
        static public double cmH2OTokPa(double cmH2O)
        {
            // Divides by the factor for 1 kPa, so 10 cmH2O gives 1 kPa.
            return cmH2O / kPaTocmH2O(1);
        }
        static public double kPaTocmH2O(double kPa)
        {
            return kPa * 10;
        }
        static public double mmHgTokPa(double mmHg)
        {
            return mmHg / kPaTommHg(1);
        }
        static public double kPaTommHg(double kPa)
        {
            // With 7.5 mmHg per kPa, mmHgTokPa(75) returns 10.
            return kPa * 7.5;
        }
        static public double kPaPerLitersPerMinTommHgPerMililitersPerSecond(double kPaPerLitersPerMin)
        {
            // Converts a resistance: 1 kPa per L/min becomes 7.5 mmHg divided by 1000/60 mL/s,
            // which is 0.45 mmHg per mL/s.
            return kPaTommHg(kPaPerLitersPerMin) / (LitersToMililiters(1) / MinutesToSeconds(1));
        }
        static public double LitersToMililiters(double liters)
        {
            return liters * 1000;
        }
        static public double MinutesToSeconds(double minutes)
        {
            return minutes * 60;
        }
        static public double SecondsToMinutes(double seconds)
        {
            return seconds / MinutesToSeconds(1);
        }

        static public double MililitersPerMilimeterMercury(double literPerkPa)
        {
            // Converts a compliance: 1 L/kPa becomes 1000/7.5, about 133.3 mL per mmHg.
            return LitersToMililiters(literPerkPa) / kPaTommHg(1);
        }
        static public double LitersPerSecondToLitersPerMinute(double litersPerSecond)
        {
            // A per-second rate times 60 gives the per-minute rate, so the minutes-to-seconds
            // factor is reused here.
            return MinutesToSeconds(litersPerSecond);
        }
        static public double LitersPerSecondToMililitersPerSecond(double litersPerSecond)
        {
            return LitersToMililiters(litersPerSecond);
        }
    }
}
