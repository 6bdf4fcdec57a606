/*
 * Describes a dispenser driver and the factory that builds one from a brand name, protocol and
 * index. Operations such as purging, cleaning, filling, reset and shutdown report back through a
 * callback taking an integer and a string instead of returning a value. Most of these operations
 * have a matching Is...Supported flag.
 */
using System;
using System.Collections.Generic;

namespace Dalmelor.Dispensers
{
    /// <summary>
    /// Three canister states in the order Ok, Warning, Empty, with numeric values counting up from
    /// zero in that order.
    /// </summary>
    public enum ECanisterState
    {
        Ok,
        Warning,
        Empty
    }

    public delegate IDispenserFactory CreateDispenserFactoryHandler();

    public interface IDispenser
    {
        void Purge(string canister, Action<int, string> callbackAction);
        void SmartPurge(Action<int, string> purgeCallback);

        bool IsPurgeSupported { get;  }
        bool IsPurgeAllSupported { get;  }
        bool IsSmartPurgeSupported { get; }
        bool IsAgitationSupported { get; }
        bool IsCleanNozzlesSupported { get; }
        bool IsResetSupported { get; }

        int DispenserIndex { get; }
        void PurgeAll(Action<int, string> purgeCallback);
        void CleanNozzles(Action<int, string> cleanCallback);
        void FillToMax(string canister, Action<int, string> callbackAction);
        void Shutdown(Action<int, string> shutdownComplete);
        void Agitate();
        bool Recirculate { get; set; }
        bool IsRecirculateSupported { get; }
        bool IsShutdownSupported { get; }
        /// <summary>
        /// Canister settings arrive through a callback rather than a return value.
        /// </summary>
        void GetCanisterSettings(Action<List<CanisterSettingsItem>> canisterAction);

        void UpdateCanisterItem(CanisterSettingsItem canisterSettingsItem, int dispenserNum, Action<int, string> updateCallback);

        void Reset(Action<int, string> resetCallback);
    }

    public interface IDispenserFactory
    {
        IDispenser CreateDispenser(string dispenserBrand, string dispenserProtocol, int index);
        void RemoveDispenser();
    }    
}
