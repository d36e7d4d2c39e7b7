using LufsMetering;
using UnityEngine;
using Xunit;

public class LufsMeterTests
{
    private readonly LufsMeter _meter = new LufsMeter();

    [Theory]
    [InlineData(10, 97)]
    [InlineData(3.27, 29)] // off the 0.1 s step: only blocks that end within the clip
    [InlineData(0.7, 4)] // on the 0.1 s step: the last block ends with the clip
    [InlineData(256.2, 2559)] // long: the last block's window still ends within the clip
    public void IntegratedLoudnessOfAToneIsItsLevel(double seconds, int expectedBlocks)
    {
        LoudnessData result = _meter.IntegratedLoudness(Signals.Tone(seconds, -23), 2, 48000);
        Assert.Equal(-23f, result.lufs, 0.1f);
        Assert.Equal(expectedBlocks, result.momentaryValues.Length);
        Assert.Equal(0.1f, result.blockDuration);
    }

    [Theory]
    [InlineData(-23, -43)] // 20 dB quieter: the relative gate
    [InlineData(-65, -72)] // below -70 but within 10 dB: the absolute gate alone
    public void GatingLeavesOutTheQuietStretch(double dbfs, double quietDbfs)
    {
        float[] data = Signals.Concat(Signals.Tone(10, dbfs), Signals.Tone(10, quietDbfs));
        Assert.Equal((float) dbfs, _meter.IntegratedLoudness(data, 2, 48000).lufs, 0.1f);
    }

    [Fact]
    public void AnalyzeClipLoudnessMeasuresTheClipsData()
    {
        float[] data = Signals.Concat(Signals.Tone(2, -18), Signals.Tone(1.27, -30));
        AudioClip clip = AudioClip.Create("tone", data.Length / 2, 2, 48000, false);
        clip.SetData(data, 0);

        LoudnessData fromClip = _meter.AnalyzeClipLoudness(clip);
        LoudnessData fromData = _meter.IntegratedLoudness(data, 2, 48000);
        Assert.Equal(fromData.lufs, fromClip.lufs);
        Assert.Equal(fromData.momentaryValues, fromClip.momentaryValues);
    }

    [Theory]
    [InlineData(2, -23f)]
    [InlineData(1, -26f)] // one channel carries half the power
    [InlineData(6, -17.4f)] // six channels: the last three weigh 1.41
    public void MomentaryLoudnessOfAToneBlock(int channels, float expected)
    {
        Assert.Equal(expected, _meter.MomentaryLoudness(Signals.Tone(0.4, -23, channels), channels, 48000), 0.1f);
    }

    [Fact]
    public void KWeightingCutsLowAndLiftsHighFrequencies()
    {
        float Reading(double hz) => _meter.MomentaryLoudness(Signals.Tone(0.4, -23, 2, hz), 2, 48000);
        float reference = Reading(997);
        Assert.True(Reading(20) < reference - 10f);
        Assert.True(Reading(10000) > reference + 3f);
    }
}
