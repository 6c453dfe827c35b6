/*
 * Tracks progress through the main tutorial and the ZhanDao and upgrade guides. It persists that
 * progress as a string in GameSettings.GuideContent and through DatabaseHandler. Init parses the
 * string, and each *StateFinish method advances one guide by one step. submitToServer formats and
 * sends the current state whenever the main guide advances or a side guide completes.
 */
using UnityEngine;

public class NewTutorialManager : Singleton<NewTutorialManager>
{
	private bool _roleUpgradeGuided;

	private bool _zhanDaoGuide;

	private NewZhanDaoState _currentZhaoDaoState;

	private NewUpgradeState _currentUpgradeState;

	private NewTutorialState _mainTutorialState;

	private SecondRankPKState _secondRankPKState;

	private void Awake()
	{
		if (Singleton<NewTutorialManager>.Instance != null && Singleton<NewTutorialManager>.Instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void Start()
	{
		// Only a saved, non-empty guide string is parsed here; starting a fresh guide takes an
		// explicit Init call with an empty string.
		if (Singleton<GameSettings>.Instance.GuideContent != null && Singleton<GameSettings>.Instance.GuideContent != string.Empty)
		{
			Init(Singleton<GameSettings>.Instance.GuideContent);
		}
	}

	public bool IsRoleUpgradeGuided => true;

	public bool IsZhanDaoGuided => _zhanDaoGuide || ZhaoDaoState == NewZhanDaoState.Finised;

	public NewZhanDaoState ZhaoDaoState => _currentZhaoDaoState;

	public NewUpgradeState UpgradeState => _currentUpgradeState;

	public NewTutorialState MainTutorialState => _mainTutorialState;

	public SecondRankPKState SecondRankPKState
	{
		get
		{
			return _secondRankPKState;
		}
		set
		{
			_secondRankPKState = value;
		}
	}

	public bool IsMainGuideFinished => MainTutorialState == NewTutorialState.Finished;

	public bool IsInGuiding
	{
		get
		{
			NewZhanDaoState zhaoDaoState = ZhaoDaoState;
			// A side guide counts as running only strictly between its zero state and its finished
			// state.
			bool inZhanDaoGuide = zhaoDaoState > default(NewZhanDaoState) && zhaoDaoState < NewZhanDaoState.Finised;
			NewUpgradeState upgradeState = UpgradeState;
			bool inUpgradeGuide = upgradeState > default(NewUpgradeState) && upgradeState < NewUpgradeState.Finished;
			return !IsMainGuideFinished || inUpgradeGuide || inZhanDaoGuide;
		}
	}

	public void Init(string guidance)
	{
		Singleton<GameSettings>.Instance.GuideContent = guidance;
		if (guidance == null || guidance == string.Empty)
		{
			Debug.LogError("Start New Guide");
			_mainTutorialState = NewTutorialState.FirstGame;
			_zhanDaoGuide = false;
			_roleUpgradeGuided = false;
			submitToServer();
			return;
		}
		// The string holds three underscore-separated integers: "3_1_0" gives main state 3, role
		// upgrade guided, ZhanDao not guided. Fewer parts or non-numeric parts make the parse
		// throw.
		string[] parts = guidance.Split('_');
		NewTutorialState mainTutorialState = (NewTutorialState)int.Parse(parts[0]);
		_mainTutorialState = mainTutorialState;
		int roleUpgradeFlag = int.Parse(parts[1]);
		if (roleUpgradeFlag == 1)
		{
			_roleUpgradeGuided = true;
		}
		else
		{
			_roleUpgradeGuided = false;
		}
		int zhanDaoFlag = int.Parse(parts[2]);
		if (zhanDaoFlag == 1)
		{
			_zhanDaoGuide = true;
		}
		else
		{
			_zhanDaoGuide = false;
		}
	}

	public void MainGuideStateFinish(NewTutorialState state)
	{
		Debug.LogError("MainGuideStateFinish: " + state.ToString());
		// Steps advance by one and OpenZhanDao leads to Finished. FirstAD and BuyChest are each
		// skipped by one further step when reached.
		NewTutorialState newTutorialState = ((state == NewTutorialState.OpenZhanDao) ? NewTutorialState.Finished : (state + 1));
		if (newTutorialState == NewTutorialState.FirstAD)
		{
			newTutorialState++;
		}
		if (newTutorialState == NewTutorialState.BuyChest)
		{
			newTutorialState++;
		}
		_mainTutorialState = newTutorialState;
		Debug.LogError("NewGuideState: " + newTutorialState.ToString());
		submitToServer();
	}

	public void ZhaoDaoGuideStateFinish(NewZhanDaoState state)
	{
		if (state != NewZhanDaoState.Finised)
		{
			NewZhanDaoState newZhanDaoState = state + 1;
			// Reaching ChooseOneRole ends the ZhanDao guide: the completion is saved and the state
			// jumps to Finised.
			if (newZhanDaoState == NewZhanDaoState.ChooseOneRole)
			{
				ZhanDaoFinished();
			}
			if (newZhanDaoState == NewZhanDaoState.ChooseOneRole)
			{
				newZhanDaoState = NewZhanDaoState.Finised;
			}
			_currentZhaoDaoState = newZhanDaoState;
		}
		else
		{
			_currentZhaoDaoState = state;
		}
	}

	public void StartZhanDaoGuide()
	{
		_currentZhaoDaoState = NewZhanDaoState.TapCell;
	}

	public void StartUpgradeGuide()
	{
		_currentUpgradeState = NewUpgradeState.UpgradeClick_UnitSelection;
	}

	public void UpgradeGuideStateFinish(NewUpgradeState state)
	{
		NewUpgradeState newUpgradeState = state + 1;
		if (newUpgradeState == NewUpgradeState.Finished)
		{
			// Completing the last upgrade step saves before the state becomes Finished. The saved
			// string does not contain the upgrade state itself.
			UpgradeFinihsed();
		}
		_currentUpgradeState = newUpgradeState;
	}

	private void ZhanDaoFinished()
	{
		_zhanDaoGuide = true;
		submitToServer();
	}

	private void UpgradeFinihsed()
	{
		_roleUpgradeGuided = true;
		submitToServer();
	}

	private void submitToServer()
	{
		string guidanceText = FormatGuideState();
		Singleton<GameSettings>.Instance.GuideContent = guidanceText;
		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestNewGuideStateUpdate(guidanceText));
	}

	private string FormatGuideState()
	{
		// Produces the same three-field form that Init reads back, for example "3_1_0".
		return $"{(int)MainTutorialState}_{(IsRoleUpgradeGuided ? 1 : 0)}_{(IsZhanDaoGuided ? 1 : 0)}";
	}
}
