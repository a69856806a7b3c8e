/// <summary>
/// Records one side moving a unit type from one map area to another through a Command Decision. It
/// renders this as a sentence with the side and unit type in their colours, while both area names
/// are printed as plain text via ToWords.
/// </summary>
public class BattleCommandDecisionEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public Defines.UnitType unitType;
    public MapArea sourceMapArea;
    public MapArea targetMapArea;

    public BattleCommandDecisionEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, Defines.UnitType unitType, MapArea sourceMapArea, MapArea targetMapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.unitType = unitType;
        this.sourceMapArea = sourceMapArea;
        this.targetMapArea = targetMapArea;
    }

    public override string ToString()
    {
        return GetColoredSideName(sourceSide) + " used Comnand Decision to move " + GetColoredUnitTypeName(unitType) + " from " + sourceMapArea.ToString().ToWords() + " to " + targetMapArea.ToString().ToWords();
    }

}
