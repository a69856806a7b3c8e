/// <summary>
/// Records a fleeing unit of one type being replaced by another type in a map area. Unlike the
/// other Battle events here it stores no side, so the sentence is coloured by the source faction
/// instead.
/// </summary>
public class BattleFleeingUnitReplacedEvent : BaseEvent
{
    public Defines.UnitType sourceUnitType;
    public Defines.UnitType targetUnitType;
    public MapArea mapArea;

    public BattleFleeingUnitReplacedEvent(Defines.Faction sourceFaction, Defines.UnitType sourceUnitType, Defines.UnitType targetUnitType, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceUnitType = sourceUnitType;
        this.targetUnitType = targetUnitType;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " unit " + GetColoredUnitTypeName(sourceUnitType) + " that was fleeing was replaced by " + GetColoredUnitTypeName(targetUnitType) + " in " + mapArea.ToString().ToWords();

    }

}
