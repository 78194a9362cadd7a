/*
 * Loads an installed OS font for Japanese menu text and caches one dynamic Unity font per size.
 * EnsureFont returns null whenever Unity's default font should be used: Japanese is off, no
 * preferred font is installed, creation returns null, or an exception is thrown. The cached font,
 * size and language flag let repeated calls return the same Font, while a size or language change
 * destroys the old font and rebuilds it. LoadedFontSummary records which outcome occurred, and
 * Dispose releases the font.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace CloverPitAllInOne.UI
{
    /// <summary>Runtime OS font helper.</summary>
    public static class JapaneseFontHelper
    {
        /// <summary>
        /// Order sets priority: every installed entry goes into the fallback list for
        /// CreateDynamicFontFromOSFont, and the first one found becomes the summary.
        /// </summary>
        private static readonly string[] PreferredJapaneseFontNames =
        {
            "Meiryo UI",
            "Meiryo",
            "Yu Gothic UI",
            "Yu Gothic",
            "Noto Sans CJK JP",
            "Noto Sans JP",
            "BIZ UDGothic",
            "MS PGothic",
            "MS Gothic"
        };

        private static bool _loadedForJapanese;
        /// <summary>
        /// A value of -1 means no size has been cached yet.
        /// </summary>
        private static int _loadedFontSize = -1;

        public static Font LoadedFont { get; private set; }

        public static string LoadedFontSummary { get; private set; } = "Default";

        public static Font EnsureFont(int fontSize, ManualLogSource logger = null)
        {
            return EnsureFont(fontSize, Localization.IsJapanese, logger);
        }

        public static Font EnsureFont(int fontSize, bool useJapaneseFont, ManualLogSource logger = null)
        {
            if (!useJapaneseFont)
            {
                if (LoadedFont != null)
                {
                    UnityEngine.Object.Destroy(LoadedFont);
                    LoadedFont = null;
                }
                _loadedFontSize = fontSize;
                _loadedForJapanese = false;
                LoadedFontSummary = "Unity Default";
                return null;
            }

            // A cache hit requires a non-null font, so in the fallback cases every call rescans
            // the installed fonts.
            if (LoadedFont != null && _loadedForJapanese && _loadedFontSize == fontSize)
            {
                return LoadedFont;
            }

            if (LoadedFont != null)
            {
                UnityEngine.Object.Destroy(LoadedFont);
                LoadedFont = null;
            }

            try
            {
                // Matching ignores case. For example, if only "yu gothic" and "MS Gothic" are
                // installed, candidates become [Yu Gothic, MS Gothic] and the summary reads "Yu
                // Gothic".
                HashSet<string> installedFonts = new HashSet<string>(Font.GetOSInstalledFontNames(), StringComparer.OrdinalIgnoreCase);
                List<string> candidates = new List<string>();
                foreach (string preferred in PreferredJapaneseFontNames)
                {
                    if (installedFonts.Contains(preferred))
                    {
                        candidates.Add(preferred);
                    }
                }

                if (candidates.Count == 0)
                {
                    _loadedFontSize = fontSize;
                    _loadedForJapanese = true;
                    LoadedFontSummary = "Fallback (Unity Default)";
                    logger?.LogWarning("No Japanese OS font found; falling back to Unity default font.");
                    return null;
                }

                LoadedFont = Font.CreateDynamicFontFromOSFont(candidates.ToArray(), fontSize);
                if (LoadedFont != null)
                {
                    // Hiding the font and excluding it from saves keeps it out of scene cleanup,
                    // so its lifetime is managed only by the Destroy calls here.
                    LoadedFont.hideFlags = HideFlags.HideAndDontSave;
                    _loadedFontSize = fontSize;
                    _loadedForJapanese = true;
                    LoadedFontSummary = candidates[0];
                    logger?.LogInfo($"Loaded Japanese OS font: {LoadedFontSummary} (size: {fontSize})");
                }
                else
                {
                    _loadedFontSize = fontSize;
                    _loadedForJapanese = true;
                    LoadedFontSummary = "Fallback (Unity Default)";
                    logger?.LogWarning("OS font creation returned null; using Unity default font.");
                }
            }
            catch (Exception ex)
            {
                _loadedFontSize = fontSize;
                _loadedForJapanese = true;
                LoadedFontSummary = "Fallback (Error)";
                logger?.LogWarning("Exception while loading OS font: " + ex.Message);
            }

            // After an exception this returns null, because any earlier font was already destroyed
            // and cleared.
            return LoadedFont;
        }

        /// <summary>
        /// Resets the cache state only when a font exists, and leaves LoadedFontSummary unchanged.
        /// </summary>
        public static void Dispose()
        {
            if (LoadedFont != null)
            {
                UnityEngine.Object.Destroy(LoadedFont);
                LoadedFont = null;
                _loadedFontSize = -1;
                _loadedForJapanese = false;
            }
        }
    }
}
