/// <summary>
/// Records which side won the battle in a map area. The winner is coloured by side, and the stored
/// faction does not appear in the text.
/// </summary>
public class BattleResultEvent : BaseEvent
{
    public Defines.Side winningSide;
    public MapArea mapArea;

    public BattleResultEvent(Defines.Faction sourceFaction, Defines.Side winningSide, MapArea mapArea) : base(sourceFaction)
    {
        this.winningSide = winningSide;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        return GetColoredSideName(winningSide) + " side were victorious in " + mapArea.ToString().ToWords();
    }

}
