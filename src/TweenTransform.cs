/*
 * Moves this component's own Transform toward the to Transform. It starts from the from Transform
 * or, when from is null, from a snapshot of its own starting pose. Position, scale and rotation
 * can each be switched off.
 */
using UnityEngine;

[AddComponentMenu("Tweens/Transform")]
public class TweenTransform : Tween {
	[Space]
	[Header("TWEEN TRANSFORM")]
	public Transform currentTransform;
	public Transform from;
	public Transform to;

	public bool modifyPosition = true;
	public bool modifyScale = true;
	public bool modifyRotation = true;

	Transform mTrans;
	Vector3 mPos;
	Quaternion mRot;
	Vector3 mScale;

	protected override void OnUpdate(float curveValue) {
		if (to != null) {
			// The snapshot is taken on the first update with to set and is never taken again, so
			// every later run without from starts from that first pose.
			if(mTrans == null) {
				mTrans = transform;
				if(modifyPosition) {
					mPos = mTrans.position;
				}
				if(modifyRotation) {
					mRot = mTrans.rotation;
				}
				if(modifyScale) {
					mScale = mTrans.localScale;
				}
			}
			if(from != null) {
				if(modifyPosition) {
					// Position and rotation are blended in world space, scale in local space;
					// rotation uses Slerp, so it takes the shortest arc.
					mTrans.position = from.position * (1f - curveValue) + to.position * curveValue;
				}
				if(modifyScale) {
					mTrans.localScale = from.localScale * (1f - curveValue) + to.localScale * curveValue;
				}
				if(modifyRotation) {
					mTrans.rotation = Quaternion.Slerp(from.rotation, to.rotation, curveValue);
				}
			} else {
				if(modifyPosition) {
					mTrans.position = mPos * (1f - curveValue) + to.position * curveValue;
				}
				if(modifyScale) {
					mTrans.localScale = mScale * (1f - curveValue) + to.localScale * curveValue;
				}
				if(modifyRotation) {
					mTrans.rotation = Quaternion.Slerp(mRot, to.rotation, curveValue);
				}
			}
		}
	}

	protected override void OnReset() {
		if (currentTransform == null) {
			currentTransform = currentObject.transform;
		} 
	}
}
