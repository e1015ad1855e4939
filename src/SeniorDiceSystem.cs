/*
 * Carries out the effects of the senior dice placed in GameStateManager.jokerSlots, driven by
 * EventBus events. A roll stores the rolled faces, and for a real spin it starts a pass that lets
 * each ready active die change the reels through SlotMachineController and then puts it on
 * cooldown. The start of each hand counts cooldowns down and applies Loner. Passive dice react to
 * crit and day events, and FinalScoreBonus is called from outside to add score to a hand's total.
 * Each firing publishes SeniorDieUsedEvent, and restored days go out as DayRestoredEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Старшие кости (джокеры) в GameStateManager.jokerSlots: делает то, что написано в описании
/// каждой записи JokerConfig, её же числами, и сообщает слоту (SeniorDieUsedEvent,
/// SeniorDieCooldownChangedEvent, SeniorDieLabelEvent).
/// Активные кости срабатывают сами после броска и ждут cooldownHands рук; пассивные — всегда,
/// когда выполнено их условие. Бонусы очков к итогу забирает HandScoreController.
/// </summary>
public class SeniorDiceSystem : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Контроллер барабанов — сортировка и замена граней (найдётся сам, если пусто)")]
    public SlotMachineController slotMachine;

    /// <summary>
    /// Hands left per slot before an active die may act again, where 0 means ready. The array is
    /// sized for five slots, and OnJokerChanged ignores slots outside that range.
    /// </summary>
    private int[] cooldowns = new int[5];
    /// <summary>
    /// Combinations reported since the last roll. It is cleared on every roll and read only by
    /// Dvoinik.
    /// </summary>
    private readonly List<CombinationFoundEvent> combos = new List<CombinationFoundEvent>();
    private Coroutine actCoroutine;
    /// <summary>
    /// Rebirth fires once per run, and this flag is cleared again when a character is confirmed.
    /// </summary>
    private bool rebirthUsed;
    /// <summary>
    /// Face indices of the last roll, checked by Loner when the next hand starts.
    /// </summary>
    private int[] rolledFaces;
    /// <summary>
    /// Crit checks that were not bloody-lucky, counted from the start of the current hand, for
    /// Compensation.
    /// </summary>
    private int luckyChecks;
    /// <summary>
    /// Crits that actually fired in the current hand. Any value above zero blocks Compensation for
    /// that hand.
    /// </summary>
    private int critsTriggered;

    private void OnEnable()
    {
        EventBus.Subscribe<JokerChangedEvent>(OnJokerChanged);
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Subscribe<HandAnimationStartedEvent>(OnHandStarted);
        EventBus.Subscribe<CritResolvedEvent>(OnCritResolved);
        EventBus.Subscribe<CritTriggeredEvent>(OnCritTriggered);
        EventBus.Subscribe<HandCritsPhaseCompletedEvent>(OnCritsPhaseCompleted);
        EventBus.Subscribe<DaySpentEvent>(OnDaySpent);
        EventBus.Subscribe<CharacterConfirmedEvent>(OnCharacterConfirmed);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<JokerChangedEvent>(OnJokerChanged);
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Unsubscribe<HandAnimationStartedEvent>(OnHandStarted);
        EventBus.Unsubscribe<CritResolvedEvent>(OnCritResolved);
        EventBus.Unsubscribe<CritTriggeredEvent>(OnCritTriggered);
        EventBus.Unsubscribe<HandCritsPhaseCompletedEvent>(OnCritsPhaseCompleted);
        EventBus.Unsubscribe<DaySpentEvent>(OnDaySpent);
        EventBus.Unsubscribe<CharacterConfirmedEvent>(OnCharacterConfirmed);
    }

    // Запись кости в слоте, или null для пустого слота
    private JokerConfig.JokerEntry Entry(int slot)
    {
        var gsm = GameStateManager.Instance;
        // A slot whose index falls outside the config, such as -1, gives null in the same way as a
        // missing manager or config.
        if (gsm == null || gsm.jokerConfig == null || slot < 0 || slot >= gsm.jokerSlots.Length) return null;
        int index = gsm.jokerSlots[slot];
        return index >= 0 && index < gsm.jokerConfig.entries.Length ? gsm.jokerConfig.entries[index] : null;
    }

    private int SlotCount => GameStateManager.Instance != null ? GameStateManager.Instance.jokerSlots.Length : 0;

    // Слоты, в которых надета кость с этим эффектом
    private List<int> SlotsWith(JokerConfig.JokerEffect effect)
    {
        var slots = new List<int>();
        for (int slot = 0; slot < SlotCount; slot++)
            if (Entry(slot)?.effect == effect) slots.Add(slot);
        return slots;
    }

    private void Used(int slot, JokerConfig.JokerEntry entry)
    {
        Debug.Log($"[SeniorDiceSystem] слот {slot}: {entry.name} сработала");
        EventBus.Publish(new SeniorDieUsedEvent { Slot = slot, DieId = entry.id });
    }

    /// <summary>Кость с этим эффектом сработала (например, реролл промахов в HandScoreController).</summary>
    public void ReportUsed(JokerConfig.JokerEffect effect)
    {
        foreach (int slot in SlotsWith(effect)) Used(slot, Entry(slot));
    }

    private void RestoreDays(int days, int sourceDice)
    {
        // DaysRemaining is always sent as 0 here. SourceDiceIndex names the die behind the
        // restore, or -1 for effects tied to no single die.
        EventBus.Publish(new DayRestoredEvent { DaysRestored = days, DaysRemaining = 0, SourceDiceIndex = sourceDice });
    }

    // ── Перезарядка активных костей ──────────────────────────────────────

    private void OnJokerChanged(JokerChangedEvent e)
    {
        if (e.Slot < 0 || e.Slot >= cooldowns.Length) return;
        // Every change to a slot clears its cooldown, whether the slot now holds an active die, a
        // passive one or nothing.
        cooldowns[e.Slot] = 0;
        var entry = Entry(e.Slot);
        // Активная кость готова сразу, как только её надели
        if (entry != null && entry.isActive)
            EventBus.Publish(new SeniorDieCooldownChangedEvent { Slot = e.Slot, Ready = true, HandsRemaining = 0 });
    }

    // Рука сыграна, когда начался её подсчёт: отклонённое нажатие «Играть руку» — не рука
    private void OnHandStarted(HandAnimationStartedEvent e)
    {
        luckyChecks = 0;
        critsTriggered = 0;
        // A die with cooldownHands 2 that has just acted drops to 1 when that hand starts and to 0
        // at the next hand start. It can then act again at the following roll.
        for (int slot = 0; slot < cooldowns.Length; slot++)
        {
            if (cooldowns[slot] <= 0) continue;
            cooldowns[slot]--;
            EventBus.Publish(new SeniorDieCooldownChangedEvent { Slot = slot, Ready = cooldowns[slot] == 0, HandsRemaining = cooldowns[slot] });
        }

        // Одиночка: ровно одна кровавая грань в руке
        var cfg = GameStateManager.Instance?.symbolConfig;
        if (cfg == null || rolledFaces == null) return;
        int bloodyDie = -1, bloodyCount = 0;
        // Counts the bloody faces among the rolled faces. Loner needs exactly one, and that die's
        // index goes out with the restored days.
        for (int i = 0; i < rolledFaces.Length; i++)
            if (cfg.entries[rolledFaces[i]].isBloody) { bloodyCount++; bloodyDie = i; }
        if (bloodyCount != 1) return;
        foreach (int slot in SlotsWith(JokerConfig.JokerEffect.Loner))
        {
            RestoreDays(Entry(slot).bonusDays, bloodyDie);
            Used(slot, Entry(slot));
        }
    }

    // ── Активные кости: срабатывают на следующем кадре после броска ─────

    private void OnDiceRolled(DiceRolledEvent e)
    {
        combos.Clear();
        rolledFaces = e.FaceIndices;   // грани на барабанах — их и сыграет рука
        // Сортировка и замена граней тоже публикуют бросок, но без SpunMask — на них не реагируем
        if (e.SpunMask == null) return;
        // A new spin stops a pass that is still running, so only one pass is active at a time.
        if (actCoroutine != null) StopCoroutine(actCoroutine);
        actCoroutine = StartCoroutine(ActReadyDice());
    }

    private void OnCombinationFound(CombinationFoundEvent e) => combos.Add(e);

    private IEnumerator ActReadyDice()
    {
        yield return null;
        // The controller is searched for once and then kept, so the field may be left empty in the
        // inspector.
        if (slotMachine == null) slotMachine = FindFirstObjectByType<SlotMachineController>();
        if (slotMachine == null) yield break;

        for (int slot = 0; slot < SlotCount; slot++)
        {
            var entry = Entry(slot);
            // Passive dice, empty slots and dice still cooling down are skipped. Only a die whose
            // Act changed something is marked used and put on cooldown.
            if (entry == null || !entry.isActive || cooldowns[slot] > 0) continue;
            // Каждая кость ждёт, пока барабаны снова встанут, и смотрит на грани как они есть
            while (slotMachine.IsSpinning) yield return null;
            if (!Act(entry)) continue;

            Used(slot, entry);
            cooldowns[slot] = entry.cooldownHands;
            EventBus.Publish(new SeniorDieCooldownChangedEvent { Slot = slot, Ready = cooldowns[slot] <= 0, HandsRemaining = cooldowns[slot] });
            yield return null;
        }
        actCoroutine = null;
    }

    private bool Act(JokerConfig.JokerEntry entry)
    {
        var cfg = GameStateManager.Instance?.symbolConfig;
        if (cfg == null) return false;
        var reels = slotMachine.reels;
        int[] faces = new int[reels.Length];
        // Faces are read from the reels' results, not from rolledFaces, because an earlier die in
        // the same pass may already have changed them.
        for (int i = 0; i < reels.Length; i++) faces[i] = reels[i].ResultSymbolIndex;

        switch (entry.effect)
        {
            case JokerConfig.JokerEffect.Ogranka:
            {
                // Уже по возрастанию — сортировать нечего
                bool sorted = true;
                // For the values 2, 5, 3 the check fails at 3 < 5, so the reels get sorted. Equal
                // neighbours count as sorted.
                for (int i = 1; i < faces.Length; i++)
                    if (cfg.entries[faces[i]].diceValue < cfg.entries[faces[i - 1]].diceValue) sorted = false;
                if (sorted) return false;
                slotMachine.SortReelsAscending();
                // Success is judged by whether the controller started spinning, so a sort it
                // declined counts as no use and leaves the die ready.
                return slotMachine.IsSpinning;
            }
            case JokerConfig.JokerEffect.Dvoinik:
            {
                // Uses the first Pair found for this roll. For a pair listed as dice 1 and 2, die
                // 1 is tried first: its neighbour 2 is in the pair, so die 0 takes the pair's face
                // instead. Only that one die changes.
                var pair = combos.Find(c => c.Type == CombinationFoundEvent.CombinationType.Pair);
                if (pair == null) return false;
                var inPair = new List<int>(pair.DiceIndices);
                foreach (int die in pair.DiceIndices)
                    foreach (int neighbour in new[] { die + 1, die - 1 })
                    {
                        if (neighbour < 0 || neighbour >= faces.Length || inPair.Contains(neighbour)) continue;
                        slotMachine.ReplaceReelFace(neighbour, faces[pair.DiceIndices[0]]);
                        return slotMachine.IsSpinning;
                    }
                return false;
            }
            case JokerConfig.JokerEffect.Ukus:
            {
                var targets = new List<int>();
                var newFaces = new List<int>();
                // Each bloody die turns at most one non-bloody neighbour bloody, trying the right
                // one first and keeping that neighbour's pip value. For plain 3, bloody 5, plain
                // 2, die 2 becomes bloody 2 if such a face exists; otherwise die 0 becomes bloody
                // 3. The scan reads the snapshot, so a die chosen as a target is not yet counted
                // as bloody.
                for (int die = 0; die < faces.Length; die++)
                {
                    if (!cfg.entries[faces[die]].isBloody) continue;
                    foreach (int neighbour in new[] { die + 1, die - 1 })
                    {
                        if (neighbour < 0 || neighbour >= faces.Length || targets.Contains(neighbour)) continue;
                        if (cfg.entries[faces[neighbour]].isBloody) continue;
                        int bloody = CharacterConfig.FindFaceIndex(cfg, CharacterConfig.FaceType.Bloody, cfg.entries[faces[neighbour]].diceValue);
                        if (bloody < 0) continue;
                        targets.Add(neighbour);
                        newFaces.Add(bloody);
                        break;
                    }
                }
                if (targets.Count == 0) return false;
                slotMachine.ReplaceReelFaces(targets.ToArray(), newFaces.ToArray());
                if (!slotMachine.IsSpinning) return false;
                // FaceUpgradedEvents go out only after the reels accepted the change, one per
                // changed die with its old and new symbol.
                for (int k = 0; k < targets.Count; k++)
                    EventBus.Publish(new FaceUpgradedEvent
                    {
                        DiceIndex = targets[k], OldSymbolIndex = faces[targets[k]], NewSymbolIndex = newFaces[k],
                        Type = FaceUpgradedEvent.UpgradeType.Bloody
                    });
                return true;
            }
        }
        return false;
    }

    // ── Пассивные кости ──────────────────────────────────────────────────

    private void OnCritResolved(CritResolvedEvent e)
    {
        if (!e.IsBloodyLucky) luckyChecks++;
    }

    // Компенсация: сработавший крит сбрасывает накопленный бонус
    private void OnCritTriggered(CritTriggeredEvent e)
    {
        critsTriggered++;
        var gsm = GameStateManager.Instance;
        // The bonus lives in GameStateManager, so one crit resets it for every Compensation die at
        // once. When the bonus is already zero, nothing is published.
        if (gsm == null || gsm.critPityBonus <= 0f) return;
        gsm.critPityBonus = 0f;
        ShowPityLabel();
    }

    // Компенсация: удачные кости проверялись, но ни одного крита — шанс растёт
    private void OnCritsPhaseCompleted(HandCritsPhaseCompletedEvent e)
    {
        var gsm = GameStateManager.Instance;
        // The bonus grows only in a hand where lucky checks happened and no crit fired. Two
        // Compensation dice with step 0.05 add 0.10 for each such hand.
        if (gsm == null || luckyChecks == 0 || critsTriggered > 0) return;
        foreach (int slot in SlotsWith(JokerConfig.JokerEffect.Compensation))
        {
            gsm.critPityBonus += Entry(slot).critChanceStep;
            Used(slot, Entry(slot));
        }
        ShowPityLabel();
    }

    private void ShowPityLabel()
    {
        float pity = GameStateManager.Instance.critPityBonus;
        foreach (int slot in SlotsWith(JokerConfig.JokerEffect.Compensation))
            EventBus.Publish(new SeniorDieLabelEvent { Slot = slot, Text = pity > 0f ? $"+{Mathf.RoundToInt(pity * 100f)}%" : "" });
    }

    /// <summary>
    /// Бонус к итогу руки: Каскад Удачи (≥2 критов) и Последний Штрих (стрит или пять
    /// одинаковых, ещё и дни). Вызывается HandScoreController в фазе итога.
    /// </summary>
    public int FinalScoreBonus(int crits, List<CombinationFoundEvent> handCombos)
    {
        int bonus = 0;
        bool straightOrFive = handCombos.Exists(c =>
            c.Type == CombinationFoundEvent.CombinationType.Straight ||
            c.Type == CombinationFoundEvent.CombinationType.StraightClean ||
            c.Type == CombinationFoundEvent.CombinationType.StiristUP ||
            c.Type == CombinationFoundEvent.CombinationType.StiristDown ||
            c.Type == CombinationFoundEvent.CombinationType.FiveOfAKind);
        // With one LuckyCascade and one FinalTouch die, both with bonusScore 50, a straight played
        // with 3 crits returns 100. Each call also publishes used events and restores days, so
        // calling it twice for the same hand repeats them.
        if (crits >= 2)
            foreach (int slot in SlotsWith(JokerConfig.JokerEffect.LuckyCascade))
            {
                bonus += Entry(slot).bonusScore;
                Used(slot, Entry(slot));
            }
        if (straightOrFive)
            foreach (int slot in SlotsWith(JokerConfig.JokerEffect.FinalTouch))
            {
                bonus += Entry(slot).bonusScore;
                RestoreDays(Entry(slot).bonusDays, -1);
                Used(slot, Entry(slot));
            }
        return bonus;
    }

    // Перерождение: раз за забег, когда дней стало меньше порога
    private void OnDaySpent(DaySpentEvent e)
    {
        if (rebirthUsed) return;
        foreach (int slot in SlotsWith(JokerConfig.JokerEffect.Rebirth))
        {
            var entry = Entry(slot);
            // Only the first Rebirth die whose threshold is above the remaining days fires. With
            // threshold 30, the day that leaves 29 triggers it, and no other Rebirth die is tried
            // after that.
            if (e.DaysRemaining >= entry.daysThreshold) continue;
            rebirthUsed = true;
            RestoreDays(entry.bonusDays, -1);
            Used(slot, entry);
            return;
        }
    }

    /// <summary>
    /// Confirming a character is where a run starts, so Rebirth becomes available again for the new
    /// run.
    /// </summary>
    private void OnCharacterConfirmed(CharacterConfirmedEvent e) => rebirthUsed = false;
}
