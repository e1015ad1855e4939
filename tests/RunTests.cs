/*
 * Plays whole runs through the scene from user input: the menu, intro and character select into
 * the tutorial's first roll, the lore panel's pupil when the panel is shown again, and special
 * faces turning up on real reel spins. Commands go through Run and time through EngineLoop frames.
 * Results are read from recorded DiceRolledEvents and from the scene's objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests : SceneTest
{
    [Fact]
    public void NewUser_StartsFromMenu_ThroughIntroSelectScreenAndTutorial_WithTheDefaultCharacter()
    {
        var rolls = Record<DiceRolledEvent>();
        // Two timed taps move from the intro to character select, and nothing is rolled until
        // Confirm.
        Run("click ClassicMode", "wait 4", "tap", "wait 3", "tap");
        Assert.True(Scene.CharacterSelect.gameObject.activeSelf);
        Assert.Empty(rolls);
        Run("click Confirm");
        Assert.False(Scene.Menu.menuRoot.activeSelf);
        WaitUntil(() => rolls.Count > 0);

        // The tutorial's first roll: fixed normal faces 1-3-1-4-6
        var cfg = State.symbolConfig;
        Assert.Equal(new[] { 1, 3, 1, 4, 6 }, rolls[0].FaceIndices.Select(f => cfg.entries[f].diceValue));
        // Waits up to five seconds for the tutorial text to reach its prompt to play the hand.
        WaitUntil(() => Text("TutorialText").Contains("Играть руку"), 5f);

        // The default character: its days, its starting faces in the pool, its senior dice in the slots
        var character = Scene.Menu.characterConfig.entries[0];
        Assert.Equal(character.startingDays, State.DaysRemaining);
        foreach (var face in character.startingFaces)
            Assert.Equal(1, State.GetCopyCount(CharacterConfig.FindFaceIndex(cfg, face.type, face.value)));
        for (int i = 0; i < character.seniorDiceIds.Length; i++)
        {
            int die = State.jokerConfig.FindIndexById(character.seniorDiceIds[i]);
            Assert.Equal(die, State.jokerSlots[i]);
            Assert.Equal(State.jokerConfig.entries[die].sprite, Scene.JokerSlots[i].iconImage.sprite);
        }
        // The third slot shows no icon.
        Assert.Null(Scene.JokerSlots[2].iconImage.sprite);
    }

    [Fact]
    public void TheLorePupil_WandersAgain_WhenItsPanelIsShownAgain()
    {
        var pupil = Scene.Intro.pupilTracker.GetComponent<PupilIdleBehaviour>();
        // Jitter is off, so only the wandering can move the pupil. Hiding and reshowing the panel
        // after one frame must restart the wandering, so the position has to change over the
        // following ten seconds.
        pupil.jitterEnabled = false;
        var lore = Scene.Intro.lorePanel;
        lore.SetActive(true);
        EngineLoop.Frame();
        lore.SetActive(false);
        lore.SetActive(true);
        EngineLoop.Run(0.5f);
        var before = ((RectTransform)pupil.transform).anchoredPosition;
        EngineLoop.Run(10f);
        Assert.NotEqual(before, ((RectTransform)pupil.transform).anchoredPosition);
    }

    [Fact]
    public void SpecialFaces_ComeUpOnTheReels_WithinAFewRolls()
    {
        // A fixed seed makes the spins repeat from run to run. Each of up to six passes waits for
        // a roll event that carries a SpunMask and checks it for a lucky, bloody, sacrifice or
        // risk face. It then lets the reels stop before the next reroll.
        Random.InitState(7);
        TutorialController.RunRequested = false;
        Run("call MainMenuUI StartRunImmediately");
        var rolls = Record<DiceRolledEvent>();
        var cfg = State.symbolConfig;
        bool special = false;
        for (int roll = 0; roll < 6 && !special; roll++)
        {
            if (roll > 0) Run("click Reroll");
            WaitUntil(() => rolls.Count(r => r.SpunMask != null) > roll);
            special = rolls.Last().FaceIndices.Any(f => cfg.entries[f].isLucky || cfg.entries[f].isBloody || cfg.entries[f].isSacrifice || cfg.entries[f].isRisk);
            EngineLoop.Run(1f);
            WaitUntil(() => !Scene.SlotMachine.IsSpinning);
        }
        Assert.True(special);
    }
}
