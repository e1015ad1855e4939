using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Генерация визуального эффекта «Тоннель» (ASCII-воронка).
/// Поверх интерфейса выстраивается перспективная воронка из случайных элементов
/// (буквы или картинки), сходящаяся в точку схода.
/// Чем ближе к точке, тем меньше размер и выше прозрачность.
///
/// Вся сетка настраивается прямо в инспекторе, а в контекстном меню компонента
/// есть команда «Пересобрать воронку».
/// </summary>
[DisallowMultipleComponent]
public class VortexGenerator : MonoBehaviour
{
    /// <summary>Из чего строится воронка.</summary>
    public enum ContentType { Символы, Картинки }

    // ---------- Параметры воронки ----------

    [Header("Сетка воронки")]
    [Tooltip("Количество колец от края к дну")]
    public int ringsCount = 16;
    [Tooltip("Количество символов в одном кольце")]
    public int symbolsPerRing = 30;
    [Tooltip("Угловое смещение каждого следующего кольца (спиральная закрутка)")]
    public float spiralTwist = 0.5f;
    [Tooltip("Случайное отклонение радиуса (px) и угла (град) от идеальной сетки")]
    public float jitter = 6f;

    [Header("3D-перспектива тоннеля")]
    [Tooltip("Экранный радиус ближнего (внешнего) кольца, px")]
    public float tunnelRadius = 520f;
    [Tooltip("ВЫСОТА ВОРОНКИ: на сколько px вниз уходит дно относительно центра. Больше = выше/глубже")]
    public float funnelHeight = 320f;
    [Tooltip("Горизонтальное смещение дна воронки относительно центра, px")]
    public float horizontalShift;
    [Tooltip("Шаг перспективы: как быстро кольца уменьшаются и сближаются к дну. Меньше = резче тоннель и больше расстояние между внешними кольцами")]
    [Range(0.5f, 0.98f)]
    public float depthScaleStep = 0.82f;
    [Tooltip("Наклон тоннеля (сжатие кольца по вертикали): 1 = смотрим в упор (круги); ближе к 0 = сильный наклон (плоские овалы); >1 = вытянуто вверх")]
    [Range(0.05f, 2f)]
    public float verticalSquash = 0.82f;

    [Header("Перспектива: размер и яркость")]
    [Tooltip("Размер шрифта у ближнего кольца")]
    public float maxFontSize = 30f;
    [Tooltip("Минимальный размер шрифта в глубине")]
    public float minFontSize = 5f;
    [Tooltip("Прозрачность в глубине (темнее)")]
    [Range(0f, 1f)]
    public float minAlpha = 0.1f;
    [Tooltip("Прозрачность у ближнего кольца (ярче)")]
    [Range(0f, 1f)]
    public float maxAlpha = 1f;
    [Tooltip("Базовый цвет элементов (альфа задаётся диапазоном min/maxAlpha). Для картинок работает как тонировка — оставь белым для оригинальных цветов")]
    public Color symbolColor = Color.white;

    [Header("Содержимое воронки")]
    [Tooltip("Из чего строить воронку: из букв или из картинок")]
    public ContentType contentType = ContentType.Символы;

    [Header("Режим: Символы")]
    [Tooltip("Набор символов, из которых случайно берётся текст")]
    public string symbolPool = "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ";
    [Tooltip("Шрифт TMP. Если пусто — берётся дефолтный шрифт TMP")]
    public TMP_FontAsset font;

    [Header("Режим: Картинки")]
    [Tooltip("Набор спрайтов, из которых случайно выбирается картинка для каждого элемента")]
    public Sprite[] sprites;
    [Tooltip("Размер картинки у ближнего кольца, px")]
    public float maxImageSize = 72f;
    [Tooltip("Минимальный размер картинки в глубине, px")]
    public float minImageSize = 8f;
    [Tooltip("Сохранять пропорции спрайта (не растягивать в квадрат)")]
    public bool preserveAspect = true;

