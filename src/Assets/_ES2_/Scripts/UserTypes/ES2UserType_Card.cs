/// <summary>
/// Persists a card as its uid string alone; Read creates an empty Card and fills only uid, which
/// the CardDeck and Player loaders then use to fetch the full card.
/// </summary>
public class ES2UserType_Card : ES2Type
{
	public ES2UserType_Card() : base(typeof(Card)){ }

	public override void Write(object obj, ES2Writer writer)
	{
		Card instance = (Card)obj;
		writer.Write(instance.uid);
	}

	public override object Read(ES2Reader reader)
	{
		Card instance = new Card();
		Read(reader, instance);
		return instance;
	}

	public override void Read(ES2Reader reader, object c)
	{        
		Card instance = (Card)c;
		instance.uid = reader.Read<string>();
	}
}
