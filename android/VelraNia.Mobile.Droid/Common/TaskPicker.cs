/*
 * Turns the task picker screen into an awaitable call. Each method subscribes one-shot handlers to
 * the picker activity's TaskPicked and TaskPickCanceled events. It then starts the activity with
 * an intent for all tasks, one job's tasks, or one job and employee. The returned task completes
 * with the picked task, or with null on cancel. The events are reached through the activity type,
 * so every pending call subscribed at that moment receives the same picked or canceled event.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Common
{
    public class TaskPicker
    {
        /// <summary>
        /// Used both to build the intent and to start the activity; the constructor rejects null.
        /// </summary>
        private Context _ctx;

        public TaskPicker(Context ctx)
        {
            _ctx = ctx ?? throw new ArgumentNullException(nameof(ctx));
        }

        public Task<Domain.TaskCode> PickTaskRestrictedToJob(int jobId)
        {
            var completionSource = new TaskCompletionSource<Domain.TaskCode>();

            var intent = TaskPickerActivity.CreateIntentForTasksByJob(_ctx, jobId);

            // Both delegates are declared first so each lambda can refer to itself and to the
            // other when unsubscribing.
            EventHandler<TaskPickedEventArgs> completionHandler = null;
            EventHandler canceledHandler = null;

            // Whichever handler fires first removes both, so the completion source is set only
            // once and later events leave this call alone.
            completionHandler = (s, e) =>
            {
                TaskPickerActivity.TaskPicked -= completionHandler;
                TaskPickerActivity.TaskPickCanceled -= canceledHandler;
                completionSource.SetResult(e.Task);
            };

            // Using += on the null local simply assigns the lambda.
            canceledHandler += (s, e) =>
            {
                TaskPickerActivity.TaskPicked -= completionHandler;
                TaskPickerActivity.TaskPickCanceled -= canceledHandler;
                completionSource.SetResult(null);
            };

            // Subscribing before StartActivity ensures no result raised by the activity can be
            // missed.
            TaskPickerActivity.TaskPicked += completionHandler;
            TaskPickerActivity.TaskPickCanceled += canceledHandler;

            _ctx.StartActivity(intent);

            // Returned at once; it completes only when the activity raises one of the two events.
            return completionSource.Task;
        }
        
        public Task<Domain.TaskCode> PickTaskRestrictedToJobAndEmployee(int jobId, int employeeId)
        {
            var completionSource = new TaskCompletionSource<Domain.TaskCode>();

            var intent = TaskPickerActivity.CreateIntentForTasksByJobAndEmployee(_ctx, jobId, employeeId);

            EventHandler<TaskPickedEventArgs> completionHandler = null;
            EventHandler canceledHandler = null;

            completionHandler = (s, e) =>
            {
                TaskPickerActivity.TaskPicked -= completionHandler;
                TaskPickerActivity.TaskPickCanceled -= canceledHandler;
                completionSource.SetResult(e.Task);
            };

            canceledHandler += (s, e) =>
            {
                TaskPickerActivity.TaskPicked -= completionHandler;
                TaskPickerActivity.TaskPickCanceled -= canceledHandler;
                completionSource.SetResult(null);
            };

            TaskPickerActivity.TaskPicked += completionHandler;
            TaskPickerActivity.TaskPickCanceled += canceledHandler;

            _ctx.StartActivity(intent);

            return completionSource.Task;
        }

        public Task<Domain.TaskCode> PickTask()
        {
            var completionSource = new TaskCompletionSource<Domain.TaskCode>();
            var intent = TaskPickerActivity.CreateIntentForAllTasks(_ctx);

            EventHandler<TaskPickedEventArgs> completionHandler = null;
            EventHandler canceledHandler = null;

            completionHandler = (s, e) =>
            {
                TaskPickerActivity.TaskPicked -= completionHandler;
                TaskPickerActivity.TaskPickCanceled -= canceledHandler;
                completionSource.SetResult(e.Task);
            };

            canceledHandler += (s, e) =>
            {
                TaskPickerActivity.TaskPicked -= completionHandler;
                TaskPickerActivity.TaskPickCanceled -= canceledHandler;
                completionSource.SetResult(null);
            };

            TaskPickerActivity.TaskPicked += completionHandler;
            TaskPickerActivity.TaskPickCanceled += canceledHandler;

            _ctx.StartActivity(intent);

            return completionSource.Task;
        }
    }
}
