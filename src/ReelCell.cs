using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Одна ячейка барабана.
/// Не несёт бизнес-логики: только хранит символ и отображает спрайт.
/// </summary>
[RequireComponent(typeof(Image))]
public class ReelCell : MonoBehaviour
{
    [HideInInspector] public Image image;
    [HideInInspector] public RectTransform rectTransform;
    
    public Sprite CurrentSymbol { get; private set; }

    /// <summary>
    /// Fields are filled here, so SetSymbol called before Awake would find image null.
    /// </summary>
    private void Awake()
    {
        image = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void SetSymbol(Sprite sprite)
    {
        // Stores the sprite so game logic can read the symbol without going through Image.
        CurrentSymbol = sprite;
        image.sprite = sprite;
    }
}
