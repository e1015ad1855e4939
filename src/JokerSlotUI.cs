/*
 * Shows one joker slot's icon and the cooldown or label of its active die, and plays a scale bump
 * when that die fires. While enabled it listens on EventBus for four kinds of event and ignores
 * any whose Slot differs from slotIndex. The icon comes from GameStateManager.Instance.jokerSlots,
 * which holds an index into jokerConfig.entries; a negative value means the slot is empty. A click
 * is only forwarded as a JokerSlotClickedEvent carrying slotIndex, and this class never changes
 * the slot itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Один слот джокера. На нём отображается текущий джокер (или пусто),
/// клик по слоту публикует событие выбора джокера.
/// </summary>
public class JokerSlotUI : MonoBehaviour, IPointerClickHandler
{
    [Header("UI")]
    public Image iconImage;

    /// <summary>
    /// The overlay and both text fields may be left unassigned, because every use checks them for
    /// null.
    /// </summary>
    [Header("Перезарядка активной кости (опционально)")]
    public GameObject cooldownOverlay;  // затемняющая плашка поверх иконки — показывается пока на перезарядке
    public Text cooldownText;           // обычный Text (если шрифт не TMP), опционально
    public TMP_Text cooldownTextTMP;    // или TextMeshPro — опционально

    [Header("Анимация срабатывания")]
    [Tooltip("Во сколько раз увеличивается кость при срабатывании")]
    public float bumpScale = 1.3f;
    [Tooltip("Длительность бампа (увеличение + возврат)")]
    public float bumpDuration = 0.25f;
    /// <summary>
    /// Start sets this to the scale placed in the scene, and the bump grows from it and returns to
    /// it.
    /// </summary>
    private Vector3 baseScale = Vector3.one;
    private Coroutine bumpCoroutine;

    public Color emptyColor = new Color(0.3f, 0.3f, 0.3f);
    public Color filledColor = Color.white;

    [Header("Слот")]
    public int slotIndex;

    void OnEnable()
    {
        EventBus.Subscribe<JokerChangedEvent>(OnJokerChanged);
        EventBus.Subscribe<SeniorDieCooldownChangedEvent>(OnCooldownChanged);
        EventBus.Subscribe<SeniorDieUsedEvent>(OnSeniorDieUsed);
        EventBus.Subscribe<SeniorDieLabelEvent>(OnLabelChanged);
    }

    void OnDisable()
    {
        EventBus.Unsubscribe<JokerChangedEvent>(OnJokerChanged);
        EventBus.Unsubscribe<SeniorDieCooldownChangedEvent>(OnCooldownChanged);
        EventBus.Unsubscribe<SeniorDieUsedEvent>(OnSeniorDieUsed);
        EventBus.Unsubscribe<SeniorDieLabelEvent>(OnLabelChanged);
    }

    void Start()
    {
        baseScale = transform.localScale;
        Refresh();
        // Hides the counter and overlay, so the slot looks ready until a cooldown event arrives.
        SetCooldownDisplay(false, 0);
    }

    void SetCooldownDisplay(bool onCooldown, int remaining)
    {
        string txt = onCooldown ? remaining.ToString() : "";
        if (cooldownText != null) { cooldownText.text = txt; cooldownText.gameObject.SetActive(onCooldown); }
        if (cooldownTextTMP != null) { cooldownTextTMP.text = txt; cooldownTextTMP.gameObject.SetActive(onCooldown); }
        if (cooldownOverlay != null) cooldownOverlay.SetActive(onCooldown);
    }

    void OnSeniorDieUsed(SeniorDieUsedEvent e)
    {
        if (e.Slot != slotIndex) return;
        // Restarting drops any bump still running, and the new one starts again from baseScale.
        if (bumpCoroutine != null) StopCoroutine(bumpCoroutine);
        bumpCoroutine = StartCoroutine(BumpRoutine());
    }

    IEnumerator BumpRoutine()
    {
        Vector3 big = baseScale * bumpScale;
        // With the defaults, bumpScale 1.3 and bumpDuration 0.25, the slot grows to 1.3 times its
        // size over 0.125 s and shrinks back over another 0.125 s.
        float half = bumpDuration * 0.5f;
        float t = 0f;
        while (t < half)
        {
            transform.localScale = Vector3.Lerp(baseScale, big, t / half);
            yield return null; t += Time.deltaTime;
        }
        // The loop stops while t/half is still below 1, so the end scale is set exactly here.
        transform.localScale = big;
        t = 0f;
        while (t < half)
        {
            transform.localScale = Vector3.Lerp(big, baseScale, t / half);
            yield return null; t += Time.deltaTime;
        }
        transform.localScale = baseScale;
        bumpCoroutine = null;
    }

    void OnCooldownChanged(SeniorDieCooldownChangedEvent e)
    {
        if (e.Slot != slotIndex) return;
        // Ready false means the die is on cooldown, and HandsRemaining is shown as the number, for
        // example "2".
        SetCooldownDisplay(!e.Ready, e.HandsRemaining);
    }

    void OnLabelChanged(SeniorDieLabelEvent e)
    {
        if (e.Slot != slotIndex) return;
        // A label reuses the cooldown text fields but leaves the overlay as it is, and a null or
        // empty text hides them.
        bool show = !string.IsNullOrEmpty(e.Text);
        if (cooldownText != null)    { cooldownText.text = e.Text;    cooldownText.gameObject.SetActive(show); }
        if (cooldownTextTMP != null) { cooldownTextTMP.text = e.Text; cooldownTextTMP.gameObject.SetActive(show); }
    }

    void OnJokerChanged(JokerChangedEvent e)
    {
        if (e.Slot == slotIndex) Refresh();
    }

    void Refresh()
    {
        GameStateManager gm = GameStateManager.Instance;
        // If there is no manager or config yet, the icon keeps whatever it showed before.
        if (gm == null || gm.jokerConfig == null) return;

        int jokerIndex = gm.jokerSlots[slotIndex];
        if (jokerIndex < 0)
        {
            iconImage.sprite = null;
            iconImage.color = emptyColor;
            return;
        }

        iconImage.sprite = gm.jokerConfig.entries[jokerIndex].sprite;
        iconImage.color = filledColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log($"[JokerSlot] клик по слоту {slotIndex}");
        EventBus.Publish(new JokerSlotClickedEvent { Slot = slotIndex });
    }
}
