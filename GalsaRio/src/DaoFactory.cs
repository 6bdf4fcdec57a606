/*
 * Builds the data-access objects the application uses, choosing Raima or SQL Server
 * implementations from the formula book schema fixed at construction. Most Create methods keep the
 * first object they build in a field and return it on later calls. CreatePaintLineDatabaseDao and
 * CreateCustomerFilesDao build a new object on every call, and the 803 DAO sits behind a Lazy.
 * Every SQL DAO shares the single installed-databases DAO, and the Raima DAOs share one RaimaDao.
 * CreateGalsaRio bundles the cached DAOs into a GalsaRio and passes the factory itself along.
 */
using System;
using System.Collections.Specialized;

using RaimaNet.Dao;

using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.Paint;
using SoldaTix.ProductNames;
using SoldaTix.Utility;

using GalsaRio.CustomerFiles;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;

using EvreRo.Dao;

namespace GalsaRio
{
    public class DaoFactory : IDaoFactory
    {

        #region Private Member Variables

        private readonly IFandeckColorFactory _fandeckColorFactory;
        private readonly IFormulaRoundingSettings _formulaRoundingSettings;

        /// <summary>
        /// Cache fields: each starts null and is filled by the first call to its Create method.
        /// </summary>
        private IRaimaDao          _raimaDao;
        private IFormulaBookDao    _formulaBookSqlDao;
        private IFormulaBookDaoRaima _raimaFormulaBookDao;      
        private IFandeckDao        _fandeckDao;
        private IPaintDatabaseDao  _paintDatabaseDao;
        private IPaintLineDao _paintDatabaseDao903;
        private IInstalledDatabasesDao _installedDatabasesDao;
        /// <summary>
        /// Built on the first CreatePaintDatabaseDao803 call, using the schema and application type
        /// captured by the constructor's lambda.
        /// </summary>
        private readonly Lazy<IPaintDatabaseDao803> _paintDatabaseDao803;

        /// <summary>
        /// One GalsaRio is kept for each value of CreateGalsaRio's useRaimaDao flag.
        /// </summary>
        private IGalsaRio _wombatRaimaDao;
        private IGalsaRio _wombatSqlDao;
        private readonly EApplicationType _applicationType;
        private readonly EFormulaBookSchema _melbezaDatabaseSchema;

        private readonly ICancelable _cancelable;
        private readonly StringCollection _selectedBarCodes;

        private IPaintLineDao _paintLineDao;
        /// <summary>
        /// After CreateDualGeometryFandeckDao runs, this holds the very object that _fandeckDao
        /// holds.
        /// </summary>
        private IFandeckDao _dgFandeckDao;
        private IFandeckDao _raimaFandeckDao;

        #endregion

        #region Public Functions

        public DaoFactory(IFandeckColorFactory fandeckColorFactory, IFormulaRoundingSettings formulaRoundingSettings, EApplicationType applicationType, EFormulaBookSchema melbezaDatabaseSchema, ICancelable cancelable, StringCollection selectedBarCodes)
        {
            _fandeckColorFactory = fandeckColorFactory;
            _formulaRoundingSettings = formulaRoundingSettings;
            _applicationType = applicationType;
            _melbezaDatabaseSchema = melbezaDatabaseSchema;
            _cancelable = cancelable;
            _selectedBarCodes = selectedBarCodes;
            _paintDatabaseDao803 = new Lazy<IPaintDatabaseDao803>( () => new PaintDatabasedao803(new ProductNameGenerator(melbezaDatabaseSchema, applicationType)) );
        }

        /// <summary>
        /// Leaves every field at its default, including the readonly Lazy, which cannot be set
        /// later. CreatePaintDatabaseDao803 is virtual, so a subclass can override it.
        /// </summary>
        protected DaoFactory()
        {
        }

        public virtual IRaimaDao CreateRaimaDao()
        {
            // The RaimaDao gets a new Linker and the shared installed-databases DAO.
            return _raimaDao ?? (_raimaDao = new RaimaDao( new Linker(), CreateInstalledDatabasesDao())); 
        }

        public virtual IFormulaBookDao CreateFormulaBookDao()
        {
            // Any other schema goes to CreateFormulaBookSqlDao, which throws for schemas it does
            // not support.
            if (_melbezaDatabaseSchema == EFormulaBookSchema.Raima)
            {
                return CreateFormulaBookRaimaDao(); 
            }
            return CreateFormulaBookSqlDao();
        }

        public IPaintLineDao CreatePaintLineDatabaseDao()
        {
            // Builds a new SQLSchema2Dao on every call; CreatePaintLineDao builds the same way but
            // caches its object.
            return new SQLSchema2Dao(_applicationType, CreateInstalledDatabasesDao(), new ProductNamesSqlFactory(), _formulaRoundingSettings, CreateInstalledDatabasesDao().GetFandeckDatabases(), _fandeckColorFactory);
        }

        public virtual IFormulaBookDaoRaima CreateFormulaBookRaimaDao()
        {
            return _raimaFormulaBookDao ?? (_raimaFormulaBookDao = new FormulaBookDaoRaima(CreateRaimaDao(), new ProductNameGenerator(_melbezaDatabaseSchema, _applicationType), CreateInstalledDatabasesDao()) );
        }

        public IInstalledDatabasesDao CreateInstalledDatabasesDao()
        {
            // This MRConfigDao is handed to every DAO this factory builds.
            return _installedDatabasesDao ?? (_installedDatabasesDao = new MRConfigDao());
        }

        public EFormulaBookSchema GetFormulaBookSchema()
        {
            return _melbezaDatabaseSchema;
        }

        public EApplicationType ApplicationType => _applicationType;

