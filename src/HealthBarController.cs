/*
 * Drives a two-sided battle HUD: health and armor bars, a low-health overlay, pulsing icon tweens,
 * win trophies, and each side's name, icon and rank badge for the current game mode. Awake runs
 * before Start and, for a non-master online client, swaps the two panel records, so every later
 * "player" write lands on the other panel. Start hides the container, measures the bar width once
 * and fills in names and icons. The four value setters resize bars from that cached width and
 * start tweens below health thresholds. ResetEffects, run when the HUD is shown, puts those tweens
 * back to their start state.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBarController : Singleton<HealthBarController> {
	
	#region inspector variables
	
	[System.Serializable]
	public struct HealthBarInfo{
		public RectTransform	hpBarTransform;
		public RectTransform	armorTransform;
		public GameObject[]		trophyGOs;
		public Image[]			trophyWinImages;
	}
	[System.Serializable]
	public struct PanelInfo{
		public HealthBarInfo hpBar;
		public Image icon;
		public Image	FBIcon;
		public GameObject	fbGo;
		public Text		name;
		public RankBadge	badge;
		public Image	lowHealthOverlay;
		public TweenAlpha	hpFlash, armorFlash;
		public TweenColor	lowHealthAlpha, iconAlpha, fbIconAlpha;
		public TweenScale	iconScale;
	}
	
	public PanelInfo playerInfo;
	public PanelInfo enemyInfo;
	public RectTransform	hpBarBGContainer;
	public GameObject container;
	public GameObject buttonWin;
	public GameObject buttonHelp;
	public Text leftTxt;
	public Text rightTxt;
	#endregion
	#region hp bar properties
	public float PlayerBaseHealth { get; set; }
	public float EnemyBaseHealth { get; set; }
	public float PlayerBaseArmor { get; set; }
	public float EnemyBaseArmor { get; set; }
	

	
	
	
	
	/// <summary>
	/// -1 means not yet measured. Start replaces it once with the player health bar's rect width,
	/// and all four bars are resized with this one width.
	/// </summary>
	float hpBarWidth = -1;
	
	float playerHealth, enemyHealth, playerArmor, enemyArmor;//private bar values
	public int starCount;
	public float PlayerHealth
	{
		get{ return playerHealth; }
		set{
			// Normal case: the bar loses width from its min edge. With width 200 and health 50 of
			// base 100, offsetMin.x = 200 * (1 - 0.5) = 100. On a swapped client the same ratio is
			// applied as a negative offsetMax.x instead. At zero health the whole width is
			// removed.
			playerHealth = value;
			
			if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient)
				playerInfo.hpBar.hpBarTransform.offsetMax = new Vector2(-hpBarWidth* (1f-(playerHealth/PlayerBaseHealth)), playerInfo.hpBar.hpBarTransform.offsetMax.y);
			else
				playerInfo.hpBar.hpBarTransform.offsetMin = new Vector2(hpBarWidth*(1 - (playerHealth/PlayerBaseHealth)), playerInfo.hpBar.hpBarTransform.offsetMin.y);
			
			// Below 75% of base health the overlay alpha rises linearly, from 0 at the threshold
			// to 0.9 at zero health.
			if(playerHealth < PlayerBaseHealth*0.75f)
			{
				float alpha = 0.9f-playerHealth*(0.9f/(PlayerBaseHealth*0.75f));
				playerInfo.lowHealthOverlay.SetColorAlpha(alpha);
				playerInfo.lowHealthAlpha.from.a = alpha;
				// Duration runs from 3.0s at alpha 0 down to 1.5s at alpha 0.9. With base 100 and
				// health 37.5: alpha = 0.9 - 37.5 * 0.012 = 0.45, and duration = 1.5 + 0.45 * 1.5
				// / 0.9 = 2.25s. The start alpha and duration are updated on every set, but the
				// tween is started only if it is idle.
				playerInfo.lowHealthAlpha.duration = 1.5f + ((alpha - 0.9f) * 1.5f/(-0.9f));
				if(!playerInfo.lowHealthAlpha.isRunning)
				{
					playerInfo.lowHealthAlpha.currentImage.enabled = true;
					playerInfo.lowHealthAlpha.PlayForward(true);
				}	
			}
			
			if(playerHealth < PlayerBaseHealth*0.4f)
			{
				// Divides by a fixed 100, not PlayerBaseHealth. At health 20: 2.6 + (0.2 - 0.4) *
				// 2.5 = 2.1s. At health 0: 1.6s.
				float duration = 2.6f + (((playerHealth/100f)-0.4f)*1f/0.4f);	
				// Pulses whichever icon is showing: the picture tween if its object is active,
				// otherwise the unit icon tween. The scale tween runs in both cases.
				if(playerInfo.fbGo.activeInHierarchy)
				{
					playerInfo.fbIconAlpha.duration = duration;
					if(!playerInfo.fbIconAlpha.isRunning) 
						playerInfo.fbIconAlpha.PlayForward(true);
				}
				else
				{
					playerInfo.iconAlpha.duration = duration;
					if(!playerInfo.iconAlpha.isRunning) 
						playerInfo.iconAlpha.PlayForward(true);
				}
				
				playerInfo.iconScale.duration = duration;
				if(!playerInfo.iconScale.isRunning) 
					playerInfo.iconScale.PlayForward(true);
			}
		}
	}
	public float EnemyHealth{
		get{ return enemyHealth; }
		set{
			// Mirrors PlayerHealth with the edges reversed, so the two bars drain from opposite
			// sides.
			enemyHealth = value;
			
			if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient)
				enemyInfo.hpBar.hpBarTransform.offsetMin = new Vector2(hpBarWidth*(1 - (enemyHealth/EnemyBaseHealth)), enemyInfo.hpBar.hpBarTransform.offsetMin.y);
			else
				enemyInfo.hpBar.hpBarTransform.offsetMax = new Vector2(-hpBarWidth* (1f-(enemyHealth/EnemyBaseHealth)), enemyInfo.hpBar.hpBarTransform.offsetMax.y);
			
			
			if(enemyHealth < EnemyBaseHealth*0.75f)
			{
				float alpha = 0.9f-enemyHealth*(0.9f/(EnemyBaseHealth*0.75f));
				enemyInfo.lowHealthOverlay.SetColorAlpha(alpha);
				enemyInfo.lowHealthAlpha.from.a = alpha;
				enemyInfo.lowHealthAlpha.duration = 1.5f + ((alpha - 0.9f) * 1.5f/(-0.9f));
				if(!enemyInfo.lowHealthAlpha.isRunning)
				{
					enemyInfo.lowHealthAlpha.currentImage.enabled = true;
					enemyInfo.lowHealthAlpha.PlayForward(true);
				}
			}
			
			if(enemyHealth < EnemyBaseHealth*0.4f)
			{
				float duration = 2.6f + (((enemyHealth/100f)-0.4f)*1f/0.4f);	
				if(enemyInfo.fbGo.activeInHierarchy)
				{
					enemyInfo.fbIconAlpha.duration = duration;
					if(!enemyInfo.fbIconAlpha.isRunning) 
						enemyInfo.fbIconAlpha.PlayForward(true);
				}
				else
				{
					enemyInfo.iconAlpha.duration = duration;
					if(!enemyInfo.iconAlpha.isRunning) 
						enemyInfo.iconAlpha.PlayForward(true);
				}
				
				enemyInfo.iconScale.duration = duration;
				if(!enemyInfo.iconScale.isRunning) 
					enemyInfo.iconScale.PlayForward(true);
			}
		}
	}
	
	public float PlayerArmor{
		get{ return playerArmor; }
		set{ 
			// Same width math as health, applied to the armor rect; armor has no threshold
			// effects.
			playerArmor = value; 
			if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient)
				playerInfo.hpBar.armorTransform.offsetMax = new Vector2(-hpBarWidth* (1f-(playerArmor/PlayerBaseArmor)), playerInfo.hpBar.armorTransform.offsetMax.y);
			else
				playerInfo.hpBar.armorTransform.offsetMin = new Vector2(hpBarWidth*(1 - (playerArmor/PlayerBaseArmor)), playerInfo.hpBar.armorTransform.offsetMin.y);
				
		}
	}
	public float EnemyArmor{
		get{ return enemyArmor; }
		set{ 
			enemyArmor = value;
			if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient)
				enemyInfo.hpBar.armorTransform.offsetMin = new Vector2(hpBarWidth*(1 - (enemyArmor/EnemyBaseArmor)), enemyInfo.hpBar.armorTransform.offsetMin.y);
			else
				enemyInfo.hpBar.armorTransform.offsetMax = new Vector2(-hpBarWidth* (1f-(enemyArmor/EnemyBaseArmor)), enemyInfo.hpBar.armorTransform.offsetMax.y);
		 
		}
	}
	#endregion
	
	#region reset effects
	/// <summary>
	/// Clears the low-health overlays, stops their tweens and hides their images. It restores icon
	/// colour and scale to each tween's "from" value. Only the icon tween matching the current
	/// picture/icon state is reset.
	/// </summary>
	public void ResetEffects()
	{
		playerInfo.lowHealthOverlay.SetColorAlpha(0);
		if(playerInfo.lowHealthAlpha.isRunning)
		{
			playerInfo.lowHealthAlpha.Stop();
			playerInfo.lowHealthAlpha.currentImage.enabled = false;
		}
		
		enemyInfo.lowHealthOverlay.SetColorAlpha(0);
		if(enemyInfo.lowHealthAlpha.isRunning)
		{
			enemyInfo.lowHealthAlpha.Stop();
			enemyInfo.lowHealthAlpha.currentImage.enabled = false;
		}
		
		if(playerInfo.fbGo.activeInHierarchy)
		{
			playerInfo.fbIconAlpha.currentImage.color = playerInfo.fbIconAlpha.from;
			if(playerInfo.fbIconAlpha.isRunning)
				playerInfo.fbIconAlpha.Stop();
		}
		else
		{
			playerInfo.iconAlpha.currentImage.color = playerInfo.iconAlpha.from;
			if(playerInfo.iconAlpha.isRunning)
				playerInfo.iconAlpha.Stop();
		}
		if(playerInfo.iconScale.isRunning)
			playerInfo.iconScale.Stop();
		playerInfo.iconScale.currentTransform.localScale = playerInfo.iconScale.from;
		
		
		if(enemyInfo.fbGo.activeInHierarchy)
		{
			enemyInfo.fbIconAlpha.currentImage.color = enemyInfo.fbIconAlpha.from;
			if(enemyInfo.fbIconAlpha.isRunning)
				enemyInfo.fbIconAlpha.Stop();
		}
		else
		{
			enemyInfo.iconAlpha.currentImage.color = enemyInfo.iconAlpha.from;
			if(enemyInfo.iconAlpha.isRunning)
				enemyInfo.iconAlpha.Stop();
		}
		if(enemyInfo.iconScale.isRunning)
			enemyInfo.iconScale.Stop();
		enemyInfo.iconScale.currentTransform.localScale = enemyInfo.iconScale.from;
		
	}
	#endregion
	
	#region initialization
	
	void Awake () {
		// PanelInfo is a struct, so this three-step copy exchanges the whole set of references.
		// The setters then also use the opposite offset for this case, keeping each bar draining
		// toward its own side.
		if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient)
		{
			//swap use info
			PanelInfo tempPInfo = playerInfo;
			playerInfo = enemyInfo;
			enemyInfo = tempPInfo;
		}
	}
	
	public void Start () {
		
		// Passing false hides the container without running ResetEffects.
		SetVisibility(false);
		
		// Measured only once, so a later Start call keeps the first width.
		if(hpBarWidth < 0)
			hpBarWidth = playerInfo.hpBar.hpBarTransform.rect.width;
		
		playerInfo.fbGo.SetActive(false);
		enemyInfo.fbGo.SetActive(false);
		
		
		if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
		{
			// The icon name is "icon_" plus the lower-cased second segment of the prefab path,
			// e.g. "A/B" gives "icon_b". The path must contain a '/'.
			playerInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.SelectedPKUniqueID).Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
		}else{
			playerInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.selectedUnitUniqueID).Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
		}
		playerInfo.name.text = Singleton<GameSettings>.Instance.playerData.nickname;
		
		// Branches are tested in order and the first true one wins. A later branch runs only when
		// every earlier condition was false.
		if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate)
		{
			enemyInfo.name.text = Singleton<GameSettings>.Instance.AIPlayerName;
			enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.AIOpponentPrefab.Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
			playerInfo.badge.gameObject.SetActive(false);
			enemyInfo.badge.gameObject.SetActive(false);
		}else if(Singleton<GameSettings>.Instance.selectedTournament < 0 && !Singleton<GameSettings>.Instance.isChallengeGame)
		{
			enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.GetBossData(Singleton<GameSettings>.Instance.selectedArea).uniqueID).Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
			enemyInfo.name.text = Singleton<GameSettings>.Instance.GetBossData(Singleton<GameSettings>.Instance.selectedArea).bossName;
			enemyInfo.badge.gameObject.SetActive(false);
			playerInfo.badge.SetBadge(Singleton<GameSettings>.Instance.playerData.exp);
		}else if(Singleton<GameSettings>.Instance.isChallengeGame)
		{
			ChallengePlayerData cData = Singleton<GameSettings>.Instance.challengeGameData.GetOpponentPlayerData();
			// An empty id or "0" means no picture, so the unit icon is shown instead. Otherwise
			// the id must parse as a long, and the picture replaces the icon.
			if(cData.playerFBID != string.Empty && cData.playerFBID != "0")
			{
				enemyInfo.fbGo.SetActive(true);
				enemyInfo.icon.enabled = false;
				
				long fbid = long.Parse(cData.playerFBID);
				Singleton<SocialManager>.Instance.AssignPicture(enemyInfo.FBIcon, fbid);
			}else
			{
				enemyInfo.fbGo.SetActive(false);
				enemyInfo.icon.enabled = true;
				enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(cData.GetCharIDForBiggestScore()).Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
			}
			enemyInfo.name.text = cData.playerName;
			enemyInfo.badge.SetBadge(cData.exp);
			playerInfo.badge.SetBadge(Singleton<GameSettings>.Instance.playerData.exp);
			
		}else if(!Singleton<GameSettings>.Instance.isLocalMultiplayerGame && !Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
		{
			//tournament battle
			if(Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].fbID > 0)
			{
				enemyInfo.fbGo.SetActive(true);
				enemyInfo.icon.enabled = false;
				Singleton<SocialManager>.Instance.AssignPicture(enemyInfo.FBIcon, Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].fbID);
			}else
			{
				enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].charID).Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
			}
			enemyInfo.name.text = Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].name;
			playerInfo.badge.SetBadge(Singleton<GameSettings>.Instance.playerData.exp);
			enemyInfo.badge.SetBadge(Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].exp);
			
			// During the first tutorial game both names are replaced with localized titles.
			if(Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FirstGame)
			{
				playerInfo.name.text = I2.Loc.ScriptLocalization.Get("youTitle");
				enemyInfo.name.text = I2.Loc.ScriptLocalization.Get("trainingTitle");
			}
			
		}else if(Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
		{
			//local multiplayer
			playerInfo.name.text = string.Format(I2.Loc.ScriptLocalization.Get("playerTitle"), "1");
			enemyInfo.name.text = string.Format(I2.Loc.ScriptLocalization.Get("playerTitle"), "2");
			enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(1).uniqueID).Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
			playerInfo.badge.gameObject.SetActive(false);
			enemyInfo.badge.gameObject.SetActive(false);
			
		}else if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
		{
			// The remote player's name and unit come from UIPKPlayerSelect's stored state, not
			// from GameSettings.
			playerInfo.name.text = PhotonNetwork.player.NickName;
			enemyInfo.name.text = UIPKPlayerSelect.OtherPlayerPVPStateInfo.playerName;
			long fbId = 0;
			if(fbId <= 0)
			{
				enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(UIPKPlayerSelect.OtherPlayerPVPStateInfo.charId).Split('/')[1].ToLower(),typeof(Sprite))as Sprite;
			}
			playerInfo.badge.gameObject.SetActive(false);
			enemyInfo.badge.gameObject.SetActive(false);
			
		}
	}
	#endregion
	
	
	
	/// <summary>
	/// Both win counters are reset to "0". On both bars the first starsCount of five trophy slots
	/// are shown, so each trophyGOs array needs at least five entries. Zero or negative counts show
	/// none; counts above five show all five.
	/// </summary>
	public void SetStarsCount(int starsCount)
	{
		starCount = starsCount;

		//player don't have stars
		rightTxt.text = "0";
		leftTxt.text = "0";

		for(int c = 0; c < 5; c++)
		{
			bool haveStar = false;
			if(c < starsCount)
				haveStar = true;
			playerInfo.hpBar.trophyGOs[c].SetActive(haveStar);
			enemyInfo.hpBar.trophyGOs[c].SetActive(haveStar);
		}
	}
	
	
	#region public methods
	/// <summary>
	/// Effects are reset only when showing, so the HUD always appears without leftover tweens.
	/// </summary>
	public void SetVisibility(bool state)
	{
		container.SetActive(state);
		if(state)
			ResetEffects();
	}
	
	public void UpdatePlayerTrophies(int wins)
	{
		UpdateTrophies(playerInfo.hpBar, wins);
		// The counter text shows the raw win count, even when it exceeds the number of trophy
		// images.
		leftTxt.text = ""+wins;
	}
	public void UpdateEnemyTrophies(int wins)
	{
		UpdateTrophies(enemyInfo.hpBar, wins);
		rightTxt.text = ""+wins;
	}
	#region private stuff
	/// <summary>
	/// The struct arrives as a copy, but its arrays point at the same Image objects, so the changes
	/// reach the scene. The first wins images are enabled and the rest disabled; with 3 images and
	/// wins 2, indexes 0 and 1 are enabled.
	/// </summary>
	void UpdateTrophies(HealthBarInfo hpBar,int wins)
	{
		for(int c = 0; c < hpBar.trophyWinImages.Length; c++)
		{
			bool win = false;
			if(c < wins) win = true;
			hpBar.trophyWinImages[c].enabled = win;
		}
	}
	#endregion
	#endregion
	#region playing effects
	public void PlayerHPFlashEffect()
	{
		// Each flash plays its own tween on demand; it does not change the bar values.
		playerInfo.hpFlash.PlayForward(true);
	}
	public void PlayerArmorFlashEffect()
	{
		playerInfo.armorFlash.PlayForward(true);
	}
	public void EnemyHPFlashEffect()
	{
		enemyInfo.hpFlash.PlayForward(true);
	}
	public void EnemyArmorFlashEffect()
	{
		enemyInfo.armorFlash.PlayForward(true);
	}
	#endregion
}
