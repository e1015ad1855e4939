/*
 * Runs the character choice screen. On each enable it shows one card per config entry, hides the
 * spare cards and preselects the last chosen character if it is unlocked, otherwise the first.
 * Clicking an open card highlights only that card and fills the face cards from its starting
 * faces, taking sprites from GameStateManager's symbol config. Confirm stores the chosen id,
 * passes the entry to the main menu's StartRun and hides the screen. The config is reached through
 * mainMenu, so without it the screen does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Экран выбора персонажа: карточки персонажей, карточки стартовых граней выбранного и
/// кнопка подтверждения. Старт забега — тем же путём, что и MainMenuUI.StartRunImmediately.
/// </summary>
public class CharacterSelectUI : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Главное меню: его characterConfig и его старт забега")]
    public MainMenuUI mainMenu;

    [Header("UI")]
    [Tooltip("Карточки персонажей, по одной на запись CharacterConfig")]
    public CharacterCardUI[] characterCards;
    [Tooltip("Карточки стартовых граней выбранного персонажа")]
    public FaceCardUI[] faceCards;
    public Button confirmButton;

    /// <summary>
    /// -1 means nothing is chosen, and Confirm does nothing until a card click sets a value.
    /// </summary>
    private int selectedIndex = -1;

    private CharacterConfig Config => mainMenu != null ? mainMenu.characterConfig : null;

    private void Start()
    {
        // The listener is added once, in Start, while the cards are rebuilt on every OnEnable.
        if (confirmButton != null) confirmButton.onClick.AddListener(Confirm);
    }

    // Экран показан — раскладываем карточки и выбираем последнего выбранного (если открыт)
    private void OnEnable()
    {
        var config = Config;
        if (config == null || config.entries == null) return;

        int select = 0;
        // The loop runs over the cards, not the entries, so entries beyond the card count get no
        // card.
        for (int i = 0; i < characterCards.Length; i++)
        {
            bool exists = i < config.entries.Length;
            characterCards[i].gameObject.SetActive(exists);
            if (!exists) continue;
            var entry = config.entries[i];
            characterCards[i].Setup(i, entry, IsOpen(i), this);
            // If the stored id is locked or no longer exists, select stays 0, the first character,
            // which is always open.
            if (entry.id == CharacterSave.LastSelectedId && IsOpen(i)) select = i;
        }
        // This is cleared before the click so that, with an empty entry list where OnCardClicked
        // returns early, Confirm stays inert.
        selectedIndex = -1;
        OnCardClicked(select);
    }

    // Первый персонаж открыт всегда, остальные — по сохранённой разблокировке
    private bool IsOpen(int index) => index == 0 || CharacterSave.IsUnlocked(Config.entries[index].id);

    public void OnCardClicked(int index)
    {
        var config = Config;
        if (config == null || index < 0 || index >= config.entries.Length) return;
        // Clicking a locked card only logs a message, and the previous selection and face cards
        // stay as they were.
        if (!IsOpen(index))
        {
            Debug.Log($"[CharacterSelectUI] персонаж {config.entries[index].id} закрыт");
            return;
        }

        selectedIndex = index;
        for (int i = 0; i < characterCards.Length; i++)
            characterCards[i].SetSelected(i == index);
        ShowFaces(config.entries[index]);
        Debug.Log($"[CharacterSelectUI] выбран персонаж {config.entries[index].id}");
    }

    private void ShowFaces(CharacterConfig.CharacterEntry entry)
    {
        var symbols = GameStateManager.Instance != null ? GameStateManager.Instance.symbolConfig : null;
        var faces = entry.startingFaces ?? new CharacterConfig.StartingFace[0];
        for (int i = 0; i < faceCards.Length; i++)
        {
            bool shown = i < faces.Length;
            faceCards[i].gameObject.SetActive(shown);
            if (!shown) continue;
            int symbolIndex = CharacterConfig.FindFaceIndex(symbols, faces[i].type, faces[i].value);
            // A face with no matching symbol, or no symbol config at all, gets a null sprite.
            Sprite sprite = symbolIndex >= 0 ? symbols.entries[symbolIndex].sprite : null;
            faceCards[i].Setup(i, sprite, BorderFor(symbols, faces[i].type), this);
            faceCards[i].SetSelected(false);
        }
    }

    /// <summary>
    /// Lucky, Bloody, Sacrifice and Risk get their border sprite, while Normal and Kara get none.
    /// </summary>
    private static Sprite BorderFor(SlotSymbolConfig symbols, CharacterConfig.FaceType type)
    {
        if (symbols == null) return null;
        switch (type)
        {
            case CharacterConfig.FaceType.Lucky:     return symbols.luckyBorderSprite;
            case CharacterConfig.FaceType.Bloody:    return symbols.bloodyBorderSprite;
            case CharacterConfig.FaceType.Sacrifice: return symbols.sacrificeBorderSprite;
            case CharacterConfig.FaceType.Risk:      return symbols.riskBorderSprite;
            default:                                 return null;
        }
    }

    /// <summary>
    /// Highlights one face card. An index outside the range clears every highlight.
    /// </summary>
    public void OnHandDieClicked(int index)
    {
        for (int i = 0; i < faceCards.Length; i++)
            faceCards[i].SetSelected(i == index);
    }

    /// <summary>Подтверждение: запоминаем выбор и стартуем забег выбранным персонажем.</summary>
    public void Confirm()
    {
        var config = Config;
        if (config == null || selectedIndex < 0) return;
        var entry = config.entries[selectedIndex];
        // The id is stored before the run starts, so the next OnEnable preselects this character.
        CharacterSave.LastSelectedId = entry.id;
        mainMenu.StartRun(entry);
        gameObject.SetActive(false);
    }
}