        public virtual IFormulaBookDao CreateFormulaBookSqlDao()
        {
            // Version1 and Version2 share the _formulaBookSqlDao field. The schema is readonly, so
            // only one of these branches ever fills it on a given instance.
            switch (_melbezaDatabaseSchema)
            {
                // Despite the method name, the Raima schema returns the cached Raima DAO here, so
                // the non-Raima path of CreateGalsaRio still works for Raima books.
                case EFormulaBookSchema.Raima:
                    _raimaFormulaBookDao = CreateFormulaBookRaimaDao();
                    return _raimaFormulaBookDao;
                case EFormulaBookSchema.Version1:
                    if (_formulaBookSqlDao != null)
                    {
                        return _formulaBookSqlDao;
                    }

                    // Uses the cached fandeck DAO from CreateFandeckDao, so the formula book DAO
                    // and the fandeck DAO see the same fandeck object.
                    _formulaBookSqlDao = new FormulaBookDao(_applicationType, CreateFandeckDao(), CreateInstalledDatabasesDao().GetFandeckDatabases(), _formulaRoundingSettings, _cancelable, CreateInstalledDatabasesDao());
                    break;
                case EFormulaBookSchema.Version2:
                    if (_formulaBookSqlDao != null)
                    {
                        return _formulaBookSqlDao;
                    }

                    _formulaBookSqlDao = new SQLSchema2Dao(_applicationType, CreateInstalledDatabasesDao(), new ProductNamesSqlFactory(), _formulaRoundingSettings, CreateInstalledDatabasesDao().GetFandeckDatabases(), _fandeckColorFactory);
                    break;
                default:
                    // Raised at the first formula book request, not at construction, for any
                    // schema other than Raima, Version1 and Version2.
                    throw new ApplicationException($"The Formula Book schema [{_melbezaDatabaseSchema}] is not supported by this version of software");
            }
            return _formulaBookSqlDao;
        }

        public IFandeckDao CreateRaimaFandeckDao()
        {
            // Reads fandecks through the shared RaimaDao, unlike CreateFandeckDao, which uses SQL
            // Server.
            return _raimaFandeckDao ?? (_raimaFandeckDao = new FandeckDao(CreateRaimaDao(), _fandeckColorFactory));
        }

        public virtual IFandeckDao CreateFandeckDao()
        {
            // This SQLSchema2Dao is a separate instance from those of CreatePaintLineDao and
            // CreatePaintDatabaseDao903, even though all three are built with the same arguments;
            // each has its own cache field.
            return _fandeckDao ?? (_fandeckDao = new SQLSchema2Dao(_applicationType, CreateInstalledDatabasesDao(),new ProductNamesSqlFactory(),_formulaRoundingSettings, CreateInstalledDatabasesDao().GetFandeckDatabases(), _fandeckColorFactory));
        }

        public virtual IPaintLineDao CreatePaintLineDao()
        {
            return _paintLineDao ?? (_paintLineDao = new SQLSchema2Dao(_applicationType, CreateInstalledDatabasesDao(), new ProductNamesSqlFactory(), _formulaRoundingSettings, CreateInstalledDatabasesDao().GetFandeckDatabases(), _fandeckColorFactory));
        }

        public virtual IPaintDatabaseDao CreatePaintDatabaseDao()
        {
            return _paintDatabaseDao ?? (_paintDatabaseDao = new PaintDatabaseDao703(new ProductNameGenerator(_melbezaDatabaseSchema, _applicationType)));
        }

        public virtual IPaintDatabaseDao803 CreatePaintDatabaseDao803()
        {
            return _paintDatabaseDao803.Value;
        }

        public virtual IPaintLineDao CreatePaintDatabaseDao903()
        {
            return _paintDatabaseDao903 ?? (_paintDatabaseDao903 = new SQLSchema2Dao(_applicationType, CreateInstalledDatabasesDao(), new ProductNamesSqlFactory(), _formulaRoundingSettings, CreateInstalledDatabasesDao().GetFandeckDatabases(), _fandeckColorFactory));
        }

        /// <summary>
        /// The customer files DAO, on the CUSTOMER database of the connected server (null or empty
        /// for the configured one).
        /// </summary>
        public ICustomerFilesDao CreateCustomerFilesDao(IPaintLineFactory paintLineFactory, string connectedServer)
        {
            // Builds a new CustomerFilesDao on each call, on the cached GalsaRio for the default
            // useRaimaDao value of true.
            return new CustomerFilesDao(CreateGalsaRio(), paintLineFactory, connectedServer);
        }

        public IFandeckDao CreateDualGeometryFandeckDao()
        {
            return _dgFandeckDao ?? (_dgFandeckDao = CreateFandeckDao());
        }

        public virtual IGalsaRio CreateGalsaRio(bool useRaimaDao = true)
        {
            // Each flag value caches its own GalsaRio. Only the formula book DAO differs: the
            // schema-selected one or the SQL path.
            return useRaimaDao ? _wombatRaimaDao ?? (_wombatRaimaDao = 
                            new GalsaRio(CreateFandeckDao(), CreateFormulaBookDao(), CreatePaintDatabaseDao(), CreatePaintDatabaseDao803(),CreatePaintDatabaseDao903(), new Linker(),CreateInstalledDatabasesDao(), CreatePaintLineDao(),_selectedBarCodes, this))
                                   : _wombatSqlDao ?? (_wombatSqlDao = 
                            new GalsaRio(CreateFandeckDao(), CreateFormulaBookSqlDao(), CreatePaintDatabaseDao(), CreatePaintDatabaseDao803(),CreatePaintDatabaseDao903(), new Linker(),CreateInstalledDatabasesDao(), CreatePaintLineDao(), _selectedBarCodes, this));
        }

        #endregion
    }
}
