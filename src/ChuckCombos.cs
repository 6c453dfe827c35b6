/*
 * Combo behaviour where the second combo shows a separate weapon object and fires four straight
 * bullets, 0.12 seconds apart, each with a quarter of damages[1] and a restarted muzzle flash. The
 * first combo is the inherited single throw, and RestoreWeight hides the weapon object and clears
 * weapon readiness.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChuckCombos : GenericCombos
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
        // Any held projectile is removed for both indices; only index 1 shows the combo weapon.
        TryDestroyCurrentProjectile();
        switch (index)
        {
            case 1:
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
		yield return StartCoroutine(base.Combo1());
	}

	protected override IEnumerator Combo2()
	{
		//All you need to change is the force/damage/count of projectiles & the script becomes muti-purpose
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();
		comboWeaponGo1.SetActive(true);
		int projectileCount = 4;
		float divDmg = damages[1]/projectileCount;
		for (int i = 0; i < projectileCount; i++)
		{
			// The up vector (0, -0.1, 0) added to (1, 0, 0) aims slightly downward, and with
			// gravity off the bullet keeps that line.
			CreateProjectile(bulletProjectile, firePivot1.position, divDmg, combo2Force, new Vector3(0, -0.1f, 0), false);
			// Stop then Play restarts the flash on every shot, even while the previous one is
			// still playing.
			comboMuzzleFlash1.Stop();
			comboMuzzleFlash1.Play();
			yield return new WaitForSeconds(0.12f);
		}
	}
}
