using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily bonus popup class, used to manage the daily bonus popup.
/// </summary>
// ReSharper disable once CheckNamespace
public class DailyBonusPopup : PopupTemplate
{
    #region Variables
    /// <summary>
    /// The collect.
    /// </summary>
    public Button collect;

    /// <summary>
    /// The close.
    /// </summary>
    public Button close;

    /// <summary>
    /// The bonuses for each day.
    /// </summary>
    public DailyBonusDay[] bonuses = new DailyBonusDay[5];

    /// <summary>
    /// The selection rect.
    /// </summary>
    public Transform selectionRect;

    /// <summary>
    /// The double collect.
    /// </summary>
    public Button doubleCollect;

    /// <summary>
    /// The yn.
    /// </summary>
    private static System.Action yn;
    #endregion

    #region Functions
    #region Public voids
    /// <summary>
    /// Function that is called when the popup appears.
    /// </summary>
    public override void Show()
    {
        // Showing the popup locks it open and hides the close button; they are only restored once
        // a reward animation finishes, a collect request fails or the ad errors.
        base.Show();

        this.close.gameObject.SetActive(false);
        Singleton<PopupManager>.Instance.CanHide = false;

        // The fade overlays are cleared for every day first, so only days before the current index
        // end up faded by DisableDay below.
        for (var i = 0; i < this.bonuses.Length; i++)
        {
            if (this.bonuses[i].fade)
            {
                this.bonuses[i].fade.enabled = false;
            }
        }

        // Every day before dailyBonusCurrentIndex has already been claimed and is greyed out; for
        // index 2, days 0 and 1 are greyed and day 2 stays live.
        for (var i = 0; i < GameSettings.Instance.saveData.dailyBonusCurrentIndex; i++)
        {
            this.DisableDay(this.bonuses[i], i);
            // Days 0, 2 and 4 are card days whose saved character IDs come from the common, rare
            // and epic slots respectively; days 1 and 3 are currency days with no card to show.
            if (i == 0)
            {
                this.SetCardMesh(this.bonuses[i], GameSettings.Instance.saveData.dailyCommonID);
            }
            else if (i == 2)
            {
                this.SetCardMesh(this.bonuses[i], GameSettings.Instance.saveData.dailyRareID);
            }
            else if (i == 4)
            {
                this.SetCardMesh(this.bonuses[i], GameSettings.Instance.saveData.dailyEpicID);
            }
        }

        for (var i = 0; i < this.bonuses.Length; i++)
        {
            this.bonuses[i].dayTitle.text = string.Format(I2.Loc.ScriptLocalization.Get("dayTitle"), (i + 1).ToString());
        }

        // The selection frame is reparented to the current day's card and reset to its origin and
        // unit scale so it sits over that card; dailyBonusCurrentIndex must lie within the bonuses
        // array here.
        var target = GameSettings.Instance.saveData.dailyBonusCurrentIndex;
        this.selectionRect.SetParent(this.bonuses[target].myTransform);
        this.selectionRect.localPosition = Vector3.zero;
        this.selectionRect.localScale = Vector3.one;

        // The coin and gem amounts for days 1 and 3 are formatted into localized strings here, so
        // the shown values come from these literals and not from any server data.
        this.bonuses[1].texts[2].text = string.Format(I2.Loc.ScriptLocalization.Get("dailyCoins"), 1500);
        this.bonuses[3].texts[2].text = string.Format(I2.Loc.ScriptLocalization.Get("dailyGems"), 50);

        // The double-collect button is only shown when a daily rewarded ad is ready, so an
        // unavailable ad leaves just the normal collect option.
        if (Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.daily))
        {
            this.doubleCollect.gameObject.SetActive(true);
            IDSEventLog.AdEvent("Ad_Signin_Double", AdStatus.start, 0, 0);
        }

