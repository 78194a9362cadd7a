/*
 * Harmony prefixes make the game's Panik.Controls input queries report nothing while the mod menu
 * holds input: buttons are forced to false, axes to 0, and the original method is skipped. Mouse
 * button queries are also blocked while the pointer is over the quick bar. Keyboard, joystick,
 * action and mouse axis queries are blocked only while the menu is open. The ConsolePrompt and
 * SeedMenuScript Update methods are skipped outright during the same menu block. Each prefix
 * checks the state again on every call, and any exception is logged and lets the original run.
 */
using System;
using HarmonyLib;
using Panik;
using CloverPitAllInOne.UI;
using CloverPitAllInOne.Features;

namespace CloverPitAllInOne.Patches
{
    internal static class InputBlockPatches
    {
        /// <summary>
        /// True while the menu blocks input and also whenever the pointer is over the quick bar, so
        /// clicks on the bar do not also act in the game; only the three mouse button prefixes use
        /// this wider test.
        /// </summary>
        private static bool ShouldBlockMouseButtons()
        {
            return ModMenuUI.IsBlockingGameInput
                || Tab1RuntimeController.IsMouseOverQuickBar;
        }

        /// <summary>
        /// Only the menu is checked here, and every other prefix uses this test, so hovering the
        /// quick bar leaves keyboard, joystick, action and mouse movement input working.
        /// </summary>
        private static bool ShouldBlockAllGameInput()
        {
            return ModMenuUI.IsBlockingGameInput;
        }

        /// <summary>
        /// Each nested patch names its target by method name plus an exact parameter-type array,
        /// which picks one overload. If the game changes a signature, that array must change with
        /// it or Harmony cannot find the method.
        /// </summary>
        [HarmonyPatch(typeof(Panik.Controls))]
        internal static class PanikControlsBlockPatch
        {
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.MouseButton_PressedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.MouseElement) })]
            private static bool MouseButton_PressedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockMouseButtons()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                // Reached both when nothing is blocking and after a caught exception, so a failure
                // in the checks falls back to normal input rather than freezing it.
                return true;
            }

            /// <summary>
            /// Released is blocked along with pressed and hold, so a button let go while the
            /// pointer is on the quick bar never reports a release to the game.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.MouseButton_ReleasedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.MouseElement) })]
            private static bool MouseButton_ReleasedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockMouseButtons()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// Hold is forced false too, so a button held down when the menu opens, or when the
            /// pointer moves onto the quick bar, stops reading as held from that call on.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.MouseButton_HoldGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.MouseElement) })]
            private static bool MouseButton_HoldGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockMouseButtons()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// Mouse axes use the menu-only test, so moving the pointer across the quick bar still
            /// reports motion; 0f is the axis counterpart of false.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.MouseAxis_ValueGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.MouseElement) })]
            private static bool MouseAxis_ValueGet_Prefix(ref float __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = 0f; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// The previous-frame value is zeroed along with the current one, so while blocked the
            /// two agree and their difference is 0 - 0 = 0.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.MouseAxis_ValuePreviousGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.MouseElement) })]
            private static bool MouseAxis_ValuePreviousGet_Prefix(ref float __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = 0f; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// Keyboard queries ignore the quick bar and are cut off only while the menu blocks
            /// input.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.KeyboardButton_PressedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.KeyboardElement) })]
            private static bool KeyboardButton_PressedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.KeyboardButton_ReleasedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.KeyboardElement) })]
            private static bool KeyboardButton_ReleasedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.KeyboardButton_HoldGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.KeyboardElement) })]
            private static bool KeyboardButton_HoldGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// Joystick buttons follow the same menu-only rule as the keyboard, covering pressed
            /// here and released and hold below.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.JoystickButton_PressedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.JoystickElement) })]
            private static bool JoystickButton_PressedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.JoystickButton_ReleasedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.JoystickElement) })]
            private static bool JoystickButton_ReleasedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.JoystickButton_HoldGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.JoystickElement) })]
            private static bool JoystickButton_HoldGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// Both joystick axis reads return 0f while blocked, the same current-and-previous
            /// pairing as the mouse axes.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.JoystickAxis_ValueGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.JoystickElement) })]
            private static bool JoystickAxis_ValueGet_Prefix(ref float __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = 0f; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.JoystickAxis_ValuePreviousGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.JoystickElement) })]
            private static bool JoystickAxis_ValuePreviousGet_Prefix(ref float __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = 0f; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// Action queries carry an InputAction and a bool, but the prefix does not read either
            /// argument, so every action is blocked alike.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.ActionButton_PressedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.InputAction), typeof(bool) })]
            private static bool ActionButton_PressedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.ActionButton_ReleasedGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.InputAction), typeof(bool) })]
            private static bool ActionButton_ReleasedGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.ActionButton_HoldGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.InputAction), typeof(bool) })]
            private static bool ActionButton_HoldGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// The previous-frame hold state is forced false together with the current one, so
            /// neither frame reads as held while the menu is open.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.ActionButton_HoldPreviousGet),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.InputAction), typeof(bool) })]
            private static bool ActionButton_HoldPreviousGet_Prefix(ref bool __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = false; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            /// <summary>
            /// Action axes return 0f, mirroring the mouse and joystick axis prefixes.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.ActionAxis_GetValue),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.InputAction), typeof(bool) })]
            private static bool ActionAxis_GetValue_Prefix(ref float __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = 0f; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(Panik.Controls.ActionAxis_GetValuePrevious),
                new Type[] { typeof(Panik.Controls.PlayerExt), typeof(Panik.Controls.InputAction), typeof(bool) })]
            private static bool ActionAxis_GetValuePrevious_Prefix(ref float __result)
            {
                try
                {
                    if (ShouldBlockAllGameInput()) { __result = 0f; return false; }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] {ex}"); }
                return true;
            }
        }

        /// <summary>
        /// Unlike the query prefixes, this one skips the whole ConsolePrompt.Update while the menu
        /// blocks input. All of its per-frame work pauses for those frames, not only its key reads.
        /// </summary>
        [HarmonyPatch(typeof(ConsolePrompt), "Update")]
        internal static class ConsolePromptInputBlockPatch
        {
            private static bool Prefix()
            {
                // The return value is the inverse of the block test: true runs Update and false
                // skips it. An exception is logged with a ConsolePrompt tag and lets Update run.
                try { return !ShouldBlockAllGameInput(); }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] ConsolePrompt: {ex}"); return true; }
            }
        }

        /// <summary>
        /// The same whole-method skip applies to SeedMenuScript.Update, gated on the menu-only
        /// test.
        /// </summary>
        [HarmonyPatch(typeof(SeedMenuScript), "Update")]
        internal static class SeedMenuInputBlockPatch
        {
            private static bool Prefix()
            {
                try { return !ShouldBlockAllGameInput(); }
                catch (Exception ex) { Plugin.Log?.LogError($"[InputBlock] SeedMenu: {ex}"); return true; }
            }
        }
    }
}
