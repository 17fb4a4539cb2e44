/*
 * Adds to MainWindow two nested enums, one for monitoring time spans and one for job statuses,
 * each member fixed to an explicit integer.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using CryptUtil;
using System.ComponentModel;


namespace Monitor
{
    public partial class MainWindow : Window, INotifyPropertyChanged, Telemetry.IAppData
    {
        /// <summary>
        /// Values run from 0 to 11 with no gaps, so each value equals its declaration position.
        /// </summary>
        public enum MonitoringPeriod
        {
            RecentHour = 0,
            LastHour = 1,
            Today = 2,
            Yesterday = 3,
            ThisWeek = 4,
            PreviousWeek = 5,
            Last7Days = 6,
            ThisMonth = 7,
            PreviousMonth = 8,
            Last30Days = 9,
            All = 10,
            DateRange = 11
        }

        /// <summary>
        /// The explicit values 0 to 10 keep each integer's meaning even if members are reordered.
        /// </summary>
        public enum Status
        {
            Started = 0,
            Preprocessing = 1,
            Printing = 2,
            Save = 3,
            PostProcessing = 4,
            Waiting = 5,
            Executing = 6,
            Success = 7,
            Canceled = 8,
            Error = 9,
            Warning = 10
        }
        
    }
}
