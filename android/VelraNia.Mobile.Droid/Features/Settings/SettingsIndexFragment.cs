using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.Reminders;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Settings.EmailSettings;
using VelraNia.Mobile.UI.Settings.Language;
using VelraNia.Mobile.UI.Sync;
using VelraNia.Mobile.Views;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.Settings
{
    /// <summary>
    /// Settings screen. The driver supplies grouped items through Settings, and each item's
    /// callback routes a tap to one of the On...Tapped handlers below.
    /// </summary>
    public class SettingsIndexFragment : Fragments.DrivenFragment, ISettingsIndexView
    {
        [Inject] private IViewFactory _viewFactory { get; set; }
        [Inject] private IAuthenticator _authenticator { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private ISettingsService _settingsService { get; set; }

        private SettingsIndexViewDriver _driver;
        private SettingsAdapter _adapter;
        private Dictionary<string, IEnumerable<SettingsItem>> _settings;

        /// <summary>
        /// The driver may assign this from a background thread, so the adapter update is posted to
        /// the UI thread. If the fragment is detached, the value is stored but the list is not
        /// refreshed.
        /// </summary>
        public Dictionary<string, IEnumerable<SettingsItem>> Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                // The adapter is null until OnViewReady runs, so an early assignment only stores
                // the value.
                Activity?.RunOnUiThread(() => _adapter?.SetItems(_settings));
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Properties are injected before the view exists, so the services are set by the time
            // OnViewReady and OnResume run.
            ServiceInjector.InjectProperties(this);

            return inflater.Inflate(Resource.Layout.fragment_settings_index, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _adapter = new SettingsAdapter();

            var list = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            list.SetLayoutManager(new LinearLayoutManager(Context));
            list.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            list.SetAdapter(_adapter);

            // The driver survives view recreation, so the same instance is kept when the view is
            // rebuilt.
            _driver = _driver ?? new SettingsIndexViewDriver(this);
        }

        /// <summary>
        /// Settings are reloaded on every resume so changes made on pushed screens show up.
        /// Exceptions are caught here because nothing awaits an async void method.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            try
            {
                await _driver.LoadSettings();
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                OnError(LocalizedStrings.SorryAnErrorOccurred);
            }
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        public void OnFeedbackTapped(SettingsItem item)
        {
            new FeedbackFormFragment(FeedbackScoreFragment.FeedbackType).Show(ChildFragmentManager, "dialog_fragment");
        }

        public void OnSyncTapped(SettingsItem item)
        {
            NavigationHelper.Push(_viewFactory.GetView<ISyncView>() as Fragment, "sync", LocalizedStrings.Sync);
        }

        public void OnSortingTapped(SettingsItem item)
        {
            var sorting = _settingsService.SortingSetting;
            // The selected index is cast straight to SortingType, so SortingTypeStrings must list
            // names in the enum's value order.
            Dialogs.SingleSelect(Context, item.Title, (int)sorting.SortingType, async (index, _) =>
            {
                sorting.SortingType = (SortingType)index;
                _settingsService.SetSetting(sorting);
                await _driver.LoadSettings();
            }, SettingsIndexViewDriver.SortingTypeStrings).Show();
        }

        public void OnNearbyJobsSelectionTapped(SettingsItem item)
        {
            var nearby = _settingsService.GetSetting(NearbyJobsSetting.Default);
            // Enabled is index 0 and Disabled is index 1. Only the flag changes; the other fields
            // are copied from the current setting.
            Dialogs.SingleSelect(Context, item.Title, nearby.IsEnabled ? 0 : 1, async (index, _) =>
            {
                _settingsService.SetSetting(new NearbyJobsSetting(index == 0, nearby.MaxCount, nearby.JobDistance, nearby.JobDistanceIsMiles));
                await _driver.LoadSettings();
            }, LocalizedStrings.Enabled, LocalizedStrings.Disabled).Show();
        }

        public void OnCompanySettingsTapped(SettingsItem item)
        {
            if (item is CompanySetting companySetting)
            {
                Dialogs.SimpleAlert(Context, companySetting.Title, $"{companySetting.Description}\n\n{companySetting.Detail}").Show();
            }
        }

        public void OnLogoutTapped(SettingsItem item)
        {
            Dialogs.Confirm(Context, item.Title, LocalizedStrings.AreYouSure, item.Title, async result =>
            {
                if (result)
                {
                    await _authenticator.LogoutUser();
                    (Activity as MainActivity)?.ShowLogin(false);
                }
            }, LocalizedStrings.Cancel).Show();
        }

        public void OnClockedInNotificationSettingsTapped(SettingsItem item)
        {
        }

        public void OnEmployeeReminderTapped(SettingsItem item)
        {
            StartActivity(ReminderActivity.CreateIntent(Context));
        }

        public void OnEmailSettingsTapped(SettingsItem item)
        {
            NavigationHelper.Push(_viewFactory.GetView<IEmailSettingsView>() as Fragment, "email_settings", LocalizedStrings.EmailSettings);
        }

        public void OnLanguageTapped(SettingsItem item)
        {
            NavigationHelper.Push(_viewFactory.GetView<ILanguageSettingsView>() as Fragment, "language_settings", LocalizedStrings.Language);
        }

        /// <summary>
        /// Flattens the grouped settings into one list: a string row for each group header,
        /// followed by that group's items.
        /// </summary>
        private class SettingsAdapter : RecyclerView.Adapter
        {
            private const int HeaderType = 0;
            private const int ItemType = 1;

            private List<object> _rows = new List<object>();

            public override int ItemCount => _rows.Count;

            public void SetItems(Dictionary<string, IEnumerable<SettingsItem>> settings)
            {
                _rows = new List<object>();
                // A null dictionary gives an empty list. Groups appear in the dictionary's
                // enumeration order.
                foreach (var group in settings ?? new Dictionary<string, IEnumerable<SettingsItem>>())
                {
                    // A group with a null or empty key gets no header, but its items are still
                    // listed.
                    if (!string.IsNullOrEmpty(group.Key))
                    {
                        _rows.Add(group.Key);
                    }

                    // Each group's value must be non-null, because AddRange enumerates it.
                    _rows.AddRange(group.Value);
                }

                NotifyDataSetChanged();
            }

            public override int GetItemViewType(int position)
            {
                // Headers are stored as strings and items as SettingsItem, so the row's type alone
                // decides the view type.
                return _rows[position] is string ? HeaderType : ItemType;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var inflater = LayoutInflater.From(parent.Context);
                if (viewType == HeaderType)
                {
                    return new HeaderViewHolder(inflater.Inflate(Resource.Layout.PickerListHeader, parent, false));
                }

                return new ItemViewHolder(inflater.Inflate(Resource.Layout.simple_title_and_value_listview_item, parent, false));
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                switch (holder)
                {
                    case HeaderViewHolder header:
                        header.Header.Text = (string)_rows[position];
                        break;
                    case ItemViewHolder itemHolder:
                        var item = (SettingsItem)_rows[position];
                        itemHolder.Title.Text = item.Title;
                        itemHolder.Value.Text = item.Value;
                        // An item with no value shows only its title.
                        itemHolder.Value.Visibility = string.IsNullOrEmpty(item.Value) ? ViewStates.Gone : ViewStates.Visible;
                        // The listener is replaced on every bind, so a recycled row always invokes
                        // the item now bound to it. A null callback makes the row do nothing.
                        itemHolder.ItemView.SetOnClickListener(new OnClickListener(v => item.Callback?.Invoke(item)));
                        break;
                }
            }

            private class HeaderViewHolder : RecyclerView.ViewHolder
            {
                public TextView Header { get; }

                public HeaderViewHolder(View v) : base(v)
                {
                    Header = v.FindViewById<TextView>(Resource.Id.headerTextView);
                }
            }

            private class ItemViewHolder : RecyclerView.ViewHolder
            {
                public TextView Title { get; }
                public TextView Value { get; }

                public ItemViewHolder(View v) : base(v)
                {
                    Title = v.FindViewById<TextView>(Resource.Id.titleLabel);
                    Value = v.FindViewById<TextView>(Resource.Id.valueLabel);
                }
            }
        }
    }
}
