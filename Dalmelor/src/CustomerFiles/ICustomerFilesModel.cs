/*
 * Contract for the customer files screen: contact fields of the current customer, details of the
 * selected formula, and calls to find, save, select, correct and delete customers, formulas and
 * formula codes. Settable properties carry the fields being edited, and HasCustomerInfoChanged and
 * HasFormulaInfoChanged report changes to each group. Events announce reloads, formula changes and
 * changes to the selected formula. The interface also extends the navigation-mode initializer and
 * database contracts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Dalmelor.CustomerFiles;
using Dalmelor.Formula;
using Dalmelor.Navigation;
using SoldaTix;
using SoldaTix.Formulation;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;

namespace Dalmelor.CustomerFiles
{
    public interface ICustomerFilesModel : INavigationModeInitializer, IDatabase
    {
        string LastName { get; set; }
        string FirstName { get; set; }
        string PhoneNumber { get; set; }
        string CityStateZip { get; set; }
        string StreetAddress { get; set; }
        string EmailAddress { get; set; }
        bool IsContractor { get; set; }

        string JobDescription { get; set; }
        string ColorDescription { get; set; }
        DateTime FormulaDate { get; set; }
        string FormulaCode { get; set; }
        string Notes { get; set; }

        /// <summary>
        /// The sort order for formula lists is kept as a string, and this contract fixes no set of
        /// allowed values.
        /// </summary>
        string FormulaSortOrder { get; set; }

        CustomerFormulaItem SelectedFormulaItem { get; }

        ReflectanceSet SelectedFormulaReflectanceSet { get; }
        Color SelectedFormulaColor { get; }

        string ColorantFile { get; }
        ISelectedFormula SelectedFormula { get; }

        bool HasCustomerInfoChanged { get; }

        IFormulaColorItem FormulaColorItem { get; }

        bool DoesFormulaHaveReflectance { get; }
        bool DoesFormulaGeometryMatch { get; }
        EMelbezaIlluminant Illuminant { get; }

        bool HasFormulaInfoChanged { get; }
        Guid SelectedCustomerID { get; set; }

        event GenericEventHandler Reload;

        bool HasFormulaDateTime();
        ICustomer SaveNewCustomer(String firstName, String lastName, String phoneNumber);
        /// <summary>
        /// The flag marks a request made after a save that needs a reload.
        /// </summary>
        List<CustomerFormulaItem> GetFormulaItemsForCustomer(bool reloadNeededAfterSave);

        event FormulaChangedHandler FormulaChanged;
        event CustomerFilesIDsChanged FormulaCustomerDaoDetailsChanged;
        event GenericEventHandler CustomerFilesSelectedFormulaChanged;

        IList<ICustomer> FindCustomers(String firstName, String lastName, String phoneNumber);
        IList<FormulaCodeSearchResult> FindMatchingFormulaCodes(string formulaCode);

        void SaveAllCustomerAndFormulaInformation();
        void SaveCustomerInformation();
        void AddCurrentFormulaToCurrentCustomer();
        /// <summary>
        /// Takes the same generated item type that the correction model's Correct method returns.
        /// </summary>
        void AddGeneratedFormulaItemToCustomer(IGeneratedFormulaItem generatedFormulaItem);
        void DeleteCurrentFormula();
        void LoadCustomerInformationFromDatasource();

        void OnCloseCustomerFiles();
        void ClearFormulaView();
        void SetSelectedFormulaItem(CustomerFormulaItem formula);
        /// <summary>
        /// The flag chooses whether selecting the customer also loads a formula to display.
        /// </summary>
        void SetSelectedFilteredCustomer(ICustomer customer, bool loadFormulaToDisplay);
        void SetSelectedFormulaCode(FormulaCodeSearchResult formulaCode);
        void UpdateFormulaToDatabase(IFormulaColorItem formulaColorItem);
        void DeleteFormulaCode(FormulaCodeSearchResult selectedFormulaCode);
        bool IsDuplicateFormulaCode();

        /// <summary>
        /// Correction and editing permissions are checked by method, separately from the
        /// IsSelectedFormulaCorrectable property.
        /// </summary>
        bool IsCorrectionAllowed();
        bool IsEditFormulaAllowed();
        void UpdateFormulaToEdited(IFormulaColorItem formulaColorItem);

        bool IsSelectedFormulaCorrectable { get; }
        void CheckForReturnToHome();
        void OnCustomerFilesFormulaChanged();

        /// <summary>
        /// A settable callback the model can use to reset the formula view's can size.
        /// </summary>
        Action ResetFormulaViewCanSize { get; set; }
    }
}
