/*
 * Shows the island object for one challenge area, hides the others, and shows the content only
 * when the area index matches one of the indices 0 to 4.
 */
using UnityEngine;

public class ChallengeIslandController : MonoBehaviour
{
	#region Public Members
	[Header("Island Refs")]
	public GameObject[] islands;
	public GameObject content;
	#endregion

	#region Methods
	public void ShowAreaIsland(int area)
	{
		content.SetActive(false);

		// The fixed range 0 to 4 expects islands to hold at least five entries.
		for (int i = 0; i <= 4; i++)
		{
			if (i == area)
			{
				islands[i].SetActive(true);
				content.SetActive(true);
			}	
			else
			{
				islands[i].SetActive(false);
			}
		}
	}

	public void ShowAreaIsland(ChallengeArea area)
	{
		ShowAreaIsland((int)area);
	}
	#endregion
}
