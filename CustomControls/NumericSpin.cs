/*
 * Builds a number entry in code: a text box docked beside two repeat buttons, all tied to the
 * CurrentValue dependency property. The buttons change the property directly, while typed text
 * reaches it only through Commit, on Enter or loss of focus. The property's change callback
 * rewrites the text and raises ValueChangedEvent, so the text and the value stay matched.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CustomControls
{
    /// <summary>
    /// A number box with up and down buttons (steps of 1). <see cref="ValueChangedEvent"/> is raised
    /// whenever <see cref="CurrentValue"/> changes, typed, stepped or set by code.
    /// </summary>
    public class NumericSpin : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a bound source follows typing and stepping without
        /// Mode=TwoWay. WPF calls OnCurrentValueChanged only when the new value differs, so setting
        /// the same number raises no event.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register(
            nameof(CurrentValue), typeof(double), typeof(NumericSpin),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentValueChanged));

        public event EventHandler ValueChangedEvent;

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Text = "0" };

        public NumericSpin()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            // Repeat buttons keep firing Click while held, so holding up from 0 climbs 1, 2, 3 and
            // so on, and nothing here clamps the value.
            up.Click += (s, e) => CurrentValue += 1;
            down.Click += (s, e) => CurrentValue -= 1;
            textBox.LostFocus += (s, e) => Commit();
            textBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) Commit(); };

            var buttons = new UniformGrid { Columns = 1, Rows = 2 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;
        }

        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        /// <summary>Takes the typed number; text that is no number is replaced by the current value.</summary>
        private void Commit()
        {
            double value;
            if (double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                CurrentValue = value;
            // Runs even when parsing fails or the value is unchanged. With CurrentValue 3, typing
            // "abc" shows "3" again and typing "3.0" shows "3", since the callback does not fire
            // for an equal value.
            textBox.Text = CurrentValue.ToString(CultureInfo.CurrentCulture);
        }

        private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spin = (NumericSpin)d;
            spin.textBox.Text = ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
            spin.ValueChangedEvent?.Invoke(spin, EventArgs.Empty);
        }
    }
}
