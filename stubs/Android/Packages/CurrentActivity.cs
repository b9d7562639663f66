// Stand-in for the Plugin.CurrentActivity package (Android-only, not served here): the current activity is the one on
// top of the host's activity stack.
using Android.App;
using Android.Runtime;

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

		private sealed class CurrentActivityImplementation : ICurrentActivity
		{
			private Activity _set;

			public Activity Activity
			{
				get => AndroidHost.CurrentActivity ?? _set;
				set => _set = value;
			}
		}
	}
}
