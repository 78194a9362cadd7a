// Runs the plug-in in the stand-in host and prints the log and what the menu draws.
using System;
using System.IO;
using UnityEngine;

// Every log line from any source is echoed to the console, so the plug-in's own messages appear
// between the screen dumps below.
BepInEx.Logging.ManualLogSource.Listener = line => Console.WriteLine("[log] " + line);
// Each run gets a new folder under the temp path, so no config or save file from an earlier run is
// read back.
Host.Start(Path.Combine(Path.GetTempPath(), "qol-example-" + Guid.NewGuid().ToString("N")));

// This prints only what the last Repaint pass drew, because Host.Frame clears IMGUIHost.Drawn just
// before that pass.
void Show(string title) { Console.WriteLine("== " + title); Console.WriteLine(Host.Screen()); }

Host.Frame();
Show("frame 1, menu closed (quick bar)");
Host.Press(KeyCode.F1);
Show("F1: menu open");
Host.Click("日本語");
Show("language: Japanese");
Host.Click("English");
Host.Click("Comfort");
Show("Comfort preset");
Host.Press(KeyCode.F1);
Host.Press(KeyCode.F2);
Console.WriteLine("== F2 speed x" + CloverPitAllInOne.Config.ModConfig.SlotSpeedMultiplier.Value);
Host.Press(KeyCode.F3);
Console.WriteLine($"== F3 repay: coins {GameplayData.CoinsGet()}, deposit {GameplayData.DepositGet()}");
Host.Press(KeyCode.F3);
Console.WriteLine($"== F3 again: coins {GameplayData.CoinsGet()}, deposit {GameplayData.DepositGet()}");
new Steamworks.Data.Leaderboard().SubmitScoreAsync(1000);
Console.WriteLine("== Steam leaderboard submit: scores sent " + Steamworks.Data.Leaderboard.SentScores.Count);
for (int i = 0; i < 5; i++) Host.Frame();
Show("final frame");
