/*
 * Keeps the camera's x between the player and the enemy, or on the player alone, clamped so the
 * view stays inside the level. It can also fly the camera to a given transform and back to its
 * starting pose. Start places boundary marker transforms at the visible screen edges and stores
 * the starting pose that ResetCamera returns to. SetActive turns following off during a scripted
 * move, and the timed reset turns it back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraControl : Singleton<CameraControl>
{
    private Transform myTransform;


    public Transform leftCameraBoundary;
    public Transform rightCameraBoundary;
    public Transform topCameraBoundary;
    public Transform leftLevelBoundary;
    public Transform rightLevelBoundary;


    public float maxShift = 20f;
    public float lerpSpeed = 1f;

    public float originalFoW = 13f;

    private float maxXTravel;
    private Vector3 originalPosition;
    private Quaternion originalRotation;

    private bool isActive = true;

    public BaseUnit Player { get; set; }

    public BaseUnit Enemy { get; set; }

    private void Awake()
    {
        myTransform = transform;
    }

    private void Start()
    {
        originalFoW = Camera.main.fieldOfView;
        CalculateBoundaryPosition();
    }

    private void CalculateBoundaryPosition()
    {

        // Viewport points at depth 29 give the world positions of the bottom-left and top-left
        // screen corners at that distance.
        Vector3 leftCameraBound = Camera.main.ViewportToWorldPoint(new Vector3(0f, 0f, 29f));
        leftCameraBoundary.position = leftCameraBound;

        // The right marker is the negation of the left point, so all three coordinates are
        // mirrored through the origin.
        Vector3 rightCameraBound = -leftCameraBound;
        rightCameraBoundary.position = rightCameraBound;

        Vector3 topCameraBound = Camera.main.ViewportToWorldPoint(new Vector3(0f, 1f, 29f));
        topCameraBoundary.position = topCameraBound;

        float camCenterXPos = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 29f)).x;
        float camRightBorderXPos = Camera.main.ViewportToWorldPoint(new Vector3(1f, 0.5f, 29f)).x;
        float camXSizeHalf = camRightBorderXPos - camCenterXPos;

        // maxXTravel is how far the camera centre may move before the right screen edge passes the
        // right level boundary; for example, a boundary at 30 and a half-width of 12 give 18, and
        // UpdateCameraPos keeps x within -18 to 18.
        maxXTravel = rightLevelBoundary.position.x - camXSizeHalf;

        originalPosition = myTransform.position;
        originalRotation = myTransform.rotation;
    }

    private void Update()
    {
        if (isActive && !GameStateManager.GamePaused.Value)
            UpdateCameraPos();
    }

    /// <summary>
    /// A duration of 0 snaps at once; a fow of 0 leaves the field of view unchanged.
    /// </summary>
    public void GoToTarget(Transform t, float duration = 0f, float fow = 0f)
    {
        if (duration == 0f)
        {
            myTransform.position = t.position;
            myTransform.rotation = t.rotation;
            if (fow != 0f) Camera.main.fieldOfView = fow;
        }
        else
        {
            StartCoroutine(IE_GoToTarget(t, duration, fow));
        }
    }

    private IEnumerator IE_GoToTarget(Transform t, float duration, float fow = 0f)
    {
        float s = 0f;

        // Runs for duration seconds of unpaused time, moving 10% of the remaining gap in position
        // and 20% in rotation and field of view each frame, so the end pose is approached but not
        // necessarily reached.
        while (s < 1f)
        {
            while (GameStateManager.GamePaused.Value)
            {
                yield return null;
            }

            s += Time.deltaTime / duration;

            myTransform.position = Vector3.Lerp(myTransform.position, t.position, 0.1f);
            myTransform.rotation = Quaternion.Lerp(myTransform.rotation, t.rotation, 0.2f);

            if (fow != 0f)
            {
                Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, fow, 0.2f);
            }

            yield return null;
        }
    }


    public void ResetCamera(float duration = 0f)
    {
        if (duration == 0f)
        {
            myTransform.position = originalPosition;
            myTransform.rotation = originalRotation;
            Camera.main.fieldOfView = originalFoW;
        }
        else
        {
            StartCoroutine(IE_ResetCamera(duration));
        }
    }

    private IEnumerator IE_ResetCamera(float duration)
    {
        // A temporary object holds the starting pose as the target; following is turned back on
        // only after the move, and only on this timed path.
        GameObject go = new GameObject("cameraDummy");
        go.transform.position = originalPosition;
        go.transform.rotation = originalRotation;
        yield return StartCoroutine(IE_GoToTarget(go.transform, duration, originalFoW));
        SetActive(true);
    }


    public void UpdateCameraPos(bool withoutLerp = false)
    {
        if (!isActive || GameStateManager.GamePaused.Value)
            return;

        if (Player != null && Enemy != null)
        {
            float xPlayer = Player.MyTransform.position.x;
            float xEnemy = Enemy.MyTransform.position.x;

            float middleXtarget = (xPlayer + xEnemy) / 2f;

            Vector3 newCamPos = myTransform.position;


            // With withoutLerp, x is set to the target first, so the lerp that follows in both
            // cases leaves it there; otherwise x closes Time.deltaTime × lerpSpeed of the gap each
            // frame, for example 2% at 0.02 s and speed 1.
            if (withoutLerp)
            {
                newCamPos.x = middleXtarget;
            }

            {
                newCamPos.x = Mathf.Lerp(newCamPos.x, middleXtarget, Time.deltaTime * lerpSpeed);
            }

            myTransform.position = newCamPos;
        }
        else if (Player != null)
        {
            Vector3 newCamPos = myTransform.position;

            if (withoutLerp)
            {
                newCamPos.x = Player.MyTransform.position.x;
            }
            {
                newCamPos.x = Mathf.Lerp(newCamPos.x, Player.MyTransform.position.x, Time.deltaTime * lerpSpeed);
            }

            myTransform.position = newCamPos;
        }

        // The clamp is symmetric around 0 and applies after either follow mode.
        if (myTransform.position.x > maxXTravel)
        {
            myTransform.position = new Vector3(maxXTravel, myTransform.position.y, myTransform.position.z);
        }
        else if (myTransform.position.x < -maxXTravel)
        {
            myTransform.position = new Vector3(-maxXTravel, myTransform.position.y, myTransform.position.z);
        }

    }

    /// <summary>
    /// Clamps x to ±maxShift.
    /// </summary>
    private void CheckBounds()
    {
        Vector3 newPos = myTransform.position;

        if (newPos.x < -maxShift)
        {
            newPos.x = -maxShift;
        }
        else if (newPos.x > maxShift)
        {
            newPos.x = maxShift;
        }

        myTransform.position = newPos;
    }

    public void SetActive(bool state)
    {
        isActive = state;
    }

}
