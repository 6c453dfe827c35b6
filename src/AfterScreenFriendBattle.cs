/*
 * Shows the result of a friend battle. On show it disconnects from Photon, clears the online-game
 * flag, and turns on either the win or the fail object from lastPKResultsPlayerWin. It then
 * gradually blurs the main camera. Both buttons return to the menu, and play-again first sets a
 * flag in GameSettings.
 */
using UnityEngine;
using System.Collections;

public class AfterScreenFriendBattle : MonoBehaviour
{

    public GameObject GOWin, GOFail;
    public Shader blurShader;
    public void OnShow()
    {
        PhotonController.Instance.Disconnect();
        GameSettings.Instance.isOnlineMultiplayerGame = false;
        bool isWin = GameSettings.Instance.lastPKResultsPlayerWin;
        if (isWin)
        {
            GOWin.SetActive(true);
            GOFail.SetActive(false);
        }
        else
        {
            GOWin.SetActive(false);
            GOFail.SetActive(true);
        }
        StartCoroutine(IE_BlurUpdate());
    }

    public void btnLeaveRoom()
    {
        GameController.Instance.GoToMenu();
    }

    public void btnPlayAgain()
    {
        // The flag is set before leaving so that it is already in place when the menu is reached.
        GameSettings.Instance.isFriendBattlePlayAgain = true;
        GameController.Instance.GoToMenu();
    }

    /// <summary>
    /// Adds a new Blur component to the main camera on each call. Its iterations then climb from 0
    /// to 6, one step per 0.04 s wait.
    /// </summary>
    private IEnumerator IE_BlurUpdate()
    {
        UnityStandardAssets.ImageEffects.Blur blur = UnityEngine.Camera.main.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
        blur.iterations = 0;
        blur.blurSpread = 0.5f;
        blur.blurShader = blurShader;
        blur.enabled = true;

        yield return new WaitForSeconds(0.04f, true);

        while (blur.iterations < 6)
        {
            blur.iterations++;
            yield return new WaitForSeconds(0.04f, true);
        }
    }
}
