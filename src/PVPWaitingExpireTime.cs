/*
 * Screen hooks for an expired PVP wait. Showing the screen unloads MenuLoadingController when it
 * exists and disconnects PhotonController. Closing it hides the screen, clears actionBattleResult,
 * leaves online multiplayer mode and returns to the menu.
 */
using UnityEngine;

public class PVPWaitingExpireTime : MonoBehaviour {
    public void OnShow()
    {
        if (MenuLoadingController.Instance != null)
        {
            MenuLoadingController.Instance.Unload();
        }
        PhotonController.Instance.Disconnect();
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
        Singleton<DatabaseHandler>.Instance.actionBattleResult = null;
        PhotonController.Instance.Disconnect();
        Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
        Singleton<GameController>.Instance.GoToMenu();
    }
}
