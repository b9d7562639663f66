/*
 * Syncs comments, comment attachments, follow subscriptions and notification checks with the v2
 * comment route. Reads use GET, with dates sent as percent-encoded invariant-culture strings.
 * Creates, updates and deletes go out as list POSTs. Deletions are first reduced to request models
 * that carry only an id and a deletion time, and every method delegates transport and
 * deserialization to the injected IWebApi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class CommentWebApi : ICommentWebApi
    {
        private const string V2_ROUTE = "api/mobile/v2/comment";
        private readonly IWebApi _api;

        #region Constructors

        public CommentWebApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        #region Comments

        public async Task<IEnumerable<AddedIntResponseModel>> AddCommentsAsync(IEnumerable<CommentModel> comments)
        {
            return await _api.PostAsync<IEnumerable<AddedIntResponseModel>>($"{V2_ROUTE}/createList", comments);
        }

        public async Task<SyncPackage<CommentModel>> GetCommentsAsync(DateTime startDateTime)
        {
            // The start time is formatted in invariant culture and percent-encoded, the same way
            // as every date parameter in this class.
            var sDateTime = Uri.EscapeDataString(startDateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return await _api.GetAsync<SyncPackage<CommentModel>>($"{V2_ROUTE}?StartDateTime={sDateTime}");
        }

        public async Task<IEnumerable<CommentModel>> GetCommentsAsync(CommentAssociationType associationType, int? associationId, DateTime? startDateTime, DateTime? endDateTime)
        {
            // ToString("G") sends the enum member's name rather than its numeric value.
            var sAssociationType = associationType.ToString("G");
            // A missing bound becomes an empty string, so the parameter is still sent but empty; a
            // null associationId likewise interpolates as an empty AssociationId value.
            var sStartDateTime = !startDateTime.HasValue ? string.Empty : Uri.EscapeDataString(startDateTime.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var sEndDateTime = !endDateTime.HasValue ? string.Empty : Uri.EscapeDataString(endDateTime.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));

            var route = $"{V2_ROUTE}/SubSet?AssociationType={sAssociationType}&AssociationId={associationId}&StartDateTime={sStartDateTime}&EndDateTime={sEndDateTime}";

            return await _api.GetAsync<IEnumerable<CommentModel>>(route);
        }

        public async Task<IEnumerable<int>> UpdateCommentsAsync(IEnumerable<CommentModel> comments)
        {
            return await _api.PostAsync<IEnumerable<int>>($"{V2_ROUTE}/updateList", comments);
        }

        public async Task<IEnumerable<int>> DeleteCommentsAsync(IEnumerable<CommentModel> comments)
        {
            // Select is deferred, so the request models are built only when the web client
            // enumerates them. Every comment must have DateDeleted set, because .Value on a null
            // date throws InvalidOperationException at that point.
            var requestModels = comments.Select(x => new CommentDeleteRequestModel
            {
                CommentId = x.CommentId,
                DeletedDate = x.DateDeleted.Value
            });

            return await _api.PostAsync<IEnumerable<int>>($"{V2_ROUTE}/deleteList", requestModels);
        }

        #endregion

        #region Attachments

        public async Task<SyncPackage<CommentAttachmentModel>> GetAttachmentsAsync(DateTime startDateTime)
        {
            var sDateTime = Uri.EscapeDataString(startDateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return await _api.GetAsync<SyncPackage<CommentAttachmentModel>>($"{V2_ROUTE}/attachment?StartDateTime={sDateTime}");
        }

        public async Task<IEnumerable<Guid>> AddAttachmentsAsync(IEnumerable<CommentAttachmentModel> attachments)
        {
            return await _api.PostAsync<IEnumerable<Guid>>($"{V2_ROUTE}/attachment/createList", attachments);
        }

        public async Task<IEnumerable<Guid>> DeleteAttachmentsAsync(IEnumerable<CommentAttachmentModel> attachments)
        {
            // The mapping is deferred in the same way as for comment deletion. Each attachment
            // needs a non-null Attachment and a DateDeleted value, and only the nested
            // AttachmentId is sent.
            var requestModels = attachments.Select(x => new CommentAttachmentDeleteRequestModel
            {
                AttachmentId = x.Attachment.AttachmentId,
                DateDeleted = x.DateDeleted.Value
            });

            return await _api.PostAsync<IEnumerable<Guid>>($"{V2_ROUTE}/attachment/deleteList", requestModels);
        }

        #endregion

        #region Following

        public async Task<SyncPackage<CommentFollowerModel>> GetFollowingAsync()
        {
            return await _api.GetAsync<SyncPackage<CommentFollowerModel>>($"{V2_ROUTE}/follow");
        }

        public async Task<bool> UpdateFollowAsync(CommentAssociationType associationType, int associationId, bool follow)
        {
            var sAssociationType = associationType.ToString("G");
            // The flag goes into the query string as "1" or "0". The follow change itself is made
            // through a GET, and its bool reply is returned as is.
            var sFollow = follow ? "1" : "0";

            return await _api.GetAsync<bool>($"{V2_ROUTE}/followEntity?AssociationType={sAssociationType}&AssociationId={associationId}&Follow={sFollow}");
        }

        #endregion

        #region Notifications

        public async Task<bool> HasNewNotificationSince(DateTime lastDateTime)
        {
            var sDateTime = Uri.EscapeDataString(lastDateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));

            return await _api.GetAsync<bool>($"{V2_ROUTE}/NewNotification?LastDateTime={sDateTime}");
        }

        #endregion
    }
}
