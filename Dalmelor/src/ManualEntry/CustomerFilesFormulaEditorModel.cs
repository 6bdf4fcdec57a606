/*
 * Formula editor model whose colorant list follows the assigned database. When the database is a
 * customer-files model, colorants come from that model; otherwise they come from the injected
 * IGalsaRio. Delimiters come only from a customer-files model's selected formula.
 */
using System.Collections.Generic;
using SoldaTix;
using Dalmelor.CustomerFiles;
using GalsaRio;

namespace Dalmelor.ManualEntry
{
    public class CustomerFilesFormulaEditorModel : FormulaEditorModelBase
    {
        private readonly IGalsaRio _galsaRio;
        private IDatabase _database;

        public CustomerFilesFormulaEditorModel(PigmentQuantityComparer pigmentComparer, IGalsaRio galsaRio)
                : base(pigmentComparer)
        {
            _galsaRio = galsaRio;
        }

        public override IDatabase Database
        {
            get { return _database; }
            // Order matters here: the colorants and the installed flag are refreshed before
            // SelectedDatabaseChanged fires, so handlers read the new database's state.
            set
            {
                _database = value;
                Colorants = LoadColorants();
                IsPigmentDatabaseInstalled = _database.IsDatabaseInstalled;
                FireSelectedDatabaseChanged();
            }
        }

        private List<IColorant> LoadColorants()
        {
            var customerFilesModel = _database as CustomerFilesModel;
            var colorants = (customerFilesModel != null) ? customerFilesModel.Colorants : _galsaRio.GetColorantsForDatabase(_database);
            // Ordinal comparison sorts by character code, so for example "B2" comes before "a1".
            colorants.Sort((a, b) => string.CompareOrdinal(a.ID, b.ID));
            return colorants;
        }

        public override IDelimiters GetDelimiters()
        {
            var customerFilesModel = _database as CustomerFilesModel;
            // Any other kind of database yields null delimiters.
            return customerFilesModel != null ? customerFilesModel.SelectedFormula.DisplayedFormulaColorItem.Delimiters : null;
        }
    }
}
