/*
 * Shows one character card's locked or unlocked icon, marks itself when selected, and reports
 * clicks to the owning selection screen by index; until Setup runs, clicks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Отображает одну ячейку в сетке выбора персонажа.
/// </summary>
public class CharacterCardUI : MonoBehaviour, IPointerClickHandler
{
    [Header("UI элементы")]
    public Image      iconImage;
    public GameObject lockIcon;
    public GameObject selectionHighlight;   // рамка / подсветка вокруг выбранной карточки

    /// <summary>
    /// Stays -1 until Setup runs; this value is what the screen receives on click.
    /// </summary>
    private int              index  = -1;
    private CharacterSelectUI screen;

    // ------------------------------------------------------------------

    public int Index { get { return index; } }

    public void Setup(int idx, CharacterConfig.CharacterEntry entry,
                      bool unlocked, CharacterSelectUI ui)
    {
        index  = idx;
        screen = ui;

        if (iconImage != null)
        {
            Sprite s  = unlocked ? entry.iconUnlocked : entry.iconLocked;
            iconImage.sprite = s;
            // A missing sprite hides the Image instead of drawing an empty box.
            iconImage.enabled = (s != null);
        }

        if (lockIcon != null)
            lockIcon.SetActive(!unlocked);
    }

    public void SetSelected(bool selected)
    {
        // Without a highlight object, selection is shown by scaling the card to 1.08 on each axis.
        if (selectionHighlight != null)
            selectionHighlight.SetActive(selected);
        else
            transform.localScale = selected
                ? Vector3.one * 1.08f
                : Vector3.one;
    }

    // ------------------------------------------------------------------

    public void OnPointerClick(PointerEventData eventData)
    {
        // Screen is null until Setup runs, so earlier clicks are ignored.
        if (screen != null)
            screen.OnCardClicked(index);
    }
}
