/*
 * Upgrade help popup with a base show and a continue button that plays the tap sound and hides.
 */
using UnityEngine;

public class HelpUpgradePopup : PopupTemplate
{

    public override void Show()
    {
        base.Show();
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        Hide();
    }
}
