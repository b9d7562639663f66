using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using VelraNia.Mobile.Core.Customers;
using VelraNia.Mobile.Core.Geofences;
using VelraNia.Mobile.Core.Jobs;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Validation;
using VelraNia.Mobile.Services.Mapping;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    public class ModelTests
    {
        [Fact]
        public void JobMapperCarriesRestrictionsAddressAndAttachments()
        {
            IDomainMapper<Job, JobModel> mapper = new JobDomainMapper(new JobAddressDomainMapper(), new JobStageDomainMapper(), new GeofenceDomainMapper());
            var model = new JobModel
            {
                JobId = 7, Name = "Roof", RestrictionTypeTask = 2,
                JobAddress = new JobAddressModel { JobId = 7, Street = "1 Main", StateProv = "ON" },
                JobStage = new JobStageModel(3, 1, "Active", 0),
                Attachments = new[] { new Models.AttachmentModel { AttachmentId = Guid.NewGuid(), FileName = "a.jpg", ThumbnailUrl = "t" } }
            };

            var job = mapper.MapToEntity(model);
            var back = mapper.MapToModel(job);

            // Task restriction type 2 maps to Excluded.
            Assert.Equal(CSRestrictionType.Excluded, job.RestrictionTypeTask);
            Assert.Equal(3, job.JobStageId);
            // StateProv on the model is State on the entity, both ways.
            Assert.Equal("ON", job.JobAddress.State);
            Assert.Equal("t", back.Attachments.Single().ThumbnailUrl);
            Assert.Equal("ON", back.JobAddress.StateProv);
        }

        [Fact]
        public void EmployeeMapperCarriesTheTokenAndPermissions()
        {
            IDomainMapper<Employee, EmployeeModel> mapper = new Core.Employees.EmployeeWebModelDomainMapper(new Core.Employees.EmployeePermissionWebDomainMapper());
            var model = new EmployeeModel
            {
                EmployeeId = 3, Email = "ann@example.com", Password = "token-1", KioskPin = "1234",
                Permissions = new EmployeePermissionModel { EmployeeId = 3, KioskRole = 1, ViewWhosWorking = true, RestrictEmployeeIds = new List<int> { 4, 5 } }
            };

            var employee = mapper.MapToEntity(model);

            // The password and kiosk PIN are carried into the entity unchanged.
            Assert.Equal(("token-1", "1234"), (employee.Password, employee.KioskPin));
            Assert.Equal((3, (byte)1, true), (employee.Permissions.EmployeeId, employee.Permissions.KioskRole, employee.Permissions.ViewWhosWorking));
            Assert.Equal(new[] { 4, 5 }, employee.Permissions.RestrictEmployeeIds);
        }

        [Fact]
        public void CustomerMapperKeepsServerAndLocalIdsApart()
        {
            IDomainMapper<Customer, CustomerModel> mapper = new CustomerDomainMapper(new ContactDomainMapper(new ContactPhoneDomainMapper()));
            var model = new CustomerModel
            {
                CustomerId = 40, Type = CustomerType.Business, BusinessName = "Acme",
                Contacts = new List<ContactModel> { new ContactModel { ContactId = 5, FirstName = "Ann", JobIds = new List<int> { 7 } } }
            };

            var customer = mapper.MapToEntity(model);
            // A customer known only locally: its Id comes back as RemoteId and CustomerId as -1.
            var back = mapper.MapToModel(new Customer { Id = 12, Type = CustomerType.Individual });

            // Contacts take the customer's server id.
            Assert.Equal(40, customer.Contacts.Single().CustomerId);
            Assert.Equal(12, back.RemoteId);
            Assert.Equal(-1, back.CustomerId);
        }

        [Fact]
        public void ClockEventToModelMarksMissingEndPositionAsNotSupported()
        {
            // No end time or end position is set.
            var clockEvent = new ClockEvent { ClockEventId = 9, Start = DateTime.UtcNow.AddHours(-1), StartLatitude = 43.6, StartLongitude = -79.4, StartPositionAccuracy = 5, EventType = ClockEvent.EventTypeMobile };

            var model = clockEvent.ToModel();

            Assert.Equal(43.6, model.StartPosition.Latitude);
            Assert.Equal(PositionStatus.NotSupported, model.EndPosition.PositionStatus);
            // The model passes validation without an end position.
            Assert.True(MobileValidation.Validate(model).IsValid);
        }

        [Fact]
        public void ClockEventComparitorComparesDeeply()
        {
            var start = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            var comparer = new ClockEventComparitor();

            Assert.True(comparer.Equals(new ClockEvent { Start = start, End = start, Notes = "a" }, new ClockEvent { Start = start, End = start, Notes = "a" }));
            Assert.False(comparer.Equals(new ClockEvent { Start = start, End = start, Notes = "a" }, new ClockEvent { Start = start, End = start, Notes = "b" }));
        }

        [Fact]
        public void AttachmentIsDifferentOnlyWhenStoredValuesDiffer()
        {
            var id = Guid.NewGuid();

            // LocalPath is ignored in the comparison; FileName is not.
            Assert.False(new Attachment { AttachmentId = id, FileName = "a" }.AreDifferent(new Attachment { AttachmentId = id, FileName = "a", LocalPath = "/x" }));
            Assert.True(new Attachment { AttachmentId = id, FileName = "a" }.AreDifferent(new Attachment { AttachmentId = id, FileName = "b" }));
        }

        [Fact]
        public void CompanySettingsAndPermissionsAreDifferentWhenOnlyJobStagesOrInvoiceEditingChange()
        {
            // Each side differs from the default only in that one field.
            Assert.True(new CompanySettings { JobStagesEnabled = true }.AreDifferent(new CompanySettings()));
            Assert.True(new EmployeePermission { EditInvoices = true }.AreDifferent(new EmployeePermission()));
        }

        [Fact]
        public void DomainTablesMapToSqliteColumnsAndKeys()
        {
            // An in-memory SQLite database, so no file is left behind.
            using (var db = new SQLiteConnection(":memory:"))
            {
                db.CreateTable<ClockEvent>();
                var mapping = db.GetMapping<ClockEvent>();
                db.Insert(new ClockEvent { Start = DateTime.UtcNow });
                db.Insert(new ClockEvent { Start = DateTime.UtcNow });

                Assert.Equal("LocalId", mapping.PK.Name);
                // Navigation and position properties are not stored as columns.
                Assert.DoesNotContain(mapping.Columns, c => c.Name == "Job" || c.Name == "StartPosition");
                // LocalId is assigned on insert, counting from 1.
                Assert.Equal(new[] { 1, 2 }, db.Table<ClockEvent>().Select(c => c.LocalId).ToArray());
            }
        }

        [Fact]
        public void ClockEventValidatorChecksEventType()
        {
            Assert.True(new ClockEventModelValidator().Validate(new Models.ClockEventModel { EventType = 3 }).IsValid);
            // Event type 3 is accepted and 4 rejected.
            Assert.False(new ClockEventModelValidator().Validate(new Models.ClockEventModel { EventType = 4 }).IsValid);
        }

        [Fact]
        public void BreakValidatorRejectsEndBeforeStart()
        {
            var start = DateTime.UtcNow;

            Assert.True(new BreakModelValidator().Validate(new BreakModel { Start = start, End = start.AddMinutes(15) }).IsValid);
            // An end 15 minutes after the start passes; one 15 minutes before it fails.
            Assert.False(new BreakModelValidator().Validate(new BreakModel { Start = start, End = start.AddMinutes(-15) }).IsValid);
        }

        [Fact]
        public void JobValidatorNeedsNameAndKnownTaskRestriction()
        {
            Assert.True(new JobModelValidator().Validate(new JobModel { Name = "Roof", RestrictionTypeTask = 1 }).IsValid);
            Assert.False(new JobModelValidator().Validate(new JobModel { Name = "", RestrictionTypeTask = 1 }).IsValid);
            // Task restriction 3 is rejected, while 1 passes and 2 maps to Excluded.
            Assert.False(new JobModelValidator().Validate(new JobModel { Name = "Roof", RestrictionTypeTask = 3 }).IsValid);
        }

        [Fact]
        public void LoginValidatorNeedsEmailAndPassword()
        {
            Assert.True(MobileValidation.MobileLoginValidator.Validate(new MobileLoginModel { Email = "a@b.c", Password = "pw" }).IsValid);
            // A missing password fails.
            Assert.False(MobileValidation.MobileLoginValidator.Validate(new MobileLoginModel { Email = "a@b.c" }).IsValid);
        }

        [Fact]
        public void EmployeeReadsFromServerJson()
        {
            // Numbers in the JSON read as enums: DateTimeFormat 1 is DMY and TaggedOption 2 is
            // Daily.
            const string json = @"{""EmployeeId"":12,""CompanyId"":3,""FirstName"":""Ann"",""Role"":1,""DateTimeFormat"":1,
                ""TaggedOption"":2,""DateCreated"":""2024-05-01T08:00:00Z"",
                ""Permissions"":{""EmployeeId"":12,""KioskRole"":1,""RestrictEmployeeIds"":[4,5],""ViewTimeSheets"":true}}";

            var employee = JsonConvert.DeserializeObject<EmployeeModel>(json);

            Assert.Equal(12, employee.EmployeeId);
            Assert.Equal(Locale.DateTimeLocale.CSDateTimeFormat.DMY, employee.DateTimeFormat);
            Assert.Equal(EmailNotificationType.Daily, employee.TaggedOption);
            Assert.True(employee.Permissions.ViewTimeSheets);
            Assert.Equal(new List<int> { 4, 5 }, employee.Permissions.RestrictEmployeeIds);
        }

        [Fact]
        public void JobReadsFromServerJsonWithStageAndGeofence()
        {
            const string json = @"{""JobId"":7,""Name"":""Roof"",""JobStage"":{""StageId"":3,""CompanyId"":1,""Name"":""Active"",""Order"":2},
                ""Geofence"":{""Identifier"":""j7"",""Latitude"":43.6,""Longitude"":-79.4,""Radius"":150,""EnterActions"":1}}";

            var job = JsonConvert.DeserializeObject<JobModel>(json);

            Assert.Equal(3, job.JobStage.StageId);
            Assert.Equal(2, job.JobStage.Order);
            // EnterActions 1 carries the HasNotification flag.
            Assert.True(job.Geofence.EnterActions.HasFlag(CSRegionActionFlags.HasNotification));
        }
    }
}
