/*
 * Implements ICancelable's two flags as plain auto-properties and defines an exception for
 * signalling cancellation.
 */
using System;

namespace SoldaTix.Utility {
    public class Cancelable: ICancelable {
        public bool ThreadCancelled { get; set; }

        public bool CancelForcedByLackOfResources { get; set; }
    }
    
    public class CancelException: Exception {
        public CancelException() {}

        public CancelException(string message) : base(message) {}
    }
}
