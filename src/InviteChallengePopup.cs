/*
 * Shows an incoming challenge invite, a FacebookRequest taken from popupData.customData, and lets
 * the player accept or decline it. Show fills in the sender's name, time and picture, and sets the
 * popup manager's CanHide to false. It switches to the unavailable view when a Facebook challenge
 * has more than one participant and is active or unclaimed. Accepting sends a join request whose
 * callback restores CanHide. Declining restores CanHide and pops the next app request.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class InviteChallengePopup : PopupTemplate
{

    public Image profilePic;
    public Text name;
    public Text timestamp;
    public Button confirm;
    public GameObject availableContent;
    public GameObject unavailableContent;

    FacebookRequest request;
    public override void Show()
    {
        base.Show();

        unavailableContent.SetActive(false);
        availableContent.SetActive(true);

        Singleton<PopupManager>.Instance.CanHide = false;
        request = (FacebookRequest)popupData.customData;

        name.text = request.sender.name;
        if (request.timestamp > 0)
        {
            timestamp.enabled = true;
            // FromFileTime reads the value as Windows file time (100-nanosecond ticks since 1601)
            // and converts it to local time. A value of 0 or less hides the label.
            timestamp.text = DateTime.FromFileTime(request.timestamp).ToString();
        }
        else
            timestamp.enabled = false;
        profilePic.enabled = false;
        // long.Parse throws if the sender id is not a plain integer, which ends Show before the
        // challenge check runs.
        Singleton<SocialManager>.Instance.AssignPicture(profilePic, long.Parse(request.sender.id));
        profilePic.color = Color.white;

        if(Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook))
        {
            if(Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Facebook).participants > 1)
            {
                if(Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Facebook).isActive
                    || Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Facebook).GetMyPlayerData().claimState == 0)
                {
                    unavailableContent.SetActive(true);
                    availableContent.SetActive(false);
                }
            }

        }
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        confirm.interactable = false;
        // The button is disabled so the request cannot be sent twice. CanHide stays false until
        // JoinCallback runs.
        Singleton<DatabaseHandler>.Instance.RequestJoinChallenge(1, request.lobbyID, JoinCallback);
        base.Hide();
    }

    public void ExecuteCancel()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        Singleton<SocialManager>.Instance.PopNextAppRequest();
        base.Hide();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        base.Hide();
    }

    void JoinCallback()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        // Success is judged only by whether GameSettings now holds a Facebook challenge. If it
        // does not, the confirm button is enabled again.
        if (Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook))
        {
            Singleton<PopupManager>.Instance.ShowChallengePopup(ChallengeType.Facebook);
            base.Hide();
        }
        else
            confirm.interactable = true;
    }
}
