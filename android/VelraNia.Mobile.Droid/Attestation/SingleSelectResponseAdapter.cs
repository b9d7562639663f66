/*
 * Backs a RecyclerView list of single-select choices. Items are sorted by Ordinal and keyed by row
 * position, and each row shows its text plus either a selected or an unselected indicator. A tap
 * emits on the subject passed to the factory: the item itself, or null when that item was already
 * selected, which reads as a deselect. The adapter never changes IsSelected itself, so the display
 * changes only when UpdateItems supplies new items and every row is rebound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI.Attestation.Models;

namespace VelraNia.Mobile.Droid.Attestation
{
    public class SingleSelectResponseAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keyed by adapter position, because OnBindViewHolder looks rows up by position and
        /// ItemCount uses Count; the keys are expected to run from 0 to Count-1.
        /// </summary>
        private Dictionary<int, ChoiceItem> _choiceItems = new Dictionary<int, ChoiceItem>();
        private readonly Subject<SingleSelectItem> _itemChosen;

        private SingleSelectResponseAdapter(Subject<SingleSelectItem> chooseSubject)
        {
            _itemChosen = chooseSubject;

            // Starts empty, so ItemCount is 0 until the first UpdateItems.
            AssembleItems(new List<SingleSelectItem>());
        }

        public void UpdateItems(IEnumerable<SingleSelectItem> choices)
        {
            AssembleItems(choices);
        }

        public static SingleSelectResponseAdapter CreateSingleSelectList(Subject<SingleSelectItem> chooseSubject)
        {
            // This is the only way to construct the adapter, so _itemChosen is non-null for every
            // instance.
            if (chooseSubject == null)
                throw new ArgumentNullException();

            return new SingleSelectResponseAdapter(chooseSubject);
        }

        private class ChoiceItem
        {
            public SingleSelectItem Item { get; }

            /// <summary>
            /// A null item counts as unselected.
            /// </summary>
            public bool Selected => Item?.IsSelected ?? false;

            public ChoiceItem(SingleSelectItem i)
            {
                Item = i;
            }
        }

        private class ChoiceViewHolder : RecyclerView.ViewHolder
        {
            public ChoiceViewHolder(View view) : base(view)
            {
                Text = view.FindViewById<TextView>(Resource.Id.choiceText);
                ChoiceItemView = view.FindViewById<LinearLayout>(Resource.Id.choiceItem);
                _selectedSelector = view.FindViewById<TextView>(Resource.Id.choiceSelected);
                _unselectedSelector = view.FindViewById<TextView>(Resource.Id.choiceUnselected);
            }

            private readonly TextView _selectedSelector;
            private readonly TextView _unselectedSelector;

            public TextView Text { get; }

            public LinearLayout ChoiceItemView { get; }

            /// <summary>
            /// Exactly one of the two indicator views is shown at a time; Gone also removes the
            /// hidden one from layout.
            /// </summary>
            public void Select(bool selected)
            {
                if (selected)
                {
                    _unselectedSelector.Visibility = ViewStates.Gone;
                    _selectedSelector.Visibility = ViewStates.Visible;
                }
                else
                {
                    _selectedSelector.Visibility = ViewStates.Gone;
                    _unselectedSelector.Visibility = ViewStates.Visible;
                }
            }
        }

        private void AssembleItems(IEnumerable<SingleSelectItem> choices)
        {
            // Null input clears the list rather than throwing.
            if (choices == null)
            {
                _choiceItems = new Dictionary<int, ChoiceItem>();
            }
            else
            {
                // OrderBy is stable, so choices with equal Ordinal keep their incoming order.
                _choiceItems = choices.OrderBy(x => x.Ordinal).Select(ssi => new ChoiceItem(ssi)).IndexedByRow();
            }

            // Rebinds every row, which is also the only way a changed selection reaches the
            // indicators.
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ChoiceViewHolder viewHolder)
            {
                var choiceItem = _choiceItems[position];

                viewHolder.Text.Text = choiceItem.Item.DisplayText;

                viewHolder.Select(choiceItem.Selected);

                if (_itemChosen != null)
                {
                    // Holders are recycled, so the listener is replaced on every bind. The lambda
                    // captures this row's choiceItem, and Selected is read when the row is tapped,
                    // not when it is bound.
                    viewHolder.ChoiceItemView.SetOnClickListener(new OnClickListener(v =>
                    {
                        if (choiceItem.Selected)
                        {
                            _itemChosen.OnNext(null);
                        }
                        else
                        {
                            _itemChosen.OnNext(choiceItem.Item);
                        }
                    }));
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_single_select_item, parent, false);
            
            return new ChoiceViewHolder(view);
        }

        public override int ItemCount => _choiceItems.Count;
    }
}
