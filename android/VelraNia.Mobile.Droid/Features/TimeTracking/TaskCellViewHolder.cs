/*
 * Binds one task picker row. It shows the task's trimmed name, shows its trimmed code when there
 * is one, and publishes the row's TaskPickerItem on the given subject when the row is tapped.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class TaskCellViewHolder : RecyclerView.ViewHolder
    {
        public TextView TaskNameTextView { get; }
        public TextView TaskCodeTextView { get; }

        public TaskCellViewHolder(View view) : base(view)
        {
            TaskNameTextView = view.FindViewById<TextView>(Resource.Id.taskName);
            TaskCodeTextView = view.FindViewById<TextView>(Resource.Id.taskCode);
        }

        internal void Bind(TaskPickerItem item, Subject<TaskPickerItem> taskSub)
        {
            // A new listener is set on every bind and replaces the previous one, so a recycled row
            // always reports the item it currently shows.
            ItemView.SetOnClickListener(new OnClickListener(v => taskSub.OnNext(item)));

            TaskNameTextView.Text = item.Task.NameTrim;
            // An empty code removes the code view with Gone. The other branch resets Visibility
            // because a recycled row may have been hidden.
            if (string.IsNullOrEmpty(item.Task.CodeTrim))
            {
                TaskCodeTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                TaskCodeTextView.Visibility = ViewStates.Visible;
                TaskCodeTextView.Text = item.Task.CodeTrim;
            }
        }

    }
}
