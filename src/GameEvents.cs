// ============================================================
// GameEvents.cs
// СЛОТ LAST WAR — Все игровые события
// ============================================================

public class RerollAttemptedEvent
{
    public int RerollNumber;   // Номер попытки
    public int CostInDays;     // Стоимость в днях
}

public class RerollExecutedEvent
{
    public int RerollNumber;
    public int DaysSpent;
}

public class DiceRolledEvent
{
    /// <summary>
    /// Values are indices into SlotSymbolConfig.entries, not die values.
    /// </summary>
    public int[] FaceIndices;  // Выпавшие грани
    public int RerollNumber;
    /// <summary>
    /// Parallel to FaceIndices: entry i tells whether die i was rolled this time or held.
    /// </summary>
    public bool[] SpunMask;    // Маска: true = крутилась, false = заморожена
}

public class CritCheckEvent
{
    public int DiceIndex;      // Индекс кости
    public int SymbolIndex;    // Индекс грани
    public float CritChance;
    public float BonusChance;
    /// <summary>
    /// Only code in the same assembly can set this.
    /// </summary>
    public int CritAddInt { get; internal set; }
}

public class CritTriggeredEvent
{
    public int DiceIndex;
    public int SymbolIndex;
    public float FinalChance;
    /// <summary>
    /// CritTriggeredEvent carries FinalChance as a single value, while CritCheckEvent splits it
    /// into CritChance and BonusChance.
    /// </summary>
    public int CritMultiplier;
}

public class CombinationFoundEvent
{
    public enum CombinationType
    {
        HighCard,
        Pair,            // one pair
        TwoPairs,        // two pairs
        Triple,          // three of a kind
        FullHouse,       // full house
        FourOfAKind,     // four of a kind
        Straight,        // straight (5, mixed types)
        /// <summary>
        /// Differs from Straight only in requiring all five faces to share one type.
        /// </summary>
        StraightClean,   // «чистый стрит» (5, все одного типа)
        FiveOfAKind,     // five of a kind
        // Lucky combinations
        LuckyPairSame,   // 2 удачных одного числа
        LuckyTripleSame, // 3 удачных одного числа
        LuckyQuadSame,   // 4 удачных одного числа
        LuckyFiveSame,   // 5 удачных одного числа
        LuckyPairMixed,  // 2 удачных разных чисел
        LuckyTripleMixed,// 3 удачных разных чисел
        // Кровавая комбинация
        BloodyLuckyCombo,// 5 одинаковых удачных + 2 кровавых
        StiristUP,       // 5 подряд по порядку броска
        StiristDown,     // 5 подряд вне порядка броска
    }

    public CombinationType Type;
    /// <summary>
    /// Indices of the dice that form the combination, not symbol indices.
    /// </summary>
    public int[] DiceIndices;        // Какие кости участвуют
    public float ScoreMultiplier;
    public float CritBonus;          // Бонус от кубов удачи
    /// <summary>
    /// Added to the base score before the multiplier applies, unlike ScoreMultiplier.
    /// </summary>
    public int BonusBaseScore;       // Прямое добавление к базовым очкам (комб. с удачей)
}

public class ScoreCalculatedEvent
{
    public int BaseScore;
    public float TotalMultiplier;
    public int FinalScore;
    public int RoundTotalScore;
    /// <summary>
    /// When false the values are a preview and RoundTotalScore has not yet been credited.
    /// </summary>
    public bool IsFinal;             // true = последний расчёт, очки зачислены в счёт раунда
}

public class DaySpentEvent
{
    public int DaysSpent;
    public int DaysRemaining;
    /// <summary>
    /// Free text used only for display in the log.
    /// </summary>
    public string Reason;
}

public class DayRestoredEvent
{
    public int DaysRestored;
    public int DaysRemaining;
    /// <summary>
    /// Position of the die in the hand that restored the days.
    /// </summary>
    public int SourceDiceIndex;
}

/// <summary>
/// Carries no data, so subscribers must read the day count from game state.
/// </summary>
public class DaysCriticalEvent { }

public class DaysDepletedEvent
{
    public int RoundReached;
    public int TotalScore;
}

public class RoundStartedEvent
{
    public int RoundNumber;
    public int ScoreTarget;
    public int FreeRerolls;
    public int RewardDays;
    public int PenaltyDays;
}

public class RoundPassedEvent
{
    public int RoundNumber;
    public int ScoreTarget;       // пороговое очко раунда
    public int FinalScore;        // набранные очки
    public int DaysRemaining;     // сколько дней осталось
    public int RewardDays;
}

public class RoundFailedEvent
{
    public int RoundNumber;
    public int ScoreTarget;       // пороговое очко раунда
    /// <summary>
    /// This field always holds a value below ScoreTarget for this event.
    /// </summary>
    public int FinalScore;        // набранные очки (меньше порога)
    public int DaysLost;          // на сколько дней сокращена шкала
}

