/*
 * Static lookup tables, filled once by the static constructor, giving how many dice each unit type
 * may roll and the six faces on each type's die.
 */
using System.Collections.Generic;
using UnityEngine;
using Defines;

public class Dice
{
    /// <summary>
    /// Militia types get 3; every other listed type gets 2.
    /// </summary>
    public static Dictionary<UnitType, int> maxDiceByUnitType = new Dictionary<UnitType, int>();
    /// <summary>
    /// Each array lists all six faces of that type's die.
    /// </summary>
    public static Dictionary<UnitType, DiceSide[]> diceValueLookupByUnitType = new Dictionary<UnitType, DiceSide[]>();

    static Dice()
    {
        maxDiceByUnitType[UnitType.BritishRegulars] = 2;
        maxDiceByUnitType[UnitType.LoyalistMilitia] = 3;
        maxDiceByUnitType[UnitType.ContinentalArmy] = 2;
        maxDiceByUnitType[UnitType.PatriotMilitia] = 3;
        maxDiceByUnitType[UnitType.Hessians] = 2;
        maxDiceByUnitType[UnitType.French] = 2;
        maxDiceByUnitType[UnitType.NativeAmericans] = 2;

        // Three hits and three command decisions, with no flee face.
        diceValueLookupByUnitType[UnitType.BritishRegulars] = new DiceSide[]
        {
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision
        };

        // Two of each face.
        diceValueLookupByUnitType[UnitType.LoyalistMilitia] = new DiceSide[]
        {
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Flee,
            DiceSide.Flee,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision
        };

        // Three hits, one flee and two command decisions.
        diceValueLookupByUnitType[UnitType.ContinentalArmy] = new DiceSide[]
        {
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Flee,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision
        };

        // Same faces as LoyalistMilitia.
        diceValueLookupByUnitType[UnitType.PatriotMilitia] = new DiceSide[]
        {
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Flee,
            DiceSide.Flee,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision
        };

        // Same faces as ContinentalArmy.
        diceValueLookupByUnitType[UnitType.Hessians] = new DiceSide[]
        {
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Flee,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision
        };

        // Same faces as BritishRegulars.
        diceValueLookupByUnitType[UnitType.French] = new DiceSide[]
        {
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision
        };

        // Two hits, one flee and three command decisions.
        diceValueLookupByUnitType[UnitType.NativeAmericans] = new DiceSide[]
        {
            DiceSide.Hit,
            DiceSide.Hit,
            DiceSide.Flee,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision,
            DiceSide.CommandDecision
        };
    }
}
