using UnityEngine;

/// <summary>
/// Конфигурация джокеров: все возможные джокеры, их описания и спрайты.
/// Создаётся как ScriptableObject (Right click > Create > Slot Machine > Joker Config).
/// </summary>
[CreateAssetMenu(fileName = "JokerConfig", menuName = "Slot Machine/Joker Config")]
public class JokerConfig : ScriptableObject
{
    /// <summary>
    /// Numeric values are written out because serialized entries store the effect as its integer;
    /// renumbering or reordering members would silently change what existing assets mean.
    /// </summary>
    public enum JokerEffect
    {
        None = 0,

        // Удача
        RerollMissedCrits = 1,   // пересчитать кости, не дотянувшие до крита (1 реролл на ход)
        DoubleCritChance = 2,
        BonusBaseScore = 3,
        ExtraDie = 4,

        // Комбинации
        Ogranka = 5,             // Огранка: раз в несколько рук сортирует кости по возрастанию
        Dvoinik = 6,             // Двойник: пара в руке → копия значения на соседний свободный слот
        FinalTouch = 7,          // Последний Штрих: Стрит, Чистый стрит или Пять одинаковых → бонус очков и дней

        // Удача
        Compensation = 8,        // Компенсация: без критов в руке +5% шанса, сбрасывается сработавшим критом
        LuckyCascade = 9,        // Каскад удачи: ≥2 критов в руке → бонус очков

        // Кровь
        Ukus = 10,               // Укус: кровавая кость заражает соседа не-кровь → тот становится кровавым
        Loner = 11,              // Одиночка: ровно 1 кровавая грань в руке → +1 день к возврату
        Rebirth = 12             // Перерождение: дней меньше порога → экстренный возврат дней
    }

    /// <summary>Смысловая группа кости — для порядка в конфиге и группировки в дропдаунах.</summary>
    public enum DieCategory
    {
        /// <summary>
        /// Order here is the grouping order in the config and dropdowns; values are serialized as
        /// integers, so append rather than insert.
        /// </summary>
        Luck,   // Удача
        Combos, // Комбинации
        Blood   // Кровь
    }

    [System.Serializable]
    public class JokerEntry
    {
        /// <summary>
        /// Empty by default; an entry left without an id can never be found by FindIndexById.
        /// </summary>
        [Tooltip("Уникальный id — на него ссылаются персонажи")]
        public string id = "";
        public string name;
        public Sprite sprite;
        [TextArea]
        public string description;
        public JokerEffect effect;
        [Tooltip("Смысловая группа кости — для порядка в конфиге и группировки в дропдаунах")]
        public DieCategory category;

        [Header("Автоматическая кость (с перезарядкой)")]
        [Tooltip("Срабатывает сама, когда заряжена. Иначе — пассивная (работает всегда)")]
        public bool isActive;
        /// <summary>
        /// Only read for entries with isActive set; passive entries keep the default 3 but never
        /// count it down here.
        /// </summary>
        [Tooltip("Сколько рук нужно сыграть между использованиями")]
        public int cooldownHands = 3;

        /// <summary>
        /// Generic bonus fields shared by several effects; each effect reads only the ones it
        /// needs, and unused ones stay zero.
        /// </summary>
        [Header("Бонусы эффекта (Последний Штрих и т.п.)")]
        public int bonusScore;
        public int bonusDays;

        /// <summary>
        /// Range limits the Inspector to 0..0.5, so one hand without crits can add at most fifty
        /// percentage points; 0.05 means five points per hand.
        /// </summary>
        [Tooltip("Компенсация: прибавка к шансу крита за каждую руку без критов (0.05 = +5%)")]
        [Range(0f, 0.5f)]
        public float critChanceStep = 0.05f; // Компенсация: сколько добавлять к шансу крита

        /// <summary>
        /// Rebirth triggers when remaining days are below this value, so with 5 it fires at 4 days
        /// or fewer, not at 5.
        /// </summary>
        [Tooltip("Перерождение: порог дней, ниже которого срабатывает экстренный возврат")]
        public int daysThreshold = 5;
    }

