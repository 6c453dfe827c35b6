/*
 * Shows a title image and two hand objects for a 1.9-second wait when Play is called. While they
 * are shown, Update rotates the hands to mirrored Z angles read from animCurve. The curve time t
 * moves forward at speed per second and is clamped at 1. Play does not reset t.
 */
using UnityEngine;
using System.Collections;

public class BossFightIntro : MonoBehaviour {
    public GameObject titleImage;
    public GameObject leftHand;
    public GameObject rightHand; 
    public float speed = 2f;
    public AnimationCurve animCurve;
    public float maxAngle = 30;

    bool update = false;
    float t = 0f;

	void Awake () {
        titleImage.SetActive (false);
        leftHand.SetActive (false);
        rightHand.SetActive (false);   
	}

    public void Play () {
        StartCoroutine (IE_PlayUpdate ());    
    }

    void Update () {
        if (!update) {
            return;
        }
        // t is clamped before sampling, but it is advanced afterwards, so it can exceed 1 until
        // the next frame clamps it.
        if (t >= 1) {
            t = 1;
        }
        Quaternion lq = leftHand.transform.rotation;
        Quaternion rq = rightHand.transform.rotation;
        // Only the Z angle is kept. The left hand takes the negated angle, so a curve value of 0.5
        // with maxAngle 30 gives -15 degrees on the left and 15 on the right.
        lq.eulerAngles = new Vector3 (0, 0, animCurve.Evaluate (t) * -maxAngle);
        rq.eulerAngles = new Vector3 (0, 0, animCurve.Evaluate (t) * maxAngle);
        leftHand.transform.rotation = lq;
        rightHand.transform.rotation = rq;
        t += Time.deltaTime * speed;
    }

    IEnumerator IE_PlayUpdate () {
        titleImage.SetActive (true);
        leftHand.SetActive (true);
        rightHand.SetActive (true);   
        update = true;
        yield return new WaitForSeconds (1.9f, true);
        // After the wait, the objects are hidden and Update stops rotating them.
        titleImage.SetActive (false);
        leftHand.SetActive (false);
        rightHand.SetActive (false);          
        update = false;
        yield return null;
    }
}
