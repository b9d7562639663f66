// Stand-in for the Xamarin.Essentials package (not served here): the display size of the device stand-in, and a
// launcher that keeps the last address it was asked to open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public struct DisplayInfo
	{
		public DisplayInfo(double width, double height)
		{
			Width = width;
			Height = height;
		}

		public double Width { get; }

		public double Height { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920);
	}

	public static class Launcher
	{
		public static Uri LastOpened { get; private set; }

		public static Task OpenAsync(Uri uri)
		{
			LastOpened = uri;
			return Task.CompletedTask;
		}
	}
}
