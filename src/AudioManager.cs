/// <summary>
/// Holds the game's sound-effect volume, which AdaptiveSfxVolume sets.
/// </summary>
public class AudioManager
{
    public float sfxVolume;
}
