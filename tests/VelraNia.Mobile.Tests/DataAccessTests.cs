using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Core.ClockEvents;
using VelraNia.Mobile.Core.Jobs;
using VelraNia.Mobile.Core.Tasks;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Services.DataPersistence;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    // The project's database on a temporary file, with the data access classes wired as the modules wire them
    public class LocalDatabase : IDisposable
    {
        /// <summary>
        /// A new folder per fixture instance, so test classes never share a database file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "velrania-db-" + Guid.NewGuid().ToString("N"));

        public LocalDatabase()
        {
            Directory.CreateDirectory(_folder);
            Database = new VelraNiaDatabase(new DatabaseConfiguration(_folder));
            // Kept as a property so tests can read the breaks table directly, and handed to the
            // clock event access, which saves a clock event's breaks through it.
            Breaks = new ClockEventBreakDataAccess(Database);
            RestrictedEmployees = Plain<JobRestrictionEmployee>();
            JobAddresses = Plain<JobAddress>();
            LastUsed = Plain<LastUsedEmployeeItem>();
            // One attachments access is shared by the job, clock event and face attachment
            // accesses.
            var attachments = Plain<Attachment>();
            // Jobs and Tasks are built before ClockEvents because the clock event access takes
            // them to fill in each event's Job and Task.
            Jobs = new JobDataAccess(Database, Plain<Geofence>(), JobAddresses, RestrictedEmployees, Plain<JobRestrictionGroup>(),
                Plain<TaskRestrictionJob>(), LastUsed, Plain<JobStage>(), new JobAttachmentDataAccess(Database, attachments));
            Tasks = new TaskDataAccess(Database, Plain<TaskRestrictionGroup>(), Plain<TaskRestrictionEmployee>());
            ClockEvents = new ClockEventDataAccess(Database, Breaks, Plain<ClockEventLocation>(), new ClockEventAttachmentDataAccess(Database, attachments),
                new ClockEventFaceAttachmentDataAccess(Database, attachments), Plain<ClockEventTimeChange>(), Plain<ClockException>(),
                Plain<Response>(), Jobs, Tasks);
        }

        public VelraNiaDatabase Database { get; }
        public IDataAccess<ClockEvent> ClockEvents { get; }
        public IDataAccess<ClockEventBreak> Breaks { get; }
        public IDataAccess<Job> Jobs { get; }
        public IDataAccess<TaskCode> Tasks { get; }
        public IDataAccess<JobRestrictionEmployee> RestrictedEmployees { get; }
        public IDataAccess<JobAddress> JobAddresses { get; }
        public IDataAccess<LastUsedEmployeeItem> LastUsed { get; }

        /// <summary>
        /// Tables without data access logic of their own go through the shared generic access; T
        /// needs a parameterless constructor.
        /// </summary>
        public IDataAccess<T> Plain<T>() where T : new() => new SharedSQLiteDataAccess<T>(Database);

        /// <summary>
        /// The date is fixed, so equal arguments give equal Start values, which the duplicate test
        /// relies on. Each break lasts 15 minutes from its offset: hour 8 with offset 60 gives
        /// 09:00 to 09:15. TaskId is always 20.
        /// </summary>
        public static ClockEvent Shift(int employeeId, int jobId = 10, int hour = 8, params int[] breakMinutes)
        {
            var start = new DateTime(2026, 3, 2, hour, 0, 0, DateTimeKind.Utc);
            return new ClockEvent
            {
                EmployeeId = employeeId, JobId = jobId, TaskId = 20, Start = start, CreatedDate = start,
                Breaks = breakMinutes.Select(m => new ClockEventBreak { Start = start.AddMinutes(m), End = start.AddMinutes(m + 15) }).ToList()
            };
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// The fixture database is shared by every test of the class and never cleared, so each test
    /// uses its own employee, job or quote id and filters its reads by it.
    /// </summary>
    public class ClockEventDataAccessTests : IClassFixture<LocalDatabase>
    {
        private readonly LocalDatabase _db;

        public ClockEventDataAccessTests(LocalDatabase db)
        {
            _db = db;
        }

        [Fact]
        public void AnInsertedClockEventComesBackWithItsBreaks()
        {
            var shift = LocalDatabase.Shift(101, breakMinutes: new[] { 60, 180 });
            _db.ClockEvents.Insert(shift);

            var found = _db.ClockEvents.Find(_ => _.LocalId == shift.LocalId);

            // LocalId is assigned by the insert.
            Assert.NotEqual(0, shift.LocalId);
            Assert.Equal(shift.Start, found.Start);
            Assert.Equal(2, found.Breaks.Count);
            // Inserting the event stamps each break with the event's LocalId.
            Assert.All(found.Breaks, b => Assert.Equal(shift.LocalId, b.LocalClockEventId));
        }

        [Fact]
        public void APredicateGetReturnsOnlyTheMatchingClockEvents()
        {
            // Hour 14 gives the second shift of 103 a different Start, so it is not taken as a
            // copy of the first.
            _db.ClockEvents.InsertAll(new[] { LocalDatabase.Shift(102), LocalDatabase.Shift(103), LocalDatabase.Shift(103, hour: 14) });

            var found = _db.ClockEvents.Get(_ => _.EmployeeId == 103).ToList();

            Assert.Equal(2, found.Count);
            Assert.All(found, e => Assert.Equal(103, e.EmployeeId));
        }

        [Fact]
        public void GetFillsInTheJobAndTaskOfEachClockEvent()
        {
            // Job 11 differs from Shift's default job; task 20 is the TaskId Shift always sets.
            _db.Jobs.Insert(new Job { JobId = 11, Name = "Roof" });
            _db.Tasks.Insert(new TaskCode { TaskId = 20, Name = "Framing" });
            _db.ClockEvents.Insert(LocalDatabase.Shift(104, jobId: 11));

            // Get() returns the other tests' events too, hence the filter.
            var found = _db.ClockEvents.Get().Single(e => e.EmployeeId == 104);

            Assert.Equal("Roof", found.Job.Name);
            Assert.Equal("Framing", found.Task.Name);
        }

        [Fact]
        public void ANewClockEventForTheSameEmployeeStartJobAndTaskIsNotStoredTwice()
        {
            _db.ClockEvents.Insert(LocalDatabase.Shift(105));
            var again = LocalDatabase.Shift(105);
            again.Notes = "second copy";
            // Same employee, Start, job and task as the first insert; one row is expected to
            // remain, holding the second copy's notes.
            _db.ClockEvents.Insert(again);

            Assert.Equal("second copy", Assert.Single(_db.ClockEvents.GetBase(_ => _.EmployeeId == 105)).Notes);
        }

        [Fact]
        public void AnUpdateStoresTheChangeAndStampsTheUpdatedDate()
        {
            var shift = LocalDatabase.Shift(106);
            _db.ClockEvents.Insert(shift);

            shift.Notes = "left early";
            _db.ClockEvents.Update(shift);

            var found = _db.ClockEvents.Find(_ => _.LocalId == shift.LocalId);
            Assert.Equal("left early", found.Notes);
            // Shift leaves UpdatedDate unset, so a value here comes from Update.
            Assert.NotNull(found.UpdatedDate);
        }

        [Fact]
        public void DeletingAClockEventAlsoDeletesItsBreaks()
        {
            var shift = LocalDatabase.Shift(107, breakMinutes: new[] { 30 });
            _db.ClockEvents.Insert(shift);

            _db.ClockEvents.Delete(shift);

            Assert.Null(_db.ClockEvents.Find(_ => _.LocalId == shift.LocalId));
            // The breaks table is read directly because the deleted event can no longer be found.
            Assert.Empty(_db.Breaks.GetBase(_ => _.LocalClockEventId == shift.LocalId));
        }

        [Fact]
        public void DeletingOneBreakKeepsTheOtherBreaksOfItsClockEvent()
        {
            var shift = LocalDatabase.Shift(108, breakMinutes: new[] { 30, 90 });
            _db.ClockEvents.Insert(shift);

            // Removes only the 30-minute break; the one at 90 minutes and the event itself must
            // remain.
            _db.Breaks.Delete(shift.Breaks[0]);

            Assert.Equal(new[] { shift.Breaks[1].Start }, _db.Breaks.Get(_ => _.LocalClockEventId == shift.LocalId).Select(_ => _.Start));
            Assert.NotNull(_db.ClockEvents.Find(_ => _.LocalId == shift.LocalId));
        }
    }

    public class ContactDataAccessTests : IClassFixture<LocalDatabase>
    {
        private readonly LocalDatabase _db;

        public ContactDataAccessTests(LocalDatabase db)
        {
            _db = db;
        }

        [Fact]
        public void AContactLinkedAgainToAJobItWasUnlinkedFromListsThatJob()
        {
            var jobContacts = _db.Plain<JobContact>();
            var contacts = new ContactDataAccess(_db.Database, _db.Plain<ContactPhone>(), jobContacts);
            var contact = new Contact { ContactId = 77, FirstName = "Ann", JobIds = new List<int>() };
            contacts.Insert(contact);
            // A soft-deleted link to job 7 exists before the update adds job 7 again.
            jobContacts.Insert(new JobContact { JobId = 7, ContactId = contact.Id, IsDeleted = true });

            contact.JobIds = new List<int> { 7 };
            contacts.Update(contact);

            // Exactly one live link is expected, not a second row beside the deleted one.
            Assert.Equal(new[] { 7 }, jobContacts.Get(_ => _.ContactId == contact.Id && _.IsDeleted == false).Select(_ => _.JobId));
        }
    }

    public class JobDataAccessTests : IClassFixture<LocalDatabase>
    {
        private readonly LocalDatabase _db;

        public JobDataAccessTests(LocalDatabase db)
        {
            _db = db;
        }

        [Fact]
        public void AJobComesBackWithItsRestrictionsAndAddress()
        {
            _db.Jobs.Insert(new Job { JobId = 201, Name = "Barn", RestrictedEmployeeIds = new List<int> { 5, 6 }, JobAddress = new JobAddress { JobId = 201, City = "Ames" } });

            var job = _db.Jobs.Find(_ => _.JobId == 201);

            Assert.Equal("Barn", job.Name);
            // Sorted because the stored order is not asserted.
            Assert.Equal(new[] { 5, 6 }, job.RestrictedEmployeeIds.OrderBy(a => a));
            Assert.Equal("Ames", job.JobAddress.City);
        }

        [Fact]
        public void APredicateGetReturnsOnlyTheMatchingJobs()
        {
            _db.Jobs.InsertAll(new[] { new Job { JobId = 202, Name = "Deck", CustomerId = 7 }, new Job { JobId = 203, Name = "Shed", CustomerId = 8 } });

            var jobs = _db.Jobs.Get(_ => _.CustomerId == 7).ToList();

            Assert.Equal("Deck", Assert.Single(jobs).Name);
        }

        [Fact]
        public void SavingAJobReplacesItsRestrictionRows()
        {
            var job = new Job { JobId = 204, Name = "Fence", RestrictedEmployeeIds = new List<int> { 1, 2 } };
            _db.Jobs.Insert(job);

            job.RestrictedEmployeeIds = new List<int> { 2, 3 };
            _db.Jobs.Update(job);

            // Employee 1 is dropped, 2 kept and 3 added; the restriction table is read directly.
            Assert.Equal(new[] { 2, 3 }, _db.RestrictedEmployees.Get(_ => _.JobId == 204).Select(a => a.EmployeeId).OrderBy(a => a));
        }

        [Fact]
        public void DeletingAJobAlsoDeletesItsRestrictionsAddressAndLastUsedEntries()
        {
            var job = new Job { JobId = 205, Name = "Porch", RestrictedEmployeeIds = new List<int> { 9 }, JobAddress = new JobAddress { JobId = 205, City = "Enid" } };
            _db.Jobs.Insert(job);
            // A last-used entry points at the job through EntityId with the job type.
            _db.LastUsed.Insert(new LastUsedEmployeeItem { EmployeeId = 9, EntityId = 205, EntityType = LastUsedEmployeeItem.TypeJob, LastUsedDate = DateTime.UtcNow });

            _db.Jobs.Delete(job);

            Assert.Null(_db.Jobs.Find(_ => _.JobId == 205));
            Assert.Empty(_db.RestrictedEmployees.Get(_ => _.JobId == 205));
            Assert.Empty(_db.JobAddresses.Get(_ => _.JobId == 205));
            Assert.Empty(_db.LastUsed.Get(_ => _.EntityId == 205));
        }
    }

    public class QuoteSectionDataAccessTests : IClassFixture<LocalDatabase>
    {
        private readonly LocalDatabase _db;
        private readonly IDataAccess<QuoteLineItem> _lineItems;
        private readonly IDataAccess<QuoteSection> _sections;

        public QuoteSectionDataAccessTests(LocalDatabase db)
        {
            _db = db;
            _lineItems = new QuoteLineItemDataAccess(db.Database, db.Plain<QuoteLineItemTax>(), db.Plain<QuoteLineItemClockEvent>());
            _sections = new QuoteSectionDataAccess(db.Database, _lineItems);
        }

        /// <summary>
        /// Every line item gets Order equal to its index, Total 10 and one 0.2 tax.
        /// </summary>
        private static QuoteSection Section(int localQuoteId, params string[] lineItems)
        {
            return new QuoteSection
            {
                LocalQuoteId = localQuoteId, Title = "Labour", DateCreated = DateTime.UtcNow,
                LineItemList = lineItems.Select((t, i) => new QuoteLineItem { Title = t, Order = i, Total = 10, TaxList = new List<QuoteLineItemTax> { new QuoteLineItemTax { Description = "VAT", Rate = 0.2m } } }).ToList()
            };
        }

        [Fact]
        public void ASectionComesBackWithItsLineItemsAndTheirTaxes()
        {
            _sections.Insert(Section(301, "Framing", "Roofing"));

            var section = _sections.Find(_ => _.LocalQuoteId == 301);

            Assert.Equal(new[] { "Framing", "Roofing" }, section.LineItemList.Select(a => a.Title));
            Assert.All(section.LineItemList, a => Assert.Equal(301, a.LocalQuoteId));
            // Two items at 10 with a 0.2 rate: 2 × 10 × 0.2 = 4.
            Assert.Equal(4m, section.TaxTotal);
        }

        [Fact]
        public void SavingASectionDropsTheLineItemsNoLongerInIt()
        {
            var section = Section(302, "Framing", "Roofing");
            _sections.Insert(section);

            section.LineItemList.RemoveAt(0);
            _sections.Update(section);

            // section.Id is set by the insert and links the line items to it.
            Assert.Equal("Roofing", Assert.Single(_lineItems.Get(_ => _.LocalSectionId == section.Id)).Title);
        }

        [Fact]
        public void DeletingASectionAlsoDeletesItsLineItemsAndTheirTaxes()
        {
            var section = Section(303, "Framing");
            _sections.Insert(section);
            // Read before the delete, to look for the item's taxes afterwards.
            var lineItemId = section.LineItemList[0].Id;

            _sections.Delete(section);

            Assert.Empty(_lineItems.GetBase(_ => _.LocalSectionId == section.Id));
            Assert.Empty(_db.Plain<QuoteLineItemTax>().Get(_ => _.LocalLineItemId == lineItemId));
        }
    }

    /// <summary>
    /// A database of its own rather than the class fixture, since the test drops every table.
    /// </summary>
    public class VelraNiaDatabaseTests
    {
        [Fact]
        public void DroppingAndCreatingAllTablesLeavesThemEmpty()
        {
            using (var db = new LocalDatabase())
            {
                // Without a row, an empty table would not show that anything was dropped.
                db.Jobs.Insert(new Job { JobId = 401, Name = "Gate" });

                db.Database.DropAllTables();
                db.Database.CreateAllTables();

                Assert.Empty(db.Jobs.Get());
            }
        }
    }
}
