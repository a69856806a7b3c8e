/*
 * Shows each tutorial panel at most once, even across sessions. Awake registers the static
 * Instance, loads the set of already-seen tutorial flags from PlayerPrefs, and maps each flag to
 * its panel. Show skips a tutorial already seen; otherwise it pauses game time, opens the panel,
 * marks the flag and saves it at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialController : MonoBehaviour {

    /// <summary>
    /// Bit set of tutorials already shown, stored as an int under the Tutorial setting key.
    /// </summary>
    private Tutorial.TutorialFlags flags;

    [Header("Tutorial Panels")]
    public GameObject tutorialEventCards;
    public GameObject tutorialLandMovementCards;
    public GameObject tutorialGameManual;
    public GameObject tutorialVictoryTypeColonyControl;
    public GameObject tutorialVictoryTypeVictoryPoints;
    public GameObject tutorialEndTurn;
    public GameObject tutorialPlayACard;
    public GameObject tutorialCreatingArmies;
    public GameObject tutorialCommandDecisions;
    public GameObject tutorialBoatMovement;
    public GameObject tutorialWarshipMovement;
    public GameObject tutorialPlaceReinforcements;
    public GameObject tutorialTruceCards;
    public GameObject tutorialAllyCards;
    public GameObject tutorialRollDiceButton;
    public GameObject tutorialFledUnits;
    public GameObject tutorialHits;
    public GameObject tutorialAdditionalUnits;

    /// <summary>
    /// Filled in Awake; Show throws KeyNotFoundException for any flag not added there.
    /// </summary>
    public Dictionary<Tutorial.TutorialFlags, GameObject> tutorialLookup = new Dictionary<Tutorial.TutorialFlags, GameObject>();

    /// <summary>
    /// Set in Awake, so if several instances exist the last one to wake wins.
    /// </summary>
    public static TutorialController Instance { get; private set; }

    private void Awake() {
        TutorialController.Instance = this;

        // A missing key returns 0, meaning no tutorial has been seen yet.
        flags = (Tutorial.TutorialFlags)PlayerPrefs.GetInt(Defines.Setting.Tutorial.ToString(), 0);

        this.tutorialLookup.Add(Tutorial.TutorialFlags.EventCards, this.tutorialEventCards);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.LandMovementCards, this.tutorialLandMovementCards);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.GameManual, this.tutorialGameManual);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.VictoryTypeColonyControl, this.tutorialVictoryTypeColonyControl);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.VictoryTypeVictoryPoints, this.tutorialVictoryTypeVictoryPoints);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.EndTurn, this.tutorialEndTurn);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.PlayACard, this.tutorialPlayACard);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.CreatingArmies, this.tutorialCreatingArmies);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.CommandDecisions, this.tutorialCommandDecisions);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.BoatMovement, this.tutorialBoatMovement);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.WarshipMovement, this.tutorialWarshipMovement);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.PlaceReinforcements, this.tutorialPlaceReinforcements);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.TruceCards, this.tutorialTruceCards);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.AllyCards, this.tutorialAllyCards);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.RollDiceButton, this.tutorialRollDiceButton);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.FledUnits, this.tutorialFledUnits);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.Hits, this.tutorialHits);
        this.tutorialLookup.Add(Tutorial.TutorialFlags.AdditionalUnits, this.tutorialAdditionalUnits);
    }

    public void Show(Tutorial.TutorialFlags tutorial) {
        
        // Returns when every bit of the requested flag is already set. Example: with EndTurn and
        // Hits already seen, Show(Hits) returns at once.
        if ((flags & tutorial) == tutorial)
            return;

        // A timeScale of 0 pauses time-based updates; this class never sets it back.
        Time.timeScale = 0;
        this.tutorialLookup[tutorial].SetActive(true);
        // The flag is saved as soon as the panel opens, so the panel will not appear again even if
        // the game exits before it is closed.
        flags |= tutorial;
        Save();

    }

    public void Save() {
        // The combined flags are written as one int.
        PlayerPrefs.SetInt(Defines.Setting.Tutorial.ToString(), (int)this.flags);
    }
}
