/*
 * Builds lists of runtime permissions and filters them down to those the app still has to handle
 * on the running Android version. The check and request helpers each start from a fixed set,
 * either camera or media and storage, append any extra permissions, and pass the list to one of
 * two filters. Both filters share the same switch of known permissions and API-level windows,
 * tested through IsBetweenBuildVersion. The self-check filter yields permissions that are not
 * granted, and the fragment filter yields those for which a rationale should be shown. Results are
 * lazy and are evaluated again on each enumeration.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;

namespace VelraNia.Mobile.Droid.Helpers
{
    public static class PermissionHelper
    {
        /// <summary>
        /// The cast to IEnumerable&lt;string&gt; makes this call bind to the list overload below.
        /// Without it the string[] argument would pick this same overload again and recurse without
        /// end.
        /// </summary>
        public static IEnumerable<string> CheckSelfExternalFilePermissions(this Context context,
            params string[] additionalPermissions) => CheckSelfExternalFilePermissions(context, (IEnumerable<string>)additionalPermissions);

        public static IEnumerable<string> CheckSelfExternalFilePermissions(this Context context,
            IEnumerable<string> additionalPermissions = null)
        {
            // Modern media permissions and legacy storage permissions share one list because the
            // filter drops whichever ones do not apply to the running API level. With nothing
            // granted, an API 30 device gets back only ReadExternalStorage, while an API 34 device
            // gets the three ReadMedia permissions.
            List<string> permissions = new()
            {
                Android.Manifest.Permission.ReadMediaAudio,
                Android.Manifest.Permission.ReadMediaImages,   
                Android.Manifest.Permission.ReadMediaVideo,
                // Keep support for API 32: https://developer.android.com/reference/android/Manifest.permission#READ_EXTERNAL_STORAGE
                Android.Manifest.Permission.ReadExternalStorage,
                // Keep support for API 18: https://developer.android.com/reference/android/Manifest.permission#WRITE_EXTERNAL_STORAGE
                Android.Manifest.Permission.WriteExternalStorage
            };
            
            // Extra permissions are appended after the defaults, in order, and duplicates are not
            // removed, so a permission already in the list can be yielded twice.
            if (!additionalPermissions.IsNullOrEmpty())
                permissions.AddRange(additionalPermissions);

            // Nothing is checked until the caller enumerates the result, and each enumeration
            // checks the grants again.
            return context.FilterForDeniedSelfCheckPermissions(permissions);
        }

        /// <summary>
        /// Works like the storage check but starts from Camera alone, which the filter checks on
        /// every API level.
        /// </summary>
        public static IEnumerable<string> CheckSelfCameraPermissions(this Context context,
            IEnumerable<string> additionalPermissions = null)
        {
            List<string> permissions = new()
            {
                Android.Manifest.Permission.Camera
            };

            if (!additionalPermissions.IsNullOrEmpty())
                permissions.AddRange(additionalPermissions);

            return context.FilterForDeniedSelfCheckPermissions(permissions);
        }

        /// <summary>
        /// Uses the same permission set as CheckSelfExternalFilePermissions but filters on whether
        /// the fragment should show a rationale, not on grant state.
        /// </summary>
        public static IEnumerable<string> ShouldRequestExternalFilePermissions(
            this Fragment fragment,
            IEnumerable<string> additionalPermissions = null)
        {
            List<string> permissions = new()
            {
                Android.Manifest.Permission.ReadMediaAudio,
                Android.Manifest.Permission.ReadMediaImages,   
                Android.Manifest.Permission.ReadMediaVideo,
                // Keep support for API 32: https://developer.android.com/reference/android/Manifest.permission#READ_EXTERNAL_STORAGE
                Android.Manifest.Permission.ReadExternalStorage,
                // Keep support for API 18: https://developer.android.com/reference/android/Manifest.permission#WRITE_EXTERNAL_STORAGE
                Android.Manifest.Permission.WriteExternalStorage
            };

            if (!additionalPermissions.IsNullOrEmpty())
                permissions.AddRange(additionalPermissions);

            return fragment.FilterForDeniedShouldShowRequestPermissions(permissions);
        }

        public static IEnumerable<string> ShouldRequestCameraPermissions(
            this Fragment fragment,
            IEnumerable<string> additionalPermissions = null)
        {
            List<string> permissions = new()
            {
                Android.Manifest.Permission.Camera
            };

            if (!additionalPermissions.IsNullOrEmpty())
                permissions.AddRange(additionalPermissions);

            return fragment.FilterForDeniedShouldShowRequestPermissions(permissions);
        }

        /// <summary>
        /// Tests the running SDK level against an inclusive range, and a null end leaves the range
        /// open above. On API 30, (JellyBean, S_V2) covers 16 to 32 and returns true, while (Donut,
        /// JellyBeanMr2) covers 4 to 18 and returns false.
        /// </summary>
        public static bool IsBetweenBuildVersion(BuildVersionCodes start, BuildVersionCodes? end = null)
        {
            var isBetween = false;

            if (end.HasValue)
            {
                isBetween = (int) Build.VERSION.SdkInt >= (int) start && (int) Build.VERSION.SdkInt <= (int) end;
            }
            else
            {
                isBetween = (int) Build.VERSION.SdkInt >= (int) start;
            }

            return isBetween;
        }

        /// <summary>
        /// The cast routes the array to the IEnumerable overload instead of back into this params
        /// overload.
        /// </summary>
        public static IEnumerable<string> FilterForDeniedSelfCheckPermissions(this Context context,
            params string[] permissionList) => FilterForDeniedSelfCheckPermissions(context, (IEnumerable<string>)permissionList);

        /// <summary>
        /// Yields, in input order, each permission that applies to the running API level and is not
        /// granted. The switch has no default case, so any permission it does not list is never
        /// yielded, and a new extra permission must be added here before it can be reported at all.
        /// </summary>
        public static IEnumerable<string> FilterForDeniedSelfCheckPermissions(this Context context,
            IEnumerable<string> permissionList)
        {
            foreach (var permission in permissionList)
                switch (permission)
                {
                    // These permissions apply on every API level, so only the grant state decides.
                    case Android.Manifest.Permission.AccessCoarseLocation:
                    case Android.Manifest.Permission.ReceiveBootCompleted:
                    case Android.Manifest.Permission.AccessFineLocation:
                    case Android.Manifest.Permission.AccessMockLocation:
                    case Android.Manifest.Permission.AccessNetworkState:
                    case Android.Manifest.Permission.AccessLocationExtraCommands:
                    case Android.Manifest.Permission.AccessWifiState:
                    case Android.Manifest.Permission.Camera:
                    case Android.Manifest.Permission.Internet:
                    case Android.Manifest.Permission.ReadSyncSettings:
                    case Android.Manifest.Permission.WriteSyncSettings:
                        if (ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                    // Background location is reported only from API 29 (Q) up.
                    case Android.Manifest.Permission.AccessBackgroundLocation:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Q) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                    // Reported only from API 18 (JellyBeanMr2) up.
                    case Android.Manifest.Permission.BindNotificationListenerService:
                        if (IsBetweenBuildVersion(BuildVersionCodes.JellyBeanMr2) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                    // ForegroundService is reported only from API 28 (P) up.
                    case Android.Manifest.Permission.ForegroundService:
                        if (IsBetweenBuildVersion(BuildVersionCodes.P) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                    // The account permissions are checked only on API 1 through 23 (M) inclusive,
                    // and from API 24 up they are never yielded.
                    case Android.Manifest.Permission.AuthenticateAccounts:
                    case Android.Manifest.Permission.ManageAccounts:
                    case Android.Manifest.Permission.GetAccounts:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Base, BuildVersionCodes.M) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                    // Media read permissions and PostNotifications count only from API 33
                    // (Tiramisu).
                    case Android.Manifest.Permission.ReadMediaImages:
                    case Android.Manifest.Permission.PostNotifications:
                    case Android.Manifest.Permission.ReadMediaAudio:
                    case Android.Manifest.Permission.ReadMediaVideo:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Tiramisu) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                    // ReadExternalStorage counts from API 16 to 32 inclusive, which never overlaps
                    // the ReadMedia window, so the storage list yields one read set or the other,
                    // never both.
                    case Android.Manifest.Permission.ReadExternalStorage:
                        if (IsBetweenBuildVersion(BuildVersionCodes.JellyBean, BuildVersionCodes.S_V2) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                    // ScheduleExactAlarm is reported only from API 31 (S) up.
                    case Android.Manifest.Permission.ScheduleExactAlarm:
                        if (IsBetweenBuildVersion(BuildVersionCodes.S) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                        {
                            yield return permission;
                        }

                        break;
                    // WriteExternalStorage counts only from API 4 (Donut) to 18 (JellyBeanMr2), so
                    // on API 19 and later it is never yielded.
                    case Android.Manifest.Permission.WriteExternalStorage:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Donut, BuildVersionCodes.JellyBeanMr2) &&
                            ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                            yield return permission;
                        break;
                }
        }

        /// <summary>
        /// Mirrors the self-check filter case for case, including the API windows and the dropping
        /// of unlisted permissions. It yields a permission when the fragment reports that a
        /// rationale should be shown, and it does not look at grant state.
        /// </summary>
        public static IEnumerable<string> FilterForDeniedShouldShowRequestPermissions(this Fragment fragment,
            IEnumerable<string> permissionList)
        {
            foreach (var permission in permissionList)
                switch (permission)
                {
                    case Android.Manifest.Permission.AccessCoarseLocation:
                    case Android.Manifest.Permission.ReceiveBootCompleted:
                    case Android.Manifest.Permission.AccessFineLocation:
                    case Android.Manifest.Permission.AccessMockLocation:
                    case Android.Manifest.Permission.AccessNetworkState:
                    case Android.Manifest.Permission.AccessLocationExtraCommands:
                    case Android.Manifest.Permission.AccessWifiState:
                    case Android.Manifest.Permission.Camera:
                    case Android.Manifest.Permission.Internet:
                    case Android.Manifest.Permission.ReadSyncSettings:
                    case Android.Manifest.Permission.WriteSyncSettings:
                        // Permissions in this group go straight to the rationale check on every
                        // API level.
                        if (fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                    case Android.Manifest.Permission.AccessBackgroundLocation:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Q) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                    case Android.Manifest.Permission.BindNotificationListenerService:
                        if (IsBetweenBuildVersion(BuildVersionCodes.JellyBeanMr2) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                    case Android.Manifest.Permission.ForegroundService:
                        if (IsBetweenBuildVersion(BuildVersionCodes.P) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                    case Android.Manifest.Permission.AuthenticateAccounts:
                    case Android.Manifest.Permission.ManageAccounts:
                    case Android.Manifest.Permission.GetAccounts:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Base, BuildVersionCodes.M) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                    case Android.Manifest.Permission.ReadMediaImages:
                    case Android.Manifest.Permission.PostNotifications:
                    case Android.Manifest.Permission.ReadMediaAudio:
                    case Android.Manifest.Permission.ReadMediaVideo:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Tiramisu) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                    case Android.Manifest.Permission.ReadExternalStorage:
                        if (IsBetweenBuildVersion(BuildVersionCodes.JellyBean, BuildVersionCodes.S_V2) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                    case Android.Manifest.Permission.ScheduleExactAlarm:
                        if (IsBetweenBuildVersion(BuildVersionCodes.S) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                        {
                            yield return permission;
                        }

                        break;
                    case Android.Manifest.Permission.WriteExternalStorage:
                        if (IsBetweenBuildVersion(BuildVersionCodes.Donut, BuildVersionCodes.JellyBeanMr2) &&
                            fragment.ShouldShowRequestPermissionRationale(permission))
                            yield return permission;
                        break;
                }
        }
    }
}
