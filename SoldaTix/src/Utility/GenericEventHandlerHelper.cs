/*
 * Null-safe invokers for parameterless events, actions and predicates, each doing nothing when no
 * delegate is attached.
 */
using System;

namespace SoldaTix.Utility {
    public class GenericEventHandlerHelper {
        public static void FireEvent(GenericEventHandler eventHandler) {
            GenericEventHandler local = eventHandler;
            if (local != null) {
                local();
            }
        }
    }

    public static class ActionHelper {
        public static void FireAction(Action action) {
            var localAction = action;
            if (localAction != null) {
                localAction();
            }
        }

        /// <summary>
        /// As an extension, it can be called on a null action, since an extension call does not
        /// dereference its receiver.
        /// </summary>
        public static void FireAction<T>(this Action<T> action, T arg) {
            var localAction = action;
            if (localAction != null) {
                localAction(arg);
            }
        }
    }

    public class PredicateHelper {
        /// <summary>
        /// The predicate runs only for its effects; its bool result is dropped.
        /// </summary>
        public static void FirePredicate<T>(Predicate<T> predicate, T arg) {
            var localPredicate = predicate;
            if (localPredicate != null) localPredicate(arg);
        }
    }
}
