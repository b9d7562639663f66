/*
 * Holds shared numeric codes for the mobile models: enums for clock, comment, contact, customer,
 * notification, position, post and quote data, plus plain byte or int constants for invoice
 * fields, which compare as raw numbers. Many enums give one value several names, so an alias
 * parses to and equals the same number.
 */
using System;

namespace VelraNia.Mobile.Models {
    #region enums

    public enum ClockEventAction {
        ClockedIn = 0,
        ClockedOut = 1,
        Switched = 2,
        AdminClockedOut = 3,
        ClockTimeout = 4,
        ContextUpdate = 5
    }

    /// <summary>
    /// Starts at 1, so a default value of 0 matches no association.
    /// </summary>
    public enum CommentAssociationType : byte {
        Job = 1,
        Customer = 2,
        Quote = 3,
        Invoice = 4,
        Equipment = 5,
        Note = 6,
        Proposal = 7
    }

    public enum ContactPhoneType : byte {
        Work = 0,
        Mobile = 1,
        Home = 2,
        Other = 3,
        Fax = 4,
        Office = Work,
        Business = Work
    }

    /// <summary>
    /// Only two values exist, and every alias maps to 0 or 1; for example, Commercial and Vendor
    /// both equal Business, 1.
    /// </summary>
    public enum CustomerType : byte {
        Individual = 0,
        Business = 1,
        Personal = Individual,
        Person = Individual,
        Company = Business,
        Residential = Individual,
        Commercial = Business,
        Client = Individual,
        Vendor = Business
    }

    public enum EmailNotificationType : byte {
        Never = 0,
        Individual = 1,
        Summary = 2,
        Individually = Individual,
        Daily = Summary,
        IndividualEmails = Individual
    }

    /// <summary>
    /// Values are implicit, counting up from ClockEvent at 0 to CrewMember at 5.
    /// </summary>
    public enum NotificationEntityType {
        ClockEvent = 0,
        Job,
        Task,
        Employee,
        EmployeePermission,
        CrewMember
    }

    /// <summary>
    /// Implicit numbering runs from NotPermitted at 1 to PositionFound at 12; Available equals Ok
    /// at 0, and Mock equals MockLocationDetected at 4.
    /// </summary>
    public enum PositionStatus {
        Ok = 0,
        NotPermitted,
        NotEnabled,
        NotAvailable,
        MockLocationDetected,
        NotSupported,
        Error,
        FromCache,
        NotCollected,
        Unavailable,
        Valid,
        Pending,
        PositionFound,
        Available = Ok,
        Mock = MockLocationDetected
    }

    public enum PostStatus {
        Success,
        ValidationError,
        ServerError,
        Forbidden,
        Warning
    }

    public static class InvoiceDiscountType {
        public const byte None = 0;
        public const byte Percentage = 1;
        public const byte Flat = 2;
    }

    public static class InvoiceDueDateType {
        public const int Net30 = 0;
        public const int Net60 = 1;
        public const int Net90 = 2;
        public const int Custom = 3;
    }

    /// <summary>
    /// Each code is a distinct power of two, so several statuses can be OR'd into one int mask; for
    /// example, PastDue | Paid = 12.
    /// </summary>
    public static class InvoiceStatusType {
        public const int Draft = 1;
        public const int AwaitingPayment = 2;
        public const int PastDue = 4;
        public const int Paid = 8;
        public const int BadDebt = 16;
        public const int Canceled = 32;
    }

    public static class InvoiceTransactionMethodType {
        public const int Cash = 1;
        public const int Card = 2;
        public const int Check = 3;
        public const int Other = 4;
    }

    public static class InvoiceTransactionStatusType {
        /// <summary>
        /// Pending is 0, so an unset int reads as Pending.
        /// </summary>
        public const int Pending = 0;
        public const int Completed = 1;
        public const int Failed = 2;
        public const int Canceled = 3;
        public const int Reversed = 4;
    }

    public enum QuoteDiscountType : byte {
        None = 0,
        Percentage = 1,
        FixedAmount = 2,
        Percent = Percentage,
        FlatRate = FixedAmount
    }

    /// <summary>
    /// Each status is its own bit and all fit the byte, so combinations work; for example, Draft |
    /// Accepted = 9. Sent, Created and Cancelled reuse existing bits.
    /// </summary>
    [Flags]
    public enum QuoteStatusType : byte {
        Draft = 1,
        Pending = 2,
        ChangesRequested = 1 << 2,
        Accepted = 1 << 3,
        NotAccepted = 1 << 4,
        Canceled = 1 << 5,
        Sent = Pending,
        Created = Draft,
        Cancelled = Canceled
    }

    #endregion
}
