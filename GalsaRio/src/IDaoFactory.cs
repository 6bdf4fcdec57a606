/*
 * Declares a single factory through which callers obtain each data access object, plus two
 * delegate types for building objects later. Most creation methods take no arguments.
 * CreateGalsaRio has one optional flag, and CreateCustomerFilesDao is the only member that
 * requires inputs, a paint line factory and a server string. ApplicationType and
 * GetFormulaBookSchema expose an EApplicationType and an EFormulaBookSchema value.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using SoldaTix;
using RaimaNet.Dao;
using SoldaTix.BaseBarcode;
using System.Collections;
using System.Xml.Serialization;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using Database = SoldaTix.Database;
using SoldaTix.Linking;


using GalsaRio.ProductNames;
using ColorItem = SoldaTix.ColorItem;

namespace GalsaRio
{
    /// <summary>
    /// Creates Daos. 
    /// </summary>
    public interface IDaoFactory
    {
        IRaimaDao CreateRaimaDao();
        IFormulaBookDao CreateFormulaBookDao();
        IFandeckDao CreateFandeckDao();
        IPaintLineDao CreatePaintLineDao();
        IPaintDatabaseDao CreatePaintDatabaseDao();
        IPaintDatabaseDao803 CreatePaintDatabaseDao803();
        /// <summary>
        /// useRaimaDao defaults to true, so callers pass false only to opt out.
        /// </summary>
        IGalsaRio CreateGalsaRio(bool useRaimaDao = true);
        IFormulaBookDaoRaima CreateFormulaBookRaimaDao();
        IInstalledDatabasesDao CreateInstalledDatabasesDao();
        EFormulaBookSchema GetFormulaBookSchema();
        EApplicationType ApplicationType { get; }
        IPaintLineDao CreatePaintDatabaseDao903();
        IFandeckDao CreateDualGeometryFandeckDao();
        IFandeckDao CreateRaimaFandeckDao();
        /// <summary>
        /// The IPaintLineFactory passed here is the type declared alongside ICustomerFilesDao.
        /// </summary>
        CustomerFiles.ICustomerFilesDao CreateCustomerFilesDao(CustomerFiles.IPaintLineFactory paintLineFactory, string connectedServer);
    }

    /// <summary>
    /// Builds an IFormulaBookToFandeckRGB from a linker, a formula book, its color items and two
    /// DAOs; because Update takes no arguments, these are the inputs that object can use.
    /// </summary>
    public delegate IFormulaBookToFandeckRGB CreateFormulaBookToFandeckRGBDelegate(ILinker linker, 
                                                                            IDatabase formulaBook, 
                                                                            IList<IColorItem> colorItems,
                                                                            IRaimaDao raimaDao, 
                                                                            IFandeckDao fandeckDao );

    /// <summary>
    /// Parameterless factory, letting a caller obtain IFileUtils only when it is needed.
    /// </summary>
    public delegate IFileUtils GetFileUtilsDelegate();
}
