/*
 * Builds the whole game in code and returns a GameScene whose public fields give the host and the
 * tests the key controllers. Build first makes the four config assets and gives every missing
 * sprite a named placeholder. It then adds each part as a child of the inactive root, in order:
 * game state, systems, audio, the canvas with reels, HUD, crit reels, labels, joker slots,
 * tutorial frames, character select and menu, and last the combination system. Each part's fields
 * are set right after it is created, and cross-references are set once both ends exist. Every
 * object comes from Node, which makes a RectTransform child with a given anchored position and
 * size; Add, MakeButton, MakeText and Highlight are shorthands built on it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene, built in code: creates the game's objects under an inactive root, wires their
/// inspector fields as the scene would, then activates the root so Awake/OnEnable run on wired
/// objects. No game logic lives here.
/// </summary>
public sealed class GameScene
{
    /// <summary>
    /// The single top-level object of the scene. It stays inactive for the whole of Build, so no
    /// component under it wakes until the last step sets it active.
    /// </summary>
    public GameObject Root;
    public GameStateManager State;
    public SlotMachineController SlotMachine;
    public CritSlotMachineController CritMachine;
    public HandScoreController Scorer;
    public SeniorDiceSystem SeniorDice;
    public TutorialController Tutorial;
    public MainMenuUI Menu;
    public MainMenuIntroController Intro;
    public CharacterSelectUI CharacterSelect;
    public DebugRollForcer Forcer;
    /// <summary>
    /// Always five slots, filled by the joker-slot loop in Build; index i holds the slot whose
    /// slotIndex is i.
    /// </summary>
    public JokerSlotUI[] JokerSlots = new JokerSlotUI[5];

    public static GameScene Build()
    {
        var s = new GameScene();
        s.Root = new GameObject("Scene");
        // Deactivated before any child exists, so every component added below sits in an inactive
        // hierarchy and gets no Awake or OnEnable while its fields are still null.
        s.Root.SetActive(false);
        Transform root = s.Root.transform;

        // Configs (assets) with their default entries; art is a blank placeholder sprite
        var symbols = ScriptableObject.CreateInstance<SlotSymbolConfig>();
        var jokers = ScriptableObject.CreateInstance<JokerConfig>();
        var perks = ScriptableObject.CreateInstance<PerkConfig>();
        var characters = ScriptableObject.CreateInstance<CharacterConfig>();
        // ??= only fills empty sprite fields, so art a config already carries is kept. Each
        // placeholder is named after its entry, so sprites can still be told apart.
        foreach (var e in symbols.entries) e.sprite ??= Placeholder(e.name);
        symbols.luckyBorderSprite ??= Placeholder("LuckyBorder");
        symbols.bloodyBorderSprite ??= Placeholder("BloodyBorder");
        symbols.sacrificeBorderSprite ??= Placeholder("SacrificeBorder");
        symbols.riskBorderSprite ??= Placeholder("RiskBorder");
        foreach (var e in jokers.entries) e.sprite ??= Placeholder(e.name);
        foreach (var e in perks.entries) e.icon ??= Placeholder(e.title);
        foreach (var e in characters.entries)
        {
            e.iconUnlocked ??= Placeholder(e.id);
            // The locked icon gets the id plus a suffix; an id "a" gives placeholders named "a"
            // and "a_locked".
            e.iconLocked ??= Placeholder(e.id + "_locked");
        }

        // Game state first: its Awake sets GameStateManager.Instance for everyone else
        s.State = Add<GameStateManager>(root, "GameStateManager");
        s.State.symbolConfig = symbols;
        s.State.jokerConfig = jokers;
        s.State.perkConfig = perks;
        // Set while the root is inactive, so the manager already sees this value when it wakes at
        // activation.
        s.State.waitForCharacterSelect = true;

        // One shared node carries all the rule systems. Only Forcer, Scorer and SeniorDice are
        // kept, because later steps wire fields into them.
        var systems = Node("Systems", root);
        systems.AddComponent<CritSystem>();
        systems.AddComponent<RiskSystem>();
        systems.AddComponent<BloodyFaceSystem>();
        systems.AddComponent<DebugLogger>();
        s.Forcer = systems.AddComponent<DebugRollForcer>();
        s.Scorer = systems.AddComponent<HandScoreController>();
        s.SeniorDice = systems.AddComponent<SeniorDiceSystem>();

        var audio = Add<AudioDirector>(root, "AudioDirector");
        // Each music track gets its own child node holding an AudioSource.
        audio.menuMusic = Add<AudioSource>(audio.transform, "MenuMusic");
        audio.gameMusic = Add<AudioSource>(audio.transform, "GameMusic");

        // The canvas is sized 1920×1080 at the origin. The cast on the next line always holds,
        // because Node creates every object with a RectTransform.
        var canvas = Node("Canvas", root, Vector2.zero, new Vector2(1920f, 1080f), typeof(Canvas));
        var canvasRT = (RectTransform)canvas.transform;

        // Reels, buttons
        var slotGo = Node("SlotMachine", canvasRT);
        s.SlotMachine = slotGo.AddComponent<SlotMachineController>();
        s.SlotMachine.symbolConfig = symbols;
        s.SlotMachine.reels = new SlotReel[5];
        for (int i = 0; i < 5; i++)
        {
            // (i - 2) * 140 centres the five reels on x = 0, at -280, -140, 0, 140 and 280; each
            // is 120 wide, which leaves a 20-unit gap. Every reel also gets a ReelSelector on the
            // same object.
            var reel = Node($"Reel{i}", slotGo.transform, new Vector2((i - 2) * 140f, 0f), new Vector2(120f, 360f), typeof(SlotReel), typeof(ReelSelector));
            s.SlotMachine.reels[i] = reel.GetComponent<SlotReel>();
        }
        // The buttons are children of the canvas, not of the SlotMachine node, so they are placed
        // in canvas coordinates.
        s.SlotMachine.rerollButton = MakeButton("Reroll", canvasRT, new Vector2(-150f, -500f));
        s.SlotMachine.playHandButton = MakeButton("PlayHand", canvasRT, new Vector2(150f, -500f));

        // Scoring fields
        var hud = Node("Hud", canvasRT);
        s.Scorer.roundText = MakeText("Round", hud.transform, new Vector2(-500f, 450f));
        s.Scorer.scoreText = MakeText("Score", hud.transform, new Vector2(-300f, 350f));
        // Kept in a local because it goes to CritMachine, not to the scorer. HandScoreController
        // writes the multiplier and the days only through critMachine.multiplierText and
        // critMachine.daysText.
        var multiplierText = MakeText("Multiplier", hud.transform, new Vector2(-100f, 350f));
        s.Scorer.finalText = MakeText("Final", hud.transform, new Vector2(100f, 350f));
        s.Scorer.limitText = MakeText("Limit", hud.transform, new Vector2(300f, 350f));
        var daysText = MakeText("Days", hud.transform, new Vector2(500f, 450f));

        // Crit reels over the main reels; the controller lives outside the block it hides
        var critGo = Node("CritMachine", canvasRT);
        // The block is a sibling of critGo, not its parent. Deactivating the block therefore
        // leaves the controller active, so its updates and coroutines keep running.
        var block = Node("CritSlotMachine", canvasRT);
        s.CritMachine = critGo.AddComponent<CritSlotMachineController>();
        s.CritMachine.critMachineBlock = block;
        s.CritMachine.critReels = new CritSlotReel[5];
        for (int i = 0; i < 5; i++)
            s.CritMachine.critReels[i] = Add<CritSlotReel>(block.transform, $"CritReel{i}", new Vector2((i - 2) * 140f, 0f), new Vector2(120f, 360f));
        s.CritMachine.missSprite = Placeholder("CritMiss");
        s.CritMachine.critSprite = Placeholder("CritHit");
        s.CritMachine.daysText = daysText;
        s.CritMachine.multiplierText = multiplierText;
        // HandScoreController needs this: it only asks the crit machine for canvas positions when
        // canvasRT is set, and otherwise flies sacrifice bonuses to Vector2.zero.
        s.CritMachine.canvasRT = canvasRT;

        // Sacrifice labels and senior-die slots
        s.Scorer.sacrificeLabels = new SacrificeBonusLabel[5];
        for (int i = 0; i < 5; i++)
        {
            // The labels sit 220 units below the reel centres, one under each reel.
            var text = MakeText($"SacrificeLabel{i}", canvasRT, new Vector2((i - 2) * 140f, -220f));
            var label = text.gameObject.AddComponent<SacrificeBonusLabel>();
            // reelIndex must match the reel, since the scorer reads and resets the sacrifice bonus
            // for this index when the label lands.
            label.reelIndex = i;
            label.label = text;
            s.Scorer.sacrificeLabels[i] = label;
        }
        for (int i = 0; i < 5; i++)
        {
            // Slots are spaced 100 apart at y = -380, from x = -200 to 200. The icon Image sits on
            // the slot object itself, while the cooldown overlay and text are children.
            var slot = Add<JokerSlotUI>(canvasRT, $"JokerSlot{i}", new Vector2((i - 2) * 100f, -380f), new Vector2(80f, 80f));
            slot.iconImage = slot.gameObject.AddComponent<Image>();
            slot.cooldownOverlay = Node("Cooldown", slot.transform, typeof(Image));
            slot.cooldownText = MakeText("CooldownText", slot.transform, Vector2.zero);
            slot.slotIndex = i;
            s.JokerSlots[i] = slot;
        }
        // These cross-references are set only now, because the crit machine and the senior dice
        // did not exist when the scorer was created.
        s.Scorer.critMachine = s.CritMachine;
        s.Scorer.seniorDice = s.SeniorDice;
        s.SeniorDice.slotMachine = s.SlotMachine;

        // Tutorial with its pulsing frames (switched-off Images)
        s.Tutorial = Add<TutorialController>(canvasRT, "Tutorial");
        s.Tutorial.tutorialText = MakeText("TutorialText", s.Tutorial.transform, new Vector2(0f, 500f));
        // Each highlight is a plain 100×100 Image at the canvas origin, with no other component.
        s.Tutorial.playHandHighlight = Highlight("PlayHandHighlight", canvasRT);
        s.Tutorial.scoreLimitHighlight = Highlight("ScoreLimitHighlight", canvasRT);
        s.Tutorial.scoreFieldHighlight = Highlight("ScoreFieldHighlight", canvasRT);
        s.Tutorial.critFieldHighlight = Highlight("CritFieldHighlight", canvasRT);
        s.Tutorial.finalFieldHighlight = Highlight("FinalFieldHighlight", canvasRT);
        s.Tutorial.daysFieldHighlight = Highlight("DaysFieldHighlight", canvasRT);
        s.Tutorial.slotMachineHighlight = Highlight("SlotMachineHighlight", canvasRT);
        s.Tutorial.rerollButtonHighlight = Highlight("RerollHighlight", canvasRT);
        s.Tutorial.reelHighlights = new GameObject[5];
        for (int i = 0; i < 5; i++) s.Tutorial.reelHighlights[i] = Highlight($"ReelHighlight{i}", canvasRT);
        s.Tutorial.slotMachine = s.SlotMachine;
        // This is the same Button instance the slot machine uses, not a copy, so the tutorial and
        // the slot machine act on one button.
        s.Tutorial.rerollButton = s.SlotMachine.rerollButton;

        // Character select screen (shown by MainMenuUI.BeginRun)
        var select = Node("CharacterSelect", canvasRT);
        s.CharacterSelect = select.AddComponent<CharacterSelectUI>();
        // The card array follows the number of character entries. (i - 1) * 200 centres three
        // cards at -200, 0 and 200; any other count is off-centre.
        s.CharacterSelect.characterCards = new CharacterCardUI[characters.entries.Length];
        for (int i = 0; i < characters.entries.Length; i++)
        {
            var card = Add<CharacterCardUI>(select.transform, $"CharacterCard{i}", new Vector2((i - 1) * 200f, 200f), new Vector2(160f, 240f));
            card.gameObject.AddComponent<Image>();
            card.iconImage = Node("Icon", card.transform, typeof(Image)).GetComponent<Image>();
            card.lockIcon = Node("Lock", card.transform, typeof(Image));
            card.selectionHighlight = Node("Highlight", card.transform, typeof(Image));
            s.CharacterSelect.characterCards[i] = card;
        }
        s.CharacterSelect.faceCards = new FaceCardUI[5];
        for (int i = 0; i < 5; i++)
        {
            // Five face cards are spaced 120 apart at y = -100, from x = -240 to 240.
            var face = Add<FaceCardUI>(select.transform, $"FaceCard{i}", new Vector2((i - 2) * 120f, -100f), new Vector2(100f, 100f));
            face.iconImage = face.gameObject.AddComponent<Image>();
            face.borderImage = Node("Border", face.transform, typeof(Image)).GetComponent<Image>();
            face.selectionHighlight = Node("Highlight", face.transform, typeof(Image));
            s.CharacterSelect.faceCards[i] = face;
        }
        s.CharacterSelect.confirmButton = MakeButton("Confirm", select.transform, new Vector2(0f, -300f));
        // Switched off by itself after it is filled. When the root activates, this subtree stays
        // inactive, so its components do not wake until something activates the screen, which the
        // menu can reach through characterSelectScreen.
        select.SetActive(false);

        // Main menu overlay over the game: buttons panel + intro (vortex, fall, lore)
        var overlay = Node("MainMenuOverlay", canvasRT);
        s.Menu = overlay.AddComponent<MainMenuUI>();
        s.Menu.menuRoot = overlay;
        s.Menu.characterSelectScreen = select;
        s.Menu.characterConfig = characters;
        // Menu and character select hold references to each other; both are set here, after both
        // exist.
        s.CharacterSelect.mainMenu = s.Menu;
        var buttons = Node("MenuButtons", overlay.transform);
        s.Menu.menuButtons = buttons;
        s.Menu.classicModeButton = MakeButton("ClassicMode", buttons.transform, new Vector2(0f, 100f));
        s.Menu.optionsButton = MakeButton("Options", buttons.transform, new Vector2(0f, 0f));
        s.Menu.achievementsButton = MakeButton("Achievements", buttons.transform, new Vector2(0f, -100f));
        s.Menu.combinationsButton = MakeButton("Combinations", buttons.transform, new Vector2(0f, -200f));
        // The toggle gets no graphic or label, only its component and a 200×40 rect.
        s.Menu.tutorialToggle = Add<Toggle>(buttons.transform, "TutorialToggle", new Vector2(0f, -300f), new Vector2(200f, 40f));

        s.Intro = Add<MainMenuIntroController>(overlay.transform, "Intro");
        s.Menu.introSequence = s.Intro;
        // The generator and the rotator share one node. The fall controller below finds the
        // generator on it with GetComponent.
        var vortex = Node("Vortex", s.Intro.transform, typeof(VortexGenerator), typeof(VortexRotator));
        s.Intro.vortexContainer = vortex;
        var fall = Add<CharacterFallController>(s.Intro.transform, "Character", Vector2.zero, new Vector2(200f, 200f));
        fall.gameObject.AddComponent<Image>().sprite = Placeholder("Character");
        // The character is the fall controller's own RectTransform, so the controller moves the
        // object it is attached to.
        fall.character = (RectTransform)fall.transform;
        fall.vortexGenerator = vortex.GetComponent<VortexGenerator>();
        s.Intro.fallController = fall;
        var lore = Node("LorePanel", s.Intro.transform);
        s.Intro.lorePanel = lore;
        s.Intro.portraitImage = Node("Portrait", lore.transform, new Vector2(-400f, 0f), new Vector2(300f, 300f), typeof(Image)).GetComponent<Image>();
        s.Intro.portraitSprite = Placeholder("Portrait");
        s.Intro.loreText = MakeText("LoreText", lore.transform, new Vector2(200f, 0f));
        // The eye is a child of the portrait Image, so it moves with the portrait, and the pupil
        // inside it carries both the tracker and the idle behaviour.
        var eye = Node("Eye", s.Intro.portraitImage.transform, new Vector2(0f, 60f), new Vector2(60f, 30f));
        var pupil = Node("Pupil", eye.transform, Vector2.zero, new Vector2(12f, 12f), typeof(PupilTracker), typeof(PupilIdleBehaviour));
        s.Intro.pupilTracker = pupil.GetComponent<PupilTracker>();

        // Last: its DiceRolledEvent handler publishes the combinations, which the systems above
        // must receive after they have reset for the new roll
        s.Scorer.combinationSystem = Node("Combinations", root).AddComponent<CombinationSystem>();

        // This single call activates everything created above. Components wake with all fields
        // already wired, except those under CharacterSelect, which stays inactive.
        s.Root.SetActive(true);
        return s;
    }

    /// <summary>
    /// A sprite that carries only a name; it has no texture, and the name is only there to tell
    /// placeholders apart.
    /// </summary>
    public static Sprite Placeholder(string name) => new Sprite { name = name };

    /// <summary>A UI object (RectTransform) under parent; components are added after it is parented, as the scene has them.</summary>
    static GameObject Node(string name, Transform parent, params Type[] components)
        => Node(name, parent, Vector2.zero, new Vector2(100f, 100f), components);

    /// <summary>
    /// SetParent with worldPositionStays false keeps the local values, so anchoredPosition and
    /// sizeDelta are relative to the parent; for example, a reel at x = -280 is measured from the
    /// SlotMachine node.
    /// </summary>
    static GameObject Node(string name, Transform parent, Vector2 position, Vector2 size, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    static T Add<T>(Transform parent, string name) where T : Component => Node(name, parent).AddComponent<T>();

    static T Add<T>(Transform parent, string name, Vector2 position, Vector2 size) where T : Component
        => Node(name, parent, position, size).AddComponent<T>();

    static Button MakeButton(string name, Transform parent, Vector2 position)
    {
        // A button is a 200×60 node with an Image and a Button, plus a Text child whose text is
        // the button's name; the method returns the Button component.
        var go = Node(name, parent, position, new Vector2(200f, 60f), typeof(Image), typeof(Button));
        MakeText("Label", go.transform, Vector2.zero).text = name;
        return go.GetComponent<Button>();
    }

    /// <summary>
    /// Every text field is a 160×40 node holding only a Text component.
    /// </summary>
    static Text MakeText(string name, Transform parent, Vector2 position)
        => Node(name, parent, position, new Vector2(160f, 40f), typeof(Text)).GetComponent<Text>();

    static GameObject Highlight(string name, Transform parent) => Node(name, parent, typeof(Image));
}
