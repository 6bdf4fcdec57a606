/*
 * Holds the two measurements behind an expert correction, the mistint and the target, along with
 * their colors and events for each being taken, completed or failing. IsMistintMeasurementMode
 * flags which of the two is being measured. Index properties pick the paint line, product, can
 * size and base.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using InstrumentDrivers.Measurement;
using Dalmelor.Expert.Measurement;

namespace Dalmelor.Expert.Correction
{
    public interface IExpertCorrectionModel
    {
        bool IsMistintMeasurementMode { get; set; }

        void ClearAllMeasurementData();

        Color MistintColor { get; }
        Color TargetColor { get; }        

        event Action MistintMeasurementCompleted;
        event Action TargetMeasurementCompleted;
        event Action<string> MeasurementFailed;
        event Action MistintMeasurementTaken;
        event Action TargetMeasurementTaken;

        bool IsMistintMeasured();
        bool IsTargetMeasured();
        IMeasurement MistintMeasurement{get;}
        IMeasurement TargetMeasurement{get;}

        IList<string> GetAvailablePaintLines();
        IList<string> GetAvailableProducts();
        IList<string> GetAvailableCanSizes();
        IList<string> GetAvailableBases();

        /// <summary>
        /// Each index refers to a position in the list from the matching GetAvailable method.
        /// </summary>
        int SelectedPaintLineIndex { get; set; }
        int SelectedProductIndex { get; set; }
        int SelectedCanSizeIndex { get; set; }
        int SelectedBaseIndex { get; set; }

        void ClearMeasurementAverage();
    }
}
