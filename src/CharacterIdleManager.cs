/*
 * Makes a character play random idle animation triggers at random intervals, and celebration
 * triggers on request. Update counts time toward a random target and, on reaching it, fires a
 * trigger named "Anim" plus a random number and picks a new target. SetSkinnyType narrows the
 * numbers picked so that only triggers the other controller has are fired.
 */
using UnityEngine;

public class CharacterIdleManager : MonoBehaviour {

    #region Inspector paramters
    public float animMinTime = 5f;
    public float animMaxTime = 15f;

    public int randomAnimMax = 11;
    public int randomCelebMax = 6;
    public int randomAnimSkinnyMax = 7;
    public int randomCelebSkinnyMax = 5;
    private int animMax = 10;
    private int celebMax = 5;
    #endregion

    //Current time for counting
    private float currentTime = 0f;
    //Target time to trigger animation
    private float targetTime = 0f;
    //Whether or not this CHaracter should play animations
    private bool isActive = true;
    private Animator myAnimator;
    public Animator MyAnimator
    {
        get { return myAnimator;  }
    }


	// Use this for initialization
	void Start () {
        myAnimator = GetComponent<Animator>();
        // The first wait can be as short as 0.05 seconds, so characters that start together do not
        // fire their first idle animation at the same moment.
        targetTime = Random.Range(0.05f, animMaxTime);
	}
	
	// Update is called once per frame
	void Update () {
        if(isActive)
        {
            currentTime += Time.deltaTime;
            if(currentTime >= targetTime)
            {
                PlayRandomIdleAnimation();
            }
        }
	}

    private void PlayRandomIdleAnimation()
    {
        //Renew target time
        currentTime = 0f;
        targetTime = Random.Range(animMinTime, animMaxTime);

        // The integer Random.Range excludes its maximum, so animMax 10 picks "Anim1" to "Anim9".
        int number = Random.Range(1,animMax);
        myAnimator.SetTrigger("Anim" + number);
    }

    public void PlayCelebrationAnimation()
    {
        // With celebMax 5 this fires "Celebrate1" to "Celebrate4".
        int number = Random.Range(1, celebMax);
        myAnimator.SetTrigger("Celebrate" + number);
    }


    public void SetController(RuntimeAnimatorController controller)
    {
        myAnimator = GetComponent<Animator>();
        myAnimator.runtimeAnimatorController = controller;
    }



    public void SetActive(bool state)
    {
        isActive = state;
        myAnimator.enabled = state;
        // Steps the animator once by the frame time so its pose updates straight away, even when
        // it is being turned off.
        myAnimator.Update(Time.deltaTime);
    }

    public void SetSkinnyType()
    {
        animMax = randomAnimSkinnyMax;
        celebMax = randomCelebSkinnyMax;
    }
}
