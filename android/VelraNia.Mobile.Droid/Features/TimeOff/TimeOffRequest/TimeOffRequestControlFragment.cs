/*
 * Provides the bottom button bar of the time-off request flow: a Next button whose label and arrow
 * icon follow the current step, and a Cancel button. The host registers a listener, which is held
 * weakly, and reports the current step through ChangeNextButtonText. Tapping Next passes the
 * stored ControlStatus back to that listener. Cancel asks for confirmation and then finishes the
 * activity with a Canceled result. When the view is created, the step is reset to Notes.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffRequestControlFragment : Fragment, View.IOnClickListener
    {
        Button _nextButton;

        /// <summary>
        /// The step that Next reports on a tap, kept even while the button does not exist.
        /// </summary>
        ControlStatus _currentControlStatus;
        /// <summary>
        /// Held weakly so that this fragment does not keep the listener alive; a collected target
        /// turns Next taps into no-ops.
        /// </summary>
        WeakReference<IOnControlSelected> _onControlSelected;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.button_bar, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _nextButton = view.FindViewById<Button>(Resource.Id.btn_action);
            _nextButton.Text = LocalizedStrings.Next;
            _nextButton.SetOnClickListener(this);

            var cancelBtn = view.FindViewById<Button>(Resource.Id.btn_cancel);
            cancelBtn.Text = LocalizedStrings.Cancel;
            cancelBtn.SetOnClickListener(this);

            // Starts at the full-days step, which sets the status to Notes and overwrites any
            // status set before the view existed.
            ChangeNextButtonText(RequestDurationType.FullDays);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Null clears the listener. Otherwise an existing WeakReference is retargeted instead of
        /// being replaced.
        /// </summary>
        public void SetOnControllSelectedListener(IOnControlSelected listener)
        {
            if (listener == null)
            {
                _onControlSelected = null;
                return;
            }

            if (_onControlSelected == null)
            {
                _onControlSelected = new WeakReference<IOnControlSelected>(listener);
            }
            else
            {
                _onControlSelected.SetTarget(listener);
            }
        }

        /// <summary>
        /// FullDays maps to the Notes step and PartialDays maps to SelectHours. Any other duration
        /// type changes nothing.
        /// </summary>
        public void ChangeNextButtonText(RequestDurationType requestDurationType)
        {
            switch (requestDurationType)
            {
                default:
                    return;

                case RequestDurationType.FullDays:
                    ChangeNextButtonText(ControlStatus.Notes);
                    return;

                case RequestDurationType.PartialDays:
                    ChangeNextButtonText(ControlStatus.SelectHours);
                    return;
            }
        }

        public void ChangeNextButtonText(ControlStatus controlStatus)
        {
            // The status is stored before the null check, so a click still reports it. The label
            // and icon only update once the button exists.
            _currentControlStatus = controlStatus;
            if (_nextButton == null) return;

            // Only SendRequest, the submit step, has no arrow. A status not covered below keeps
            // the old text, and its icon is cleared because setIcon stays false.
            var setIcon = false;
            switch (controlStatus)
            {
                case ControlStatus.SelectHours:
                    _nextButton.Text = LocalizedStrings.SelectHours;
                    setIcon = true;
                    break;

                case ControlStatus.SendRequest:
                    _nextButton.Text = LocalizedStrings.SubmitRequest;
                    setIcon = false;
                    break;

                case ControlStatus.Notes:
                case ControlStatus.Confirm:
                    _nextButton.Text = LocalizedStrings.Next;
                    setIcon = true;
                    break;

            }

            if (setIcon)
                _nextButton.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, 
                    ContextCompat.GetDrawable(Context, Resource.Drawable.icon_action_arrow_next), null);
            else _nextButton.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, null, null);
        }

        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.btn_action:

                    // With no listener set, or once the listener has been collected, the tap does
                    // nothing.
                    if (_onControlSelected == null) return;

                    if (_onControlSelected.TryGetTarget(out var listener))
                    {
                        listener.OnControlSelected(_currentControlStatus);
                    }

                    break;

                case Resource.Id.btn_cancel:

                    // Only the confirming choice closes the activity. The Canceled result lets the
                    // caller tell that no request was submitted.
                    Dialogs.Confirm(Context, LocalizedStrings.AreYouSure, 
                        LocalizedStrings.AreYouSureYouWishToCancelThisRequestAllProgressForThisRequestWillBeDiscarded,
                        LocalizedStrings.YesDiscardRequest, result =>
                        {
                            if (result)
                            {
                                Activity.SetResult(Android.App.Result.Canceled);
                                Activity.Finish();
                            }
                        }, LocalizedStrings.NoContinueProgress).Show();

                    break;
            }
        }
    }
}
