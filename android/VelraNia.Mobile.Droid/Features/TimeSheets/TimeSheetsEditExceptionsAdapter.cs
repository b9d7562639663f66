using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    /// <summary>
    ///     The clock exceptions of a time segment, each with its notes.
    /// </summary>
    public class TimeSheetsEditExceptionsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Filled once in the constructor. There is no setter, so showing other exceptions needs a
        /// new adapter.
        /// </summary>
        private readonly List<ClockExceptionModel> _exceptions;

        public override int ItemCount => _exceptions.Count;

        public TimeSheetsEditExceptionsAdapter(IEnumerable<ClockExceptionModel> exceptions)
        {
            // Null becomes empty. Callers pass a filter over an Exceptions collection that may be
            // null.
            _exceptions = exceptions?.ToList() ?? new List<ClockExceptionModel>();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Uses the generic title and value row: the exception message is the title and its
            // notes are the value.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_title_and_value_listview_item, parent, false);
            return new ExceptionViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var exceptionHolder = (ExceptionViewHolder)holder;
            var exception = _exceptions[position];

            exceptionHolder.Title.Text = exception.ExceptionMessage;
            exceptionHolder.Notes.Text = exception.Notes;
        }

        private class ExceptionViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title { get; }
            public TextView Notes { get; }

            public ExceptionViewHolder(View view) : base(view)
            {
                Title = view.FindViewById<TextView>(Resource.Id.titleLabel);
                Notes = view.FindViewById<TextView>(Resource.Id.valueLabel);
            }
        }
    }
}
