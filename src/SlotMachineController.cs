using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/*
 * Контроллер машины. Отвечает за:
 *   - Build() всех барабанов с начальными символами
 *   - Включение/выключение кнопок
 *   - Запуск/остановку барабанов с задержками
 *   - Определение результата
 */
public class SlotMachineController : MonoBehaviour
{
    /// <summary>
    /// UpgradeSymbol, AddSymbol, DisableSymbol and SetSymbolWeight edit this asset. Start and the
    /// roll logic read GameStateManager's config.
    /// </summary>
    [Header("Конфигурация символов")]
    public SlotSymbolConfig symbolConfig;

    [Header("Барабаны (слева → вправо)")]
    public SlotReel[] reels;

    [Header("UI")]
    public Button rerollButton;
    public Button playHandButton;

    [Header("Задержки анимации")]
    public float spinStartDelay = 0.08f;  // между стартом барабанов
    public float spinStopDelay  = 0.40f;  // между остановками барабанов
    public float minSpinTime    = 1.5f;   // минимальное время вращения

    [Header("Сортировка (Огранка)")]
    [Tooltip("Сколько барабаны крутятся при сортировке (меньше = быстрее)")]
    public float sortSpinTime = 0.3f;
    [Tooltip("Задержка между остановками барабанов при сортировке")]
    public float sortStopDelay = 0.08f;

    /// <summary>
    /// True for the whole of a roll, sort or replace sequence, including the wait for the last reel
    /// to go idle.
    /// </summary>
    public bool IsSpinning { get; private set; }

    /// <summary>
    /// Roll, sort and replace share one handle, so starting one stops whatever sequence the handle
    /// last held.
    /// </summary>
    private Coroutine machineCoroutine;
    private ReelSelector[] selectors;
    /// <summary>
    /// Set only by the crit spin events. Every action is refused while it is true.
    /// </summary>
    private bool isCritSpinning; // Идёт крит-анимация

    // =====================================================================

    private bool isHandAnimating; // Блокировка кнопок во время анимации камня

    private void Start()
    {
        // selectors runs parallel to reels. An entry is null when that reel has no ReelSelector,
        // and that reel then counts as never selected.
        selectors = new ReelSelector[reels.Length];
        for (int i = 0; i < reels.Length; i++)
        {
            selectors[i] = reels[i].GetComponent<ReelSelector>();
        }

        // Reels are built from GameStateManager's config, not from the symbolConfig field. If that
        // config is null, the reels are left unbuilt.
        if (GameStateManager.Instance.symbolConfig != null)
        {
            var sprites = GameStateManager.Instance.symbolConfig.GetSprites();
            foreach (var reel in reels)
            {
                reel.symbols = sprites;
                reel.Build();
                var sel = reel.GetComponent<ReelSelector>();
                if (sel != null) sel.Init();
            }
        }

        if (rerollButton    != null) rerollButton.onClick.AddListener(OnRerollButtonPressed);
        if (playHandButton  != null) playHandButton.onClick.AddListener(OnPlayHandPressed);

        // This is set even when the reels were not rebuilt, so AutoFirstRoll never waits forever
        // here.
        reelsBuilt = true;
        StartCoroutine(AutoFirstRoll());
    }

    private void OnEnable()
    {
        EventBus.Subscribe<RerollExecutedEvent>(OnRerollExecuted);
        EventBus.Subscribe<CritSpinStartedEvent>(OnCritSpinStarted);
        EventBus.Subscribe<CritSpinCompletedEvent>(OnCritSpinCompleted);
        EventBus.Subscribe<HandAnimationStartedEvent>(OnHandAnimStarted);
        EventBus.Subscribe<HandAnimationCompletedEvent>(OnHandAnimCompleted);
        EventBus.Subscribe<RoundStartedEvent>(OnRoundStarted);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<RerollExecutedEvent>(OnRerollExecuted);
        EventBus.Unsubscribe<CritSpinStartedEvent>(OnCritSpinStarted);
        EventBus.Unsubscribe<CritSpinCompletedEvent>(OnCritSpinCompleted);
        EventBus.Unsubscribe<HandAnimationStartedEvent>(OnHandAnimStarted);
        EventBus.Unsubscribe<HandAnimationCompletedEvent>(OnHandAnimCompleted);
        EventBus.Unsubscribe<RoundStartedEvent>(OnRoundStarted);
    }

