using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Барабанный слот: видимы visibleCells ячеек, остальные прячутся за маской.
/// Пул ячеек рециркулируется при прокрутке. Когда спин тормозит — пул доводится
/// так, чтобы нужный символ оказался ровно в центре видимой зоны.
/// </summary>
public class CritSlotReel : MonoBehaviour
{
    [Header("Ячейка")]
    public float cellWidth = 120f;   // ширина одной ячейки в пикселях Canvas
    public float cellHeight = 120f;  // высота одной ячейки в пикселях Canvas

    [Header("Структура")]
    public int visibleCells = 3;
    public int poolSize = 6;

    [Header("Скорость")]
    public float maxSpeed = 1800f;
    public float accelerationTime = 0.8f;
    public AnimationCurve decelerationCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [Header("Bounce")]
    public float bouncePixels = 10f;
    public float bounceDuration = 0.18f;

    [Header("Символы")]
    public Sprite[] symbols;

    [Header("Текст лейбла")]
    public Font labelFont;                              // Шрифт для подписи
    public int labelFontSize = 28;
    public Color critColor = new Color(1f, 0.8f, 0f, 1f);   // жёлтый — crit
    public Color missColor = new Color(0.5f, 0.5f, 0.5f, 1f); // серый — miss
    public int missDays = 0;   // Дни, которые BloodyLucky-барабан возвращает при промахе
    public int critDays = 0;   // Дни, которые BloodyLucky-барабан возвращает при крите
    // Состояние
    public bool isBloodyLucky = false; // true когда барабан в режиме BloodyLucky
    public bool isRisk = false;
    public int  riskWinPoints = 0;
    public int  riskLoseDays  = 0;

    private int   critMultiplier = 2;
    // В пуле
    private struct Cell
    {
        public RectTransform rt;
        public Image img;
        public Text label;      // текст поверх ячейки
        public int symbolIdx;
    }
    /// <summary>
    /// Each cell's y is its top edge (pivot at the top), measured down from the viewport's top.
    /// Cells are only moved, never created or destroyed, after Build.
    /// </summary>
    private Cell[] pool;

    /// <summary>
    /// Example: 3 visible cells of 120 px give a 360 px tall mask.
    /// </summary>
    private float viewportHeight => visibleCells * cellHeight;

    // Индекс символа который следует вставить при рециркуляции → сверху
    private int recycleSymbolIdx = 0;

    public int CurrentCritMultiplier => critMultiplier;
    public ReelState State { get; private set; } = ReelState.Idle;
    public int ResultSymbolIndex { get; private set; }

    private float currentSpeed = 0f;
    private Coroutine spinCoroutine;

    public enum ReelState { Idle, Spinning, Decelerating, Bouncing }

    // ---------------------------------------------------------------- ИНИЦИАЛИЗАЦИЯ

