/*
 * Runs the multiplayer mode selection screen. Show sets up the back button to the world map, the
 * online-player count and the hidden menu bar. Each mode button sets its GameSettings flags and
 * selections, points the back button to this screen, and then switches to unit selection. The
 * friends option sends an invite first and continues into online play only when the invite call
 * returns true.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMultiplayerSelect : UIScreen
{
    [SerializeField] Text _onlineText;

    /// <summary>
    /// invitedFriendToMultiplayer is cleared on every show, so it is true only after
    /// OnOnlineWithFriendsClicked in the current visit.
    /// </summary>
    public override void Show()
    {
        base.Show();
        Singleton<GameSettings>.Instance.invitedFriendToMultiplayer = false;
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(() =>
        {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.WorldMap);
        });

        _onlineText.text = string.Format("{0} {1}", I2.Loc.ScriptLocalization.Get("onlinePlayers"), Singleton<GameSettings>.Instance.playersOnline);

        // UIMenuBar.Hide keeps the bar visible only while the Main screen is current, so here it
        // slides out.
        Singleton<UIMenuBar>.Instance.Hide();
        IDSEventLog.OutGame("Multiplayergames_Page");
    }

    public void OnCloseClick()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.WorldMap);
    }

    public void OnLocalMultiplayerClicked()
    {
        Singleton<GameSettings>.Instance.SelectTournament(0);
        Singleton<GameSettings>.Instance.isLocalMultiplayerGame = true;

        // The old back action is cleared before a new one is set, so back from unit selection
        // returns here. Unlike online play, local play selects no area.
        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(() =>
        {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.MultiplayerSelect);
        });

        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
    }

    public void OnOnlineMultiplayerClicked()
    {
        // Online play also selects area 0 and resets the AI state before leaving.
        Singleton<GameSettings>.Instance.SelectArea(0);
        Singleton<GameSettings>.Instance.SelectTournament(0);
        Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = true;
        Singleton<GameSettings>.Instance.ResetAIState();

        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(() =>
        {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.MultiplayerSelect);
        });

        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
    }

    public void OnOnlineWithFriendsClicked()
    {
        Singleton<GameSettings>.Instance.invitedFriendToMultiplayer = true;
        // The player's fbID string is both the invite argument and the room name to wait in. When
        // the invite returns false, the room name is not set and the screen stays put, but
        // invitedFriendToMultiplayer remains true until the next Show.
        if (Singleton<SocialManager>.Instance.InviteToMultiplayer(Singleton<GameSettings>.Instance.playerData.fbID.ToString()))
        {
            PhotonController.Instance.roomNameWaiting = Singleton<GameSettings>.Instance.playerData.fbID.ToString();
            OnOnlineMultiplayerClicked();
        }
    }
}
