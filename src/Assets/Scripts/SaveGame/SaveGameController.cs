using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SaveGameController : MonoBehaviour
{
    public LoadingController loadingPanel;
    public NewGameParams newGameParams;

    public GameObject[] saveSlots;
    public SaveConfirmController saveConfirmController;
    public GameObject saveIncompatiblePanel;

    public void Show(bool isLoading) {
        RefreshSlots(isLoading);
    	gameObject.GetComponent<Visible>().SetVisible(true);
    }

    /// <summary>
    /// Slot i maps to the file "i.save", e.g. slot 2 gives "2.save". Empty slots stay clickable
    /// when saving but are disabled when loading.
    /// </summary>
    public void RefreshSlots(bool isLoading) {
    	for (var i = 0; i < saveSlots.Length; i++) 
        {
        	var filename = i + ".save";
            Button saveSlotButton = saveSlots[i].GetComponent<Button>();
        	saveSlotButton.interactable = true;
        	if (ES2.Exists(filename))
    		{
                using (ES2Reader reader = ES2Reader.Create(filename))
				{ 
				  	// These keys must match the ones Save writes.
				  	string time = reader.Read<string>("time");
				  	string scenarioName = reader.Read<string>("scenarioName");
          	int round = reader.Read<int>("round");
				  	saveSlots[i].transform.Find("Save/Time").GetComponent<Text>().text = time;
				  	saveSlots[i].transform.Find("Save/ScenarioName").GetComponent<Text>().text = scenarioName;
            saveSlots[i].transform.Find("Save/Round").GetComponent<Text>().text = "Round: " + round;
				}
				// Save(int) reads the "Save" child's active state to decide whether to ask before
				// overwriting, so this must be kept current.
				saveSlots[i].transform.Find("NoSave").gameObject.SetActive(false);
				saveSlots[i].transform.Find("Save").gameObject.SetActive(true);
    		}
    		else
    		{
				saveSlots[i].transform.Find("NoSave").gameObject.SetActive(true);
				saveSlots[i].transform.Find("Save").gameObject.SetActive(false);
				if(isLoading)
					saveSlotButton.interactable = false;
    		}
    	}
    }

    public void Hide() {
    	gameObject.GetComponent<Visible>().SetVisible(false);
    }

    /// <summary>
    /// Asks for confirmation only when the slot already shows a save.
    /// </summary>
    public void Save(int slot) {
    	if(saveSlots[slot].transform.Find("Save").gameObject.activeSelf) {
			saveConfirmController.ShowConfirmDialog(slot);
    	} else {
    		Save(slot, true);
    	}
    }

    public void Save(int slot, bool refreshSlots) 
    {
        // Multiplayer games are never written, and the call returns silently.
        if(GameState.currentGameState.isMultiplayer)
            return;

        GameState gs = GameState.currentGameState;

        using (ES2Writer writer = ES2Writer.Create(slot + ".save")) 
		{
            // The version is written first, and Load deletes any file whose version differs from
            // NewGameParams.saveVersion.
            writer.Write<int>(NewGameParams.saveVersion, "saveVersion");
            writer.Write<string>(System.DateTime.Now.ToShortTimeString() + " " + System.DateTime.Now.ToShortDateString(), "time");
            writer.Write<string>(gs.scenario.name, "scenarioName");
            writer.Write<string>(gs.scenarioXMLName, "scenarioXMLName");
            writer.Write<int>(gs.round, "round");

            writer.Write<GameState>(GameState.currentGameState, "gameState");

            List<MapArea> mapAreas = gs.gc.GetMapAreas();

            for (var i = 0; i < mapAreas.Count; i ++) 
            {
                MapArea mapArea = mapAreas[i];
                // Keys are built from mapArea.name, so area names must be unique and unchanged
                // between saving and loading.
                writer.Write<MapUnit>(mapArea.mapUnits, "mapArea_" + mapArea.name + "_mapUnits");
                writer.Write<MapUnit>(mapArea.movingUnits, "mapArea_" + mapArea.name + "_movingUnits");
            }

    	    writer.Write<MapUnit>(gs.gc.GetMapAreaFled().mapUnits, "mapArea_fled_mapUnits");
            writer.Write<MapUnit>(gs.gc.GetMapAreaReinforcements().mapUnits, "mapArea_reinforcements_mapUnits");

            // Only the current phase writes its state.
            gs.phaseLookup[gs.currentPhase].Save(writer);

            // Entries are committed by this call, inside the using block.
            writer.Save();
		}
        if(refreshSlots)
            RefreshSlots(false);
    }

    public void WriteSaveFile(string filename) {

    }

    public void Load(int slot) {
        Debug.Log("LOADING");
    	string filename = slot + ".save";
        // A missing file makes Load do nothing.
        if(ES2.Exists(filename)) 
		{
        	using (ES2Reader reader = ES2Reader.Create(filename)) 
			{
				int saveVersion = reader.Read<int>("saveVersion");
				// An incompatible save is deleted, not just refused, and the slot list is redrawn
				// to show it empty.
				if(saveVersion != NewGameParams.saveVersion) 
				{
                    Debug.Log("Save Version was not compatible");

					ES2.Delete(filename);
                    RefreshSlots(false);
					saveIncompatiblePanel.SetActive(true);

					return;
				}
                string scenarioName = reader.Read<string>("scenarioName");
                string scenarioXMLName = reader.Read<string>("scenarioXMLName");
        		// Only the slot id is handed on to the next scene, through newGameParams.
        		newGameParams.loadSaveId = slot;

                StartCoroutine(LoadGameScene());
        	}
        }
    }

    public IEnumerator LoadGameScene() {
        // Close this view
        gameObject.GetComponent<Visible>().SetVisible(false);
        
        loadingPanel.Init();

        // Waits one frame so the loading panel can draw before the scene load starts.
        yield return null;

       AsyncOperation async = SceneManager.LoadSceneAsync("Game");
        while (!async.isDone)
        {
            loadingPanel.loadingSlider.value = async.progress;
            
            yield return null;
        }
    }
}
