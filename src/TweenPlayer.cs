/*
 * Plays, stops or snaps the Tween components on target, or on this GameObject when target is null,
 * and optionally on its children. Each call queries the components afresh into tweens. Play acts
 * only on tweens whose GameObject is active in the hierarchy; Stop and the reset methods act on
 * every match.
 */
using UnityEngine;

[AddComponentMenu("Tweens/Player")]
public class TweenPlayer : MonoBehaviour {

	public GameObject target;
	public int group;

	public bool includeChildren;
	Tween[] tweens;

	/// <summary>
	/// The group parameter hides the field, and PlayForward and PlayReverse are called with their
	/// default reset, so every played tween restarts from its end value.
	/// </summary>
	public void Play(int group, bool forward = true) {
        var obj = target == null ? this.gameObject : target;
		// GetComponentsInChildren without includeInactive skips inactive children, so the check
		// below mainly matters for the object itself.
		tweens = includeChildren ? obj.GetComponentsInChildren<Tween>() : obj.GetComponents<Tween>();

		for (int i = 0, c = tweens.Length; i < c; i++) {
			Tween t = tweens[i];
			if (t.group == group && t.gameObject.activeInHierarchy) {
				if (forward){
					t.PlayForward();
				} else {
					t.PlayReverse();
				}
			}
		}
	}

	[ContextMenu("Play")]
	public void Play() {
		Play(group);
	}

	public void Play(bool forward) {
		Play(group, forward);
	}

	/// <summary>
	/// The default is group 0, not the group field.
	/// </summary>
	public void Stop(int group = 0) {
        var obj = target == null ? this.gameObject : target;
        tweens = includeChildren ? obj.GetComponentsInChildren<Tween>() : obj.GetComponents<Tween>();

		for (int i = 0, c = tweens.Length; i < c; i++) {
			Tween t = tweens[i];
			if (t.group == group) {
				t.Stop();
			}
		}
	}

	/// <summary>
	/// Ignores group and stops every tween found.
	/// </summary>
	public void StopAllGroups() {
		var obj = target == null ? this.gameObject : target;
		tweens = includeChildren ? obj.GetComponentsInChildren<Tween>() : obj.GetComponents<Tween>();

        for (int i = 0, c = tweens.Length; i < c; i++) {
			Tween t = tweens[i];
			t.Stop();
		}
	}
	
	public void ResetToStart() {
		ResetToStart(group);
	}

	public void ResetToStart(int group) {
        var obj = target == null ? this.gameObject : target;
        tweens = includeChildren ? obj.GetComponentsInChildren<Tween>() : obj.GetComponents<Tween>();

        for (int i = 0, c = tweens.Length; i < c; i++) {
			Tween t = tweens[i];
			if (t.group == group) {
				t.ResetToStart();
			}
		}
	}

	public void ResetToStartAllGroups() {
		var obj = target == null ? this.gameObject : target;
		tweens = includeChildren ? obj.GetComponentsInChildren<Tween>() : obj.GetComponents<Tween>();

		for (int i = 0, c = tweens.Length; i < c; i++) {
			Tween t = tweens[i];
			t.ResetToStart();
		}
	}

	public void ResetToEnd() {
		ResetToEnd(group);
	}

	public void ResetToEnd(int group) {
        var obj = target == null ? this.gameObject : target;
        tweens = includeChildren ? obj.GetComponentsInChildren<Tween>() : obj.GetComponents<Tween>();

        for (int i = 0, c = tweens.Length; i < c; i++) {
			Tween t = tweens[i];
			if (t.group == group) {
				t.ResetToEnd();
			}
		}
	}

	public void ResetToEndAllGroups() {
		var obj = target == null ? this.gameObject : target;
		tweens = includeChildren ? obj.GetComponentsInChildren<Tween>() : obj.GetComponents<Tween>();

		for (int i = 0, c = tweens.Length; i < c; i++) {
			Tween t = tweens[i];
			t.ResetToEnd();
		}
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor, so target defaults to
	/// this GameObject.
	/// </summary>
	public void Reset() {
		if (target == null) {
			target = this.gameObject;
		}
	}
}
