using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Settings.Language;
using VelraNia.Mobile.UI.Settings.Language.Models;

namespace VelraNia.Mobile.Droid.Features.Settings
{
    /// <summary>
    ///     The languages the app offers; choosing one asks to confirm, then the app speaks it.
    /// </summary>
    public class LanguageSettingsFragment : DrivenFragment, ILanguageSettingsView
    {
        #region Private Fields

        /// <summary>
        /// Row taps go to LanguageChanged. Only a "Change" answer in the confirm dialog goes to
        /// LanguageConfirmed.
        /// </summary>
        private readonly Subject<LanguageOption> _languageChanged = new Subject<LanguageOption>();
        private readonly Subject<LanguageOption> _languageConfirmed = new Subject<LanguageOption>();
        private readonly LanguageAdapter _adapter;

        #endregion

        public LanguageSettingsFragment()
        {
            // Created with the fragment rather than the view, so its items survive view recreation
            // and the same adapter is reattached in OnCreateView.
            _adapter = new LanguageAdapter(_languageChanged);
        }

        #region Public Properties

        public IObservable<LanguageOption> LanguageChanged => _languageChanged;

        public IObservable<LanguageOption> LanguageConfirmed => _languageConfirmed;

        #endregion

        #region Overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // RecyclerView saves and restores its scroll state only when it has an id.
            var list = new RecyclerView(Context) { Id = Resource.Id.recycler_view };
            list.SetLayoutManager(new LinearLayoutManager(Context));
            list.SetAdapter(_adapter);
            return list;
        }

        public override void OnError(string message)
        {
            // If the fragment is detached, Activity is null and the message is dropped.
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Short).Show(); });
        }

        #endregion

        #region ILanguageSettingsView

        public void LoadData(IEnumerable<LanguageOption> languageList)
        {
            Activity?.RunOnUiThread(() => { _adapter.SetItems(languageList); });
        }

        public Task ConfirmChoice(LanguageOption languageOption)
        {
            Activity?.RunOnUiThread(() =>
            {
                Dialogs.Confirm(Context, LocalizedStrings.Language, languageOption.Option, LocalizedStrings.Change, confirmed =>
                {
                    if (confirmed)
                    {
                        _languageConfirmed.OnNext(languageOption);
                    }
                }, LocalizedStrings.Cancel).Show();
            });
            // Completes at once without waiting for the user's answer. The answer arrives, if
            // confirmed, through LanguageConfirmed.
            return Task.CompletedTask;
        }

        public void ReloadView()
        {
            // Redraws the current items, e.g. after an option's IsActive has changed.
            Activity?.RunOnUiThread(() => { _adapter.NotifyDataSetChanged(); });
        }

        #endregion

        private class LanguageAdapter : RecyclerView.Adapter
        {
            private readonly Subject<LanguageOption> _languageChanged;
            private List<LanguageOption> _languages = new List<LanguageOption>();

            public LanguageAdapter(Subject<LanguageOption> languageChanged)
            {
                _languageChanged = languageChanged;
            }

            public override int ItemCount => _languages.Count;

            public void SetItems(IEnumerable<LanguageOption> languages)
            {
                // A null sequence shows an empty list.
                _languages = languages?.ToList() ?? new List<LanguageOption>();
                NotifyDataSetChanged();
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_title_and_value_listview_item, parent, false);
                return new LanguageViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var language = _languages[position];
                var row = (LanguageViewHolder)holder;
                row.Title.Text = language.Option;
                row.Value.Text = language.IsActive ? "✓" : string.Empty;
                // The listener is replaced on each bind because holders are reused for other
                // positions.
                row.ItemView.SetOnClickListener(new OnClickListener(v => _languageChanged.OnNext(language)));
            }
        }

        private class LanguageViewHolder : RecyclerView.ViewHolder
        {
            public LanguageViewHolder(View itemView) : base(itemView)
            {
                Title = itemView.FindViewById<TextView>(Resource.Id.titleLabel);
                Value = itemView.FindViewById<TextView>(Resource.Id.valueLabel);
            }

            public TextView Title { get; }

            public TextView Value { get; }
        }
    }
}
