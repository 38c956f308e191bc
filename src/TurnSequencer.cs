/*
 * Step counts come from a per-round plan plus a random offset within ±spread; where the plan has
 * no entry for the round, as with Susie's empty default plan, a roll from min to max decides.
 */
using UnityEngine;

public class TurnSequencer : MonoBehaviour
{
    [Header("План шагов по раундам (1-12)")]
    public int[] susiePlan = new int[0];
    public int[] henryPlan = { 3, 4, 2, 5, 3, 6, 4, 3, 5, 4, 6, 5 };
    public int[] stegPlan = { 2, 5, 4, 3, 6, 2, 5, 4, 6, 3, 5, 6 };

    [Header("Разброс")]
    public int spread = 1;

    // 0 Susie, 1 Henry, 2 Steg.
    public int GetSteps(int round, int playerIndex, int min, int max)
    {
        int[] plan = (playerIndex == 0) ? susiePlan : (playerIndex == 1) ? henryPlan : stegPlan;
        // Without a plan for this round the dice decide.
        if (round < 1 || round > plan.Length) return Random.Range(min, max + 1);
        // Henry in round 3: plan value 2 plus -1, 0 or 1 gives 1, 2 or 3.
        return plan[round - 1] + Random.Range(-spread, spread + 1);
    }
}
