/*
 * Numbers each object kind the mobile app syncs, stored in one byte. Values run 1 to 26 and none
 * is 0, so a default value matches no member.
 */
using Newtonsoft.Json;

namespace VelraNia.Mobile.Models.Common
{
    public enum MobileAppObjectSyncType : byte
    {
        Company = 1,
        Employee = 2,
        Job = 3,
        Task = 4,
        Group = 5,
        Comment = 6,
        Customer = 7,
        Contact = 8,
        Quote = 9,
        Invoice = 10,
        Survey = 11,
        Reminder = 12,
        TaxRate = 13,
        Attachment = 14,
        Break = 15,
        ClockEvent = 16,
        /// <summary>
        /// ClockEventAttachment and ClockEventBreak are separate kinds from Attachment and Break.
        /// </summary>
        ClockEventAttachment = 17,
        ClockEventBreak = 18,
        Cost = 19,
        DowntimeEvent = 20,
        Estimator = 21,
        Label = 22,
        Location = 23,
        LocationContact = 24,
        SalesDocument = 25,
        TaskGroup = 26
    }
}
