/*
 * RecyclerView adapter that lists single-select answer choices sorted by Ordinal and draws a
 * radio-style indicator for each one. A tap does not change the selection locally. Instead it is
 * published to a subject the caller supplies, and the rows change only when UpdateItems brings a
 * new set of choices with their IsSelected flags.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.UI.Attestation.Models;

namespace VelraNia.Support.Droid.Attestation
{
    public class SingleSelectResponseAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Supplied by the owning fragment, which exposes it as the chosen-item observable.
        /// </summary>
        private readonly Subject<SingleSelectItem> _itemChosen;
        private List<ChoiceItem> _items;

        /// <summary>
        /// Private so that construction goes through CreateSingleSelectList, which rejects a null
        /// subject; the list starts empty.
        /// </summary>
        private SingleSelectResponseAdapter(Subject<SingleSelectItem> chooseSubject)
        {
            _items = new List<ChoiceItem>();

            _itemChosen = chooseSubject;

            AssembleItems(new List<SingleSelectItem>());
        }
        
        public void UpdateItems(IEnumerable<SingleSelectItem> choices)
        {
            AssembleItems(choices);
        }

        public static SingleSelectResponseAdapter CreateSingleSelectList(Subject<SingleSelectItem> chooseSubject)
        {
            if (chooseSubject == null)
            {
                throw new ArgumentNullException();
            }
            return new SingleSelectResponseAdapter(chooseSubject);

        }

        /// <summary>
        /// Each bind rebuilds the click listener around that row's ChoiceItem, so a recycled holder
        /// reports the item it currently shows.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ChoiceViewHolder vh)
            {
                var item = _items[position];
                vh.Text.Text = item.Item.DisplayText;
                vh.Select(item.Selected);
                if (_itemChosen != null)
                {
                    vh.ChoiceItemView.SetOnClickListener(new VelraNia.Support.Droid.Common.OnClickListener(_ => {
                        // Tapping the choice that is already selected sends null, meaning
                        // deselect; tapping any other choice sends that item.
                        if(item.Selected)
                        {
                            _itemChosen.OnNext(null);
                        }
                        else
                        {
                            _itemChosen.OnNext(item.Item);
                        }
                    }));
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ChoiceViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.fragment_attestation_response_single_select_item, parent, false));
        }

        public override int ItemCount => _items.Count;
        
        private void AssembleItems(IEnumerable<SingleSelectItem> choices)
        {
            if (_items == null)
            {
                _items = new List<ChoiceItem>();
            }
            else
            {
                _items.Clear();
            }

            // Sorts by Ordinal and wraps each choice in a new list, so ordinals 3, 1, 2 are shown
            // in the order 1, 2, 3. An empty sequence gives an empty list.
            _items = choices.OrderBy(x => x.Ordinal).Select(ssi => new ChoiceItem(ssi)).ToList();

            // Refreshes every row, because the whole list has been replaced.
            NotifyDataSetChanged();
        }

        private class ChoiceViewHolder : RecyclerView.ViewHolder
        {
            public TextView Text { get; }
            public View ChoiceItemView { get; }
            private readonly RelativeLayout _selectedSelector;
            private readonly RelativeLayout _unselectedSelector;
            public ChoiceViewHolder(View view) : base(view) {
                Text = view.FindViewById<TextView>(Resource.Id.attestation_response_single_select_text);
                ChoiceItemView = view.FindViewById<RelativeLayout>(Resource.Id.attestation_single_select_item_container);
                _selectedSelector = view.FindViewById<RelativeLayout>(Resource.Id.radio_selector_selected);
                _unselectedSelector = view.FindViewById<RelativeLayout>(Resource.Id.radio_selector_unselected);
            }

            /// <summary>
            /// Exactly one of the two indicator layouts is visible at a time.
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

        private class ChoiceItem
        {
            public SingleSelectItem Item { get; }

            /// <summary>
            /// A null wrapped item counts as not selected.
            /// </summary>
            public bool Selected => Item?.IsSelected ?? false;

            /// <summary>
            /// Wrapper object for a SingleSelectItem
            /// </summary>
            /// <param name="i">the wrapped SingleSelectItem</param>
            public ChoiceItem(SingleSelectItem i)
            {
                Item = i;
            }
        }
    }
}
