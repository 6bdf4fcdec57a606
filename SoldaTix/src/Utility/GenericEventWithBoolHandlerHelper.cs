/*
 * Raises a bool event when a handler is attached; unlike the int and string helpers, it is not an
 * extension.
 */
namespace SoldaTix.Utility {
    public class GenericEventWithBoolHandlerHelper {
        public static void FireEvent(GenericEventWithBoolHandler eventHandler, bool b) {
            GenericEventWithBoolHandler local = eventHandler;
            if (local != null) {
                local(b);
            }
        }
    }
}
