using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    ///     The alert, confirm, progress and picker dialogs the screens show.
    ///     Each returns the dialog created; the caller shows it.
    /// </summary>
    public static class Dialogs
    {
        public class ActionSheetItem
        {
            public int Icon { get; set; }
            public string Text { get; set; }
            public Action Callback { get; set; }
        }

        public class MultiSelectItem<T>
        {
            public string Text { get; set; }
            public bool IsSelected { get; set; }
            public T Value { get; set; }
        }

        /// <summary>
        /// A null okText falls back to LocalizedStrings.Ok. The dialog stays cancelable, so
        /// onPressOk may never run.
        /// </summary>
        public static AlertDialog SimpleAlert(Context context, string title, string message, string okText = null, Action onPressOk = null)
        {
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(okText ?? LocalizedStrings.Ok, (s, e) => onPressOk?.Invoke())
                .Create();
        }

        public static AlertDialog ErrorAlert(Context context, string message)
        {
            return SimpleAlert(context, LocalizedStrings.Error, message);
        }

        public static AlertDialog GenericErrorAlert(Context context)
        {
            return ErrorAlert(context, LocalizedStrings.SorryButAnErrorHasOccurred);
        }

        /// <summary>
        /// Not cancelable: back and outside taps don't dismiss it, so the button is the only way
        /// out.
        /// </summary>
        public static AlertDialog AlertWithContinuation(Context context, string title, string message, Action continuation, string buttonText = null)
        {
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(buttonText ?? LocalizedStrings.Ok, (s, e) => continuation?.Invoke())
                .Create();
        }

        /// <summary>
        ///     Calls back with true when the confirm button is pressed, false when the cancel button is.
        /// </summary>
        public static AlertDialog Confirm(Context context, string title, string message, string positiveText, Action<bool> positiveAction = null, string negativeText = null)
        {
            // positiveAction is called for both buttons, with true for confirm and false for
            // cancel. Because the dialog is not cancelable, one of the two always happens.
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(positiveText ?? LocalizedStrings.Ok, (s, e) => positiveAction?.Invoke(true))
                .SetNegativeButton(negativeText ?? LocalizedStrings.Cancel, (s, e) => positiveAction?.Invoke(false))
                .Create();
        }

        /// <summary>
        /// Shorthand with no cancel callback and a cancelable dialog.
        /// </summary>
        public static AlertDialog SimpleConfirm(Context context, string title, string message, string okText, Action onOk, string cancelText = null)
        {
            return SimpleConfirm(context, title, message, onOk, null, okText, cancelText);
        }

        /// <summary>
        /// When cancelable is true, dismissing by back or outside tap runs neither onOk nor
        /// onCancel.
        /// </summary>
        public static AlertDialog SimpleConfirm(Context context, string title, string message, Action onOk, Action onCancel, string okText = null, string cancelText = null, bool cancelable = true)
        {
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(cancelable)
                .SetPositiveButton(okText ?? LocalizedStrings.Ok, (s, e) => onOk?.Invoke())
                .SetNegativeButton(cancelText ?? LocalizedStrings.Cancel, (s, e) => onCancel?.Invoke())
                .Create();
        }

        public static AlertDialog DestructiveConfirm(Context context, string title, string message, string destructiveActionText, Action onDestructiveAction, string regularNoText = null)
        {
            // The negative button only dismisses. destructiveActionText has no fallback text.
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(destructiveActionText, (s, e) => onDestructiveAction?.Invoke())
                .SetNegativeButton(regularNoText ?? LocalizedStrings.Cancel, (s, e) => { })
                .Create();
        }

        /// <summary>
        /// Not cancelable; the caller must dismiss it. A null title is allowed.
        /// </summary>
        public static ProgressDialog IndeterminateProgress(Context context, string message, string title = null)
        {
            var progress = new ProgressDialog(context);
            progress.SetTitle(title);
            progress.SetMessage(message);
            progress.SetCancelable(false);
            return progress;
        }

        public static DatePickerDialog PickDate(Context context, DateTime date, Action<DateTime> onDatePicked)
        {
            // The Android picker counts months from 0 while DateTime counts from 1. For example,
            // March is 3 here and 2 for the picker.
            return new DatePickerDialog(context, (s, e) => onDatePicked?.Invoke(e.Date), date.Year, date.Month - 1, date.Day);
        }

        public static TimePickerDialog PickTime(Context context, TimeSpan time, Action<TimeSpan> onTimePicked)
        {
            // false selects the 12-hour clock. Seconds are always 0, so picking 2:30 PM gives
            // 14:30:00.
            return new TimePickerDialog(context, (s, e) => onTimePicked?.Invoke(new TimeSpan(e.HourOfDay, e.Minute, 0)), time.Hours, time.Minutes, false);
        }

        public static AlertDialog SingleSelect(Context context, string title, int selectedIndex, Action<int, string> onSelected, params string[] items)
        {
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetSingleChoiceItems(items, selectedIndex, (s, e) =>
                {
                    // Tapping a row calls back and closes at once; there is no OK button. e.Which
                    // indexes items.
                    onSelected?.Invoke(e.Which, items[e.Which]);
                    (s as IDialogInterface)?.Dismiss();
                })
                .SetNegativeButton(LocalizedStrings.Cancel, (s, e) => { })
                .Create();
        }

        /// <summary>
        ///     Calls back with the items selected when the OK button is pressed.
        /// </summary>
        public static AlertDialog MultiSelect<T>(Context context, string title, Action<IEnumerable<MultiSelectItem<T>>> onDone, params MultiSelectItem<T>[] items)
        {
            // Each toggle writes IsSelected straight onto the caller's items, so the changes
            // remain on those objects even after Cancel.
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMultiChoiceItems(items.Select(i => i.Text).ToArray(), items.Select(i => i.IsSelected).ToArray(), (s, e) => items[e.Which].IsSelected = e.IsChecked)
                .SetPositiveButton(LocalizedStrings.Ok, (s, e) => onDone?.Invoke(items.Where(i => i.IsSelected).ToList()))
                .SetNegativeButton(LocalizedStrings.Cancel, (s, e) => { })
                .Create();
        }

        /// <summary>
        /// The cast selects the IEnumerable overload instead of recursing into this one.
        /// </summary>
        public static AlertDialog IconActionSheet(Context context, string titleText, params ActionSheetItem[] actions)
        {
            return IconActionSheet(context, titleText, (IEnumerable<ActionSheetItem>)actions);
        }

        public static AlertDialog IconActionSheet(Context context, string titleText, IEnumerable<ActionSheetItem> actions)
        {
            // The sequence is materialized once, so the adapter and the click handler index the
            // same array with e.Which.
            var items = actions.ToArray();

            return new AlertDialog.Builder(context)
                .SetTitle(titleText)
                .SetAdapter(new ActionSheetAdapter(context, items), (s, e) => items[e.Which].Callback?.Invoke())
                .SetNegativeButton(LocalizedStrings.Cancel, (s, e) => { })
                .Create();
        }

        /// <summary>
        /// Reuses the platform dialog row layout and puts each item's icon to the left of text1.
        /// </summary>
        private class ActionSheetAdapter : ArrayAdapter<string>
        {
            private readonly ActionSheetItem[] _items;

            public ActionSheetAdapter(Context context, ActionSheetItem[] items)
                : base(context, Android.Resource.Layout.SelectDialogItem, Android.Resource.Id.Text1, items.Select(i => i.Text).ToArray())
            {
                _items = items;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = base.GetView(position, convertView, parent);
                var textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);

                // Icon is a drawable resource id, and 0 shows none. It is set on every bind, so a
                // recycled row never keeps another item's icon.
                textView.SetCompoundDrawablesWithIntrinsicBounds(_items[position].Icon, 0, 0, 0);

                return view;
            }
        }
    }
}
