/*
 * Builds a scrolling challenge leaderboard that puts reward rows between player rows.
 * ParseChallengeRewardsData must store the rewards before ParseChallengePlayersData runs.
 * ParseChallengePlayersData destroys the previous rows, turns each player into an entry with its
 * total score and the character of its biggest score, numbers the entries from 1 in list order,
 * and passes each to AddEntry. AddEntry puts the matching reward above each of the first
 * rewards.Count player rows and a single no-reward marker before the first unrewarded row. Every
 * spawned object is kept in instantiatedEntries so the next parse can clear it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeLeaderboard : MonoBehaviour
{
	#region Public Memebers
	public RewardEntry				rewardEntryPrefab;
	public Transform				noRewardPrefab;
	public LeaderboardEntry			leaderboardEntryPrefab;
	public ScrollRect				scroll;
	public List<LeaderboardEntry>	lbEntries = new List<LeaderboardEntry>();

	public List<RewardEntry.RewardEntryData> rewards = new List<RewardEntry.RewardEntryData>();
	#endregion

	#region Private Members
	private List<GameObject> instantiatedEntries = new List<GameObject>();
	#endregion

	/// <summary>
	/// Stores the rewards shown for the top positions
	/// </summary>
	public void ParseChallengeRewardsData(List<RewardEntry.RewardEntryData> data)
	{
		rewards = data;
	}

	/// <summary>
	/// Parses the data into LeaderboardEntry objects
	/// </summary>
	public void ParseChallengePlayersData(List<ChallengePlayerData> data)
	{
		// Clearing lbEntries restarts AddEntry's reward indexing at the first position.
		instantiatedEntries.ForEach(x => Destroy(x));
		lbEntries.Clear();
		List<LeaderboardEntry.LeaderboardEntryData> entries = new List<LeaderboardEntry.LeaderboardEntryData>();

		for (int i = 0; i < data.Count; i++)
		{	
			LeaderboardEntry.LeaderboardEntryData entryData = new LeaderboardEntry.LeaderboardEntryData();
			entryData.pos = 0;
			entryData.name = data[i].playerName;
			entryData.charID = data[i].GetCharIDForBiggestScore();
			entryData.points = data[i].GetTotalScore();
			entryData.playerID = data[i].playerID;
			entries.Add(entryData);
		}
		
		// Positions follow the list order and are not sorted here, and only the last row gets no
		// separator: 3 players give positions 1, 2 and 3 with separators true, true and false.
		for (int i = 0; i < entries.Count; i++)
		{
			LeaderboardEntry.LeaderboardEntryData entryData = entries[i];
			entryData.pos = i + 1;
			AddEntry(entryData, i < entries.Count - 1 ? true : false);
		}
	}

	/// <summary>
	/// Creates a LeaderboardEntry in the scene
	/// </summary>
	public LeaderboardEntry AddLeaderboardEntry(LeaderboardEntry.LeaderboardEntryData data, bool lineSeparator)
	{
		LeaderboardEntry entry = Instantiate(leaderboardEntryPrefab, scroll.content) as LeaderboardEntry;
		entry.Initialize(data, lineSeparator);
		instantiatedEntries.Add(entry.gameObject);
		lbEntries.Add(entry);
		return entry;
	}

	/// <summary>
	/// Creates a RewardEntry in the scene
	/// </summary>
	public RewardEntry AddRewardEntry(RewardEntry.RewardEntryData data)
	{
		RewardEntry rewardEntry = Instantiate(rewardEntryPrefab, scroll.content) as RewardEntry;
		rewardEntry.Initialize(data);
		instantiatedEntries.Add(rewardEntry.gameObject);
		return rewardEntry;
	}

	/// <summary>
	/// Adds an entry to the scrollview
	/// </summary>
	public void AddEntry(LeaderboardEntry.LeaderboardEntryData data, bool lineSeparator = true)
	{
		// Add the reward for this position before the leaderboard entry
		if (lbEntries.Count < rewards.Count)
		{
			AddRewardEntry(rewards[lbEntries.Count]);
			
			// lbEntries grows only later in AddLeaderboardEntry, so a row that received a reward
			// never draws a line separator.
			if (lbEntries.Count < rewards.Count)
			{
				lineSeparator = false;
			}
		}

		// With 2 rewards, lbEntries.Count equals 2 only once, so the marker appears once, right
		// before the third player row. No marker appears when there are no rewards.
		if (lbEntries.Count == rewards.Count && lbEntries.Count > 0 && rewards.Count > 0)
		{
			Transform noReward = Instantiate(noRewardPrefab, scroll.content) as Transform;
			instantiatedEntries.Add(noReward.gameObject);
		}

		AddLeaderboardEntry(data, lineSeparator);
	}

	/// <summary>
	/// This overload leaves playerID unset and always draws a separator.
	/// </summary>
	public void AddEntry(int pos, int charID, string name, int points)
	{
		LeaderboardEntry.LeaderboardEntryData data = new LeaderboardEntry.LeaderboardEntryData();
		data.pos = pos;
		data.charID = charID;
		data.name = name;
		data.points = points;
		AddEntry(data, true);
	}
}
