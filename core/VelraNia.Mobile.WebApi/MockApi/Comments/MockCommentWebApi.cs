/*
 * Serves comment, attachment and follower calls from static canned data with no network access.
 * Each method first awaits a one-millisecond delay, so the returned task completes asynchronously.
 * It then returns a package from MockDataForCommentWebApi or projects ids out of the models it was
 * given. Nothing is stored, so added, updated or deleted items never show up in later reads.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Comments
{
	public class MockCommentWebApi : ICommentWebApi
	{
		public async Task<IEnumerable<AddedIntResponseModel>> AddCommentsAsync(IEnumerable<CommentModel> comments)
		{
			await Task.Delay(1);
			// Makes up server ids by adding 5000, so comment 3 comes back as RemoteId 3 and
			// ServerId 5003. The Select is lazy, so the input is read only when the result is
			// enumerated.
			return comments.Select(x =>
				new AddedIntResponseModel { RemoteId = x.CommentId, ServerId = x.CommentId + 5000 });
		}

		public async Task<SyncPackage<CommentModel>> GetCommentsAsync(DateTime startDateTime)
		{
			await Task.Delay(1);
			return MockDataForCommentWebApi.GetSyncPackageCommentModelData();
		}

		/// <summary>
		/// The data is built with its default job 1, so only a Job association with id 1 matches
		/// any of the five comments.
		/// </summary>
		public async Task<IEnumerable<CommentModel>> GetCommentsAsync(CommentAssociationType associationType,
			int? associationId, DateTime? startDateTime, DateTime? endDateTime)
		{
			await Task.Delay(1);
			//Unable to use startDate and endDate. Don't have any related code.
			return MockDataForCommentWebApi.GetIEnumerableCommentModelData()
				.Where(x => x.AssociationType == associationType && x.AssociationId == associationId);
		}

		public async Task<IEnumerable<int>> UpdateCommentsAsync(IEnumerable<CommentModel> comments)
		{
			await Task.Delay(1);
			return comments.Select(x => x.CommentId);
		}

		public async Task<IEnumerable<int>> DeleteCommentsAsync(IEnumerable<CommentModel> comments)
		{
			await Task.Delay(1);
			return comments.Select(x => x.CommentId);
		}

		public async Task<SyncPackage<CommentAttachmentModel>> GetAttachmentsAsync(DateTime startDateTime)
		{
			await Task.Delay(1);
			return MockDataForCommentWebApi.GetSyncPackageCommentAttachmentModelData();
		}

		public async Task<IEnumerable<Guid>> AddAttachmentsAsync(IEnumerable<CommentAttachmentModel> attachments)
		{
			await Task.Delay(1);
			// Each attachment must have a non-null Attachment, because its AttachmentId is read
			// for every item once the result is enumerated.
			return attachments.Select(x => x.Attachment.AttachmentId);
		}

		public async Task<IEnumerable<Guid>> DeleteAttachmentsAsync(IEnumerable<CommentAttachmentModel> attachments)
		{
			await Task.Delay(1);
			return attachments.Select(x => x.Attachment.AttachmentId);
		}

		public async Task<SyncPackage<CommentFollowerModel>> GetFollowingAsync()
		{
			await Task.Delay(1);
			return MockDataForCommentWebApi.GetSyncPackakageCommentFollowerData();
		}

		public async Task<bool> UpdateFollowAsync(CommentAssociationType associationType, int associationId, bool follow)
		{
			await Task.Delay(1);
			return true;
		}

		public async Task<bool> HasNewNotificationSince(DateTime lastDateTime)
		{
			await Task.Delay(1);
			// Returns true only when lastDateTime is more than 15 minutes before the current UTC
			// time. A time 20 minutes ago gives true, and 10 minutes ago gives false.
			return lastDateTime < DateTime.UtcNow.AddMinutes(-15);
		}
	}
}
