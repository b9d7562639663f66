// The device stand-in: a console program that does the Android host's part for the app and no more. It reads the
// app's manifest, creates its Application class and launcher activity on the Android host stand-in (stubs/Android),
// runs the main thread, prints the current screen as text (each visible view with its id and text, list rows,
// dialogs, the menu, the last toast, the notifications shown) and takes typed commands from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Navigation;

namespace VelraNia.Stubs.Device
{
	public static class Program
	{
		private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		private const string Help = @"commands:
  screen                  print the current screen
  tap <id>                tap the view with that id
  type <id> <text>        put text into the field with that id
  menu <id>               choose a menu item (popup menu, navigation drawer or options menu)
  row <list id> <n>       tap row n (from 0) of a list, or choose item n of a drop-down
  dialog <button|n|hh:mm> press a dialog button (positive, negative, neutral), choose item n, or set a time picker
  back                    press the back button
  up                      press the toolbar's up button
  wait [ms]               let the app work for a while (default 2000); alarms that come due meanwhile go off
  quit                    stop the device";

		public static int Main(string[] args)
		{
			var appDir = Path.Combine(AppContext.BaseDirectory, "app");
			var manifest = XDocument.Load(Path.Combine(appDir, "AndroidManifest.xml"));
			ResourceTable.Load(Path.Combine(appDir, "R.txt"), Path.Combine(appDir, "res"));

			AndroidHost.PackageName = (string)manifest.Root.Attribute("package");
			AndroidHost.DataDirectory = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velrania-device");
			// The app keeps its database and log in the personal folder ($HOME/Documents): on this device, in the data directory.
			Directory.CreateDirectory(Path.Combine(AndroidHost.DataDirectory, "Documents"));
			Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(AndroidHost.DataDirectory));

			var appAssembly = Assembly.Load("VelraNia.Mobile.Droid");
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
					FindView<View>(parts[1]).PerformClick();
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
					var list = FindView<View>(parts[1]);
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
					else if (int.TryParse(parts[1], out var item))
						dialog.PerformItemClick(item);
					else
						dialog.PerformButtonClick((int)Enum.Parse<DialogButtonType>(parts[1], true));
					break;
				case "back":
					AndroidHost.PressBack();
					break;
				case "up":
					AndroidHost.NavigateUp();
					break;
				case "wait":
					AndroidHost.RunUntilIdle(parts.Length > 1 ? int.Parse(parts[1]) : 2000, 30000);
					break;
				default:
					Console.WriteLine(Help);
					break;
			}
		}

		private static IEnumerable<View> AllViews()
		{
			var roots = AndroidHost.Dialogs.Select(d => d.Window.DecorView).Reverse().ToList();
			if (AndroidHost.CurrentActivity != null)
				roots.Add(AndroidHost.CurrentActivity.Window.DecorView);
			return roots.SelectMany(r => r.Descendants()).Where(v => v.IsShown);
		}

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

			if (AndroidHost.LastToast != null)
				Console.WriteLine($"toast: {AndroidHost.LastToast}");
			AndroidHost.ClearToasts();

			lock (AndroidHost.Notifications)
			{
				foreach (var shown in AndroidHost.Notifications.Where(n => !_notificationsPrinted.Contains(n.Value)))
					Console.WriteLine($"notification: {shown.Value.Title} | {shown.Value.Text}");
				_notificationsPrinted = AndroidHost.Notifications.Values.ToHashSet();
			}
		}

		private static HashSet<Notification> _notificationsPrinted = new HashSet<Notification>();

		private static void PrintViews(View root)
		{
			foreach (var view in root.Descendants().Where(v => v.IsShown))
			{
				var id = view.Id > 0 ? ResourceTable.GetName(view.Id) : null;
				var text = (view as TextView)?.Text;
				if (view is NavigationView navigation)
				{
					Console.WriteLine($"{id}: " + string.Join(", ", ((Menu)navigation.Menu).Items.Where(i => i.IsVisible).Select(i => $"{ResourceTable.GetName(i.ItemId)} \"{i.Title}\""
						+ (i.SubMenu is Menu entries ? " [" + string.Join(", ", entries.Items.Where(e => e.IsVisible).Select(e => $"{ResourceTable.GetName(e.ItemId)} \"{e.Title}\"")) + "]" : string.Empty))));
					continue;
				}
				if (id == null && string.IsNullOrEmpty(text))
					continue;
				var state = view is CompoundButton check ? (check.Checked ? " [x]" : " [ ]") : string.Empty;
				var rows = view is RecyclerView list ? $" ({list.GetAdapter()?.ItemCount ?? 0} rows)" : string.Empty;
				Console.WriteLine($"{view.GetType().Name} {id}{state}{rows}" + (string.IsNullOrEmpty(text) ? string.Empty : $" \"{text}\""));
			}
		}
	}
}
