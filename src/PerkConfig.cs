using UnityEngine;

/// <summary>
/// Улучшения за действия: иконки, описания и бонусы.
/// Создаётся как ScriptableObject (Right click > Create > Slot Machine > Perk Config).
/// </summary>
[CreateAssetMenu(fileName = "PerkConfig", menuName = "Slot Machine/Perk Config")]
public class PerkConfig : ScriptableObject
{
    /// <summary>
    /// Each combination type belongs to exactly one package; PackageContains, PackageTitle and
    /// PackageDescription must be kept in step when members change.
    /// </summary>
    public enum ComboPackage
    {
        Frequent, // Пара, Две пары, Тройка
        Rare,     // Фулл-хаус, Каре, Пять одинаковых
        Special   // Стрит, Старшая кость
    }

    public static string PackageTitle(ComboPackage p)
    {
        switch (p)
        {
            case ComboPackage.Frequent: return "Частые руки";
            case ComboPackage.Rare: return "Редкие руки";
            case ComboPackage.Special: return "Особые";
            // An enum value with no case falls back to its member name rather than failing.
            default: return p.ToString();
        }
    }

    public static string PackageDescription(ComboPackage p)
    {
        switch (p)
        {
            case ComboPackage.Frequent: return "Пара, Две пары, Тройка";
            case ComboPackage.Rare: return "Фулл-хаус, Каре, Пять одинаковых";
            case ComboPackage.Special: return "Стрит, Старшая кость";
            // An unknown package yields an empty description.
            default: return "";
        }
    }

    /// <summary>
    /// Осмыслен ли комбо-пакет для данного улучшения: пакет, прямо
    /// противоречащий замыслу улучшения, не подходит.
    /// </summary>
    public static bool PackageMakesSense(PerkEffect effect, ComboPackage package)
    {
        // Packages that contradict a perk's own condition are rejected, e.g. EmptyLife only counts
        // High Card, so only Special fits; ThreeWitnesses needs three equal neighbours, which
        // Special never contains.
        switch (effect)
        {
            case PerkEffect.EmptyLife: return package == ComboPackage.Special;
            case PerkEffect.Reborn: return package == ComboPackage.Special;
            case PerkEffect.ThreeWitnesses: return package != ComboPackage.Special;
            case PerkEffect.OneRoad: return package != ComboPackage.Special;
            // Two pairs fall only in Frequent, so every other package is rejected.
            case PerkEffect.TwoFates: return package == ComboPackage.Frequent;
            // Perks not listed accept every package.
            default: return true;
        }
    }

    /// <summary>Входит ли комбинация в данный комбо-пакет.</summary>
    public static bool PackageContains(ComboPackage p, CombinationFoundEvent.CombinationType t)
    {
        switch (p)
        {
            case ComboPackage.Frequent:
                return t == CombinationFoundEvent.CombinationType.Pair
                    || t == CombinationFoundEvent.CombinationType.TwoPairs
                    || t == CombinationFoundEvent.CombinationType.Triple;
            case ComboPackage.Rare:
                return t == CombinationFoundEvent.CombinationType.FullHouse
                    || t == CombinationFoundEvent.CombinationType.FourOfAKind
                    || t == CombinationFoundEvent.CombinationType.FiveOfAKind;
            case ComboPackage.Special:
                return t == CombinationFoundEvent.CombinationType.Straight
                    || t == CombinationFoundEvent.CombinationType.HighCard;
            // Types outside the three packages, including any added later, belong to none of them.
            default: return false;
        }
    }

