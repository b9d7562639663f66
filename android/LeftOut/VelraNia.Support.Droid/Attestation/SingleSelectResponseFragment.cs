/*
 * Single-select answer view: a vertical RecyclerView of choices backed by
 * SingleSelectResponseAdapter. The fragment owns the subject the adapter pushes taps into and
 * exposes it as ChosenItem. Choices from the presenter reach the adapter through OnChoicesSet,
 * which needs OnViewReady to have created the adapter first. Dividers separate the rows, except
 * after the last one.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Views;
using VelraNia.Support.Droid.Fragments;

namespace VelraNia.Support.Droid.Attestation
{
    public class SingleSelectResponseFragment : DrivenFragment, ISingleSelectAnswerView
    {
        private readonly Subject<SingleSelectItem> _chosen = new Subject<SingleSelectItem>();
        private RecyclerView _containerList;
        private SingleSelectResponseAdapter _listAdapter;
        
        /// <summary>
        /// the single select item tapped
        /// </summary>
        IObservable<SingleSelectItem> ISingleSelectAnswerView.ChosenItem => _chosen;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_response_single_select_container, container, false);
            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            _containerList = view.FindViewById<RecyclerView>(Resource.Id.attestation_response_single_select_container);
            // HasFixedSize tells the RecyclerView that changes to its items do not change its own
            // size.
            _containerList.HasFixedSize = true;
            var layoutManager = new LinearLayoutManager(Context);
            _containerList.SetLayoutManager(layoutManager);
            // Orientation 1 is DividerItemDecoration.VERTICAL, which draws dividers between
            // stacked rows.
            _containerList.AddItemDecoration(new ItemDecorator(Context, 1));
            
            _listAdapter = SingleSelectResponseAdapter.CreateSingleSelectList(_chosen);
            _containerList.SetAdapter(_listAdapter);
        }

        void ISingleSelectAnswerView.OnChoicesSet(IReadOnlyCollection<SingleSelectItem> availableChoices)
        {
            // _listAdapter is null until OnViewReady, so the view must be ready before choices
            // arrive.
            _listAdapter.UpdateItems(availableChoices);
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        /// <summary>
        /// Returns the fragment tag, which is the tag the fragment was added with, such as the
        /// containerTag passed to QuestionFragment's SetView.
        /// </summary>
        string ITaggedView.Tag { get { return Tag; } }
        
        private class ItemDecorator : DividerItemDecoration
        {
            public ItemDecorator(Context context, int orientation) : base(context, orientation)
            {
            }

            protected ItemDecorator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
            {
                // The last row gets an empty offset, so no divider space follows it. With 4 items,
                // position 3 is skipped and positions 0 to 2 get dividers.
                if (parent.GetChildAdapterPosition(view) == parent.GetAdapter().ItemCount - 1)
                {
                    outRect.SetEmpty();
                    return;
                }
                base.GetItemOffsets(outRect, view, parent, state);
            }
        }
    }
}
