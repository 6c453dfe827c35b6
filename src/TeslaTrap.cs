/*
 * An obstacle that captures the first unit whose root is tagged Unit when it enters the trigger.
 * It pulls the unit to the trap's centre, freezes it and drains health over time while a looping
 * sound, particles, a doubled light flash and a lightning object play. For a player outside local
 * multiplayer it also starts a tesla mini-game, and AddShock deals extra hits. BreakFree restores
 * the unit and removes the trap; ResetObstacle re-arms it for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeslaTrap : BaseObstacle
{
    public float dps = 2f;
    public float duration = 3f;
    public GameObject[] particles;
    public Transform lightingBox;
    public LightFlash lightFlash;
    [Header("Unique Sounds")]
    [SerializeField]
    private AudioItem teslaSpawnSound;
    [SerializeField]
    private AudioItem teslaExecuteLoopSound;

    private bool analyticsAffectedUsed;
    /// <summary>
    /// Blocks a second capture until ResetObstacle or the early dead-unit exit clears it.
    /// </summary>
    private bool fired;
    private Coroutine shockCoroutine;

    private BaseUnit capturedUnit;
    /// <summary>
    /// Holds the spawned instance of the lightingBox prefab.
    /// </summary>
    private Transform lightningBox;
    private float currentDps;
    private float dpsStep;
    /// <summary>
    /// Saved in Awake and at each shock, and restored by ResetObstacle after Shock has doubled the
    /// flash.
    /// </summary>
    private float flashMultiplier;

    protected override void Awake()
    {
        base.Awake();
        flashMultiplier = lightFlash.intensityMultiplier;
    }

    IEnumerator Shock(Transform t)
    {
        flashMultiplier = lightFlash.intensityMultiplier;
        lightFlash.intensityMultiplier *= 2;
        WaitForEndOfFrame wf = new WaitForEndOfFrame();
        capturedUnit = t.GetComponent<BaseUnit>();

        // If any unit is already dead, the trap stops and clears fired so it can trigger again;
        // the flash stays doubled until reset.
        if (UnitManager.Instance.SomebodyDead())
        {
            fired = false;
            yield break;
        }

        currentDps = dps;

        if (!GameSettings.Instance.isLocalMultiplayerGame && capturedUnit.team == Team.Player)
        {
            MiniGamesManager.Instance.ActivateMiniGame(MiniGame.tesla, duration, this);
        }
        capturedUnit.MyAnimatorManager.SetWalkSpeed(0);
        capturedUnit.MyAnimatorManager.SetUpperLayerWeight(0);
        capturedUnit.MyAnimatorManager.PlayTeslaAnimation(capturedUnit.IsLookingLeft);
        for (int a = 0; a < particles.Length; a++)
        {
            particles[a].SetActive(true);
        }
        audioSource.clip = teslaExecuteLoopSound.clip;
        audioSource.volume = teslaExecuteLoopSound.volumeScale;
        audioSource.loop = true;

        if (AudioGame.Instance.IsSoundsPlayable())
        {
            audioSource.Play();
        }
        AudioGame.Instance.AddActiveSource(audioSource);

        capturedUnit.Freeze();
        // Touch blocking is timed to the full duration, including the pull-in phase.
        capturedUnit.SetBlockTouches(true, duration);
        float time = 0;

        // For the first 0.5 s, the unit moves 20% of the way to the trap's x and z each frame
        // while keeping its height; for example, 1 unit away becomes 0.8 after one frame and about
        // 0.1 after ten.
        while (time < 0.5f)
        {
            time += Time.deltaTime;
            if (t == null)
            {
                break;
            }
            t.position = Vector3.Lerp(t.position, new Vector3(myTransform.position.x, t.position.y, myTransform.position.z), 0.2f);
            if (capturedUnit.IsDead)
            {
                break;
            }
            yield return wf;
        }

        if (t != null)
        {
            lightningBox = Instantiate(lightingBox, t.position, Quaternion.identity);
        }

        float totalTime = 0;
        // For the remaining duration - 0.5 s, the unit takes currentDps * deltaTime per frame, so
        // the defaults of 2 dps and 3 s deal about 5. Paused frames wait without counting time.
        while (totalTime < duration - 0.5f)
        {
            while (GameStateManager.GamePaused.Value)
            {
                yield return wf;
            }
            if (t == null || capturedUnit == null)
            {
                if (lightningBox)
                {
                    Destroy(lightningBox.gameObject);
                }
                break;
            }
            capturedUnit.AddDamage(currentDps * Time.deltaTime);
            totalTime += Time.deltaTime;

            if (capturedUnit.IsDead && lightningBox != null)
            {
                Destroy(lightningBox.gameObject);
                break;
            }
            yield return wf;
        }

        // Every exit path ends here, which also removes the trap.
        BreakFree();
    }

    void OnTriggerEnter(Collider c)
    {
        // The collider needs an attached rigidbody, and the root is passed so the whole unit is
        // moved.
        if (obstacleActive && !fired && c.attachedRigidbody != null
            && c.transform.root.CompareTag("Unit"))
        {
            fired = true;
            shockCoroutine = StartCoroutine(Shock(c.transform.root));
        }
    }

    /// <summary>
    /// Each call deals the full currentDps at once, not scaled by time, and adds it to round and
    /// match analytics. The affected counters rise once per activation because of
    /// analyticsAffectedUsed.
    /// </summary>
    public void AddShock()
    {
        if (capturedUnit)
        {
            capturedUnit.AddDamage(currentDps);
            if (capturedUnit.team == Team.Player)
            {
                if (!analyticsAffectedUsed)
                {
                    GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_user++;
                    GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_user++;
                    analyticsAffectedUsed = true;
                }
                GameSettings.Instance.gameAnalyticsData.round_data.random_drops_char_damage += currentDps;
                GameSettings.Instance.gameAnalyticsData.match_data.random_drops_char_damage += currentDps;
            }
            else
            {
                if (!analyticsAffectedUsed)
                {
                    GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_enemy++;
                    GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_enemy++;
                    analyticsAffectedUsed = true;
                }
                GameSettings.Instance.gameAnalyticsData.round_data.random_drops_enemy_damage += currentDps;
                GameSettings.Instance.gameAnalyticsData.match_data.random_drops_enemy_damage += currentDps;
            }
        }
    }

    public void BreakFree(bool noDestroy = false)
    {
        if (capturedUnit && capturedUnit != null)
        {
            // A dead unit keeps its frozen state and stays referenced; the lightning object is
            // removed either way.
            if (!capturedUnit.IsDead)
            {
                capturedUnit.MyAnimatorManager.RestoreWeight();
                capturedUnit.SetBlockTouches(false);
                capturedUnit.UnFreeze();
                capturedUnit.MyAnimatorManager.PlayIdleAnimation();
                capturedUnit = null;
            }

            if (lightningBox)
            {
                Destroy(lightningBox.gameObject);
            }
        }

        // OnDestroy passes true, so releasing the unit during destruction does not call
        // DestroyMyself again.
        if (!noDestroy)
        {
            DestroyMyself();
        }
    }

    public override void ResetObstacle()
    {
        base.ResetObstacle();
        fired = false;
        audioSource.loop = false;
        if (!preload)
        {
            AudioManager.Instance.PlayEffect(teslaSpawnSound, false, 1);
        }
        lightFlash.intensityMultiplier = flashMultiplier;
        analyticsAffectedUsed = false;
    }

    protected override void DestroyMyself(float time = 0, bool mute = false)
    {
        base.DestroyMyself(time);
        audioSource.Stop();
        AudioGame.Instance.RemoveActiveSource(audioSource);
        // Stopping the coroutine ends the damage loop, so a removed trap deals no further damage.
        if (shockCoroutine != null)
        {
            StopCoroutine(shockCoroutine);
        }
        for (int a = 0; a < particles.Length; a++)
        {
            particles[a].SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        // Releases any captured unit and closes mini-games when the trap object is destroyed.
        base.OnDestroy();
        BreakFree(true);
        if (MiniGamesManager.Instance)
        {
            MiniGamesManager.Instance.DeactivateMiniGames();
        }
    }
}
