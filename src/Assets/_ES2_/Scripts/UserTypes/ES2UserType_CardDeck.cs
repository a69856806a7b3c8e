/// <summary>
/// Saves a deck as its list of cards. On load, each card holds only a uid and is swapped for the
/// matching card from CardDeck.fullCardDeck, so the deck ends up holding the cards that lookup
/// returns.
/// </summary>
public class ES2UserType_CardDeck : ES2Type
{
	public ES2UserType_CardDeck() : base(typeof(CardDeck)){ }

	public override void Write(object obj, ES2Writer writer)
	{
		CardDeck instance = (CardDeck)obj;
		writer.Write(instance.cards);
	}

	public override object Read(ES2Reader reader)
	{
		CardDeck instance = new CardDeck();
		Read(reader, instance);
        return instance;
	}

	public override void Read(ES2Reader reader, object c)
	{        
        CardDeck instance = (CardDeck)c;
		instance.cards = reader.ReadList<Card>();

        // Restore directly from instance list
        for (int i = 0; i < instance.cards.Count; i++)
        {
            instance.cards[i] = CardDeck.fullCardDeck.GetCardByUID(instance.cards[i].uid);
        }
	}
}
