using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine that can be stopped from outside and waited on: WaitFor ends when the routine
/// finishes or is stopped, so a sequence waiting on a skipped step moves on to its next step.
/// </summary>
public class StoppableCoroutine
{
    /// <summary>
    /// Runs once when Stop ends the routine early, not when it finishes by itself.
    /// </summary>
    public Action OnStopCallback;

    private MonoBehaviour owner;
    private Coroutine coroutine;
    private bool isDone;

    public StoppableCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        coroutine = owner.StartCoroutine(Run(routine));
    }

    private IEnumerator Run(IEnumerator routine)
    {
        yield return routine;
        isDone = true;
    }

    public IEnumerator WaitFor()
    {
        while (!isDone)
        {
            yield return null;
        }
    }

    public void Stop()
    {
        if (isDone)
        {
            return;
        }
        isDone = true;
        if (owner != null && coroutine != null)
        {
            owner.StopCoroutine(coroutine);
        }
        if (OnStopCallback != null)
        {
            OnStopCallback();
        }
    }
}
