/*
 * Exercises the slot reels in the shared scene fixture. One test rerolls a plain run and needs the
 * machine to stop spinning within ten seconds; the other builds a lone four-cell reel and steps
 * 120 frames of its spin.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ReelTests : SceneTest
{
    [Fact]
    public void ARoll_SettlesSoonAfterItsReelsAreStopped()
    {
        StartPlainRun();
        Run("click Reroll");
        WaitUntil(() => !Scene.SlotMachine.IsSpinning, 10f);
    }

    [Fact]
    public void AReelOfFourVisibleCells_KeepsItsWindowCoveredWhileSpinning()
    {
        var reel = new GameObject("TallReel", typeof(RectTransform)).AddComponent<SlotReel>();
        reel.symbols = State.symbolConfig.GetSprites();
        reel.visibleCells = 4;
        reel.Build();
        // Filters by the Cell_ name because GetComponentsInChildren also returns the holder's own
        // RectTransform.
        var cells = reel.transform.GetChild(0).GetComponentsInChildren<RectTransform>().Where(t => t.name.StartsWith("Cell_")).ToArray();
        reel.StartSpin();
        for (int frame = 0; frame < 120; frame++)
        {
            EngineLoop.Frame();
            Assert.True(cells.Max(c => c.anchoredPosition.y) >= 0f, "a gap at the top of the window");
        }
    }
}
