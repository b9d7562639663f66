/*
 * Permission service for this platform whose check and request methods all throw
 * NotSupportedException. Only PermissionGranted, an observable backed by a Subject, can be used
 * without throwing.
 */
using System;
using VelraNia.Mobile.Services.Permissions;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class PermissionService : IPermissionService
    {
        /// <summary>
        /// The Subject lets this class push bool values, while subscribers see it only through the
        /// read-only IObservable.
        /// </summary>
        private readonly Subject<bool> _permGranted = new Subject<bool>();
        
        public IObservable<bool> PermissionGranted => _permGranted;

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
