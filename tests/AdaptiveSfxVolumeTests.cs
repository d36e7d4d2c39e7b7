using System;
using System.Reflection;
using Xunit;
using Zenject;

public class AdaptiveSfxVolumeTests
{
    private const float kOffset = 1.5f;

    /// <summary>
    /// Joins the component as the game does: the installer binds the manager and the settings,
    /// Zenject injects them, and the engine sends Start.
    /// </summary>
    private static (AdaptiveSfxVolume component, AudioManager audioManager) Start(bool adaptiveSfx)
    {
        var audioManager = new AudioManager();
        var container = new DiContainer();
        container.BindInstance(audioManager);
        container.BindInstance(new AdaptiveSfxVolume.InitData(kOffset, adaptiveSfx, 48000));
        var component = new AdaptiveSfxVolume();
        container.Inject(component);
        Send(component, "Start");
        return (component, audioManager);
    }

    /// <summary>
    /// The audio thread's OnAudioFilterRead and the frame loop's Update, a block of 1024 frames at
    /// a time.
    /// </summary>
    private static void Play(AdaptiveSfxVolume component, float[] stereo)
    {
        for (int start = 0; start < stereo.Length; start += 2048) {
            Send(component, "OnAudioFilterRead", stereo.AsSpan(start, Math.Min(2048, stereo.Length - start)).ToArray(), 2);
            Send(component, "Update");
        }
    }

    private static void Send(AdaptiveSfxVolume component, string message, params object[] arguments) =>
        typeof(AdaptiveSfxVolume).GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(component, arguments);

    [Theory]
    [InlineData(-10, 0f)]
    [InlineData(-30, -6f)] // the reading is clamped at -16
    public void AdaptiveVolumeFollowsTheLoudnessOfTheAudio(double dbfs, float expectedChange)
    {
        var (component, audioManager) = Start(adaptiveSfx: true);
        Play(component, Signals.Tone(3, dbfs));
        Assert.Equal(kOffset + expectedChange, audioManager.sfxVolume, 0.1f);
    }

    [Fact]
    public void PlainOffsetWhenAdaptiveIsOffBeforeAudioAndAfterDisabling()
    {
        var (off, offManager) = Start(adaptiveSfx: false);
        Assert.False(off.enabled);
        Assert.Equal(kOffset, offManager.sfxVolume);

        var (on, audioManager) = Start(adaptiveSfx: true);
        Send(on, "Update");
        Assert.Equal(kOffset, audioManager.sfxVolume);
        Play(on, Signals.Tone(1, -30));
        Assert.Equal(kOffset - 6f, audioManager.sfxVolume, 0.1f);
        on.enabled = false;
        Assert.Equal(kOffset, audioManager.sfxVolume);
    }
}
