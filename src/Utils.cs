using System;

namespace soldavex.ValheimMods
{
    public static class Utils
    {
        /// <summary>
        /// Keeps value within min and max.
        /// </summary>
        public static int Guardrails(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
