// The device stand-in: a console program that does the Android host's part for the app and no more. It reads the
// app's manifest, creates its Application class and launcher activity on the Android host stand-in (stubs/Android),
// runs the main thread, prints the current screen as text (each visible view with its id and text, list rows,
// tab bars, dialogs, the menus, the last toast, the notifications shown with their actions, the intents sent to other
// apps) and takes typed commands from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;

namespace VelraNia.Stubs.Device
{
	public static class Program
	{
		private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		private const string Help = @"commands:
  screen                  print the current screen
  tap <id>                tap the view with that id
  tap <text>              tap the view without an id that shows that text (a button made in code)
  type <id> <text>        put text into the field with that id
  menu <id>               choose a menu item (popup menu, navigation drawer or options menu)
  row <list id> <n>       tap row n (from 0) of a list, or choose item n of a drop-down
  row #<k> <n>            tap row n of the list without an id that the screen prints as #k
  dialog <button|n|hh:mm> press a dialog button (positive, negative, neutral), choose item n, or set a time picker
  dialog <yyyy-mm-dd>     set the date picker shown
  number <id> <value>     set the number picker with that id to a value it shows
  back                    press the back button
  up                      press the toolbar's up button
  search <id> <text>      type into a search box (a view, or the search of an options-menu item)
  tab <id> <n>            choose tab n (from 0) of a tab bar
  location <lat> <lng>    give the device a location fix
  location <on|off>       turn location services on or off
  geofence <id> <enter|dwell|exit>  cross a geofence the app has added
  action <title>          press that action of a notification shown
  pick <file>             answer the app's next file, gallery or camera request with a file of this machine
  open <url>              open an address as a tap on a link does (a VIEW intent to the app's activity for it)
  wait [ms]               let the app work for that long (without ms: until it has been quiet for 2000); alarms that
                          come due meanwhile go off
  quit                    stop the device";

		private static XDocument _manifest;
		private static Assembly _appAssembly;

		public static int Main(string[] args)
		{
			var appDir = Path.Combine(AppContext.BaseDirectory, "app");
			var manifest = _manifest = XDocument.Load(Path.Combine(appDir, "AndroidManifest.xml"));
			ResourceTable.Load(Path.Combine(appDir, "R.txt"), Path.Combine(appDir, "res"));

			AndroidHost.PackageName = (string)manifest.Root.Attribute("package");
			AndroidHost.DataDirectory = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velrania-device");
			// The app keeps its database and log in the personal folder ($HOME/Documents): on this device, in the data directory.
			Directory.CreateDirectory(Path.Combine(AndroidHost.DataDirectory, "Documents"));
			Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(AndroidHost.DataDirectory));

			var appAssembly = _appAssembly = Assembly.Load("VelraNia.Mobile.Droid");
			var application = manifest.Root.Element("application");
			var launcher = application.Elements("activity").First(a => a.Descendants("category").Any(c => (string)c.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER"));

			Run(() => AndroidHost.Start((Application)Activator.CreateInstance(FindType(appAssembly, (string)application.Attribute(AndroidNs + "name")))));
			Run(() => AndroidHost.Launch(FindType(appAssembly, (string)launcher.Attribute(AndroidNs + "name"))));
			PrintScreen();

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0)
					continue;
				if (parts[0] == "quit")
					break;
				if (Run(() => Execute(parts)))
					PrintScreen();
			}

			Run(AndroidHost.FinishAll);
			return 0;
		}

		/// <summary>Finds the class that the manifest names, by its Java name (lower-case namespace and class name).</summary>
		private static Type FindType(Assembly assembly, string javaName)
		{
			return assembly.GetTypes().FirstOrDefault(t => $"{t.Namespace?.ToLowerInvariant()}.{t.Name}" == javaName)
				?? throw new InvalidOperationException($"The app has no class for {javaName}.");
		}

		private static bool Run(Action action)
		{
			try
			{
				action();
				AndroidHost.RunUntilIdle();
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine($"! {e.GetType().Name}: {e.Message}"); if (Environment.GetEnvironmentVariable("DEVICE_TRACE") != null) Console.WriteLine(e);
				return false;
			}
		}

