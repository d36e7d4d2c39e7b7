/*
 * Measures the loudness of audio in LUFS: one integrated value plus a loudness curve, or one
 * momentary value. Each channel is split out of the interleaved samples and run through two filter
 * stages on Unity's job system. Each channel's mean power is then combined with per-channel gains
 * and converted with -0.691 + 10·log10. The integrated path cuts the signal into overlapping
 * blocks and gates them twice, first at an absolute level and then at a level relative to the
 * loudness of the blocks that passed. Both public methods share the ping-pong buffer fields.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace LufsMetering
{
    /// <summary>
    /// Both analysis methods overwrite the buffer fields, so one call on an instance must finish
    /// before another call starts.
    /// </summary>
    public class LufsMeter
    {
        /// <summary>
        /// Length in seconds of one gating block. IntegratedLoudness reads it into blockTime.
        /// </summary>
        public const float kBlockSize = 0.4f;

        /// <summary>
        /// Filter stages read from this set of buffers and write to the other set. SwapData
        /// exchanges the two sets after each stage, so this field always names the latest filtered
        /// data.
        /// </summary>
        private NativeArray<float>[] _inputDataNative;
        private NativeArray<float>[] _outputDataNative;

        /// <summary>
        /// Gains are indexed by channel position: the first three channels get 1.0 and the next
        /// five get 1.41.
        /// </summary>
        [DoesNotRequireDomainReloadInit]
        private static readonly float[] _channelGains = { 1f, 1f, 1f, 1.41f, 1.41f, 1.41f, 1.41f, 1.41f };
        
        /// <summary>
        /// The buffer holds samples × channels floats, so it takes the whole clip, interleaved,
        /// from offset 0.
        /// </summary>
        public LoudnessData AnalyzeClipLoudness([NotNull] AudioClip clip)
        {
            var data = new float[clip.samples * clip.channels];
            clip.GetData(data, 0);
            return IntegratedLoudness(data, clip.channels, clip.frequency);
        }

        /// <summary>
        /// Returns the gated integrated loudness together with the loudness of each 0.4 s block,
        /// spaced 0.1 s apart.
        /// </summary>
        public LoudnessData IntegratedLoudness([NotNull] float[] interleavedData, int numChannels, int rate)
        {
            // Integer division drops any trailing incomplete frame.
            var numFrames = interleavedData.Length / numChannels;
            var blockTime = kBlockSize;
            var relativeThreshold = -10f; // gamma_r
            var absoluteThreshold = -70f; // gamma_a
            var rmsStepping = 0.1f;
            var rmsWindow = 0.25f;
            // Blocks of 0.4 s advance by 0.1 s, and only blocks that end within the clip count,
            // counted in frames so that a clip on the 0.1 s step keeps its last block.
            // For 10 s at 48000 Hz: (480000 - 19200) / 4800 + 1 = 97 blocks. Clips shorter than one
            // block give no blocks.
            var numBlocks = System.Math.Max(0, (int) System.Math.Floor((numFrames - (double) (blockTime * rate)) / (rmsStepping * rate)) + 1);
            // Each channel keeps one handle, which is replaced at every stage so that the next job
            // depends on it.
            var jobHandles = new JobHandle[numChannels];

            // The TempJob allocations here and below are all disposed before the method returns.
            var sampleInterleavedData = new NativeArray<float>(interleavedData, Allocator.TempJob);
            var inputDataNative = _inputDataNative = new NativeArray<float>[numChannels];
            var outputDataNative = _outputDataNative = new NativeArray<float>[numChannels];
            // split and init data
            for (var ch = 0; ch < numChannels; ch++)
            {
                inputDataNative[ch] = new NativeArray<float>(numFrames, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                outputDataNative[ch] = new NativeArray<float>(numFrames, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            }
            for (var ch = 0; ch < numChannels; ch++)
            {
                var job = SplitAudioJob.Create(sampleInterleavedData, inputDataNative[ch], numChannels, ch);
                // Each channel is split in parallel batches of 64 frames, and no job depends on
                // another.
                jobHandles[ch] = job.Schedule(numFrames, 64);
            }

            // Two filter stages, a high shelf and then a high pass, with coefficients built for
            // the given sample rate. The list order is the order in which the stages run.
            var filterCoefficientsList = new[]
            {
                AudioJobHelpers.GetHighShelfDeManCoefficients(3.99984385397f, 0.70717525f, 1681.97450982f, rate),
                AudioJobHelpers.GetHighPassDeManCoefficients(0.50032704f, 38.13547087f, rate)
            };
            for (var i = 0; i < filterCoefficientsList.Length; i++)
            {
                for (var ch = 0; ch < numChannels; ch++)
                {
                    var job = new FilteringJob(_inputDataNative[ch], _outputDataNative[ch], filterCoefficientsList[i]);
                    // The filter job is chained to the channel's previous handle, so split, shelf
                    // and high pass run in sequence within each channel. Different channels run
                    // independently.
                    jobHandles[ch] = job.Schedule(jobHandles[ch]);
                }
                
                // The swap happens after the jobs have captured their arrays. Stage one reads A
                // and writes B, stage two reads B and writes A, so the final data ends up in
                // _inputDataNative.
                SwapData();
            }

            var rmsOfEachChannel = new float[numChannels][];
            var rmsNative = new NativeArray<float>[numChannels];
            for (var ch = 0; ch < numChannels; ch++)
            {
                rmsNative[ch] = new NativeArray<float>(numBlocks, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            }
            for (var ch = 0; ch < numChannels; ch++)
            {
                var job = new CalculateRmsJob(_inputDataNative[ch], rmsNative[ch], rmsWindow, blockTime, rate);
                // The RMS job runs in parallel over blocks and waits for the channel's last filter
                // stage.
                jobHandles[ch] = job.Schedule(numBlocks, 64, jobHandles[ch]);
            }
            for (var ch = 0; ch < numChannels; ch++)
            {
                // The handle must be completed before the results are copied out and the native
                // buffers are freed.
                jobHandles[ch].Complete();
                rmsOfEachChannel[ch] = rmsNative[ch].ToArray();
                rmsNative[ch].Dispose();
                _inputDataNative[ch].Dispose();
                _outputDataNative[ch].Dispose();
            }
            sampleInterleavedData.Dispose();
            
            var loudness = new float[numBlocks];
            for (var i = 0; i < numBlocks; i++)
            {
                var sum = 0f;

                for (var ch = 0; ch < numChannels; ch++)
                {
                    // The gains are indexed by channel, so more than eight channels runs past the
                    // end of _channelGains.
                    sum += _channelGains[ch] * rmsOfEachChannel[ch][i];
                }
                // If a block's weighted sum is 1, its loudness is -0.691. If the sum is 0, Log10
                // gives negative infinity, so the block fails both gates.
                loudness[i] = -0.691f + 10 * Mathf.Log10(sum);
            }

            var validBlockIndexes = new List<int>();
            
            for (var i = 0; i < numBlocks; i++)
            {
                // The first, absolute gate is inclusive, so a block at exactly -70 passes here.
                // The later gate uses strict comparisons.
                if (loudness[i] >= absoluteThreshold)
                {
                    validBlockIndexes.Add(i);
                }       
            }

            var averagedRms = new float[numChannels];               
            
            for (var ch = 0; ch < numChannels; ch++)
            {
                var sum = 0f;
                for (var j = 0; j < validBlockIndexes.Count; j++)
                {
                    sum += rmsOfEachChannel[ch][validBlockIndexes[j]];
                }
                // If no block passed, this computes 0/0 and gives NaN, which carries through to
                // the result.
                averagedRms[ch] = sum / validBlockIndexes.Count;
            }

            // Zip stops at the shorter sequence, so only as many gains as there are channels are
            // used. For example, a weighted mean of 0.01 gives -0.691 - 20 - 10 = -30.691.
            var relativeLoudnessThreshold = -0.691f + 10 * Mathf.Log10(_channelGains.Zip(averagedRms, (g, z) => g * z).Sum()) + relativeThreshold;
            
            // The second pass gates again over all blocks, against both thresholds, and reuses the
            // list.
            validBlockIndexes.Clear();
            for (var i = 0; i < numBlocks; i++)
            {
                if (loudness[i] > relativeLoudnessThreshold && loudness[i] > absoluteThreshold)
                {
                    validBlockIndexes.Add(i);
                }       
            }
            for (var ch = 0; ch < numChannels; ch++)
            {
                var sum = 0f;
                for (var j = 0; j < validBlockIndexes.Count; j++)
                {
                    sum += rmsOfEachChannel[ch][validBlockIndexes[j]];
                }
                averagedRms[ch] = sum / validBlockIndexes.Count;
            }
            var integratedLoudness = 0f;
            for (var ch = 0; ch < numChannels; ch++)
            {
                integratedLoudness += _channelGains[ch] * averagedRms[ch];
            }
            // The returned data carries the integrated value, the block loudness array and the 0.1
            // s block step.
            return new LoudnessData(-0.691f+ 10 * Mathf.Log10(integratedLoudness), loudness, rmsStepping);
        }

        /// <summary>
        /// Measures the whole buffer as one block, with no gating, using the same split and filter
        /// chain as IntegratedLoudness.
        /// </summary>
        public float MomentaryLoudness([NotNull] float[] interleavedData, int numChannels, int rate)
        {
            var numFrames = interleavedData.Length / numChannels;
            var jobHandles = new JobHandle[numChannels];

            var sampleInterleavedData = new NativeArray<float>(interleavedData, Allocator.TempJob);
            var inputDataNative = _inputDataNative = new NativeArray<float>[numChannels];
            var outputDataNative = _outputDataNative = new NativeArray<float>[numChannels];
            // split and init data
            for (var ch = 0; ch < numChannels; ch++)
            {
                inputDataNative[ch] = new NativeArray<float>(numFrames, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                outputDataNative[ch] = new NativeArray<float>(numFrames, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            }
            for (var ch = 0; ch < numChannels; ch++)
            {
                var job = SplitAudioJob.Create(sampleInterleavedData, inputDataNative[ch], numChannels, ch);
                jobHandles[ch] = job.Schedule(numFrames, 64);
            }

            var filterCoefficientsList = new[]
            {
                AudioJobHelpers.GetHighShelfDeManCoefficients(3.99984385397f, 0.70717525f, 1681.97450982f, rate),
                AudioJobHelpers.GetHighPassDeManCoefficients(0.50032704f, 38.13547087f, rate)
            };
            for (var i = 0; i < filterCoefficientsList.Length; i++)
            {
                for (var ch = 0; ch < numChannels; ch++)
                {
                    var job = new FilteringJob(_inputDataNative[ch], _outputDataNative[ch], filterCoefficientsList[i]);
                    jobHandles[ch] = job.Schedule(jobHandles[ch]);
                }
                
                SwapData();
            }

            var rmsOfEachChannel = new float[numChannels];
            var rmsBlockJobs = new CalculateRmsBlockJob[numChannels];
            for (var i = 0; i < numChannels; i++)
            {
                rmsBlockJobs[i] = CalculateRmsBlockJob.Create(_inputDataNative[i]);
                jobHandles[i] = rmsBlockJobs[i].Schedule(jobHandles[i]);
            }
            for (var i = 0; i < numChannels; i++)
            {
                jobHandles[i].Complete();
                rmsOfEachChannel[i] = rmsBlockJobs[i].outputData;
                
                // The mean of squares is taken over the whole filtered channel here on the main
                // thread. For example, a mean square of 0.5 in one front channel gives about
                // -3.70.
                var length = _inputDataNative[i].Length;
                var sumOfSquares = 0f;
                for (var j = 0; j < length; j++)
                {
                    var x = _inputDataNative[i][j];
                    sumOfSquares += x * x;
                }
                rmsOfEachChannel[i] = sumOfSquares / length;

                // The filtered data has already been read, so both buffer sets can be freed.
                _inputDataNative[i].Dispose();
                _outputDataNative[i].Dispose();
            }

            sampleInterleavedData.Dispose();

            var sum = 0f;
            for (var i = 0; i < numChannels; i++)
            {
                sum += _channelGains[i] * rmsOfEachChannel[i];
            }

            return -0.691f + 10 * Mathf.Log10(sum);
        }
        
        /// <summary>
        /// Only the two array references are exchanged. Jobs that are already scheduled keep the
        /// arrays they were built with.
        /// </summary>
        private void SwapData()
        {
            (_outputDataNative, _inputDataNative) = (_inputDataNative, _outputDataNative);
        }
    }

    /// <summary>
    /// Holds the six coefficients of one filter stage. AudioJobHelpers builds them and FilteringJob
    /// consumes them.
    /// </summary>
    public struct FilterCoefficients
    {
        public float a0;
        public float a1;
        public float a2;

        public float b0;
        public float b1;
        public float b2;
    }
}
