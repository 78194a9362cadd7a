/*
 * Shortens large numbers when the option is on, using English units every three digits or Japanese
 * units every four. Both entry points return false, leaving formatted null, when formatting is off
 * or the magnitude is below the threshold, so callers keep their own text. The BigInteger path
 * cuts its digit string to two decimals without rounding, while the double path divides and
 * rounds. Past the last unit, both switch to scientific notation.
 */
using System;
using System.Globalization;
using System.Numerics;
using CloverPitAllInOne.UI;

namespace CloverPitAllInOne.Features
{
    public static class LargeNumberFormatter
    {
        /// <summary>
        /// Entry n is the unit for 10^(3n). Entry 0 is empty.
        /// </summary>
        private static readonly string[] EnglishSuffixes = {
            "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc",
            "Ud", "Dd", "Td", "Qad", "Qid", "Sxd", "Spd", "Ocd", "Nod", "Vg",
            "Uvg", "Dvg", "Tvg", "Qavg", "Qivg", "Sxvg", "Spvg", "Ocvg", "Novg", "Tg"
        };

        /// <summary>
        /// Entry n is the unit for 10^(4n), so Japanese output runs out of units at 10^72.
        /// </summary>
        private static readonly string[] JapaneseSuffixes = {
            "", "万", "億", "兆", "京", "垓", "𥝱", "穣", "溝", "澗",
            "正", "載", "極", "恒河沙", "阿僧祇", "那由他", "不可思議", "無量大数"
        };

        public static bool TryFormatBigInteger(BigInteger value, out string formatted)
        {
            formatted = null;
            if (Config.ModConfig.FormatLargeNumbers == null || !Config.ModConfig.FormatLargeNumbers.Value)
                return false;

            BigInteger abs = BigInteger.Abs(value);
            BigInteger thresholdBig = GetThresholdBigInt();
            if (abs < thresholdBig) return false;

            string sign = value.Sign < 0 ? "-" : "";
            string digits = abs.ToString(CultureInfo.InvariantCulture);

            // Any style other than 1 uses English units.
            int style = Config.ModConfig.LargeNumberUnitStyle != null ? Config.ModConfig.LargeNumberUnitStyle.Value : 0;
            
            if (style == 1) // Japanese
            {
                formatted = FormatDigitsWithStep(sign, digits, 4, JapaneseSuffixes);
            }
            else // English
            {
                formatted = FormatDigitsWithStep(sign, digits, 3, EnglishSuffixes);
            }
            return true;
        }

        public static bool TryFormatDouble(double value, out string formatted)
        {
            formatted = null;
            if (Config.ModConfig.FormatLargeNumbers == null || !Config.ModConfig.FormatLargeNumbers.Value)
                return false;

            if (double.IsNaN(value) || double.IsInfinity(value)) return false;
            double abs = Math.Abs(value);
            double threshold = GetThresholdDouble();
            if (abs < threshold) return false;

            string sign = value < 0 ? "-" : "";

            int style = Config.ModConfig.LargeNumberUnitStyle != null ? Config.ModConfig.LargeNumberUnitStyle.Value : 0;
            int step = style == 1 ? 4 : 3;
            var suffixes = style == 1 ? JapaneseSuffixes : EnglishSuffixes;

            // For example, 1234567 with step 3 has floor(log10) 6, giving tier 2 and mantissa
            // 1.234567, printed "1.23M".
            int tier = (int)Math.Floor(Math.Log10(abs)) / step;
            // A mantissa that rounds up to a whole unit, e.g. 999999 as "1000K", takes the next unit.
            if (Math.Round(abs / Math.Pow(10, tier * step), 2, MidpointRounding.AwayFromZero) >= Math.Pow(10, step)) tier++;
            if (tier <= 0) return false;
            if (tier >= suffixes.Length)
            {
                formatted = value.ToString("0.00e+0", CultureInfo.InvariantCulture);
                return true;
            }

            double mantissa = abs / Math.Pow(10, tier * step);
            formatted = sign + mantissa.ToString("0.##", CultureInfo.InvariantCulture) + suffixes[tier];
            return true;
        }

        /// <summary>
        /// Takes 1 to step leading digits, then the unit for the remaining digits, then at most two
        /// following digits as decimals, cut without rounding and with trailing zeros trimmed. For
        /// example, "1203456789" gives "1.2B" with step 3 (tier 3, decimals "20") and "12.03億" with
        /// step 4 (tier 2).
        /// </summary>
        private static string FormatDigitsWithStep(string sign, string digits, int step, string[] suffixes)
        {
            int len = digits.Length;
            int tier = (len - 1) / step;
            if (tier <= 0) return sign + digits;

            if (tier >= suffixes.Length)
            {
                string mantissaBig = digits[0].ToString();
                string fracBig = len > 3 ? digits.Substring(1, 2) : (len > 1 ? digits.Substring(1) : "00");
                // The exponent is the digit count minus one.
                return string.Format("{0}{1}.{2}e+{3}", sign, mantissaBig, fracBig, len - 1);
            }

            int mantissaLen = len - tier * step;
            string mantissaPart = digits.Substring(0, mantissaLen);
            int fracCount = Math.Min(2, len - mantissaLen);
            string fracRaw = fracCount > 0 ? digits.Substring(mantissaLen, fracCount) : "";
            string fracPart = fracRaw.TrimEnd('0');

            if (fracPart.Length > 0) return sign + mantissaPart + "." + fracPart + suffixes[tier];
            return sign + mantissaPart + suffixes[tier];
        }

        /// <summary>
        /// Mode 1 is one million, mode 2 is one unit step (1000 in English, 10000 in Japanese), and
        /// any other mode is one trillion. GetThresholdDouble mirrors these values.
        /// </summary>
        private static BigInteger GetThresholdBigInt()
        {
            int mode = Config.ModConfig.LargeNumberThresholdMode != null ? Config.ModConfig.LargeNumberThresholdMode.Value : 0;
            int style = Config.ModConfig.LargeNumberUnitStyle != null ? Config.ModConfig.LargeNumberUnitStyle.Value : 0;
            switch (mode)
            {
                case 1: return new BigInteger(1000000);
                case 2: return new BigInteger(style == 1 ? 10000 : 1000);
                default: return new BigInteger(1000000000000L);
            }
        }

        private static double GetThresholdDouble()
        {
            int mode = Config.ModConfig.LargeNumberThresholdMode != null ? Config.ModConfig.LargeNumberThresholdMode.Value : 0;
            int style = Config.ModConfig.LargeNumberUnitStyle != null ? Config.ModConfig.LargeNumberUnitStyle.Value : 0;
            switch (mode)
            {
                case 1: return 1e6;
                case 2: return style == 1 ? 1e4 : 1e3;
                default: return 1e12;
            }
        }
    }
}
