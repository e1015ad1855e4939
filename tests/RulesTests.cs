/*
 * Checks the game's rules through the scene's real components by publishing events on EventBus and
 * recording what the handlers publish back. The tests cover a throwing handler, reroll day costs
 * and refusals, the per-face copy cap in the dice pool, combination detection from a published
 * roll, forced crits and face lookup. Each test reads the recorded events right after publishing,
 * so it depends on the handlers running inside the Publish call.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static CharacterConfig.FaceType;
using Combo = CombinationFoundEvent.CombinationType;

/// <summary>The rules the jobs rest on, through the real components of the scene.</summary>
public class RulesTests : SceneTest
{
    [Fact]
    public void EventBus_LogsAThrowingHandler_AndStillReachesTheOthers()
    {
        int reached = 0;
        var errors = new System.Collections.Generic.List<string>();
        Application.LogCallback onLog = (message, _, type) => { if (type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += onLog;
        EventBus.Subscribe<ShopOpenedEvent>(_ => throw new InvalidOperationException("boom"));
        EventBus.Subscribe<ShopOpenedEvent>(_ => reached++);
        EventBus.Publish(new ShopOpenedEvent());
        // Unhooked before the asserts, so the listener is gone whether they pass or fail.
        Application.logMessageReceived -= onLog;
        // The counting handler was subscribed after the throwing one, so reaching it once shows
        // that the exception did not stop the dispatch.
        Assert.Equal(1, reached);
        Assert.Contains(errors, e => e.Contains("boom"));
    }

    [Fact]
    public void Rerolls_CostDaysAlongTheTable_AndAnUnaffordableOneIsRefused()
    {
        StartPlainRun();
        var spent = Record<DaySpentEvent>();
        for (int i = 0; i < 4; i++)
        {
            Run("click Reroll");
            WaitForRoll();
        }
        // Four rerolls cost 1, 2, 5 and 5 days, 13 in all, taken from the plain run's 365.
        Assert.Equal(new[] { 1, 2, 5, 5 }, spent.Select(e => e.DaysSpent));
        Assert.Equal(365 - 13, State.DaysRemaining);

        var executed = Record<RerollExecutedEvent>();
        // Published directly with a cost far above the 352 days left. Nothing may execute, no days
        // may be spent, and the next reroll number stays 5.
        EventBus.Publish(new RerollAttemptedEvent { RerollNumber = 5, CostInDays = 1000 });
        Assert.Empty(executed);
        Assert.Equal(365 - 13, State.DaysRemaining);
        Assert.Equal(5, State.CurrentRerollNumber);
    }

    [Fact]
    public void DicePool_HoldsAtMostThreeCopiesOfAFace_AndNothingOutsideTheConfigsIsSold()
    {
        int face = Face(Lucky, 2);
        // A fourth copy of the same face is refused, and the count stays at three.
        for (int i = 0; i < 3; i++) Assert.True(State.AddToDicePool(face));
        Assert.False(State.AddToDicePool(face));
        Assert.Equal(3, State.GetCopyCount(face));

        StartPlainRun();
        // Face index 99, index -1 and perk 99 lie outside the configs. All three calls must print
        // a result line that starts with = False, leave the 365 days untouched and buy no perk.
        Run("call GameStateManager PurchaseDice 99", "call GameStateManager PurchaseDice -1", "call GameStateManager PurchasePerk 99 Special");
        Assert.Equal(3, Output.ToString().Split('\n').Count(l => l.StartsWith("= False")));
        Assert.Equal(365, State.DaysRemaining);
        Assert.Empty(State.ownedPerks);
    }

    Combo[] CombosOf(params (CharacterConfig.FaceType type, int value)[] faces)
    {
        // Records the combinations found for one published roll and returns their types in the
        // order they were published.
        var found = Record<CombinationFoundEvent>();
        EventBus.Publish(new DiceRolledEvent { FaceIndices = faces.Select(f => Face(f.type, f.value)).ToArray() });
        return found.Select(e => e.Type).ToArray();
    }

    [Fact]
    public void FiveDifferentValues_AreARunInRollOrder_ARunOutOfIt_OrAPlainStraight()
    {
        Assert.Equal(new[] { Combo.StiristUP }, CombosOf((Normal, 2), (Normal, 3), (Normal, 4), (Normal, 5), (Normal, 6)));
        // The same five consecutive values as above, but not ascending in roll order.
        Assert.Equal(new[] { Combo.StiristDown }, CombosOf((Normal, 3), (Normal, 2), (Normal, 4), (Normal, 5), (Normal, 6)));
        // Five different values with a gap between 2 and 4, so they form no run.
        Assert.Equal(new[] { Combo.Straight }, CombosOf((Normal, 1), (Normal, 2), (Normal, 4), (Normal, 5), (Normal, 6)));
    }

    [Fact]
    public void AFullHouse_IsNotAlsoATripleAndAPair()
    {
        // Two 2s and three 5s report only the full house. Swapping one 5 for a 1 leaves two pairs
        // and nothing else.
        Assert.Equal(new[] { Combo.FullHouse }, CombosOf((Normal, 2), (Normal, 2), (Normal, 5), (Normal, 5), (Normal, 5)));
        Assert.Equal(new[] { Combo.TwoPairs }, CombosOf((Normal, 2), (Normal, 2), (Normal, 5), (Normal, 5), (Normal, 1)));
    }

    [Fact]
    public void TwoLuckyFacesOfDifferentValues_GuaranteeOneCrit()
    {
        // Both lucky faces get zero chance, so the one crit that follows can come only from the
        // LuckyPairMixed guarantee.
        State.symbolConfig.entries[Face(Lucky, 2)].critChance = 0f;
        State.symbolConfig.entries[Face(Lucky, 5)].critChance = 0f;
        Assert.Contains(Combo.LuckyPairMixed, CombosOf((Lucky, 2), (Lucky, 5), (Normal, 1), (Normal, 1), (Normal, 6)));
        var crits = Record<CritTriggeredEvent>();
        Scene.Scorer.combinationSystem.TriggerCritCheck();
        Assert.Single(crits);

        // Only as the last resort: a first miss is not forced when a later die crits by itself
        State.symbolConfig.entries[Face(Lucky, 5)].critChance = 1f;
        CombosOf((Lucky, 2), (Lucky, 5), (Normal, 1), (Normal, 1), (Normal, 6));
        crits.Clear();
        Scene.Scorer.combinationSystem.TriggerCritCheck();
        // Lucky 2 at index 0 keeps zero chance while Lucky 5 at index 1 now always crits, so the
        // single crit must belong to that die.
        Assert.Equal(1, Assert.Single(crits).DiceIndex);
    }

    [Fact]
    public void FindFaceIndex_MatchesTheKindByTheForcersRule()
    {
        var cfg = State.symbolConfig;
        var normal = cfg.entries[Face(Normal, 4)];
        // Face(Normal, 4) must resolve to a face worth 4 with none of the special flags set.
        Assert.Equal(4, normal.diceValue);
        Assert.False(normal.isLucky || normal.isBloody || normal.isSacrifice || normal.isKara || normal.isRisk);
        Assert.True(cfg.entries[Face(Risk, 4)].isRisk);
        // A value with no matching face and a null config both give -1.
        Assert.Equal(-1, CharacterConfig.FindFaceIndex(cfg, Normal, 7));
        Assert.Equal(-1, CharacterConfig.FindFaceIndex(null, Normal, 1));
        Assert.Equal(-1, State.jokerConfig.FindIndexById(""));
    }
}
