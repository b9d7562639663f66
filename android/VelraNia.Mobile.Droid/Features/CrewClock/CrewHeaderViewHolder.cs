/*
 * Row holder for a section header that binds a header text stream to its TextView and a selection
 * stream to its CheckBox. Each bind disposes the previous subscription first, so a recycled holder
 * follows only its current row, and Dispose releases both. Values may arrive on any thread;
 * RunInUI applies them on the main thread.
 */
using System;
using System.Reactive.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Object = Java.Lang.Object;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
    internal class CrewHeaderViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public CheckBox CheckBox { get; }
        private readonly Handler _mainUiHandler;
        private readonly TextView _textView;
        private IDisposable _headerTextSub;
        private IDisposable _isSelectedSub;
        public CrewHeaderViewHolder(View view) : base(view)
        {
            _textView = view.FindViewById<TextView>(Resource.Id.header_textview);
            CheckBox = view.FindViewById<CheckBox>(Resource.Id.employees_checkbox);
            // Bound to the main looper, so anything posted through it runs on the UI thread.
            _mainUiHandler = new Handler(Looper.MainLooper);
        }

        public void OnSectionHeaderTextChange(IObservable<string> textChange)
        {
            _headerTextSub?.Dispose();
            _headerTextSub = textChange?.Subscribe((text) =>
            {
                RunInUI(() =>
                {
                    // A null header text is shown as empty.
                    _textView.Text = text ?? string.Empty;
                }, _mainUiHandler);

            });
        }

        protected override void Dispose(bool disposing)
        {
            _headerTextSub?.Dispose();
            _headerTextSub = null;
            _isSelectedSub?.Dispose();
            _isSelectedSub = null;
            base.Dispose(disposing);
        }

        public void OnHeaderSelected(IObservable<bool> isSelectedObs)
        {
            _isSelectedSub?.Dispose();
            _isSelectedSub = isSelectedObs?.Subscribe((selected) => RunInUI(() =>
            {
                CheckBox.Checked = selected;
            }, _mainUiHandler));
        }

        private void RunInUI(Action action, Handler handler)
        {
            // On the main thread the update runs at once; on any other thread it is queued on the
            // main looper and applied later.
            if (Looper.MainLooper.Equals(Looper.MyLooper()))
            {
                action();
            }
            else
            {
                handler.Post(() => action());
            }
        }
    }
}
