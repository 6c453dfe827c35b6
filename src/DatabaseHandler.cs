using System;
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Every server coroutine is started on this singleton object, so the coroutines waiting on replies
/// stop if its GameObject is deactivated or destroyed. Replies are not returned to callers. They
/// are written into other singletons such as GameSettings, Purchaser, TimeManager, PopupManager and
/// UIScreenController. The exceptions are the callback-based PVP, bonus and turntable requests near
/// the end, which hand their parsed data to a delegate.
/// </summary>
public class DatabaseHandler : Singleton<DatabaseHandler>
{
    /// <summary>
    /// Holds the saved-state flags last sent by IE_RequestUpdateSavedStates. It starts empty, so
    /// the first call in a session always sends. Later calls send only when at least one flag
    /// differs from this list. It is replaced by the newly built list each time a send happens.
    /// </summary>
    private List<bool> statesList = new List<bool>();
    /// <summary>
    /// Shared by the starting-data, tournament-data, upgrade, complete-upgrade, keep-alive and
    /// pool-cleanup coroutines. Each one clears it when it starts and sets it when it ends. The
    /// starting-data request returns early on maintenance or a missing status key, and in those
    /// cases it leaves the flag false.
    /// </summary>
    public bool requestFinished;
    /// <summary>
    /// Flags of this kind are set true when their coroutine starts and back to false once its reply
    /// has been parsed. This lets callers poll them instead of yielding on the coroutine.
    /// SendChestRewardRequest also reads waitingForChestReward and refuses to start a second chest
    /// request while one is in flight.
    /// </summary>
    public bool waitingForUpdateName;
    public bool waitingForTourneyResults;
    public bool waitingForSendBattleResults;
    public bool waitingToUnlockNextArea;
    public bool waitingForChestReward;
    public bool waitingForReceiveBattleResults;
    public bool waitingForReceiveBossRewards;
    public bool waitingForReceiveGlobalSettings;
    public bool waitingForAddDropData;
    public bool waitingForAreasData;
    public bool waitingForRankReward;
    /// <summary>
    /// Cleared at the start of IE_RequestCollectChestReward. It becomes true only when the reply
    /// has collectChestRewardStatus equal to "success", so it stays false on any other reply or on
    /// an empty body.
    /// </summary>
    public bool collectChestRewardSuccess = false;
    /// <summary>
    /// False while IE_RequestChallengesData is waiting. It is set true after ParseChallengesData
    /// has run and before the optional callback fires.
    /// </summary>
    public bool challengeDataRequested = false;

    /// <summary>
    /// Emptied when a name update starts. It then holds the raw updateNameStatus value from the
    /// reply, or stays empty if the reply lacks that key, so callers compare it against "success"
    /// themselves.
    /// </summary>
    public string nameChangeResponse;
    /// <summary>
    /// Only IE_RequestStartingData writes this field, and it only ever sets it to true. That
    /// happens when the cleaned reply body has at least one character, whatever its status key
    /// says.
    /// </summary>
    public bool validResponse = false;

    /// <summary>
    /// Created on the first friend-battle state poll and reused by every later poll, so the
    /// callback always receives the same object. Fields a reply does not mention keep their earlier
    /// values. This holds for errorInfo, for roomName outside the Ready state, and for the
    /// character fields when status is 0.
    /// </summary>
    private FriendBattlePVPStateinfo friendBattlePvpInfo;

    /// <summary>
    /// Reacts to two optional maintenance keys in any reply. A "maintenance" value of exactly "1"
    /// reloads scene 0. A positive "warnMaintenance" value is stored in maintenanceData and turns
    /// on shouldWarn. Both checks run independently; zero or negative warnings are ignored, and a
    /// non-numeric value makes int.Parse throw.
    /// </summary>
    private void CheckMaintenance(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("maintenance"))
        {
            if (receivedData["maintenance"].Equals("1"))
            {
                SceneManager.LoadScene(0);
            }
        }

