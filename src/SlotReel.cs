using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Слот-барабан с кольцевой лентой.
///
/// СТРУКТУРА:
///   Реальные символы = tape (List&lt;int&gt;), строится из playerPool (если пусто — все символы).
///   Ячейка Unity-UI = переиспользуемый слот в ленте (pool).
///   Лента — кольцо из уникальных индексов playerPool[*].symbolIndex.
///
/// PUBLIC API:
///   Build()                         — создать poolSize ячеек (минимум visibleCells + 2)
///   StartSpin()                     — запустить вращение (unlimited)
///   StopSpin(int symbolIdx)         — замедлиться и остановиться на символе
///   State { get; }                  — текущее состояние
///   ResultSymbolIndex { get; }      — финальный символ
///
/// ИЕРАРХИЯ ПО УМОЛЧАНИЮ:
///   SlotReel (RectTransform)        ← этот компонент
///     └─ Viewport (RectMask2D)      ← создаётся в Build(), размер = cellWidth × (visibleCells * cellHeight)
///         ├─ Cell_0 .. Cell_N       ← создаются в Build()
/// </summary>
public class SlotReel : MonoBehaviour
{
    // ── Структуры данных ──────────────────────────────────────────────────────

    private struct Cell
    {
        public RectTransform rt;
        public Image img;
        public int symbolIdx;
        public Image border; // Дочерний UI объект для рамки
        
        /// <summary>
        /// Picks the frame for the face in symbolIdx from the shared config; a face that is both
        /// lucky and bloody gets the lucky frame, and the checks run lucky, bloody, sacrifice, risk
        /// in that order.
        /// </summary>
        public void UpdateBorder()
        {
            if (border == null) return;
            var config = GameStateManager.Instance?.symbolConfig;
            // An index past the end of the config entries hides the frame instead of throwing, so
            // sprites added to the reel without a matching entry show no frame.
            if (config == null || symbolIdx >= config.entries.Length)
            {
                border.enabled = false;
                return;
            }
            
            var entry = config.entries[symbolIdx];
            if (entry.isLucky && entry.isBloody)
            {
                border.sprite = config.luckyBorderSprite;
                // The frame is enabled only when a sprite is assigned, so an empty slot in the
                // config never draws a blank white rectangle.
                border.enabled = border.sprite != null;
            }
            else if (entry.isLucky)
            {
                border.sprite = config.luckyBorderSprite;
                border.enabled = border.sprite != null;
            }
            else if (entry.isBloody)
            {
                border.sprite = config.bloodyBorderSprite;
                border.enabled = border.sprite != null;
            }
            else if (entry.isSacrifice)
            {
                border.sprite = config.sacrificeBorderSprite;
                border.enabled = border.sprite != null;
            }
            else if (entry.isRisk)
            {
                border.sprite = config.riskBorderSprite;
                border.enabled = border.sprite != null;
            }
            else
            {
                border.sprite = null;
                border.enabled = false;
            }
        }
    }

    /// <summary>
    /// Idle allows StartSpin; StopSpin is ignored in Idle; Decelerating moves into Bouncing and
    /// ends back in Idle.
    /// </summary>
    public enum ReelState { Idle, Spinning, Decelerating, Bouncing }

    // ── Инспектор: Ячейка ─────────────────────────────────────────────────────

    [Header("Символы")]
    public Sprite[] symbols;

    [Header("Ячейка")]
    public float cellHeight = 120f;
    public float cellWidth  = 120f;

    [Header("Структура")]
    [Tooltip("Видимых ячеек в окне")]
    public int visibleCells  = 3;
    /// <summary>
    /// Build raises this to at least visibleCells + 2, so a smaller value set here is overridden,
    /// not rejected.
    /// </summary>
    [Tooltip("Ячеек в пуле (>= visibleCells + 2)")]
    public int poolSize      = 6;