    // Round started — если колёса уже построены, делаем стартовый бросок
    // (на первом раунде колёса строятся в Start, скрипт тоже в Start, порядок не гарантирован;
    //  AutoFirstRoll через корутину ждёт reelsBuilt, поэтому безопасно).
    private void OnRoundStarted(RoundStartedEvent e)
    {
        // Первый бросок раунда крутит все барабаны: выделение прошлого раунда снимаем
        if (selectors != null)
            foreach (var s in selectors)
                s?.Deselect();
        StartCoroutine(AutoFirstRoll());
    }

    private bool reelsBuilt;
    private int  autoRolledRound = -1;  // защита от двойного авто-ролла в одном раунде

    // Стартовый бросок без нажатия кнопки.
    // Ждёт инициализации барабанов, выжидает паузу TutorialController (если есть),
    // затем запрашивает бросок так же, как кнопка Reroll.
    private IEnumerator AutoFirstRoll()
    {
        while (!reelsBuilt) yield return null;
        yield return null;   // 1 кадр чтобы TutorialController.Start успел выставить HoldFirstRoll

        // Ждём снятия паузы (у неё может быть обучающее окно)
        while (TutorialController.HoldFirstRoll) yield return null;

        // Раунд мог смениться за время ожидания
        var s = GameStateManager.Instance;
        if (s == null) yield break;
        if (s.CurrentRound <= 0) yield break;   // раунд ещё не начался
        // Start and OnRoundStarted can both launch this coroutine for the same round. Only the
        // first to get here rolls; the other exits because autoRolledRound already equals
        // CurrentRound.
        if (autoRolledRound == s.CurrentRound) yield break;
        autoRolledRound = s.CurrentRound;

        // Бросок эмитируем ровно как клик по кнопке Reroll: через EventBus,
        // чтобы GameStateManager посадил popup на первый слот и снял баннер.
        RequestRoll();
    }

    private void OnHandAnimStarted(HandAnimationStartedEvent e)
    {
        isHandAnimating = true;
        SetButtonInteractable(false);
    }

    private void OnHandAnimCompleted(HandAnimationCompletedEvent e)
    {
        isHandAnimating = false;
        // Разблокируем кнопки, только если барабаны не крутятся
        if (!IsSpinning && !isCritSpinning) SetButtonInteractable(true);
    }

    // =====================================================================
    // Кнопки → EventBus (контроллер не решает сам, реагирует на решение GSM)
    // =====================================================================
    public void OnRerollButtonPressed()
    {
        // The tutorial block applies only to the button. AutoFirstRoll calls RequestRoll directly
        // and skips this check.
        if (TutorialController.BlockReroll) return;
        RequestRoll();
    }

    // Общий путь для кнопки Reroll и для стартовой автоподстановки
    private void RequestRoll()
    {
        // This only publishes the attempt. The reels start spinning only when GameStateManager
        // answers with RerollExecutedEvent.
        if (IsSpinning || isCritSpinning || isHandAnimating) return;
        var state = GameStateManager.Instance;
        if (state == null) return;
        EventBus.Publish(new RerollAttemptedEvent
        {
            RerollNumber = state.CurrentRerollNumber,
            CostInDays   = state.NextRerollCost
        });
    }

