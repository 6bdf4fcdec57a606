using GalsaRio;
using SoldaTix.Paint;
using SoldaTix;

namespace Dalmelor.ManualEntry
{
    /// <summary>
    /// Editor model that loads colorants and delimiters from the data layer for the selected
    /// database.
    /// </summary>
    public class FormulaEditorModel : FormulaEditorModelBase
    {
        private readonly IGalsaRio _galsaRio;
        private IDatabase _database;

        public FormulaEditorModel(IDaoFactory daoFactory, PigmentQuantityComparer pigmentComparer) : base(pigmentComparer)
        {
            _galsaRio = daoFactory.CreateGalsaRio(true);
        }

        public FormulaEditorModel(IDaoFactory daoFactory) : this(daoFactory, new PigmentQuantityComparer())
        {
        }

        public override IDatabase Database
        {
            get
            {
                return _database;
            }
            set
            {
                // Colorants are loaded before the change event so listeners read the new
                // database's list.
                _database = value;
                Colorants = _galsaRio.GetColorantsForDatabase(_database);
                FireSelectedDatabaseChanged();
            }
        }

        /// <summary>
        /// Returns null when no database is set; callers then hide the extra amount columns. The
        /// delimiters come from the database's own kind (formula book, paint database, paint line).
        /// </summary>
        public override IDelimiters GetDelimiters()
        {
            IDelimiters delimiters = null;
            if (_database != null)
            {
                delimiters = _galsaRio.GetDelimiters(_database);
            }
            return delimiters;
        }
    }
}
