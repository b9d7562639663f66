/*
 * Builds canned comment, attachment and follower data as new objects on each call, for use by
 * MockCommentWebApi. The comment sync package holds comments 1 to 5 as inserts, comment 30 as an
 * update and comment 60 as a delete. GetCommentModel turns each of them into a CommentModel tied
 * to a job association, and its attachments are built through GetCommentModelData and
 * GetAttachmentModel. DateCreated and SyncDate values are read from the UTC clock at the moment
 * the data is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi.Comments
{
	using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;
	class MockDataForCommentWebApi
	{
		/// <summary>
		/// This is the author of comments 1 and 5 and the employee id inside the mention tokens of
		/// comments 2 and 30. It is public and writable, so changing it alters every package built
		/// afterwards.
		/// </summary>
		public static int _altEmployeeId = 5098;


		/// <summary>
		/// The default employeeId of 5099 differs from the default of 1 used by
		/// GetIEnumerableCommentModelData. The value is also passed to the inserts, so comments 2
		/// to 4 get it while comments 1 and 5 keep _altEmployeeId.
		/// </summary>
		public static SyncPackage<CommentModel> GetSyncPackageCommentModelData(int jobId = 1, int employeeId = 5099)
		{
			return new SyncPackage<CommentModel>
			{
				Inserts = GetIEnumerableCommentModelData(jobId, employeeId),
				Updates = new List<CommentModel>
					{
						GetCommentModel(30, jobId, employeeId, 
						 "You don't understand.  I need fuel.  Go ahead, quick, get in the car." +
						 "  Well, because George, nice girls get angry when you guys take advantage of them." +
						 "  Hey Dad, @[John Smith](E:" + _altEmployeeId + "), hey, you on the bike.  Shape up, man." +
						 "  You're a slacker. You wanna be a slacker for the rest of your life?\n\n" +
						 "  - Item first\n" +
						 "  - Item second\n\n" +
						 "  1. Item 1\n" +
						 "  1. Item 2\n",
						 new int [] {30, 31}, null)
					},
				Deletes = new List<CommentModel>
					{
						GetCommentModel(60, jobId, employeeId, 
						 "Nothing's coming to my mind.  It's cold, damn cold.  Ha, ha, ha, Einstein, you little devil." +
						 "  Einstein's clock is exactly one minute behind mine, it's still ticking.  In that case, I'll " +
						 "tell you strait out.  But, what are yo blind McFly, it's there.  How else do you explain that" +
						 " wreck out there?  Mom, dad.",
						 new int [] {60, 61}, null)
					},

				SyncDate = DateTime.UtcNow
			};
		}

		/// <summary>
		/// Returns five job comments with ids 1 to 5. They are: plain text with eleven attachments,
		/// a mention with recipients 1 and 2, an unordered list, an ordered list, and plain text
		/// again.
		/// </summary>
		public static IEnumerable<CommentModel> GetIEnumerableCommentModelData(int jobId = 1, int employeeId = 1)
		{
			var list = new List<CommentModel>();
			list.Add(GetCommentModel(1, jobId, _altEmployeeId,
				"Doc, she didn't even look at him.  So tell me, Marty, how long have you been in port?  " +
				"Crazy drunk drivers.  I'm gonna be at the dance.  Well, this is a radiation suit.",
				null,
				new []
				{
					"67331f23-5370-4d23-b636-2dd6a17902f8",
					"0b21d903-1d11-42af-99f1-950709a52767",
					"d2e9fed1-9cd5-4155-b18e-a76e22daabe5",
					"c6bbc083-e1bd-4c9e-8566-b74bb29e577a",
					"94615533-ef98-410f-b21c-b8a57ec60ec5",
					"0c441556-b5c4-409e-aff0-ccc3b0a0a934",
					"39865324-6bb7-4bc4-8d8d-cf412ec9685b",
					"7951275f-e013-4c0c-8622-d6932a3f30fd",
					"513b1946-aec9-405e-beb2-ffb62233dd24",
					"cac1f784-45f3-4dcf-ba5b-8586809b6f7c",
					"d1206327-d0f5-44ed-bd56-c5953bd4b864"
				}));
			list.Add(GetCommentModel(2, jobId, employeeId, "Message mentioning user " +
			                                               "@[John Smith](E:" + _altEmployeeId + ").", new[] {1, 2}, null));
			list.Add(GetCommentModel(3, jobId, employeeId, "Unordered list Message\r\n" +
			                                               "  - Item 1\r\n" +
			                                               "  - Item 2\r\n" +
			                                               "  - Item 3", null, null));
			list.Add(GetCommentModel(4, jobId, employeeId, "Ordered list Message\r\n" +
			                                               "  1. Item 1\r\n" +
			                                               "  1. Item 2\r\n" +
			                                               "  1. Item 3", null, null));
			list.Add(GetCommentModel(5, jobId, _altEmployeeId,
				"Nothing's coming to my mind.  It's cold, damn cold.  Ha, ha, ha, Einstein, you little devil." +
				"  Einstein's clock is exactly one minute behind mine, it's still ticking.  In that case, I'll " +
				"tell you strait out.  But, what are yo blind McFly, it's there.  How else do you explain that" +
				" wreck out there?  Mom, dad.", null, null));

			return list;
		}

		/// <summary>
		/// DateCreated goes back one day per id, so id 5 is five days before now and id 30 is
		/// thirty days before now. A null recipient or attachment array gives an empty collection.
		/// Recipients are copied into a new list, but attachments stay a lazy Select. Each
		/// enumeration of Attachments therefore builds new attachment objects and parses the GUID
		/// strings again.
		/// </summary>
		public static CommentModel GetCommentModel(int id, int jobId, int employeeId, string message, int[] recipientEmployeeIdList, string[] attachmentIdList)
		{
			return new CommentModel
			{
				CommentId = id,
				DateCreated = DateTime.UtcNow.AddDays(-id),
				AssociationType = CommentAssociationType.Job,
				AssociationId = jobId,
				Message = message,
				EmployeeId = employeeId,
				RecipientEmployeeIds = recipientEmployeeIdList == null ? new List<int>() : new List<int>(recipientEmployeeIdList),
				Attachments = attachmentIdList == null ? Enumerable.Empty<CommentAttachmentModel>() : attachmentIdList.Select(c => MockDataForCommentWebApi.GetCommentModelData(id, jobId, employeeId, c)),
				DateUpdated = null,
				DateDeleted = null
			};
		}

		/// <summary>
		/// The attachment's numeric label is the comment id plus jobId, so comment 1 on job 1 gives
		/// Blob-2 and File-2.
		/// </summary>
		public static CommentAttachmentModel GetCommentModelData(int id, int jobId, int employeeId,  string attachmentId)
		{
			return new CommentAttachmentModel
			{
				CommentId = id,
				EmployeeId = employeeId,
				Attachment = MockDataForCommentWebApi.GetAttachmentModel(id + jobId, attachmentId),
				DateDeleted = null
			};
		}

		/// <summary>
		/// Guid.Parse throws FormatException when attachmentId is not a GUID string. The size is
		/// fixed at 100 bytes, and DateCreated is the current UTC time.
		/// </summary>
		public static AttachmentModel GetAttachmentModel(int id, string attachmentId)
		{
			return new AttachmentModel
			{
				AttachmentId = Guid.Parse(attachmentId),
				BlobName = "Blob-" + id,
				BlobUrl = "BlobUrl-" + id,
				DateCreated = DateTime.UtcNow,
				FileName = "File-" + id,
				SizeBytes = 100,
				ThumbnailUrl = "ThumbnailUrl-" + id
			};
		}

		/// <summary>
		/// Inserts, updates and deletes all carry the same attachment GUID from MakeGuid(101),
		/// labelled 101 (comment 100 plus job 1). The delete differs only in using employee 2.
		/// </summary>
		public static SyncPackage<CommentAttachmentModel> GetSyncPackageCommentAttachmentModelData()
		{
			return new SyncPackage<CommentAttachmentModel>
			{
				Inserts =
					new List<CommentAttachmentModel>
						{
							MockDataForCommentWebApi.GetCommentModelData(100, 1, 1, MakeGuid(101).ToString())
						},
				Updates =
					new List<CommentAttachmentModel>
						{
							MockDataForCommentWebApi.GetCommentModelData(100, 1, 1, MakeGuid(101).ToString())
						},
				Deletes =
					new List<CommentAttachmentModel>
						{
							MockDataForCommentWebApi.GetCommentModelData(100, 1, 2, MakeGuid(101).ToString())
						},
				SyncDate = DateTime.UtcNow
			};
		}

		/// <summary>
		/// Followers use association ids 1, 30 and 60, the same numbers as the first inserted
		/// comment, the updated comment and the deleted comment. Every entry uses the given
		/// employeeId.
		/// </summary>
		public static SyncPackage<CommentFollowerModel> GetSyncPackakageCommentFollowerData(int jobId = 1, int employeeId = 1)
		{
			return new SyncPackage<CommentFollowerModel>
			{
				Inserts =
					new List<CommentFollowerModel>
						{
							MockDataForCommentWebApi.GetCommentFollowerData(1, employeeId)
						},
				Updates =
					new List<CommentFollowerModel>
						{
							MockDataForCommentWebApi.GetCommentFollowerData(30, employeeId)
						},
				Deletes =
					new List<CommentFollowerModel>
						{
							MockDataForCommentWebApi.GetCommentFollowerData(60, employeeId)
						},
				SyncDate = DateTime.UtcNow
			};
		}

		public static CommentFollowerModel GetCommentFollowerData(int jobId = 1, int employeeId = 1)
		{
			return new CommentFollowerModel
			{
				AssociationId = jobId,
				AssociationType = CommentAssociationType.Job,
				EmployeeId = employeeId
			};
		}

		/// <summary>
		/// Writes id as twelve upper-case hex digits in the last GUID group, so 101 becomes
		/// 00000000-0000-0000-0000-000000000065.
		/// </summary>
		public static Guid MakeGuid(int id)
		{
			return Guid.Parse(string.Format("00000000-0000-0000-0000-{0,12:X12}", id));
		}
	}
}
