using UnityEngine;

/// <summary>
/// Base of the challenge screen's state panels. BaseChallenge shows the panel whose state matches
/// its current one and hides the rest. The panel finds its challenge among its parents.
/// </summary>
public abstract class AbstractChallengeState : MonoBehaviour
{
    public ChallengeStateEnum state;

    private BaseChallenge challenge;

    /// <summary>
    /// The BaseChallenge above this panel, looked up once, inactive parents included.
    /// </summary>
    public BaseChallenge myChallenge
    {
        get
        {
            if (challenge == null)
            {
                BaseChallenge[] found = GetComponentsInParent<BaseChallenge>(true);
                if (found.Length > 0)
                {
                    challenge = found[0];
                }
            }
            return challenge;
        }
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
