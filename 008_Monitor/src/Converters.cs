using System;
using System.Globalization;
using System.Windows.Data;

namespace Monitor
{
    /// <summary>
    /// A job's description: its ExtraInfo text, with "{0}" standing for the job's page count.
    /// Values: the page count, then ExtraInfo.
    /// </summary>
    public class DescriptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return (values[1] as string ?? string.Empty).Replace("{0}", System.Convert.ToString(values[0]));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A job's history: the messages the service joined with "!", one a line, with "{0}" standing
    /// for the job's page count. Values: the page count, then History.
    /// </summary>
    public class HistoryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return (values[1] as string ?? string.Empty).Replace("{0}", System.Convert.ToString(values[0])).Replace("!", Environment.NewLine);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The location code the printer recorded with the job's file, as text.</summary>
    public class LocationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToString(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>A job's status code (MainWindow.Status) as its name.</summary>
    public class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((MainWindow.Status)System.Convert.ToInt32(value)).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A job's time (a UTC file time) as local date and time; with the parameter "Duration", a
    /// length of time. 0, a time not recorded, shows nothing.
    /// </summary>
    public class FileTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long fileTime = System.Convert.ToInt64(value);
            if (fileTime <= 0)
                return string.Empty;
            if ((parameter as string) == "Duration")
                return DateTime.FromFileTimeUtc(fileTime).ToString("HH:mm:ss.fff");
            return DateTime.FromFileTimeUtc(fileTime).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The period combo's position for a MainWindow.MonitoringPeriod, and back.</summary>
    public class PeriodConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)(MainWindow.MonitoringPeriod)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (MainWindow.MonitoringPeriod)(int)value;
        }
    }
}
