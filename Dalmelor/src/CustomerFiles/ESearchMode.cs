/*
 * Selects whether a customer files search targets customers or formulas.
 */
namespace Dalmelor.CustomerFiles
{
public enum ESearchMode
    {
    Customer,
    Formula
    }
}
