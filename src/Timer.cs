/*
 * Shows a countdown on a UI Text and runs a callback when it expires. Init fixes the end moment on
 * the real-time clock and sets the remaining seconds; StartTimer draws the text and activates.
 * Update then takes one second off timeLeft for each accumulated second of frame time and redraws.
 * HasEnded, checked against real time, decides when the callback fires, and OnApplicationPause
 * resyncs timeLeft after a resume.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Timer : MonoBehaviour
{
	public Text myText;

	private float originalTime;

	private float timeLeft;

	private float second;

	private bool isActive;

	private bool canUseLongStyle;

	private Action afterTimerAction;

	public string dayStyle = "天";

	public string hourStyle = "时";

	public string minuteStyle = "分";

	public string secondStyle = "秒";

	public string minuteLongStyle = "MIN";

	public string secondLongStyle = "SEC";

	private bool precedingZeros = true;

	public bool HasEnded
	{
		get
		{
			// Compares against realtimeSinceStartup, so it ignores time scale and any drift in the
			// displayed timeLeft.
			return originalTime <= Time.realtimeSinceStartup;
		}
	}

	private void Update()
	{
		if (isActive && !HasEnded)
		{
			second += Time.deltaTime;
			if (second >= 1f)
			{
				// Resetting to 0 instead of subtracting 1 drops the fraction past a second, so the
				// display can fall slightly behind real time until a resume resync.
				second = 0f;
				timeLeft -= 1f;
				UpdateText();
			}
		}
		if (isActive && HasEnded)
		{
			// Runs once, because isActive is cleared right after.
			if (afterTimerAction != null)
			{
				afterTimerAction();
			}
			isActive = false;
		}
	}

	public void Init(int timestamp, Text t = null, bool autoStart = false, Action afterExpire = null, bool precedingZero = true)
	{
		if (t != null)
		{
			myText = t;
		}
		// timestamp is a duration in seconds, not an absolute time: Init(90) ends 90 seconds of
		// real time from now.
		originalTime = Time.realtimeSinceStartup + (float)timestamp;
		timeLeft = timestamp;
		afterTimerAction = afterExpire;
		precedingZeros = precedingZero;
		if (autoStart)
		{
			StartTimer();
		}
	}

	public void SetEndedState(string title)
	{
		isActive = false;
		myText.text = title;
	}

	public void StartTimer()
	{
		UpdateText();
		isActive = true;
	}

	public void StopTimer()
	{
		isActive = false;
	}

	private void UpdateText()
	{
		if (myText == null)
		{
			isActive = false;
			return;
		}
		TimeSpan timeSpan = TimeSpan.FromSeconds(timeLeft);
		// Unit labels are drawn at 75% of the text's font size, e.g. 30 for a size-40 text.
		int num = (int)((float)myText.fontSize * 0.75f);
		string text = string.Empty;
		int days = timeSpan.Days;
		int hours = timeSpan.Hours;
		int minutes = timeSpan.Minutes;
		int seconds = timeSpan.Seconds;
		// Only the two largest units are shown: 3725 seconds gives 1 hour and 2 minutes, and the 5
		// seconds are left out.
		if (days > 0)
		{
			text = days + Functions.FormatWithSize(dayStyle, num) + " " + Functions.FormatTo24HStyleTime(hours, true) + Functions.FormatWithSize(hourStyle, num);
		}
		else if (hours > 0)
		{
			text = hours + Functions.FormatWithSize(hourStyle, num) + " " + Functions.FormatTo24HStyleTime(minutes, true) + Functions.FormatWithSize(minuteStyle, num);
		}
		else if (minutes > 0)
		{
			text = minutes + ((!canUseLongStyle) ? Functions.FormatWithSize(minuteStyle, num) : Functions.FormatWithSize(minuteLongStyle, num)) + " " + Functions.FormatTo24HStyleTime(seconds, true) + ((!canUseLongStyle) ? Functions.FormatWithSize(secondStyle, num) : Functions.FormatWithSize(secondLongStyle, num));
		}
		else if (seconds > 0)
		{
			text = Functions.FormatTo24HStyleTime(seconds, precedingZeros) + ((!canUseLongStyle) ? Functions.FormatWithSize(secondStyle, num) : Functions.FormatWithSize(secondLongStyle, num));
		}
		else
		{
			// Under one second, including zero and negative values, shows "--:--".
			text = "--:--";
		}
		myText.text = text;
	}

	public void OnApplicationPause(bool state)
	{
		if (!state)
		{
			timeLeft = originalTime - Time.realtimeSinceStartup;
			// Clamps at 0 so a timer that ran out while paused does not show a negative time.
			timeLeft = Mathf.Clamp(timeLeft, 0f, timeLeft);
		}
	}
}
