/*
 * Holds one card's data, filled by XML deserialization, and turns it into a UI card object. Setup
 * picks a prefab by card type and subtype, fills its images and text from the fields, and links
 * the prefab's CardController back to this data. Event cards build their action text from
 * whichever lists or values their subtype uses. ToString gives a short plain-text summary:
 * movement wording for movement cards, otherwise the title.
 */
using System.Xml.Serialization;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Card {
    public string uid;
    public Defines.Faction faction;
    public string backgroundSpritePath;
    public Defines.Phase phase;
    public Defines.CardType type;
    public Defines.CardSubType subType;
    public bool isTruce;

    public int movementArmies;
    public int movementCount;

    /// <summary>
    /// The attributes map the array to an XML element named unitSpawnList whose children are
    /// unitSpawn elements.
    /// </summary>
    [XmlArray("unitSpawnList")]
    [XmlArrayItem("unitSpawn")]
    public UnitSpawn[] unitSpawnList;
    /// <summary>
    /// When set, the spawn text names any occupied city instead of the area of the last spawn
    /// entry.
    /// </summary>
    public bool allowAnyOccupiedCity;
    
    [XmlArray("unitReplaceList")]
    [XmlArrayItem("unitReplace")]
    public UnitReplace[] unitReplaceList;

    public Defines.StatusEffect statusEffect;
    
    public int movementBonus;

    public int armyBonus;
    public int armyMultiplier;

    public UnitFlee unitFlee;

	/// <summary>
	/// Defaults to empty, so cards without a title or info show blank text instead of null.
	/// </summary>
	public string title = string.Empty;
	public string info = string.Empty;

    /// <summary>
    /// The UI object created by Setup.
    /// </summary>
    private GameObject card;
	private string baseSymbolPath = "Sprites/CardSymbols/";

	public void Setup(GameController gc) {
		var cardsContainer = gc.cardsContainer;
        CardController cardController = null;

		// Factions not listed in the switch keep the BR symbol prefix.
		string symbolName = "BR";

		switch(faction) {
			case Defines.Faction.ContinentalArmy: 
				symbolName = "CA";
				break;
			case Defines.Faction.LoyalistMilitia:
				symbolName = "LM";
				break;
			case Defines.Faction.PatriotMilitia:
				symbolName = "PM";
				break;
		}

		if (type == Defines.CardType.Movement) {
			if (subType == Defines.CardSubType.LandMovement) {
				card = Utils.Instantiate2D((GameObject) Resources.Load("Prefabs/Cards/MovementCardPrefab"), cardsContainer);
				cardController = card.GetComponent<CardController>();

				// The symbol file is the faction code plus the army count. Continental Army with 3
				// armies loads Sprites/CardSymbols/CA3.
				symbolName += movementArmies.ToString();

				RawImage uiArmies = cardController.uiArmies;
				uiArmies.texture = (Texture) Resources.Load(baseSymbolPath + symbolName);
				uiArmies.SetNativeSize();

				cardController.uiMovementValue.text = movementCount.ToString();

				if (isTruce) {
					var uiFluff = cardController.uiFluff;
					uiFluff.text = "The Treaty of Paris";
					var position = uiFluff.GetComponent<RectTransform>().anchoredPosition;
					// Truce cards show fixed fluff text and move it down 10 units within its
					// RectTransform.
					position.y -= 10;
					uiFluff.GetComponent<RectTransform>().anchoredPosition = position;
				}
			}
			else if (subType == Defines.CardSubType.WarshipMovement) {
				card = Utils.Instantiate2D((GameObject) Resources.Load("Prefabs/Cards/WarshipMovementCardPrefab"), cardsContainer);
				cardController = card.GetComponent<CardController>();

				cardController.uiArmies.texture = (Texture) Resources.Load(baseSymbolPath + symbolName + "Warship");

				// A second copy of the same warship symbol is shown when more than one army moves.
				if (movementArmies > 1) {
					RawImage uiArmies2 = cardController.uiArmies2;
					uiArmies2.texture = (Texture) Resources.Load(baseSymbolPath + symbolName + "Warship");
					uiArmies2.gameObject.SetActive(true);
				}
			}
			else if (subType == Defines.CardSubType.BoatMovement) {
				card = Utils.Instantiate2D((GameObject) Resources.Load("Prefabs/Cards/BoatMovementCardPrefab"), cardsContainer);
				cardController = card.GetComponent<CardController>();

				cardController.uiArmies.texture = (Texture) Resources.Load(baseSymbolPath + symbolName + "Boat");
			}
		}
		else {
			card = Utils.Instantiate2D((GameObject) Resources.Load("Prefabs/Cards/EventCardPrefab"), cardsContainer);
			cardController = card.GetComponent<CardController>();

			cardController.uiTitle.text = title;
			cardController.uiPhase.text = "Play in the <i>" + phase.ToString().ToWords() + "</i> Phase";
			cardController.uiFluff.text = info;

			string actionInfoText = string.Empty;

			if (subType == Defines.CardSubType.StatusEffect) {
				// The status-effect text is looked up by the enum's integer value, so that array
				// must be in enum order.
				actionInfoText = StatusEffectController.statusEffectInfo[(int) statusEffect];
			}
			else if (subType == Defines.CardSubType.Spawn) {
				actionInfoText = "Add ";
				UnitSpawn lastUnitSpawn = null;

				// Entries are joined with " and ". Two spawns of 2 and 1 units give "Add 2 … and 1
				// …", followed by the destination.
				for (int i = 0; i < unitSpawnList.Length; i++) {
					if (i > 0) {
						actionInfoText += " and ";
					}

					lastUnitSpawn = unitSpawnList[i];

					actionInfoText += lastUnitSpawn.mapUnit.count;
					actionInfoText += " " + lastUnitSpawn.mapUnit.type.ToString().ToWords();

					if (lastUnitSpawn.addFled) {
						actionInfoText += " plus all fled " + lastUnitSpawn.mapUnit.type.ToString().ToWords();
					}
				}

				if (allowAnyOccupiedCity) {
					actionInfoText += " to any one City Area occupied by your side’s and/or allied units.";
				}
				else if (lastUnitSpawn.mapArea == "Reinforcements") {
					actionInfoText += " to your Reinforcements.";
				}
				else {
					var mapArea = gc.GetMapArea(lastUnitSpawn.mapArea);
					actionInfoText += " into " + mapArea.cityName + ", " + mapArea.colony.ToString().ToWords() + " - even if enemy occupied.";
				}
			}
			else if (subType == Defines.CardSubType.Replace) {
				actionInfoText = "Replace ";
				UnitReplace lastUnitReplace = null;

				for (int i = 0; i < unitReplaceList.Length; i++) {
					if (i > 0) {
						actionInfoText += " and ";
					}

					lastUnitReplace = unitReplaceList[i];

					// Each pair reads "old count old type with new count new type", and all pairs
					// share the closing " in any one area."
					actionInfoText += lastUnitReplace.oldUnit.count.ToString() + " " + lastUnitReplace.oldUnit.type.ToString().ToWords();
					actionInfoText += " with " + lastUnitReplace.newUnit.count.ToString() + " " + lastUnitReplace.newUnit.type.ToString().ToWords();
				}
				actionInfoText += " in any one area.";
			}
			else if (subType == Defines.CardSubType.Redistribute) {
				actionInfoText = "May redistribute all units within each Colony that your side controls. Includes allied Native Americans";
			}
			else if (subType == Defines.CardSubType.MovementBonus) {
				actionInfoText += "Plus " + movementBonus + " movement to all armies moved this turn. This card cannot be played with Boat Movement.";
			}
			else if (subType == Defines.CardSubType.Flee) {
				actionInfoText += "Flee all " + unitFlee.unitType.ToString().ToWords() + " in the province of " + unitFlee.colony.ToString().ToWords() + ", except " + unitFlee.amountToLeavePerArea + " unit per area.";
			}
			else if (subType == Defines.CardSubType.ArmyBonus) {
				// A positive armyBonus takes precedence; otherwise the card is described by
				// armyMultiplier.
				if (armyBonus > 0) {
					actionInfoText += "Move " + armyBonus + " more Armies than the number depicted on this turn’s movement card. This card cannot be played with Warship Movement.";
				}
				else {
					actionInfoText += "Move up to " + armyMultiplier + "x the number of armies depicted on this turn’s Movement Card. This card cannot be played with Boat Movement.";
				}
			}

			cardController.uiInfo.text = actionInfoText;
		}

		// The object is named by uid so it can be found by that id.
		card.name = uid;
		cardController.uiUID.text = uid.ToString();

		// Truce is checked first, so a truce movement card shows "Truce" and not its subtype.
		if (isTruce) {
			cardController.uiType.text = "Truce";
		}
		else if (type == Defines.CardType.Movement) {
			cardController.uiType.text = subType.ToString().ToWords();
		}
		else {
			cardController.uiType.text = "Event";
		}

		// The background is copied from an Image under SpriteManager/Cards in the scene, so that
		// object must exist when Setup runs.
		cardController.uiBackground.sprite = GameObject.Find("SpriteManager/Cards/" + backgroundSpritePath).GetComponent<Image>().sprite;

		card.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
		cardController = card.GetComponent<CardController>();
		// The back-reference lets the UI controller reach this data.
		cardController.card = this;
	}

    public override string ToString() {
        if (type == Defines.CardType.Movement) {
            string movementText = "Move " + movementArmies + " ";

            // Plurals follow the counts. Two armies with LandMovement and movementCount 1 give
            // "Move 2 armies up to 1 land area each."
            if (movementArmies == 1) {
                movementText += "army ";
            }
            else {
                movementText += "armies ";
            }

            if (subType == Defines.CardSubType.LandMovement) {
                movementText += "up to " + movementCount + " land area";

                if (movementCount == 1) {
                    movementText += " each.";
                }
                else {
                    movementText += "s each.";
                }
            }
            else if (subType == Defines.CardSubType.BoatMovement) {
                movementText += "by Fishing Boat.";
            }
            else if (subType == Defines.CardSubType.WarshipMovement) {
                movementText += "by Warship.";
            }

            return movementText;
        }

        return title;
    }
}
