/// <summary>
/// Ring buffer of interleaved samples sized for one window across all channels. A reading is due
/// each time the write index reaches a multiple of buffer length divided by readingsPerBuffer.
/// </summary>
public class MomentaryLoudnessBuffer
{
    public bool isNextReadingIntervalReady => nextDataIndex % _readingInterval == 0;
    public float[] buffer => _buffer;

    public int nextDataIndex;

    private readonly float[] _buffer;
    private readonly int _readingInterval;

    public MomentaryLoudnessBuffer(int numChannels, int sampleFrequency, float momentaryWindowDuration, int readingsPerBuffer)
    {
        // Example: 48000 Hz, 0.4 s, 2 channels gives 38400 floats and a reading every 9600
        // samples, which is every 100 ms.
        int bufferLength = (int) (sampleFrequency * momentaryWindowDuration * numChannels);
        _buffer = new float[bufferLength];
        _readingInterval = buffer.Length / readingsPerBuffer;
    }

    public void AddSample(float data)
    {
        buffer[nextDataIndex] = data;
        nextDataIndex = (nextDataIndex + 1) % buffer.Length;
    }
}
