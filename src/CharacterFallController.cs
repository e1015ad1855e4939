using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Состояния персонажа на экране-воронке: idle с вращением на месте
/// и процедурное падение в воронку (без Animator).
/// Вешается на сам объект персонажа (его root).
///
/// Idle-режим: персонаж просто крутится/качается на месте
/// (idleSpinSpeed + покачивание) — никакого движения к центру.
///
/// Разовое падение (loop = false): вызовите StartFall() —
/// персонаж закрутится при движении к дну воронки, уменьшится и плавно исчезнет.
/// Как только персонаж достиг дна,
/// CharacterFallController вызывает FallCompleted и onFallComplete.
///
/// Запуск/сброс из кода:
///   1. StartFall()   — сбрасывает таймер, включает объект персонажа
///                      и переводит его в режим падения; повторный вызов допустим.
///   2. ResetToIdle() — возвращает режим idle, позицию, масштаб и
///                      прозрачность в исходное состояние.
/// </summary>
[DisallowMultipleComponent]
public class CharacterFallController : MonoBehaviour
{
    /// <summary>
    /// Idle — персонаж крутится/качается на месте;
    /// Falling — персонаж падает в воронку.
    /// </summary>
    public enum State { Idle, Falling }

    [Header("Состояние")]
    [Tooltip("Idle = персонаж крутится/качается на месте; Falling = падает в воронку. На старте обычно Idle, падение запускается позже вызовом StartFall()")]
    public State state = State.Idle;

    [Header("Ссылки")]
    [Tooltip("RectTransform Image персонажа. Если пусто — берётся с этого объекта")]
    public RectTransform character;
    [Tooltip("Точка схождения. Если пусто — берётся дно воронки из Vortex Generator")]
    public RectTransform vortexCenter;
    [Tooltip("Необязательно: генератор воронки. Если задан, персонаж падает точно в точку схода (дно)")]
    public VortexGenerator vortexGenerator;

    [Header("Idle: вращение на месте")]
    [Tooltip("Скорость вращения вокруг своей оси в режиме Idle, град/сек. 0 = не крутится (останется только воблинг)")]
    public float idleSpinSpeed = 90f;

    [Header("Параметры падения")]
    [Tooltip("Длительность одного цикла падения (сек)")]
    public float duration = 3f;
    [Tooltip("Кривая прогресса падения. Рекомендуется Ease In — ускорение к концу")]
    public AnimationCurve fallCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [Tooltip("true = падение зациклено (демо). false = падает один раз и завершается (для старта новой игры)")]
    public bool loop = true;
    [Tooltip("Скрыть объект персонажа после завершения разового падения")]
    public bool hideOnComplete = true;

    [Header("Масштаб")]
    public float startScale = 1f;
    public float endScale = 0.05f;

    [Header("Вращение (закрутка при падении)")]
    [Tooltip("Сколько полных оборотов персонаж делает за один цикл падения. Отрицательное = в другую сторону. 0 = без закрутки")]
    public float rotationsPerFall = 1f;
    [Tooltip("Привязать закрутку к кривой падения (быстрее у дна) вместо равномерной")]
    public bool spinFollowsFallCurve = true;

    [Header("Покачивание")]
    [Tooltip("Амплитуда покачивания по Z-повороту (градусы). Добавляется поверх закрутки")]
    public float wobbleAmount = 15f;
    [Tooltip("Скорость покачивания")]
    public float wobbleSpeed = 6f;
    [Tooltip("Доля прогресса в конце, на которой персонаж плавно исчезает")]
    [Range(0f, 1f)] public float fadeOutFraction = 0.15f;

    [Header("Событие завершения (для разового падения)")]
    [Tooltip("Вызывается один раз, когда разовое падение (loop = false) дошло до конца")]
    public UnityEngine.Events.UnityEvent onFallComplete;

    // Событие для кода, которому нужен .NET-event:
    public event System.Action FallCompleted;

    Vector3 startWorldPos;
    Vector3 startScaleVec;
    float startAlpha = 1f;
    Graphic graphic;
    float timer = 0f;
    float idleAngle = 0f;
    bool fallDone = false;

    void Start()
    {
        // StartFall, ResetToIdle and UpdateFalling all use character and the values captured here,
        // so they depend on Start having run.
        if (character == null) character = GetComponent<RectTransform>();
        graphic = character.GetComponent<Graphic>();

        if (graphic != null) startAlpha = graphic.color.a;

        // This is a world position, so every fall lerps from where the character stood at Start,
        // not from where it is when StartFall is called.
        startWorldPos = character.position;
        startScaleVec = character.localScale;
    }