    [Header("Редактирование в рантайме")]
    [Tooltip("В Play Mode пересобирать воронку сразу при изменении любого поля в инспекторе")]
    public bool liveRebuild = true;
    [Tooltip("Сохранять изменения, сделанные в Play Mode (этого генератора и его VortexRotator), после выхода из Play Mode. Только в редакторе")]
    public bool persistPlayModeChanges;

    [Tooltip("Сид ГПСЧ. -1 = не фиксировать (каждый запуск новый узор)")]
    public int randomSeed = -1;

    // Результат генерации — символы, которые затем крутит VortexRotator.
    public List<VortexSymbol> Symbols { get; } = new List<VortexSymbol>();

    bool rebuildRequested;

    /// <summary>Экранная точка схода воронки — центр колец и общий центр вращения.</summary>
    public Vector2 VanishingPoint => new Vector2(horizontalShift, -funnelHeight);

    void Awake()
    {
        Generate();
    }

    /// <summary>Перегенерирует воронку: удаляет старые элементы и строит новые.</summary>
    [ContextMenu("Пересобрать воронку")]
    public void Rebuild()
    {
        Generate();
    }

    // Вызывается Unity при любом изменении поля в инспекторе.
    // В Play Mode просто ставит флаг — фактическая пересборка идёт
    // из Update'а безопасного контекста (из OnValidate нельзя трогать
    // UI и говорить Destroy).
    void OnValidate()
    {
        // Only play-mode edits are queued; in edit mode no rebuild happens from the inspector.
        if (liveRebuild && Application.isPlaying)
        {
            rebuildRequested = true;
        }
    }

    void Update()
    {
        if (rebuildRequested)
        {
            rebuildRequested = false;
            Generate();
        }
    }

    // Основной метод: формирует слои перспективного тоннеля -> элементы.
    void Generate()
    {
        // Old elements are destroyed and the list is cleared but not replaced, because
        // VortexRotator holds this same list instance. They are looked up among the children:
        // the list is not serialized, so it is empty for elements built in edit mode.
        foreach (var s in GetComponentsInChildren<VortexSymbol>(true))
        {
            if (s != null)
            {
                // Destroy is deferred to the end of the frame, so old and new elements coexist for
                // one frame. In edit mode Destroy is not allowed, only DestroyImmediate.
                if (Application.isPlaying) Destroy(s.gameObject);
                else DestroyImmediate(s.gameObject);
            }
        }
        Symbols.Clear();

        // Seeding resets UnityEngine.Random globally, so other code drawing from it after a
        // rebuild also gets repeatable values.
        if (randomSeed >= 0)
        {
            Random.InitState(randomSeed);
        }

        // With one ring, depth is 0/1 rather than 0/0, so a single ring sits at the near end
        // instead of yielding NaN.
        float depthDivider = Mathf.Max(1, ringsCount - 1);
        // A zero or negative symbolsPerRing is clamped to 1 here so the step stays finite; the
        // inner loop then creates no elements.
        float angleStep = 360f / Mathf.Max(1, symbolsPerRing);

        for (int ring = 0; ring < ringsCount; ring++)
        {
            float depth = ring / depthDivider; // 0 ближе, 1 дальше
            // Scale is depthScaleStep^ring, so with 0.82 ring 0 is 1.0, ring 1 is 0.82 and ring 5
            // is about 0.37. Radius, size, alpha and centre offset all follow this one value.
            float scale = Mathf.Pow(depthScaleStep, ring); // экспоненциально сжимаем к дну

            float ringRadius = tunnelRadius * scale;

            // вертикальный радиус меньше горизонтального — иллюзия наклона
            // тоннеля, из-за чего кольца выглядят эллиптическими и сходятся к дну
            float ringRadiusY = ringRadius * verticalSquash;

            // Центр каждого кольца сдвигается по прямой к дну
            // пропорционально (1 - scale): чем мельче кольцо, тем ближе оно к точке схода.
            Vector2 ringCenter = VanishingPoint * (1f - scale);

            // The floor keeps deep rings readable. With maxFontSize 30 and scale 0.37 the raw size
            // is about 11, which is above minFontSize 5, so it is kept.
            float fontSize = Mathf.Max(minFontSize, maxFontSize * scale); // униф. с картинками
            float imageSize = Mathf.Max(minImageSize, maxImageSize * scale);
            float elementSize = contentType == ContentType.Картинки ? imageSize : fontSize;
            // Alpha is driven by scale, not by depth, so it falls off exponentially just like size
            // does.
            float alpha = Mathf.Lerp(minAlpha, maxAlpha, scale);

            for (int i = 0; i < symbolsPerRing; i++)
            {
                // равномерное распределение + спиральная закрутка + случайность
                float angle = i * angleStep + ring * spiralTwist * angleStep + Random.Range(-jitter, jitter);
                // The pixel noise shrinks with scale so that deep rings are not scattered more
                // than their own radius. The same noise is added to both axes of the ellipse.
                float radiusNoise = Random.Range(-jitter, jitter) * scale;
                CreateSymbol(ring, i, depth, ringCenter, ringRadius + radiusNoise, ringRadiusY + radiusNoise, angle, elementSize, alpha);
            }
        }
    }

