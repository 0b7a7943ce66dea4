/*
 * Shares one Random made by the static constructor; Next(max) returns 0 to max − 1 from it.
 */
using System;

namespace HandsfreeSms
{
    public static class RandomEx
    {
        static RandomEx()
        {
            Random = new Random();
        }
        public static Random Random
        {
            get; set;
        }

        public static int Next(int max)
        {
            return Random.Next(max);
        }
    }
}