    /// <summary>
    /// Position in this array is the joker index used elsewhere (jokerSlots holds these indices),
    /// so inserting or reordering entries shifts which joker a saved slot refers to.
    /// </summary>
    [Tooltip("Все джокеры в игре. Ссылайтесь на id из них в конфиге каждого персонажа")]
    public JokerEntry[] entries = new JokerEntry[]
    {
        // ── Удача ──
        new JokerEntry
        {
            id = "reroll_crits", name = "Вторая попытка", effect = JokerEffect.RerollMissedCrits,
            description = "Перекручивает промахнувшиеся криты один раз за руку",
            category = DieCategory.Luck, isActive = false
        },
        new JokerEntry
        {
            id = "compensation", name = "Компенсация", effect = JokerEffect.Compensation,
            description = "Каждая рука с гранями Удачи без единого крита: +5% к шансу крита. Сработавший крит сбрасывает бонус",
            category = DieCategory.Luck, isActive = false, critChanceStep = 0.05f
        },
        new JokerEntry
        {
            id = "lucky_cascade", name = "Каскад Удачи", effect = JokerEffect.LuckyCascade,
            description = "В руке сработало 2 и более критов одновременно: +10 очков за каскад",
            category = DieCategory.Luck, isActive = false, bonusScore = 10
        },

        // ── Комбинации ──
        new JokerEntry
        {
            id = "ogranka", name = "Огранка", effect = JokerEffect.Ogranka,
            description = "Раз в 3 руки автоматически сортирует кости по возрастанию — всю руку, включая рероллы",
            category = DieCategory.Combos, isActive = true, cooldownHands = 3
        },
        new JokerEntry
        {
            id = "dvoinik", name = "Двойник", effect = JokerEffect.Dvoinik,
            description = "Раз в 2 руки: если в руке есть пара, копирует её значение на соседний свободный слот",
            category = DieCategory.Combos, isActive = true, cooldownHands = 2
        },
        new JokerEntry
        {
            id = "final_touch", name = "Последний Штрих", effect = JokerEffect.FinalTouch,
            description = "Рука — Стрит, Чистый стрит или Пять одинаковых: +8 очков сверх награды и +8 дней",
            category = DieCategory.Combos, isActive = false, bonusScore = 8, bonusDays = 8
        },

        // ── Кровь ──
        new JokerEntry
        {
            id = "ukus", name = "Укус", effect = JokerEffect.Ukus,
            description = "Раз в 3 руки: каждая кровавая кость заражает соседа не-кровь — тот становится кровавой гранью того же номинала",
            category = DieCategory.Blood, isActive = true, cooldownHands = 3
        },
        new JokerEntry
        {
            id = "odinochka", name = "Одиночка", effect = JokerEffect.Loner,
            description = "Ровно одна кровавая грань в руке: +1 день к её возврату — награда за точность одного чистого прока",
            category = DieCategory.Blood, isActive = false, bonusDays = 1
        },
        new JokerEntry
        {
            id = "pererozhdenie", name = "Перерождение", effect = JokerEffect.Rebirth,
            description = "Раз за игру: если дней осталось меньше 5 — экстренный возврат +10 дней",
            category = DieCategory.Blood, isActive = false, bonusDays = 10, daysThreshold = 5
        }
    };

    /// <summary>Индекс джокера по id, или -1, если не найден.</summary>
    public int FindIndexById(string id)
    {
        // A null or empty id returns -1 without scanning, so entries whose id is still empty are
        // never matched by an empty lookup.
        if (string.IsNullOrEmpty(id) || entries == null) return -1;
        for (int i = 0; i < entries.Length; i++)
        {
            // Ordinal string comparison; the first entry wins if two share an id, so ids must stay
            // unique for characters to resolve to the intended joker.
            if (entries[i].id == id) return i;
        }
        return -1;
    }
}
