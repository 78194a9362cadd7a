/*
 * Draws and runs a resizable, scalable IMGUI settings window for the mod, and writes setting
 * changes into ModConfig entries or hands them to feature helpers. Unity's Update and LateUpdate
 * open and close the window with the menu key and keep the cursor free while it is open. OnGUI
 * sets a scaling matrix, then handles key capture and resize drags before drawing the window, and
 * consumes input afterwards when blocking. DrawWindowContents lays out the header, the language
 * bar, the sidebar, the banner, the sub-tabs, the scrolled tab body, the tooltip bar and the
 * footer, and each card goes through DrawCategoryCard. Styles and 1x1 textures are built lazily by
 * EnsureStyles, rebuilt when the font size or language changes, and released in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using CloverPitAllInOne.Config;
using CloverPitAllInOne.Features;
using CloverPitAllInOne.Patches;
using UnityEngine;
using UnityEngine.EventSystems;
using BigInteger = System.Numerics.BigInteger;

namespace CloverPitAllInOne.UI
{
    /// <summary>
    /// CloverPit ゲーム内UI (v2.0.0 QoLオールインワン) - 自動日本語対応＆リサイズ対応。
    /// 設定したメニューキーで開閉する。
    /// </summary>
    public class ModMenuUI : MonoBehaviour
    {
        /// <summary>
        /// Sidebar entries in display order. The first entry is also the fallback that
        /// GetActiveSidebarTab returns and writes back when the stored tab id matches none of them.
        /// Ids are compared ordinally, so the stored config text must match exactly, including
        /// case.
        /// </summary>
        private static readonly SidebarTabDef[] AvailableTabs = new SidebarTabDef[]
        {
            new SidebarTabDef("Home",        "nav.home",        "nav.home_desc",        0),
            new SidebarTabDef("QoL",         "nav.qol",         "nav.qol_desc",         1),
            new SidebarTabDef("PhoneCharm",  "nav.phone_charm", "nav.phone_charm_desc", 1),
        };

        /// <summary>
        /// Four sub-tab label keys. Their indexes 0 to 3 are what DrawSubTabRow stores in
        /// SelectedSubTabQoL and what DrawQoLTab switches on, so adding or reordering keys changes
        /// which page each button opens.
        /// </summary>
        private static readonly string[] SubTabKeysQoL = {
            "sub.qol.0", "sub.qol.1", "sub.qol.2", "sub.qol.3"
        };

        /// <summary>
        /// Option labels whose array index is stored directly as the config value. These are the
        /// corner index for MiniHudCorner and QuickBarCorner, the style index for
        /// LargeNumberUnitStyle and the threshold index for LargeNumberThresholdMode.
        /// </summary>
        private static readonly string[] CornerKeys = { "corner.0", "corner.1", "corner.2", "corner.3" };
        private static readonly string[] UnitStyleKeys = { "t1.num.style_0", "t1.num.style_1" };
        private static readonly string[] ThresholdKeys = { "t1.num.th_0", "t1.num.th_1", "t1.num.th_2" };

        /// <summary>
        /// Immutable description of one sidebar entry. It holds a config id, localization keys for
        /// the button label and for its tooltip and banner text, and a banner kind that
        /// DrawSidebarCategoryBanner maps to one of three banner styles.
        /// </summary>
        private readonly struct SidebarTabDef
        {
            public readonly string Id;
            public readonly string LabelKey;
            public readonly string DescKey;
            public readonly int BannerKind; // 0,1=QoLバナー, 2=軽めバナー, それ以外=重めバナー

            public SidebarTabDef(string id, string labelKey, string descKey, int bannerKind)
            {
                Id = id;
                LabelKey = labelKey;
                DescKey = descKey;
                BannerKind = bannerKind;
            }
        }
        /// <summary>
        /// Set in Awake so the static ToggleFromExternal can reach the live component. OnDestroy
        /// clears it only if it still points at this object.
        /// </summary>
        private static ModMenuUI _instance;

        /// <summary>
        /// Static so other code can ask about the menu without a reference. It is changed only
        /// through SetMenuOpen.
        /// </summary>
        public static bool IsOpen { get; private set; }
        /// <summary>
        /// A missing BlockGameInputWhenOpen entry counts as blocking, so an open menu blocks input
        /// unless the option exists and is off.
        /// </summary>
        public static bool IsBlockingGameInput => IsOpen && (ModConfig.BlockGameInputWhenOpen == null || ModConfig.BlockGameInputWhenOpen.Value);
        /// <summary>
        /// True from the moment a change-key button is pressed until HandleHotkeyRebindEvent takes
        /// a key or Escape, or until SetMenuOpen resets it.
        /// </summary>
        public static bool IsRebindingAnyKey => _rebindTarget != RebindTarget.None;

        /// <summary>
        /// The last rect values written to config or loaded from it, with -1 before initialization.
        /// SaveWindowRectIfChanged compares the live rect against these to skip writes for moves
        /// under one unit. They keep unrounded values while config gets rounded ones.
        /// </summary>
        private float _lastSavedWindowX = -1f;
        private float _lastSavedWindowY = -1f;
        private float _lastSavedWindowW = -1f;
        private float _lastSavedWindowH = -1f;

        /// <summary>
        /// Window position and size in logical units, which are screen pixels divided by the UI
        /// scale, because OnGUI draws under a scaling matrix. It is not used for drawing while
        /// full-screen mode is on.
        /// </summary>
        private Rect _windowRect;
        private bool _windowInitialized;
        private Vector2 _scrollPosition;

        /// <summary>
        /// Resize drag state. The mouse position and window size are captured at mouse-down, so
        /// each drag event sets the size from the total offset instead of adding small per-event
        /// deltas.
        /// </summary>
        private bool _isResizing;
        private Vector2 _resizeStartMouse;
        private Vector2 _resizeStartSize;

        /// <summary>
        /// Which setting the next key press will be bound to; None means no capture is in progress.
        /// The field is static so IsRebindingAnyKey can read it without an instance.
        /// </summary>
        private enum RebindTarget { None, MenuToggle, SpeedToggle, DebtBulkRepay, GlobalSpeed }
        private static RebindTarget _rebindTarget = RebindTarget.None;

        /// <summary>
        /// Status text shown above the tab body until Time.unscaledTime passes _statusExpireTime.
        /// Unscaled time keeps the countdown running when the game's time scale changes.
        /// </summary>
        private string _statusMessage = "";
        private float _statusExpireTime = -1f;
        /// <summary>
        /// Tooltip captured during the Repaint pass and drawn by DrawTooltipDetailBar in every
        /// pass, so the Layout and Repaint passes lay out the same text.
        /// </summary>
        private string _hoverTooltip = "";

        /// <summary>
        /// Phone picker state: the selected slot 0 to 3, the category filter 0 to 3 and the effect
        /// filter 0 to 4, as set by the option buttons in DrawPhonePickerCard.
        /// </summary>
        private int _selectedPhoneSlot;
        private int _phoneCategoryFilter;
        private int _phoneEffectFilter;
        private string _phoneSearchQuery = "";
        private Vector2 _phoneListScroll;
        private bool _showPhonePicker = true;
        private Vector2 _autoPickWhitelistScroll;
        private Vector2 _autoPickCatalogScroll;
        private string _autoPickSearchQuery = "";
        /// <summary>
        /// The value -1 cast to the enum stands for no ability. The hovered ability is reset at the
        /// start of each Repaint and set again only if the mouse is over a row. The preview ability
        /// is set by clicking a row.
        /// </summary>
        private AbilityScript.Identifier _hoveredPhoneAbility = (AbilityScript.Identifier)(-1);
        private AbilityScript.Identifier _previewPhoneAbility = (AbilityScript.Identifier)(-1);

        /// <summary>
        /// Cursor lock mode and visibility saved when the menu opens and put back when it closes.
        /// </summary>
        private CursorLockMode _savedCursorLockMode = CursorLockMode.Locked;
        private bool _savedCursorVisible;
        /// <summary>
        /// The EventSystem this menu turned off, kept so that exactly that one is turned back on by
        /// RestoreEventSystem. It is null when none was disabled.
        /// </summary>
        private EventSystem _disabledEventSystem;

        /// <summary>
        /// Cache keys for EnsureStyles. Styles are rebuilt when the flag is cleared, or when the
        /// font size or the Japanese-language flag differs from the values used last time.
        /// </summary>
        private bool _stylesInitialized;
        private int _styledFontSize = -1;
        private bool _styledIsJapanese;
        /// <summary>
        /// Solid 1x1 textures created once by EnsureTextures and stretched as backgrounds.
        /// DisposeTextures destroys them.
        /// </summary>
        private Texture2D _texWindowBg;
        private Texture2D _texBackdrop;
        private Texture2D _texSidebarBg;
        private Texture2D _texWhite;
        private Texture2D _texCardBg;
        private Texture2D _texHeaderBg;
        private Texture2D _texSafeBarBg;
        private Texture2D _texQolBannerBg;
        private Texture2D _texMildBannerBg;
        private Texture2D _texHeavyBannerBg;
        private Texture2D _texTooltipBg;
        private Texture2D _texTabNormal;
        private Texture2D _texTabHover;
        private Texture2D _texTabActive;
        private Texture2D _texTabAccentBar;
        private Texture2D _texSubTabBarBg;
        private Texture2D _texSubTabNormal;
        private Texture2D _texSubTabActive;
        private Texture2D _texButtonNormal;
        private Texture2D _texButtonHover;
        private Texture2D _texButtonActive;
        private Texture2D _texPrimaryBtnNormal;
        private Texture2D _texPrimaryBtnHover;
        private Texture2D _texPresetTestNormal;
        private Texture2D _texPresetTestHover;
        private Texture2D _texDangerNormal;
        private Texture2D _texDangerHover;
        private Texture2D _texCloseNormal;
        private Texture2D _texCloseHover;
        private Texture2D _texSeparator;
        private Texture2D _texSubSeparator;
        private Texture2D _texStatusBg;
        private Texture2D _texInputBg;

        /// <summary>
        /// Styles rebuilt together by EnsureStyles. Several are copies of others, so they depend on
        /// the order in which they are built there.
        /// </summary>
        private GUIStyle _windowStyle;
        private GUIStyle _titleStyle;
        private GUIStyle _subtitleStyle;
        private GUIStyle _safeBarStyle;
        private GUIStyle _qolBannerStyle;
        private GUIStyle _mildBannerStyle;
        private GUIStyle _heavyBannerStyle;
        private GUIStyle _tooltipBoxStyle;
        private GUIStyle _categoryHeaderStyle;
        private GUIStyle _cardStyle;
        private GUIStyle _subTabBarStyle;
        private GUIStyle _subTabNormalStyle;
        private GUIStyle _subTabActiveStyle;
        private GUIStyle _labelStyle;
        private GUIStyle _valueLabelStyle;
        private GUIStyle _mutedLabelStyle;
        private GUIStyle _badgeStyle;
        private GUIStyle _tabNormalStyle;
        private GUIStyle _tabActiveStyle;
        private GUIStyle _sidebarStyle;
        private GUIStyle _sidebarTitleStyle;
        private GUIStyle _sidebarBtnNormalStyle;
        private GUIStyle _sidebarBtnActiveStyle;
        private GUIStyle _buttonStyle;
        private GUIStyle _primaryButtonStyle;
        private GUIStyle _presetTestButtonStyle;
        private GUIStyle _dangerButtonStyle;
        private GUIStyle _selectedOptionStyle;
        private GUIStyle _closeButtonStyle;
        private GUIStyle _toggleStyle;
        private GUIStyle _statusBoxStyle;
        private GUIStyle _resizeGripStyle;
        private GUIStyle _textFieldStyle;

        /// <summary>
        /// Opens or closes the menu from outside this class. With no live instance the call does
        /// nothing.
        /// </summary>
        public static void ToggleFromExternal()
        {
            if (_instance != null)
                _instance.SetMenuOpen(!IsOpen);
        }

        /// <summary>
        /// The window rect is set up from config here, before the first OnGUI, so later clamping
        /// and saving start from the loaded values.
        /// </summary>
        private void Awake()
        {
            _instance = this;
            InitializeWindowRect();
        }

        /// <summary>
        /// The menu key is ignored while a key is being captured. Pressing the current menu key
        /// during a rebind therefore binds it instead of closing the menu.
        /// </summary>
        private void Update()
        {
            if (_rebindTarget == RebindTarget.None && ModConfig.MenuToggleKey != null && ModConfig.MenuToggleKey.Value.IsDown())
                SetMenuOpen(!IsOpen);
            if (IsOpen)
                EnforceUnlockedCursor();
        }

        /// <summary>
        /// Running the unlock again in LateUpdate applies it after the frame's Update calls have
        /// run. A script that locks or hides the cursor in its own Update therefore cannot keep it
        /// hidden while the menu is open.
        /// </summary>
        private void LateUpdate()
        {
            if (IsOpen)
                EnforceUnlockedCursor();
        }

        /// <summary>
        /// Closing here restores the cursor and the EventSystem. Without it, the static IsOpen
        /// would stay true while the component no longer draws.
        /// </summary>
        private void OnDisable()
        {
            if (IsOpen)
                SetMenuOpen(false);
        }

        /// <summary>
        /// The instance check keeps a newer instance registered if this one is destroyed later.
        /// Closing first restores the cursor and input; then the textures and the loaded font are
        /// released.
        /// </summary>
        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
            if (IsOpen) SetMenuOpen(false);
            DisposeTextures();
            JapaneseFontHelper.Dispose();
        }

        /// <summary>
        /// Replaces any current status. The default lasts 3.5 seconds of unscaled time.
        /// </summary>
        private void SetStatus(string message, float seconds = 3.5f)
        {
            _statusMessage = message;
            _statusExpireTime = Time.unscaledTime + seconds;
        }

        /// <summary>
        /// A call with the current state returns early. This keeps the cursor state saved at open
        /// from being overwritten by the unlocked state on a second open. Any real change cancels a
        /// pending key capture and a resize drag.
        /// </summary>
        private void SetMenuOpen(bool open)
        {
            if (IsOpen == open) return;
            IsOpen = open;
            _rebindTarget = RebindTarget.None;
            _isResizing = false;

            if (open)
            {
                // Save before unlocking; otherwise closing would restore the unlocked state.
                _savedCursorLockMode = Cursor.lockState;
                _savedCursorVisible = Cursor.visible;
                EnforceUnlockedCursor();
                // Turning off the current EventSystem stops uGUI from receiving clicks and keys
                // meant for the menu.
                if (ModConfig.BlockGameInputWhenOpen.Value && EventSystem.current != null && EventSystem.current.enabled)
                {
                    _disabledEventSystem = EventSystem.current;
                    _disabledEventSystem.enabled = false;
                }
                // The screen size or scale may have changed while the menu was closed, so the
                // saved rect is pulled back into view on open.
                ClampWindowToScreen(GetUiScale());
            }
            else
            {
                // Closing writes the final window rect and re-enables the EventSystem this menu
                // disabled. It then restores the saved cursor mode and visibility.
                SaveWindowRectIfChanged();
                RestoreEventSystem();
                Cursor.lockState = _savedCursorLockMode;
                Cursor.visible = _savedCursorVisible;
            }
        }

        /// <summary>
        /// Writes the cursor state only when it differs, so nothing changes on frames where the
        /// cursor is already free.
        /// </summary>
        private void EnforceUnlockedCursor()
        {
            if (Cursor.lockState != CursorLockMode.None)
                Cursor.lockState = CursorLockMode.None;
            if (!Cursor.visible)
                Cursor.visible = true;
            // Also catches an EventSystem that became current after the menu opened, or blocking
            // that was turned on while open. The null check keeps a second system from replacing
            // the one already remembered.
            if (ModConfig.BlockGameInputWhenOpen.Value && _disabledEventSystem == null && EventSystem.current != null && EventSystem.current.enabled)
            {
                _disabledEventSystem = EventSystem.current;
                _disabledEventSystem.enabled = false;
            }
        }

        /// <summary>
        /// Clearing the field after re-enabling makes a second call do nothing. Closing after the
        /// blocking toggle has already restored input is therefore harmless.
        /// </summary>
        private void RestoreEventSystem()
        {
            if (_disabledEventSystem != null)
            {
                _disabledEventSystem.enabled = true;
                _disabledEventSystem = null;
            }
        }

        /// <summary>
        /// The config value is clamped to 0.8..1.5 here, so a hand-edited 3.0 in the file acts as
        /// 1.5. With no entry the scale is 1.
        /// </summary>
        private static float GetUiScale()
        {
            return ModConfig.UiScale != null ? Mathf.Clamp(ModConfig.UiScale.Value, 0.8f, 1.5f) : 1f;
        }

        /// <summary>
        /// Negative saved coordinates mean no saved position, and the window is then centered in
        /// logical space with a margin of at least 20 units. Example: 1920x1080 at scale 1 with the
        /// 740x660 fallback size gives x = (1920 - 740) / 2 = 590 and y = (1080 - 660) / 2 = 210.
        /// The last-saved values are seeded with the loaded rect, so the first close does not
        /// rewrite unchanged values.
        /// </summary>
        private void InitializeWindowRect()
        {
            float scale = GetUiScale();
            float logicalW = Screen.width / scale;
            float logicalH = Screen.height / scale;
            float w = ModConfig.WindowWidth != null ? ModConfig.WindowWidth.Value : 740f;
            float h = ModConfig.WindowHeight != null ? ModConfig.WindowHeight.Value : 660f;
            float x = ModConfig.WindowX != null ? ModConfig.WindowX.Value : -1f;
            float y = ModConfig.WindowY != null ? ModConfig.WindowY.Value : -1f;
            if (x < 0f || y < 0f)
            {
                x = Mathf.Max(20f, (logicalW - w) * 0.5f);
                y = Mathf.Max(20f, (logicalH - h) * 0.5f);
            }
            _windowRect = new Rect(x, y, w, h);
            _lastSavedWindowX = x;
            _lastSavedWindowY = y;
            _lastSavedWindowW = w;
            _lastSavedWindowH = h;
            _windowInitialized = true;
        }

        /// <summary>
        /// Keeps the window at least 540x420 and at least 10 units inside the logical screen.
        /// Example: 1920x1080 at scale 1.5 is 1280x720 logical, so width may reach 1260 and height
        /// 700, and a 740-wide window's x is held between 10 and 1280 - 740 - 10 = 530. On a screen
        /// too small for the minimum, the Max calls keep each upper bound at or above its lower
        /// bound, so the window pins to 10,10.
        /// </summary>
        private void ClampWindowToScreen(float scale)
        {
            if (!_windowInitialized) InitializeWindowRect();
            float logicalW = Screen.width / scale;
            float logicalH = Screen.height / scale;
            float maxW = Mathf.Max(540f, logicalW - 20f);
            float maxH = Mathf.Max(420f, logicalH - 20f);
            _windowRect.width  = Mathf.Clamp(_windowRect.width,  540f, maxW);
            _windowRect.height = Mathf.Clamp(_windowRect.height, 420f, maxH);
            _windowRect.x = Mathf.Clamp(_windowRect.x, 10f, Mathf.Max(10f, logicalW - _windowRect.width - 10f));
            _windowRect.y = Mathf.Clamp(_windowRect.y, 10f, Mathf.Max(10f, logicalH - _windowRect.height - 10f));
        }

        /// <summary>
        /// Writes nothing unless some edge moved at least one unit, which keeps repeated MouseUp
        /// calls from touching config. The stored position is rounded. The stored size is rounded
        /// and clamped to 520..1300 by 400..1000, bounds that differ from the live clamping
        /// elsewhere.
        /// </summary>
        private void SaveWindowRectIfChanged()
        {
            if (!_windowInitialized || ModConfig.WindowX == null || ModConfig.WindowY == null) return;
            if (Mathf.Abs(_windowRect.x - _lastSavedWindowX) < 1f &&
                Mathf.Abs(_windowRect.y - _lastSavedWindowY) < 1f &&
                Mathf.Abs(_windowRect.width - _lastSavedWindowW) < 1f &&
                Mathf.Abs(_windowRect.height - _lastSavedWindowH) < 1f)
                return;
            ModConfig.WindowX.Value = Mathf.Round(_windowRect.x);
            ModConfig.WindowY.Value = Mathf.Round(_windowRect.y);
            ModConfig.WindowWidth.Value  = Mathf.Clamp(Mathf.Round(_windowRect.width), 520f, 1300f);
            ModConfig.WindowHeight.Value = Mathf.Clamp(Mathf.Round(_windowRect.height), 400f, 1000f);
            _lastSavedWindowX = _windowRect.x;
            _lastSavedWindowY = _windowRect.y;
            _lastSavedWindowW = _windowRect.width;
            _lastSavedWindowH = _windowRect.height;
        }

        /// <summary>
        /// A missing entry counts as compact mode.
        /// </summary>
        private bool IsFullScreenMode => ModConfig.MenuFullScreenMode != null && ModConfig.MenuFullScreenMode.Value;

        /// <summary>
        /// Order matters here. Styles come first because they need GUI.skin inside OnGUI, then the
        /// scaling matrix, then rect clamping, key capture and resize handling. All of these run
        /// before GUI.Window, so the events they consume never reach the window's controls.
        /// </summary>
        private void OnGUI()
        {
            if (!IsOpen) return;

            EnsureStyles();
            float scale = GetUiScale();
            Matrix4x4 previousMatrix = GUI.matrix;
            // Everything drawn below uses logical units; at scale 1.25 a 100-unit button is 125
            // pixels wide.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

            float logicalW = Screen.width / scale;
            float logicalH = Screen.height / scale;
            bool fullScreen = IsFullScreenMode;

            if (!fullScreen) ClampWindowToScreen(scale);
            if (_rebindTarget != RebindTarget.None) HandleHotkeyRebindEvent();
            if (!fullScreen) HandleWindowResizeEvent(scale);

            Font previousFont = GUI.skin.font;
            // The skin font is swapped for the Japanese font only when that language is active and
            // the font has loaded. The original font is restored at the end of OnGUI.
            if (Localization.IsJapanese && JapaneseFontHelper.LoadedFont != null)
                GUI.skin.font = JapaneseFontHelper.LoadedFont;

            int prevDepth = GUI.depth;
            // A lower depth draws on top of other OnGUI layers; the previous value is put back
            // afterwards.
            GUI.depth = -1000;
            if (fullScreen && _texBackdrop != null)
                GUI.DrawTexture(new Rect(0f, 0f, logicalW, logicalH), _texBackdrop);

            // In full-screen mode the window is 88% of the logical screen on each axis, at least
            // 640x460 where the screen allows, and at least 12 units from each edge. Example:
            // 1280x720 logical gives 1126.4 by 633.6, placed at x 76.8, y 43.2. The returned rect
            // is discarded, so this window cannot be dragged and _windowRect keeps its
            // compact-mode values.
            if (fullScreen)
            {
                float fullW = Mathf.Clamp(logicalW * 0.88f, Mathf.Min(640f, logicalW - 20f), logicalW - 24f);
                float fullH = Mathf.Clamp(logicalH * 0.88f, Mathf.Min(460f, logicalH - 20f), logicalH - 24f);
                Rect fullRect = new Rect((logicalW - fullW) * 0.5f, (logicalH - fullH) * 0.5f, fullW, fullH);
                GUI.Window(Plugin.UiWindowId, fullRect, DrawWindowContents, GUIContent.none, _windowStyle);
            }
            else
            {
                // Both branches use the same window id, so IMGUI treats them as one window. In
                // compact mode the returned rect carries any move made by GUI.DragWindow.
                _windowRect = GUI.Window(Plugin.UiWindowId, _windowRect, DrawWindowContents, GUIContent.none, _windowStyle);
            }

            // Catches mouse-ups not consumed earlier, such as the end of a title-bar drag. It ends
            // any resize and saves the moved rect.
            if (!fullScreen && Event.current != null && Event.current.type == EventType.MouseUp)
            {
                _isResizing = false;
                SaveWindowRectIfChanged();
            }

            // Marks the remaining mouse, wheel and key events as used, so IMGUI code that runs
            // after this in the same event sees them as consumed. Full-screen mode does this even
            // with blocking off.
            if ((ModConfig.BlockGameInputWhenOpen.Value || fullScreen) && Event.current != null)
            {
                EventType et = Event.current.type;
                if (et == EventType.MouseDown || et == EventType.MouseUp ||
                    et == EventType.MouseDrag || et == EventType.ScrollWheel ||
                    et == EventType.KeyDown || et == EventType.KeyUp)
                    Event.current.Use();
            }

            // Restores the global GUI state so OnGUI code that draws afterwards is unaffected by
            // this menu's depth, font and matrix.
            GUI.depth = prevDepth;
            GUI.skin.font = previousFont;
            GUI.matrix = previousMatrix;
        }

        /// <summary>
        /// The grip is a 22-unit square at the window's lower-right corner, in the same logical
        /// coordinates as _windowRect. Width and height follow the total mouse offset from
        /// mouse-down. They are clamped to 540..1300 and 420..1000 and further limited to leave 10
        /// units of screen on the right and bottom. Example: a 1280-wide logical screen, window x
        /// 100, start width 740 and a +600 drag give 1340, clamped to min(1300, 1280 - 100 - 10) =
        /// 1170.
        /// </summary>
        private void HandleWindowResizeEvent(float scale)
        {
            Event e = Event.current;
            if (e == null) return;
            Rect grip = new Rect(_windowRect.xMax - 22f, _windowRect.yMax - 22f, 22f, 22f);
            // Consuming the mouse-down keeps the window from treating it as a drag or as a click
            // on a control under the grip.
            if (e.type == EventType.MouseDown && e.button == 0 && grip.Contains(e.mousePosition))
            {
                _isResizing = true;
                _resizeStartMouse = e.mousePosition;
                _resizeStartSize = new Vector2(_windowRect.width, _windowRect.height);
                e.Use();
                return;
            }
            if (_isResizing && e.type == EventType.MouseDrag)
            {
                Vector2 delta = e.mousePosition - _resizeStartMouse;
                float screenW = Screen.width / scale;
                float screenH = Screen.height / scale;
                _windowRect.width  = Mathf.Clamp(_resizeStartSize.x + delta.x, 540f, Mathf.Min(1300f, screenW - _windowRect.x - 10f));
                _windowRect.height = Mathf.Clamp(_resizeStartSize.y + delta.y, 420f, Mathf.Min(1000f, screenH - _windowRect.y - 10f));
                e.Use();
                return;
            }
            if (_isResizing && e.type == EventType.MouseUp)
            {
                _isResizing = false;
                SaveWindowRectIfChanged();
                e.Use();
            }
        }

        /// <summary>
        /// Runs before the window is drawn, so the captured key is consumed and never types into a
        /// text field or presses a button. Only a key-down with a real key code counts.
        /// </summary>
        private void HandleHotkeyRebindEvent()
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.KeyDown || e.keyCode == KeyCode.None) return;
            KeyCode key = e.keyCode;
            // Escape cancels the capture and leaves the old binding in place.
            if (key == KeyCode.Escape) { _rebindTarget = RebindTarget.None; e.Use(); return; }
            // Bare modifier presses are ignored and capture keeps waiting. The shortcut is built
            // from the main key alone, so modifiers are never stored.
            if (key == KeyCode.LeftControl || key == KeyCode.RightControl ||
                key == KeyCode.LeftAlt     || key == KeyCode.RightAlt     ||
                key == KeyCode.LeftShift   || key == KeyCode.RightShift   ||
                key == KeyCode.LeftCommand || key == KeyCode.RightCommand) return;
            // Backspace or Delete clears the binding, except for the menu key, which takes the key
            // itself. Example: while capturing the speed key, Delete stores an empty shortcut and
            // reports it cleared. While capturing the menu key, Delete becomes the new menu key.
            bool clearKey = (key == KeyCode.Backspace || key == KeyCode.Delete) && _rebindTarget != RebindTarget.MenuToggle;
            KeyboardShortcut newShortcut = clearKey ? KeyboardShortcut.Empty : new KeyboardShortcut(key);
            switch (_rebindTarget)
            {
                case RebindTarget.MenuToggle:      ModConfig.MenuToggleKey.Value = newShortcut;   SetStatus($"Menu key -> [{newShortcut}]"); break;
                case RebindTarget.SpeedToggle:     ModConfig.SpeedToggleKey.Value = newShortcut;  SetStatus(clearKey ? "Speed hotkey cleared" : $"Speed hotkey -> [{newShortcut}]"); break;
                case RebindTarget.DebtBulkRepay:   ModConfig.DebtBulkRepayKey.Value = newShortcut; SetStatus(clearKey ? "Bulk repay hotkey cleared" : $"Bulk repay hotkey -> [{newShortcut}]"); break;
            }
            _rebindTarget = RebindTarget.None;
            e.Use();
        }

        /// <summary>
        /// The stored id is compared ordinally against AvailableTabs. An unknown id, for example
        /// text from a removed tab or with different case, is replaced in config with the first
        /// tab's id.
        /// </summary>
        private SidebarTabDef GetActiveSidebarTab()
        {
            string currentId = ModConfig.SelectedSidebarTab != null ? ModConfig.SelectedSidebarTab.Value : "Home";
            for (int i = 0; i < AvailableTabs.Length; i++)
                if (string.Equals(AvailableTabs[i].Id, currentId, StringComparison.Ordinal))
                    return AvailableTabs[i];
            if (ModConfig.SelectedSidebarTab != null) ModConfig.SelectedSidebarTab.Value = AvailableTabs[0].Id;
            return AvailableTabs[0];
        }

        /// <summary>
        /// Called by GUI.Window for both the Layout and Repaint passes, and both passes must issue
        /// the same controls. For this reason, per-frame values such as the tooltip change only
        /// during Repaint.
        /// </summary>
        private void DrawWindowContents(int id)
        {
            bool fullScreen = IsFullScreenMode;
            SidebarTabDef activeTab = GetActiveSidebarTab();
            DrawHeader(fullScreen);
            DrawSafeAndLanguageBar();

            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));
            DrawLeftSidebar(activeTab, fullScreen);
            GUILayout.Space(8f);

            GUILayout.BeginVertical(GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
            DrawSidebarCategoryBanner(activeTab);
            DrawRightSubTabBar(activeTab.Id);

            if (!string.IsNullOrEmpty(_statusMessage) && Time.unscaledTime < _statusExpireTime)
            {
                GUILayout.Space(3f);
                GUILayout.Label(_statusMessage, _statusBoxStyle);
            }
            GUILayout.Space(4f);

            // Only the tab body scrolls; the header, sidebar, tooltip bar and footer stay fixed.
            // The vertical scrollbar is always shown, so the width does not jump when the content
            // grows.
            _scrollPosition = GUILayout.BeginScrollView(_scrollPosition, false, true, GUILayout.ExpandHeight(true));
            GUILayout.BeginVertical();
            // Unknown ids fall back to Home, although GetActiveSidebarTab already limits the id to
            // AvailableTabs.
            switch (activeTab.Id)
            {
                case "Home":       DrawHomeTab(); break;
                // DrawRightSubTabBar ran just before in this pass and clamped SelectedSubTabQoL
                // into 0..3.
                case "QoL":        DrawQoLTab(ModConfig.SelectedSubTabQoL.Value); break;
                case "PhoneCharm": DrawPhoneAndCharmTab(); break;
                default:           DrawHomeTab(); break;
            }
            GUILayout.EndVertical();
            GUILayout.EndScrollView();

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            // GUI.tooltip holds the hovered control's tooltip once the controls have been drawn in
            // Repaint. Copying it only then keeps the value stable through the next Layout pass.
            if (Event.current.type == EventType.Repaint)
                _hoverTooltip = GUI.tooltip;
            DrawTooltipDetailBar();
            DrawFooter();

            // The grip glyph is placed in window-local coordinates. The drag strip covers the top
            // 44 units minus the rightmost 220 units, where the header buttons sit. It is skipped
            // during a resize so that dragging the grip does not also move the window.
            if (!fullScreen)
            {
                GUI.Label(new Rect(_windowRect.width - 20f, _windowRect.height - 20f, 18f, 18f), "◢", _resizeGripStyle);
                if (!_isResizing)
                    GUI.DragWindow(new Rect(0f, 0f, _windowRect.width - 220f, 44f));
            }
        }

        /// <summary>
        /// Header row with the title and subtitle, a button that flips full-screen mode, the menu
        /// hotkey badge and a close button, followed by a separator.
        /// </summary>
        private void DrawHeader(bool fullScreen)
        {
            GUILayout.BeginHorizontal(GUILayout.Height(36f));
            GUILayout.BeginVertical();
            GUILayout.Label($"{Plugin.PluginName} v{Plugin.PluginVersion}", _titleStyle);
            GUILayout.Label($"{Localization.F("win.edition_badge", Plugin.PackageEdition)}  —  {Localization.T("win.subtitle")}", _subtitleStyle);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            // Switching back to compact re-clamps the saved rect at once, since it was not clamped
            // while full screen.
            if (GUILayout.Button(Localization.C(fullScreen ? "win.mode_compact" : "win.mode_full", "win.mode_tip"), _primaryButtonStyle, GUILayout.Width(134f), GUILayout.Height(28f)))
            {
                ModConfig.MenuFullScreenMode.Value = !fullScreen;
                if (!ModConfig.MenuFullScreenMode.Value) ClampWindowToScreen(GetUiScale());
            }
            GUILayout.Space(6f);
            // The badge shows a waiting text while the menu key is being captured, and otherwise
            // the current binding.
            GUILayout.Label(_rebindTarget == RebindTarget.MenuToggle ? Localization.T("win.hotkey_wait") : Localization.F("win.hotkey_badge", ModConfig.MenuToggleKey.Value), _badgeStyle, GUILayout.Height(26f));
            GUILayout.Space(6f);
            if (GUILayout.Button("×", _closeButtonStyle, GUILayout.Width(30f), GUILayout.Height(28f))) SetMenuOpen(false);
            GUILayout.EndHorizontal();
            DrawSeparator();
        }

        /// <summary>
        /// The sidebar is wider in full-screen mode. Clicking the active tab does nothing; clicking
        /// another stores its id and scrolls the body back to the top.
        /// </summary>
        private void DrawLeftSidebar(SidebarTabDef activeTab, bool fullScreen)
        {
            float sidebarWidth = fullScreen ? 206f : 160f;
            GUILayout.BeginVertical(_sidebarStyle, GUILayout.Width(sidebarWidth), GUILayout.ExpandHeight(true));
            GUILayout.Label(Localization.T("nav.title"), _sidebarTitleStyle);
            DrawSubSeparator();

            for (int i = 0; i < AvailableTabs.Length; i++)
            {
                SidebarTabDef def = AvailableTabs[i];
                bool isSelected = string.Equals(activeTab.Id, def.Id, StringComparison.Ordinal);
                GUIStyle style = isSelected ? _sidebarBtnActiveStyle : _sidebarBtnNormalStyle;
                string btnLabel = isSelected ? "▶  " + Localization.T(def.LabelKey) : "    " + Localization.T(def.LabelKey);

                if (GUILayout.Button(new GUIContent(btnLabel, Localization.T(def.DescKey)), style, GUILayout.Height(36f), GUILayout.ExpandWidth(true)))
                {
                    if (!isSelected)
                    {
                        ModConfig.SelectedSidebarTab.Value = def.Id;
                        _scrollPosition = Vector2.zero;
                    }
                }

                // The accent bar uses the rect of the button just drawn, which is only valid
                // during Repaint.
                if (isSelected && Event.current.type == EventType.Repaint && _texTabAccentBar != null)
                {
                    Rect last = GUILayoutUtility.GetLastRect();
                    GUI.DrawTexture(new Rect(last.x, last.y + 3f, 4f, last.height - 6f), _texTabAccentBar);
                }
                GUILayout.Space(4f);
            }

            GUILayout.FlexibleSpace();
            DrawSubSeparator();
            GUILayout.Label("[QoL]", _sidebarTitleStyle);
            float spd = ModConfig.SlotSpeedMultiplier != null ? ModConfig.SlotSpeedMultiplier.Value : 1f;
            // The speed line appears only when the multiplier is above 1.01, so the default 1x
            // shows nothing.
            if (spd > 1.01f)
                GUILayout.Label("Slot: " + spd.ToString("0.0", CultureInfo.InvariantCulture) + "x", _mutedLabelStyle);
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Kinds 0 and 1 use the QoL banner, 2 the mild one, and any other value the heavy one.
        /// </summary>
        private void DrawSidebarCategoryBanner(SidebarTabDef tab)
        {
            GUIStyle style = tab.BannerKind == 0 || tab.BannerKind == 1 ? _qolBannerStyle :
                             (tab.BannerKind == 2 ? _mildBannerStyle : _heavyBannerStyle);
            GUILayout.Label(Localization.T(tab.LabelKey) + "  —  " + Localization.T(tab.DescKey), style);
        }

        /// <summary>
        /// Only the QoL tab has sub-tabs; other tabs draw no bar.
        /// </summary>
        private void DrawRightSubTabBar(string tabId)
        {
            if (string.Equals(tabId, "QoL",        StringComparison.Ordinal)) DrawSubTabRow(SubTabKeysQoL,       ModConfig.SelectedSubTabQoL);
        }

        /// <summary>
        /// An out-of-range stored index is clamped and written back before drawing: 7 with four
        /// keys becomes 3, and -2 becomes 0. Choosing a different sub-tab resets the body scroll so
        /// the new page starts at the top.
        /// </summary>
        private void DrawSubTabRow(string[] keys, ConfigEntry<int> entry)
        {
            int currentIdx = Mathf.Clamp(entry.Value, 0, keys.Length - 1);
            if (currentIdx != entry.Value) entry.Value = currentIdx;
            GUILayout.Space(3f);
            GUILayout.BeginHorizontal(_subTabBarStyle, GUILayout.Height(28f));
            for (int i = 0; i < keys.Length; i++)
            {
                GUIStyle bStyle = currentIdx == i ? _subTabActiveStyle : _subTabNormalStyle;
                if (GUILayout.Button(Localization.T(keys[i]), bStyle, GUILayout.Height(23f), GUILayout.ExpandWidth(true)))
                {
                    if (currentIdx != i)
                    {
                        entry.Value = i;
                        _scrollPosition = Vector2.zero;
                    }
                }
                if (i < keys.Length - 1) GUILayout.Space(4f);
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// The home page shows an overview card, the preset buttons, the compatibility card and the
        /// menu settings card, in that order.
        /// </summary>
        private void DrawHomeTab()
        {
            DrawCategoryCard(Localization.T("home.overview.card"), () =>
            {
                GUILayout.Label(Localization.F("home.overview.pkg", "CloverPit QoL", "2.0.0", "com.cloverpit.qol"), _labelStyle);
                GUILayout.Label(Localization.T("home.overview.safe"), _mutedLabelStyle);
                string modeLabel = Localization.T(IsFullScreenMode ? "win.mode_full" : "win.mode_compact");
                GUILayout.Label(Localization.F("home.overview.mode", modeLabel), _mutedLabelStyle);
            });

            DrawCategoryCard(Localization.T("home.presets.card"), () => DrawPresetBar());
            DrawCompatibilityCard();
            DrawMenuSettingsCard();
        }

        /// <summary>
        /// The toggle writes straight to config. The patched-module count, the other-plugin count
        /// and the skipped-module list are read fresh on each pass, with one line per skipped entry
        /// showing its key and value.
        /// </summary>
        private void DrawCompatibilityCard()
        {
            DrawCategoryCard(Localization.T("compat.card"), () =>
            {
                ModConfig.AutoDetectConflictingMods.Value = GUILayout.Toggle(
                    ModConfig.AutoDetectConflictingMods.Value,
                    Localization.C("compat.autodetect", "compat.autodetect_tip"), _toggleStyle);

                Dictionary<string, string> skipped = ModCompatibilityDetector.GetAllSkippedModules();
                GUILayout.Space(2f);
                GUILayout.Label(Localization.F("compat.summary",
                    PatchManager.PatchedModuleCount,
                    ModCompatibilityDetector.OtherPluginCount,
                    skipped.Count), _labelStyle);

                if (skipped.Count == 0)
                    GUILayout.Label(Localization.T("compat.none_skipped"), _mutedLabelStyle);
                else
                    foreach (var kv in skipped)
                        GUILayout.Label(Localization.F("compat.skipped_item", kv.Key, kv.Value), _mutedLabelStyle);

                GUILayout.Label(Localization.T("compat.restart_note"), _mutedLabelStyle);
            });
        }

        /// <summary>
        /// Status line with the leaderboard notice, which appends the blocked-attempt count once it
        /// is above zero, followed by three language buttons. A null stored language mode counts as
        /// Auto.
        /// </summary>
        private void DrawSafeAndLanguageBar()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(26f));

            string leaderboardText = LeaderboardBlockPatches.BlockedUploadAttempts > 0
                ? $"Leaderboard: Disabled (Safe Mode)  [Blocked: {LeaderboardBlockPatches.BlockedUploadAttempts}]"
                : "Leaderboard: Disabled (Safe Mode)";
            GUILayout.Label(
                new GUIContent(leaderboardText, Localization.T("safe.leaderboard_badge")),
                _safeBarStyle, GUILayout.Height(24f), GUILayout.ExpandWidth(true));

            GUILayout.Space(6f);
            GUILayout.Label(Localization.T("lang.label"), _mutedLabelStyle, GUILayout.Width(42f), GUILayout.Height(24f));

            string currentMode = ModConfig.LanguageMode != null ? (ModConfig.LanguageMode.Value ?? "Auto") : "Auto";
            DrawCompactLangButton("Auto",     Localization.T("lang.auto"), currentMode);
            GUILayout.Space(2f);
            DrawCompactLangButton("English",  Localization.T("lang.en"),   currentMode);
            GUILayout.Space(2f);
            DrawCompactLangButton("Japanese", Localization.T("lang.ja"),   currentMode);

            GUILayout.EndHorizontal();
            GUILayout.Space(4f);
        }

        /// <summary>
        /// The comparison ignores case, so "japanese" in config still highlights the Japanese
        /// button. Picking another mode clears the localization cache and forces a style rebuild,
        /// because the font choice depends on the language. Re-clicking the current mode does
        /// nothing.
        /// </summary>
        private void DrawCompactLangButton(string modeValue, string label, string currentMode)
        {
            bool isSelected = string.Equals(currentMode, modeValue, StringComparison.OrdinalIgnoreCase);
            GUIStyle style = isSelected ? _selectedOptionStyle : _buttonStyle;
            if (GUILayout.Button(new GUIContent(label, Localization.T("t1.ui.lang_tip")), style, GUILayout.Width(58f), GUILayout.Height(24f)))
            {
                if (!isSelected)
                {
                    ModConfig.LanguageMode.Value = modeValue;
                    Localization.InvalidateCache();
                    _stylesInitialized = false;
                }
            }
        }

        /// <summary>
        /// Each preset writes its settings through ModConfig, then reports the result both in the
        /// status box and as an in-game toast.
        /// </summary>
        private void DrawPresetBar()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(26f));
            GUILayout.Label(Localization.T("preset.label"), _mutedLabelStyle, GUILayout.Width(90f));
            if (GUILayout.Button(Localization.C("preset.comfort", "preset.comfort_tip"), _primaryButtonStyle, GUILayout.Height(25f), GUILayout.ExpandWidth(true)))
            {
                ModConfig.ApplyPresetComfortOnly();
                SetStatus(Localization.T("preset.comfort_applied"), 3.5f);
                Tab1RuntimeController.ShowToast(Localization.T("preset.comfort"), 2.6f);
            }
            GUILayout.Space(6f);
            if (GUILayout.Button(Localization.C("preset.testing", "preset.testing_tip"), _presetTestButtonStyle, GUILayout.Height(25f), GUILayout.ExpandWidth(true)))
            {
                ModConfig.ApplyPresetTesting();
                SetStatus(Localization.T("preset.testing_applied"), 3.5f);
                Tab1RuntimeController.ShowToast(Localization.T("preset.testing"), 2.6f);
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Falls back to a default hint when no control is hovered. The minimum height keeps the
        /// bar from changing size as texts come and go.
        /// </summary>
        private void DrawTooltipDetailBar()
        {
            GUILayout.Space(3f);
            GUILayout.Label(!string.IsNullOrEmpty(_hoverTooltip) ? _hoverTooltip : Localization.T("tooltip.default"), _tooltipBoxStyle, GUILayout.MinHeight(34f));
        }

        /// <summary>
        /// Index 3 and any larger value show the export page.
        /// </summary>
        private void DrawQoLTab(int subTab)
        {
            switch (subTab)
            {
                case 0: DrawTab1SlotAndPerformance();  break;
                case 1: DrawTab1RepayAndAutomation();  break;
                case 2: DrawTab1DisplayCameraHud();    break;
                default: DrawTab1ExportCardOnly();     break;
            }
        }

        /// <summary>
        /// The phone-and-charm page stacks the phone picker above the charm auto-pick cards.
        /// </summary>
        private void DrawPhoneAndCharmTab()
        {
            DrawPhonePickerCard();
            DrawTab1AutoCharmWhitelist();
        }

        /// <summary>
        /// Slot speed and animation options, followed by the performance toggles.
        /// </summary>
        private void DrawTab1SlotAndPerformance()
        {
            DrawCategoryCard(Localization.T("t1.slot.card"), () =>
            {
                // The slider range is 1..10, and its reset returns to 1.
                DrawSliderRow(Localization.T("t1.slot.speed"), "t1.slot.speed_tip",
                    ModConfig.SlotSpeedMultiplier.Value, 1f, 10f, 1f,
                    v => v.ToString("0.0", CultureInfo.InvariantCulture) + "x",
                    v =>
                    {
                        // Snaps to quarter steps: 2.37 becomes round(9.48) / 4 = 2.25. Only values
                        // above 1.01 are remembered as the toggle target, so moving back to 1x
                        // keeps the last boosted speed for the hotkey to restore.
                        float snapped = Mathf.Round(v * 4f) / 4f;
                        ModConfig.SlotSpeedMultiplier.Value = snapped;
                        if (snapped > 1.01f) ModConfig.SpeedToggleSavedMultiplier.Value = snapped;
                    });

                GUILayout.Space(3f);
                GUILayout.BeginHorizontal();
                // A shortcut with no main key is shown as the unset text.
                string speedKeyLabel = ModConfig.SpeedToggleKey.Value.MainKey == KeyCode.None ? Localization.T("common.unset") : ModConfig.SpeedToggleKey.Value.ToString();
                string savedMultiplier = ModConfig.SpeedToggleSavedMultiplier.Value.ToString("0.0", CultureInfo.InvariantCulture);
                GUILayout.Label(Localization.F("t1.slot.hotkey", speedKeyLabel, savedMultiplier), _labelStyle, GUILayout.ExpandWidth(true));
                if (GUILayout.Button(Localization.C("t1.slot.toggle_now", "t1.slot.toggle_tip"), _buttonStyle, GUILayout.Width(96f), GUILayout.Height(24f)))
                    Tab1RuntimeController.ToggleSpeedBoostByHotkey();
                GUILayout.Space(4f);
                // The button toggles capture: pressing it again while waiting cancels, and
                // pressing it during another pending capture switches capture to this setting.
                if (GUILayout.Button(_rebindTarget == RebindTarget.SpeedToggle ? Localization.T("btn.wait_key_del") : Localization.T("btn.change_key"), _buttonStyle, GUILayout.Width(135f), GUILayout.Height(24f)))
                    _rebindTarget = _rebindTarget == RebindTarget.SpeedToggle ? RebindTarget.None : RebindTarget.SpeedToggle;
                GUILayout.EndHorizontal();

                DrawSubSeparator();
                ModConfig.ShortenPayoutAnim.Value                = GUILayout.Toggle(ModConfig.ShortenPayoutAnim.Value,                Localization.C("t1.slot.shorten", "t1.slot.shorten_tip"), _toggleStyle);
                ModConfig.UltraFastSlotMode.Value                = GUILayout.Toggle(ModConfig.UltraFastSlotMode.Value,                Localization.C("t1.slot.ultrafast", "t1.slot.ultrafast_tip"), _toggleStyle);
                ModConfig.HideSlotScoreTexts.Value               = GUILayout.Toggle(ModConfig.HideSlotScoreTexts.Value,               Localization.C("t1.slot.hide_text", "t1.slot.hide_text_tip"), _toggleStyle);
                ModConfig.HideSlotPatternIcons.Value             = GUILayout.Toggle(ModConfig.HideSlotPatternIcons.Value,             Localization.C("t1.slot.hide_icons", "t1.slot.hide_icons_tip"), _toggleStyle);
                ModConfig.HideSlotCoinEffects.Value              = GUILayout.Toggle(ModConfig.HideSlotCoinEffects.Value,              Localization.C("t1.slot.hide_coins", "t1.slot.hide_coins_tip"), _toggleStyle);
                ModConfig.SkipCharmTriggerPopups.Value           = GUILayout.Toggle(ModConfig.SkipCharmTriggerPopups.Value,           Localization.C("t1.slot.skip_charm", "t1.slot.skip_charm_tip"), _toggleStyle);

                GUILayout.Space(4f);
                GUILayout.BeginHorizontal();
                // Turns the five hide and shorten options on and sets charm-popup skipping off in
                // one click.
                if (GUILayout.Button(Localization.C("t1.slot.fast_all", "t1.slot.fast_all_tip"), _primaryButtonStyle, GUILayout.Height(25f), GUILayout.ExpandWidth(true)))
                {
                    ModConfig.ShortenPayoutAnim.Value   = true;
                    ModConfig.UltraFastSlotMode.Value   = true;
                    ModConfig.HideSlotScoreTexts.Value  = true;
                    ModConfig.HideSlotPatternIcons.Value = true;
                    ModConfig.HideSlotCoinEffects.Value = true;
                    ModConfig.SkipCharmTriggerPopups.Value = false;
                    SetStatus(Localization.T("t1.slot.fast_all"), 3.5f);
                }
                GUILayout.Space(6f);
                if (GUILayout.Button(Localization.C("t1.slot.restore_all", "t1.slot.restore_all_tip"), _buttonStyle, GUILayout.Height(25f), GUILayout.Width(160f)))
                {
                    ModConfig.UltraFastSlotMode.Value    = false;
                    ModConfig.HideSlotScoreTexts.Value   = false;
                    ModConfig.HideSlotPatternIcons.Value = false;
                    ModConfig.SkipCharmTriggerPopups.Value = false;
                    ModConfig.HideSlotCoinEffects.Value  = false;
                    SetStatus(Localization.T("t1.slot.restore_all"), 3.5f);
                }
                GUILayout.EndHorizontal();

                DrawSubSeparator();
                ModConfig.ReduceSfxDuringSpeedUp.Value = GUILayout.Toggle(ModConfig.ReduceSfxDuringSpeedUp.Value, Localization.C("t1.slot.sfx_reduce", "t1.slot.sfx_reduce_tip"), _toggleStyle);
                // The volume slider appears only while the reduction option is on.
                if (ModConfig.ReduceSfxDuringSpeedUp.Value)
                {
                    GUILayout.Space(2f);
                    // Range 0..1 with reset to 0.35. Values snap to 5% steps: 0.43 becomes
                    // round(8.6) / 20 = 0.45 and is shown as 45%.
                    DrawSliderRow(Localization.T("t1.slot.sfx_scale"), "t1.slot.sfx_reduce_tip",
                        ModConfig.SpeedUpSfxVolumeScale.Value, 0f, 1f, 0.35f,
                        v => $"{Mathf.RoundToInt(v * 100f)}%",
                        v => ModConfig.SpeedUpSfxVolumeScale.Value = Mathf.Round(v * 20f) / 20f);
                }
            });

            DrawCategoryCard(Localization.T("t1.perf.card"), () =>
            {
                ModConfig.LightweightMode.Value              = GUILayout.Toggle(ModConfig.LightweightMode.Value,              Localization.C("t1.perf.light", "t1.perf.light_tip"), _toggleStyle);
                ModConfig.SuppressUnnecessaryLogs.Value      = GUILayout.Toggle(ModConfig.SuppressUnnecessaryLogs.Value,      Localization.C("t1.perf.logs", "t1.perf.logs_tip"), _toggleStyle);
            });
        }

        /// <summary>
        /// Debt repay mode, bulk repay button, automation options and memory pack options.
        /// </summary>
        private void DrawTab1RepayAndAutomation()
        {
            DrawCategoryCard(Localization.T("t1.repay.card"), () =>
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.T("t1.repay.keep_label"), _labelStyle, GUILayout.Width(145f));
                // Two option buttons that write 0 or 1 into DebtStage1KeepMode; the matching one
                // is highlighted.
                DrawOptionButton(Localization.C("t1.repay.keep_1", "t1.repay.keep_1_tip"), ModConfig.DebtStage1KeepMode.Value == 0, () => ModConfig.DebtStage1KeepMode.Value = 0);
                GUILayout.Space(6f);
                DrawOptionButton(Localization.C("t1.repay.keep_spin", "t1.repay.keep_spin_tip"), ModConfig.DebtStage1KeepMode.Value == 1, () => ModConfig.DebtStage1KeepMode.Value = 1);
                GUILayout.EndHorizontal();

                GUILayout.Space(5f);
                // The preview is fetched on every pass and decides both the button label and
                // whether it can be pressed. GUI.enabled is set back to true straight after, so
                // later controls stay clickable.
                DebtBulkRepayHelper.RepayPreview preview = DebtBulkRepayHelper.GetPreview();
                GUI.enabled = preview.CanExecute;
                if (GUILayout.Button(preview.ButtonLabel, _primaryButtonStyle, GUILayout.Height(32f)))
                {
                    string status = DebtBulkRepayHelper.ExecuteBulkRepay();
                    SetStatus(status, 3.5f);
                    Tab1RuntimeController.ShowToast(status, 2.6f);
                }
                GUI.enabled = true;
                // The wallet line needs a running game, so it is hidden while
                // GameplayData.Instance is null. Its values are coins, missing debt and maximum
                // spin cost.
                if (GameplayData.Instance != null)
                    GUILayout.Label(Localization.F("t1.repay.wallet",
                        GameplayData.CoinsGet().ToStringSmart(),
                        GameplayData.DebtMissingGet().ToStringSmart(),
                        GameplayData.SpinCostMax_Get().ToStringSmart()), _mutedLabelStyle);

                DrawSubSeparator();
                ModConfig.ApplyBulkRepayToAtmButton.Value = GUILayout.Toggle(ModConfig.ApplyBulkRepayToAtmButton.Value, Localization.C("t1.repay.atm_hook", "t1.repay.atm_hook_tip"), _toggleStyle);
                GUILayout.Space(3f);
                GUILayout.BeginHorizontal();
                // A shortcut with no main key is shown as the unset text, the same as for the
                // speed hotkey.
                string bulkRepayKeyLabel = ModConfig.DebtBulkRepayKey.Value.MainKey == KeyCode.None ? Localization.T("common.unset") : ModConfig.DebtBulkRepayKey.Value.ToString();
                GUILayout.Label(Localization.F("t1.repay.hotkey", bulkRepayKeyLabel), _labelStyle, GUILayout.ExpandWidth(true));
                if (GUILayout.Button(_rebindTarget == RebindTarget.DebtBulkRepay ? Localization.T("btn.wait_key_del") : Localization.T("btn.change_key"), _buttonStyle, GUILayout.Width(145f), GUILayout.Height(24f)))
                    _rebindTarget = _rebindTarget == RebindTarget.DebtBulkRepay ? RebindTarget.None : RebindTarget.DebtBulkRepay;
                GUILayout.EndHorizontal();
            });

            DrawCategoryCard(Localization.T("t1.auto.card"), () =>
            {
                ModConfig.AutoCollectInterest.Value = GUILayout.Toggle(ModConfig.AutoCollectInterest.Value, Localization.C("t1.auto.interest", "t1.auto.interest_tip"), _toggleStyle);
                // Turning auto-spin off also stops a spin sequence already running, by toggling it
                // once only when IsAutoSpinning reports true. Turning it on starts nothing here.
                bool currentSpin = ModConfig.AutoSpinEnabled.Value;
                bool newSpin = GUILayout.Toggle(currentSpin, Localization.C("t1.auto.spin", "t1.auto.spin_tip"), _toggleStyle);
                if (newSpin != currentSpin)
                {
                    ModConfig.AutoSpinEnabled.Value = newSpin;
                    if (!newSpin && SlotMachineScript.instance != null && SlotMachineScript.instance.IsAutoSpinning())
                        SlotMachineScript.instance.AutoSpinToggle();
                }

                DrawSubSeparator();
                ModConfig.AutoBackupSaveOnRoundStart.Value = GUILayout.Toggle(ModConfig.AutoBackupSaveOnRoundStart.Value, Localization.C("t1.auto.backup", "t1.auto.backup_tip"), _toggleStyle);
                GUILayout.Space(3f);
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.F("t1.auto.backup_last", SaveBackupHelper.LastBackupSummary), _mutedLabelStyle, GUILayout.ExpandWidth(true));
                if (GUILayout.Button(Localization.C("t1.auto.backup_now", "t1.auto.backup_tip"), _buttonStyle, GUILayout.Width(145f), GUILayout.Height(24f)))
                {
                    // The manual backup reports its result message in the status box and as a
                    // toast.
                    SaveBackupHelper.TryBackupSave("Manual", out string status);
                    SetStatus(status, 3.5f);
                    Tab1RuntimeController.ShowToast(status, 2.6f);
                }
                GUILayout.EndHorizontal();
            });

            DrawCategoryCard(Localization.T("t1.pack.card"), () =>
            {
                ModConfig.FastMemoryPackAnim.Value = GUILayout.Toggle(ModConfig.FastMemoryPackAnim.Value, Localization.C("t1.pack.fast", "t1.pack.fast_tip"), _toggleStyle);
                // Enabling auto-accept also turns on the fast pack animation. Turning auto-accept
                // off leaves that option as it is.
                bool curAccept = ModConfig.AutoAcceptMemoryPackDeal.Value;
                bool newAccept = GUILayout.Toggle(curAccept, Localization.C("t1.pack.auto_accept", "t1.pack.auto_accept_tip"), _toggleStyle);
                if (newAccept != curAccept)
                {
                    ModConfig.AutoAcceptMemoryPackDeal.Value = newAccept;
                    if (newAccept) ModConfig.FastMemoryPackAnim.Value = true;
                }
            });
        }

        /// <summary>
        /// Auto-pick controls, the ordered whitelist and a catalog to add charms from.
        /// </summary>
        private void DrawTab1AutoCharmWhitelist()
        {
            DrawCategoryCard(Localization.T("t1.autopick.card"), () =>
            {
                bool curOn = ModConfig.AutoPickCharmsEnabled.Value;
                bool newOn = GUILayout.Toggle(curOn, Localization.C("t1.autopick.enable", "t1.autopick.enable_tip"), _toggleStyle);
                // A change of the enable toggle resets the helper's shop signature.
                if (newOn != curOn) { ModConfig.AutoPickCharmsEnabled.Value = newOn; AutoCharmPickerHelper.ResetShopSignature(); }
                ModConfig.AutoPickStopIfNotInList.Value = GUILayout.Toggle(ModConfig.AutoPickStopIfNotInList.Value, Localization.C("t1.autopick.stop_nonlist", "t1.autopick.stop_nonlist_tip"), _toggleStyle);
                GUILayout.Space(3f);
                GUILayout.Label(Localization.F("t1.autopick.status", AutoCharmPickerHelper.LastActionStatus), _mutedLabelStyle);

                DrawSubSeparator();
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.T("t1.autopick.presets_lbl"), _mutedLabelStyle, GUILayout.Width(120f));
                // Each preset button passes a name and an id list to the helper, then reports the
                // preset label and the list length.
                if (GUILayout.Button(Localization.C("t1.autopick.p_666", "t1.autopick.p_666_tip"), _buttonStyle, GUILayout.Height(25f), GUILayout.ExpandWidth(true)))
                {
                    AutoCharmPickerHelper.ApplyPreset("666", AutoCharmPickerHelper.Preset666);
                    string status = Localization.F("t1.autopick.preset_applied", Localization.T("t1.autopick.p_666"), AutoCharmPickerHelper.Preset666.Length);
                    SetStatus(status, 3.5f); Tab1RuntimeController.ShowToast(status, 2.6f);
                }
                GUILayout.Space(4f);
                if (GUILayout.Button(Localization.C("t1.autopick.p_interest", "t1.autopick.p_interest_tip"), _buttonStyle, GUILayout.Height(25f), GUILayout.ExpandWidth(true)))
                {
                    AutoCharmPickerHelper.ApplyPreset("Interest", AutoCharmPickerHelper.PresetInterest);
                    string status = Localization.F("t1.autopick.preset_applied", Localization.T("t1.autopick.p_interest"), AutoCharmPickerHelper.PresetInterest.Length);
                    SetStatus(status, 3.5f); Tab1RuntimeController.ShowToast(status, 2.6f);
                }
                GUILayout.Space(4f);
                if (GUILayout.Button(Localization.C("t1.autopick.p_ticket", "t1.autopick.p_ticket_tip"), _buttonStyle, GUILayout.Height(25f), GUILayout.ExpandWidth(true)))
                {
                    AutoCharmPickerHelper.ApplyPreset("Ticket", AutoCharmPickerHelper.PresetTicket);
                    string status = Localization.F("t1.autopick.preset_applied", Localization.T("t1.autopick.p_ticket"), AutoCharmPickerHelper.PresetTicket.Length);
                    SetStatus(status, 3.5f); Tab1RuntimeController.ShowToast(status, 2.6f);
                }
                GUILayout.Space(4f);
                if (GUILayout.Button(Localization.T("btn.clear"), _dangerButtonStyle, GUILayout.Width(64f), GUILayout.Height(25f)))
                { AutoCharmPickerHelper.ClearWhitelist(); SetStatus("Whitelist cleared"); }
                GUILayout.EndHorizontal();
            });

            // Read once per pass, outside the cards, so the header count and both lists below work
            // on the same list instance.
            List<PowerupScript.Identifier> whitelist = AutoCharmPickerHelper.GetWhitelist();
            string presetLabel = ModConfig.AutoPickPresetName != null ? ModConfig.AutoPickPresetName.Value : "Custom";
            DrawCategoryCard(Localization.F("t1.autopick.list_card", whitelist.Count, presetLabel), () =>
            {
                // Returning inside the lambda is safe because DrawCategoryCard still closes its
                // vertical group after the lambda returns.
                if (whitelist.Count == 0) { GUILayout.Label(Localization.T("t1.autopick.list_empty"), _mutedLabelStyle); return; }
                _autoPickWhitelistScroll = GUILayout.BeginScrollView(_autoPickWhitelistScroll, GUILayout.Height(140f));
                for (int i = 0; i < whitelist.Count; i++)
                {
                    PowerupScript.Identifier id = whitelist[i];
                    GUILayout.BeginHorizontal();
                    GUILayout.Label($"#{i + 1}  {AutoCharmPickerHelper.GetCharmDisplayName(id)} ({id})", _labelStyle, GUILayout.ExpandWidth(true));
                    // Up is disabled on the first row and Down on the last. After any move or
                    // removal, the row's horizontal group is closed and the loop stops, because
                    // later indexes have shifted; EndScrollView below still runs, and the new
                    // order is drawn on the next pass.
                    GUI.enabled = i > 0;
                    if (GUILayout.Button("▲", _buttonStyle, GUILayout.Width(30f), GUILayout.Height(22f))) { AutoCharmPickerHelper.MoveUp(i); GUILayout.EndHorizontal(); break; }
                    GUI.enabled = i < whitelist.Count - 1;
                    if (GUILayout.Button("▼", _buttonStyle, GUILayout.Width(30f), GUILayout.Height(22f))) { AutoCharmPickerHelper.MoveDown(i); GUILayout.EndHorizontal(); break; }
                    GUI.enabled = true; GUILayout.Space(3f);
                    if (GUILayout.Button("×", _dangerButtonStyle, GUILayout.Width(30f), GUILayout.Height(22f))) { AutoCharmPickerHelper.RemoveAt(i); GUILayout.EndHorizontal(); break; }
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndScrollView();
            });

            DrawCategoryCard(Localization.T("t1.autopick.add_card"), () =>
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.T("t2.phone.search"), _labelStyle, GUILayout.Width(54f));
                _autoPickSearchQuery = GUILayout.TextField(_autoPickSearchQuery ?? "", _textFieldStyle, GUILayout.ExpandWidth(true), GUILayout.Height(24f));
                GUILayout.Space(4f);
                if (GUILayout.Button(Localization.T("btn.clear"), _buttonStyle, GUILayout.Width(60f), GUILayout.Height(24f))) _autoPickSearchQuery = "";
                GUILayout.EndHorizontal();
                GUILayout.Space(4f);

                // An empty catalog is shown as the not-in-run message.
                List<AutoCharmPickerHelper.CharmCatalogEntry> catalog = AutoCharmPickerHelper.GetCharmCatalog();
                if (catalog.Count == 0) { GUILayout.Label(Localization.T("common.not_in_run"), _mutedLabelStyle); return; }
                // The query is trimmed and lower-cased, then matched ordinally against each
                // entry's SearchKey. An empty query shows every entry.
                string query = (_autoPickSearchQuery ?? "").Trim().ToLowerInvariant();
                _autoPickCatalogScroll = GUILayout.BeginScrollView(_autoPickCatalogScroll, GUILayout.Height(155f));
                int shown = 0;
                for (int i = 0; i < catalog.Count; i++)
                {
                    AutoCharmPickerHelper.CharmCatalogEntry e = catalog[i];
                    if (!string.IsNullOrEmpty(query) && e.SearchKey.IndexOf(query, StringComparison.Ordinal) < 0) continue;
                    shown++;
                    // Entries already in the whitelist get a tag and a disabled Add button, so the
                    // same id is not added twice from this list.
                    bool already = whitelist.Contains(e.Id);
                    GUILayout.BeginHorizontal();
                    string tag = already ? Localization.T("t1.autopick.added_tag") : "";
                    GUILayout.Label($"[{e.CategoryTag}] {e.DisplayName}{tag}", _labelStyle, GUILayout.ExpandWidth(true));
                    GUI.enabled = !already;
                    if (GUILayout.Button(Localization.T("t1.autopick.add_btn"), _primaryButtonStyle, GUILayout.Width(72f), GUILayout.Height(22f))) AutoCharmPickerHelper.AddToWhitelist(e.Id);
                    GUI.enabled = true;
                    GUILayout.EndHorizontal();
                }
                // shown counts the entries that passed the filter; zero gives the no-match line.
                if (shown == 0) GUILayout.Label(Localization.T("t3.charm.no_match"), _mutedLabelStyle);
                GUILayout.EndScrollView();
            });
        }

        /// <summary>
        /// Camera, large-number and HUD options. Sub-controls appear only while their parent toggle
        /// is on.
        /// </summary>
        private void DrawTab1DisplayCameraHud()
        {
            DrawCategoryCard(Localization.T("t1.cam.card"), () =>
            {
                ModConfig.SkipCameraTransitions.Value = GUILayout.Toggle(ModConfig.SkipCameraTransitions.Value, Localization.C("t1.cam.skip", "t1.cam.skip_tip"), _toggleStyle);
                ModConfig.DisableCameraShake.Value    = GUILayout.Toggle(ModConfig.DisableCameraShake.Value,    Localization.C("t1.cam.noshake", "t1.cam.noshake_tip"), _toggleStyle);
                ModConfig.OverrideFov.Value           = GUILayout.Toggle(ModConfig.OverrideFov.Value,           Localization.C("t1.cam.fov_on", "t1.cam.fov_on_tip"), _toggleStyle);
                if (ModConfig.OverrideFov.Value)
                {
                    GUILayout.Space(2f);
                    // FOV range 45..110, stored as whole degrees, with reset to 60.
                    DrawSliderRow(
                        Localization.T("t1.cam.fov_val"), "t1.cam.fov_on_tip",
                        ModConfig.CustomFov.Value, 45f, 110f, 60f,
                        v => $"{Mathf.RoundToInt(v)}°",
                        v => ModConfig.CustomFov.Value = Mathf.Round(v)
                    );
                }
            });

            DrawCategoryCard(Localization.T("t1.num.card"), () =>
            {
                ModConfig.FormatLargeNumbers.Value = GUILayout.Toggle(ModConfig.FormatLargeNumbers.Value, Localization.C("t1.num.enable", "t1.num.enable_tip"), _toggleStyle);
                if (ModConfig.FormatLargeNumbers.Value)
                {
                    GUILayout.Space(3f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(Localization.T("t1.num.style"), _mutedLabelStyle, GUILayout.Width(105f));
                    // idx copies the loop index because one for-loop variable is shared by all
                    // lambdas made in the loop. The copy lets each button write its own index.
                    for (int i = 0; i < UnitStyleKeys.Length; i++)
                    {
                        int idx = i;
                        DrawOptionButton(new GUIContent(Localization.T(UnitStyleKeys[i])), ModConfig.LargeNumberUnitStyle.Value == idx, () => ModConfig.LargeNumberUnitStyle.Value = idx);
                        if (i < UnitStyleKeys.Length - 1) GUILayout.Space(6f);
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.Space(3f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(Localization.T("t1.num.thresh"), _mutedLabelStyle, GUILayout.Width(105f));
                    for (int i = 0; i < ThresholdKeys.Length; i++)
                    {
                        int idx = i;
                        DrawOptionButton(new GUIContent(Localization.T(ThresholdKeys[i])), ModConfig.LargeNumberThresholdMode.Value == idx, () => ModConfig.LargeNumberThresholdMode.Value = idx);
                        if (i < ThresholdKeys.Length - 1) GUILayout.Space(4f);
                    }
                    GUILayout.EndHorizontal();

                    // A fixed sample value is run through the formatter with the current settings.
                    // If the formatter declines it, the preview shows scientific notation with
                    // four decimals instead.
                    BigInteger sample = BigInteger.Parse("1234567890000000", CultureInfo.InvariantCulture);
                    string previewText = LargeNumberFormatter.TryFormatBigInteger(sample, out string previewStr) ? previewStr : sample.ToString("E4");
                    GUILayout.Label(Localization.F("t1.num.preview", previewText), _mutedLabelStyle);
                }
            });

            DrawCategoryCard(Localization.T("t1.hud.card"), () =>
            {
                ModConfig.ShowMiniHud.Value = GUILayout.Toggle(ModConfig.ShowMiniHud.Value, Localization.C("t1.hud.mini_on", "t1.hud.mini_on_tip"), _toggleStyle);
                if (ModConfig.ShowMiniHud.Value)
                {
                    GUILayout.Space(3f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(Localization.T("t1.hud.pos"), _mutedLabelStyle, GUILayout.Width(90f));
                    // The mini HUD and the quick bar use the same corner labels, but each stores
                    // into its own config entry.
                    for (int i = 0; i < CornerKeys.Length; i++)
                    {
                        int idx = i;
                        DrawOptionButton(new GUIContent(Localization.T(CornerKeys[i])), ModConfig.MiniHudCorner.Value == idx, () => ModConfig.MiniHudCorner.Value = idx);
                        if (i < CornerKeys.Length - 1) GUILayout.Space(4f);
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    ModConfig.MiniHudShow666AndSpins.Value    = GUILayout.Toggle(ModConfig.MiniHudShow666AndSpins.Value, Localization.T("t1.hud.s666"), _toggleStyle);
                    ModConfig.MiniHudShowSymbolRates.Value    = GUILayout.Toggle(ModConfig.MiniHudShowSymbolRates.Value, Localization.T("t1.hud.ssym"), _toggleStyle);
                    ModConfig.MiniHudShowBattery.Value        = GUILayout.Toggle(ModConfig.MiniHudShowBattery.Value,     Localization.T("t1.hud.sbat"), _toggleStyle);
                    GUILayout.EndHorizontal();
                }

                DrawSubSeparator();
                ModConfig.ShowQuickBar.Value = GUILayout.Toggle(ModConfig.ShowQuickBar.Value, Localization.C("t1.hud.qb_on", "t1.hud.qb_on_tip"), _toggleStyle);
                if (ModConfig.ShowQuickBar.Value)
                {
                    GUILayout.Space(3f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(Localization.T("t1.hud.qb_pos"), _mutedLabelStyle, GUILayout.Width(90f));
                    for (int i = 0; i < CornerKeys.Length; i++)
                    {
                        int idx = i;
                        DrawOptionButton(new GUIContent(Localization.T(CornerKeys[i])), ModConfig.QuickBarCorner.Value == idx, () => ModConfig.QuickBarCorner.Value = idx);
                        if (i < CornerKeys.Length - 1) GUILayout.Space(4f);
                    }
                    GUILayout.EndHorizontal();
                }
            });
        }

        /// <summary>
        /// Copies the current run state to the clipboard as JSON and reports how many equipped and
        /// drawer items were exported.
        /// </summary>
        private void DrawTab1ExportCardOnly()
        {
            DrawCategoryCard(Localization.T("t1.exp.card"), () =>
            {
                if (GUILayout.Button(Localization.C("t1.exp.btn", "t1.exp.tip"), _primaryButtonStyle, GUILayout.Height(30f)))
                {
                    RunStateExporter.ExportCurrentStateToClipboard(out int eq, out int dr);
                    string status = $"JSON copied (Equipped: {eq} / Drawer: {dr})";
                    SetStatus(status, 3.5f); Tab1RuntimeController.ShowToast(status, 2.6f);
                }
            });
        }

        /// <summary>
        /// Phone options, a reservation for each phone slot, and a filterable ability list with a
        /// detail panel.
        /// </summary>
        private void DrawPhonePickerCard()
        {
            DrawCategoryCard(Localization.T("t2.phone.card"), () =>
            {
                GUILayout.Label(Localization.T("t2.phone.opt_banner"), _mildBannerStyle);
                GUILayout.Space(3f);
                ModConfig.FreePhoneReroll.Value = GUILayout.Toggle(ModConfig.FreePhoneReroll.Value, Localization.C("t2.phone.free", "t2.phone.free_tip"), _toggleStyle);
                ModConfig.DiaryWorksInDrawer.Value = GUILayout.Toggle(ModConfig.DiaryWorksInDrawer.Value, Localization.C("t2.phone.diary", "t2.phone.diary_tip"), _toggleStyle);
                // The diary status line appears only in a running game with the option on.
                if (ModConfig.DiaryWorksInDrawer.Value && GameplayData.Instance != null)
                    GUILayout.Label(Localization.T(Tab2MildCheatHelper.IsDearDiaryInDrawer() ? "t2.phone.diary_yes" : "t2.phone.diary_no"), _mutedLabelStyle);
                ModConfig.EnablePhoneOverridePatch.Value = GUILayout.Toggle(ModConfig.EnablePhoneOverridePatch.Value, Localization.C("t2.phone.override_en", "t2.phone.override_en_tip"), _toggleStyle);

                DrawSubSeparator();
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.T("t2.phone.pick_title"), _labelStyle, GUILayout.ExpandWidth(true));
                if (GUILayout.Button(Localization.T(_showPhonePicker ? "t2.phone.close_list" : "t2.phone.open_list"), _buttonStyle, GUILayout.Width(145f), GUILayout.Height(24f))) _showPhonePicker = !_showPhonePicker;
                GUILayout.EndHorizontal();
                GUILayout.Space(3f);

                GUILayout.BeginHorizontal();
                // Four slot buttons for ReservedPhoneSlots indexes 0..3. A trailing " *" marks a
                // slot holding anything other than the -1 value. Choosing a slot also opens the
                // list.
                for (int i = 0; i < 4; i++)
                {
                    int slotIdx = i;
                    bool hasReserve = Tab2MildCheatHelper.ReservedPhoneSlots[i] != (AbilityScript.Identifier)(-1);
                    string lbl = Localization.F("t2.phone.slot", i + 1) + (hasReserve ? " *" : "");
                    DrawOptionButton(new GUIContent(lbl), _selectedPhoneSlot == slotIdx, () => { _selectedPhoneSlot = slotIdx; _showPhonePicker = true; });
                    if (i < 3) GUILayout.Space(4f);
                }
                GUILayout.EndHorizontal();

                // Shows the reservation of the selected slot by display name.
                string currentName = Tab2MildCheatHelper.GetAbilityDisplayName(Tab2MildCheatHelper.ReservedPhoneSlots[_selectedPhoneSlot]);
                GUILayout.Label(Localization.F("t2.phone.slot_cur", _selectedPhoneSlot + 1, currentName), _mutedLabelStyle);
                GUILayout.Space(2f);
                GUILayout.BeginHorizontal();
                // Passes the -1 value, the same value the slot buttons treat as empty, for the
                // selected slot, and shows the helper's reply as status.
                if (GUILayout.Button(Localization.T("t2.phone.slot_rand"), _buttonStyle, GUILayout.Height(24f)))
                    SetStatus(Tab2MildCheatHelper.ApplyPhoneAbilitySlot(_selectedPhoneSlot, (AbilityScript.Identifier)(-1)));
                GUILayout.Space(4f);
                if (GUILayout.Button(Localization.T("t2.phone.clear_all"), _buttonStyle, GUILayout.Height(24f)))
                { Tab2MildCheatHelper.ClearAllPhoneReservations(); SetStatus("Phone reservations cleared"); }
                GUILayout.Space(4f);
                // The reroll button is active only while the phone UI is enabled and free rerolls
                // are on.
                bool canReroll = PhoneUiScript.IsEnabled() && ModConfig.FreePhoneReroll.Value;
                GUI.enabled = canReroll;
                if (GUILayout.Button(Localization.C("t2.phone.reroll_now", "t2.phone.reroll_now_tip"), _primaryButtonStyle, GUILayout.Height(24f)))
                    SetStatus(Tab2MildCheatHelper.ForceFreePhoneRerollNow());
                GUI.enabled = true;
                GUILayout.EndHorizontal();

                if (_showPhonePicker)
                {
                    GUILayout.Space(4f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(Localization.T("t2.phone.search"), _mutedLabelStyle, GUILayout.Width(54f));
                    _phoneSearchQuery = GUILayout.TextField(_phoneSearchQuery ?? "", _textFieldStyle, GUILayout.ExpandWidth(true), GUILayout.Height(24f));
                    if (GUILayout.Button(Localization.T("btn.clear"), _buttonStyle, GUILayout.Width(58f), GUILayout.Height(24f))) _phoneSearchQuery = "";
                    GUILayout.EndHorizontal();

                    GUILayout.Space(2f);
                    GUILayout.BeginHorizontal();
                    // Category filter: 1 keeps NORMAL, 2 keeps LUCKY, 3 keeps GREED and 0 keeps
                    // all.
                    DrawOptionButton(new GUIContent(Localization.T("cat.all")), _phoneCategoryFilter == 0, () => _phoneCategoryFilter = 0); GUILayout.Space(3f);
                    DrawOptionButton(new GUIContent(Localization.T("cat.normal")),  _phoneCategoryFilter == 1, () => _phoneCategoryFilter = 1); GUILayout.Space(3f);
                    DrawOptionButton(new GUIContent("666"),                         _phoneCategoryFilter == 2, () => _phoneCategoryFilter = 2); GUILayout.Space(3f);
                    DrawOptionButton(new GUIContent("999"),                         _phoneCategoryFilter == 3, () => _phoneCategoryFilter = 3);
                    GUILayout.EndHorizontal();

                    GUILayout.Space(2f);
                    GUILayout.BeginHorizontal();
                    // Effect filter: values 1 to 4 compare the first meta field with "sym",
                    // "mult", "econ" or "util", and 0 keeps all.
                    DrawOptionButton(new GUIContent(Localization.T("t2.phone.tag_all")),  _phoneEffectFilter == 0, () => _phoneEffectFilter = 0); GUILayout.Space(3f);
                    DrawOptionButton(new GUIContent(Localization.T("t2.phone.tag_sym")),  _phoneEffectFilter == 1, () => _phoneEffectFilter = 1); GUILayout.Space(3f);
                    DrawOptionButton(new GUIContent(Localization.T("t2.phone.tag_mult")), _phoneEffectFilter == 2, () => _phoneEffectFilter = 2); GUILayout.Space(3f);
                    DrawOptionButton(new GUIContent(Localization.T("t2.phone.tag_econ")), _phoneEffectFilter == 3, () => _phoneEffectFilter = 3); GUILayout.Space(3f);
                    DrawOptionButton(new GUIContent(Localization.T("t2.phone.tag_util")), _phoneEffectFilter == 4, () => _phoneEffectFilter = 4);
                    GUILayout.EndHorizontal();
                    GUILayout.Space(4f);

                    List<AbilityScript> validAbilities = Tab2MildCheatHelper.GetAllValidAbilities();
                    // The early return happens after every group opened so far has been closed, so
                    // the card still ends cleanly.
                    if (validAbilities.Count == 0) { GUILayout.Label(Localization.T("common.not_in_run"), _mutedLabelStyle); return; }

                    // Cleared at the start of Repaint and set again below when a drawn row
                    // contains the mouse. During Layout the previous Repaint's value is kept.
                    if (Event.current.type == EventType.Repaint) _hoveredPhoneAbility = (AbilityScript.Identifier)(-1);
                    _phoneListScroll = GUILayout.BeginScrollView(_phoneListScroll, GUILayout.Height(155f));

                    string query = (_phoneSearchQuery ?? "").Trim();
                    foreach (AbilityScript ability in validAbilities)
                    {
                        AbilityScript.Category cat = ability.CategoryGet();
                        if (_phoneCategoryFilter == 1 && cat != AbilityScript.Category.NORMAL) continue;
                        if (_phoneCategoryFilter == 2 && cat != AbilityScript.Category.LUCKY)  continue;
                        if (_phoneCategoryFilter == 3 && cat != AbilityScript.Category.GREED)  continue;
                        AbilityScript.Identifier id = ability.IdentifierGet();
                        var meta = Tab2MildCheatHelper.GetAbilityShortMeta(id, cat);
                        if (_phoneEffectFilter == 1 && meta.EffectTag != "sym")  continue;
                        if (_phoneEffectFilter == 2 && meta.EffectTag != "mult") continue;
                        if (_phoneEffectFilter == 3 && meta.EffectTag != "econ") continue;
                        if (_phoneEffectFilter == 4 && meta.EffectTag != "util") continue;

                        // The search ignores case. An ability is kept if the query appears in
                        // either meta label, its display name, its full description or its
                        // identifier text.
                        if (!string.IsNullOrEmpty(query))
                        {
                            string displayName = Tab2MildCheatHelper.GetAbilityDisplayName(id);
                            string desc = Tab2MildCheatHelper.GetAbilityFullDescription(id);
                            if (meta.TypeStr.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0 &&
                                meta.BriefDesc.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0 &&
                                displayName.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0 &&
                                desc.IndexOf(query, StringComparison.OrdinalIgnoreCase)       < 0 &&
                                id.ToString().IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0) continue;
                        }

                        // With the override patch on, rows highlight the ability reserved for the
                        // selected slot and a click applies it. With the patch off, a click only
                        // changes the previewed ability.
                        bool autoApply = ModConfig.EnablePhoneOverridePatch != null && ModConfig.EnablePhoneOverridePatch.Value;
                        bool selected  = autoApply ? Tab2MildCheatHelper.ReservedPhoneSlots[_selectedPhoneSlot] == id : _previewPhoneAbility == id;
                        if (GUILayout.Button($"[{meta.TypeStr}] {meta.BriefDesc}", selected ? _selectedOptionStyle : _buttonStyle, GUILayout.Height(23f)))
                        {
                            _previewPhoneAbility = id;
                            if (autoApply) { string applyStatus = Tab2MildCheatHelper.ApplyPhoneAbilitySlot(_selectedPhoneSlot, id); SetStatus(applyStatus); Tab1RuntimeController.ShowToast(applyStatus, 2.2f); }
                        }
                        if (Event.current.type == EventType.Repaint)
                            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition)) _hoveredPhoneAbility = id;
                    }
                    GUILayout.EndScrollView();

                    // The detail panel shows the hovered ability first, then the last clicked one,
                    // then the slot's reservation. If all three are -1, it shows the empty text.
                    AbilityScript.Identifier detailId = _hoveredPhoneAbility != (AbilityScript.Identifier)(-1) ? _hoveredPhoneAbility
                                                       : _previewPhoneAbility != (AbilityScript.Identifier)(-1) ? _previewPhoneAbility
                                                       : Tab2MildCheatHelper.ReservedPhoneSlots[_selectedPhoneSlot];
                    GUILayout.Space(4f);
                    GUILayout.BeginVertical(_tooltipBoxStyle);
                    GUILayout.Label("■ " + Localization.T("t2.phone.detail_title"), _categoryHeaderStyle);
                    if (detailId != (AbilityScript.Identifier)(-1))
                    {
                        // When the lookup returns null, the name and description are still shown,
                        // with dashes for category and rarity.
                        AbilityScript ability = AbilityScript.AbilityGet(detailId);
                        string catJp = ability != null ? Tab2MildCheatHelper.GetAbilityCategoryJp(ability.CategoryGet()) : "-";
                        string rarity = ability != null ? ability.RarityGet().ToString() : "-";
                        string displayName = Tab2MildCheatHelper.GetAbilityDisplayName(detailId);
                        string desc = Tab2MildCheatHelper.GetAbilityFullDescription(detailId);
                        GUILayout.Label($"[{catJp} / {rarity}] {displayName}  ({detailId})", _labelStyle);
                        GUILayout.Space(2f);
                        GUILayout.Label(desc, _mutedLabelStyle);
                    }
                    else GUILayout.Label(Localization.T("t2.phone.detail_empty"), _mutedLabelStyle);
                    GUILayout.EndVertical();
                }
            });
        }

        /// <summary>
        /// Language, menu key, input blocking, UI scale, font size and window reset.
        /// </summary>
        private void DrawMenuSettingsCard()
        {
            DrawCategoryCard(Localization.T("t1.ui.card"), () =>
            {
                string mode = ModConfig.LanguageMode != null ? (ModConfig.LanguageMode.Value ?? "Auto") : "Auto";
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.CText(Localization.F("t1.ui.lang_row", Localization.CurrentLanguage), "t1.ui.lang_tip"), _labelStyle, GUILayout.ExpandWidth(true));
                DrawOptionButton(new GUIContent(Localization.T("lang.auto"), Localization.T("t1.ui.lang_tip")),     string.Equals(mode, "Auto",     StringComparison.OrdinalIgnoreCase), () => SetLanguageMode("Auto"));
                GUILayout.Space(4f);
                DrawOptionButton(new GUIContent("English", Localization.T("t1.ui.lang_tip")),                       string.Equals(mode, "English",  StringComparison.OrdinalIgnoreCase), () => SetLanguageMode("English"));
                GUILayout.Space(4f);
                DrawOptionButton(new GUIContent("日本語",  Localization.T("t1.ui.lang_tip")),                       string.Equals(mode, "Japanese", StringComparison.OrdinalIgnoreCase), () => SetLanguageMode("Japanese"));
                GUILayout.EndHorizontal();

                DrawSubSeparator();
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.F("t1.ui.menukey", ModConfig.MenuToggleKey.Value), _labelStyle, GUILayout.ExpandWidth(true));
                // The menu key capture uses its own waiting label, because Backspace and Delete
                // are bound as keys for it rather than clearing it.
                if (GUILayout.Button(_rebindTarget == RebindTarget.MenuToggle ? Localization.T("btn.wait_key_esc") : Localization.T("btn.change_key"), _buttonStyle, GUILayout.Width(175f), GUILayout.Height(25f)))
                    _rebindTarget = _rebindTarget == RebindTarget.MenuToggle ? RebindTarget.None : RebindTarget.MenuToggle;
                GUILayout.EndHorizontal();

                GUILayout.Space(3f);
                bool curBlock = ModConfig.BlockGameInputWhenOpen.Value;
                bool newBlock = GUILayout.Toggle(curBlock, Localization.C("t1.ui.block", "t1.ui.block_tip"), _toggleStyle);
                // Turning blocking off re-enables a disabled EventSystem at once instead of
                // waiting for the menu to close. Turning it on is picked up by
                // EnforceUnlockedCursor on the next frame.
                if (newBlock != curBlock)
                {
                    ModConfig.BlockGameInputWhenOpen.Value = newBlock;
                    if (!newBlock) RestoreEventSystem();
                }

                DrawSubSeparator();
                // Snaps to 0.05 steps: 1.13 becomes round(22.6) / 20 = 1.15.
                DrawSliderRow(Localization.T("t1.ui.scale"), null, ModConfig.UiScale.Value, 0.8f, 1.5f, 1f,
                    v => v.ToString("0.00", CultureInfo.InvariantCulture) + "x",
                    v => ModConfig.UiScale.Value = Mathf.Round(v * 20f) / 20f);

                GUILayout.Space(2f);
                // The font size is stored as a whole number clamped to 11..22, and EnsureStyles
                // rebuilds the styles when it changes.
                DrawSliderRow(Localization.F("t1.ui.fontsize", JapaneseFontHelper.LoadedFontSummary), null,
                    ModConfig.FontSize.Value, 11f, 22f, 14f,
                    v => $"{Mathf.RoundToInt(v)}px",
                    v => ModConfig.FontSize.Value = Mathf.Clamp(Mathf.RoundToInt(v), 11, 22));

                GUILayout.Space(3f);
                GUILayout.BeginHorizontal();
                GUILayout.Label(Localization.F("t1.ui.wininfo", Mathf.RoundToInt(_windowRect.x), Mathf.RoundToInt(_windowRect.y), Mathf.RoundToInt(_windowRect.width), Mathf.RoundToInt(_windowRect.height)), _mutedLabelStyle, GUILayout.ExpandWidth(true));
                // Resets the window to 740x660, centered with a margin of at least 20 units, then
                // saves it. ClampWindowToScreen on the next frame pulls it in if the screen is
                // smaller.
                if (GUILayout.Button(Localization.T("t1.ui.winreset"), _buttonStyle, GUILayout.Width(145f), GUILayout.Height(24f)))
                {
                    float scale = GetUiScale();
                    float lw = Screen.width / scale, lh = Screen.height / scale;
                    _windowRect.width = 740f; _windowRect.height = 660f;
                    _windowRect.x = Mathf.Max(20f, (lw - _windowRect.width) * 0.5f);
                    _windowRect.y = Mathf.Max(20f, (lh - _windowRect.height) * 0.5f);
                    SaveWindowRectIfChanged();
                    SetStatus("Window position & size reset", 3.5f);
                }
                GUILayout.EndHorizontal();
            });
        }

        /// <summary>
        /// Has the same effect as the language bar buttons, plus a status line with the requested
        /// mode and the resolved language.
        /// </summary>
        private void SetLanguageMode(string mode)
        {
            ModConfig.LanguageMode.Value = mode;
            Localization.InvalidateCache();
            _stylesInitialized = false;
            SetStatus($"Language: {mode} ({Localization.CurrentLanguage})", 3.5f);
        }

        /// <summary>
        /// The footer shows whether input is blocked and the current speed multiplier, with the
        /// config file name on the right.
        /// </summary>
        private void DrawFooter()
        {
            DrawSeparator();
            GUILayout.BeginHorizontal(GUILayout.Height(20f));
            string blockMark = Localization.T(IsBlockingGameInput ? "footer.block_on" : "footer.block_off");
            string spdMark   = "";
            float  spdVal    = ModConfig.SlotSpeedMultiplier != null ? ModConfig.SlotSpeedMultiplier.Value : 1f;
            spdMark = "  |  " + Localization.F("footer.speed", spdVal.ToString("0.0", CultureInfo.InvariantCulture));
            GUILayout.Label(blockMark + spdMark, _mutedLabelStyle);
            GUILayout.FlexibleSpace();
            GUILayout.Label("com.cloverpit.qol.cfg   ", _mutedLabelStyle);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Opens a boxed group, draws the header and a separator, runs the content, then closes the
        /// group. A return inside the content still lets the group close.
        /// </summary>
        private void DrawCategoryCard(string header, Action drawContent)
        {
            GUILayout.BeginVertical(_cardStyle);
            GUILayout.Label("■ " + header, _categoryHeaderStyle);
            DrawSubSeparator();
            drawContent?.Invoke();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// The value label shows currentValue, which is the value before any change made this pass.
        /// onChanged fires only for moves over 0.001 and for the reset button. Callers apply
        /// snapping inside onChanged, so the reset value goes through the same rounding.
        /// </summary>
        private void DrawSliderRow(string label, string tooltipKey, float currentValue, float min, float max, float defaultValue, Func<float, string> valueFormatter, Action<float> onChanged)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(string.IsNullOrEmpty(tooltipKey) ? new GUIContent(label) : Localization.CText(label, tooltipKey), _labelStyle, GUILayout.Width(175f));
            float newValue = GUILayout.HorizontalSlider(currentValue, min, max, GUILayout.ExpandWidth(true), GUILayout.Height(22f));
            if (Mathf.Abs(newValue - currentValue) > 0.001f) onChanged?.Invoke(newValue);
            GUILayout.Space(8f);
            GUILayout.Label(valueFormatter(currentValue), _valueLabelStyle, GUILayout.Width(60f));
            GUILayout.Space(4f);
            if (GUILayout.Button(Localization.T("btn.reset"), _buttonStyle, GUILayout.Width(68f), GUILayout.Height(23f))) onChanged?.Invoke(defaultValue);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// A selected option uses the highlighted style. A click runs the action, and a null action
        /// is skipped.
        /// </summary>
        private void DrawOptionButton(GUIContent content, bool selected, Action onClick)
        {
            GUIStyle style = selected ? _selectedOptionStyle : _buttonStyle;
            if (GUILayout.Button(content, style, GUILayout.Height(25f), GUILayout.ExpandWidth(true)))
                onClick?.Invoke();
        }

        /// <summary>
        /// A full-width one-unit strip with 3 units of space above and below. The texture is drawn
        /// only if it already exists.
        /// </summary>
        private void DrawSeparator()
        {
            GUILayout.Space(3f);
            Rect r = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
            if (_texSeparator != null) GUI.DrawTexture(r, _texSeparator);
            GUILayout.Space(3f);
        }

        /// <summary>
        /// A lighter sub-separator with 2 units of space above and 4 below.
        /// </summary>
        private void DrawSubSeparator()
        {
            GUILayout.Space(2f);
            Rect r = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
            if (_texSubSeparator != null) GUI.DrawTexture(r, _texSubSeparator);
            GUILayout.Space(4f);
        }

        /// <summary>
        /// Returns early on most frames and rebuilds only when the flag is cleared or when the font
        /// size, the language or the textures have changed. Sizes derived from fontSize have
        /// floors: at size 11 the subtitle is max(10, 9) = 10.
        /// </summary>
        private void EnsureStyles()
        {
            int fontSize = ModConfig.FontSize != null ? ModConfig.FontSize.Value : 14;
            bool isJapanese = Localization.IsJapanese;
            if (_stylesInitialized && _styledFontSize == fontSize && _styledIsJapanese == isJapanese && _texWindowBg != null) return;

            // The font comes from the helper for this size and language. The textures must exist
            // before the styles reference them.
            Font uiFont = JapaneseFontHelper.EnsureFont(fontSize, isJapanese, Plugin.Log);
            EnsureTextures();

            _windowStyle = new GUIStyle(GUI.skin.window) { font = uiFont, fontSize = fontSize, padding = new RectOffset(14, 14, 10, 10), border = new RectOffset(4, 4, 4, 4) };
            SetAllStateBackgrounds(_windowStyle, _texWindowBg, new Color(0.95f, 0.97f, 1f));

            _titleStyle = new GUIStyle(GUI.skin.label) { font = uiFont, fontSize = fontSize + 3, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, margin = new RectOffset(0,0,0,0), padding = new RectOffset(0,0,0,0) };
            _titleStyle.normal.textColor = new Color(0.96f, 0.98f, 1f);

            _subtitleStyle = new GUIStyle(GUI.skin.label) { font = uiFont, fontSize = Mathf.Max(10, fontSize - 2), alignment = TextAnchor.MiddleLeft, margin = new RectOffset(0,0,0,0), padding = new RectOffset(0,0,0,0) };
            _subtitleStyle.normal.textColor = new Color(0.66f, 0.74f, 0.86f);

            _safeBarStyle = new GUIStyle(GUI.skin.box) { font = uiFont, fontSize = Mathf.Max(11, fontSize - 1), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(8,8,2,2), margin = new RectOffset(0,0,0,0) };
            SetAllStateBackgrounds(_safeBarStyle, _texSafeBarBg, new Color(0.55f, 0.98f, 0.72f));

            _qolBannerStyle   = CreateBannerStyle(uiFont, fontSize, _texQolBannerBg,   new Color(0.62f, 0.92f, 1f));
            _mildBannerStyle  = CreateBannerStyle(uiFont, fontSize, _texMildBannerBg,  new Color(1f, 0.88f, 0.56f));
            _heavyBannerStyle = CreateBannerStyle(uiFont, fontSize, _texHeavyBannerBg, new Color(1f, 0.66f, 0.68f));

            _tooltipBoxStyle = new GUIStyle(GUI.skin.box) { font = uiFont, fontSize = Mathf.Max(11, fontSize - 2), wordWrap = true, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(8,8,4,4), margin = new RectOffset(0,0,2,2) };
            SetAllStateBackgrounds(_tooltipBoxStyle, _texTooltipBg, new Color(0.84f, 0.90f, 0.98f));

            _categoryHeaderStyle = new GUIStyle(GUI.skin.label) { font = uiFont, fontSize = fontSize, fontStyle = FontStyle.Bold, wordWrap = true, margin = new RectOffset(0,0,0,0), padding = new RectOffset(0,0,0,0) };
            _categoryHeaderStyle.normal.textColor = new Color(0.54f, 0.82f, 1f);

            _cardStyle = new GUIStyle(GUI.skin.box) { font = uiFont, fontSize = fontSize, padding = new RectOffset(11,11,8,9), margin = new RectOffset(0,0,2,5) };
            SetAllStateBackgrounds(_cardStyle, _texCardBg, Color.white);

            _subTabBarStyle = new GUIStyle(GUI.skin.box) { padding = new RectOffset(5,5,3,3), margin = new RectOffset(0,0,0,2) };
            SetAllStateBackgrounds(_subTabBarStyle, _texSubTabBarBg, Color.white);

            _subTabNormalStyle = new GUIStyle(GUI.skin.button) { font = uiFont, fontSize = Mathf.Max(11, fontSize - 1), fontStyle = FontStyle.Normal, alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6,6,2,2) };
            _subTabNormalStyle.normal.background = _texSubTabNormal; _subTabNormalStyle.normal.textColor = new Color(0.76f, 0.82f, 0.9f);
            _subTabNormalStyle.hover.background = _texTabHover; _subTabNormalStyle.hover.textColor = Color.white;
            _subTabNormalStyle.active.background = _texSubTabActive; _subTabNormalStyle.active.textColor = Color.white;

            // A copy takes its values at construction, so it must be made after the source style's
            // fields are set.
            _subTabActiveStyle = new GUIStyle(_subTabNormalStyle) { fontStyle = FontStyle.Bold };
            SetAllStateBackgrounds(_subTabActiveStyle, _texSubTabActive, new Color(0.95f, 0.99f, 1f));

            _labelStyle = new GUIStyle(GUI.skin.label) { font = uiFont, fontSize = fontSize, wordWrap = true, alignment = TextAnchor.MiddleLeft };
            _labelStyle.normal.textColor = new Color(0.93f, 0.95f, 0.98f);

            _valueLabelStyle = new GUIStyle(_labelStyle) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight };
            _valueLabelStyle.normal.textColor = new Color(0.55f, 0.9f, 1f);

            _mutedLabelStyle = new GUIStyle(GUI.skin.label) { font = uiFont, fontSize = Mathf.Max(10, fontSize - 1), wordWrap = true, alignment = TextAnchor.MiddleLeft };
            _mutedLabelStyle.normal.textColor = new Color(0.7f, 0.76f, 0.85f);

            _badgeStyle = new GUIStyle(GUI.skin.box) { font = uiFont, fontSize = Mathf.Max(10, fontSize - 1), alignment = TextAnchor.MiddleCenter, padding = new RectOffset(10,10,3,3) };
            SetAllStateBackgrounds(_badgeStyle, _texHeaderBg, new Color(0.84f, 0.92f, 1f));

            _tabNormalStyle = new GUIStyle(GUI.skin.button) { font = uiFont, fontSize = fontSize, fontStyle = FontStyle.Normal, alignment = TextAnchor.MiddleCenter };
            _tabNormalStyle.normal.background = _texTabNormal; _tabNormalStyle.normal.textColor = new Color(0.78f, 0.83f, 0.91f);
            _tabNormalStyle.hover.background = _texTabHover; _tabNormalStyle.hover.textColor = Color.white;
            _tabNormalStyle.active.background = _texTabActive; _tabNormalStyle.active.textColor = Color.white;

            _tabActiveStyle = new GUIStyle(_tabNormalStyle) { fontStyle = FontStyle.Bold };
            SetAllStateBackgrounds(_tabActiveStyle, _texTabActive, Color.white);

            _sidebarStyle = new GUIStyle(GUI.skin.box) { padding = new RectOffset(8,8,8,8), margin = new RectOffset(0,0,0,0) };
            SetAllStateBackgrounds(_sidebarStyle, _texSidebarBg, Color.white);

            _sidebarTitleStyle = new GUIStyle(GUI.skin.label) { font = uiFont, fontSize = Mathf.Max(10, fontSize - 2), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(4,4,2,2) };
            _sidebarTitleStyle.normal.textColor = new Color(0.56f, 0.72f, 0.92f);

            _sidebarBtnNormalStyle = new GUIStyle(GUI.skin.button) { font = uiFont, fontSize = fontSize, fontStyle = FontStyle.Normal, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(10,8,4,4), margin = new RectOffset(0,0,0,0) };
            _sidebarBtnNormalStyle.normal.background = _texTabNormal; _sidebarBtnNormalStyle.normal.textColor = new Color(0.8f, 0.85f, 0.93f);
            _sidebarBtnNormalStyle.hover.background = _texTabHover; _sidebarBtnNormalStyle.hover.textColor = Color.white;
            _sidebarBtnNormalStyle.active.background = _texTabActive; _sidebarBtnNormalStyle.active.textColor = Color.white;

            _sidebarBtnActiveStyle = new GUIStyle(_sidebarBtnNormalStyle) { fontStyle = FontStyle.Bold };
            SetAllStateBackgrounds(_sidebarBtnActiveStyle, _texTabActive, Color.white);

            _buttonStyle = new GUIStyle(GUI.skin.button) { font = uiFont, fontSize = Mathf.Max(11, fontSize - 1), alignment = TextAnchor.MiddleCenter, padding = new RectOffset(7,7,2,2) };
            _buttonStyle.normal.background = _texButtonNormal; _buttonStyle.normal.textColor = new Color(0.94f, 0.96f, 0.99f);
            _buttonStyle.hover.background = _texButtonHover; _buttonStyle.hover.textColor = Color.white;
            _buttonStyle.active.background = _texButtonActive; _buttonStyle.active.textColor = Color.white;

            _primaryButtonStyle = new GUIStyle(_buttonStyle) { fontSize = fontSize, fontStyle = FontStyle.Bold };
            _primaryButtonStyle.normal.background = _texPrimaryBtnNormal; _primaryButtonStyle.normal.textColor = Color.white;
            _primaryButtonStyle.hover.background  = _texPrimaryBtnHover;  _primaryButtonStyle.hover.textColor  = Color.white;
            _primaryButtonStyle.active.background = _texTabActive;        _primaryButtonStyle.active.textColor = Color.white;

            // Takes the primary style's font and colors and swaps only the background textures.
            _presetTestButtonStyle = new GUIStyle(_primaryButtonStyle);
            _presetTestButtonStyle.normal.background = _texPresetTestNormal;
            _presetTestButtonStyle.hover.background  = _texPresetTestHover;
            _presetTestButtonStyle.active.background = _texPresetTestHover;

            _dangerButtonStyle = new GUIStyle(_buttonStyle) { fontStyle = FontStyle.Bold };
            _dangerButtonStyle.normal.background = _texDangerNormal; _dangerButtonStyle.normal.textColor = Color.white;
            _dangerButtonStyle.hover.background = _texDangerHover; _dangerButtonStyle.hover.textColor = Color.white;
            _dangerButtonStyle.active.background = _texDangerHover; _dangerButtonStyle.active.textColor = Color.white;

            _selectedOptionStyle = new GUIStyle(_buttonStyle) { fontStyle = FontStyle.Bold };
            SetAllStateBackgrounds(_selectedOptionStyle, _texTabActive, Color.white);

            _closeButtonStyle = new GUIStyle(_buttonStyle) { fontSize = fontSize + 2, fontStyle = FontStyle.Bold };
            _closeButtonStyle.normal.background = _texCloseNormal;
            _closeButtonStyle.hover.background = _texCloseHover;
            _closeButtonStyle.active.background = _texCloseHover;

            // The toggle keeps the skin's check box graphics; only its text colors change, with
            // the on states in accent blue.
            _toggleStyle = new GUIStyle(GUI.skin.toggle) { font = uiFont, fontSize = fontSize, wordWrap = true, alignment = TextAnchor.MiddleLeft };
            _toggleStyle.normal.textColor  = new Color(0.92f, 0.95f, 0.98f);
            _toggleStyle.onNormal.textColor = new Color(0.55f, 0.9f, 1f);
            _toggleStyle.hover.textColor   = Color.white;
            _toggleStyle.onHover.textColor  = Color.white;

            _statusBoxStyle = new GUIStyle(GUI.skin.box) { font = uiFont, fontSize = Mathf.Max(11, fontSize - 1), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(10,10,4,4), wordWrap = true };
            SetAllStateBackgrounds(_statusBoxStyle, _texStatusBg, new Color(0.68f, 0.96f, 0.78f));

            _resizeGripStyle = new GUIStyle(GUI.skin.label) { font = uiFont, fontSize = 12, alignment = TextAnchor.LowerRight, padding = new RectOffset(0,2,0,1) };
            _resizeGripStyle.normal.textColor = new Color(0.62f, 0.76f, 0.96f, 0.85f);

            _textFieldStyle = new GUIStyle(GUI.skin.textField) { font = uiFont, fontSize = Mathf.Max(11, fontSize - 1), alignment = TextAnchor.MiddleLeft, padding = new RectOffset(6,6,3,3) };
            SetAllStateBackgrounds(_textFieldStyle, _texInputBg, new Color(0.95f, 0.97f, 1f));

            // The cache keys are recorded only after every style has been built.
            _styledFontSize = fontSize; _styledIsJapanese = isJapanese; _stylesInitialized = true;
        }

        /// <summary>
        /// Shared builder for the three banner kinds, which differ only in background and text
        /// color.
        /// </summary>
        private static GUIStyle CreateBannerStyle(Font uiFont, int fontSize, Texture2D bg, Color textColor)
        {
            GUIStyle style = new GUIStyle(GUI.skin.box) { font = uiFont, fontSize = Mathf.Max(10, fontSize - 2), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(8,8,3,3), margin = new RectOffset(0,0,0,1), wordWrap = true };
            SetAllStateBackgrounds(style, bg, textColor);
            return style;
        }

        /// <summary>
        /// Guarded by the window background, which is created first, so the textures are built once
        /// per object until they are destroyed.
        /// </summary>
        private void EnsureTextures()
        {
            if (_texWindowBg != null) return;
            _texWindowBg    = CreateSolidTexture(new Color(0.07f, 0.09f, 0.13f, 0.95f));
            _texBackdrop    = CreateSolidTexture(new Color(0f, 0f, 0f, 0.72f));
            _texSidebarBg   = CreateSolidTexture(new Color(0.05f, 0.07f, 0.10f, 0.96f));
            _texWhite       = CreateSolidTexture(Color.white);
            _texCardBg      = CreateSolidTexture(new Color(0.12f, 0.15f, 0.21f, 0.88f));
            _texHeaderBg    = CreateSolidTexture(new Color(0.16f, 0.21f, 0.29f, 0.9f));
            _texSafeBarBg   = CreateSolidTexture(new Color(0.08f, 0.26f, 0.17f, 0.94f));
            _texQolBannerBg   = CreateSolidTexture(new Color(0.09f, 0.21f, 0.30f, 0.86f));
            _texMildBannerBg  = CreateSolidTexture(new Color(0.28f, 0.22f, 0.09f, 0.86f));
            _texHeavyBannerBg = CreateSolidTexture(new Color(0.30f, 0.11f, 0.14f, 0.86f));
            _texTooltipBg   = CreateSolidTexture(new Color(0.09f, 0.12f, 0.18f, 0.94f));
            _texTabNormal      = CreateSolidTexture(new Color(0.15f, 0.18f, 0.25f, 0.88f));
            _texTabHover       = CreateSolidTexture(new Color(0.22f, 0.28f, 0.39f, 0.94f));
            _texTabActive      = CreateSolidTexture(new Color(0.16f, 0.44f, 0.84f, 0.96f));
            _texTabAccentBar   = CreateSolidTexture(new Color(0.45f, 0.84f, 1f, 1f));
            _texSubTabBarBg    = CreateSolidTexture(new Color(0.09f, 0.11f, 0.16f, 0.9f));
            _texSubTabNormal   = CreateSolidTexture(new Color(0.15f, 0.19f, 0.27f, 0.8f));
            _texSubTabActive   = CreateSolidTexture(new Color(0.20f, 0.50f, 0.78f, 0.96f));
            _texButtonNormal      = CreateSolidTexture(new Color(0.21f, 0.25f, 0.34f, 0.92f));
            _texButtonHover       = CreateSolidTexture(new Color(0.28f, 0.35f, 0.48f, 0.96f));
            _texButtonActive      = CreateSolidTexture(new Color(0.16f, 0.38f, 0.70f, 0.98f));
            _texPrimaryBtnNormal  = CreateSolidTexture(new Color(0.16f, 0.45f, 0.76f, 0.94f));
            _texPrimaryBtnHover   = CreateSolidTexture(new Color(0.22f, 0.54f, 0.88f, 0.98f));
            _texPresetTestNormal  = CreateSolidTexture(new Color(0.42f, 0.26f, 0.64f, 0.94f));
            _texPresetTestHover   = CreateSolidTexture(new Color(0.52f, 0.34f, 0.78f, 0.98f));
            _texDangerNormal      = CreateSolidTexture(new Color(0.62f, 0.20f, 0.24f, 0.94f));
            _texDangerHover       = CreateSolidTexture(new Color(0.78f, 0.26f, 0.30f, 0.98f));
            _texCloseNormal       = CreateSolidTexture(new Color(0.55f, 0.18f, 0.22f, 0.92f));
            _texCloseHover        = CreateSolidTexture(new Color(0.76f, 0.24f, 0.28f, 0.98f));
            _texSeparator    = CreateSolidTexture(new Color(0.36f, 0.44f, 0.58f, 0.7f));
            _texSubSeparator = CreateSolidTexture(new Color(0.32f, 0.40f, 0.54f, 0.48f));
            _texStatusBg     = CreateSolidTexture(new Color(0.1f, 0.28f, 0.2f, 0.9f));
            _texInputBg      = CreateSolidTexture(new Color(0.06f, 0.08f, 0.12f, 0.96f));
        }

        /// <summary>
        /// A 1x1 RGBA texture with no mipmaps. HideAndDontSave keeps it out of the hierarchy and
        /// out of unused-asset unloading, so it lives until DestroyTex destroys it.
        /// </summary>
        private static Texture2D CreateSolidTexture(Color color)
        {
            Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            tex.hideFlags = HideFlags.HideAndDontSave;
            tex.SetPixel(0, 0, color); tex.Apply(); return tex;
        }

        /// <summary>
        /// Sets the background for all eight states but the text color only for normal, hover,
        /// active and focused. The on states keep the text color copied from the source style.
        /// </summary>
        private static void SetAllStateBackgrounds(GUIStyle style, Texture2D tex, Color textColor)
        {
            style.normal.background = tex; style.hover.background = tex; style.active.background = tex;
            style.focused.background = tex; style.onNormal.background = tex; style.onHover.background = tex;
            style.onActive.background = tex; style.onFocused.background = tex;
            style.normal.textColor = textColor; style.hover.textColor = textColor;
            style.active.textColor = textColor; style.focused.textColor = textColor;
        }

        /// <summary>
        /// Destroys every texture EnsureTextures created. Nulling the fields lets EnsureTextures
        /// rebuild them if styles are requested again.
        /// </summary>
        private void DisposeTextures()
        {
            DestroyTex(ref _texWindowBg); DestroyTex(ref _texBackdrop); DestroyTex(ref _texSidebarBg);
            DestroyTex(ref _texWhite); DestroyTex(ref _texCardBg); DestroyTex(ref _texHeaderBg); DestroyTex(ref _texSafeBarBg);
            DestroyTex(ref _texQolBannerBg); DestroyTex(ref _texMildBannerBg); DestroyTex(ref _texHeavyBannerBg);
            DestroyTex(ref _texTooltipBg); DestroyTex(ref _texTabNormal); DestroyTex(ref _texTabHover);
            DestroyTex(ref _texTabActive); DestroyTex(ref _texTabAccentBar);
            DestroyTex(ref _texSubTabBarBg); DestroyTex(ref _texSubTabNormal); DestroyTex(ref _texSubTabActive);
            DestroyTex(ref _texButtonNormal); DestroyTex(ref _texButtonHover); DestroyTex(ref _texButtonActive);
            DestroyTex(ref _texPrimaryBtnNormal); DestroyTex(ref _texPrimaryBtnHover);
            DestroyTex(ref _texPresetTestNormal); DestroyTex(ref _texPresetTestHover);
            DestroyTex(ref _texDangerNormal); DestroyTex(ref _texDangerHover);
            DestroyTex(ref _texCloseNormal); DestroyTex(ref _texCloseHover);
            DestroyTex(ref _texSeparator); DestroyTex(ref _texSubSeparator);
            DestroyTex(ref _texStatusBg); DestroyTex(ref _texInputBg);
        }

        /// <summary>
        /// ref lets the method null the caller's field itself after Object.Destroy.
        /// </summary>
        private static void DestroyTex(ref Texture2D tex)
        {
            if (tex != null) { UnityEngine.Object.Destroy(tex); tex = null; }
        }
    }
}
