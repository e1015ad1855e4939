using UnityEngine;

/// <summary>
/// Символ на кольце воронки. Лежит на своём ringIndex, не переключается между кольцами.
///
/// Что хранит:
///   baseAngle           — базовый угол на кольце в эллиптических координатах (с учётом jitter)
///   accumulatedRotation — суммарный поворот, который накопился за циклы
///   normalizedDepth     — позиция [0..1] для определения дна и фетчинга ответа
///
/// VortexRotator каждый кадр вычисляет текущий угол:
///   currentAngle = baseAngle + accumulatedRotation
/// и позиционирует RectTransform на эллипсе кольца.
/// </summary>
[DisallowMultipleComponent]
public class VortexSymbol : MonoBehaviour {
    [Tooltip("Индекс кольца, 0 = ближнее/внешнее, больше = глубже")]
    public int ringIndex;

    [Tooltip("Базовый угол символа на кольце (градусы, с учётом jitter)")]
    public float baseAngle;

    [Tooltip("Нормализованная глубина: 0 = у зрителя (внешнее кольцо), 1 = дно воронки")]
    public float normalizedDepth;

    [Tooltip("Центр эллипса этого кольца в координатах контейнера (px)")]
    public Vector2 ringCenter;

    [Tooltip("Горизонтальная полуось эллипса кольца (px)")]
    public float radiusX;

    [Tooltip("Вертикальная полуось эллипса кольца (px, меньше radiusX = наклон тоннеля)")]
    public float radiusY;

    /// <summary>
    /// This class never wraps or resets it, so it can leave the 0..360 range while being added to
    /// baseAngle.
    /// </summary>
    [HideInInspector]
    public float accumulatedRotation;

    [HideInInspector]
    public RectTransform rect;

    void Awake() {
        // Cached once so per-frame positioning skips the lookup. It stays null if the object has
        // no RectTransform, and it is set only after the object first becomes active.
        rect = GetComponent<RectTransform>();
    }
}
