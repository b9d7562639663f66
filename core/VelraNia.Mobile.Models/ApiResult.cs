namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Status is a PostStatus, so a default instance reads as Success.
	/// </summary>
	public class ApiResult<T>
	{
		public PostStatus Status { get; set; }

		public T Payload { get; set; }
	}
}
