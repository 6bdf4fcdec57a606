using System.Collections.Generic;
using SoldaTix.Utility;

namespace Dalmelor.Correction
{
/// <summary>
/// A model for the correction viewmodel
/// </summary>
public interface ICorrectionModel
    {
    /// <summary>
    /// A broadcast event to reload the view.
    /// </summary>
    event GenericEventHandler Reload;

    /// <summary>
    /// A broadcast event to refresh the view.
    /// </summary>
    event GenericEventHandler RefreshView;

    /// <summary>
    /// A broadcast event indicating a correction measurement completed
    /// successfully.
    /// </summary>
    event GenericEventHandler MeasurementCompleted;

    /// <summary>
    /// Determines whether has all measurement data.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if has all measurement data; otherwise, <c>false</c>.
    /// </returns>
    bool HasAllMeasurementData();

    /// <summary>
    /// Gets a value indicating whether a formula is selected.
    /// </summary>
    bool FormulaSelected { get; }

    /// <summary>
    /// Gets or sets the index of the current category
    /// </summary>
    int CurrentCategoryIndex { get; set; }

    /// <summary>
    /// Sets a value indicating whether the formula results are visible.
    /// </summary>
    bool FormulaResultsVisible { set; }

    /// <summary>
    /// Gets a value indicating whether the customer file formula is selected.
    /// </summary>
    bool CustomerFileFormulaSelected { get; }

    /// <summary>
    /// Increments the index of the current category
    /// </summary>
    void IncrementCurrentCategoryIndex();

    /// <summary>
    /// Advances the current category to the last category if possible
    /// </summary>
    /// <returns>true if the current category is the last category, otherwise false</returns>
    bool AdvanceToFinalCategoryIfPossible();

    /// <summary>
    /// resets the current category to the last category that was incremented
    /// to or last category if this was not set.
    /// </summary>
    void ResetToLastValidCategoryIndex();

    /// <summary>
    /// Clears the selections for all categories
    /// </summary>
    void ClearSelections();

    /// <summary>
    /// gets the list of choice strings for a given category
    /// </summary>
    /// <param name="categoryIndex">the index of the category</param>
    /// <returns>the list of choice strings to be used as labels for the buttons</returns>
    List<string> GetChoicesForCategory(int categoryIndex);

    /// <summary>
    /// gets the selected choice for a given category
    /// </summary>
    /// <param name="categoryIndex">the index of the category</param>
    /// <returns>the choice selection string for the selected option in the category</returns>
    string GetSelectedChoiceForCategory(int categoryIndex);

    /// <summary>
    /// sets the selected choice for a given category
    /// </summary>
    /// <param name="categoryIndex">the index of the category</param>
    /// <param name="selectedOption">the selection that was made by the user</param>
    void SetSelectedChoiceForCategory(int categoryIndex, string selectedOption);

    /// <summary>
    /// Generates the correction formulas from the current selections
    /// </summary>
    void GenerateFormulas();

    /// <summary>
    /// Updates the current generated formula item with the new selections
    /// </summary>
    void UpdatedGeneratedFormulaItemDisplay();

    /// <summary>
    /// Gets the available categories to display as buttons.
    /// </summary>
    /// <returns>collection of localized strings ready to be used in buttons</returns>
    IList<string> GetAvailableCategories();

    /// <summary>
    /// Gets the Title for the category
    /// </summary>
    /// <param name="categoryIndex">the index of the category</param>
    /// <returns>the title of the category</returns>
    string GetTitleForCategory(int categoryIndex);

    /// <summary>
    /// Gets the instructions for a category
    /// </summary>
    /// <param name="categoryIndex">the index of the category</param>
    /// <returns>the instructions for the category</returns>
    string GetInstructionsForCategory(int categoryIndex);

    /// <summary>
    /// Determines whether the current selected category is the last category
    /// </summary>
    /// <returns>true if the current category is the last category, otherwise false</returns>
    bool IsLastCategory();

    /// <summary>
    /// Resets the generated formula information.
    /// </summary>
    void ResetGeneratedFormulaInformation();
    }
}
