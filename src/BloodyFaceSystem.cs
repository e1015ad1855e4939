using UnityEngine;

/// <summary>
/// Кровавые грани: после броска собирает кости, попавшие в комбинации,
/// и после PlayHandEvent проверяет выпавшие кровавые грани. При крите
/// кровавой удачи публикует восстановление дней.
/// </summary>
public class BloodyFaceSystem : MonoBehaviour
{
    private bool waitingForPlayHand;
    private Coroutine checkCoroutine;
    private System.Collections.Generic.HashSet<int> bloodyLuckyDice = new System.Collections.Generic.HashSet<int>();
    private System.Collections.Generic.HashSet<int> diceInCombination = new System.Collections.Generic.HashSet<int>();

    void OnEnable()
    {
        EventBus.Subscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Subscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Subscribe<BloodyLuckyCritResolvedEvent>(OnBloodyLuckyCritResolved);
        EventBus.Subscribe<PlayHandEvent>(OnPlayHand);
    }

    void OnDisable()
    {
        EventBus.Unsubscribe<DiceRolledEvent>(OnDiceRolled);
        EventBus.Unsubscribe<CombinationFoundEvent>(OnCombinationFound);
        EventBus.Unsubscribe<BloodyLuckyCritResolvedEvent>(OnBloodyLuckyCritResolved);
        EventBus.Unsubscribe<PlayHandEvent>(OnPlayHand);
    }

    void OnDiceRolled(DiceRolledEvent e)
    {
        // Each roll clears the previous hand's sets, so combination events must arrive after
        // DiceRolledEvent to count.
        diceInCombination.Clear();
        bloodyLuckyDice.Clear();
        waitingForPlayHand = true;
        // Each roll replaces the check of the previous roll, so only the played roll gives days.
        if (checkCoroutine != null) StopCoroutine(checkCoroutine);
        checkCoroutine = StartCoroutine(CheckBloodyFaces(e.FaceIndices));
    }

    void OnPlayHand(PlayHandEvent e)
    {
        waitingForPlayHand = false;
    }

    void OnCombinationFound(CombinationFoundEvent e)
    {
        foreach (int i in e.DiceIndices)
        {
            diceInCombination.Add(i);
        }

        if (e.Type == CombinationFoundEvent.CombinationType.BloodyLuckyCombo)
        {
            foreach (int i in e.DiceIndices)
            {
                bloodyLuckyDice.Add(i);
            }
        }
    }

    System.Collections.IEnumerator CheckBloodyFaces(int[] faces)
    {
        // Ждём конца кадра, затем — розыгрыша руки (PlayHandEvent).
        yield return new WaitForEndOfFrame();

        yield return new WaitUntil(() => !waitingForPlayHand);

        if (GameStateManager.Instance.symbolConfig == null) yield break;

        for (int i = 0; i < faces.Length; i++)
        {
            // faces[i] must be a valid index into entries; otherwise this throws inside the
            // coroutine.
            var entry = GameStateManager.Instance.symbolConfig.entries[faces[i]];
            // Index i is the die's position in the roll and is matched against the indices carried
            // by the combination event.
            bool isInCombination = diceInCombination.Contains(i);
            // A die of a bloody-lucky combination gets its days through its crit reel instead.
            if (entry.isBloody && isInCombination && !bloodyLuckyDice.Contains(i))
                EventBus.Publish(new DayRestoredEvent { DaysRestored = entry.daysToRestore, DaysRemaining = 0, SourceDiceIndex = i });
        }
    }

    private void OnBloodyLuckyCritResolved(BloodyLuckyCritResolvedEvent e)
    {
        // The restored amount is the base days times the multiplier, for example 2 days × 3 = 6.
        int restored = e.DaysToRestore * e.CritMultiplier;
        Debug.Log($"[OnBloodyLuckyCritResolved] days={restored} DaysRemaining before={GameStateManager.Instance?.DaysRemaining}");
        EventBus.Publish(new DayRestoredEvent { DaysRestored = restored, DaysRemaining = 0, SourceDiceIndex = e.BloodyDiceIndex });
    }
}
