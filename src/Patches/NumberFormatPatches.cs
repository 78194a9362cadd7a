/*
 * Replaces the game's number text (NumberExtensions.ToStringSmart) with unit text from
 * LargeNumberFormatter when it formats the value; otherwise the game's text stays.
 */
using System;
using System.Numerics;
using CloverPitAllInOne.Features;
using HarmonyLib;

namespace CloverPitAllInOne.Patches;

/// <summary>
/// Both patches run after the game's method has built its text, and each replaces that text only
/// when the formatter accepts the value.
/// </summary>
internal static class NumberFormatPatches
{
    /// <summary>
    /// ToStringSmart is overloaded, so the parameter-type array picks the BigInteger one; the
    /// double overload below needs its own patch class.
    /// </summary>
    [HarmonyPatch(typeof(NumberExtensions), nameof(NumberExtensions.ToStringSmart), new[] { typeof(BigInteger) })]
    internal static class BigIntegerToStringSmartPatch
    {
        // `__result` already holds the game's text here and is written only on success, so a false
        // return keeps the game's string.
        private static void Postfix(BigInteger value, ref string __result)
        {
            try
            {
                if (LargeNumberFormatter.TryFormatBigInteger(value, out string formatted)) __result = formatted;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and an exception thrown before the
                // assignment leaves the game's text in place.
                Plugin.Log?.LogError($"[NumberFormat] BigInteger: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(NumberExtensions), nameof(NumberExtensions.ToStringSmart), new[] { typeof(double) })]
    internal static class DoubleToStringSmartPatch
    {
        private static void Postfix(double value, ref string __result)
        {
            try
            {
                if (LargeNumberFormatter.TryFormatDouble(value, out string formatted)) __result = formatted;
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[NumberFormat] double: {ex}");
            }
        }
    }
}
