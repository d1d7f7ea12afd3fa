/*
 * Checks that a Roost Timer advances only with engine time run in frames, and that its progress
 * stops at exactly 1 once elapsed.
 */
using Roost;
using UnityEngine;
using Xunit;

public class TimerTests : GameTest
{
    [Fact]
    public void ElapsesOnlyAfterItsTimeHasPassedInFrames()
    {
        Timer timer = new Timer(1f);
        EngineHost.RunSeconds(0.9f);
        Assert.False(timer.HasElapsed);
        Assert.InRange(timer.Progress01, 0.8f, 1f);
        EngineHost.RunSeconds(0.2f);
        Assert.True(timer.HasElapsed);
        Assert.Equal(1f, timer.Progress01);
    }
}
