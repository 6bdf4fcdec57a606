using SoldaTix.Utility;

namespace Dalmelor
{
/// <summary>
/// A customer file viewmodel helper.
/// </summary>
public interface ICustomerFilesViewModelHelper
    {
    /// <summary>
    /// An event handler for when a viewmodel helper has been closed.
    /// </summary>
    event GenericEventHandler Closed;

    /// <summary>
    /// An event handler/broadcaster for when the selected formula has changed.
    /// </summary>
    event GenericEventHandler CustomerFilesSelectedFormulaChanged;

    /// <summary>
    /// An event to fire when expert results should be cleared.
    /// </summary>
    event GenericEventHandler ClearExpertResults;

    /// <summary>
    /// Whether customer files are visible.
    /// </summary>
    /// <value>
    /// <c>true</c> if the customer files menu is visible; otherwise, <c>false</c>.
    /// </value>
    bool CustomerFilesVisible { get; set; }

    /// <summary>
    /// Called when the save formula event for a customer file with
    /// uses a formula from a specific EViewModelHelperSource
    /// </summary>
    /// <param name="source">The EViewModelHelperSource that we want to
    /// deal with to see if saving a formula is possible.</param>
    void OnSaveFormula(EViewModelHelperSource source);
    }
}
