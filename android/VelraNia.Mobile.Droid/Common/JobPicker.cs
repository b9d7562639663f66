/*
 * Turns the job picker activity into an awaitable call. SelectFromJobs subscribes to
 * JobPickerActivity's static JobPicked and JobPickCanceled events, then starts the activity. It
 * returns a task that completes with the picked job, or with null when the pick is cancelled, so
 * callers must check for null.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Features.JobPicker;

namespace VelraNia.Mobile.Droid.Common
{
	public class JobPickedEventArgs
	{
		public Job Job { get; }

		public JobPickedEventArgs(Job job)
		{
			this.Job = job;
		}
	}

	public class JobPicker
	{
		Context _ctx;

		public JobPicker(Context ctx)
		{
			if (ctx == null)
			{
				throw new ArgumentNullException(nameof(ctx));
			}
			_ctx = ctx;
		}

		public Task<Job> SelectFromJobs()
		{
			var completionSource = new TaskCompletionSource<Job>();
			var intent = JobPickerActivity.CreateIntent(_ctx);
			// Declared before assignment so each lambda can unsubscribe both handlers, leaving
			// nothing attached to the static events once the task completes.
			EventHandler<JobPickedEventArgs> completionHandler = null;
			EventHandler canceledHandler = null;
			completionHandler = (s, e) =>
			{
				JobPickerActivity.JobPicked -= completionHandler;
				JobPickerActivity.JobPickCanceled -= canceledHandler;
				completionSource.SetResult(e.Job);
			};
			canceledHandler = (s, e) =>
			{
				JobPickerActivity.JobPicked -= completionHandler;
				JobPickerActivity.JobPickCanceled -= canceledHandler;
				completionSource.SetResult(null);
			};
			JobPickerActivity.JobPicked += completionHandler;
			JobPickerActivity.JobPickCanceled += canceledHandler;
			_ctx.StartActivity(intent);
			return completionSource.Task;
		}
	}
}
