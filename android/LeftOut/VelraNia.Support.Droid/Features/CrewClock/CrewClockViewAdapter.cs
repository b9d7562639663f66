/*
 * Adapts a position-keyed dictionary of crew items to a RecyclerView with two row kinds, section
 * headers and crew members. Each item's runtime type picks the view type, which picks the layout
 * and view holder; binding subscribes the holder to that item's observables so later emissions
 * update the row in place. Each holder keeps one subscription per field and disposes the old one
 * on rebind, so a recycled row stops following its previous item. Taps on a row or its checkbox
 * push the section index or the item's EmpID into subjects supplied by the owner.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.CrewClock;
using VelraNia.Support.Droid.Common;
using static VelraNia.Support.Droid.Common.OnClickListener;

namespace VelraNia.Support.Droid.Features.CrewClock
{
    public class CrewClockViewAdapter : RecyclerView.Adapter
    {
        private readonly Subject<int> _empTapSub;
        private readonly Subject<int> _sectionTapSub;
        public const int HeaderViewType = 0;
        public const int CrewMemberViewType = 1;

        /// <summary>
        /// Keys must run from 0 to Count-1 without gaps, since ItemCount uses Count and binding
        /// looks items up by position; a missing key throws KeyNotFoundException. A null list
        /// reports zero items.
        /// </summary>
        public Dictionary<int, object> CrewList { get; set; } = new Dictionary<int, object>();

        public override int ItemCount => CrewList?.Count ?? 0;

        public CrewClockViewAdapter(Subject<int> empTapSub, Subject<int> sectionTapSub)
        {
            _empTapSub = empTapSub;
            _sectionTapSub = sectionTapSub;
        }

        /// <summary>
        /// Any item that is neither a header nor a member throws, naming its runtime type, so
        /// unsupported entries fail here.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var observable = CrewList[position];
            if (observable is CrewHeaderObservable)
                return HeaderViewType;
            if (observable is CrewMemberObservables)
                return CrewMemberViewType;

            throw new ArgumentException(
                $"Could not get view type for observable type {CrewList[position]?.GetType()} in {nameof(CrewClockViewAdapter)}.{nameof(GetItemViewType)}");
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            switch (viewType)
            {
                case HeaderViewType:
                    var headerView = inflater.Inflate(Resource.Layout.fragment_crewclock_header, parent, false);
                    return new CrewHeaderViewHolder(headerView);
                case CrewMemberViewType:
                    var crewMemberView = inflater.Inflate(Resource.Layout.fragment_crewclock_employee, parent, false);
                    return new CrewMemberViewHolder(crewMemberView);
                // GetItemViewType only returns 0 or 1 or throws, so this blank placeholder view is
                // reached only for other values.
                default:
                    return new DefaultViewHolder(new View(parent.Context));
            }
        }

        /// <summary>
        /// Binding checks both the holder type and the item type; if they do not match, the row is
        /// left unbound. Click listeners are replaced on every bind so a recycled row reports its
        /// current item.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = CrewList[position];

            if (viewHolder is CrewHeaderViewHolder crewHeaderViewHolder)
            {
                if (item is CrewHeaderObservable crewHeaderObs)
                {
                    crewHeaderViewHolder.OnSectionHeaderTextChange(crewHeaderObs.HeaderTextObs);
                    crewHeaderViewHolder.OnHeaderSelected(crewHeaderObs.IsSelectedObs);

                    // Tapping the row or the checkbox emits the same SectionIndex, so the driver
                    // gets one kind of event for both.
                    crewHeaderViewHolder.ItemView.SetOnClickListener(new OnClickListener(delegate
                    {
                        _sectionTapSub.OnNext(crewHeaderObs.SectionIndex);
                    }));

                    crewHeaderViewHolder.CheckBox.SetOnClickListener(new OnClickListener(delegate (View c)
                    {
                        _sectionTapSub.OnNext(crewHeaderObs.SectionIndex);
                    }));
                }
            }
            else if (viewHolder is CrewMemberViewHolder crewMemberViewHolder)
            {
                if (item is CrewMemberObservables crewMemObs)
                {
                    crewMemberViewHolder.OnClockTimeChange(crewMemObs.StartTimeDisplayObs);
                    crewMemberViewHolder.OnCrewNameChange(crewMemObs.CrewNameObs);
                    crewMemberViewHolder.OnEmployeeSelectionChange(crewMemObs.IsSelectedObs);
                    crewMemberViewHolder.OnJobNameChange(crewMemObs.JobNameObs);
                    crewMemberViewHolder.OnEmployeeStateChange(crewMemObs.EmployeeStateObs);

                    // Tapping the row or the checkbox reports the same EmpID.
                    crewMemberViewHolder.ItemView.SetOnClickListener(new OnClickListener(delegate
                    {
                        _empTapSub.OnNext(crewMemObs.EmpID);
                    }));

                    crewMemberViewHolder.CheckBox.SetOnClickListener(new OnClickListener(delegate (View v)
                    {
                        _empTapSub.OnNext(crewMemObs.EmpID);
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Keeps at most one live subscription per field; the handler on the main looper lets emissions
    /// from other threads reach the views.
    /// </summary>
    internal class CrewHeaderViewHolder : RecyclerView.ViewHolder
    {
        private readonly Handler _mainUiHandler;

        private readonly TextView _textView;

        private IDisposable _headerTextSub;
        private IDisposable _isSelectedSub;

        public CheckBox CheckBox { get; }

        public CrewHeaderViewHolder(View view) : base(view)
        {
            _textView = view.FindViewById<TextView>(Resource.Id.crewClock_header_textView);
            CheckBox = view.FindViewById<CheckBox>(Resource.Id.crewClock_header_checkbox);

            _mainUiHandler = new Handler(Looper.MainLooper);
        }

        public void OnSectionHeaderTextChange(IObservable<string> textChange)
        {
            // Disposing first stops the item this row showed before recycling from overwriting the
            // new text; a null observable leaves the field unsubscribed and the text unchanged.
            _headerTextSub?.Dispose();
            _headerTextSub = textChange?.Subscribe(text =>
            {
                // A null emission shows as empty text.
                RunInUI(() => { _textView.Text = text ?? string.Empty; }, _mainUiHandler);
            });
        }

        public void OnHeaderSelected(IObservable<bool> isSelectedObs)
        {
            _isSelectedSub?.Dispose();
            _isSelectedSub = isSelectedObs?.Subscribe(selected =>
            {
                RunInUI(() => { CheckBox.Checked = selected; }, _mainUiHandler);
            });
        }

        /// <summary>
        /// On the main thread the action runs at once, so a UI-thread emission updates the view
        /// synchronously; from any other thread it is posted to the main looper and runs later.
        /// </summary>
        private void RunInUI(Action action, Handler handler)
        {
            if (Looper.MainLooper.Equals(Looper.MyLooper()))
            {
                action();
                return;
            }

            handler.Post(() => action());
        }
    }

    /// <summary>
    /// Member rows keep five field subscriptions, each replaced on rebind the same way as in the
    /// header holder.
    /// </summary>
    internal class CrewMemberViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _employeeTextView;
        private readonly TextView _jobTaskTextView;
        private readonly TextView _timeTextView;

        private readonly Handler _mainUiHandler;

        private IDisposable _crewNameSub;
        private IDisposable _jobNameSub;
        private IDisposable _isSelectedSub;
        private IDisposable _timeSub;
        private IDisposable _empStateSub;

        public CheckBox CheckBox { get; }

        public CrewMemberViewHolder(View view) : base(view)
        {
            _employeeTextView = view.FindViewById<TextView>(Resource.Id.crewClock_employee_textView);
            _jobTaskTextView = view.FindViewById<TextView>(Resource.Id.crewClock_job_textView);
            CheckBox = view.FindViewById<CheckBox>(Resource.Id.crewClock_employee_checkbox);
            _timeTextView = view.FindViewById<TextView>(Resource.Id.crewClock_time_textView);

            _mainUiHandler = new Handler(Looper.MainLooper);
        }

        /// <summary>
        /// Maps state to colours: ClockedInState and OnBreakState each get their own time text
        /// colour and row background, and any other state, including null, keeps the defaults.
        /// </summary>
        public void OnEmployeeStateChange(IObservable<EmployeeState> empStateObs)
        {
            _empStateSub?.Dispose();
            _empStateSub = empStateObs?.Subscribe(state =>
            {
                RunInUI(() =>
                {
                    var textColor = AndroidX.Core.Content.ContextCompat.GetColor(ItemView.Context,
                        Resource.Color.crew_time_default);
                    var background = Resource.Color.crew_background_default;
                    switch (state)
                    {
                        case ClockedInState _:
                            background = Resource.Color.crew_background_clocked_in;
                            textColor = AndroidX.Core.Content.ContextCompat.GetColor(ItemView.Context,
                                Resource.Color.crew_time_clocked_in);
                            break;
                        case OnBreakState _:
                            background = Resource.Color.crew_background_break;
                            textColor = AndroidX.Core.Content.ContextCompat.GetColor(ItemView.Context,
                                Resource.Color.crew_time_on_break);
                            break;
                    }

                    // textColor is a resolved ARGB int, while background is still a resource ID,
                    // so one goes through Color and the other through SetBackgroundResource.
                    _timeTextView.SetTextColor(new Android.Graphics.Color(textColor));
                    ItemView.SetBackgroundResource(background);
                }, _mainUiHandler);

            });
        }

        public void OnCrewNameChange(IObservable<string> crewNameObs)
        {
            _crewNameSub?.Dispose();
            _crewNameSub = crewNameObs?.Subscribe(name =>
            {
                RunInUI(() => { _employeeTextView.Text = name; }, _mainUiHandler);
            });
        }

        /// <summary>
        /// The start time text is shown exactly as emitted; no formatting happens here.
        /// </summary>
        public void OnClockTimeChange(IObservable<string> startTimeDisplayObs)
        {
            _timeSub?.Dispose();
            _timeSub = startTimeDisplayObs?.Subscribe(elapsed =>
            {
                RunInUI(() => { _timeTextView.Text = elapsed; }, _mainUiHandler);
            });
        }

        public void OnJobNameChange(IObservable<string> jobNameObs)
        {
            _jobNameSub?.Dispose();
            _jobNameSub = jobNameObs?.Subscribe(jobName =>
            {
                RunInUI(() => { _jobTaskTextView.Text = jobName; }, _mainUiHandler);
            });
        }

        public void OnEmployeeSelectionChange(IObservable<bool> selectedObs)
        {
            _isSelectedSub?.Dispose();
            _isSelectedSub = selectedObs.Subscribe(selected =>
            {
                RunInUI(() => { CheckBox.Checked = selected; }, _mainUiHandler);
            });
        }

        /// <summary>
        /// Same main-thread check as in the header holder.
        /// </summary>
        private void RunInUI(Action action, Handler handler)
        {
            if (Looper.MainLooper.Equals(Looper.MyLooper()))
            {
                action();
                return;
            }

            handler.Post(() => action());
        }
    }

    /// <summary>
    /// Placeholder for unknown view types; nothing is bound to it.
    /// </summary>
    internal class DefaultViewHolder : RecyclerView.ViewHolder
    {
        public DefaultViewHolder(View view) : base(view)
        {
        }
    }
}
