using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.WebApi.Configurations;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    public class WebApiTests
    {
        private class LocalConfig : IWebApiConfig
        {
            public string BaseRoute { get; set; }
            public HttpMessageHandler MessageHandler { get; } = new HttpClientHandler();
            public bool KeepAlive => true;
            public IRequestHeaders RequestHeaders { get; } = new CSRequestHeaders();
        }

        private static CSWebApi WebApiOf(LocalHttpServer server) => new CSWebApi(new LocalConfig { BaseRoute = server.BaseUrl });

        private static JObject BodyOf(LocalHttpServer.Request request) => JObject.Parse(Encoding.UTF8.GetString(request.Body));

        [Fact]
        public async Task LoginPostsTheCredentialsAndTheTokenGoesWithTheNextCall()
        {
            // Only the login POST gets the employee body. Its Password field, "token-7", is what
            // later goes out as the token header.
            using (var server = new LocalHttpServer(request => (200, request.Method == "POST"
                ? "{ \"EmployeeId\": 7, \"Email\": \"ann@crew.test\", \"Password\": \"token-7\" }"
                : "{ \"EmployeeId\": 7, \"MobileJobAdd\": true }")))
            {
                var api = WebApiOf(server);
                var auth = new AuthApi(api);

                var employee = await auth.LoginAsync(new MobileLoginModel { Email = "ann@crew.test", Password = "secret" });
                // The value passed here as the password is the server-issued token from the login
                // response, not "secret".
                api.RequestHeaders.AddOrReplaceUserHeaders(employee.Email, employee.Password);
                var permissions = await auth.GetPermissions();

                var login = server.Requests[0];
                Assert.Equal("POST", login.Method);
                Assert.Equal("/api/mobile/v2/auth/login", login.PathAndQuery);
                Assert.Equal("ann@crew.test", (string)BodyOf(login)["Email"]);
                Assert.Equal("secret", (string)BodyOf(login)["Password"]);
                Assert.Equal("/api/mobile/v2/auth/get/permissions", server.Requests[1].PathAndQuery);
                Assert.Equal("token-7", server.Requests[1].Headers[CSRequestHeaders.TokenHeader]);
                Assert.True(permissions.MobileJobAdd);
            }
        }

        [Fact]
        public async Task AnAttachmentIsRecordedThenUploadedToItsBlobWithTheServersToken()
        {
            // Declared before the using so the responder can read server.BaseUrl. The responder
            // only runs when a request arrives, which is after the assignment.
            LocalHttpServer server = null;
            using (server = new LocalHttpServer(request =>
                request.PathAndQuery.StartsWith("/api/mobile/v2/storage/attachment") ? (200, "{ \"AttachmentId\": \"6f1c0c8e-4b7a-4f43-9d3e-2f0f1b2b7a11\", \"BlobName\": \"6f1c-notes.txt\" }")
                : request.PathAndQuery.StartsWith("/api/mobile/v2/storage/info") ? (200, "{ \"Endpoint\": \"" + server.BaseUrl + "blobs\", \"ContainerName\": \"company1\", \"SASToken\": \"?sv=2018-03-28&sig=abc\" }")
                : (201, "")))
            {
                var storageApi = new StorageApi(WebApiOf(server));
                var manager = new Storage.StorageManager(new Core.Attachments.BlobService(storageApi), new Core.Attachments.StorageDataAccess(storageApi));

                var result = await manager.UploadBlobAsync(Storage.AttachmentSource.FromByteArray(Encoding.UTF8.GetBytes("notes"), "notes.txt", null));

                Assert.Equal(Guid.Parse("6f1c0c8e-4b7a-4f43-9d3e-2f0f1b2b7a11"), result.AttachmentId);
                Assert.Equal("/api/mobile/v2/storage/attachment", server.Requests[0].PathAndQuery);
                // "notes" encodes to 5 UTF-8 bytes, so SizeBytes must be 5.
                Assert.Equal(5, (int)BodyOf(server.Requests[0])["SizeBytes"]);
                var upload = server.Requests.Single(r => r.Method == "PUT");
                // The SAS token is appended as a query string, so the path is compared without it.
                Assert.Equal("/blobs/company1/6f1c-notes.txt", upload.PathAndQuery.Split('?')[0]);
                Assert.Contains("sig=abc", upload.PathAndQuery);
                Assert.Equal("notes", Encoding.UTF8.GetString(upload.Body));
            }
        }

        [Fact]
        public async Task ClockEventIsPostedToTheSyncRoute()
        {
            // Every request gets a one-element array back. The single event posted is read from
            // its first item.
            using (var server = new LocalHttpServer(request => (200, "[ { \"ClockEventId\": 41, \"EmployeeId\": 7 } ]")))
            {
                var clockEvent = new ClockEventModel { EmployeeId = 7, JobId = 3, Start = new DateTimeOffset(2026, 3, 7, 8, 0, 0, TimeSpan.Zero) };

                var posted = await new ClockEventSyncApi(WebApiOf(server)).PostClockEventAsync(clockEvent, "n-1");

                var request = server.Requests.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/api/mobile/v2/sync/clockevents/post/clockevents?notifyId=n-1", request.PathAndQuery);
                // The body is a JSON array even though only one event is posted.
                Assert.Equal(3, (int)JArray.Parse(Encoding.UTF8.GetString(request.Body))[0]["JobId"]);
                Assert.Equal(41, posted.ClockEventId);
            }
        }

        [Fact]
        public async Task UnauthorizedRaisesOnUnauthorized()
        {
            using (var server = new LocalHttpServer(request => (401, "")))
            {
                var api = WebApiOf(server);
                IWebApi raisedBy = null;
                // The handler keeps the sender so the test can check that the event came from this
                // instance.
                api.OnUnauthorized += (sender, args) => raisedBy = sender;

                // A 401 both raises OnUnauthorized and surfaces as an exception.
                var error = await Assert.ThrowsAsync<CSResponseException>(() => new ClockEventApi(api).GetEvents());

                Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
                Assert.Same(api, raisedBy);
            }
        }

        [Fact]
        public void ConfigurationFileGivesTheLocalRoute()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new PlatformInfo("Android", "1.0", "14", "Pixel", "VelraNia"));
            builder.RegisterModule<WebAPIModule>();

            using (var container = builder.Build())
            {
                // No environment is chosen in code, so Local must come from the configuration
                // file.
                Assert.Equal(Environments.Local, container.Resolve<Configuration>().Environment.Name);
                Assert.Equal("http://127.0.0.1:5080/", container.Resolve<IWebApiConfig>().BaseRoute);
            }
        }
    }
}
