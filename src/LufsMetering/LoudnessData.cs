/*
 * Immutable result holding a loudness value, the momentary values and the block duration; the
 * array is stored by reference.
 */
namespace LufsMetering
{
    public readonly struct LoudnessData
    {
        public readonly float lufs;
        public readonly float blockDuration;
        public readonly float[] momentaryValues;

        public LoudnessData(float lufs, float[] momentaryValues, float blockDuration)
        {
            this.lufs = lufs;
            this.momentaryValues = momentaryValues;
            this.blockDuration = blockDuration;
        }
    }
}
