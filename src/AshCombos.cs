/*
 * Combo behaviour for one unit: the first combo reuses the inherited single throw, and the second
 * streams damage boxes from a particle emitter for half a second. StartCombo makes the unit
 * kinematic and plays the clip, and the second coroutine makes it non-kinematic again when the
 * stream ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AshCombos : GenericCombos
{
	public ParticleSystem combo2Particles;
	public DmgBox dmgBox;
	public float speed = 10;
	public float pauseBetweenFire = 0.25f;
    
	protected override void Start()
	{
		base.Start();
    }

    /// <summary>
    /// Only the sign of startSpeed changes, so the prefab's magnitude is kept; a flip while a combo
    /// is active is ignored and the running stream keeps its direction.
    /// </summary>
    public override void SetLookingLeft(bool state)
	{
	    if (!isComboActive)
	    {
            if (state)
            {
                combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed) * -1;
            }
            else
            {
                combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed);
            }
        }
    }

	public override void StartCombo(int index)
	{
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
	}
    
	protected override IEnumerator Combo1()
	{
		yield return StartCoroutine(base.Combo1());
	}

	protected override IEnumerator Combo2()
	{
	    var localPos = combo2Particles.transform.localPosition;
		Functions.EnableEmission(combo2Particles, true);
		float duration = 0.5f;
		float timer = 0;
		var wffu = new WaitForFixedUpdate();
		// Spreads damages[1] over one box per physics step: with a fixedDeltaTime of 0.02, divisor
		// is 25 and each box carries a twenty-fifth of the damage.
		float divisor = duration / Time.fixedDeltaTime;
		float divDmg = damages[1] / divisor;

		int enemyLayerMask = 1 << 21;
		
		while (timer < duration)
		{
            var db = Instantiate(dmgBox, Vector3.zero, Quaternion.identity);
            db.transform.position = combo2Particles.transform.position;
			db.Init(myUnit.MyTransform.right*((myUnit.IsLookingLeft)? -1 : 1), speed, divDmg, myUnit);
		    timer += Time.fixedDeltaTime;
			yield return wffu;
		}
		Functions.EnableEmission(combo2Particles, false);
		isComboActive = false;
		myUnit.SetKinematic(false);
		yield return new WaitForSeconds(0.5f);
		combo2Particles.transform.localPosition = localPos;
	}
}
