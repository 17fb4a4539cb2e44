/*
 * Follows print jobs through WafService's monitoring calls on the TestMonitor databases, recreated
 * for each test instance. Start opens a job on printer P1 for a fixed user and machine and returns
 * its id, which the update, finish, archive and delete calls then address. Jobs lists P1's current
 * or archived jobs across statuses 0 to 10, and a start and stop of zero take every job. The
 * update and removal calls return an empty string on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace WAFServiceNamespace.Tests
{
    public class MonitoringTests
    {
        private readonly string Oem = Installation.Fresh("Monitor");
        private readonly WafService service = new WafService();
        private static readonly List<string> Printers = new List<string> { "P1" };
        /// <summary>
        /// Range(0, 11) gives 0 through 10, so no status filters a job out.
        /// </summary>
        private static readonly List<int> AllStatuses = Enumerable.Range(0, 11).ToList();

        private long Start(string docName)
        {
            // Key is the new job's id; Value reports whether a job was started at all.
            return service.StartJob("P1", "Office PDF", Oem, "ann", "office", "pc1", docName, 7).Key;
        }

        private List<MonitoringData> Jobs(bool archived, long start = 0, long stop = 0)
        {
            return service.GetMonitoringData(Printers, start, stop, AllStatuses, null, null, archived, false, Oem).ToList();
        }

        [Fact]
        public void PrintJobIsRecordedFromStartToFinish()
        {
            long job = Start("Invoice.doc");

            Assert.Equal("", service.UpdateJobStatusInfo(job, 2, "printing", Oem));
            Assert.Equal("", service.UpdateJobPageInfo(job, 3, Oem));
            Assert.Equal("", service.UpdateJobFileInfo(job, "/out/Invoice.pdf", "Office", 2, Oem));
            Assert.Equal("", service.UpdateJobStatusInfo(job, 4, "printed", Oem));
            Assert.Equal("", service.FinishJob(job, "/out/Invoice.pdf", Oem));

            // Status 4 together with the name filter Invoice picks out this job alone.
            MonitoringData data = service.GetMonitoringData(Printers, 0, 0, new List<int> { 4 }, null, "Invoice", false, false, Oem).Single();
            Assert.True(data.EntryIndex == job && data.Page == 3 && data.ProfileName == "Office" && data.Location == 2 && data.PDFPath == "/out/Invoice.pdf");
            Assert.True(data.StartPrinting > 0 && data.StopPrinting >= data.StartPrinting && data.Stop >= data.Start);
            Assert.Equal(1, service.GetNewMonitoringDataCount(Printers, 0, 0, new List<int> { 4 }, false, Oem));
            Assert.True(service.PrinterHasMonitoringData(Oem, "P1"));
            // Old printers come back as pairs of printer name and id, here Office PDF and P1.
            Assert.Equal(new KeyValuePair<string, string>("Office PDF", "P1"), service.GetOldMonitoringPrinters(Oem).Single());
        }

        [Fact]
        public void ErrorsGoToTheHistoryAndTurnALaterRemovalIntoARetry()
        {
            long failed = Start("Failed.doc"), removed = Start("Removed.doc");

            Assert.Equal("", service.UpdateJobErrorInfo(failed, "paper jam", "12", Oem));
            // A second error is joined to the history with ! and replaces the error number.
            Assert.Equal("", service.UpdateJobErrorInfo(failed, "offline", "13", Oem));
            Assert.Equal("", service.UpdateJobStatusInfo(failed, 7, "removed", Oem));
            Assert.Equal("", service.UpdateJobStatusInfo(removed, 7, "removed", Oem));

            List<MonitoringData> jobs = Jobs(false);
            MonitoringData failedJob = jobs.Single(j => j.EntryIndex == failed);
            // Setting status 7 on a job that had errors stores 10 instead, while the error-free
            // job keeps 7.
            Assert.True(failedJob.History == "paper jam!offline" && failedJob.ErrorNumber == "13" && failedJob.Status == 10);
            Assert.Equal(7, jobs.Single(j => j.EntryIndex == removed).Status);
        }

        [Fact]
        public void ArchivedAndDeletedJobsLeaveTheList()
        {
            long archived = Start("A.doc"), deleted = Start("B.doc"), filtered = Start("C.doc"), unfinished = Start("D.doc");
            DateTime now = DateTime.Now;
            long custom = service.StartCustomJob("P1", "Office PDF", Oem, "ann", "office", "pc1", now, 4, 8, "E.doc", "/out/E.pdf", "Office", now);
            // D.doc is left unfinished; the custom job is started through its own call, already
            // carrying its output path and profile.
            foreach (long job in new[] { archived, deleted, filtered, custom })
                service.FinishJob(job, "", Oem);

            // Ids are passed as int in EntryIndex; only the id is set on these MonitoringData
            // objects.
            Assert.Equal("", service.ArchiveSelectedMonitorData(new List<MonitoringData> { new MonitoringData { EntryIndex = (int)archived } }, Oem));
            Assert.Equal("", service.DeleteSelectedMonitorData(new List<MonitoringData> { new MonitoringData { EntryIndex = (int)deleted } }, Oem));
            Assert.Equal("", service.DeleteByFilterMonitoringData(Printers, 0, 0, AllStatuses, "C.doc", Oem));

            // Only the unfinished and custom jobs remain current; the archived, deleted and
            // filter-deleted jobs are gone from the list.
            Assert.Equal(new long[] { unfinished, custom }, Jobs(false).Select(j => (long)j.EntryIndex).OrderBy(i => i));
            Assert.Equal(3, Jobs(true).Count);
            // A time range also takes the jobs that have not finished yet.
            Assert.Contains(unfinished, Jobs(false, now.AddHours(-1).ToFileTimeUtc(), DateTime.Now.AddHours(1).ToFileTimeUtc()).Select(j => (long)j.EntryIndex));
            // ArchiveAll empties the current list, and DeleteAll then empties the archived one.
            Assert.Equal("", service.ArchiveAllMonitorData(Oem));
            Assert.Empty(Jobs(false));
            Assert.Equal("", service.DeleteAllMonitorData(Oem));
            Assert.Empty(Jobs(true));
        }

        [Fact]
        public void SwitchedOffMonitoringRecordsNothingAndKeepsItsHistory()
        {
            service.AddMonitoringHistory(Oem, true);
            // Null signals the switch succeeded. The two history calls bracket one period, which
            // gives a single history entry.
            Assert.Null(service.SetPrinterMonitorEnabling(Oem, false));
            service.AddMonitoringHistory(Oem, false);
            service.SaveRecordPagesSetting(Oem, true);

            Assert.False(service.GetPrinterMonitorEnabling(Oem));
            // While monitoring is off, StartJob answers with id -1 and false, so nothing is
            // recorded.
            Assert.Equal(new KeyValuePair<long, bool>(-1, false), service.StartJob("P1", "Office PDF", Oem, "ann", "office", "pc1", "A.doc", 1));
            MonitoringHistoryData history = service.GetMonitoringHistoryData(Oem).Single();
            Assert.True(history.StopDate >= history.StartDate);
            // The record-pages setting is kept apart from the on/off switch.
            Assert.True(service.GetRecordPagesSetting(Oem));
            service.SetPrinterMonitorEnabling(Oem, true);
            Assert.True(service.StartJob("P1", "Office PDF", Oem, "ann", "office", "pc1", "A.doc", 1).Value);
            Assert.Equal("", service.DeleteMonitorHistoryData(Oem));
            Assert.Empty(service.GetMonitoringHistoryData(Oem));
        }
    }
}
