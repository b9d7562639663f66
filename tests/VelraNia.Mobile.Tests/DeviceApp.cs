using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Google.Android.Material.Navigation;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid;
using VelraNia.Mobile.Services;

namespace VelraNia.Mobile.Tests
{
    // The Android app started once as the device stand-in starts it (stubs/Device): the server stand-in on the address
    // of the app's local configuration with the sample data, then the manifest's Application class and launcher activity
    // on the Android host stand-in, on a thread of its own that is the app's main thread. The tests act on the views of
    // the current screen by id name and let the app work in between.
    public class DeviceApp : IDisposable
    {
        public const string ServerUrl = "http://127.0.0.1:5080/";

        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "velrania-device-" + Guid.NewGuid().ToString("N"));
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");
        private readonly BlockingCollection<Action> _mainThreadWork = new BlockingCollection<Action>();
        private readonly Process _server;

        private class Injected
        {
            [Inject]
            public ILifetimeScope Scope { get; set; }
        }

        public DeviceApp()
        {
            var output = AppContext.BaseDirectory;
            _server = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(output, "VelraNia.Stubs.Server.dll"), "--data", Path.Combine(output, "server", "sample-data.json"), "--urls", ServerUrl.TrimEnd('/') },
                RedirectStandardOutput = true,
            });
            var listening = new ManualResetEventSlim();
            _server.EnableRaisingEvents = true;
            _server.Exited += (sender, e) => listening.Set();
            _server.OutputDataReceived += (sender, line) => { if (line.Data?.Contains("Now listening on") == true) listening.Set(); };
            _server.BeginOutputReadLine();
            if (!listening.Wait(30000) || _server.HasExited)
            {
                StopServer();
                throw new InvalidOperationException($"The server stand-in did not start on {ServerUrl} (is the port taken?)");
            }

            new Thread(() =>
            {
                foreach (var work in _mainThreadWork.GetConsumingEnumerable()) work();
            }) { IsBackground = true, Name = "main" }.Start();

            ResourceTable.Load(Path.Combine(output, "app", "R.txt"), Path.Combine(output, "app", "res"));
            AndroidHost.PackageName = (string)XDocument.Load(Path.Combine(output, "app", "AndroidManifest.xml")).Root.Attribute("package");
            AndroidHost.DataDirectory = _dataDirectory;
            Directory.CreateDirectory(Path.Combine(_dataDirectory, "Documents"));
            Environment.SetEnvironmentVariable("HOME", _dataDirectory);
            try
            {
                Do(() => AndroidHost.Start(new MainApplication()));
                Do(() => AndroidHost.Launch(typeof(MainActivity)));
            }
            catch
            {
                StopServer();
                throw;
            }
            var injected = new Injected();
            ServiceInjector.InjectProperties(injected);
            Scope = injected.Scope;
        }

        /// <summary>The app's container.</summary>
        public ILifetimeScope Scope { get; }

        public Android.App.Activity CurrentActivity => AndroidHost.CurrentActivity;

        public AlertDialog Dialog => AndroidHost.Dialogs.LastOrDefault() as AlertDialog;

        /// <summary>Runs the action on the main thread, then lets the app work until it is idle.</summary>
        public void Do(Action action, int quietMillis = 300, int timeoutMillis = 10000)
        {
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            _mainThreadWork.Add(() =>
            {
                try
                {
                    action();
                    AndroidHost.RunUntilIdle(quietMillis, timeoutMillis);
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            error?.Throw();
        }

        public void Wait(int quietMillis = 2000) => Do(() => { }, quietMillis, 30000);

        /// <summary>Lets the app work until the condition holds (or about half a minute, or tries half seconds, have passed).</summary>
        public void WaitUntil(Func<bool> condition, int tries = 60)
        {
            for (var i = 0; i < tries && !condition(); i++) Do(() => { }, 300, 500);
        }

        public T Find<T>(string idName) where T : View
        {
            var id = ResourceTable.GetId("id", idName);
            var roots = AndroidHost.Dialogs.Select(d => d.Window.DecorView).Reverse().Append(CurrentActivity?.Window.DecorView);
            return roots.Where(r => r != null).SelectMany(r => r.Descendants()).OfType<T>().FirstOrDefault(v => v.Id == id && v.IsShown && v.Enabled);
        }

        private T View<T>(string idName) where T : View
            => Find<T>(idName) ?? throw new InvalidOperationException($"No {typeof(T).Name} with id {idName} on the screen.");

        public string Text(string idName) => View<TextView>(idName).Text;

        public void Tap(string idName) => Do(() => View<View>(idName).PerformClick());

        public void Type(string idName, string text) => Do(() => View<TextView>(idName).Text = text);

        /// <summary>Taps a row of a list once the list has it.</summary>
        public void Row(string listIdName, int position)
        {
            WaitUntil(() => Find<RecyclerView>(listIdName)?.GetAdapter()?.ItemCount > position);
            Do(() => View<RecyclerView>(listIdName).PerformRowClick(position));
        }

        public MenuItem DrawerItem(string idName) => (MenuItem)View<NavigationView>("navigation_view").Menu.FindItem(ResourceTable.GetId("id", idName));

        /// <summary>Chooses an entry of the navigation drawer or of the options menu.</summary>
        public void Menu(string idName)
        {
            var itemId = ResourceTable.GetId("id", idName);
            Do(() =>
            {
                var drawer = Find<NavigationView>("navigation_view");
                if (drawer?.Menu.FindItem(itemId) != null)
                    drawer.SelectItem(itemId);
                else if (!AndroidHost.SelectMenuItem(itemId))
                    throw new InvalidOperationException($"No menu item {idName}.");
            });
        }

        /// <summary>Signs in as the employee (the sample crew member unless told), if not yet signed in, and lets the main
        /// screen share the location. Someone else signed in signs out first.</summary>
        public void SignIn(string email = "amy.crew@example.com", string password = "Harbor-crew-3")
        {
            if (App.User?.Email is string signedIn && signedIn != email)
                SignOut();
            if (CurrentActivity is Droid.Features.Login.LoginActivity)
            {
                Tap("loginPasswordBtn");
                Type("login_email", email);
                Type("login_password", password);
                Tap("login_sign_in_btn");
                Wait();
            }
            if (Find<View>("sign_in_ask_btn") != null)
                Tap("sign_in_ask_btn");
        }

        /// <summary>Signs out from the last row of the settings (leaving the kiosk first, by its exit button and the sample kiosk
        /// user's PIN); the app shows the sign-in.</summary>
        public void SignOut()
        {
            if (CurrentActivity is Droid.Features.Kiosk.KioskActivity)
            {
                WaitUntil(() => Find<View>("kiosk_logo_exit_button") != null);
                Tap("kiosk_logo_exit_button");
                foreach (var digit in "9999")
                    Tap("pin_pad_" + digit);
            }
            Menu("opt_settings");
            Row("recycler_view", Find<RecyclerView>("recycler_view").GetAdapter().ItemCount - 1);
            Do(() => Dialog.PerformButtonClick((int)DialogButtonType.Positive));
            WaitUntil(() => App.User == null && CurrentActivity is Droid.Features.Login.LoginActivity, 120);
        }

        /// <summary>Asks the server stand-in as the signed-in employee.</summary>
        public string GetFromServer(string route)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("Email", App.User.Email);
            client.DefaultRequestHeaders.Add("Token", App.User.Password);
            return client.GetStringAsync(ServerUrl + "api/mobile/v2/" + route).Result;
        }

        private void StopServer()
        {
            _server.Kill();
            _server.WaitForExit();
            _server.Dispose();
        }

        public void Dispose()
        {
            try
            {
                Do(AndroidHost.FinishAll);
            }
            finally
            {
                _mainThreadWork.CompleteAdding();
                Environment.SetEnvironmentVariable("HOME", _home);
                StopServer();
                Directory.Delete(_dataDirectory, true);
            }
        }
    }
}
