/*
 * Wraps a result with a success flag. Only the Success and Failure factories can create one,
 * because the constructor is private.
 */
namespace VelraNia.Mobile.WebApi
{
	public class ResponsePackage<T>
	{
		public T Data { get; }
		public bool IsSuccess { get; }

		private ResponsePackage(T values, bool isSuccess)
		{
			Data = values;
			IsSuccess = isSuccess;
		}

		public static ResponsePackage<T> Success(T data) => new ResponsePackage<T>(data, true);
		/// <summary>
		/// Failure leaves Data as default(T), which is null for reference types, so check IsSuccess
		/// before reading Data.
		/// </summary>
		public static ResponsePackage<T> Failure() => new ResponsePackage<T>(default(T), false);
	}
}
