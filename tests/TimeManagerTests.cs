/*
 * Checks that TimeManager's server time advances in whole seconds of frame time from the value
 * SetTime gives it, and that a scheduled event fires only once its time is reached.
 */
using UnityEngine;
using Xunit;

public class TimeManagerTests : EngineTest
{
    [Fact]
    public void ServerTimeFollowsTheFramesAndFiresDueEvents()
    {
        new GameObject("TimeManager").AddComponent<TimeManager>();
        TimeManager time = Singleton<TimeManager>.Instance;
        time.SetTime(1000);
        int fired = 0;
        time.AddEvent(1003, () => fired++, TimeManager.EventID.charUpdate, 7);
        time.AddEvent(1001, () => fired += 10, TimeManager.EventID.charUpdate, 8);
        time.RemoveEvent(TimeManager.EventID.charUpdate, 8);

        // 2.5 seconds from 1000 reach 1002, so the event at 1003 is not yet due. One more second
        // reaches it, and the removed event at 1001 never adds its 10.
        EngineLoop.RunFor(2.5f);
        Assert.Equal(1002, time.ServerTime);
        Assert.Equal(0, fired);

        EngineLoop.RunFor(1f);
        Assert.Equal(1, fired);
    }
}
