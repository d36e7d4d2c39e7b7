/*
 * Drives the sound-effect volume from the loudness of the audio passing through this component's
 * filter. Unity's audio thread calls OnAudioFilterRead, which writes samples into a rolling window
 * and, at regular intervals, queues a copy of it. On the main thread, where the meter's jobs may be
 * scheduled, Update stores a clamped loudness reading of each queued window in a short history,
 * averages that history and sets the audio manager's sfxVolume to the average plus a fixed 10 plus
 * the user's offset. Start applies the plain offset and turns the component off when the adaptive
 * setting is off, and OnDisable puts the plain offset back.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using Zenject;

public class AdaptiveSfxVolume : MonoBehaviour
{
    /// <summary>
    /// Injected settings; frequency is the sample rate used both to size the sample window and to
    /// measure loudness.
    /// </summary>
    public class InitData
    {
        public readonly float userSettingsVolumeOffset;
        public readonly bool adaptiveSfx;
        public readonly int frequency;

        public InitData(float userSettingsVolumeOffset, bool adaptiveSfx, int frequency)
        {
            this.userSettingsVolumeOffset = userSettingsVolumeOffset;
            this.adaptiveSfx = adaptiveSfx;
            this.frequency = frequency;
        }
    }

    [Inject]
    private readonly AudioManager _audioManager;
    [Inject]
    private readonly InitData _initData;

    // we will always use floating window, which only far from most accurate method, but definitely less complex and less demanding in Unity's Audio system 
    private readonly float _minThreshold = -16f;

    private readonly LufsMetering.LufsMeter _lufsMeter = new LufsMetering.LufsMeter();
    /// <summary>
    /// With 4 readings per 400 ms window, 12 readings cover about the last 1.2 s of audio.
    /// </summary>
    private readonly MomentaryLoudnessHistory _loudnessHistory = new MomentaryLoudnessHistory(kAverageLoudnessFrames);

    private const int kReadingsPerBuffer = 4;
    private const int kAverageLoudnessFrames = 12;
    /// <summary>
    /// Created on the first audio callback, because only then is the channel count known; Update
    /// does nothing while it is null.
    /// </summary>
    private MomentaryLoudnessBuffer _buffer;
    private int _channels;
    /// <summary>
    /// Windows copied on the audio thread, waiting for Update to measure them.
    /// </summary>
    private readonly ConcurrentQueue<float[]> _pendingWindows = new ConcurrentQueue<float[]>();

    protected void Start()
    {
        _audioManager.sfxVolume = _initData.userSettingsVolumeOffset;

        if (!_initData.adaptiveSfx) {
            // Disabling also runs OnDisable, which sets the same plain offset again.
            enabled = false;
        }
    }

    protected void OnDisable()
    {
        // The null check guards the case where injection has not filled the manager.
        if (_audioManager != null) {
            _audioManager.sfxVolume = _initData.userSettingsVolumeOffset;
        }
    }

    private void OnAudioFilterRead(float[] data, int channels)
    {
        if (_buffer == null) {
            _channels = channels;
            _buffer = new MomentaryLoudnessBuffer(channels, _initData.frequency, LufsMetering.LufsMeter.kBlockSize, kReadingsPerBuffer); // 400ms duration window, read 4 times per window
        }

        // data is interleaved, so the window holds all channels in sequence and each reading
        // covers the whole window.
        for (int i = 0; i < data.Length; i++) {
            _buffer.AddSample(data[i]);
            if (_buffer.isNextReadingIntervalReady) {
                _pendingWindows.Enqueue((float[]) _buffer.buffer.Clone());
            }
        }
    }

    protected void Update()
    {
        // Until audio has arrived, sfxVolume keeps the plain offset set in Start.
        if (_buffer == null) {
            return;
        }

        while (_pendingWindows.TryDequeue(out float[] window)) {
            // clamp value at _minThreshold to get (hopefully) decent boost curvature
            _loudnessHistory.Add(Math.Max(_minThreshold, _lufsMeter.MomentaryLoudness(window, _channels, _initData.frequency)));
        }
        ApplyLoudness(_loudnessHistory.GetAverageLoudness());
    }

    private void ApplyLoudness(float songLoudness)
    {
        // Example: an average of -14 gives -14 + 10 = -4, plus the offset; the clamp at -16 keeps
        // the result at or above -6 plus the offset.
        _audioManager.sfxVolume = songLoudness + 10f + _initData.userSettingsVolumeOffset;
    }
}
