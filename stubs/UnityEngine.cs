/*
 * Stand-in for the parts of the Unity engine's API (UnityEngine) that the project calls. It is not
 * the engine: it only lets the scripts run outside it.
 */
using System;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        private bool _enabled = true;

        /// <summary>
        /// As in the engine, disabling an enabled component calls its own OnDisable.
        /// </summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                bool wasEnabled = _enabled;
                _enabled = value;
                if (wasEnabled && !value) {
                    GetType().GetMethod("OnDisable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
                }
            }
        }
    }

    public class ScriptableObject
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// Holds its samples in memory, interleaved by channel.
    /// </summary>
    public sealed class AudioClip
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        private float[] _data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip {
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int offset = offsetSamples * channels;
            Array.Copy(_data, offset, data, 0, Math.Min(data.Length, _data.Length - offset));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int offset = offsetSamples * channels;
            Array.Copy(data, 0, _data, offset, Math.Min(data.Length, _data.Length - offset));
            return true;
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Tan(float f) => MathF.Tan(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Log10(float f) => MathF.Log10(f);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer
    {
    }
}
