/*
 * Generates a random display name, lets the player edit it and submits it to the server. Awake
 * loads the name table and fills the field with a random pair. The warning label shows when the
 * name is blank, and while it shows the submit button does nothing. getMyNameAfterSend is the
 * callback for the update request. On success it hides this panel, refreshes the main screen's
 * name label and can finish the name-change tutorial step. On any other response it shows the
 * warning.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Menu.UIScreens;

namespace Assets.Scripts.Menu.UIScreens
{
    public class UIGetMeName : MonoBehaviour
    {
        public InputField nameTxt;
        public Button sureBtn;
        public Button resetBtn;
        public Text warningTxt;

        /// <summary>
        /// Name table loaded from Resources in Awake. onClickResetBtn reads its dataArray, so Awake
        /// must run before a reset.
        /// </summary>
        private AllNameCanUse totalName;

        public void Awake()
        {
            totalName = Resources.Load<AllNameCanUse> ("TotalName");
            // Fills the field right away so the panel never opens empty.
            onClickResetBtn ();
        }

        public void onClickSureBtn()
        {
            // The warning is up, which means the current text was rejected (blank, or refused by
            // the server), so nothing is sent.
            if (warningTxt.gameObject.activeSelf) {
                return;
            }
            string str = nameTxt.text;
            StartCoroutine (Singleton<DatabaseHandler>.Instance.IE_RequestUpdateName (str, getMyNameAfterSend));
        }

        private void getMyNameAfterSend()
        {
            // Any response other than exactly "success" falls through to the warning branch.
            if (Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("success"))
            {
                nameTxt.text = Singleton<GameSettings>.Instance.playerData.nickname;
                gameObject.SetActive(false);
                // The main screen's name label is only patched when it is the screen showing now.
                // Other screens are left alone.
                if (Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Main)
                {
                    UIMain main = (UIMain)Singleton<UIScreenController>.Instance.currentScreen;
                    main.txtPlayerName.text = Singleton<GameSettings>.Instance.playerData.nickname;
                }
                // Finishing the tutorial step, logging it and rechecking the guide only happen
                // once, while the tutorial is on the name-change step.
                if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.PlayerNameChange)
                {
                    Singleton<NewTutorialManager>.Instance.MainGuideStateFinish(NewTutorialState.PlayerNameChange);
                    IDSEventLogManager.instance.Tutorial("Nickname", "", "");
                    if (Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Main)
                    {
                        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
                        UIMain main = (UIMain)Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Main);
                        main.CheckGuide();
                    }
                }
            }
            else
            {
                warningTxt.gameObject.SetActive(true);
            }
        }

        public void onClickResetBtn()
        {
            // dataArray must not be empty. With num 0 the random index is 0 and the array access
            // fails.
            int num = totalName.dataArray.Length;
            // The integer Random.Range excludes its upper bound, so the index falls in 0..num-1.
            // For example, num 50 gives 0 to 49.
            int ran = UnityEngine.Random.Range(0, num);
            var name = totalName.dataArray[ran].firstName + "·";
            // A second, separate draw, so the first and second name can come from different
            // entries.
            ran = UnityEngine.Random.Range(0, num);
            name += totalName.dataArray[ran].secendName;
            nameTxt.text = name;
        }

        public void onTextChangeBtn()
        {
            string str = nameTxt.text;
            // Spaces are removed before testing, so "  " becomes "" and shows the warning, while
            // "a b" becomes "ab" and hides it.
            str = str.Replace(" ", "");
            if (str.Trim().Length == 0)
            {
                warningTxt.gameObject.SetActive(true);
            }
            if (string.IsNullOrEmpty(str))
            {
                warningTxt.gameObject.SetActive(true);
            }
            else
            {
                warningTxt.gameObject.SetActive(false);
            }
        }
    }
}
