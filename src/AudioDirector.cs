using UnityEngine;

/// <summary>
/// Аудио-состояния:
///   Menu    — играет музыка меню; во время лора и обучения она приглушается.
///   Gameplay — после подтверждения персонажа (CharacterConfirmedEvent) музыка
///             меню плавно затихает (и при желании останавливается), а если
///             задан gameMusic — он запускается и плавно набирает громкость.
///             Пока активен лор или обучение, снова действует Menu.
///
/// Между состояниями громкость источников интерполируется каждый кадр
/// (fade), а не переключается жёстко — стык получается плавным.
/// </summary>
public class AudioDirector : MonoBehaviour
{
    public enum AudioState { Menu, Gameplay }

    [Header("Музыка меню")]
    [Tooltip("Источник музыки главного меню (loop). Стартует с запуском сцены")]
    public AudioSource menuMusic;

    [Range(0f, 1f)]
    public float menuNormalVolume = 1f;

    [Tooltip("Громкость музыки меню во время лора и обучения")]
    [Range(0f, 1f)]
    public float menuDuckedVolume = 0.2f;

    [Header("Игровой звук (необязательно)")]
    [Tooltip("Источник игрового звука. Пусто = во время игры музыка меню просто затихает, " +
             "а игровой звук берётся из уже настроенного в сцене/коде источника")]
    public AudioSource gameMusic;

    [Range(0f, 1f)]
    public float gameVolume = 1f;

    [Tooltip("Останавливать музыку меню, когда началась игра (после её затухания)")]
    public bool stopMenuInGameplay = true;

    [Header("Плавность")]
    [Tooltip("Скорость изменения громкости, единиц/сек (2 = ~полсекунды на полный фейд)")]
    public float fadeSpeed = 2f;

    // Старт забега приходит через CharacterConfirmedEvent;
    // runStartedFrame — кадр, в котором это произошло.
    private bool runStarted;
    private int runStartedFrame = -1;

    void OnEnable()
    {
        EventBus.Subscribe<CharacterConfirmedEvent>(OnRunStarted);
    }

    void OnDisable()
    {
        EventBus.Unsubscribe<CharacterConfirmedEvent>(OnRunStarted);
    }

    void Start()
    {
        if (menuMusic != null)
        {
            menuMusic.loop = true;
            menuMusic.volume = menuNormalVolume;
            if (!menuMusic.isPlaying)
                menuMusic.Play();
        }

        if (gameMusic != null)
            gameMusic.volume = 0f; // заранее тихо — дальше громкость поднимается плавно
    }

    void OnRunStarted(CharacterConfirmedEvent e)
    {
        runStarted = true;
        // Переход в Gameplay начинается не раньше следующего кадра.
        runStartedFrame = Time.frameCount;
    }

    void Update()
    {
        // Lore or tutorial force the Menu branch even after the run has started, which brings menu
        // music back ducked and leaves the game music at its current volume.
        bool menuDucked = MainMenuIntroController.LoreActive || TutorialController.IsRunning;

        // Игра идёт, если забег начат в одном из прошлых кадров и не активен лор/обучение
        bool isGameplayState = runStarted && !menuDucked && Time.frameCount > runStartedFrame;

        float dt = Time.deltaTime;

        if (isGameplayState)
        {
            FadeTo(menuMusic, 0f, dt);

            // The source stops only once it is near silent (≤0.001), so the fade-out is not cut
            // off.
            if (stopMenuInGameplay && menuMusic != null && menuMusic.volume <= 0.001f && menuMusic.isPlaying)
                menuMusic.Stop();

            if (gameMusic != null)
            {
                if (!gameMusic.isPlaying)
                    gameMusic.Play();
                FadeTo(gameMusic, gameVolume, dt);
            }
            return;
        }

        // A menu source stopped during gameplay is restarted here whenever lore or the tutorial
        // takes over again.
        if (menuMusic != null && !menuMusic.isPlaying)
            menuMusic.Play();

        FadeTo(menuMusic, menuDucked ? menuDuckedVolume : menuNormalVolume, dt);
    }

    void FadeTo(AudioSource src, float target, float dt)
    {
        if (src == null)
            return;

        // MoveTowards never overshoots. With fadeSpeed 2, going from 0 to 1 takes 0.5 s no matter
        // the frame rate.
        src.volume = Mathf.MoveTowards(src.volume, target, fadeSpeed * dt);
    }
}
