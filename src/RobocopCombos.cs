/*
 * Two gun combos whose weapon models, muzzle flashes and fire pivots are each picked per skin by
 * skinIndex. StartCombo marks the combo active, makes the unit kinematic and plays the combo clip.
 * PrepareProjectile shows one gun for the first combo or both guns for the second. Combo1 and
 * Combo2 then fire split-damage bullet bursts. RestoreWeight hides both guns and clears weapon
 * readiness.
 */
using System.Collections;
using UnityEngine;

public class RobocopCombos : GenericCombos {
	public GameObject[] comboWeaponGo1;
	public GameObject[] comboWeaponGo2;
	public ParticleSystem[] comboMuzzleFlash1;
	public ParticleSystem[] comboMuzzleFlash2;
	public Projectile bulletProjectile;
	public Transform[] firePivot1;
	public Transform[] firePivot2;

	protected override void Start() {
		base.Start();
	}

	public override void StartCombo(int index) {
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
	}

	public override void PrepareProjectile(int index) {
		TryDestroyCurrentProjectile();

		switch(index) {
		case 0:
			comboWeaponGo1[skinIndex].SetActive(true);
			break;
		case 1:
			comboWeaponGo1[skinIndex].SetActive(true);
			comboWeaponGo2[skinIndex].SetActive(true);
			break;
		}
	}

	public void RestoreWeight() {
		base.RestoreWeight();
		comboWeaponGo1[skinIndex].SetActive(false);
		comboWeaponGo2[skinIndex].SetActive(false);
		myWeapon.isReady = false;
	}

	protected override IEnumerator Combo1() {
		myWeapon.isReady = true;

		TryDestroyCurrentProjectile();
		comboWeaponGo1[skinIndex].SetActive(true);

		int projectileCount = 3;
		// Each of the three bullets carries a third of damages[0]; they fire 0.14 s apart, so the
		// burst spans about 0.42 s.
		float divDmg = damages[0] / projectileCount;

		for(int i = 0;i < projectileCount;i++) {
			CreateProjectile(bulletProjectile, firePivot1[skinIndex].position, divDmg, combo1Force, new Vector3(0, -0.1f, 0));
			// Stopping before playing restarts the flash on every shot, even while the previous
			// flash is still running.
			comboMuzzleFlash1[skinIndex].Stop();
			comboMuzzleFlash1[skinIndex].Play();

			yield return new WaitForSeconds(0.14f);
		}
	}

	protected override IEnumerator Combo2() {
		myWeapon.isReady = true;

		TryDestroyCurrentProjectile();
		comboWeaponGo1[skinIndex].SetActive(true);
		comboWeaponGo2[skinIndex].SetActive(true);

		int projectileCount = 8;
		float divDmg = damages[1] / projectileCount;

		// The eight projectiles fire as four pairs, one bullet from each gun per step and 0.12 s
		// between steps, each with an eighth of damages[1].
		for(int i = 0;i < projectileCount / 2;i++) {
			CreateProjectile(bulletProjectile, firePivot1[skinIndex].position, divDmg, combo2Force, new Vector3(0, -0.1f, 0));
			comboMuzzleFlash1[skinIndex].Stop();
			comboMuzzleFlash1[skinIndex].Play();

			CreateProjectile(bulletProjectile, firePivot2[skinIndex].position, divDmg, combo2Force, new Vector3(0, -0.1f, 0));
			comboMuzzleFlash2[skinIndex].Stop();
			comboMuzzleFlash2[skinIndex].Play();

			yield return new WaitForSeconds(0.12f);
		}
	}
}
