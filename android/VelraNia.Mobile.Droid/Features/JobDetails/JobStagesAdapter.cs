/*
 * Shows job stages in a RecyclerView, one cell per stage, and draws the current stage with a
 * separate selected layout. SetData stores the stages by list position and, when a current stage
 * is given, adds a remove entry at the end. GetItemViewType then picks the cell type for each
 * position, OnCreateViewHolder inflates the matching holder, and OnBindViewHolder sets its label
 * and its tap handling. Taps report the chosen stage, or null for the remove entry, through the
 * callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.JobDetails
{
	internal class JobStagesAdapter : RecyclerView.Adapter
	{
		private const int NormalCellType = 1;
		private const int SelectedCellType = 2;

		/// <summary>
		/// Marks the added remove entry, so a tap on it reports null instead of the entry itself.
		/// </summary>
		private const int RemoveStageItemId = -1;

		private readonly Action<JobStage> _stageTapped;

		private Dictionary<int, JobStage> _stages = new Dictionary<int, JobStage>();

		private JobStage _currentStage;

		public override int ItemCount => _stages?.Count ?? 0;

		public JobStagesAdapter(Action<JobStage> stageTapped)
		{
			_stageTapped = stageTapped;
		}

		public void SetData(IEnumerable<JobStage> stages, JobStage currentStage = null)
		{
			var current = 0;
			// Keys run 0, 1, 2 and so on in enumeration order, so each key equals its RecyclerView
			// position; three stages give keys 0 to 2.
			_stages = stages.ToDictionary(_ => current++);

			_currentStage = currentStage;

			if (currentStage != null)
			{
				// add the option to remove it. This will always be the last option
				_stages.Add(current++, new JobStage { JobStageId = RemoveStageItemId, Name = "Remove Stage"});
			}
		}

		public override int GetItemViewType(int position)
		{
			var value = _stages[position];

			// Stages are matched by JobStageId, not by reference, so a separate object with the
			// same id still counts as selected.
			if (_currentStage != null && _currentStage.JobStageId == value.JobStageId)
			{
				return SelectedCellType;
			}
			else
			{
				return NormalCellType;
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var inflater = LayoutInflater.From(parent.Context);

			switch (viewType)
			{
				case NormalCellType:
					return new JobStageViewHolder(inflater.Inflate(Resource.Layout.item_job_stage_cell, parent, false));
				case SelectedCellType:
					return new SelectedJobStageViewHolder(inflater.Inflate(Resource.Layout.item_job_stage_selected_cell, parent, false));
				default:
					throw new NotSupportedException("Unknown job stages cell type");
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = _stages[position];
			var viewHolder = holder as AbstractJobStageViewHolder;

			// The current stage gets no click listener, so tapping it does nothing; every other
			// cell, including the remove entry, gets one.
			if (_currentStage == null || item.JobStageId != _currentStage.JobStageId)
			{
				viewHolder.ItemView.SetOnClickListener(
					new OnClickListener(v =>
					{
						if (item.JobStageId == RemoveStageItemId && _currentStage != null)
						{
							_stageTapped.Invoke(null);
						}
						else
						{
							_stageTapped.Invoke(item);
						}
					}));
			}

			viewHolder.Bind(item.Name);
		}
	}

	internal abstract class AbstractJobStageViewHolder : RecyclerView.ViewHolder
	{
		public TextView StageTextView { get; set; }

		protected AbstractJobStageViewHolder(View itemView) : base(itemView) { }

		/// <summary>
		/// Each subclass writes the text into the label it looked up from its own layout.
		/// </summary>
		public abstract void Bind(string text);
	}

	internal class SelectedJobStageViewHolder : AbstractJobStageViewHolder
	{
		public SelectedJobStageViewHolder(View view) : base(view)
		{
			StageTextView = view.FindViewById<TextView>(Resource.Id.jobstages_cell_label_selected);
		}

		public override void Bind(string text)
		{
			StageTextView.Text = text;
		}
	}

	internal class JobStageViewHolder : AbstractJobStageViewHolder
	{
		public JobStageViewHolder(View view) : base(view)
		{
			StageTextView = view.FindViewById<TextView>(Resource.Id.jobstages_cell_label);
		}

		public override void Bind(string text)
		{
			StageTextView.Text = text;
		}
	}
}
