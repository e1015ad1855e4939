/*
 * Each RiskCheckEvent gets one independent random draw, and the outcome is republished with the
 * same dice index and stakes; no state carries over between checks.
 */
using UnityEngine;

/// <summary>
/// Обрабатывает активацию Риск-костей в момент ROLLING.
/// Слушает RiskCheckEvent → бросает результат → публикует RiskResolvedEvent.
/// </summary>
public class RiskSystem : MonoBehaviour
{
    [Tooltip("Шанс выигрыша (0.5 = честные 50/50)")]
    [Range(0f, 1f)]
    public float winChance = 0.5f;

    private void OnEnable()
    {
        EventBus.Subscribe<RiskCheckEvent>(OnRiskCheck);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<RiskCheckEvent>(OnRiskCheck);
    }

    private void OnRiskCheck(RiskCheckEvent e)
    {
        // winChance 0 never wins; with 0.3, a draw of 0.25 wins and 0.31 loses.
        bool  won  = Random.value < winChance;

        Debug.Log($"[RiskSystem] Кость {e.DiceIndex} | " +
                  $"{(won ? $"✅ ВЫИГРЫШ +{e.WinPoints} очков" : $"❌ ПОТЕРЯ −{e.LoseDays} дней")}");

        // This handler applies neither points nor days; it only reports them.
        EventBus.Publish(new RiskResolvedEvent
        {
            DiceIndex = e.DiceIndex,
            Won       = won,
            WinPoints = e.WinPoints,
            LoseDays  = e.LoseDays
        });
    }
}
