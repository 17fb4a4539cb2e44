using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// What of the monitor runs without WPF: its windows can't be created under Mono, nor can a
    /// class derived from them (MainWindow, which holds the lists' logic) be loaded; its user
    /// settings can.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        private readonly string userData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MonitorTests()
        {
            // The user's settings file goes under this folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", userData);
        }

        public void Dispose()
        {
            if (Directory.Exists(userData))
                Directory.Delete(userData, true);
        }

        [Fact]
        public void UserSettingsStartFromTheDefaultsAndAreKeptForTheNextStart()
        {
            UserPreferences prefs = new UserPreferences();

            // The column menus group the columns by position (Job 0-4, Printer 5-9, Time 10-15,
            // Doc 16-20) and the status menus the states (in progress 0-6); both lists name them
            // with their own prefix.
            string[] states = { "started", "preprocessing", "printing", "save", "postprocessing", "waiting", "executing", "success", "canceled", "error", "warning" };
            Assert.Equal(states.Select(s => "realtime" + s + "_MenuItem"), prefs.RealTimeStatus.States.Select(s => s.Name));
            Assert.Equal(states.Select(s => "history" + s + "_MenuItem"), prefs.HistoryStatus.States.Select(s => s.Name));
            Assert.Equal(21, prefs.RealTimeColumns.Columns.Count);
            Assert.Equal(prefs.RealTimeColumns.Columns.Select(c => c.Name.Replace("realtime", "history")), prefs.HistoryColumns.Columns.Select(c => c.Name));
            Assert.True(prefs.RealTimeColumns.Columns.All(c => c.IsVisible && c.ColumnWidth.WidthType == WidthType.Autosize));
            Assert.Empty(prefs.RealTimePrinters.Printers);
            Assert.True(prefs.Period == -1 && prefs.RealTimeOrderDirection == ListSortDirection.Descending);

            prefs.HistoryColumns.Columns.Move(3, 0);
            prefs.HistoryColumns.Columns[0].ColumnWidth = new ColumnWidth(WidthType.Offset, 42);
            prefs.RealTimeStatus.States[9].IsChecked = false;
            prefs.HistoryPrinters.Printers.Add(new PrinterData { Name = "Office PDF", ID = "P1", IsPrinterChecked = true, IsVisible = true, IsDeleted = true });
            prefs.Period = (int)MainWindow.MonitoringPeriod.DateRange;
            prefs.StartDate = new DateTime(2024, 2, 29);
            prefs.StopTime = new TimeSpan(18, 30, 5);
            prefs.SearchText = "invoice";
            prefs.HistoryOrderBy = "DocName";
            prefs.HistoryOrderDirection = ListSortDirection.Descending;
            prefs.WindowWidth = 900;
            prefs.Save();
            // The next start reads the settings file again.
            ((ApplicationSettingsBase)typeof(UserPreferences).Assembly.GetType("Monitor.Properties.Settings").GetProperty("Default").GetValue(null)).Reload();

            UserPreferences next = new UserPreferences();
            Assert.Equal(prefs.HistoryColumns.Columns.Select(c => c.Name), next.HistoryColumns.Columns.Select(c => c.Name));
            Assert.True(next.HistoryColumns.Columns[0].ColumnWidth.WidthType == WidthType.Offset && next.HistoryColumns.Columns[0].ColumnWidth.OffsetValue == 42);
            Assert.False(next.RealTimeStatus.States[9].IsChecked);
            PrinterData printer = next.HistoryPrinters.Printers.Single();
            Assert.True(printer.ID == "P1" && printer.Name == "Office PDF" && printer.IsDeleted && printer.IsPrinterChecked);
            Assert.True(next.Period == 11 && next.StartDate == new DateTime(2024, 2, 29) && next.StopTime == new TimeSpan(18, 30, 5));
            Assert.True(next.SearchText == "invoice" && next.HistoryOrderBy == "DocName" && next.HistoryOrderDirection == ListSortDirection.Descending);
            Assert.Equal(900, next.WindowWidth);
        }
    }
}
