using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Defines;
using UnityEngine;

[XmlRoot("cardDeck")]
public class CardDeck
{
    public static bool isLoaded = false;
    public static CardDeck fullCardDeck = null; // contains every card

    // don't destroy cards as they are referenced in the history system
    [XmlArray("cards")]
    [XmlArrayItem("card")]
    public List<Card> cards = new List<Card>();
    private Dictionary<string, Card> cardByUID = new Dictionary<string, Card>();

    /// <summary>
    /// Load(resourcePath) - convert the XML to Card and CardDeck objects (CardDeck only used for saving/loading)
    /// Created so that GameController.Awake can setup the card deck after the variables in GameController are defined
    /// </summary>
    public static void Load(GameController gc, string resourcePath)
    {
        TextAsset _xml = (TextAsset)Resources.Load(resourcePath, typeof(TextAsset));
        if (_xml == null)
        {
            Debug.LogError("Could not load text asset " + resourcePath);
            return;
        }

        // hacky hack to process xml - but this is what the docs say to do, so...
        XmlDocument doc = new XmlDocument();
        // Clearing the resolver stops the parser from fetching external DTDs or entities named in
        // the XML.
        doc.XmlResolver = null;
        doc.Load(new StringReader(_xml.text));

        XmlSerializer serializer = new XmlSerializer(typeof(CardDeck));
        StringReader reader = new StringReader(_xml.ToString());
        XmlTextReader textReader = new XmlTextReader(reader);
        textReader.XmlResolver = null;
        fullCardDeck = serializer.Deserialize(textReader) as CardDeck;
        textReader.Close();
        reader.Close();
        fullCardDeck.Setup(gc);
        // Only set after Setup finishes; if the asset is missing, isLoaded and fullCardDeck keep
        // their earlier values.
        isLoaded = true;
    }

    public void Setup(GameController gc)
    {
        // Cleared first so Setup can run again on the same deck without duplicate-key errors.
        cardByUID.Clear();
        for (int cardIndex = 0; cardIndex < cards.Count; ++cardIndex)
        {
            // Dictionary.Add throws on a repeated uid, so every card uid in the XML must be
            // unique.
            cardByUID.Add(cards[cardIndex].uid, cards[cardIndex]);
            cards[cardIndex].Setup(gc);
        }
    }

    public void Add(Card c)
    {
        cards.Add(c);
        // The list and the uid index must stay in step; uids must be unique here too.
        cardByUID.Add(c.uid, c);
    }

    public Card Remove(int index)
    {
        Card c = cards[index];
        cards.RemoveAt(index);
        cardByUID.Remove(c.uid);
        return c;
    }

    public Card GetCardByUID(string uid)
    {
        // Throws KeyNotFoundException for a uid not in this deck.
        return cardByUID[uid];
    }
}