    public void OnPlayHandPressed()
    {
        if (IsSpinning || isCritSpinning || isHandAnimating) return;
        // Faces are sent in reel order, left to right, one per reel.
        int[] indices = new int[reels.Length];
        for (int i = 0; i < reels.Length; i++)
            indices[i] = reels[i].ResultSymbolIndex;
        EventBus.Publish(new PlayHandEvent { FaceIndices = indices });
    }

    private void OnRerollExecuted(RerollExecutedEvent e)
    {
        // An executed reroll that arrives while a roll, sort or replace is running is dropped, not
        // queued.
        if (IsSpinning) return;
        if (machineCoroutine != null) StopCoroutine(machineCoroutine);
        machineCoroutine = StartCoroutine(SpinSequence());
    }

    // =====================================================================
    // Полная последовательность крутки
    // =====================================================================
    private IEnumerator SpinSequence()
    {
        IsSpinning = true;
        SetButtonInteractable(false);

        // If nothing is selected, every reel spins. Otherwise only the selected reels spin.
        // Example: five reels with 1 and 3 selected give willSpin {F,T,F,T,F}.
        bool any = AnySelected();
        bool[] willSpin = new bool[reels.Length];
        for (int i = 0; i < reels.Length; i++)
            willSpin[i] = !any || IsSelectedForReroll(i);

        // 1. Стартуем выбранные барабаны
        for (int i = 0; i < reels.Length; i++)
        {
            if (!willSpin[i]) continue;
            reels[i].StartSpin();
            if (spinStartDelay > 0f) yield return new WaitForSeconds(spinStartDelay);
        }

        // 2. Ждём минимум
        yield return new WaitForSeconds(minSpinTime);

        // 3. Заранее разыгрываем каждый выбранный барабан (обучение → отладочная
        // подстановка → взвешенный розыгрыш). Решаем до StopSpin, чтобы барабан
        // остановился сразу на новом результате.
        int[] targets = new int[reels.Length];
        for (int i = 0; i < reels.Length; i++)
        {
            // Held reels keep their current face, so targets covers every reel for the streak
            // update and the published event.
            if (!willSpin[i])
            {
                targets[i] = reels[i].ResultSymbolIndex;
                continue;
            }

            // Face priority is tutorial face, then debug-forced face, then the player pool if it
            // is non-empty, then the config's weighted roll.
            if (TutorialController.TryGetTutorialFace(i, out int tutorialFace))
                targets[i] = tutorialFace;
            else if (DebugRollForcer.TryGetForcedFace(i, out int forcedFace))
                targets[i] = forcedFace;
            else
                targets[i] = GameStateManager.Instance.playerPool?.Count > 0
                    ? GameStateManager.Instance.GetWeightedRandomFromPool()
                    : GameStateManager.Instance.symbolConfig.GetWeightedRandom();

            // Each reel stops at most one delay after the previous one. With five spinning reels,
            // starts take 5×0.08 = 0.4 s, then the 1.5 s minimum, then stops take 5×0.40 = 2.0 s.
            // That is at least 3.9 s before the last stop animation finishes.
            reels[i].StopSpin(targets[i]);
            if (spinStopDelay > 0f) yield return new WaitForSeconds(spinStopDelay);
        }

        // 4. Ждём пока все барабаны доиграют остановку
        yield return new WaitUntil(() =>
        {
            // Only reels that actually spun are waited on. Held reels are never restarted, so
            // their State is not checked.
            for (int i = 0; i < reels.Length; i++)
                if (willSpin[i] && reels[i].State != SlotReel.ReelState.Idle)
                    return false;
            return true;
        });

        IsSpinning = false;
        SetButtonInteractable(true);

        // Обновляем стрик удержания жертвенной кости:
        // на удержанном барабане он растёт, на перекрученном — сбрасывается,
        // а базовое значение берётся из выпавшей кости.
        var cfg = GameStateManager.Instance?.symbolConfig;
        if (cfg != null)
        {
            for (int i = 0; i < reels.Length; i++)
            {
                // targets[i] must be a valid index into cfg.entries. Both sacrifice arrays must
                // have at least reels.Length slots.
                var entry = cfg.entries[targets[i]];
                // A held sacrifice die gains one streak step per roll. A held non-sacrifice die
                // leaves its streak and base value untouched.
                if (!willSpin[i])
                {
                    // Холд-барабан — стрик растёт.
                    if (entry.isSacrifice)
                        GameStateManager.Instance.sacrificeHoldStreak[i]++;
                    continue;
                }
                // Any rerolled reel restarts its streak at 0. Its base value becomes the new die's
                // value only if that die is a sacrifice, otherwise 0.
                if (entry.isSacrifice)
                {
                    GameStateManager.Instance.sacrificeHoldStreak[i] = 0;
                    GameStateManager.Instance.sacrificeBaseValue[i] = entry.diceValue;
                }
                else
                {
                    GameStateManager.Instance.sacrificeHoldStreak[i] = 0;
                    GameStateManager.Instance.sacrificeBaseValue[i] = 0;
                }
            }
        }

        // Сбрасываем выделение
        if (selectors != null)
            foreach (var s in selectors)
                s?.Deselect();

        // 5. Публикуем результат → Хват считается позже по кнопке PLAY HAND
        EventBus.Publish(new DiceRolledEvent
        {
            FaceIndices = targets,
            RerollNumber = GameStateManager.Instance != null 
                ? GameStateManager.Instance.CurrentRerollNumber 
                : 0,
            SpunMask = willSpin
        });
    }


