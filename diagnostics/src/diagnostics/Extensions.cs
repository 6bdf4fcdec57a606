/*
 * Tests whether a value equals any listed argument, via Contains.
 */
using System.Linq;

namespace diagnostics
{
    public static class Extensions
    {
        public static bool In<T>(this T thing, params T[] things)
        {
            return things.Contains(thing);
        }
    }
}
