/*
 * Offers synchronous checks for five device permissions and requests for two of them, location and
 * notification. The request methods return void, and PermissionGranted exposes an observable of
 * booleans.
 */
using System;

namespace VelraNia.Mobile.Services.Permissions
{
    public interface IPermissionService
    {
        IObservable<bool> PermissionGranted { get; }

        bool CheckLocationPermission();
        bool CheckNotificationPermission();
        bool CheckStoragePermission();
        bool CheckCameraPermission();
        bool CheckGalleryPermission();

        void RequestLocationPermission();
        void RequestNotificationPermission();
    }
}
