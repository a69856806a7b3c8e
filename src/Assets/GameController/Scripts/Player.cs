/*
 * Holds one faction's cards and its control, human or AI. Cards move between cardDeck and
 * cardsInHand: CheckCards redraws whole hands through ReplaceCards until a movement card is in
 * hand, or until none exists in hand or deck. ShowCards creates one UI object per hand card in the
 * game controller's hand area, and HideCards destroys them; cardsShown makes repeated calls of
 * either do nothing. OnCardClick and DeselectCard track selectedCard and notify the current phase.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player {

    public CardDeck cardDeck = new CardDeck();
    public List<Card> cardsInHand = new List<Card>();
    /// <summary>
    /// UI objects created by ShowCards, one per hand card in slot order; HideCards empties the
    /// list.
    /// </summary>
    public List<GameObject> activeCardObjects = new List<GameObject>();

    public bool isAI;
    public BaseAI ai;

    public string aiType;
    public Defines.AIDifficulty aiDifficulty;

    public Defines.Side side;
    public Defines.Faction faction;

    public bool truceCardPlayed = false;
    
    public GameObject selectedCard;

    public GameController gc;

    private bool cardsShown = false;

    public Player() { }
    
    public Player(GameController gc, Defines.Side side, Defines.Faction faction, BaseAI ai) {
        this.gc = gc;
        this.ai = ai;
        // isAI depends only on whether an AI object is passed in; that AI gets a back-reference to
        // this player.
        this.isAI = this.ai != null;
        this.side = side;
        this.faction = faction;
        if (ai != null)
            ai.SetPlayer(this);

        this.truceCardPlayed = false;
    }

    public void CheckCards() {
        DebugCards();

        bool foundMovementCard = false;
        while (foundMovementCard == false) {

            // Stops once no movement card exists in hand or deck, because redrawing could never
            // succeed; a player with none keeps the current hand, which is empty before the first
            // draw.
            if (!this.cardsInHand.Exists(c => c.type == Defines.CardType.Movement) && !this.cardDeck.cards.Exists(c => c.type == Defines.CardType.Movement))
                break;

            for (int i = 0; i < this.cardsInHand.Count; i++) {
                if (this.cardsInHand[i].type == Defines.CardType.Movement) {
                    foundMovementCard = true;
                    break;
                }
            }
            // Each redraw returns the whole hand to the deck, shuffles, and draws again.
            if (foundMovementCard == false)
                this.ReplaceCards();
        }
    }

    public void ReplaceCards() {
        for (int i = 0; i < this.cardsInHand.Count; i++) {
            this.cardDeck.Add(this.cardsInHand[i]);
        }
        this.cardsInHand.Clear();
        // The shuffle comes after the hand is returned, so returned cards can be drawn again at
        // once.
        this.cardDeck.cards.Shuffle();

        // Draws up to three cards from index 0; a deck with fewer cards gives a smaller hand, and
        // an empty deck gives none.
        for (int i = 0; i < 3; i++) {
            if (this.cardDeck.cards.Count == 0)
                break;

            Card card = this.cardDeck.Remove(0);
            this.cardsInHand.Add(card);
        }
            
    }

    public void DebugCards() {
        string s = string.Empty;
        for (int i = 0; i < this.cardsInHand.Count; i++) {
            s += this.cardsInHand[i].uid;
            if (i < this.cardsInHand.Count - 1)
                s += ", ";
        }
    }

    public void ShowCards() {
        
        // Leave it as it is if it's being shown already
        if (this.cardsShown)
            return;

        for (int i = 0; i < this.cardsInHand.Count; i++) {
            Card card = this.cardsInHand[i];

            GameObject cardHand = this.gc.cardHand;
            // Clones the template card object for this uid. Rotation, position and scale then come
            // from per-slot tables indexed by i, so each table needs an entry for every hand slot.
            GameObject cardObject = Utils.Instantiate2D(this.gc.GetCardController(card.uid).gameObject, cardHand);

            RectTransform rect = cardObject.GetComponent<RectTransform>();
            rect.localRotation = UnityEngine.Quaternion.Euler(CardController.cardHandRotations[i]);
            rect.anchoredPosition = CardController.cardHandOffsets[i];
            rect.localScale = CardController.cardHandScale;

            CardController cardController = cardObject.GetComponent<CardController>();
            cardController.card = card;
            // slotId records the card's position in the fanned hand.
            cardController.slotId = i;

            this.activeCardObjects.Add(cardObject);
        }

        // Remember that the cards are being shown
        this.cardsShown = true;
    }

    public void HideCards() {

        // Leave it as is if it's already hidden
        if (!cardsShown)
            return;

        for (int i = 0; i < this.activeCardObjects.Count; i++)
            GameObject.Destroy(this.activeCardObjects[i]);
        this.activeCardObjects.Clear();

        // Remember that the cards are being hidden
        cardsShown = false;
    }

    public void UpdateCards() {
        for (int i = 0; i < this.activeCardObjects.Count; i++) {
            // Refreshes the tick or cross state of each shown card; while cards are hidden the
            // list is empty, so nothing happens.
            this.activeCardObjects[i].GetComponent<CardController>().UpdateTickCrossState();
        }
    }

    public void OnCardClick(GameObject clickedCard) {

        // Clicking the card that is already selected does nothing, so the phase is not notified
        // twice.
        if (clickedCard == this.selectedCard) {
            return;
        }

        // Moves all cards forward first, then the clicked card last, so the clicked card draws on
        // top.
        for (int i = 0; i < activeCardObjects.Count; i++) {
            activeCardObjects[i].transform.SetAsLastSibling();
        }

        this.DeselectCard();

        clickedCard.transform.SetAsLastSibling();
        CardController cardController = clickedCard.GetComponent<CardController>();
        // SetMoving(1) here is paired with SetMoving(-1) in DeselectCard.
        cardController.SetMoving(1);
        GameState.currentGameState.gc.HideAllyCardsPanel();
        this.selectedCard = clickedCard;
        this.selectedCard.transform.SetAsLastSibling();
        // The phase is notified only after selectedCard points to the new card.
        GameState.currentGameState.phaseLookup[GameState.currentGameState.currentPhase].OnCardSelect(this.selectedCard);
    }

    public void DeselectCard() {
        if (this.selectedCard != null) {
            for (int i = 0; i < activeCardObjects.Count; i++) {
                activeCardObjects[i].transform.SetAsLastSibling();
            }

            CardController cardController = this.selectedCard.GetComponent<CardController>();
            cardController.SetMoving(-1);
            // The phase is told about the deselect before selectedCard is cleared, so it still
            // receives the card object.
            GameState.currentGameState.phaseLookup[GameState.currentGameState.currentPhase].OnCardDeselect(this.selectedCard);
            this.selectedCard = null;
        }
    }

}