    // =====================================================================
    // Сортировка (Огранка) — по возрастанию, 1 раз за раунд
    // =====================================================================
    public void SortReelsAscending()
    {
        if (IsSpinning || isCritSpinning || isHandAnimating) return;
        if (machineCoroutine != null) StopCoroutine(machineCoroutine);
        machineCoroutine = StartCoroutine(SortSequence());
    }

    private IEnumerator SortSequence()
    {
        IsSpinning = true;
        SetButtonInteractable(false);

        var state = GameStateManager.Instance;
        var cfg = state?.symbolConfig;
        // Exits before any reel starts, so no face or streak changes when there is no config.
        if (cfg == null) { IsSpinning = false; SetButtonInteractable(true); yield break; }

        int n = reels.Length;

        // Считываем текущие значения и сортируем индексы по возрастанию
        var indices = new System.Collections.Generic.List<int>();
        for (int i = 0; i < n; i++) indices.Add(i);
        // Sorts reel positions by the dice value of the face they currently show. Ties keep their
        // original order. Example: values [4,2,4,1] give indices [3,1,0,2], so the faces land as
        // values [1,2,4,4].
        indices.Sort((a, b) =>
        {
            int va = cfg.entries[reels[a].ResultSymbolIndex].diceValue;
            int vb = cfg.entries[reels[b].ResultSymbolIndex].diceValue;
            if (va == vb) return a.CompareTo(b); // стабильная сортировка
            return va.CompareTo(vb);
        });

        // Целевые символы в порядке сортировки
        var targets = new int[n];
        // Сохраняем streak и baseValue чтобы переставить их вместе с костями
        var savedStreaks = new int[n];
        var savedBase = new int[n];
        // Streaks and base values are copied into temporary arrays before being written back.
        // Writing in place would overwrite slots that are still to be read as sources. Example:
        // indices [3,1,0,2] moves reel 3's streak to slot 0 and reel 0's streak to slot 2.
        for (int c = 0; c < n; c++)
        {
            int src = indices[c];
            targets[c] = reels[src].ResultSymbolIndex;
            savedStreaks[c] = state.sacrificeHoldStreak[src];
            savedBase[c] = state.sacrificeBaseValue[src];
        }
        for (int c = 0; c < n; c++)
        {
            state.sacrificeHoldStreak[c] = savedStreaks[c];
            state.sacrificeBaseValue[c] = savedBase[c];
        }

        // Запускаем ВСЕ барабаны одновременно
        for (int i = 0; i < n; i++)
            reels[i].StartSpin();

        // Короткий фиксированный простой
        yield return new WaitForSeconds(sortSpinTime);

        // Останавливаем с небольшими задержками
        for (int i = 0; i < n; i++)
        {
            // Reels stop left to right, so the sorted faces appear in ascending order across the
            // row.
            reels[i].StopSpin(targets[i]);
            if (sortStopDelay > 0f) yield return new WaitForSeconds(sortStopDelay);
        }

        // Ждём остановки всех
        yield return new WaitUntil(() =>
        {
            // All reels spun in a sort, so every one must be idle.
            return AllIdle();
        });

        // Сбрасываем выделение
        if (selectors != null)
            foreach (var s in selectors)
                s?.Deselect();

        IsSpinning = false;
        SetButtonInteractable(true);

        // Публикуем событие для обработчиков значений и UI
        EventBus.Publish(new DiceRolledEvent
        {
            FaceIndices = targets,
            RerollNumber = state.CurrentRerollNumber
        });
    }

