/// <summary>
/// Stores the last momentary loudness readings and computes their average at any time.
/// </summary>
public class MomentaryLoudnessHistory
{
    /// <summary>
    /// Circular store of the last length readings; once it wraps, the oldest reading is
    /// overwritten.
    /// </summary>
    private readonly float[] _loudnessValues;
    private int _nextLoudnessIndex;
    private bool _historyFull;

    public MomentaryLoudnessHistory(int length)
    {
        _loudnessValues = new float[length];
    }

    public float GetAverageLoudness()
    {
        float result = 0;
        // Before the first wrap, only the readings written so far count; with none, the result is
        // 0.
        int until = _historyFull ? _loudnessValues.Length : _nextLoudnessIndex;

        for (int i = 0; i < until; i++) {
            // Each term is divided before summing, so the result is the mean. Example: -16 and -12
            // give -14.
            result += (_loudnessValues[i] / until);
        }

        return result;
    }

    public void Add(float momentaryLoudness)
    {
        _loudnessValues[_nextLoudnessIndex] = momentaryLoudness;

        // Advance to next index, wrap around if needed
        _nextLoudnessIndex = (_nextLoudnessIndex + 1) % _loudnessValues.Length;

        // If the next index is 0 that means we have wrapped around and thus have had enough values to fill the buffer once.
        if (_nextLoudnessIndex == 0) {
            _historyFull = true;
        }
    }
}