/// <summary>
/// Fires for both outcomes, alongside RoundPassedEvent or RoundFailedEvent.
/// </summary>
public class RoundCompletedEvent
{
    public int RoundNumber;
    public bool Passed;           // true = прохождение, false = провал
}

public class FaceUpgradedEvent
{
    public enum UpgradeType { Bloody, Lucky }
    public int DiceIndex;          // индекс кубика, который улучшился
    public int OldSymbolIndex;
    public int NewSymbolIndex;
    public UpgradeType Type;
}

public class RerollUpgradedEvent
{
    /// <summary>
    /// Replaces the whole reroll cost table rather than changing a single entry.
    /// </summary>
    public int[] NewCostTable;
}

public class PlayHandEvent
{
    public int[] FaceIndices;    // индексы граней из SlotSymbolConfig.entries
}

public class CritResolvedEvent
{
    public int DiceIndex;
    public int SymbolIndex;
    public bool CritTriggered;
    public int CritMultiplier;
    public float FinalChance;
    /// <summary>
    /// Marks the lucky die of a combined bloody and lucky cube, which is resolved through the
    /// BloodyLucky events.
    /// </summary>
    public bool IsBloodyLucky;   // true для удачной кости кровавого+удачного кубика
}

// --- Crit spin and hand animation events ---

public class CritSpinStartedEvent { }        // начало анимации крит-спина
public class CritSpinCompletedEvent { }      // анимация крит-спина завершена

public class HandAnimationStartedEvent { }  // запущена последовательность анимации руки
/// <summary>
/// The phase events are ordered from 1 to 3 between HandAnimationStartedEvent and
/// HandAnimationCompletedEvent.
/// </summary>
public class HandBasePhaseCompletedEvent { } // фаза 1: базовые очки добавлены
public class HandCritsPhaseCompletedEvent { } // фаза 2: криты показаны
public class HandFinalScoreShownEvent { }    // фаза 3: показан итоговый счёт
public class HandLimitDeductedEvent { }      // фаза 3: лимит списан
public class HandAnimationCompletedEvent { }  // анимация руки завершена

public class CritRerollEvent { }


// --- Joker & character system events ---

public class JokerChangedEvent
{
    public int Slot;        // слот рюкзака
    /// <summary>
    /// Index into SlotSymbolConfig.entries, the same index space used for dice faces.
    /// </summary>
    public int JokerIndex;  // SlotSymbolConfig.entries index
}

public class JokerSlotClickedEvent
{
    public int Slot;
}

public class BloodyLuckyCritCheckEvent
{
    /// <summary>
    /// Position in the faces array, not a symbol index.
    /// </summary>
    public int BloodyDiceIndex;   // индекс кровавого кубика в массиве faces
    public int LuckySymbolIndex;  // индекс удачной грани
    public int DaysToRestore;     // дни от удачной грани
}

public class BloodyLuckyCritResolvedEvent
{
    public int BloodyDiceIndex;
    public bool CritTriggered;
    public int DaysToRestore;
    public int CritMultiplier;
}

// --- Shop & economy events ---

public class ShopOpenedEvent { }        // магазин открыт
public class ShopClosedEvent { }        // магазин закрыт

public class DicePurchasedEvent
{
    public int SymbolIndex;             // индекс грани из SlotSymbolConfig.entries
}

public class PerkPurchasedEvent
{
    public int PerkIndex;               // индекс perk
}

public class CharacterConfirmedEvent
{
    public string CharacterId;
    public int FaceSlotLimit;
    public int StartingDays;
    public CharacterConfig.StartingFace[] StartingFaces;
    public string[] SeniorDiceIds;
}

public class CharacterUnlockedEvent
{
    public string CharacterId;
}

public class SeniorDieUsedEvent
{
    public int Slot;
    public string DieId;
}

public class SeniorDieCooldownChangedEvent
{
    public int Slot;
    public bool Ready;           // true = активен, false = на КД
    /// <summary>
    /// Counts hands, not rounds or days, until the die becomes ready again.
    /// </summary>
    public int HandsRemaining;   // рук до активации
}

public class SeniorDieLabelEvent
{
    public int Slot;
    public string Text;
}

public class ShopSkippedEvent { }

public class ShopRerolledEvent
{
    public int Cost;
}

// --- Risk die events ---

public class RiskCheckEvent             // проверка риск-грани
{
    public int DiceIndex;
    public int SymbolIndex;
    /// <summary>
    /// Either WinPoints is awarded or LoseDays are deducted, depending on Won in RiskResolvedEvent.
    /// </summary>
    public int WinPoints;
    public int LoseDays;
}

public class RiskResolvedEvent          // результат для риск-грани
{
    public int DiceIndex;
    public bool Won;
    public int WinPoints;
    public int LoseDays;
}
