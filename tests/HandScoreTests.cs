/*
 * Plays single hands of fixed faces and checks the HUD texts, the days and the scoring events
 * against the first round's limit of 57. Each test sets config or RiskSystem values first and
 * starts a run. It then waits on recorded events or round changes, or runs EngineLoop for fixed
 * seconds. The tests cover a pass, a fail, days running out, a repeated PlayHand click, tutorial
 * holds, and crits with risk.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HandScoreTests : SceneTest
{
    [Fact]
    public void HandThatPassesTheRound_GivesTheReward_AndTheNextRoundStarts()
    {
        StartPlainRun("Normal 6", "Normal 6", "Normal 6", "Normal 6", "Normal 5");
        var passed = Record<RoundPassedEvent>();
        PlayHand();

        // Four of a kind: (29 + 30) x 9 = 531 against a limit of 57
        Assert.Equal("59", Text("Hud/Score"));
        Assert.Equal("x9", Text("Hud/Multiplier"));
        Assert.Equal("531", Text("Hud/Final"));
        // Limit shows what is still missing. It reads 0 here, because 531 covers 57, and 3 in the
        // next test, where 54 falls short.
        Assert.Equal("0", Text("Hud/Limit"));
        Assert.Single(passed);
        // Passing the round adds 9 days to the starting 365.
        Assert.Equal(365 + 9, State.DaysRemaining);
        Assert.Equal("374", Text("Hud/Days"));

        WaitUntil(() => State.CurrentRound == 2, 5f);
        Assert.Equal("2/25", Text("Hud/Round"));
        // Round 2 of 25 raises the limit from 57 to 76.
        Assert.Equal("76", Text("Hud/Limit"));
        WaitForRoll();
    }

    [Fact]
    public void HandThatFailsTheRound_CostsTheShortfall_WithTheSacrificeBonusFlownIn()
    {
        StartPlainRun("Sacrifice 4", "Normal 1", "Normal 2", "Normal 5", "Normal 6");
        // The sacrifice face shows its +4 before the hand, and the label is cleared after scoring.
        Assert.Equal("+4", Text("SacrificeLabel0"));
        var failed = Record<RoundFailedEvent>();
        PlayHand();

        // Five different values, not a run: (18 + 4 sacrifice + 5) x 2 = 54, 3 short of 57
        Assert.Equal("27", Text("Hud/Score"));
        Assert.Equal("54", Text("Hud/Final"));
        Assert.Equal("3", Text("Hud/Limit"));
        // The 3-point shortfall costs exactly 3 days, taking 365 to 362.
        Assert.Equal(3, failed.Single().DaysLost);
        Assert.Equal(362, State.DaysRemaining);
        Assert.Equal("", Text("SacrificeLabel0"));
    }

    [Fact]
    public void RunEnds_WhenTheDaysRunOut_AndNothingMoreCanBePlayed()
    {
        Scene.Menu.characterConfig.entries[0].startingDays = 10;
        StartPlainRun("Normal 1", "Normal 2", "Normal 3", "Normal 5", "Normal 6");
        var depleted = Record<DaysDepletedEvent>();
        var started = Record<HandAnimationStartedEvent>();
        Run("click PlayHand");
        WaitUntil(() => depleted.Count > 0);   // 44 against 57: 13 days lost of 10
        EngineLoop.Run(5f);

        // Days stop at 0 instead of going to -3.
        Assert.Equal(0, State.DaysRemaining);
        Assert.Equal("0", Text("Hud/Days"));
        Assert.False(Scene.SlotMachine.playHandButton.interactable);
        Assert.False(Scene.SlotMachine.rerollButton.interactable);
        // A click 5 seconds later must start no second hand and must leave the run in round 1.
        Run("click PlayHand", "wait 5");
        Assert.Single(started);
        Assert.Equal(1, State.CurrentRound);
    }

    [Fact]
    public void ARiskLossThatTakesTheLastDays_EndsTheHandThere()
    {
        Scene.Menu.characterConfig.entries[0].startingDays = 5;
        // With a win chance of 0 the risk 5 always loses. The risk-loss case below shows that this
        // costs 10 days, more than the 5 available here.
        Run("set RiskSystem winChance 0");
        StartPlainRun("Risk 5", "Normal 1", "Normal 2", "Normal 4", "Normal 6");
        var scores = Record<ScoreCalculatedEvent>();
        var rounds = Record<RoundCompletedEvent>();
        var depleted = Record<DaysDepletedEvent>();
        Run("click PlayHand");
        WaitUntil(() => depleted.Count > 0);
        Run("wait 10", "click Reroll", "wait 10");

        // The hand stops at that loss: no score is calculated, no round completes, and the Reroll
        // click after it changes nothing.
        Assert.Empty(scores);
        Assert.Empty(rounds);
        Assert.Equal(0, State.DaysRemaining);
        Assert.Equal("0", Text("Hud/Days"));
        Assert.False(Scene.SlotMachine.playHandButton.interactable);
        Assert.False(Scene.SlotMachine.rerollButton.interactable);
    }

    [Fact]
    public void PlayHandClickedAgainAfterTheHand_IsIgnored()
    {
        StartRunWith(new[] { "ogranka" }, "Normal 6", "Normal 6", "Normal 6", "Normal 6", "Normal 5");
        PlayHand();
        var started = Record<HandAnimationStartedEvent>();
        var passed = Record<RoundPassedEvent>();
        // A second PlayHand click right after the hand must neither start a hand nor pass a round
        // again, so days stay at 374.
        Run("click PlayHand");
        WaitUntil(() => State.CurrentRound == 2, 5f);
        WaitForRoll();
        EngineLoop.Run(5f);

        Assert.Empty(started);
        Assert.Empty(passed);
        Assert.Equal(365 + 9, State.DaysRemaining);
        Assert.Equal("2", Text("JokerSlot0/CooldownText"));
    }

    [Fact]
    public void TutorialHolds_PauseTheScoringPhases()
    {
        var rolls = Record<DiceRolledEvent>();
        Run("click ClassicMode", "wait 4", "tap", "wait 3", "tap", "click Confirm");
        // Joker slots 0 to 4 are emptied so that no joker alters the scores checked below.
        for (int i = 0; i < 5; i++) State.ClearJoker(i);
        WaitUntil(() => rolls.Count > 0);
        WaitIdle();

        var basePhase = Record<HandBasePhaseCompletedEvent>();
        var critsPhase = Record<HandCritsPhaseCompletedEvent>();
        var finalShown = Record<HandFinalScoreShownEvent>();
        var limit = Record<HandLimitDeductedEvent>();
        Run("click PlayHand");
        WaitUntil(() => basePhase.Count > 0);
        Assert.Equal("15", Text("Hud/Score"));   // 1 + 3 + 1 + 4 + 6

        // Held on the combos until the tutorial has explained them
        Assert.True(TutorialController.HoldCombosPhase);
        // Two seconds of engine time while held must not reach the crits phase.
        EngineLoop.Run(2f);
        Assert.Empty(critsPhase);
        Assert.Equal("15", Text("Hud/Score"));
        WaitUntil(() => critsPhase.Count > 0);
        Assert.Equal("25", Text("Hud/Score"));   // + the pair's 10
        Assert.Equal("x3", Text("Hud/Multiplier"));

        // Held on the final, then the limit, while the tutorial points at each field
        Assert.True(TutorialController.HoldFinalPhase);
        EngineLoop.Run(2f);
        Assert.Empty(finalShown);
        WaitUntil(() => finalShown.Count > 0);
        Assert.Equal("75", Text("Hud/Final"));
        Assert.True(TutorialController.HoldLimitPhase);
        EngineLoop.Run(2f);
        Assert.Empty(limit);
        WaitUntil(() => State.CurrentRound == 2);
        // 75 covers the limit of 57, so the round passes and the usual 9 days are added.
        Assert.Equal(365 + 9, State.DaysRemaining);
    }

    [Theory]
    [InlineData(1f, "33", "132", 365 + 9)]        // risk won: +10 points
    [InlineData(0f, "23", "92", 365 - 10 + 9)]    // risk lost: -10 days
    public void CritsAndRisk_ChangeTheScore(float riskWinChance, string score, string final, int days)
    {
        // A crit chance of 1 makes the lucky 6 crit every time, so 23 x 2 becomes 23 x 4 = 92. A
        // won risk adds 10 points, giving 33 x 4 = 132. A lost risk costs 10 days, and 92 still
        // passes for +9.
        State.symbolConfig.entries[Face(CharacterConfig.FaceType.Lucky, 6)].critChance = 1f;
        Run($"set RiskSystem winChance {riskWinChance}");
        StartPlainRun("Lucky 6", "Normal 1", "Normal 2", "Normal 4", "Risk 5");
        PlayHand();

        // Five different values: (18 + 5) x 2, the lucky 6 crits for +2 to the multiplier
        Assert.Equal(score, Text("Hud/Score"));
        Assert.Equal("x4", Text("Hud/Multiplier"));
        Assert.Equal(final, Text("Hud/Final"));
        Assert.Equal(days, State.DaysRemaining);
    }
}
