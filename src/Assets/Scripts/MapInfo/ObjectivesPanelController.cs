/*
 * Rebuilds the objectives panel from the current game state each time it is shown. It first
 * empties the American, British and neutral containers, then shows the scenario's
 * victory-condition text. For colony-control scenarios it adds one prefab row per colony. For
 * victory-point scenarios it adds one row per map area worth points. Each row goes under the
 * container of the side controlling it. Any other victory type leaves all three lists empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ObjectivesPanelController : MonoBehaviour
{
    
	public GameObject americanColonyContainer;
	public GameObject britishColonyContainer;
	public GameObject neutralColonyContainer;
	public TextMeshProUGUI objectiveText;

	[Header("Prefabs")]
	public GameObject colonyPrefab;

	public void Show()
	{
		GameState gs = GameState.currentGameState;

		foreach (Transform child in americanColonyContainer.transform) {
		    // Destroy takes effect at the end of the frame, so removing children while iterating
		    // over them does not skip any.
		    GameObject.Destroy(child.gameObject);
		}
		foreach (Transform child in britishColonyContainer.transform) {
		    GameObject.Destroy(child.gameObject);
		}
		foreach (Transform child in neutralColonyContainer.transform) {
		    GameObject.Destroy(child.gameObject);
		}

		objectiveText.text = gs.scenario.victoryConditions;

		if(gs.scenario.victoryType == Defines.VictoryType.ColonyControl)
		{
			foreach (KeyValuePair<Defines.Colony, Defines.Side> p in gs.colonyControl)
			{
				GameObject o;
				// Any side other than American or British lands in the neutral container.
				if(p.Value == Defines.Side.American)
					o = GameObject.Instantiate(colonyPrefab, americanColonyContainer.transform);
				else if(p.Value == Defines.Side.British)
					o = GameObject.Instantiate(colonyPrefab, britishColonyContainer.transform);
				else
					o = GameObject.Instantiate(colonyPrefab, neutralColonyContainer.transform);

				o.transform.Find("Text").GetComponent<Text>().text = p.Key.ToString().ToWords();
			}
		}
		else if(gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
		{
			List<MapArea> mapAreas = gs.gc.GetMapAreas();
			for (var i = 0; i < mapAreas.Count; i ++) 
			{
				MapArea mapArea = mapAreas[i];
				// Areas with zero or negative victory points get no row.
				if(mapArea.victoryPoints > 0)
				{
					GameObject o;
					if(mapArea.controlledBy == Defines.Side.American)
						o = GameObject.Instantiate(colonyPrefab, americanColonyContainer.transform);
					else if(mapArea.controlledBy == Defines.Side.British)
						o = GameObject.Instantiate(colonyPrefab, britishColonyContainer.transform);
					else
						o = GameObject.Instantiate(colonyPrefab, neutralColonyContainer.transform);

					o.transform.Find("Text").GetComponent<Text>().text = mapArea.cityName;
				}
			}
		}

		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
