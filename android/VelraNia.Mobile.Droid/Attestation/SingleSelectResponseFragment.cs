/*
 * Shows the answers to a single-select question as a vertical list with dividers between rows.
 * OnViewReady builds the adapter around the _chosen subject, so row taps flow out through
 * ChosenItem. OnChoicesSet pushes new choices into that adapter, so it must come after
 * OnViewReady; before that, _listAdapter is null.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;
using Java.Lang;
using AndroidX.Core.Content;

namespace VelraNia.Mobile.Droid.Attestation
{
    public class SingleSelectResponseFragment : DrivenFragment, ISingleSelectAnswerView, ITaggedView
    {
        private readonly Subject<SingleSelectItem> _chosen = new Subject<SingleSelectItem>();
        /// <summary>
        /// Returns the tag set by the fragment transaction that added this fragment, such as the
        /// containerTag passed to Replace in QuestionFragment.SetView.
        /// </summary>
        string ITaggedView.Tag => base.Tag;

        IObservable<SingleSelectItem> ISingleSelectAnswerView.ChosenItem => _chosen;

        /// <summary>
        /// Divider decoration that leaves out the divider after the final row.
        /// </summary>
        class ItemDecorator : DividerItemDecoration
        {
            public ItemDecorator(Context context, int orientation)
                : base(context, orientation)
            {
            }

            /// <summary>
            /// Used by the Xamarin runtime when it wraps an existing Java instance.
            /// </summary>
            protected ItemDecorator(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
            {
                int index = parent.GetChildAdapterPosition(view);

                // Example: with 4 items, the row at position 3 gets an empty rect, so no divider
                // space is added below it.
                if (index == parent.GetAdapter().ItemCount - 1)
                {
                    outRect.SetEmpty();
                    return;
                }

                base.GetItemOffsets(outRect, view, parent, state);
            }
        }

        SingleSelectResponseAdapter _listAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_response_single_select, container, false);

            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            var choiceList = view.FindViewById<RecyclerView>(Resource.Id.attestationChoicesList);

            // Tells RecyclerView that adapter changes don't alter its own size, so content updates
            // don't force it to re-measure.
            choiceList.HasFixedSize = true;

            _listAdapter = SingleSelectResponseAdapter.CreateSingleSelectList(_chosen);

            choiceList.SetLayoutManager(new LinearLayoutManager(Context));
            choiceList.AddItemDecoration(new ItemDecorator(Context, DividerItemDecoration.Vertical));

            choiceList.SetAdapter(_listAdapter);
        }

        void ISingleSelectAnswerView.OnChoicesSet(IReadOnlyCollection<SingleSelectItem> availableChoices)
        {
            _listAdapter.UpdateItems(availableChoices);
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }
    }
}
