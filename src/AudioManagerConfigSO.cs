/*
 * Serialized asset that exposes, read-only, an audio mixer, a spatializer plugin latency (default
 * 0.035) and an sfx volume offset for the spatializer (default -2.5).
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManagerConfigSO : PersistentScriptableObject
{
    public AudioMixer audioMixer => _audioMixer;
    public float spatializerPluginLatency => _spatializerPluginLatency;
    public float spatializerSfxVolumeOffset => _spatializerSfxVolumeOffset;

    [SerializeField]
    private AudioMixer _audioMixer;
    [SerializeField]
    private float _spatializerPluginLatency = 0.035f;
    [SerializeField]
    private float _spatializerSfxVolumeOffset = -2.5f;
}
