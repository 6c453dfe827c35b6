/*
 * Plays an intro for a UI element: it flies from `from` to `to` over 0.7 s while spinning three
 * turns around Z and scaling along scaleCurve. It then starts a floating bob, turns on Y from -180
 * to 0 over 0.25 s, and sets AnimationEnded. Skip cuts both phases short and stops the bob, and
 * every phase snaps to its end state.
 */
using UnityEngine;
using System.Collections;

public class RotateScript : MonoBehaviour {

	[HideInInspector]
	public Vector3 from;
	[HideInInspector]
	public Vector3 to;

	public AnimationCurve scaleCurve;
	public AnimationCurve floatCurve;
	public float floatSpeed = 1f;
	public float floatScale = 1f;

	private bool skip;
    public bool AnimationEnded { get; private set; }

	// Use this for initialization
	void Start()
	{
		StartCoroutine(IE_Update());
	}

	public void Skip()
	{
		skip = true;
	}

	IEnumerator IE_Update()
	{
		RectTransform rt = this.GetComponent<RectTransform>();
        // The element starts invisible until scaleCurve scales it up.
        rt.localScale = Vector3.zero;
        Quaternion q = rt.rotation;

        // 1080 degrees, so at t = 0.35 s (half of 0.7) the Z angle is 540 and the position is
        // halfway.
        float rotateAmount = 360 * 3;
		float duration = 0.7f;
		float t = 0;
		while(t < duration && !skip)
		{
			t += Time.deltaTime;
			rt.position = Vector3.Lerp(from, to, t / duration);
			q.eulerAngles = new Vector3(0, -180, rotateAmount * (t / duration));
			rt.rotation = q;

			float s = scaleCurve.Evaluate(t / duration);
			rt.localScale = new Vector3(s,s,s);

			yield return null;
		}

		// The final frame can overshoot t = duration, so position, scale and rotation are snapped
		// to their end values.
		rt.position = to;
		float finalScale = scaleCurve.Evaluate(1);
		rt.localScale = new Vector3(finalScale,finalScale,finalScale);
		q.eulerAngles = new Vector3(0, -180, 0);
		rt.rotation = q;

		// Started after the snap so that IE_Float takes `to` as its resting position.
		StartCoroutine(IE_Float());

        if (!skip)
            yield return new WaitForSeconds(0.2f, true);

		duration = 0.25f;
		t = 0;
		float fromRot = -180;
		float toRot = 0;
		while(t < duration && !skip)
		{
			t += Time.deltaTime;
			// Y goes from -180 to 0, so the element turns to face forward. At t = 0.125 s it is at
			// -90.
			q.eulerAngles = new Vector3(0, Mathf.Lerp(fromRot, toRot, t / duration), 0);
			rt.rotation = q;

			yield return null;
		}

		q.eulerAngles = new Vector3(0, toRot, 0);
		rt.rotation = q;
		// Set only after both phases, including when they were skipped.
		AnimationEnded = true;
	}

	IEnumerator IE_Float()
	{
		float t = 0;
		// The bob offsets from this starting position, and floatScale scales the floatCurve value
		// in world units.
		Vector3 origPos = transform.position;
		while(true)
		{
			if(skip)
				break;

			transform.position = origPos + new Vector3(0, floatCurve.Evaluate(t) * floatScale, 0);
			t += Time.deltaTime * floatSpeed;
			yield return null;
		}
	}
}
