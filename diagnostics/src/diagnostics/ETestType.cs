/*
 * Three test categories; having no explicit values, they number 0, 1 and 2.
 */
namespace diagnostics
{
    public enum ETestType
    {
        Diagnostics,
        Analytics,
        SelfTest
    }
}
