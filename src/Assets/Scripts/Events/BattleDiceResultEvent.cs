/*
 * Records one side's dice roll as a list of results. It renders the side name followed by each die
 * face, coloured by that result's unit type and separated by commas.
 */
using System.Collections.Generic;

public class BattleDiceResultEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public List<DiceResult> diceResults;

    public BattleDiceResultEvent() { }
    public BattleDiceResultEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, List<DiceResult> diceResults) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.diceResults = diceResults;
    }

    public override string ToString()
    {
        string str = GetColoredSideName(sourceSide) + " rolled ";
        for (int i = 0; i < diceResults.Count; i++)
        {
            DiceResult dr = diceResults[i];
            str += GetColoredUnitTypeString(dr.unitType, dr.diceSide.ToString().ToWords()) + ", ";
        }
        // Trims the trailing comma and space left by the loop, so "X rolled A, B, " becomes "X
        // rolled A, B".
        str = str.Substring(0, str.Length - 2);
        return str;
    }

}
