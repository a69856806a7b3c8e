/// <summary>
/// Records that one side gets a free attack roll in a map area. Only the side name is coloured, and
/// the area is plain text.
/// </summary>
public class BattleFreeAttackEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public MapArea mapArea;

    public BattleFreeAttackEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        return GetColoredSideName(sourceSide) + " get a Free Attack Roll in " + mapArea.ToString().ToWords();
    }

}
