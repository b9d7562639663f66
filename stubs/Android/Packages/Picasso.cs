// Stand-in for the Square.Picasso package (Android-only, not served here): loading an image into an ImageView sets the
// image's source (URL, file or resource) on the view; nothing is downloaded or drawn.
using Android.Content;
using Android.Widget;

namespace Square.Picasso
{
	public class Picasso : Java.Lang.Object
	{
		private static readonly Picasso _instance = new Picasso();

		public static Picasso Get() => _instance;
		public static Picasso With(Context context) => _instance;

		public RequestCreator Load(string path) => new RequestCreator(path == null ? null : Android.Net.Uri.Parse(path), 0);
		public RequestCreator Load(int resourceId) => new RequestCreator(null, resourceId);
	}

	public class RequestCreator : Java.Lang.Object
	{
		private readonly Android.Net.Uri _uri;
		private readonly int _resourceId;
		private int _placeholder;

		internal RequestCreator(Android.Net.Uri uri, int resourceId)
		{
			_uri = uri;
			_resourceId = resourceId;
		}

		public RequestCreator Placeholder(int placeholderResId) { _placeholder = placeholderResId; return this; }
		public RequestCreator Fit() => this;
		public RequestCreator CenterCrop() => this;
		public RequestCreator Resize(int targetWidth, int targetHeight) => this;

		public void Into(ImageView target)
		{
			if (_uri != null)
				target.SetImageURI(_uri);
			else if (_resourceId != 0)
				target.SetImageResource(_resourceId);
			else if (_placeholder != 0)
				target.SetImageResource(_placeholder);
		}
	}
}
