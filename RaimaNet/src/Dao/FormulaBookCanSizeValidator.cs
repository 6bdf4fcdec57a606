/*
 * Allows a can index when flags are zero or its bit is set.
 */
namespace RaimaNet.Dao
{
    public static class FormulaBookCanSizeValidator
    {
        public static bool IsCanSizeAllowed(int canIndex, short misFlags)
        {
            return misFlags == 0 || ((misFlags >> canIndex) & 1) == 1;
        }
    }
}
