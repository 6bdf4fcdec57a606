/*
 * Builds the text lists and strings for the About screen from the installed-database DAO, the
 * executing assembly and the patch configuration. Every database entry has the same format, "Part
 * - Version - Name". Each property queries the DAO again on every read, so nothing is cached and
 * the results follow whatever the DAO reports at that moment. The combined InstalledDatabases list
 * puts fixed section headings between groups of entries, while the other list properties return
 * one category with no headings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaimaNet.Dao;
using SoldaTix;
using EvreRo;

namespace Dalmelor.Housekeeping.About
{
    class AboutWombatModel : IAboutWombatModel
    {
        private readonly IInstalledDatabasesDao _installedDatabasesDao;

        public AboutWombatModel(IInstalledDatabasesDao installedDatabasesDao)
        {
            _installedDatabasesDao = installedDatabasesDao;
        }

        /// <summary>
        /// The headings are always added, so with no databases installed the result is just the
        /// three heading strings. Entries follow their own heading, in the order paint, formula
        /// books, fandecks.
        /// </summary>
        public List<string> InstalledDatabases
        {
            get
            {
                var list = new List<string>
                {
                    @"Paint databases"
                };

                // Each category getter is called once for the count and again for the entries, so
                // the DAO is queried twice for every non-empty category.
                if (_installedDatabasesDao.GetColorMatchingDatabases().Count > 0)
                {
                    list.AddRange(from database in _installedDatabasesDao.GetColorMatchingDatabases() select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name));
                    
                }
                list.Add(@"Formula books");
                
                if (_installedDatabasesDao.GetFormulaBookDatabases().Count > 0)
                {
                    list.AddRange(from database in _installedDatabasesDao.GetFormulaBookDatabases() select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name));
                }

                list.Add(@"<b>Fandecks</b>");

                if (_installedDatabasesDao.GetFandeckDatabases().Count > 0)
                {
                    list.AddRange(from database in _installedDatabasesDao.GetFandeckDatabases() select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name));

                }

                return list;
            }
        }

        public List<string> ScreenSaversAndLogos
        {
            get
            {
                // Screen savers come first and logo entries are appended after them, with no
                // heading between the two groups. An empty DAO result gives an empty list.
                var screenSavers =
                    _installedDatabasesDao.GetScreenSaverDatabases()
                        .Select(
                            database => string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name))
                        .ToList();
                screenSavers.AddRange(
                    from database in _installedDatabasesDao.GetLogoDatabases() 
                    select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name));
                return screenSavers;
            }
        }

        public List<string> FandeckDatabases
        {
            get
            {
                return (from database in _installedDatabasesDao.GetFandeckDatabases() select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name)).ToList();
            }
        }

        public List<string> PaintDatabases
        {
            get { return (from database in _installedDatabasesDao.GetColorMatchingDatabases() select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name)).ToList(); }
        }

        public List<string> FormulaBookDatabases
        {
            get { return (from database in _installedDatabasesDao.GetFormulaBookDatabases() select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name)).ToList(); }
        }

        public List<string> PaintLineDatabases
        {
            get
            {
                return (from database in _installedDatabasesDao.GetPaintLineDatabases() select string.Format(@"{0} - {1} - {2}", database.Part, database.Version, database.Name)).ToList();
            }
        }

        /// <summary>
        /// Formats the CBO number with a dash before its last two digits.
        /// </summary>
        public string WombatCBONumber
        {
            get
            {
                var cboNumber = _installedDatabasesDao.CboNumber;
                // uint.MaxValue is treated as having no number and is shown as "0".
                if(cboNumber == uint.MaxValue)
                {
                    return "0";
                }
                var retString = cboNumber.ToString();
                // One- and two-digit values have no room for the dash and are returned unchanged,
                // e.g. 7 gives "7" and 42 gives "42".
                if(retString.Length < 3)
                {
                    return retString;
                }
                // The dash goes before the final two digits: 12345 gives "123-45" and 100 gives
                // "1-00".
                return retString.Insert(retString.Length - 2, @"-");
            }
        }

        public string WombatSWVersion
        {
            get
            {
                // Reports the version of the assembly that contains this class, which can differ
                // from the process's entry assembly.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string WombatSWPatch
        {
            get { return WombatConfig.GetPatchName(); }
        }
    }
}
