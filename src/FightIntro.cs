/*
 * Drives the fight intro countdown through an Animator, and animation events call SoundTrigger to
 * play each countdown clip. Play chooses a full or short trigger and records whether sound is
 * muted for that run. Awake gets the Animator and subscribes to pause changes, which freeze the
 * animation by setting its speed to zero. OnDestroy removes that subscription again.
 */
using UnityEngine;

public class FightIntro : MonoBehaviour
{
    private Animator myAnimator;
    private float introLength;
    public AudioSource audioSource;
    private bool isMuted;
    private System.Action<bool> pauseAction;

    // Use this for initialization
    private void Awake()
    {
        myAnimator = GetComponent<Animator>();
        // The lambda is kept in a field so OnDestroy can unsubscribe the same delegate instance; a
        // fresh lambda there would not match, and the handler would stay registered.
        pauseAction = (bool state) => { OnPauseGame(state); };
        GameStateManager.GamePaused.OnChanged += pauseAction;
    }

    public void Play(bool muted, bool noCountdown = false)
    {
        isMuted = muted;

        if (noCountdown)
        {
            myAnimator.SetTrigger("PlayShort");
        }
        else
        {
            myAnimator.SetTrigger("Play");
        }
    }

    public void SoundTrigger(int index)
    {
        // When muted by Play or when sound is off in the saved options, the method returns before
        // Stop, so any clip already playing keeps playing.
        if (isMuted || !Singleton<GameSettings>.Instance.saveData.options.sound) return;

        audioSource.Stop();

        // Indexes 3, 2 and 1 select the countdown digits and 0 selects the fight cue; any other
        // index keeps the previous clip and volume, so that clip plays again.
        switch (index)
        {
            case 3:
                audioSource.clip = Singleton<AudioGame>.Instance.countdown3.clip;
                audioSource.volume = Singleton<AudioGame>.Instance.countdown3.volumeScale;
                break;
            case 2:
                audioSource.clip = Singleton<AudioGame>.Instance.countdown2.clip;
                audioSource.volume = Singleton<AudioGame>.Instance.countdown2.volumeScale;
                break;
            case 1:
                audioSource.clip = Singleton<AudioGame>.Instance.countdown1.clip;
                audioSource.volume = Singleton<AudioGame>.Instance.countdown1.volumeScale;
                break;
            case 0:
                audioSource.clip = Singleton<AudioGame>.Instance.countdownFight.clip;
                audioSource.volume = Singleton<AudioGame>.Instance.countdownFight.volumeScale;
                break;
        }

        audioSource.Play();
    }

    private void OnPauseGame(bool state)
    {
        if (state)
        {
            // Speed 0 holds the animation in place, so no countdown events fire while paused; 1
            // resumes at normal rate.
            myAnimator.speed = 0f;
        }
        else
        {
            myAnimator.speed = 1f;
        }
    }

    private void OnDestroy()
    {
        GameStateManager.GamePaused.OnChanged -= pauseAction;
    }
}
