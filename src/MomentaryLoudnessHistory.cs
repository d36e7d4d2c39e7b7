/// <summary>
/// Stores loudness-related values as wel as computes average its average momentaryLoudness loudness within its memory togget at any time.
/// </summary>
public class MomentaryLoudnessHistory
{
    /// <summary>
    /// Circular store of the last length readings; once it wraps, the oldest reading is
    /// overwritten.
    /// </summary>
    private readonly float[] _rmsValues;
    private int _nextRmsIndex;
    private bool _historyFull;

    public MomentaryLoudnessHistory(int length)
    {
        _rmsValues = new float[length];
    }

    public float GetAverageLoudness()
    {
        float result = 0;
        // Before the first wrap, only the readings written so far count; with none, the result is
        // 0.
        int until = _historyFull ? _rmsValues.Length : _nextRmsIndex;

        for (int i = 0; i < until; i++) {
            // Each term is divided before summing, so the result is the mean. Example: -16 and -12
            // give -14.
            result += (_rmsValues[i] / until);
        }

        return result;
    }

    public void Add(float momentaryLoudness)
    {
        _rmsValues[_nextRmsIndex] = momentaryLoudness;

        // Advance to next index, wrap around if needed
        _nextRmsIndex = (_nextRmsIndex + 1) % _rmsValues.Length;

        // If the next index is 0 that means we have wrapped around and thus have had enough values to fill the buffer once.
        if (_nextRmsIndex == 0) {
            _historyFull = true;
        }
    }
}
