// Stand-in for the Android host: the smaller Android namespaces the app touches (Net, Locations, Media, Provider,
// Webkit, Accounts, Animation, Database) and the framework's own ids (Android.Resource) and permission names
// (Android.Manifest). The network is connected; there is no GPS fix unless the device program gives one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Net
{
	/// <summary>A URI split into its parts ("content://authority/path", "file:///path", "tel:123").</summary>
	public class Uri : Java.Lang.Object
	{
		private readonly string _text;

		private Uri(string text) { _text = text ?? string.Empty; }

		public string Scheme
		{
			get
			{
				var colon = _text.IndexOf(':');
				return colon > 0 && _text.IndexOf('/') is int slash && (slash < 0 || slash > colon) ? _text.Substring(0, colon) : null;
			}
		}

		public string Authority
		{
			get
			{
				var start = _text.IndexOf("://", StringComparison.Ordinal);
				if (start < 0)
					return null;
				var rest = _text.Substring(start + 3);
				var end = rest.IndexOfAny(new[] { '/', '?', '#' });
				return end < 0 ? rest : rest.Substring(0, end);
			}
		}

		public string Host
		{
			get
			{
				var host = HostAndPort;
				var colon = host?.LastIndexOf(':') ?? -1;
				return colon < 0 ? host : host.Substring(0, colon);
			}
		}

		/// <summary>The port given in the address, or -1.</summary>
		public int Port
		{
			get
			{
				var host = HostAndPort;
				var colon = host?.LastIndexOf(':') ?? -1;
				return colon >= 0 && int.TryParse(host.Substring(colon + 1), out var port) ? port : -1;
			}
		}

		private string HostAndPort => Authority?.Substring(Authority.IndexOf('@') + 1);

		public string Path => EncodedPath == null ? null : System.Uri.UnescapeDataString(EncodedPath);

		private string EncodedPath
		{
			get
			{
				var start = _text.IndexOf("://", StringComparison.Ordinal);
				var rest = start < 0 ? (Scheme == null ? _text : null) : _text.Substring(start + 3);
				if (rest == null)
					return null;
				var slash = start < 0 ? 0 : rest.IndexOf('/');
				if (slash < 0)
					return string.Empty;
				var path = rest.Substring(slash);
				var query = path.IndexOfAny(new[] { '?', '#' });
				return query < 0 ? path : path.Substring(0, query);
			}
		}

		/// <summary>The decoded segments of the path (an encoded "/" stays inside its segment).</summary>
		public IList<string> PathSegments => (EncodedPath ?? string.Empty).Split('/').Where(s => s.Length > 0).Select(System.Uri.UnescapeDataString).ToList();
		public string LastPathSegment => PathSegments.LastOrDefault();

		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
		public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? string.Empty : "#" + fragment));

		public override string ToString() => _text;
		public override bool Equals(object obj) => obj is Uri other && other._text == _text;
		public override int GetHashCode() => _text.GetHashCode();

		public sealed class Builder : Java.Lang.Object
		{
			private string _scheme;
			private string _authority;
			private string _path = string.Empty;

			public Builder Scheme(string scheme) { _scheme = scheme; return this; }
			public Builder Authority(string authority) { _authority = authority; return this; }
			public Builder Path(string path) { _path = path ?? string.Empty; return this; }
			public Uri Build() => new Uri($"{_scheme}://{_authority}{(_path.StartsWith("/") || _path.Length == 0 ? _path : "/" + _path)}");
		}
	}

	public enum ConnectivityType
	{
		Mobile = 0,
		Wifi = 1,
		MobileMms = 2,
		MobileSupl = 3,
		MobileDun = 4,
		MobileHipri = 5,
		Wimax = 6,
		Vpn = 17,
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public ConnectivityType Type { get; set; } = ConnectivityType.Wifi;
		public bool IsConnected { get; set; } = true;
		public bool IsConnectedOrConnecting => IsConnected;
	}

	/// <summary>The host's network; the device program may set it offline.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

		public static bool Offline { get; set; }

		public NetworkInfo ActiveNetworkInfo => Offline ? null : new NetworkInfo();
	}
}

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }

		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		public long Time { get; set; }
		public bool IsFromMockProvider { get; set; }
		public bool HasAccuracy => true;
	}

	/// <summary>The device's position, set by the device program (null: no fix yet).</summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		public static Location CurrentLocation { get; set; }
		public static bool ProvidersEnabled { get; set; } = true;

		public bool IsProviderEnabled(string provider) => ProvidersEnabled;
	}

	public class Address : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Thoroughfare { get; set; }
		public string SubThoroughfare { get; set; }
		public string AdminArea { get; set; }
		public string Locality { get; set; }
		public string CountryName { get; set; }
		public string PostalCode { get; set; }
	}

	/// <summary>No geocoding service here: lookups find nothing.</summary>
	public class Geocoder : Java.Lang.Object
	{
		public Geocoder(Context context) { }

		public static bool IsPresent => false;

		public IList<Address> GetFromLocationName(string locationName, int maxResults) => new List<Address>();
		public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults) => Task.FromResult(GetFromLocationName(locationName, maxResults));
	}
}

