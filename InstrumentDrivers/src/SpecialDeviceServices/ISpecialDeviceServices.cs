/*
 * Declares the camera instrument's live preview and measure button services.
 * ISpecialDeviceServices is queried for preview bytes and button state, while
 * ISpecialDeviceServiceProvider pushes them through the LivePreviewUpdate and ButtonPressed
 * events. Both take the preview target and aperture size.
 */
using System;

namespace InstrumentDrivers.SpecialDeviceServices
{
    public delegate void LivePreviewDelegate(byte[] livePreviewData);

    public delegate void ButtonPressedDelegate();

    /// <summary>
    /// Live preview and measure button of a camera instrument (VS3100).
    /// </summary>
    public interface ISpecialDeviceServices
    {
        void StartPreview();
        void StopPreview();
        bool IsMeasureButtonPressed();
        byte[] GetLivePreviewData();
        void SetLivePreviewTargetRing(Double x, Double y);
        void SetApertureSize(int diameter);
        EMeasurementType GetSpectralSetType();
    }

    public interface ISpecialDeviceServiceProvider
    {
        event LivePreviewDelegate LivePreviewUpdate;
        event ButtonPressedDelegate ButtonPressed;
        void StartLivePreview();
        void StopLivePreview();
        void SetTarget(double x, double y);
        void SetApertureSize(int diameter);
    }
}
