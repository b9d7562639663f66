/*
 * Every check and request method throws NotSupportedException, so shared code must not call them
 * on Android. PermissionGranted exposes a private Subject as an observable, and nothing in this
 * class pushes values to it.
 */
using VelraNia.Mobile.Services.Permissions;
using System;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class PermissionService : IPermissionService
    {
        public IObservable<bool> PermissionGranted => _permGranted;
        /// <summary>
        /// Created once per service, so every subscriber to PermissionGranted shares the same
        /// subject.
        /// </summary>
        private readonly Subject<bool> _permGranted = new Subject<bool>();

        public bool CheckCameraPermission()
        {
            throw new NotSupportedException();
        }

        public bool CheckGalleryPermission()
        {
            throw new NotSupportedException();
        }

        public bool CheckLocationPermission()
        {
            throw new NotSupportedException();
        }

        public bool CheckNotificationPermission()
        {
            throw new NotSupportedException();
        }

        public bool CheckStoragePermission()
        {
            throw new NotSupportedException();
        }

        public void RequestLocationPermission()
        {
            throw new NotSupportedException();
        }

        public void RequestNotificationPermission()
        {
            throw new NotSupportedException();
        }
    }
}
