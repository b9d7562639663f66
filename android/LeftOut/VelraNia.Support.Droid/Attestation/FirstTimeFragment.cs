/*
 * Shows a full-screen dialog before the attestation questions, and the user can leave it only
 * through its continue or cancel button. Clicks on each button are pushed into a subject that
 * IFirstTimeView exposes as an observable, and errors appear as short toasts.
 */
using System;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Support.Droid.Attestation
{
    public class FirstTimeFragment : DrivenFullScreenDialogFragment, IFirstTimeView
    {
        /// <summary>
        /// Not completed in this class; subscribers receive one value per continue click.
        /// </summary>
        private readonly Subject<object> _continueTap = new Subject<object>();
        private readonly Subject<object> _cancelTap = new Subject<object>();
        
        /// <summary>
        /// A fixed tag returned to ITaggedView consumers, separate from any fragment tag.
        /// </summary>
        string ITaggedView.Tag { get { return "first time view"; } }

        IObservable<object> IFirstTimeView.ContinueTap => _continueTap;

        IObservable<object> IFirstTimeView.CancelTap => _cancelTap;

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var d = base.OnCreateDialog(savedInstanceState);
            
            // The fragment flag and the dialog itself are both made non-cancelable, so neither
            // back press nor a touch outside can dismiss it, and the user must pick a button.
            Cancelable = false; //back button
            d.SetCancelable(false); // no cancel on back press done here too
            d.SetCanceledOnTouchOutside(false); // no cancel on click off form
            return d;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_first_time, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var continueBtn = view.FindViewById(Resource.Id.attestation_first_continue);
            var cancelBtn = view.FindViewById(Resource.Id.attestation_first_cancel);
            // Each button hands its clicks to the matching subject, which is what the presenter
            // observes.
            continueBtn.SetOnClickObserver(_continueTap);
            cancelBtn.SetOnClickObserver(_cancelTap);
        }
        
        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }
    }
}
