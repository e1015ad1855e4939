/*
 * Plays the new-game intro: Play starts the fall, or goes straight on if no fall controller is
 * set, and the fall-completed handler hides the vortex and opens the lore panel. A coroutine then
 * walks the lore lines. Each line gets its markers turned into rich-text color tags and is typed
 * out chunk by chunk. Update turns a mouse press into either a skip of the typing or the
 * "continue" signal the dialogue waits for. When the last line is dismissed, LoreActive is
 * cleared, the panel is optionally hidden, and both the UnityEvent and the Play callback fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Интро новой игры: персонаж горит и падает в воронку → лор на пустом поле с портретом.
/// Идёт между нажатием «Новая игра» в главном меню и выбором/стартом персонажа.
/// </summary>
public class MainMenuIntroController : MonoBehaviour
{
    /// <summary>Идёт ли сейчас диалог лора. Хоткеи в TutorialController ждут его окончания,
    /// иначе Enter на лоре перематывал бы и обучение.</summary>
    public static bool LoreActive { get; private set; }

    [Header("Ссылки")]
    [Tooltip("Контроллер падения персонажа в воронку")]
    public CharacterFallController fallController;
    [Tooltip("Корень воронки — скрывается после падения")]
    public GameObject vortexContainer;
    [Tooltip("Корень панели лора (портрет + текст). Скрыт до конца падения")]
    public GameObject lorePanel;
    [Tooltip("Текст реплик (TextMeshPro)")]
    public Text loreText;
    [Tooltip("Портрет персонажа (Image). Необязательно")]
    public Image portraitImage;
    [Tooltip("Спрайт портрета. Если задан — подставится в portraitImage")]
    public Sprite portraitSprite;
    [Tooltip("Зрачок персонажа: пока реплика на экране — смотрит на текст, после — в центр. Необязательно")]
    public PupilTracker pupilTracker;
    [Tooltip("Событие: интро полностью проиграно (падение + лор). Дальше — старт забега (+ обучение, если включено)")]
    public UnityEvent onIntroComplete;

    /// <summary>
    /// Set by Play, invoked once after onIntroComplete, then cleared so it cannot fire again.
    /// </summary>
    Action completeCallback;
    /// <summary>
    /// Holds the tagged version of the current line, so a skip in Update shows exactly what the
    /// typing would have ended on.
    /// </summary>
    string fullText = "";
    bool running;   // сюжет интро идёт (до перехода к выбору персонажа)
    /// <summary>
    /// Reset before every line; Update sets it only once the line is fully shown.
    /// </summary>
    bool tapped;    // для ожидания клика
    Coroutine typeCoroutine;   // корутина печати текущей реплики (нужна для перемотки)
    bool isTyping;             // реплика ещё печатается — клик перематывает её

    [Header("Лор")]
    [TextArea(2, 4)]
    public string[] loreLines = {
        "Не бойся, всё могло быть ещё хуже.",
        "Ты на Перекрёстке. Здесь платят днями жизни — и отыгрывают их обратно."
    };

    [Header("Печать текста")]
    [Tooltip("Пауза между словами при печати")]
    public float wordDelay = 0.15f;
    [Tooltip("Слова этой длины и короче печатаются вместе со следующим словом")]
    public int shortWordLength = 2;

    [Header("Выделение слов")]
    [Tooltip("Маркеры и их цвета (как в туториале): *очков* — золотой, ~дней~ — красный, _руку_ — голубой")]
    public HighlightStyle[] highlights = {
        new HighlightStyle { marker = "*", color = new Color(1f, 0.75f, 0.2f) },
        new HighlightStyle { marker = "~", color = new Color(1f, 0.3f, 0.25f) },
        new HighlightStyle { marker = "_", color = new Color(0.4f, 0.85f, 1f) }
    };

    [Header("Завершение")]
    [Tooltip("Скрыть панель лора после последней реплики")]
    public bool hideLorePanelOnComplete = true;

    [Serializable]
    public class HighlightStyle
    {
        [Tooltip("Символ-маркер вокруг слов: ~слово~")]
        public string marker = "~";
        public Color color = Color.yellow;
    }

    void Awake()
    {
        // Hidden here so the panel only appears after the fall.
        if (lorePanel != null)
            lorePanel.SetActive(false);
        LoreActive = false;
    }

    void OnDisable()
    {
        // Cleared on disable as well, so disabling the object mid-dialogue does not leave the
        // static flag stuck on.
        LoreActive = false;
    }

    /// <summary>Запустить интро: падение в воронку, затем лор и диалоговое окно; по окончании — onIntroComplete и onComplete.</summary>
    public void Play(Action onComplete = null)
    {
        // A second Play while the intro runs is ignored, so the handler is not subscribed twice
        // and the first callback is kept.
        if (running)
            return;
        running = true;
        completeCallback = onComplete;

        if (fallController != null)
        {
            fallController.loop = false;
            // Subscribing before StartFall keeps the handler attached even if the fall completes
            // during that call.
            fallController.FallCompleted += HandleFallDone;
            fallController.StartFall();
        }
        else
        {
            // Without a fall controller, the lore starts within this same Play call.
            HandleFallDone();
        }
    }

    void HandleFallDone()
    {
        // Unsubscribing stops a later fall on the same controller from starting the lore again.
        if (fallController != null)
            fallController.FallCompleted -= HandleFallDone;

        if (vortexContainer != null)
            vortexContainer.SetActive(false);

        ShowLore();
    }

    void ShowLore()
    {
        if (portraitImage != null && portraitSprite != null)
            portraitImage.sprite = portraitSprite;
        if (lorePanel != null)
            lorePanel.SetActive(true);

        StartCoroutine(DialogueRoutine());
    }

    IEnumerator DialogueRoutine()
    {
        LoreActive = true;
        if (pupilTracker != null && loreText != null)
            pupilTracker.target = loreText.rectTransform;

        // An empty loreLines array goes straight to completion.
        for (int i = 0; i < loreLines.Length; i++)
        {
            tapped = false;
            SetText(loreLines[i]);

            // Сначала дожидаемся, когда реплика допечатается, потом — нажатия
            yield return new WaitUntil(() => !isTyping);
            // Update sets tapped only when isTyping is false. The press that skips typing
            // therefore never also advances the line.
            yield return new WaitUntil(() => tapped);
        }

        if (pupilTracker != null)
            pupilTracker.target = null;
        LoreActive = false;

        if (hideLorePanelOnComplete && lorePanel != null)
            lorePanel.SetActive(false);

        // Cleared before the callbacks run, so a callback may call Play again.
        running = false;
        onIntroComplete?.Invoke();
        completeCallback?.Invoke();
        completeCallback = null;
    }

    void Update()
    {
        // Клик мыши — сигнал продолжения
        if (!running || lorePanel == null || !lorePanel.activeSelf)
            return;

        // Only a press on this frame counts, so holding the button does not skip and then advance.
        if (!Input.GetMouseButtonDown(0))
            return;

        if (isTyping)
        {
            // Первый клик перематывает печать и показывает реплику целиком
            if (typeCoroutine != null)
                StopCoroutine(typeCoroutine);
            typeCoroutine = null;
            // The stopped coroutine never reaches its own reset, so isTyping is cleared here. This
            // releases the first WaitUntil in DialogueRoutine.
            isTyping = false;
            ApplyText(fullText);
        }
        else
        {
            tapped = true;
        }
    }

    void SetText(string value)
    {
        // Any typing still running is stopped first, so two coroutines never write to loreText.
        if (typeCoroutine != null)
            StopCoroutine(typeCoroutine);
        typeCoroutine = null;
        isTyping = false;

        // Highlighting runs before chunking. Each highlighted word then carries its own complete
        // tag pair, so a partly typed line never holds an unclosed tag.
        value = HighlightMarkedWords(value);
        fullText = value;

        // With empty text or a non-positive delay, the line appears at once; isTyping stays false
        // and the dialogue waits only for a press.
        if (string.IsNullOrEmpty(value) || wordDelay <= 0f)
        {
            ApplyText(value);
            return;
        }
        typeCoroutine = StartCoroutine(TypeRoutine(value));
    }

    void ApplyText(string value)
    {
        if (loreText != null)
            loreText.text = value;
    }

    // Печатает реплику «с лёту»: слова появляются по одному с паузой wordDelay.
    // Показ одного «слова» решает SplitIntoChunks.
    IEnumerator TypeRoutine(string value)
    {
        // StartCoroutine runs up to the first yield, so isTyping is already true when SetText
        // returns and the dialogue's WaitUntil holds.
        isTyping = true;
        List<string> chunks = SplitIntoChunks(value);
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < chunks.Count; i++)
        {
            // Chunks are rejoined with single spaces, so runs of spaces in the source shrink to
            // one.
            if (i > 0)
                sb.Append(' ');
            sb.Append(chunks[i]);
            ApplyText(sb.ToString());

            // The pause also follows the last chunk, so isTyping turns false one wordDelay after
            // the full line appears.
            float t = 0f;
            while (t < wordDelay)
            {
                // Time.deltaTime is scaled time, so at a time scale of zero the typing stalls.
                t += Time.deltaTime;
                yield return null;
            }
        }

        isTyping = false;
        typeCoroutine = null;
    }

    // Режет реплику на «слова-куски» по пробелам; короткие слова (длина без пунктуации)
    // склеивает со следующим.
    List<string> SplitIntoChunks(string value)
    {
        List<string> chunks = new List<string>();
        string[] words = value.Split(' ');
        string pending = "";

        foreach (string w in words)
        {
            if (w.Length == 0)
                continue;
            // With shortWordLength 2, "Ты на Перекрёстке." collects "Ты" and "на" and emits a
            // single chunk ending at "Перекрёстке.".
            pending = pending.Length == 0 ? w : pending + " " + w;

            string core = w.Trim('.', ',', '!', '?', ':', ';', '…', '—', '«', '»', '(', ')');
            // A word that is only punctuation, such as "—", has an empty core and becomes its own
            // chunk. A highlighted word's core includes its tag, so it is never treated as short.
            if (core.Length > 0 && core.Length <= shortWordLength)
                continue;   // короткое слово — приклеиваем к следующему
            chunks.Add(pending);
            pending = "";
        }

        // Short words at the end with nothing after them become a final chunk.
        if (pending.Length > 0)
            chunks.Add(pending);
        return chunks;
    }

    // Подсвечивает фразы, обёрнутые маркерами (~2,5 дня~), цветом соответствующего стиля
    string HighlightMarkedWords(string value)
    {
        if (string.IsNullOrEmpty(value) || highlights == null)
            return value;

        foreach (HighlightStyle style in highlights)
        {
            if (style == null || string.IsNullOrEmpty(style.marker))
                continue;
            // Only the marker's first character is used.
            value = ApplyMarker(value, style.marker[0], style.color);
        }
        return value;
    }

    string ApplyMarker(string value, char marker, Color color)
    {
        if (value.IndexOf(marker) < 0)
            return value;

        string hex = ColorUtility.ToHtmlStringRGB(color);
        // Odd-index parts lie between markers. For example, "a ~b c~ d" gives ["a ", "b c", " d"],
        // and only "b" and "c" get tagged. A single unmatched marker highlights everything after
        // it, and every marker character is dropped.
        string[] parts = value.Split(marker);
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < parts.Length; i++)
        {
            if (i % 2 == 0)
            {
                sb.Append(parts[i]);
                continue;
            }
            // каждое слово выделенной фразы красится отдельным тегом
            string[] words = parts[i].Split(' ');
            for (int w = 0; w < words.Length; w++)
            {
                if (w > 0)
                    sb.Append(' ');
                // Empty words from edge spaces get no tag, but their separating space is kept.
                if (words[w].Length == 0)
                    continue;
                sb.Append("<color=#").Append(hex).Append('>').Append(words[w]).Append("</color>");
            }
        }
        return sb.ToString();
    }
}
