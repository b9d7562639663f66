/*
 * Feeds the crew clock RecyclerView from a position-keyed dictionary of row objects, each either a
 * section header or a crew member. GetItemViewType picks the layout from the runtime type of the
 * entry, and OnCreateViewHolder inflates the matching holder. OnBindViewHolder then hands that
 * entry's observables to the holder, so the row updates itself as values change. Taps on a row or
 * its checkbox go into the two subjects supplied by the owner: a header sends its section index,
 * and a member sends its employee ID.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.CrewClock;
using Java.Lang;
using static Android.Views.View;
using CheckBox = Android.Widget.CheckBox;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;
using TextView = Android.Widget.TextView;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
    public class CrewClockViewAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        private readonly System.Reactive.Subjects.Subject<int> _empTapSub;
        private readonly System.Reactive.Subjects.Subject<int> _sectionTapSub;

        /// <summary>
        /// A null CrewList counts as zero rows rather than throwing.
        /// </summary>
        public override int ItemCount => CrewList?.Count ?? 0;

        /// <summary>
        /// Looked up by adapter position, so keys must cover 0 to ItemCount-1 with no gaps; a
        /// missing key throws KeyNotFoundException in GetItemViewType and OnBindViewHolder.
        /// </summary>
        public Dictionary<int, object> CrewList { get; set; } = new Dictionary<int, object>();

        public const int HeaderViewType = 0;

        public const int CrewMemberViewType = 1;

        public CrewClockViewAdapter(System.Reactive.Subjects.Subject<int> empTapSub,System.Reactive.Subjects.Subject<int> sectionTapSub)
        {
            _empTapSub = empTapSub;
            _sectionTapSub = sectionTapSub;
        }

        public override int GetItemViewType(int position)
        {
            // An entry of any other type, including null, throws, so the dictionary must hold only
            // these two row types.
            switch (CrewList[position])
            {
                case CrewHeaderObservable _:
                    return HeaderViewType;

                case CrewMemberObservables _:
                    return CrewMemberViewType;

                default:
                    throw new ArgumentException($"Could not get view type for observable type {CrewList[position]?.GetType()} in {nameof(CrewClockViewAdapter)}.{nameof(GetItemViewType)}");
            }
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            LayoutInflater viewInflater = LayoutInflater.From(parent.Context);

            switch (viewType)
            {
                case HeaderViewType:
                    View headerView = viewInflater.Inflate(Resource.Layout.item_crewclock_header, parent, false);
                    return new CrewHeaderViewHolder(headerView);
                case CrewMemberViewType:
                    View empInPicView = viewInflater.Inflate(Resource.Layout.item_crewclock_employee, parent, false);
                    return new CrewMemberViewHolder(empInPicView);
                // GetItemViewType only returns the two constants above or throws, so this branch
                // just yields an empty view instead of failing.
                default:
                    return new DefaultViewHolder(new View(parent.Context));
            }
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder viewHolder, int position)
        {
            // Holders are recycled, so each bind replaces the previous observables and click
            // listeners with those of this position.
            if (viewHolder is CrewHeaderViewHolder headerHolder)
            {
                if (CrewList[position] is CrewHeaderObservable headerObs)
                {
                    headerHolder.OnSectionHeaderTextChange(headerObs.HeaderTextObs);
                    headerHolder.OnHeaderSelected(headerObs.IsSelectedObs);
                    // Row and checkbox both report the same section index, so subscribers treat
                    // the two taps alike.
                    headerHolder.ItemView.SetOnClickListener(new OnClickListener((v) =>
                    {
                        _sectionTapSub.OnNext(headerObs.SectionIndex);
                    }));
                    headerHolder.CheckBox.SetOnClickListener(new OnClickListener((v) =>
                    {
                        _sectionTapSub.OnNext(headerObs.SectionIndex);
                    }));
                }
            }
            else if (viewHolder is CrewMemberViewHolder employeeHolder)
            {
                if (CrewList[position] is CrewMemberObservables crewMemObs)
                {
                    employeeHolder.OnClockTimeChange(crewMemObs.StartTimeDisplayObs);
                    employeeHolder.OnCrewNameChange(crewMemObs.CrewNameObs);
                    employeeHolder.OnEmployeeSelectionChange(crewMemObs.IsSelectedObs);
                    employeeHolder.OnJobNameChange(crewMemObs.JobNameObs);
                    employeeHolder.OnEmployeeStateChange(crewMemObs.EmployeeStateObs);
                    // Emits EmpID rather than the position, so subscribers receive the employee's
                    // identity, not the row index.
                    employeeHolder.ItemView.SetOnClickListener(new OnClickListener((v) =>
                    {
                        _empTapSub.OnNext(crewMemObs.EmpID);
                    }));
                    employeeHolder.CheckBox.SetOnClickListener(new OnClickListener((v) =>
                    {
                        _empTapSub.OnNext(crewMemObs.EmpID);
                    }));
                }
            }
        }
    }
}
