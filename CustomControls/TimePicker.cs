/*
 * Keeps a time of day in the SelectedTime dependency property and shows it in one text box as
 * hh:mm:ss. Value is a second way in: its callback cuts a DateTime down to whole seconds and
 * writes SelectedTime. Typed text goes through Commit on Enter or loss of focus, and
 * SelectedTime's callback rewrites the text and raises the bubbling SelectedTimeChanged routed
 * event.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CustomControls
{
    /// <summary>Raised by <see cref="TimePicker"/> when its selected time changes.</summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }

    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);

    /// <summary>
    /// A time of day typed as hh:mm:ss. <see cref="Value"/> sets it from a date's time of day
    /// (whole seconds); every change of <see cref="SelectedTime"/> raises <see cref="SelectedTimeChanged"/>.
    /// </summary>
    public class TimePicker : UserControl
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            nameof(SelectedTime), typeof(TimeSpan), typeof(TimePicker),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        /// <summary>
        /// Value only feeds SelectedTime. Nothing writes it back, so it does not follow a typed
        /// time, and its callback runs only when Value itself changes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime), typeof(TimePicker),
            new FrameworkPropertyMetadata(DateTime.MinValue, (d, e) =>
            {
                // Rebuilds the span from its parts to drop fractions of a second, so 14:05:09.750
                // becomes 14:05:09.
                var time = ((DateTime)e.NewValue).TimeOfDay;
                ((TimePicker)d).SelectedTime = new TimeSpan(time.Hours, time.Minutes, time.Seconds);
            }));

        public static readonly RoutedEvent SelectedTimeChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedTimeChanged), RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Text = "00:00:00" };

        public TimePicker()
        {
            textBox.LostFocus += (s, e) => Commit();
            textBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) Commit(); };
            Content = textBox;
        }

        public event TimeSelectedChangedEventHandler SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>Takes the typed time when it is a time of day; otherwise shows the selected one again.</summary>
        private void Commit()
        {
            TimeSpan time;
            // TryParse alone accepts spans outside one day: "5" parses as five days and "-01:00"
            // as minus one hour. The range check keeps only 00:00:00 up to just under 24 hours,
            // and typed fractions such as 10:00:00.5 pass and are kept.
            if (TimeSpan.TryParse(textBox.Text, CultureInfo.CurrentCulture, out time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1))
                SelectedTime = time;
            // Restores the hh:mm:ss form even when nothing changed, because the callback does not
            // run for an equal time.
            textBox.Text = SelectedTime.ToString(@"hh\:mm\:ss");
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            picker.textBox.Text = ((TimeSpan)e.NewValue).ToString(@"hh\:mm\:ss");
            picker.RaiseEvent(new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent));
        }
    }
}
