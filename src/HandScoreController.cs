/*
 * Scores one played hand at a time in the ScoreHand coroutine, fed by EventBus events that arrive
 * from other systems while it waits. A roll clears the collected combinations and arms the hand;
 * PlayHand starts scoring only when armed, idle and the run is still on. The countingCrits window
 * decides which crit and risk results change the multiplier and the base. The hand sums dice
 * values and sacrifice bonuses, applies combinations, waits for the crit reels and an optional
 * reroll, then shows the final score, the remaining limit and the final result. If the run has not
 * ended, it then starts the next round itself. RoundStartedEvent and DaysDepletedEvent reset or
 * end this state between hands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Подсчёт сыгранной руки по фазам: база → комбинации и криты → итог → лимит → штраф.
/// Слушает PlayHandEvent, публикует события фаз и ScoreCalculatedEvent (итог раунда
/// решает GameStateManager), затем запускает следующий раунд (магазина нет).
/// Фазы придерживаются флагами TutorialController.Hold*.
/// </summary>
public class HandScoreController : MonoBehaviour
{
    [Header("Системы")]
    public CombinationSystem combinationSystem;
    [Tooltip("Крит-барабаны: базовый множитель, тексты дней и множителя")]
    public CritSlotMachineController critMachine;
    [Tooltip("Старшие кости: бонусы итога и реролл промахов. Необязательно")]
    public SeniorDiceSystem seniorDice;
    [Tooltip("Лейблы бонуса жертвы, по одному на барабан")]
    public SacrificeBonusLabel[] sacrificeLabels;

    [Header("Поля подсчёта")]
    [Tooltip("Базовые очки")]
    public Text scoreText;
    [Tooltip("Итог (база × множитель)")]
    public Text finalText;
    [Tooltip("Остаток лимита (планки) раунда")]
    public Text limitText;
    [Tooltip("Раунд «N/всего»")]
    public Text roundText;

    [Header("Тайминги")]
    [Tooltip("Пауза между добавлением номиналов костей")]
    public float addDelay = 0.2f;
    [Tooltip("Пауза после каждой фазы")]
    public float phasePause = 0.5f;
    [Tooltip("Пауза после руки перед следующим раундом")]
    public float nextRoundDelay = 1f;

    /// <summary>
    /// Filled by CombinationFoundEvent between a roll and the hand; each DiceRolledEvent empties
    /// it, so old combinations never carry into a later roll.
    /// </summary>
    private readonly List<CombinationFoundEvent> combos = new List<CombinationFoundEvent>();
    private bool scoring;
    /// <summary>
    /// Armed by a roll and disarmed by a round start or by the start of scoring, so each roll can
    /// be played at most once.
    /// </summary>
    private bool rolledThisRound;
    /// <summary>
    /// While true, CritTriggeredEvent raises the multiplier and a won RiskResolvedEvent adds to the
    /// base; outside this window both are ignored.
    /// </summary>
    private bool countingCrits;
    /// <summary>
    /// Kept by the crit spin start and finish events; WaitForCritReels polls it.
    /// </summary>
    private bool critSpinning;
    /// <summary>
    /// Set only by DaysDepletedEvent and never cleared in this class. After that, PlayHand is
    /// refused, and a running hand stops at its next check.
    /// </summary>
    private bool runOver;
    private int baseScore;
    private float multiplier = 1f;
    private int critCount;
    private int limit;

    private void OnEnable()
    {
        EventBus.Subscribe<PlayHandEvent>(OnPlayHand);
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Subscribe<CritTriggeredEvent>(OnCritTriggered);
        EventBus.Subscribe<RiskResolvedEvent>(OnRiskResolved);
        EventBus.Subscribe<CritSpinStartedEvent>(OnCritSpinStarted);
        EventBus.Subscribe<CritSpinCompletedEvent>(OnCritSpinCompleted);
        EventBus.Subscribe<RoundStartedEvent>(OnRoundStarted);
        EventBus.Subscribe<DaySpentEvent>(OnDaySpent);
        EventBus.Subscribe<DaysDepletedEvent>(OnDaysDepleted);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<PlayHandEvent>(OnPlayHand);
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Unsubscribe<CritTriggeredEvent>(OnCritTriggered);
        EventBus.Unsubscribe<RiskResolvedEvent>(OnRiskResolved);
        EventBus.Unsubscribe<CritSpinStartedEvent>(OnCritSpinStarted);
        EventBus.Unsubscribe<CritSpinCompletedEvent>(OnCritSpinCompleted);
        EventBus.Unsubscribe<RoundStartedEvent>(OnRoundStarted);
        EventBus.Unsubscribe<DaySpentEvent>(OnDaySpent);
        EventBus.Unsubscribe<DaysDepletedEvent>(OnDaysDepleted);
    }

    // Комбинации считаются только для текущего броска
    private void OnDiceRolled(DiceRolledEvent e)
    {
        combos.Clear();
        rolledThisRound = true;
    }

    private void OnCombinationFound(CombinationFoundEvent e) => combos.Add(e);

    private void OnCritTriggered(CritTriggeredEvent e)
    {
        if (!countingCrits) return;
        // Crit multipliers add to the combination multiplier. For example, a ×2 combination plus
        // two crits of 0.5 gives 3, and critCount becomes 2 for the senior-dice bonus.
        multiplier += e.CritMultiplier;
        critCount++;
    }

    // Проигранный риск уже списал дни в GameStateManager; выигрыш идёт в базу
    private void OnRiskResolved(RiskResolvedEvent e)
    {
        if (!countingCrits || !e.Won) return;
        baseScore += e.WinPoints;
        SetText(scoreText, baseScore.ToString());
    }

    private void OnCritSpinStarted(CritSpinStartedEvent e) => critSpinning = true;
    private void OnCritSpinCompleted(CritSpinCompletedEvent e) => critSpinning = false;

    private void OnRoundStarted(RoundStartedEvent e)
    {
        rolledThisRound = false;
        limit = e.ScoreTarget;
        SetText(limitText, limit.ToString());
        // Shows N/0 when there is no GameStateManager instance.
        int total = GameStateManager.Instance != null ? GameStateManager.Instance.totalRounds : 0;
        SetText(roundText, $"{e.RoundNumber}/{total}");
        // The reset happens before the days are shown, so each new round starts from base 0 and
        // multiplier 1.
        ResetFields();
        ShowManagerDays();
    }

    private void OnDaySpent(DaySpentEvent e)
    {
        if (critMachine != null) SetText(critMachine.daysText, e.DaysRemaining.ToString());
    }

    // Конец забега: дни могли уйти в минус — поле показывает дни менеджера (0)
    private void OnDaysDepleted(DaysDepletedEvent e)
    {
        runOver = true;
        ShowManagerDays();
    }

    private void ShowManagerDays()
    {
        if (critMachine != null && GameStateManager.Instance != null)
            SetText(critMachine.daysText, GameStateManager.Instance.DaysRemaining.ToString());
    }

    private void OnPlayHand(PlayHandEvent e)
    {
        // Three gates: no second hand while one is being scored, no hand without a roll since the
        // last round start or hand, and no hand after the run has ended.
        if (scoring || !rolledThisRound || runOver) return;
        StartCoroutine(ScoreHand(e.FaceIndices));
    }

    private IEnumerator ScoreHand(int[] faces)
    {
        scoring = true;
        // Cleared at the very start, so a second PlayHand for the same roll is refused even after
        // this hand finishes.
        rolledThisRound = false;   // бросок играется один раз
        var state = GameStateManager.Instance;
        var cfg = state.symbolConfig;
        EventBus.Publish(new HandAnimationStartedEvent());
        ResetFields();

        // 1. База: сумма номиналов, затем бонусы жертвы влетают в поле очков
        foreach (int face in faces)
        {
            // Faces are symbol indices into the config, and each adds its entry's diceValue; faces
            // worth 3, 5 and 2 give a base of 10.
            baseScore += cfg.entries[face].diceValue;
            SetText(scoreText, baseScore.ToString());
            yield return new WaitForSeconds(addDelay);
        }
        // Бонусы летят в центр поля очков (координаты Canvas крит-машины)
        Vector2 scoreFieldPos = critMachine != null && critMachine.canvasRT != null && scoreText != null
            ? critMachine.GetCanvasPosition(scoreText.transform) : Vector2.zero;
        // A missing label array counts as empty.
        foreach (var label in sacrificeLabels ?? new SacrificeBonusLabel[0])
        {
            if (label == null || label.CurrentBonus <= 0) continue;
            int reel = label.reelIndex;
            // The bonus is added when the label lands, inside the callback. The amount comes from
            // the game state, not from the label, and that reel's sacrifice is reset right after.
            // Labels with a bonus of 0 or less are skipped.
            yield return label.FlyToTarget(scoreFieldPos, () =>
            {
                baseScore += state.GetSacrificeBonus(reel);
                state.ResetSacrifice(reel);
                SetText(scoreText, baseScore.ToString());
            });
        }
        EventBus.Publish(new HandBasePhaseCompletedEvent());
        yield return new WaitForSeconds(phasePause);

        // 2. Комбинации и криты
        while (TutorialController.HoldCombosPhase) yield return null;
        // The multiplier is the largest combination multiplier, not their product, while bonus
        // base scores add up. Combinations of ×2 +10 and ×3 +5 give +15 to the base and a
        // multiplier of 3.
        multiplier = 1f;
        foreach (var combo in combos)
        {
            baseScore += combo.BonusBaseScore;
            multiplier = Mathf.Max(multiplier, combo.ScoreMultiplier);
        }
        SetText(scoreText, baseScore.ToString());
        ShowMultiplier();
        if (critMachine != null) critMachine.SetBaseMultiplier(multiplier);

        // Opened before the crit and risk checks are triggered, so results these checks raise
        // during this phase are counted.
        countingCrits = true;
        // Cleared before the checks, so a stale value from an earlier spin cannot keep the wait
        // below running.
        critSpinning = false;
        if (combinationSystem != null)
        {
            combinationSystem.TriggerCritCheck();
            combinationSystem.TriggerBloodyLuckyCheck();
        }
        for (int i = 0; i < faces.Length; i++)
        {
            var entry = cfg.entries[faces[i]];
            if (entry.isRisk)
                EventBus.Publish(new RiskCheckEvent { DiceIndex = i, SymbolIndex = faces[i], WinPoints = entry.riskWinPoints, LoseDays = entry.riskLoseDays });
        }
        yield return WaitForCritReels();

        // Старшая кость «Вторая попытка»: один реролл промахов за руку
        if (critMachine != null && state.HasJoker(JokerConfig.JokerEffect.RerollMissedCrits))
        {
            bool respun = false;
            // Records whether the reroll actually started a spin; the joker is reported as used
            // only if it did, so a hand with no misses does not spend it.
            System.Action<CritSpinStartedEvent> onSpin = _ => respun = true;
            EventBus.Subscribe(onSpin);
            yield return critMachine.RerollMissedCritReels();
            EventBus.Unsubscribe(onSpin);
            yield return WaitForCritReels();
            if (respun && seniorDice != null) seniorDice.ReportUsed(JokerConfig.JokerEffect.RerollMissedCrits);
        }
        // Closed after the reroll wait, so crits from rerolled reels still count and later events
        // are ignored.
        countingCrits = false;
        ShowMultiplier();
        // Проигранный риск забрал последние дни — забег окончен, рука на этом обрывается
        if (runOver) yield break;
        EventBus.Publish(new HandCritsPhaseCompletedEvent());
        yield return new WaitForSeconds(phasePause);

        // 3. Итог: база × множитель (+ бонусы старших костей)
        while (TutorialController.HoldFinalPhase) yield return null;
        int bonus = seniorDice != null ? seniorDice.FinalScoreBonus(critCount, combos) : 0;
        // Mathf.RoundToInt rounds halves to even. For example, base 20 × 2.5 + bonus 4 gives 54,
        // while base 5 × 1.5 gives 7.5 and rounds to 8.
        int final = Mathf.RoundToInt(baseScore * multiplier) + bonus;
        SetText(finalText, final.ToString());
        // The first ScoreCalculatedEvent has IsFinal false; the one published after the limit
        // phase repeats the same numbers with IsFinal true.
        EventBus.Publish(new ScoreCalculatedEvent
        {
            BaseScore = baseScore, TotalMultiplier = multiplier, FinalScore = final, RoundTotalScore = final, IsFinal = false
        });
        EventBus.Publish(new HandFinalScoreShownEvent());
        yield return new WaitForSeconds(phasePause);

        // 4. Лимит: из планки вычитается итог
        while (TutorialController.HoldLimitPhase) yield return null;
        // Only the display is clamped; limit itself is unchanged. A limit of 100 and a final of
        // 130 show 0.
        SetText(limitText, Mathf.Max(0, limit - final).ToString());
        EventBus.Publish(new HandLimitDeductedEvent());
        yield return new WaitForSeconds(phasePause);

        // 5. Штраф: GameStateManager засчитывает раунд или отнимает разницу днями
        while (TutorialController.HoldPenaltyPhase) yield return null;
        EventBus.Publish(new ScoreCalculatedEvent
        {
            BaseScore = baseScore, TotalMultiplier = multiplier, FinalScore = final, RoundTotalScore = final, IsFinal = true
        });
        // Проваленный раунд закончил забег — рука не завершается, кнопки остаются выключены
        if (runOver) yield break;
        EventBus.Publish(new HandAnimationCompletedEvent());
        // Cleared before the delay; a new hand still needs a new roll, because rolledThisRound
        // stays false.
        scoring = false;

        // Магазина нет — следующий раунд начинается сам, если забег не окончен
        yield return new WaitForSeconds(nextRoundDelay);
        // The next round is started directly after the delay, and only while days remain.
        if (!runOver && state.DaysRemaining > 0) state.OnUpgradesComplete();
    }

    // Ждём остановки крит-барабанов и прилёта их чисел
    private IEnumerator WaitForCritReels()
    {
        // The frame skipped first gives the crit reels time to raise CritSpinStartedEvent; without
        // it the loop could see critSpinning false and end at once.
        yield return null;
        while (critSpinning || FindFirstObjectByType<CritFlyAnimation>() != null) yield return null;
    }

    private void ResetFields()
    {
        baseScore = 0;
        multiplier = 1f;
        critCount = 0;
        SetText(scoreText, "0");
        SetText(finalText, "0");
        ShowMultiplier();
    }

    private void ShowMultiplier()
    {
        // Shown rounded to a whole number: a multiplier of 2.6 shows x3, and 2.5 shows x2 because
        // halves round to even.
        if (critMachine != null) SetText(critMachine.multiplierText, $"x{Mathf.RoundToInt(multiplier)}");
    }

    private static void SetText(Text text, string value)
    {
        // Every field is optional; a missing Text is skipped silently.
        if (text != null) text.text = value;
    }
}
