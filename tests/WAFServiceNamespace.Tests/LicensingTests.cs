/*
 * Drives WafService's licensing calls on the TestLicensing databases, recreated for each test
 * instance with no provider, licence or key file present. Seats builds a licence set with one
 * licensed, modified seat per machine name. The tests save, update, tamper with or count changes
 * against that set, and read it back through GetLicencesData each time. An empty string from a
 * call means success, and a null set means the stored rows were refused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using Xunit;

namespace WAFServiceNamespace.Tests
{
    /// <summary>
    /// The licensing data behind its checks. The installation has no provider, licence or key file,
    /// so no trial starts and nothing is licensed by a file: the tests begin behind those checks.
    /// </summary>
    public class LicensingTests
    {
        private readonly string Oem = Installation.Fresh("Licensing");
        private readonly WafService service = new WafService();

        private static Licences Seats(params string[] machines)
        {
            // MachineID and FriendlyName are derived from the name, so Seats("PC1") yields
            // LicensedTo PC1 and MachineID id-PC1.
            return new Licences { NtwType = 2, LicencesData = new Collection<LicenceData>(machines.Select(m => new LicenceData { LicensedTo = m, Licensed = true, LicensedToAdditional = "ann", MachineID = "id-" + m, FriendlyName = m, Modified = true }).ToList()) };
        }

        [Fact]
        public void WithoutProviderFileTheLicenceRowHasNoTrial()
        {
            // An empty string marks success, and TryAddTrialData then reports 0.
            Assert.Equal("", service.AddDefaultLicenseData(Oem));
            Assert.Equal(0, service.TryAddTrialData(Oem));

            // The trial's length is the provider file's to give: none, so no expiry date and no answer.
            Assert.False(service.IsTrialDataAdded(Oem));
            Assert.Null(service.IsTrialExpired(Oem));
            Assert.Equal(DateTime.MinValue, service.GetExpirationDate(Oem));
            // The trial quantity starts at 10 and is read back exactly as set.
            Assert.Equal(10, service.GetTrialQuantity(Oem));
            service.SetTrialQuantity(Oem, 5);
            Assert.Equal(5, service.GetTrialQuantity(Oem));
            Assert.NotNull(service.GetLicencesData(Oem, OwnerType.Machine));
        }

        [Fact]
        public void SavedSeatsComeBackUnderTheSeal()
        {
            service.TryAddTrialData(Oem);
            Assert.Equal("", service.SaveLicencesData(Oem, Seats("PC1", "PC2"), OwnerType.Machine));
            // The update names the seat pc1 although it was saved as PC1. The read below finds
            // exactly one seat named pc1, holding the update's user, connection and operations,
            // keeping Licensed from the save, and with a LastOperation set by the service.
            Assert.Equal("", service.UpdateLicencesData(Oem, new LicenceData { LicensedTo = "pc1", LicensedToAdditional = "bob", Connection = ConnectionType.Network, Operations = 3 }, OwnerType.Machine));

            Licences licences = service.GetLicencesData(Oem, OwnerType.Machine);
            Assert.Equal(2, licences.NtwType);
            LicenceData seat = licences.LicencesData.Single(l => l.LicensedTo == "pc1");
            Assert.True(seat.Licensed && seat.LicensedToAdditional == "bob" && seat.Connection == ConnectionType.Network && seat.Operations == 3 && seat.LastOperation > 0);
            // Machine seats do not appear under the user owner type.
            Assert.Empty(service.GetLicencesData(Oem, OwnerType.User).LicencesData);
        }

        [Fact]
        public void SeatsChangedBehindTheServiceAreRefused()
        {
            service.TryAddTrialData(Oem);
            service.SaveLicencesData(Oem, Seats("PC1"), OwnerType.Machine);
            using (SQLiteConnection db = DbManager.CreateConnection(Oem))
            {
                db.Open();
                using (SQLiteCommand command = db.CreateCommand())
                {
                    // Rewrites every LicenseInfo row directly, bypassing the service, so the rows
                    // no longer agree with what the service wrote.
                    command.CommandText = "update LicenseInfo set Licensed='1', Changes='0', Machine=@machine";
                    command.Parameters.AddWithValue("@machine", "PC9");
                    command.ExecuteNonQuery();
                }
            }

            // The altered rows are refused as a whole: the result is null, not a partial set.
            Assert.Null(service.GetLicencesData(Oem, OwnerType.Machine));
        }

        [Fact]
        public void SeatChangesAreCountedUpToTheAllowance()
        {
            service.TryAddTrialData(Oem);
            service.SaveLicencesData(Oem, Seats("PC1"), OwnerType.Machine);

            Assert.True(service.IsUnlicensingAllowed(Oem, OwnerType.Machine, 1));
            // With an allowance of 1, one recorded change uses it up; ResetLicenceChange frees it
            // again, and the set still reads back afterwards.
            Assert.Equal(1, service.SetLicenceChange(Oem, OwnerType.Machine, Seats("PC1").LicencesData.ToList(), 1));
            Assert.False(service.IsUnlicensingAllowed(Oem, OwnerType.Machine, 1));
            Assert.Equal("", service.ResetLicenceChange(Oem));
            Assert.True(service.IsUnlicensingAllowed(Oem, OwnerType.Machine, 1));
            Assert.NotNull(service.GetLicencesData(Oem, OwnerType.Machine));
        }

        [Fact]
        public void ConcurrentSeatsAreGrantedWhileFree()
        {
            service.TryAddTrialData(Oem);

            // An allowance of 1 lets ann take a seat for 3600 and refuses bob while ann holds it.
            Assert.True(service.SaveConcurentLicense(Oem, OwnerType.User, "ann", 1, 3600));
            Assert.False(service.SaveConcurentLicense(Oem, OwnerType.User, "bob", 1, 3600));
            // The lookup matches ann whatever the case of the name.
            Assert.True(service.IsConcurentLicense(Oem, OwnerType.User, "ANN"));
            Assert.Equal("ann", service.GetConcurentLicencesData(Oem, OwnerType.User).Single().LicensedTo);
            service.StopConcurentLicences(Oem, OwnerType.User, new List<LicenceData> { new LicenceData { LicensedTo = "ann" } });
            Assert.True(service.SaveConcurentLicense(Oem, OwnerType.User, "bob", 1, 3600));
            // A timeslot of -1 makes the seat's Stop long.MaxValue.
            service.UpdateTimeslots(Oem, OwnerType.User, new List<LicenceData> { new LicenceData { LicensedTo = "bob", Timeslot = -1, Modified = true } });

            Assert.Equal(long.MaxValue, service.GetConcurentLicencesData(Oem, OwnerType.User).Single().Stop);
            Assert.NotNull(service.GetLicencesData(Oem, OwnerType.User));
        }

        [Fact]
        public void ActivationDatesAreKeptUnderTheSeal()
        {
            service.TryAddTrialData(Oem);
            DateTime start = new DateTime(2030, 1, 2, 3, 4, 5);
            Assert.False(service.IsManualActivationStarted(Oem));

            Assert.Equal("", service.AddStartDate(Oem, start.ToString(), StartDateType.ManualActivation));
            Assert.Equal("", service.AddStartDate(Oem, start.AddDays(1).ToString(), StartDateType.Reactivation));
            Assert.True(service.IsManualActivationStarted(Oem));
            // Each date type is read back separately, and deleting the reactivation date leaves
            // DateTime.MinValue.
            Assert.Equal(start, service.GetManualActivationStartDate(Oem));
            Assert.Equal(start.AddDays(1), service.GetReactivationStartDate(Oem));
            Assert.Equal("", service.DeleteReactivationStartDate(Oem));
            Assert.Equal(DateTime.MinValue, service.GetReactivationStartDate(Oem));
            // The unblocking end only moves forward.
            Assert.True(service.SetUnblockingEndDate(Oem, start.ToFileTimeUtc().ToString()));
            Assert.False(service.SetUnblockingEndDate(Oem, start.AddDays(-1).ToFileTimeUtc().ToString()));
            // The manual activation date also appears in the machine licence set.
            Assert.Equal(start, service.GetLicencesData(Oem, OwnerType.Machine).ManualActivationStartDate);
        }
    }
}
