/*
 * Turns a rating into display colour parts. GetColor picks a six-digit hex RGB string and GetAlpha
 * a two-digit hex alpha, both from the same ten bands. The inner bands are 0.4 wide between -1.6
 * and 1.6, and the two outer bands have no end. Each band includes its lower bound and excludes
 * its upper one.
 */
namespace ScratchMap.Models
{
    public static class Helper
    {
        /// <summary>
        /// Tests run from the top band down and the first match wins; for example, 0.5 fails &gt;=
        /// 1.6, &gt;= 1.2 and &gt;= 0.8, then matches 0.4 to 0.8 and returns CEC03E.
        /// </summary>
        public static string GetColor(double rating)
        {
            if (rating >= 1.6)
            {
                return "00ff00";
            }
            if (rating >= 1.2 && rating < 1.6)
            {
                return "25D424";
            }
            if (rating >= 0.8 && rating < 1.2)
            {
                return "81BC74";
            }
            if (rating >= 0.4 && rating < 0.8)
            {
                return "CEC03E";
            }
            if (rating >= 0 && rating < 0.4)
            {
                return "EFE84F";
            }
            if (rating >= -0.4 && rating < 0)
            {
                return "FEF484";
            }
            if (rating >= -0.8 && rating < -0.4)
            {
                return "ECAAA7";
            }
            if (rating >= -1.2 && rating < -0.8)
            {
                return "E47971";
            }
            if (rating >= -1.6 && rating < -1.2)
            {
                return "DF573D";
            }
            // Reached for ratings below -1.6 and also for NaN, since every comparison with NaN is
            // false.
            return "ff0000";
        }
        /// <summary>
        /// Alpha falls one step per band, from f0 at the top to 66 at the bottom, so 0.5 gives cc;
        /// keep these thresholds equal to GetColor's so both calls land in the same band.
        /// </summary>
        public static string GetAlpha(double rating)
        {
            if (rating >= 1.6)
            {
                return "f0";
            }
            if (rating >= 1.2 && rating < 1.6)
            {
                return "ee";
            }
            if (rating >= 0.8 && rating < 1.2)
            {
                return "dd";
            }
            if (rating >= 0.4 && rating < 0.8)
            {
                return "cc";
            }
            if (rating >= 0 && rating < 0.4)
            {
                return "bb";
            }
            if (rating >= -0.4 && rating < 0)
            {
                return "aa";
            }
            if (rating >= -0.8 && rating < -0.4)
            {
                return "99";
            }
            if (rating >= -1.2 && rating < -0.8)
            {
                return "88";
            }
            if (rating >= -1.6 && rating < -1.2)
            {
                return "77";
            }
            return "66";
        }
    }
}