    [Header("Скорость")]
    public float maxSpeed         = 1800f;
    public float accelerationTime = 0.25f;
    [Tooltip("EaseInOut: старт=1, конец=0")]
    public AnimationCurve decelerationCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);

    [Header("Bounce")]
    public float bouncePixels  = 10f;
    public float bounceDuration = 0.18f;

    // ── Состояние ─────────────────────────────────────────────────────────────

    public ReelState State { get; private set; } = ReelState.Idle;
    public int ResultSymbolIndex { get; private set; }

    private Cell[] pool;
    private readonly List<int> tape = new List<int>();

    // Позиция в tape, символ которой получит следующая рециклированная ячейка
    private int recycleTapePos;

    /// <summary>
    /// With the defaults, 3 cells of 120 give a window 360 pixels tall.
    /// </summary>
    private float viewportHeight => visibleCells * cellHeight;
    private float currentSpeed   = 0f;
    private Coroutine spinCoroutine;

    // ── Build ─────────────────────────────────────────────────────────────────

    public void Build()
    {
        if (symbols == null || symbols.Length == 0)
        {
            Debug.LogError("[SlotReel] Нет символов!");
            return;
        }

        // The two extra cells keep the window covered while one cell is being moved from the
        // bottom to the top.
        poolSize = Mathf.Max(poolSize, visibleCells + 2);
        // The tape must exist before the cells are made, because each cell takes its first face
        // from it.
        RefreshTape();

        // Viewport с маской
        var viewport = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D));
        viewport.transform.SetParent(transform, false);
        var vpRt = viewport.GetComponent<RectTransform>();
        vpRt.anchorMin = new Vector2(0.5f, 0.5f);
        vpRt.anchorMax = new Vector2(0.5f, 0.5f);
        vpRt.pivot     = new Vector2(0.5f, 0.5f);
        vpRt.sizeDelta = new Vector2(cellWidth, viewportHeight);
        vpRt.anchoredPosition = Vector2.zero;

        pool = new Cell[poolSize];
        // With the top anchor, y = cellHeight puts the first cell one row above the window, so it
        // is hidden and ready to scroll in.
        float startY = cellHeight; // pivot = (0.5, 1) → позиция задаёт верх ячейки

        for (int i = 0; i < poolSize; i++)
        {
            var go  = new GameObject($"Cell_{i}", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(viewport.transform, false);

            var cellRt = go.GetComponent<RectTransform>();
            cellRt.anchorMin  = new Vector2(0f, 1f);
            cellRt.anchorMax  = new Vector2(1f, 1f);
            cellRt.pivot      = new Vector2(0.5f, 1f);
            cellRt.sizeDelta  = new Vector2(0f, cellHeight); // full width via anchors
            // With 120 px cells the tops are at 120, 0, -120 and so on; cell 0 starts above the
            // window and the next cells fill it from the top down.
            cellRt.anchoredPosition = new Vector2(0f, startY - i * cellHeight);

            var img = go.GetComponent<Image>();
            img.preserveAspect = true;
            img.color = Color.white;

            // The modulo wraps the tape when the pool is larger than the tape, so with 4 faces and
            // 6 cells the faces repeat from the start.
            int symIdx = tape[i % tape.Count];
            img.sprite = symbols[symIdx];

            // ── Дочерний враппер для рамки (InventoryItemUI style) ──────────────
            var borderGo = new GameObject("Border", typeof(RectTransform), typeof(Image));
            borderGo.transform.SetParent(go.transform, false);
            var borderRt = borderGo.GetComponent<RectTransform>();
            borderRt.anchorMin = Vector2.zero;
            borderRt.anchorMax = Vector2.one;
            borderRt.offsetMin = Vector2.zero;
            borderRt.offsetMax = Vector2.zero;

            var borderImg = borderGo.GetComponent<Image>();
            borderImg.preserveAspect = false; // Рамка растягивается на всю ячейку
            borderImg.raycastTarget  = false;
            borderImg.color = Color.white;
            borderImg.sprite = null;
            borderImg.enabled = false;

            pool[i] = new Cell { rt = cellRt, img = img, symbolIdx = symIdx, border = borderImg };
            pool[i].UpdateBorder(); // Подсветка границ на клетках в зависимости от настроек SO
        }

        // Ячейки уже показали первые poolSize позиций ленты — продолжаем со следующей
        recycleTapePos = poolSize % tape.Count;
    }

    // ── Лента ─────────────────────────────────────────────────────────────────

    /// <summary>
    /// Пересобирает ленту из уникальных символов playerPool.
    /// Если подходящих символов нет — лента содержит все символы.
    /// </summary>
    private void RefreshTape()
    {
        // The tape keeps the first occurrence of each face in playerPool order, so duplicates in
        // the pool never make a face more frequent on the reel.
        tape.Clear();
        var playerPool = GameStateManager.Instance?.playerPool;
        if (playerPool != null)
        {
            foreach (var entry in playerPool)
            {
                if (entry.symbolIndex >= 0 && entry.symbolIndex < symbols.Length && !tape.Contains(entry.symbolIndex))
                    tape.Add(entry.symbolIndex);
            }
        }

        if (tape.Count == 0)
        {
            for (int i = 0; i < symbols.Length; i++)
                tape.Add(i);
        }

        // If the tape has shrunk, the recycle cursor is reset so it cannot index past the end.
        if (recycleTapePos >= tape.Count)
            recycleTapePos = 0;
    }

    // ── Управление состоянием ─────────────────────────────────────────────────

    public void StartSpin()
    {
        // The tape is rebuilt on every spin so changes to the player's pool since the last spin
        // appear on the reel.
        RefreshTape();
        // Снимаем выделение с барабана перед вращением
        var sel = GetComponent<ReelSelector>();
        if (sel != null) sel.Deselect();

        // Any running spin, slowdown or bounce is cancelled, so StartSpin can be called at any
        // point and always restarts from zero speed.
        if (spinCoroutine != null) StopCoroutine(spinCoroutine);
        spinCoroutine = StartCoroutine(SpinRoutine());
    }

    public void StopSpin(int targetSymbolIndex)
    {
        if (State == ReelState.Idle) return;
        // The modulo keeps a large index in range, but a negative index stays negative.
        ResultSymbolIndex = targetSymbolIndex % symbols.Length;
        // Adding the result to the tape lets it appear even when it is not in the player's pool;
        // it stays there until the next RefreshTape.
        if (!tape.Contains(ResultSymbolIndex))
            tape.Add(ResultSymbolIndex);
        if (spinCoroutine != null) StopCoroutine(spinCoroutine);
        spinCoroutine = StartCoroutine(DecelerateRoutine(ResultSymbolIndex));
    }

    // ── Корутины ─────────────────────────────────────────────────────────────

    private IEnumerator SpinRoutine()
    {
        State = ReelState.Spinning;
        currentSpeed = 0f;

        // Speed rises linearly from 0 to maxSpeed over accelerationTime; with 1800 and 0.25 s it
        // gains about 7200 px/s every second.
        for (float t = 0f; t < accelerationTime; t += Time.deltaTime)
        {
            currentSpeed = Mathf.Lerp(0f, maxSpeed, t / accelerationTime);
            MovePool(currentSpeed * Time.deltaTime);
            yield return null;
        }
        currentSpeed = maxSpeed;

        // This loop never ends by itself; it only stops when StopSpin or StartSpin stops the
        // coroutine.
        while (true)
        {
            MovePool(currentSpeed * Time.deltaTime);
            yield return null;
        }
        // unreachable — StopSpin перехватит весь процесс
    }

    private IEnumerator DecelerateRoutine(int targetIdx)
    {
        State = ReelState.Decelerating;
        // This is the top y of the middle cell: with 3 cells of 120 px it is -120, so the second
        // cell sits exactly in the window's middle row.
        float centerY = -(visibleCells / 2f - 0.5f) * cellHeight;

        float dist = DistanceToTarget(targetIdx, centerY);
        // Гарантируем минимум один полный оборот ленты
        float minDist = tape.Count * cellHeight;
        while (dist < minDist) dist += tape.Count * cellHeight;

        float traveled = 0f;
        // Кривая скорости от 1 до 0 покрывает в среднем половину maxSpeed, поэтому путь dist
        // проходится за 2·dist / maxSpeed секунд.
        float duration = 2f * dist / maxSpeed;
        float elapsed = 0f;
        while (traveled < dist)
        {
            float remaining = dist - traveled;
            float t = elapsed / duration;
            // Speed follows the curve over the share of the slowdown's time; the 0.1 px floor
            // keeps the reel moving when the curve reaches 0, and the cap on remaining stops it
            // from passing the target.
            float delta = Mathf.Min(
                Mathf.Max(maxSpeed * decelerationCurve.Evaluate(t) * Time.deltaTime, 0.1f),
                remaining);
            MovePool(delta);
            traveled += delta;
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The snap removes float drift so the target face sits exactly on the centre row before
        // the bounce.
        SnapCenterCell(targetIdx, centerY);
        // State stays Decelerating or Bouncing until the bounce finishes, so StopSpin in that time
        // restarts the slowdown.
        yield return BounceRoutine();
        State = ReelState.Idle;
    }

    private IEnumerator BounceRoutine()
    {
        // A zero bounce skips straight on; the snap at the end of the slowdown has already placed
        // the result.
        if (bouncePixels <= 0f) yield break;
        State = ReelState.Bouncing;
        float half  = bounceDuration * 0.5f;
        float prev  = 0f;

        // Starting at the first frame's delta and running one extra frame makes sure the last step
        // reaches the full bouncePixels even when frame times do not divide half evenly.
        for (float t = Time.deltaTime; t < half + Time.deltaTime; t += Time.deltaTime)
        {
            float cur = Mathf.Lerp(0f, bouncePixels, Mathf.Clamp01(t / half));
            // The raw move skips recycling, so the small push down and back never swaps faces in
            // the middle of a bounce.
            MovePoolRaw(cur - prev);
            prev = cur;
            yield return null;
        }
        prev = bouncePixels;
        for (float t = Time.deltaTime; t < half + Time.deltaTime; t += Time.deltaTime)
        {
            float cur = Mathf.Lerp(bouncePixels, 0f, Mathf.Clamp01(t / half));
            // Moves the cells back up by the amount the bounce has shrunk.
            MovePoolRaw(cur - prev);
            prev = cur;
            yield return null;
        }

        float centerY = -(visibleCells / 2f - 0.5f) * cellHeight;
        // A final snap undoes any rounding left over from the two halves of the bounce.
        SnapCenterCell(ResultSymbolIndex, centerY);
    }

    // ── Движение пула ────────────────────────────────────────────────────────

    private void MovePool(float pixels)
    {
        // The move always happens before recycling so a cell that has just passed the threshold is
        // moved in the same frame.
        MovePoolRaw(pixels);
        RecycleIfNeeded();
    }

    private void MovePoolRaw(float pixels)
    {
        for (int i = 0; i < poolSize; i++)
        {
            var pos = pool[i].rt.anchoredPosition;
            pool[i].rt.anchoredPosition = new Vector2(pos.x, pos.y - pixels);
        }
    }

    private void RecycleIfNeeded()
    {
        // Ячейки движутся вниз; ячейка рециклится, когда
        //   pos.y - cellHeight <= -(viewportHeight + cellHeight)   (низ ячейки опустился ниже порога)
        // With a 360 px window a cell is moved once its bottom edge reaches -480, that is once it
        // has left the mask entirely, so the jump is never seen and the pool still covers the top.
        float removeBelow = -(viewportHeight + cellHeight); // порог на одну ячейку ниже окна

        for (int i = 0; i < poolSize; i++)
        {
            if (pool[i].rt.anchoredPosition.y - cellHeight > removeBelow) continue;
            
            // Ячейка ушла вниз — переносим её над самой верхней ячейкой пула
            float maxY = float.MinValue;
            for (int j = 0; j < poolSize; j++)
                if (pool[j].rt.anchoredPosition.y > maxY)
                    maxY = pool[j].rt.anchoredPosition.y;

            // Placing the cell one row above the topmost cell keeps the column without gaps,
            // whatever order the cells are recycled in.
            pool[i].rt.anchoredPosition = new Vector2(0f, maxY + cellHeight);

            // Выводим СЛЕДУЮЩИЙ элемент из ленты (позиция recycleTapePos), не result
            int symIdx = tape[recycleTapePos];
            pool[i].img.sprite = symbols[symIdx];
            pool[i].symbolIdx = symIdx;
            pool[i].UpdateBorder();
            recycleTapePos = (recycleTapePos + 1) % tape.Count;
        }
    }

    // ── Расчёт позиции назначения при остановке ──────────────────────────────

    /// <summary>
    /// Расстояние от текущей позиции ленты до позиции, когда
    /// символ с индексом targetIdx займёт центр маски.
    /// Используем ближайшую существующую ячейку targetIdx.
    /// </summary>
    private float DistanceToTarget(int targetIdx, float centerY)
    {
        // 1) Ячейка targetIdx уже в пуле и находится выше центра (YPos > centerY).
        //    Считаем точно: остаток пути в пикселях.
        float closestInMask = float.MaxValue;
        for (int i = 0; i < poolSize; i++)
        {
            // Only a copy of the target face that is still above the centre counts; the 1 px
            // margin ignores a cell that is already sitting on the centre.
            if (pool[i].symbolIdx != targetIdx) continue;
            float yPos = pool[i].rt.anchoredPosition.y;
            float delta = yPos - centerY; // пиксели до центра
            // delta > 1f: ячейка ещё не дошла до центра (>1px)
            // delta < closestInMask: это ячейка, до которой меньше всего осталось
            if (delta > 1f && delta < closestInMask)
                closestInMask = delta;
        }
        if (closestInMask < float.MaxValue)
            return closestInMask;

        // 2) Нужной ячейки в пуле нет — берём самую верхнюю ячейку выше центра,
        //    над ней появятся следующие элементы ленты
        float closestBelow = float.MinValue;
        for (int i = 0; i < poolSize; i++)
        {
            float yPos = pool[i].rt.anchoredPosition.y;
            if (yPos <= centerY) continue; // ниже центра или вровень с ним — пропускаем
            if (yPos > closestBelow)
                closestBelow = yPos;
        }

        // Считаем сколько шагов ленты до targetIdx
        int tapeSteps = -1;
        for (int step = 0; step < tape.Count; step++)
        {
            if (tape[(recycleTapePos + step) % tape.Count] == targetIdx)
            {
                tapeSteps = step + 1; // +1: первый выпавший = recycleTapePos, второй = +1...
                break;
            }
        }
        // A face not on the tape gets a full tape length, so the distance stays finite.
        if (tapeSteps < 0) tapeSteps = tape.Count;

        // The distance moves the topmost cell to the centre and then one more row for each tape
        // step; in that case the target becomes the tapeSteps-th cell above the topmost one.
        return (closestBelow - centerY) + tapeSteps * cellHeight;
    }

    /// <summary>Привязывает ячейку с нужным символом к центру маски (убирает дробные ошибки).</summary>
    private void SnapCenterCell(int targetIdx, float centerY)
    {
        float minDist = float.MaxValue;
        int   best    = -1;
        for (int i = 0; i < poolSize; i++)
        {
            if (pool[i].symbolIdx != targetIdx) continue;
            float dist = Mathf.Abs(pool[i].rt.anchoredPosition.y - centerY);
            if (dist < minDist) { minDist = dist; best = i; }
        }
        // If no cell shows the target face, nothing moves and the reel stays where the slowdown
        // left it.
        if (best < 0) return;

        // Every cell moves by the same offset, so the spacing between cells stays the same.
        float offset = pool[best].rt.anchoredPosition.y - centerY;
        for (int i = 0; i < poolSize; i++)
        {
            var pos = pool[i].rt.anchoredPosition;
            pool[i].rt.anchoredPosition = new Vector2(pos.x, pos.y - offset);
        }
    }

    // ── Подсветка выигрышной линии ────────────────────────────────────────────

    /// <summary>
    /// Подсвечивает один символ (ближайший к центру) заданным цветом.
    /// Вызывать ПОСЛЕ остановки барабана, однократно — не каждый кадр.
    /// </summary>
    public void SetHighlightTint(Color color)
    {
        if (pool == null) return;
        float centerY = -(visibleCells / 2f - 0.5f) * cellHeight;
        float best    = float.MaxValue;
        int   bestIdx = -1;
        for (int i = 0; i < poolSize; i++)
        {
            // This uses the cell nearest to the centre row, whatever its face, so it should be
            // called after the reel has stopped.
            float dist = Mathf.Abs(pool[i].rt.anchoredPosition.y - centerY);
            if (dist < best) { best = dist; bestIdx = i; }
        }
        if (bestIdx >= 0) pool[bestIdx].img.color = color;
    }

    /// <summary>Сбрасывает цвет всех ячеек в белый — ставим перед следующим спином.</summary>
    public void ClearHighlightTint()
    {
        if (pool == null) return;
        for (int i = 0; i < poolSize; i++)
            pool[i].img.color = Color.white;
    }

    // ── Динамическое обновление грани без перестройки ─────────────────────────

    /// <summary>
    /// Заменяет спрайт символа по индексу в массиве symbols.
    /// Обновляет все ячейки пула которые используют этот символ.
    /// </summary>
    public void UpgradeSymbol(int symbolIdx, Sprite newSprite)
    {
        if (symbolIdx < 0 || symbolIdx >= symbols.Length)
        {
            Debug.LogWarning($"[SlotReel] UpgradeSymbol: индекс {symbolIdx} вне диапазона");
            return;
        }

        // Only the sprite changes; frames are not updated, because the flags live in the config.
        symbols[symbolIdx] = newSprite;

        for (int i = 0; i < poolSize; i++)
            if (pool[i].symbolIdx == symbolIdx)
                pool[i].img.sprite = newSprite;
    }

    public void UpgradeSymbol(SlotSymbolConfig config, string symbolName, Sprite newSprite)
    {
        if (config == null) return;
        // Only the first entry whose name matches is changed, and the config entry and the reel
        // are both given the new sprite.
        for (int i = 0; i < config.entries.Length; i++)
        {
            if (config.entries[i].name == symbolName)
            {
                config.entries[i].sprite = newSprite;
                UpgradeSymbol(i, newSprite);
                return;
            }
        }
        Debug.LogWarning("[SlotReel] UpgradeSymbol: символ '" + symbolName + "' не найден");
    }

    /// <summary>
    /// Добавляет новый спрайт в массив symbols и возвращает его индекс.
    /// Лента обновится через RefreshTape() при следующем спине.
    /// </summary>
    public int AddSymbol(Sprite newSprite)
    {
        var list = new List<Sprite>(symbols);
        list.Add(newSprite);
        // A new array is created rather than growing the old one; any code holding the old array
        // keeps the old contents.
        symbols = list.ToArray();
        return symbols.Length - 1;
    }

    /// <summary>
    /// Убирает символ из массива symbols по индексу.
    /// Все ячейки пула которые использовали этот индекс — перезаписываются на 0.
    /// </summary>
    public void RemoveSymbol(int idx)
    {
        if (idx < 0 || idx >= symbols.Length) return;

        var list = new List<Sprite>(symbols);
        list.RemoveAt(idx);
        symbols = list.ToArray();

        for (int i = 0; i < poolSize; i++)
        {
            if (pool[i].symbolIdx == idx)
            {
                // Cells that showed the removed face fall back to face 0; their frames are not
                // recomputed.
                pool[i].symbolIdx = 0;
                pool[i].img.sprite = symbols[0];
            }
            else if (pool[i].symbolIdx > idx)
            {
                // Сдвигаем индексы которые были после удалённого
                pool[i].symbolIdx--;
            }
        }
    }
}
