/*
 * Clamps a double into the range min to max; below min gives min, above max gives max.
 */
using System;

namespace AppClient.Code.Extensions
{
    public static class DoubleExtensions
    {
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
