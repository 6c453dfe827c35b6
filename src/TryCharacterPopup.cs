/*
 * Shows a trial offer for a character. Show fills the texts from popupData, replaces any earlier
 * model with a copy of the Transform in customData, and places it in the container on the PopUps
 * layer. It then logs an ad start. Continuing hands afterVideoSucess to the ads controller, plays
 * a rewarded video and closes the popup. That callback then runs popupData.afterOk.
 */
using UnityEngine;
using UnityEngine.UI;

public class TryCharacterPopup : PopupTemplate
{
    public Text title;
    public Text description;
    public Text reward;
    public Text price;

    public Button buy;

    int type;
    Transform instantiatedModel;
    public Transform modelContainer;

    public override void Show()
    {
        base.Show();
        type = popupData.tourneyIndex;
        description.text = popupData.title;
        reward.text = popupData.text;

        // Destroyed immediately rather than at frame end, so the old model never shows beside the
        // new copy.
        if(instantiatedModel)
        {
            DestroyImmediate(instantiatedModel.gameObject);
        }


        int area;

        int character = popupData.tourneyIndex;
        area = popupData.areaIndex;
        CharacterSkin characterSkinInfo = Singleton<GameSettings>.Instance.GetCharacterSkinInfo(character, area);

        price.text = popupData.title;

        // customData has to hold a Transform; the cast throws on any other type.
        instantiatedModel = Instantiate((Transform)popupData.customData);
        instantiatedModel.gameObject.SetActive(true);
        instantiatedModel.SetParent(modelContainer);
        instantiatedModel.localPosition = Vector3.zero;
        instantiatedModel.localScale = Vector3.one * 180f;

        // The copy and all its children move to the PopUps layer so they render with the popup.
        Functions.SetLayerRecursive(instantiatedModel, LayerMask.NameToLayer("PopUps")); // 设置为界面内

        IDSEventLog.AdEvent("Ad_trial", AdStatus.start, 0, 0);
    }

    public void ExecuteContinue()
    {
        
        Singleton<AdsController>.Instance.SetAfterVideoAction(afterVideoSucess);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.tryCharacter);
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buy, false, 1);

        // Calls base.Hide directly, skipping this class's Hide and its tap sound, since the buy
        // sound has just played.
        base.Hide();
    }

    public void afterVideoSucess()
    {
        popupData.afterOk();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        base.Hide();
    }

}
