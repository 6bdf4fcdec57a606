/*
 * Declares a connection check that takes a finish action and exposes IsVerifying with a change
 * event.
 */
namespace SoldaTix.Network
{
    using System;

    public interface INetworkConnVerifier
    {
        event Action IsVerifyingChanged;

        bool IsVerifying { get; }

        void BeginVerifyConnection(Action finishAction);

        void ResetVerification();
    }
}
