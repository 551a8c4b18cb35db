using System;

namespace Assets.flipTheKnife.core.math
{
    internal static class Int32Extensions
    {
        /// <summary>
        /// Rotates the 32 bits left, so bits shifted out at the top come back in at the bottom.
        /// </summary>
        public static int ShiftAndWrap(this int value, int positions = 2)
        {
            // Only the low five bits count, so 33 acts as 1.
            positions &= 31;

            // Reads the same bits as unsigned, so the right shift below fills with zeros instead
            // of the sign bit.
            uint number = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

            // First, save the value of the bits to be "dropped" when the shift occurs.
            uint wrapped = number >> (32 - positions);

            return BitConverter.ToInt32(BitConverter.GetBytes((number << positions) | wrapped), 0);
        }

    }
}
