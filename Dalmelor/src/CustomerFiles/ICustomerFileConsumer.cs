using SoldaTix;

namespace Dalmelor.CustomerFiles
{
/// <summary>
/// This is the single entry point for loading a customer file through its formula item.
/// </summary>
public interface ICustomerFileConsumer
    {
    /// <summary>
    /// Load a customer file using formula.
    /// </summary>
    /// <param name="customerFileFormulaColorItem">The IFormulaColorItem for that customer
    /// file and formula.</param>
    void LoadCustomerFile(IFormulaColorItem customerFileFormulaColorItem);
    }
}
