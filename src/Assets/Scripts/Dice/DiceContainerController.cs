/*
 * Rolls every die under diceHolder, then polls each frame until all have settled. It then collects
 * one result per die and passes a cloned list to the battle phase's RollDiceDone coroutine. If the
 * dice have not settled within 10 seconds, all of them are rolled again.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiceContainerController : MonoBehaviour
{
    public GameObject diceHolder;

    public void RollDice()
    {
        awaitingDiceResult = true;
        foreach (Transform child in diceHolder.transform)
        {
            DiceController diceController = child.gameObject.GetComponent<DiceController>();
            diceController.Roll();
        }
        rollStartTime = Time.time;
        awaitingDiceResult = true;
    }

    private bool awaitingDiceResult = false;
    private float rollStartTime;
    /// <summary>
    /// Seconds before an unsettled roll is restarted.
    /// </summary>
    private float diceMaxRollTime = 10;

    void Update()
    {
        if (awaitingDiceResult)
        {
            // A timeout re-rolls every die, not only the unsettled ones, and restarts the timer.
            if (Time.time - rollStartTime >= diceMaxRollTime)
            {
                RollDice();
            }
            else
            {
                bool allSettled = true;
                foreach (Transform child in diceHolder.transform)
                {
                    DiceController diceController = child.gameObject.GetComponent<DiceController>();
                    if (diceController.IsRolling())
                    {
                        allSettled = false;
                    }
                }
                // Cleared before calculating, so the result is reported only once per roll.
                if (allSettled)
                {
                    awaitingDiceResult = false;
                    CalculateDiceResult();
                }
            }
        }
    }

    public void CalculateDiceResult()
    {
        List<DiceResult> diceResultList = new List<DiceResult>();

        foreach (Transform child in diceHolder.transform)
        {
            DiceController diceController = child.gameObject.GetComponent<DiceController>();
            DiceResult diceResult = new DiceResult(diceController.unitType, diceController.GetValue());
            diceResultList.Add(diceResult);
        }

        // The battle phase is fetched by key directly, not through the current phase, and it
        // receives a copy of the list.
        StartCoroutine(((BattlePhase) GameState.currentGameState.phaseLookup[Defines.Phase.Battle]).RollDiceDone(ObjectCopier.Clone<List<DiceResult>>(diceResultList)));
    }
}
