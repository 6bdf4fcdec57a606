/*
 * Chooses and caches a formulator for each kind of database. The 903 formulator is built eagerly
 * in the constructor. The 703 formulator is rebuilt whenever the base selection method on the 903
 * settings changes. An older formulator serves every other database. GetFormulatorForDatabase
 * dispatches first on the database type and then on whether the database is of part 703.
 * UpdateFormulationSettings replaces the 903 settings object and pushes it into the existing 903
 * formulator. The 703 formulator reads its base selection method from those settings, so the next
 * 703 request after an update may rebuild it.
 */
using ColorLibWrapper;
using Formulation.Formulation703;
using Formulation.FensaRel;
using EvreRo.Formulation;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using GalsaRio;
using Formulator = EvreRo.Formulation.Formulator;

namespace Formulation
{
    public class FormulatorFactory
    {
        private readonly DaoFactory _daoFactory;
        private IGMFormulationSettings _formulationSettings903;

        private IFormulator _oldFormulator;
        private Formulator903 _formulator903;
        private readonly IFormulationSettings _formulationSettings703;
        private readonly IForm32Engine _form32Engine;
        private Formulator703 _formulator703;
        /// <summary>
        /// Remembers the base selection method the cached 703 formulator was built with, so a later
        /// change can be detected.
        /// </summary>
        private EBaseSelectionMethod _oldBaseSelectionMethod;

        //protected for mocking only
        protected FormulatorFactory(){}

        public FormulatorFactory(DaoFactory daoFactory, IGMFormulationSettings formulationSettings903, IFormulationSettings formulationSettings703, IForm32Engine form32Engine)
        {
            _daoFactory = daoFactory;
            _formulationSettings903 = formulationSettings903;
            _formulationSettings703 = formulationSettings703;
            _form32Engine = form32Engine;
            //create a formulator
            _formulator903 = new Formulator903(_daoFactory.CreatePaintDatabaseDao903(), _formulationSettings903,
                                                new ColorLib());
        }

        /// <summary>
        /// Return a correct formulator for the given database.
        /// </summary>
        /// <param name="database"></param>
        /// <returns>the formulator appropriate for the given database</returns>
        public virtual IFormulator GetFormulatorForDatabase(IDatabase database)
        {
            // The 903 type test runs first, so a 903 database never reaches the part test.
            if (database.Type == EDatabaseType.DATABASE_TYPE_903)
                return GetFormulator903();
            if (database.IsDatabaseTypeOfPart("703"))
                return GetFormulator703();

            return GetOldFormulator();
        }

        public virtual void UpdateFormulationSettings(IGMFormulationSettings newSettings)
        {
            _formulationSettings903 = newSettings;

            // The 903 formulator is updated in place rather than rebuilt, so callers holding it
            // see the new settings.
            _formulator903.UpdateFormulationSettings(_formulationSettings903);
        }

        private IFormulator GetFormulator903()
        {
            // Builds the formulator only when the field is null; normally the constructor has
            // already built it.
            return _formulator903 ?? (_formulator903 =
                       new Formulator903(_daoFactory.CreatePaintDatabaseDao903(), _formulationSettings903,
                                         new ColorLib()));
        }

        private IFormulator GetFormulator703()
        {
            // The cached instance is reused only while the settings' method matches the one
            // captured at build time. After a switch, a new Formulator703 is built with a fresh
            // DAO, sorter and can size factory.
            if (_formulator703 != null && _oldBaseSelectionMethod == _formulationSettings903.BaseSelectionMethod)
            {
                return _formulator703;
            }

            // The method is captured before building, so the next call compares against the exact
            // value this formulator received.
            _oldBaseSelectionMethod = _formulationSettings903.BaseSelectionMethod;
            return _formulator703 =
                    new Formulator703(_form32Engine, _formulationSettings703,
                                      _daoFactory.CreatePaintDatabaseDao(), new ColorCombinationsSorter(),
                                      new CanSizeIniFactory(), _formulationSettings903.BaseSelectionMethod);
        }

        /// <summary>
        /// The settings are passed on as the IBaseSelectionMethod they implement. The old
        /// formulator is cached once and is never rebuilt on a settings change.
        /// </summary>
        public IFormulator GetOldFormulator()
        {
            return _oldFormulator ?? (_oldFormulator = new Formulator(_daoFactory.CreatePaintDatabaseDao(),
                                                                      _daoFactory.CreatePaintDatabaseDao803(),
                                                                      _formulationSettings903));
        }
    }
}
