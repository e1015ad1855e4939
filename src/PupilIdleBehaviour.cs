/*
 * Moves a UI pupil around its rest position by itself and makes its scale pulse. A coroutine picks
 * a new wander offset from time to time, and Update adds Perlin jitter, keeps the sum inside an
 * ellipse and smooth-damps the anchored position toward it. Update gives up the position whenever
 * a PupilTracker on the same object is active and has a target, but keeps pulsing the scale either
 * way. The rest position and scale are read once in Awake, and every offset is measured from them.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Живые микродвижения зрачка: медленное блуждание по форме белка,
/// случайное дрожание, пульсация. Ограничивает движение эллипсом.
///
/// Размещается на том же PupilTarget, что и PupilTracker.
/// Может работать вместе с PupilTracker на одном объекте —
/// если у трекера задана цель, блуждание отключается автоматически.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class PupilIdleBehaviour : MonoBehaviour
{
    [Header("Границы движения (форма белка)")]
    [Tooltip("Центр глазного яблока — обычно CharacterEye или EyeBackground")]
    public RectTransform eyeCenter;
    [Tooltip("Макс. смещение по горизонтали от центра, px (полуось эллипса)")]
    public float maxOffsetX = 20f;
    [Tooltip("Макс. смещение по вертикали от центра, px (полуось эллипса)")]
    public float maxOffsetY = 10f;

    [Header("Микро-дрожание")]
    public bool jitterEnabled = true;
    [Tooltip("Амплитуда дрожания, px")]
    public float jitterAmount = 1.5f;
    [Tooltip("Скорость изменения шума")]
    public float jitterSpeed = 0.5f;

    [Header("Блуждание взгляда")]
    public bool wanderEnabled = true;
    [Tooltip("Диапазон паузы между сменой точки взгляда, сек")]
    public float wanderIntervalMin = 2f;
    public float wanderIntervalMax = 5f;
    [Tooltip("Как долго зрачок задерживается в новой точке, сек")]
    public float wanderHoldTimeMin = 0.5f;
    public float wanderHoldTimeMax = 1.5f;
    [Tooltip("Множитель к maxOffset — дальность блуждания (<1, чтобы не доходить до краёв)")]
    public float wanderRadiusMultiplier = 0.7f;
    [Tooltip("Скорость плавного перехода к новой точке блуждания")]
    public float followSpeed = 6f;

    [Header("Пульсация")]
    public bool pulseEnabled = true;
    [Tooltip("Амплитуда изменения масштаба (доля от 1.0)")]
    public float pulseAmount = 0.04f;
    public float pulseSpeed = 1.2f;
    [Tooltip("Нерегулярность пульса: 0 = ровная синусоида, выше — рваный «нервный» ритм")]
    public float pulseIrregularity = 0.3f;

    private RectTransform pupilRect;
    private PupilTracker tracker;
    private Vector2 restPosition;
    private Vector3 restScale;
    private Vector2 wanderTargetOffset;
    private Vector2 currentVelocity;
    private float noiseSeedX;
    private float noiseSeedY;

    void Awake()
    {
        pupilRect = GetComponent<RectTransform>();
        tracker = GetComponent<PupilTracker>();
        restPosition = pupilRect.anchoredPosition;
        restScale = pupilRect.localScale;
        // Random seeds let several pupils use different parts of the same noise, so they don't
        // jitter in step.
        noiseSeedX = Random.Range(0f, 100f);
        noiseSeedY = Random.Range(0f, 100f);

        if (eyeCenter == null)
        {
            RectTransform parent = pupilRect.parent as RectTransform;
            if (parent != null) eyeCenter = parent;
        }
    }

    // Выключение объекта останавливает корутину, поэтому блуждание запускается при каждом включении
    void OnEnable()
    {
        StartCoroutine(WanderRoutine());
    }

    void Update()
    {
        // If this is false, the tracker's own Update is the one that moves the pupil, so this
        // branch stays out of its way.
        bool trackerActive = tracker != null && tracker.isActiveAndEnabled && tracker.target != null;

        if (!trackerActive)
        {
            Vector2 baseTarget = wanderEnabled ? wanderTargetOffset : Vector2.zero;

            if (jitterEnabled)
            {
                float t = Time.time * jitterSpeed;
                // PerlinNoise returns about 0..1, so subtracting 0.5 centers it: with jitterAmount
                // 1.5, each axis moves roughly ±0.75 px.
                baseTarget += new Vector2(
                    (Mathf.PerlinNoise(noiseSeedX + t, 0f) - 0.5f) * jitterAmount,
                    (Mathf.PerlinNoise(0f, noiseSeedY + t) - 0.5f) * jitterAmount);
            }

            baseTarget = ClampToEllipse(baseTarget, maxOffsetX, maxOffsetY);
            // Turns a speed into a SmoothDamp time: followSpeed 6 gives about 0.17 s, and the
            // 0.0001 floor stops a zero speed from dividing by zero.
            float smoothTime = 1f / Mathf.Max(0.0001f, followSpeed);
            pupilRect.anchoredPosition = Vector2.SmoothDamp(
                pupilRect.anchoredPosition, restPosition + baseTarget, ref currentVelocity, smoothTime);
        }

        if (pulseEnabled)
        {
            // The slow noise shifts the sine's phase by up to about pulseIrregularity × 10
            // radians, which breaks up the even rhythm.
            float irregularity = pulseIrregularity > 0f
                ? Mathf.PerlinNoise(Time.time * pulseSpeed * 0.3f, 0f)
                : 0f;
            // With the defaults the scale swings between 0.96 and 1.04 of restScale.
            float scaleFactor = 1f + Mathf.Sin(Time.time * pulseSpeed + irregularity * pulseIrregularity * 10f) * pulseAmount;
            pupilRect.localScale = restScale * scaleFactor;
        }
    }

    IEnumerator WanderRoutine()
    {
        while (true)
        {
            // Each cycle waits twice, first the interval and then the hold, so a new point comes
            // about every 2.5 to 6.5 s with the defaults.
            yield return new WaitForSeconds(Random.Range(wanderIntervalMin, wanderIntervalMax));
            Vector2 localCircle = Random.insideUnitCircle;
            wanderTargetOffset = new Vector2(
                localCircle.x * maxOffsetX * wanderRadiusMultiplier,
                localCircle.y * maxOffsetY * wanderRadiusMultiplier);
            yield return new WaitForSeconds(Random.Range(wanderHoldTimeMin, wanderHoldTimeMax));
        }
    }

    static Vector2 ClampToEllipse(Vector2 point, float rx, float ry)
    {
        // A zero or negative half-axis leaves no room to move, so the pupil stays at rest.
        if (rx <= 0f || ry <= 0f) return Vector2.zero;
        float xn = point.x / rx;
        float yn = point.y / ry;
        float norm = Mathf.Sqrt(xn * xn + yn * yn);
        // Points outside are scaled back along their own direction: with rx 20 and ry 10, the
        // point (20, 10) has norm √2 and becomes about (14.1, 7.1).
        if (norm <= 1f) return point;
        return new Vector2(point.x / norm, point.y / norm);
    }
}
