/*
 * Spins every funnel element around its own ellipse each frame, using the list that
 * VortexGenerator fills. Start takes that same list instance, so Generate's clear-and-refill is
 * picked up without fetching it again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Вращает элементы воронки по окружности.
/// Каждое кольцо сохраняет собственный радиус (перспектива жива), а
/// аккумулированный угол неограничен — символы плавно уходят за 0/360°,
/// без каких-либо щелчков сброса.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(VortexGenerator))]
public class VortexRotator : MonoBehaviour
{
    [Tooltip("Базовая скорость вращения (внешние кольца), градусов/сек")]
    public float baseSpeed = 25f;

    [Tooltip("Множитель ускорения для колец в глубине (>1 = дно быстрее)")]
    public float centerSpeedBoost = 1.4f;

    private List<VortexSymbol> symbols;

    void Start()
    {
        // This is the generator's list object, not a copy.
        symbols = GetComponent<VortexGenerator>().Symbols;
    }

    void Update()
    {
        if (symbols == null)
            return;

        float dt = Time.deltaTime;
        foreach (var sym in symbols)
        {

            // Depth 0 moves at baseSpeed and depth 1 at baseSpeed*centerSpeedBoost, e.g. 25*1.4 =
            // 35 deg/s.
            float speed = baseSpeed * Mathf.Lerp(1f, centerSpeedBoost, sym.normalizedDepth);
            sym.accumulatedRotation += speed * dt;

            float r = (sym.baseAngle + sym.accumulatedRotation) * Mathf.Deg2Rad;

            float c = Mathf.Cos(r);
            float s = Mathf.Sin(r);

            sym.rect.anchoredPosition = sym.ringCenter + new Vector2(c * sym.radiusX, s * sym.radiusY);
            // Points the element along the ellipse tangent at r, the same formula CreateSymbol
            // uses for the starting rotation.
            sym.rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(sym.radiusY * c, -sym.radiusX * s) * Mathf.Rad2Deg);
        }
    }
}
