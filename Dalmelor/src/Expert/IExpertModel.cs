/*
 * Extends the external loaders with the state that expert mode searches by: the selected color
 * collection, paint line, product, can size, base and illuminant, each with an All or Auto flag,
 * plus the measured and correction colors. Lists for each choice come from Get methods, and the
 * Selected string properties hold the current pick. Search and GenerateFormulasFor drive lookups
 * and formula generation, and ReloadViewModel tells the view to refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using ColorLibWrapper;
using InstrumentDrivers.Measurement;
using Dalmelor.Capsure;
using Dalmelor.CustomerFiles.CustomerFilesCorrection;
using Dalmelor.Expert.Correction;
using Dalmelor.Expert.Measurement;
using Dalmelor.Formula;
using Dalmelor.Measurement;
using Dalmelor.Navigation;
using SoldaTix;
using SoldaTix.CanSizes;
using GalsaRio;
using SoldaTix.Paint;
using SoldaTix.Utility;
using SoldaTix.MVVM;

namespace Dalmelor.Expert
{
    public interface IExpertModel : IExpertModeExternalLoaders
    {
        event GenericEventHandler ReloadViewModel;
        event Action MeasurementTaken;

        List<ColorCollectionListItem> GetListOfColorCollections();

        ColorCollectionListItem SelectedColorCollection { get; set; }

        bool AllColorCollections { get; set; }

        List<string> GetListOfPaintLines();

        string SelectedPaintLine { get; set; }

        bool AllPaintLines { get; set; }

        /// <summary>
        /// Sets the paint line from its database object rather than from a name string.
        /// </summary>
        void SetSelectedPaintLine(IDatabase paintLine);

        /// <summary>
        /// Products come back in an observable collection, unlike the other choice lists.
        /// </summary>
        SmartObservableCollection<string> GetListOfProductsForCurrentPaintLine();

        string SelectedProduct { get; set; }

        bool AllProductLines { get; set; }

        IList<string> GetListOfAvailableCanSizes();

        string SelectedCanSize { get; set; }

        bool AllCanSizes { get; set; }
        void SetSelectedCanSize(ICanSize canSize);
        
        List<string> GetListOfAvailableBases();
        
        string SelectedBase { get; set; }

        bool AutoBaseSelect { get; set; }

        void SetSelectedBase(IBase selectedBase);

        List<string> GetListOfIlluminants();

        string SelectedIlluminant { get; set; }

        bool AutoIlluminantSelect { get; set; }

        Color MeasuredColor { get; }

        Color CorrectionMistintColor { get; }
        Color CorrectionTargetColor { get; }

        /// <summary>
        /// IsMeasurementInformationAvailable and IsMeasurementAvailable are separate checks, and
        /// this contract does not define how they differ.
        /// </summary>
        bool IsMeasurementInformationAvailable();
        void Search(string searchFilter, object sender);

        /// <summary>
        /// Three separate clearing calls cover search results, all formulas and formula results.
        /// </summary>
        void ClearSearchResults();
        void ClearAllFormulas();
        
        ObservableCollection<IColorCollectionItem> FilteredColorCollectionItems { get; }

        void ResetSelections();

        void GenerateFormulasFor(IColorCollectionItem colorCollectionItem);

        void ClearFormulaResults();

        void LoadGeneratedFormulas();

        bool IsMeasurementAvailable();

        void ClearMeasurementInformation();

        void ClearCorrectionMeasurementInformation();

        bool HasCorrectionInformation { get; }

        void ReloadValidPaintLines();

        void ReloadValidColorCollections();

        bool IsSearchColorMatchEnabled();

        /// <summary>
        /// Counts the supported color collections for a Capsure measurement, and
        /// SetSelectedColorCollectionFromCapsureGuid picks one from it.
        /// </summary>
        int NumberSupportedCapsureColorCollections(CapsureMeasurement capsureMeasurement);

        void SetSelectedColorCollectionFromCapsureGuid(CapsureMeasurement capsureMeasurement);

        /// <summary>
        /// Visibility checks for the can size, base and illuminant pickers.
        /// </summary>
        bool IsSelectCanSizeVisible();
        bool IsSelectBaseVisible();
        bool IsSelectIlluminantVisible();

        ColorCollectionListItem AllColorCollectionsItem { get; set; }
    }
}
