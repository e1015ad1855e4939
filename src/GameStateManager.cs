/*
 * Keeps the state of a single run as a singleton that survives scene loads: the day budget, which
 * is spent like currency and ends the run at zero, and the round counter with its score target,
 * reward and penalty. It also holds the reroll counter, the player's weighted face pool, joker
 * slots, sacrifice streaks and bought perks. Control comes in over EventBus: reroll attempts,
 * restored days, final scores, risk outcomes and character confirmation each change state and
 * publish follow-up events, with DaySpentEvent used as the general notice that days changed. A run
 * starts in Awake or on character confirmation through StartGame, and later rounds begin only when
 * OnUpgradesComplete is called. Shop methods check the price against DaysRemaining before
 * deducting and return false when they refuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameStateManager : MonoBehaviour
{
    [Header("Конфигурация")]
    [Tooltip("Единственная ссылка на конфиг — все системы берут отсюда")]
    public SlotSymbolConfig symbolConfig;

    [Header("Старт забега")]
    [Tooltip("Если включено — забег не стартует в Awake, а ждёт выбора персонажа (CharacterConfirmedEvent)")]
    public bool waitForCharacterSelect = false;

    [Header("Дни")]
    [Tooltip("Стартовое количество дней")]
    public int startingDays = 365;

    [Header("Реролл")]
    [Tooltip("Таблица стоимостей реролла. Индекс = номер реролла. 0 = бесплатно. Последнее значение фиксируется для всех следующих роллов")]
    public int[] rerollCostTable = { 0, 1, 2, 5 };

    [Header("Пул игрока")]
    public List<PlayerDiceEntry> playerPool = new List<PlayerDiceEntry>();

    [Header("Джокеры")]
    public JokerConfig jokerConfig;

    [Header("Грань Жертва")]
    public int[] sacrificeHoldStreak = new int[5];
    public int[] sacrificeBaseValue = new int[5];

    [Header("Перки (улучшения комбинаций)")]
    public PerkConfig perkConfig;
    public List<OwnedPerk> ownedPerks = new List<OwnedPerk>();

    [Header("Цены граней в магазине (по номеру копии)")]
    [Tooltip("Цена 1-й, 2-й, 3-й копии грани. Больше копий чем записей — грань недоступна")]
    public int[] faceCopyPrices = new int[] { 5, 12, 25 };

    [Header("Прогрессия планки очков")]
    [Tooltip("Планка: threshold(N) = ceil(база + N × линейный + N² × квадратичный)")]
    public float targetBase = 40f;
    [Tooltip("Линейный прирост за уровень")]
    public float targetLinear = 15f;
    [Tooltip("Квадратичный прирост за уровень")]
    public float targetQuadratic = 1.5f;
    [Tooltip("Всего раундов в забеге (для UI 'уровень N/25')")]
    public int totalRounds = 25;

    [Header("Награда и штраф за раунд (в днях)")]
    [Tooltip("База награды: reward(N) = ceil(база + N × шаг)")]
    public float rewardBase = 8f;
    [Tooltip("Шаг награды за уровень")]
    public float rewardPerLevel = 0.9f;
    [Tooltip("Штраф = floor(награда × доля), но не меньше минимума")]
    [Range(0f, 1f)]
    public float penaltyFactor = 0.5f;
    [Tooltip("Минимальный штраф в днях")]
    public int penaltyMin = 2;

    // === Runtime-состояние ===
    [System.NonSerialized] public float critPityBonus = 0f;
    /// <summary>
    /// Set by the first Awake; any later instance destroys itself instead.
    /// </summary>
    public static GameStateManager Instance { get; private set; }

    /// <summary>
    /// Starts at startingDays, rises through restores and round rewards, and falls through rerolls,
    /// failed rounds, lost risks and purchases; CheckDaysRemaining clamps it to 0 once it reaches
    /// zero or below.
    /// </summary>
    public int DaysRemaining { get; private set; }

    [field: Header("Раунд")]
    public int CurrentRound { get; private set; }
    public int ScoreTarget { get; private set; }
    public int RoundScore { get; private set; }
    /// <summary>
    /// Counts rerolls executed this round; StartNextRound resets it to 0.
    /// </summary>
    public int CurrentRerollNumber { get; private set; }
    public bool NextRerollIsFree => NextRerollCost == 0;
    /// <summary>
    /// Past the end of the table the last entry is reused: with { 0, 1, 2, 5 }, reroll numbers 0,
    /// 1, 2 and 3 cost 0, 1, 2 and 5, and every later reroll costs 5.
    /// </summary>
    public int NextRerollCost
    {
        get
        {
            if (CurrentRerollNumber >= rerollCostTable.Length)
                return rerollCostTable[rerollCostTable.Length - 1];
            return rerollCostTable[CurrentRerollNumber];
        }
    }

    /// <summary>
    /// For round 1 with the defaults the reward is ceil(8 + 0.9) = 9 days, and the penalty is
    /// max(2, floor(9 × 0.5)) = 4.
    /// </summary>
    public int CurrentReward => Mathf.CeilToInt(rewardBase + CurrentRound * rewardPerLevel);
    public int CurrentPenalty => Mathf.Max(penaltyMin, Mathf.FloorToInt(CurrentReward * penaltyFactor));

    /// <summary>
    /// Five slots holding indices into jokerConfig.entries, with -1 marking an empty slot.
    /// </summary>
    public int[] jokerSlots = new int[5] { -1, -1, -1, -1, -1 };

    private void Awake()
    {
        // A duplicate component destroys its own GameObject, so only one instance keeps state
        // across scene loads.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // With waitForCharacterSelect on, the run begins in OnCharacterConfirmed instead.
        if (!waitForCharacterSelect)
            StartGame();
    }

    private void OnEnable()
    {
        // This component also subscribes to RoundPassedEvent and RoundFailedEvent, which it
        // publishes itself from OnScoreCalculated, so round results change days in those handlers
        // rather than at the score comparison.
        EventBus.Subscribe<RerollAttemptedEvent>(OnRerollAttempted);
        EventBus.Subscribe<DayRestoredEvent>(OnDayRestored);
        EventBus.Subscribe<ScoreCalculatedEvent>(OnScoreCalculated);
        EventBus.Subscribe<RoundPassedEvent>(OnRoundPassed);
        EventBus.Subscribe<RoundFailedEvent>(OnRoundFailed);
        EventBus.Subscribe<RerollUpgradedEvent>(OnRerollUpgraded);
        EventBus.Subscribe<RiskResolvedEvent>(OnRiskResolved);
        EventBus.Subscribe<CharacterConfirmedEvent>(OnCharacterConfirmed);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<RerollAttemptedEvent>(OnRerollAttempted);
        EventBus.Unsubscribe<DayRestoredEvent>(OnDayRestored);
        EventBus.Unsubscribe<ScoreCalculatedEvent>(OnScoreCalculated);
        EventBus.Unsubscribe<RoundPassedEvent>(OnRoundPassed);
        EventBus.Unsubscribe<RoundFailedEvent>(OnRoundFailed);
        EventBus.Unsubscribe<RerollUpgradedEvent>(OnRerollUpgraded);
        EventBus.Unsubscribe<RiskResolvedEvent>(OnRiskResolved);
        EventBus.Unsubscribe<CharacterConfirmedEvent>(OnCharacterConfirmed);
    }

    /// <summary>
    /// The order matters: days and round are reset before the pool is rebuilt, then StartNextRound
    /// raises the round from 0 to 1 and announces it. A second call mid-run discards days, pool and
    /// round progress but leaves joker slots, perks and sacrifice streaks as they are.
    /// </summary>
    public void StartGame()
    {
        DaysRemaining = startingDays;
        CurrentRound = 0;
        critPityBonus = 0f;
        InitPlayerPool();
        StartNextRound();
    }

    private void StartNextRound()
    {
        CurrentRound++;
        RoundScore = 0;
        CurrentRerollNumber = 0;
        // With the defaults, round 1 needs ceil(40 + 15 + 1.5) = 57, round 2 needs 40 + 30 + 6 =
        // 76, and round 25 needs ceil(1352.5) = 1353.
        ScoreTarget = Mathf.CeilToInt(targetBase + CurrentRound * targetLinear + CurrentRound * CurrentRound * targetQuadratic);

        EventBus.Publish<RoundStartedEvent>(new RoundStartedEvent
        {
            RoundNumber = CurrentRound,
            ScoreTarget = ScoreTarget,
            FreeRerolls = 1,
            RewardDays = CurrentReward,
            PenaltyDays = CurrentPenalty
        });
    }

    private void OnRerollAttempted(RerollAttemptedEvent e)
    {
        // Uses the cost carried by the event, not NextRerollCost. A cost equal to DaysRemaining is
        // allowed and leaves 0 days, which CheckDaysRemaining then treats as depletion.
        if (e.CostInDays > DaysRemaining)
        {
            Debug.Log("[GameState] Недостаточно дней для реролла");
            return;
        }

        if (e.CostInDays > 0)
        {
            DaysRemaining -= e.CostInDays;
            EventBus.Publish<DaySpentEvent>(new DaySpentEvent
            {
                DaysSpent = e.CostInDays,
                DaysRemaining = DaysRemaining,
                Reason = $"reroll_{e.RerollNumber}"
            });
        }

        // The counter also advances on free rerolls, so NextRerollCost moves on to the next table
        // entry.
        CurrentRerollNumber++;

        EventBus.Publish<RerollExecutedEvent>(new RerollExecutedEvent
        {
            RerollNumber = e.RerollNumber,
            DaysSpent = e.CostInDays
        });
        CheckDaysRemaining();
    }

    private void OnDayRestored(DayRestoredEvent e)
    {
        DaysRemaining += e.DaysRestored;
        Debug.Log($"[GameStateManager] Дней восстановлено: +{e.DaysRestored} | Осталось: {DaysRemaining}");
        // Sent with DaysSpent 0 so listeners refresh the day count; round rewards use the same
        // pattern.
        EventBus.Publish<DaySpentEvent>(new DaySpentEvent
        {
            DaysSpent = 0,
            DaysRemaining = DaysRemaining,
            Reason = "restored"
        });
    }

    private void OnScoreCalculated(ScoreCalculatedEvent e)
    {
        // Intermediate score updates are ignored; only the final score decides the round.
        if (!e.IsFinal) return;

        RoundScore = e.FinalScore;

        // Meeting the target exactly counts as a pass.
        if (RoundScore >= ScoreTarget)
        {
            EventBus.Publish<RoundPassedEvent>(new RoundPassedEvent
            {
                RoundNumber = CurrentRound,
                ScoreTarget = ScoreTarget,
                FinalScore = RoundScore,
                DaysRemaining = DaysRemaining,
                RewardDays = CurrentReward
            });
        }
        else
        {
            // The days lost equal the score shortfall: a target of 57 and a score of 50 cost 7
            // days.
            int deficit = ScoreTarget - RoundScore;
            EventBus.Publish<RoundFailedEvent>(new RoundFailedEvent
            {
                RoundNumber = CurrentRound,
                ScoreTarget = ScoreTarget,
                FinalScore = RoundScore,
                DaysLost = deficit
            });
        }
    }

    private void OnRoundPassed(RoundPassedEvent e)
    {
        // Adds the reward carried by the event, which OnScoreCalculated fills from CurrentReward.
        DaysRemaining += e.RewardDays;

        EventBus.Publish<DaySpentEvent>(new DaySpentEvent
        {
            DaysSpent = 0,
            DaysRemaining = DaysRemaining,
            Reason = "round_reward"
        });

        EventBus.Publish<RoundCompletedEvent>(new RoundCompletedEvent
        {
            RoundNumber = CurrentRound,
            Passed = true
        });
    }

    private void OnRoundFailed(RoundFailedEvent e)
    {
        DaysRemaining -= e.DaysLost;

        EventBus.Publish<DaySpentEvent>(new DaySpentEvent
        {
            DaysSpent = e.DaysLost,
            DaysRemaining = DaysRemaining,
            Reason = "round_failed"
        });

        EventBus.Publish<RoundCompletedEvent>(new RoundCompletedEvent
        {
            RoundNumber = CurrentRound,
            Passed = false
        });

        // Only the failure path checks for depletion, since a pass only adds days.
        CheckDaysRemaining();
    }

    private void OnRerollUpgraded(RerollUpgradedEvent e)
    {
        rerollCostTable = e.NewCostTable;
    }

    private void OnCharacterConfirmed(CharacterConfirmedEvent e)
    {
        // Защита: если забег уже идёт — не перезапускаем
        if (CurrentRound > 0) return;
        // Стартовые дни персонажа; 0 — остаются дни из инспектора
        if (e.StartingDays > 0) startingDays = e.StartingDays;
        StartGame();
        // Стартовые грани персонажа идут в пул игрока (вместе с обычными из InitPlayerPool)
        foreach (var face in e.StartingFaces ?? Array.Empty<CharacterConfig.StartingFace>())
        {
            // Faces that resolve to a negative index are skipped. AddToDicePool refuses a fourth
            // copy, and a normal face already has one copy from InitPlayerPool, so it becomes copy
            // 2.
            int index = CharacterConfig.FindFaceIndex(symbolConfig, face.type, face.value);
            if (index >= 0) AddToDicePool(index);
        }
        // Slots are cleared first so the character's dice fill from slot 0; each clear publishes a
        // JokerChangedEvent.
        for (int i = 0; i < jokerSlots.Length; i++) ClearJoker(i);
        // Старшие кости персонажа — в свободные слоты по порядку
        foreach (string id in e.SeniorDiceIds ?? Array.Empty<string>())
        {
            int die = jokerConfig != null ? jokerConfig.FindIndexById(id) : -1;
            // Each id takes the first empty slot; it is skipped when jokerConfig is missing, the
            // id is unknown or all five slots are full.
            int slot = Array.IndexOf(jokerSlots, -1);
            if (die >= 0 && slot >= 0) SetJoker(slot, die);
        }
    }

    private void OnRiskResolved(RiskResolvedEvent e)
    {
        // A won risk changes nothing here.
        if (!e.Won)
        {
            DaysRemaining -= e.LoseDays;
            EventBus.Publish<DaySpentEvent>(new DaySpentEvent
            {
                DaysSpent = e.LoseDays,
                DaysRemaining = DaysRemaining,
                Reason = "risk"
            });
            CheckDaysRemaining();
        }
    }

    private void CheckDaysRemaining()
    {
        // Publishes DaysCriticalEvent, then clamps days to 0 and publishes DaysDepletedEvent with
        // the current round and that round's score.
        if (DaysRemaining <= 0)
        {
            EventBus.Publish<DaysCriticalEvent>(new DaysCriticalEvent());
            if (DaysRemaining <= 0)
            {
                DaysRemaining = 0;
                EventBus.Publish<DaysDepletedEvent>(new DaysDepletedEvent
                {
                    RoundReached = CurrentRound,
                    TotalScore = RoundScore
                });
            }
        }
    }

    public void OnUpgradesComplete()
    {
        // Apart from StartGame, which begins round 1, this is the only caller of StartNextRound.
        StartNextRound();
    }


    // === Джокеры ===

    public bool HasJoker(JokerConfig.JokerEffect effect)
    {
        if (jokerConfig == null) return false;
        foreach (int idx in jokerSlots)
        {
            // Indices outside entries are skipped rather than matched.
            if (idx >= 0 && idx < jokerConfig.entries.Length && jokerConfig.entries[idx].effect == effect)
                return true;
        }
        return false;
    }

    public void SetJoker(int slot, int jokerIndex)
    {
        if (slot < 0 || slot >= jokerSlots.Length) return;
        // Only the slot is bounds-checked; jokerIndex is stored and broadcast as given.
        jokerSlots[slot] = jokerIndex;
        EventBus.Publish<JokerChangedEvent>(new JokerChangedEvent { Slot = slot, JokerIndex = jokerIndex });
    }

    public void ClearJoker(int slot)
    {
        if (slot < 0 || slot >= jokerSlots.Length) return;
        jokerSlots[slot] = -1;
        EventBus.Publish<JokerChangedEvent>(new JokerChangedEvent { Slot = slot, JokerIndex = -1 });
    }

    public bool OwnsSeniorDie(int jokerIndex)
    {
        foreach (int idx in jokerSlots)
            if (idx == jokerIndex) return true;
        return false;
    }

    public bool HasFreeJokerSlot()
    {
        foreach (int idx in jokerSlots)
            if (idx < 0) return true;
        return false;
    }

    public bool PurchaseSeniorDie(int jokerIndex, int price)
    {
        // The checks run in order: valid index, not already slotted, affordable, free slot. Days
        // are taken only after all of them pass, so a refusal leaves state untouched.
        if (jokerConfig == null || jokerIndex < 0 || jokerIndex >= jokerConfig.entries.Length) return false;
        if (OwnsSeniorDie(jokerIndex)) return false;
        if (price > DaysRemaining) return false;

        int freeSlot = -1;
        // Uses the same first-empty-slot rule as character setup.
        for (int i = 0; i < jokerSlots.Length; i++)
            if (jokerSlots[i] < 0) { freeSlot = i; break; }
        if (freeSlot < 0) return false;

        if (price > 0)
        {
            DaysRemaining -= price;
            EventBus.Publish<DaySpentEvent>(new DaySpentEvent
            {
                DaysSpent = price,
                DaysRemaining = DaysRemaining,
                Reason = "shop_senior_die"
            });
        }

        SetJoker(freeSlot, jokerIndex);
        return true;
    }

    // === Грань Жертва ===

    public int GetSacrificeBonus(int reelIndex)
    {
        if (reelIndex < 0 || reelIndex >= sacrificeHoldStreak.Length) return 0;
        // A base of 3 with a streak of 2 gives 3 × (1 + 2) = 9; a zero streak returns the base
        // value itself.
        return sacrificeBaseValue[reelIndex] * (1 + sacrificeHoldStreak[reelIndex]);
    }

    public void ResetSacrifice(int reelIndex)
    {
        if (reelIndex < 0 || reelIndex >= sacrificeHoldStreak.Length) return;
        // Only the streak is reset; the base value stays.
        sacrificeHoldStreak[reelIndex] = 0;
    }

    public void ResetAllSacrifice()
    {
        for (int i = 0; i < sacrificeHoldStreak.Length; i++)
            sacrificeHoldStreak[i] = 0;
    }

    // === Пул игрока ===

    public void InitPlayerPool()
    {
        // The pool is cleared before the null check, so without symbolConfig it is left empty.
        playerPool.Clear();
        if (symbolConfig == null) return;
        for (int i = 0; i < symbolConfig.entries.Length; i++)
        {
            var entry = symbolConfig.entries[i];
            // Faces flagged isLucky, isBloody, isSacrifice, isKara or isRisk are left out and can
            // enter only through AddToDicePool. Every other face gets one copy with copyNumber 1
            // and its config weight.
            if (entry.isLucky || entry.isBloody || entry.isSacrifice || entry.isKara || entry.isRisk) continue;
            playerPool.Add(new PlayerDiceEntry(i, entry.weight, 1));
        }
    }

    public int GetWeightedRandomFromPool()
    {
        // An empty pool defers to symbolConfig's own weighted pick.
        if (playerPool == null || playerPool.Count == 0)
            return symbolConfig.GetWeightedRandom();

        int totalWeight = 0;
        foreach (var e in playerPool) totalWeight += e.weight;

        // Random.Range with ints excludes the maximum, so roll runs from 0 to totalWeight - 1.
        // With weights 3 and 1, rolls 0 to 2 pick the first entry and 3 picks the second.
        int roll = UnityEngine.Random.Range(0, totalWeight);
        int cumul = 0;
        foreach (var e in playerPool)
        {
            cumul += e.weight;
            if (roll < cumul) return e.symbolIndex;
        }
        // Reached when no entry passes the test, for example when all weights are 0.
        return playerPool[playerPool.Count - 1].symbolIndex;
    }

    public int GetCopyCount(int symbolIndex)
    {
        int count = 0;
        foreach (var e in playerPool)
            if (e.symbolIndex == symbolIndex) count++;
        return count;
    }

    public bool AddToDicePool(int symbolIndex)
    {
        if (symbolConfig == null || symbolIndex >= symbolConfig.entries.Length) return false;

        // Each copy is a separate pool entry, so two copies of weight 10 add 20 to the total and
        // double that face's chance.
        int currentCopies = GetCopyCount(symbolIndex);
        // At most three copies per face; any further add returns false and changes nothing.
        if (currentCopies >= 3) return false;

        var baseEntry = symbolConfig.entries[symbolIndex];
        int baseWeight = GetBaseWeight(baseEntry);

        // Each copy takes the config weight through GetBaseWeight, whatever weight earlier copies
        // carry.
        playerPool.Add(new PlayerDiceEntry(symbolIndex, baseWeight, currentCopies + 1));
        return true;
    }

    public int GetBaseWeight(SlotSymbolConfig.SymbolEntry entry)
    {
        return entry.weight;
    }

    // === Цена покупки = цена по номеру копии этой грани ===

    public int GetShopPrice(int symbolIndex)
    {
        // An index outside the config cannot be bought.
        if (symbolConfig == null || symbolIndex < 0 || symbolIndex >= symbolConfig.entries.Length) return -1;

        int copies = GetCopyCount(symbolIndex);
        // With three entries in faceCopyPrices both limits agree; a shorter table makes the face
        // unavailable sooner.
        if (copies >= 3 || copies >= faceCopyPrices.Length) return -1;
        return faceCopyPrices[copies];
    }

    public bool PurchaseDice(int symbolIndex)
    {
        int price = GetShopPrice(symbolIndex);
        if (price < 0) return false;
        // The price is checked before any change, so a refused purchase leaves days and pool
        // untouched.
        if (price > DaysRemaining) return false;

        DaysRemaining -= price;
        EventBus.Publish<DaySpentEvent>(new DaySpentEvent
        {
            DaysSpent = price,
            DaysRemaining = DaysRemaining,
            Reason = "shop_purchase"
        });

        // GetShopPrice has already refused a face at three copies, so this add succeeds.
        AddToDicePool(symbolIndex);
        EventBus.Publish<DicePurchasedEvent>(new DicePurchasedEvent { SymbolIndex = symbolIndex });
        return true;
    }

    // === Перки ===

    public bool OwnsPerk(int perkIndex)
    {
        foreach (var p in ownedPerks)
            if (p.perkIndex == perkIndex) return true;
        return false;
    }

    public IEnumerable<(PerkConfig.PerkEntry entry, PerkConfig.ComboPackage package)> GetOwnedPerks()
    {
        // A lazy iterator: nothing is read until it is enumerated, and perks whose index falls
        // outside entries are skipped.
        if (perkConfig == null) yield break;
        foreach (var op in ownedPerks)
        {
            if (op.perkIndex >= 0 && op.perkIndex < perkConfig.entries.Length)
                yield return (perkConfig.entries[op.perkIndex], op.package);
        }
    }

    public int GetPerkPrice(int perkIndex)
    {
        if (perkConfig == null || perkIndex < 0 || perkIndex >= perkConfig.entries.Length) return -1;
        // -1 marks an unknown index above, and an owned perk so each perk is bought only once.
        if (OwnsPerk(perkIndex)) return -1;
        return perkConfig.entries[perkIndex].price;
    }

    public bool PurchasePerk(int perkIndex, PerkConfig.ComboPackage package)
    {
        int price = GetPerkPrice(perkIndex);
        // A price of 0 passes; -1 (owned or unknown perk) is refused.
        if (price < 0) return false;
        if (price > DaysRemaining) return false;

        if (price > 0)
        {
            DaysRemaining -= price;
            EventBus.Publish<DaySpentEvent>(new DaySpentEvent
            {
                DaysSpent = price,
                DaysRemaining = DaysRemaining,
                Reason = "shop_perk"
            });
        }

        // The combo package chosen at purchase is stored with the index and returned by
        // GetOwnedPerks.
        ownedPerks.Add(new OwnedPerk { perkIndex = perkIndex, package = package });
        EventBus.Publish<PerkPurchasedEvent>(new PerkPurchasedEvent { PerkIndex = perkIndex });
        return true;
    }

    public bool PurchaseShopReroll(int cost)
    {
        // A cost of 0 succeeds with no event; a positive cost takes days and runs the depletion
        // check.
        if (cost > DaysRemaining) return false;

        if (cost > 0)
        {
            DaysRemaining -= cost;
            EventBus.Publish<DaySpentEvent>(new DaySpentEvent
            {
                DaysSpent = cost,
                DaysRemaining = DaysRemaining,
                Reason = "shop_reroll"
            });
            CheckDaysRemaining();
        }
        return true;
    }
}

/// <summary>
/// Pairs a bought perk's index in PerkConfig.entries with the combo package picked for it;
/// Serializable lets ownedPerks show in the inspector.
/// </summary>
[Serializable]
public class OwnedPerk
{
    public int perkIndex;
    public PerkConfig.ComboPackage package;
}

/// <summary>
/// One copy of a face in the player's pool: its index in SlotSymbolConfig.entries, its pick weight,
/// and which copy it is, from 1 to 3 when added through this class.
/// </summary>
[Serializable]
public class PlayerDiceEntry
{
    public int symbolIndex;
    public int weight;
    public int copyNumber;

    public PlayerDiceEntry(int symbolIndex, int weight, int copyNumber)
    {
        this.symbolIndex = symbolIndex;
        this.weight = weight;
        this.copyNumber = copyNumber;
    }
}
