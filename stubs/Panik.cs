// Stand-in for the game's own engine layer (namespace Panik): the platform API with its leaderboard
// and achievement calls, Steam's upload coroutine (sending through Steamworks.Data.Leaderboard),
// sound, flash screen, pooled spawns, the input layer (Controls), tick state, persistent data and
// save paths. Only the members the plug-in calls, with plain bodies that keep state a host or test
// can read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Panik
{
    public static class PlatformAPI
    {
        public enum AchievementFullGame { DepositOver1M, DepositOver1B, BoughtMemoryPack, RichMy1, RichMy3 }

        public static readonly List<BigInteger> UploadedHighscores = new List<BigInteger>();
        public static int ScoreUploads;
        public static int TopScoreDownloads;
        public static readonly HashSet<AchievementFullGame> Achievements = new HashSet<AchievementFullGame>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Leaderboards_PlayerHighcoreSet_Try(BigInteger score)
        {
            UploadedHighscores.Add(score);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LeaderboardsSync(bool uploadPlayerScore, bool downloadTopScores)
        {
            if (uploadPlayerScore) ScoreUploads++;
            if (downloadTopScores) TopScoreDownloads++;
        }

        public static void AchievementUnlock_FullGame(AchievementFullGame achievement) => Achievements.Add(achievement);
    }

    public static class PlatformAPI_Steam
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerator Leaderboards_UploadPlayerScore()
        {
            yield return null;
            BigInteger score = PlatformAPI.UploadedHighscores.Count > 0 ? PlatformAPI.UploadedHighscores[^1] : BigInteger.Zero;
            new Steamworks.Data.Leaderboard().SubmitScoreAsync((int)BigInteger.Min(score, int.MaxValue));
        }
    }

    public static class Tick
    {
        public static bool IsGameRunning = true;
    }

    public static class TransformExt
    {
        public static void SetLocalZAngle(this Transform t, float angle) => t.localEulerAngles.z = angle;
    }

    public static class Sound
    {
        public class SoundCapsule
        {
            public string name;
            public float volume;
            public AudioSource myAudioSource;
        }

        public static float masterVolume = 1f;
        public static readonly List<SoundCapsule> Played = new List<SoundCapsule>();

        public static SoundCapsule Play(string name, float volume, float pitch)
        {
            var capsule = new SoundCapsule { name = name, volume = volume, myAudioSource = new AudioSource() };
            _ApplyVolumeToSoundCapsule(capsule);
            Played.Add(capsule);
            return capsule;
        }

        public static SoundCapsule Play3D(string name, UnityEngine.Vector3 position, float distance, float volume, float pitch, AudioRolloffMode rolloff) =>
            Play(name, volume, pitch);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _ApplyVolumeToSoundCapsule(SoundCapsule capsule) => capsule.myAudioSource.volume = capsule.volume * masterVolume;
    }

    public class FlashScreen
    {
        public static int Spawned;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FlashScreen SpawnCamera()
        {
            Spawned++;
            return new FlashScreen();
        }
    }

    public static class Spawn
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameObject FromPool(string prefabName, UnityEngine.Vector3 position) =>
            new GameObject(prefabName) { transform = { position = position } };
    }

    /// <summary>The game's input layer: buttons held and axis values are set by the host.</summary>
    public static class Controls
    {
        public class PlayerExt { }
        public enum MouseElement { LeftButton, RightButton, AxisX, AxisY }
        public enum KeyboardElement { Space, Enter, Escape }
        public enum JoystickElement { ButtonA, ButtonB, LeftStickX }
        public enum InputAction { Interact, Back, Spin, CameraX }

        public static readonly HashSet<Enum> Held = new HashSet<Enum>();
        public static readonly HashSet<Enum> PressedThisFrame = new HashSet<Enum>();
        public static readonly HashSet<Enum> ReleasedThisFrame = new HashSet<Enum>();
        public static readonly Dictionary<Enum, float> Axes = new Dictionary<Enum, float>();

        private static float Axis(Enum e) => Axes.TryGetValue(e, out float v) ? v : 0f;

        [MethodImpl(MethodImplOptions.NoInlining)] public static bool MouseButton_PressedGet(PlayerExt p, MouseElement e) => PressedThisFrame.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool MouseButton_ReleasedGet(PlayerExt p, MouseElement e) => ReleasedThisFrame.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool MouseButton_HoldGet(PlayerExt p, MouseElement e) => Held.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static float MouseAxis_ValueGet(PlayerExt p, MouseElement e) => Axis(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static float MouseAxis_ValuePreviousGet(PlayerExt p, MouseElement e) => Axis(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool KeyboardButton_PressedGet(PlayerExt p, KeyboardElement e) => PressedThisFrame.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool KeyboardButton_ReleasedGet(PlayerExt p, KeyboardElement e) => ReleasedThisFrame.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool KeyboardButton_HoldGet(PlayerExt p, KeyboardElement e) => Held.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool JoystickButton_PressedGet(PlayerExt p, JoystickElement e) => PressedThisFrame.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool JoystickButton_ReleasedGet(PlayerExt p, JoystickElement e) => ReleasedThisFrame.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool JoystickButton_HoldGet(PlayerExt p, JoystickElement e) => Held.Contains(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static float JoystickAxis_ValueGet(PlayerExt p, JoystickElement e) => Axis(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static float JoystickAxis_ValuePreviousGet(PlayerExt p, JoystickElement e) => Axis(e);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool ActionButton_PressedGet(PlayerExt p, InputAction a, bool b) => PressedThisFrame.Contains(a);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool ActionButton_ReleasedGet(PlayerExt p, InputAction a, bool b) => ReleasedThisFrame.Contains(a);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool ActionButton_HoldGet(PlayerExt p, InputAction a, bool b) => Held.Contains(a);
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool ActionButton_HoldPreviousGet(PlayerExt p, InputAction a, bool b) => Held.Contains(a);
        [MethodImpl(MethodImplOptions.NoInlining)] public static float ActionAxis_GetValue(PlayerExt p, InputAction a, bool b) => Axis(a);
        [MethodImpl(MethodImplOptions.NoInlining)] public static float ActionAxis_GetValuePrevious(PlayerExt p, InputAction a, bool b) => Axis(a);
    }

    public class Data
    {
        public static GameData game = new GameData();

        public class GameData
        {
            private readonly Dictionary<RunModifierScript.Identifier, int> _owned = new Dictionary<RunModifierScript.Identifier, int>();
            private readonly Dictionary<RunModifierScript.Identifier, int> _unlocked = new Dictionary<RunModifierScript.Identifier, int>();

            public int RunModifier_OwnedCount_Get(RunModifierScript.Identifier id) => _owned.TryGetValue(id, out int n) ? n : 0;
            public void RunModifier_OwnedCount_Set(RunModifierScript.Identifier id, int n) => _owned[id] = n;
            public int RunModifier_UnlockedTimes_Get(RunModifierScript.Identifier id) => _unlocked.TryGetValue(id, out int n) ? n : 0;
            public void RunModifier_UnlockedTimes_Set(RunModifierScript.Identifier id, int n) => _unlocked[id] = n;
        }

        public class SettingsData
        {
            public static float transitionSpeed = 4f;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static float TransitionSpeedMapped_Get() => transitionSpeed;
        }
    }

    public static class PlatformDataMaster
    {
        public static string CommonPath = "";
        public static string GameFolderPath = "";
    }
}
