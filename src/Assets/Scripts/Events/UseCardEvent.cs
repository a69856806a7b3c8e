/// <summary>
/// Records a faction playing a card and shows the card's type and the card's own ToString. "
/// (Truce)" is appended when isTruce is set.
/// </summary>
public class UseCardEvent : BaseEvent
{
    public Card card;

    public UseCardEvent(Defines.Faction sourceFaction, Card card) : base(sourceFaction)
    {
        this.card = card;
    }

    public override string ToString()
    {
        string text = GetColoredFactionName(sourceFaction) + " used " + card.type.ToString().ToWords() + " card '" + card + "'";
        if (card.isTruce)
        {
            text += " (Truce)";
        }
        return text;
    }

}
