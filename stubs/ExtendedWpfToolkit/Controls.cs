// Stand-in for the Extended WPF Toolkit 1.x controls the settings pages use (DoubleUpDown, Spinner,
// ColorPicker); only the members they call, built from plain WPF controls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    /// <summary>The up and down buttons of an up-down control.</summary>
    public class Spinner : UniformGrid
    {
        public Spinner()
        {
            Rows = 2;
            UpButton = new RepeatButton { Content = "\u25B2", FontSize = 6 };
            DownButton = new RepeatButton { Content = "\u25BC", FontSize = 6 };
            Children.Add(UpButton);
            Children.Add(DownButton);
        }

        public RepeatButton UpButton { get; private set; }
        public RepeatButton DownButton { get; private set; }
    }

    /// <summary>A number box with up/down buttons; Value is null while the box is empty.</summary>
    public class DoubleUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(DoubleUpDown), new PropertyMetadata(1.0));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(DoubleUpDown));

        public DoubleUpDown()
        {
            TextBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            Spinner = new Spinner();
            Spinner.UpButton.Click += (s, e) => Value = (Value ?? 0) + Increment;
            Spinner.DownButton.Click += (s, e) => Value = (Value ?? 0) - Increment;
            TextBox.LostFocus += (s, e) => CommitText();
            TextBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) CommitText(); };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(Spinner, Dock.Right);
            panel.Children.Add(Spinner);
            panel.Children.Add(TextBox);
            Content = panel;
        }

        protected Spinner Spinner { get; private set; }
        protected TextBox TextBox { get; private set; }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private void CommitText()
        {
            double value;
            if (string.IsNullOrWhiteSpace(TextBox.Text))
                Value = null;
            else if (double.TryParse(TextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                Value = value;
            else
                TextBox.Text = Convert.ToString(Value, CultureInfo.CurrentCulture);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoubleUpDown upDown = (DoubleUpDown)d;
            upDown.TextBox.Text = Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }

    /// <summary>A choice among the named colours (shown as #AARRGGBB); the chosen one is SelectedColor.</summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).SelectedValue = e.NewValue));

        public ColorPicker()
        {
            // In this stub only the colours named by Colors can be chosen. A SelectedColor outside
            // that list stays in the property but leaves the combo box with nothing selected,
            // whereas the toolkit's ColorPicker displays whatever colour it is given.
            ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => (Color)p.GetValue(null)).Distinct().ToList();
            SelectedValue = SelectedColor;
            SelectionChanged += (s, e) => { if (SelectedValue is Color) SelectedColor = (Color)SelectedValue; };
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
    }
}
