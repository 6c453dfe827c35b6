/*
 * Hides the pause button during online multiplayer games, whether real or simulated, and shows it
 * otherwise; the check runs whenever the object is enabled or onShow is called.
 */
using UnityEngine;

public class GameScreenUI : MonoBehaviour
{
    public GameObject PauseButton;

    public void onShow()
    {
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate)
        {
            PauseButton.SetActive(false);
        }
        else
        {
            PauseButton.SetActive(true);
        }
    }

    void OnEnable()
    {
        onShow();
    }
}
