/*
 * Declares a busy indicator that is shown or hidden with an optional description and cancel
 * option; CancelClicked uses the handler delegate declared here.
 */
namespace SoldaTix.BusyIndicator
{
    using System;

    public delegate void CancelCommandEventHandler(object sender, EventArgs e);

    public interface IBusyIndicator
    {
        void SetBusyIndicatorVisible(bool isVisible);

        void SetBusyIndicatorVisible(bool isVisible, string description, bool isCancelable = false);

        event CancelCommandEventHandler CancelClicked;
    }
}
