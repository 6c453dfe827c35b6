/*
 * Combo behaviour where the first combo fires a three-way spread at once and the second shows a
 * separate weapon and fires four straight bullets 0.12 seconds apart. PrepareProjectile acts only
 * for index 1: it clears any held projectile and shows the weapon object before the burst.
 * RestoreWeight hides that object and clears weapon readiness.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HitmanCombos : GenericCombos
{
	public GameObject comboWeaponGo1;
    public ParticleSystem comboMuzzleFlash1;
    public Projectile bulletProjectile;
    public Transform firePivot1;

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
            case 1:
                TryDestroyCurrentProjectile();
                comboWeaponGo1.SetActive(true);
                break;
        }
    }
    
	public void RestoreWeight()
	{
		base.RestoreWeight();
		comboWeaponGo1.SetActive(false);
		myWeapon.isReady = false;
	}
	
	protected override IEnumerator Combo1()
	{
		myWeapon.isReady = true;
        TryDestroyCurrentProjectile();
        // Up offsets of 0.1, 0 and -0.1 fan the three shots; gravity is off, and each shot carries
        // the full damages[0] instead of a share.
        CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, damages[0], combo1Force, new Vector3(0, 0.1f, 0), false);
        CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, damages[0], combo1Force, new Vector3(0, 0.0f, 0), false);
        CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, damages[0], combo1Force, new Vector3(0, -0.1f, 0), false);
        yield return new WaitForSeconds(0.84f);//This time is the length of the animation clip minus the frame it starts the coroutine
        isComboActive = false;
		myWeapon.isReady = false;
    }

	protected override IEnumerator Combo2()
	{
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();
		comboWeaponGo1.SetActive(true);
		int projectileCount = 4;
		// Four bullets split damages[1]: a value of 40 gives 10 each.
		float divDmg = damages[1]/projectileCount;
		for (int i = 0; i < projectileCount; i++)
		{
			CreateProjectile(bulletProjectile, firePivot1.position, divDmg, combo2Force, new Vector3(0, -0.1f, 0), false);
			comboMuzzleFlash1.Stop();
			comboMuzzleFlash1.Play();
			yield return new WaitForSeconds(0.12f);
		}
	}
}
