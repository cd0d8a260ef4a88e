// Stand-in for Gamelogic.Extensions.FloatExtensions (Gamelogic Extensions asset): float modulo and sign.
namespace Gamelogic.Extensions
{
    public static class FloatExtensions
    {
        // Mathematical modulo: the result has the sign of the divisor (e.g. -0.25f.Mod(1f) == 0.75f).
        public static float Mod(this float value, float divisor)
        {
            float remainder = value % divisor;
            return remainder != 0f && (remainder < 0f) != (divisor < 0f) ? remainder + divisor : remainder;
        }

        public static int Sign(this float value)
        {
            return value > 0f ? 1 : value < 0f ? -1 : 0;
        }
    }
}
