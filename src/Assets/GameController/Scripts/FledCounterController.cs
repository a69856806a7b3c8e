/*
 * Shows, per unit type, how many units sit in the map area named "Fled". Start finds that area,
 * subscribes to its unit added and removed events, maps five unit types to child Text labels, and
 * sets both counts and labels to zero. Each event then adds or subtracts the unit's count and
 * rewrites that type's label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FledCounterController : MonoBehaviour {

    private MapArea fledMapArea;
    /// <summary>
    /// Label for each unit type, found by child name under this object.
    /// </summary>
    private Dictionary<Defines.UnitType, Text> fledCounterLookup = new Dictionary<Defines.UnitType, Text>();
    /// <summary>
    /// Running total for each unit type, kept apart from the labels so updates never parse text.
    /// </summary>
    private Dictionary<Defines.UnitType, int> fledCounterValue = new Dictionary<Defines.UnitType, int>();
    
    private void Start() {
        fledMapArea = GameObject.Find("Fled").GetComponent<MapArea>();
        fledMapArea.OnMapUnitAdded += new MapArea.OnMapUnitAddedEvent(this.OnMapUnitAdded);
        fledMapArea.OnMapUnitRemoved += new MapArea.OnMapUnitRemovedEvent(this.OnMapUnitRemoved);

        // Each child name must exist under this object; otherwise FindChild returns null,
        // GetComponent throws, and no counter gets set up.
        this.fledCounterLookup.Add(Defines.UnitType.ContinentalArmy, base.gameObject.transform.FindChild("CA").GetComponent<Text>());
        this.fledCounterLookup.Add(Defines.UnitType.PatriotMilitia, base.gameObject.transform.FindChild("PM").GetComponent<Text>());
        this.fledCounterLookup.Add(Defines.UnitType.NativeAmericans, base.gameObject.transform.FindChild("NA").GetComponent<Text>());
        this.fledCounterLookup.Add(Defines.UnitType.LoyalistMilitia, base.gameObject.transform.FindChild("LM").GetComponent<Text>());
        this.fledCounterLookup.Add(Defines.UnitType.Hessians, base.gameObject.transform.FindChild("Hessians").GetComponent<Text>());

        // Counts start at zero, so units already in the Fled area before Start runs are not
        // counted.
        fledCounterValue[Defines.UnitType.ContinentalArmy] = 0;
        fledCounterValue[Defines.UnitType.PatriotMilitia] = 0;
        fledCounterValue[Defines.UnitType.NativeAmericans] = 0;
        fledCounterValue[Defines.UnitType.LoyalistMilitia] = 0;
        fledCounterValue[Defines.UnitType.Hessians] = 0;

        this.fledCounterLookup[Defines.UnitType.ContinentalArmy].text = "0";
        this.fledCounterLookup[Defines.UnitType.PatriotMilitia].text = "0";
        this.fledCounterLookup[Defines.UnitType.NativeAmericans].text = "0";
        this.fledCounterLookup[Defines.UnitType.LoyalistMilitia].text = "0";
        this.fledCounterLookup[Defines.UnitType.Hessians].text = "0";
    }

    private void OnMapUnitAdded(MapUnit m) {
        // A unit type outside these five throws KeyNotFoundException, because += reads the key
        // first.
        fledCounterValue[m.type] += m.count;
        this.fledCounterLookup[m.type].text = fledCounterValue[m.type].ToString();
    }

    private void OnMapUnitRemoved(MapUnit m) {
        // Example: removing a MapUnit of 2 Hessians from a count of 5 shows "3".
        fledCounterValue[m.type] -= m.count;
        this.fledCounterLookup[m.type].text = fledCounterValue[m.type].ToString();
    }
}
