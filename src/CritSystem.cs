using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Проверяет каждую кость на критический удар.
/// Если выпала счастливая комбинация — добавляет бонус шанса крита.
/// </summary>
public class CritSystem : MonoBehaviour
{
    /// <summary>
    /// Summed over all same-symbol lucky combinations in a roll. It is reset only by
    /// DiceRolledEvent.
    /// </summary>
    private float bonusChance;

    /// <summary>
    /// Если игрок набрал пару из разных счастливых символов — гарантируем хотя бы 1 крит.
    /// Гарантия срабатывает ТОЛЬКО когда ничто больше не сработало (ни счастливая
    /// комбинация, ни base critChance).
    /// </summary>
    private bool guaranteeOneCrit;

    /// <summary>
    /// true если хотя бы одна кость действительно критнула (базовый шанс, бонус от
    /// комбинации или гарантия). Используется чтобы понять — нужна ли гарантия
    /// для оставшихся попыток-проверок.
    /// </summary>
    private bool anyCritTriggered;

    /// <summary>
    /// Сколько костей в смешанной паре: проверки идут по каждой из них, и гарантия ждёт последнюю.
    /// </summary>
    private int mixedPairSize;

    private List<CritCheckEvent> pendingCrits = new List<CritCheckEvent>();

    private void OnEnable()
    {
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Subscribe<CritCheckEvent>(OnCritCheck);
        EventBus.Subscribe<BloodyLuckyCritCheckEvent>(OnBloodyLuckyCritCheck);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Unsubscribe<CritCheckEvent>(OnCritCheck);
        EventBus.Unsubscribe<BloodyLuckyCritCheckEvent>(OnBloodyLuckyCritCheck);
    }

    private void OnDiceRolled(DiceRolledEvent e)
    {
        bonusChance      = 0f;
        guaranteeOneCrit = false;
        anyCritTriggered = false;
        pendingCrits.Clear();
    }

    private void OnCombinationFound(CombinationFoundEvent e)
    {
        // All Lucky*Same types add their own CritBonus. Several in one roll stack.
        if (e.Type == CombinationFoundEvent.CombinationType.LuckyPairSame)
            bonusChance += e.CritBonus;

        if (e.Type == CombinationFoundEvent.CombinationType.LuckyTripleSame)
            bonusChance += e.CritBonus;

        if (e.Type == CombinationFoundEvent.CombinationType.LuckyQuadSame)
            bonusChance += e.CritBonus;

        if (e.Type == CombinationFoundEvent.CombinationType.LuckyFiveSame)
            bonusChance += e.CritBonus;

        if (e.Type == CombinationFoundEvent.CombinationType.LuckyPairMixed)
        {
            guaranteeOneCrit = true;
            mixedPairSize = e.DiceIndices.Length;
        }
    }

    private void OnBloodyLuckyCritCheck(BloodyLuckyCritCheckEvent e)
    {
        // Шанс берём напрямую из конфига для конкретного типа счастливой кости
        SlotSymbolConfig config = GameStateManager.Instance?.symbolConfig;
        if (config == null) return;

        float pityBonus = GameStateManager.Instance != null
            ? GameStateManager.Instance.critPityBonus : 0f;

        // Here the combination bonus is not added. Only the config chance plus pity counts,
        // clamped to [0,1].
        float baseChance        = config.entries[e.LuckySymbolIndex].critChance + pityBonus;
        float clampedBase        = Mathf.Clamp01(baseChance);

        bool triggered = Random.value < clampedBase;

        Debug.Log($"[CritSystem] BloodyLucky кость {e.BloodyDiceIndex} | Шанс: {clampedBase * 100f:F0}% | {(triggered ? "✅ x2" : "❌ x1")}");

        EventBus.Publish(new CritResolvedEvent
        {
            DiceIndex      = e.BloodyDiceIndex,
            SymbolIndex    = e.LuckySymbolIndex,
            CritTriggered  = triggered,
            CritMultiplier = 2,
            FinalChance    = clampedBase,
            IsBloodyLucky  = true
        });
    }

    private void OnCritCheck(CritCheckEvent e)
    {
        // Добавляем pity бонус к базовому шансу
        float pityBonus = GameStateManager.Instance != null
            ? GameStateManager.Instance.critPityBonus : 0f;

        float baseChance = Mathf.Clamp01(e.CritChance + bonusChance + pityBonus);

        float roll       = Random.value;
        bool  triggered  = roll < baseChance;

        pendingCrits.Add(e);

        Debug.Log($"[CritSystem] Кость {e.DiceIndex} | Шанс: {baseChance * 100f:F0}% | Бросок: {roll * 100f:F0} | {(triggered ? "✅ СРАБОТАЛ" : "❌ не сработал")}");

        int mult = 1;
        SlotSymbolConfig config = GameStateManager.Instance?.symbolConfig;
        // Falls back to 1 when the config is missing or the index is past the entries.
        if (config != null && e.SymbolIndex < config.entries.Length)
            mult = config.entries[e.SymbolIndex].critMultiplier;

        bool finalCritTriggered = triggered;

        // Гарантия из пары: если к последней проверке ни одна не критнула,
        // крит засчитывается. CritTriggeredEvent публикуется не больше
        // одного раза на проверку.
        if (triggered)
        {
            anyCritTriggered = true;

            EventBus.Publish(new CritTriggeredEvent
            {
                DiceIndex      = e.DiceIndex,
                SymbolIndex    = e.SymbolIndex,
                CritMultiplier = mult,
                FinalChance    = baseChance
            });
        }
        else if (guaranteeOneCrit && !anyCritTriggered && IsLastPendingCrit(e))
        {
            // Гарантия срабатывает, если до этого ни одна проверка не критнула.
            finalCritTriggered = true;
            anyCritTriggered   = true;

            EventBus.Publish(new CritTriggeredEvent
            {
                DiceIndex      = e.DiceIndex,
                SymbolIndex    = e.SymbolIndex,
                CritMultiplier = mult,
                FinalChance    = baseChance
            });
        }

        EventBus.Publish(new CritResolvedEvent
        {
            DiceIndex      = e.DiceIndex,
            SymbolIndex    = e.SymbolIndex,
            CritTriggered  = finalCritTriggered,
            CritMultiplier = mult,
            FinalChance    = baseChance
        });
    }

    /// <summary>
    /// Проверяет, является ли событие последней проверкой броска: поступило столько проверок,
    /// сколько костей в смешанной паре.
    /// </summary>
    private bool IsLastPendingCrit(CritCheckEvent e)
    {
        return pendingCrits.Count == mixedPairSize;
    }
}
