// Stand-in for the Plugin.Permissions package (Android-only, not served here): the host grants every permission, so
// the results handed back by the activity are only taken note of.
using Android.Content.PM;

namespace Plugin.Permissions
{
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
	}
}
