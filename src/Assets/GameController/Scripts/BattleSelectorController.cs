/*
 * Builds the list of clickable battle icons. Clear destroys every icon under the container.
 * AddBattle instantiates one icon for a map area and sets its tooltip to the area's colony name
 * split into words.
 */
using UnityEngine;

public class BattleSelectorController : MonoBehaviour {

    public Transform battleSelectorContainer;
    public GameObject battleSelectorIconPrefab;

    public void Clear() {
        foreach(Transform t in battleSelectorContainer) {
            Destroy(t.gameObject);
        }
    }

    public void AddBattle(MapArea battleMapArea) {
        GameObject battleSelectorIcon = Utils.Instantiate2D(this.battleSelectorIconPrefab, this.battleSelectorContainer.gameObject);
        BattleSelectorIconController bs = battleSelectorIcon.GetComponent<BattleSelectorIconController>();
        bs.Init(battleMapArea, battleMapArea.colony.ToString().ToWords());
    }
}
