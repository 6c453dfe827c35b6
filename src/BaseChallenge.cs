/*
 * Holds serialized challenge records and a MonoBehaviour base that drives one challenge panel.
 * ChallengeData holds the players and picks a display state from start time, activity, type and
 * the local player's claim state. ChallengePlayerData summarises one player's per-round scores,
 * and ChallengeGameData tracks the opponent and round during a match. BaseChallenge keeps the data
 * passed to Init and switches among its serialized state objects through GoToState. It also asks
 * the popup for fresh challenge data every ten seconds while in a registered state, and fills a
 * strip of playable character icons that auto-scrolls when more than five are shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[System.Serializable]
public struct ChallengeData 
{
    public int id;
    public ChallengeType type;
    public ChallengeArea area;
    public int startTime;
    public int endTime;
    public int createdTime;
    public List<ChallengePlayerData> playersData;
    public List<RewardEntry.RewardEntryData> rewardsData;
    public int participants;

    public ChallengeStateEnum challengeState;
    
    public bool isOwner;
    public bool isActive;
    
    /// <summary>
    /// Compares each entry with the local player's id from GameSettings and returns every other
    /// entry in list order; with no match, the whole list is copied.
    /// </summary>
    public List<ChallengePlayerData> GetOpponentsList()
    {
        List<ChallengePlayerData> result = new List<ChallengePlayerData>();
        for(int i = 0; i < playersData.Count; i++)
        {
            if (playersData[i].playerID != GameSettings.Instance.playerData.id)
                result.Add(playersData[i]);
        }
        return result;
    }

    /// <summary>
    /// Returns a default struct, with playerID 0 and null lists, when the local player isn't in the
    /// list, so callers compare playerID before trusting the result.
    /// </summary>
    public ChallengePlayerData GetMyPlayerData()
    {
        for (int i = 0; i < playersData.Count; i++)
        {
            if (playersData[i].playerID == GameSettings.Instance.playerData.id)
                return playersData[i];
        }
        return new ChallengePlayerData();
    }

    /// <summary>
    /// Returns 0 both for the first entry and when the local player is absent.
    /// </summary>
    public int MyPlayerDataIndex()
    {
        for (int i = 0; i < playersData.Count; i++)
        {
            if (playersData[i].playerID == GameSettings.Instance.playerData.id)
                return i;
        }
        return 0;
    }

    /// <summary>
    /// Time decides first: a startTime above 0 means started, and isActive then picks InProgress or
    /// Ended. Otherwise Main waits for start and any other type shows the invite state. For
    /// example, type Main with startTime 0 gives WaitingForStart unless the queue check below
    /// applies.
    /// </summary>
    public ChallengeStateEnum GetCurrentState()
    {
        ChallengeStateEnum result = ChallengeStateEnum.Join;

        if (startTime > 0)//started
        {
            if (isActive)
                result = ChallengeStateEnum.InProgress;
            else
                result = ChallengeStateEnum.Ended;
            
        }
        else //not yet started
        {
            if(type == ChallengeType.Main)//exchange cards
            {
                result = ChallengeStateEnum.WaitingForStart;
            }
            else
            {
                result = ChallengeStateEnum.FBInvite;
            }
        }

        // The id comparison below is needed because GetMyPlayerData returns an empty struct when
        // the player is missing.
        ChallengePlayerData myData = GetMyPlayerData();
        // A player still queued for start overrides the time-based state: Main goes back to Join
        // and other types to invite.
        if(myData.playerID == GameSettings.Instance.playerData.id && myData.claimState == (int)ChallengeClaimSate.IN_QUEUE_FOR_START)
        {
            if (type == ChallengeType.Main) //exchange cards
            {
                result = ChallengeStateEnum.Join;
            }
            else
            {
                result = ChallengeStateEnum.FBInvite;
            }
        }

        return result;
    }
}

[System.Serializable]
public struct ChallengePlayerData
{
    public int playerID;
    public string playerFBID;
    public string playerName;
    public List<int> charIDs;
    public List<int> levels;
    public List<int> scores;
    public int consumables;
    public int skin;
    public int claimState;
    public int exp;

    /// <summary>
    /// A null list or an index at or past the end reads as 0 instead of throwing.
    /// </summary>
    public int GetScoreAtIndex(int index)
    {
        if (scores == null || index >= scores.Count)
            return 0;
        else
            return scores[index];
    }

    /// <summary>
    /// Keeps the first index holding the strictly highest score, starting from 0, so all-zero or
    /// empty scores give 0; for scores 4, 9, 9 it returns 1.
    /// </summary>
    public int GetBiggestScoreIndex()
    {
        int index = 0;
        int highScore = 0;
        for (int i = 0; i < scores.Count; i++)
        {
            if(scores[i] > highScore)
            {
                index = i;
                highScore = scores[i];
            }
        }
        return index;
    }

    public bool HaveScore()
    {
        return scores != null && scores.Count > 0;
    }

    /// <summary>
    /// True while fewer than three scores are recorded, or when the list is null.
    /// </summary>
    public bool CanPlay()
    {
        return scores == null || (scores != null && scores.Count >= 0 && scores.Count < 3);
    }

    public int GetBiggestScore()
    {
        if(HaveScore())
            return scores[GetBiggestScoreIndex()];
        else
            return 0;
    }

    /// <summary>
    /// Sum of all recorded scores, or 0 when there are none; for example, 4, 9, 9 gives 22.
    /// </summary>
    public int GetTotalScore()
    {
        if (HaveScore())
        {
            int result = 0;
            for (int i = 0; i < scores.Count; i++)
            {
                result += scores[i];
            }
            return result;
        }    
        else
            return 0;
    }

    /// <summary>
    /// charIDs and levels are read at the same index as scores, so the three lists are expected to
    /// run in parallel.
    /// </summary>
    public int GetCharIDForBiggestScore()
    {
        return charIDs[GetBiggestScoreIndex()];
    }

    public int GetLevelFofBiggestScore()
    {
        return levels[GetBiggestScoreIndex()];
    }

    /// <summary>
    /// Resolves the prefab path through GameSettings for the character that played the best round.
    /// </summary>
    public string GetCharPrefabForBiggestScore()
    {
        return GameSettings.Instance.GetUnitPrefab(GetCharIDForBiggestScore());
    }
}

/// <summary>
/// Per-match state: opponentIndex walks through players and ChallengeRoundResult accumulates
/// points.
/// </summary>
public struct ChallengeGameData
{
    public int challengeID;
    public int ChallengeRoundResult { get; private set; }
    public ChallengeType challengeType;
    public int opponentIndex;
    public int roundIndex;
    public List<ChallengePlayerData> players;
    /// <summary>
    /// An index at or past the end logs an error and yields an empty struct instead of throwing.
    /// </summary>
    public ChallengePlayerData GetOpponentPlayerData()
    {
        if (opponentIndex < players.Count)
            return players[opponentIndex];
        else
            Debug.LogError("players.Count < opoonentIndex");
        return new ChallengePlayerData();
    }

    public bool IsNextOpponentAvailable()
    {
        return opponentIndex < players.Count;
    }

    /// <summary>
    /// Negative updates are clamped to 0 first, so the result only grows: UpdateScore(-3) leaves it
    /// unchanged and UpdateScore(5) adds 5.
    /// </summary>
    public void UpdateScore(int updateCount)
    {
        updateCount = Mathf.Max(0, updateCount);
        ChallengeRoundResult = Mathf.Max(0, ChallengeRoundResult + updateCount);
    }
}




/// <summary>
/// Subclasses supply UpdateState and RefreshUI; Init must run before the playable strip or
/// GetPlayerData read data.
/// </summary>
public abstract class BaseChallenge : MonoBehaviour
{
    public ChallengePopup popup;
    public ChallengeType predefinedType;
    
    public ChallengeData data;
    public ChallengeStateEnum actualState;
    public bool IsInitialized { get; private set; }

    public GameObject playableCharsGO;
    public ScrollRect playableScroll;
    public Transform playableCharsContainer;
    public Transform playableCharPrefab;

    protected Coroutine scrollRoutine;

    [Header("Challenge states")]
    [SerializeField] protected List<AbstractChallengeState> challengeStateData;
    /// <summary>
    /// Returns the first entry whose state matches, or null; the cast throws InvalidCastException
    /// if that entry isn't a T.
    /// </summary>
    public T GetChallengeState<T>(ChallengeStateEnum stateType) where T : AbstractChallengeState
    {
        for (int i = 0; i < challengeStateData.Count; i++) 
        {
            if(challengeStateData[i].state == stateType)
            {
                return (T)challengeStateData[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Seconds between automatic data requests.
    /// </summary>
    const int refreshTimer = 10;
    float actualRefreshTimer = 0;
    /// <summary>
    /// Filled by subclasses through AddRefreshState, which ignores duplicates.
    /// </summary>
    List<ChallengeStateEnum> statesToPeriodicalyRefresh = new List<ChallengeStateEnum>();

    /// <summary>
    /// Every state is hidden before actualState changes, then each entry with the matching state is
    /// shown, so several entries can be visible if they share a state.
    /// </summary>
    public void GoToState(ChallengeStateEnum toState)
    {
        for (int i = 0; i < challengeStateData.Count; i++)
        {
            challengeStateData[i].Hide();
        }

        actualState = toState;
        for (int i = 0; i < challengeStateData.Count; i++)
        {
            if (challengeStateData[i].state == toState)
            {
                challengeStateData[i].Show();
            }       
        }
    }

    protected abstract void UpdateState();

	[ContextMenu("RefreshUI")]
	public abstract void RefreshUI();

	protected virtual void Update()
    {
        PeriodicalRefresh();
    }

    /// <summary>
    /// The timer advances only while actualState is registered and isn't reset on leaving it. After
    /// 7 s in a refreshed state, a later return triggers a request after 3 more seconds.
    /// </summary>
    void PeriodicalRefresh()
    {
        if(statesToPeriodicalyRefresh.Contains(actualState))
        {
            actualRefreshTimer += Time.deltaTime;
            if (actualRefreshTimer >= refreshTimer)
            {
                popup.RequestChallengesData();
                actualRefreshTimer = 0;
            }
        }
    }

    protected void AddRefreshState(ChallengeStateEnum state)
    {
        if (!statesToPeriodicalyRefresh.Contains(state))
            statesToPeriodicalyRefresh.Add(state);
    }

    #region Init

    /// <summary>
    /// Only stores the data and sets IsInitialized; an override that skips base leaves
    /// IsInitialized false.
    /// </summary>
    public virtual void Init(ChallengeData _data)
    {
        data = _data;
        IsInitialized = true;
    }

    #endregion

    #region Playable chars

    /// <summary>
    /// Shows the strip only for InProgress or Ended. It counts units whose area equals data.area
    /// plus one and that hold cards, so area index 0 matches unit area 1. With no such unit, the
    /// first unit of that area is shown anyway as a default.
    /// </summary>
    public void RefreshPlayableChars()
    {
        if(data.challengeState == ChallengeStateEnum.InProgress || data.challengeState == ChallengeStateEnum.Ended)
        {
            playableCharsGO.SetActive(true);
            
            int charCount = 0;
            UnitData[] units = GameSettings.Instance.unitsData;
            for (int i = 0; i < units.Length; i++)
            {
                if (units[i].area == (int)data.area + 1 && units[i].cards > 0)
                    charCount++;
            }

            bool addDefault = charCount == 0;
            if(charCount == 0)
            {
                charCount = 1; //AT_LEAST_ONE_PLAYABLE_DEFAULT
            }       

            // Skips the rebuild when enough icons already exist while auto-scrolling, or when some
            // icons exist without scrolling and the count is five or fewer.
            if ((playableCharsContainer.childCount >= charCount && scrollRoutine != null) 
                || (playableCharsContainer.childCount > 0 && scrollRoutine == null && charCount < 6))
                return;

            Functions.RemoveAllChildren(playableCharsContainer);
            for (int i = 0; i < units.Length; i++)
            {
                if(units[i].area == (int)data.area + 1)
                {
                    if(units[i].cards > 0 || addDefault)
                    {
                        if (addDefault) //AT_LEAST_ONE_PLAYABLE_DEFAULT
                        {
                            addDefault = false;
                        }

                        Transform toAdd = Instantiate<Transform>(playableCharPrefab);
                        toAdd.SetParent(playableCharsContainer);
                        toAdd.localScale = Vector3.one;
                        // The icon name is icon_ followed by the lowercased second segment of the
                        // unit's prefab path, so a path A/B loads sprite icon_b.
                        toAdd.GetComponent<Image>().sprite =
                            Resources.Load("icon_" + GameSettings.Instance.GetUnitPrefab(units[i].uniqueID).Split(new char[]{'/'})[1].ToLower(), typeof(Sprite)) as Sprite;
                    }
                }
            }

            // More than five icons enable the scroll rect and start auto-scroll once, and only
            // while the object is active in the hierarchy, since Unity cannot start a coroutine on
            // an inactive object.
            if(charCount > 5)
            {
                playableScroll.enabled = true;
                if (gameObject.activeInHierarchy && scrollRoutine == null)
                    scrollRoutine = StartCoroutine(IE_ScrollContent());
            }
            else
            {
                playableScroll.enabled = false;
            }  
        }           
        else
        {
            playableCharsGO.SetActive(false);
        }
    }

    /// <summary>
    /// Waits for the end of a frame, then ping-pongs the normalized position at a third of a unit
    /// per second. Each 0.5 delay lasts about 1.5 s, and t overshoots each end by 0.5 while the
    /// clamped position holds, adding another 1.5 s pause. The first leg moves t from 0 downward,
    /// so the view stays at the left edge before its first sweep to the right.
    /// </summary>
    IEnumerator IE_ScrollContent()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        yield return wait;
        playableScroll.horizontalNormalizedPosition = 0;
        float t = playableScroll.horizontalNormalizedPosition;
        float delay = 0.5f;
        bool down = false;

        while (true)
        {
            if(delay > 0)
            {
                delay -= Time.deltaTime / 3;
                yield return wait;
                continue;
            }

            if (down)
                t += Time.deltaTime / 3;
            else
                t -= Time.deltaTime / 3;

            playableScroll.horizontalNormalizedPosition = Mathf.Clamp(t, 0, 1);

            if(t >= 1.5f || t <= -0.5f)
            {
                if (down)
                {
                    down = false;
                    t = 1;
                    delay = 0.5f;
                }
                else
                {
                    down = true;
                    t = 0;
                    delay = 0.5f;
                }
            }

            yield return wait;
        }
    }

    /// <summary>
    /// Stops the routine but keeps the reference, so RefreshPlayableChars still treats scrolling as
    /// active.
    /// </summary>
    public void OnScrollDown()
    {
        if (scrollRoutine != null)
            StopCoroutine(scrollRoutine);
    } 

    /// <summary>
    /// Starts a new routine without stopping one that may already be running.
    /// </summary>
    public void OnScrollUp()
    {
        scrollRoutine = StartCoroutine(IE_ScrollContent());
    }

    #endregion

    #region Misc

    public void OnIslandClick()
    {
        TextMessage.Instance.ShowMessage(ScriptLocalization.Get("hintChallengeIsland"));
    }

    public void OnConsumablesClick()
    {
        TextMessage.Instance.ShowMessage(ScriptLocalization.Get("hintChallengeConsumables"));
    }

    public void OnTimerClick()
    {
        TextMessage.Instance.ShowMessage(ScriptLocalization.Get("hintChallengeTimer"));
    }

    public void OnRoundsClick()
    {
        TextMessage.Instance.ShowMessage(ScriptLocalization.Get("hintChallengeRounds"));
    }

    #endregion

    #region Show/Hide




    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Stopping and clearing the routine lets the next RefreshPlayableChars start a fresh one.
    /// </summary>
    public virtual void Hide()
    {
        if (scrollRoutine != null)
        {
            StopCoroutine(scrollRoutine);
            scrollRoutine = null;
        }
        gameObject.SetActive(false);
    }

    #endregion

	/// <summary>
	/// Same lookup as ChallengeData.GetMyPlayerData on the stored data, returning an empty struct
	/// when the player is absent.
	/// </summary>
	public ChallengePlayerData GetPlayerData()
    {
        for (int i = 0; i < data.playersData.Count; i++)
        {
            if (data.playersData[i].playerID == GameSettings.Instance.playerData.id)
                return data.playersData[i];
        }
        return new ChallengePlayerData();
    }
}
