/*
 * Raises an int event when a handler is attached; as an extension, it can be called on a null
 * handler.
 */
namespace SoldaTix.Utility {
    public static class GenericEventWithIntHandlerHelper {
        public static void FireEvent(this GenericEventWithIntHandler eventHandler, int i) {
            GenericEventWithIntHandler local = eventHandler;
            if (local != null) {
                local(i);
            }
        }
    }
}
