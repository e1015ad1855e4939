/*
 * Drives the character select screen with script commands ("call", "click") and checks its cards
 * and the run that Confirm starts. The first test unlocks krovnik and picks its card and second
 * face card. It checks the highlights, then the run's character, days, first joker slot and bloody
 * 5 copies. It then builds the scene again and checks that the same choice is selected. The second
 * test leaves krovnik locked.
 */
using UnityEngine;
using Xunit;

public class CharacterSelectTests : SceneTest
{
    CharacterCardUI Card(int i) => Scene.CharacterSelect.characterCards[i];

    [Fact]
    public void ChoosingAnOpenCharacter_StartsTheRunWithIt_AndIsRememberedForNextTime()
    {
        CharacterSave.Unlock("krovnik");
        TutorialController.RunRequested = false;
        Run("call MainMenuUI BeginRun");
        Assert.True(Scene.CharacterSelect.gameObject.activeSelf);
        Assert.False(Card(1).lockIcon.activeSelf);

        Run("click CharacterCard1");
        Assert.True(Card(1).selectionHighlight.activeSelf);
        Assert.False(Card(0).selectionHighlight.activeSelf);
        // The face cards show its two starting faces (bloody, with the bloody border); the rest hide
        var face = Scene.CharacterSelect.faceCards[0];
        Assert.Equal(State.symbolConfig.entries[Face(CharacterConfig.FaceType.Bloody, 3)].sprite, face.iconImage.sprite);
        Assert.Equal(State.symbolConfig.bloodyBorderSprite, face.borderImage.sprite);
        Assert.False(Scene.CharacterSelect.faceCards[2].gameObject.activeSelf);
        Run("click FaceCard1");
        Assert.True(Scene.CharacterSelect.faceCards[1].selectionHighlight.activeSelf);
        Assert.False(face.selectionHighlight.activeSelf);

        Run("click Confirm");
        Assert.False(Scene.CharacterSelect.gameObject.activeSelf);
        Assert.Equal("krovnik", RunContext.CharacterId);
        Assert.Equal(300, State.DaysRemaining);
        Assert.Equal(State.jokerConfig.FindIndexById("ukus"), State.jokerSlots[0]);
        Assert.Equal(1, State.GetCopyCount(Face(CharacterConfig.FaceType.Bloody, 5)));

        // Next start of the game: the last choice is selected again
        EngineLoop.Reset();
        EventBus.Clear();
        var scene = GameScene.Build();
        new Host(Output).Execute("call MainMenuUI BeginRun");
        Assert.True(scene.CharacterSelect.characterCards[1].selectionHighlight.activeSelf);
        Assert.False(scene.CharacterSelect.characterCards[0].selectionHighlight.activeSelf);
    }

    [Fact]
    public void ALockedCharacter_CannotBeChosen()
    {
        TutorialController.RunRequested = false;
        Run("call MainMenuUI BeginRun");
        Assert.True(Card(1).lockIcon.activeSelf);
        Assert.True(Card(0).selectionHighlight.activeSelf);

        // The click on the locked card 1 must change nothing. Confirm starts the default strannik
        // with 365 days, not krovnik's 300.
        Run("click CharacterCard1", "click Confirm");
        Assert.Equal("strannik", CharacterSave.LastSelectedId);
        Assert.Equal(365, State.DaysRemaining);
    }
}
