using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Выбор барабана для reroll.
/// Нажатие по барабану переключает его в/из списка перебросов.
/// </summary>
public class ReelSelector : MonoBehaviour
{
    [Header("Цвета")]
    public Color normalColor   = Color.white;
    public Color selectedColor = Color.yellow;

    // Выбран ли этот барабан для переброса
    public bool IsSelectedForReroll { get; private set; }

    private SlotReel reel;
    private Button   clickButton;

    private void Awake()
    {
        reel = GetComponent<SlotReel>();
    }

    /// <summary>
    /// Создаёт невидимую кнопку-перекрытие с именем "ClickArea"
    /// поверх Viewport.
    /// </summary>
    public void Init()
    {
        // Ищем дочерний Viewport
        Transform viewport = transform.Find("Viewport");
        if (viewport == null)
        {
            Debug.LogError("[ReelSelector] Viewport не найден");
            return;
        }

        // Call Init once: every call adds another ClickArea with its own listener.
        CreateClickArea(viewport.GetComponent<RectTransform>());
        ApplyColor(normalColor);
    }

    private void CreateClickArea(RectTransform viewportRT)
    {
        var clickGO    = new GameObject("ClickArea",
                             typeof(RectTransform), typeof(Image), typeof(Button));
        // Passing false keeps local layout values, so the copied rect below applies unchanged.
        clickGO.transform.SetParent(transform, false);

        // Image нужен для raycast — транспарентный
        clickGO.GetComponent<Image>().color = Color.clear;

        // Тянем размер от Viewport — точная копия границ маски
        var rt             = clickGO.GetComponent<RectTransform>();
        rt.anchorMin       = viewportRT.anchorMin;
        rt.anchorMax       = viewportRT.anchorMax;
        rt.pivot           = viewportRT.pivot;
        rt.sizeDelta       = viewportRT.sizeDelta;
        rt.anchoredPosition = viewportRT.anchoredPosition;

        // Последним в иерархии — поверх Viewport
        clickGO.transform.SetAsLastSibling();

        clickButton = clickGO.GetComponent<Button>();
        clickButton.onClick.AddListener(OnClick);

        // Button.colors is a struct copy and only takes effect when assigned back.
        var colors     = clickButton.colors;
        colors.normalColor      = Color.clear;
        colors.highlightedColor = new Color(1f, 1f, 0f, 0.1f);
        colors.pressedColor     = new Color(1f, 1f, 0f, 0.2f);
        clickButton.colors      = colors;
    }

    /// <summary>
    /// Taps toggle only while the reel is Idle; with no SlotReel on this object, they always
    /// toggle.
    /// </summary>
    private void OnClick()
    {
        // Не позволяем выбирать во время анимации
        if (reel != null && reel.State != SlotReel.ReelState.Idle) return;

        SetSelected(!IsSelectedForReroll);
    }

    // ── Состояние ────────────────────────────────────────────────────────

    public void SetSelected(bool selected)
    {
        IsSelectedForReroll = selected;
        ApplyColor(selected ? selectedColor : normalColor);
    }

    public void Deselect() => SetSelected(false);

    // ── Визуал ───────────────────────────────────────────────────────────

    private void ApplyColor(Color color)
    {
        // Only sprite images outside the click overlay, mask and strip get tinted. Alpha is forced
        // to 1, so the alpha of normalColor and selectedColor is ignored.
        foreach (var img in GetComponentsInChildren<Image>(true))
        {
            string n = img.gameObject.name;
            if (n == "ClickArea" || n == "Viewport" || n == "Strip") continue;
            if (img.sprite == null) continue;
            var c = color;
            c.a = 1f;
            img.color = c;
        }
    }
}
