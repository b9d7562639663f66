/*
 * Lists quote stages in a RecyclerView, showing each stage's localized name and pushing the tapped
 * stage into a subject supplied by the owner. The data is a map from row position to stage,
 * replaced whole by SetStages, which then redraws every row.
 */
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI;
using Java.Lang;
using System.Linq.Expressions;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuotesStages
{
    public class QuoteStagesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Looked up by row position, so keys must run from 0 to Count-1 with no gaps; a null map
        /// shows no rows.
        /// </summary>
        Dictionary<int, QuoteStatusType> _stages;
        private readonly Subject<QuoteStatusType> _itemSelected;

        /// <summary>
        /// Created is shown as Draft; binding a status missing from this table throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<QuoteStatusType, string> _stageToStringLookupTable = new Dictionary<QuoteStatusType, string>
        {
            { QuoteStatusType.Created, LocalizedStrings.Draft },
            { QuoteStatusType.Pending, LocalizedStrings.Pending },
            { QuoteStatusType.ChangesRequested, LocalizedStrings.ChangesRequested },
            { QuoteStatusType.Accepted, LocalizedStrings.Accepted },
            { QuoteStatusType.NotAccepted, LocalizedStrings.NotAccepted },
            { QuoteStatusType.Cancelled, LocalizedStrings.Canceled }
        };

        public override int ItemCount => _stages?.Count ?? 0;

        public QuoteStagesAdapter(Subject<QuoteStatusType> itemSelected)
        {
            _itemSelected = itemSelected;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ViewHolder)holder;
            var stageType = _stages[position];
            viewHolder.Description.Text = _stageToStringLookupTable[stageType];
            // A fresh listener on each bind replaces the one a recycled row had, and it captures
            // this row's stage, so a tap reports the stage currently shown.
            viewHolder.ItemView.SetOnClickListener(new OnClickListener(v => _itemSelected.OnNext(stageType)));
        }

        public void SetStages(Dictionary<int, QuoteStatusType> stages)
        {
            _stages = stages;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.quotes_stage_list_item, parent, false);
            return new ViewHolder(view);
        }

        private sealed class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Description { get; }

            public ViewHolder(View view) : base(view)
            {
                Description = view.FindViewById<TextView>(Resource.Id.quotes_stage_list_item_description);
            }
        }
    }
}
