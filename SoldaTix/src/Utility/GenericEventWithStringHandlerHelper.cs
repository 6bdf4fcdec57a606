/*
 * Raises a string event when a handler is attached; as an extension, it may be called on a null
 * handler.
 */
namespace SoldaTix.Utility {
    public static class GenericEventWithStringHandlerHelper {
        public static void FireEvent(this GenericEventWithStringHandler eventHandler, string str) {
            GenericEventWithStringHandler local = eventHandler;
            if (local != null) {
                local(str);
            }
        }
    }
}
