/*
 * Drives expert menu actions: launching external applications by index, Capsure color selection,
 * and the visibility of paint tips, color harmony, Capsure and each external application, with an
 * event for changes.
 */
using System;

namespace Dalmelor.Expert.MenuActions
{
    public interface IMenuActionsModel
    {
        event Action MenuActionPropertyChanged;
        
		void StartExternalApplication(int applicationIndex);
	    void LaunchCapsureColorSelection();

        bool PaintTipsVisible { get; }
		bool ColorHarmonyVisible { get; }
        bool CapsureVisible { get; }

        int GetNumberOfVisibleExternalApplications();
	    bool GetExternalApplicationVisibleForIndex(int applicationIndex);

        string GetExternalApplicationNameForIndex(int applicationIndex);

	    bool IsHarmonyAvailable { get; }
	}
}
