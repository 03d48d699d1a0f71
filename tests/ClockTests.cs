/*
 * Checks that ArtGlobals.CURRENT_TIME advances with the seconds waited and wraps back to the start
 * once it passes DAY_LENGTH.
 */
using UnityEngine;
using Xunit;

[Collection("game")]
public class ClockTests
{
    [Fact]
    public void TheDayClockRunsWithFramesAndWrapsAtDayLength()
    {
        var p = Game.Start("clock");
        float start = ArtGlobals.CURRENT_TIME;
        p.Run("wait 10");
        Assert.InRange(ArtGlobals.CURRENT_TIME - start, 9.9f, 10.1f);
        ArtGlobals.CURRENT_TIME = ArtGlobals.DAY_LENGTH - 1;
        p.Run("wait 2");
        Assert.InRange(ArtGlobals.CURRENT_TIME, 0.9f, 1.1f);
    }
}
