/*
 * Fills the end-of-game panel from a GameState. It shows each side's colony count and declares the
 * side with more colonies the winner, or a draw when the counts are equal. It then adds one stat
 * row per Defines.Stat value to each side's column.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverPanelController : MonoBehaviour {

    public Text americanColonyCount;
    public Text britishColonyCount;
    public Text resultText;
    public Transform americanStatsContainer;
    public Transform britishStatsContainer;
    public GameObject statRowPrefab;

    public void Init(GameState gs) {
        int americanColonyCountValue = gs.colonyCountValue[(int)Defines.Side.American];
        int britishColonyCountValue = gs.colonyCountValue[(int)Defines.Side.British];

        this.americanColonyCount.text = americanColonyCountValue.ToString();
        this.britishColonyCount.text = britishColonyCountValue.ToString();

        // Example: 7 American and 6 British colonies give "American Victory!"; 6 and 6 give
        // "Draw!".
        if(americanColonyCountValue > britishColonyCountValue) {
            this.resultText.text = "American Victory!";
        }
        else if(britishColonyCountValue > americanColonyCountValue) {
            this.resultText.text = "British Victory!";
        }
        else {
            this.resultText.text = "Draw!";
        }

        // Stats
        foreach(var stat in System.Enum.GetValues(typeof(Defines.Stat))) {

            // A stat a side never recorded shows as 0 instead of being skipped.
            int intStat = 0;
            if(gs.stats[Defines.Side.American].ContainsKey((Defines.Stat)stat)) {
                intStat = gs.stats[Defines.Side.American][(Defines.Stat)stat];
            }

            // American
            GameObject g = Utils.Instantiate2D(this.statRowPrefab, this.americanStatsContainer.gameObject);
            StatRowController src = g.GetComponent<StatRowController>();
            // The row label is the enum name split into words.
            src.Init(stat.ToString().ToWords(), intStat.ToString());

            // Reset so an American value never carries over into the British row.
            intStat = 0;
            if(gs.stats[Defines.Side.British].ContainsKey((Defines.Stat)stat)) {
                intStat = gs.stats[Defines.Side.British][(Defines.Stat)stat];
            }
            
            g = Utils.Instantiate2D(this.statRowPrefab, this.britishStatsContainer.gameObject);
            src = g.GetComponent<StatRowController>();
            src.Init(stat.ToString().ToWords(), intStat.ToString());
        }
    }
}
