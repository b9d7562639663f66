/*
 * Binds one clock-event row of the timeline from CellItem: time, description, accuracy, an
 * optional task name and a connector image. Selection is drawn separately by ToggleViewState. Bind
 * calls it last, and it can also be called alone when only the selection changes, to switch the
 * text weight and choose between large and small location icons.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.UI.TimeTracking.Timeline;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class ClockCellViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleTextView { get; }
        public TextView AccuracyTextView { get; }
        public TextView TimeTextView { get; }
        public TextView TaskNameTextView { get; }
        public ImageView LocationConnector { get; }
        public ImageView LocationIconLarge { get; }
        public ImageView LocationIconSmall { get; }
        public ImageView DisabledIconLarge { get; }
        public ImageView DisabledIconSmall { get; }

        public LinearLayout IconContainer { get; }

        /// <summary>
        /// Must be set before Bind or ToggleViewState is called, since both read it without a null
        /// check.
        /// </summary>
        public ClockCellDataItem CellItem { get; set; }

        public ClockCellViewHolder(View view) : base(view)
        {
            TitleTextView = view.FindViewById<TextView>(Resource.Id.cell_title);
            AccuracyTextView = view.FindViewById<TextView>(Resource.Id.accuracy_tv);
            TimeTextView = view.FindViewById<TextView>(Resource.Id.time_tv);
            TaskNameTextView = view.FindViewById<TextView>(Resource.Id.task_name_tv);

            LocationConnector = view.FindViewById<ImageView>(Resource.Id.location_connector);
            LocationIconLarge = view.FindViewById<ImageView>(Resource.Id.location_icon_lg);
            LocationIconSmall = view.FindViewById<ImageView>(Resource.Id.location_icon_sm);
            DisabledIconLarge = view.FindViewById<ImageView>(Resource.Id.disabled_icon_lg);
            DisabledIconSmall = view.FindViewById<ImageView>(Resource.Id.disabled_icon_sm);

            IconContainer = view.FindViewById<LinearLayout>(Resource.Id.icon_container);
        }

        public void Bind()
        {
            // The type is read once and drives both the connector decision and the task-name
            // decision.
            var type = CellItem.DataItem.ItemType;

            TimeTextView.Text = CellItem.DataItem.TimeDisplay;
            TitleTextView.Text = CellItem.DataItem.Description;
            AccuracyTextView.Text = CellItem.DataItem.AccuracyDescription;

            // The connector is hidden for work starts, end events and job switches, and shown for
            // every other event. Invisible keeps its space so that rows stay aligned.
            LocationConnector.Visibility = type == TimelineDataItemType.WorkStart
                || type == TimelineDataItemType.End
                || CellItem.DataItem.IsJobSwitch
                ? ViewStates.Invisible : ViewStates.Visible;

            // Only work start and work resume events show the task name; every other type
            // collapses the view with Gone.
            if (type == TimelineDataItemType.WorkStart
                || type == TimelineDataItemType.WorkResume)
            {
                TaskNameTextView.Visibility = ViewStates.Visible;
                TaskNameTextView.Text = CellItem.DataItem.TaskName;
            }
            else
            {
                TaskNameTextView.Visibility = ViewStates.Gone;
            }

            ToggleViewState();
        }

        /// <summary>
        /// After this runs, exactly one of the four location icons is visible: a large icon when
        /// selected, a small one otherwise, and the disabled variant when the location lacks valid
        /// coordinates. Example: an unselected event with invalid coordinates shows only
        /// DisabledIconSmall, with normal-weight title and time.
        /// </summary>
        public void ToggleViewState()
        {
            if (CellItem.IsSelected)
            {
                TitleTextView.Typeface = Typeface.DefaultBold;
                TimeTextView.Typeface = Typeface.DefaultBold;

                // Both small icons are hidden first, so a row recycled from the unselected state
                // never shows icons of both sizes.
                DisabledIconSmall.Visibility = ViewStates.Gone;
                LocationIconSmall.Visibility = ViewStates.Gone;

                if (!CellItem.DataItem.Location.HasValidCoordinates)
                {
                    DisabledIconLarge.Visibility = ViewStates.Visible;
                    LocationIconLarge.Visibility = ViewStates.Gone;
                }
                else
                {
                    LocationIconLarge.Visibility = ViewStates.Visible;
                    DisabledIconLarge.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                TitleTextView.Typeface = Typeface.Default;
                TimeTextView.Typeface = Typeface.Default;

                // Both large icons are hidden first for the same reason, before one of the small
                // icons is chosen.
                DisabledIconLarge.Visibility = ViewStates.Gone;
                LocationIconLarge.Visibility = ViewStates.Gone;

                if (!CellItem.DataItem.Location.HasValidCoordinates)
                {
                    DisabledIconSmall.Visibility = ViewStates.Visible;
                    LocationIconSmall.Visibility = ViewStates.Gone;
                }
                else
                {
                    LocationIconSmall.Visibility = ViewStates.Visible;
                    DisabledIconSmall.Visibility = ViewStates.Gone;
                }
            }
        }
    }
}
