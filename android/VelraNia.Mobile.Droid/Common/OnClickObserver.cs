/*
 * Turns view clicks into an observable stream. Each click goes to OnNext, and an exception thrown
 * from OnNext goes to OnError. Disposal sends OnCompleted, then drops the observer.
 */
using System;
using Android.Views;

namespace VelraNia.Mobile.Droid.Common
{
    public class OnClickObserver : Java.Lang.Object, View.IOnClickListener
    {
        IObserver<View> _observer;
        
        public OnClickObserver(IObserver<View> observer)
        {
            _observer = observer;
        }

        void View.IOnClickListener.OnClick(View v)
        {
            try
            {
                _observer?.OnNext(v);
            }
            catch (Exception ex)
            {
                _observer.OnError(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _observer?.OnCompleted();

            // With the observer gone, later clicks and repeated disposal do nothing.
            _observer = null;
        }
    }
}
