/*
 * Immutable event data that pairs a log message with its EyeOneProLogType, both set once through
 * the constructor.
 */
using System;

namespace InstrumentDrivers.EyeOnePro
{
    public class EyeOneProLogTypeEventArgs : EventArgs
    {
        public String LogEntry { get; }
        public EyeOneProLogType LogType { get; }
        public EyeOneProLogTypeEventArgs(EyeOneProLogType logType, String message)
        {
            LogEntry = message;
            LogType = logType;
        }
    }
}
