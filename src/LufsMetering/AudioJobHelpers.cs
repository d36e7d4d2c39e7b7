/*
 * Helpers and Burst jobs for loudness metering. They compute biquad filter coefficients, split
 * interleaved audio into one channel, run a biquad over a channel, and take mean squares over
 * whole blocks or over gated, overlapping windows. Each job works on NativeArrays that the caller
 * allocates, sizes and schedules.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace LufsMetering
{
    public static class AudioJobHelpers
    {
        public static FilterCoefficients GetHighShelfDeManCoefficients(float gain, float quality, float frequency, float rate)
        {
            // Pre-warped bilinear transform: k = tan(pi * f / rate) maps the analog corner
            // frequency to the sample rate.
            float k = Mathf.Tan(Mathf.PI * frequency / rate);
            // Converts the gain from dB to a linear factor.
            float vh = Mathf.Pow(10, gain / 20.0f);
            float vb = Mathf.Pow(vh, 0.49966678f);

            float divider = 1 + k / quality + k * k;

            // All terms except a0 are divided by divider, and FilteringJob never reads a0.
            // Example: gain 0 gives vh = vb = 1, so the b terms equal the a terms and the filter
            // passes its input unchanged.
            return new FilterCoefficients {
                a0 = divider,
                a1 = 2.0f * (k * k - 1) / divider,
                a2 = (1 - k / quality + k * k) / divider,

                b0 = (vh + vb * k / quality + k * k) / divider,
                b1 = 2.0f * (k * k - vh) / divider,
                b2 = (vh - vb * k / quality + k * k) / divider
            };
        }

        public static FilterCoefficients GetHighPassDeManCoefficients(float quality, float frequency, float rate)
        {
            float K = Mathf.Tan(Mathf.PI * frequency / rate);

            // Only the feedback terms are normalized; the feed-forward terms 1, -2, 1 are fixed.
            // As the frequency approaches 0, K approaches 0, so a1 approaches -2 and a2 approaches
            // 1.
            return new FilterCoefficients {
                a0 = 1.0f,
                a1 = 2.0f * (K * K - 1) / (1 + K / quality + K * K),
                a2 = (1 - K / quality + K * K) / (1 + K / quality + K * K),

                b0 = 1.0f,
                b1 = -2.0f,
                b2 = 1
            };
        }
    }

    [BurstCompile]
    internal struct CalculateRmsJob : IJobParallelFor
    {
        [ReadOnly] public NativeArray<float> inputData;
        [WriteOnly] public NativeArray<float> outputData;
        [ReadOnly] public float step;
        [ReadOnly] public float timeGate;
        [ReadOnly] public int rate;

        public CalculateRmsJob(NativeArray<float> inputData, NativeArray<float> outputData, float step, float timeGate, int rate)
        {
            this.inputData = inputData;
            this.outputData = outputData;
            this.step = step;
            this.timeGate = timeGate;
            this.rate = rate;
        }

        public void Execute(int index)
        {
            // Window index covers timeGate seconds, starting at index * step gates. Example:
            // timeGate 0.4, step 0.25, rate 48000, index 2 gives start 9600 and end 28800. The
            // caller must keep end within inputData.
            int start = (int) math.round((double) timeGate * (index * step) * rate);
            int end = (int) math.round((double) timeGate * ((index * step) + 1) * rate);
            float sum = 0;

            for (int i = start; i < end; i++) {
                sum += math.pow(inputData[i], 2);
            }
            // Gives the mean of squares over the gate, with no square root taken.
            outputData[index] = ((1.0f / (timeGate * rate)) * sum);
        }
    }

    [BurstCompile]
    internal struct CalculateRmsBlockJob : IJob
    {
        [ReadOnly] public NativeArray<float> inputData;
        [WriteOnly] public float outputData;

        public static CalculateRmsBlockJob Create(NativeArray<float> inputData)
        {
            return new CalculateRmsBlockJob {
                inputData = inputData
            };
        }

        public void Execute()
        {
            float sum = 0;
            for (int i = 0; i < inputData.Length; i++) {
                sum += math.pow(inputData[i], 2);
            }
            // An empty inputData gives 0 / 0, which is NaN.
            outputData = sum / inputData.Length;
        }
    }
    
    [BurstCompile]
    internal struct SplitAudioJob : IJobParallelFor
    {
        [WriteOnly] public NativeArray<float> channelData;
        [ReadOnly] public NativeArray<float> interleavedData;
        [ReadOnly] public int numChannels;
        [ReadOnly] public int channel;

        public static SplitAudioJob Create(
            NativeArray<float> interleavedData,
            NativeArray<float> channelData,
            int numChannels,
            int channel)
        {
            return new SplitAudioJob {
                interleavedData = interleavedData,
                channelData = channelData,
                numChannels = numChannels,
                channel = channel
            };
        }

        public void Execute(int i)
        {
            // Example: with 2 channels, channel 1 and i = 3, this reads interleaved index 7;
            // channelData can hold at most interleaved length / channels samples.
            channelData[i] = interleavedData[(i * numChannels) + channel];
        }
    }

    [BurstCompile]
    internal struct FilteringJob : IJob
    {
        [ReadOnly] public NativeArray<float> inputData;
        [ReadOnly] public FilterCoefficients coefficients;
        /// <summary>
        /// Not marked read-only, because earlier outputs are read back as feedback.
        /// </summary>
        public NativeArray<float> outputData;

        public FilteringJob(NativeArray<float> inputData, NativeArray<float> outputData, FilterCoefficients coefficients)
        {
            this.inputData = inputData;
            this.outputData = outputData;
            this.coefficients = coefficients;
        }

        public void Execute()
        {
            outputData[0] = coefficients.b0 * inputData[0];
            outputData[1] = coefficients.b0 * inputData[1] + coefficients.b1 * inputData[0] - coefficients.a1 * outputData[0];
            for (int i = 2; i < inputData.Length; i++) {
                float thisValue = coefficients.b0 * inputData[i];
                thisValue += coefficients.b1 * inputData[i - 1] - coefficients.a1 * outputData[i - 1];
                thisValue += coefficients.b2 * inputData[i - 2] - coefficients.a2 * outputData[i - 2];
                outputData[i] = thisValue;
            }
        }
    }
}
