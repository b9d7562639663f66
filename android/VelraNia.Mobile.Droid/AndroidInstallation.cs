/*
 * Supplies Android app and device details to shared code by overriding PlatformInstallation's
 * read-only properties. The constructor fills all of them once.
 */
namespace VelraNia.Mobile.Droid
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using VelraNia.Mobile.Core;
	using VelraNia.Mobile.UI;
	using Encoding = System.Text.Encoding;
	using Environment = System.Environment;

	public class AndroidInstallation : PlatformInstallation
	{
		public AndroidInstallation()
		{
			// Lists this assembly and the one returned by
			// VelraNia.Mobile.UI.PlatformAssemblies.GetExecutingAssembly().
			PlatformAssemblies = new[] { Assembly.GetExecutingAssembly(), VelraNia.Mobile.UI.PlatformAssemblies.GetExecutingAssembly() };
			DatabasePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Looks up this app's own package with flags 0, so no extra package data is requested.
			// Its VersionName becomes AppVersion.
			PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
			OS = "Android";
			AppVersion = info.VersionName;
			OSVersion = Build.VERSION.Release;
			DeviceModel = Build.Model;
			AppName = "VelraNia";
		}

		/// <summary>
		/// These get-only auto-properties can be assigned only in the constructor, so their values
		/// stay fixed after construction.
		/// </summary>
		public override IEnumerable<Assembly> PlatformAssemblies { get; }
		public override string DatabasePath { get; }
		public override string OS { get; }
		public override string AppVersion { get; }
		public override string OSVersion { get; }
		public override string DeviceModel { get; }
		public override string AppName { get; }
	}
}