namespace Android.Media
{
	public enum SoundEffect
	{
		NavigationUp = 3,
	}

	public class AudioManager : Java.Lang.Object
	{
		public void PlaySoundEffect(SoundEffect effectType) { }
	}

	public enum Orientation
	{
		Undefined = 0,
		Normal = 1,
		FlipHorizontal = 2,
		Rotate180 = 3,
		FlipVertical = 4,
		Vertical = 4,
		Transpose = 5,
		Rotate90 = 6,
		Transverse = 7,
		Rotate270 = 8,
	}

	/// <summary>EXIF tags set on a file are kept for that file while the process runs.</summary>
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		public const string TagUserComment = "UserComment";
		private static readonly Dictionary<string, Dictionary<string, string>> _tags = new Dictionary<string, Dictionary<string, string>>();
		private readonly Dictionary<string, string> _mine;

		public ExifInterface(string filename)
		{
			lock (_tags)
			{
				if (!_tags.TryGetValue(filename, out _mine))
					_tags[filename] = _mine = new Dictionary<string, string>();
			}
		}

		public string GetAttribute(string tag) => _mine.TryGetValue(tag, out var v) ? v : null;
		public int GetAttributeInt(string tag, int defaultValue) => int.TryParse(GetAttribute(tag), out var v) ? v : defaultValue;
		public void SetAttribute(string tag, string value) => _mine[tag] = value;
		public void SaveAttributes() { }
	}

	public static class MediaScannerConnection
	{
		public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback) { }

		public interface IOnScanCompletedListener
		{
			void OnScanCompleted(string path, Android.Net.Uri uri);
		}
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
				public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse($"content://media/{volumeName}/images/media");

				public static class InterfaceConsts
				{
					public const string Data = "_data";
					public const string DisplayName = "_display_name";
				}
			}
		}

		public static class Video
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
			}
		}

		public static class Audio
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media");
			}
		}

		public static class MediaColumns
		{
			public const string Data = "_data";
			public const string DisplayName = "_display_name";
			public const string MimeType = "mime_type";
			public const string OwnerPackageName = "owner_package_name";
			public const string RelativePath = "relative_path";
			public const string Size = "_size";
		}
	}

	public static class ContactsContract
	{
	}

	public static class OpenableColumns
	{
		public const string DisplayName = "_display_name";
		public const string Size = "_size";
	}

	public static class DocumentsContract
	{
		/// <summary>The document's id: the segment after "document" ("content://authority/document/primary%3ADownload%2Fa.pdf" gives "primary:Download/a.pdf").</summary>
		public static string GetDocumentId(Android.Net.Uri documentUri)
		{
			var segments = documentUri.PathSegments;
			var document = segments.IndexOf("document");
			return document >= 0 && document + 1 < segments.Count ? segments[document + 1] : throw new ArgumentException("Invalid URI: " + documentUri);
		}
	}

	public static class Settings
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
	}
}

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		private static readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["pdf"] = "application/pdf",
			["txt"] = "text/plain", ["mp4"] = "video/mp4", ["mp3"] = "audio/mpeg", ["doc"] = "application/msword", ["csv"] = "text/csv",
			["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
			["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		public string GetMimeTypeFromExtension(string extension) => extension != null && _types.TryGetValue(extension, out var type) ? type : null;
	}
}

namespace Android.Accounts
{
	public class Account : Java.Lang.Object
	{
		public Account(string name, string type) { Name = name; Type = type; }

		public string Name { get; }
		public string Type { get; }
	}

	/// <summary>Accounts added here are kept while the process runs.</summary>
	public class AccountManager : Java.Lang.Object
	{
		private static readonly List<Account> _accounts = new List<Account>();

