/*
 * Per-employee row keyed by EmployeeId that holds one last-sync timestamp for each data area.
 */
using System;
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain
{
    public class Settings
    {
        [PrimaryKey]
        public int EmployeeId { get; set; }

        public DateTime LastSyncTasks { get; set; }

        public DateTime LastSyncJobs { get; set; }

        public DateTime LastSyncEmployees { get; set; }

        public DateTime LastSyncCrew { get; set; }

        public DateTime LastSyncPermissions { get; set; }

        public DateTime LastSyncGroups { get; set; }

        public DateTime LastSyncAttestationSurveys { get; set; }

        public DateTime LastSyncAttestationQuestions { get; set; }

        public DateTime LastSyncDefaultReminders { get; set; }

        public DateTime LastSyncNewComments { get; set; }

        public DateTime LastSyncSendComments { get; set; }

        public DateTime LastSyncCompanySettings { get; set; }

        public DateTime LastSyncCustomers { get; set; }

        public DateTime LastSyncNewQuotes { get; set; }

        public DateTime LastSyncNewInvoices { get; set; }

        /// <summary>
        /// Shared baseline date. It is static readonly because a DateTime cannot be const, and its
        /// Kind is Unspecified.
        /// </summary>
        public static readonly DateTime FullSyncDate = new DateTime(2014, 6, 16);

        /// <summary>
        /// Sets all fifteen timestamps to the baseline. A new LastSync property left out of this
        /// constructor would default to DateTime.MinValue instead.
        /// </summary>
        public Settings()
        {
            LastSyncJobs = FullSyncDate;
            LastSyncTasks = FullSyncDate;
            LastSyncCrew = FullSyncDate;
            LastSyncPermissions = FullSyncDate;
            LastSyncGroups = FullSyncDate;
            LastSyncEmployees = FullSyncDate;
            LastSyncAttestationSurveys = FullSyncDate;
            LastSyncAttestationQuestions = FullSyncDate;
            LastSyncDefaultReminders = FullSyncDate;
            LastSyncNewComments = FullSyncDate;
            LastSyncSendComments = FullSyncDate;
            LastSyncCompanySettings = FullSyncDate;
            LastSyncCustomers = FullSyncDate;
            LastSyncNewQuotes = FullSyncDate;
            LastSyncNewInvoices = FullSyncDate;
        }
    }
}
