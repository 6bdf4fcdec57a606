/*
 * Parameterless signature that returns a transaction identifier as a string.
 */
namespace Dalmelor.Tinter
{
    public delegate string GetTransactionId();
}
