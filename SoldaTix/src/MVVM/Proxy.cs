/*
 * A collapsed FrameworkElement that relays one value from In to Out, so a binding that cannot
 * reach a data context can read it through a static resource. Setting In pushes the new value into
 * Out only while Out carries a binding. When Out takes a value whose base source is not a local
 * value, a reset of Out to In is queued, so In stays the source and Out mirrors it.
 */
using System.Windows;
using System.Windows.Data;

namespace SoldaTix.MVVM
{
//    See http://stackoverflow.com/questions/788464/wpf-binding-to-a-parent-data-context-using-relativesource
//    Typical Use:
//         Proxy p = new Proxy() { In = ViewModel; };
//         DataContext = r;
//         <Foo SomeField="{Binding Path=DataContext.FieldInViewModel, Source={StaticResource ProxyElement}}">
//    or
//         <DataTemplate DataType="{x:Type vm:DialogCardViewModel}">
//             <v:DialogCard />
//         </DataTemplate>
//         and bind using the {StaticResource proxy} instead
//         Proxy p = new Proxy() { In = ViewModel; };
//         DataContext = r;

    public class Proxy : FrameworkElement
    {
        public Proxy()
        {
            // Collapsed so the proxy takes no layout space and is not shown wherever it is placed.
            Visibility = Visibility.Collapsed;
        }

        static Proxy()
        {
            // In is one-way by default; its callback copies the new value into Out only when Out
            // has a binding, so an unbound Out keeps whatever was set on it.
            InProperty = DependencyProperty.Register("In", typeof(object), typeof(Proxy),
                new FrameworkPropertyMetadata(
                    (p, args) =>
                    {
                        if (BindingOperations.GetBinding(p, OutProperty) != null)
                            ((Proxy)p).Out = args.NewValue;
                    }) { BindsTwoWayByDefault = false, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            // Out binds two-way by default and updates its source on each change, so a value
            // copied from In flows on to whatever Out is bound to.
            OutProperty = DependencyProperty.Register("Out", typeof(object), typeof(Proxy),
                new FrameworkPropertyMetadata(
                    (p, args) =>
                    {
                        // Ignored when Out's base value is local; the comparison below also skips
                        // the reset when Out already matches In.
                        if (DependencyPropertyHelper.GetValueSource(p, args.Property).BaseValueSource != BaseValueSource.Local)
                        {
                            var proxy = (Proxy)p;
                            // The reset is posted, not run here, so it happens after the current
                            // change completes, at data-bind priority on the current thread's
                            // dispatcher.
                            var v = proxy.In;
                            // #11 check if we are in sync already
                            if (args.NewValue != v)
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.DataBind,
                                    (System.Action)(() => proxy.Out = proxy.In));
                        }
                    })
                    { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }

        /// <summary>
        /// Links two proxies once: pOut's Out takes pIn's current In, and later changes to pIn are
        /// not followed.
        /// </summary>
        public static void UpdateProxy(Proxy pIn, Proxy pOut)
        {
            pOut.Out = pIn.In;
        }

        public static readonly DependencyProperty InProperty;
        public static readonly DependencyProperty OutProperty;

        public object In
        {
            get { return GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }

        public object Out
        {
            get { return GetValue(OutProperty); }
            set { SetValue(OutProperty, value); }
        }
    }
}
