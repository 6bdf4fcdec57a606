/*
 * Spinner control that holds a decimal count kept between 1 and 100, used for the number of
 * labels. Value is a dependency property with a default of 1. Every value set is first clamped by
 * CoerceValue, and when the effective value actually changes, OnValueChanged raises the bubbling
 * ValueChanged routed event with the old and new values. The up and down buttons step the value by
 * one, so at 100 the up button leaves it at 100 and raises no event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.LabelPrinter
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
             DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
             new FrameworkPropertyMetadata((decimal)1, OnValueChanged, CoerceValue));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>),
            typeof(NumericUpDown));

        private static readonly decimal MinValue = 1;
        private static readonly decimal MaxValue = 100;

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public NumericUpDown()
        {
            InitializeComponent();
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static object CoerceValue(DependencyObject element, object value)
        {
            decimal newValue = (decimal)value;
            // Clamps into the range from MinValue to MaxValue: 150 becomes 100, 0 or -3 becomes 1,
            // and 2.5 stays 2.5.
            newValue = Math.Max(MinValue, Math.Min(MaxValue, newValue));
            return newValue;
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumericUpDown control = (NumericUpDown)obj;
            var e = new RoutedPropertyChangedEventArgs<decimal>((decimal)args.OldValue, (decimal)args.NewValue, ValueChangedEvent);
            control.OnValueChanged(e);
        }

        /// <summary>
        /// Subclasses can override this to react to changes; the base implementation raises the
        /// routed event.
        /// </summary>
        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
        {
            RaiseEvent(args);
        }

        void UpButtonClick(object sender, EventArgs e)
        {
            Value += 1;
        }

        void DownButtonClick(object sender, EventArgs e)
        {
            Value -= 1;
        }
    }
}
