/*
 * Declares a splash screen model that reports status text with an integer percentage, and a
 * progress target that takes updates or toggles an indeterminate state.
 */
namespace SoldaTix.DynamicSplashScreen
{
    using System;

    public interface ISplashScreenModel
    {
        event Action<string, int> ProgressUpdated;
    }

    public interface IProgress
    {
        void SetIndeterminant(string status, bool toggleIndeterminant);

        void UpdateProgress(string status, int percentComplete);
    }
}
