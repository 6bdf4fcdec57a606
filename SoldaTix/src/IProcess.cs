/*
 * Wraps the parts of a system process that callers use: start info, starting with or without
 * waiting, exit code, handles and an exit event.
 */
using System;
using System.Diagnostics;
using SoldaTix.Utility;

namespace SoldaTix {
    public interface IProcess {
        bool EnableRaisingEvents { set; }

        ProcessStartInfo StartInfo { get; set; }

        int ExitCode { get; }

        void Start();

        void StartAndWait();

        IntPtr MainWindowHandle { get; }

        IntPtr Handle { get; }

        event GenericEventHandler Exited;

        void Refresh();
    }
}
