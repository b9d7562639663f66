// Stand-in for the Android half of the Xamarin.FFImageLoading package (not served here): loading an image request
// into an ImageView sets the request's address on the view; nothing is downloaded or drawn.
using Android.Widget;
using FFImageLoading.Work;

namespace FFImageLoading
{
	public static class TaskParameterPlatformExtensions
	{
		public static void Into(this TaskParameter parameters, ImageView imageView)
		{
			// Cache type and SVG resolver go unused here; FFImageLoading applies both.
			imageView.SetImageURI(parameters.Path == null ? null : Android.Net.Uri.Parse(parameters.Path));
		}
	}
}
