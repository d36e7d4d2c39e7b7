/*
 * Tests a three-slot loudness history's running average and a sample buffer's reading schedule and
 * wraparound, with numbers small enough to work by hand.
 */
using Xunit;

public class MomentaryLoudnessTests
{
    [Fact]
    public void HistoryAveragesTheReadingsSoFarAndOverwritesTheOldest()
    {
        var history = new MomentaryLoudnessHistory(3);
        // An empty history averages to zero.
        Assert.Equal(0f, history.GetAverageLoudness());
        history.Add(-16f);
        history.Add(-12f);
        // Only filled slots count: (-16 - 12) / 2 = -14.
        Assert.Equal(-14f, history.GetAverageLoudness(), 0.001f);
        history.Add(-20f);
        history.Add(-25f); // overwrites -16
        // The average is now of -12, -20 and -25: -57 / 3 = -19.
        Assert.Equal(-19f, history.GetAverageLoudness(), 0.001f);
    }

    [Fact]
    public void BufferIsDueEveryIntervalAndWraps()
    {
        // 10 Hz, 0.4 s, 2 channels: 8 samples, a reading every 2
        var buffer = new MomentaryLoudnessBuffer(2, 10, 0.4f, 4);
        var due = new bool[9];
        for (int i = 0; i < 9; i++) {
            buffer.AddSample(i + 1);
            due[i] = buffer.isNextReadingIntervalReady;
        }
        Assert.Equal(new[] { false, true, false, true, false, true, false, true, false }, due);
        // The ninth sample wraps to index 0, so the next write goes to index 1.
        Assert.Equal(1, buffer.nextDataIndex);
        Assert.Equal(new[] { 9f, 2f, 3f, 4f, 5f, 6f, 7f, 8f }, buffer.buffer);
    }
}
