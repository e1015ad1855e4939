/*
 * Drives a second row of two-symbol reels that play out the crit, BloodyLucky and risk result for
 * each die after a roll. A DiceRolledEvent resets the per-roll state and hides every reel. A
 * CritResolvedEvent or RiskResolvedEvent then recolours the reel at that die's index, moves it
 * over the matching main reel, shows it and spins it to a preset result. When a crit spin ends,
 * its number flies to the multiplier or days text, and its arrival updates the running multiplier
 * or the days display. The shared activeSpinCount brackets overlapping spins so that one start and
 * one completion event cover the batch, and HideAllReelsDelayed waits on it before hiding
 * everything after the hand animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Управляет крит-барабанами после каждого броска.
/// Подписывается на CritResolvedEvent/RiskResolvedEvent → крутит нужный барабан
/// → скрывает барабаны после HandAnimationCompletedEvent, когда все вращения завершены.
/// </summary>
public class CritSlotMachineController : MonoBehaviour
{
    [Header("Крит-барабаны (по индексу совпадают с основными)")]
    public CritSlotReel[] critReels;
    [Tooltip("Родительский UI-блок крит-барабанов (CritSlotMachine). Скрыт когда критов нет, показан когда появляются")]
    public GameObject critMachineBlock;

    [Header("Позиционирование поверх основных барабанов")]
    [Tooltip("Крит-барабан крутится прямо на месте грани — поверх основного барабана. Пусто = найдётся сам через SlotMachineController")]
    public SlotReel[] mainReels;
    [Tooltip("Выключи, чтобы крит-барабаны остались там, где расставлены в сцене")]
    public bool overlayOnMainReels = true;

    [Header("Настройки")]
    public float spinDuration = 5f;
    /// <summary>
    /// Only read by RerollMissedCritReels, where each missed reel waits spinDuration + stopDelay +
    /// 0.3 s before the next one starts; with the defaults that is 5 + 0.1 + 0.3 = 5.4 s per reel.
    /// </summary>
    public float stopDelay = 0.1f;
    [Tooltip("Пауза после окончания анимации руки перед скрытием крит-барабанов")]
    public float hideAfterHandDelay = 0.3f;
    [Header("Реролл критов")]
    public bool canRerollCrits = false;
    public int labelFontSize = 28;
    public Color critColor = new Color(1f, 0.8f, 0f, 1f);
    public Color missColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    [Header("Текст лейбла BloodyLucky")]
    public Color bloodyLuckyMissColor = new Color(0.8f, 0.2f, 0.2f, 1f);
    public Color bloodyLuckyCritColor = new Color(1f, 0.4f, 0f, 1f);
    public int bloodyLuckyFontSize = 28;

    [Header("Грань Риск")]
    public Color riskWinColor = new Color(0.2f, 0.9f, 0.2f, 1f);
    public Color riskLoseColor = new Color(0.9f, 0.15f, 0.15f, 1f);
    [Header("Спрайты")]
    [Tooltip("symbols[0] = промах, symbols[1] = крит")]
    public Sprite missSprite;
    public Sprite critSprite;

    [Header("UI")]
    public Text daysText;

    [Header("Текст лейбла")]
    public Font labelFont;

    [Header("Анимация полёта в UI")]
    [Tooltip("Text компонент множителя в UI — куда летят числа")]
    public Text multiplierText;
    [Tooltip("RectTransform Canvas для анимации")]
    public RectTransform canvasRT;
    public float flyDuration = 0.8f;
    public float flyScale = 1.8f;
    public float flyCurveHeight = 80f;

    /// <summary>
    /// Symbol index of each die from the last roll; it selects the symbolConfig entry that supplies
    /// a die's crit chance, multiplier and days.
    /// </summary>
    private int[] lastFaceIndices;
    /// <summary>
    /// Dice indices whose current crit is BloodyLucky; the reroll reads it to decide whether a
    /// result flies to the days text instead of the multiplier. It is cleared on every roll.
    /// </summary>
    private HashSet<int> bloodyLuckyReels = new HashSet<int>();
    /// <summary>
    /// Running multiplier shown as "xN": reset to 1 on each roll, raised by each arriving crit
    /// number, and overwritten by SetBaseMultiplier.
    /// </summary>
    private float accumulatedMultiplier = 1f;

    // ── Инициализация ────────────────────────────────────────────────────────

    void Awake()
    {
        foreach (CritSlotReel reel in critReels)
        {
            if (reel == null) continue;
            // Жизненный цикл — только дети. Сам reel должен оставаться активным,
            // иначе его собственный Update никогда не вызовется.
            reel.gameObject.SetActive(true);
            // Index 0 is the miss sprite and index 1 the crit sprite, matching StopSpin(critResult
            // ? 1 : 0) in SpinAndStop.
            reel.symbols = new Sprite[] { missSprite, critSprite };
            reel.labelFont = labelFont;
            reel.labelFontSize = labelFontSize;
            reel.critColor = critColor;
            reel.missColor = missColor;
            // Build runs after every setting has been copied so it sees them; the Viewport is
            // hidden only after that.
            reel.Build();
            SetReelVisible(reel, false);
        }
        ShowMachineBlock(false);
    }

    // Показываем/прячем родительский блок крит-барабанов. Если critMachineBlock
    // не назначен — видимостью управляют только дети (SetReelVisible).
    void ShowMachineBlock(bool show)
    {
        if (critMachineBlock != null && critMachineBlock.activeSelf != show)
            critMachineBlock.SetActive(show);
    }

    // ── Подписки ─────────────────────────────────────────────────────────────

    void OnEnable()
    {
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<CritResolvedEvent>(OnCritResolved);
        EventBus.Subscribe<RiskResolvedEvent>(OnRiskResolved);
        EventBus.Subscribe<HandAnimationCompletedEvent>(OnHandAnimationCompleted);
    }

    void OnDisable()
    {
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<CritResolvedEvent>(OnCritResolved);
        EventBus.Unsubscribe<RiskResolvedEvent>(OnRiskResolved);
        EventBus.Unsubscribe<HandAnimationCompletedEvent>(OnHandAnimationCompleted);
        // Вращения остановились вместе с объектом и уже не уменьшат счётчик
        activeSpinCount = 0;
    }

    // ── Скрытие после анимации руки ──────────────────────────────────────────

    private int activeSpinCount = 0;

    void OnHandAnimationCompleted(HandAnimationCompletedEvent e)
    {
        // Hiding goes through a coroutine so it can wait out the delay and any spins still
        // running.
        StartCoroutine(HideAllReelsDelayed());
    }

    IEnumerator HideAllReelsDelayed()
    {
        // Ждём паузу и дожидаемся завершения всех вращений.
        if (hideAfterHandDelay > 0f) yield return new WaitForSeconds(hideAfterHandDelay);
        while (activeSpinCount > 0) yield return null;

        foreach (CritSlotReel reel in critReels)
        {
            if (reel == null) continue;
            SetReelVisible(reel, false);
        }
        ShowMachineBlock(false);
    }

    // ── Бросок кубика ────────────────────────────────────────────────────────

    void OnDiceRolled(DiceRolledEvent e)
    {
        // Kept for later lookups, since crit and risk events carry only the die index.
        lastFaceIndices = e.FaceIndices;
        accumulatedMultiplier = 1f;
        bloodyLuckyReels.Clear();
        ShowMachineBlock(false);

        foreach (CritSlotReel reel in critReels)
        {
            if (reel == null) continue;
            SetReelVisible(reel, false);
        }
    }

    // ── Реролл промаха ───────────────────────────────────────────────────────

    public IEnumerator RerollMissedCritReels()
    {
        var missedReels = new List<(CritSlotReel reel, int diceIndex)>();

        for (int i = 0; i < critReels.Length; i++)
        {
            CritSlotReel reel = critReels[i];
            if (reel == null) continue;

            Transform viewport = reel.transform.Find("Viewport");
            // Only reels whose window is still shown count; a finished crit or BloodyLucky reel
            // has already been hidden, while a plain miss kept for the joker stays shown.
            if (viewport == null || !viewport.gameObject.activeSelf) continue;

            if (reel.ResultSymbolIndex == 0 && !reel.isRisk) // промах
                missedReels.Add((reel, i));
        }

        // With nothing to reroll, completion is still published so that anything waiting on the
        // reroll is released.
        if (missedReels.Count == 0)
        {
            EventBus.Publish(new CritSpinCompletedEvent());
            yield break;
        }

        // The reroll counts as one spin of its own, so the spins inside it publish no second start
        // and the completed event follows even when no reel could be re-spun.
        activeSpinCount++;
        EventBus.Publish(new CritSpinStartedEvent());

        foreach (var (reel, diceIndex) in missedReels)
        {
            // A null anywhere along this chain leaves entry null, and the reel is skipped without
            // a spin; the completion event still fires after the loop.
            var entry = GameStateManager.Instance?.symbolConfig?.entries[lastFaceIndices[diceIndex]];
            if (entry != null)
            {
                float winChance = entry.critChance;
                // Random.value lies in [0, 1], so a critChance of 0.25 crits about one time in
                // four; 0 never crits and values above 1 always do.
                bool newCritResult = Random.value < winChance;
                int mult = entry.critMultiplier;
                bool isBloodyLucky = bloodyLuckyReels.Contains(diceIndex);
                reel.SetCritMultiplier(mult);
                // With isReroll true, the arriving number publishes no DayRestoredEvent, and a new
                // miss hides instead of waiting for the joker again.
                StartCoroutine(SpinAndStop(reel, newCritResult, isBloodyLucky, true));
                // Крит на обычном (не BloodyLucky) барабане — сообщаем о нём.
                if (!isBloodyLucky && newCritResult)
                    EventBus.Publish(new CritTriggeredEvent { DiceIndex = diceIndex, SymbolIndex = lastFaceIndices[diceIndex], CritMultiplier = mult, FinalChance = winChance });
                Debug.Log($"[RerollMissedCritReels] diceIndex={diceIndex} isBloodyLucky={isBloodyLucky} newResult={newCritResult} daysToRestore={entry.daysToRestore}");
                // Reels are re-spun one at a time; this wait covers the spin plus a stop margin
                // before the next reel starts.
                yield return new WaitForSeconds(spinDuration + stopDelay + 0.3f);
            }
        }

        activeSpinCount--;
        if (activeSpinCount <= 0)
        {
            activeSpinCount = 0;
            EventBus.Publish(new CritSpinCompletedEvent());
        }
    }

    void OnCritResolved(CritResolvedEvent e)
    {
        // An out-of-range index or an empty slot is ignored, so no reel spins and the counter
        // stays untouched.
        if (critReels == null || e.DiceIndex >= critReels.Length) return;
        CritSlotReel reel = critReels[e.DiceIndex];
        if (reel == null) return;

        if (e.IsBloodyLucky)
        {
            bloodyLuckyReels.Add(e.DiceIndex);
            var entry = GameStateManager.Instance?.symbolConfig;
            if (entry != null && lastFaceIndices != null)
            {
                var symEntry = entry.entries[lastFaceIndices[e.DiceIndex]];
                // BloodyLucky reels take their own colours and font size; the else branch restores
                // the defaults because the same reel can be reused on a later roll.
                reel.missColor = bloodyLuckyMissColor;
                reel.critColor = bloodyLuckyCritColor;
                reel.labelFontSize = bloodyLuckyFontSize;
                reel.SetBloodyLuckyDays(symEntry.daysToRestore);
            }
        }
        else
        {
            bloodyLuckyReels.Remove(e.DiceIndex);
            reel.isBloodyLucky = false;
            reel.missColor = missColor;
            reel.critColor = critColor;
            reel.labelFontSize = labelFontSize;
            reel.SetCritMultiplier(e.CritMultiplier);
        }

        ShowMachineBlock(true);
        // The reel is snapped before it is shown, so it appears already sitting over the main
        // reel.
        SnapToMainReel(reel, e.DiceIndex);
        SetReelVisible(reel, true);
        StartCoroutine(SpinAndStop(reel, e.CritTriggered, e.IsBloodyLucky));
    }

    // Центр видимого окна барабана (объекта Viewport), а если его нет —
    // центр самого барабана.
    static Vector3 WindowCenter(Transform reelRoot)
    {
        RectTransform windowRT = reelRoot.Find("Viewport") as RectTransform;
        if (windowRT == null) windowRT = reelRoot as RectTransform;
        if (windowRT == null) return reelRoot.position;
        Vector3[] corners = new Vector3[4];
        windowRT.GetWorldCorners(corners);
        // World corners run bottom-left, top-left, top-right, bottom-right, so averaging 0 and 2
        // gives the middle: corners (0,0) and (200,100) give (100,50).
        return (corners[0] + corners[2]) * 0.5f;
    }

    void SnapToMainReel(CritSlotReel reel, int diceIndex)
    {
        if (!overlayOnMainReels) return;

        if (mainReels == null || mainReels.Length == 0)
        {
            // The found controller's reels are cached in mainReels, so this lookup runs only while
            // the array is empty.
            SlotMachineController smc = Object.FindFirstObjectByType<SlotMachineController>();
            if (smc != null) mainReels = smc.reels;
        }

        if (mainReels == null || diceIndex < 0 || diceIndex >= mainReels.Length) return;
        if (mainReels[diceIndex] == null) return;

        Vector3 mainCenter = WindowCenter(mainReels[diceIndex].transform);
        Vector3 critCenter = WindowCenter(reel.transform);
        // Moves the whole crit reel by the offset between the two window centres: a main centre of
        // (100,50) and a crit centre of (300,50) move it by (-200,0), so the windows line up
        // whatever the pivots are.
        reel.transform.position += mainCenter - critCenter;
    }

    void OnRiskResolved(RiskResolvedEvent e)
    {
        if (critReels == null || e.DiceIndex >= critReels.Length) return;
        CritSlotReel reel = critReels[e.DiceIndex];
        if (reel == null) return;

        bloodyLuckyReels.Remove(e.DiceIndex);
        // A risk win is drawn in the crit colour slot and a loss in the miss slot.
        reel.critColor = riskWinColor;
        reel.missColor = riskLoseColor;
        reel.labelFontSize = labelFontSize;
        reel.SetRisk(e.WinPoints, e.LoseDays);
        ShowMachineBlock(true);
        SnapToMainReel(reel, e.DiceIndex);
        SetReelVisible(reel, true);
        // skipFly is true, so no number flies and the spin does not hide the reel; it stays until
        // the hand-animation hide or the next roll.
        StartCoroutine(SpinAndStop(reel, e.Won, false, false, true));
    }

    // ── Скрытие отдельного крит-барабана ────────────────────────────────────

    public void HideReel(int diceIndex)
    {
        if (critReels == null || diceIndex < 0 || diceIndex >= critReels.Length) return;
        CritSlotReel reel = critReels[diceIndex];
        if (reel == null) return;
        SetReelVisible(reel, false);
    }

    // Включаем только визуал (внутренности CritSlotReel), а не сам компонент -
    // иначе Update конкретного барабана отключится и он залипнет на последнем кадре.
    void SetReelVisible(CritSlotReel reel, bool visible)
    {
        Transform viewport = reel.transform.Find("Viewport");
        if (viewport != null) viewport.gameObject.SetActive(visible);
    }

    // ── Полёт число в UI ─────────────────────────────────────────────────────

    // Работает и с RectTransform (SymbolText), и с Transform (Viewport) — конвертит в canvas-координаты.
    public Vector2 GetCanvasPosition(Transform target)
    {
        // A plain Transform falls back to GetComponent; a target with no RectTransform yields the
        // canvas origin.
        RectTransform rt = target as RectTransform ?? target.GetComponent<RectTransform>();
        if (rt == null) return Vector2.zero;

        // Берём центр прямоугольника, а не его край
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        Vector3 center = (corners[0] + corners[2]) * 0.5f;

        // With a null camera, Unity reads the world centre directly as a screen point and then
        // converts it into canvasRT's local space, where the fly animation plays.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, new Vector2(center.x, center.y), null, out Vector2 localPos);
        return localPos;
    }

    void StartFlyAnimation(CritSlotReel reel, bool critResult, bool isBloodyLucky = false, bool isReroll = false)
    {
        if (canvasRT == null) return;

        // BloodyLucky results count days, so they fly to daysText; every other result flies to the
        // multiplier text.
        Text targetText = isBloodyLucky ? daysText : multiplierText;
        if (targetText == null) return;

        int flyValue;
        if (isBloodyLucky)
            flyValue = critResult ? reel.critDays : reel.missDays;
        else
            flyValue = critResult ? reel.CurrentCritMultiplier : 0;

        // A normal miss flies "+0", and its arrival leaves accumulatedMultiplier unchanged.
        string label = isBloodyLucky ? $"+{flyValue}дн" : $"+{flyValue}";

        GameObject flyGO = new GameObject("CritFly", typeof(RectTransform), typeof(Text), typeof(CritFlyAnimation));
        // worldPositionStays is false, so the new object's local position is in the same canvas
        // space as fromPos and toPos.
        flyGO.transform.SetParent(canvasRT, false);

        Text flyText = flyGO.GetComponent<Text>();
        flyText.text = label;
        flyText.alignment = TextAnchor.MiddleCenter;
        flyText.fontSize = labelFontSize;
        flyText.fontStyle = FontStyle.Bold;
        // The colour comes from this controller's default crit and miss colours, not the reel's
        // current ones.
        flyText.color = critResult ? critColor : missColor;
        flyText.raycastTarget = false;
        flyText.horizontalOverflow = HorizontalWrapMode.Overflow;
        flyText.verticalOverflow = VerticalWrapMode.Overflow;
        if (labelFont != null) flyText.font = labelFont;
        flyGO.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 80f);

        // Летим из центра окна барабана (Viewport), если оно есть.
        Transform viewport = reel.transform.Find("Viewport");
        Transform posTarget = viewport != null ? viewport : reel.transform;
        Vector2 fromPos = GetCanvasPosition(posTarget);
        Vector2 toPos = GetCanvasPosition(targetText.transform);

        var fly = flyGO.GetComponent<CritFlyAnimation>();
        fly.duration = flyDuration;
        fly.scaleAtMidway = flyScale;
        fly.curveHeight = flyCurveHeight;
        // The lambda captures the values at launch, so later changes to the reel don't change what
        // arrives.
        fly.OnArrived = () => OnNumberArrived(flyValue, critResult, isBloodyLucky, isReroll);
        fly.Play(fromPos, toPos);
    }

    void OnNumberArrived(int value, bool isCrit, bool isBloodyLucky, bool isReroll = false)
    {
        Debug.Log($"[OnNumberArrived] isBloodyLucky={isBloodyLucky} isReroll={isReroll} value={value}");
        if (isBloodyLucky)
        {
            // Rerolled days are only displayed and not published again; DaysRemaining 0 and
            // SourceDiceIndex -1 are fixed values.
            if (!isReroll && value > 0)
                EventBus.Publish(new DayRestoredEvent { DaysRestored = value, DaysRemaining = 0, SourceDiceIndex = -1 });

            // Обновляем дни сразу — не ждём OnMultiplierUpdated
            if (daysText != null)
                daysText.text = $"{GameStateManager.Instance?.DaysRemaining}";
            return;
        }

        // For example, after a roll the total is 1; crits of 2 and then 3 raise it to 3 and then
        // 6, shown as "x6".
        if (isCrit)
            accumulatedMultiplier += value;

        // Rounding applies only to the display; the stored value keeps any fraction set by
        // SetBaseMultiplier.
        multiplierText.text = $"x{Mathf.RoundToInt(accumulatedMultiplier)}";
    }

    // ── Вращение и остановка ─────────────────────────────────────────────────

    IEnumerator SpinAndStop(CritSlotReel reel, bool critResult, bool isBloodyLucky = false, bool isReroll = false, bool skipFly = false)
    {
        // activeSpinCount tracks every running SpinAndStop and reroll of misses. CritSpinStartedEvent
        // goes out only when the first of several overlapping spins begins, and
        // CritSpinCompletedEvent only when the last one ends. HideAllReelsDelayed waits for this
        // count to reach zero.
        activeSpinCount++;
        if (activeSpinCount == 1)
            EventBus.Publish(new CritSpinStartedEvent());

        reel.StartSpin();

        yield return new WaitForSeconds(spinDuration);

        // 1 selects the crit sprite and 0 the miss sprite, in the order Awake set for symbols.
        reel.StopSpin(critResult ? 1 : 0);

        // Ждём реального завершения анимации барабана
        yield return new WaitUntil(() => reel.State == CritSlotReel.ReelState.Idle);

        if (!skipFly) StartFlyAnimation(reel, critResult, isBloodyLucky, isReroll);
        // Промах остаётся видимым, пока у игрока есть джокер реролла промахов
        if (!skipFly && !IsMissWaitingForJoker(critResult, isBloodyLucky, isReroll)) SetReelVisible(reel, false);

        activeSpinCount--;
        // Completion goes out only when the last overlapping spin finishes; the clamp keeps the
        // counter from going below zero.
        if (activeSpinCount <= 0)
        {
            activeSpinCount = 0;
            EventBus.Publish(new CritSpinCompletedEvent());
        }
    }

    // Обычный промах (не реролл, не BloodyLucky) ждёт реролла, если у игрока
    // есть джокер RerollMissedCrits.
    bool IsMissWaitingForJoker(bool critResult, bool isBloodyLucky, bool isReroll)
    {
        // Rerolled results, crits and BloodyLucky reels never wait for the joker.
        if (isReroll || critResult || isBloodyLucky) return false;
        GameStateManager gsm = GameStateManager.Instance;
        return gsm != null && gsm.HasJoker(JokerConfig.JokerEffect.RerollMissedCrits);
    }

    // ── Базовый множитель ────────────────────────────────────────────────────

    public void SetBaseMultiplier(float value)
    {
        // Replaces the running total; later crit arrivals add to this value, and the next
        // OnDiceRolled resets it to 1.
        accumulatedMultiplier = value;
    }
}
