/*
 * Keeps a decimal Value between 1 and 100, stepped by one from the up and down buttons, and
 * reports each change through a bubbling ValueChanged routed event. Coercion clamps every set, and
 * the property-changed callback passes the old and new values to the overridable OnValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SoldaTix.UserControls
{
    public partial class NumericUpDown
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(decimal.One, OnValueChanged, CoerceValue));

        private static readonly decimal MinValue = decimal.One;
        private static readonly decimal MaxValue = 100;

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
            var newValue = (decimal)value;

            // Clamps to the range 1 to 100, so 0 becomes 1 and 250 becomes 100. Fractional values
            // inside the range are kept as given.
            newValue = Math.Max(MinValue, Math.Min(MaxValue, newValue));
            return newValue;
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var target = (NumericUpDown)obj;
            var e = new RoutedPropertyChangedEventArgs<decimal>((decimal)args.OldValue, (decimal)args.NewValue, ValueChangedEvent);
            // A static callback cannot raise an instance event, so this hands off to the virtual
            // instance method, which subclasses can override.
            target.OnValueChanged(e);
        }

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));

        /// <summary>
        /// Provides CLR event wrapper for the ValueChangedEvent routed event.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Raises the ValueChanged event.
        /// </summary>
        /// <param name="args">Arguments associated with the ValueChanged event.</param>
        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
        {
            RaiseEvent(args);
        }

        private void UpButtonClick(object sender, EventArgs e)
        {
            // At 100 the increment gives 101, which coercion returns to 100. Because the value
            // does not change, OnValueChanged is not called and no event is raised.
            Value++;
        }

        private void DownButtonClick(object sender, EventArgs e)
        {
            // At 1 the result is likewise clamped back to 1 without raising ValueChanged.
            Value--;
        }
    }
}