        if (receivedData.ContainsKey("warnMaintenance"))
        {
            int hoursUntil = int.Parse(receivedData["warnMaintenance"]);
            if (hoursUntil > 0)
            {
                GameSettings.instance.maintenanceData.maintenanceIn = int.Parse(receivedData["warnMaintenance"]);
                GameSettings.instance.maintenanceData.shouldWarn = true;
            }
        }
    }

    /// <summary>
    /// Login and bootstrap call, using request ID 0. The first time it runs there are no stored
    /// credentials, so it posts pid -1 and an empty secret, and the reply may carry a new pid and
    /// secret to persist. It then fills almost every part of GameSettings from the one reply. It
    /// sets requestFinished true only after all of that parsing is done.
    /// </summary>
    public IEnumerator IE_RequestStartingData()
    {
        requestFinished = false;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 0);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        // A non-empty body counts as a valid response even if it only contains an error status.
        // Callers can use validResponse to tell an unreachable server apart from a server that
        // answered.
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        if (requestText.Length > 0)
        {
            validResponse = true;
        }
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);


        // A reply with no status key is treated as a server failure. It shows the maintenance
        // check and stops before any parsing, so requestFinished stays false.
        if (receivedData.ContainsKey("status"))
        {
            // Unlike CheckMaintenance, this check also blocks login when only a positive
            // maintenance warning is present. Example: warnMaintenance:2 with status:success still
            // shows the maintenance check and stops.
            if ((receivedData.ContainsKey("maintenance") && receivedData["maintenance"].Equals("1")) ||
                (receivedData.ContainsKey("warnMaintenance") && int.Parse(receivedData["warnMaintenance"]) > 0))
            {
                Debug.Log("Maintenance!");

                StartChecks.Instance.ShowMaintenanceCheck();
                yield break;
            }
            else
            {
                // Only "success" marks the login as good. Any other status value falls through, so
                // the player data below is still parsed while AppLoader.isLoginOk is left as it
                // was.
                if (receivedData["status"] == "success")
                {
                    Debug.Log("Login OK. PlayerID: " + PlayerPrefs.GetInt("pid"));
                    AppLoader.isLoginOk = true;
                }
            }
        }
        else
        {
            //Servers failed
            Debug.Log("SERVERS FAILED");
            StartChecks.Instance.ShowMaintenanceCheck();
            yield break;
        }


        // The credentials are saved only when both pid and secret arrive together, and they are
        // written to PlayerPrefs at once. Every later request reads them back through
        // AddRequiredData.
        if (receivedData.ContainsKey("pid") && receivedData.ContainsKey("secret"))
        {
            SaveUserPid(int.Parse(receivedData["pid"]));
            SaveUserSecret(receivedData["secret"]);

            Debug.Log("Received Pid: " + receivedData["pid"]);

            // The player is identified with the pid just stored. The Facebook ID used here is the
            // one held before ParsePlayerData runs below; that call may still replace it from the
            // faceID key.
            Analytics.Instance.IdentifyPlayer(PlayerPrefs.GetInt("pid").ToString(), GameSettings.instance.playerData.fbID);
        }

        // Server time is parsed first because ParseCharLevelData and ParseAreaData both compare
        // against TimeManager.ServerTime when they schedule upgrade events and work out area claim
        // states.
        ParseServerTime(receivedData);
        ParsePlayerData(receivedData);
        ParseCharLevelData(receivedData);
        ParseCharSkins(receivedData);
        // Global settings are parsed before area data because ParseAreaData reads
        // globals.coinsGenerateSeconds to count the coin-generation periods that have passed.
        ParseGlobalSettings(receivedData);
        ParseAreaData(receivedData);
        // The starter-pack deal uses the "sa" prefix and the one-time offer uses "ot". Each writes
        // into its Purchaser field by reference, and only when the prefix's Rarity key exists.
        // Otherwise the existing product is left as it is.
        ParseDealData(receivedData, "sa", ref Purchaser.Instance.starterPackIAP);
        ParseDealData(receivedData, "ot", ref Purchaser.Instance.oneTimeOfferIAP);

        // Both summaries are parsed only when their status key equals 1, and their return values
        // are dropped. They take effect only through GameSettings.seasonStartPVPSummary. The week
        // summary is parsed second, so when both are valid the week data is what remains.
        if (receivedData.ContainsKey("season_status") && int.Parse(receivedData["season_status"]) == 1)
        {
            ParseSeasonStartSummarInfo(receivedData);
        }
        if (receivedData.ContainsKey("week_status") && int.Parse(receivedData["week_status"]) == 1)
        {
            ParseWeekSummarInfo(receivedData);
        }


        if (receivedData.ContainsKey("onlinePlayers"))
        {
            GameSettings.instance.playersOnline = int.Parse(receivedData["onlinePlayers"]);
        }

        // The guidance value is passed as a raw string to NewTutorialManager.Init, which
        // interprets it.
        if (receivedData.ContainsKey("guidance"))
        {
            NewTutorialManager.instance.Init(receivedData["guidance"]);
        }

        // A firstAd value of 0 means the starter ad pack has not been shown yet. Any other number
        // marks it as shown. A non-numeric value throws.
        if (receivedData.ContainsKey("firstAd"))
        {
            int firstAdInt = int.Parse(receivedData["firstAd"]);
            if (firstAdInt == 0)
            {
                GameSettings.instance.saveData.starterADPackShowed = false;
            }
            else
            {
                GameSettings.instance.saveData.starterADPackShowed = true;
            }
        }

        // The player ID is copied from PlayerPrefs, not from the reply. If no pid was ever stored,
        // GetInt returns its default of 0.
        GameSettings.instance.playerData.id = PlayerPrefs.GetInt("pid");
        requestFinished = true;
    }

    /// <summary>
    /// Request ID 1. The local nickname changes only when the server answers "success". The
    /// callback runs after every reply, whether it succeeded or not, so it should read
    /// nameChangeResponse to find out the result.
    /// </summary>
    public IEnumerator IE_RequestUpdateName(string newName, System.Action callback = null)
    {
        waitingForUpdateName = true;
        nameChangeResponse = string.Empty;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 1);
        requestData.AddField("playerName", newName);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);

        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // If updateNameStatus is missing, nameChangeResponse stays at the empty string set above
        // and the nickname is unchanged.
        if (receivedData.ContainsKey("updateNameStatus"))
        {
            nameChangeResponse = receivedData["updateNameStatus"];

            if (nameChangeResponse.Equals("success"))
            {
                GameSettings.instance.playerData.nickname = newName;
            }
        }
        
        waitingForUpdateName = false;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Request ID 2. It replaces the stored tournament at the areaID and tournamentID passed in.
    /// SplitTournamentDataFromRequest builds that tournament from the indexes inside the reply.
    /// ParseAreaData then runs with forceUpdate, so an open world map or main screen is redrawn.
    /// </summary>
    public IEnumerator IE_RequestTournamentData(int areaID, int tournamentID)
    {
        requestFinished = false;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 2);
        requestData.AddField("areaID", areaID);
        requestData.AddField("tournamentID", tournamentID);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);

        Dictionary<string, string> splitData = SplitDataFromRequest(requestText);

        // If the reply has no tournamentData key, SplitTournamentDataFromRequest returns a fresh
        // default TournamentSettings. That default overwrites the stored tournament.
        GameSettings.instance.areas[areaID].tournaments[tournamentID] = SplitTournamentDataFromRequest(splitData);
        ParseAreaData(splitData, true);
        requestFinished = true;
    }

    /// <summary>
    /// Request ID 3. It fetches the outcome of battles that happened while the player was away.
    /// ParseBattleResults appends to GameSettings.battleResults without clearing it, so calling
    /// this twice can list the same result twice.
    /// </summary>
    public IEnumerator IE_RequestBattleResults()
    {
        waitingForReceiveBattleResults = true;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 3);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(requestText);

        ParseBattleResults(splitData);

        waitingForReceiveBattleResults = false;
    }

    /// <summary>
    /// Request ID 4. Most of the body sends analytics. A tournament match, where tournamentID is -1
    /// or higher and it is not a challenge, logs MatchEnd plus TournamentEnd on the final opponent.
    /// A boss fight logs BossEnd. A challenge game logs nothing. The scores, the optional
    /// consumables count and the quit flag are then posted, and the reply updates currencies and
    /// player data.
    /// </summary>
    public IEnumerator IE_SendBattleResults(int areaID, int tournamentID, BattleResults br, int usedConsumables = 0)
    {
        waitingForSendBattleResults = true;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 4);

        requestData.AddField("areaID", areaID);
        requestData.AddField("tournamentID", tournamentID);
        requestData.AddField("charID", GameSettings.instance.selectedUnitUniqueID);
		
        // A negative tournamentID sends the call into the boss branch below. A challenge game
        // skips both analytics branches, but its scores are still posted.
        if (tournamentID > -1 && !GameSettings.instance.isChallengeGame)
        {
            requestData.AddField("opponentIndex", GameSettings.instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex);
            // Tournament and opponent numbers get +1 so the log shows them from 1. Example:
            // currentOpponentIndex 0 in tournament 2 logs "Tournament: 3 Opponent: 1".
            Analytics.Instance.logBattleEndEvent("Area: " + areaID + " Tournament: " + (tournamentID + 1) + " Opponent: " + (GameSettings.instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex + 1), (br.myWins > br.opponentWins ? "win" : "loss"));
            //analytics match end
            bool saved_match = GameSettings.instance.Tournament.saveIndex > 0 ? true : false;
            // A quit always wins over the score. Only a strictly lower score becomes "loss", so a
            // 2-2 result with no quit stays "win".
            string match_result = "win";
            if (br.quit > 0)
            {
                match_result = "quit";
            }
            else if (br.myWins < br.opponentWins)
            {
                match_result = "loss";
            }
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("match_number", GameSettings.instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex + 1);
            parameters.Add("rounds_to_win", GameSettings.instance.GetOpponentSelectedUnitData().numOfRounds);
            parameters.Add("map_name", GameSettings.instance.levelName);
            parameters.Add("island_number", areaID);
            parameters.Add("tournament_number", tournamentID + 1);
            parameters.Add("tournament_count", GameSettings.instance.areas[areaID].tournaments.Length);
            parameters.Add("match_count", GameSettings.instance.areas[areaID].tournaments[tournamentID].opponents.Count);
            parameters.Add("saved_match", saved_match);
            parameters.Add("combos_used", GameSettings.instance.gameAnalyticsData.match_data.combos_used);
            parameters.Add("combos_against", GameSettings.instance.gameAnalyticsData.match_data.combos_used_against);
            parameters.Add("rounds_won", br.myWins);
            parameters.Add("rounds_lost", br.opponentWins);
            parameters.Add("match_result", match_result);
            parameters.Add("match_duration", GameSettings.instance.gameAnalyticsData.match_data.round_duration);
            // Health is multiplied by 10 and cut down to an int. Example: 0.37 becomes 3, and 0.99
            // becomes 9.
            parameters.Add("char_end_health", (int)(GameSettings.instance.gameAnalyticsData.playerHealth * 10));
            parameters.Add("enemy_end_health", (int)(GameSettings.instance.gameAnalyticsData.enemyHealth * 10));
            parameters.Add("average_fps", GameSettings.instance.gameAnalyticsData.match_data.average_fps);
            parameters.Add("money_dropped", GameSettings.instance.gameAnalyticsData.match_data.money_dropped);
            parameters.Add("money_collected", GameSettings.instance.dropCollectedData.coinsCollected);
            parameters.Add("xp_dropped", GameSettings.instance.gameAnalyticsData.match_data.xp_dropped);
            parameters.Add("xp_collected", GameSettings.instance.dropCollectedData.expCollected);
            parameters.Add("gems_dropped", GameSettings.instance.gameAnalyticsData.match_data.gems_dropped);
            parameters.Add("gems_collected", GameSettings.instance.dropCollectedData.diamonsCollected);
            parameters.Add("random_drops_spawned", GameSettings.instance.gameAnalyticsData.match_data.random_drops_spawned);
            // These damage figures are also scaled by 10 but stay floats, so 0.25 is sent as 2.5.
            parameters.Add("random_drops_char_damage", GameSettings.instance.gameAnalyticsData.match_data.random_drops_char_damage * 10f);
            parameters.Add("random_drops_enemy_damage", GameSettings.instance.gameAnalyticsData.match_data.random_drops_enemy_damage * 10f);
            parameters.Add("traps_affected_user", GameSettings.instance.gameAnalyticsData.match_data.traps_affected_user);
            parameters.Add("traps_affected_enemy", GameSettings.instance.gameAnalyticsData.match_data.traps_affected_enemy);

            // After MatchEnd, a TournamentEnd event follows only when the opponent just fought is
            // the last one, that is when currentOpponentIndex + 1 equals the opponent count.
            // Example: with 5 opponents, it fires when the index is 4. Its running totals are sent
            // as empty strings.
            Analytics.Instance.MatchEnd(parameters);

            //if tournament ended
            if (GameSettings.instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex + 1 == GameSettings.instance.areas[areaID].tournaments[tournamentID].opponents.Count)
            {
                parameters = new Dictionary<string, object>();
                parameters.Add("island_number", areaID);
                parameters.Add("tournament_number", tournamentID + 1);
                parameters.Add("match_count", GameSettings.instance.areas[areaID].tournaments[tournamentID].opponents.Count);
                parameters.Add("tournament_result", br.myWins > br.opponentWins ? "win" : "loss");

                parameters.Add("rounds_won_total", string.Empty);
                parameters.Add("rounds_lost_total", string.Empty);
                parameters.Add("damage_taken_total", string.Empty);
                parameters.Add("combos_used_total", string.Empty);
                parameters.Add("combos_against_total", string.Empty);
                parameters.Add("save_count", string.Empty);
                parameters.Add("money_dropped_total", string.Empty);
                parameters.Add("money_collected_total", string.Empty);
                parameters.Add("xp_dropped_total", string.Empty);
                parameters.Add("xp_collected_total", string.Empty);
                Analytics.Instance.TournamentEnd(parameters);
            }
        }
        else if (!GameSettings.instance.isChallengeGame)
        {
            // Boss fights are logged under "Area: N Boss". Win or loss is decided by strictly more
            // round wins, so a tie counts as a loss here.
            Analytics.Instance.logBattleEndEvent("Area: " + areaID + " Boss", (br.myWins > br.opponentWins ? "win" : "loss"));

            //analytics boss end
            int chrComboIndex = GameSettings.instance.GetPlayerSelectedUnitData(0).SelectedCombo;
            // The combo damage reported is combo1Dmg unless the selected combo index is 1, in
            // which case combo2Dmg is used. Any other index also falls back to combo1Dmg.
            float chrComboDmg = GameSettings.instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().combo1Dmg;
            if (chrComboIndex == 1)
            {
                chrComboDmg = GameSettings.instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().combo2Dmg;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("boss_number", areaID);
            parameters.Add("boss_name", GameSettings.instance.GetBoss(areaID));
            parameters.Add("boss_health", string.Empty);
            // boss_kills reads the area at GameSettings.selectedArea, while boss_number and
            // boss_name use the areaID argument.
            parameters.Add("boss_kills", GameSettings.instance.areas[GameSettings.instance.selectedArea].bossPlays);
            parameters.Add("boss_duration", string.Empty);
            parameters.Add("boss_result", (br.myWins > br.opponentWins ? "win" : "loss"));
            parameters.Add("combos_used", string.Empty);
            parameters.Add("hits_number", string.Empty);

            parameters.Add("char_name", GameSettings.instance.GetPlayerSelectedUnitData(0).unitName);
            parameters.Add("char_level", GameSettings.instance.GetPlayerSelectedUnitData(0).Level);
            parameters.Add("char_health", GameSettings.instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().health * 10f);
            parameters.Add("char_damage", GameSettings.instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().damage * 10f);
            parameters.Add("char_combo_damage", chrComboDmg * 10f);

            Analytics.Instance.BossEnd(parameters);

        }
        //analytics end ------------------------------------------------------

        if (usedConsumables > 0)
        {
            // The field is added only for a positive count. SendBattleResults never passes one, so
            // it relies on the default of 0 and omits the field.
            requestData.AddField("usedConsumables", usedConsumables);
        }

        requestData.AddField("myScore", br.myWins);
        requestData.AddField("opponentScore", br.opponentWins);
        // quit is sent as 1 whenever br.quit is positive. When it is not, the field is left out
        // completely rather than sent as 0.
        if (br.quit > 0)
        {
            requestData.AddField("quit", 1);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(requestText);
        
        // Both calls parse coins, gems, keys and consumables, so those keys are applied twice with
        // the same value. ProcessRequestResponse also handles unlock, chest and save statuses that
        // a battle reply may carry.
        ProcessRequestResponse(splitData);
        ParsePlayerData(splitData);

        waitingForSendBattleResults = false;
    }

    /// <summary>
    /// Request ID 5. It starts a unit upgrade, paid with gems when upgradeWithGems is set and
    /// otherwise timed. On success it refreshes levels and currencies and plays effects. A gem
    /// upgrade is signalled by the upgradedWithGems key and gets the level-up animation. On failure
    /// the upgrade screen is reset and the player is steered toward ads or the shop.
    /// </summary>
    public IEnumerator IE_RequestUpgradeUnit(int unitID, bool upgradeWithGems)
    {
        requestFinished = false;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 5);
        requestData.AddField("unitID", unitID);
        // The bool is sent as 1 or 0 because WWWForm fields are strings or ints.
        requestData.AddField("upgradeWithGems", upgradeWithGems ? 1 : 0);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string responseText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(responseText);

        // Success requires requestUpgradeStatus to be exactly "success". A missing key, or any
        // other value, takes the failure branch below.
        if (splitData.ContainsKey("requestUpgradeStatus") && splitData["requestUpgradeStatus"].Equals("success"))
        {
            Debug.Log("Upgrade succeeded");
            ParseCharLevelData(splitData);
            ParsePlayerData(splitData);

            CurrencyBar.instance.SkipCoinsSoundEffect();
            // The mere presence of upgradedWithGems, with any value, marks an instant gem upgrade.
            // ParseCharLevelData checks the same key to decide when to set playUpgradeAnim.
            if (splitData.ContainsKey("upgradedWithGems"))
            {
                if (AudioMenu.instance != null)
                    AudioManager.instance.PlayEffect(AudioMenu.instance.buy);

                if (UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
                {
                    UpgradeScreen us = UIScreenController.instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen);
                    us.CelebrateUnitAnimation();
                    us.InstantiatedUnitCard.PlayLevelUpAnimation();
                    // The stats-upgrade effect runs only if CheckComboUnlock returns false.
                    if (!us.CheckComboUnlock())
                    {
                        us.PlayStatsUgrade();
                    }
                }
            }
            else
            {
                if (AudioMenu.instance != null)
                    AudioManager.instance.PlayEffect(AudioMenu.instance.upgrade);
            }
        }
        else
        {
            Debug.Log("Upgrade Failed");
            if (AudioMenu.instance != null)
                AudioManager.instance.PlayEffect(AudioMenu.instance.noMoney);

            // Nothing in the failure UI runs without a UIScreenController. When one exists, the
            // upgrade screen's coroutine is always reset, even when the reply gave no status at
            // all.
            if (UIScreenController.instance != null)
            {
                (UIScreenController.instance.GetScreen(UIScreenType.UpgradeScreen) as UpgradeScreen).ResetUpgradeCoroutine();

                if (splitData.ContainsKey("requestUpgradeStatus"))
                {
                    if (splitData["requestUpgradeStatus"].Equals("noGems"))
                    {
                        // The free-gems popup appears only while today's count under the
                        // failed-diamond key is below its daily maximum and a rewarded ad of the
                        // diamondMulti kind is ready. The no-gems hint is shown in every case.
                        if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                        {
                            Singleton<PopupManager>.Instance.ShowFreeGemsPopup(3);
                        }

                        Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoGems"));
                    }
                    else if (splitData["requestUpgradeStatus"].Equals("noMoney"))
                    {
                        // Same limit check but with the coin counters. When the popup cannot be
                        // offered, the shop opens on the coin category instead, and the no-coins
                        // hint is shown either way.
                        if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailCoinsCount) < FreeItemSpawner.maxFailCoinsCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                        {
                            Singleton<PopupManager>.Instance.ShowFreeGemsPopup(4);
                        }
                        else
                        {
                            (UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.coin);
                            UIScreenController.instance.SwitchToScreen(UIScreenType.Shop);
                        }

                        Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoCoins"));
                    }
                    else if (splitData["requestUpgradeStatus"].Equals("upgradeInProgress"))
                    {
                        Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("upgradeInProgress"));
                    }
                }
            }
        }

        // requestFinished is set here on both the success and the failure path.
        requestFinished = true;
    }

    /// <summary>
    /// Request ID 6. It asks to unlock an area. Applying the result is left to
    /// ProcessRequestResponse through its unlockStatus and unlockArea keys.
    /// </summary>
    public IEnumerator IE_SendUnlockAreaRequest(int areaID)
    {
        waitingToUnlockNextArea = true;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 6);
        requestData.AddField("areaID", areaID);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string responseText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(responseText);
        ProcessRequestResponse(splitData);

        waitingToUnlockNextArea = false;
    }

    /// <summary>
    /// Request ID 7. It is scheduled by ParseCharLevelData through TimeManager once a timed
    /// upgrade's completion time comes. Level data is parsed before the UI is touched, so the
    /// screens below show the new level. Success means the updateChar key equals "ok".
    /// </summary>
    public IEnumerator IE_RequestCompleteUpgrade(int unitID)
    {
        requestFinished = false;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 7);
        requestData.AddField("unitID", unitID);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseCharLevelData(receivedData);

        bool success = false;
        // A missing updateChar key counts as failure. The upgrade screen still receives
        // SetUpgradeData(false).
        if (receivedData.ContainsKey("updateChar"))
        {
            if (receivedData["updateChar"].Equals("ok"))
            {
                success = true;
            }
        }

        // Only the upgrade screen or the unit selection screen is refreshed, and only if it is the
        // current screen. On other screens the new data is stored silently.
        if (UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
        {
            UpgradeScreen us = UIScreenController.instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen);
            us.SetUpgradeData(success);

            if (success)
            {
                us.CelebrateUnitAnimation();
                Debug.Log("Success PLAYING DOPICI");
                us.InstantiatedUnitCard.PlayLevelUpAnimation();
                if (!us.CheckComboUnlock())
                {
                    us.PlayStatsUgrade();
                }
            }
        }
        else if (UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection))
        {
            // The unit list is refreshed on every reply. The celebration plays only on success,
            // and only if a UnitMenuSettings exists for that unit ID.
            UIScreenController.instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).RefreshInstantiatedUnitsData();

            if (success)
            {
                UnitMenuSettings ums = UIScreenController.instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).GetUnitMenuSettings(unitID);
                if (ums != null)
                {
                    ums.MyIdleManager.PlayCelebrationAnimation();
                    ums.PlayLevelUpAnimation();
                }
            }
        }

        requestFinished = true;
    }

    /// <summary>
    /// Request ID 8. It is a periodic ping whose reply is only checked for maintenance keys through
    /// CheckMaintenance.
    /// </summary>
    public IEnumerator IE_RequestKeepAlive()
    {
        requestFinished = false;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 8);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        CheckMaintenance(receivedData);

        Debug.Log("Keep Alive");

        requestFinished = true;
    }

    /// <summary>
    /// Request ID 9. It buys or opens a chest. The chestType, chestStatus and chestRarity keys in
    /// the reply are handled by ProcessRequestResponse. SendChestRewardRequest keeps a second call
    /// from starting while waitingForChestReward is true.
    /// </summary>
    public IEnumerator IE_RequestChestReward(int areaID, int currencyType, int chestType, int rarity = -1)
    {
        waitingForChestReward = true;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 9);
        requestData.AddField("areaID", areaID);
        requestData.AddField("currencyType", currencyType);
        requestData.AddField("chestType", chestType);
        // A rarity of -1 means none and the field is omitted. Otherwise the value is sent one
        // higher, so rarity 0 goes out as chestRarity 1.
        if (rarity > -1)
        {
            requestData.AddField("chestRarity", rarity + 1);
        }

        // During the FreeChest tutorial state, the request is marked with first=1.
        if (NewTutorialManager.instance.MainTutorialState == NewTutorialState.FreeChest)
        {
            requestData.AddField("first", 1);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);

        waitingForChestReward = false;
    }

    /// <summary>
    /// Request ID 10. It claims the coins generated by one area. dc=1 is added only when double
    /// coins are wanted. The area is redrawn on the world map if that screen is showing.
    /// </summary>
    public IEnumerator IE_RequestClaimArea(int areaID, bool doubleCoins)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 10);
        requestData.AddField("areaID", areaID);
        if (doubleCoins)
        {
            requestData.AddField("dc", 1);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // Coins and area data are parsed here and coins again inside ProcessRequestResponse.
        // ProcessRequestResponse also parses area data when a chest status comes back for anything
        // other than the free area chest.
        ParseCoins(receivedData);
        ParseAreaData(receivedData);
        ProcessRequestResponse(receivedData);

        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            (UIScreenController.instance.currentScreen as UIWorldMap).UpdateArea(areaID);
        }
    }

    /// <summary>
    /// Request ID 11. It refreshes all area data. It then updates the world map or the main
    /// screen's chest timer, whichever is current.
    /// </summary>
    public IEnumerator IE_RequestAreasData()
    {
        waitingForAreasData = true;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 11);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseAreaData(receivedData);

        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            (UIScreenController.instance.currentScreen as UIWorldMap).UpdateAreas();
        }

        if (UIScreenController.IsCurrentScreen(UIScreenType.Main))
        {
            (UIScreenController.instance.currentScreen as UIMain).UpdateChestTime();
        }

        waitingForAreasData = false;
    }

    /// <summary>
    /// Request ID 12. It refreshes unit levels, cards and skins. ProcessRequestResponse also starts
    /// it after every successful chest, so new cards appear.
    /// </summary>
    public IEnumerator IE_RequestCharactersData()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 12);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseCharLevelData(receivedData);

        // Calling Show again on the unit selection screen makes it rebuild from the new unit data.
        if (UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection))
        {
            (UIScreenController.instance.currentScreen as UnitSelectionScreen).Show();
        }
    }

    /// <summary>
    /// Request ID 13. It saves tournament progress, with free=1 when no payment applies. The
    /// saveStatus and saveIndex keys in the reply are handled in ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestSaveTournament(int areaID, int tournamentID, bool free = false)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 13);
        requestData.AddField("areaID", areaID);
        requestData.AddField("tournamentID", tournamentID);
        if (free)
        {
            requestData.AddField("free", 1);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Request ID 14. It claims several areas at once. Unlike the single claim, it does not pass
    /// through ProcessRequestResponse, so only coins and area data are applied.
    /// </summary>
    public IEnumerator IE_RequestClaimAreas(int[] areaIDs)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 14);

        // Repeating the field name "areaIDs[]" is the PHP form convention for posting an array.
        // Each ID becomes one element on the server side.
        for (int i = 0; i < areaIDs.Length; i++)
        {
            requestData.AddField("areaIDs[]", areaIDs[i]);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseCoins(receivedData);
        ParseAreaData(receivedData);
        

        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            (UIScreenController.instance.currentScreen as UIWorldMap).UpdateAreas();
        }

        if (UIScreenController.IsCurrentScreen(UIScreenType.Main))
        {
            (UIScreenController.instance.currentScreen as UIMain).UpdateChestTime();
        }
    }

    /// <summary>
    /// Request ID 15. The reply body is never read; only requestFinished tells the caller the post
    /// completed.
    /// </summary>
    public IEnumerator IE_RequestPoolCleanup()
    {
        requestFinished = false;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 15);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        requestFinished = true;
    }


    /// <summary>
    /// Request ID 16. It fetches the boss leaderboard brackets for one area, which
    /// ParseBossLeaderboardData stores on that area.
    /// </summary>
    public IEnumerator IE_RequestBossLeaderboard(int areaID)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 16);
        requestData.AddField("areaID", areaID);


        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseBossLeaderboardData(receivedData);
    }

    /// <summary>
    /// Request ID 17. It refreshes each area's pending boss reward, rank and prices through
    /// ParseBossRewardData.
    /// </summary>
    public IEnumerator IE_RequestBossRewardData()
    {
        waitingForReceiveBossRewards = true;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 17);


        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseBossRewardData(receivedData);

        waitingForReceiveBossRewards = false;
    }


    /// <summary>
    /// Request ID 18. It re-reads the global tuning values. Keys missing from the reply keep their
    /// previous values.
    /// </summary>
    public IEnumerator IE_RequestGlobalSettings()
    {
        waitingForReceiveGlobalSettings = true;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 18);


        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseGlobalSettings(receivedData);

        waitingForReceiveGlobalSettings = false;
    }

    /// <summary>
    /// Request ID 19. It reports the coins, diamonds and experience collected in the last battle,
    /// plus the battle result for online or simulated multiplayer. The server's applied amounts are
    /// stored in GameSettings and handed once to actionBattleResult. Rank upgrade details go into
    /// PVPGameDuanInfo.
    /// </summary>
    public IEnumerator IE_RequestAddDropData()
    {
        waitingForAddDropData = true;

        GameDropCollectedData data = GameSettings.instance.dropCollectedData;


        WWWForm requestData = new WWWForm();
        // Experience is collected plus bonus, but never sent as 0. Example: 0 + 0 becomes 1, while
        // 3 + 2 stays 5.
        int exp = data.expCollected + data.expBonus;
        if (exp == 0)
        {
            exp = 1;
        }
        AddRequiredData(ref requestData, 19);
        requestData.AddField("addCoins", data.coinsCollected);
        requestData.AddField("addDiamonds", data.diamonsCollected);
        requestData.AddField("addExp", exp);

        // The room name is sent only when UIPKPlayerSelect holds the other player's PVP state.
        if(UIPKPlayerSelect.OtherPlayerPVPStateInfo != null)
        {
            requestData.AddField("roomName", UIPKPlayerSelect.OtherPlayerPVPStateInfo.roomName);
        }

        // In online or simulated multiplayer the experience goes to the PK unit, and otherwise to
        // the unit selected for the battle.
        int id = 0;
        if (GameSettings.instance.isOnlineMultiplayerGame || GameSettings.instance.isOnlineMultiplayerGameSimulate)
        {
            id = GameSettings.instance.SelectedPKUniqueID;
        }
        else
        {
            id = GameSettings.instance.selectedUnitUniqueID;
        }

        requestData.AddField("addForUnitID", id);

        // scene is 1 for a real online match and 2 for a simulated one. Single-player battles send
        // neither scene nor win.
        if (GameSettings.instance.isOnlineMultiplayerGame || GameSettings.instance.isOnlineMultiplayerGameSimulate)
        {
            
            if(GameSettings.instance.isOnlineMultiplayerGame)
            {
                requestData.AddField("scene", 1);
            }
            else if(GameSettings.instance.isOnlineMultiplayerGameSimulate)
            {
                requestData.AddField("scene", 2);
            }

            // win is -1 for a quit, 1 for strictly more round wins, and 0 otherwise, so a tie
            // sends 0. myWins is sent only when the player did not quit.
            BattleResults br = GameSettings.instance.lastPKResults;
            if (br.quit > 0)
            {
                requestData.AddField("win", -1);
            }
            else
            {
                if (br.myWins > br.opponentWins)
                {
                    requestData.AddField("win", 1);
                }
                else
                {
                    requestData.AddField("win", 0);
                }

                requestData.AddField("myWins", br.myWins);
            }

        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        // On an HTTP or network error the body is not parsed. Instead the connection check popup
        // is started.
        if ( request.isHttpError || request.isNetworkError )
        {
            Debug.LogError( request.error );
            CheckingInternetPopup.Instance.CheckInternetStatus();
        }
        else
        {
            Debug.Log("RequestAddDropData:\n" + request.downloadHandler.text);

            string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
            Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

            // The reply can carry updated player totals and unit level data, including exp for the
            // unit, so both are parsed before the added amounts are read.
            ParsePlayerData(receivedData);
            ParseCharLevelData(receivedData);

            // The added amounts come from the server's echo of addCoins, addDiamonds and addExp.
            // Each defaults to 0 when missing, so the reward UI shows what the server applied
            // rather than what was sent.
            int coin = 0;
            if (receivedData.ContainsKey("addCoins"))
            {
                coin = int.Parse(receivedData["addCoins"]);
            }

            int gem = 0;
            if (receivedData.ContainsKey("addDiamonds"))
            {
                gem = int.Parse(receivedData["addDiamonds"]);
            }

            int exp2 = 0;
            if (receivedData.ContainsKey("addExp"))
            {
                exp2 = int.Parse(receivedData["addExp"]);
            }
            GameSettings.instance.BattleResultAddedCoinCount = coin;
            GameSettings.instance.BattleResultAddedDiamodeCount = gem;
            GameSettings.instance.BattleResultAddedExpCount = exp2;

            // actionBattleResult is one-shot. It is set to null right after the call, so the next
            // drop report does not trigger it again unless it is assigned anew.
            if (actionBattleResult != null)
            {
                actionBattleResult(coin, gem, exp2);

                actionBattleResult = null;
            }


            // PVPGameDuanInfo is replaced only when dan_upgrade is present. dan_old and dan_new
            // are copied when they exist. When dan_upgrade is absent, the earlier dictionary
            // stays.
            if (receivedData.ContainsKey("dan_upgrade"))
            {
                GameSettings.instance.PVPGameDuanInfo = new Dictionary<string, string>();
                GameSettings.instance.PVPGameDuanInfo.Add("dan_upgrade", receivedData["dan_upgrade"]);
                if (receivedData.ContainsKey("dan_old"))
                {
                    GameSettings.instance.PVPGameDuanInfo.Add("dan_old", receivedData["dan_old"]);
                }
                if (receivedData.ContainsKey("dan_new"))
                {
                    GameSettings.instance.PVPGameDuanInfo.Add("dan_new", receivedData["dan_new"]);
                }
            }

            waitingForAddDropData = false;
        }
    }

    /// <summary>
    /// Reuses request ID 19 to grant a fixed coin and gem amount. Experience is 0 and the unit ID
    /// is 0. No multiplayer fields are sent, and only player totals are parsed back.
    /// </summary>
    public IEnumerator IE_RequestAddDropData2(int coins, int gems)
    {
        waitingForAddDropData = true;

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 19);
        requestData.AddField("addCoins", coins);
        requestData.AddField("addDiamonds", gems);
        requestData.AddField("addExp", 0);
        requestData.AddField("addForUnitID", 0);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log("RequestAddDropData:\n" + request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParsePlayerData(receivedData);

        waitingForAddDropData = false;
    }

    /// <summary>
    /// Request ID 20. It reports a finished tutorial step, and the server's tutorialState is then
    /// stored by ParseTutorialState. The switch only picks the analytics step number. States not
    /// listed keep step -1.
    /// </summary>
    public IEnumerator IE_RequestCompleteTutorialState(TutorialState state)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 20);
        requestData.AddField("tutorialState", (int)state);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        int tutStep = -1;
        switch (state)
        {
            case TutorialState.FirstGame:
                tutStep = 5;
                break;
            case TutorialState.MenuNickname:
                tutStep = 6;
                break;
            case TutorialState.MenuTourney1:
                tutStep = 7;
                break;
            case TutorialState.MenuTourney2:
                tutStep = 8;
                break;
            case TutorialState.MenuTourneyWon:
                tutStep = 10;
                break;
            case TutorialState.MenuConsumables:
                tutStep = 11;
                break;
            case TutorialState.MenuNextArea:
                tutStep = 12;
                break;
            case TutorialState.MenuRewardArea:
                tutStep = 13;
                break;
            case TutorialState.MenuChest:
                tutStep = 9;
                break;
        }


        if (state == TutorialState.MenuChest)
        {
            tutStep = 9;
        }


        // The tutorial analytics event is sent only when the reply contains tutorialState. The
        // event uses the state held in saveData at this point, because ParseTutorialState runs
        // after it.
        if (receivedData.ContainsKey("tutorialState"))
        {
            Analytics.Instance.logTutorialEvent(GameSettings.instance.saveData.tutorialState.ToString(), tutStep);
        }
        ParseTutorialState(receivedData);
    }

    /// <summary>
    /// Request ID 21. It fetches the shop product list. platform is 1 on Android and 0 on every
    /// other runtime.
    /// </summary>
    public IEnumerator IE_RequestPurchasesData()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 21);
        int platform = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParsePurchases( receivedData );
    }

    /// <summary>
    /// Request ID 22. It claims a free key. Key and currency changes are applied through
    /// ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestFreeKey()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 22);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Request ID 23. The FreeGemType is sent as its integer value, and the reply goes through
    /// ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestFreeGems(FreeGemType type)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 23);

        int m_type = (int)type;
        requestData.AddField("type", m_type);
        
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Request ID 24. It loads the chest price and drop tables into GameSettings.chestData.
    /// </summary>
    public IEnumerator IE_RequestChestData()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 24);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseChestData(receivedData);
    }

    /// <summary>
    /// Request ID 25. It fetches an area's consumables. ProcessRequestResponse reads consumables
    /// plus the numbered consumablesN key for that area.
    /// </summary>
    public IEnumerator IE_RequestConsumables(int areaID)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 25);
        requestData.AddField("areaID", areaID);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Request ID 26. It sets the consumables assigned to an area to the value passed in as
    /// changes.
    /// </summary>
    public IEnumerator IE_RequestSetConsumables(int areaID, int changes)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 26);
        requestData.AddField("areaID", areaID);
        requestData.AddField("consumables", changes);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Request ID 27. It reports consumables used in a tournament match. The reply is only logged,
    /// not parsed.
    /// </summary>
    public IEnumerator IE_RequestConsumeConsumables(int areaID, int tournamentID, int opponentID, int consumables)
    {
        // With zero or a negative count, nothing is posted and the coroutine ends at once.
        if (consumables <= 0)
        {
            yield break;
        }


        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 27);
        requestData.AddField("areaID", areaID);
        requestData.AddField("tournamentID", tournamentID);
        requestData.AddField("opponentID", opponentID);
        requestData.AddField("consumables", consumables);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
    }

    /// <summary>
    /// Request ID 28. It exchanges currency for a coin pack. The buyMoney key in the reply is
    /// handled by ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestBuyMoney(int id)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 28);
        requestData.AddField("id", id);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Request ID 29. It sends a store receipt for the server to consume. The shop's buy buttons
    /// are re-enabled and the purchase GUI reset before the reply is parsed, whatever the outcome.
    /// </summary>
    public IEnumerator IE_RequestConsumeInApp(string receipt, int id)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 29);
        int platform = 0;

        // The macOS editor is treated like Android. Both send platform 1 and send the receipt
        // Base64-encoded; every other runtime sends it as is with platform 0.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
        {
            platform = 1;
            receipt = Functions.Base64Encode(receipt);
        }

        requestData.AddField("receipt", receipt);
        requestData.AddField("id", id);
        requestData.AddField("platform", platform);
        const string MANUAL_ADD_MONEY_KEY_PLEASE_DONT_STEAL_THX = "PAYLOAD_KEY_PLACEHOLDER";
        // payload is the SHA-1 hash, computed by Functions, of the platform, the product id and
        // the constant above joined with dots. Example: platform 1 and id 4 hash "1.4." followed
        // by the constant.
        requestData.AddField("payload", Functions.SHA1HashStringForUTF8String(platform + "." + id + "." + MANUAL_ADD_MONEY_KEY_PLEASE_DONT_STEAL_THX));

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);





        Purchaser.Instance.ResetPurchaseGUI();

        if (UIScreenController.instance != null)
        {
            (UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
        }

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Request ID 30. It fetches both challenge slots. challengeDataRequested is false until
    /// ParseChallengesData has finished, and then the optional callback runs.
    /// </summary>
    public IEnumerator IE_RequestChallengesData(System.Action callback = null)
    {
        challengeDataRequested = false;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 30);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        Debug.Log(requestText);

        ParseChallengesData(receivedData);

        challengeDataRequested = true;

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// This and the following one-line methods only start the matching coroutine on this singleton,
    /// so callers do not need their own MonoBehaviour. Those returning Coroutine can be yielded on
    /// to wait for the reply.
    /// </summary>
    public void SendClaimArea(int areaID, bool doubleCoins = false)
    {
        StartCoroutine(IE_RequestClaimArea(areaID, doubleCoins));
    }

    public void SendClaimAreas(int[] areaID)
    {
        StartCoroutine(IE_RequestClaimAreas(areaID));
    }

    public void SendBattleResults(int areaID, int tournamentID, BattleResults br)
    {
        StartCoroutine(IE_SendBattleResults(areaID, tournamentID, br));
    }

    public void SendUnlockAreaRequest(int areaID)
    {
        StartCoroutine(IE_SendUnlockAreaRequest(areaID));
    }

    public void SendChestRewardRequest(int areaID, int currencyType, int chestType = 0, int rarity = -1)
    {
        // The in-flight flag makes a second tap while a chest request is pending do nothing.
        if (waitingForChestReward == true)
            return;

        // isPausedAchievementUpdate is cleared before every chest request that is actually
        // started.
        GameSettings.instance.isPausedAchievementUpdate = false;
        StartCoroutine(IE_RequestChestReward(areaID, currencyType, chestType, rarity));
    }

    public void SendBuyMoneyRequest(int id)
    {
        StartCoroutine(IE_RequestBuyMoney(id));
    }

    public void SendConsumeInAppRequest(string receipt, int id)
    {
        StartCoroutine(IE_RequestConsumeInApp(receipt, id));
    }

    public void KeepAliveRequest()
    {
        StartCoroutine(IE_RequestKeepAlive());
    }

    public Coroutine SendAreasDataRequest()
    {
        return StartCoroutine(IE_RequestAreasData());
    }

    public Coroutine SendCharactersDataRequest()
    {
        return StartCoroutine(IE_RequestCharactersData());
    }

    public void SendRequestSaveTournament(int areaID, int tournamentID, bool free = false)
    {
        StartCoroutine(IE_RequestSaveTournament(areaID, tournamentID, free));
    }

    public void RequestBattleResults()
    {
        StartCoroutine(IE_RequestBattleResults());
    }

    public void RequestBossRewards()
    {
        StartCoroutine(IE_RequestBossRewardData());
    }

    public void RequestChestData()
    {
        StartCoroutine(IE_RequestChestData());
    }

    public void SendCollectedDropData()
    {
        StartCoroutine(IE_RequestAddDropData());
    }

	/// <summary>
	/// A one-shot listener for IE_RequestAddDropData. It receives the coins, gems and experience
	/// the server applied, and is cleared after it has been called once.
	/// </summary>
	public System.Action<int,int,int> actionBattleResult;
    /// <summary>
    /// Despite the name, the requests run one after another. Yielding an IEnumerator nests it, so
    /// each factory is called only after the previous request's coroutine has finished. Null
    /// entries are logged and skipped, and the log numbers start at 1.
    /// </summary>
    IEnumerator IE_SendConcurrentRequests(System.Func<IEnumerator>[] requests)
    {
        for (int i = 0; i < requests.Length; i++)
        {
            if (requests[i] != null)
            {
                yield return requests[i]();
                Debug.Log("Concurrent request " + (i + 1) + " finished");
            }
            else
            {
                Debug.Log("Concurrent request " + (i + 1) + " is null, skipping");
            }
        }

        Debug.Log("All concurrent requests finished");
    }

    /// <summary>
    /// The params array lets callers pass any number of coroutine factories, for example
    /// SendConcurrentRequests(IE_RequestAreasData, IE_RequestChestData).
    /// </summary>
    public void SendConcurrentRequests(params System.Func<IEnumerator>[] requests)
    {
        StartCoroutine(IE_SendConcurrentRequests(requests));
    }

    public void SendCompleteTutorialState(TutorialState state)
    {
        StartCoroutine(IE_RequestCompleteTutorialState(state));
    }

    public void RequestPurchases()
    {
        StartCoroutine(IE_RequestPurchasesData());
    }

    public void RequestFreeKey()
    {
        StartCoroutine(IE_RequestFreeKey());
    }

    public void RequestFreeGems(FreeGemType type)
    {
        StartCoroutine(IE_RequestFreeGems(type));
    }

    /// <summary>
    /// Every request carries these five fields. Without stored credentials, pid is -1 and secret is
    /// empty, which is how the first starting-data call asks the server for new credentials. The
    /// version is the constant 20.
    /// </summary>
    void AddRequiredData(ref WWWForm form, int requestID)
    {
        form.AddField("requestID", requestID);
        form.AddField("pid", GetUserPid());
        form.AddField("secret", GetUserSecret());
        form.AddField("udid", ReadUDID());
        form.AddField("version", 20);
    }

    /// <summary>
    /// The server's current time is handed to TimeManager as an int. Upgrade events and area claim
    /// states are compared against that clock.
    /// </summary>
    void ParseServerTime(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("time"))
        {
            TimeManager.Instance.SetTime(int.Parse(receivedData["time"]));
        }
    }

    /// <summary>
    /// The lobby is active only when the reply's lobby value is exactly "ok". A missing key counts
    /// as inactive. The Facebook request and the result are passed on to SocialManager.
    /// </summary>
    void ProcessLobbyActive(FacebookRequest fr, Dictionary<string, string> receivedData)
    {
        bool lobbyActive = false;
        if (receivedData.ContainsKey("lobby"))
        {
            lobbyActive = receivedData["lobby"].Equals("ok");
        }

        SocialManager.instance.HandleAppRequest(fr, lobbyActive);
    }

    /// <summary>
    /// Shared reply handler for most requests. Each block checks for its own key and acts on it
    /// independently, so one reply can update mail, chests, unlocks, currencies, saves,
    /// consumables, coin purchases, leaderboards and the daily bonus at once. Blocks that drive UI
    /// first check that the right popup or screen is present.
    /// </summary>
    void ProcessRequestResponse(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("mailReward"))
        {
            // Mail results are applied only when a NewsPopup is the current popup. Only in that
            // case is mailID read, so a reply without mailID is fine otherwise.
            bool isNewsPopup = PopupManager.instance.IsShowingPopUp && PopupManager.instance.GetActualPopup is NewsPopup;
            if (receivedData["mailReward"].Equals("success"))
            {
                if (isNewsPopup)
                {
                    int mailID = int.Parse(receivedData["mailID"]);
                    (PopupManager.instance.GetActualPopup as NewsPopup).CollectMailReward(mailID);
                }
            }
            else if (isNewsPopup)
            {
                int mailID = int.Parse(receivedData["mailID"]);
                (PopupManager.instance.GetActualPopup as NewsPopup).CollectFailed(mailID);
            }
        }

        if (receivedData.ContainsKey("chestStatus"))
        {
            // Whenever chestStatus is present, chestType must also be present, because it is
            // parsed before the status is looked at.
            ChestType chestType = (ChestType)int.Parse(receivedData["chestType"]);
            string chestStatus = receivedData["chestStatus"];

            if (chestStatus.Equals("nocurrency"))
            {
                if (UIScreenController.instance != null)
                {
                    UIShop shop = UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop;
                    shop.SetCategory(ShopItemType.coin);
                    // Already on the shop, the first navigation tab is selected. From any other
                    // screen the shop is switched to after its category has been set to coins.
                    if (UIScreenController.IsCurrentScreen(UIScreenType.Shop))
                    {
                        shop.OnNavBarClicked(0);
                    }
                    else
                    {
                        UIScreenController.instance.SwitchToScreen(UIScreenType.Shop);
                    }

                    if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                    {
                        Singleton<PopupManager>.Instance.ShowFreeGemsPopup(3);
                    }

                    Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoGems"));
                }
            }
            else if (chestStatus.Equals("failed"))
            {
                // Each failed chest kind re-enables the UI that started it. A boss chest resets
                // the boss popup's claim, a shop chest turns the buy buttons back on, and a
                // challenge chest tells the leaderboard tab its claim failed.
                if (chestType == ChestType.boss)
                {
                    if (PopupManager.instance.GetActualPopup is BossPopup)
                    {
                        (PopupManager.instance.GetActualPopup as BossPopup).UpdateExecuteClaim(false);
                    }
                }
                else if (chestType == ChestType.shop)
                {
                    if (UIScreenController.instance != null)
                    {
                        (UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
                    }
                }
                else if (chestType == ChestType.challenge && PopupManager.instance.GetActualPopup is ChallengePopup)
                {
                    ((PopupManager.instance.GetActualPopup as ChallengePopup).tabs[2] as LeaderboardTab).leaderboard.OnFailedClaim();
                }
            }
            else if (chestStatus.Equals("success"))
            {
                // A successful chest needs chestRarity and chestArea keys. A missing one throws
                // when it is read here.
                int rarityIndex = int.Parse(receivedData["chestRarity"]);
                Debug.LogError("irarity:" + rarityIndex);
                ChestRarity chestRarity = ChestRarity.epic;
                // Indexes up to 4 are cast straight to ChestRarity. Anything higher becomes epic.
                // Example: 2 gives (ChestRarity)2, while 7 gives epic.
                if (rarityIndex <= 4)
                {
                    chestRarity = (ChestRarity)rarityIndex;
                }

                int chestArea = int.Parse(receivedData["chestArea"]);

                if (chestType == ChestType.area)
                {
                    // Area 0 is treated as the free reward chest. Its area data is parsed here so
                    // the shop's free-chest state is set from fresh data, and the general area
                    // parse further down is skipped for it.
                    if (chestArea == 0)
                    {
                        ParseAreaData(receivedData);
                        if (UIScreenController.instance != null)
                        {
                            UIShop shop = UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop;
                            shop.SetItemsBuyState(true);
                            shop.SetFreeChestState(true);
                        }

                        Analytics.Instance.logFreeChest("Free Reward Chest", Currency.free, 0);
                    }

                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {
                        { "action_type", "open" },
                        { "chest_type", "area" },
                        { "keys_used", string.Empty }
                    };
                    Analytics.Instance.ChestAction(parameters);
                }
                else if (chestType == ChestType.boss)
                {
                    // Setting bossReward to -1 marks the area's boss reward as claimed.
                    // ParseBossRewardData uses the same value for areas with no pending reward.
                    GameSettings.instance.areas[chestArea].bossReward = -1;

                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {
                        { "action_type", "bought" },
                        { "chest_type", "boss" },
                        { "keys_used", string.Empty }
                    };
                    Analytics.Instance.ChestAction(parameters);
                }
                else if (chestType == ChestType.shop)
                {
                    if (UIScreenController.instance != null)
                    {
                        (UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
                    }

                    // For a shop chest the purchased product is found by matching its ID to the
                    // rarity index. Its gem price comes from the chestData entry with the same ID,
                    // or 0 if there is none, and is only used for analytics.
                    for (int i = 0; i < Purchaser.Instance.iapList.Count; i++)
                    {
                        Purchaser.IAPProduct product = Purchaser.Instance.iapList[i];
                        if (product.type == ShopItemType.chest && product.id == rarityIndex)
                        {
                            int gemsPrice = 0;
                            for (int j = 0; j < GameSettings.instance.chestData.Count; j++)
                            {
                                if (GameSettings.instance.chestData[j].id == rarityIndex)
                                {
                                    gemsPrice = GameSettings.instance.chestData[j].gemsPrice;
                                    break;
                                }
                            }

                            Analytics.Instance.logPurchaseEvent(product.productName.ToUpper(), Currency.gems, gemsPrice, "shop");

                            Dictionary<string, object> parameters = new Dictionary<string, object>()
                            {
                                { "action_type", "bought" },
                                { "chest_type", product.productName },
                                { "keys_used", string.Empty }
                            };
                            Analytics.Instance.ChestAction(parameters);
                            break;
                        }
                    }
                }
                else if (chestType == ChestType.pack)
                {
                    AudioManager.instance.PlayEffect(AudioMenu.instance.buy);

                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {
                        { "action_type", "bought" },
                        { "chest_type", "starter pack" },
                        { "keys_used", string.Empty }
                    };
                    Analytics.Instance.ChestAction(parameters);

                    // Buying the starter pack sets the claimed flag and saves straight away. The
                    // flag is also sent back to the server through IE_RequestUpdateSavedStates.
                    GameSettings.instance.saveData.starterPackClaimed = true;
                    GameSettings.instance.SaveAll();
                }
                else if (chestType == ChestType.challenge)
                {
                    // When a challenge chest is claimed from the challenge popup, the leaderboard
                    // timer is reset and the popup is allowed to close and then closed.
                    if (PopupManager.instance.GetActualPopup is ChallengePopup)
                    {
                        ((PopupManager.instance.GetActualPopup as ChallengePopup).tabs[2] as LeaderboardTab).leaderboard.ResetRequestTimer();
                        PopupManager.instance.CanHide = true;
                        PopupManager.instance.HideActualPopupByTappingElsewhere();
                    }

                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {
                        { "action_type", "open" },
                        { "chest_type", "challenge" },
                        { "keys_used", string.Empty }
                    };
                    Analytics.Instance.ChestAction(parameters);

                    GameSettings.instance.leaderboardChallengeResultsData.Clear();
                }

                // Every successful chest ends the same way. The open popup is shown with the whole
                // reply so it can read the drops, area data is refreshed, the map or main screen
                // is updated, and a character data request is started so new cards show up.
                PopupManager.instance.ShowChestOpenPopup(chestType, chestRarity, receivedData);

                if (chestType != ChestType.area || chestArea != 0)
                {
                    ParseAreaData(receivedData);
                }

                if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                {
                    (UIScreenController.instance.currentScreen as UIWorldMap).UpdateAreas();
                }

                if (UIScreenController.IsCurrentScreen(UIScreenType.Main))
                {
                    (UIScreenController.instance.currentScreen as UIMain).UpdateChestTime();
                }

                SendCharactersDataRequest();
            }
        }

        if (receivedData.ContainsKey("unlockStatus"))
        {
            if (receivedData["unlockStatus"].Equals("success"))
            {
                Debug.Log("Unlock ok");
                int unlockArea = int.Parse(receivedData["unlockArea"]);
                // The unlocked area is capped at GameSettings.MAX_AREA, so a value one past the
                // last area unlocks the last one. Analytics logs the area before it as finished.
                if (unlockArea > GameSettings.MAX_AREA)
                {
                    unlockArea = GameSettings.MAX_AREA;
                }

                GameSettings.instance.UnlockArea(unlockArea);
                Analytics.Instance.logTournamentDoneEvent("Area: " + (unlockArea - 1));

                if (UIScreenController.instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                {
                    (UIScreenController.instance.currentScreen as UIWorldMap).UpdateArea(unlockArea);
                }

                GameSettings.instance.CheckAreaAchievements();
            }
            else
            {
                Debug.Log("Unlock Failed");
            }
        }

        // These common fields are parsed on every reply that reaches this method, after the status
        // blocks above. Chest and unlock effects therefore run before the new currency totals are
        // stored.
        ParseCharLevelData(receivedData);
        ParseCoins(receivedData);
        ParseGems(receivedData);
        ParseKeys(receivedData);
        ParseConsumables(receivedData);

        // The saveIndex key is required when saveStatus is "success". It is passed to the tourney
        // list popup only if that popup is open.
        if (receivedData.ContainsKey("saveStatus") && receivedData["saveStatus"].Equals("success"))
        {
            int saveIndex = int.Parse(receivedData["saveIndex"]);
            if (PopupManager.instance.GetActualPopup is TourneyListPopup)
            {
                (PopupManager.instance.GetActualPopup as TourneyListPopup).UpdateSaveStatus(saveIndex);
            }
        }

        // Per-area consumables arrive as consumablesN next to the plain consumables key. Only the
        // first N found is applied because of the break. Example: consumables2 updates areas[2]
        // and nothing else.
        if (receivedData.ContainsKey("consumables"))
        {
            for (int i = 0; i < GameSettings.instance.areas.Length; i++)
            {
                string consumablesKey = "consumables" + i;
                if (receivedData.ContainsKey(consumablesKey))
                {
                    GameSettings.instance.areas[i].activeConsumables = int.Parse(receivedData[consumablesKey]);
                    if (UIScreenController.instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                    {
                        (UIScreenController.instance.currentScreen as UIWorldMap).areas[i].UpdateConsumables();
                    }
                    break;
                }
            }
        }

        // The shop's buy buttons are re-enabled whenever buyMoney is present. The ID of the last
        // coin pack bought is read from the shop so the purchase can be logged.
        if (receivedData.ContainsKey("buyMoney"))
        {
            int lastCoinsID = -1;
            if (UIScreenController.instance != null)
            {
                UIShop shop = UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop;
                shop.SetItemsBuyState(true);
                lastCoinsID = shop.LastCoinsIDPurchased;
            }

            // On "ok", the coin pack with that ID is logged as bought with gems at its rewardGems
            // value. Nothing is logged when the shop did not report an ID, which leaves it at -1.
            if (receivedData["buyMoney"].Equals("ok"))
            {
                if (lastCoinsID > -1)
                {
                    for (int i = 0; i < Purchaser.Instance.iapList.Count; i++)
                    {
                        Purchaser.IAPProduct product = Purchaser.Instance.iapList[i];
                        if (product.type == ShopItemType.coin && product.id == lastCoinsID)
                        {
                            Analytics.Instance.logPurchaseEvent(product.productName.ToUpper(), Currency.gems, product.rewardGems, "shop");
                            break;
                        }
                    }
                }
            }
            else if (receivedData["buyMoney"].Equals("nocurrency"))
            {
                (UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.coin);
                if (UIScreenController.IsCurrentScreen(UIScreenType.Shop))
                {
                    (UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(1);
                }
                else
                {
                    UIScreenController.instance.SwitchToScreen(UIScreenType.Shop);
                }

                Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoGems"));
            }
        }

        // The score leaderboard is rebuilt from sl0, sl1, … until a key is missing. Each entry is
        // "id,name,score,rankDifference,badge,serverRank", and id can be "playerID-fbID". Example:
        // "12-345,Ann,500,2,1,0" gives playerID 12, fbID 345, score 500 and the running rank.
        // Fields that fail TryParse stay 0.
        if (receivedData.ContainsKey("scoreLeaderboard"))
        {
            GameSettings.instance.leaderboardScoreData.Clear();
            int rank = 1;
            for (int i = 0; ; i++)
            {
                string recordKey = "sl" + i;
                if (receivedData.ContainsKey(recordKey))
                {
                    string[] split = receivedData[recordKey].Split(',');
                    LeaderboardRecord record = new LeaderboardRecord();
                    // If the id field has a dash but does not split into exactly two parts, both
                    // playerID and fbID keep their defaults.
                    if (split[0].Contains("-"))
                    {
                        string[] idSplit = split[0].Split('-');
                        if (idSplit.Length == 2)
                        {
                            int.TryParse(idSplit[0], out record.playerID);
                            long.TryParse(idSplit[1], out record.fbID);
                        }
                    }
                    else
                    {
                        int.TryParse(split[0], out record.playerID);
                    }

                    record.name = split[1];
                    int.TryParse(split[2], out record.score);
                    // The running rank is counted from 1 in list order. A positive server rank
                    // below overrides it, but the counter still goes up for the next entry.
                    record.rank = rank++;
                    int.TryParse(split[3], out record.rankDifference);
                    int.TryParse(split[4], out record.badge);

                    int serverRank = 0;
                    int.TryParse(split[5], out serverRank);
                    if (serverRank > 0)
                    {
                        record.rank = serverRank;
                    }

                    // The entry at key sl100 always shows the local player's own badge, whatever
                    // badge field it came with.
                    if (i == 100)
                    {
                        record.badge = GameSettings.instance.playerData.badge;
                    }

                    GameSettings.instance.leaderboardScoreData.Add(record);
                }
                else
                {
                    break;
                }
            }
        }

        // Same layout as the score leaderboard, read from cl0, cl1, … and with two extra fields,
        // count and exp. Example: "7,Bo,90,0,2,15,3,0" gives playerID 7, rank 15 and count 3, and
        // exp falls back to the player's own exp.
        if (receivedData.ContainsKey("challengeLeaderboard"))
        {
            GameSettings.instance.leaderboardChallengeData.Clear();
            int rank = 1;
            for (int i = 0; ; i++)
            {
                string recordKey = "cl" + i;
                if (receivedData.ContainsKey(recordKey))
                {
                    string[] split = receivedData[recordKey].Split(',');
                    LeaderboardRecord record = new LeaderboardRecord();
                    if (split[0].Contains("-"))
                    {
                        string[] idSplit = split[0].Split('-');
                        if (idSplit.Length == 2)
                        {
                            int.TryParse(idSplit[0], out record.playerID);
                            long.TryParse(idSplit[1], out record.fbID);
                        }
                    }
                    else
                    {
                        int.TryParse(split[0], out record.playerID);
                    }

                    record.name = split[1];
                    int.TryParse(split[2], out record.score);
                    record.rank = rank++;
                    int.TryParse(split[3], out record.rankDifference);
                    int.TryParse(split[4], out record.badge);

                    int serverRank = 0;
                    int.TryParse(split[5], out serverRank);
                    if (serverRank > 0)
                    {
                        record.rank = serverRank;
                    }

                    int.TryParse(split[6], out record.count);
                    int.TryParse(split[7], out record.exp);
                    // An exp of 0, or a field that fails to parse, is replaced by the local
                    // player's experience.
                    if (record.exp == 0)
                    {
                        record.exp = GameSettings.instance.playerData.exp;
                    }

                    if (i == 100)
                    {
                        record.badge = GameSettings.instance.playerData.badge;
                    }

                    GameSettings.instance.leaderboardChallengeData.Add(record);
                }
                else
                {
                    break;
                }
            }
        }

        // challengeSettings is "seasonDuration,lastStart". Both parts are required integers.
        if (receivedData.ContainsKey("challengeSettings"))
        {
            string[] split = receivedData["challengeSettings"].Split(',');
            GameSettings.instance.challengeLeaderboardSettings.seasonDuration = int.Parse(split[0]);
            GameSettings.instance.challengeLeaderboardSettings.lastStart = int.Parse(split[1]);
        }

        if (receivedData.ContainsKey("dailyBonusRequest"))
        {
            if (receivedData["dailyBonusRequest"].Equals("success"))
            {
                // A successful daily bonus stamps today's server time as the last day claimed,
                // before any reward details are read.
                GameSettings.instance.saveData.dailyBonusLastDay = TimeManager.Instance.ServerTime;

                // When several card keys are present, common wins, then rare, then epic. The value
                // is "charID-count", for example "14-3".
                string cardKey = string.Empty;
                if (receivedData.ContainsKey("dailyCommon"))
                {
                    cardKey = "dailyCommon";
                }
                else if (receivedData.ContainsKey("dailyRare"))
                {
                    cardKey = "dailyRare";
                }
                else if (receivedData.ContainsKey("dailyEpic"))
                {
                    cardKey = "dailyEpic";
                }

                // Length greater than 2 only checks that one of the card keys was found, since an
                // empty key means none was.
                if (cardKey.Length > 2)
                {
                    string[] cardSplit = receivedData[cardKey].Split('-');
                    int charID = int.Parse(cardSplit[0]);
                    int count = int.Parse(cardSplit[1]);
                    // The save slot is chosen by the unit's own rarity, not by which key carried
                    // the card. A card sent under dailyRare for a common unit is therefore stored
                    // in the common slot.
                    Rarity rarity = GameSettings.instance.GetUnitData(charID).unitRarity;

                    if (rarity == Rarity.Common)
                    {
                        GameSettings.instance.saveData.dailyCommonID = charID;
                        GameSettings.instance.saveData.dailyCommonCount = count;
                    }
                    else if (rarity == Rarity.Rare)
                    {
                        GameSettings.instance.saveData.dailyRareID = charID;
                        GameSettings.instance.saveData.dailyRareCount = count;
                    }
                    else if (rarity == Rarity.Epic)
                    {
                        GameSettings.instance.saveData.dailyEpicID = charID;
                        GameSettings.instance.saveData.dailyEpicCount = count;
                    }

                    GameSettings.instance.SaveAll();

                    if (PopupManager.instance.GetActualPopup is DailyBonusPopup)
                    {
                        (PopupManager.instance.GetActualPopup as DailyBonusPopup).CollectCard(charID, count);
                    }
                }

                // When coins or gems are part of the bonus, the currency bar pauses for 1.2
                // seconds so the popup's collect animation can play before the new total shows.
                if (receivedData.ContainsKey("dailyCoins") && PopupManager.instance.GetActualPopup is DailyBonusPopup)
                {
                    CurrencyBar.instance.PauseCoinsUpdate(1.2f);
                    (PopupManager.instance.GetActualPopup as DailyBonusPopup).CollectCurrency(Currency.coins);
                }

                if (receivedData.ContainsKey("dailyGems") && PopupManager.instance.GetActualPopup is DailyBonusPopup)
                {
                    CurrencyBar.instance.PauseGemsUpdate(1.2f);
                    (PopupManager.instance.GetActualPopup as DailyBonusPopup).CollectCurrency(Currency.gems);
                }
            }
            else if (PopupManager.instance.GetActualPopup is DailyBonusPopup)
            {
                (PopupManager.instance.GetActualPopup as DailyBonusPopup).CollectFailed();
            }
        }

        // Any addPlayerExp value that contains "success" reports the player's current experience
        // as a score to SocialManager.
        if (receivedData.ContainsKey("addPlayerExp") && receivedData["addPlayerExp"].Contains("success"))
        {
            SocialManager.instance.ReportScoreProgress(GameSettings.instance.playerData.exp);
        }
    }

    /// <summary>
    /// Removes PHP diagnostics that the server may print before the data. The body is split on CRLF
    /// or LF, and empty lines plus any line containing "Notice:", "Warning:" or "Error:" are
    /// dropped. The remaining lines are joined with nothing between them. Example: "Notice:
    /// x\nstatus:success;\npid:5;" becomes "status:success;pid:5;".
    /// </summary>
    string RemoveLogsFromPHP(string data)
    {
        string[] lines = data.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
        string text = string.Empty;

        for (int i = 0; i < lines.Length; i++)
        {
            // A data line is dropped whole if it contains one of the three markers anywhere, not
            // only at its start.
            if (lines[i].Length > 0 && !lines[i].Contains("Notice:") && !lines[i].Contains("Warning:") && !lines[i].Contains("Error:"))
            {
                text += lines[i];
            }
            else
            {
                if (lines[i].Length > 0)
                    Debug.Log("<color=red>Removing from response:</color> " + lines[i]);
            }
        }

        return text;
    }

    /// <summary>
    /// Applies every player-level key the reply contains. Each helper only acts when its key is
    /// present, so a partial reply leaves the other fields untouched.
    /// </summary>
    public void ParsePlayerData(Dictionary<string, string> receivedData)
    {
        ParseNickname(receivedData);
        ParseCoins(receivedData);
        ParseGems(receivedData);
        ParseKeys(receivedData);
        ParseConsumables(receivedData);
        ParseTutorialState(receivedData);
        // ParseExp and ParsePlayerExp both write playerData.exp. ParsePlayerExp runs later, so
        // playerExp wins when both keys arrive.
        ParseExp(receivedData);
        ParseFaceThemeState(receivedData);
        ParseFaceID(receivedData);
        ParseSavedStates(receivedData);
        ParseDailyBonus(receivedData);
        ParsePlayerExp(receivedData);

        // boughtInapp is true for any value above 0.
        if (receivedData.ContainsKey("boughtInapp"))
        {
            GameSettings.instance.playerData.boughtInapp = (int.Parse(receivedData["boughtInapp"]) > 0);
        }

        if (receivedData.ContainsKey("badge"))
        {
            GameSettings.instance.playerData.badge = int.Parse(receivedData["badge"]);
        }
    }

    void ParseNickname(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("nickname"))
        {
            GameSettings.instance.playerData.nickname = receivedData["nickname"];
        }
    }

    void ParseCoins(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("coins"))
        {
            int coins = int.Parse(receivedData["coins"]);
            GameSettings.instance.playerData.coins = coins;
        }
    }

    /// <summary>
    /// The gem icon shakes only when the new total differs from the stored one and a CurrencyBar
    /// exists. The total is stored either way.
    /// </summary>
    void ParseGems(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("gems"))
        {
            int gems = int.Parse(receivedData["gems"]);

            if (GameSettings.instance.playerData.gems != gems)
            {
                if (CurrencyBar.instance != null)
                {
                    CurrencyBar.instance.ShakeCurrencyIcon(Currency.gems, true);
                }
            }

            GameSettings.instance.playerData.gems = gems;
        }
    }

    void ParseKeys(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("ads"))
        {
            // ads may carry several '|' separated parts, but only the first is used, as the
            // free-key ad count.
            string[] keysSplit = receivedData["ads"].Split('|');
            GameSettings.instance.freeKeyAds = int.Parse(keysSplit[0]);
        }

        if (receivedData.ContainsKey("keys"))
        {
            // Keys are kept as a float, so fractional keys are possible.
            float keys = float.Parse(receivedData["keys"]);

            // The key icon shakes only when the whole number of keys changes. Example: 2.4 to 2.9
            // does not shake, while 2.9 to 3.1 does.
            if (Mathf.Floor(GameSettings.instance.playerData.keys) != Mathf.Floor(keys))
            {
                if (CurrencyBar.instance != null)
                {
                    CurrencyBar.instance.ShakeCurrencyIcon(Currency.keys, true);
                }
            }

            GameSettings.instance.playerData.keys = keys;

            // An open ChestUnlockPopup is re-initialized so its prices and buttons reflect the new
            // key count.
            if (PopupManager.instance.GetActualPopup is ChestUnlockPopup)
            {
                ChestUnlockPopup cup = PopupManager.instance.GetActualPopup as ChestUnlockPopup;
                cup.Initialize();
            }
        }
    }

    /// <summary>
    /// The plain consumables key sets the player's overall consumables total. The per-area counts
    /// come from consumablesN in ProcessRequestResponse.
    /// </summary>
    void ParseConsumables(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("consumables"))
        {
            string consumablesString = receivedData["consumables"];
            int consumables = int.Parse(consumablesString);
            GameSettings.instance.playerData.consumables = consumables;
        }
    }

    /// <summary>
    /// The integer is cast to TutorialState without a range check, so any number from the server is
    /// accepted.
    /// </summary>
    void ParseTutorialState(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("tutorialState"))
        {
            GameSettings.instance.saveData.tutorialState = (TutorialState)int.Parse(receivedData["tutorialState"]);
        }
    }

    void ParseFaceThemeState(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("faceThemeState"))
        {
            GameSettings.instance.saveData.options.faceType = int.Parse(receivedData["faceThemeState"]);
        }
    }


    void ParseFaceID(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("faceID"))
        {
            GameSettings.instance.playerData.fbID = receivedData["faceID"];
        }

    }

    /// <summary>
    /// The list is cleared even when the reply has no skinOffers key, so a reply without offers
    /// leaves it empty. Otherwise each comma-separated value is added as an int.
    /// </summary>
    void ParseSkinOffers(Dictionary<string, string> receivedData)
    {
        GameSettings.instance.skinOfferCounts.Clear();

        if (receivedData.ContainsKey("skinOffers"))
        {
            string[] split = receivedData["skinOffers"].Split(',');
            for (int i = 0; i < split.Length; i++)
            {
                GameSettings.instance.skinOfferCounts.Add(int.Parse(split[i]));
            }
        }
    }

    /// <summary>
    /// savedStates is a string of '0' and '1' characters. Their order matches the list
    /// IE_RequestUpdateSavedStates builds: savedTournament first and multiplayerTutorialShowed at
    /// index 22.
    /// </summary>
    void ParseSavedStates(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("savedStates"))
        {
            string s = receivedData["savedStates"];

            // Strings shorter than 21 characters are ignored completely. Characters 21 and 22 are
            // optional, so 21-, 22- and 23-character strings are all accepted.
            if (s.Length >= 21)
            {
                SaveData save = GameSettings.instance.saveData;
                // Flags are merged with OR. The server can switch a local flag on but never off.
                // Example: a local true with a '0' from the server stays true.
                save.savedTournament |= s[0].Equals('1');
                save.saveTutorialShowed |= s[1].Equals('1');
                save.cageTutorialShowed |= s[2].Equals('1');
                save.teslaTutorialShowed |= s[3].Equals('1');
                save.freezeTutorialShowed |= s[4].Equals('1');
                save.upgradeTutorialShowed |= s[5].Equals('1');
                save.comboTutorialShowed |= s[6].Equals('1');
                save.firstComboUnlocked |= s[7].Equals('1');
                save.playPressedAtLeastOnce |= s[8].Equals('1');
                save.chestUnlockPopupShowed |= s[9].Equals('1');
                save.rateUsAfterBossShowed |= s[10].Equals('1');
                save.rateUsArea4Showed |= s[11].Equals('1');
                save.areaDefeatedTutorialShowed |= s[12].Equals('1');
                save.bossTutorialHandShowed |= s[13].Equals('1');
                save.leaderboardTutorialHandShowed |= s[14].Equals('1');
                save.leaderboardPopupShowed |= s[15].Equals('1');
                save.playedBossFight |= s[16].Equals('1');
                save.hasLinkedFacebook |= s[17].Equals('1');
                save.notificationsShowedAfterUpgrade |= s[18].Equals('1');
                save.starterPackClaimed |= s[19].Equals('1');
                save.showedBossTutorial |= s[20].Equals('1');
                if (s.Length >= 22)
                    save.challengeTutorialShowed |= s[21].Equals('1');
                if (s.Length >= 23)
                    save.multiplayerTutorialShowed |= s[22].Equals('1');
            }
           
        }
    }
	
	/// <summary>
	/// dailyBonus is "currentIndex,lastDay". Both parts are required integers.
	/// </summary>
	void ParseDailyBonus(Dictionary<string, string> receivedData)
	{
        if(receivedData.ContainsKey("dailyBonus"))
        {
            string[] split = receivedData["dailyBonus"].Split(',');
            GameSettings.instance.saveData.dailyBonusCurrentIndex = int.Parse(split[0]);
            GameSettings.instance.saveData.dailyBonusLastDay = int.Parse(split[1]);
        }
	}

    void ParseExp(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("exp"))
        {
            GameSettings.instance.playerData.exp = int.Parse(receivedData["exp"]);
        }
    }

    void ParsePlayerExp(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("playerExp"))
        {
            GameSettings.instance.playerData.exp = int.Parse(receivedData["playerExp"]);
        }
    }

    /// <summary>
    /// Reads unit records char0, char1, … until a char key is missing. Every record needs all eight
    /// keys with the same index, or reading throws. It updates level, pending level, upgrade timer,
    /// skin, first-seen unlocked skins, cards and exp. It then schedules or cancels the
    /// upgrade-completion event in TimeManager.
    /// </summary>
    void ParseCharLevelData(Dictionary<string, string> receivedData)
    {
        for (int i = 0; ; i++)
        {
            string charKey = "char" + i;
            string levelKey = "level" + i;
            string newLevelKey = "newLevel" + i;
            string upgradeTimeKey = "upgradeTime" + i;
            string cardsKey = "cards" + i;
            string expKey = "exp" + i;
            string skinKey = "skin" + i;
            string unlockedSkinsKey = "unlockedskins" + i;
            if (receivedData.ContainsKey(charKey))
            {
                int charID = int.Parse(receivedData[charKey]);
                // level is the current level. newLevel is the level a pending upgrade will reach.
                // upgradeTime is that upgrade's completion time, and 0 means none is pending.
                int level = int.Parse(receivedData[levelKey]);
                int newlevel = int.Parse(receivedData[newLevelKey]);
                int upgradeTime = int.Parse(receivedData[upgradeTimeKey]);
                int cards = int.Parse(receivedData[cardsKey]);
                int exp = int.Parse(receivedData[expKey]);
                int skin = int.Parse(receivedData[skinKey]);
                string unlockedSkins = receivedData[unlockedSkinsKey];

                UnitData data = GameSettings.instance.GetUnitData(charID);
                // After a gem upgrade, the animation is flagged when the server's level is higher
                // than the stored one and no timer remains. Example: stored 3, received level 4
                // with upgradeTime 0.
                if (receivedData.ContainsKey("upgradedWithGems"))
                {
                    if (level > data.Level && upgradeTime == 0)
                    {
                        data.playUpgradeAnim = true;
                    }
                }
                else
                {
                    // For a timed upgrade, the animation is flagged only when a pending upgrade
                    // was known locally and the server now reports no timer and a new level that
                    // differs. Example: stored Level 3, newLevel 4, upgradeCompleteTime 5000, then
                    // a reply with newLevel 4 and upgradeTime 0.
                    if (data.newLevel != data.Level &&
                        data.upgradeCompleteTime > 0 && newlevel != data.Level && upgradeTime == 0)
                    {
                        data.playUpgradeAnim = true;
                    }
                }
                // The old values have been compared above before they are overwritten here.
                // Reordering these steps would break the animation checks.
                data.Level = level;
                data.newLevel = newlevel;
                data.upgradeCompleteTime = upgradeTime;
                data.skinIndex = skin;
                // Unlocked skins are read only the first time, while the list is still null. Later
                // replies do not change this unit's unlocked skins here. Empty entries and values
                // that fail TryParse are skipped.
                if (data.unlockedSkins == null)
                {
                    data.unlockedSkins = new List<int>();

                    string[] split = unlockedSkins.Split(',');

                    for (int j = 0; j < split.Length; j++)
                    {
                        if (split[j].Length > 0)
                        {
                            int id = -1;
                            int.TryParse(split[j], out id);
                            if (id > -1)
                            {
                                data.unlockedSkins.Add(id);
                            }
                        }
                    }
                }

                // justUnlocked is set when the unit was at level 1 with 0 cards and now has cards.
                // Every other case clears it.
                if ((data.Level == 1) && (data.cards == 0) && (cards > 0))
                {
                    data.justUnlocked = true;
                }
                else
                {
                    data.justUnlocked = false;
                }
                data.cards = cards;
                data.exp = exp;

                GameSettings.instance.SetUnitData(data);
                // A future completion time registers a TimeManager event under EventID.charUpdate
                // for this charID. The event starts IE_RequestCompleteUpgrade. charID is declared
                // inside the loop, so each event captures its own unit. When the time has passed
                // or is 0, the event is removed.
                if (upgradeTime > TimeManager.Instance.ServerTime)
                {
                    Debug.Log("adding event with timestamp " + upgradeTime);
                    TimeManager.Instance.AddEvent(upgradeTime, () =>
                    {
                        StartCoroutine(IE_RequestCompleteUpgrade(charID));
                    }, TimeManager.EventID.charUpdate, charID);
                }
                else
                {
                    TimeManager.Instance.RemoveEvent(TimeManager.EventID.charUpdate, charID);
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the skin price list from skinsetting0, skinsetting1, … Each value is
    /// "skinID,charID,coins,gems". The list is cleared first, so a reply without these keys empties
    /// it.
    /// </summary>
    void ParseCharSkins(Dictionary<string, string> receivedData)
    {
        GameSettings.instance.characterSkins.Clear();
        for (int i = 0; ; i++)
        {
            string charSkin = "skinsetting" + i;
            if (receivedData.ContainsKey(charSkin))
            {
                string[] split = receivedData[charSkin].Split(new char[] { ',' });
                int id = int.Parse(split[0]);
                int charID = int.Parse(split[1]);
                int coins = int.Parse(split[2]);
                int gems = int.Parse(split[3]);

                CharacterSkin skin = new CharacterSkin();
                skin.id = id;
                skin.charID = charID;
                skin.coins = coins;
                skin.gems = gems;

                GameSettings.instance.characterSkins.Add(skin);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Parses "type.count|type.count" into ActiveConsumable entries. '.' closes a type, '|' closes
    /// a count, and the last character also closes a count. Example: "2.5|3.1" gives (2,5) and
    /// (3,1). An empty string gives an empty list, and a trailing '|' adds nothing.
    /// </summary>
    public List<ActiveConsumable> ParseActiveConsumables(string data)
    {
        List<ActiveConsumable> ac = new List<ActiveConsumable>();
        ac.Clear();
        string temp = string.Empty;
        string tempType = string.Empty;
        string tempValue = string.Empty;

        for (int i = 0; i < data.Length; i++)
        {
            char c = data[i];

            // An entry is emitted as soon as both a type and a count are waiting. Both are then
            // cleared for the next pair.
            if (c.Equals('.'))
            {
                tempType = temp;
                temp = string.Empty;
            }
            else if (c.Equals('|'))
            {
                tempValue = temp;
                temp = string.Empty;
            }
            else
            {
                temp += c;

                if (i == data.Length - 1)
                {
                    tempValue = temp;
                    temp = string.Empty;
                }
            }

            if (tempType.Length > 0 && tempValue.Length > 0)
            {
                ActiveConsumable acTemp = new ActiveConsumable();
                acTemp.type = (Consumables)int.Parse(tempType);
                acTemp.count = int.Parse(tempValue);
                ac.Add(acTemp);

                tempType = string.Empty;
                tempValue = string.Empty;
            }
        }

        return ac;
    }

    /// <summary>
    /// Reads area0, area1, … until one is missing. Each comma list is matched to the stored area
    /// with the same type number, so area0 does not have to be areas[0]. The fixed fields, the
    /// claim state and the state are computed. Then the extra tokens for tournament status and for
    /// the per-tournament opponent list are scanned, and the optional bossN key is applied.
    /// </summary>
    void ParseAreaData(Dictionary<string, string> receivedData, bool forceUpdate = false)
    {
        int parsedAreas = 0;
        for (int i = 0; ; i++)
        {
            string areaKey = "area" + i;
            string bossKey = "boss" + i;
            if (receivedData.ContainsKey(areaKey))
            {
                parsedAreas++;
                string[] split = receivedData[areaKey].Split(',');

                int areaIndex = 0;

                for (int j = 0; j < GameSettings.instance.areas.Length; j++)
                {
                    if ((int)GameSettings.instance.areas[j].type == int.Parse(split[0]))
                    {
                        // Fixed layout after the type: 1 shieldTime, 2 chest available (0 means
                        // no), 3 chest type, 4 key price, 5 gem price, 6 generation start, 7
                        // generated coins, 8 boss defeated, 9 coin maximum, 10 unlocked
                        // tournaments, 11 save type, 12 won, 13 consumables, 14 defending
                        // character.
                        GameSettings.instance.areas[j].shieldTime = int.Parse(split[1]);
                        GameSettings.instance.areas[j].chestAvailable = int.Parse(split[2]) == 0 ? false : true;
                        GameSettings.instance.areas[j].chestType = int.Parse(split[3]);
                        GameSettings.instance.areas[j].keysPrice = int.Parse(split[4]);
                        GameSettings.instance.areas[j].gemsPrice = int.Parse(split[5]);

                        GameSettings.instance.areas[j].generatedCoins = int.Parse(split[7]);
                        bool bossDefeated = int.Parse(split[8]) == 0 ? false : true; //attacker
                        int generateStart = int.Parse(split[6]);
                        GameSettings.instance.areas[j].generateTime = generateStart;
                        GameSettings.instance.areas[j].generateCoinsMax = int.Parse(split[9]);
                        GameSettings.instance.areas[j].unlockedTournaments = int.Parse(split[10]);
   

                        GameSettings.instance.areas[j].saveType = int.Parse(split[11]);
                        GameSettings.instance.areas[j].won = int.Parse(split[12]) == 0 ? false : true; //defender
						
						
					      //ak area.won a uplynul cely cas na zberanie, status nadobudne "can claim"
                        int timePassed = TimeManager.Instance.ServerTime - generateStart;
                        // A coinsGenerateSeconds of 0 falls back to 120 seconds, so the division
                        // below never divides by zero.
                        int cgs = GameSettings.instance.globals.coinsGenerateSeconds == 0 ? 120 : GameSettings.instance.globals.coinsGenerateSeconds;
                        // Integer division runs before RoundToInt, so partial periods are dropped.
                        // Example: 1500 seconds at 120 per period gives 12.
                        int cMax = Mathf.RoundToInt(timePassed / cgs);
                        // An area the player won becomes claimable, with claimState 2, when
                        // generation started more than 10 periods ago or coins have already piled
                        // up. Example: start 1000, server time 2500, period 120 gives 12 periods,
                        // which is more than 10, so it is claimable.
                        if (GameSettings.instance.areas[j].won && ((generateStart > 0 && cMax > 10) || (GameSettings.instance.areas[j].generatedCoins > 0)))
                        {
                            GameSettings.instance.areas[j].claimState = 2;
                        }
                        else
                        {
                            GameSettings.instance.areas[j].claimState = 0;
                        }
						
						
						
                        GameSettings.instance.areas[j].activeConsumables = int.Parse(split[13]);
                        GameSettings.instance.areas[j].defendingCharID = int.Parse(split[14]);

                        // A defeated boss means the area is taken. Otherwise any started
                        // generation or held coins means occupied, and both of these unlock the
                        // boss. Everything else stays simply unlocked.
                        if (bossDefeated)
                        {
                            GameSettings.instance.areas[j].state = AreaState.taken;
                            GameSettings.instance.areas[j].bossUnlocked = true;
                        }
                        else if (
                                (GameSettings.instance.areas[j].generatedCoins > 0 || generateStart > 0)
                            )
                        {
                            GameSettings.instance.areas[j].state = AreaState.occupied;
                            GameSettings.instance.areas[j].bossUnlocked = true;
                        }
                        else
                        {
                            GameSettings.instance.areas[j].state = AreaState.unlocked;

                        }

                        // The moment of this update is recorded so later code can measure elapsed
                        // time from it.
                        GameSettings.instance.areas[j].updatedAtTime = TimeManager.Instance.ServerTime;

                        int tournamentIndex = 0;
                        int parsedAttackers = 0;

                        for (int k = 0; k < split.Length; k++)
                        {
                            // Tournament tokens must come in order tour0, tour1, … because the
                            // index only moves forward after a match. The part after the dash
                            // decides the status: 1 is Won, 2 is Lost, anything else is None.
                            // Example: "tour1-2" marks tournament 1 as lost.
                            if (split[k].Contains("tour" + tournamentIndex))
                            {
                                string[] tourIndexSeparator = split[k].Split('-');
                                TournamentStatus ts = TournamentStatus.None;
                                if (tourIndexSeparator[1].Equals("1"))
                                {
                                    ts = TournamentStatus.Won;
                                }
                                else if (tourIndexSeparator[1].Equals("2"))
                                {
                                    ts = TournamentStatus.Lost;
                                }
                                GameSettings.instance.areas[j].tournaments[tournamentIndex].tournamentStatus = ts;
                                tournamentIndex++;
                            }

                            // Tokens with this tag hold '|' separated fields: the tag with the
                            // tournament index after its first eight characters, then character
                            // ID, name and a long ID. Each one replaces that tournament's list
                            // with a single entry whose score is "0:2".
                            if (split[k].Contains("attacker"))
                            {
                                string[] attSeparator = split[k].Split('|');
                                OpponentSettings attacker = new OpponentSettings();
                                attacker.charID = int.Parse(attSeparator[1]);
                                attacker.name = attSeparator[2];
                                attacker.fbID = long.Parse(attSeparator[3]);
                                attacker.score = "0:2";

                                List<OpponentSettings> att = new List<OpponentSettings>();
                                att.Add(attacker);
                                int index = int.Parse(attSeparator[0].Substring(8));
                                GameSettings.instance.areas[j].tournaments[index].attackers = att;
                    
                                parsedAttackers++;
                            }  
                        }

                        areaIndex = j;
                        break;
                    }
                }

                // The bossN key, "duration,lastStart", applies to the area that was matched. It is
                // applied even if no stored type matched, in which case areaIndex keeps its
                // starting value 0.
                if (receivedData.ContainsKey(bossKey))
                {
                    string[] bossSplit = receivedData[bossKey].Split(',');
                    GameSettings.instance.areas[areaIndex].bossDuration = int.Parse(bossSplit[0]);
                    GameSettings.instance.areas[areaIndex].bossLastStart = int.Parse(bossSplit[1]);

                    // Boss data for an area unlocks the boss of the area before it. That earlier
                    // area's bossTimestamp is set from its own bossLastStart only when it is
                    // taken, or won with no generation running, and the timestamp is still 0.
                    // Otherwise the timestamp is reset to 0.
                    if (areaIndex > 0)
                    {
                        GameSettings.instance.areas[areaIndex - 1].bossUnlocked = true;
                        if (GameSettings.instance.areas[areaIndex - 1].state == AreaState.taken ||
                            (GameSettings.instance.areas[areaIndex - 1].generateTime == 0 &&
                             GameSettings.instance.areas[areaIndex - 1].won
                            )
                        )
                        {
                            if (GameSettings.instance.areas[areaIndex - 1].bossTimestamp == 0)
                            {
                                GameSettings.instance.areas[areaIndex - 1].bossTimestamp = GameSettings.instance.areas[areaIndex - 1].bossLastStart;
                            }
                        }
                        else
                        {
                            GameSettings.instance.areas[areaIndex - 1].bossTimestamp = 0;
                        }
                    }
                }
            }
            else
            {
                break;
            }
        }

        // Without a claimStatus key, GameSettings re-checks which areas can be claimed with double
        // coins.
        if (!receivedData.ContainsKey("claimStatus"))
        {
            GameSettings.instance.CheckDoubleClaimStatus();
        }

        // Saving happens even when no area keys were parsed. Achievements and the forced screen
        // refresh below need at least one parsed area.
        GameSettings.instance.SaveAll();

        if (parsedAreas > 0)
        {
            GameSettings.instance.CheckAreaAchievements();

            // Only the tournament-data request passes forceUpdate. Other callers redraw the
            // screens themselves after this returns.
            if (forceUpdate)
            {
                // update what we have
                if (UIScreenController.instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                {
                    (UIScreenController.instance.currentScreen as UIWorldMap).UpdateAreas();
                }

                if (UIScreenController.IsCurrentScreen(UIScreenType.Main))
                {
                    (UIScreenController.instance.currentScreen as UIMain).UpdateChestTime();
                }
            }
        }
    }

    /// <summary>
    /// Builds a discounted deal from keys starting with prefix: Rarity, Coins, Gems, Dis, Dur and
    /// Key. With "sa" the deal data goes to starterPackSaleData and the product ID is 100. Any
    /// other prefix goes to oneTimeOfferData with ID 101. Without the Rarity key nothing changes.
    /// With it, all the other keys must exist.
    /// </summary>
    void ParseDealData(Dictionary<string, string> receivedData, string prefix, ref Purchaser.IAPProduct productToAssignTo)
    {
        if (receivedData.ContainsKey(prefix + "Rarity"))
        {
            DealSaleData dsd = new DealSaleData();
            dsd.chestRarity = (ChestRarity)(int.Parse(receivedData[prefix + "Rarity"]));
            dsd.coins = int.Parse(receivedData[prefix + "Coins"]);
            dsd.gems = int.Parse(receivedData[prefix + "Gems"]);
            dsd.discountPercent = int.Parse(receivedData[prefix + "Dis"]);
            dsd.duration = int.Parse(receivedData[prefix + "Dur"]);

            if (prefix.Equals("sa"))
            {
                GameSettings.instance.starterPackSaleData = dsd;
            }
            else
            {
                GameSettings.instance.oneTimeOfferData = dsd;
            }



            Purchaser.IAPProduct temp = new Purchaser.IAPProduct();
            temp.isValid = true;
            temp.key = receivedData[prefix + "Key"];

            if (prefix.Equals("sa"))
            {
                temp.id = 100;
            }
            else
            {
                temp.id = 101;
            }

            // A new product replaces the Purchaser field through the ref parameter. It is marked
            // valid and carries only the store key and the ID.
            productToAssignTo = temp;
        }
    }

    /// <summary>
    /// Rebuilds chestData from chest0, chest1, … Each entry's ID is its key index, which is what
    /// ProcessRequestResponse matches shop chests against. Each needs 22 comma fields: prices, min
    /// and max ranges for coins, gems, consumables, common, rare, epic and mp, then six area rates.
    /// </summary>
    void ParseChestData(Dictionary<string, string> receivedData)
    {
        GameSettings.instance.chestData.Clear();
        for (int i = 0; ; i++)
        {
            string chestKey = "chest" + i;
            if (receivedData.ContainsKey(chestKey))
            {
                string[] split = receivedData[chestKey].Split(',');
                ChestData cd = new ChestData();
                cd.id = i;
                cd.keysPrice = int.Parse(split[0]);
                cd.gemsPrice = int.Parse(split[1]);
                cd.coinsMin = int.Parse(split[2]);
                cd.coinsMax = int.Parse(split[3]);
                cd.gemsMin = int.Parse(split[4]);
                cd.gemsMax = int.Parse(split[5]);
                cd.consumabesMin = int.Parse(split[6]);
                cd.consumablesMax = int.Parse(split[7]);
                cd.commonMin = int.Parse(split[8]);
                cd.commonMax = int.Parse(split[9]);
                cd.rareMin = int.Parse(split[10]);
                cd.rareMax = int.Parse(split[11]);
                cd.epicMin = int.Parse(split[12]);
                cd.epicMax = int.Parse(split[13]);
                cd.mpMin = int.Parse(split[14]);
                cd.mpMax = int.Parse(split[15]);
                cd.areaRates = new List<float>();
                cd.areaRates.Add(float.Parse(split[16]));
                cd.areaRates.Add(float.Parse(split[17]));
                cd.areaRates.Add(float.Parse(split[18]));
                cd.areaRates.Add(float.Parse(split[19]));
                cd.areaRates.Add(float.Parse(split[20]));
                cd.areaRates.Add(float.Parse(split[21]));
                GameSettings.instance.chestData.Add(cd);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Stores one area's boss leaderboard. bossleaderboardid picks the area, and IDs at or past the
    /// area count make it return with nothing changed. Brackets b0, b1, … have a reward and a
    /// percentage. Each bracket holds entries bNname0, bNplayerid0, bNscore0 and bNrank0 until a
    /// playerid key is missing.
    /// </summary>
    void ParseBossLeaderboardData(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("bossleaderboardid"))
        {
            int areaID = int.Parse(receivedData["bossleaderboardid"]);
            if (areaID < GameSettings.instance.areas.Length)
            {

                if (GameSettings.instance.areas[areaID].bossLeaderboard == null)
                    GameSettings.instance.areas[areaID].bossLeaderboard = new List<BossLeaderboardBracket>();

                // The player's own boss record is reset to a blank record on each update. Nothing
                // in this method fills it again.
                GameSettings.instance.areas[areaID].playerBossRecord = new LeaderboardRecord();
            }
            else
            {
                return;
            }

            GameSettings.instance.areas[areaID].bossLeaderboard.Clear();
            for (int i = 0; ; i++)
            {
                string bracketPrefix = "b" + i;
                string bracketRewardKey = bracketPrefix + "reward";
                string bracketPercentKey = bracketPrefix + "percentage";
                if (receivedData.ContainsKey(bracketRewardKey))
                {
                    BossLeaderboardBracket bracket = new BossLeaderboardBracket();
                    bracket.reward = int.Parse(receivedData[bracketRewardKey]);
                    bracket.bracketPercentage = int.Parse(receivedData[bracketPercentKey]);
                    bracket.scores = new List<LeaderboardRecord>();

                    for (int j = 0; ; j++)
                    {
                        string nameKey = bracketPrefix + "name" + j;
                        string playerIDKey = bracketPrefix + "playerid" + j;
                        string scoreKey = bracketPrefix + "score" + j;
                        string rankKey = bracketPrefix + "rank" + j;
                        if (receivedData.ContainsKey(playerIDKey))
                        {
                            string name = receivedData[nameKey];
                            int playerID = int.Parse(receivedData[playerIDKey]);
                            int score = int.Parse(receivedData[scoreKey]);
                            int rank = int.Parse(receivedData[rankKey]);

                            bool playerIDExists = false;
                            for (int k = 0; k < bracket.scores.Count; k++)
                            {
                                if (playerID == bracket.scores[k].playerID)
                                {
                                    playerIDExists = true;
                                    break;
                                }
                            }

                            if (playerIDExists)
                            {
                                // A player ID already in the bracket is skipped. The for loop
                                // still moves on to the next j, so reading continues past the
                                // duplicate.
                                continue;
                            }

                            LeaderboardRecord rec = new LeaderboardRecord();
                            rec.name = name;
                            rec.playerID = playerID;
                            rec.score = score;
                            rec.rank = rank;
                            bracket.scores.Add(rec);
                        }
                        else
                        {
                            break;
                        }
                    }

                    GameSettings.instance.areas[areaID].bossLeaderboard.Add(bracket);
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Every area's bossReward is first reset to -1, so areas missing from the reply show no
    /// pending reward. Then bossleaderboardid0, … name the areas that have one, each with
    /// rewardwonN, rankN, keyspriceN and gemspriceN.
    /// </summary>
    void ParseBossRewardData(Dictionary<string, string> receivedData)
    {
        for (int i = 0; i < GameSettings.instance.areas.Length; i++)
        {
            GameSettings.instance.areas[i].bossReward = -1;
        }

        for (int i = 0; ; i++)
        {
            string areaKey = "bossleaderboardid" + i;
            if (receivedData.ContainsKey(areaKey))
            {
                int areaID = int.Parse(receivedData[areaKey]);
                GameSettings.instance.areas[areaID].bossReward = int.Parse(receivedData["rewardwon" + i]);
                GameSettings.instance.areas[areaID].bossLastRank = int.Parse(receivedData["rank" + i]);
                GameSettings.instance.areas[areaID].bossKeysPrice = int.Parse(receivedData["keysprice" + i]);
                GameSettings.instance.areas[areaID].bossGemsPrice = int.Parse(receivedData["gemsprice" + i]);
                if (UIScreenController.instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                {
                    (UIScreenController.instance.currentScreen as UIWorldMap).UpdateArea(areaID);
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Appends one AttackResult per resultN key. The layout is "area,tournament,my|opponent
    /// score,opponentID,fbID,charID,level,name,defeatTime,consumables". Example: score "1|2" gives
    /// myScore 1 and opponentScore 2. The consumables text is kept raw for ParseActiveConsumables.
    /// </summary>
    void ParseBattleResults(Dictionary<string, string> receivedData)
    {
        for (int i = 0; ; i++)
        {
            string resultKey = "result" + i;
            if (receivedData.ContainsKey(resultKey))
            {
                string[] split = receivedData[resultKey].Split(',');
                AttackResult ar = new AttackResult();
                ar.areaID = int.Parse(split[0]);
                ar.tournamentID = int.Parse(split[1]);
                string[] score = split[2].Split('|');
                ar.myScore = int.Parse(score[0]);
                ar.opponentScore = int.Parse(score[1]);
                ar.opponentID = int.Parse(split[3]);
                ar.opponentFBID = long.Parse(split[4]);
                ar.opponentCharID = int.Parse(split[5]);
                ar.opponentLevel = int.Parse(split[6]);
                ar.opponentName = split[7];
                ar.defeatTime = int.Parse(split[8]);
                ar.consumables = split[9];
                GameSettings.instance.battleResults.Add(ar);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Each tuning value is updated only when its key is present. Values from earlier replies stay
    /// in effect otherwise.
    /// </summary>
    void ParseGlobalSettings(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("keyToDiamonds"))
        {
            GameSettings.instance.globals.keyToDiamonds = int.Parse(receivedData["keyToDiamonds"]);
        }

        if (receivedData.ContainsKey("coinsGenerate"))
        {
            GameSettings.instance.globals.coinsGenerateSeconds = int.Parse(receivedData["coinsGenerate"]);
        }

        if (receivedData.ContainsKey("mainChallengeTime"))
        {
            GameSettings.instance.globals.mainChallengeTime = int.Parse(receivedData["mainChallengeTime"]);
        }

        if (receivedData.ContainsKey("mainChallengeWaiting"))
        {
            GameSettings.instance.globals.mainChallengeWaiting = int.Parse(receivedData["mainChallengeWaiting"]);
        }

        if (receivedData.ContainsKey("fbChallengeTime"))
        {
            GameSettings.instance.globals.fbChallengeTime = int.Parse(receivedData["fbChallengeTime"]);
        }

        if (receivedData.ContainsKey("mainChallengeSkipPrice"))
        {
            GameSettings.instance.globals.mainChallengeSkipPrice = int.Parse(receivedData["mainChallengeSkipPrice"]);
        }

        if (receivedData.ContainsKey("commercialBreakAfter"))
        {
            GameSettings.instance.globals.commercialBreakAfter = int.Parse(receivedData["commercialBreakAfter"]);
        }
    }

    /// <summary>
    /// Rebuilds Purchaser.iapList from purchase0, purchase1, … Each value has 11 comma fields:
    /// name, type, ID, image, sale percent, reward coins, reward gems, store key, USD price, offer
    /// end time and best-seller flag. The list is cleared first, so a reply with no products
    /// empties it.
    /// </summary>
    void ParsePurchases( Dictionary<string, string> receivedData )
    {
        Purchaser.Instance.iapList.Clear();

        for ( int i = 0; ; ++i )
        {
            var purchaseKey = "purchase" + i;
            if ( receivedData.ContainsKey( purchaseKey ) )
            {
                string[] split = receivedData[ purchaseKey ].Split( ',' );

                var temp = new Purchaser.IAPProduct();

                temp.productName = split[ 0 ];
                temp.type = (ShopItemType)int.Parse( split[ 1 ] );
                temp.id = int.Parse( split[ 2 ] );
                temp.imageRes = int.Parse( split[ 3 ] );
                temp.salePercent = int.Parse( split[ 4 ] );
                temp.rewardCoins = int.Parse( split[ 5 ] );
                temp.rewardGems = int.Parse( split[ 6 ] );
                temp.key = split[ 7 ];
                temp.priceUSD = int.Parse( split[ 8 ] );
                temp.offerEndTime = int.Parse( split[ 9 ] );
                temp.bestSeller = int.Parse( split[ 10 ] ) == 0 ? false : true;

                // Every type except gem is marked valid here. Gem products keep the default
                // isValid value that IAPProduct starts with.
                if ( temp.type != ShopItemType.gem )
                {
                    temp.isValid = true;
                }

                Purchaser.Instance.iapList.Add( temp );
            }
            else
            {
                break;
            }
        }
        
        // The store is reloaded only when at least one product was parsed.
        if ( Purchaser.Instance.iapList.Count > 0 )
        {
            Purchaser.Instance.ReloadInApps();
        }
    }

    /// <summary>
    /// Rebuilds challengesData. First come queue entries for slots 0 and 1 from participantsN. Then
    /// come the full challenge entries from challengeN with rewards and challengers. Each pass
    /// appends its own ChallengeData, so one type can appear twice. Analytics records for challenge
    /// start and end are kept per type index in saveData. The challenge popup is refreshed at the
    /// end.
    /// </summary>
    void ParseChallengesData( Dictionary<string, string> receivedData )
    {
        if ( receivedData.ContainsKey( "avgTime" ) )
        {
            GameSettings.instance.challengeAvgTime = int.Parse( receivedData[ "avgTime" ] );
            // Clamping to the value itself only sets a floor. 45 becomes 60, while 90 stays 90.
            GameSettings.instance.challengeAvgTime = Mathf.Clamp( GameSettings.instance.challengeAvgTime, 60, GameSettings.instance.challengeAvgTime );
        }

        GameSettings.instance.challengesData.Clear();
        // Exactly two slots are read. The slot index becomes the ChallengeType, and participantsN
        // is "count,createdTime,id".
        for ( int i = 0; i < 2; ++i )
        {
            var pKey = "participants" + i;
            if ( receivedData.ContainsKey( pKey ) )
            {
                string[] pSplit = receivedData[ pKey ].Split( ',' );
                int count = int.Parse( pSplit[ 0 ] );
                int createdTime = int.Parse( pSplit[ 1 ] );
                int id = int.Parse( pSplit[ 2 ] );
                var temp = new ChallengeData();
                temp.participants = count;
                temp.type = (ChallengeType)i;
                temp.id = id;
                temp.playersData = new List<ChallengePlayerData>();
                temp.createdTime = createdTime;
                // A queued type-0 challenge waits for its start. Any other type waits for Facebook
                // invites.
                if ( (int)temp.type == 0 )
                {
                    temp.challengeState = ChallengeStateEnum.WaitingForStart;
                }
                else
                {
                    temp.challengeState = ChallengeStateEnum.FBInvite;
                }

                // Queue challengers chNchallengerM only carry "playerID,fbID,name". The full
                // entries below reuse the same keys with more fields.
                for ( int j = 0; ; ++j )
                {
                    var cPKey = "ch" + i + "challenger" + j;
                    if ( receivedData.ContainsKey( cPKey ) )
                    {
                        string[] cpSplit = receivedData[ cPKey ].Split( ',' );
                        int pID = int.Parse( cpSplit[ 0 ] );
                        string fbID = cpSplit[ 1 ];
                        string name = cpSplit[ 2 ];
                        var pTemp = new ChallengePlayerData();
                        pTemp.playerID = pID;
                        pTemp.playerFBID = fbID;
                        pTemp.playerName = name;
                        temp.playersData.Add( pTemp );
                    }
                    else
                    {
                        break;
                    }
                }
                GameSettings.instance.challengesData.Add( temp );
            }
        }

        // challengeN is "id,type,area,startTime,endTime,active,createdTime". Its type field, not
        // the slot index, decides the ChallengeType and the analytics slot.
        for ( int i = 0; i < 2; ++i )
        {
            var cKey = "challenge" + i;
            if ( receivedData.ContainsKey( cKey ) )
            {
                string[] cSplit = receivedData[ cKey ].Split( ',' );
                int id = int.Parse( cSplit[ 0 ] );
                int type = int.Parse( cSplit[ 1 ] ); // - main/fb
                int area = int.Parse( cSplit[ 2 ] );
                int startTime = int.Parse( cSplit[ 3 ] );
                int endTime = int.Parse( cSplit[ 4 ] );
                bool isActive = int.Parse( cSplit[ 5 ] ) == 0 ? false : true;
                int createdTime = int.Parse( cSplit[ 6 ] );


                var data = new ChallengeData();
                data.id = id;
                data.type = (ChallengeType)type;
                // The server's area number is reduced by one before the cast. Area 1 becomes
                // ChallengeArea value 0.
                data.area = (ChallengeArea)(area - 1);        
                data.startTime = startTime;
                data.endTime = endTime;
                data.isActive = isActive;
                data.createdTime = createdTime;

                // A new start record is made when the list has no slot for this type yet, or when
                // the slot belongs to a different challenge ID. speedup_used is true when
                // challengeRebuy is "ok".
                if ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList.Count - 1 < type || ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList.Count - 1 >= type && Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList[ type ].id != id ) )
                {
                    AnalyticsData.challenge_start cs = new AnalyticsData.challenge_start();
                    cs.speedup_used = receivedData.ContainsKey( "challengeRebuy" ) && receivedData[ "challengeRebuy" ].Equals( "ok" );
                    cs.sent = false;
                    cs.id = id;

                    // A short list is padded by adding the same record until index type exists.
                    // Example: an empty list with type 1 gets two copies, at indexes 0 and 1.
                    if ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList.Count - 1 < type )
                    {
                        while ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList.Count - 1 < type )
                        {
                            Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList.Add( cs );
                        }
                    }
                    else
                    {
                        Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList[ type ] = cs;
                    }
                }

                // A start time above 0 means the challenge has begun. It is then InProgress while
                // active and Ended after. With no start time, type 0 waits for start and other
                // types wait for invites.
                if ( startTime > 0 )
                {
                    if ( isActive )
                    {
                        data.challengeState = ChallengeStateEnum.InProgress;

                        // The start event fires once per challenge ID. The record must match this
                        // ID and not be sent yet. Afterwards it is marked sent and written back
                        // into the list slot.
                        if ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList[ type ].id == id )
                        {
                            AnalyticsData.challenge_start cs = Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList[ type ];

                            if ( !cs.sent )
                            {
                                Dictionary<string, object> parameters = new Dictionary<string, object>()
                                {
                                    { "time_in_queue", startTime - createdTime },
                                    { "island_number", area },
                                    { "speedup_used", cs.speedup_used },
                                    { "type", type == 0 ? "normal" : "facebook" }
                                };

                                Analytics.Instance.ChallengeStart( parameters );

                                cs.sent = true;
                                Singleton<GameSettings>.Instance.saveData.analyticsData.challengeStartList[ type ] = cs;

                                IDSEventLogManager.instance.Challenge("1","1", "");
                            }
                        }
                    }
                    else
                    {
                        data.challengeState = ChallengeStateEnum.Ended;
                    }
                }
                else if ( (int)data.type == 0 )
                {
                    data.challengeState = ChallengeStateEnum.WaitingForStart;
                }
                else
                {
                    data.challengeState = ChallengeStateEnum.FBInvite;
                }

                // Reward tiers come from chNrewardM as "rank,coins,gems,keys,exp". They are sorted
                // by ascending rank, so entry 0 is the best place.
                data.playersData = new List<ChallengePlayerData>();
                data.rewardsData = new List<RewardEntry.RewardEntryData>();
                for ( int j = 0; ; ++j )
                {
                    var rKey = "ch" + i + "reward" + j;
                    if ( receivedData.ContainsKey( rKey ) )
                    {
                        string[] rSplit = receivedData[ rKey ].Split( ',' );
                        int rank = int.Parse( rSplit[ 0 ] );
                        int c = int.Parse( rSplit[ 1 ] );
                        int g = int.Parse( rSplit[ 2 ] );
                        int k = int.Parse( rSplit[ 3 ] );
                        int e = int.Parse( rSplit[ 4 ] );
                        RewardEntry.RewardEntryData rTemp = new RewardEntry.RewardEntryData();
                        rTemp.rank = rank;
                        rTemp.coins = c;
                        rTemp.gems = g;
                        rTemp.keys = k;
                        rTemp.exp = e;
                        data.rewardsData.Add( rTemp );
                    }
                    else
                    {
                        break;
                    }
                }

                data.rewardsData.Sort( ( RewardEntry.RewardEntryData x, RewardEntry.RewardEntryData y ) =>
                {
                    return x.rank.CompareTo( y.rank );
                } );

                // Full challenger entries chNchallengerM have ten fields. Character IDs, levels
                // and scores are '-' separated lists, and any element that fails TryParse is
                // skipped. Example: "5-9-" gives the IDs 5 and 9.
                for ( int j = 0; ; ++j )
                {
                    var cKey2 = "ch" + i + "challenger" + j;
                    if ( receivedData.ContainsKey( cKey2 ) )
                    {
                        string[] cSplit2 = receivedData[ cKey2 ].Split( ',' );
                        int pid = int.Parse( cSplit2[ 0 ] );
                        string fid = cSplit2[ 1 ];
                        string name = cSplit2[ 2 ];
                        string[] chid = cSplit2[ 3 ].Split( '-' );
                        string[] lvls = cSplit2[ 4 ].Split( '-' );
                        string[] scrs = cSplit2[ 5 ].Split( '-' );
                        int consum = int.Parse( cSplit2[ 6 ] );
                        int claimState = int.Parse( cSplit2[ 7 ] );
                        int exp = int.Parse( cSplit2[ 8 ] );
                        int skin = int.Parse( cSplit2[ 9 ] );

                        ChallengePlayerData pTemp2 = new ChallengePlayerData();
                        pTemp2.playerID = pid;
                        pTemp2.playerFBID = fid;
                        pTemp2.playerName = name;
                        pTemp2.charIDs = new List<int>();
                        pTemp2.scores = new List<int>();
                        pTemp2.levels = new List<int>();
                        pTemp2.consumables = consum;
                        pTemp2.claimState = claimState;
                        pTemp2.exp = exp;
                        pTemp2.skin = skin;
                        // The first challenger listed is taken to be the owner. isOwner is true
                        // only when that ID is the local player's.
                        if ( j == 0 )
                        {
                            data.isOwner = ( pid == Singleton<GameSettings>.Instance.playerData.id ) ? true : false;
                        }

                        if ( pid == Singleton<GameSettings>.Instance.playerData.id )
                        {
                            // For the local player, claimState 1 switches the challenge back to
                            // Join for type 0, or FBInvite for other types, overriding the state
                            // set from the start time.
                            if ( pTemp2.claimState == 1 )
                            {
                                if ( (int)data.type == 0 )
                                {
                                    data.challengeState = ChallengeStateEnum.Join;
                                }
                                else
                                {
                                    data.challengeState = ChallengeStateEnum.FBInvite;
                                }
                            }
                            else if ( !data.isActive && data.startTime > 0 )
                            {
                                //challenge ended for this player

                                if ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList.Count - 1 < (int)data.type || ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList.Count - 1 >= (int)data.type && Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList[ (int)data.type ].id != data.id ) )
                                {
                                    AnalyticsData.challenge_end ces = new AnalyticsData.challenge_end();

                                    ces.id = data.id;
                                    ces.points_total = pTemp2.GetTotalScore();
                                    ces.type = data.type == 0 ? "normal" : "facebook";
                                    ces.points_wave_first = pTemp2.GetScoreAtIndex( 0 );
                                    ces.points_wave_second = pTemp2.GetScoreAtIndex( 1 );
                                    ces.points_wave_third = pTemp2.GetScoreAtIndex( 2 );
                                    ces.island_number = (int)data.area + 1;
                                    ces.challenge_duration = data.startTime;

                                    // The end record is stored per type with the same padding rule
                                    // as the start list. The placing stays unset until the players
                                    // have been sorted below.
                                    if ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList.Count - 1 < (int)data.type )
                                    {
                                        while ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList.Count - 1 < (int)data.type )
                                        {
                                            Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList.Add( ces );
                                        }
                                    }
                                    else
                                    {
                                        Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList[ (int)data.type ] = ces;
                                    }
                                }
                            }
                        }

                        for ( int l = 0; l < chid.Length; l++ )
                        {
                            int id2 = 0;
                            if ( int.TryParse( chid[ l ], out id2 ) )
                            {
                                pTemp2.charIDs.Add( id2 );
                            }
                        }

                        for ( int l = 0; l < lvls.Length; l++ )
                        {
                            int id2 = 0;
                            if ( int.TryParse( lvls[ l ], out id2 ) )
                            {
                                pTemp2.levels.Add( id2 );
                            }
                        }

                        for ( int l = 0; l < scrs.Length; l++ )
                        {
                            int id2 = 0;
                            if ( int.TryParse( scrs[ l ], out id2 ) )
                            {
                                pTemp2.scores.Add( id2 );
                            }
                        }

                        data.playersData.Add( pTemp2 );
                    }
                    else
                    {
                        break;
                    }
                }
                data.participants = data.playersData.Count;

                // Players are sorted by descending total score. The local player's 1-based
                // position then becomes the placing in the end record, but only when that record
                // belongs to this challenge. Example: the second-highest total gives placing 2.
                data.playersData.Sort( ( ChallengePlayerData x, ChallengePlayerData y ) =>
                {
                    return y.GetTotalScore().CompareTo( x.GetTotalScore() );
                } );

                if ( Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList.Count > (int)data.type && Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList[ (int)data.type ].id == data.id )
                {
                    for ( int k = 0; k < data.playersData.Count; k++ )
                    {
                        if ( data.playersData[ k ].playerID == Singleton<GameSettings>.Instance.playerData.id )
                        {
                            AnalyticsData.challenge_end ces2 = Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList[ (int)data.type ];
                            ces2.placing = k + 1;
                            Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList[ (int)data.type ] = ces2;
                        }
                    }
                }

                GameSettings.instance.challengesData.Add( data );
            }
        }
        
        // The popup is refreshed after every parse, including when no challenge keys arrived and
        // the list is empty.
        Singleton<PopupManager>.Instance.challengePopup.RefreshChallengesData();
    }

    /// <summary>
    /// Handles a joinRequest reply. "ok" clears challengeShowedAfterJoin and re-parses player and
    /// challenge data. "failed" or a dberror does nothing. "nocurrency" closes the popup, moves to
    /// the shop's coin area and shows the no-coins hint. An err key is shown only when joinRequest
    /// is absent.
    /// </summary>
    void ParseJoinChallenge( Dictionary<string, string> receivedData )
    {
        if ( receivedData.ContainsKey( "joinRequest" ) )
        {
            if ( receivedData[ "joinRequest" ].Equals( "ok" ) )
            {
                Singleton<GameSettings>.Instance.saveData.challengeShowedAfterJoin = false;
            
                ParsePlayerData( receivedData );
                ParseChallengesData( receivedData );
            }
            else if ( receivedData[ "joinRequest" ].Equals( "failed" ) || receivedData[ "joinRequest" ].Contains( "dberror" ) )
            {
                
            }
            else if ( receivedData[ "joinRequest" ].Equals( "nocurrency" ) )
            {
                // Already on the shop, navigation tab 1 is selected. Otherwise the category is set
                // to coins before switching to the shop.
                PopupManager.instance.HideActualPopupByTappingElsewhere();

                if ( UIScreenController.IsCurrentScreen( UIScreenType.Shop ) )
                {
                    ( UIScreenController.instance.GetScreen( UIScreenType.Shop ) as UIShop ).OnNavBarClicked( 1 );
                }
                else
                {
                    ( UIScreenController.instance.GetScreen( UIScreenType.Shop ) as UIShop ).SetCategory( ShopItemType.coin );
                    UIScreenController.instance.SwitchToScreen( UIScreenType.Shop );
                }
                
                TextMessage.instance.ShowMessage( I2.Loc.ScriptLocalization.Get( "hintNoCoins" ) );
            }
        }
        else if ( receivedData.ContainsKey( "err" ) )
        {
            TextMessage.instance.ShowMessage( receivedData[ "err" ] );
        }
    }

    /// <summary>
    /// Reads the four challenge reward amounts, each 0 when its key is missing, into a dictionary
    /// keyed coins, gems, keys and exp for EndedChallengeState.ShowReward. The player's new totals
    /// are also applied, so the currency bar and the reward display agree.
    /// </summary>
    Dictionary<string, int> ParseChallengeRewardData( Dictionary<string, string> receivedData )
    {
        int c = 0;
        int g = 0;
        int k = 0;
        int e = 0;

        if ( receivedData.ContainsKey( "challengeRewardCoins" ) )
        {
            c = int.Parse( receivedData[ "challengeRewardCoins" ] );
        }

        if ( receivedData.ContainsKey( "challengeRewardGems" ) )
        {
            g = int.Parse( receivedData[ "challengeRewardGems" ] );
        }

        if ( receivedData.ContainsKey( "challengeRewardKeys" ) )
        {
            k = int.Parse( receivedData[ "challengeRewardKeys" ] );
        }

        if ( receivedData.ContainsKey( "challengeRewardExp" ) )
        {
            e = int.Parse( receivedData[ "challengeRewardExp" ] );
        }

        Dictionary<string, int> rewards = new Dictionary<string, int>();
        rewards.Add( "coins", c );
        rewards.Add( "gems", g );
        rewards.Add( "keys", k );
        rewards.Add( "exp", e );

        ParsePlayerData( receivedData );

        return rewards;
    }

    /// <summary>
    /// Rebuilds the challenge results list from clr0, clr1, … as
    /// "id,fbID,name,rank,score,rankDifference,leaderboardID". An fbID that fails TryParse stays 0.
    /// </summary>
    void ParseChallengeLeaderboardResults(Dictionary<string, string> receivedData)
    {
        Singleton<GameSettings>.Instance.leaderboardChallengeResultsData.Clear();
        for (int i = 0; ; i++)
        {
            string lKey = "clr" + i;
            if (receivedData.ContainsKey(lKey))
            {
                LeaderboardRecord lbr = new LeaderboardRecord();

                string[] split = receivedData[lKey].Split(',');
                int id = int.Parse(split[0]);
                string fbID = split[1];
                string name = split[2];
                lbr.playerID = id;
                lbr.name = name;
                long.TryParse(fbID, out lbr.fbID);
                lbr.rank = int.Parse(split[3]);
                lbr.score = int.Parse(split[4]);
                lbr.rankDifference = int.Parse(split[5]);
                lbr.leaderboardID = int.Parse(split[6]);

                // A leaderboard ID different from the last round seen marks the results as not yet
                // shown and remembers the new round, so the results popup appears once per round.
                if (Singleton<GameSettings>.Instance.saveData.lastChallengeRound != lbr.leaderboardID)
                {
                    Singleton<GameSettings>.Instance.saveData.showedChallengeResults = false;
                    Singleton<GameSettings>.Instance.saveData.lastChallengeRound = lbr.leaderboardID;
                }
                Singleton<GameSettings>.Instance.leaderboardChallengeResultsData.Add(lbr);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the PVP leaderboard from idx1 to idxcnt, so indexes start at 1 here. Each entry is
    /// "isSelf,name,stars,rate,badge" and gets rank equal to its index. The entry flagged isSelf=1
    /// becomes selfRecord. The myRank, myWinRate, myLevel and myCnt keys then override its fields.
    /// </summary>
    void parsePVPLeaderboardInfo(Dictionary<string, string> receivedData, out PVPLeaderboardRecord selfRecord)
    {
        Singleton<GameSettings>.Instance.pvpLeaderboardData.Clear();
        selfRecord = new PVPLeaderboardRecord();
        // A rank of -1 marks that the player was not found, unless myRank supplies a rank later.
        selfRecord.rank = -1;

        int cnt = 0;
        if (receivedData.ContainsKey("cnt"))
        {
            int.TryParse(receivedData["cnt"], out cnt);
        }

        // A missing or unparsable cnt stays 0, so no entries are read. The loop also stops early
        // at the first missing idx key.
        for (int i = 1; i <= cnt; i++)
        {
            string lKey = "idx" + i;
            if (receivedData.ContainsKey(lKey))
            {
                PVPLeaderboardRecord lbr = new PVPLeaderboardRecord();

                string vsp = receivedData[lKey];
                string[] split = vsp.Split(',');
                lbr.rank = i;
                lbr.name = split[1];
                int.TryParse(split[0], out lbr.isSelf);
                int.TryParse(split[2], out lbr.stars);
                lbr.rate = split[3];
                lbr.badge = split[4];

                if (lbr.isSelf == 1)
                {
                    selfRecord = lbr;
                }

                Singleton<GameSettings>.Instance.pvpLeaderboardData.Add(lbr);
            }
            else
            {
                break;
            }
        }

        if (receivedData.ContainsKey("myRank"))
        {
            int.TryParse(receivedData["myRank"], out selfRecord.rank);
        }

        if (receivedData.ContainsKey("myWinRate"))
        {   
            selfRecord.rate = receivedData["myWinRate"];
        }

        if (receivedData.ContainsKey("myLevel"))
        {
            selfRecord.badge = receivedData["myLevel"];
        }

        if (receivedData.ContainsKey("myCnt"))
        {
           
            int.TryParse(receivedData["myCnt"], out selfRecord.stars);
        }
    }

    /// <summary>
    /// flag is a comma list of "id-value" pairs. Id 1 sets FreeGemsCount and id 2 sets
    /// FreeCoinsCount, and other ids are ignored. Example: "1-3,2-0" sets 3 free gems and 0 free
    /// coins. Any parse or index error sets both counts to -1 and logs the stack trace.
    /// </summary>
    void parseFlagStatus(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("flag"))
        {
            try
            {
                var value = receivedData["flag"];
                string[] flagArr = value.Split(new char[] { ',' });
                for (int i = 0; i < flagArr.Length; i++)
                {
                    var subArr = flagArr[i].Split(new char[] { '-' });
                    if (int.Parse(subArr[0]) == 1)
                    {
                        GameSettings.instance.FreeGemsCount = int.Parse(subArr[1]);
                    }
                    if (int.Parse(subArr[0]) == 2)
                    {
                        GameSettings.instance.FreeCoinsCount = int.Parse(subArr[1]);
                    }
                }

            }
            catch (System.Exception e)
            {
                GameSettings.instance.FreeCoinsCount = -1;
                GameSettings.instance.FreeGemsCount = -1;

                Debug.LogError(e.StackTrace);
            }

        }
    }

    /// <summary>
    /// Rebuilds the mail list from mail0, mail1, … as "id,timestamp,coins,gems,keys,chest". Title
    /// and body text are fixed localized strings, so mails differ only in their rewards and dates.
    /// </summary>
    void ParseMailRewards(Dictionary<string, string> receivedData)
    {
        GameSettings.instance.mails.Clear();
        for (int i = 0; ; i++)
        {
            string mailKey = "mail" + i;
            if (receivedData.ContainsKey(mailKey))
            {
                string[] split = receivedData[mailKey].Split(',');
                NewsData nd = new NewsData();
                nd.title = I2.Loc.ScriptLocalization.Get("rewardTitle");
                nd.text = I2.Loc.ScriptLocalization.Get("mailCompensationText");
                nd.id = int.Parse(split[0]);
                // The Unix timestamp is stored both raw and as a formatted DateTime string.
                nd.date = Functions.UnixTimeStampToDateTime(long.Parse(split[1])).ToString();
                nd.timestamp = long.Parse(split[1]);
                nd.rewards = new MailRewards();
                nd.rewards.id = nd.id;
                nd.rewards.rewardCoins = int.Parse(split[2]);
                nd.rewards.rewardGems = int.Parse(split[3]);
                nd.rewards.rewardKeys = int.Parse(split[4]);
                nd.rewards.rewardChest = int.Parse(split[5]);
                GameSettings.instance.mails.Add(nd);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Builds a TournamentSettings from the tournamentData comma list. The list holds area,
    /// tournament, defending character, a '-' list of match scores, save index, then opponents in
    /// groups of nine. A second list with its own key holds groups of five. currentOpponentIndex is
    /// the number of scores, minus one when the last score checked was a loss. Without
    /// tournamentData a default TournamentSettings is returned.
    /// </summary>
    public static TournamentSettings SplitTournamentDataFromRequest(Dictionary<string, string> data)
    {
        TournamentSettings tournamentData = new TournamentSettings();

        if (data.ContainsKey("tournamentData"))
        {
            string[] tournamentDataSeparator = data["tournamentData"].Split(',');

            //areaID,tournamentID,defCharID,attackers,saveindex | withoutAttackers = matchID-points-matchID-points- // chartID|charLvl|opponentID|name|uniqueID,
            int areaIndex = int.Parse(tournamentDataSeparator[0]);
            int tournamentIndex = int.Parse(tournamentDataSeparator[1]);

            // The stored tournament for the indexes in the reply is the starting point, so fields
            // not set below keep their stored values.
            tournamentData = GameSettings.instance.areas[areaIndex].tournaments[tournamentIndex];

            List<string> opponentsScoreList = new List<string>();
            if (tournamentDataSeparator[3].Length > 0)
            {
                string[] withoutAttackers = tournamentDataSeparator[3].Split('-');
                for (int i = 0; i < withoutAttackers.Length; i++)
                {
                    if (withoutAttackers[i].Length >= 3)
                    {
                        // Each score token of at least three characters is turned into
                        // "first:third". Example: "2|1-0|2" gives "2:1" and "0:2". Shorter tokens
                        // are skipped.
                        string oppScore = ((withoutAttackers[i][0]) + ":" + (withoutAttackers[i][2]));
                        opponentsScoreList.Add(oppScore);
                    }
                }
            }

            List<OpponentSettings> opponents = new List<OpponentSettings>();
            int numOfParams = 9;
            // Opponent groups start at index 5, nine fields each: player ID, character, character
            // level, bot level, consumables, skin, name, fbID and exp. An empty fbID or exp
            // becomes 0, and a group with an empty player ID is skipped.
            for (int i = 5; i < tournamentDataSeparator.Length; i += numOfParams)
            {
                if (tournamentDataSeparator[i].Length > 0)
                {
                    OpponentSettings temp = new OpponentSettings();
                    temp.playerID = int.Parse(tournamentDataSeparator[i]);
                    temp.charID = int.Parse(tournamentDataSeparator[i + 1]);
                    temp.charLvl = int.Parse(tournamentDataSeparator[i + 2]);
                    temp.botLvl = int.Parse(tournamentDataSeparator[i + 3]);
                    temp.consumables = int.Parse(tournamentDataSeparator[i + 4]);
                    temp.skin = int.Parse(tournamentDataSeparator[i + 5]);
                    temp.name = tournamentDataSeparator[i + 6];

                    if (tournamentDataSeparator[i + 7].Length > 0)
                    {
                        temp.fbID = long.Parse(tournamentDataSeparator[i + 7]);
                    }
                    else
                    {
                        temp.fbID = 0;
                    }

                    temp.score = string.Empty;

                    //add play level
                    if (tournamentDataSeparator[i + 8].Length > 0)
                    {
                        temp.exp = int.Parse(tournamentDataSeparator[i + 8]);
                    }
                    else
                    {
                        temp.exp = 0;
                    }


                    opponents.Add(temp);
                }
            }

            // Scores are attached by position, so score k goes to opponent k, and scores beyond
            // the opponent count are ignored.
            for (int i = 0; i < opponentsScoreList.Count; i++)
            {
                if (i < opponents.Count)
                {
                    OpponentSettings os = opponents[i];
                    os.score = opponentsScoreList[i];
                    // defeated is overwritten on every score checked here and in the next list.
                    // Its final value comes from the last score examined.
                    tournamentData.defeated = CheckScoreDefeated(os.score);
                    opponents[i] = os;
                }
            }

            // This key is required whenever tournamentData exists. Its groups of five are
            // "playerID or playerID-fbID, character, level, name, score", and groups with an empty
            // first field are skipped.
            string[] attackersSeparator = data["attackers"].Split(',');
            List<OpponentSettings> attackers = new List<OpponentSettings>();
            for (int i = 0; i < attackersSeparator.Length; i += 5)
            {
                if (attackersSeparator[i].Length > 0)
                {
                    OpponentSettings temp = new OpponentSettings();
                    string[] haveFB = attackersSeparator[i].Split('-');

                    if (haveFB.Length > 1)
                    {
                        temp.playerID = int.Parse(haveFB[0]);
                        temp.fbID = long.Parse(haveFB[1]);
                    }
                    else
                    {
                        temp.playerID = int.Parse(haveFB[0]);
                        temp.fbID = 0;
                    }

                    temp.charID = int.Parse(attackersSeparator[i + 1]);
                    temp.charLvl = int.Parse(attackersSeparator[i + 2]);
                    temp.name = attackersSeparator[i + 3];
                    temp.score = attackersSeparator[i + 4];
                    tournamentData.defeated = CheckScoreDefeated(temp.score);
                    attackers.Add(temp);
                }
            }

            // A defending character field that fails TryParse sets charID to 0. The save index
            // must be a valid integer.
            int.TryParse(tournamentDataSeparator[2], out tournamentData.charID);
            tournamentData.saveIndex = int.Parse(tournamentDataSeparator[4]);

            // Example: three scores with the last one a loss give index 2, so the lost match is
            // replayed. Three scores with the last one a win give index 3.
            tournamentData.currentOpponentIndex = opponentsScoreList.Count - (tournamentData.defeated ? 1 : 0);
            tournamentData.opponents = opponents;
            tournamentData.attackers = attackers;

            tournamentData.initialized = true;
        }
        return tournamentData;
    }

    /// <summary>
    /// The score is "mine:theirs", or "mine|theirs" when there is no colon. It returns true only
    /// when the player's score is strictly lower. "1:2" is true, while "2:2" and "2|1" are false.
    /// </summary>
    public static bool CheckScoreDefeated(string s)
    {
        bool ret = false;
        char dividingChar = s.Contains(":") ? ':' : '|';
        string[] score = s.Split(dividingChar);
        int myScore = int.Parse(score[0]);
        int oppScore = int.Parse(score[1]);

        if (myScore < oppScore)
        {
            ret = true;
        }

        return ret;
    }

    /// <summary>
    /// Turns the cleaned body into a dictionary. The body is split on ';' and then each part on
    /// ':'. Only parts with exactly two pieces are kept, so empty parts and values that contain ':'
    /// are dropped. A repeated key keeps its last value. Example: "a:1;b:x:y;a:3;" gives {a:3}.
    /// </summary>
    public static Dictionary<string, string> SplitDataFromRequest(string data)
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();

        string[] parameters = data.Split(';');

        for (int i = 0; i < parameters.Length; i++)
        {
            string[] keyValue = parameters[i].Split(':');
            if (keyValue.Length == 2)
            {
                if (!ret.ContainsKey(keyValue[0]))
                {
                    ret.Add(keyValue[0], keyValue[1]);
                }
                else
                {
                    ret[keyValue[0]] = keyValue[1];
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// The stored secret, or an empty string before the first login has saved one.
    /// </summary>
    string GetUserSecret()
    {
        if (PlayerPrefs.HasKey("secret"))
        {
            return PlayerPrefs.GetString("secret");
        }
        return string.Empty;
    }

    /// <summary>
    /// The stored player ID, or -1 before one is saved. The server sees that -1 on the first
    /// starting-data request.
    /// </summary>
    int GetUserPid()
    {
        if (PlayerPrefs.HasKey("pid"))
        {
            return PlayerPrefs.GetInt("pid");
        }
        return -1;
    }

    /// <summary>
    /// Saved at once, so the ID survives a crash before Unity's usual save on quit.
    /// </summary>
    void SaveUserPid(int pid)
    {
        PlayerPrefs.SetInt("pid", pid);
        PlayerPrefs.Save();
    }

    void SaveUserSecret(string secret)
    {
        PlayerPrefs.SetString("secret", secret);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The device ID comes from SDKUnityCore and is sent with every request as udid.
    /// </summary>
    public static string ReadUDID()
    {
        return SDKUnityCore.instance.GetDeviceID();
    }

    public struct OpponentData
    {
        public string name;
        public int pid;
        public int charID;
        public int charLevel;
    };

    public void SendAddDropData2(int coins, int gems)
    {
        StartCoroutine(IE_RequestAddDropData2(coins, gems));
    }

    public void RequestExchangeCard(Dictionary<string,string> param,Action<bool> callBack)
    {
        StartCoroutine(IE_RequestExchangeCard(param, callBack));
    }

    #region Challenge
    public void RequestChallengesData(System.Action callback = null)
    {
        StartCoroutine(IE_RequestChallengesData(callback));
    }
    #endregion

    #region Join Challenge
    public void RequestJoinChallenge(int type, int id = -1, System.Action callback = null)
    {
        StartCoroutine(IE_RequestJoinChallenge(type, id, callback));
    }

    /// <summary>
    /// Request ID 31. It joins challenge type type. id -1 is the default when no specific challenge
    /// is named. ParseJoinChallenge handles the result, and the callback runs after every reply.
    /// </summary>
    public IEnumerator IE_RequestJoinChallenge(int type, int id, System.Action callback = null)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 31);
        requestData.AddField("type", type);
        requestData.AddField("id", id);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        Debug.Log(requestText);

        ParseJoinChallenge(receivedData);

        if (callback != null)
        {
            callback();
        }
    }
    #endregion

    #region Send Challenge Score
    public void SendChallengeScore(int myCharID, int myCharLevel, ChallengeType challengeType, int roundResults)
    {
        StartCoroutine(IE_SendChallengeScore(myCharID, myCharLevel, challengeType, roundResults));
    }

    /// <summary>
    /// Request ID 32. It posts the character, level, challenge type and round score. The reply is
    /// logged and split, but nothing is applied from it.
    /// </summary>
    public IEnumerator IE_SendChallengeScore(int myCharID, int myCharLevel, ChallengeType challengeType, int roundResults)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 32);
        requestData.AddField("charId", myCharID);
        requestData.AddField("charLevel", myCharLevel);
        requestData.AddField("type", (int)challengeType);
        requestData.AddField("score", roundResults);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Debug.Log(requestText);

        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
    }
    #endregion

    #region Challenge Reward
    public void RequestChallengeReward(int type, EndedChallengeState echs)
    {
        StartCoroutine(IE_RequestChallengeReward(type, echs));
    }

    /// <summary>
    /// Request ID 33. It claims a challenge reward. The reward amounts are read, and player data
    /// applied, before the challenge list is rebuilt. The ended-challenge view then gets its button
    /// back and shows the amounts.
    /// </summary>
    public IEnumerator IE_RequestChallengeReward(int type, EndedChallengeState enchs)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 33);
        requestData.AddField("type", type);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        Dictionary<string, int> rewards = ParseChallengeRewardData(receivedData);
        ParseChallengesData(receivedData);

        if (enchs != null)
        {
            enchs.EnableButton();
            enchs.ShowReward(rewards);
        }
    }
    #endregion

    #region Update Challenge Consumables
    public void RequestUpdateChallengeConsumables(int amount, int type)
    {
        StartCoroutine(IE_RequestUpdateChallengeConsumables(amount, type));
    }

    /// <summary>
    /// Request ID 34. It adds amount consumables to the player's entry in challenge type type.
    /// </summary>
    public IEnumerator IE_RequestUpdateChallengeConsumables(int amount, int type)
    {
        // An amount of 0 sends nothing. Negative amounts are still posted.
        if (amount == 0)
        {
            yield break;
        }

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 34);
        requestData.AddField("type", type);
        requestData.AddField("amount", amount);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        Debug.Log(requestText);

        // Only an "ok" reply, and only if the challenge of that type is loaded, adds the amount
        // locally. The player's entry is read, increased, and written back into the same list
        // slot.
        if (receivedData.ContainsKey("addChallengeConsumables") && receivedData["addChallengeConsumables"].Equals("ok"))
        {
            if (GameSettings.instance.ContainsChallenge((ChallengeType)type))
            {
                ChallengeData chData = GameSettings.instance.GetChallengeData((ChallengeType)type);
                int pdi = chData.MyPlayerDataIndex();
                ChallengePlayerData pData = chData.playersData[pdi];
                pData.consumables += amount;
                chData.playersData[pdi] = pData;
            }
        }
        // The overall consumables total is applied in every case when the reply has it.
        ParseConsumables(receivedData);

    }
    #endregion

    #region Lobby Alive
    public void RequestLobbyAlive(FacebookRequest fr)
    {
        StartCoroutine(IE_RequestLobbyAlive(fr));
    }

    /// <summary>
    /// Request ID 35. It checks whether the lobby behind a Facebook request is still open, and
    /// passes the request and result to SocialManager.
    /// </summary>
    public IEnumerator IE_RequestLobbyAlive(FacebookRequest fr)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 35);
        requestData.AddField("id", fr.lobbyID);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessLobbyActive(fr, receivedData);
    }
    #endregion

    #region Update Facebook ID
    public void RequestUpdateFBID(string id)
    {
        StartCoroutine(IE_RequestUpdateFBID(id));
    }

    /// <summary>
    /// Request ID 36. It links a Facebook ID. The server may answer with rewriteID and
    /// rewriteSecret, which means the device should switch to an existing account.
    /// </summary>
    public IEnumerator IE_RequestUpdateFBID(string id)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 36);
        requestData.AddField("id", id);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ParsePlayerData(receivedData);

        if (receivedData.ContainsKey("rewriteID") && receivedData.ContainsKey("rewriteSecret"))
        {
            int pid = int.Parse(receivedData["rewriteID"]);
            string secret = receivedData["rewriteSecret"];
            // Every PlayerPrefs key is deleted, not only the credentials. Then the new pid and
            // secret are stored and the whole game is reloaded under that account.
            PlayerPrefs.DeleteAll();
            SaveUserPid(pid);
            SaveUserSecret(secret);
            PlayerPrefs.Save();
            GameSettings.instance.ReloadWholeGameNonStatic();
        }
    }
    #endregion

    #region Update Face Theme
    public void RequestUpdateFaceTheme(int type)
    {
        StartCoroutine(IE_RequestUpdateFaceTheme(type));
    }

    /// <summary>
    /// Request ID 37. It sets the face theme, and type is sent only when positive. The options
    /// popup hears true only when faceTheme is "ok". A missing key or any other value counts as
    /// failure.
    /// </summary>
    public IEnumerator IE_RequestUpdateFaceTheme(int type)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 37);
        if (type > 0)
        {
            requestData.AddField("type", type);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (receivedData.ContainsKey("faceTheme"))
        {
            if (receivedData["faceTheme"].Equals("ok"))
            {
                PopupManager.instance.optionsPopup.FaceThemeResponse(true, type);
            }
            else
            {
                PopupManager.instance.optionsPopup.FaceThemeResponse(false, type);
            }
        }
        else
        {
            PopupManager.instance.optionsPopup.FaceThemeResponse(false, type);
        }
    }
    #endregion

    #region Rank Up
    /// <summary>
    /// Request ID 38. It claims a rank-up reward. Player totals are parsed only when rankReward is
    /// "success". The gem and key pause states on the currency bar are set to true on every reply.
    /// </summary>
    public IEnumerator IE_RequestRankUpReward(int rank)
    {
        waitingForRankReward = true;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 38);
        requestData.AddField("rank", rank);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Debug.Log(requestText);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (receivedData.ContainsKey("rankReward") && receivedData["rankReward"].Equals("success"))
        {
            ParsePlayerData(receivedData);
        }
        CurrencyBar.instance.SetGemsPauseState(true);
        CurrencyBar.instance.SetKeysPauseState(true);
        waitingForRankReward = false;
    }
    #endregion

    #region Update Player Data
    public void RequestPlayerData()
    {
        StartCoroutine(IE_RequestPlayerData());
    }

    /// <summary>
    /// Request ID 39. It re-fetches the player's totals and flags and applies them with
    /// ParsePlayerData.
    /// </summary>
    public IEnumerator IE_RequestPlayerData()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 39);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Debug.Log(requestText);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ParsePlayerData(receivedData);
    }
    #endregion

    #region Collect Chest Reward
    /// <summary>
    /// Request ID 40. Its only effect is collectChestRewardSuccess, which the caller reads after
    /// yielding on this coroutine.
    /// </summary>
    public IEnumerator IE_RequestCollectChestReward()
    {
        collectChestRewardSuccess = false;
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 40);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (receivedData.ContainsKey("collectChestRewardStatus") && receivedData["collectChestRewardStatus"].Equals("success"))
        {
            collectChestRewardSuccess = true;
        }
    }
    #endregion

    #region Request Unclaimed Chest Reward
    /// <summary>
    /// Request ID 41. It asks for chest rewards not yet claimed. Any chest status in the reply goes
    /// through ProcessRequestResponse, which can show the chest open popup.
    /// </summary>
    public IEnumerator IE_RequestUnclaimedChestReward()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 41);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ProcessRequestResponse(receivedData);
    }
    #endregion

    #region Request Score Leaderboard
    /// <summary>
    /// Request ID 42. It fetches the score leaderboard, which ProcessRequestResponse rebuilds from
    /// the sl keys.
    /// </summary>
    public IEnumerator IE_RequestScoreLeaderboard()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 42);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ProcessRequestResponse(receivedData);
    }
    #endregion

    #region Request Update Saved States
    public void RequestUpdateSavedStates()
    {
        StartCoroutine(IE_RequestUpdateSavedStates());
    }

    /// <summary>
    /// Request ID 43. It sends the 23 saved-state flags as a '0'/'1' string, in the same order
    /// ParseSavedStates reads them. It posts only on the first call or when a flag changed since
    /// the last send.
    /// </summary>
    public IEnumerator IE_RequestUpdateSavedStates()
    {
        SaveData data = GameSettings.instance.saveData;
        List<bool> tmpStatesList = new List<bool>();
        tmpStatesList.Add(data.savedTournament);
        tmpStatesList.Add(data.saveTutorialShowed);
        tmpStatesList.Add(data.cageTutorialShowed);
        tmpStatesList.Add(data.teslaTutorialShowed);
        tmpStatesList.Add(data.freezeTutorialShowed);
        tmpStatesList.Add(data.upgradeTutorialShowed);
        tmpStatesList.Add(data.comboTutorialShowed);
        tmpStatesList.Add(data.firstComboUnlocked);
        tmpStatesList.Add(data.playPressedAtLeastOnce);
        tmpStatesList.Add(data.chestUnlockPopupShowed);
        tmpStatesList.Add(data.rateUsAfterBossShowed);
        tmpStatesList.Add(data.rateUsArea4Showed);
        tmpStatesList.Add(data.areaDefeatedTutorialShowed);
        tmpStatesList.Add(data.bossTutorialHandShowed);
        tmpStatesList.Add(data.leaderboardTutorialHandShowed);
        tmpStatesList.Add(data.leaderboardPopupShowed);
        tmpStatesList.Add(data.playedBossFight);
        tmpStatesList.Add(data.hasLinkedFacebook);
        tmpStatesList.Add(data.notificationsShowedAfterUpgrade);
        tmpStatesList.Add(data.starterPackClaimed);
        tmpStatesList.Add(data.showedBossTutorial);
        tmpStatesList.Add(data.challengeTutorialShowed);
        tmpStatesList.Add(data.multiplayerTutorialShowed);
        bool shouldUpdate = false;

        // Only the length of the last sent list is compared. With an empty last list the loop does
        // not run, and the check below forces a send.
        for (int i = 0; i < statesList.Count; i++)
        {
            if (statesList[i] != tmpStatesList[i])
            {
                shouldUpdate = true;
                break;
            }
        }

        if (statesList.Count == 0)
        {
            shouldUpdate = true;
        }

        if (shouldUpdate)
        {
            // The new list is remembered before the post, so a failed post is not retried until
            // some flag changes again.
            statesList = tmpStatesList;
            string states = string.Empty;
            for (int i = 0; i < statesList.Count; i++)
            {
                states += (statesList[i] == false ? "0" : "1");
            }

            WWWForm requestData = new WWWForm();
            AddRequiredData(ref requestData, 43);
            requestData.AddField("states", states);
            UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
            request.chunkedTransfer = false;
            yield return request.Send();
            Debug.Log(request.downloadHandler.text);
            string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
            Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
            ProcessRequestResponse(receivedData);
        }
    }
    #endregion

    #region Request Challenge Result Leaderboard
    /// <summary>
    /// Request ID 44. It fetches the challenge leaderboard and settings, which
    /// ProcessRequestResponse handles through the challengeLeaderboard and challengeSettings keys.
    /// </summary>
    public IEnumerator IE_RequestChallengeLeaderboard()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 44);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ProcessRequestResponse(receivedData);
    }
    #endregion

    #region Update GCM ID
    /// <summary>
    /// The push registration ID is stored in player data and saved before it is sent. The local
    /// copy is kept even if the request fails.
    /// </summary>
    public void SaveAndUpdateGCMID(string gcmid)
    {
        GameSettings.instance.playerData.gcmid = gcmid;
        GameSettings.instance.SaveAll();
        StartCoroutine(IE_UpdateGCMID(gcmid));
    }

    public IEnumerator IE_UpdateGCMID(string gcmid)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 45);
        requestData.AddField("gcmid", gcmid);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region Update iOS DEVICE TOKEN ID
    public Coroutine SaveAndUpdateIOSDeviceToken()
    {
        return StartCoroutine(IE_UpdateIosDeviceToken());
    }

    public IEnumerator IE_UpdateIosDeviceToken()
    {
        yield return null;
    }
    #endregion

    #region Request Challenge Consumables
    public void RequestConsumeChalengeConsumables(int opponentID, int usedConsumables, int challengeID, int challengeType)
    {
        StartCoroutine(IE_RequestConsumeChalengeConsumables(opponentID, usedConsumables, challengeID, challengeType));
    }

    /// <summary>
    /// Request ID 47. It reports consumables used in a challenge match. Nothing is posted for zero
    /// or fewer, and the reply is only logged.
    /// </summary>
    public IEnumerator IE_RequestConsumeChalengeConsumables(int opponentID, int usedConsumables, int challengeID, int challengeType)
    {
        if (usedConsumables <= 0)
        {
            yield break;
        }

        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 47);
        requestData.AddField("opponentID", opponentID);
        requestData.AddField("usedConsumables", usedConsumables);
        requestData.AddField("challengeID", challengeID);
        requestData.AddField("challengeType", challengeType);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region Request Challenge Leaderboard Results
    /// <summary>
    /// Request ID 48. It fetches the last challenge round's results through
    /// ParseChallengeLeaderboardResults.
    /// </summary>
    public IEnumerator IE_RequestChallengeLeaderboardResults()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 48);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ParseChallengeLeaderboardResults(receivedData);
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region Request Daily Bonus
    public void RequestDailyBonus(int doubleBonus = 0)
    {
        StartCoroutine(IE_RequestDailyBonus(doubleBonus));
    }

    /// <summary>
    /// Request ID 49. It claims the daily bonus. use_ad carries the caller's value, which defaults
    /// to 0, and the reply is handled under dailyBonusRequest in ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestDailyBonus(int doubleBonuse = 0)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 49);
        requestData.AddField("use_ad", doubleBonuse);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ProcessRequestResponse(receivedData);
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region Request Mail Reward
    /// <summary>
    /// Request ID 50. It claims one mail's reward. ProcessRequestResponse updates the news popup
    /// through mailReward and mailID.
    /// </summary>
    public IEnumerator IE_RequestMailReward(int mailID)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 50);
        requestData.AddField("mailID", mailID);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ProcessRequestResponse(receivedData);
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region Request Mail Rewards
    public void RequestMailRewards()
    {
        StartCoroutine(IE_RequestMailRewards());
    }

    /// <summary>
    /// Request ID 51. It rebuilds the mail list from the mail keys.
    /// </summary>
    public IEnumerator IE_RequestMailRewards()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 51);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ParseMailRewards(receivedData);
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region Request Skin Update
    public void RequestSkinUpdate(int charID, int skin)
    {
        StartCoroutine(IE_RequestSkinUpdate(charID, skin));
    }

    /// <summary>
    /// Request ID 52. It selects a skin for a character. The reply is only logged, so the local
    /// skin index is not changed here.
    /// </summary>
    public IEnumerator IE_RequestSkinUpdate(int charID, int skin)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 52);
        requestData.AddField("charID", charID);
        requestData.AddField("skin", skin);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region Request Buy Skin
    public void RequestBuySkin(int charID, int skin)
    {
        StartCoroutine(IE_RequestBuySkin(charID, skin));
    }

    /// <summary>
    /// Request ID 53. It buys a skin. On "nocurrency" the popup is closed and the player is steered
    /// toward free gems or the shop. The SkinPopup, if open, then hears whether the buy succeeded,
    /// and player totals are parsed last.
    /// </summary>
    public IEnumerator IE_RequestBuySkin(int charID, int skin)
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 53);
        requestData.AddField("charID", charID);
        requestData.AddField("skin", skin);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        Debug.Log(request.downloadHandler.text);
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        bool status = false;

        if (receivedData.ContainsKey("buySkinStatus"))
        {
            if (receivedData["buySkinStatus"].Equals("ok"))
            {
                status = true;
            }
            else if (receivedData["buySkinStatus"].Equals("nocurrency"))
            {
                PopupManager.Instance.CanHide = true;
                PopupManager.Instance.HideActualPopupByTappingElsewhere();

                CharacterSkin skinInfo = GameSettings.instance.GetCharacterSkinInfo(skin, charID);
                // The shop category is coin when the skin has a coin price and gem otherwise. The
                // gem branch is checked first, so a skin priced in both currencies takes the gem
                // path.
                ShopItemType type = skinInfo.coins > 0 ? ShopItemType.coin : ShopItemType.gem;
                if (skinInfo.gems > 0)
                {
                    // The free-gems popup needs today's failed-diamond count to be below its
                    // maximum and a diamondMulti rewarded ad to be ready. The no-gems hint is
                    // shown regardless.
                    if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                    {
                        Singleton<PopupManager>.Instance.ShowFreeGemsPopup(3);
                    }

                    TextMessage.instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoGems"));
                }
                else if (skinInfo.coins > 0)
                {
                    if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailCoinsCount) < FreeItemSpawner.maxFailCoinsCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                    {
                        Singleton<PopupManager>.Instance.ShowFreeGemsPopup(4);
                    }
                    else
                    {
                        (UIScreenController.instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(type);
                        UIScreenController.instance.SwitchToScreen(UIScreenType.Shop);
                    }

                    TextMessage.instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoCoins"));
                }
            }
        }

        // status is true only for "ok". A missing buySkinStatus reports failure to the popup.
        if (PopupManager.instance.GetActualPopup is SkinPopup)
        {
            (PopupManager.instance.GetActualPopup as SkinPopup).RequestStatus(status);
        }

        ParsePlayerData(receivedData);
    }
    #endregion

    #region Request Skin Offers
    /// <summary>
    /// Request ID 54. It fetches skin offer counts into GameSettings.skinOfferCounts.
    /// </summary>
    public IEnumerator IE_RequestSkinOffers()
    {
        WWWForm requestData = new WWWForm();
        AddRequiredData(ref requestData, 54);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ParseSkinOffers(receivedData);
        Debug.Log(request.downloadHandler.text);
    }
    #endregion

    #region 服务器设置开关

    /// <summary>
    /// Request ID 99. It fetches feature switches, and the whole parsed dictionary is stored
    /// unchanged on IDSSettingManager for it to read.
    /// </summary>
    public IEnumerator IE_RequestIDSSetting()
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 99);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);


        IDSSettingManager.Instance.idsSetting = receivedData;
    }
    #endregion

    /// <summary>
    /// Request ID 200. It asks for the configuration of the bonus with the given IDSBonusID. The
    /// raw dictionary goes to the callback, if there is one.
    /// </summary>
    public IEnumerator IE_RequestGetBonusSetting(IDSBonusID id, Action<Dictionary<string, string>> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 200);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("gid", (int)id);
        requestData.AddField("platform", platform);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (callBack != null)
            callBack(receivedData);
    }

    /// <summary>
    /// Request ID 201. It claims a bonus by posting each entry of bonuses as a form field. The
    /// reply updates player data, unit levels, the shared response fields and card counts. The
    /// callback reports whether rev was "success".
    /// </summary>
    public IEnumerator IE_RequestGetBonus(Dictionary<string, string> bonuses, Action<bool> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 201);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);
        foreach (var kv in bonuses)
        {
            // Experience is tied to a unit by prefixing the value with the unit ID and a dash.
            // Example: exp "30" with unit 7 is sent as "7-30". The unit is the PK unit in online
            // or simulated multiplayer and the selected unit otherwise.
            if (kv.Key == "exp")
            {
                //exp的单独处理  human-3
                var target = 0;
                if (GameSettings.instance.isOnlineMultiplayerGame || GameSettings.instance.isOnlineMultiplayerGameSimulate)
                {
                    target = GameSettings.instance.SelectedPKUniqueID;
                }
                else
                {
                    target = GameSettings.instance.selectedUnitUniqueID;
                }

                requestData.AddField(kv.Key, target + "-" + kv.Value);
            }
            else
            {
                requestData.AddField(kv.Key, kv.Value);
            }
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();


        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParsePlayerData(receivedData);
        ParseCharLevelData(receivedData);
        ProcessRequestResponse(receivedData);

        // Card counts in common, rare and epic are absolute values and are applied after the other
        // parsers, so they set the final count.
        ProcessSimpleCardInfos(receivedData);

        // Without a rev key, only an error is logged and the callback is never invoked.
        if (receivedData.ContainsKey("rev"))
        {
            var rev = receivedData["rev"].ToString();
            if (rev == "success")
            {
                if (callBack != null)
                    callBack(true);
            }
            else
            {
                if (callBack != null)
                    callBack(false);
            }
        }
        else
        {
            Debug.LogError("error: rev is empty~~~~");
        }
    }

    /// <summary>
    /// Request ID 202. It exchanges currency for cards using the given fields as they are. The
    /// callback reports whether exchange was "success", and is skipped when that key is missing.
    /// </summary>
    public IEnumerator IE_RequestExchangeCard(Dictionary<string, string> currency, Action<bool> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 202);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);
        foreach (var kv in currency)
        {
            requestData.AddField(kv.Key, kv.Value);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);

        request.chunkedTransfer = false;
        yield return request.Send();


        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
        ProcessSimpleCardInfos(receivedData);

        if (receivedData.ContainsKey("exchange"))
        {
            var _exchange = receivedData["exchange"].ToString();
            if (_exchange == "success")
            {
                if (callBack != null)
                    callBack(true);
            }
            else
            {
                if (callBack != null)
                    callBack(false);
            }
        }
        else
        {
            Debug.LogError("error: exchange is empty~~~~");
        }
    }
    #region LuckyTurnTable

    /// <summary>
    /// Request ID 203. It fetches turntable data. The cleaned body is passed raw to the callback,
    /// without being split into key-value pairs.
    /// </summary>
    public IEnumerator IE_RequestLuckyturntableData(Action<string> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 203);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;

        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        if (callBack != null)
            callBack(requestText);
    }

    /// <summary>
    /// Request ID 204. It spins turntable zpid, with use_ad passed through. The cleaned body again
    /// goes raw to the callback.
    /// </summary>
    public IEnumerator IE_RequestLuckyturntableGet(int zpid, int use_ad, Action<string> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 204);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);
        requestData.AddField("zpid", zpid);
        requestData.AddField("use_ad", use_ad);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);

        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        if (callBack != null)
            callBack(requestText);
    }

    #endregion LuckyTurnTable



    #region PVP

    /// <summary>
    /// Request ID 206. It puts the given unit into PVP matchmaking with its unique ID, level, skin,
    /// combo and exp. The callback only says whether alloc was "success", meaning the request was
    /// accepted. The match itself is polled through IE_RequestPVPStateinfo.
    /// </summary>
    public IEnumerator IE_RequestPVP(UnitData data, Action<bool> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 206);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("charId", data.uniqueID);
        requestData.AddField("charLevel", data.Level);
        requestData.AddField("skinId", data.skinIndex);
        requestData.AddField("ComboID", data.SelectedCombo);
        requestData.AddField("exp", data.exp);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        //应该直接返回1 代表请求成功，因为这时候无法知道是否已经配对好了，只能通过IE_RequestPVPStateinfo接口查询 
        //请求可能失败

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        bool sucess = false;
        if (receivedData.ContainsKey("alloc"))
        {
            var status = receivedData["alloc"];
            if (status == "success")
            {
                sucess = true;
            }
        }

        if (callBack != null)
            callBack(sucess);
    }
    /// <summary>
    /// Request ID 207. It leaves matchmaking, and the callback says whether unAlloc was "success".
    /// </summary>
    public IEnumerator IE_RequestCancelPVP(Action<bool> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 207);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        //不使用属性 因为只要那个id
        UnityWebRequest request = UnityWebRequest.Post(    WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        bool success = false;
        if (receivedData.ContainsKey("unAlloc"))
        {
            var status = receivedData["unAlloc"];
            if (status == "success")
            {
                success = true;
            }
        }

        if (callBack != null)
            callBack(success);
    }

    /// <summary>
    /// Request ID 208. It polls the matchmaking state. A missing or zero status gives the callback
    /// null. Any other status builds a PVPStateinfo, which needs the charId, charLevel, skinId,
    /// ComboID and exp keys. roomName, ai_level and playerName are optional.
    /// </summary>
    public IEnumerator IE_RequestPVPStateinfo(Action<PVPStateinfo> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 208);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        PVPStateinfo info = null;

        var status = receivedData.ContainsKey("status") ? int.Parse(receivedData["status"]) : 0;

        if (status != 0)
        {
            Debug.LogError("IE_RequestPVPStateinfo requestText:" + requestText);
            info = new PVPStateinfo();
            info.Status = (PVPStateMatchState)int.Parse(receivedData["status"]);
            info.charId = int.Parse(receivedData["charId"]);
            info.charLevel = int.Parse(receivedData["charLevel"]);
            info.skinId = int.Parse(receivedData["skinId"]);
            info.comboId = int.Parse (receivedData["ComboID"]);
            info.exp = int.Parse(receivedData["exp"]);
            if (receivedData.ContainsKey("roomName"))
            {
                info.roomName = receivedData["roomName"].ToString();
            }
            if (receivedData.ContainsKey("ai_level"))
            {
                info.ai_level = int.Parse(receivedData["ai_level"].ToString());
            }
            if (receivedData.ContainsKey("playerName"))
            {
                info.playerName = receivedData["playerName"].ToString();
            }
            else
            {
                info.playerName = null;
            }
        }

        if (callBack != null)
            callBack(info);
    }


    /// <summary>
    /// Request ID 209. It loads the PVP leaderboard. The cnt key must be present. A count of 0
    /// gives the callback an empty default record without touching pvpLeaderboardData.
    /// </summary>
    public IEnumerator IE_RequestPVPLeaderboard(Action<PVPLeaderboardRecord> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 209);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        var status = int.Parse(receivedData["cnt"]);

        PVPLeaderboardRecord lr = new PVPLeaderboardRecord();
        if (status != 0)
        {
            parsePVPLeaderboardInfo(receivedData, out lr);
        }

        if (callBack != null)
            callBack(lr);
    }

    /// <summary>
    /// Applies absolute card counts from the common, rare and epic keys. Each holds comma-separated
    /// "unitID-count" pairs such as "4-12,9-3", and empty entries are skipped. Every pair
    /// overwrites that unit's card total.
    /// </summary>
    public void ProcessSimpleCardInfos(Dictionary<string, string> data)
    {
        if (data.ContainsKey("common"))
        {
            var commons = data["common"];

            string[] commonArr = commons.Split(new char[] { ',' });
            for (int i = 0; i < commonArr.Length; i++)
            {
                if (!commonArr[i].Equals(string.Empty))
                {
                    var subArr = commonArr[i].Split(new char[] { '-' });

                    int id = int.Parse(subArr[0]);
                    int count = int.Parse(subArr[1]);
                    updateCardCount(id, count);
                }
            }
        }

        if (data.ContainsKey("rare"))
        {
            var rares = data["rare"];
            string[] rareArr = rares.Split(new char[] { ',' });
            for (int i = 0; i < rareArr.Length; i++)
            {
                if (!rareArr[i].Equals(string.Empty))
                {
                    var subArr = rareArr[i].Split(new char[] { '-' });
                    int id = int.Parse(subArr[0]);
                    int count = int.Parse(subArr[1]);
                    updateCardCount(id, count);
                }
            }
        }

        if (data.ContainsKey("epic"))
        {
            var epics = data["epic"];
            string[] epicArr = epics.Split(new char[] { ',' });
            for (int i = 0; i < epicArr.Length; i++)
            {
                if (!epicArr[i].Equals(string.Empty))
                {
                    var subArr = epicArr[i].Split(new char[] { '-' });
                    int id = int.Parse(subArr[0]);
                    int count = int.Parse(subArr[1]);
                    updateCardCount(id, count);
                }
            }
        }
    }

    /// <summary>
    /// The unit's record is fetched, its cards replaced, and written back through SetUnitData so
    /// GameSettings keeps the new count.
    /// </summary>
    void updateCardCount(int id, int count)
    {
        UnitData temp = GameSettings.instance.GetUnitData(id);
        temp.cards = count;
        GameSettings.instance.SetUnitData(temp);
    }


    /// <summary>
    /// Request ID 205. It fetches today's PVP summary and hands the ParseSummarInfo result to the
    /// callback.
    /// </summary>
    public IEnumerator IE_RequestPVPSummaryInfo(Action<PVPSummaryInfo> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 205);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;

        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        PVPSummaryInfo info = ParseSummarInfo(receivedData);

        if (callBack != null)
            callBack(info);
    }
    /// <summary>
    /// Request ID 210. It fetches the main-screen summary for the callback. It also updates the
    /// free gem and coin counts from the flag key.
    /// </summary>
    public IEnumerator IE_RequestMainUISummaryInfo(Action<UIMainSummaryInfo> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 210);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;

        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        UIMainSummaryInfo info = ParseUIMainSummarInfo(receivedData);

        parseFlagStatus(receivedData);

        if (callBack != null)
            callBack(info);
    }

    /// <summary>
    /// Request ID 211. It records a save flag at position pos. The reply is not read.
    /// </summary>
    public IEnumerator IE_RequestSaveFlags(enumSaveFlags pos)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 211);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);
        requestData.AddField("pos", (int)pos);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;

        yield return request.Send();
    }

    /// <summary>
    /// Request ID 212. This reply is JSON rather than key-value pairs. The week and season reward
    /// lists are cleared and refilled.
    /// </summary>
    public IEnumerator IE_RequestPVPRewardInfo()
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 212);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);


        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;

        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);

        var ConfigData = IDS.JSON.Parse(requestText);
        var weekData = ConfigData["week"];
        var seasonData = ConfigData["season"];
        GameSettings.instance.PVPRewardInfoWeek.Clear();
        GameSettings.instance.PVPRewardInfoSeason.Clear();

        // Each week entry needs chestId and level. A malformed entry is logged and skipped, while
        // the rest of the list is still read.
        foreach (IDS.JSONNode data in weekData.AsArray)
        {
            try
            {
                var chestId = data["chestId"].AsInt;
                string level = data["level"].Value;
                PVPRewardInfo info = new PVPRewardInfo(chestId, level);
                GameSettings.instance.PVPRewardInfoWeek.Add(info);
            }
            catch (Exception e)
            {
                Debug.LogError("IE_RequestPVPRewardInfo error ! " + e.StackTrace);
            }

        }
        // Season entries carry level, gems, charType, charCount and charSkin, and each one is
        // handled on its own like the week entries.
        foreach (IDS.JSONNode data in seasonData.AsArray)
        {
            try
            {

                string level = data["level"].Value;
                var diamonds = data["gems"].AsInt;
                var charType = data["charType"].AsInt;
                var charCount = data["charCount"].AsInt;
                var charSkin = data["charSkin"].Value;

                PVPRewardInfo info = new PVPRewardInfo(level, diamonds, charType, charCount, charSkin);
                GameSettings.instance.PVPRewardInfoSeason.Add(info);
            }
            catch (Exception e)
            {
                Debug.LogError("IE_RequestPVPRewardInfo error ! " + e.StackTrace);
            }

        }
    }


    /// <summary>
    /// level is "id-number-stars", for example "3-2-4". A lock value of "1" means the mode is
    /// closed. A Play value of "1" means its opening animation has already played. Keys that are
    /// missing leave the defaults of UIMainSummaryInfo.
    /// </summary>
    private UIMainSummaryInfo ParseUIMainSummarInfo(Dictionary<string, string> data)
    {
        UIMainSummaryInfo info = new UIMainSummaryInfo();
        if (data.ContainsKey("level"))
        {
            var value = data["level"];
            var _arr = value.Split(new char[] { '-' });
            info.DuanWeiID = int.Parse(_arr[0]);
            info.DuanWeiNum = int.Parse(_arr[1]);
            info.DuanWeiStarCount = int.Parse(_arr[2]);
        }

        if (data.ContainsKey("myRank"))
        {
            var value = data["myRank"];
            info.Rank = int.Parse(value);
        }


        if (data.ContainsKey("lock5V"))
        {
            var value = data["lock5V"];
            if (value == "1")
            {
                info.Challage5PIsOpen = false;
            }
            else
            {
                info.Challage5PIsOpen = true;
            }
        }

        if (data.ContainsKey("lockLocal"))
        {
            var value = data["lockLocal"];
            if (value == "1")
            {
                info.LocalBattleIsOpen = false;
            }
            else
            {
                info.LocalBattleIsOpen = true;
            }
        }

        if (data.ContainsKey("lock5VPlay"))
        {
            var value = data["lock5VPlay"];
            if (value == "1")
            {
                info.Challage5POpenAnimPlayed = true;
            }
            else
            {
                info.Challage5POpenAnimPlayed = false;
            }
        }

        if (data.ContainsKey("lockLocalPlay"))
        {
            var value = data["lockLocalPlay"];
            if (value == "1")
            {
                info.LocalBattleOpenAnimPlayed = true;
            }
            else
            {
                info.LocalBattleOpenAnimPlayed = false;
            }
        }

        return info;
    }


    /// <summary>
    /// b1 to b3 are the three daily chest flags, where "0" is false and anything else true. award
    /// is "chestID-diamonds", and level is "id-number-stars". Missing keys leave the defaults.
    /// </summary>
    private PVPSummaryInfo ParseSummarInfo(Dictionary<string, string> data)
    {
        PVPSummaryInfo info = new PVPSummaryInfo();

        if (data.ContainsKey("b1"))
        {
            var value = data["b1"].ToString();
            if (value == "0")
            {
                info.firstChestOpen = false;
            }
            else
            {
                info.firstChestOpen = true;
            }
        }

        if (data.ContainsKey("b2"))
        {
            var value = data["b2"].ToString();
            if (value == "0")
            {
                info.secondChestOpen = false;
            }
            else
            {
                info.secondChestOpen = true;
            }
        }

        if (data.ContainsKey("b3"))
        {
            var value = data["b3"].ToString();
            if (value == "0")
            {
                info.thirdChestOpen = false;
            }
            else
            {
                info.thirdChestOpen = true;
            }
        }

        if (data.ContainsKey("win_cnt"))
        {
            var value = data["win_cnt"].ToString();
            var count = int.Parse(value);
            info.WinCountToday = count;
        }

        if (data.ContainsKey("cnt"))
        {
            var value = data["cnt"].ToString();
            info.PVPTotalCount = int.Parse(value);
        }
        if (data.ContainsKey("win"))
        {
            var value = data["win"].ToString();

            info.PVPWinPro = value;
        }

        if (data.ContainsKey("award"))
        {
            var value = data["award"].ToString();
            var _arr = value.Split(new char[] { '-' });
            info.RewardChestID = int.Parse(_arr[0]);
            info.RewardDiamondCount = int.Parse(_arr[1]);
        }

        if (data.ContainsKey("endDay"))
        {
            var value = data["endDay"].ToString();
            info.EndDay = value;
        }

        if (data.ContainsKey("level"))
        {
            var value = data["level"].ToString();
            var _arr = value.Split(new char[] { '-' });
            info.DuanWeiID = int.Parse(_arr[0]);
            info.DuanWeiNum = int.Parse(_arr[1]);
            info.DuanWeiStarCount = int.Parse(_arr[2]);
        }

        if (data.ContainsKey("myRank"))
        {
            var value = data["myRank"].ToString();
            info.Rank = int.Parse(value);
        }

        return info;
    }

    /// <summary>
    /// The week summary is stored into seasonStartPVPSummary only when week_cnt, week_win,
    /// week_level and week_myRank are all present. The week's chest reward and end day are
    /// optional. The built object is returned either way.
    /// </summary>
    private PVPSummaryInfo ParseWeekSummarInfo(Dictionary<string, string> data)
    {
        PVPSummaryInfo info = new PVPSummaryInfo();

        bool valid = true;//数据是否有缺失，如果是非赛季开始的时候登陆游戏，这里的赛季数据将会无法获得

        if (data.ContainsKey("week_cnt"))
        {
            var value = data["week_cnt"].ToString();
            info.PVPTotalCount = int.Parse(value);
        }
        else { valid = false; }
        if (data.ContainsKey("week_win"))
        {
            var value = data["week_win"].ToString();
            info.PVPWinPro = value;
        }
        else { valid = false; }

        PVPSeansonAwardInfo awardInfo = new PVPSeansonAwardInfo();
        awardInfo.isSeason = false;
        //赛季每周的宝箱奖励
        if (data.ContainsKey("week_award_chest"))
        {
            var value = data["week_award_chest"].ToString();
            awardInfo.AwardChestID = int.Parse(value);
        }

        info.seasonAwardInfo = awardInfo;

        if (data.ContainsKey("week_endDay"))
        {
            var value = data["week_endDay"].ToString();
            info.EndDay = value;
        }

        if (data.ContainsKey("week_level"))
        {
            var value = data["week_level"].ToString();
            var _arr = value.Split(new char[] { '-' });
            info.DuanWeiID = int.Parse(_arr[0]);
            info.DuanWeiNum = int.Parse(_arr[1]);
            info.DuanWeiStarCount = int.Parse(_arr[2]);
        }
        else { valid = false; }

        if (data.ContainsKey("week_myRank"))
        {
            var value = data["week_myRank"].ToString();
            info.Rank = int.Parse(value);
        }
        else { valid = false; }

        if (valid)
        {
            GameSettings.instance.seasonStartPVPSummary = info;
        }

        return info;
    }

    /// <summary>
    /// Same rule for the season summary: season_cnt, season_win, season_level and season_myRank
    /// must all be present before it is stored. The reward fields are optional strings, and a gem
    /// count that fails TryParse is 0.
    /// </summary>
    private PVPSummaryInfo ParseSeasonStartSummarInfo(Dictionary<string, string> data)
    {
        PVPSummaryInfo info = new PVPSummaryInfo();

        bool valid = true;//数据是否有缺失，如果是非赛季开始的时候登陆游戏，这里的赛季数据将会无法获得


        if (data.ContainsKey("season_cur_level"))
        {
            var value = data["season_cur_level"].ToString();
            info.season_current_level = value;
        }


        if (data.ContainsKey("season_cnt"))
        {
            var value = data["season_cnt"].ToString();
            info.PVPTotalCount = int.Parse(value);
        }
        else { valid = false; }
        if (data.ContainsKey("season_win"))
        {
            var value = data["season_win"].ToString();
            info.PVPWinPro = value;
        }
        else { valid = false; }
        PVPSeansonAwardInfo awardInfo = new PVPSeansonAwardInfo();
        awardInfo.isSeason = true;
        if (data.ContainsKey("season_award_epic"))
        {
            var value = data["season_award_epic"].ToString();
            awardInfo.AwardEpic = value;
        }
        if (data.ContainsKey("season_award_rare"))
        {
            var value = data["season_award_rare"].ToString();
            awardInfo.AwardRare = value;
        }
        if (data.ContainsKey("season_award_common"))
        {
            var value = data["season_award_common"].ToString();
            awardInfo.AwardCommon = value;
        }
        if (data.ContainsKey("season_award_skin"))
        {
            var value = data["season_award_skin"].ToString();
            awardInfo.AwardSkinId = value;
        }
        if (data.ContainsKey("season_award_gems"))
        {
            var value = data["season_award_gems"].ToString();
            int.TryParse(value, out awardInfo.AwardDiamondCount);
        }

        info.seasonAwardInfo = awardInfo;

        if (data.ContainsKey("season_endDay"))
        {
            var value = data["season_endDay"].ToString();
            info.EndDay = value;
        }

        if (data.ContainsKey("season_level"))
        {
            var value = data["season_level"].ToString();
            var _arr = value.Split(new char[] { '-' });
            info.DuanWeiID = int.Parse(_arr[0]);
            info.DuanWeiNum = int.Parse(_arr[1]);
            info.DuanWeiStarCount = int.Parse(_arr[2]);
        }
        else { valid = false; }

        if (data.ContainsKey("season_myRank"))
        {
            var value = data["season_myRank"].ToString();
            info.Rank = int.Parse(value);
        }
        else { valid = false; }

        if (valid)
        {
            GameSettings.instance.seasonStartPVPSummary = info;
        }

        return info;
    }

    /// <summary>
    /// Request ID 214. It fetches the scrolling news text for the main screen and passes the
    /// strings from ParseHorseLightData to the callback.
    /// </summary>
    public IEnumerator IE_RequestMainUIHorseLight(Action<string[]> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 214);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("platform", platform);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;

        yield return request.Send();
        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);

        string[] receivedData = ParseHorseLightData(requestText);

        if (callBack != null)
            callBack(receivedData);
    }

    /// <summary>
    /// Request ID 215. It opens a friend-battle room with the given unit. The callback receives
    /// roomId, or 0 when it is missing, and the err text, or an empty string.
    /// </summary>
    public IEnumerator IE_RequestFriendBattlePVP(UnitData data, Action<int, string> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 215);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("charId", data.uniqueID);
        requestData.AddField("charLevel", data.Level);
        requestData.AddField("skinId", data.skinIndex);
        requestData.AddField("ComboID", data.SelectedCombo);
        requestData.AddField("exp", data.exp);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (callBack != null)
        {
            int roomId = 0;
            if (receivedData.ContainsKey("roomId"))
            {
                roomId = int.Parse(receivedData["roomId"]);
            }

            string error = string.Empty;
            if (receivedData.ContainsKey("err"))
            {
                error = receivedData["err"];
            }

            callBack(roomId, error);
        }
    }

    /// <summary>
    /// Request ID 216. It joins a friend's room. The callback receives the roomID from the reply,
    /// falling back to the ID requested, and any err text.
    /// </summary>
    public IEnumerator IE_RequestFriendBattleJoinRoom(UnitData data, int roomId, Action<int, string> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 216);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("charId", data.uniqueID);
        requestData.AddField("charLevel", data.Level);
        requestData.AddField("skinId", data.skinIndex);
        requestData.AddField("ComboID", data.SelectedCombo);
        requestData.AddField("exp", data.exp);
        requestData.AddField("roomID", roomId);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (callBack != null)
        {
            int joinedRoomId = roomId;
            if (receivedData.ContainsKey("roomID"))
            {
                joinedRoomId = int.Parse(receivedData["roomID"]);
            }

            string error = string.Empty;
            if (receivedData.ContainsKey("err"))
            {
                error = receivedData["err"];
            }

            callBack(joinedRoomId, error);
        }
    }

    /// <summary>
    /// Request ID 218. It reports a friend battle's result for the room stored in
    /// friendPreviousBattleRoomID. win is 1 only for strictly more round wins without a quit, so
    /// ties and quits both send 0.
    /// </summary>
    public IEnumerator IE_RequestFriendBattleSendResult()
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 218);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }

        int roomID = GameSettings.instance.friendPreviousBattleRoomID;
        requestData.AddField("roomID", roomID);

        BattleResults result = GameSettings.instance.lastPKResults;
        if (result.quit > 0)
        {
            requestData.AddField("win", 0);
        }
        else if (result.myWins > result.opponentWins)
        {
            requestData.AddField("win", 1);
        }
        else
        {
            requestData.AddField("win", 0);
        }

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
    }

    /// <summary>
    /// Request ID 217. It leaves the friend-battle room stored in friendPreviousBattleRoomID. The
    /// reply is not read.
    /// </summary>
    public IEnumerator IE_RequestFriendBattleExitRoom()
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 217);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }

        int roomID = GameSettings.instance.friendPreviousBattleRoomID;
        requestData.AddField("roomID", roomID);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();
    }

    /// <summary>
    /// Request ID 219. It polls a friend-battle room. status is required. time is the remaining
    /// time, and 0 when absent. A positive status also requires charId, charLevel, skinId, ComboID
    /// and exp, and roomName is read only in the Ready state.
    /// </summary>
    public IEnumerator IE_RequestFriendBattleStateinfo(Action<FriendBattlePVPStateinfo> callBack, int roomId)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 219);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("roomID", roomId);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (friendBattlePvpInfo == null)
        {
            friendBattlePvpInfo = new FriendBattlePVPStateinfo();
        }

        int status = int.Parse(receivedData["status"]);
        friendBattlePvpInfo.Status = (enumFriendBattlePVPStateinfo)status;

        if (receivedData.ContainsKey("time"))
        {
            friendBattlePvpInfo.remainTime = int.Parse(receivedData["time"]);
        }
        else
        {
            friendBattlePvpInfo.remainTime = 0;
        }

        // errorInfo is only ever set here, never cleared, so an error from an earlier poll remains
        // on the shared object.
        if (receivedData.ContainsKey("err"))
        {
            friendBattlePvpInfo.errorInfo = receivedData["err"];
        }

        if (status > 0)
        {
            Debug.LogError("IE_RequestFriendBattleStateinfo requestText:" + requestText);
            friendBattlePvpInfo.charId = int.Parse(receivedData["charId"]);
            friendBattlePvpInfo.charLevel = int.Parse(receivedData["charLevel"]);
            friendBattlePvpInfo.skinId = int.Parse(receivedData["skinId"]);
            friendBattlePvpInfo.comboId = int.Parse(receivedData["ComboID"]);
            friendBattlePvpInfo.exp = int.Parse(receivedData["exp"]);

            if (friendBattlePvpInfo.Status == enumFriendBattlePVPStateinfo.Ready)
            {
                friendBattlePvpInfo.roomName = receivedData["roomName"];
            }

            if (receivedData.ContainsKey("playerName"))
            {
                friendBattlePvpInfo.playerName = receivedData["playerName"].ToString();
            }
            else
            {
                friendBattlePvpInfo.playerName = null;
            }
        }

        if (callBack != null)
            callBack(friendBattlePvpInfo);
    }

    /// <summary>
    /// Request ID 220. It updates flag flagId with type and passes the parsed reply to the
    /// callback.
    /// </summary>
    public IEnumerator IE_RequestUpdateFlag(int flagId, int type, Action<Dictionary<string, string>> callBack)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 220);
        int platform = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("flagId", flagId);
        requestData.AddField("type", type);

        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;
        yield return request.Send();

        string requestText = RemoveLogsFromPHP(request.downloadHandler.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (callBack != null)
            callBack(receivedData);
    }

    /// <summary>
    /// Takes the text between the first '[' and the next ']'. Quotes become spaces, "\/" becomes
    /// "/", and the result is split on commas. Example: {"m":["a","b"]} gives " a " and " b ", with
    /// the spaces kept. An empty body gives an empty array, and a non-empty body without '[' throws
    /// when tempData[1] is read.
    /// </summary>
    private string[] ParseHorseLightData(string data)
    {
        string[] result = new string[0];
        if (!string.IsNullOrEmpty(data))
        {
            var tempData = data.Split(new char[] { '[' });

            var tempData1 = tempData[1].Split(new char[] { ']' });
            var tempData2 = tempData1[0].Replace('"', ' ');
            tempData2 = tempData2.Replace("\\/", "/");
            result = tempData2.Split(new char[] { ',' });
        }

        return result;
    }


    /// <summary>
    /// Request ID 213. It posts the new guidance state string, the same value
    /// NewTutorialManager.Init reads at login. The reply is not read.
    /// </summary>
    public IEnumerator IE_RequestNewGuideStateUpdate(string newState)
    {
        WWWForm requestData = new WWWForm();
        //请求id
        AddRequiredData(ref requestData, 213);
        int platform = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        requestData.AddField("guidance", newState);
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().requestHandlerAddr, requestData);
        request.chunkedTransfer = false;

        yield return request.Send();
    }
    #endregion
}
