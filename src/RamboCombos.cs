/*
 * Combo behaviour where the first combo throws one gravity-affected projectile with the full
 * damages[0], and the second fires one straight bullet from firePivot1 with the full damages[1].
 * For index 0, PrepareProjectile puts the projectile on the weapon before the throw; for index 1
 * it shows both combo weapon objects. RestoreWeight hides them and clears weapon readiness.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RamboCombos : GenericCombos
{
	public GameObject comboWeaponGo1;
	public GameObject comboWeaponGo2;
    public Transform firePivot1;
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
		        myWeapon.isReady = true;
		        TryDestroyCurrentProjectile();
                // Held on the weapon until Combo1 destroys it and spawns the thrown copy.
                myWeapon.CreateProjectile(combo1Projectile.transform);
                break;
            case 1:
                TryDestroyCurrentProjectile();
                comboWeaponGo1.SetActive(true);
		        comboWeaponGo2.SetActive(true);
                break;
        }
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
        CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, damages[0], combo1Force);
		// No wait here, so the combo counts as finished in the same frame as the throw.
		isComboActive = false;
		myWeapon.isReady = false;
		yield return null;
	}

	protected override IEnumerator Combo2()
	{
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();
		comboWeaponGo1.SetActive(true);
		// Only the first weapon object stays visible for the shot.
		comboWeaponGo2.SetActive(false);
		// A zero up vector gives a flat (1, 0, 0) direction times combo2Force, mirrored when the
		// unit looks left.
		CreateProjectile(bulletProjectile, firePivot1.position, damages[1], combo2Force, Vector3.zero, false);
		yield return null;
	}
}
