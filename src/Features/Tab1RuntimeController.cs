/*
 * Runs a Unity component that each frame handles two hotkeys, automatic interest collection,
 * automatic spinning, the automatic charm pick and quick-bar hover tracking, then in OnGUI draws a
 * status panel, a button bar and a short notice banner. The notice text and expiry time are
 * static, so ShowToast can be called from hotkeys, buttons or other classes without an instance.
 * _lastQuickBarRect is written by DrawQuickBar during OnGUI and read by UpdateQuickBarHoverState
 * in the next Update, so the hover flag is always one frame behind the drawn bar. GUI styles are
 * built lazily inside OnGUI and rebuilt when the font size or language changes. The textures they
 * use are destroyed in OnDestroy.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using BepInEx.Configuration;
using CloverPitAllInOne.Config;
using CloverPitAllInOne.UI;
using UnityEngine;

namespace CloverPitAllInOne.Features
{
    /// <summary>
    /// Unity calls Update once per frame and OnGUI once per IMGUI event, which can be several times
    /// a frame, so drawing code must not change game state except in response to a button click.
    /// </summary>
    public class Tab1RuntimeController : MonoBehaviour
    {
        /// <summary>
        /// The message stays in place after it expires; OnGUI only shows it while Time.unscaledTime
        /// is before _toastExpireTime. The start value of -1 keeps the banner hidden until the
        /// first ShowToast.
        /// </summary>
        private static string _toastMessage = "";
        private static float _toastExpireTime = -1f;
        /// <summary>
        /// Seven pairs are drawn two per row, giving four rows: Lemon/Cherry, Clover/Bell,
        /// Diamond/Coins, then SevenLucky on its own.
        /// </summary>
        private static readonly (SymbolScript.Kind kind, string labelKey)[] DisplaySymbols = new[]
        {
            (SymbolScript.Kind.Lemon, "sym.lemon"),
            (SymbolScript.Kind.Cherry, "sym.cherry"),
            (SymbolScript.Kind.Clover, "sym.clover"),
            (SymbolScript.Kind.Bell, "sym.bell"),
            (SymbolScript.Kind.Diamond, "sym.diamond"),
            (SymbolScript.Kind.Coins, "sym.coins"),
            (SymbolScript.Kind.SevenLucky, "sym.seven"),
        };

        /// <summary>
        /// This is in scaled GUI coordinates, not screen pixels. A width of 1 or less, which
        /// Rect.zero has, means the bar was not drawn on the last OnGUI.
        /// </summary>
        private Rect _lastQuickBarRect;
        /// <summary>
        /// These count down in unscaled seconds, so pausing or slowing the game's timescale does
        /// not stall them. They only change while their feature is enabled and can go below zero
        /// between attempts.
        /// </summary>
        private float _autoInterestCooldown;
        private float _autoSpinCooldown;
        private Texture2D _hudBgTex;
        private Texture2D _hudSepTex;
        private Texture2D _qbBtnNormalTex;
        private Texture2D _qbBtnHoverTex;
        private Texture2D _qbBtnActiveTex;
        private GUIStyle _hudBoxStyle;
        private GUIStyle _hudTitleStyle;
        private GUIStyle _hudTextStyle;
        private GUIStyle _hudAccentStyle;
        private GUIStyle _hudGoodStyle;
        private GUIStyle _hudWarnStyle;
        private GUIStyle _hudDangerStyle;
        private GUIStyle _hudMutedStyle;
        private GUIStyle _toastStyle;
        private GUIStyle _qbButtonStyle;
        private GUIStyle _qbButtonActiveStyle;
        /// <summary>
        /// These are the cache keys for EnsureHudStyles. The start value of -1 never matches a real
        /// size, which forces the first build.
        /// </summary>
        private bool _hudStyledIsJapanese;
        private int _hudStyledFontSize = -1;

        /// <summary>
        /// The 1.01 margin lets a stored multiplier of 1.0 count as off despite float rounding.
        /// Ultra-fast mode counts as speed-up even when the multiplier itself is 1.
        /// </summary>
        public static bool IsSpeedUpActive
            => (ModConfig.SlotSpeedMultiplier != null && ModConfig.SlotSpeedMultiplier.Value > 1.01f)
               || (ModConfig.UltraFastSlotMode != null && ModConfig.UltraFastSlotMode.Value);

        public static bool IsMouseOverQuickBar { get; private set; } = false;

        /// <summary>
        /// A new message replaces any notice still showing and restarts its timer. An empty or null
        /// message is ignored, so the current notice keeps running.
        /// </summary>
        public static void ShowToast(string message, float durationSeconds = 2.6f)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            _toastMessage = message;
            _toastExpireTime = Time.unscaledTime + durationSeconds;
        }

        /// <summary>
        /// When the speed is on, the current multiplier is saved, clamped to 1.25–10, and the speed
        /// drops to 1. Otherwise the saved value comes back, clamped the same way. Example: 3.0
        /// becomes 1 with 3.0 saved, and the next press restores 3.0. A current 12 is saved as 10,
        /// and a saved 1.0 returns as 1.25. UltraFastSlotMode is not touched here, so
        /// IsSpeedUpActive can stay true after turning the speed off.
        /// </summary>
        public static void ToggleSpeedBoostByHotkey()
        {
            if (ModConfig.SlotSpeedMultiplier == null || ModConfig.SpeedToggleSavedMultiplier == null)
            {
                return;
            }

            float current = ModConfig.SlotSpeedMultiplier.Value;
            if (current > 1.01f)
            {
                ModConfig.SpeedToggleSavedMultiplier.Value = Mathf.Clamp(current, 1.25f, 10f);
                ModConfig.SlotSpeedMultiplier.Value = 1f;
                ShowToast(Localization.T("t1.slot.speed_off_toast"), 2.6f);
            }
            else
            {
                float restored = Mathf.Clamp(ModConfig.SpeedToggleSavedMultiplier.Value, 1.25f, 10f);
                ModConfig.SlotSpeedMultiplier.Value = restored;
                string sfxNote = ModConfig.ReduceSfxDuringSpeedUp.Value ? Localization.T("t1.slot.sfx_note") : "";
                ShowToast(Localization.F("t1.slot.speed_on_toast", restored.ToString("0.0", CultureInfo.InvariantCulture), sfxNote), 2.6f);
            }
        }

        /// <summary>
        /// UpdateQuickBarHoverState runs last and uses the rect from the previous OnGUI.
        /// </summary>
        private void Update()
        {
            HandleHotkeys();
            UpdateAutoCollectInterest();
            UpdateAutoSpin();
            AutoCharmPickerHelper.UpdateAutoPick();
            UpdateQuickBarHoverState();
        }

        /// <summary>
        /// The static hover flag is cleared so no other code reads a stale true once this component
        /// is gone. The textures use HideAndDontSave, so Unity does not unload them with a scene
        /// and they are destroyed here by hand.
        /// </summary>
        private void OnDestroy()
        {
            IsMouseOverQuickBar = false;
            if (_hudBgTex != null) Destroy(_hudBgTex);
            if (_hudSepTex != null) Destroy(_hudSepTex);
            if (_qbBtnNormalTex != null) Destroy(_qbBtnNormalTex);
            if (_qbBtnHoverTex != null) Destroy(_qbBtnHoverTex);
            if (_qbBtnActiveTex != null) Destroy(_qbBtnActiveTex);
        }

        /// <summary>
        /// Input.mousePosition has its origin at the bottom left in screen pixels, while GUI space
        /// has it at the top left. Flipping y and dividing by the same scale that OnGUI applies
        /// puts both in one space. Example: scale 1.25, screen height 1080 and mouse (500, 100)
        /// give (400, 784).
        /// </summary>
        private void UpdateQuickBarHoverState()
        {
            if (!Cursor.visible || Cursor.lockState == CursorLockMode.Locked ||
                ModConfig.ShowQuickBar == null || !ModConfig.ShowQuickBar.Value ||
                _lastQuickBarRect.width <= 1f)
            {
                IsMouseOverQuickBar = false;
                return;
            }

            float scale = GetUiScale();
            Vector2 mousePos = new Vector2(
                Input.mousePosition.x / scale,
                (Screen.height - Input.mousePosition.y) / scale);

            IsMouseOverQuickBar = _lastQuickBarRect.Contains(mousePos);
        }

        /// <summary>
        /// Both shortcuts are ignored while the mod menu is open or a key is being rebound, so
        /// pressing a key to bind it does not also fire its action. A MainKey of None means the
        /// shortcut is unbound.
        /// </summary>
        private void HandleHotkeys()
        {
            if (ModMenuUI.IsRebindingAnyKey || ModMenuUI.IsOpen)
                return;

            if (ModConfig.SpeedToggleKey != null)
            {
                if (ModConfig.SpeedToggleKey.Value.MainKey != KeyCode.None)
                {
                    if (ModConfig.SpeedToggleKey.Value.IsDown())
                    {
                        ToggleSpeedBoostByHotkey();
                    }
                }
            }

            if (ModConfig.DebtBulkRepayKey != null)
            {
                if (ModConfig.DebtBulkRepayKey.Value.MainKey != KeyCode.None)
                {
                    if (ModConfig.DebtBulkRepayKey.Value.IsDown())
                    {
                        // The repay helper returns the text to show. An empty result shows nothing
                        // because ShowToast ignores it.
                        ShowToast(DebtBulkRepayHelper.ExecuteBulkRepay(), 2.6f);
                    }
                }
            }
        }

        /// <summary>
        /// The cooldown is decremented before any game-state check, so after an attempt the next
        /// one waits 0.4 seconds whatever happens in between. While there is no interest to
        /// collect, the cooldown stays at or below zero and the checks run every frame.
        /// </summary>
        private void UpdateAutoCollectInterest()
        {
            if (ModConfig.AutoCollectInterest == null || !ModConfig.AutoCollectInterest.Value)
            {
                return;
            }

            _autoInterestCooldown -= Time.unscaledDeltaTime;
            if (_autoInterestCooldown > 0f)
            {
                return;
            }

            if (!Panik.Tick.IsGameRunning || GameplayMaster.instance == null || GameplayData.Instance == null)
            {
                return;
            }

            if (GameplayMaster.GetGamePhase() != GameplayMaster.GamePhase.Playing)
            {
                return;
            }

            if (ATMScript.DebtClearCutsceneIsPlaying() || DialogueScript.IsEnabled() || MainMenuScript.IsEnabled())
            {
                return;
            }

            // A collection is only attempted when the earned interest is positive. If interest is
            // still positive afterwards, it retries every 0.4 seconds.
            if (GameplayData.InterestEarnedGet() > 0L)
            {
                GameplayMaster.instance.FCall_InterestsGetTry();
                _autoInterestCooldown = 0.4f;
            }
        }

        /// <summary>
        /// This only switches the game's own auto-spin on, never off; the quick-bar button turns it
        /// off. The cooldown is decremented after the running, dialogue and menu checks, so time
        /// spent in a dialogue or the main menu does not count toward it.
        /// </summary>
        private void UpdateAutoSpin()
        {
            if (ModConfig.AutoSpinEnabled == null || !ModConfig.AutoSpinEnabled.Value)
            {
                return;
            }

            if (!Panik.Tick.IsGameRunning || SlotMachineScript.instance == null || GameplayData.Instance == null)
            {
                return;
            }

            if (DialogueScript.IsEnabled() || MainMenuScript.IsEnabled())
            {
                return;
            }

            _autoSpinCooldown -= Time.unscaledDeltaTime;
            if (_autoSpinCooldown > 0f)
            {
                return;
            }

            var state = SlotMachineScript.StateGet();
            // Auto-spin is started only in the two shop payment states, only when it is not
            // already running and only when at least one spin is left. The 0.35 second cooldown
            // keeps the toggle from firing again before IsAutoSpinning reports the new state.
            if (state == SlotMachineScript.State.ShopPayment || state == SlotMachineScript.State.ShopPayment2)
            {
                if (!SlotMachineScript.instance.IsAutoSpinning() && GameplayData.SpinsLeftGet() > 0)
                {
                    SlotMachineScript.instance.AutoSpinToggle();
                    _autoSpinCooldown = 0.35f;
                }
            }
        }

        /// <summary>
        /// When nothing is visible, the bar rect is cleared so the hover flag drops to false on the
        /// next Update.
        /// </summary>
        private void OnGUI()
        {
            bool showHud = ModConfig.ShowMiniHud != null && ModConfig.ShowMiniHud.Value && GameplayData.Instance != null;
            bool showQuickBar = ModConfig.ShowQuickBar != null && ModConfig.ShowQuickBar.Value;
            
            bool showToast = !string.IsNullOrEmpty(_toastMessage) && Time.unscaledTime < _toastExpireTime;

            if (!showHud && !showQuickBar && !showToast)
            {
                _lastQuickBarRect = Rect.zero;
                return;
            }

            EnsureHudStyles();

            // Lower GUI.depth values draw on top of scripts with higher values, so -900 puts the
            // overlay above most other IMGUI. Depth, font and matrix are all saved and restored,
            // so other OnGUI code is not affected.
            int prevDepth = GUI.depth;
            GUI.depth = -900;

            float scale = GetUiScale();
            Matrix4x4 prevMatrix = GUI.matrix;
            // This matrix scales every GUI coordinate, so layout works in a space of the screen
            // size divided by scale. Example: 1920x1080 at scale 1.5 gives 1280x720.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

            var prevSkinFont = GUI.skin.font;
            if (Localization.IsJapanese && JapaneseFontHelper.LoadedFont != null)
            {
                GUI.skin.font = JapaneseFontHelper.LoadedFont;
            }

            float scaledW = Screen.width / scale;
            float scaledH = Screen.height / scale;

            if (showHud)
                DrawMiniHud(scaledW, scaledH);

            if (showQuickBar)
                DrawQuickBar(scaledW, scaledH);
            else
                _lastQuickBarRect = Rect.zero;

            if (showToast)
                DrawToastBanner(scaledW);

            GUI.depth = prevDepth;
            GUI.skin.font = prevSkinFont;
            GUI.matrix = prevMatrix;
        }

        /// <summary>
        /// Height is the sum of the enabled sections: 34 for the base, 46 for stats, 106 for
        /// symbols, 30 plus 21 per red charm (at least one row, for the "none" line) for charges,
        /// and 16 for the speed label. Example: everything on, two charms and speed 2.0 give
        /// 34+46+106+30+42+16 = 274, which is then clamped to 64 through screen height minus 24.
        /// </summary>
        private void DrawMiniHud(float scaledW, float scaledH)
        {
            const float width = 296f;
            float height = 34f;
            bool showStats = ModConfig.MiniHudShow666AndSpins.Value;
            bool showSymbolRates = ModConfig.MiniHudShowSymbolRates.Value;
            bool showBattery = ModConfig.MiniHudShowBattery.Value;
            List<PowerupScript> redCharms = showBattery ? GetEquippedRedButtonCharms() : null;

            if (showStats) height += 46f;
            if (showSymbolRates) height += 106f;
            if (showBattery) height += 30f + Mathf.Max(1, redCharms?.Count ?? 0) * 21f;
            float speed = ModConfig.SlotSpeedMultiplier != null ? ModConfig.SlotSpeedMultiplier.Value : 1f;
            if (speed > 1.01f) height += 16f;

            height = Mathf.Clamp(height, 64f, scaledH - 24f);
            float margin = 12f;
            // Corner 0 is top left, 1 is top right, 2 is bottom left and 3 is bottom right; any
            // other value falls to top left. The panel defaults to top right when the config entry
            // is null.
            int corner = ModConfig.MiniHudCorner != null ? ModConfig.MiniHudCorner.Value : 1;
            float x = (corner == 1 || corner == 3) ? scaledW - width - margin : margin;
            float y = (corner == 2 || corner == 3) ? scaledH - height - margin : margin;

            GUILayout.BeginArea(new Rect(x, y, width, height), _hudBoxStyle);
            GUILayout.BeginHorizontal();
            GUILayout.Label("CloverPit HUD", _hudTitleStyle);
            GUILayout.FlexibleSpace();
            if (speed > 1.01f)
            {
                GUILayout.Label(Localization.F("hud.speed", speed.ToString("0.0", CultureInfo.InvariantCulture)), _hudAccentStyle);
            }
            GUILayout.EndHorizontal();

            if (showStats)
            {
                DrawHudSeparator();
                // When NineNineNine_IsTime is true, the chance999 label is shown in the good
                // style. Otherwise the 666 label turns to the warn style at 5% or more.
                float pct = GameplayData.SixSixSix_ChanceGet_AsPercentage(true);
                bool has999 = GameplayData.NineNineNine_IsTime();
                string pctStr = pct.ToString("0.00", CultureInfo.InvariantCulture);
                string label666 = has999 ? Localization.F("hud.chance999", pctStr) : Localization.F("hud.chance666", pctStr);
                GUILayout.Label(label666, has999 ? _hudGoodStyle : (pct >= 5f ? _hudWarnStyle : _hudTextStyle));
                
                int runSpins = GameplayData.SpinsDoneInARun_Get();
                int roundSpins = GameplayData.SpinsDoneInRound;
                int spinsLeft = GameplayData.SpinsLeftGet();
                GUILayout.Label(Localization.F("hud.spins", runSpins, roundSpins, spinsLeft), _hudTextStyle);
            }

            if (showSymbolRates)
            {
                DrawHudSeparator();
                GUILayout.Label(Localization.T("hud.symbols"), _hudMutedStyle);
                // Stepping by two fills rows of two 134-wide columns. The i + 1 guard leaves the
                // last row with one entry because the table has an odd count.
                for (int i = 0; i < DisplaySymbols.Length; i += 2)
                {
                    GUILayout.BeginHorizontal();
                    var first = DisplaySymbols[i];
                    float firstRate = RunStateExporter.SafeGetSymbolPercentage(first.kind);
                    GUILayout.Label(Localization.T(first.labelKey) + ": " + firstRate.ToString("0.0", CultureInfo.InvariantCulture) + "%",
                        _hudTextStyle, GUILayout.Width(134f));

                    if (i + 1 < DisplaySymbols.Length)
                    {
                        var second = DisplaySymbols[i + 1];
                        float secondRate = RunStateExporter.SafeGetSymbolPercentage(second.kind);
                        GUILayout.Label(Localization.T(second.labelKey) + ": " + secondRate.ToString("0.0", CultureInfo.InvariantCulture) + "%",
                            _hudTextStyle, GUILayout.Width(134f));
                    }
                    GUILayout.EndHorizontal();
                }
            }

            if (showBattery)
            {
                DrawHudSeparator();
                // The warning counts every red charm with at least one charge used, not only empty
                // ones.
                int lowBatteryCount = CountLowBatteryCharms(redCharms);
                GUILayout.Label(lowBatteryCount > 0 ? Localization.F("hud.bat_warn", lowBatteryCount) : Localization.T("hud.bat_ok"),
                    lowBatteryCount > 0 ? _hudDangerStyle : _hudMutedStyle);

                if (redCharms == null || redCharms.Count == 0)
                {
                    GUILayout.Label(Localization.T("hud.none"), _hudMutedStyle);
                }
                else
                {
                    foreach (PowerupScript charm in redCharms)
                    {
                        // left is floored at 0. ready means nothing is used, and empty means no
                        // charge is left. Example: max 3 and used 1 give left 2, not ready and not
                        // empty, so the warn style, gauge ■■□ and "2/3" with the charging text.
                        // With max 0 and used 0, both ready and empty hold: the state text says
                        // empty but the style is good, because ready is checked first for the
                        // style.
                        int max = GameplayData.Powerup_ButtonChargesMax_Get(charm.identifier);
                        int used = GameplayData.Powerup_ButtonChargesUsed_Get(charm.identifier);
                        int left = Mathf.Max(0, max - used);
                        bool ready = used <= 0;
                        bool empty = left <= 0;
                        string name = RunStateExporter.SafeGetPowerupName(charm);
                        // Names longer than 11 characters are cut to 10 plus "...", 13 characters
                        // in all.
                        if (name.Length > 11) name = name.Substring(0, 10) + "...";
                        string gauge = BuildBatteryGauge(left, max);
                        string state = empty ? Localization.T("hud.empty") : (!ready ? Localization.T("hud.charging") : "");
                        GUIStyle style = ready ? _hudGoodStyle : (empty ? _hudDangerStyle : _hudWarnStyle);
                        GUILayout.BeginHorizontal();
                        GUILayout.Label(name, _hudTextStyle, GUILayout.ExpandWidth(true));
                        GUILayout.Label($"{gauge} {left}/{max}{state}", style);
                        GUILayout.EndHorizontal();
                    }
                }
            }
            GUILayout.EndArea();
        }

        /// <summary>
        /// The bar is a fixed 420x38 and defaults to bottom left. Five buttons of 94+82+82+72+52 =
        /// 382 plus four 4-wide gaps come to 398, which fits inside the box padding of 8 on each
        /// side.
        /// </summary>
        private void DrawQuickBar(float scaledW, float scaledH)
        {
            float barWidth = 420f;
            float barHeight = 38f;
            float margin = 12f;
            int corner = ModConfig.QuickBarCorner != null ? ModConfig.QuickBarCorner.Value : 2;
            float x = (corner == 1 || corner == 3) ? scaledW - barWidth - margin : margin;
            float y = (corner == 2 || corner == 3) ? scaledH - barHeight - margin : margin;
            // The rect is stored before drawing so the next Update can test the pointer against
            // it.
            _lastQuickBarRect = new Rect(x, y, barWidth, barHeight);

            GUILayout.BeginArea(_lastQuickBarRect, _hudBoxStyle);
            GUILayout.BeginHorizontal();

            bool menuOpen = ModMenuUI.IsOpen;
            if (GUILayout.Button(menuOpen ? Localization.T("qb.menu_open") : Localization.F("qb.menu_closed", ModConfig.MenuToggleKey.Value), menuOpen ? _qbButtonActiveStyle : _qbButtonStyle, GUILayout.Height(24f), GUILayout.Width(94f)))
            {
                ModMenuUI.ToggleFromExternal();
            }

            GUILayout.Space(4f);

            bool speedUp = IsSpeedUpActive;
            // With only ultra-fast mode on, the button still shows as active and displays the
            // multiplier, possibly 1.0.
            if (GUILayout.Button(speedUp ? Localization.F("qb.speed_on", ModConfig.SlotSpeedMultiplier.Value.ToString("0.0", CultureInfo.InvariantCulture)) : Localization.T("qb.speed_off"), speedUp ? _qbButtonActiveStyle : _qbButtonStyle, GUILayout.Height(24f), GUILayout.Width(82f)))
            {
                ToggleSpeedBoostByHotkey();
            }
            GUILayout.Space(4f);

            DebtBulkRepayHelper.RepayPreview preview = DebtBulkRepayHelper.GetPreview();
            string repayLabel = preview.IsStage2 ? Localization.T("qb.repay_2") : Localization.T("qb.repay_1");
            // A disabled button ignores clicks. GUI.enabled is reset right after so the later
            // buttons stay clickable.
            GUI.enabled = preview.CanExecute;
            if (GUILayout.Button(repayLabel, _qbButtonStyle, GUILayout.Height(24f), GUILayout.Width(82f)))
            {
                ShowToast(DebtBulkRepayHelper.ExecuteBulkRepay(), 2.6f);
            }
            GUI.enabled = true;
            GUILayout.Space(4f);

            // Turning the option off also stops the game's auto-spin if it is running. Turning it
            // on only sets the option, and UpdateAutoSpin later starts spinning in a shop payment
            // state.
            bool autoSpin = ModConfig.AutoSpinEnabled.Value;
            if (GUILayout.Button(autoSpin ? Localization.T("qb.auto_on") : Localization.T("qb.auto_off"), autoSpin ? _qbButtonActiveStyle : _qbButtonStyle, GUILayout.Height(24f), GUILayout.Width(72f)))
            {
                ModConfig.AutoSpinEnabled.Value = !autoSpin;
                if (!ModConfig.AutoSpinEnabled.Value && SlotMachineScript.instance != null && SlotMachineScript.instance.IsAutoSpinning())
                {
                    SlotMachineScript.instance.AutoSpinToggle();
                }
                ShowToast(ModConfig.AutoSpinEnabled.Value ? "Auto-Spin: ON" : "Auto-Spin: OFF", 1.8f);
            }
            GUILayout.Space(4f);

            if (GUILayout.Button("JSON", _qbButtonStyle, GUILayout.Height(24f), GUILayout.Width(52f)))
            {
                // The export reports the character and line counts it copied, and the notice shows
                // them.
                RunStateExporter.ExportCurrentStateToClipboard(out int chars, out int lines);
                ShowToast($"JSON copied ({chars}/{lines})", 2.2f);
            }

            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>
        /// This reserves a full-width, 1-pixel-high row with 2 pixels above and below. The row is
        /// kept even when the texture is missing, so the fixed section heights in DrawMiniHud still
        /// match.
        /// </summary>
        private void DrawHudSeparator()
        {
            GUILayout.Space(2f);
            Rect sep = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
            if (_hudSepTex != null) GUI.DrawTexture(sep, _hudSepTex);
            GUILayout.Space(2f);
        }

        /// <summary>
        /// The list it returns is never null, only empty, so callers can read Count directly.
        /// </summary>
        private static List<PowerupScript> GetEquippedRedButtonCharms()
        {
            var result = new List<PowerupScript>();
            if (PowerupScript.list_EquippedNormal == null) return result;
            foreach (PowerupScript charm in PowerupScript.list_EquippedNormal)
            {
                if (charm != null && charm.IsRedButtonCharm()) result.Add(charm);
            }
            return result;
        }

        /// <summary>
        /// A charm counts as low as soon as any charge is used, even if charges remain.
        /// </summary>
        private static int CountLowBatteryCharms(List<PowerupScript> redCharms)
        {
            if (redCharms == null) return 0;
            int low = 0;
            foreach (PowerupScript charm in redCharms)
            {
                if (GameplayData.Powerup_ButtonChargesUsed_Get(charm.identifier) > 0) low++;
            }
            return low;
        }

        /// <summary>
        /// The gauge has at most six cells. Up to six charges, each cell is one charge; above that,
        /// the fill is scaled and rounded. Example: max 10 and left 7 give round(0.7 × 6) = 4, so
        /// ■■■■□□. Max 4 and left 1 give ■□□□. A max of 0 or less gives an empty string.
        /// </summary>
        private static string BuildBatteryGauge(int left, int max)
        {
            if (max <= 0) return "";
            int size = Mathf.Min(max, 6);
            int filled = max <= 6 ? Mathf.Clamp(left, 0, max) : Mathf.RoundToInt(left / (float)max * size);
            return new string('■', filled) + new string('□', size - filled);
        }

        private void DrawToastBanner(float scaledW)
        {
            // The banner is centred, up to 560 wide but always 40 narrower than the layout width,
            // and placed 16 from the top. It is drawn with GUI.Box outside any layout area, so it
            // does not depend on where the panel or bar sit.
            float width = Mathf.Min(560f, scaledW - 40f);
            float height = 34f;
            float x = (scaledW - width) * 0.5f;
            float y = 16f;
            GUI.Box(new Rect(x, y, width, height), _toastMessage, _toastStyle);
        }

        /// <summary>
        /// OnGUI and the hover mapping both use this value, so the drawn bar and the hit test stay
        /// aligned. A null config entry means no scaling.
        /// </summary>
        private static float GetUiScale()
        {
            if (ModConfig.UiScale == null)
            {
                return 1f;
            }

            return Mathf.Clamp(ModConfig.UiScale.Value, 0.8f, 1.5f);
        }

        /// <summary>
        /// The panel font is two below the configured size with a floor of 11, so the default 14
        /// gives 12. Styles are rebuilt when that size or the language changes. The textures are
        /// created only once, guarded by _hudBgTex. This reads GUI.skin, so it runs inside OnGUI.
        /// </summary>
        private void EnsureHudStyles()
        {
            int hudFontSize = Mathf.Max(11, (ModConfig.FontSize != null ? ModConfig.FontSize.Value : 14) - 2);
            bool isJp = Localization.IsJapanese;
            
            if (_hudBoxStyle != null && _hudStyledFontSize == hudFontSize && _hudStyledIsJapanese == isJp && _hudBgTex != null)
            {
                return;
            }

            var font = JapaneseFontHelper.EnsureFont(ModConfig.FontSize != null ? ModConfig.FontSize.Value : 14, isJp, Plugin.Log);
            _hudStyledIsJapanese = isJp;

            if (_hudBgTex == null)
            {
                _hudBgTex = CreateTex(new Color(0.06f, 0.08f, 0.12f, 0.82f));
                _hudSepTex = CreateTex(new Color(0.38f, 0.45f, 0.58f, 0.55f));
                _qbBtnNormalTex = CreateTex(new Color(0.18f, 0.22f, 0.30f, 0.92f));
                _qbBtnHoverTex = CreateTex(new Color(0.26f, 0.33f, 0.46f, 0.96f));
                _qbBtnActiveTex = CreateTex(new Color(0.16f, 0.46f, 0.84f, 0.96f));
            }

            _hudBoxStyle = new GUIStyle(GUI.skin.box)
            {
                font = font,
                fontSize = hudFontSize,
                padding = new RectOffset(8, 8, 6, 6)
            };
            _hudBoxStyle.normal.background = _hudBgTex;

            _hudTitleStyle = new GUIStyle(GUI.skin.label)
            {
                font = font,
                fontSize = hudFontSize + 1,
                fontStyle = FontStyle.Bold,
                margin = new RectOffset(0, 0, 0, 0),
                padding = new RectOffset(0, 0, 0, 0)
            };
            _hudTitleStyle.normal.textColor = new Color(0.58f, 0.82f, 1f);

            _hudTextStyle = new GUIStyle(GUI.skin.label)
            {
                font = font,
                fontSize = hudFontSize,
                margin = new RectOffset(0, 0, 1, 1),
                padding = new RectOffset(0, 0, 0, 0)
            };
            _hudTextStyle.normal.textColor = new Color(0.93f, 0.95f, 0.98f);

            // The accent, good, warn, danger and muted styles copy _hudTextStyle, so that style
            // must be built before them.
            _hudAccentStyle = new GUIStyle(_hudTextStyle)
            {
                fontStyle = FontStyle.Bold
            };
            _hudAccentStyle.normal.textColor = new Color(0.45f, 0.85f, 1f);

            _hudGoodStyle = new GUIStyle(_hudTextStyle)
            {
                fontStyle = FontStyle.Bold
            };
            _hudGoodStyle.normal.textColor = new Color(0.45f, 0.94f, 0.58f);

            _hudWarnStyle = new GUIStyle(_hudTextStyle)
            {
                fontStyle = FontStyle.Bold
            };
            _hudWarnStyle.normal.textColor = new Color(1f, 0.74f, 0.32f);

            _hudDangerStyle = new GUIStyle(_hudTextStyle)
            {
                fontStyle = FontStyle.Bold
            };
            _hudDangerStyle.normal.textColor = new Color(1f, 0.38f, 0.40f);

            _hudMutedStyle = new GUIStyle(_hudTextStyle)
            {
                fontSize = Mathf.Max(10, hudFontSize - 1)
            };
            _hudMutedStyle.normal.textColor = new Color(0.68f, 0.74f, 0.84f);

            _toastStyle = new GUIStyle(GUI.skin.box)
            {
                font = font,
                fontSize = hudFontSize + 1,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter
            };
            _toastStyle.normal.background = _hudBgTex;
            _toastStyle.normal.textColor = new Color(0.95f, 0.98f, 1f);

            _qbButtonStyle = new GUIStyle(GUI.skin.button)
            {
                font = font,
                fontSize = Mathf.Max(10, hudFontSize - 1),
                alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(4, 4, 2, 2),
                margin = new RectOffset(0, 0, 0, 0)
            };
            _qbButtonStyle.normal.background = _qbBtnNormalTex;
            _qbButtonStyle.normal.textColor = new Color(0.92f, 0.95f, 0.99f);
            _qbButtonStyle.hover.background = _qbBtnHoverTex;
            _qbButtonStyle.hover.textColor = Color.white;
            _qbButtonStyle.active.background = _qbBtnActiveTex;
            _qbButtonStyle.active.textColor = Color.white;

            // This copies the normal button style, then uses the active texture for the normal and
            // hover states so toggled buttons look pressed.
            _qbButtonActiveStyle = new GUIStyle(_qbButtonStyle)
            {
                fontStyle = FontStyle.Bold
            };
            _qbButtonActiveStyle.normal.background = _qbBtnActiveTex;
            _qbButtonActiveStyle.normal.textColor = Color.white;
            _qbButtonActiveStyle.hover.background = _qbBtnActiveTex;
            _qbButtonActiveStyle.hover.textColor = Color.white;

            // The size key is written last, after every style exists.
            _hudStyledFontSize = hudFontSize;
        }

        /// <summary>
        /// A 1x1 texture stretches to any rect as a flat colour. Apply uploads the pixel to the
        /// GPU. HideAndDontSave keeps it out of the hierarchy and scene unloads, which is why
        /// OnDestroy frees it.
        /// </summary>
        private static Texture2D CreateTex(Color color)
        {
            var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            tex.hideFlags = HideFlags.HideAndDontSave;
            tex.SetPixel(0, 0, color);
            tex.Apply();
            return tex;
        }
    }
}