		private static void Execute(string[] parts)
		{
			switch (parts[0])
			{
				case "screen":
					break;
				case "tap":
					var label = string.Join(' ', parts.Skip(1));
					var unnamed = ResourceTable.GetId("id", parts[1]) == 0 ? AllViews().OfType<TextView>().FirstOrDefault(v => v.Id <= 0 && v.Text == label && v.Enabled) : null;
					(unnamed ?? FindView<View>(parts[1])).PerformClick();
					break;
				case "type":
					FindView<TextView>(parts[1]).Text = parts.Length > 2 ? parts[2] : string.Empty;
					break;
				case "menu":
					var itemId = ResourceTable.GetId("id", parts[1]);
					if (AndroidHost.ShownPopupMenu?.PerformItemClick(itemId) == true)
						break;
					var drawer = AllViews().OfType<NavigationView>().FirstOrDefault(n => ((Menu)n.Menu).FindItem(itemId) != null);
					if (drawer != null)
						drawer.SelectItem(itemId);
					else if (!AndroidHost.SelectMenuItem(itemId))
						throw new InvalidOperationException($"No menu item {parts[1]}.");
					break;
				case "row":
					var rowParts = parts[2].Split(' ');
					var list = parts[1].StartsWith('#')
						? UnnamedLists().ElementAtOrDefault(int.Parse(parts[1].Substring(1))) ?? throw new InvalidOperationException($"No list {parts[1]} on the screen.")
						: FindView<View>(parts[1]);
					var position = int.Parse(rowParts[0]);
					if (list is RecyclerView recycler)
						recycler.PerformRowClick(position);
					else
						((AdapterView)list).SetSelection(position);
					break;
				case "dialog":
					var dialog = AndroidHost.Dialogs.LastOrDefault() as AlertDialog ?? throw new InvalidOperationException("No dialog is shown.");
					if (dialog is TimePickerDialog picker && TimeSpan.TryParse(parts[1], out var time))
						picker.PickTime(time.Hours, time.Minutes);
					else if (dialog is DatePickerDialog datePicker && DateTime.TryParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
						datePicker.PickDate(date.Year, date.Month - 1, date.Day);
					else if (int.TryParse(parts[1], out var item))
						dialog.PerformItemClick(item);
					else
						dialog.PerformButtonClick((int)Enum.Parse<DialogButtonType>(parts[1], true));
					break;
				case "number":
					var numberPicker = FindView<NumberPicker>(parts[1]);
					var shown = numberPicker.DisplayedValues == null ? int.Parse(parts[2]) - numberPicker.MinValue : Array.IndexOf(numberPicker.DisplayedValues, parts[2]);
					if (shown < 0 || shown > numberPicker.MaxValue - numberPicker.MinValue)
						throw new InvalidOperationException($"The number picker {parts[1]} shows no {parts[2]}.");
					numberPicker.SetValueByUser(numberPicker.MinValue + shown);
					break;
				case "back":
					AndroidHost.PressBack();
					break;
				case "up":
					AndroidHost.NavigateUp();
					break;
				case "search":
					var searchId = ResourceTable.GetId("id", parts[1]);
					var search = AllViews().OfType<SearchView>().FirstOrDefault(v => v.Id == searchId)
						?? AndroidHost.CurrentActivity?.Menu?.FindItem(searchId)?.ActionView as SearchView
						?? throw new InvalidOperationException($"No SearchView with id {parts[1]} on the screen.");
					search.SetQuery(parts.Length > 2 ? parts[2] : string.Empty, false);
					break;
				case "tab":
					(FindView<TabLayout>(parts[1]).GetTabAt(int.Parse(parts[2])) ?? throw new InvalidOperationException($"No tab {parts[2]}.")).Select();
					break;
				case "location":
					if (parts[1] == "on" || parts[1] == "off")
					{
						LocationManager.ProvidersEnabled = parts[1] == "on";
						AndroidHost.SendBroadcast(new Intent("android.location.PROVIDERS_CHANGED"));
						break;
					}
					var coordinates = parts[2].Split(' ');
					FusedLocationProviderClient.Publish(new Location("fused")
					{
						Latitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
						Longitude = double.Parse(coordinates[0], CultureInfo.InvariantCulture),
						Accuracy = 10,
						Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
					});
					break;
				case "geofence":
					var transition = parts[2] == "enter" ? Geofence.GeofenceTransitionEnter : parts[2] == "dwell" ? Geofence.GeofenceTransitionDwell : Geofence.GeofenceTransitionExit;
					if (!GeofencingClient.Trigger(parts[1], transition))
						throw new InvalidOperationException($"No geofence {parts[1]}; the app has added: {string.Join(", ", GeofencingClient.Geofences.Select(g => g.RequestId))}.");
					break;
				case "action":
					var title = string.Join(' ', parts.Skip(1));
					PendingIntent pressed;
					lock (AndroidHost.Notifications)
						pressed = AndroidHost.Notifications.Values.SelectMany(n => n.Actions).FirstOrDefault(a => a.Title == title).Intent;
					(pressed ?? throw new InvalidOperationException($"No notification shows the action {title}.")).Send();
					break;
				case "pick":
					var file = string.Join(' ', parts.Skip(1));
					AndroidHost.NextPickedFile = File.Exists(file) ? Path.GetFullPath(file) : throw new FileNotFoundException($"No file {file}.");
					break;
				case "open":
					var address = Android.Net.Uri.Parse(parts[1]);
					var opener = _manifest.Root.Element("application").Elements("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f => Opens(f, address)))
						?? throw new InvalidOperationException($"No activity of the app opens {parts[1]}.");
					var view = new Intent(Intent.ActionView, address) { ComponentType = FindType(_appAssembly, (string)opener.Attribute(AndroidNs + "name")) };
					AndroidHost.StartActivity(view.AddCategory(Intent.CategoryBrowsable), null, -1, null);
					break;
				case "wait":
					if (parts.Length > 1)
						AndroidHost.RunUntilIdle(int.Parse(parts[1]), int.Parse(parts[1]));
					else
						AndroidHost.RunUntilIdle(2000, 30000);
					break;
				default:
					Console.WriteLine(Help);
					break;
			}
		}

		/// <summary>Whether the intent filter of the manifest takes a VIEW of the address, as Android matches it: the action, then
		/// the scheme, host and port, and the path (path or pathPrefix) of its data elements.</summary>
		private static bool Opens(XElement filter, Android.Net.Uri address)
		{
			string Value(XElement element, string name) => (string)element.Attribute(AndroidNs + name);
			var data = filter.Elements("data").ToList();
			if (!filter.Elements("action").Any(a => Value(a, "name") == Intent.ActionView) || !data.Any(d => Value(d, "scheme") == address.Scheme))
				return false;
			var hosts = data.Where(d => Value(d, "host") != null).ToList();
			if (hosts.Count == 0)
				return true;
			if (!hosts.Any(d => Value(d, "host") == address.Host && (Value(d, "port") == null || int.Parse(Value(d, "port")) == address.Port)))
				return false;
			var path = address.Path ?? string.Empty;
			var paths = data.SelectMany(d => new[] { ("path", Value(d, "path")), ("pathPrefix", Value(d, "pathPrefix")) }).Where(p => p.Item2 != null).ToList();
			return paths.Count == 0 || paths.Any(p => p.Item1 == "path" ? path == p.Item2 : path.StartsWith(p.Item2));
		}

		private static IEnumerable<View> AllViews()
		{
			var roots = AndroidHost.Dialogs.Select(d => d.Window.DecorView).Reverse().ToList();
			if (AndroidHost.CurrentActivity != null)
				roots.Add(AndroidHost.CurrentActivity.Window.DecorView);
			return roots.SelectMany(r => r.Descendants()).Where(v => v.IsShown);
		}

		/// <summary>The lists on the screen that have no id, in the order of their place on it.</summary>
		private static List<RecyclerView> UnnamedLists() => AllViews().OfType<RecyclerView>().Where(v => v.Id <= 0).ToList();

		private static T FindView<T>(string idName) where T : View
		{
			var id = ResourceTable.GetId("id", idName);
			return AllViews().OfType<T>().FirstOrDefault(v => v.Id == id && v.Enabled)
				?? throw new InvalidOperationException($"No {typeof(T).Name} with id {idName} on the screen.");
		}

		private static void PrintScreen()
		{
			var activity = AndroidHost.CurrentActivity;
			Console.WriteLine($"=== {activity?.GetType().Name ?? "(no activity)"}");
			if (activity != null)
				PrintViews(activity.Window.DecorView);

			if (activity?.Menu is Menu menu && menu.Items.Any(i => i.IsVisible))
				Console.WriteLine("menu: " + string.Join(", ", menu.Items.Where(i => i.IsVisible).Select(i => $"{ResourceTable.GetName(i.ItemId)} \"{i.Title}\"")));

			foreach (var dialog in AndroidHost.Dialogs)
			{
				Console.WriteLine($"--- dialog {dialog.Title}");
				if (dialog is AlertDialog alert)
				{
					if (alert.Message != null)
						Console.WriteLine("  " + alert.Message);
					for (var i = 0; alert.Adapter != null && i < alert.Adapter.Count; i++)
						Console.WriteLine($"  [{i}] {alert.Adapter.GetItem(i)}");
					foreach (var button in alert.Buttons)
						Console.WriteLine($"  ({(DialogButtonType)button.Key}) {button.Value.Text}");
				}
				PrintViews(dialog.Window.DecorView);
			}

			if (AndroidHost.ShownPopupMenu?.Menu is Menu popup)
				Console.WriteLine("popup: " + string.Join(", ", popup.Items.Where(i => i.IsVisible).Select(i => $"{ResourceTable.GetName(i.ItemId)} \"{i.Title}\"")));

			if (AndroidHost.LastToast != null)
				Console.WriteLine($"toast: {AndroidHost.LastToast}");
			AndroidHost.ClearToasts();

			lock (AndroidHost.Notifications)
			{
				foreach (var shown in AndroidHost.Notifications.Where(n => !_notificationsPrinted.Contains(n.Value)))
					Console.WriteLine($"notification: {shown.Value.Title} | {shown.Value.Text}" + string.Concat(shown.Value.Actions.Select(a => $" [{a.Title}]")));
				_notificationsPrinted = AndroidHost.Notifications.Values.ToHashSet();
			}

			var sent = AndroidHost.ExternalIntents;
			foreach (var intent in sent.Skip(_intentsPrinted))
				Console.WriteLine("intent: " + Describe(intent));
			_intentsPrinted = sent.Count;
		}

		private static HashSet<Notification> _notificationsPrinted = new HashSet<Notification>();
		private static int _intentsPrinted;

		/// <summary>An intent sent to another app: its action, data, type and extras (a chooser's: those of the intent it offers).</summary>
		private static string Describe(Intent intent)
		{
			if (intent.Action == Intent.ActionChooser && intent.GetParcelableExtra(Intent.ExtraIntent) is Intent offered)
				return Describe(offered);
			var extras = intent.Extras?.KeySet().Select(k => $" {k}=" + (intent.Extras.GetValue(k) is string[] list ? "[" + string.Join(", ", list) + "]" : intent.Extras.GetValue(k)?.ToString()));
			return $"{intent.Action} {intent.Data}" + (intent.Type == null ? string.Empty : $" type={intent.Type}") + string.Concat(extras ?? Enumerable.Empty<string>());
		}

		private static void PrintViews(View root)
		{
			foreach (var view in root.Descendants().Where(v => v.IsShown))
			{
				var id = view.Id > 0 ? ResourceTable.GetName(view.Id) : view is RecyclerView unnamed ? $"#{UnnamedLists().IndexOf(unnamed)}" : null;
				var text = (view as TextView)?.Text;
				if (view is NavigationView navigation)
				{
					Console.WriteLine($"{id}: " + string.Join(", ", ((Menu)navigation.Menu).Items.Where(i => i.IsVisible).Select(i => $"{ResourceTable.GetName(i.ItemId)} \"{i.Title}\""
						+ (i.SubMenu is Menu entries ? " [" + string.Join(", ", entries.Items.Where(e => e.IsVisible).Select(e => $"{ResourceTable.GetName(e.ItemId)} \"{e.Title}\"")) + "]" : string.Empty))));
					continue;
				}
				if (view is TabLayout tabs)
				{
					Console.WriteLine($"{id}: " + string.Join(", ", tabs.Tabs.Select(t => $"[{t.Position}] \"{t.Text}\"" + (t.IsSelected ? " *" : string.Empty))));
					continue;
				}
				if (id == null && string.IsNullOrEmpty(text))
					continue;
				var state = view is CompoundButton check ? (check.Checked ? " [x]" : " [ ]")
					: view is NumberPicker number ? $" [{number.DisplayedValues?.ElementAtOrDefault(number.Value - number.MinValue) ?? number.Value.ToString()}]" : string.Empty;
				var rows = view is RecyclerView list ? $" ({list.GetAdapter()?.ItemCount ?? 0} rows)" : string.Empty;
				Console.WriteLine($"{view.GetType().Name} {id}{state}{rows}" + (string.IsNullOrEmpty(text) ? string.Empty : $" \"{text}\""));
			}
		}
	}
}
