/*
 * Maps an activation-type string, ignoring letter case, to an EInstrumentActivationType value, and
 * rejects unrecognized text with an ApplicationException.
 */
using System;

namespace InstrumentDrivers
{
    public static class InstrumentActivationTypeFactory
    {
        public static EInstrumentActivationType CreateActivationType(string activationType)
        {
            // A null argument throws here, before any case is tested.
            switch (activationType.ToLower())
            {
                case "direct":
                    return EInstrumentActivationType.Direct;
                case "user":
                    return EInstrumentActivationType.User;
                // Both "userdirect" and "user_direct" map to UserAndDirect, so either spelling is
                // accepted.
                case "userdirect":
                    return EInstrumentActivationType.UserAndDirect;
                case "user_direct":
                    return EInstrumentActivationType.UserAndDirect;
                case "instrument_display":
                    return EInstrumentActivationType.InstrumentDisplay;
                default:
                    // The message quotes the argument as passed, before lowering.
                    throw new ApplicationException("Activation Type of " + activationType + " is not recognized");
            }
        }
    }
}
