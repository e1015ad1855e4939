/*
 * Runs a tap-driven tutorial over the first hand. After a character is confirmed, it types out
 * explanatory lines word by word, pulses highlight frames around parts of the UI, and tints the
 * dice of the combination that was found. The RunTutorial coroutine drives the whole sequence: it
 * releases the static Hold flags one at a time and waits on event-bus events for each scoring
 * phase before showing the next explanation. Event handlers only set flags or counters, which the
 * coroutine polls with WaitUntil. Update turns mouse taps into either finishing the current typing
 * or advancing to the next step. Completion is stored in PlayerPrefs, and the static Active
 * instance lets TryGetTutorialFace force fixed faces on the first roll.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Must stay on an active object for the whole run; RunTutorial is its single sequence, and the
/// static members below reflect that run's state to other code.
/// </summary>
public class TutorialController : MonoBehaviour
{
    [Header("UI")]
    [Tooltip("Текст в верхней части экрана (обычный UI Text)")]
    public Text tutorialText;
    [Tooltip("Или TextMeshPro, если верхний текст TMP")]
    public TMP_Text tutorialTextTMP;
    [Tooltip("Пульсирующая рамка вокруг кнопки «Играть руку» (выключенный Image)")]
    public GameObject playHandHighlight;
    [Tooltip("Пульсирующая рамка вокруг зоны лимита очков (выключенный Image)")]
    public GameObject scoreLimitHighlight;
    [Tooltip("Пульсирующая рамка вокруг поля набранных очков (выключенный Image)")]
    public GameObject scoreFieldHighlight;
    [Tooltip("Пульсирующая рамка вокруг поля крита/множителя (выключенный Image)")]
    public GameObject critFieldHighlight;
    [Tooltip("Пульсирующая рамка вокруг поля итогового счёта (выключенный Image)")]
    public GameObject finalFieldHighlight;
    [Tooltip("Пульсирующая рамка вокруг поля дней (выключенный Image)")]
    public GameObject daysFieldHighlight;
    [Tooltip("Пульсирующая рамка вокруг всего блока барабанов SlotMachine (выключенный Image)")]
    public GameObject slotMachineHighlight;
    [Tooltip("Пульсирующая рамка вокруг кнопки переброса (выключенный Image)")]
    public GameObject rerollButtonHighlight;
    [Tooltip("Номер реплики лора (с 0), во время которой подсвечивается лимит. Лорные вступительные строки вынесены в MainMenuIntroController, осталась одна реплика про планку → 0")]
    public int limitHighlightLine;

    [Tooltip("Рамки-подсветки костей, по одной на барабан слева направо (выключенные Image)")]
    public GameObject[] reelHighlights;
    [Tooltip("Цвет, которым красятся кости комбинации при объяснении")]
    public Color comboTintColor = new Color(1f, 0.75f, 0.2f);
    [Tooltip("Контроллер барабанов — для подкраски костей комбинации (найдётся сам, если пусто)")]
    public SlotMachineController slotMachine;
    [Tooltip("Кнопка переброса — визуально гаснет на время обучения (опционально)")]
    public Button rerollButton;

    [Header("Обучающий бросок")]
    [Tooltip("Фиксированные номиналы первого броска обучения (обычные грани). 1-3-1-4-6 = пара единиц")]
    public int[] firstRollValues = { 1, 3, 1, 4, 6 };

    [Header("Тексты обучения")]
    [Tooltip("Вступительные лорные реплики вынесены в MainMenuIntroController (интро новой игры). Здесь осталась только геймплейная реплика про планку очков.")]
    [TextArea(2, 4)]
    public string[] loreLines = new string[]
    {
        "Каждый раунд нужно набить планку *очков*. Не набьёшь — остаток спишут из твоих дней."
    };
    [TextArea(2, 4)] public string playHandPrompt = "Кости брошены. Нажми «Играть руку», чтобы сыграть их.";
    [TextArea(2, 4)] public string baseScoreExplanation = "Сумма чисел всех кубиков добавляется к *очкам*.";
    [Tooltip("Сколько висит текст про базовые очки ПОСЛЕ разлёта номиналов (тап пропускает)")]
    public float baseScoreDelay = 2.5f;
    [TextArea(2, 4)] public string combosExplanation = "Количество очков и *крита* зависит от комбинаций в твоей руке.";
    [Tooltip("Сколько висит объяснение комбинаций перед полётом множителя (тап пропускает)")]
    public float comboExplainDelay = 2.5f;
    [TextArea(2, 4)] public string scoreFieldText = "Это твои базовые *очки*.";
    [Tooltip("Сколько висит объяснение поля очков (тап пропускает)")]
    public float scoreFieldDelay = 2.5f;
    [TextArea(2, 4)] public string critFieldText = "*Крит* умножает твои базовые очки.";
    [Tooltip("Сколько висит объяснение поля крита (тап пропускает)")]
    public float critFieldDelay = 3f;
    [TextArea(2, 4)] public string finalFieldText = "В результате умножения получаем *итог*.";
    [Tooltip("Сколько висит объяснение итога перед запуском финального подсчёта (тап пропускает)")]
    public float finalFieldDelay = 3f;
    [TextArea(2, 4)] public string limitFieldText = "В конце хода из ~лимита~ вычитается итог.";
    [Tooltip("Сколько висит объяснение лимита перед списанием (тап пропускает)")]
    public float limitFieldDelay = 3f;
    [TextArea(2, 4)] public string daysPenaltyText = "Если не пробьёшь планку — разница отнимет твои ~дни~.";
    [Tooltip("Сколько висит объяснение штрафа в дни (тап пропускает)")]
    public float daysPenaltyDelay = 3f;
    [TextArea(2, 4)] public string rerollSelectText = "Выбери кубики, которые хочешь _перебросить_.";
    [TextArea(2, 4)] public string rerollPressText = "Нажми _переброс_.";
    [TextArea(2, 4)] public string finishText = "Дальше сам. Дни утекают.";
    [Tooltip("Автопродолжение после последней реплики лора")]
    public float lastLineDelay = 1f;
    [Tooltip("Сколько висит финальная реплика")]
    public float finishShowTime = 4f;

    [Header("Печать текста")]
    [Tooltip("Пауза между словами при печати")]
    public float wordDelay = 0.15f;
    [Tooltip("Слова этой длины и короче (предлоги, союзы) печатаются вместе со следующим словом")]
    public int shortWordLength = 2;

    [Header("Выделение слов")]
    [Tooltip("Маркеры и их цвета: *очков* — первый цвет, ~дней~ — второй, _руку_ — третий")]
    public HighlightStyle[] highlights = new HighlightStyle[]
    {
        new HighlightStyle { marker = "*", color = new Color(1f, 0.75f, 0.2f) },
        new HighlightStyle { marker = "~", color = new Color(1f, 0.3f, 0.25f) },
        new HighlightStyle { marker = "_", color = new Color(0.4f, 0.85f, 1f) }
    };

    [Header("Пульс подсветки")]
    public float pulseSpeed = 3f;
    /// <summary>
    /// Peak scale of a pulsing frame; 1.08 makes it 8% larger at the top of each swing.
    /// </summary>
    public float pulseScale = 1.08f;

    [Header("Тайминги")]
    [Tooltip("Реплики лора: 0 — продвижение только по тапу, иначе по тапу ИЛИ через N секунд")]
    public float loreLineDelay;

    [Header("Отладка")]
    [Tooltip("Показывать обучение, даже если уже пройдено")]
    public bool forceTutorial;

    /// <summary>
    /// Set to 1 when the tutorial reaches its final line; IsDone checks for exactly 1, and
    /// ResetProgress deletes the key.
    /// </summary>
    private const string PrefKey = "tutorial_done";
    // Тугл из настроек главного меню: null — ещё не выбирали, true/false — прямой выбор
    public static bool? RunRequested;

    // Номера кубиков комбинации из обучающего броска (для подсветки)
    private readonly List<int> comboDice = new List<int>();
    [System.Serializable]
    public class HighlightStyle
    {
        [Tooltip("Символ-маркер вокруг слов: *слово*")]
        public string marker = "*";
        public Color color = Color.yellow;
    }

    /// <summary>
    /// Stays true from the start of RunTutorial until it ends or OnDisable runs; Update and the
    /// roll and combination handlers do nothing while it is false, and OnCharacterConfirmed will
    /// not start a second run while it is true.
    /// </summary>
    private bool running;
    /// <summary>
    /// Set by a tap that lands while no typing is in progress; each waiting step clears it first,
    /// so an earlier tap cannot skip that step.
    /// </summary>
    private bool tapped;
    /// <summary>
    /// Set on confirmation and cleared by the first DiceRolledEvent, which limits
    /// TryGetTutorialFace to that single roll.
    /// </summary>
    private bool forceFirstRoll;
    /// <summary>
    /// Holds the complete marked-up line being typed, so a tap can show it whole.
    /// </summary>
    private string fullText = "";
    private Coroutine typeCoroutine;
    private bool isTyping;
    /// <summary>
    /// Keeps one pulse coroutine per highlight object, so ShowPulse can stop the previous one
    /// before starting another.
    /// </summary>
    private readonly Dictionary<GameObject, Coroutine> pulses = new Dictionary<GameObject, Coroutine>();

    /// <summary>
    /// Read-only gates for other code. RunTutorial raises and lowers them in scoring order (combos
    /// and final together, then limit, then penalty), and OnDisable lowers them all.
    /// </summary>
    public static bool HoldFirstRoll { get; private set; }
    public static bool BlockReroll { get; private set; }
    public static bool HoldCombosPhase { get; private set; }
    public static bool HoldFinalPhase { get; private set; }
    public static bool HoldLimitPhase { get; private set; }
    public static bool HoldPenaltyPhase { get; private set; }

    /// <summary>
    /// Set when a run starts and cleared when it finishes or the object is disabled; IsRunning
    /// simply tests it.
    /// </summary>
    public static TutorialController Active { get; private set; }
    public static bool IsRunning => Active != null;

    // В обучающем броске отдаёт индекс обычной грани с фиксированным номиналом для барабана;
    // вне обучающего броска возвращает false
    public static bool TryGetTutorialFace(int reelIndex, out int symbolIndex)
    {
        symbolIndex = -1;
        var active = Active;
        // Answers only during a run and only before its first roll has landed.
        if (active == null || !active.forceFirstRoll) return false;

        var values = active.firstRollValues;
        if (values == null || reelIndex < 0 || reelIndex >= values.Length) return false;

        // Looks up the normal face with the fixed value for this reel; with the default values,
        // reel 2 asks for value 1. A negative index means no such face exists, and the reel rolls
        // normally.
        var symbols = GameStateManager.Instance?.symbolConfig;
        int index = CharacterConfig.FindFaceIndex(symbols, CharacterConfig.FaceType.Normal, values[reelIndex]);
        if (index < 0) return false;

        symbolIndex = index;
        return true;
    }

    public static bool IsDone => PlayerPrefs.GetInt(PrefKey, 0) == 1;

    /// <summary>
    /// Deletes the key and saves immediately, so the next confirmation made without a menu choice
    /// runs the tutorial again.
    /// </summary>
    public static void ResetProgress()
    {
        PlayerPrefs.DeleteKey(PrefKey);
        PlayerPrefs.Save();
    }

    private void OnEnable()
    {
        // These three subscriptions last while the component is enabled; the per-step
        // subscriptions are made and dropped inside RunTutorial.
        EventBus.Subscribe<CharacterConfirmedEvent>(OnCharacterConfirmed);
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<CombinationFoundEvent>(OnCombinationFound);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<CharacterConfirmedEvent>(OnCharacterConfirmed);
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<CombinationFoundEvent>(OnCombinationFound);
        // Lowers every gate so no scoring phase stays held after the object is turned off.
        HoldFirstRoll = false;
        BlockReroll = false;
        HoldCombosPhase = false;
        HoldFinalPhase = false;
        HoldLimitPhase = false;
        HoldPenaltyPhase = false;
        if (running)
        {
            // The run is over with its coroutine: a new confirmation may start it again, and the
            // step events it was waiting on are let go.
            running = false;
            EventBus.Unsubscribe<DiceRolledEvent>(OnFirstRollDone);
            EventBus.Unsubscribe<PlayHandEvent>(OnPlayHand);
            EventBus.Unsubscribe<HandBasePhaseCompletedEvent>(OnBaseDone);
            EventBus.Unsubscribe<HandCritsPhaseCompletedEvent>(OnCritsDone);
            EventBus.Unsubscribe<HandFinalScoreShownEvent>(OnFinalShown);
            EventBus.Unsubscribe<HandLimitDeductedEvent>(OnLimitDeducted);
            EventBus.Unsubscribe<HandAnimationCompletedEvent>(OnHandDone);
            EventBus.Unsubscribe<DiceRolledEvent>(OnRerollRollsDone);
            ClearReelTints();
            Debug.LogWarning("[Tutorial] объект выключен ПОСРЕДИ обучения — корутина остановлена, оставшиеся шаги не покажутся. TutorialController должен жить на объекте, который не гаснет (в т.ч. во время магазина).");
        }
        // Clears Active only if it belongs to this instance.
        if (Active == this) Active = null;
    }

    private void OnDiceRolled(DiceRolledEvent e)
    {
        // Clearing here lets the next CombinationFoundEvent fill comboDice for the new roll.
        if (!running) return;
        comboDice.Clear();
        // первый бросок уже выпал — дальше обычные броски
        forceFirstRoll = false;
    }

    private void OnCombinationFound(CombinationFoundEvent e)
    {
        if (!running) return;
        // Keeps only the first non-empty combination after a roll; later combinations for the same
        // roll are ignored.
        if (comboDice.Count == 0 && e.DiceIndices != null && e.DiceIndices.Length > 0)
            comboDice.AddRange(e.DiceIndices);
    }

    private void Start()
    {
        // Frames start hidden; ShowPulse turns each one on only while its step is shown.
        if (playHandHighlight != null) playHandHighlight.SetActive(false);
        if (scoreLimitHighlight != null) scoreLimitHighlight.SetActive(false);
        if (scoreFieldHighlight != null) scoreFieldHighlight.SetActive(false);
        if (critFieldHighlight != null) critFieldHighlight.SetActive(false);
        if (finalFieldHighlight != null) finalFieldHighlight.SetActive(false);
        if (daysFieldHighlight != null) daysFieldHighlight.SetActive(false);
        if (slotMachineHighlight != null) slotMachineHighlight.SetActive(false);
        if (rerollButtonHighlight != null) rerollButtonHighlight.SetActive(false);
    }

    private void Update()
    {
        if (!running) return;
        // One tap does one thing: during typing it only completes the text, otherwise it sets
        // tapped, so skipping a typed line takes a second tap.
        if (Input.GetMouseButtonDown(0))
        {
            if (isTyping)
            {
                // первый тап вырезает печать: текст сразу цельный
                if (typeCoroutine != null) StopCoroutine(typeCoroutine);
                typeCoroutine = null;
                isTyping = false;
                ApplyText(fullText);
            }
            else
            {
                tapped = true;
            }
        }
    }

    private void OnCharacterConfirmed(CharacterConfirmedEvent e)
    {
        // Обучение через главное меню отдаёт тугл из настроек (выбор за игроком,
        // пройденность не важна); без выбора в меню —
        // по первому запуску (или Force Tutorial)
        bool run = RunRequested ?? (forceTutorial || !IsDone);
        Debug.Log($"[Tutorial] запуск: тугл={RunRequested?.ToString() ?? "нет"}, " +
                  $"force={forceTutorial}, пройдено={IsDone} → {(run ? "идём" : "пропускаем")}");
        if (!run) return;
        // A confirmation during a run is ignored, so a second coroutine is never started.
        if (running) return;

        Active = this;
        // Both flags are set before the coroutine starts: HoldFirstRoll holds the roll while lore
        // is shown, and forceFirstRoll makes TryGetTutorialFace answer for that roll.
        HoldFirstRoll = true;
        forceFirstRoll = true;
        // StartCoroutine runs RunTutorial up to its first yield immediately, so running is already
        // true when this method returns.
        StartCoroutine(RunTutorial());
    }

    private IEnumerator RunTutorial()
    {
        running = true;
        // До первого броска реролл не нужен
        BlockReroll = true;
        // rerollButton is optional; BlockReroll is the gate other code can read even when the
        // button is unset.
        if (rerollButton != null) rerollButton.interactable = false;

        // Фаза лора: реплики по очереди
        for (int i = 0; i < loreLines.Length; i++)
        {
            // Cleared per line so a tap from the previous line does not advance this one.
            tapped = false;
            SetText(loreLines[i]);

            // Лимит подсвечивается только на реплике limitHighlightLine
            if (i == limitHighlightLine) ShowPulse(scoreLimitHighlight);
            else HidePulse(scoreLimitHighlight);

            // Тап всегда сначала дочитывает/вырезает печать — лишь следующий продвигает
            yield return new WaitUntil(() => !isTyping);
            // Lines before the last wait for a tap, or also time out when loreLineDelay is
            // positive; with 0, only a tap moves on.
            if (i < loreLines.Length - 1)
            {
                if (loreLineDelay > 0f)
                {
                    float t = 0f;
                    while (t < loreLineDelay)
                    {
                        if (tapped) break;
                        t += Time.deltaTime;
                        yield return null;
                    }
                }
                else
                {
                    yield return new WaitUntil(() => tapped);
                }
            }
            else if (lastLineDelay > 0f)
            {
                // последняя лорная реплика — показывается какое-то время (или тап и дальше)
                float t = 0f;
                while (t < lastLineDelay && !tapped) { t += Time.deltaTime; yield return null; }
            }
        }

        // Ждём первый бросок — он выпадает с фиксированными номиналами
        HoldFirstRoll = false;
        rolled = false;
        EventBus.Subscribe<DiceRolledEvent>(OnFirstRollDone);
        yield return new WaitUntil(() => rolled);
        EventBus.Unsubscribe<DiceRolledEvent>(OnFirstRollDone);
        // Kept non-interactable through the scoring steps until the hand animation ends.
        if (rerollButton != null) rerollButton.interactable = false;

        // Кости выпали — просим сыграть руку, фазы подсчёта придержаны
        HidePulse(scoreLimitHighlight);
        SetText(playHandPrompt);
        ShowPulse(playHandHighlight);
        // Combos and final are gated before the hand is played, so the coroutine can release them
        // one at a time later.
        HoldCombosPhase = true;
        HoldFinalPhase = true;
        played = false;
        EventBus.Subscribe<PlayHandEvent>(OnPlayHand);
        yield return new WaitUntil(() => played);
        EventBus.Unsubscribe<PlayHandEvent>(OnPlayHand);

        // Базовые очки: сумма номиналов
        HidePulse(playHandHighlight);
        SetText(baseScoreExplanation);
        // The base text types while the base phase runs; the second wait then lets any remaining
        // typing finish before the delay starts.
        baseDone = false;
        EventBus.Subscribe<HandBasePhaseCompletedEvent>(OnBaseDone);
        yield return new WaitUntil(() => baseDone);
        EventBus.Unsubscribe<HandBasePhaseCompletedEvent>(OnBaseDone);
        yield return new WaitUntil(() => !isTyping);

        // Shows the line for baseScoreDelay seconds or until a tap; the later explanation steps
        // repeat this pattern with their own delays.
        tapped = false;
        float t0 = 0f;
        while (t0 < baseScoreDelay)
        {
            if (tapped) break;
            t0 += Time.deltaTime;
            yield return null;
        }

        // Объяснение комбинаций: кости комбинации подсвечиваются и подкрашиваются
        SetText(combosExplanation);
        yield return new WaitUntil(() => !isTyping);

        // Each combination index gets a frame when one exists and a tint in any case; if no
        // combination was reported, comboDice is empty and nothing is marked.
        foreach (int index in comboDice)
        {
            if (reelHighlights != null && index >= 0 && index < reelHighlights.Length)
                ShowPulse(reelHighlights[index]);
            TintReel(index);
        }

        tapped = false;
        float t1 = 0f;
        while (t1 < comboExplainDelay)
        {
            if (tapped) break;
            t1 += Time.deltaTime;
            yield return null;
        }

        // Отпускаем фазу комбинаций и ждём конца фазы крита
        HoldCombosPhase = false;
        critsDone = false;
        EventBus.Subscribe<HandCritsPhaseCompletedEvent>(OnCritsDone);
        yield return new WaitUntil(() => critsDone);
        EventBus.Unsubscribe<HandCritsPhaseCompletedEvent>(OnCritsDone);
        if (reelHighlights != null)
            foreach (var h in reelHighlights) HidePulse(h);
        ClearReelTints();

        SetText(scoreFieldText);
        ShowPulse(scoreFieldHighlight);
        yield return new WaitUntil(() => !isTyping);

        tapped = false;
        float t2 = 0f;
        while (t2 < scoreFieldDelay)
        {
            if (tapped) break;
            t2 += Time.deltaTime;
            yield return null;
        }

        // Поле крита
        HidePulse(scoreFieldHighlight);
        SetText(critFieldText);
        ShowPulse(critFieldHighlight);
        yield return new WaitUntil(() => !isTyping);

        tapped = false;
        float t3 = 0f;
        while (t3 < critFieldDelay)
        {
            if (tapped) break;
            t3 += Time.deltaTime;
            yield return null;
        }

        // Поле итога
        HidePulse(critFieldHighlight);
        SetText(finalFieldText);
        ShowPulse(finalFieldHighlight);
        yield return new WaitUntil(() => !isTyping);

        tapped = false;
        float t4 = 0f;
        while (t4 < finalFieldDelay)
        {
            if (tapped) break;
            t4 += Time.deltaTime;
            yield return null;
        }

        // Отпускаем финальный подсчёт, придерживаем лимит и ждём показа итога
        HoldLimitPhase = true;
        HoldFinalPhase = false;
        finalShownDone = false;
        EventBus.Subscribe<HandFinalScoreShownEvent>(OnFinalShown);
        yield return new WaitUntil(() => finalShownDone);
        EventBus.Unsubscribe<HandFinalScoreShownEvent>(OnFinalShown);

        // Объяснение лимита
        HidePulse(finalFieldHighlight);
        SetText(limitFieldText);
        ShowPulse(scoreLimitHighlight);
        yield return new WaitUntil(() => !isTyping);

        tapped = false;
        float t5 = 0f;
        while (t5 < limitFieldDelay)
        {
            if (tapped) break;
            t5 += Time.deltaTime;
            yield return null;
        }

        // Отпускаем списание лимита, придерживаем штраф и ждём списания
        HoldPenaltyPhase = true;
        HoldLimitPhase = false;
        limitDeducted = false;
        EventBus.Subscribe<HandLimitDeductedEvent>(OnLimitDeducted);
        yield return new WaitUntil(() => limitDeducted);
        EventBus.Unsubscribe<HandLimitDeductedEvent>(OnLimitDeducted);
        SetText(daysPenaltyText);
        ShowPulse(daysFieldHighlight);
        yield return new WaitUntil(() => !isTyping);

        tapped = false;
        float t6 = 0f;
        while (t6 < daysPenaltyDelay)
        {
            if (tapped) break;
            t6 += Time.deltaTime;
            yield return null;
        }

        // Penalty is released only after its explanation has been shown.
        HoldPenaltyPhase = false;

        // Ждём конца анимации руки
        handDone = false;
        EventBus.Subscribe<HandAnimationCompletedEvent>(OnHandDone);
        yield return new WaitUntil(() => handDone);
        EventBus.Unsubscribe<HandAnimationCompletedEvent>(OnHandDone);
        HidePulse(scoreLimitHighlight);
        HidePulse(daysFieldHighlight);
        // Reroll is unlocked only once the hand animation has completed.
        BlockReroll = false;
        if (rerollButton != null) rerollButton.interactable = true;

        // Ждём следующий бросок
        rollsSeen = 0;
        EventBus.Subscribe<DiceRolledEvent>(OnRerollRollsDone);
        yield return new WaitUntil(() => rollsSeen >= 1);

        // Кости на барабанах — обводим весь блок барабанов
        Debug.Log("[Tutorial] барабаны остановились — показываем подсказку переброса");
        SetText(rerollSelectText);
        ShowPulse(slotMachineHighlight);
        // Called for its side effect of finding slotMachine, which the wait below needs for
        // AnySelected.
        FindReels();

        // Ends when a die is selected, or when a second roll arrives first; in the second case the
        // press prompt is skipped.
        yield return new WaitUntil(() => rollsSeen >= 2 || (slotMachine != null && slotMachine.AnySelected()));

        // Кубик выделен — предлагаем перебросить его
        if (rollsSeen < 2)
        {
            Debug.Log("[Tutorial] кубик выделен — подсвечиваем кнопку переброса");
            SetText(rerollPressText);
            ShowPulse(rerollButtonHighlight);
        }

        yield return new WaitUntil(() => rollsSeen >= 2);
        EventBus.Unsubscribe<DiceRolledEvent>(OnRerollRollsDone);
        Debug.Log("[Tutorial] игрок перебросил кубики — гасим рамки");
        HidePulse(slotMachineHighlight);
        HidePulse(rerollButtonHighlight);

        SetText(finishText);
        // Completion is saved before the final wait, so it stands even if the object is disabled
        // during the last line.
        PlayerPrefs.SetInt(PrefKey, 1);
        PlayerPrefs.Save();

        // Финальная реплика по таймеру (без тапа)
        yield return new WaitForSeconds(finishShowTime);
        // An empty string skips typing in SetText and clears the text at once.
        SetText("");

        // running and Active are cleared here, or in OnDisable when the object goes out mid-run.
        // Until then the Hold flags and TryGetTutorialFace stay tied to this instance.
        running = false;
        Active = null;
    }

    private void SetText(string value)
    {
        // Any typing in progress is stopped first, so two typers never write to the text at the
        // same time.
        if (typeCoroutine != null) StopCoroutine(typeCoroutine);
        typeCoroutine = null;
        isTyping = false;

        // Markers become colour tags before typing, so fullText and every typed prefix carry the
        // coloured words.
        value = HighlightMarkedWords(value);
        fullText = value;
        if (string.IsNullOrEmpty(value) || wordDelay <= 0f)
        {
            ApplyText(value);
            return;
        }
        typeCoroutine = StartCoroutine(TypeRoutine(value));
    }

    private void ApplyText(string value)
    {
        if (tutorialText != null) tutorialText.text = value;
        if (tutorialTextTMP != null) tutorialTextTMP.text = value;
    }

    private IEnumerator TypeRoutine(string value)
    {
        isTyping = true;
        var chunks = SplitIntoChunks(value);
        var sb = new StringBuilder();
        // Each step shows the chunks so far joined by single spaces, so runs of spaces in the
        // source collapse to one; chunks "a cat" and "sat" show "a cat", then "a cat sat".
        for (int i = 0; i < chunks.Count; i++)
        {
            if (i > 0) sb.Append(' ');
            sb.Append(chunks[i]);
            ApplyText(sb.ToString());
            if (wordDelay > 0f)
            {
                float t = 0f;
                // The wait counts frame time, so each chunk stays up for at least wordDelay
                // seconds.
                while (t < wordDelay) { t += Time.deltaTime; yield return null; }
            }
        }
        // Reached only when typing ends without a tap; a tap clears these fields in Update
        // instead.
        isTyping = false;
        typeCoroutine = null;
    }

    // Слова не длиннее shortWordLength (без знаков препинания по краям)
    // склеиваются со СЛЕДУЮЩИМ словом (цельная группа появляется разом)
    private List<string> SplitIntoChunks(string value)
    {
        var chunks = new List<string>();
        var words = value.Split(new[] { ' ' }, System.StringSplitOptions.None);
        string current = "";
        foreach (var word in words)
        {
            // Empty pieces from repeated spaces are skipped.
            if (word.Length == 0) continue;
            current = current.Length == 0 ? word : current + " " + word;
            string core = word.Trim('.', ',', '!', '?', ':', ';', '…', '—', '«', '»', '(', ')');
            // With shortWordLength 2, "a cat sat" gives "a cat" then "sat". A word made only of
            // trimmed punctuation, such as a lone dash, has an empty core and closes the chunk.
            if (core.Length > shortWordLength || core.Length == 0)
            {
                chunks.Add(current);
                current = "";
            }
        }
        // A short word at the very end has no next word to join, so it is added alone or with the
        // short words gathered before it.
        if (current.Length > 0) chunks.Add(current);
        return chunks;
    }

    // Слова в маркерах (*так*, _так_ и т.д.) красятся в цвет, указанный в HighlightStyle
    private string HighlightMarkedWords(string value)
    {
        if (string.IsNullOrEmpty(value) || highlights == null) return value;
        foreach (var h in highlights)
        {
            // Null styles and empty markers are skipped; only marker[0] is used.
            if (h == null || string.IsNullOrEmpty(h.marker)) continue;
            value = ApplyMarker(value, h.marker[0], h.color);
        }
        return value;
    }

    // Каждое слово между маркерами оборачивается в свой цветовой тег,
    // чтобы печать по словам не разрывала тег
    private string ApplyMarker(string value, char marker, Color color)
    {
        if (value.IndexOf(marker) < 0) return value;
        // RGB only, so the alpha of the style colour has no effect.
        string hex = ColorUtility.ToHtmlStringRGB(color);
        // After splitting on the marker, even pieces lie outside markers and odd pieces inside; "a
        // *b c* d" splits into "a ", "b c" and " d", and b and c each get their own colour tag.
        var pieces = value.Split(marker);
        var sb = new StringBuilder();
        for (int p = 0; p < pieces.Length; p++)
        {
            // With an unpaired marker, the text after it falls into an odd piece and is coloured
            // to the end.
            if (p % 2 == 0)
            {
                sb.Append(pieces[p]);
                continue;
            }
            var words = pieces[p].Split(' ');
            for (int w = 0; w < words.Length; w++)
            {
                if (w > 0) sb.Append(' ');
                // Empty words from repeated or edge spaces keep their space but get no tag.
                if (words[w].Length > 0)
                    sb.Append("<color=#").Append(hex).Append('>').Append(words[w]).Append("</color>");
            }
        }
        return sb.ToString();
    }

    private void ShowPulse(GameObject target)
    {
        if (target == null) return;
        // Stopping any earlier pulse first keeps one coroutine per target.
        HidePulse(target);
        target.SetActive(true);
        pulses[target] = StartCoroutine(PulseRoutine(target.transform));
    }

    private void HidePulse(GameObject target)
    {
        if (target == null) return;
        if (pulses.TryGetValue(target, out var c) && c != null) StopCoroutine(c);
        pulses.Remove(target);
        // Scale is reset because the stopped pulse may have left the frame enlarged.
        target.transform.localScale = Vector3.one;
        target.SetActive(false);
    }

    private IEnumerator PulseRoutine(Transform rt)
    {
        while (true)
        {
            // Scale swings between 1 and pulseScale, using wall time, so all active frames pulse
            // in step.
            float s = 1f + (pulseScale - 1f) * Mathf.PingPong(Time.time * pulseSpeed, 1f);
            rt.localScale = Vector3.one * s;
            yield return null;
        }
    }

    /// <summary>
    /// Completion flags for RunTutorial's waits; each is reset right before its handler is
    /// subscribed.
    /// </summary>
    private bool rolled;
    private bool played;
    private bool baseDone;
    private bool critsDone;
    private bool finalShownDone;
    private bool limitDeducted;
    private bool handDone;
    private int rollsSeen;

    private void OnFirstRollDone(DiceRolledEvent e) => rolled = true;
    private void OnPlayHand(PlayHandEvent e) => played = true;
    private void OnBaseDone(HandBasePhaseCompletedEvent e) => baseDone = true;
    private void OnCritsDone(HandCritsPhaseCompletedEvent e) => critsDone = true;
    private void OnFinalShown(HandFinalScoreShownEvent e) => finalShownDone = true;
    private void OnLimitDeducted(HandLimitDeductedEvent e) => limitDeducted = true;
    private void OnHandDone(HandAnimationCompletedEvent e) => handDone = true;
    /// <summary>
    /// A counter rather than a flag, since the reroll step must tell the first roll from the
    /// second.
    /// </summary>
    private void OnRerollRollsDone(DiceRolledEvent e) => rollsSeen++;

    private SlotReel[] FindReels()
    {
        // Searches the scene only while slotMachine is unset, then reuses the found controller.
        if (slotMachine == null) slotMachine = FindFirstObjectByType<SlotMachineController>();
        return slotMachine != null ? slotMachine.reels : null;
    }

    private void TintReel(int reelIndex)
    {
        var reels = FindReels();
        if (reels == null || reelIndex < 0 || reelIndex >= reels.Length) return;
        // Null reels are skipped.
        if (reels[reelIndex] != null) reels[reelIndex].SetHighlightTint(comboTintColor);
    }

    private void ClearReelTints()
    {
        // Clears every reel rather than only the tinted ones; OnDisable also calls this mid-run.
        var reels = FindReels();
        if (reels == null) return;
        foreach (var r in reels)
            if (r != null) r.ClearHighlightTint();
    }

    /// <summary>
    /// Available from the component's context menu in the editor.
    /// </summary>
    [ContextMenu("Debug: сбросить прохождение обучения")]
    private void DebugReset() => ResetProgress();
}
