/// <summary>
/// Records a faction replacing a unit of one type with another type in a map area. Both unit types
/// are coloured from the unit-type table and the faction from the faction table.
/// </summary>
public class UnitReplacedEvent : BaseEvent
{
    public Defines.UnitType sourceUnitType;
    public Defines.UnitType targetUnitType;
    public MapArea mapArea;

    public UnitReplacedEvent(Defines.Faction sourceFaction, Defines.UnitType sourceUnitType, Defines.UnitType targetUnitType, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceUnitType = sourceUnitType;
        this.targetUnitType = targetUnitType;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " replaced " + GetColoredUnitTypeName(sourceUnitType) + " with " + GetColoredUnitTypeName(targetUnitType) + " in " + mapArea.ToString().ToWords();
    }

}
