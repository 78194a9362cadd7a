// Starts each test from a new process-like state: statics of the plug-in and the stand-ins are
// reset, patches removed, and the host run again in a new temporary folder.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using CloverPitAllInOne;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Clears shared global state before each test and then boots the host; because that state is
/// static, the assembly attribute above turns off parallel test runs.
/// </summary>
public static class Fresh
{
    public static Plugin Start(Action<string> beforeStart = null, params string[] otherPlugins)
    {
        new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
        // Destroy runs OnDisable and OnDestroy and removes the object from GameObject.All, so the
        // loop works on a copy of the list.
        foreach (var go in GameObject.All.ToArray()) UnityEngine.Object.Destroy(go);
        Coroutine.Running.Clear();
        BepInEx.Bootstrap.Chainloader.PluginInfos.Clear();
        var asm = typeof(Plugin).Assembly;
        foreach (var name in new[] { "CloverPitAllInOne.Plugin", "CloverPitAllInOne.Patches.PatchManager", "CloverPitAllInOne.Features.AutoCharmPickerHelper",
                     "CloverPitAllInOne.Features.ModCompatibilityDetector", "CloverPitAllInOne.Features.DebtBulkRepayHelper" })
            ResetStatics(asm.GetType(name));
        CloverPitAllInOne.UI.Localization.InvalidateCache();
        PowerupScript.list_EquippedNormal.Clear();
        PowerupScript.array_InDrawer = new PowerupScript[4];
        // A fresh GUID per call gives each test its own root, so files from one test cannot be
        // read by the next.
        string root = Path.Combine(Path.GetTempPath(), "qol-tests-" + Guid.NewGuid().ToString("N"));
        // The callback gets the config path before Host.Start, so a file written there already
        // exists when the plug-in starts.
        beforeStart?.Invoke(Path.Combine(root, "BepInEx", "config", Plugin.PluginGuid + ".cfg"));
        return Host.Start(root, otherPlugins);
    }

    /// <summary>
    /// Constants are skipped, readonly collections are emptied through a parameterless Clear if
    /// their type has one, readonly arrays are left alone, and writable bool fields and properties
    /// become false; fields of other types keep their values.
    /// </summary>
    private static void ResetStatics(Type t)
    {
        foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
        {
            if (f.IsLiteral) continue;
            if (f.IsInitOnly) { if (!f.FieldType.IsArray) f.FieldType.GetMethod("Clear", Type.EmptyTypes)?.Invoke(f.GetValue(null), null); continue; }
            if (f.FieldType == typeof(bool)) f.SetValue(null, false);
        }
        foreach (var p in t.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (p.PropertyType == typeof(bool) && p.SetMethod != null) p.SetValue(null, false);
    }

    /// <summary>Writes a config file the plug-in reads at Awake.</summary>
    public static Action<string> Config(string text) => path =>
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    };
}
