/*
 * Combo behaviour with per-skin props: every array field is indexed by skinIndex from
 * SetDefaultValues. The first combo shows the skin's gun and fires three straight bullets 0.14
 * seconds apart that share damages[0]. The second shows a radio and starts a separate airstrike
 * coroutine, which drops five projectiles from height 10 at random x positions on the unit's
 * facing side. For index 1, PrepareProjectile shows the radio and plays the airstrike sound when
 * the saved sound option is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DukeCombos : GenericCombos
{
    public GameObject[] comboWeaponGo1;
    public ParticleSystem[] comboMuzzleFlash1;
    public GameObject[] comboRadioGO;
    public AudioSource airstrikeSound;
    public Transform[] firePivot1;
    public Projectile bulletProjectile;
    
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

    public override void PrepareProjectile(int index)
    {
        switch (index)
        {
            case 0:
                break;
            case 1:
                TryDestroyCurrentProjectile();
	            // The arrays need an entry for every skin index in use.
	            comboRadioGO[skinIndex].SetActive(true);
	            if (Singleton<GameSettings>.Instance.saveData.options.sound)
		            airstrikeSound.Play();
                break;
        }
    }
    
	public void RestoreWeight()
	{
		base.RestoreWeight();
		comboWeaponGo1[skinIndex].SetActive(false);
		comboRadioGO[skinIndex].SetActive(false);
        myWeapon.isReady = false;
	}
	
	protected override IEnumerator Combo1()
	{
		myWeapon.isReady = true;
        TryDestroyCurrentProjectile();
		comboWeaponGo1[skinIndex].SetActive(true);
		int projectileCount = 3;
		float divDmg = damages[0]/projectileCount;
		for (int i = 0; i < projectileCount; i++)
		{
			CreateProjectile(bulletProjectile, firePivot1[skinIndex].position, divDmg, combo1Force, new Vector3(0, -0.1f, 0), false);
			comboMuzzleFlash1[skinIndex].Stop();
			comboMuzzleFlash1[skinIndex].Play();
			yield return new WaitForSeconds(0.14f);
		}
		yield return null;
	}

	protected override IEnumerator Combo2()
	{
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();
		comboRadioGO[skinIndex].SetActive(true);
		// Started as its own coroutine, so Combo2 finishes after one frame while the drops go on.
		StartCoroutine(IE_Airstrike());
		
		yield return null;
	}

	IEnumerator IE_Airstrike()
	{
		BoxCollider spawnBox = Singleton<ObstacleManager>.Instance.spawnArea;
		int projectileCount = 5;
		float divDmg = damages[1]/projectileCount;
		for (int i = 0; i < projectileCount; i++)
		{
			// A force of 0 with a zero up vector gives zero velocity, so with gravity on each
			// projectile falls from y 10.
			CreateProjectile(combo1Projectile, new Vector3(GetRandomXPosFromSpawnBox(), 10, 0), divDmg, 0, Vector3.zero);
			// Random gaps of up to half a second, so the five drops, including the final wait,
			// take at most 2.5 seconds.
			yield return new WaitForSeconds(Random.Range(0, 0.5f));
		}
		yield return null;
	}

	/// <summary>
	/// Picks an x from the facing half of the spawn box, widened by one unit each way. Example: a
	/// box centred at x 0 with size 20, with the unit looking left, gives a range of -11 to 1.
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
