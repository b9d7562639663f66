/*
 * Shows one scheduler picker entry: a title, an optional subtitle, and either a coloured initial
 * badge or a coloured bar, depending on the item's type. CreateInstance stores the item as JSON in
 * the fragment arguments, and OnViewCreated reads it back and fills the inflated layout. The item
 * must therefore be supplied through CreateInstance before the view is created.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.ViewModels;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    [Register("velrania.mobile.android.features.schedule.ScheduleIndexStatusFragment")]
    public class ScheduleIndexStatusFragment : Fragment
    {
        private const string PickerItemKey = "picker_item";

        private TextView _subTitle;
        private TextView _initial;
        private FrameLayout _colorBar;

        private SchedulerPickerItem _pickerItem;
        public static ScheduleIndexStatusFragment CreateInstance(
            SchedulerPickerItem pickerItem)
        {
            var data = new Bundle();
            // Serialising into the arguments Bundle lets the item come back when the system
            // recreates the fragment, since a Bundle holds strings but not arbitrary objects.
            data.PutString(PickerItemKey, JsonConvert.SerializeObject(pickerItem));

            return new ScheduleIndexStatusFragment {Arguments = data};
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(
            LayoutInflater inflater, 
            ViewGroup container, 
            Bundle savedInstanceState)
        {
            return inflater.Inflate(
                Resource.Layout.schedule_index_picker_item, 
                container, 
                false);
        }

        public override void OnViewCreated(
            View view, 
            Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The item is read from the arguments again each time the view is created, not carried
            // over from an earlier view.
            if (Arguments != null)
            {
                var pickerItemString = Arguments.GetString(PickerItemKey);
                this._pickerItem = JsonConvert.DeserializeObject<SchedulerPickerItem>(pickerItemString);
            }

            var title = view.FindViewById<TextView>(Resource.Id.picker_title);
            this._subTitle = view.FindViewById<TextView>(Resource.Id.picker_sub_title);
            this._initial = view.FindViewById<TextView>(Resource.Id.picker_initial);

            this._colorBar = view.FindViewById<FrameLayout>(Resource.Id.picker_bar);

            title.Text = this._pickerItem.Title;

            // With no subtitle the view is removed from layout with Gone, not just left empty.
            if (!string.IsNullOrEmpty(this._pickerItem.SubTitle))
            {
                this._subTitle.Text = this._pickerItem.SubTitle;
            }
            else
            {
                this._subTitle.Visibility = ViewStates.Gone;
            }

            var pickerType = this._pickerItem.Type;

            switch (pickerType)
            {
                case SchedulerPickerType.Initial:
                    this._initial.Visibility = ViewStates.Visible;

                    var initialString = this._pickerItem.Title?.Trim();

                    if (!string.IsNullOrEmpty(initialString))
                    {
                        // StringInfo takes the first text element, not the first char, so a letter
                        // made of several chars, such as a surrogate pair or a base letter plus a
                        // combining accent, stays whole. For example, "  ana" trims to "ana" and
                        // shows "A".
                        var stringInfo = new StringInfo(initialString);

                        this._initial.Text = stringInfo.SubstringByTextElements(0, 1).ToUpper();
                    }
                    else
                    {
                        this._initial.Text = string.Empty;
                    }
                   

                    if (!string.IsNullOrEmpty(this._pickerItem.Color))
                    {
                        // The initial's background is cast to GradientDrawable; tinting recolours
                        // that shape instead of replacing it, and with no Color the layout's own
                        // look stays.
                        var gradientDrawable = (GradientDrawable)this._initial.Background;
                        gradientDrawable.SetTint(Color.ParseColor(this._pickerItem.Color));
                    }

                    break;

                // Each case makes only its own view visible, and types other than these two change
                // neither view.
                case SchedulerPickerType.Color:
                    this._colorBar.Visibility = ViewStates.Visible;

                    if (!string.IsNullOrEmpty(this._pickerItem.Color))
                    {
                        var color = Color.ParseColor(this._pickerItem.Color);
                        this._colorBar.SetBackgroundColor(color);
                    }

                    break;
            }
        }
    }
}
