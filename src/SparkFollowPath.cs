using UnityEngine;

/// <summary>
/// Moves a fuse spark along the points of path, from the first to the last, at rate of the whole
/// path per second (Activate(0.2f) takes 5 s). It halts while the game is paused and stops at the
/// end.
/// </summary>
public class SparkFollowPath : MonoBehaviour
{
    public Transform[] path;

    private float progress;
    private float rate;
    private bool isActive;

    public void Activate(float rate)
    {
        this.rate = rate;
        isActive = true;
    }

    /// <summary>
    /// Stops the spark and puts it back on the first point.
    /// </summary>
    public void Reset()
    {
        isActive = false;
        progress = 0f;
        PlaceAt(0f);
    }

    void Update()
    {
        if (!isActive || GameStateManager.GamePaused.Value)
        {
            return;
        }
        progress = Mathf.Min(1f, progress + rate * Time.deltaTime);
        PlaceAt(progress);
        if (progress >= 1f)
        {
            isActive = false;
        }
    }

    /// <summary>
    /// Places the spark at share t of the path's length.
    /// </summary>
    private void PlaceAt(float t)
    {
        if (path == null || path.Length == 0)
        {
            return;
        }
        float total = 0f;
        for (int i = 1; i < path.Length; i++)
        {
            total += Vector3.Distance(path[i - 1].position, path[i].position);
        }
        float distance = t * total;
        for (int i = 1; i < path.Length; i++)
        {
            float segment = Vector3.Distance(path[i - 1].position, path[i].position);
            if (distance <= segment && segment > 0f)
            {
                transform.position = Vector3.Lerp(path[i - 1].position, path[i].position, distance / segment);
                return;
            }
            distance -= segment;
        }
        transform.position = path[path.Length - 1].position;
    }
}
