// Each test starts the plug-in through the example host, as the chainloader would, and drives
// it by keys, clicks and game calls.
using System.IO;
using System.Linq;
using System.Numerics;
using CloverPitAllInOne;
using CloverPitAllInOne.Config;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the plug-in end to end: each test rebuilds state with Fresh.Start and a config text from
/// Cfg, then acts through key presses, clicks on drawn labels, direct game calls or extra frames,
/// and checks config values, game data, drawn text, log history or files.
/// </summary>
public class PluginTests
{
    /// <summary>
    /// Language is fixed to English so labels such as Overview and Comfort match, and each
    /// argument's lines go under its own section; an empty argument leaves that section empty.
    /// </summary>
    private static string Cfg(string qol = "", string ui = "", string fun = "", string safety = "") =>
        $"[UI]\nLanguage = English\n{ui}\n[QoL]\n{qol}\n[Fun]\n{fun}\n[Safety]\n{safety}\n";

    [Fact]
    public void Start_AppliesPatchesAndCreatesHost_ButStandsDownBesideAllInOne()
    {
        Fresh.Start(Fresh.Config(Cfg()));
        Assert.Contains(BepInEx.Logging.ManualLogSource.History, l => l.Contains("awake") && l.Contains("English"));
        Assert.Contains(GameObject.All, g => g.name == "CloverPitQoL_Host");
        Assert.True(File.Exists(Path.Combine(BepInEx.Paths.ConfigPath, Plugin.PluginGuid + ".cfg")));

        // The second start passes no config and names the all-in-one plug-in as installed, so the
        // same process is expected to skip creating the host object.
        Fresh.Start(null, Plugin.AllInOneGuid);
        Assert.True(Plugin.IsAutoDisabledByAllInOne);
        Assert.DoesNotContain(GameObject.All, g => g.name == "CloverPitQoL_Host");
    }

