/*
 * Combo behaviour that strikes lightning at random x positions: the first combo spawns three
 * strikes and the second six. Each strike follows a random wait of 0.1 to 0.4 seconds and carries
 * an even share of that combo's damage. Positions come from the facing half of the obstacle
 * manager's spawn area, widened by one unit each way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrankensteinCombos : GenericCombos
{
	public LightningProjectile lightningProjectile;

	protected override void Start()
	{
		base.Start();
	}

	public override void StartCombo(int index)
	{
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
	}
    
	public void RestoreWeight()
	{
		base.RestoreWeight();
		myWeapon.isReady = false;
	}
	
	protected override IEnumerator Combo1()
	{
		int projCount = 3;
		// Split evenly: a damages[0] of 30 over three strikes gives 10 each.
		float divDmg = damages[0]/projCount;
		for (int i = 0; i < projCount; i++)
		{
			yield return new WaitForSeconds(Random.Range(0.1f, 0.4f));
			// Strikes spawn at y 0 and z 0; only x varies.
			LightningProjectile lp = Instantiate(lightningProjectile, new Vector3(GetRandomXPosFromSpawnBox(),0,0), Quaternion.identity);
			lp.damage = divDmg;
			lp.Play();
		}
	}

	protected override IEnumerator Combo2()
	{
		int projCount = 6;
		float divDmg = damages[1]/projCount;
		for (int i = 0; i < projCount; i++)
		{
			yield return new WaitForSeconds(Random.Range(0.1f, 0.4f));
			LightningProjectile lp = Instantiate(lightningProjectile, new Vector3(GetRandomXPosFromSpawnBox(),0,0), Quaternion.identity);
			lp.damage = divDmg;
			lp.Play();
		}
	}

	/// <summary>
	/// Example: looking right, with the box centred at x 4 and size 10, the range is 3 to 10.
	/// </summary>
	float GetRandomXPosFromSpawnBox()
	{
		BoxCollider b = Singleton<ObstacleManager>.Instance.spawnArea;
		float lb = b.transform.position.x -(b.size.x/2) - 2; //Lower bound
		float ub = b.transform.position.x + (b.size.x/2) + 2; //Upper bound
		if(myUnit.IsLookingLeft)
		{
			lb = b.transform.position.x -(b.size.x/2) - 1;
			ub = b.transform.position.x + 1;
		}
		else
		{
			lb = b.transform.position.x - 1;
			ub = b.transform.position.x + (b.size.x / 2) + 1;
		}
		return Random.Range(lb,ub);
	}
}
