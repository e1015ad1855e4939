using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Главное меню: логотип + четыре пункта.
/// Если экран выбора персонажа не назначен — «Classic Mode» сразу запускает забег
/// первым персонажем с конфига и публикует CharacterConfirmedEvent; с назначенным
/// characterSelectScreen старт идёт через экран выбора (BeginRun()).
/// </summary>
public class MainMenuUI : MonoBehaviour
{
    [Header("Экраны")]
    [Tooltip("Корень главного меню (скрывается при переходе)")]
    public GameObject menuRoot;
    [Tooltip("Экран выбора персонажа. ПУСТО = старт сразу персонажем по умолчанию")]
    public GameObject characterSelectScreen;

    [Header("Старт без выбора персонажа")]
    [Tooltip("Конфиг персонажей — для мгновенного старта, когда экран выбора не назначен")]
    public CharacterConfig characterConfig;
    [Tooltip("Id стартового персонажа. Пусто = первый в конфиге")]
    public string defaultCharacterId = "";

    [Header("Кнопки")]
    public Button classicModeButton;
    public Button optionsButton;
    public Button achievementsButton;
    public Button combinationsButton;

    [Header("Обучение")]
    [Tooltip("Тугл «Включить обучение». Галка по умолчанию стоит, пока обучение ни разу не пройдено до конца")]
    public Toggle tutorialToggle;

    [Header("Интро новой игры")]
    [Tooltip("Интро: падение в воронку + лор. ПУСТО = сразу переход к выбору персонажа, без интро")]
    public MainMenuIntroController introSequence;
    /// <summary>
    /// Only the button panel is hidden; hiding the whole overlay would disable the intro controller
    /// and stop its coroutine.
    /// </summary>
    [Tooltip("Контейнер кнопок/заголовка меню — прячется на время интро (воронка/лор остаются). ВАЖНО: это должен быть НЕ весь MainMenuOverlay, а только панель кнопок внутри него, иначе выключится сам контроллер интро. Пусто = кнопки останутся видны во время падения")]
    public GameObject menuButtons;

    void Start()
    {
        if (classicModeButton != null)
            classicModeButton.onClick.AddListener(OnClassicMode);

        // Тугл обучения: галка по умолчанию, пока обучение не пройдено
        if (tutorialToggle != null)
            tutorialToggle.isOn = !TutorialController.IsDone;

        // These menu items stay disabled here, and only Classic Mode gets a listener.
        if (optionsButton != null)
            optionsButton.interactable = false;
        if (achievementsButton != null)
            achievementsButton.interactable = false;
        if (combinationsButton != null)
            combinationsButton.interactable = false;

        if (menuRoot != null)
            menuRoot.SetActive(true);
        if (characterSelectScreen != null)
            characterSelectScreen.SetActive(false);
    }

    /// <summary>Classic Mode: интро (если назначено), затем старт забега.</summary>
    void OnClassicMode()
    {
        // Выбор из меню авторитетнее сохранённого «да»: иначе забеги с обучением повторялись бы сами по себе
        if (tutorialToggle != null)
            TutorialController.RunRequested = tutorialToggle.isOn;

        if (introSequence != null)
        {
            if (menuButtons != null)
                menuButtons.SetActive(false);
            // После интро — тот же старт, что и без него: экран выбора, если назначен
            introSequence.Play(BeginRun);
        }
        else
        {
            if (menuRoot != null)
                menuRoot.SetActive(false);
            // Without an intro the menu is hidden first; BeginRun hides it again on either branch.
            BeginRun();
        }
    }

    /// <summary>
    /// Начало забега: с экраном выбора — показать его; без него — стартовать сразу персонажем
    /// по умолчанию.
    /// </summary>
    public void BeginRun()
    {
        if (characterSelectScreen != null)
        {
            characterSelectScreen.SetActive(true);
            if (menuRoot != null)
                menuRoot.SetActive(false);
            return;
        }

        StartRunImmediately();
    }

    /// <summary>
    /// Сразу старт забега: персонаж по умолчанию с конфига.
    /// </summary>
    public void StartRunImmediately()
    {
        CharacterConfig.CharacterEntry character = FindDefaultCharacter();
        // Null only when the config is missing or has no entries; then nothing is published and
        // the menu stays up (Classic Mode without an intro has already hidden it, so it is shown).
        if (character == null)
        {
            Debug.LogError("[MainMenu] CharacterConfig не назначен — стартовать некем");
            if (menuRoot != null)
                menuRoot.SetActive(true);
            return;
        }
        StartRun(character);
    }

    /// <summary>
    /// Старт забега этим персонажем: RunContext + CharacterConfirmedEvent, меню скрывается.
    /// </summary>
    public void StartRun(CharacterConfig.CharacterEntry character)
    {
        RunContext.CharacterId = character.id;
        RunContext.FaceSlotLimit = character.faceSlotLimit;
        RunContext.StartingDays = character.startingDays;
        // Empty arrays instead of null so run code can iterate without null checks.
        RunContext.RecommendedFaceTypes = character.recommendedFaceTypes ?? Array.Empty<string>();
        // Always reset to 0 at run start.
        RunContext.SeniorDieIndex = 0;
        RunContext.StartingFaces = character.startingFaces ?? Array.Empty<CharacterConfig.StartingFace>();
        RunContext.HandDiceTypes = character.handDice ?? Array.Empty<CharacterConfig.FaceType>();

        // The event carries the raw arrays, so StartingFaces and SeniorDiceIds can still be null
        // here, unlike in RunContext.
        EventBus.Publish(new CharacterConfirmedEvent
        {
            CharacterId = character.id,
            FaceSlotLimit = character.faceSlotLimit,
            StartingDays = character.startingDays,
            StartingFaces = character.startingFaces,
            SeniorDiceIds = character.seniorDiceIds
        });

        // Меню не загружается повторно — панель скрывается и остаётся в сцене
        if (menuRoot != null)
            menuRoot.SetActive(false);
    }

    /// <summary>
    /// Персонаж запуска: id из Inspector (defaultCharacterId). Пусто — первый в конфиге.
    /// </summary>
    CharacterConfig.CharacterEntry FindDefaultCharacter()
    {
        if (characterConfig == null || characterConfig.entries == null || characterConfig.entries.Length == 0)
            return null;

        if (!string.IsNullOrEmpty(defaultCharacterId))
        {
            foreach (CharacterConfig.CharacterEntry entry in characterConfig.entries)
            {
                // The first entry with a matching id wins; later duplicates are never reached.
                if (entry.id == defaultCharacterId)
                    return entry;
            }

            Debug.LogWarning($"[MainMenu] Персонаж '{defaultCharacterId}' не найден — берём первого");
        }

        // An unknown id falls back to the first entry, after the warning above.
        return characterConfig.entries[0];
    }
}
