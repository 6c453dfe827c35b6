/*
 * Combo behaviour for a unit with two combo weapons fired alternately: even shots leave firePivot1
 * with flash 1, odd shots leave firePivot2 with flash 2, 0.2 seconds apart. The first combo fires
 * four bullets and the second eight, each bullet carrying an even share of that combo's damage.
 * For either index, PrepareProjectile clears any held projectile and shows both weapons;
 * RestoreWeight hides them and clears weapon readiness.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LaranCombos : GenericCombos
{
	public GameObject comboWeaponGo1;
    public GameObject comboWeaponGo2;
    public ParticleSystem comboMuzzleFlash1;
    public ParticleSystem comboMuzzleFlash2;
    public Projectile bulletProjectile;
    public Transform firePivot1;
    public Transform firePivot2;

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
        TryDestroyCurrentProjectile();
        comboWeaponGo1.SetActive(true);
        comboWeaponGo2.SetActive(true);
    }
    
	public void RestoreWeight()
	{
		base.RestoreWeight();
		comboWeaponGo1.SetActive(false);
		comboWeaponGo2.SetActive(false);
		myWeapon.isReady = false;
	}
	
	protected override IEnumerator Combo1()
	{
		myWeapon.isReady = true;
        TryDestroyCurrentProjectile();
		comboWeaponGo1.SetActive(true);
		comboWeaponGo2.SetActive(true);
		int projectileCount = 4;
		// Four shots share damages[0]: a value of 20 gives 5 per bullet, two from each pivot.
		float divDmg = damages[0]/projectileCount;
        for (int i = 0; i < projectileCount; i++)
		{
            // i % 2 alternates the pivots: shots 0 and 2 come from the first, shots 1 and 3 from
            // the second.
            if (i % 2 == 0)
            {
                // A slight downward aim with no gravity keeps each bullet on a straight line.
                CreateProjectile(bulletProjectile, firePivot1.position, divDmg, combo1Force, new Vector3(0, -0.1f, 0), false);
                comboMuzzleFlash1.Stop();
                comboMuzzleFlash1.Play();
            }
            else
            {
                CreateProjectile(bulletProjectile, firePivot2.position, divDmg, combo1Force, new Vector3(0, -0.1f, 0), false);
                comboMuzzleFlash2.Stop();
                comboMuzzleFlash2.Play();
            }
            yield return new WaitForSeconds(0.2f);
		}
	}

	protected override IEnumerator Combo2()
	{
        //All you need to change is the force/damage/count of projectiles & the script becomes muti-purpose
        myWeapon.isReady = true;
		TryDestroyCurrentProjectile();
		comboWeaponGo1.SetActive(true);
		comboWeaponGo2.SetActive(true);
		int projectileCount = 8;
		// Eight bullets, four per pivot, split damages[1]; the volley lasts 8 × 0.2 = 1.6 seconds,
		// including the final wait.
		float divDmg = damages[1]/projectileCount;
		for (int i = 0; i < projectileCount; i++)
		{
            if (i % 2 == 0)
            {
                CreateProjectile(bulletProjectile, firePivot1.position, divDmg, combo2Force, new Vector3(0, -0.1f, 0), false);
                comboMuzzleFlash1.Stop();
                comboMuzzleFlash1.Play();
            }
            else
            {
                CreateProjectile(bulletProjectile, firePivot2.position, divDmg, combo2Force, new Vector3(0, -0.1f, 0), false);
                comboMuzzleFlash2.Stop();
                comboMuzzleFlash2.Play();
            }
            yield return new WaitForSeconds(0.2f);
		}
	}
}
