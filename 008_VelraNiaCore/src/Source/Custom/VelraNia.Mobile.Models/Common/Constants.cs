using Newtonsoft.Json;

namespace VelraNia.Mobile.Models.Common
{
    public enum MobileAppObjectSyncType : byte
    {
        COMPANY_SETTINGS = 1,
        EMPLOYEE = 2,
        JOB = 3,
        TASK = 4,
        GROUP = 5,
        COMMENT = 6,
        CUSTOMER = 7,
        CONTACT = 8,
        QUOTE = 9,
        INVOICE = 10,
        SURVEY = 11,
        REMINDER = 12,
        TAX_RATE = 13
    }
}
