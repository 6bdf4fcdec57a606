/*
 * Entry points through which other parts of the program feed expert mode: a finished measurement
 * or plain Lab values, a rematch request, a color collection chosen elsewhere, and a mistint and
 * target pair for correction. A second interface builds formula designators for three kinds of
 * search: match by measured color, lookup by text filter, and correction toward a target color.
 */
using System.Collections.Generic;
using System.Drawing;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;
using RaimaNet.Dao;
using SoldaTix;

namespace Dalmelor.Expert
{
    public interface IExpertModeExternalLoaders 
    {
        void OnMeasurementCompleted(IMeasurement measurement);
        void OnRematchMeasurement(ReflectanceSet reflectanceSet, Color colorSwatch, IFormulaColorItem selectedFormulaColorItem);
        bool HasColorCollectionFromExternalSource(string colorCollectionName);
        void SetSelectedColorCollectionFromExternalSource(string colorCollectionName);
        void SetCorrectionMeasurement(IMeasurement mistintMeasurement, Color mistintColor, IMeasurement targetMeasurement, Color targetColor);
        /// <summary>
        /// This overload accepts Lab values without a full measurement.
        /// </summary>
        void OnMeasurementCompleted(Lab lab);
    }

    public interface IFormulaDesignatorBuilder
    {
        IEnumerable<FormulaDesignator> BuildDesignatorsForMatch(
            Color measuredColor,
            Lab measurementLab,
            ReflectanceSet measurementReflectanceSet,
            SelectedExpertOptions selectedOptions,
            object sender,
            IList<IDatabase> allFandecks);

        IEnumerable<FormulaDesignator> BuildDesignatorsForLookup(
            string searchFilter,
            SelectedExpertOptions selectedOptions,
            object sender,
            IList<IDatabase> allFandecks);

        /// <summary>
        /// Unlike match and lookup, correction takes no fandeck list.
        /// </summary>
        IEnumerable<FormulaDesignator>  BuildDesignatorsForCorrection(
            Color correctionTargetColor,
            SelectedExpertOptions selectedOptions,
            ReflectanceSet reflectanceSet,
            object sender);
    }
}
