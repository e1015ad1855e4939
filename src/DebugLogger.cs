/*
 * Writes one readable Unity console line for each of thirteen game event types published through
 * EventBus, covering rounds, rerolls, dice, combinations, crits, days and game over. OnEnable
 * registers one handler per event type, and OnDisable removes the same method groups, so logging
 * follows the component's enabled state. The handlers only read event fields and format them.
 * DescribeDice turns face indices into names by looking them up in the symbol config held by
 * GameStateManager.
 */
using UnityEngine;

/// <summary>
/// Расширенный DebugLogger.
/// Выводит в лог события раунда, бросков, комбинаций, критов и дней.
/// Подключается как компонент к любому GameObject в сцене.
/// </summary>
public class DebugLogger : MonoBehaviour
{
    /// <summary>
    /// Subscribing here pairs with OnDisable, so a disabled or destroyed logger leaves no handlers
    /// on the static bus that would keep calling into this object.
    /// </summary>
    private void OnEnable()
    {
        EventBus.Subscribe<RoundStartedEvent>(OnRoundStarted);
        EventBus.Subscribe<RerollAttemptedEvent>(OnRerollAttempted);
        EventBus.Subscribe<RerollExecutedEvent>(OnRerollExecuted);
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Subscribe<CritCheckEvent>(OnCritCheck);
        EventBus.Subscribe<CritTriggeredEvent>(OnCritTriggered);
        EventBus.Subscribe<ScoreCalculatedEvent>(OnScoreCalculated);
        EventBus.Subscribe<DaySpentEvent>(OnDaySpent);
        EventBus.Subscribe<DayRestoredEvent>(OnDayRestored);
        EventBus.Subscribe<RoundPassedEvent>(OnRoundPassed);
        EventBus.Subscribe<RoundFailedEvent>(OnRoundFailed);
        EventBus.Subscribe<DaysDepletedEvent>(OnDaysDepleted);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<RoundStartedEvent>(OnRoundStarted);
        EventBus.Unsubscribe<RerollAttemptedEvent>(OnRerollAttempted);
        EventBus.Unsubscribe<RerollExecutedEvent>(OnRerollExecuted);
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Unsubscribe<CritCheckEvent>(OnCritCheck);
        EventBus.Unsubscribe<CritTriggeredEvent>(OnCritTriggered);
        EventBus.Unsubscribe<ScoreCalculatedEvent>(OnScoreCalculated);
        EventBus.Unsubscribe<DaySpentEvent>(OnDaySpent);
        EventBus.Unsubscribe<DayRestoredEvent>(OnDayRestored);
        EventBus.Unsubscribe<RoundPassedEvent>(OnRoundPassed);
        EventBus.Unsubscribe<RoundFailedEvent>(OnRoundFailed);
        EventBus.Unsubscribe<DaysDepletedEvent>(OnDaysDepleted);
    }

    /// <summary>
    /// Returns "idx_N" when there is no GameStateManager instance or config, or when the index is
    /// at or past the end of entries, so a log line is still produced. A bloody face gets only the
    /// bloody tag, even if it is also lucky. Example: a lucky entry with diceValue 3 and critChance
    /// 0.25 formats as name(d3) [УДАЧА 25%].
    /// </summary>
    private string DescribeDice(int symbolIdx)
    {
        var cfg = GameStateManager.Instance?.symbolConfig;
        if (cfg == null || symbolIdx >= cfg.entries.Length)
            return $"idx_{symbolIdx}";
        var e = cfg.entries[symbolIdx];
        string tag = "";
        if (e.isBloody) tag = " [КРОВАВЫЙ]";
        else if (e.isLucky) tag = $" [УДАЧА {e.critChance * 100:F0}%]";
        return $"{e.name}(d{e.diceValue}){tag}";
    }

    private void OnRoundStarted(RoundStartedEvent e)
        => Debug.Log($"🎲 РАУНД {e.RoundNumber} | Планка: {e.ScoreTarget} очков");

    /// <summary>
    /// A cost of zero prints the free label instead of "0 дн.".
    /// </summary>
    private void OnRerollAttempted(RerollAttemptedEvent e)
        => Debug.Log($"🎯 Реролл #{e.RerollNumber} | {(e.CostInDays == 0 ? "бесплатно" : $"{e.CostInDays} дн.")}");

    private void OnRerollExecuted(RerollExecutedEvent e)
        => Debug.Log($"▶️ Реролл выполнен #{e.RerollNumber} | Потрачено: {e.DaysSpent} дн.");

    /// <summary>
    /// The descriptions keep the order of FaceIndices, so position i in the logged line matches die
    /// i.
    /// </summary>
    private void OnDiceRolled(DiceRolledEvent e)
    {
        var names = new string[e.FaceIndices.Length];
        for (int i = 0; i < e.FaceIndices.Length; i++)
            names[i] = DescribeDice(e.FaceIndices[i]);
        Debug.Log($"🎲 Выпало: {string.Join(" | ", names)}");
    }

    private void OnCombinationFound(CombinationFoundEvent e)
        => Debug.Log($"✅ Комбинация: {e.Type} | x{e.ScoreMultiplier} | Кости: [{string.Join(", ", e.DiceIndices)}]");

    /// <summary>
    /// The shown chance is the base chance plus the bonus, both as fractions, so 0.25 and 0.10
    /// print as 35%, rounded to a whole percent.
    /// </summary>
    private void OnCritCheck(CritCheckEvent e)
        => Debug.Log($"🎰 Крит-чек | {DescribeDice(e.SymbolIndex)} | Шанс: {(e.CritChance + e.BonusChance) * 100:F0}%");

    private void OnCritTriggered(CritTriggeredEvent e)
        => Debug.Log($"💥 КРИТ СРАБОТАЛ! {DescribeDice(e.SymbolIndex)} | +x2 к множителю | Шанс был: {e.FinalChance * 100:F0}%");

    /// <summary>
    /// TotalMultiplier is printed to one decimal place, so a multiplier of 1.57 shows as 1.6 and
    /// the printed product is only approximate.
    /// </summary>
    private void OnScoreCalculated(ScoreCalculatedEvent e)
        => Debug.Log($"📊 {e.BaseScore} x {e.TotalMultiplier:F1} = {e.FinalScore} | Раунд итого: {e.RoundTotalScore}");

    private void OnDaySpent(DaySpentEvent e)
        => Debug.Log($"📅 -{e.DaysSpent} дн. ({e.Reason}) | Осталось: {e.DaysRemaining}");

    private void OnDayRestored(DayRestoredEvent e)
        => Debug.Log($"❤️ +{e.DaysRestored} дн. от кости {e.SourceDiceIndex} | Осталось: {e.DaysRemaining}");

    private void OnRoundPassed(RoundPassedEvent e)
        => Debug.Log($"🏆 РАУНД {e.RoundNumber} ПРОЙДЕН | {e.FinalScore}/{e.ScoreTarget} | Дней: {e.DaysRemaining}");

    private void OnRoundFailed(RoundFailedEvent e)
        => Debug.Log($"💀 РАУНД {e.RoundNumber} ПРОВАЛЕН | {e.FinalScore}/{e.ScoreTarget} | -{e.DaysLost} дн.");

    private void OnDaysDepleted(DaysDepletedEvent e)
        => Debug.Log($"☠️ ИГРА ОКОНЧЕНА | Раунд: {e.RoundReached} | Очки: {e.TotalScore}");

}
