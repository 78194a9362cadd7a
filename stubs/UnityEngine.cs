// Stand-in for the UnityEngine runtime that the game's host gives the plug-in: objects, components,
// time, input, screen and cursor, with only the members the plug-in calls. A host program drives it
// (see example/): it creates GameObjects, advances Time, presses keys and runs the frame methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the Unity runtime members the plug-in uses, so a host can create GameObjects, run
    /// their message methods by reflection, step coroutines and set time, input, screen and cursor
    /// state by hand.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        /// <summary>
        /// Destroys at once and runs OnDisable and OnDestroy straight away, whereas Unity delays
        /// destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject go) go.DestroyComponents();
        }

        public static void DontDestroyOnLoad(Object target) { }

        // Like Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        /// <summary>Every live GameObject, in creation order, so a host can run their frame methods.</summary>
        public static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();
        public bool activeSelf = true;
        public Transform transform = new Transform();

        public GameObject(string name) { this.name = name; All.Add(this); }

        public IReadOnlyList<Component> Components => _components;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            _components.Add(c);
            c.CallMessage("Awake");
            if (c is Behaviour b && b.enabled) b.CallMessage("OnEnable");
            return c;
        }

        /// <summary>
        /// Only stores the flag here; Unity also runs OnEnable or OnDisable on the object's enabled
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        internal void DestroyComponents()
        {
            All.Remove(this);
            foreach (var c in _components.ToArray())
            {
                if (c is Behaviour b && b.enabled) c.CallMessage("OnDisable");
                c.CallMessage("OnDestroy");
                c.destroyed = true;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject != null ? gameObject.transform : null;

        /// <summary>Calls a Unity message method (Awake, Start, Update, OnGUI, ...) when the class declares one.</summary>
        public bool CallMessage(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return true; }
            }
            return false;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                CallMessage(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Coroutines in start order; a host steps each once a frame with Coroutine.StepAll.</summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            Coroutine.Running.Add(c);
            return c;
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localEulerAngles;
    }

    public class Camera : Behaviour { public float fieldOfView = 60f; }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour { public float volume = 1f; }

    public sealed class Coroutine
    {
        public static readonly List<Coroutine> Running = new List<Coroutine>();
        internal System.Collections.IEnumerator routine;
        internal MonoBehaviour owner;

        /// <summary>Advances every running coroutine by one step, as Unity does once per frame.</summary>
        public static void StepAll()
        {
            // Yielded values are ignored, so a yielded wait or nested routine lasts one step here,
            // unlike Unity, which waits on it.
            foreach (var c in Running.ToArray())
                if (c.owner == null || !c.routine.MoveNext()) Running.Remove(c);
        }
    }

    public static class Time
    {
        public static float unscaledTime;
        public static float unscaledDeltaTime;
        public static float deltaTime;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, LeftCommand = 310
    }

    public static class Input
    {
        /// <summary>Keys a host presses for the current frame; it clears them after the frame.</summary>
        public static readonly HashSet<KeyCode> KeysDownThisFrame = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode key) => KeysDownThisFrame.Contains(key);
        public static bool GetKey(KeyCode key) => KeysHeld.Contains(key) || KeysDownThisFrame.Contains(key);
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState = CursorLockMode.None;
    }

    public enum SystemLanguage { English = 10, Japanese = 22, Unknown = 42 }

    public static class Application
    {
        /// <summary>
        /// Taken from the process UI culture and limited to Japanese or English, while Unity
        /// reports the operating system's language from its full list.
        /// </summary>
        public static SystemLanguage systemLanguage =
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? SystemLanguage.Japanese : SystemLanguage.English;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Quaternion { public static Quaternion identity => new Quaternion(); }

    public struct Matrix4x4
    {
        public Vector3 scale;
        /// <summary>
        /// Keeps only the scale and drops position and rotation, unlike Unity, which builds the
        /// full transform matrix.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4 { scale = s };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public static Rect zero => new Rect(0f, 0f, 0f, 0f);
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
    }

    public static class Mathf
    {
        public static float Abs(float v) => Math.Abs(v);
        public static float Clamp(float v, float min, float max) => v < min ? min : (v > max ? max : v);
        public static int Clamp(int v, int min, int max) => v < min ? min : (v > max ? max : v);
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Round(float v) => MathF.Round(v);
        public static int RoundToInt(float v) => (int)MathF.Round(v);
    }

    public class Texture : Object { }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;
        private readonly int _width;
        /// <summary>
        /// Format and mip-map flag are ignored, and Apply does nothing, whereas Unity uploads the
        /// pixels to the GPU on Apply.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { _width = width; _pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color c) => _pixels[y * _width + x] = c;
        public void Apply() { }
    }

    public class Font : Object
    {
        /// <summary>The OS fonts a host says are installed; none by default.</summary>
        public static readonly List<string> InstalledFontNames = new List<string>();
        public int fontSize;
        public static string[] GetOSInstalledFontNames() => InstalledFontNames.ToArray();
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font { name = fontnames[0], fontSize = size };
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current;
    }
}
