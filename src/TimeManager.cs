/*
 * Keeps an estimate of server time from a single sync point and fires timed callbacks against it.
 * SetTime records the server seconds together with the local realtime. Each FixedUpdate then
 * recomputes ServerTime as those seconds plus the elapsed realtime and checks one-shot and
 * recurring events, in that order. Until SetTime runs, ServerTime stays 0. One-shot events are
 * dropped once they fire; recurring events are rescheduled after each firing and dropped when
 * their repeat count reaches zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Class to represent time essentials, like synchro, recurring events, etc...
/// </summary>
public class TimeManager : Singleton<TimeManager> {
    public enum EventID {
        mapBoss,
        charUpdate,
        keepAlive,
        none
    }
    
    public int ServerTime {
        get;
        private set;
    }

    private bool timeInitialized = false;

    /// <summary>
    /// Realtime at the moment of sync; together with origServerTime it anchors every later
    /// ServerTime value.
    /// </summary>
    private float origRT;
    private int origServerTime;

    private List<TimeEvent> events = new List<TimeEvent>();
    private List<RecurringEvent> recurringEvents = new List<RecurringEvent>();

    private DateTime _serverDateTime = DateTime.MinValue;
    public DateTime ServerDateTime { get {
            return _serverDateTime;
        }
    }

    /// <summary>
    /// Sets the initial server time
    /// </summary>
    /// <param name="serverTime"> UTC number of seconds since 1.1.1970 (milliseconds rounded down to make life much much simpler)</param>
    public void SetTime(int serverTime)
    {
        origServerTime = serverTime;
        ServerTime = serverTime;
        origRT = Time.realtimeSinceStartup;

        // The epoch is converted to local time, so ServerDateTime shows local wall-clock time, not
        // UTC.
        System.DateTime epochStart = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        _serverDateTime = epochStart.AddSeconds(serverTime);

        Debug.LogError("_serverDateTime: " + _serverDateTime);
        timeInitialized = true;
    }

    private void FixedUpdate()
    {
        UpdateServerTime();
        UpdateTimeEvents();
        UpdateRecurringEvents();
    }

    /// <summary>
    /// Gets the current time
    /// </summary>
    private void UpdateServerTime()
    {
        if (timeInitialized) {
            // realtimeSinceStartup ignores timeScale. Synced at 1000 with realtime 12.5, a
            // realtime of 15.9 gives 1000 + 3 = 1003, because the fraction is truncated.
            ServerTime = origServerTime + (int)(Time.realtimeSinceStartup - origRT);
        }
    }
    
    private void UpdateTimeEvents()
    {
        // Callbacks run during the loop. After a removal, i is decremented so the element that
        // shifted into slot i is still checked.
        for (int i = 0; i < events.Count; ++i) {
            if (events[i].CheckEventComplete(ServerTime)) {
                events.Remove(events[i]);
                i--;
            }
        }
    }

    private void UpdateRecurringEvents()
    {
        for (int i = 0; i < recurringEvents.Count; ++i) {
            if (recurringEvents[i].CheckEventComplete(ServerTime)) {
                // An event that fired with 3 repeats is removed right after its third firing, when
                // its count hits 0. Endless events count below zero and never match.
                if (recurringEvents[i].RepeatCount == 0) {
                    recurringEvents.Remove(recurringEvents[i]);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// The timestamp is absolute server seconds, not a delay.
    /// </summary>
    public void AddEvent(int timestamp, Action callback, EventID eventType = EventID.none, int charID = -1)
    {
        events.Add(new TimeEvent(timestamp, callback, eventType, charID));
    }

    public void AddDelayedRecurringEvent(int fireTime, int repeatInSeconds, int repeatCount, Action callback, EventID eventType = EventID.none)
    {
        // The first firing is due at ServerTime + repeatInSeconds, but it waits until fireTime has
        // also been reached.
        recurringEvents.Add(new RecurringEvent(fireTime, repeatInSeconds, repeatCount, ServerTime, callback, eventType));
    }

    public void AddRecurringEvent(int repeatInSeconds, Action callback, int actualTime = -1, EventID eventType = EventID.none)
    {
        // A negative actualTime means the current server time.
        if (actualTime < 0)
            actualTime = ServerTime;

        recurringEvents.Add(new RecurringEvent(repeatInSeconds, actualTime, callback, eventType));
    }

    public void RemoveEvent(EventID type, int uniqueID = -1)
    {
        for (int i = 0; i < events.Count; ++i) {
            // Both type and uniqueID must match, so the default -1 removes only events that were
            // added without a charID.
            if (events[i].Type == type && events[i].UniqueID == uniqueID) {
                events.RemoveAt(i);
                
                i--;
            }
        }
    }

    /// <summary>
    /// Removes every recurring event of this type.
    /// </summary>
    public void RemoveRecurringEvent(EventID type)
    {
        for (int i = 0; i < recurringEvents.Count; ++i) {
            if (recurringEvents[i].Type == type) {
                recurringEvents.RemoveAt(i);
                i--;
            }
        }
    }
}

/// <summary>
/// One-shot callback scheduled at an absolute server second, tagged with a type and an optional ID
/// so it can be removed later.
/// </summary>
public class TimeEvent {
    private int uniqueID; //Added this, if we want create more events of the same type, we can assign them different ID's (like charID, shopID, etc...)
    public int UniqueID { get {
            return uniqueID;
        }
    }
    private TimeManager.EventID type = TimeManager.EventID.none;
    public TimeManager.EventID Type {
        get {
            return type;
        }
    }

    private int timestamp = 0;
    private Action callback;

    public TimeEvent(int timestamp, Action callback, TimeManager.EventID eventType, int ID = -1)
    {
        type = eventType;
        this.timestamp = timestamp;
        this.callback = callback;
        this.uniqueID = ID;
    }

    public bool CheckEventComplete(int actualTime)
    {
        // The check is inclusive, and a late check still fires once.
        if (timestamp <= actualTime) {
            callback();

            return true;
        }

        return false;
    }
}

/// <summary>
/// Callback that repeats every repeatTime seconds, optionally held back until fireTime and
/// optionally limited to repeatCount firings.
/// </summary>
public class RecurringEvent {
    private int fireTime;
    private int repeatTime;
    private int timestamp;
    private Action callback;

    private TimeManager.EventID type = TimeManager.EventID.none;
    public TimeManager.EventID Type { get {
            return type;
        }
    }

    private int repeatCount = -1;
    public int RepeatCount { get { 
            return repeatCount;
        }
    }

    public RecurringEvent(int repeatInSeconds, int actualTime, Action callback, TimeManager.EventID eventType)
    {
        // A fireTime of -1 puts no lower bound on firing. A repeatCount of -1 only goes further
        // negative when decremented, so this event repeats forever.
        fireTime = repeatCount = -1;
        type = eventType;
        repeatTime = repeatInSeconds;
        timestamp = (int)actualTime + repeatInSeconds; // First execution time
        this.callback = callback;
    }

    public RecurringEvent(int fireTime, int repeatInSeconds, int repeatCount, int actualTime, Action callback, TimeManager.EventID eventType)
    {
        type = eventType;
        repeatTime = repeatInSeconds;
        timestamp = (int)actualTime + repeatInSeconds; // First execution time
        this.fireTime = fireTime;
        this.repeatCount = repeatCount;
        this.callback = callback;
    }

    /// <summary>
    /// Check if the event waiting time failed and fire the action if it did, and prepare the next execution
    /// </summary>
    /// <returns><c>true</c>if the event has failed, and should be removed if it has no repeat, otherwise <c>false</c>.</returns>
    public bool CheckEventComplete(int actualTime)
    {
        // An exhausted event reports true without firing, so the manager removes it.
        if (repeatCount == 0) {
            return true;
        }

        if (timestamp <= actualTime) {
            // Until fireTime arrives, timestamp is not advanced. Created at 100 with repeat 10 and
            // fireTime 130, the event is due at 110, first fires at 130, and fires next at 140.
            if (fireTime <= actualTime) {
                callback();

            repeatCount--;
            
            // The next slot counts from the time of the check, not the old timestamp. Due at 110
            // but checked at 112, the next firing is at 122.
            timestamp = (int)actualTime + repeatTime;

            return true;
            }
        }

        return false;
    }
}
