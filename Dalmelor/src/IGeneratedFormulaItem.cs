using System.Collections.Generic;
using System.Windows;
using SoldaTix;

namespace Dalmelor
{
/// <summary>
/// Interface used to support the fact that someone only wants
/// one generated formula, but they have multiple but are virtually
/// and UI just the same.
///
/// EGeneratedFormulaType says where the formula came from, should, and will
/// be used to help with printing, and viewing in the UI.
/// </summary>
public interface IGeneratedFormulaItem
    {
    /// <summary>
    /// DeltaE associated with that formula.
    /// </summary>
    double DeltaE { get; set; }

    /// <summary>
    /// A formatter DeltaE for the UI.
    /// </summary>
    string FormattedDeltaE { get; }

    /// <summary>
    /// The fomula description which is a list of name and percent
    /// </summary>
    string FormulaDescription { get; }

    /// <summary>
    /// Visibility of the correction's check mark icon.
    /// </summary>
    bool CorrectionIconVisible { get; }

    /// <summary>
    /// Visibility of the formulate's pencil icon.
    /// </summary>
    bool FormulatedIconVisible { get; }

    /// <summary>
    /// Visibility of the lookup's magnifying glasses icon.
    /// </summary>
    bool LookupIconVisible { get; }

    /// <summary>
    /// Visibility of the edited's edit's icon.
    /// </summary>
    bool EditedIconVisible { get; }

    /// <summary>
    /// The list of pigment names and quantities used in the formula.
    /// </summary>
    List<IPigment> PigmentQuantityList { get; set; }

    /// <summary>
    /// The original list of pigment names and quantities used in the formula.
    /// </summary>
    List<IPigmentQuantity> OriginalPigmentQuantityList { get; set; }

    /// <summary>
    /// Whether the fomula is a readymix.
    /// </summary>
    bool IsReadyMix { get; }

    /// <summary>
    /// A messsage to indicate this formula may not be preparable.
    /// </summary>
    string PopupMessage { get; }

    /// <summary>
    /// Whether the deltaE is undesirable.
    /// </summary>
    bool IsDeltaEVisible { get; }

    /// <summary>
    /// Gets or sets the generated formula type. View is UI based it will
    /// inform the color of the button.  EGeneratedFormulaType will indicate
    /// the formulas origin.
    /// </summary>
    /// <value>
    /// The type of the generated formula.
    /// </value>
    EGeneratedFormulaType GeneratedFormulaType { get; set; }

    /// <summary>
    /// Simply resets the GeneratedFormulaType to its original type.
    /// </summary>
    void RestoreOriginalGeneratedFormulaType();

    /// <summary>
    /// Gets a value indicating whether the formula cost visible.
    /// </summary>
    /// <value>
    /// <c>true</c> if the formula cost visible; otherwise, <c>false</c>.
    /// </value>
    bool IsFormulaCostVisible { get; }

    /// <summary>
    /// The formula cost.
    /// </summary>
    string FormulaCost { get; set; }
    }
}
