/*
 * Saves and restores a player: the AI flag, side, faction and truce flag, then the AI details only
 * when the flag is set, then the card deck and hand. Because the AI block is conditional, Read
 * must read isAI first to know whether two more values follow. The AI object itself is not
 * rebuilt; only its type name and difficulty are kept. Cards in hand are replaced by the cards
 * from CardDeck.fullCardDeck, as in deck loading.
 */
using UnityEngine;

public class ES2UserType_Player : ES2Type
{
    public ES2UserType_Player() : base(typeof(Player)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        Player instance = (Player)obj;
        writer.Write(instance.isAI);
        writer.Write(instance.side);
        writer.Write(instance.faction);
        writer.Write(instance.truceCardPlayed);

        // A human player writes nothing here, so its record is two values shorter than an AI
        // player's.
        if (instance.isAI)
        {
            writer.Write(instance.ai.GetType().ToString());
            writer.Write(instance.ai.GetDifficulty());
        }

        writer.Write(instance.cardDeck);
        writer.Write(instance.cardsInHand);
    }

    public override object Read(ES2Reader reader)
    {
        Player instance = new Player();
        Read(reader, instance);
        return instance;
    }

    public override void Read(ES2Reader reader, object c) 
    {
        Player instance = (Player)c;
        // gc is taken from the scene before any field is read.
        instance.gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        instance.isAI = reader.Read<bool>();
        instance.side = reader.Read<Defines.Side>();
        instance.faction = reader.Read<Defines.Faction>();
        instance.truceCardPlayed = reader.Read<bool>();

        if (instance.isAI)
        {
            instance.aiType = reader.Read<string>();
            instance.aiDifficulty = reader.Read<Defines.AIDifficulty>();
        }

        instance.cardDeck = reader.Read<CardDeck>();
		instance.cardsInHand = reader.ReadList<Card>();

        // Restore directly from instance list
        for (int i = 0; i < instance.cardsInHand.Count; i++)
        {
            instance.cardsInHand[i] = CardDeck.fullCardDeck.GetCardByUID(instance.cardsInHand[i].uid);
        }
	}
}
