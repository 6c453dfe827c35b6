/*
 * Beam-style combo like a fixed-count stream: Combo2 fires 16 damage boxes from a particle emitter
 * over one second, while Combo1 runs the base combo. StartCombo plays the chosen clip and, for
 * index 1 only, the second combo's sound. SetLookingLeft mirrors the emitter's start speed to the
 * facing side unless a combo is active.
 */
using System.Collections;
using UnityEngine;

public class VaderCombos : GenericCombos {
	public ParticleSystem combo1Particles;
	public ParticleSystem combo2Particles;
	public DmgBox dmgBox;
	public float speed = 10;

	public float pauseBetweenFire = 0.25f;

	protected override void Start() {
		base.Start();
	}

	public override void SetLookingLeft(bool state) {
		if(isComboActive)
			return;
		// Flipping the sign of startSpeed points the stream left or right; it is skipped mid-combo
		// so a running stream keeps its direction.
		if(state)
			combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed) * -1f;
		else
			combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed);
	}

	public override void StartCombo(int index) {
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
		if(index == 1)
			Singleton<AudioManager>.Instance.PlayEffect(combo2Audio);
	}

	protected override IEnumerator Combo1() {
		yield return StartCoroutine(base.Combo1());
	}

	protected override IEnumerator Combo2() {
		Vector3 localPos = combo2Particles.transform.localPosition;
		Functions.EnableEmission(combo2Particles, true);

		// Boxes start 0.025 s after emission is switched on.
		yield return new WaitForSeconds(0.025f);

		float duration = 1f;
		float timer = 0;

		WaitForFixedUpdate wffu = new WaitForFixedUpdate();
		// Here divisor is the wait between boxes, 1 / 16 = 0.0625 s, and each of the 16 boxes
		// carries a sixteenth of damages[1].
		float divisor = duration / 16f;
		float divDmg = damages[1] / 16f;
		int enemyLayerMask = 2097152;

		int count = 0;
		while(count < 16) {
			DmgBox db = (DmgBox)Instantiate(dmgBox, Vector3.zero, Quaternion.identity);
			db.transform.position = combo2Particles.transform.position;
			// The direction is the unit's right, negated when it looks left.
			db.Init(myUnit.MyTransform.right * (myUnit.IsLookingLeft ? -1 : 1), speed, divDmg, myUnit);

			count++;
			yield return new WaitForSeconds(divisor);
		}

		Functions.EnableEmission(combo2Particles, false);

		isComboActive = false;
		myUnit.SetKinematic(false);

		yield return new WaitForSeconds(0.5f);

		// The emitter's local position is put back half a second after the combo has already
		// released the unit.
		combo2Particles.transform.localPosition = localPos;
	}
}