    /// <summary>
    /// Explicit values keep serialized perk entries stable; add members at the end instead of
    /// renumbering.
    /// </summary>
    public enum PerkEffect
    {
        BlindFaith = 0,          // Слепая Вера: сыграл руку первым броском → +d
        Bandaged = 1,            // Смирение: сыграл руку слабее первого броска → +d
        Swing = 2,               // Качели: номиналы руки чередуются чёт/нечет → +d
        ThreeWitnesses = 3,      // Три Свидетеля: 3 соседних кубика с одинаковым номиналом
        BurningDays = 4,         // Догорающие Дни: сыграл руку на 4-м ролле или позже
        PettyBargain = 5,        // Мелкий Торг: реролл не изменил основу руки (пара → пара)
        FirstBreath = 6,         // Первый Вздох: ровно 1 кубик = 1
        Discord = 7,             // Разлад: все соседние кубики отличаются больше чем на 1
        Insight = 8,             // Прозрение: 3+ кубиков одинаковым числом на первом ролле
        ThirstForLife = 9,       // Жажда Жизни: рука принесла больше очков, чем предыдущая
        BeginningAndEnd = 10,    // Начало и Конец: сумма 1-го и 5-го кубиков равна 6 или 8
        Solitude = 11,           // Одиночество: каждый кубик отличается по номиналу от соседних
        KindredSouls = 12,       // Родство Душ: начальная рука раунда — пара
        EmptyLife = 13,          // Пустая Жизнь: сыграна только Старшая кость
        Reborn = 14,             // Перерождение: сыграна Старшая кость или Стрит
        FateMockery = 15,        // Насмешка Судьбы: перекрученный кубик выпал тем же числом
        Predestination = 16,     // Предначертание: после ролла кости стоят по возрастанию или убыванию
        OneRoad = 17,            // Одна Дорога: все кубики руки одной чётности — все чётные или все нечётные
        FleshOfFlesh = 18,       // Плоть от Плоти: кубик = сумме двух соседей
        Anniversary = 19,        // Пятилетие: сумма руки делится на 5 без остатка
        OwnPlace = 20,           // Своё Место: номинал кубика = его позиции (тройка на 3-м кубике)
        TwoFates = 21,           // Две Судьбы: сыграна рука — две пары
        YouthAndAge = 22,        // Юность и Старость: сумма крайних кубиков больше суммы средних
        SparkOfLife = 23,        // Искра Жизни: хотя бы одна единица в руке
        Persistence = 24,        // Упорство: рука на 6-м ролле или позже
        FullCup = 25,            // Полная Чаша: хотя бы одна шестёрка в руке
        WhiteCrow = 26,          // Белая Ворона: средний кубик отличается от остальных
        PreciseCalculation = 27, // Точный Расчёт: сумма переброшенных кубиков = 8 или 10
        Trinity = 28,            // Триединство: число роллов за раунд кратно 3
        SecondChance = 29,       // Второй Шанс: ровно одна двойка в руке
        FullyLived = 30          // Прожито Сполна: каждый кубик переброшен хотя бы раз за раунд
    }

