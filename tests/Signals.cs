using System;
using System.Linq;

internal static class Signals
{
    /// <summary>
    /// Interleaved sine with the given peak level in dBFS, the same in every channel; negative
    /// infinity gives silence.
    /// </summary>
    public static float[] Tone(double seconds, double dbfs, int channels = 2, double hz = 997, int rate = 48000)
    {
        int frames = (int) Math.Round(seconds * rate);
        double amplitude = Math.Pow(10, dbfs / 20);
        var data = new float[frames * channels];
        for (int i = 0; i < data.Length; i++) {
            data[i] = (float) (amplitude * Math.Sin(2 * Math.PI * hz * (i / channels) / rate));
        }
        return data;
    }

    public static float[] Concat(params float[][] parts) => parts.SelectMany(part => part).ToArray();
}
