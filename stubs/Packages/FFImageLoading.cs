// Stand-in for the Xamarin.FFImageLoading(.Svg) packages (not served here): the image request that the
// announcement screen builds, kept as data (address, SVG size, cache type) for the view to show.
namespace FFImageLoading
{
	using FFImageLoading.Work;

	public class ImageService
	{
		public static ImageService Instance { get; } = new ImageService();

		/// <summary>
		/// The package's LoadUrl also takes an optional cache duration; this stub doesn't.
		/// </summary>
		public TaskParameter LoadUrl(string url) => new TaskParameter(url);
	}
}

namespace FFImageLoading.Cache
{
	public enum CacheType
	{
		Memory,
		Disk,
		All,
		None
	}
}

namespace FFImageLoading.Svg.Platform
{
	public class SvgDataResolver
	{
		public SvgDataResolver(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }
	}
}

namespace FFImageLoading.Work
{
	using FFImageLoading.Cache;
	using FFImageLoading.Svg.Platform;

	public class TaskParameter
	{
		public TaskParameter(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public SvgDataResolver DataResolver { get; private set; }

		public CacheType? CacheType { get; private set; }

		public TaskParameter WithCustomDataResolver(SvgDataResolver resolver)
		{
			DataResolver = resolver;
			return this;
		}

		public TaskParameter WithCache(CacheType cacheType)
		{
			CacheType = cacheType;
			return this;
		}
	}
}
