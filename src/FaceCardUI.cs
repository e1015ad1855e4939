/*
 * Setup must run first: it stores the card's index and owning screen and assigns its sprites.
 * After that, SetSelected shows the selection state and clicks report the stored index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Одна карточка грани в экране выбора. Клик по ней передаёт её индекс экрану выбора.
/// </summary>
public class FaceCardUI : MonoBehaviour, IPointerClickHandler {
    [Header("UI элементы")]
    public Image iconImage;
    public Image borderImage;
    public GameObject selectionHighlight;

    /// <summary>
    /// Stays -1 until Setup runs; clicks before that do nothing because screen is still null.
    /// </summary>
    private int index = -1;
    private CharacterSelectUI screen;

    public int Index => index;

    public void Setup(int idx, Sprite faceSprite, Sprite borderSprite, CharacterSelectUI ui)
    {
        index = idx;
        screen = ui;
        if (iconImage != null)
        {
            iconImage.sprite = faceSprite;
            // Hides the image when its sprite is null, so a missing sprite shows nothing instead
            // of a plain rectangle.
            iconImage.enabled = faceSprite != null;
        }
        if (borderImage != null)
        {
            borderImage.sprite = borderSprite;
            borderImage.enabled = borderSprite != null;
        }
    }

    public void SetSelected(bool selected)
    {
        if (selectionHighlight != null)
            selectionHighlight.SetActive(selected);
        else
            transform.localScale = selected ? Vector3.one * 1.08f : Vector3.one;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (screen != null)
            screen.OnHandDieClicked(index);
    }
}
