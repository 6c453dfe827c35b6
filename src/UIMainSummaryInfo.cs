/*
 * Adds open and animation-played flags for two modes to the PVP summary.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMainSummaryInfo : PVPSummaryInfo
{
	public bool Challage5PIsOpen;
	public bool Challage5POpenAnimPlayed;
	public bool LocalBattleIsOpen;
	public bool LocalBattleOpenAnimPlayed;
}
