/*
 * Runs a timed animation and hands each frame's progress to a subclass through OnUpdate. OnUpdate
 * receives the curve evaluated at elapsed time divided by duration. The Play methods first call
 * Reset, which runs the subclass's OnReset, and push the start or end value. They then call
 * BeginForward or BeginReverse, which set isRunning. Each UpdateMe call first uses up
 * playOnStartDelay, then delay, and only then moves time. On reaching an end, Loop restarts in the
 * same direction and PingPong turns around.
 */
using UnityEngine;

public abstract class Tween : OverridableMonoBehaviour {
	public GameObject currentObject;
	public enum Style {
		Once,
		Loop,
		PingPong,
	}
	#region fields
	public bool isRunning { get; private set; }
	public bool isMoving { get; private set; }
	public bool isMovingForward { get; private set; }
	public bool isMovingBackward { get; private set; }

	public Style style;
	/// <summary>
	/// Keyframe takes time, value, in-tangent, out-tangent; the out-tangent of 1 at the start and
	/// the in-tangent of 1 at the end make a straight ramp, so by default progress p evaluates to
	/// p.
	/// </summary>
	public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public float AnimationPercentage { get; private set; }
	public float duration = 1f;

	protected bool forward = true;
	protected bool firstStart = true;

	public int group;

	public bool playOnStart;
	public float playOnStartDelay;
	public float loopDelay;

	/// <summary>
	/// time stays within [0, duration]; mDelay and mPlayOnStartDelay count up toward delay and
	/// playOnStartDelay.
	/// </summary>
	float time = 0f;
	float mDelay = 0f;
	/// <summary>
	/// Only PlayForwardFromStart and PlayReverseFromEnd set this back to 0, so PlayForward and
	/// PlayReverse wait out the start delay only on the first run.
	/// </summary>
	float mPlayOnStartDelay;
	public float delay;

	public bool ignoreTimeScale;
	#endregion
	#region events

	public delegate void onFinished();
	#endregion
	#region mb
	void Start() {
		isMoving = false;
		if (playOnStart) {
			PlayForwardFromStart();
		}
	}
	
	public override void UpdateMe() {
		if (isRunning && enabled) {
			float delta = Time.deltaTime;
			// Unscaled delta keeps the tween moving while Time.timeScale is 0.
			if (ignoreTimeScale)
				delta = Time.unscaledDeltaTime;

			if (!forward) {
				// The delays are used up in order, and a frame spent finishing a delay does not
				// move time.
				if (mPlayOnStartDelay < playOnStartDelay) {
					mPlayOnStartDelay += delta;
				} else if (mDelay < delay) {
					mDelay += delta;
				} else if (time > 0) {
					time -= delta;
					isMoving = true;
					if (time <= 0f) {
						time = 0;
						isRunning = false;
						isMoving = false;
						isMovingBackward = false;
						isMovingForward = false;
					}

					// For example, with duration 2 and time 0.5 the percentage is 0.25.
					AnimationPercentage = time / duration;
					OnUpdate(curve.Evaluate(AnimationPercentage));
					// The end value is drawn before the restart, so the last frame of a cycle
					// shows the exact end.
					if (!isRunning) {
						if (style == Style.Loop) {
							BeginReverse();
						} else if (style == Style.PingPong) {
							BeginForward();
						}
					}
				}
			} else {
				if (mPlayOnStartDelay < playOnStartDelay) {
					mPlayOnStartDelay += delta;
				} else if (mDelay < delay) {
					mDelay += delta;
				} else if (time <= duration) {
					isMoving = true;
					time += delta;
					if (time >= duration) {
						time = duration;
						isRunning = false;
						isMoving = false;
						isMovingBackward = false;
						isMovingForward = false;
					}
					AnimationPercentage = time / duration;
					OnUpdate(curve.Evaluate(AnimationPercentage));
					if (!isRunning) {
						if (style == Style.Loop) {
							BeginForward();
						} else if (style == Style.PingPong) {
							BeginReverse();
						}
					}

				} else if (time > duration) {
					time = duration;
					isRunning = false;
					isMoving = false;
					isMovingBackward = false;
					isMovingForward = false;
				}
			}
		}
	}
	#endregion

	#region internal
	void BeginForward() {
		Refresh();
		forward = true;
		isRunning = true;
		time = 0f;
		mDelay = 0f;
		// In Loop style, every start after the first begins mDelay below zero; with delay 0.5 and
		// loopDelay 1 the wait is 1.5 seconds. firstStart is only cleared, never set back.
		if (!firstStart && style == Style.Loop)
			mDelay -= loopDelay;
		firstStart = false;
		isMovingForward = true;
		isMovingBackward = false;
	}

	void BeginReverse() {
		Refresh();
		forward = false;
		isRunning = true;
		// Reverse runs time down from duration to 0.
		time = duration;
		mDelay = 0f;
		if (!firstStart && style == Style.Loop)
			mDelay -= loopDelay;
		firstStart = false;
		isMovingForward = false;
		isMovingBackward = true;
	}
	#endregion

	#region api
	protected abstract void OnUpdate(float curveValue);
	protected abstract void OnReset();
	
	[ContextMenu("Reset")]
	public void Reset() {
		isMoving = false;
		isRunning = false;
		// Subclasses look up their targets on currentObject in OnReset, so it must be set first.
		if (currentObject == null)
			currentObject = this.gameObject;
		OnReset();
	}

	[ContextMenu("ResetToStart")]
	public void ResetToStart() {
		OnUpdate(curve.Evaluate(0f));
		time = 0;
		Stop();
	}

	[ContextMenu("ResetToEnd")]
	public void ResetToEnd() {
		// Leaves time unchanged; PlayReverse then sets it to duration through BeginReverse.
		OnUpdate(curve.Evaluate(1));
		Stop();
	}

	[ContextMenu("PlayForward")]
	public void PlayForward(bool reset = true) {
		if (reset) {
			Reset();
			ResetToStart();
		}
		BeginForward();
	}
	
	[ContextMenu("PlayReverse")]
	public void PlayReverse(bool reset = true) {
		if (reset) {
			Reset();
			ResetToEnd();
		}
		BeginReverse();
	}

	[ContextMenu("PlayForwardFromStart")]
	public void PlayForwardFromStart() {
		mPlayOnStartDelay = 0;
		Reset();
		ResetToStart();
		BeginForward();
	}

	[ContextMenu("PlayReverseFromStart")]
	public void PlayReverseFromEnd() {
		mPlayOnStartDelay = 0;
		Reset();
		ResetToEnd();
		BeginReverse();
	}

	[ContextMenu("Stop")]
	public void Stop() {
		isRunning = false;
	}
	
	[ContextMenu("SetTime")]
	public void SetTime(float m_time) {
		if (delay == 0) {
			float val = m_time - playOnStartDelay;
			if (val > 0) {
				if (!forward) {
					time = duration - val;
					playOnStartDelay = 0;
				} else {
					time = val;
					playOnStartDelay = 0;
				}
			} else {
				playOnStartDelay -= m_time;
			}
		}
	}

	public bool IsEnded() {
		// After a reverse run ends at time 0 this returns false, as it does when duration is 0.
		return time > 0 && time == duration;
	}

	#endregion
}
