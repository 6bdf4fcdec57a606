// Stand-in for Behavior<T> of System.Windows.Interactivity (Blend SDK), which NuGet does not serve here:
// a behaviour attached to one element, told when it is attached and detached. Compiled into Dalmelor
// (linked from its project).
using System;
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
