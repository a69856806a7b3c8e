/// <summary>
/// Records a battle started in a map area between a source and a target side. The text shows the
/// initiating faction and the area, but not either side.
/// </summary>
public class BattleEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public Defines.Side targetSide;
    public MapArea mapArea;

    public BattleEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, Defines.Side targetSide, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.targetSide = targetSide;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " inititated a battle in " + mapArea.ToString().ToWords();
    }
}
