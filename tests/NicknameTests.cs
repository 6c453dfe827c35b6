/*
 * Tests of the first-name picker UIGetMeName and the NameChangePopup on top of MenuTest's Boot and
 * MainMenu. The offered name is two parts joined by '·', each taken from the TotalName asset.
 * Confirming a name sends it to the server, stores it in GameSettings and shows it on the main
 * menu. Rejected names leave the server nickname empty.
 */
using Assets.Scripts;
using Assets.Scripts.Menu.UIScreens;
using UnityEngine;
using Xunit;

public class NicknameTests : MenuTest
{
    [Fact]
    public void OfferedNameIsSentAndKept()
    {
        Boot();
        UIMain main = MainMenu();
        EngineLoop.Run(2);
        UIGetMeName getName = Build<UIGetMeName>();
        getName.warningTxt.gameObject.SetActive(false);
        string offered = getName.nameTxt.text;
        // Splitting on '·' gives the first and second part. Each must occur in the asset's
        // dataArray under firstName and secendName respectively.
        string[] parts = offered.Split('·');
        AllNameCanUse names = Resources.Load<AllNameCanUse>("TotalName");
        Assert.Contains(names.dataArray, n => n.firstName == parts[0]);
        Assert.Contains(names.dataArray, n => n.secendName == parts[1]);

        getName.onClickSureBtn();
        EngineLoop.Run(2);
        Assert.Equal(offered, Server.Player.Nickname);
        Assert.Equal(offered, Singleton<GameSettings>.Instance.playerData.nickname);
        Assert.Equal(offered, main.txtPlayerName.text);
        Assert.False(getName.gameObject.activeSelf);
        // The errors collection from the base test must stay empty through the whole flow.
        Assert.Empty(errors);
    }

    [Fact]
    public void EmptyOrInvalidNameIsRejected()
    {
        Boot();
        UIGetMeName getName = Build<UIGetMeName>();
        // A name of only spaces raises the warning as soon as the text changes.
        getName.nameTxt.text = "   ";
        getName.onTextChangeBtn();
        Assert.True(getName.warningTxt.gameObject.activeSelf);
        getName.onClickSureBtn();
        EngineLoop.Run(2);
        // Confirming the blank name sends nothing, so nameChangeResponse stays null or empty; the
        // ?? treats null as empty.
        Assert.Equal(string.Empty, Singleton<DatabaseHandler>.Instance.nameChangeResponse ?? string.Empty);

        // "A" passes the check on text change, which hides the warning. It is only rejected after
        // the confirm round trip shows the warning again.
        getName.nameTxt.text = "A";
        getName.onTextChangeBtn();
        Assert.False(getName.warningTxt.gameObject.activeSelf);
        getName.onClickSureBtn();
        EngineLoop.Run(2);
        Assert.True(getName.warningTxt.gameObject.activeSelf);
        Assert.Equal(string.Empty, Server.Player.Nickname);
    }

    [Fact]
    public void NameChangePopupRenamesAndExplainsAnInvalidName()
    {
        Boot();
        PopupManager popups = Sound();
        // The new popup is assigned to PopupManager.nameChangePopup and kept locally in one
        // statement.
        NameChangePopup popup = popups.nameChangePopup = Popup<NameChangePopup>();
        popups.ShowNameChangePopup();
        EngineLoop.Run(2);
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal(Singleton<GameSettings>.Instance.playerData.nickname, popup.nicknameField.text);

        popup.OnButtonEditName();
        // "A;B" is refused with the popup's error text, and the server nickname is left empty.
        popup.nicknameField.text = "A;B";
        popup.OnNicknameInputEndEdit();
        EngineLoop.Run(2);
        Assert.Equal("This nickname is not valid.", popup.error.text);
        Assert.Equal(string.Empty, Server.Player.Nickname);

        // A valid name updates the server and local nickname, shows the OK button and clears the
        // error text.
        popup.nicknameField.text = "Iron Fox";
        popup.OnNicknameInputEndEdit();
        EngineLoop.Run(2);
        Assert.Equal("Iron Fox", Server.Player.Nickname);
        Assert.Equal("Iron Fox", Singleton<GameSettings>.Instance.playerData.nickname);
        Assert.True(popup.okButton.activeSelf);
        Assert.Equal(string.Empty, popup.error.text);
        Assert.Empty(errors);
    }
}
