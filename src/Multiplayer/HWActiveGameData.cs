/*
 * Sits on a game list entry and keeps its game ID. It forwards play and cancel requests for that
 * ID to the panel found by the name HWGameListPanel on Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class HWActiveGameData : MonoBehaviour
{
    public int gameId;
    public HWGameListPanelController gameListPanelController;

    // Use this for initialization
    void Start()
    {
        gameListPanelController = GameObject.Find("HWGameListPanel").GetComponent<HWGameListPanelController>();
    }

    public void PlayGame()
    {
        gameListPanelController.PlayGame(gameId);
    }

    public void CancelGame()
    {
        gameListPanelController.CancelGame(gameId);
    }
}