    /// <summary>
    /// Order here need not follow the enum, and each entry's description text is written separately
    /// from its bonus fields, so changing a bonus requires updating the text too.
    /// </summary>
    public PerkEntry[] entries = new PerkEntry[]
    {
        new PerkEntry
        {
            title = "Смирение",
            description = "Сыгранная рука слабее изначально выпавшей: +15 очков, +3 множитель, +3 дня",
            price = 0,
            effect = PerkEffect.Bandaged,
            bonusScore = 15, bonusMult = 3, bonusDays = 3
        },
        new PerkEntry
        {
            title = "Слепая Вера",
            description = "Рука сыграна первым броском: +15 очков, +3 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.BlindFaith,
            bonusScore = 15, bonusMult = 3, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Качели",
            description = "Номиналы руки чередуются чёт/нечет (например 2-3-4-5-6): +15 очков, +3 множитель, +3 дня",
            price = 0,
            effect = PerkEffect.Swing,
            bonusScore = 15, bonusMult = 3, bonusDays = 3
        },
        new PerkEntry
        {
            title = "Три Свидетеля",
            description = "Три соседних кубика с одинаковым номиналом: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.ThreeWitnesses,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Догорающие Дни",
            description = "Рука сыграна на 4-м ролле или позже: +5 очков, +3 множитель, +4 дня",
            price = 0,
            effect = PerkEffect.BurningDays,
            bonusScore = 5, bonusMult = 3, bonusDays = 4
        },
        new PerkEntry
        {
            title = "Мелкий Торг",
            description = "Реролл не изменил основу руки (пара осталась той же парой): +5 очков, +1 множитель, +1 день",
            price = 0,
            effect = PerkEffect.PettyBargain,
            bonusScore = 5, bonusMult = 1, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Первый Вздох",
            description = "Ровно один кубик руки выпал единицей: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.FirstBreath,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Разлад",
            description = "Каждый кубик отличается от соседнего больше чем на 1 (например 2-4-6-1-3): +15 очков, +4 множитель, +4 дня",
            price = 0,
            effect = PerkEffect.Discord,
            bonusScore = 15, bonusMult = 4, bonusDays = 4
        },
        new PerkEntry
        {
            title = "Прозрение",
            description = "На первом ролле раунда выпало 3 и более кубика с одним числом: +20 очков, +4 множитель, +1 день",
            price = 0,
            effect = PerkEffect.Insight,
            bonusScore = 20, bonusMult = 4, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Жажда Жизни",
            description = "Рука принесла больше очков, чем предыдущая: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.ThirstForLife,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Начало и Конец",
            description = "Сумма первого и пятого кубика равна 6 или 8: +5 очков, +1 множитель, +1 день",
            price = 0,
            effect = PerkEffect.BeginningAndEnd,
            bonusScore = 5, bonusMult = 1, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Одиночество",
            description = "Каждый кубик отличается по номиналу от соседних: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.Solitude,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Родство Душ",
            description = "Изначальная рука раунда — пара: +5 очков, +1 множитель, +1 день",
            price = 0,
            effect = PerkEffect.KindredSouls,
            bonusScore = 5, bonusMult = 1, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Пустая Жизнь",
            description = "Сыграна рука без комбинаций — только Старшая кость: +20 очков, +4 множитель, +4 дня",
            price = 0,
            effect = PerkEffect.EmptyLife,
            bonusScore = 20, bonusMult = 4, bonusDays = 4
        },
        new PerkEntry
        {
            title = "Перерождение",
            description = "Сыгранная рука — Старшая кость или Стрит: +15 очков, +4 множитель, +4 дня",
            price = 0,
            effect = PerkEffect.Reborn,
            bonusScore = 15, bonusMult = 4, bonusDays = 4
        },
        new PerkEntry
        {
            title = "Насмешка Судьбы",
            description = "Перекрученный кубик выпал тем же числом: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.FateMockery,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Предначертание",
            description = "После ролла кости стоят по возрастанию или убыванию: +20 очков, +4 множитель, +5 дней",
            price = 0,
            effect = PerkEffect.Predestination,
            bonusScore = 20, bonusMult = 4, bonusDays = 5
        },
        new PerkEntry
        {
            title = "Одна Дорога",
            description = "Все кубики руки одной чётности — все чётные или все нечётные: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.OneRoad,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Плоть от Плоти",
            description = "Кубик равен сумме двух своих соседей (например 2-5-3): +5 очков, +1 множитель, +1 день",
            price = 0,
            effect = PerkEffect.FleshOfFlesh,
            bonusScore = 5, bonusMult = 1, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Пятилетие",
            description = "Сумма руки делится на 5 без остатка: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.Anniversary,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Своё Место",
            description = "Номинал кубика совпадает с номером его барабана (тройка на третьем): +5 очков, +1 множитель, +1 день",
            price = 0,
            effect = PerkEffect.OwnPlace,
            bonusScore = 5, bonusMult = 1, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Две Судьбы",
            description = "Сыгранная рука — две пары: +10 очков, +3 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.TwoFates,
            bonusScore = 10, bonusMult = 3, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Юность и Старость",
            description = "Сумма крайних кубиков больше суммы трёх средних: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.YouthAndAge,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Искра Жизни",
            description = "В руке есть хотя бы одна единица: +5 очков, +1 множитель, +1 день",
            price = 0,
            effect = PerkEffect.SparkOfLife,
            bonusScore = 5, bonusMult = 1, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Упорство",
            description = "Рука сыграна на 6-м ролле или позже: +15 очков, +3 множитель, +4 дня",
            price = 0,
            effect = PerkEffect.Persistence,
            bonusScore = 15, bonusMult = 3, bonusDays = 4
        },
        new PerkEntry
        {
            title = "Полная Чаша",
            description = "В руке есть хотя бы одна шестёрка: +5 очков, +1 множитель, +1 день",
            price = 0,
            effect = PerkEffect.FullCup,
            bonusScore = 5, bonusMult = 1, bonusDays = 1
        },
        new PerkEntry
        {
            title = "Белая Ворона",
            description = "Средний кубик отличается от всех остальных: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.WhiteCrow,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Точный Расчёт",
            description = "Сумма переброшенных кубиков равна 8 или 10: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.PreciseCalculation,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Триединство",
            description = "Число роллов за раунд кратно трём (рука на 3-м, 6-м… ролле): +15 очков, +3 множитель, +3 дня",
            price = 0,
            effect = PerkEffect.Trinity,
            bonusScore = 15, bonusMult = 3, bonusDays = 3
        },
        new PerkEntry
        {
            title = "Второй Шанс",
            description = "Ровно одна двойка в руке: +10 очков, +2 множитель, +2 дня",
            price = 0,
            effect = PerkEffect.SecondChance,
            bonusScore = 10, bonusMult = 2, bonusDays = 2
        },
        new PerkEntry
        {
            title = "Прожито Сполна",
            description = "Каждый кубик переброшен за раунд хотя бы раз: +15 очков, +3 множитель, +3 дня",
            price = 0,
            effect = PerkEffect.FullyLived,
            bonusScore = 15, bonusMult = 3, bonusDays = 3
        },
    };

    /// <summary>
    /// Serializable so the entries array is stored in the asset and editable in the Inspector; the
    /// defaults below apply to entries added there.
    /// </summary>
    [System.Serializable]
    public class PerkEntry
    {
        public Sprite icon;
        public string title = "Улучшение";
        [TextArea]
        public string description = "";
        /// <summary>
        /// Price is in days, the same resource the bonusDays fields grant.
        /// </summary>
        [Tooltip("Цена в днях (0 = бесплатно)")]
        public int price = 0;

        /// <summary>
        /// The default is a real effect, not a neutral one, so a newly added entry triggers the
        /// Bandaged rule until it is changed.
        /// </summary>
        public PerkEffect effect = PerkEffect.Bandaged;

        [Header("Бонусы при срабатывании")]
        public int bonusScore;
        public int bonusMult;
        public int bonusDays;
    }
}
