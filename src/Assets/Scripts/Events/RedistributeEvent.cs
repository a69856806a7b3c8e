/*
 * Records a change to a unit type's count in a map area during redistribution. The sign of count
 * gives the direction of the change.
 */
using System;

public class RedistributeEvent : BaseEvent
{
    public Defines.UnitType unitType;
    public int count;
    public MapArea mapArea;

    public RedistributeEvent(Defines.Faction sourceFaction, Defines.UnitType unitType, int count, MapArea mapArea) : base(sourceFaction)
    {
        this.unitType = unitType;
        this.count = count;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        // Zero counts as removal, so count 0 reads "removed 0 x ... from" and count -3 reads
        // "removed 3 x ... from".
        string act = count > 0 ? "added" : "removed";
        string dir = count > 0 ? "to" : "from";
        return GetColoredFactionName(sourceFaction) + " " + act + " " + System.Math.Abs(count) + " x " + GetColoredUnitTypeName(unitType) + " " + dir + " " + mapArea.ToString().ToWords() + " (Redistributed)";
    }

}
