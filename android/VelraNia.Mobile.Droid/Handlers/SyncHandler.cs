/*
 * Keeps the Android sync account in step with the signed-in employee. Signing out disables sync
 * and removes the account, and signing in creates an account named after the employee's email and
 * turns sync on. SyncUtils and the AccountManager extensions do the platform work.
 */
using System;
using Android.Accounts;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Synchronization;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Employees;
using Serilog;

namespace VelraNia.Mobile.Droid.Handlers
{
    public class SyncHandler
    {
        /// <summary>
        /// ID of the user last handled. 0 means none.
        /// </summary>
        int _currentUserId = 0;

        public SyncHandler(IEmployeeService employeeService, Configuration config)
        {
            // When the environment is named "local" the handler never subscribes, so no sync
            // account is managed.
            if (config.Environment.Name != "local")
            {
                employeeService.CurrentUser.Subscribe(OnAppUserUpdated);
            }
        }

        void OnAppUserUpdated(Employee user)
        {
            // A repeat emission for the same user is skipped. Null always passes, so a sign-out is
            // handled each time.
            if (user != null && user.EmployeeId == _currentUserId)
            {
                return;
            }

            Log.Information("SyncHandler - Responding to application user update - {email}", user?.Email ?? "NA");

            var accountManager = (AccountManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AccountService);
            var account = SyncUtils.GetAccountForSync(accountManager);
            var registered = SyncUtils.IsSyncRegistered(account);
            
            if (user == null)
            {
                _currentUserId = 0;
                
                if (account == null)
                {
                    return;
                }

                if (registered)
                {
                    SyncUtils.SetSyncEnabled(account, false);
                }

                accountManager.RemoveAccountCompat(account);
            }
            else
            {
                _currentUserId = user.EmployeeId;
                
                if (account == null)
                {
                    account = new Account(user.Email, "velrania.com");
                    accountManager.AddAccountExplicitly(account, null, null);
                }
                else if (account.Name != user.Email)
                {
                    // The email has changed, so the old account is removed and one for the new
                    // email is created. Registration is read again because the earlier flag
                    // described the old account.
                    accountManager.RemoveAccountCompat(account);
                    
                    if (registered)
                    {
                        SyncUtils.SetSyncEnabled(account, false);
                    }
                    
                    account = new Account(user.Email, "velrania.com");
                    accountManager.AddAccountExplicitly(account, null, null);
                    registered = SyncUtils.IsSyncRegistered(account);
                }

                // Sync is enabled only when it is not already registered, so existing sync
                // settings for the account are left alone.
                if (!registered)
                {
                    SyncUtils.SetSyncEnabled(account, true);
                }
            }
        }
    }
}
