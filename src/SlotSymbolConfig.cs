using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ScriptableObject конфигурация символов слот-машины.
///
/// КАК СОЗДАТЬ:
///   1. Project → ПКМ → Create → Slot Machine → Symbol Config
///   2. В инспекторе заполни массив entries (имя, спрайт, вес, payout)
///   3. Назначь этот SO в сцене там, где используется конфигурация символов
///
/// КАК ДОБАВИТЬ НОВЫЙ СИМВОЛ:
///   1. Открой SO в инспекторе
///   2. Раскрой массив entries
///   3. Нажми "+" — новый пустой элемент
///   4. Заполни: имя, спрайт, вес, payout
///   5. Готово — движок подхватит автоматически
///
/// ВЕСА:
///   Чем больше weight — тем чаще символ выпадает.
///   Рекомендуемый диапазон: 1 (очень редкий) — 100 (обычный).
///   Шанс в % = weight / сумма_всех_весов * 100
///   Пример: sprite=50, crown=30, bomb=20 → сумма=100 → 50%, 30%, 20%
/// </summary>
[CreateAssetMenu(fileName = "SlotSymbolConfig", menuName = "Slot Machine/Symbol Config")]
public class SlotSymbolConfig : ScriptableObject
{
    [System.Serializable]
    public class SymbolEntry
    {
        public string  name        = "Symbol";

        public Sprite  sprite;

        /// <summary>
        /// Weight 0 never comes up in GetWeightedRandom, but the entry still appears on the tape
        /// and in GetSprites.
        /// </summary>
        [Tooltip("Относительный вес (чем больше — тем чаще выпадает)")]
        [Range(0, 100)]
        public int     weight      = 10;

        [Tooltip("Множитель выигрыша при совпадении всех барабанов")]
        public int     payout      = 1;
        
        [Header("Грань удачи")]
        [Tooltip("Эта грань является гранью удачи (шанс на крит х2)")]
        public bool    isLucky     = false;
        
        [Tooltip("Шанс крита (0.0 - 1.0). Активно только если isLucky = true")]
        [Range(0.0f, 1.0f)]
        public float   critChance  = 0.1f;
        
        [Tooltip("Сила крита — сколько добавляется к множителю при срабатывании")]
        [Range(1, 20)]
        public int     critMultiplier = 2;

        [Header("Грань Жертва")]
        [Tooltip("Эта грань копит бонус к очкам пока удерживается между рероллами")]
        public bool isSacrifice = false;

        [Header("Грань Кара")]
        [Tooltip("Эта грань является гранью кары")]
        public bool isKara = false;

        [Header("Кровавая грань")]
        [Tooltip("Эта грань возвращает дни при попадании в комбинацию")]
        public bool isBloody = false;

        [Tooltip("Сколько дней возвращает. Активно только если isBloody = true")]
        [Range(1, 10)]
        public int daysToRestore = 1;

        [Header("Грань Риск")]
        [Tooltip("Эта грань запускает бросок 50/50: либо +очки, либо −дни")]
        public bool isRisk = false;

        [Tooltip("Очки при выигрыше (орёл). Активно только если isRisk = true")]
        public int riskWinPoints  = 10;

        [Tooltip("Дни при проигрыше (решка). Активно только если isRisk = true")]
        public int riskLoseDays   = 10;

        [Tooltip("Номинал грани (d1=1, d2=2 ... d6=6). Используется для подсчёта базовых очков")]
        [Range(1, 6)]
        public int diceValue = 1;
    }

    public SymbolEntry[] entries = DefaultEntries();

    /// <summary>
    /// Грани по умолчанию: d1–d6 каждого вида — обычные, удачи, кровавые, жертвы, кары, риска.
    /// Особые грани реже обычных и попадают в пул игрока только стартовыми гранями персонажа.
    /// </summary>
    static SymbolEntry[] DefaultEntries()
    {
        var list = new List<SymbolEntry>();
        for (int v = 1; v <= 6; v++) list.Add(new SymbolEntry { name = $"Кость {v}", diceValue = v, weight = 10 });
        for (int v = 1; v <= 6; v++) list.Add(new SymbolEntry { name = $"Удача {v}", diceValue = v, weight = 5, isLucky = true, critChance = 0.25f, critMultiplier = 2 });
        for (int v = 1; v <= 6; v++) list.Add(new SymbolEntry { name = $"Кровь {v}", diceValue = v, weight = 5, isBloody = true, daysToRestore = 2 });
        for (int v = 1; v <= 6; v++) list.Add(new SymbolEntry { name = $"Жертва {v}", diceValue = v, weight = 5, isSacrifice = true });
        for (int v = 1; v <= 6; v++) list.Add(new SymbolEntry { name = $"Кара {v}", diceValue = v, weight = 5, isKara = true });
        for (int v = 1; v <= 6; v++) list.Add(new SymbolEntry { name = $"Риск {v}", diceValue = v, weight = 5, isRisk = true, riskWinPoints = 10, riskLoseDays = 10 });
        return list.ToArray();
    }

    // ── Условные рамки по типам граней ──────────────────────────────────────
    [Header("Рамки типов граней")]
    public Sprite luckyBorderSprite;
    public Sprite bloodyBorderSprite;
    public Sprite sacrificeBorderSprite;
    public Sprite riskBorderSprite;

    // ── Утилиты ──────────────────────────────────────────────────────────────

    public int GetWeightedRandom()
    {
        // With weights 50, 30 and 20 the total is 100; a roll of 75 passes 50, falls below 80 and
        // returns index 1.
        int total = 0;
        foreach (var e in entries) total += e.weight;

        // If every weight is 0, the total is 0; Random.Range(0, 0) returns 0, no entry passes the
        // check, and the last index is returned.
        int roll   = Random.Range(0, total);
        int accum  = 0;

        for (int i = 0; i < entries.Length; i++)
        {
            accum += entries[i].weight;
            if (roll < accum) return i;
        }

        // This return is reached only when the weights add up to 0.
        return entries.Length - 1;
    }

    public float GetChancePercent(int idx)
    {
        int total = 0;
        foreach (var e in entries) total += e.weight;
        // The total is checked so an all-zero set of weights gives 0 instead of dividing by zero.
        return total == 0 ? 0f : (entries[idx].weight * 100f / total);
    }

    public Sprite[] GetSprites()
    {
        var result = new Sprite[entries.Length];
        for (int i = 0; i < entries.Length; i++)
            result[i] = entries[i].sprite;
        return result;
    }

    /// <summary>
    /// Добавляет новый символ в массив entries. Возвращает его индекс.
    /// </summary>
    public int AddSymbol(string name, Sprite sprite, int weight = 10, int payout = 1)
    {
        // Fields not passed here keep their defaults, so every special flag starts off false.
        var entry = new SymbolEntry { name = name, sprite = sprite, weight = weight, payout = payout };
        var list  = new List<SymbolEntry>(entries);
        list.Add(entry);
        entries = list.ToArray();
        return entries.Length - 1;
    }

    /// <summary>
    /// Удаляет символ по индексу.
    /// </summary>
    public void RemoveSymbol(int idx)
    {
        if (idx < 0 || idx >= entries.Length) return;
        var list = new List<SymbolEntry>(entries);
        list.RemoveAt(idx);
        // Entries after the removed one shift down by one, so indexes held elsewhere, such as a
        // reel's face indexes, now point to a different entry.
        entries = list.ToArray();
    }
}
