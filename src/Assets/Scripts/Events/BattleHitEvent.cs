/// <summary>
/// Records one side applying a hit to a unit type in a map area. The result is a sentence with the
/// side and the unit type each in its own colour.
/// </summary>
public class BattleHitEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public Defines.UnitType unitType;
    public MapArea mapArea;

    public BattleHitEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, Defines.UnitType unitType, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.unitType = unitType;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        return GetColoredSideName(sourceSide) + " applied hit to " + GetColoredUnitTypeName(unitType) + " in " + mapArea.ToString().ToWords();
    }

}
