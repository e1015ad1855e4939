using UnityEngine;

/// <summary>
/// Назначает зрачку ориентиры на указанный target (например, текстовый блок реплики).
/// Зрачок следует точке target, но остаётся в пределах эллипса форме белка глаза.
///
/// Как добавить в сцену:
/// 1. Добавьте этот скрипт на ваш объект PupilTarget (он уже создаётся как дочерний у Eye_White).
/// 2. В Inspector задайте Target — RectTransform текстового блока, за которым следит глаз.
///    Если target не задан, зрачок остаётся в состоянии покоя (центр).
/// 3. Eye Center — обычно контейнер глаза CharacterEye или EyeBackground. Если пусто, берётся родительский RectTransform.
/// 4. Макс. смещения (maxOffsetX/maxOffsetY) задайте с учётом формы белка.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class PupilTracker : MonoBehaviour
{
    [Header("Цель слежения (текстовый блок реплики)")]
    [Tooltip("За чем следит зрачок. Пусто = зрачок стоит по центру. Обычно выставляется в рантайме")]
    public RectTransform target;

    [Header("Границы (форма белка)")]
    [Tooltip("Центр глазного яблока — обычно EyeBackground или контейнер CharacterEye")]
    public RectTransform eyeCenter;
    [Tooltip("Макс. смещение зрачка по горизонтали от центра, px (полуось эллипса)")]
    public float maxOffsetX = 20f;
    [Tooltip("Макс. смещение зрачка по вертикали от центра, px (полуось эллипса)")]
    public float maxOffsetY = 10f;

    [Header("Плавность")]
    [Tooltip("Скорость плавного следования: выше — резче реакция")]
    public float followSpeed = 8f;
    [Tooltip("Учитывать камеру Canvas при пересчёте координат (для не-Overlay режимов)")]
    public bool useCanvasSpace = true;

    private RectTransform pupilRect;
    private Canvas parentCanvas;
    private PupilIdleBehaviour idle;
    private Vector2 restPosition;
    private Vector2 velocity;

    void Awake()
    {
        pupilRect = GetComponent<RectTransform>();
        parentCanvas = GetComponentInParent<Canvas>();
        idle = GetComponent<PupilIdleBehaviour>();
        // The anchored position at Awake is the resting point, used with no target and as the base
        // for the clamped offset.
        restPosition = pupilRect.anchoredPosition;

        if (eyeCenter == null)
        {
            RectTransform parent = pupilRect.parent as RectTransform;
            if (parent != null) eyeCenter = parent;
        }
    }

    void Update()
    {
        // Трекер не активен, если не задана цель; тогда зрачок управляется другим модулем (например, PupilIdleBehaviour).
        if (target == null && idle != null && idle.isActiveAndEnabled)
            return;

        // With no target and no active idle component, the pupil eases back to rest.
        Vector2 desired = restPosition;

        if (target != null && eyeCenter != null)
        {
            Camera cam = ResolveCamera();
            // Going through screen space lets the target live under any parent or canvas. The
            // point is expressed relative to eyeCenter's pivot.
            Vector2 targetScreen = RectTransformUtility.WorldToScreenPoint(cam, target.position);

            // If the conversion fails, desired stays at rest for this frame.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    eyeCenter, targetScreen, cam, out Vector2 localInEye))
            {
                // The direction is measured from the eye centre but applied around the pupil's own
                // rest position.
                desired = restPosition + ClampToEllipse(localInEye, maxOffsetX, maxOffsetY);
            }
        }

        // followSpeed 8 gives a smoothTime of 0.125 s. Max avoids division by zero.
        float smoothTime = 1f / Mathf.Max(0.0001f, followSpeed);
        pupilRect.anchoredPosition = Vector2.SmoothDamp(
            pupilRect.anchoredPosition, desired, ref velocity, smoothTime);
    }

    private Camera ResolveCamera()
    {
        // RectTransformUtility expects a null camera for Overlay canvases. Turning useCanvasSpace
        // off forces null for every mode.
        if (!useCanvasSpace || parentCanvas == null) return null;
        if (parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
            return parentCanvas.worldCamera;
        return null;
    }

    /// <summary>
    /// Возвращает ближайшую к point точку на/внутри эллипса с полуосями rx, ry.
    /// </summary>
    private static Vector2 ClampToEllipse(Vector2 point, float rx, float ry)
    {
        if (rx <= 0f || ry <= 0f) return Vector2.zero;
        float xn = point.x / rx;
        float yn = point.y / ry;
        float norm = Mathf.Sqrt(xn * xn + yn * yn);
        // This is a radial scale toward the centre: a point at norm 1.5 is divided by 1.5 onto the
        // boundary.
        if (norm <= 1f) return point;
        return new Vector2(point.x / norm, point.y / norm);
    }
}
