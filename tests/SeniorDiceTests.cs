/*
 * Tests for the senior dice placed in joker slots. Each test subscribes recorders for the events
 * it checks, starts a run with forced reel faces and one senior die through the SceneTest helpers,
 * then plays hands. It asserts on reel faces, event payloads, HUD and slot texts, and the days
 * count. Some tests edit crit chances or starting days on the config before the run starts, so
 * those values apply from the first roll.
 */
using System.Linq;
using Xunit;
using static CharacterConfig.FaceType;

public class SeniorDiceTests : SceneTest
{
    /// <summary>
    /// Maps a face index to its dice value. This lets face checks compare values such as 1 to 6
    /// instead of config indices.
    /// </summary>
    int Value(int face) => State.symbolConfig.entries[face].diceValue;

    [Fact]
    public void Ogranka_SortsTheRoll_ThenCoolsDownForThreeHands()
    {
        // Recorders are subscribed before StartRunWith, so events from the first roll are captured
        // too.
        var used = Record<SeniorDieUsedEvent>();
        var cooldowns = Record<SeniorDieCooldownChangedEvent>();
        StartRunWith(new[] { "ogranka" }, "Normal 5", "Normal 3", "Normal 1", "Normal 6", "Normal 2");

        Assert.Equal(new[] { 1, 2, 3, 5, 6 }, ReelFaces().Select(Value));
        Assert.Equal("ogranka", Assert.Single(used).DieId);
        // The first cooldown event shows the die ready, and the last shows three hands left after
        // it acted on the first roll.
        Assert.True(cooldowns.First().Ready);
        Assert.Equal(3, cooldowns.Last().HandsRemaining);
        Assert.Equal("3", Text("JokerSlot0/CooldownText"));
        Assert.True(Scene.JokerSlots[0].cooldownOverlay.activeSelf);

        // One hand counted off per hand played; on cooldown it does not act on the next roll
        PlayHand();
        Assert.Equal("2", Text("JokerSlot0/CooldownText"));
        WaitForRoll();
        Assert.Single(used);
        PlayHand();
        WaitForRoll();
        PlayHand();
        // After the third hand the countdown reaches ready and the overlay hides, so the following
        // roll triggers a second use.
        Assert.True(cooldowns.Last().Ready);
        Assert.False(Scene.JokerSlots[0].cooldownOverlay.activeSelf);
        WaitForRoll();
        Assert.Equal(2, used.Count);
    }

    [Fact]
    public void Dvoinik_CopiesThePairOntoAFreeNeighbour()
    {
        var used = Record<SeniorDieUsedEvent>();
        StartRunWith(new[] { "dvoinik" }, "Normal 3", "Normal 3", "Normal 1", "Normal 5", "Normal 6");
        // The forced 3, 3, 1, 5, 6 becomes 3, 3, 3, 5, 6. The 1 next to the pair takes its value,
        // while the 5 and 6 are left alone.
        Assert.Equal(new[] { 3, 3, 3, 5, 6 }, ReelFaces().Select(Value));
        Assert.Single(used);
        Assert.Equal("2", Text("JokerSlot0/CooldownText"));
    }

    [Fact]
    public void Ukus_TurnsTheBloodyDiesNeighbourBloody()
    {
        var upgraded = Record<FaceUpgradedEvent>();
        StartRunWith(new[] { "ukus" }, "Bloody 2", "Normal 4", "Normal 1", "Normal 5", "Normal 6");
        // Reel 1, next to the Bloody 2 on reel 0, keeps its value 4 but becomes the Bloody face.
        Assert.Equal(Face(Bloody, 4), ReelFaces()[1]);
        var e = Assert.Single(upgraded);
        Assert.Equal(1, e.DiceIndex);
        Assert.Equal(FaceUpgradedEvent.UpgradeType.Bloody, e.Type);
    }

