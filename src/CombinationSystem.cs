/*
 * Listens for dice rolls on the event bus. Each rolled face index is mapped through the symbol
 * config to a die value and lucky/bloody flags, and CombinationFoundEvent is published for value
 * groups, lucky groups and bloody-lucky matches. OnDiceRolled resets per-roll state and caches the
 * faces and config. TriggerCritCheck and TriggerBloodyLuckyCheck reuse that cache later, so they
 * only act on a roll that has already been handled. Bloody-lucky matches are queued as
 * BloodyLuckyCritCheckEvent and published only when TriggerBloodyLuckyCheck runs;
 * HasPendingBloodyLuckyChecks lets callers test that queue first.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombinationSystem : MonoBehaviour
{
    /// <summary>
    /// Running total that each lucky group adds to; OnDiceRolled does not reset it, so it
    /// accumulates across rolls.
    /// </summary>
    private float bonusCritChance = 0f;
    /// <summary>
    /// Holds one entry per bloody die that shares a value with a lucky die in the current roll. It
    /// is cleared at the start of each roll, and publishing does not empty it, so a second
    /// TriggerBloodyLuckyCheck republishes the same events.
    /// </summary>
    private List<BloodyLuckyCritCheckEvent> pendingBloodyLuckyChecks = new();
    /// <summary>
    /// Dice indices of lucky dice whose value also appears on a bloody die this roll; CheckCrits
    /// reads it only for its log line.
    /// </summary>
    private HashSet<int> luckyInBloodyCombo = new HashSet<int>();

    private void OnEnable()
    {
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
    }
    private void OnDisable()
    {
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
    }
    /// <summary>
    /// Cached from the last handled roll so the trigger methods can run later without the event.
    /// </summary>
    private int[] lastFaceIndices;
    private SlotSymbolConfig lastCfg;
    private void OnDiceRolled(DiceRolledEvent e)
    {
        // Per-roll state is cleared before the config check, so a roll without a config leaves no
        // stale pending checks behind.
        pendingBloodyLuckyChecks.Clear();
        lastFaceIndices = e.FaceIndices;
        lastCfg =GameStateManager.Instance?.symbolConfig;
        luckyInBloodyCombo.Clear();

        // Without a config nothing is detected and lastCfg stays null, so a later TriggerCritCheck
        // logs an error and returns.
        if ( lastCfg == null) return;
        // Each face index is used directly as an index into entries; an index outside that list
        // throws.
        int[] values = new int[e.FaceIndices.Length];
        for (int i = 0; i < e.FaceIndices.Length; i++)
            values[i] = lastCfg.entries[e.FaceIndices[i]].diceValue;

        // The three detectors run independently, so one roll can publish value, lucky and
        // bloody-lucky events together.
        FindValueCombinations(e.FaceIndices, values);
        FindLuckyCombinations(e.FaceIndices, lastCfg);
        FindBloodyLuckyCombinations(e.FaceIndices, lastCfg);
    }

    public void TriggerCritCheck()
    {
        // Guards against a crit check requested before any roll was handled, or after a roll that
        // had no config.
        if (lastFaceIndices == null || lastCfg == null)
        {
 
            Debug.LogError("[CombinationSystem] TriggerCritCheck: lastFaceIndices или lastCfg == null");
            return;
        }
        Debug.Log("[CombinationSystem] TriggerCritCheck вызван");
        CheckCrits(lastFaceIndices, lastCfg); 
    }

    public void TriggerBloodyLuckyCheck()
    {
        Debug.Log($"[CombinationSystem] TriggerBloodyLuckyCheck — публикуем {pendingBloodyLuckyChecks.Count} событий");
        // Events are published in the order the matches were found.
        foreach (var evt in pendingBloodyLuckyChecks)
            EventBus.Publish(evt);
    }

    /// <summary>
    /// Groups dice by value and publishes combinations in priority order: the five-distinct family,
    /// five of a kind, four of a kind, full house, triple, two pairs, single pair. Returns after
    /// the five-distinct family, five of a kind, full house and two pairs stop the lower checks.
    /// </summary>
    private void FindValueCombinations(int[] faces, int[] values)
    {
        // Maps each die value to the dice indices showing it. For example, values {3,5,3,2,5} give
        // 3→[0,2], 5→[1,4] and 2→[3].
        var countDict = new Dictionary<int, List<int>>();
        for (int i = 0; i < values.Length; i++)
        {
            if (!countDict.ContainsKey(values[i]))
                countDict[values[i]] = new List<int>();
            countDict[values[i]].Add(i);
        }

        int pairsCount = 0;
        bool hasTriple = false;
        bool hasPair = false;

        var pairs = new List<int[]>();
        var triples = new List<int[]>();
        var quads = new List<int[]>();
        var fives = new List<int[]>();

        foreach (var kvp in countDict)
        {
            int[] indices = kvp.Value.ToArray();
            int count = kvp.Value.Count;

            if (count == 2) { pairs.Add(indices); pairsCount++; hasPair = true; }
            else if (count == 3) { triples.Add(indices); hasTriple = true; }
            else if (count == 4) { quads.Add(indices); }
            else if (count == 5) { fives.Add(indices); }
        }

        // Entered only when exactly five dice all show distinct values.
        if (countDict.Count == values.Length && values.Length == 5)
        {
            int min = int.MaxValue, max = int.MinValue;
            foreach (int v in values) { if (v < min) min = v; if (v > max) max = v; }
            // A straight means the values span exactly 4. isSorted requires strictly increasing
            // values in dice order.
            bool isStraight = (max - min == 4);
            bool isSorted = true;
            for (int i = 1; i < values.Length; i++)
                if (values[i] <= values[i - 1]) { isSorted = false; break; }

            int[] allIdx = new int[values.Length];
            for (int i = 0; i < allIdx.Length; i++) allIdx[i] = i;

           // {1,2,3,4,5} gives StiristUP (×12, base 30). {5,4,3,2,1} or {2,1,3,4,5} span 4 but are
           // not increasing, so they give StiristDown (×10, base 25). {1,2,3,4,6} spans 5 and
           // gives the Straight type (×2, base 5).
           var straightType = !isStraight ? CombinationFoundEvent.CombinationType.Straight :
                            isSorted ? CombinationFoundEvent.CombinationType.StiristUP :
                            CombinationFoundEvent.CombinationType.StiristDown;

            EventBus.Publish(new CombinationFoundEvent
            {
                Type = straightType,
                DiceIndices = allIdx,
                ScoreMultiplier = !isStraight ? 2f : isSorted ? 12f : 10f,
                CritBonus = 0f,
                BonusBaseScore = !isStraight ? 5 : isSorted ? 30 : 25
            });
            // With all values distinct there are no groups, so nothing below could fire anyway.
            return;
        }


        if (fives.Count > 0)
        {
            EventBus.Publish(new CombinationFoundEvent
            {
                Type = CombinationFoundEvent.CombinationType.FiveOfAKind,
                DiceIndices = fives[0],
                ScoreMultiplier = 15f,
                CritBonus = 0f,
                BonusBaseScore = 35
            });
            return;
        }

        // No return follows, but with five dice the remaining die cannot form a pair or triple, so
        // nothing further is published.
        foreach (var quad in quads)
        {
            EventBus.Publish(new CombinationFoundEvent
            {
                Type = CombinationFoundEvent.CombinationType.FourOfAKind,
                DiceIndices = quad,
                ScoreMultiplier = 9f,
                CritBonus = 0f,
                BonusBaseScore = 30
            });
            }

        // Фулл-хаус (3+2)
        if (hasTriple && hasPair)
        {
            // The triple's indices come first, then the pair's.
            List<int> allIndices = new List<int>();
            foreach (var t in triples) allIndices.AddRange(t);
            foreach (var p in pairs) allIndices.AddRange(p);

            EventBus.Publish(new CombinationFoundEvent
            {
                Type = CombinationFoundEvent.CombinationType.FullHouse,
                DiceIndices = allIndices.ToArray(),
                ScoreMultiplier = 7f,
                CritBonus = 0f,
                BonusBaseScore = 25
            });
            return;
        }

        // This loop is reached only when there is a triple but no pair. So a triple here means the
        // pair checks below publish nothing.
        foreach (var triple in triples)
        {
            EventBus.Publish(new CombinationFoundEvent
            {
                Type = CombinationFoundEvent.CombinationType.Triple,
                DiceIndices = triple,
                ScoreMultiplier = 5f,
                CritBonus = 0f,
                BonusBaseScore = 20
            });
       }

        // Две пары
        if (pairsCount >= 2)
        {
            // The indices of every pair are merged into one event.
            List<int> pairIndices = new List<int>();
            foreach (var p in pairs) pairIndices.AddRange(p);

            EventBus.Publish(new CombinationFoundEvent
            {
                Type = CombinationFoundEvent.CombinationType.TwoPairs,
                DiceIndices = pairIndices.ToArray(),
                ScoreMultiplier = 5f,
                CritBonus = 0f,
                BonusBaseScore = 15
            });
            return;
        }

        // Одна пара
        foreach (var pair in pairs)
        {
            // It carries the only nonzero CritBonus among value combinations, 0.05.
            EventBus.Publish(new CombinationFoundEvent
            {
                Type = CombinationFoundEvent.CombinationType.Pair,
                DiceIndices = pair,
                ScoreMultiplier = 3f,
                CritBonus = 0.05f,
                BonusBaseScore = 10
            });

        }
    }

    /// <summary>
    /// Collects dice whose entries are lucky and groups them by value. Each value held by two or
    /// more lucky dice publishes one tiered event and adds its CritBonus to bonusCritChance. If no
    /// value repeats, one mixed event covers all lucky dice instead.
    /// </summary>
    private void FindLuckyCombinations(int[] faces, SlotSymbolConfig cfg)
    {
        var luckyFaces = new List<(int diceIndex, int symbolIndex, int value)>();
        for (int i = 0; i < faces.Length; i++)
        {
            var entry = cfg.entries[faces[i]];
            if (entry.isLucky)
                luckyFaces.Add((i, faces[i], entry.diceValue));
        }

        // A single lucky die forms no combination.
        if (luckyFaces.Count < 2) return;

        var countDict = new Dictionary<int, List<int>>();
        foreach (var (diceIdx, _, value) in luckyFaces)
        {
            if (!countDict.ContainsKey(value))
                countDict[value] = new List<int>();
            countDict[value].Add(diceIdx);
        }


        bool luckyGroupFound = false;

        foreach (var kvp in countDict)
        {
            int count = kvp.Value.Count;
            int[] diceIndices = kvp.Value.ToArray();

            // The tiers are exclusive per value, from largest group down. Three lucky dice of
            // value 4 give LuckyTripleSame and add 0.1.
            if (count >= 5)
            {
                bonusCritChance += 0.20f;
                
                EventBus.Publish(new CombinationFoundEvent
                {
                    Type = CombinationFoundEvent.CombinationType.LuckyFiveSame,
                    DiceIndices = diceIndices,
                    ScoreMultiplier = 0,
                    CritBonus = 0.20f,
                    BonusBaseScore = 0
                });
                luckyGroupFound = true;

            }
            else if (count >= 4)
            {
                bonusCritChance += 0.15f;

                EventBus.Publish(new CombinationFoundEvent
                {
                    Type = CombinationFoundEvent.CombinationType.LuckyQuadSame,
                    DiceIndices = diceIndices,
                    ScoreMultiplier = 0,
                    CritBonus = 0.15f,
                    BonusBaseScore = 0
                });
                luckyGroupFound = true;

            }
            else if (count >= 3)
            {
                bonusCritChance += 0.1f;

                EventBus.Publish(new CombinationFoundEvent
                {
                    Type = CombinationFoundEvent.CombinationType.LuckyTripleSame,
                    DiceIndices = diceIndices,
                    ScoreMultiplier = 0,
                    CritBonus = 0.10f,
                    BonusBaseScore = 0
                });
                luckyGroupFound = true;

            }
            else if (count >= 2)
            {
                bonusCritChance += 0.05f;

                EventBus.Publish(new CombinationFoundEvent
                {
                    Type = CombinationFoundEvent.CombinationType.LuckyPairSame,
                    DiceIndices = diceIndices,
                    ScoreMultiplier = 0,
                    CritBonus = 0.05f,
                    BonusBaseScore = 0
                });
                luckyGroupFound = true;
            }
        }

        // Lucky values {2,2,4} yield only LuckyPairSame for the two 2s; the lone 4 is not reported
        // in any mixed event.
        if (luckyGroupFound) return;

        // спецкомб
        var allIndices = new int[luckyFaces.Count];
        // Lucky values {2,4} give LuckyPairMixed over both dice; {2,4,6} give LuckyTripleMixed.
        for (int i = 0; i < luckyFaces.Count; i++)
            allIndices[i] = luckyFaces[i].diceIndex;

        // смешанная комбинация удачи: пара или тройка разных чисел
        var type = luckyFaces.Count >= 3
            ? CombinationFoundEvent.CombinationType.LuckyTripleMixed
            : CombinationFoundEvent.CombinationType.LuckyPairMixed;

        // публикуем событие с костями, которые в комбо
        EventBus.Publish(new CombinationFoundEvent
        {
            Type = type,
            DiceIndices = allIndices,
            ScoreMultiplier = 0,
            CritBonus = 0f
        });
    }

    /// <summary>
    /// Each value shown by both a bloody and a lucky die publishes one BloodyLuckyCombo with the
    /// bloody indices first, then the lucky ones. It also queues a crit check for every bloody die
    /// of that value. A die flagged both bloody and lucky lands in both maps, so it can match
    /// itself and appear twice in DiceIndices.
    /// </summary>
    private void FindBloodyLuckyCombinations(int[] faces, SlotSymbolConfig cfg)
    {
        luckyInBloodyCombo.Clear();
        var bloodyMap = new Dictionary<int, List<int>>();
        var luckyMap  = new Dictionary<int, List<int>>();

        for (int i = 0; i < faces.Length; i++)
        {
            var entry = cfg.entries[faces[i]];
            if (entry.isBloody)
            {
                if (!bloodyMap.ContainsKey(entry.diceValue))
                    bloodyMap[entry.diceValue] = new List<int>();
                bloodyMap[entry.diceValue].Add(i);
            }
            if (entry.isLucky)
            {
                if (!luckyMap.ContainsKey(entry.diceValue))
                    luckyMap[entry.diceValue] = new List<int>();
                luckyMap[entry.diceValue].Add(i);
            }
        }
        

        foreach (var kvp in bloodyMap)
        {
            int value = kvp.Key;
            if (luckyMap.ContainsKey(value))
            {
                var bloodyIndices = kvp.Value;
                var luckyIndices  = luckyMap[value];

                // помечаем все лаки-кости которые есть в этом комбо
                foreach (var idx in luckyIndices)
                    luckyInBloodyCombo.Add(idx);
            

                // вместо бонусов — только один эвент с подсветкой
                var allIndices = new List<int>(bloodyIndices);
                allIndices.AddRange(luckyIndices);
                EventBus.Publish(new CombinationFoundEvent
                {
                    Type = CombinationFoundEvent.CombinationType.BloodyLuckyCombo,
                    DiceIndices = allIndices.ToArray(),
                    ScoreMultiplier = 1,									  
                    CritBonus = 0
                });
                // сразу создаём claimable бонусы (кроваво-лаки крит например)
                int luckySymbolIndex = faces[luckyIndices[0]];
                // Each bloody die gets its own check, all pointing at the symbol of the first
                // lucky die with that value. DaysToRestore comes from the bloody die's own entry.
                foreach (var bIdx in bloodyIndices)
                {
                    var bEntry = cfg.entries[faces[bIdx]];
                    pendingBloodyLuckyChecks.Add(new BloodyLuckyCritCheckEvent
                    {
                        BloodyDiceIndex = bIdx,
                        LuckySymbolIndex = luckySymbolIndex,
                        DaysToRestore = bEntry.daysToRestore
                    });
                }

            }
          
        }
    }
    /// <summary>
    /// Publishes one CritCheckEvent per lucky die, using that entry's critChance with CritAddInt 1
    /// and BonusChance 0. Non-lucky dice produce nothing.
    /// </summary>
    private void CheckCrits(int[] faces, SlotSymbolConfig cfg)
    {


        for (int i = 0; i < faces.Length; i++)
        {
            var entry = cfg.entries[faces[i]];

            if (entry.isLucky)
            {
                Debug.Log($"[CheckCrits] кость {i} | inBloodyCombo={luckyInBloodyCombo.Contains(i)} | HashSet={string.Join(",", luckyInBloodyCombo)}");
                EventBus.Publish(new CritCheckEvent
                {
                    DiceIndex = i,
                    SymbolIndex = faces[i],
                    CritChance = entry.critChance,
                    CritAddInt = 1,

                    BonusChance = 0
                });
            }

        }
    }

    /// <summary>
    /// The queue is only cleared by the next roll, so this stays true after TriggerBloodyLuckyCheck
    /// has published.
    /// </summary>
    public bool HasPendingBloodyLuckyChecks()
    {
        Debug.Log($"[CombinationSystem] HasPendingBloodyLuckyChecks = {pendingBloodyLuckyChecks.Count}");
        return pendingBloodyLuckyChecks.Count > 0;
    }
}
