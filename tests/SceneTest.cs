using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh scene (built by the example's own scene code) and cleared prefs,
/// and plays it through the host's commands or the calls the host makes.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly GameScene Scene;
    protected readonly Host Host;
    protected readonly StringWriter Output = new StringWriter();

    protected SceneTest()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "dice-reels-tests", "playerprefs.txt");
        PlayerPrefs.DeleteAll();
        EngineLoop.Reset();
        EventBus.Clear();
        TutorialController.RunRequested = null;
        Scene = GameScene.Build();
        Host = new Host(Output);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        EventBus.Clear();
    }

    protected GameStateManager State => GameStateManager.Instance;

    protected void Run(params string[] commands)
    {
        foreach (var c in commands) Host.Execute(c);
    }

    /// <summary>Runs frames until the condition holds; fails after maxSeconds of game time.</summary>
    protected void WaitUntil(Func<bool> condition, float maxSeconds = 120f)
    {
        for (float t = 0f; !condition(); t += EngineLoop.FrameTime)
        {
            Assert.True(t < maxSeconds, "timed out");
            EngineLoop.Frame();
        }
    }

    /// <summary>Every event of that type published from now on.</summary>
    protected System.Collections.Generic.List<T> Record<T>()
    {
        var list = new System.Collections.Generic.List<T>();
        EventBus.Subscribe<T>(list.Add);
        return list;
    }

    /// <summary>Forces the next rolls' faces, as the DebugRollForcer inspector would.</summary>
    protected void Force(params string[] faces)
    {
        Run("set DebugRollForcer forceRolls true");
        for (int i = 0; i < faces.Length; i++)
        {
            var parts = faces[i].Split(' ');
            Run($"set DebugRollForcer reels[{i}].enabled true", $"set DebugRollForcer reels[{i}].kind {parts[0]}",
                $"set DebugRollForcer reels[{i}].value {parts[1]}");
        }
    }

    /// <summary>Starts a run from the menu without the intro and the tutorial, with no senior dice, up to the first roll.</summary>
    protected void StartPlainRun(params string[] faces) => StartRunWith(new string[0], faces);

    /// <summary>Same, with these senior dice put in the joker slots (as a character would) before the first roll lands.</summary>
    protected void StartRunWith(string[] dieIds, params string[] faces)
    {
        TutorialController.RunRequested = false;   // the menu's tutorial toggle, unchecked
        Force(faces);
        Run("call MainMenuUI StartRunImmediately");
        for (int i = 0; i < State.jokerSlots.Length; i++)
            State.SetJoker(i, i < dieIds.Length ? State.jokerConfig.FindIndexById(dieIds[i]) : -1);
        WaitForRoll();
    }

    /// <summary>Waits for the next roll and for the reels (and any senior die acting on them) to settle.</summary>
    protected void WaitForRoll()
    {
        var rolls = Record<DiceRolledEvent>();
        WaitUntil(() => rolls.Count > 0);
        WaitIdle();
    }

    protected void WaitIdle()
    {
        do
        {
            WaitUntil(() => !Scene.SlotMachine.IsSpinning);
            EngineLoop.Run(0.1f);
        } while (Scene.SlotMachine.IsSpinning);
    }

    protected int Face(CharacterConfig.FaceType type, int value) => CharacterConfig.FindFaceIndex(State.symbolConfig, type, value);

    protected int[] ReelFaces() => System.Array.ConvertAll(Scene.SlotMachine.reels, r => r.ResultSymbolIndex);

    /// <summary>Presses Play Hand and waits until the hand has been scored.</summary>
    protected void PlayHand()
    {
        var done = Record<HandAnimationCompletedEvent>();
        Run("click PlayHand");
        WaitUntil(() => done.Count > 0);
    }

    protected string Text(string path) => Host.Find(path).GetComponent<UnityEngine.UI.Text>().text;
}