    [Fact]
    public void RerollMissedCrits_RespinsAMissOnce()
    {
        // A crit chance of zero makes the Lucky 6 always miss. Any second crit spin therefore
        // comes from the senior die's respin.
        State.symbolConfig.entries[Face(Lucky, 6)].critChance = 0f;
        var used = Record<SeniorDieUsedEvent>();
        var spins = Record<CritSpinStartedEvent>();
        StartRunWith(new[] { "reroll_crits" }, "Lucky 6", "Normal 1", "Normal 2", "Normal 4", "Normal 5");
        PlayHand();
        Assert.True(spins.Count > 1);
        Assert.Equal("reroll_crits", Assert.Single(used).DieId);
    }

    [Fact]
    public void Compensation_RaisesTheCritChanceAfterAHandWithoutCrits_AndACritResetsIt()
    {
        int lucky = Face(Lucky, 6);
        State.symbolConfig.entries[lucky].critChance = 0f;
        StartRunWith(new[] { "compensation" }, "Lucky 6", "Normal 1", "Normal 2", "Normal 4", "Normal 5");
        PlayHand();
        // Compared to three decimal places. The slot text shows the same bonus as a percentage.
        Assert.Equal(0.05f, State.critPityBonus, 3);
        Assert.Equal("+5%", Text("JokerSlot0/CooldownText"));

        // A certain crit on the next hand should reset the bonus and remove the slot's text
        // object.
        State.symbolConfig.entries[lucky].critChance = 1f;
        WaitForRoll();
        PlayHand();
        Assert.Equal(0f, State.critPityBonus);
        Assert.Null(Host.Find("JokerSlot0/CooldownText"));
    }

    [Fact]
    public void LuckyCascade_AddsItsBonusForTwoCrits()
    {
        // Both Lucky faces always crit, so the hand gets exactly the two crits the cascade needs.
        State.symbolConfig.entries[Face(Lucky, 6)].critChance = 1f;
        State.symbolConfig.entries[Face(Lucky, 5)].critChance = 1f;
        StartRunWith(new[] { "lucky_cascade" }, "Lucky 6", "Lucky 5", "Normal 1", "Normal 2", "Normal 4");
        PlayHand();
        Assert.Equal("x6", Text("Hud/Multiplier"));
        Assert.Equal("148", Text("Hud/Final"));   // (18 + 5) x 6 + 10
    }

    [Fact]
    public void FinalTouch_AddsScoreAndDaysForAStraight()
    {
        StartRunWith(new[] { "final_touch" }, "Normal 2", "Normal 3", "Normal 4", "Normal 5", "Normal 6");
        PlayHand();
        Assert.Equal("608", Text("Hud/Final"));   // (20 + 30) x 12 + 8
        Assert.Equal(365 + 8 + 9, State.DaysRemaining);
    }

    [Fact]
    public void Loner_GivesADayForExactlyOneBloodyFace()
    {
        var restored = Record<DayRestoredEvent>();
        StartRunWith(new[] { "odinochka" }, "Bloody 3", "Normal 1", "Normal 1", "Normal 5", "Normal 6");
        PlayHand();
        var e = Assert.Single(restored);
        // The restored day comes from reel 0, which holds the only Bloody face.
        Assert.Equal((1, 0), (e.DaysRestored, e.SourceDiceIndex));
    }

    [Fact]
    public void Rebirth_GivesDaysOnceARun_WhenTheyFallBelowItsThreshold()
    {
        // Ten starting days let the first hand's cost push days below the rebirth threshold.
        Scene.Menu.characterConfig.entries[0].startingDays = 10;
        var depleted = Record<DaysDepletedEvent>();
        StartRunWith(new[] { "pererozhdenie" }, "Normal 1", "Normal 2", "Normal 3", "Normal 5", "Normal 6");
        PlayHand();   // 44 against 57: 10 - 13 + 10
        Assert.Equal(7, State.DaysRemaining);
        Assert.Empty(depleted);

        WaitUntil(() => State.CurrentRound == 2);
        WaitForRoll();
        // Clicked directly, with no wait for the hand animation; the test waits for the depletion
        // event instead.
        Run("click PlayHand");   // 44 against 76: no second rebirth
        WaitUntil(() => depleted.Count > 0);
        Assert.Equal(0, State.DaysRemaining);
    }
}
