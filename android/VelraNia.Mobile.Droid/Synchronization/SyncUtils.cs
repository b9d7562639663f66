using System.Linq;
using Android.Accounts;
using Android.Content;
using Android.OS;

namespace VelraNia.Mobile.Droid.Synchronization
{
    /// <summary>
    /// The Android account of the signed-in user and its automatic sync through the sync content provider.
    /// </summary>
    public static class SyncUtils
    {
        const string AccountType = "velrania.com";
        const string ContentAuthority = "com.phonegap.velrania.provider.sync";

        public static Account GetAccountForSync(AccountManager accountManager)
        {
            // The first account of this type, or null when the device has none.
            return accountManager.GetAccountsByType(AccountType).FirstOrDefault();
        }

        public static bool IsSyncRegistered(Account account)
        {
            // A null account counts as not registered.
            return account != null && ContentResolver.GetSyncAutomatically(account, ContentAuthority);
        }

        public static void SetSyncEnabled(Account account, bool enabled)
        {
            // Both the syncable flag (1 or 0) and automatic sync are set, so enabling needs both
            // calls.
            ContentResolver.SetIsSyncable(account, ContentAuthority, enabled ? 1 : 0);
            ContentResolver.SetSyncAutomatically(account, ContentAuthority, enabled);
        }

        public static void RemoveAccountCompat(this AccountManager accountManager, Account account)
        {
            // RemoveAccountExplicitly exists from API 22. The older call is asynchronous with no
            // callback, so removal may not be finished when it returns.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
            {
                accountManager.RemoveAccountExplicitly(account);
            }
            else
            {
                accountManager.RemoveAccount(account, null, null);
            }
        }
    }
}