    void CreateSymbol(int ring, int index, float depth, Vector2 ringCenter, float radiusX, float radiusY, float angle, float elementSize, float alpha)
    {
        GameObject go = new GameObject($"Symbol_{ring}_{index}", typeof(RectTransform));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(transform, false);

        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);

        Color c = new Color(symbolColor.r, symbolColor.g, symbolColor.b, alpha);

        if (contentType == ContentType.Картинки)
        {
            rect.sizeDelta = new Vector2(elementSize, elementSize);

            Image img = go.AddComponent<Image>();
            img.sprite = PickSprite();
            img.color = c; // тонировка (оригинальные цвета спрайта при белом)
            img.preserveAspect = preserveAspect;
            img.raycastTarget = false;
        }
        else
        {
            // Text gets a box twice the font size so that, with NoWrap and Overflow, a glyph is
            // not clipped.
            rect.sizeDelta = new Vector2(elementSize * 2f, elementSize * 2f);

            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = PickChar();
            tmp.fontSize = elementSize;
            tmp.color = c;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.raycastTarget = false;

            if (font != null)
            {
                tmp.font = font;
            }
        }

        // начальная позиция — на эллипсе радиуса, далее управляется VortexRotator
        float r = angle * Mathf.Deg2Rad;
        rect.anchoredPosition = ringCenter + new Vector2(Mathf.Cos(r) * radiusX, Mathf.Sin(r) * radiusY);
        // The angle is the ellipse tangent direction (-rx·sin, ry·cos), so each element lies along
        // the ring. VortexRotator uses the same formula, so the first frame shows no jump.
        rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(radiusY * Mathf.Cos(r), -radiusX * Mathf.Sin(r)) * Mathf.Rad2Deg);

        var sym = go.AddComponent<VortexSymbol>();
        sym.ringIndex = ring;
        sym.baseAngle = angle;
        sym.normalizedDepth = depth;
        // These fields let VortexRotator move the element along the same ellipse without
        // regenerating it.
        sym.ringCenter = ringCenter;
        sym.radiusX = radiusX;
        sym.radiusY = radiusY;

        Symbols.Add(sym);
    }

    string PickChar()
    {
        // An empty pool yields "?" instead of throwing from Random.Range(0, 0).
        if (string.IsNullOrEmpty(symbolPool))
            return "?";
        return symbolPool[Random.Range(0, symbolPool.Length)].ToString();
    }

    Sprite PickSprite()
    {
        // Without sprites the Image gets no sprite and draws as a plain tinted rectangle.
        if (sprites == null || sprites.Length == 0)
            return null;
        return sprites[Random.Range(0, sprites.Length)];
    }
}