        IDSEventLog.OutGame("Ad_Signin_Page");
    }

    /// <summary>
    /// The set card mesh.
    /// </summary>
    /// <param name="day">
    /// The day.
    /// </param>
    /// <param name="charID">
    /// The char id.
    /// </param>
    private void SetCardMesh(DailyBonusDay day, int charID)
    {
        // A negative ID means no card is stored for that day, so the card art is left unchanged.
        if (charID < 0)
        {
            return;
        }

        // The sprite name is built from the second segment of the unit's prefab path, lower-cased,
        // with the "icon_full_" prefix; a path without a '/' would throw here.
        var obj = Resources.Load("icon_full_" + GameSettings.Instance.GetUnitPrefab(charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        day.cardMeshes[1].material.mainTexture = obj.texture;
        day.texts[0].text = GameSettings.Instance.GetUnitData(charID).unitName.ToUpper();
        day.texts[4].enabled = false;
    }

    /// <summary>
    /// The disable day.
    /// </summary>
    /// <param name="day">
    /// The day.
    /// </param>
    /// <param name="index">
    /// The index.
    /// </param>
    private void DisableDay(DailyBonusDay day, int index)
    {
        for (var i = 0; i < day.cardMeshes.Length; i++)
        {
            day.cardMeshes[i].material.SetColor("_Color", Color.gray);
        }

        for (var i = 0; i < day.texts.Length; i++)
        {
            // Text index 0 on day 1 gets a fixed dark brown tint, while every other greyed text is
            // set to plain grey by the check below.
            if (index == 1 && i == 0)
            {
                Functions.SetColorRGB(day.texts[i], 77 / 255f, 38 / 255f, 0f);
            }

            // Which text slots are greyed depends on the day kind: on card days 0, 2 and 4 it is
            // slots 1 and 3, on currency days 1 and 3 it is slot 2, slot 4 is greyed on every day,
            // and day 3 also greys slot 0.
            if ((index == 0 || index == 2 || index == 4) && (i == 1 || i == 3) ||
                i == 4 ||
                ((index == 1 || index == 3) && i == 2) ||
                (index == 3 && i == 0))
            {
                day.texts[i].color = Color.gray;
            }
        }

        for (var i = 0; i < day.cardEffects.Length; i++)
        {
            day.cardEffects[i].gameObject.SetActive(false);
        }

        if (day.fade)
        {
            day.fade.enabled = true;
        }

        if (day.icon)
        {
            day.icon.color = Color.gray;
        }

        day.dayTitle.color = Color.gray;
    }

    /// <summary>
    /// The execute continue.
    /// </summary>
    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.collectChest, false, 1f);
        // Both collect buttons are disabled and hiding is blocked until the server answers, which
        // stops a second request from being sent while the first is still pending.
        this.collect.interactable = false;
        this.doubleCollect.interactable = false;
        Singleton<PopupManager>.Instance.CanHide = false;

        // An argument of 0 asks for the normal reward, while ExecuteContinue2 passes 1 once the ad
        // has been watched.
        Singleton<DatabaseHandler>.Instance.RequestDailyBonus(0);
    }

    /// <summary>
    /// The execute continue 2.
    /// </summary>
    public void ExecuteContinue2()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.collectChest, false, 1f);
        this.collect.interactable = false;
        this.doubleCollect.interactable = false;
        Singleton<PopupManager>.Instance.CanHide = false;

        // If the ad fails, OnVideoError restores the buttons and lets the popup close again;
        // without this handler the popup would stay locked.
        Singleton<AdsController>.Instance.SetErrorAction(this.OnVideoError);
        Singleton<AdsController>.Instance.SetAfterVideoAction(() =>
            {
                Singleton<DatabaseHandler>.Instance.RequestDailyBonus(1);

                // These logged amounts correspond to double the day 1 coins (1500 becomes 3000)
                // and double the day 3 gems (50 becomes 100).
                if (GameSettings.Instance.saveData.dailyBonusCurrentIndex == 1)
                {
                    IDSEventLog.AdEvent("Ad_Signin_Double", AdStatus.finish, 3000, 0);
                }
                else if (GameSettings.Instance.saveData.dailyBonusCurrentIndex == 3)
                {
                    IDSEventLog.AdEvent("Ad_Signin_Double", AdStatus.finish, 0, 100);
                }
                else
                {
                    IDSEventLog.AdEvent("Ad_Signin_Double", AdStatus.finish, 0, 0);
                }
            });

        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.daily);
    }

    /// <summary>
    /// The on video error.
    /// </summary>
    private void OnVideoError()
    {
        this.collect.interactable = true;
        this.doubleCollect.interactable = true;
        Singleton<PopupManager>.Instance.CanHide = true;
    }

    /// <summary>
    /// Function that is called when the popup is hidden or closed.
    /// </summary>
    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        base.Hide();
    }

    /// <summary>
    /// The collect.
    /// </summary>
    [ContextMenu("Test")]
    public void CollectCurrency()
    {
        // This ContextMenu test entry plays the effect for currency 0 or 1 at random, without
        // sending any request.
        this.StartCoroutine(this.IE_CollectCurrency((Currency)(Random.value < 0.5f ? 0 : 1)));
    }

    /// <summary>
    /// The collect.
    /// </summary>
    /// <param name="c">
    /// The c.
    /// </param>
    public void CollectCurrency(Currency c)
    {
        this.StartCoroutine(this.IE_CollectCurrency(c));
    }
    #endregion

    #region Public ints
    /// <summary>
    /// The struct Daily bonus day.
    /// </summary>
    [System.Serializable]
    public struct DailyBonusDay
    {
        /// <summary>
        /// The card meshes.
        /// </summary>
        public MeshRenderer[] cardMeshes;

        /// <summary>
        /// The texts.
        /// </summary>
        public Text[] texts;

        /// <summary>
        /// The day title.
        /// </summary>
        public Text dayTitle;

        /// <summary>
        /// The claimed.
        /// </summary>
        public Image claimed;

        /// <summary>
        /// The my transform.
        /// </summary>
        public Transform myTransform;

        /// <summary>
        /// The glare.
        /// </summary>
        public TweenPosition glare;

        /// <summary>
        /// The rotate.
        /// </summary>
        public TweenRotation rotate;

        /// <summary>
        /// The fade.
        /// </summary>
        public Image fade;

        /// <summary>
        /// The icon.
        /// </summary>
        public Image icon;

        /// <summary>
        /// The effect.
        /// </summary>
        public ParticleSystem effect;

        /// <summary>
        /// The card effects.
        /// </summary>
        public ParticleSystem[] cardEffects;
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// The c_ collect currency.
    /// </summary>
    /// <param name="c">
    /// The c.
    /// </param>
    /// <returns>
    /// The <see cref="IEnumerator"/>.
    /// </returns>
    private IEnumerator IE_CollectCurrency(Currency c)
    {
        // The effect starts 2 units nearer the camera than the current day's card; after 1.5
        // seconds of unscaled time the popup can be closed.
        Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(c, this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].myTransform.position + new Vector3(0, 0, -2), this.transform, this.gameObject.layer);
        yield return new WaitForSeconds(1.5f, true);
        Singleton<PopupManager>.Instance.CanHide = true;
        this.collect.gameObject.SetActive(false);
        this.doubleCollect.gameObject.SetActive(false);
        this.close.gameObject.SetActive(true);
    }

    /// <summary>
    /// The collect failed.
    /// </summary>
    public void CollectFailed()
    {
        // This restores the state that ExecuteContinue locked, so the player can try collecting
        // again or close the popup.
        Singleton<PopupManager>.Instance.CanHide = true;
        this.collect.interactable = true;
        this.doubleCollect.interactable = true;
    }

    /// <summary>
    /// The collect card.
    /// </summary>
    /// <param name="charID">
    /// The char id.
    /// </param>
    /// <param name="count">
    /// The count.
    /// </param>
    public void CollectCard(int charID, int count)
    {
        this.StartCoroutine(this.IE_CollectCard(charID, count));
    }

    /// <summary>
    /// The c_ collect card.
    /// </summary>
    /// <param name="charID">
    /// The char id.
    /// </param>
    /// <param name="count">
    /// The count.
    /// </param>
    /// <returns>
    /// The <see cref="IEnumerator"/>.
    /// </returns>
    private IEnumerator IE_CollectCard(int charID, int count)
    {
        Debug.LogError("GameSettings.Instance.saveData.dailyBonusCurrentIndex:" + GameSettings.Instance.saveData.dailyBonusCurrentIndex);
        var obj = Resources.Load("icon_full_" + GameSettings.Instance.GetUnitPrefab(charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        // The card flip is played first, and the new art is only swapped in after 2 seconds so the
        // change is hidden mid-flip.
        this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].rotate.PlayForward(true);

        this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].rotate.GetComponent<TweenState>().PlayForward(true);
        yield return new WaitForSeconds(1.4f, true);

        if ((int)GameSettings.Instance.GetUnitData(charID).unitRarity == 0)
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCard, false, 1f);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCardRare, false, 1f);
        }

        yield return new WaitForSeconds(0.6f, true);

        // The revealed art always goes on the last card mesh, and an empty mesh array is skipped.
        var meshIndex = this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].cardMeshes.Length - 1;
        if (meshIndex >= 0)
        {
            this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].cardMeshes[meshIndex].material.mainTexture = obj.texture;
        }

        this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].texts[0].text = GameSettings.Instance.GetUnitData(charID).unitName.ToUpper();

        this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].texts[1].text = count.ToString() + "x";
        // Slots 4 and 5 are only touched when the day's text array is long enough to hold them.
        if (this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].texts.Length > 5)
        {
            this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].texts[5].text = count.ToString() + "x";
        }

        if (this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].texts.Length > 4)
        {
            this.bonuses[GameSettings.Instance.saveData.dailyBonusCurrentIndex].texts[4].enabled = false;
        }

        yield return new WaitForSeconds(1f, true);
        Singleton<PopupManager>.Instance.CanHide = true;

        this.collect.gameObject.SetActive(false);
        this.doubleCollect.gameObject.SetActive(false);
        this.close.gameObject.SetActive(true);
    }
    #endregion
    #endregion
}
