/*
 * Pausable yield instruction. Unity polls keepWaiting each frame; it counts down by deltaTime
 * unless paused, then resets, so one instance can be yielded again and again.
 */
using UnityEngine;

public class WaitForSeconds : CustomYieldInstruction
{
	private float seconds;

	private float actualSeconds;

	private bool shouldPause;

	public override bool keepWaiting
	{
		get
		{
			if (shouldPause && GameStateManager.GamePaused.Value)
			{
				return true;
			}
			actualSeconds -= Time.deltaTime;
			if (actualSeconds <= 0f)
			{
				Reset();
				return false;
			}
			return true;
		}
	}

	public WaitForSeconds(float s, bool shouldPause = true)
	{
		this.shouldPause = shouldPause;
		seconds = s;
		Reset();
	}

	private void Reset()
	{
		actualSeconds = seconds;
	}
}