    // =====================================================================
    // Точечная замена одного/нескольких барабанов. Используется для апгрейда
    // кости: UpgradeSymbol только мутирует БД и спрайты, но колесо по умолчанию
    // не перезапускается — эта функция это исправляет. Анимация идентична
    // сортировке (одновременный старт → короткий простой → стоп), и пока она
    // идёт, кнопки REROLL/PLAY заблокированы.
    // =====================================================================
    public void ReplaceReelFace(int reelIndex, int newSymbolIndex)
    {
        ReplaceReelFaces(new[] { reelIndex }, new[] { newSymbolIndex });
    }

    public void ReplaceReelFaces(int[] reelIndices, int[] newSymbolIndices)
    {
        // Any reel index out of range rejects the whole call and nothing spins. Symbol indices are
        // not checked here.
        if (IsSpinning || isCritSpinning || isHandAnimating) return;
        if (reelIndices == null || newSymbolIndices == null) return;
        if (reelIndices.Length == 0 || reelIndices.Length != newSymbolIndices.Length) return;
        foreach (int idx in reelIndices)
            if (idx < 0 || idx >= reels.Length) return;

        if (machineCoroutine != null) StopCoroutine(machineCoroutine);
        machineCoroutine = StartCoroutine(ReplaceSequence(reelIndices, newSymbolIndices));
    }

    private IEnumerator ReplaceSequence(int[] reelIndices, int[] newSymbolIndices)
    {
        IsSpinning = true;
        SetButtonInteractable(false);

        var state = GameStateManager.Instance;

        foreach (int idx in reelIndices)
            reels[idx].StartSpin();

        yield return new WaitForSeconds(sortSpinTime);

        for (int k = 0; k < reelIndices.Length; k++)
        {
            reels[reelIndices[k]].StopSpin(newSymbolIndices[k]);
            if (sortStopDelay > 0f)
                yield return new WaitForSeconds(sortStopDelay);
        }

        yield return new WaitUntil(() =>
        {
            foreach (int idx in reelIndices)
                if (reels[idx].State != SlotReel.ReelState.Idle) return false;
            return true;
        });

        // Сбрасываем streak и базовое значение заменённых костей, чтобы HUD показал актуальное состояние
        var cfg = state?.symbolConfig;
        if (cfg != null)
        {
            for (int k = 0; k < reelIndices.Length; k++)
            {
                int symIdx = newSymbolIndices[k];
                // A symbol index outside the config leaves that reel's streak and base value as
                // they were.
                if (symIdx < 0 || symIdx >= cfg.entries.Length) continue;
                var entry = cfg.entries[symIdx];
                state.sacrificeHoldStreak[reelIndices[k]] = 0;
                state.sacrificeBaseValue[reelIndices[k]] = entry.isSacrifice ? entry.diceValue : 0;
            }
        }

        IsSpinning = false;
        SetButtonInteractable(true);

        // The event carries the faces of every reel, not only the replaced ones.
        var allIndices = new int[reels.Length];
        for (int i = 0; i < reels.Length; i++)
            allIndices[i] = reels[i].ResultSymbolIndex;
        EventBus.Publish(new DiceRolledEvent
        {
            FaceIndices = allIndices,
            RerollNumber = state != null ? state.CurrentRerollNumber : 0
        });
    }