    public void Init(int multiplier)
    {
        critMultiplier = multiplier;
        Build();
    }
    /// <summary>
    /// Переключает лейблы ячеек на риск-режим.
    /// </summary>
    public void SetRisk(int winPoints, int loseDays)
    {
        riskWinPoints = winPoints;
        riskLoseDays  = loseDays;
        isRisk        = true;
        isBloodyLucky = false;

        if (pool == null) return;

        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i].label == null) continue;
            // Symbol 1 is the win cell here; every other index shows the loss text.
            bool isWin = pool[i].symbolIdx == 1;
            pool[i].label.text  = isWin ? $"+{riskWinPoints}" : $"-{riskLoseDays}дн";
            pool[i].label.color = isWin ? critColor : missColor;
            pool[i].label.fontSize = labelFontSize;
        }
    }

    /// <summary>
    /// Переключает лейблы ячеек на BloodyLucky-режим: пишет реальное число дней для крит/промах.
    /// </summary>
    public void SetBloodyLuckyDays(int baseDays)
    {
        missDays      = baseDays;
        // Example: baseDays 3 gives 3дн on miss cells and 6дн on crit cells.
        critDays      = baseDays * 2;
        isBloodyLucky = true;
        isRisk        = false;

        if (pool == null) return;

        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i].label == null) continue;
            bool isCrit = pool[i].symbolIdx == 1;
            pool[i].label.text  = isCrit ? $"{critDays}дн" : $"{missDays}дн";
            pool[i].label.color = isCrit ? critColor : missColor;
            pool[i].label.fontSize = labelFontSize;
        }
    }
    
    /// <summary>
    /// Переключает лейблы ячеек на переданный множитель.
    /// Вызывать когда мультипликатор меняется динамически.
    /// </summary>
    public void SetCritMultiplier(int multiplier)
    {
        critMultiplier = multiplier;
        isBloodyLucky  = false;
        isRisk         = false;

        if (pool == null) return;

        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i].label == null) continue;
            bool isCrit = pool[i].symbolIdx == 1;
            // Unlike the other two modes, font size is not reset here.
            pool[i].label.text  = isCrit ? $"x{critMultiplier}" : "x0";
            pool[i].label.color = isCrit ? critColor : missColor;
        }
    }
    public void Build()
    {
        // Symbol 0 is read as miss and symbol 1 as crit throughout, so fewer than two sprites
        // leaves nothing to label.
        if (symbols == null || symbols.Length < 2)
        {
            Debug.LogError("[CritSlotReel] Нужно минимум 2 символа: [0]=miss, [1]=crit");
            return;
        }

        // Уничтожаем старый viewport и ячейки перед пересозданием
        Transform oldViewport = transform.Find("Viewport");
        // Destroy is deferred to the end of the frame, so the old viewport still exists while the
        // new one is built. Find by name keeps working only because the new object gets the same
        // name.
        if (oldViewport != null)
            Object.Destroy(oldViewport.gameObject);
        pool = null;

        // Two spare cells beyond the visible ones cover the slot above the mask and the one
        // leaving below, so no gap shows while a cell is recycled.
        poolSize = Mathf.Max(poolSize, visibleCells + 2);

        // Контейнер-маска
        GameObject viewport = new GameObject("Viewport",
            typeof(RectTransform), typeof(RectMask2D));
        viewport.transform.SetParent(transform, false);

        RectTransform vp = viewport.GetComponent<RectTransform>();
        vp.anchorMin = new Vector2(0.5f, 0.5f);
        vp.anchorMax = new Vector2(0.5f, 0.5f);
        vp.pivot = new Vector2(0.5f, 0.5f);
        vp.sizeDelta = new Vector2(cellWidth, viewportHeight);
        vp.anchoredPosition = Vector2.zero;

        // Пул ячеек — верхняя ячейка стартует на cellHeight (над маской),
        // остальные идут вниз с шагом cellHeight
        pool = new Cell[poolSize];
        // Example: with 120 px cells and 6 cells, tops sit at 120, 0, -120, -240, -360, -480. The
        // first cell is hidden above the mask.
        float startY = cellHeight;

        for (int i = 0; i < poolSize; i++)
        {
            GameObject go = new GameObject($"Cell_{i}",
                typeof(RectTransform), typeof(Image));
            go.transform.SetParent(viewport.transform, false);

            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(0, cellHeight);
            // Width comes from the stretched horizontal anchors (sizeDelta.x 0), so cellWidth only
            // sizes the viewport.
            rt.anchoredPosition = new Vector2(0f, startY - i * cellHeight);

            Image img = go.GetComponent<Image>();
            img.preserveAspect = true;
            img.color = Color.white;
            // Начальные символы идут по кругу

            int symIdx = i % symbols.Length;
            img.sprite = symbols[symIdx];

            GameObject labelGo = new GameObject("Label",
                typeof(RectTransform), typeof(Text));
            labelGo.transform.SetParent(go.transform, false);
            RectTransform lrt = labelGo.GetComponent<RectTransform>();
            lrt.anchorMin = Vector2.zero;
            lrt.anchorMax = Vector2.one;
            lrt.offsetMin = Vector2.zero;
            lrt.offsetMax = Vector2.zero;
            Text lt = labelGo.GetComponent<Text>();
            lt.alignment = TextAnchor.MiddleCenter;
            lt.fontSize  = labelFontSize;
            lt.fontStyle = FontStyle.Bold;
            lt.raycastTarget = false;
            if (labelFont != null) lt.font = labelFont;

            bool isCrit = (symIdx == 1);
            lt.text  = isCrit ? $"x{critMultiplier}" : "x0";
            lt.color = isCrit ? critColor : missColor;
            pool[i] = new Cell { rt = rt, img = img, label = lt, symbolIdx = symIdx };
        }

        // Следующий символ для рециркуляции
        recycleSymbolIdx = poolSize % symbols.Length;
    }

    // ---------------------------------------------------------------- КОНТРОЛЬ

    public void StartSpin()
    {
        // Restarting restarts acceleration from zero speed, even if the reel was already at full
        // speed.
        if (spinCoroutine != null) StopCoroutine(spinCoroutine);
        spinCoroutine = StartCoroutine(SpinRoutine());
    }

    public void StopSpin(int targetSymbolIndex)
    {
        // Stopping an idle reel is ignored. A reel that is still decelerating or bouncing is
        // redirected to the new target.
        if (State == ReelState.Idle) return;

        // The index is wrapped to the symbol count. A negative index stays negative and no cell
        // will match it.
        ResultSymbolIndex = targetSymbolIndex % symbols.Length;

        if (spinCoroutine != null) StopCoroutine(spinCoroutine);
        spinCoroutine = StartCoroutine(DecelerateRoutine(ResultSymbolIndex));
    }

    // ---------------------------------------------------------------- КОРУТИНЫ

    private IEnumerator SpinRoutine()
    {
        State = ReelState.Spinning;
        currentSpeed = 0f;

        for (float t = 0; t < accelerationTime; t += Time.deltaTime)
        {
            // Speed rises linearly to maxSpeed over accelerationTime. The last frame can fall
            // short of maxSpeed, so the next line sets it exactly.
            currentSpeed = Mathf.Lerp(0f, maxSpeed, t / accelerationTime);
            MovePool(currentSpeed * Time.deltaTime);
            yield return null;
        }
        currentSpeed = maxSpeed;

        // Runs until StopSpin replaces this coroutine. There is no exit of its own.
        while (true)
        {
            MovePool(currentSpeed * Time.deltaTime);
            yield return null;
        }
    }

    private IEnumerator DecelerateRoutine(int targetIdx)
    {
        State = ReelState.Decelerating;

        // Центр видимой зоны — середина средней ячейки
        float centerY = -(visibleCells / 2f - 0.5f) * cellHeight;
        float dist = DistanceToTarget(targetIdx, centerY);

        // Если цель слишком близко — делаем ещё один полный проход чтобы не проскочить
        float oneFullCycle = symbols.Length * cellHeight;
        // Forces at least one full symbol cycle of travel, so even a near target gets a visible
        // slowdown instead of a sudden stop.
        while (dist < oneFullCycle)
            dist += oneFullCycle;

        float traveled = 0f;
        // Кривая скорости от 1 до 0 покрывает в среднем половину maxSpeed, поэтому путь dist
        // проходится за 2·dist / maxSpeed секунд.
        float duration = 2f * dist / maxSpeed;
        float elapsed = 0f;

        while (traveled < dist)
        {
            float remaining = dist - traveled;
            float t = elapsed / duration;
            float step = maxSpeed * decelerationCurve.Evaluate(t) * Time.deltaTime;
            // The 0.1 px floor keeps the loop finishing once the curve reaches 0. Clamping to
            // remaining stops it from overshooting dist.
            step = Mathf.Min(Mathf.Max(step, 0.1f), remaining);
            MovePool(step);
            traveled += step;
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Travel is float-accumulated and recycled positions drift, so the target cell is snapped
        // exactly onto centre.
        SnapCenterCell(targetIdx, centerY);

        yield return BounceRoutine();
        State = ReelState.Idle;
    }

    private IEnumerator BounceRoutine()
    {
        if (bouncePixels <= 0) yield break;
        // Stays Bouncing while this runs, and Idle is set by the caller only after the bounce
        // returns.
        State = ReelState.Bouncing;

        float half = bounceDuration * 0.5f;

        float prev = 0f;
        // Starts at one frame in and clamps to 1, so the final step lands exactly on bouncePixels
        // and the deltas sum to the full offset.
        for (float t = Time.deltaTime; t < half + Time.deltaTime; t += Time.deltaTime)
        {
            float offset = Mathf.Lerp(0f, bouncePixels, Mathf.Clamp01(t / half));
            // Raw move, because recycling mid-bounce could reassign the target cell's symbol.
            MovePoolRaw(offset - prev);
            prev = offset;
            yield return null;
        }

        prev = bouncePixels;
        for (float t = Time.deltaTime; t < half + Time.deltaTime; t += Time.deltaTime)
        {
            float offset = Mathf.Lerp(bouncePixels, 0f, Mathf.Clamp01(t / half));
            // Moves back up by the same total, then the snap below removes any leftover float
            // error.
            MovePoolRaw(offset - prev);
            prev = offset;
            yield return null;
        }

        float centerY = -(visibleCells / 2f - 0.5f) * cellHeight;
        SnapCenterCell(ResultSymbolIndex, centerY);
    }

    // ---------------------------------------------------------------- ДВИЖЕНИЕ

    /// <summary>
    /// Двигает пул и рециркулирует ячейки вышедшие за нижнюю границу.
    /// Новый символ берётся из recycleSymbolIdx — стабильный цикл без мусора.
    /// </summary>
    private void MovePool(float pixels)
    {
        MovePoolRaw(pixels);
        RecycleIfNeeded();
    }

    private void MovePoolRaw(float pixels)
    {
        for (int i = 0; i < poolSize; i++)
        {
            Vector2 pos = pool[i].rt.anchoredPosition;
            pool[i].rt.anchoredPosition = new Vector2(pos.x, pos.y - pixels);
        }
    }

    private void RecycleIfNeeded()
    {
        // Example: 3 visible cells of 120 px give -480. A cell recycles once its top is at or
        // below -360, that is, once it has fully left the mask.
        float recycleThreshold = -(viewportHeight + cellHeight);

        for (int i = 0; i < poolSize; i++)
        {
            if (pool[i].rt.anchoredPosition.y - cellHeight > recycleThreshold) continue;

            // Находим самый верхний y в пуле
            float topY = float.MinValue;
            for (int k = 0; k < poolSize; k++)
                if (pool[k].rt.anchoredPosition.y > topY)
                    topY = pool[k].rt.anchoredPosition.y;

            // x is forced to 0, which matches the x the cells were given at build.
            pool[i].rt.anchoredPosition = new Vector2(0f, topY + cellHeight);
            pool[i].img.sprite = symbols[recycleSymbolIdx];
            pool[i].symbolIdx = recycleSymbolIdx;
            bool isCrit = (recycleSymbolIdx == 1);
            if (isRisk)
            {
                pool[i].label.text  = isCrit ? $"+{riskWinPoints}" : $"-{riskLoseDays}дн";
            }
            else if (isBloodyLucky)
            {
                pool[i].label.text  = isCrit ? $"{critDays}дн" : $"{missDays}дн";
            }
            else
            {
                pool[i].label.text  = isCrit ? $"x{critMultiplier}" : "x0";
            }
            // Colour is updated in every mode, but font size is left as it was.
            pool[i].label.color = isCrit ? critColor : missColor;

            recycleSymbolIdx = (recycleSymbolIdx + 1) % symbols.Length;
        }
    }

    /// <summary>
    /// Считает дистанцию до ближайшего символа targetIdx **сразу над центром**
    /// (т.е. с той стороны, откуда едет лента).
    /// Если символ уже прямо в центре (или почти в центре) — он считается пройденным
    /// и идём к следующему.
    /// </summary>
    private float DistanceToTarget(int targetIdx, float centerY)
    {
        // Ищем ближайший символ targetIdx над центром.
        // Порог 1f — маленький, но не ноль: исключает символ который
        // уже прямо в центре (или пересекает его) в момент команды стоп.
        // При гарантии минимального полного прохода этот символ будет
        // показан при ДЕЦЕЛЕРАЦИИ, когда скорость низкая.
        float best = float.MaxValue;
        for (int i = 0; i < poolSize; i++)
        {
            if (pool[i].symbolIdx != targetIdx) continue;
            float dy = pool[i].rt.anchoredPosition.y - centerY;
            // The 1 px margin skips a target cell already sitting at centre. Cells below centre
            // are ignored because the strip moves down.
            if (dy > 1f && dy < best) best = dy;
        }

        if (best < float.MaxValue) return best;

        // Подходящего символа нет — берём самую верхнюю ячейку над центром
        // и досчитываем символы до цели
        float topY = float.MinValue;
        int topSymbolIdx = 0;
        for (int i = 0; i < poolSize; i++)
        {
            float y = pool[i].rt.anchoredPosition.y;
            if (y > centerY && y > topY)
            {
                topY = y;
                topSymbolIdx = pool[i].symbolIdx;
            }
        }

        // Example: 2 symbols, top cell shows 1, target 0 gives (0-1+2)%2 = 1 cell past the top
        // one. A result of 0 becomes a full cycle, because the top cell itself is already there.
        int symbolsToSkip = (targetIdx - topSymbolIdx + symbols.Length) % symbols.Length;
        if (symbolsToSkip == 0) symbolsToSkip = symbols.Length;

        return topY - centerY + symbolsToSkip * cellHeight;
    }
    /// <summary>
    /// Сдвигает весь пул так чтобы найденная ячейка с targetIdx
    /// оказалась ровно в центре видимой зоны. Минимальный сдвиг — от текущей позиции.
    /// </summary>
    private void SnapCenterCell(int targetIdx, float centerY)
    {
        // Находим ячейку с targetIdx ближайшую к центру по модулю
        float best = float.MaxValue;
        int bestCellIdx = -1;

        for (int i = 0; i < poolSize; i++)
        {
            if (pool[i].symbolIdx != targetIdx) continue;
            float dist = Mathf.Abs(pool[i].rt.anchoredPosition.y - centerY);
            if (dist < best) { best = dist; bestCellIdx = i; }
        }

        // No cell carries the target, so the pool is left where deceleration ended.
        if (bestCellIdx < 0) return;

        // Двигаем весь пул так чтобы bestCellIdx встала ровно в centerY
        float delta = pool[bestCellIdx].rt.anchoredPosition.y - centerY;
        for (int i = 0; i < poolSize; i++)
        {
            Vector2 pos = pool[i].rt.anchoredPosition;
            pool[i].rt.anchoredPosition = new Vector2(pos.x, pos.y - delta);
        }
    }
}
