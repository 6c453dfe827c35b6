/*
 * Spawns obstacles into the arena during single-player games that are not boss fights.
 * LoadSettings copies per-type values from consumable data onto the prefabs and lists the usable
 * ones in obstaclesPool. StartSpawning then runs two coroutines. IE_SpawnObstacles drops random
 * types at random points in the spawn box. IE_SpawnConsumableObstacles places the opponent's
 * limited consumables beside the player. Both share spawnedObstacles and its cap,
 * maxSpawnedObstacles, and get instances through SpawnObstacle, which reuses parked instances in
 * spawnPool before instantiating a prefab. RemoveObstacle parks an instance back in spawnPool,
 * while StopSpawning destroys every spawned instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObstacleManager : Singleton<ObstacleManager> {

	[Header("Prefabs")]
	public List<BaseObstacle> obstacles;
	public Transform tauntPrefab;

	private float timeSpawnPassed = 0;

	[Header("References")]
	public BoxCollider spawnArea;

	// Consumables connected to this game
	public int availableConsumables;
	/// <summary>
	/// Counts consumables placed this game; read through GetUsedConsumables.
	/// </summary>
	public int usedConsumables = 0;

	[Header("Settings")]
	public float spawnWaitTime = 1;
	/// <summary>
	/// Both wait times are replaced by per-type values from GetSpawnTime once a type is drawn.
	/// </summary>
	public float spawnConsumableWaitTime = 1;
	/// <summary>
	/// Shared cap on spawnedObstacles for both coroutines.
	/// </summary>
	public int maxSpawnedObstacles = 3;

	[Header("Other")]

	// The obstacles that are spawned in the scene currently
	public List<BaseObstacle> spawnedObstacles = new List<BaseObstacle>();

	// Pool of spawned obstacles
	public List<BaseObstacle> spawnPool = new List<BaseObstacle>();
	/// <summary>
	/// Prefabs usable in the current game, built by LoadSettings with one entry per matching data
	/// entry, so a type listed twice is drawn twice as often.
	/// </summary>
	private List<BaseObstacle> obstaclesPool = new List<BaseObstacle>();

	Coroutine spawnCoroutine;
	Coroutine spawnConsumableCoroutine;
	/// <summary>
	/// Layer filter for the free-space check of standard drops.
	/// </summary>
	LayerMask layerMask = 11539456;
	
	WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

	void Start(){
		// The scene needs an object named SpawnBox with a BoxCollider.
		spawnArea = GameObject.Find("SpawnBox").GetComponent<BoxCollider>();
		// Boss fights and multiplayer games load no settings, and the same check in StartSpawning
		// keeps them from spawning.
		if(Singleton<GameController>.Instance.IsBossFight || Singleton<GameSettings>.Instance.isLocalMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) return;

		LoadSettings();
	}

	void LoadSettings(){
		ConsumableData[] dataArray = null;
		if (Singleton<GameSettings>.Instance.isChallengeGame) {
			dataArray = Singleton<GameSettings>.Instance.challengeConsumablesData;
		} else {
			dataArray = Singleton<GameSettings>.Instance.consumablesData;
		}

		int areaReference = Singleton<GameSettings>.Instance.selectedArea;

		obstaclesPool.Clear();
		// For each data entry, the first prefab of the same type gets its values and is added to
		// obstaclesPool. Outside challenge games, entries for other areas are skipped.
		for (int i = 0; i < dataArray.Length; i++) {
			Consumables consumableType = dataArray [i].type;
			if (!Singleton<GameSettings>.Instance.isChallengeGame && dataArray [i].area != areaReference) {
				continue;
			}
			for (int j = 0; j < obstacles.Count; j++) {
				if (obstacles [j].type == consumableType) {
					BaseObstacle obs = obstacles [j];

					switch (consumableType) {
						// Each case casts the prefab to a concrete class, so a prefab's type value
						// must match its component class.
						case Consumables.Barrel:
							{
								ExplodingBarrel b = obs as ExplodingBarrel;
								b.damage = dataArray[i].damage;
								b.damageArea = dataArray[i].radius;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
							}
							break;
						case Consumables.BarrelExplode:
							{
								ExplodingBarrel b = obs as ExplodingBarrel;
								b.damage = dataArray[i].damage;
								b.damageArea = dataArray[i].radius;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
								// BarrelExplode uses ExplodingBarrel but also sets a fuse time
								// from duration and turns timed on.
								b.timeToExplode = dataArray[i].duration;
								b.timed = true;
							}
							break;
						case Consumables.Cage:
							{
								CageTrap b = obs as CageTrap;
								b.duration = dataArray[i].duration;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
							}
							break;
						case Consumables.Catapult:
							{
								SpringTrap b = obs as SpringTrap;
								// The catapult's launch force comes from the damage field.
								b.upForce = dataArray[i].damage;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
							}
							break;
						case Consumables.Freeze:
							{
								FreezeTrap b = obs as FreezeTrap;
								b.duration = dataArray[i].duration;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
							}
							break;
						case Consumables.Mine:
							{
								MineTrap b = obs as MineTrap;
								b.damage = dataArray[i].damage;
								b.damageArea = dataArray[i].radius;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
							}
							break;
						case Consumables.Tesla:
							{
								TeslaTrap b = obs as TeslaTrap;
								b.dps = dataArray[i].damage;
								b.duration = dataArray[i].duration;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
							}
							break;
						case Consumables.Trunk:
							{
								WoodenLog b = obs as WoodenLog;
								b.spawnTime = dataArray[i].spawnStandart;
								b.spawnTimeConsumable = dataArray[i].spawnConsumable;
							}
							break;
					}
					obstaclesPool.Add (obstacles [j]);
					break;
				}
			}
		}
		// availableConsumables is only set after the first-game tutorial; before that it keeps its
		// previous value.
		if (Singleton<GameSettings>.Instance.saveData.tutorialState > TutorialState.FirstGame) {
			if (Singleton<GameSettings>.instance.isOnlineMultiplayerGameSimulate) {
				// A simulated online game places no consumables.
				availableConsumables = 0;
			} else if (!Singleton<GameSettings>.Instance.isChallengeGame) {
				TournamentSettings ts = Singleton<GameSettings>.Instance.Tournament;
				availableConsumables = ts.opponents [ts.currentOpponentIndex].consumables;
			} else {
				availableConsumables = Singleton<GameSettings>.Instance.challengeGameData.GetOpponentPlayerData().consumables;
			}
		}

	}


	public void StopSpawning(){
		if(spawnCoroutine != null)
			StopCoroutine(spawnCoroutine);
		if(spawnConsumableCoroutine != null)
			StopCoroutine(spawnConsumableCoroutine);

		RemoveSpawnedObstacles();
	}

	public void StartSpawning(){
		// Restores the default timings and cap on every start.
		spawnWaitTime = 1;
		spawnConsumableWaitTime = 1;
		maxSpawnedObstacles = 3;
		timeSpawnPassed = 0;

		if(Singleton<GameController>.Instance.IsBossFight || Singleton<GameSettings>.Instance.isLocalMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) return;

		if(spawnCoroutine != null)
			StopCoroutine(spawnCoroutine);
		if(spawnConsumableCoroutine != null)
			StopCoroutine(spawnConsumableCoroutine);

		// Challenge games reload settings on every start; other games reload only when
		// obstaclesPool is empty.
		if (obstaclesPool.Count == 0 || Singleton<GameSettings>.Instance.isChallengeGame) {
			LoadSettings();
		}

		if (obstaclesPool.Count > 0) {
			spawnCoroutine = StartCoroutine (IE_SpawnObstacles ());

			// The consumable coroutine runs only while the opponent has consumables left.
			if(availableConsumables > 0 && !Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
				spawnConsumableCoroutine = StartCoroutine(IE_SpawnConsumableObstacles());
		}
	}

	// Standart obstacle spawn coroutine
	IEnumerator IE_SpawnObstacles(){

		if(!GameSettings.obstacles || obstacles == null || obstacles.Count == 0){
			yield break;
		}

		// Consumables.count marks that no type is chosen yet; the bottom of the loop then draws a
		// type and its wait time.
		Consumables selectedObstacleType = Consumables.count;

		while(true){
			// if game is paused
			while(GameStateManager.GamePaused.Value){
				yield return wfeof;
			}

			// Stop spawning massive consumables if available uses remaining
			if(Singleton<GameSettings>.Instance.isChallengeGame){
				// In challenge games, random drops wait until the opponent's consumables are used
				// up.
				if(availableConsumables > 0){
					yield return wfeof;
					continue;
				}
			}

			// Example: a drawn type with spawnTime 3 is tried once timeSpawnPassed has gathered
			// about 3 seconds of frame time.
			if(timeSpawnPassed >= spawnWaitTime){
				timeSpawnPassed = 0;

				int tries = 0;

				// Try spawning 10 times
				while(tries++ < 10){
					// If spawned obstacles are not maxed
					if(spawnedObstacles.Count < maxSpawnedObstacles){

						Vector3 randomPos = GetRandomPosFromSpawnBox();

						if(CheckIsGroundTrap(selectedObstacleType)){
							// Ground traps sit at height 0; other types start at the camera's
							// height.
							randomPos.y = 0;
						}

						Vector3 p = randomPos;
						p.y = 0;

						// Rejects the spot if any collider on the mask lies within 1.5 units of
						// its ground point.
						Collider[] colls = Physics.OverlapSphere(p, 1.5f, layerMask);
						if(colls.Length > 0){
							continue;
						}

						// Check the spawn possibility for ground obstacles
						if(CheckIsGroundTrap(selectedObstacleType)){
							Ray legRay = new Ray(p + Vector3.up*.05f, Vector3.down);
							RaycastHit ri;

							// The ray must hit the mask within 1.1 units below, at least 1 unit
							// inside both x edges of that collider's bounds. Example: bounds
							// centred at x 0 with extents 5 allow x from -4 to 4.
							if(Physics.Raycast(legRay, out ri, 1.1f, 256)){
								var cb = ri.collider.bounds;
								if(ri.point.x > cb.center.x + cb.extents.x - 1 ||
									ri.point.x < cb.center.x - cb.extents.x + 1){
									continue;
								}
							}else{
								continue;
							}
						}

						// Check the spawn possibility for multiple huge obstacles
						if(CheckBigObstacles(selectedObstacleType)){
							Debug.Log("Skipping: " + selectedObstacleType);
							// Breaks without clearing the type, so the same type is tried again
							// after the next wait.
							break;
						}

						BaseObstacle o = SpawnObstacle(selectedObstacleType, false);
						if(o != null){
							o.MyTransform.position = randomPos;

							Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.random_drops_spawned++;
							Singleton<GameSettings>.Instance.gameAnalyticsData.match_data.random_drops_spawned++;
						}

						// Clearing the type makes a later frame draw a new type and wait time,
						// even if SpawnObstacle returned null.
						selectedObstacleType = Consumables.count;
						break;
					}
					else{
						break;
					}
				}
			}

			// Randomly select the type if it is not already selected
			if(selectedObstacleType == Consumables.count){
				selectedObstacleType = SelectRandomObstacleType();
				spawnWaitTime = GetSpawnTime(selectedObstacleType);
			}

			timeSpawnPassed += Time.deltaTime;
			yield return wfeof;
		}		
	}

	// Special consumable obstacle spawn coroutine
	IEnumerator IE_SpawnConsumableObstacles(){

		if(!GameSettings.obstacles || obstacles.Count == 0){
			yield break;
		}

		LayerMask layerObstacleMask = 8389632;


		float timePassed = 0;
		Consumables selectedObstacleType = Consumables.count;

		while(true){
			// If game is paused
			while(GameStateManager.GamePaused.Value){
				yield return wfeof;
			}

			// Skips attempts while the type is still the unset marker;
			// SelectConsumableObstacleType only draws values 0 to 7.
			if((int)selectedObstacleType < 8){
			if( timePassed >= spawnConsumableWaitTime){
				BaseUnit player = Singleton<GameController>.Instance.Player;
				BaseUnit enemy = Singleton<GameController>.Instance.Enemy;

				int tries = 0;

				// Max ten tries
				while(tries++ < 10){
					// If obstacles count not exceeded
					if(spawnedObstacles.Count < maxSpawnedObstacles && player != null && enemy != null){
						// Calculate the position for the consumable
						Vector3 spawnPos = player.MyTransform.position;
						// Other types start straight above the player at camera height.
						spawnPos.y = Camera.main.transform.position.y;

						// Ground traps, type value 0 and BarrelExplode are placed 1.8 units beside
						// the player. Only ground traps drop to height 0; the other two keep
						// camera height.
						if(CheckIsGroundTrap(selectedObstacleType) || (int)selectedObstacleType == 0 || selectedObstacleType == Consumables.BarrelExplode){

							if((int)selectedObstacleType != 0 && selectedObstacleType != Consumables.BarrelExplode)
								spawnPos.y = 0;

							// Calc pos for consumable placement
							Vector3 p = spawnPos;
							p.y = 0;

							// If the boundary behind the player is farther than the enemy, the
							// item goes behind the player; otherwise it goes in front. Example:
							// looking left at x 0, with the right boundary at 10 and the enemy at
							// -3, 10 > 3, so x becomes 1.8.
							if(player.IsLookingLeft){
								float distL = Mathf.Abs(player.MyTransform.position.x - Singleton<GameController>.Instance.RightBoundary);
								float distP = Mathf.Abs(player.MyTransform.position.x - enemy.MyTransform.position.x);

								// Closer to right boundary
								if(distL > distP){
									p.x += 1.8f;
								}else{
									p.x -= 1.8f;
								}
							}else{
								float distL = Mathf.Abs(player.MyTransform.position.x - Singleton<GameController>.Instance.LeftBoundary);
								float distP = Mathf.Abs(player.MyTransform.position.x - enemy.MyTransform.position.x);

								if(distL > distP){
									p.x -= 1.8f;
								}else{
									p.x += 1.8f;
								}
							}

							// objects near position checking
							Collider[] colls = Physics.OverlapSphere(p, 1.5f, layerObstacleMask);
							if(colls.Length > 0){
								continue;
							}

							Ray legRay = new Ray(p + Vector3.up*.05f, Vector3.down);
							RaycastHit ri;

							// check the raycasting
							if(Physics.Raycast(legRay, out ri, 1.1f, 256)){
								var cb = ri.collider.bounds;
								if(ri.point.x > cb.center.x + cb.extents.x - 1 ||
									ri.point.x < cb.center.x - cb.extents.x + 1){
									continue;
								}
							}else{
								continue;
							}

						// Puts the chosen height back on the side-shifted position.
						p.y = spawnPos.y;
						spawnPos = p;
					}

					// Check the spawn possibility for multiple huge obstacles
					if(CheckBigObstacles(selectedObstacleType)){
						Debug.Log("Skipping: " + selectedObstacleType);
						// Unlike standard drops, the type is cleared and the timer reset, so a
						// different consumable is drawn.
						selectedObstacleType = Consumables.count;

						timePassed = 0;

						break;
					}

						Debug.Log("SPAWNING OBSTACLE:" + selectedObstacleType.ToString());
						BaseObstacle o = SpawnObstacle(selectedObstacleType, false);

						if(o != null){
							o.MyTransform.position = spawnPos;
							// Consumables use the ObstaclePlayer layer and, through hitOnlyPlayer
							// below, affect only the player.
							o.SetCollisionLayer(LayerMask.NameToLayer("ObstaclePlayer"));

							// Opponent 
							int charId = 200;
							string opponentName = string.Empty;
							if(Singleton<GameSettings>.Instance.isChallengeGame){
								ChallengePlayerData opp = Singleton<GameSettings>.Instance.challengeGameData.GetOpponentPlayerData();
								charId = opp.GetCharIDForBiggestScore();
								opponentName = opp.playerName;
							}else{
								OpponentSettings opp = Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex];
								charId = opp.charID;
								opponentName = opp.name;
							}

							// The taunt is tied to the obstacle's transform and shows the
							// opponent's character and name; the obstacle keeps it in activeTaunt.
							ConsumableTaunt taunt = ((Transform)Instantiate(tauntPrefab)).GetComponent<ConsumableTaunt>();
							taunt.Init(charId, opponentName, o.MyTransform);
							o.activeTaunt = taunt.transform;

							o.hitOnlyPlayer = true;

							Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.random_drops_spawned++;
							Singleton<GameSettings>.Instance.gameAnalyticsData.match_data.random_drops_spawned++;
						}


						// The count drops even when SpawnObstacle returned null, so every attempt
						// that gets here uses up one consumable.
						availableConsumables--;
						usedConsumables++;
						// Stopping its own handle ends this coroutine at its next yield.
						if(availableConsumables == 0)
							StopCoroutine(spawnConsumableCoroutine);

						selectedObstacleType = Consumables.count;

						// Resetting the other coroutine's timer keeps a random drop from following
						// a consumable at once.
						timeSpawnPassed = 0; // for standart drops
						timePassed = 0;

						break;
					}
					else{
						break;
					}
				}
			}
			}

			// Randomly select consumable type
			if(selectedObstacleType == Consumables.count){
				selectedObstacleType = SelectConsumableObstacleType();
				// Passing true selects spawnTimeConsumable.
				spawnConsumableWaitTime = GetSpawnTime(selectedObstacleType, true);
			}

			timePassed += Time.deltaTime;
			yield return wfeof;
		}		
	}

	// Return the consumable type that specifies the conditions for consumable spawning
	Consumables SelectConsumableObstacleType(){
		// The integer overload excludes the upper bound, giving values 0 to 7.
		int random = Random.Range(0, 8);
		return (Consumables)random;
	}

	// Return random obstacle from the available obstacles
	Consumables SelectRandomObstacleType(){
		// Needs a non-empty obstaclesPool; StartSpawning only starts the coroutines when the pool
		// has entries.
		int randomIndex = Random.Range(0, obstaclesPool.Count);
		return obstaclesPool[randomIndex].type;
	}

	// return the wait time for each obstacle according to their type from settings
	float GetSpawnTime(Consumables type, bool consumable = false){
		// A type missing from obstaclesPool waits 5 seconds.
		float time = 5;
		for(int i=0; i<obstaclesPool.Count; i++){
			if(obstaclesPool[i].type == type){
				time = (consumable) ? obstaclesPool[i].spawnTimeConsumable : obstaclesPool[i].spawnTime;
				break;
			}
		}
		return time;
	}

	// returns a random position from the spawn box area
	Vector3 GetRandomPosFromSpawnBox(){
		var boxReference = spawnArea.transform;
		// x is uniform across the box width around its transform position; y is the camera height
		// and z is 0.
		float leftB = boxReference.position.x - spawnArea.size.x/2;
		float rightB = boxReference.position.x + spawnArea.size.x/2;

		return new Vector3(Random.Range(leftB, rightB), Camera.main.transform.position.y, 0);
	}

	public int GetUsedConsumables(){
		return usedConsumables;
	}

	//removes spawned obstacles from the scene
	void RemoveSpawnedObstacles(){
		// Destroys rather than pools; StopSpawning uses this.
		for(int i=0; i<spawnedObstacles.Count; i++){
			if(spawnedObstacles[i])
				Destroy(spawnedObstacles[i].gameObject);
		}

		spawnedObstacles.Clear();
	}

	// resets the obstacles and clear them
	public void Reset(){
		// i++ and i-- cancel out, so index 0 is removed on each pass until the list is empty.
		for(int i=0; i<spawnedObstacles.Count; i++,i--){
			RemoveObstacle(spawnedObstacles[i]);
		}

		StartSpawning();
	}

	public void RemoveObstacle(BaseObstacle o){

		// Only tracked instances are pooled, so repeated calls for the same obstacle add it to
		// spawnPool only once.
		if(spawnedObstacles.Contains(o)){
			spawnedObstacles.Remove(o);
			AddToSpawnPool(o);
		}
	}

	public void CleanupToPool(){
		// Same index-0 loop as Reset, but spawning is not restarted.
		for(int i=0; i<spawnedObstacles.Count; i++,i--){
			RemoveObstacle(spawnedObstacles[i]);
		}
	}


	void AddToSpawnPool(BaseObstacle o){
		spawnPool.Add(o);
		// Parked at (1000, 1000, 1000) until SpawnObstacle reuses it.
		o.MyTransform.position = Vector3.one * 1000;
	}

	/// <summary>
	/// Returns a reset instance tracked in spawnedObstacles, or null if the type is neither parked
	/// in spawnPool nor listed in obstaclesPool. preload is only set on newly instantiated objects.
	/// </summary>
	BaseObstacle SpawnObstacle(Consumables type, bool preload = false){
		BaseObstacle foundObs = null;

		// search for spawnPool first
		if(spawnPool != null){
			for(int i=0; i<spawnPool.Count; i++){
				if(spawnPool[i] != null && spawnPool[i].type == type){
					foundObs = spawnPool[i];
					spawnPool.RemoveAt(i);
					break;
				}
			}
		}

		// if nothing is found, spawn a new one from prefab
		if(foundObs == null){
			BaseObstacle obsPre = null;

			if(obstaclesPool != null){
				for(int i = 0; i < obstaclesPool.Count; i++){
					if(obstaclesPool[i] != null && type == obstaclesPool[i].type){
						obsPre = obstaclesPool[i];
						break;
					}
				}
			}

			if(obsPre != null){
				foundObs = (BaseObstacle)Instantiate(obsPre, Vector3.zero, obsPre.transform.localRotation);
				foundObs.Preload = preload;
			}
		}

		if(foundObs != null){
			spawnedObstacles.Add(foundObs);
			// ResetObstacle re-arms pooled and new instances alike.
			foundObs.ResetObstacle();
		}

		return foundObs;
	}

	bool IsObstacleTypeSpawned(Consumables t){
		for(int i=0; i<spawnedObstacles.Count; i++){
			if(spawnedObstacles[i].type == t){
				return true;
			}
		}

		return false;
	}

	bool CheckIsGroundTrap(Consumables type){
		return (type == Consumables.Mine || type == Consumables.Catapult ||
			type == Consumables.Cage || 
			type == Consumables.Freeze ||
			type == Consumables.Tesla) ? true : false;
	}

	/// <summary>
	/// Cage, Freeze and Tesla are limited to one instance at a time; other types always pass.
	/// </summary>
	bool CheckBigObstacles(Consumables type){

		if(type == Consumables.Cage){
			if(IsObstacleTypeSpawned(type)){
				return true;
			}
		}
		if(type == Consumables.Freeze){
			if(IsObstacleTypeSpawned(type)){
				return true;
			}
		}
		if(type == Consumables.Tesla){
			if(IsObstacleTypeSpawned(type)){
				return true;
			}
		}
		return false;
	}

} // Class
