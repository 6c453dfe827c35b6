/*
 * Animates a background extra character. Awake can swap the stub model for a random prefab that
 * reuses this object's animator controller and a shared material. Start picks an idle coroutine by
 * type; each fires an entry trigger, waits a random 0 to 1.5 s, records the head bone's resting X
 * rotation, then fires fidget triggers at random intervals. LateUpdate, which runs after
 * animation, turns the head bone toward a target that CheckTarget switches between player and
 * enemy every 6 to 15 s.
 */
using UnityEngine;
using System.Collections;

public class RandomExtra : MonoBehaviour {
    public enum ExtraType {
        crouching, leaning1, leaning2, sitting, standing
    }

    public ExtraType type;

    public Transform headBone;
    public Transform headPivot;

    private Animator myAnimator;

    float lookWeight = 0, currentWeight = 0;
    float defaultRotationX = 0;

    float changeTargetTimer;
    Transform currentTarget;
    
    [Header("Randoms")]
    public GameObject[] prefabs;
    public GameObject stubModel;
    public Material modelMaterial;

    void Awake() {
        // The spawned prefab is parented at this object's origin, turned 90° about Y, moved to the
        // Komparz layer, and given modelMaterial on every skinned and plain mesh renderer.
        if (prefabs != null && prefabs.Length > 0) {
            DestroyImmediate(stubModel);
            int randomExtra = Random.Range(0, prefabs.Length);
            GameObject newPrefab = Instantiate(prefabs[randomExtra]);
            myAnimator = newPrefab.GetComponent<Animator>();
            myAnimator.runtimeAnimatorController = GetComponent<Animator>().runtimeAnimatorController;
            newPrefab.transform.parent = transform;
            newPrefab.transform.localPosition = Vector3.zero;
            newPrefab.transform.localRotation = Quaternion.AngleAxis(90, new Vector3(0, 1, 0));
            Functions.SetLayerRecursive(newPrefab, LayerMask.NameToLayer("Komparz"));

            SkinnedMeshRenderer[] skMeshArray = newPrefab.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (skMeshArray != null) {
                for (int i = 0; i < skMeshArray.Length; i++)
                    skMeshArray[i].sharedMaterial = modelMaterial;
            }

            MeshRenderer[] meshArray = newPrefab.GetComponentsInChildren<MeshRenderer>();
            if (meshArray != null) {
                for (int i = 0; i < meshArray.Length; i++)
                    meshArray[i].sharedMaterial = modelMaterial;
            }
        }

        // The head bone is looked up by name after the swap, so the search runs after the stub has
        // been destroyed.
        headBone = Functions.FindDeepChild(transform, "hlava");
    }

    void Start() {
        switch (type) {
            case ExtraType.crouching:
                StartCoroutine(IE_Crouching());
                break;
            case ExtraType.leaning1:
                StartCoroutine(IE_Leaning(1));
                break;
            case ExtraType.leaning2:
                StartCoroutine(IE_Leaning(2));
                break;
            case ExtraType.sitting:
                StartCoroutine(IE_Sitting());
                break;
            case ExtraType.standing:
                StartCoroutine(IE_Standing());
                break;
            default:
                break;
        }
    }

    IEnumerator IE_Crouching() {
        myAnimator.SetTrigger("CrouchTrigger");
        yield return new WaitForSeconds(Random.Range(0f, 1.5f));
        // The resting X angle is read after the entry trigger and the random wait; LateUpdate
        // subtracts the look angle from it.
        defaultRotationX = headBone.localRotation.eulerAngles.x;
        while (true) {
            yield return new WaitForSeconds(Random.Range(10f, 20f));
            myAnimator.SetTrigger("CrouchAnim");
        }
    }

    IEnumerator IE_Leaning(int index) {
        myAnimator.SetTrigger("LeanTrigger" + index.ToString());
        yield return new WaitForSeconds(Random.Range(0f, 1.5f));
        defaultRotationX = headBone.localRotation.eulerAngles.x;
        yield break;
    }

    IEnumerator IE_Sitting() {
        myAnimator.SetTrigger("SittingTrigger");
        yield return new WaitForSeconds(Random.Range(0f, 1.5f));
        defaultRotationX = headBone.localRotation.eulerAngles.x;
        while (true) {
            myAnimator.SetTrigger("SittingAnim1");
            yield return new WaitForSeconds(Random.Range(8f, 17f));
        }
    }

    IEnumerator IE_Standing() {
        myAnimator.SetTrigger("StandingIdleTrigger");
        yield return new WaitForSeconds(Random.Range(0f, 1.5f));
        defaultRotationX = headBone.localRotation.eulerAngles.x;

        while (true) {
            if (Random.value < 0.2f) {
                myAnimator.SetTrigger("StandingIdleAnim1");
                yield return new WaitForSeconds(Random.Range(5f, 15f));
            }
            else {
                // Random.Range with ints excludes the upper bound, so this picks StandingAnim1 to
                // StandingAnim4; on average one pick in five plays StandingIdleAnim1 instead.
                myAnimator.SetTrigger("StandingAnim" + Random.Range(1, 5).ToString());
                yield return new WaitForSeconds(Random.Range(10f, 20f));
            }
        }
    }


    void LateUpdate() {
        CheckTarget();
        if (currentTarget == null)
            return;
        Vector3 enemyPos = currentTarget.position;
        enemyPos.y += 1.5f;
        headPivot.LookAt(enemyPos);
        // eulerAngles.y lies between 0 and 360, so after subtracting 90 the angle runs from -90 to
        // 270, and only -60 to 60 keeps the look weight at 1. Example: y of 120 gives 30 and the
        // head turns; y of 200 gives 110 and the head eases back.
        float eulerAngle = headPivot.localRotation.eulerAngles.y - 90;

        if ((eulerAngle > 60 && eulerAngle < 300) || (eulerAngle < -60 && eulerAngle > -300))
            lookWeight = 0;
        else
            lookWeight = 1;

        currentWeight = Mathf.Lerp(currentWeight, lookWeight, Time.deltaTime * 2f);
        Vector3 headEuler = headBone.localRotation.eulerAngles;
        // currentWeight eases toward lookWeight by a factor of twice deltaTime per frame. The
        // scaled angle is applied on the bone's X axis, relative to the recorded rest angle.
        headEuler.x = defaultRotationX - Mathf.Lerp(0, eulerAngle, currentWeight);
        headBone.localRotation = Quaternion.Euler(headEuler);
    }


    void CheckTarget() {
        // A new target is picked only when the timer has run out and both player and enemy exist.
        // The timer keeps falling in the meantime, so a pick happens on the first frame both
        // exist.
        if (changeTargetTimer <= 0 && GameController.Instance.Player != null && GameController.Instance.Enemy != null) {
            Transform old = currentTarget;
            currentTarget = Random.value < 0.5f ? 
                GameController.Instance.Player.MyTransform : 
                GameController.Instance.Enemy.MyTransform;
            changeTargetTimer = Random.Range(6f, 15f);
            // Switching targets zeroes the weight, so the head eases over from rest instead of
            // snapping.
            if (old != currentTarget) currentWeight = 0;
        }
        changeTargetTimer -= Time.deltaTime;
    }
}
