// Stand-in for the game's own types (its Assembly-CSharp): run data, the slot machine, ATM, shop,
// phone, charms, abilities, memory cards, dialogue, camera and the menus the plug-in asks about.
// Only the members the plug-in calls or patches, with plain bodies that keep state a host or test
// can set and read. Methods the plug-in patches are kept out of inlining so Harmony's detours hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using Panik;
using UnityEngine;

public static class NumberExtensions
{
    /// <summary>The game's number text: plain below a million, else a short exponent form.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToStringSmart(this BigInteger value) =>
        BigInteger.Abs(value) < 1000000 ? value.ToString() : ((double)value).ToString("0.##e+0", CultureInfo.InvariantCulture);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToStringSmart(this double value) =>
        Math.Abs(value) < 1000000 ? value.ToString("0.##", CultureInfo.InvariantCulture) : value.ToString("0.##e+0", CultureInfo.InvariantCulture);
}

public class ConsolePrompt : MonoBehaviour
{
    public static readonly List<string> Lines = new List<string>();
    public static bool open;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Log(string message) => Lines.Add(message);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LogWarning(string message) => Lines.Add("WARNING: " + message);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab)) open = !open;
    }
}

public class SeedMenuScript : MonoBehaviour
{
    public static int confirmed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return)) confirmed++;
    }
}

public static class CameraController
{
    public enum PositionKind { Default, DoubleSlotMachine, PackDeal, ATM }

    private static PositionKind _kind;
    public static bool LastInstant;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetPosition(PositionKind kind, bool instant, float lerpSpeedMultiplier)
    {
        _kind = kind;
        LastInstant = instant;
    }

    public static PositionKind GetPositionKind() => _kind;
}

public class CameraGame : MonoBehaviour
{
    public static CameraGame instance;
    public Camera myCamera;
    private float shakeMagnitude;

    private void Awake()
    {
        instance = this;
        myCamera = gameObject.AddComponent<Camera>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shake(float magnitude) => shakeMagnitude = Mathf.Max(shakeMagnitude, magnitude);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ScreenshakeUpdate()
    {
        transform.SetLocalZAngle(shakeMagnitude);
        shakeMagnitude = Mathf.Max(0f, shakeMagnitude - Time.deltaTime * 10f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        myCamera.fieldOfView = 60f;
        ScreenshakeUpdate();
    }
}

public class SlotMachineScript : MonoBehaviour
{
    public enum State { Idle, Spinning, ShopPayment, ShopPayment2 }

    public static SlotMachineScript instance;
    public State state;
    private float autoSpinDelay = 1f;
    private bool autoSpinning;
    public static bool replacingSymbols;
    public int galaxyLevel, sparksRepeat, leverSparks, specialPatterns, spinsFinished;
    public BigInteger burningCoins;
    public string winText = "";
    public readonly List<string> floatingScores = new List<string>();
    public readonly bool[] scoreSquares = new bool[5];

    private void Awake() => instance = this;

    public static State StateGet() => instance != null ? instance.state : State.Idle;
    public bool IsAutoSpinning() => autoSpinning;
    public void AutoSpinToggle() => autoSpinning = !autoSpinning;
    public static bool IsReplacingSymbols() => replacingSymbols;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!autoSpinning || state == State.Spinning) return;
        if (GameplayData.SpinsLeftGet() <= 0) { autoSpinning = false; return; }
        autoSpinDelay -= Time.deltaTime;
        if (autoSpinDelay > 0f) return;
        autoSpinDelay = 1f;
        Spin();
    }

    public void Spin()
    {
        var data = GameplayData.Instance;
        if (data == null || data.spinsLeft <= 0 || state == State.Spinning) return;
        data.spinsLeft--;
        data.spinsDoneInRun++;
        GameplayData.SpinsDoneInRound++;
        state = State.Spinning;
        EffectPlay_LeverSparks();
        StartCoroutine(_SpinCoroutine());
    }

