/*
 * Keeps one joinable game's ID and opponent side. JoinGame passes both to the panel found by the
 * name HWJoinGamePanel on Start.
 */
using UnityEngine;

public class HWJoinGameData : MonoBehaviour
{
    public int gameId;
    public int opponentSide;
    public HWJoinGamePanelController joinGamePanelController;

    // Use this for initialization
    void Start()
    {
        joinGamePanelController = GameObject.Find("HWJoinGamePanel").GetComponent<HWJoinGamePanelController>();
    }

    public void JoinGame()
    {
        joinGamePanelController.JoinGame(gameId, opponentSide);
    }
}