		public bool AddAccountExplicitly(Account account, string password, Bundle userdata)
		{
			lock (_accounts)
			{
				if (_accounts.Any(a => a.Name == account.Name && a.Type == account.Type))
					return false;
				_accounts.Add(account);
				return true;
			}
		}

		public Account[] GetAccountsByType(string type)
		{
			lock (_accounts)
				return _accounts.Where(a => a.Type == type).ToArray();
		}

		public bool RemoveAccountExplicitly(Account account)
		{
			lock (_accounts)
				return _accounts.RemoveAll(a => a.Name == account.Name && a.Type == account.Type) > 0;
		}

		public IAccountManagerFuture RemoveAccount(Account account, IAccountManagerCallback callback, Handler handler)
		{
			RemoveAccountExplicitly(account);
			return null;
		}
	}

	public interface IAccountManagerCallback { }

	public interface IAccountManagerFuture { }
}

namespace Android.Animation
{
	public class Animator : Java.Lang.Object
	{
		public interface IAnimatorListener
		{
			void OnAnimationCancel(Animator animation);
			void OnAnimationEnd(Animator animation);
			void OnAnimationRepeat(Animator animation);
			void OnAnimationStart(Animator animation);
		}
	}

	/// <summary>Jumps to the end value when started: one update, then the end.</summary>
	public class ValueAnimator : Animator
	{
		private readonly List<IAnimatorListener> _listeners = new List<IAnimatorListener>();
		private readonly List<IAnimatorUpdateListener> _updateListeners = new List<IAnimatorUpdateListener>();
		private int[] _values;

		public Java.Lang.Object AnimatedValue { get; private set; }

		public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { _values = values };

		public ValueAnimator SetDuration(long duration) => this;
		public void SetInterpolator(Java.Lang.Object value) { }
		public void AddListener(IAnimatorListener listener) => _listeners.Add(listener);
		public void AddUpdateListener(IAnimatorUpdateListener listener) => _updateListeners.Add(listener);

		public void Start()
		{
			foreach (var listener in _listeners)
				listener.OnAnimationStart(this);
			AnimatedValue = new Java.Lang.String(_values.LastOrDefault().ToString());
			foreach (var listener in _updateListeners)
				listener.OnAnimationUpdate(this);
			foreach (var listener in _listeners)
				listener.OnAnimationEnd(this);
		}

		public interface IAnimatorUpdateListener
		{
			void OnAnimationUpdate(ValueAnimator animation);
		}
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool MoveToFirst();
		int GetColumnIndex(string columnName);
		string[] GetColumnNames();
		string GetString(int columnIndex);
		long GetLong(int columnIndex);
	}
}

namespace Android
{
	/// <summary>The framework's own resource ids.</summary>
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 0x0102002c;
			public const int Content = 0x01020002;
			public const int Text1 = 0x01020014;
			public const int Text = 0x01020014;
		}

		public static class Layout
		{
			public const int SelectDialogItem = 0x01090011;
		}

		public static class Animation
		{
			public const int FadeIn = 0x010a0000;
			public const int FadeOut = 0x010a0001;
			public const int SlideInLeft = 0x010a0002;
			public const int SlideOutRight = 0x010a0003;
		}

		public static class Attribute
		{
			public const int StateEnabled = 0x0101009e;
		}

		public static class Color
		{
			public const int Transparent = 0x0106000d;
		}

		public static class Style
		{
			public const int ThemeNoTitleBarFullscreen = 0x01030007;
		}
	}

	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string AccessLocationExtraCommands = "android.permission.ACCESS_LOCATION_EXTRA_COMMANDS";
			public const string AccessMockLocation = "android.permission.ACCESS_MOCK_LOCATION";
			public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
			public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
			public const string AuthenticateAccounts = "android.permission.AUTHENTICATE_ACCOUNTS";
			public const string BindNotificationListenerService = "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE";
			public const string Camera = "android.permission.CAMERA";
			public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
			public const string GetAccounts = "android.permission.GET_ACCOUNTS";
			public const string Internet = "android.permission.INTERNET";
			public const string ManageAccounts = "android.permission.MANAGE_ACCOUNTS";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string ReadMediaAudio = "android.permission.READ_MEDIA_AUDIO";
			public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
			public const string ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
			public const string ReadSyncSettings = "android.permission.READ_SYNC_SETTINGS";
			public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
			public const string ScheduleExactAlarm = "android.permission.SCHEDULE_EXACT_ALARM";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string WriteSyncSettings = "android.permission.WRITE_SYNC_SETTINGS";
		}
	}
}
