using UnityEngine;

/// <summary>
/// Временный отладочный инструмент: позволяет ЗАДАВАТЬ, какие грани
/// выпадают на каких барабанах. Удобно проверять ситуации
/// (несколько "!!!" на одном слоте, дисконнекты, операции) без десятков
/// прокруток наугад.
///
/// Использование: повесить на любой объект на сцене, заполнить массив
/// reels — по одной записи на барабан.
/// Кол-во записей может быть меньше кол-ва барабанов — недостающие
/// остаются рандомными. Сняли галочку — всё возвращается к рандому.
/// </summary>
public class DebugRollForcer : MonoBehaviour
{
    [Header("Включить подмену бросков")]
    public bool forceRolls;

    [System.Serializable]
    public class ForcedFace
    {
        [Tooltip("Подменять этот барабан. Выкл = обычный рандом")]
        public bool enabled;
        public FaceKind kind;
        [Range(1, 6)]
        public int value = 1;
    }

    public enum FaceKind { Normal, Bloody, Lucky, Sacrifice, Kara, Risk }

    [Header("Грани по барабанам (слева направо)")]
    public ForcedFace[] reels = new ForcedFace[] { new ForcedFace(), new ForcedFace(), new ForcedFace(), new ForcedFace(), new ForcedFace() };

    public static DebugRollForcer Instance { get; private set; }

    void Awake()
    {
        // With several forcers in the scene, the last one to wake wins.
        Instance = this;
    }

    void OnDestroy()
    {
        // Clear only if this object still holds the slot, so destroying an older forcer does not
        // unhook a newer one.
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Возвращает true и записывает в symbolIndex грань для этого барабана,
    /// если подмена включена и грань найдена. Иначе false — барабан крутится
    /// рандомно как обычно.
    /// </summary>
    public static bool TryGetForcedFace(int reelIndex, out int symbolIndex)
    {
        // Set to -1 before any return, because out parameters must be assigned.
        symbolIndex = -1;
        var inst = Instance;
        if (inst == null || !inst.forceRolls) return false;
        // Reels past the end of the array stay random.
        if (reelIndex < 0 || reelIndex >= inst.reels.Length) return false;

        var f = inst.reels[reelIndex];
        if (f == null || !f.enabled) return false;

        symbolIndex = inst.FindSymbolIndex(f.kind, f.value);
        if (symbolIndex < 0)
        {
            Debug.LogWarning($"[DebugRollForcer] Грань {f.kind} d{f.value} не найдена в конфиге");
            return false;
        }
        Debug.Log($"[DebugRollForcer] Барабан {reelIndex} → {f.kind} d{f.value} (индекс {symbolIndex})");
        return true;
    }

    // Normal ищем только среди чистых граней (ни кровавых, ни удачных, ни жертв,
    // ни кары, ни риска), иначе под видом обычного броска получим редкую грань.
    int FindSymbolIndex(FaceKind kind, int value)
    {
        // With no manager or config, every forced reel logs a warning and rolls randomly. FaceKind
        // lists the same kinds as CharacterConfig.FaceType, in the same order.
        return CharacterConfig.FindFaceIndex(GameStateManager.Instance?.symbolConfig, (CharacterConfig.FaceType)kind, value);
    }
}
