/*
 * Holds per-character starting data as a ScriptableObject asset, with two entries filled in by
 * default. Each entry gives an id, a face slot limit, starting days, starting faces, hand dice and
 * senior die ids. FindFaceIndex turns a face type and pip value into an index into
 * SlotSymbolConfig.entries by checking each entry's flags. The selection screen uses it to find
 * sprites, and the senior dice use it to find bloody replacements.
 */
using UnityEngine;

/// <summary>
/// Конфигурация персонажей: стартовые дни, стартовые грани и старшие кости каждого.
/// Создаётся как ScriptableObject (Right click > Create > Slot Machine > Character Config).
/// Первый персонаж открыт всегда, остальные — когда CharacterSave их разблокирует.
/// </summary>
[CreateAssetMenu(fileName = "CharacterConfig", menuName = "Slot Machine/Character Config")]
public class CharacterConfig : ScriptableObject
{
    /// <summary>Тип грани — как DebugRollForcer.FaceKind.</summary>
    public enum FaceType { Normal, Bloody, Lucky, Sacrifice, Kara, Risk }

    [System.Serializable]
    public class StartingFace
    {
        public FaceType type;
        /// <summary>
        /// Range limits only the inspector. The value is matched against diceValue in
        /// SlotSymbolConfig by FindFaceIndex.
        /// </summary>
        [Range(1, 6)]
        public int value = 1;
    }

    [System.Serializable]
    public class CharacterEntry
    {
        [Tooltip("Уникальный id — по нему сохраняются разблокировка и последний выбор")]
        public string id = "";
        [Tooltip("Сколько граней может быть у персонажа")]
        public int faceSlotLimit = 12;
        [Tooltip("Стартовые дни забега. 0 = из GameStateManager")]
        public int startingDays = 365;
        public string[] recommendedFaceTypes;
        [Tooltip("Грани, которые добавляются в пул игрока на старте")]
        public StartingFace[] startingFaces;
        [Tooltip("Типы костей в руке")]
        public FaceType[] handDice;
        [Tooltip("Старшие кости (id из JokerConfig), которые персонаж берёт в забег")]
        [SeniorDieId]
        public string[] seniorDiceIds;
        public Sprite iconUnlocked;
        public Sprite iconLocked;
    }

    [Tooltip("Все персонажи. Первый — персонаж по умолчанию и открыт всегда")]
    public CharacterEntry[] entries = new CharacterEntry[]
    {
        new CharacterEntry
        {
            id = "strannik", startingDays = 365,
            recommendedFaceTypes = new[] { "Lucky", "Bloody" },
            startingFaces = new[]
            {
                new StartingFace { type = FaceType.Lucky, value = 6 },
                new StartingFace { type = FaceType.Bloody, value = 6 },
                new StartingFace { type = FaceType.Sacrifice, value = 4 },
                new StartingFace { type = FaceType.Risk, value = 5 }
            },
            handDice = new[] { FaceType.Normal, FaceType.Normal, FaceType.Normal, FaceType.Normal, FaceType.Normal },
            seniorDiceIds = new[] { "compensation", "ogranka" }
        },
        new CharacterEntry
        {
            id = "krovnik", startingDays = 300,
            recommendedFaceTypes = new[] { "Bloody" },
            startingFaces = new[]
            {
                new StartingFace { type = FaceType.Bloody, value = 3 },
                new StartingFace { type = FaceType.Bloody, value = 5 }
            },
            handDice = new[] { FaceType.Normal, FaceType.Normal, FaceType.Normal, FaceType.Normal, FaceType.Normal },
            seniorDiceIds = new[] { "ukus", "odinochka" }
        }
    };

    /// <summary>
    /// Индекс первой грани с этим номиналом и типом, или -1. По нему же ищет грани
    /// DebugRollForcer: Normal — грань без особых флагов, Lucky — удачная, но не кровавая.
    /// </summary>
    public static int FindFaceIndex(SlotSymbolConfig symbols, FaceType type, int value)
    {
        // A null config or a null entry list gives -1, the same as no match, so callers treat both
        // as "no face".
        if (symbols == null || symbols.entries == null) return -1;
        for (int i = 0; i < symbols.entries.Length; i++)
        {
            var e = symbols.entries[i];
            // The pip value must match first, and then the type decides which flags count. For
            // value 6 and Lucky, an entry flagged both lucky and bloody is passed over, while a
            // Bloody request accepts it.
            if (e.diceValue != value) continue;
            // Normal, like any value outside the listed arms, needs every flag off, so a typed
            // face is never returned for a Normal request.
            bool match = type switch
            {
                FaceType.Bloody    => e.isBloody,
                FaceType.Lucky     => e.isLucky && !e.isBloody,
                FaceType.Sacrifice => e.isSacrifice,
                FaceType.Kara      => e.isKara,
                FaceType.Risk      => e.isRisk,
                _                  => !e.isBloody && !e.isLucky && !e.isSacrifice && !e.isKara && !e.isRisk
            };
            // The first matching entry wins, so when two entries fit, the lower index is used.
            if (match) return i;
        }
        return -1;
    }
}
