using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Текстовый лейбл, показывающий накопленный бонус жертвоприношения одного канала.
/// </summary>
public class SacrificeBonusLabel : MonoBehaviour
{
    [Header("Привязка")]
    [Tooltip("Индекс барабана (0-4), за которым следит этот лейбл")]
    public int reelIndex;

    [Header("UI")]
    public Text label;
    [Header("Стиль")]
    public Color textColor = new Color(0.7f, 0.1f, 0.7f, 1f);

    [Header("Анимация полёта")]
    public float     flyDuration     = 0.5f;
    public float     flyCurveHeight  = 60f;
    public float     scaleAtMidway   = 1.5f;
    private RectTransform rt;
    private Vector2 homePos;
    private bool    homePosCaptured;
    /// <summary>
    /// Set for the whole flight so Refresh and reroll clearing cannot overwrite text, alpha or
    /// scale while the label is reparented.
    /// </summary>
    private bool    isFlying;  // блокирует Refresh во время полёта


    private void Awake()
    {
        if (label == null) label = GetComponent<Text>();
        rt = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<RerollExecutedEvent>(OnRerollExecuted);
        Refresh();
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<RerollExecutedEvent>(OnRerollExecuted);
    }

    private void OnDiceRolled(DiceRolledEvent e) => Refresh();

    private void OnRerollExecuted(RerollExecutedEvent e)
    {
        // Очищаем лейбл сразу при выполненном реролле — не ждём DiceRolledEvent;
        // отказанный (не хватило дней) реролл бонус не трогает
        // Во время полёта не даём перезаписать текст
        if (isFlying) return;
        if (label == null) return;
        label.text = "";
    }

    // ── логика ──────────────────────────────────────────────

    private void Refresh()
    {
        if (isFlying) return;   // полёт всё контролирует сам
        if (label == null) return;

        // Запоминаем домашнюю позицию при первом вызове
        if (!homePosCaptured && rt != null)
        {
            homePos        = rt.anchoredPosition;
            homePosCaptured = true;
        }

        GameStateManager    gsm    = GameStateManager.Instance;
        SlotSymbolConfig    config = gsm?.symbolConfig;

        // При старте ничего не показываем
        if (gsm == null || config == null)
        {
            label.text = "";
            return;
        }

        // Во время жертвоприношения показываем накопленный бонус
        int bonus = gsm.GetSacrificeBonus(reelIndex);
        // Zero or negative bonus shows nothing, so no "+0" or "+-1" text appears.
        if (bonus <= 0)
        {
            label.text = "";
            return;
        }

        label.text  = $"+{bonus}";
        label.color = textColor;

        // Восстанавливаем прозрачность (на случай если была частично прозрачной)
        Color c     = label.color;
        label.color = new Color(c.r, c.g, c.b, 1f);

        // Восстанавливаем масштаб (на случай если остался от анимации)
        if (rt != null) rt.localScale = Vector3.one;
    }

    // Рабочее значение бонуса для жертвоприношения
    // Возвращает актуальное накопленное значение
    public int CurrentBonus =>
        GameStateManager.Instance != null
        ? GameStateManager.Instance.GetSacrificeBonus(reelIndex)
        : 0;

    /// <summary>
    /// Анимирует полёт лейбла к цели, по прибытии вызывает onArrived и очищает лейбл.
    /// Вызывается из HandScoreController для каждого канала.
    /// canvasLocalTargetPos — позиция цели в локальных координатах Canvas.
    /// </summary>
    public IEnumerator FlyToTarget(
        Vector2         canvasLocalTargetPos,
        System.Action   onArrived)
    {
        // With nothing to fly, onArrived still runs at once so the caller's flow does not wait.
        if (rt == null || label == null || string.IsNullOrEmpty(label.text))
        {
            onArrived?.Invoke();
            yield break;
        }

        isFlying = true;

        // Вырываем лейбл из Layout-родителя чтобы анимация была независимой
        Transform originalParent = rt.parent;
        Canvas    canvas         = GetComponentInParent<Canvas>();
        RectTransform canvasRT   = canvas != null
            ? canvas.transform as RectTransform : null;

        if (canvasRT != null)
        {
            // Текущая мировая позиция → локальная в Canvas
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector3 worldCenter = (corners[0] + corners[2]) * 0.5f;
            // The null camera fits a Screen Space Overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRT,
                RectTransformUtility.WorldToScreenPoint(null, worldCenter),
                null,
                out Vector2 canvasLocal);

            // Перепарентим и ставим в текущую точку
            rt.SetParent(canvasRT, true);
            rt.anchoredPosition = canvasLocal;
        }

        float   elapsed    = 0f;
        Vector2 from       = rt.anchoredPosition;
        Vector2 to         = canvasLocalTargetPos;

        // flyDuration 0 or less skips the loop, so the label jumps straight to the end state.
        while (elapsed < flyDuration)
        {
            elapsed += Time.deltaTime;
            float t  = Mathf.Clamp01(elapsed / flyDuration);

            // Дуга: квадратичная кривая Безье через точку над серединой пути
            Vector2 arc    = (from + to) * 0.5f + Vector2.up * flyCurveHeight;
            float   ti     = 1f - t;
            rt.anchoredPosition = ti * ti * from + 2f * ti * t * arc + t * t * to;

            // Масштаб: максимален на середине пути
            float scale = 1f + (scaleAtMidway - 1f) * (4f * t * (1f - t));
            rt.localScale = Vector3.one * scale;

            // Прозрачность: появляется в первые 10% полёта, гаснет в последние 20%
            float alpha = 1f;
            if (t < 0.1f)      alpha = t / 0.1f;
            // Fades from 1 at t=0.8 to 0 at t=1.
            if (t > 0.8f)      alpha = (1f - t) / 0.2f;
            Color c = label.color;
            label.color = new Color(c.r, c.g, c.b, alpha);

            yield return null;
        }

        // Обновляем базу в GameStateManager ДО удаления лейбла
        onArrived?.Invoke();
        label.text = "";

        // Возвращаем в исходный Layout-родитель чтобы лейбл остался в потоке
        rt.localScale = Vector3.one;
        Color finalC   = label.color;
        label.color    = new Color(finalC.r, finalC.g, finalC.b, 1f);

        if (originalParent != null)
        {
            // Restored with worldPositionStays false, then placed at the captured home position.
            rt.SetParent(originalParent, false);
            rt.anchoredPosition = homePos;   // возвращаем в исходную позицию
        }

        isFlying = false;
    }
    /// <summary>
    /// Мгновенно очищает лейбл без анимации.
    /// Вызывается из SacrificeController каждый раз при зажатии кнопки.
    /// </summary>
    public void ClearImmediate()
    {
        if (label == null) return;
        label.text = "";
    }

    /// <summary>
    /// Показывает конкретное значение бонуса в лейбле.
    /// Вызывается из SacrificeController во время записи — синхронно с цифрой в барабане.
    /// </summary>
    public void SetDisplayValue(int value)
    {
        if (label == null) return;
        label.text  = $"+{value}";
        // Восстанавливаем прозрачность если была затухшей
        Color c     = label.color;
        label.color = new Color(c.r, c.g, c.b, 1f);
    }
}
