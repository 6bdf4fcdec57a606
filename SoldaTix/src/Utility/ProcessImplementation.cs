/*
 * Adapts a System.Diagnostics.Process to IProcess by forwarding members and re-raising the
 * process's Exited event as a GenericEventHandler.
 */
using System;
using System.Diagnostics;

namespace SoldaTix.Utility {
    public class ProcessImplementation: IProcess {
        private readonly Process _process;


        public event GenericEventHandler Exited;

        public bool EnableRaisingEvents { set { _process.EnableRaisingEvents = value; } }

        public void Refresh() {
            _process.Refresh();
        }

        public ProcessImplementation(Process process) {
            _process = process;
            // Subscribing once here wires the wrapper's event for any process passed in, but
            // Process raises Exited only while EnableRaisingEvents is true.
            _process.Exited += OnProcessExited;
        }

        /// <summary>
        /// Runs on whatever thread Process raises Exited from, which need not be the UI thread.
        /// </summary>
        void OnProcessExited(object sender, EventArgs e) {
            GenericEventHandlerHelper.FireEvent(Exited);
        }

        public ProcessStartInfo StartInfo {
            get {
                return _process.StartInfo;
            }
            set {
                _process.StartInfo = value;
            }
        }

        public int ExitCode {
            // Process.ExitCode throws InvalidOperationException until the process has exited.
            get {
                return _process.ExitCode;
            }
        }

        public void Start() {
            _process.Start();
        }

        public void StartAndWait() {
            _process.Start();
            _process.WaitForExit();
        }

        public IntPtr MainWindowHandle {
            get {
                // Process caches this value; call Refresh to read it again once the window
                // appears.
                return _process.MainWindowHandle;
            }
        }

        public IntPtr Handle {
            get {
                // This returns the process handle; use MainWindowHandle for the main window handle.
                return _process.Handle;
            }
        }

        public static bool IsProcessRunning(string processName) {
            // Names are given without the .exe extension.
            var processes = Process.GetProcessesByName(processName);
            return processes.Length > 0;
        }
    }
}
