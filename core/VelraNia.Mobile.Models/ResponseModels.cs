/*
 * Two reply shapes that pair a RemoteId with a ServerId and a RecordLevel; the first also allows a
 * Guid and makes both server ids optional.
 */
namespace VelraNia.Mobile.Models
{
	public class AddedIntGuidResponseModel
	{
		public int RemoteId { get; set; }

		public int? ServerId { get; set; }

		public System.Guid? ServerGuid { get; set; }

		public int RecordLevel { get; set; }
	}

	public class AddedIntResponseModel
	{
		public int RemoteId { get; set; }

		public int ServerId { get; set; }

		public int RecordLevel { get; set; }
	}
}
