/*
 * Builds the read-only details screen of a time-off request from two fragments. The footer
 * fragment reuses the button-bar layout and shows one cancel button in its left section, only when
 * a cancel listener was set. It styles the button red or grey from its cancelEnabled argument and
 * forwards taps to the listener. The details fragment carries the request and policy models as
 * JSON strings in its arguments. When its view is created, it deserializes them into a
 * TimeOffDetailsAdapter shown in a vertical list.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;
using Newtonsoft.Json;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffRequestDetailsFooterFragment : Fragment, View.IOnClickListener
    {
        const string CancelEnabledKey = "cancel_enabled";

        public Button CancelButton { get; private set; }
        /// <summary>
        /// Held weakly, so the fragment does not keep the listener alive; a collected target makes
        /// the tap do nothing.
        /// </summary>
        WeakReference<IOnCancelTappedListener> _cancelListener;

        /// <summary>
        /// The flag is kept in the arguments bundle, so it is still available if the fragment is
        /// recreated.
        /// </summary>
        public static TimeOffRequestDetailsFooterFragment CreateInstance(bool cancelEnabled)
        {
            var arguments = new Bundle();
            arguments.PutBoolean(CancelEnabledKey, cancelEnabled);
            var fragment = new TimeOffRequestDetailsFooterFragment() { Arguments = arguments };
            return fragment;
        }

        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.cancel_request:

                    // Nothing happens when no listener was set.
                    if (_cancelListener == null) break;

                    if (_cancelListener.TryGetTarget(out var listener))
                    {
                        listener.OnCancelTapped();
                    }
                    break;

                default:
                    // Only the cancel button registers this fragment as its click listener, so any
                    // other id is unexpected here.
                    throw new System.NotImplementedException("Invalid Case in TimeoffDetails footer fragment");

            }
        }

        /// <summary>
        /// Changes visibility immediately only if the view already exists; otherwise OnViewCreated
        /// decides from the stored listener. Passing null clears the listener and hides the button.
        /// </summary>
        public void SetOnCancelTappedListner(IOnCancelTappedListener listener)
        {
            if (listener == null)
            {
                _cancelListener = null;
                if (CancelButton != null)
                    CancelButton.Visibility = ViewStates.Gone;
                return;
            }
            if (_cancelListener == null) _cancelListener = new WeakReference<IOnCancelTappedListener>(listener);
            else _cancelListener.SetTarget(listener);

            if (CancelButton != null)
                CancelButton.Visibility = ViewStates.Visible;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.button_bar, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var left = view.FindViewById<LinearLayout>(Resource.Id.ll_options_bar_left);
            var right = view.FindViewById<LinearLayout>(Resource.Id.ll_options_bar_right);
            // Uses only the left section of the shared button bar for the cancel action.
            right.Visibility = ViewStates.Gone;
            left.Visibility = ViewStates.Visible;

            CancelButton = view.FindViewById<Button>(Resource.Id.cancel_request);
            CancelButton.Text = LocalizedStrings.CancelTimeOffRequest;
            CancelButton.SetOnClickListener(this);

            // The button shows only if a listener was set before the view was created and is still
            // alive.
            if (_cancelListener != null && _cancelListener.TryGetTarget(out var l)) 
            {
                CancelButton.Visibility = ViewStates.Visible;
                
                int textColor;
                // A missing key defaults to enabled, showing the red cancel text. False shows grey
                // text saying the request cannot be cancelled.
                if (Arguments.GetBoolean(CancelEnabledKey, true))
                {
                    textColor = ContextCompat.GetColor(Context, Resource.Color.csDarkRed_RF);
                    CancelButton.Text = LocalizedStrings.CancelTimeOffRequest;
                    CancelButton.SetTextColor(new Color(textColor));
                }
                else
                {
                    textColor = ContextCompat.GetColor(Context, Resource.Color.csColorGrey);
                    CancelButton.Text = LocalizedStrings.CannotCancelRequest;
                    CancelButton.SetTextColor(new Color(textColor));
                }
            }
            else CancelButton.Visibility = ViewStates.Gone;
        }
    }

    public class TimeOffRequestDetailsFragment : RecyclerFragment
    {
        const string RequestModelKey = "requestModel";
        const string EmprequestModelKey = "emp_req_model";
        const string IsRequestKey = "is_request";

        /// <summary>
        /// Both models are stored as JSON strings so that they fit in the Bundle and survive
        /// recreation. isRequest defaults to false, which hides the remaining-hours line in the
        /// adapter.
        /// </summary>
        public static TimeOffRequestDetailsFragment CreateInstance(TimeOffRequestModel timeOffRequestModel, 
            TimeOffEmployeePolicyModel timeOffEmployeePolicyModel, bool isRequest = false)
        {
            var arguments = new Bundle();
            arguments.PutString(RequestModelKey, JsonConvert.SerializeObject(timeOffRequestModel));
            arguments.PutString(EmprequestModelKey, JsonConvert.SerializeObject(timeOffEmployeePolicyModel));
            arguments.PutBoolean(IsRequestKey, isRequest);
            var fragment = new TimeOffRequestDetailsFragment() { Arguments = arguments };
            return fragment;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Deserializing on every view creation gives the adapter a fresh model copy each time
            // the view is rebuilt.
            var timeOffRequestModel = JsonConvert.DeserializeObject<TimeOffRequestModel>(Arguments.GetString(RequestModelKey));
            var timeOffEmployeePolicyModel = JsonConvert.DeserializeObject<TimeOffEmployeePolicyModel>(Arguments.GetString(EmprequestModelKey));
            var isRequest = Arguments.GetBoolean(IsRequestKey, false);

            var adapter = new TimeOffDetailsAdapter(timeOffRequestModel, timeOffEmployeePolicyModel, isRequest);

            // RecyclerView comes from the RecyclerFragment base class; a LinearLayoutManager gives
            // the default vertical list.
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            RecyclerView.SetAdapter(adapter);

        }
    }
}