    // =====================================================================
    // Helpers
    // =====================================================================

    private bool IsSelectedForReroll(int reelIndex)
    {
        // Indices past the selector array, or reels without a selector, count as not selected.
        if (selectors == null || reelIndex >= selectors.Length) return false;
        return selectors[reelIndex] != null && selectors[reelIndex].IsSelectedForReroll;
    }

    public bool AnySelected()
    {
        if (selectors == null) return false;
        foreach (var s in selectors)
            if (s != null && s.IsSelectedForReroll) return true;
        return false;
    }

    private bool AllIdle()
    {
        foreach (var r in reels)
            if (r.State != SlotReel.ReelState.Idle) return false;
        return true;
    }

    private void SetButtonInteractable(bool v)
    {
        if (rerollButton  != null) rerollButton.interactable  = v;
        if (playHandButton != null) playHandButton.interactable = v;
    }

    // =====================================================================
    // API для апгрейда / добавления нового игрового символа
    // =====================================================================

    /// <summary>
    /// Обновляет символ по имени и мгновенно меняет спрайт во всех барабанах.
    /// </summary>
    public void UpgradeSymbol(string symbolName, Sprite newSprite)
    {
        foreach (var reel in reels)
            reel.UpgradeSymbol(symbolConfig, symbolName, newSprite);
    }

    public void UpgradeSymbol(int symbolIdx, Sprite newSprite)
    {
        // Обновляем конфигурацию
        if (symbolConfig != null && symbolIdx < symbolConfig.entries.Length)
            symbolConfig.entries[symbolIdx].sprite = newSprite;

        // Обновляем все барабаны
        foreach (var reel in reels)
            reel.UpgradeSymbol(symbolIdx, newSprite);
    }

    /// <summary>
    /// Добавляет новый символ в конфиг и во все барабаны.
    /// Возвращает индекс добавленного символа.
    /// </summary>
    public int AddSymbol(string name, Sprite sprite, int weight = 5, int payout = 2)
    {
        // Returns -1 when there is no config. Every reel still receives the sprite.
        int idx = symbolConfig != null
            ? symbolConfig.AddSymbol(name, sprite, weight, payout)
            : -1;

        foreach (var reel in reels)
            reel.AddSymbol(sprite);

        return idx;
    }

    /// <summary>Обнуляет вес символа — он больше не выпадает.</summary>
    public void DisableSymbol(int idx)
    {
        if (symbolConfig == null || idx < 0 || idx >= symbolConfig.entries.Length) return;
        symbolConfig.entries[idx].weight = 0;
    }

    public void SetSymbolWeight(int idx, int weight)
    {
        if (symbolConfig == null || idx < 0 || idx >= symbolConfig.entries.Length) return;
        // Negative weights clamp to 0. Example: -3 becomes 0, which has the same effect as
        // DisableSymbol.
        symbolConfig.entries[idx].weight = Mathf.Max(0, weight);
    }


    // =====================================================================
    // Блокировка кнопок при ловле крита или анимации
    // =====================================================================
    private void OnCritSpinStarted(CritSpinStartedEvent e)
    {
        isCritSpinning = true;
        SetButtonInteractable(false);
    }

    private void OnCritSpinCompleted(CritSpinCompletedEvent e)
    {
        isCritSpinning = false;
        // Разблокируем кнопки, только если барабаны не крутятся по кнопке
        if (!IsSpinning && !isHandAnimating) SetButtonInteractable(true);
    }
}
