/*
 * Carries game setup from the menus into the Game scene. The object survives scene loads, and any
 * later copy destroys itself so the first one keeps its values. Awake also builds the manual URL,
 * shows the version text and sets the frame rate target.
 */
using UnityEngine;
using TMPro;

public class NewGameParams : MonoBehaviour {
    public static readonly string gameObjectName = "NewGameParams";
    public static readonly string codeVersion = "v1.7.1";
	public static readonly int saveVersion = 3;

    public TextMeshProUGUI versionText;

    public static string externalManualURL;

    public string scenario;
    public bool isMultiplayer;
    public int mpGameId;
	public HWTurnData mpTurnData;
	public Defines.Side mpSide;
	public int mpScenarioId;

    public Defines.AIDifficulty[] playerType = new Defines.AIDifficulty[4];
    public int loadSaveId = -1;

	//-----------------------------
	private void Awake() {
		externalManualURL = "file://" + Application.streamingAssetsPath + "/index.html";

        versionText.text = codeVersion;

		DontDestroyOnLoad(this);

		// The new object counts itself too, so a count above one means an earlier copy already
		// exists.
		if(FindObjectsOfType(this.GetType()).Length > 1) {
			Destroy(this.gameObject);
		}

		Application.targetFrameRate = 60;
	}
}