    /// <summary>
    /// Активирует фазу падения. Вызывается компоновщиком
    /// (например, сразу после готовности визуала воронки).
    /// </summary>
    public void StartFall()
    {
        timer = 0f;
        fallDone = false;

        // Re-enables an object hidden by a previous hideOnComplete.
        if (!character.gameObject.activeSelf)
            character.gameObject.SetActive(true);

        state = State.Falling;
    }

    /// <summary>
    /// Возвращает режим idle, позицию, масштаб и прозрачность в изначальное состояние
    /// (например, при перезапуске игры).
    /// </summary>
    public void ResetToIdle()
    {
        // The active state and fallDone are left as they are. Only StartFall reactivates the
        // object and clears fallDone.
        state = State.Idle;
        timer = 0f;

        character.position = startWorldPos;
        character.localScale = startScaleVec;
        SetAlpha(startAlpha);
    }

    void SetAlpha(float a)
    {
        if (graphic == null) return;
        Color c = graphic.color; c.a = a; graphic.color = c;
    }

    Vector3 GetTargetWorldPos()
    {
        // The generator takes priority over vortexCenter. VanishingPoint is treated as a point
        // local to the generator's transform.
        if (vortexGenerator != null)
            return vortexGenerator.transform.TransformPoint(vortexGenerator.VanishingPoint);
        if (vortexCenter != null)
            return vortexCenter.position;
        return startWorldPos;
    }

    void Update()
    {
        if (character == null) return;

        if (state == State.Idle)
        {
            UpdateIdle();
            return;
        }

        UpdateFalling();
    }

    void UpdateIdle()
    {
        idleAngle += idleSpinSpeed * Time.deltaTime;

        // Небольшое покачивание поверх устойчивого вращения — «живой», непрерывный поворот.
        float wobble = Mathf.Sin(Time.time * wobbleSpeed) * wobbleAmount;
        character.localRotation = Quaternion.Euler(0f, 0f, idleAngle + wobble);
    }

    void UpdateFalling()
    {
        // Once a one-shot fall finishes, nothing changes until StartFall clears this flag.
        if (fallDone) return;
        // With neither target set, the fall stays frozen and the timer does not advance.
        if (vortexCenter == null && vortexGenerator == null) return;

        timer += Time.deltaTime;
        float linearT = timer / Mathf.Max(0.0001f, duration);

        bool finishedThisFrame = false;
        if (linearT >= 1f)
        {
            // Subtracting duration keeps the overshoot, e.g. timer 3.02 with duration 3 restarts
            // at 0.02.
            if (loop) { timer -= duration; linearT = timer / Mathf.Max(0.0001f, duration); }
            else { linearT = 1f; finishedThisFrame = true; }
        }

        // The target is re-read every frame, so a moving vortex bottom is followed.
        float p = fallCurve.Evaluate(linearT);

        Vector3 target = GetTargetWorldPos();
        character.position = Vector3.Lerp(startWorldPos, target, p);

        // Scale comes only from startScale/endScale and ignores the scale captured at Start.
        character.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, p);

        // Закрутка вокруг своей оси вдоль всего падения (не только к центру)
        float driver = spinFollowsFallCurve ? p : linearT;
        // At rotationsPerFall 1 the end angle is 360°, which matches 0°, so rotation wraps cleanly
        // on loop.
        float spinAngle = driver * 360f * rotationsPerFall;

        float wobble = Mathf.Sin(Time.time * wobbleSpeed) * wobbleAmount;
        character.localRotation = Quaternion.Euler(0f, 0f, spinAngle + wobble);

        if (graphic != null)
        {
            float a = startAlpha;
            // The fade follows linear time, not the curve. With duration 3 and fraction 0.15 it
            // covers the last 0.45 s, and linearT 0.925 gives half of startAlpha.
            if (fadeOutFraction > 0f && linearT > 1f - fadeOutFraction)
            {
                float fadeT = (linearT - (1f - fadeOutFraction)) / fadeOutFraction;
                a = Mathf.Lerp(startAlpha, 0f, fadeT);
            }
            Color c = graphic.color; c.a = a; graphic.color = c;
        }

        // This runs once per fall. The object is hidden before FallCompleted and then
        // onFallComplete fire.
        if (finishedThisFrame)
        {
            fallDone = true;
            if (hideOnComplete) character.gameObject.SetActive(false);

            FallCompleted?.Invoke();
            onFallComplete?.Invoke();
        }
    }
}
