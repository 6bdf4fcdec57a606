/*
 * Raises a typed-argument event only when a handler is attached; as an extension, it can be called
 * even on a null handler.
 */
namespace SoldaTix.Utility {
    public static class GenericEventWithArgumentHandlerHelper {
        public static void FireEvent<T>(this GenericEventWithArgumentHandler<T> handler, T arg) {
            GenericEventWithArgumentHandler<T> local = handler;
            if (local != null) {
                local(arg);
            }
        }
    }
}