    [Fact]
    public void F1_OpensMenu_AndLanguageButtonsSwitchAndSaveTheLanguage()
    {
        Fresh.Start(Fresh.Config(Cfg()));
        // One frame with the menu closed shows that the Presets label is not drawn before F1.
        Host.Frame();
        Assert.DoesNotContain(IMGUIHost.Drawn, d => d.Text == "Presets" || d.Text == "■ Presets");
        Host.Press(KeyCode.F1);
        Assert.Contains(IMGUIHost.Drawn, d => d.Text.Contains("Overview"));
        Assert.True(Host.Click("日本語"));
        // After the click, a further frame is drawn so the next draw uses the new language, and
        // the config file must already hold it.
        Host.Frame();
        Assert.Contains(IMGUIHost.Drawn, d => d.Text.Contains("概要"));
        Assert.Contains("Language = Japanese", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, Plugin.PluginGuid + ".cfg")));
        Host.Press(KeyCode.F1);
        Assert.DoesNotContain(IMGUIHost.Drawn, d => d.Text.Contains("概要"));
    }

    [Fact]
    public void PresetButton_TurnsOnTheComfortSettings()
    {
        Fresh.Start(Fresh.Config(Cfg()));
        Host.Press(KeyCode.F1);
        // Click returns true only when a drawn control with that label was found and pressed.
        Assert.True(Host.Click("Comfort"));
        Assert.True(ModConfig.FormatLargeNumbers.Value);
    }

    [Fact]
    public void F2_TogglesSlotSpeed_WhichSpeedsTheGamesTransitions()
    {
        Fresh.Start(Fresh.Config(Cfg()));
        Host.Press(KeyCode.F2);
        // The game's mapped transition speed follows the multiplier: 4 at 1x and 12 at 3x, that is
        // 4 times 3.
        Assert.Equal(3f, ModConfig.SlotSpeedMultiplier.Value);
        Assert.Equal(12f, Panik.Data.SettingsData.TransitionSpeedMapped_Get());
        Host.Press(KeyCode.F2);
        Assert.Equal(1f, ModConfig.SlotSpeedMultiplier.Value);
        Assert.Equal(4f, Panik.Data.SettingsData.TransitionSpeedMapped_Get());
    }

    [Fact]
    public void F3_RepaysInTwoStages_FirstKeepingASpin()
    {
        Fresh.Start(Fresh.Config(Cfg()));
        // The first press is expected to leave 10 coins for a spin, with the deposit at 490; the
        // second press empties the purse.
        Host.Press(KeyCode.F3);
        Assert.Equal(10, GameplayData.CoinsGet());
        Assert.Equal(490, GameplayData.DepositGet());
        Host.Press(KeyCode.F3);
        Assert.Equal(0, GameplayData.CoinsGet());
    }

    [Fact]
    public void F3_ClearingDebtDirectly_StopsOneCoinShort()
    {
        Fresh.Start(Fresh.Config(Cfg()));
        // With 5000 coins two presses take the deposit to 1000; when the spin cost is raised to
        // the whole 5000 purse, a single press stops at 999, one short.
        GameplayData.Instance.coins = 5000;
        Host.Press(KeyCode.F3);
        Host.Press(KeyCode.F3);
        Assert.Equal(1000, GameplayData.DepositGet());
        Fresh.Start(Fresh.Config(Cfg()));
        GameplayData.Instance.coins = 5000;
        GameplayData.Instance.spinCost = 5000;
        Host.Press(KeyCode.F3);
        Assert.Equal(999, GameplayData.DepositGet());
    }

    [Fact]
    public void ConflictingMod_SkipsItsModules()
    {
        // The second argument names another plug-in id, so the FOV module is expected to stand
        // down and the camera keeps the stub's default of 60.
        Fresh.Start(Fresh.Config(Cfg("OverrideFov = true\nCustomFov = 90")), "x.camera.tweaks");
        Host.Frame();
        Assert.Equal(60f, CameraGame.instance.myCamera.fieldOfView);
        Assert.Contains(BepInEx.Logging.ManualLogSource.History, l => l.Contains("[Compat]"));
    }

    [Fact]
    public void FovOverride_SetsTheCameraEveryFrame()
    {
        Fresh.Start(Fresh.Config(Cfg("OverrideFov = true\nCustomFov = 90")));
        Host.Frame();
        Assert.Equal(90f, CameraGame.instance.myCamera.fieldOfView);
    }

    [Fact]
    public void CameraShakeAndTransitions_AreRemoved()
    {
        Fresh.Start(Fresh.Config(Cfg("DisableCameraShake = true\nSkipCameraTransitions = true")));
        // A shake of 5 is started and one frame is drawn; the z angle must then still be 0, and a
        // non-instant move to the ATM must be done as instant.
        CameraGame.instance.Shake(5f);
        Host.Frame();
        Assert.Equal(0f, CameraGame.instance.transform.localEulerAngles.z);
        CameraController.SetPosition(CameraController.PositionKind.ATM, false, 1f);
        Assert.True(CameraController.LastInstant);
    }

    [Fact]
    public void LargeNumbers_AreFormattedWithUnits_OnlyFromTheThreshold()
    {
        Fresh.Start(Fresh.Config(Cfg(ui: "FormatLargeNumbers = true\nLargeNumberThresholdMode = 1")));
        // With threshold mode 1, 2,500,000 must show with the M unit rather than in exponent form,
        // 999 stays plain, and 999,999,999 rounds up into the next unit as 1B.
        string big = new BigInteger(2500000).ToStringSmart();
        Assert.NotEqual("2.5e+6", big);
        Assert.Contains("M", big);
        Assert.Equal("999", new BigInteger(999).ToStringSmart());
        Assert.Equal("1B", 999999999d.ToStringSmart());
    }

    [Fact]
    public void AtmButton_RunsTheBulkRepay_WhenHooked()
    {
        Fresh.Start(Fresh.Config(Cfg("ApplyBulkRepayToAtmButton = true")));
        // Pressing the ATM's own deposit button must give the same first-stage result as F3,
        // leaving 10 coins.
        ATMScript.instance.DepositButtonPress();
        Assert.Equal(10, GameplayData.CoinsGet());
    }

    [Fact]
    public void RoundStart_BacksUpTheSaveFiles()
    {
        Fresh.Start(Fresh.Config(Cfg("AutoBackupSaveOnRoundStart = true")));
        GameplayMaster.instance.RoundStart();
        // Single also asserts that exactly one backup folder was made, named after debt level 1
        // and the round-start event.
        var dir = Directory.GetDirectories(Path.Combine(Panik.PlatformDataMaster.CommonPath, "ModBackups")).Single();
        Assert.EndsWith("_Debt1_RoundStart", dir);
        Assert.True(File.Exists(Path.Combine(dir, "GameData.json")));
    }

    [Fact]
    public void Phone_FreeRerollDiaryAndReservedChoices()
    {
        Fresh.Start(Fresh.Config(Cfg(fun: "FreePhoneReroll = true\nDiaryWorksInDrawer = true\nEnablePhoneOverridePatch = true")));
        PowerupScript.array_InDrawer[1] = PowerupScript.GetPowerup_Quick(PowerupScript.Identifier.DearDiary);
        // Tab2MildCheatHelper is not among the types Fresh resets, so the test clears the reserved
        // slot itself at the end.
        CloverPitAllInOne.Features.Tab2MildCheatHelper.ReservedPhoneSlots[3] = AbilityScript.Identifier.Luna999;
        PhoneUiScript.instance.Open();
        // Opening the phone must still offer four abilities, with the reserved Luna999 in slot 3,
        // while Dear Diary works from drawer slot 1.
        Assert.Equal(4, GameplayData.Instance._phone_AbilitiesToPick.Count);
        Assert.Equal(AbilityScript.Identifier.Luna999, GameplayData.Instance._phone_AbilitiesToPick[3]);
        CloverPitAllInOne.Features.Tab2MildCheatHelper.ForceFreePhoneRerollNow();
        Assert.Equal(10, GameplayData.Instance.cloverTickets);
        CloverPitAllInOne.Features.Tab2MildCheatHelper.ReservedPhoneSlots[3] = AbilityScript.Identifier.NONE;
    }

    [Fact]
    public void MemoryPack_IsAcceptedWithoutAsking()
    {
        Fresh.Start(Fresh.Config(Cfg("AutoAcceptMemoryPackDeal = true")));
        MemoryPackDealUI.instance.StartDeal();
        // Three frames are given for the deal to be accepted, after which no dialogue or deal may
        // be running and the deposit is 500.
        for (int i = 0; i < 3; i++) Host.Frame();
        Assert.False(DialogueScript.IsEnabled());
        Assert.False(MemoryPackDealUI.IsDealRunnning());
        Assert.Equal(500, GameplayData.DepositGet());
    }

    [Fact]
    public void AutoInterest_AndAutoSpin_RunFromFrames()
    {
        Fresh.Start(Fresh.Config(Cfg("AutoCollectInterest = true\nAutoSpinEnabled = true")));
        // Interest of 7 is set and the machine is put in the payment state, so one frame must both
        // collect it, giving 507 coins, and start auto-spinning.
        GameplayData.Instance.interestEarned = 7;
        SlotMachineScript.instance.state = SlotMachineScript.State.ShopPayment;
        Host.Frame();
        Assert.Equal(507, GameplayData.CoinsGet());
        Assert.True(SlotMachineScript.instance.IsAutoSpinning());
    }

    [Fact]
    public void UltraFast_FinishesASpinInOneFrame_AndHidesItsEffects()
    {
        Fresh.Start(Fresh.Config(Cfg("UltraFastSlotMode = true\nHideSlotCoinEffects = true\nHideSlotPatternIcons = true")));
        // SpinsDoneInRound is static, so it is reset here before the spin.
        GameplayData.SpinsDoneInRound = 0;
        SlotMachineScript.instance.Spin();
        Host.Frame();
        Assert.Equal(1, SlotMachineScript.instance.spinsFinished);
        Assert.Equal("", SlotMachineScript.instance.winText);
        Assert.Equal(0, SlotMachineScript.instance.specialPatterns);
        Assert.DoesNotContain(GameObject.All, g => g.name == "Effect Coins");
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void HideSlotScoreTexts_HidesTheFloatingScoreNumber(bool hide)
    {
        Fresh.Start(Fresh.Config(Cfg($"HideSlotScoreTexts = {hide}")));
        GameplayData.SpinsDoneInRound = 0;
        SlotMachineScript.instance.Spin();
        for (int i = 0; i < 8; i++) Host.Frame();
        Assert.Equal(hide ? 0 : 1, SlotMachineScript.instance.floatingScores.Count);
    }

    [Fact]
    public void SkipCharmTriggerPopups_DrainsAWinningSpinsTriggersWithoutPopups()
    {
        Fresh.Start(Fresh.Config(Cfg("SkipCharmTriggerPopups = true")));
        // Fresh empties the equipped list, so exactly the first two known charms are equipped and
        // both must trigger without any popup.
        PowerupScript.list_EquippedNormal.AddRange(PowerupScript.all.Take(2));
        PowerupScript.AceOfSpadesActivations.Clear();
        GameplayData.SpinsDoneInRound = 0;
        SlotMachineScript.instance.Spin();
        for (int i = 0; i < 8; i++) Host.Frame();
        Assert.Equal(2, PowerupScript.AceOfSpadesActivations.Count);
        Assert.Equal(0, PowerupTriggerAnimController.instance.popupsShown);
        Assert.False(PowerupTriggerAnimController.HasAnimations());
    }

    [Fact]
    public void LeaderboardUploads_AreBlocked_AndLogsSuppressed()
    {
        Fresh.Start(Fresh.Config(Cfg("SuppressUnnecessaryLogs = true")));
        Panik.PlatformAPI.UploadedHighscores.Clear();
        Panik.PlatformAPI.Leaderboards_PlayerHighcoreSet_Try(123);
        Assert.Empty(Panik.PlatformAPI.UploadedHighscores);
        // The log must report five active hooks; after that, Steam score submission and console
        // logging are each expected to record nothing.
        Assert.Contains(BepInEx.Logging.ManualLogSource.History, l => l.Contains("(5 hooks active"));
        Steamworks.Data.Leaderboard.SentScores.Clear();
        new Steamworks.Data.Leaderboard().SubmitScoreAsync(123);
        Assert.Empty(Steamworks.Data.Leaderboard.SentScores);
        ConsolePrompt.Lines.Clear();
        ConsolePrompt.Log("noise");
        Assert.Empty(ConsolePrompt.Lines);
    }

    [Fact]
    public void AutoPick_BuysTheFirstListedCharm_InPriorityOrder()
    {
        // Penny is first in the store but Crown is first in the whitelist, so Crown at index 1,
        // costing 4, is bought and its slot set to null.
        Fresh.Start(Fresh.Config(Cfg("AutoPickCharmsEnabled = true\nAutoPickWhitelistIds = Crown,Penny")));
        GameplayMaster.instance.phase = GameplayMaster.GamePhase.Shop;
        StoreCapsuleScript.storePowerups = new[] { PowerupScript.GetPowerup_Quick(PowerupScript.Identifier.Penny), PowerupScript.GetPowerup_Quick(PowerupScript.Identifier.Crown) };
        StoreCapsuleScript.list = new() { new StoreCapsuleScript { cost = 3 }, new StoreCapsuleScript { cost = 4 } };
        Host.Frame();
        Assert.Equal(6, GameplayData.Instance.cloverTickets);
        Assert.Null(StoreCapsuleScript.storePowerups[1]);
    }

    [Fact]
    public void ExportButton_CopiesRunStateJson()
    {
        Fresh.Start(Fresh.Config(Cfg()));
        // The button is clicked without pressing F1 first, and the copied JSON must carry the
        // missing debt as the quoted string 1000.
        Assert.True(Host.Click("JSON"));
        Assert.Contains("\"debtMissing\": \"1000\"", GUIUtility.systemCopyBuffer);
    }
}
