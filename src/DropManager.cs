/*
 * Rolls random loot and spawns Drop objects, keeping them in a list so they can all be destroyed
 * or collected together. The public GenerateDrop is throttled by dropTimer, which Update counts
 * down, so at most one roll happens per dropTimeout seconds. Start calls CheckCanGenerateExp once
 * to disable experience drops during a boss fight; it can be called again if that state changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropManager : Singleton<DropManager> {
	public Drop[] drops;

	public float dropTimeout = 0.9f;
	private float dropTimer = 0.9f;

	private List<Drop> instantiatedDrops = new List<Drop>();

	public bool canGenerate = true;
	private bool canGenerateExp = true;

	void Start() {
		CheckCanGenerateExp();
	}

	public void CheckCanGenerateExp() {
		if(Singleton<GameController>.Instance.IsBossFight)
			canGenerateExp = false;
		else
			canGenerateExp = true;
	}

	public void GenerateDrop(Transform from) {
		if(!canGenerate || dropTimer > 0)
			return;

		DropType dropInst = DropType.Count;
		// A roll above 99.3 (about 0.7%) gives a diamond, a roll above 50 goes to coin or exp with
		// even odds, and anything else gives nothing; Count stands for no drop.
		float chance = Random.Range(0f, 100f);
		if(chance > 99.3f) {
			dropInst = DropType.Diamond;
		} else if(chance > 50f) {
			int coinExp = Random.Range(0, 2);
			if(coinExp == 0) {
				dropInst = DropType.Coin;
			} else {
				// When exp is disabled, the exp half of the coin/exp split yields nothing instead
				// of falling back to a coin.
				if(canGenerateExp)
					dropInst = DropType.Exp;
				else
					dropInst = DropType.Count;
			}
		}

		Drop go = null;
		if(dropInst != DropType.Count) {
			int amount = 1;
			if(dropInst == DropType.Coin) {
				// Integer Random.Range excludes its upper bound, so coins spawn in groups of 1–4
				// and exp in groups of 1–2.
				amount = Random.Range(1, 5);
				Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.money_dropped += amount;
			}
			else if(dropInst == DropType.Exp) {
				amount = Random.Range(1, 3);
				Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.xp_dropped += amount;
			}
			else {
				amount = 1;
				Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.gems_dropped += amount;
			}

			for(int i = 0; i < amount; i++) {
				go = GenerateDrop(dropInst, from.position);
				go.DoDrop();
				instantiatedDrops.Add(go);
			}
		}

		// The cooldown restarts after every roll that passes the gate, including rolls that spawn
		// nothing.
		dropTimer = dropTimeout;
	}

	private Drop GenerateDrop(DropType dropType, Vector3 position) {
		// drops is indexed by the DropType value, so its prefab order must match the enum order.
		Drop go = (Drop)Instantiate(drops[(int)dropType], position, Quaternion.identity);
		go.dropType = dropType;

		return go;
	}

	public void DestroyDrops() {
		for(int i = 0; i < instantiatedDrops.Count; i++)
			if(instantiatedDrops[i] != null)
				Destroy(instantiatedDrops[i].gameObject);
		instantiatedDrops.Clear();
	}

	public void CollectAndClearAllDrops() {
		int c = 0;
		// Entries can be null because drops destroy themselves on timeout or pickup; only live
		// ones are credited before the list is cleared.
		for(int i = 0; i < instantiatedDrops.Count; i++) {
			if(instantiatedDrops[i] != null) {
				c++;
				instantiatedDrops[i].PickupDrop(true);
			}
		}

		DestroyDrops();
	}

	void Update() {
		dropTimer -= Time.deltaTime;
	}
}
