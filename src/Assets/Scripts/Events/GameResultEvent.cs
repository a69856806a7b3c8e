/// <summary>
/// Records the final American and British scores and renders them on one line. Each score follows
/// its side's coloured name, with American first and British second.
/// </summary>
public class GameResultEvent : BaseEvent
{
    public int americanScore;
    public int britishScore;

    public GameResultEvent(Defines.Faction sourceFaction, int americanScore, int britishScore) : base(sourceFaction)
    {
        this.americanScore = americanScore;
        this.britishScore = britishScore;
    }

    public override string ToString()
    {
        return "Final score was " + GetColoredSideName(Defines.Side.American) + " " + americanScore + ", " + GetColoredSideName(Defines.Side.British) + " " + britishScore;
    }

}
