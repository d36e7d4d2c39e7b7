/*
 * The project's start. It plays a WAV file through the project's classes and does the engine's
 * part and no more: it makes the AudioClip, binds the AudioManager and the InitData as the game's
 * installer does, and sends the engine's messages by name: Start, then OnAudioFilterRead (the audio
 * thread) and Update (the frame loop) for each block of 1024 frames, and at the end it disables
 * the component.
 * Usage: dotnet run --project example -- <clip.wav> [volumeOffset] [adaptiveSfx]
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using LufsMetering;
using NAudio.Wave;
using UnityEngine;
using Zenject;

if (args.Length < 1) {
    Console.WriteLine("usage: dotnet run --project example -- <clip.wav> [volumeOffset] [adaptiveSfx]");
    return 1;
}
float volumeOffset = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 0f;
bool adaptiveSfx = args.Length <= 2 || bool.Parse(args[2]);

// Read the file into interleaved floats and import it as a clip.
var samples = new List<float>();
AudioClip clip;
using (var reader = new WaveFileReader(args[0])) {
    ISampleProvider provider = reader.ToSampleProvider();
    int channels = provider.WaveFormat.Channels;
    var chunk = new float[1024 * channels];
    int read;
    while ((read = provider.Read(chunk)) > 0) {
        samples.AddRange(chunk.AsSpan(0, read));
    }
    clip = AudioClip.Create(Path.GetFileNameWithoutExtension(args[0]), samples.Count / channels, channels, provider.WaveFormat.SampleRate, false);
    clip.SetData(samples.ToArray(), 0);
}

LoudnessData loudness = new LufsMeter().AnalyzeClipLoudness(clip);
Console.WriteLine($"integrated loudness: {loudness.lufs:F2} LUFS, {loudness.momentaryValues.Length} momentary values, blockDuration {loudness.blockDuration} s");

var audioManager = new AudioManager();
var container = new DiContainer();
container.BindInstance(audioManager);
container.BindInstance(new AdaptiveSfxVolume.InitData(volumeOffset, adaptiveSfx, clip.frequency));
var component = new AdaptiveSfxVolume();
container.Inject(component);
Send("Start");

const int kBlockFrames = 1024;
for (int frame = 0, second = 1; frame < clip.samples && component.enabled; frame += kBlockFrames) {
    var block = new float[Math.Min(kBlockFrames, clip.samples - frame) * clip.channels];
    clip.GetData(block, frame);
    Send("OnAudioFilterRead", block, clip.channels);
    Send("Update");
    if (frame + block.Length / clip.channels >= second * clip.frequency) {
        Console.WriteLine($"{second} s: sfxVolume {audioManager.sfxVolume:F2}");
        second++;
    }
}

component.enabled = false;
Console.WriteLine($"disabled: sfxVolume {audioManager.sfxVolume:F2}");
return 0;

// The engine's messages are private, so they are sent by name.
void Send(string message, params object[] arguments) =>
    typeof(AdaptiveSfxVolume).GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(component, arguments);