    /// <summary>Six frames of reels, then the payout of the spin cost times the spin number.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator _SpinCoroutine()
    {
        for (int i = 0; i < 6; i++) yield return null;
        BigInteger win = GameplayData.SpinCostMax_Get() * (GameplayData.SpinsDoneInRound % 3);
        GameplayData.CoinsAdd(win, false);
        BurningLevelSet(win);
        JackpotGalaxySetLevel((int)(win % 8));
        AllArroundSparksSet(1);
        ScoreSquareEnableSet(0, win > 0);
        if (win > 0)
        {
            ShowSymbolScoreText(win); SpinWinSetText(win.ToStringSmart()); ShowSpecialPatternImage(); Spawn.FromPool("Effect Coins", transform.position);
            foreach (var charm in PowerupScript.list_EquippedNormal.Concat(PowerupScript.list_EquippedSkeleton))
                PowerupTriggerAnimController.instance?.inLineAnimations.Add(new PowerupTriggerAnimController.AnimationCapsule { powerup = charm });
        }
        spinsFinished++;
        state = State.Idle;
        if (GameplayData.SpinsLeftGet() <= 0) { autoSpinning = false; StartCoroutine(NoMoreSpinsCoroutine()); }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator BootUpCoroutine() { yield return null; yield return null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator NoMoreSpinsCoroutine() { yield return null; state = State.ShopPayment; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator _SymbolReplacementAnimationCoroutine() { replacingSymbols = true; yield return null; replacingSymbols = false; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator _SpinWinTextCoroutine() { yield return null; winText = ""; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpinWinSetText(string text) { winText = text; StartCoroutine(_SpinWinTextCoroutine()); }

    /// <summary>The floating score number over a scoring symbol; records what it shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowSymbolScoreText(BigInteger score) => floatingScores.Add(score.ToStringSmart());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowSpecialPatternImage() => specialPatterns++;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScoreSquareEnableSet(int index, bool enable) => scoreSquares[index] = enable;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JackpotGalaxySetLevel(int level0To7) => galaxyLevel = level0To7;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BurningLevelSet(BigInteger currentSpinCoins) => burningCoins = currentSpinCoins;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AllArroundSparksSet(int repeatN) => sparksRepeat = repeatN;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EffectPlay_LeverSparks() => leverSparks++;
}

public class PowerupTriggerAnimController : MonoBehaviour
{
    public class AnimationCapsule
    {
        public enum AnimationKind { Trigger, AccessoryUnlock }
        public AnimationKind animationKind;
        public PowerupScript powerup;
    }

    public static PowerupTriggerAnimController instance;
    internal List<AnimationCapsule> inLineAnimations = new List<AnimationCapsule>();
    private List<AnimationCapsule> animationsPool = new List<AnimationCapsule>();
    private bool animationPlaying;
    public int popupsShown;
    public Action<AnimationCapsule> OnAnimationStart, OnAnimationStart_Unresettable;
    public Action<AnimationCapsule> OnAnimationEnd, OnAnimationEnd_Unresettable;
    public Action<AnimationCapsule> OnAllAnimationsEnd, OnAllAnimationsEnd_Unresettable;

    private void Awake() => instance = this;

    public static bool HasAnimations() => instance != null && (instance.inLineAnimations.Count > 0 || instance.animationPlaying);

    /// <summary>Shows the popup of the capsule at the head of the queue, one a frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (inLineAnimations.Count == 0) return;
        var capsule = inLineAnimations[0];
        inLineAnimations.RemoveAt(0);
        OnAnimationStart?.Invoke(capsule);
        OnAnimationStart_Unresettable?.Invoke(capsule);
        popupsShown++;
        OnAnimationEnd?.Invoke(capsule);
        OnAnimationEnd_Unresettable?.Invoke(capsule);
        animationsPool.Add(capsule);
        if (inLineAnimations.Count > 0) return;
        OnAllAnimationsEnd?.Invoke(capsule);
        OnAllAnimationsEnd_Unresettable?.Invoke(capsule);
        OnAnimationStart = OnAnimationEnd = OnAllAnimationsEnd = null;
    }
}

public class MemoryPackDealUI : MonoBehaviour
{
    public static MemoryPackDealUI instance;
    public GameObject holder;
    private Coroutine dealCoroutine;

    private void Awake()
    {
        instance = this;
        holder = new GameObject("MemoryPackHolder");
        holder.SetActive(false);
    }

    public static bool IsDealRunnning() => instance != null && instance.dealCoroutine != null;

    public void StartDeal()
    {
        holder.SetActive(true);
        dealCoroutine = StartCoroutine(DealCoroutine());
    }

    /// <summary>Asks the player and waits for the answer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator DealCoroutine()
    {
        CameraController.SetPosition(CameraController.PositionKind.PackDeal, false, 1f);
        DialogueScript.SetQuestionDialogue(false, null, null, new[] { "DIALOGUE_SKIP_DEADLINE_PROPOSAL_0" });
        while (DialogueScript.IsEnabled()) yield return null;
        CameraController.SetPosition(CameraController.PositionKind.Default, false, 1f);
        holder.SetActive(false);
        dealCoroutine = null;
    }
}

public static class DialogueScript
{
    public delegate void AnswerCallback();

    private static bool _enabled;
    private static AnswerCallback _yes, _no;

    public static void SetQuestionDialogue(bool instant, AnswerCallback onYes, AnswerCallback onNo, string[] keys)
    {
        _enabled = true;
        _yes = onYes;
        _no = onNo;
    }

    public static bool IsEnabled() => _enabled;

    /// <summary>The player's answer: closes the dialogue and runs the matching callback.</summary>
    public static void Answer(bool yes)
    {
        _enabled = false;
        (yes ? _yes : _no)?.Invoke();
    }
}

/// <summary>The current run's numbers. The game reads them through static getters on the instance.</summary>
public class GameplayData
{
    public static GameplayData Instance;

    public BigInteger coins, deposit, debt, interestEarned, spinCost = 1;
    public BigInteger debtIndex;
    public long cloverTickets;
    public float interestRate = 5f, sixSixSixPercent = 0.5f;
    public int roundsLeft = 3, spinsLeft, spinsDoneInRun, maxEquippable = 5, bonusPacks, acceptedDeals;
    public bool nineNineNine;
    public string seed = "12345678";
    public RunModifierScript.Identifier runModifier;
    public List<AbilityScript.Identifier> _phone_AbilitiesToPick = new List<AbilityScript.Identifier>();
    public readonly Dictionary<PowerupScript.Identifier, int> chargesMax = new Dictionary<PowerupScript.Identifier, int>();
    public readonly Dictionary<PowerupScript.Identifier, int> chargesUsed = new Dictionary<PowerupScript.Identifier, int>();
    public readonly Dictionary<PowerupScript.Identifier, PowerupScript.Modifier> powerupModifiers = new Dictionary<PowerupScript.Identifier, PowerupScript.Modifier>();
    public readonly Dictionary<SymbolScript.Kind, float> symbolChances = Enum.GetValues<SymbolScript.Kind>()
        .Where(k => k <= SymbolScript.Kind.SevenLucky).ToDictionary(k => k, k => 1f);

    public static int SpinsDoneInRound { get; set; }

    public static BigInteger CoinsGet() => Instance.coins;
    public static void CoinsAdd(BigInteger amount, bool updateUi) => Instance.coins += amount;
    public static void DepositAdd(BigInteger amount) => Instance.deposit += amount;
    public static BigInteger DepositGet() => Instance.deposit;
    public static BigInteger DebtGet() => Instance.debt;
    public static BigInteger DebtMissingGet() => BigInteger.Max(0, Instance.debt - Instance.deposit);
    public static BigInteger DebtIndexGet() => Instance.debtIndex;
    public static long CloverTicketsGet() => Instance.cloverTickets;
    public static float InterestRateGet() => Instance.interestRate;
    public static BigInteger InterestEarnedGet() => Instance.interestEarned;
    public static int RoundsLeftToDeadline() => Instance.roundsLeft;
    public static int SpinsLeftGet() => Instance.spinsLeft;
    public static int SpinsDoneInARun_Get() => Instance.spinsDoneInRun;
    public static float SixSixSix_ChanceGet_AsPercentage(bool considerMaximum) => Instance.sixSixSixPercent;
    public static bool NineNineNine_IsTime() => Instance.nineNineNine;
    /// <summary>A kind's chance as its share of all the kinds' chances, in percent.</summary>
    public static float Symbol_Chance_GetAsPercentage(SymbolScript.Kind kind, bool considerModifiers, bool considerCharms)
    {
        float total = Instance.symbolChances.Values.Sum();
        return total > 0f && Instance.symbolChances.TryGetValue(kind, out float chance) ? chance / total * 100f : 0f;
    }
    public static string SeedGetAsString() => Instance.seed;
    public static RunModifierScript.Identifier RunModifier_GetCurrent() => Instance.runModifier;
    public static int MaxEquippablePowerupsGet(bool considerModifiers) => Instance.maxEquippable;
    public static PowerupScript.Modifier Powerup_Modifier_Get(PowerupScript.Identifier id) => Instance.powerupModifiers.TryGetValue(id, out var m) ? m : PowerupScript.Modifier.None;
    public static int Powerup_ButtonChargesMax_Get(PowerupScript.Identifier id) => Instance.chargesMax.TryGetValue(id, out int n) ? n : 0;
    public static int Powerup_ButtonChargesUsed_Get(PowerupScript.Identifier id) => Instance.chargesUsed.TryGetValue(id, out int n) ? n : 0;
    public static BigInteger SpinCostMax_Get() => Instance.spinCost;
    public static int RunModifier_BonusPacksThisTime_Get() => Instance.bonusPacks;
    public static int RunModifier_AcceptedDealsCounter_Get() => Instance.acceptedDeals;
    public static void RunModifier_AcceptedDealsCounter_Set(int n) => Instance.acceptedDeals = n;

    /// <summary>Three choices on the phone, four with Dear Diary equipped.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int PhoneAbilitiesNumber_Get() =>
        PowerupScript.list_EquippedNormal.Any(p => p != null && p.identifier == PowerupScript.Identifier.DearDiary) ? 4 : 3;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static long PhoneRerollCostGet() => 1;
}

public class GameplayMaster : MonoBehaviour
{
    public enum GamePhase { Playing, Shop }

    public static GameplayMaster instance;
    public GamePhase phase;
    public int roundsStarted;

    private void Awake() => instance = this;

    public static GamePhase GetGamePhase() => instance != null ? instance.phase : GamePhase.Playing;

    public void FCall_InterestsGetTry()
    {
        GameplayData.CoinsAdd(GameplayData.Instance.interestEarned, true);
        GameplayData.Instance.interestEarned = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RoundStart()
    {
        roundsStarted++;
        GameplayData.SpinsDoneInRound = 0;
        phase = GamePhase.Playing;
    }
}

public class ATMScript : MonoBehaviour
{
    public static ATMScript instance;
    public static bool cutscenePlaying, depositDelayed;
    public int coinAnimations, stringUpdates;

    private void Awake() => instance = this;

    public static bool DebtClearCutsceneIsPlaying() => cutscenePlaying;
    public static bool IsDepositButtonDelayed() => depositDelayed;
    public void InsertCoinAnimation() => coinAnimations++;
    public void UpdateStrings(bool instant) => stringUpdates++;

    /// <summary>The ATM button: deposits what is needed of the coins held.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DepositButtonPress()
    {
        if (RunModifierScript.MFunc_LivingOnTheEdge_DontAllowDeposit()) return;
        BigInteger amount = BigInteger.Min(GameplayData.CoinsGet(), GameplayData.DebtMissingGet());
        if (amount <= 0) return;
        GameplayData.CoinsAdd(-amount, false);
        GameplayData.DepositAdd(amount);
        InsertCoinAnimation();
    }
}

public static class RunModifierScript
{
    public enum Identifier { None, Dummy, BlindSkip, LivingOnTheEdge, SmallerRounds, TicketRain, HeavyDebt, Count }

    private static int _nextCard;
    public static readonly List<Identifier> SetCalls = new List<Identifier>();

    public static bool MFunc_LivingOnTheEdge_DontAllowDeposit() =>
        GameplayData.Instance != null && GameplayData.Instance.runModifier == Identifier.LivingOnTheEdge;

    /// <summary>Draws the cards in turn, skipping None, Dummy and BlindSkip.</summary>
    public static Identifier CardGetFromPack() => Identifier.LivingOnTheEdge + (_nextCard++ % (AllCardsCount() - (int)Identifier.LivingOnTheEdge));

    public static int AllCardsCount() => (int)Identifier.Count;
    public static string TitleGet(Identifier id) => "<b>" + id + "</b>";
    public static void OnRunModifierSet(Identifier id) => SetCalls.Add(id);
}

public class PowerupScript
{
    public enum Identifier
    {
        None,
        Oil_Barrel_666, Warty_Amulet_666, Clover_Bundle_666, Missing_Tooth_666, Handful_Of_Trash_666, Rolled_Spoon_666,
        Pebble_666, Mini_Lucky_Fork_666, Unlucky_Fork_666, Unlucky_Boot_666, Lucky_Boot_666, Yesterday_Note_666, Odd_Toy_666,
        Cookie_Jar, Piggy_Bank, Penny, Lucky_Penny, Golden_Brick, Money_Bag, Mattress, Spelldust, Versatile_Die,
        Hundreddollarorb, Golden_Hesitator, Vintage_Four_Leaf_Clover, Clover_Ticket, Golden_Ticket, Clover_Arch, Admission,
        Envelope, Mimic, Coupon, Rapid_Growth_Candy, Slimy_Blob, Crown, DearDiary, FullPact,
        Count
    }

    public enum Category { Normal, Skeleton }
    public enum Modifier { None, Golden, Cursed }

    public static readonly List<PowerupScript> list_EquippedNormal = new List<PowerupScript>();
    public static readonly List<PowerupScript> list_EquippedSkeleton = new List<PowerupScript>();
    public static PowerupScript[] array_InDrawer = new PowerupScript[4];
    public static readonly HashSet<Identifier> Unlocked = new HashSet<Identifier>();
    public static readonly List<Identifier> AceOfSpadesActivations = new List<Identifier>();
    public static readonly List<PowerupScript> all = Enum.GetValues(typeof(Identifier)).Cast<Identifier>()
        .Where(id => id != Identifier.None && id != Identifier.Count).Select(id => new PowerupScript { identifier = id }).ToList();

    public Identifier identifier;
    public Category category;
    public bool isRedButton, isInstant;

    public bool IsRedButtonCharm() => isRedButton;
    public bool IsInstantPowerup() => isInstant;
    public string NameGet(bool richText, bool withModifier, bool withCost) => "<color=yellow>" + identifier.ToString().Replace('_', ' ') + "</color>";

    public static PowerupScript GetPowerup_Quick(Identifier id) => all.FirstOrDefault(p => p.identifier == id);
    public static void Unlock(Identifier id) => Unlocked.Add(id);
    public static void ClassicPlayingCards_AceOfSpades_ProcessActivation(bool triggered, Identifier id) => AceOfSpadesActivations.Add(id);
}

public class AbilityScript
{
    public enum Identifier
    {
        NONE = -1, Dummy, AddSlot, IncreaseInterestRate, IncreaseJackpotBase, IncreaseTickets, IncreaseShopDiscount, Recharge,
        ModClover, ModPoints, ModSequence, ModCurious, ModGambler, ModWarrior,
        LikelihoodLemon, LikelihoodCherry, LikelihoodClover, LikelihoodBell, LikelihoodDiamond, LikelihoodCoin, LikelihoodSeven,
        WorthLC, WorthCB, WorthDM, WorthSeven, PatternFew, PatternMany, Skeleton,
        Desperado666, Rupture666, Paradox666, Phenom666, Conqueror666, Drought666, Reaper666, Genocide666, Murder666, EvilCharm,
        Maximixer999, Doppler999, Luna999, Aurora999, Symmectric999, HolyCharm999, Holy3with999, HolySwitch999
    }

    public enum Category { Category_0, Category_666, Category_999, NORMAL = Category_0, LUCKY = Category_666, GREED = Category_999 }
    public enum Rarity { Common, Rare, Epic }

    /// <summary>One ability for each identifier; names ending in 666 or 999 (and EvilCharm) fall in those categories.</summary>
    public static readonly List<AbilityScript> list_All = Enum.GetValues(typeof(Identifier)).Cast<Identifier>()
        .Where(id => id != Identifier.NONE).Select(id => new AbilityScript(id)).ToList();

    private readonly Identifier _identifier;
    private readonly Category _category;

    private AbilityScript(Identifier id)
    {
        _identifier = id;
        string s = id.ToString();
        _category = s.EndsWith("666") || id == Identifier.EvilCharm ? Category.Category_666 : s.EndsWith("999") ? Category.Category_999 : Category.Category_0;
    }

    public Identifier IdentifierGet() => _identifier;
    public Category CategoryGet() => _category;
    public Rarity RarityGet() => (Rarity)((int)_category);

    public static AbilityScript AbilityGet(Identifier id) => list_All.FirstOrDefault(a => a._identifier == id);
    public static string NameGetTranslated(Identifier id) => "<b>" + id + "</b>";
    public static string DescriptionGetTranslated(Identifier id) => "Ability " + id + ".";
}

public class PhoneUiScript : MonoBehaviour
{
    public static PhoneUiScript instance;
    private bool open;
    private int rolls;

    private void Awake() => instance = this;

    public static bool IsEnabled() => instance != null && instance.open;

    public void Open()
    {
        open = true;
        DefinePhoneStuff(false);
    }

    public void Close() => open = false;

    /// <summary>Rolls the phone's choices; a reroll costs its clover tickets.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DefinePhoneStuff(bool reroll)
    {
        if (reroll) GameplayData.Instance.cloverTickets -= GameplayData.PhoneRerollCostGet();
        var pool = AbilityScript.list_All.Where(a => a.IdentifierGet() != AbilityScript.Identifier.Dummy).ToList();
        var picks = GameplayData.Instance._phone_AbilitiesToPick;
        picks.Clear();
        int n = GameplayData.PhoneAbilitiesNumber_Get();
        for (int i = 0; i < n; i++)
        {
            var ability = pool[(rolls * 7 + i * 5) % pool.Count];
            picks.Add(ability.IdentifierGet());
            PhoneAbilityUiScript.SetAbility(i, ability);
        }
        rolls++;
    }
}

public class PhoneAbilityUiScript
{
    public static readonly List<PhoneAbilityUiScript> allAbilities = new List<PhoneAbilityUiScript>
    {
        new PhoneAbilityUiScript(), new PhoneAbilityUiScript(), new PhoneAbilityUiScript(), new PhoneAbilityUiScript()
    };

    public AbilityScript ability;

    public static void SetAbility(int index, AbilityScript ability) => allAbilities[index].ability = ability;
}

public class StoreCapsuleScript
{
    public enum BuyResult { Success, NotEnoughMoney, NoSpace, Unavailable }

    public static PowerupScript[] storePowerups = new PowerupScript[0];
    public static List<StoreCapsuleScript> list = new List<StoreCapsuleScript>();

    public BigInteger cost;
    public bool enabled = true, isRefreshButton;

    public bool IsEnabled() => enabled;
    public BigInteger GetCapsuleCost() => cost;

    public static StoreCapsuleScript GetStoreCapsuleById(int index) => index >= 0 && index < list.Count ? list[index] : null;

    /// <summary>Pays the slot's tickets and equips its charm (instant charms are used at once).</summary>
    public static BuyResult BuyTry(int index)
    {
        var slot = GetStoreCapsuleById(index);
        PowerupScript charm = index < storePowerups.Length ? storePowerups[index] : null;
        if (slot == null || charm == null || !slot.enabled) return BuyResult.Unavailable;
        if (GameplayData.Instance.cloverTickets < slot.cost) return BuyResult.NotEnoughMoney;
        GameplayData.Instance.cloverTickets -= (long)slot.cost;
        if (!charm.isInstant) (charm.category == PowerupScript.Category.Skeleton ? PowerupScript.list_EquippedSkeleton : PowerupScript.list_EquippedNormal).Add(charm);
        storePowerups[index] = null;
        return BuyResult.Success;
    }
}

public static class ItemOrganizerScript
{
    public static int skeletonSlots = 2;
    public static int SkeletonSlotsN() => skeletonSlots;
}

public static class DrawersScript
{
    public static bool anyOpened;
    public static bool IsAnyDrawerOpened() => anyOpened;
}

public static class MainMenuScript
{
    public static bool enabled;
    public static bool IsEnabled() => enabled;
}

public static class ScreenMenuScript
{
    public static bool enabled;
    public static bool IsEnabled() => enabled;
}

public static class DeckBoxUI
{
    public static bool enabled;
    public static bool IsEnabled() => enabled;
}

public static class GeneralUiScript
{
    public static int coinTextUpdates;
    public static void CoinsTextInstantUpdate() => coinTextUpdates++;
}

public static class PromptGuideScript
{
    public enum GuideType { None, Deposit }
    public static GuideType guide;
    public static void ResetGuide() => guide = GuideType.None;
    public static void SetGuideType(GuideType type) => guide = type;
}

public static class VirtualCursors
{
    public static bool visible;
    public static void CursorDesiredVisibilitySet(int playerIndex, bool visible) => VirtualCursors.visible = visible;
}

public static class GoldenToiletStickerScript
{
    public static int refreshes;
    public static void RefreshVisualsStatic() => refreshes++;
}

public class SymbolScript
{
    public enum Kind { Lemon, Cherry, Clover, Bell, Diamond, Coins, SevenLucky, Clock, Honeypot, Mouth, Clovernine, Clock666, Honeycomb }
}
