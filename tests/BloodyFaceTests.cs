/*
 * Plays one hand of five fixed faces while recording DayRestoredEvent. A bloody 3 paired with a
 * normal 3 gives back its configured daysToRestore once, from die 0. A lone bloody 3 gives nothing
 * back.
 */
using System.Linq;
using Xunit;

public class BloodyFaceTests : SceneTest
{
    [Fact]
    public void ABloodyFaceInAPair_GivesBackItsDays()
    {
        StartPlainRun("Bloody 3", "Normal 3", "Normal 1", "Normal 5", "Normal 6");
        var restored = Record<DayRestoredEvent>();
        PlayHand();
        var e = Assert.Single(restored);
        Assert.Equal(0, e.SourceDiceIndex);
        Assert.Equal(State.symbolConfig.entries[Face(CharacterConfig.FaceType.Bloody, 3)].daysToRestore, e.DaysRestored);
    }

    [Fact]
    public void ABloodyFaceOutsideAnyCombination_GivesNothing()
    {
        StartPlainRun("Bloody 3", "Normal 1", "Normal 1", "Normal 5", "Normal 6");
        var restored = Record<DayRestoredEvent>();
        PlayHand();
        Assert.Empty(restored);
    }

    [Fact]
    public void ABloodyLuckyCombination_GivesItsDaysOnlyThroughItsCritReel()
    {
        StartPlainRun("Bloody 6", "Lucky 6", "Normal 1", "Normal 2", "Normal 4");
        var restored = Record<DayRestoredEvent>();
        PlayHand();
        // The bloody 6 pairs with the lucky 6, and the single restore reports source index -1
        // rather than a die index.
        Assert.Equal(-1, Assert.Single(restored).SourceDiceIndex);
    }
}
