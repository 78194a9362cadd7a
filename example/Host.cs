// The start: does the chainloader's and Unity's part for the plug-in and no more. It sets up a
// game scene from the stand-ins, adds Plugin to a GameObject, calls Awake and Start, then runs
// frames (Update, coroutines, OnGUI and the windows it registers) with scripted keys, mouse drags
// and clicks by label.
using System;
using System.IO;
using System.Linq;
using CloverPitAllInOne;
using UnityEngine;

public static class Host
{
    public static string Root;

    /// <summary>Game scene and save folder, then the plug-in as the chainloader loads it.</summary>
    public static Plugin Start(string root, params string[] otherPluginGuids)
    {
        Root = root;
        Directory.CreateDirectory(root);
        BepInEx.Paths.BepInExRootPath = Path.Combine(root, "BepInEx");
        Panik.PlatformDataMaster.CommonPath = Path.Combine(root, "Common");
        Panik.PlatformDataMaster.GameFolderPath = Path.Combine(root, "Common", "Save");
        Directory.CreateDirectory(Panik.PlatformDataMaster.GameFolderPath);
        File.WriteAllText(Path.Combine(Panik.PlatformDataMaster.GameFolderPath, "GameData.json"), "{\"coins\":100}");

        GameplayData.Instance = new GameplayData { coins = 500, debt = 1000, debtIndex = 1, cloverTickets = 10, spinsLeft = 5, spinCost = 10 };
        var game = new GameObject("Game");
        game.AddComponent<GameplayMaster>();
        game.AddComponent<SlotMachineScript>();
        game.AddComponent<ATMScript>();
        game.AddComponent<PowerupTriggerAnimController>();
        game.AddComponent<MemoryPackDealUI>();
        game.AddComponent<PhoneUiScript>();
        game.AddComponent<ConsolePrompt>();
        new GameObject("Camera").AddComponent<CameraGame>();

        BepInEx.Bootstrap.Chainloader.PluginInfos[Plugin.PluginGuid] = new BepInEx.PluginInfo();
        foreach (var guid in otherPluginGuids) BepInEx.Bootstrap.Chainloader.PluginInfos[guid] = new BepInEx.PluginInfo();
        var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        foreach (var go in GameObject.All.ToArray())
            foreach (var c in go.Components.ToArray()) c.CallMessage("Start");
        return plugin;
    }

    /// <summary>One frame: key presses, Update and LateUpdate, coroutines, then the GUI passes.</summary>
    public static void Frame(KeyCode key = KeyCode.None, string click = null)
    {
        Time.deltaTime = Time.unscaledDeltaTime = 0.1f;
        Time.unscaledTime += 0.1f;
        Input.KeysDownThisFrame.Clear();
        if (key != KeyCode.None) Input.KeysDownThisFrame.Add(key);
        Each("Update");
        Each("LateUpdate");
        Coroutine.StepAll();
        Input.KeysDownThisFrame.Clear();
        IMGUIHost.PendingClick = click;
        IMGUIHost.ClickHandled = false;
        Gui(EventType.Layout);
        if (key != KeyCode.None) Gui(EventType.KeyDown, key: key);
        if (click != null) Gui(EventType.MouseUp);
        IMGUIHost.PendingClick = null;
        IMGUIHost.Drawn.Clear();
        Gui(EventType.Repaint);
    }

    public static void Press(KeyCode key) => Frame(key);
    public static bool Click(string label) { Frame(click: label); return IMGUIHost.ClickHandled; }

    /// <summary>A mouse drag from a point on the screen by an offset, then the mouse-up, then a frame.</summary>
    public static void Drag(Vector2 from, Vector2 by)
    {
        Gui(EventType.MouseDrag, from, by);
        Gui(EventType.MouseUp, from + by);
        Frame();
    }

    public static string Screen() => string.Join(Environment.NewLine, IMGUIHost.Drawn.Select(d => "  " + d));

    private static void Gui(EventType type, Vector2 at = default, Vector2 delta = default, KeyCode key = KeyCode.None)
    {
        Event.current = new Event { type = type, mousePosition = at, delta = delta, keyCode = key };
        Each("OnGUI");
        IMGUIHost.RunWindows();
    }

    private static void Each(string message)
    {
        foreach (var go in GameObject.All.ToArray())
            if (go.activeSelf)
                foreach (var c in go.Components.ToArray())
                    if (!(c is Behaviour b) || (b.enabled && c != null)) c.CallMessage(message);
    }
}
