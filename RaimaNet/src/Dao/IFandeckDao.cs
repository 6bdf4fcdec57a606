/*
 * Declares the fandeck data operations: reading color items, fandeck colors, geometries and color
 * collection names out of an IDatabase, and writing fandeck output addressed by folder or path
 * strings. Callers that want progress pass optional int and string event handlers, and the reading
 * overload also takes status texts.
 */
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Utility;

namespace RaimaNet.Dao
{
    public interface IFandeckDao
    {
        IList<IColorItem> GetColorItemsForFandeckBook(IDatabase database, string colorCollection);
        /// <summary>
        /// Optional arguments declared here are the ones a caller gets when calling through this
        /// interface, whatever defaults an implementation declares.
        /// </summary>
        IList<IColorItem> GetColorItemsForFandeckBook(IDatabase database, string searchFilter,
                                                            string colorCollection, object sender = null);
        FandeckColor GetColorItem(IDatabase database, string name, string number);
        void CreateFandeck(string fandeckOutputFolder, string fandeckName, string fandeckPartNumber, string fandeckVersion);
        void AddFandeckColors(string fandeckPath, IList<FandeckColor> fandeckColors, IProgressReporter progressReporter, GenericEventWithIntHandler onSaveProgressPercentChanged = null, GenericEventWithStringHandler onBusyTextChanged = null);
        IEnumerable<FandeckColor> GetFandeckColorsForFandeck(IDatabase database, string colorCollection = null, GenericEventWithIntHandler onSaveProgressPercentChanged = null, GenericEventWithStringHandler onBusyTextChanged = null, string analyzingDatabaseStatus = null, string preparingToConvertStatus = null, string readingRecordStatus = null);
        /// <summary>
        /// Takes every input as an argument and no IDatabase, so a FandeckColor can be built from
        /// supplied reflectance arrays and a geometry.
        /// </summary>
        FandeckColor GetFandeckColor(string name, string number, int index, EGeometry geometry, float[] refls045, float[] reflsSphereIncluded, float[] reflsSphereColorgen);
        void DetatchSQLDatabase(string fandeckPath);
        List<EGeometry> GetAvailableGeometriesForFandeck(IDatabase database);
        IEnumerable<string> GetColorCollectionsForFandeck(IDatabase colorCollectionDatabase);
    }
}
