/*
 * Drives the notification page. When the page appears, it syncs comments, subscribes to tap and
 * pull-to-refresh events and fills the view with notification rows; when the page disappears, it
 * drops those subscriptions. PopulateDataAsync loads all comments, drops those on jobs missing
 * from the base job list, and passes the rest through DetermineItem, which turns tagged comments
 * and comments on followed jobs or customers into rows. Rows are grouped under Today and Earlier
 * headers by local calendar date. A tap routes by item type and comment association to job,
 * customer or quote details, and job details receive a ClockIn callback that checks the current
 * clock state first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Locale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Notification.Model;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.Quotes;

namespace VelraNia.Mobile.UI.Notification
{
    public class NotificationViewDriver : ViewDriver<INotificationView>
    {
        private readonly ICommentService _commentService;
        private readonly IJobService _jobService;
        private readonly IReportingService _reportingService;
        private readonly Func<User> _getUser;
        private readonly IKeyValueStore _keyValueStore;
        private readonly ITimeClock _timeClock;
        private readonly IAttestationHelper _attestationHelper;
        private readonly INetworkStatus _networkStatus;
        private readonly ISynchronizer _synchronizer;
        private readonly ICustomerService _customerService;
        private readonly ICommunicationTabService _communicationTabService;
        private readonly IViewFactory _viewFactory;
        private readonly IQuoteService _quoteService;
        /// <summary>
        /// Subscription to the view's tap stream. It is kept so that it can be disposed when the
        /// page disappears or before it is re-subscribed.
        /// </summary>
        private IDisposable _notificationTapped;
        /// <summary>
        /// Subscription to pull-to-refresh, handled the same way as the tap subscription.
        /// </summary>
        private IDisposable _dataRefreshed;

        public NotificationViewDriver(
            INotificationView view,
            ICommentService commentService,
            IJobService jobService,
            IReportingService reportingService,
            Func<User> getUser,
            IKeyValueStore keyValueStore,
            ITimeClock timeClock,
            IAttestationHelper attestationHelper,
            ISynchronizer synchronizer,
            INetworkStatus networkStatus,
            ICommunicationTabService communicationTabService,
            ICustomerService customerService,
            IViewFactory viewFactory,
            IQuoteService quoteService)
        {
            _commentService = commentService;
            _jobService = jobService;
            _reportingService = reportingService;
            _getUser = getUser;
            _keyValueStore = keyValueStore;
            _timeClock = timeClock;
            _attestationHelper = attestationHelper;
            _networkStatus = networkStatus;
            _synchronizer = synchronizer;
            _customerService = customerService;
            _communicationTabService = communicationTabService;
            _viewFactory = viewFactory;
            _quoteService = quoteService;

            // The view is attached only after every service field is assigned, so any callback
            // that attaching triggers finds the dependencies in place.
            SetView(view);
        }

        protected override async Task OnViewAppearedAsync(INotificationView view)
        {
            // An unauthenticated user gets no sync, no data and no subscriptions, so the page
            // stays inert.
            var user = _getUser.Invoke();
            if (!user.IsAuthenticated)
            {
                return;
            }

            var employeeid = user.EmployeeId;

            // The stored flag selects a full sync of new comments; otherwise only the following
            // list is refreshed. The stored flag is only read here.
            if (_keyValueStore.GetBoolean("HasNewNotification", false))
            {
                View?.ShowLoading();

                await _commentService.SyncNewComments();

                // The timestamp is kept per employee, for example "NotificationLastSync:42" for
                // employee 42, stored as UTC.
                var key = string.Format("NotificationLastSync:{0}", employeeid);
                var now = DateTime.UtcNow;
                _keyValueStore.Set(key, now);

                // This clears the view's badge flag once new comments have been synced.
                View?.UpdateNotificationFlag(false);
                View?.HideLoading();
            }
            else
            {
                await _commentService.SyncFollowing();
            }

            // Disposing first keeps repeated appearances from stacking tap handlers, which would
            // otherwise navigate once per subscription.
            _notificationTapped?.Dispose();
            _notificationTapped = View?.OnNotificationTapped.Subscribe(OnNotificationTapped);

            View?.HideLoading();
            View?.ShowLoading();
            // Data is built only while a view is attached, because PopulateDataAsync itself
            // reports errors through View.
            if (View is not null)
            {
                var notificationData = await PopulateDataAsync();
                View.PopulateNotificationData(notificationData);
            }

            View?.HideLoading();

            _dataRefreshed?.Dispose();
            // This subscribes through the method's view argument rather than the View property,
            // and the same dispose-first rule prevents duplicate refresh handlers.
            _dataRefreshed = view?.DataRefreshed.Subscribe(async (object _) => await OnDataRefreshedAsync());
            // CommentIdScroll on the shared communication tab service is reset on every
            // appearance.
            _communicationTabService.CommentIdScroll = null;

            _reportingService.Event("Notification Page Viewed");
        }

        /// <summary>
        /// Pull-to-refresh handler. Every exit path, whether offline, success or failure, calls
        /// StopRefreshing so that the refresh indicator never stays spinning.
        /// </summary>
        private async Task OnDataRefreshedAsync()
        {
            try
            {
                // Offline refreshes end immediately with a no-network message and no sync attempt.
                if (!_networkStatus.GetInternetReachability())
                {
                    View.StopRefreshing();
                    View.OnError(LocalizedStrings.NoNetworkAvailable);
                    return;
                }

                // This refresh syncs through the synchronizer on a thread-pool task, unlike the
                // comment-service sync used when the page appears.
                await Task.Run(async () => { await _synchronizer.SyncNewComments(); });
                if (View is not null)
                {
                    var data = await PopulateDataAsync();
                    View.PopulateNotificationData(data);
                }

                View?.StopRefreshing();
            }
            catch (Exception e)
            {
                // Any failure in the sync or data build is reported and shown as a generic error
                // instead of reaching the event stream.
                _reportingService.HandledException(e);

                View?.StopRefreshing();
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
            }
        }

        /// <summary>
        /// Ending both subscriptions here means taps and refreshes are ignored while hidden.
        /// OnViewAppearedAsync creates them again.
        /// </summary>
        protected override void OnViewDisappeared(INotificationView view)
        {
            _notificationTapped?.Dispose();
            _notificationTapped = null;

            _dataRefreshed?.Dispose();
            _dataRefreshed = null;
        }

        /// <summary>
        /// Routes a tapped row to a details page. Header rows and association types with no branch
        /// here, such as Proposal, only log the event.
        /// </summary>
        private void OnNotificationTapped(NotificationDataItem notificationDataItem)
        {
            _reportingService.Event("Notification Selected");
            if (notificationDataItem is JobNotificationDataItem jobNotificationDataItem)
            {
                var job = _jobService.GetJob(jobNotificationDataItem.JobId);
                // A job absent from local storage leaves the tap without navigation.
                if (job != null)
                {
                    // Passing the comment id lets job details open at that comment, and the lambda
                    // binds ClockIn to this job for task selection there.
                    var jobDetailsParameters = new JobDetailsViewParams(
                        job,
                        jobNotificationDataItem.Comment.CommentId,
                        async selectedTask => await ClockIn(job, selectedTask));
                    var jobDetailsIndexView = _viewFactory.GetView<IJobDetailsIndexView>(jobDetailsParameters);
                    View.NavigateToView(jobDetailsIndexView, "job_details_view", LocalizedStrings.JobDetails);
                }
            }
            else if (notificationDataItem is CommentNotificationDataItem commentNotificationDataItem)
            {
                // Tagged comments route by the comment's own association type: Customer, Job, or
                // Quote only when a server guid is present.
                if (CommentAssociationType.Customer.Equals(commentNotificationDataItem.Comment.AssociationType))
                {
                    var customerDetailsViewParam = new CustomerDetailsViewParam(
                        customerId: commentNotificationDataItem.Comment.AssociationId,
                        commentId: commentNotificationDataItem.Comment.CommentId);

                    var customerDetails = _viewFactory.GetView<ICustomerDetails>(customerDetailsViewParam);
                    View.NavigateToView(customerDetails, "customer_details_view", LocalizedStrings.CustomerDetails);
                }
                else if (CommentAssociationType.Job.Equals(commentNotificationDataItem.Comment.AssociationType))
                {
                    // Job comments carry an int AssociationId, and Value requires it to be set.
                    var commentJob = _jobService.GetJob(commentNotificationDataItem.AssociationId.Value);
                    if (commentJob != null)
                    {
                        var jobDetailsViewParams = new JobDetailsViewParams(
                            commentJob,
                            commentNotificationDataItem.Comment.CommentId,
                            async selectedTask => await ClockIn(commentJob, selectedTask));
                        var jobDetailsIndexView = _viewFactory.GetView<IJobDetailsIndexView>(jobDetailsViewParams);

                        View.NavigateToView(jobDetailsIndexView, "job_details_view", LocalizedStrings.JobDetails);
                    }
                }
                else if (CommentAssociationType.Quote.Equals(commentNotificationDataItem.Comment.AssociationType) && commentNotificationDataItem.Comment.AssociationGuid.HasValue)
                {
                    // The quote is looked up by its server guid to get the local id; if no local
                    // quote matches, the tap does nothing.
                    var quote = _quoteService.GetQuoteByServerGuid(commentNotificationDataItem.Comment.AssociationGuid.Value);
                    if (quote is not null)
                    {
                        // Quote details open directly on the Comments tab.
                        var quoteDetailsViewParam = new QuoteDetailsViewParam(quote.Id, CommunicationTabId.Comments);
                        var quoteDetailsView = _viewFactory.GetView<IQuoteDetailsView>(quoteDetailsViewParam);
                        View.NavigateToView(quoteDetailsView, "quote_details_view", LocalizedStrings.QuoteDetails);
                    }
                }
            }
            else if (notificationDataItem is CustomerNotificationDataItem customerNotificationDataItem)
            {
                // The customer id comes from the comment's association, and the scroll target is
                // the stored comment id.
                var customerDetailsViewParam = new CustomerDetailsViewParam(customerId: customerNotificationDataItem.Comment.AssociationId, commentId: customerNotificationDataItem.CommentID);
                var customerDetails = _viewFactory.GetView<ICustomerDetails>(customerDetailsViewParam);
                View.NavigateToView(customerDetails, "customer_details_view", LocalizedStrings.CustomerDetails);
            }
        }

        /// <summary>
        /// Builds the full row list on a thread-pool task: a Today header and its rows, then an
        /// Earlier header and its rows. A header appears only when its group is non-empty, and an
        /// empty comment set gives an empty list.
        /// </summary>
        private Task<List<NotificationDataItem>> PopulateDataAsync()
        {
            return Task.Run(async () =>
            {
                List<NotificationDataItem> notificationList = new List<NotificationDataItem>();
                // This call sits outside the try, so a failure in GetComments faults the returned
                // task instead of producing an empty list.
                var data = await _commentService.GetComments(null);
                try
                {
                    if (!data.IsNullOrEmpty())
                    {
                        // Customers without an id are skipped. A duplicate CustomerId makes
                        // ToDictionary throw, and because nothing has been added yet, the catch
                        // yields an empty list.
                        var customerData = _customerService.GetAllCustomers()
                            .EmptyIfNull()
                            .Where(a => a.CustomerId.HasValue)
                            .ToDictionary(a => a.CustomerId);

                        var jobs = await _jobService.GetBaseJob();

                        // Job ids go into a set, so each membership check below is a constant-time
                        // lookup.
                        var jobData = jobs
                            .EmptyIfNull()
                            .Select(a => a.JobId)
                            .ToHashSet();

                        // The followed entities are read once and shared by every DetermineItem
                        // call below.
                        var commentFollowing = _commentService.GetCurrentUserFollowingEntity();
                        // Grouping uses local calendar dates. For example, a comment created at
                        // 23:30 UTC yesterday, viewed at UTC+2, becomes 01:30 local today and
                        // lands under Today.
                        var todaysNotificationlist = data.EmptyIfNull()
                            .Where(a => a.DateCreated.ToLocalTime().Date == DateTime.Now.Date)
                            .Select(a =>
                            {
                                var customer = CommentAssociationType.Customer.Equals(a.AssociationType) && customerData.TryGetValue(a.AssociationId, out Customer customerOut) ? customerOut : null;
                                if (CommentAssociationType.Job.Equals(a.AssociationType))
                                {
                                    // Comments on jobs missing from the base job list are dropped
                                    // before any row is built.
                                    if (!jobData.Contains(a.AssociationId.Value))
                                    {
                                        return null;
                                    }
                                }

                                return DetermineItem(a, commentFollowing, customer);
                            })
                            .Where(a => a != null)
                            .ToList();

                        // The Today header is added only when at least one row survived filtering.
                        if (!todaysNotificationlist.IsNullOrEmpty())
                        {
                            notificationList.Add(new HeaderNotificationItem(LocalizedStrings.Today));
                            notificationList.AddRange(todaysNotificationlist);
                        }

                        // Only dates strictly before today qualify, so a comment whose local date
                        // is after today appears in neither group.
                        var earlierNotificationList = data.EmptyIfNull()
                            .Where(a => a.DateCreated.ToLocalTime().Date < DateTime.Now.Date)
                            .Select(a =>
                            {
                                var customer = CommentAssociationType.Customer.Equals(a.AssociationType) && customerData.TryGetValue(a.AssociationId, out Customer customerOut) ? customerOut : null;
                                if (CommentAssociationType.Job.Equals(a.AssociationType))
                                {
                                    if (!jobData.Contains(a.AssociationId.Value))
                                    {
                                        return null;
                                    }
                                }

                                return DetermineItem(a, commentFollowing, customer);
                            })
                            .Where(a => a != null)
                            .ToList();

                        // Earlier rows follow the Today block, so the list reads newest group
                        // first.
                        if (!earlierNotificationList.IsNullOrEmpty())
                        {
                            notificationList.Add(new HeaderNotificationItem(LocalizedStrings.Earlier));
                            notificationList.AddRange(earlierNotificationList);
                        }
                    }
                }
                catch (Exception e)
                {
                    _reportingService.HandledException(e);
                    View.OnError(LocalizedStrings.SorrySomethingWentWrong);
                }

                return notificationList;
            });
        }

        /// <summary>
        /// Chooses the row for one comment, or null to hide it. The current user's own comments
        /// never appear. Tagging takes precedence over following, and a followed Quote or Proposal
        /// comment that is not tagged yields null.
        /// </summary>
        private NotificationDataItem DetermineItem(Comment comment, IEnumerable<CommentFollower> commentFollowing, Customer customer)
        {
            if (!comment.IsOwner)
            {
                var tagTypes = new List<CommentAssociationType>()
                {
                    CommentAssociationType.Job,
                    CommentAssociationType.Customer,
                    CommentAssociationType.Quote,
                    CommentAssociationType.Proposal
                };

                var user = _getUser.Invoke();

                // A tag counts only when the user is authenticated, listed among the recipients,
                // and the association is one of the four types above. Such a comment becomes a
                // tagged-comment row.
                if (user.IsAuthenticated && comment.RecipientEmployeeIds.Contains(user.EmployeeId) && tagTypes.Contains(comment.AssociationType))
                {
                    return CreateCommentNotificationData(comment);
                }

                // A comment counts as followed when both its association type and id match a
                // followed entity.
                if (commentFollowing.Any(a => a.AssociationType == comment.AssociationType && a.AssociationId == comment.AssociationId))
                {
                    if (CommentAssociationType.Job.Equals(comment.AssociationType))
                    {
                        return CreateJobNotificationData(comment);
                    }
                    else if (CommentAssociationType.Customer.Equals(comment.AssociationType))
                    {
                        // A followed customer comment whose customer was not found in the local
                        // customer list is hidden.
                        if (customer is not null)
                        {
                            return CreateCustomerNotificationData(comment, customer);
                        }
                    }
                }
            }

            return null;
        }

        private NotificationDataItem CreateCustomerNotificationData(Comment comment, Customer customer)
        {
            // The plain text of the message parts is the description. When that text is empty and
            // files are attached, a count sentence takes its place; for example, three files use
            // the plural string with the employee name and 3.
            var commentAttachment = _commentService.GetCommentPlainText(comment.MessageParts);
            if (commentAttachment.IsNullOrEmpty() && !comment.Attachments.IsNullOrEmpty())
            {
                var addedFile = comment.Attachments.Count == 1 ? LocalizedStrings.IntAddedIntFile : LocalizedStrings.IntAddedIntFiles;
                commentAttachment = string.Format(addedFile, comment.EmployeeName, comment.Attachments.Count);
            }

            // DetermineItem always passes a customer, so these fallbacks, type 0 and an empty
            // name, apply only to other callers.
            var customerType = customer is not null ? customer.Type : 0;
            string customerName = customer is not null ? customer.CustomerName : string.Empty;

            return new CustomerNotificationDataItem(comment.CommentId, customerName, commentAttachment, comment.DateCreated.ToLocalTime().GetPrettyElapsedTime(), customerType, comment);
        }

        private NotificationDataItem CreateJobNotificationData(Comment comment)
        {
            var commentAttachment = _commentService.GetCommentPlainText(comment.MessageParts);
            if (commentAttachment.IsNullOrEmpty() && !comment.Attachments.IsNullOrEmpty())
            {
                var addedFile = comment.Attachments.Count == 1 ? LocalizedStrings.IntAddedIntFile : LocalizedStrings.IntAddedIntFiles;
                commentAttachment = string.Format(addedFile, comment.EmployeeName, comment.Attachments.Count);
            }

            // The job is fetched three times, once each for id, color and name. If the job is
            // missing, color and title are null.
            return new JobNotificationDataItem(comment.AssociationId.Value, GetJobColor(comment.AssociationId.Value), GetJobName(comment.AssociationId.Value), commentAttachment, comment.DateCreated.ToLocalTime().GetPrettyElapsedTime(), comment);
        }

        private NotificationDataItem CreateCommentNotificationData(Comment comment)
        {
            // Unlike the job and customer rows, no attachment fallback applies here, so a
            // text-less comment gets whatever GetCommentPlainText returns.
            return new CommentNotificationDataItem(comment.AssociationId, comment.AssociationGuid, comment.EmployeeColor, comment.EmployeeName, _commentService.GetCommentPlainText(comment.MessageParts), comment.DateCreated.ToLocalTime().GetPrettyElapsedTime(), comment.EmployeeAvatar, comment);
        }

        private string GetJobName(int jobAssociationId)
        {
            var job = _jobService.GetJob(jobAssociationId);

            return job?.NameTrim;
        }

        private string GetJobColor(int jobAssociationId)
        {
            var job = _jobService.GetJob(jobAssociationId);

            return job?.Color;
        }

        /// <summary>
        /// Clock-in callback handed to job details. Unauthenticated users do nothing. When the
        /// employee is not currently in a clock event, the employee is clocked in directly;
        /// otherwise the same job and task produces a warning, and a different one needs switch
        /// attestation first.
        /// </summary>
        private async Task ClockIn(Job currentJob, TaskCode selectedTask)
        {
            try
            {
                var user = _getUser.Invoke();
                if (user.IsAuthenticated)
                {
                    var employeeId = user.EmployeeId;
                    // Only a ClockEventEmployeeState counts as clocked in; any other state skips
                    // the switch checks.
                    if (_timeClock.CurrentContext[employeeId] is ClockEventEmployeeState currentState)
                    {
                        if (currentState.ClockEvent.JobId == currentJob.JobId && currentState.ClockEvent.TaskId == selectedTask.TaskId)
                        {
                            View.ShowWarning(LocalizedStrings.SwitchJobOrTask, LocalizedStrings.YouAreAlreadyClockedInToTheSelectedJobAndTaskPleaseSelectADifferentJobOrTaskAfterPressingTheButtonToSwitch);
                            return;
                        }

                        // A false attestation result cancels the switch without clocking in.
                        if (!await _attestationHelper.GetResponsesForSwitch(currentState.ClockEvent, currentJob.JobId))
                        {
                            return;
                        }
                    }

                    await _timeClock.ClockIn(employeeId, currentJob, selectedTask, CSClockEventType.Mobile);
                }
            }
            catch (Exception e)
            {
                // Clock-in failures show the raw exception message and are also reported.
                View?.OnError(e.Message);
                _reportingService.HandledException(e);
            }
        }
    }
}
