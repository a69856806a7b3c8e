/// <summary>
/// Saves a used-card event as the faction and the card's uid only. Read looks the uid up in
/// CardDeck.fullCardDeck, and the event is built with whatever card that lookup returns.
/// </summary>
public class ES2UserType_UseCardEvent : ES2Type
{
    public ES2UserType_UseCardEvent() : base(typeof(UseCardEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        UseCardEvent instance = (UseCardEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.card.uid);
    }

    public override object Read(ES2Reader reader)
    {
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        string cardUID = reader.Read<string>();
        Card card = CardDeck.fullCardDeck.GetCardByUID(cardUID);
        return new UseCardEvent(sourceFaction, card);
    }

}
