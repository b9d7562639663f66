using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Blob;
using VelraNia.FeatureFlags;
using VelraNia.FeatureFlags.Providers;
using VelraNia.Locale;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.Weather;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    public class FeatureFlagTests
    {
        [Fact]
        public void JsonFeaturesResolveStrictly()
        {
            var provider = new JsonFeatureProvider("{ \"InvoiceView\": \"enabled\", \"InvoiceAddEdit\": \"disabled\", \"CustomerRealTimeSync\": \"maybe\", \"NoSuchFeature\": \"enabled\" }");
            var features = new FeatureSetFactory<Features>().GetFeatureSetFromProvider(provider);

            Assert.True(features.IsEnabled(Features.InvoiceView));
            Assert.False(features.IsEnabled(Features.InvoiceAddEdit));
            Assert.Equal(3, features.Count);
            Assert.Throws<UnspecifiedFeatureStateException>(() => features.IsEnabled(Features.CustomerRealTimeSync));
            Assert.Throws<FeatureNotFoundException>(() => features.IsEnabled(Features.EmployeeRealTimeSync));
        }

        [Fact]
        public void BadJsonIsReportedWithTheText()
        {
            IFeatureProvider provider = new JsonFeatureProvider("{ not json");
            var error = Assert.Throws<JsonFeatureProvider.FormatException>(() => new FeatureSetFactory<Features>().GetFeatureSetFromProvider(provider));
            Assert.Equal("{ not json", error.BadJson);
        }
    }

    public class LocaleTests
    {
        private static readonly DateTime Date = new DateTime(2026, 3, 7, 14, 5, 9);

        [Theory]
        [InlineData(CSDateTimeFormat.DMY, "7/3/2026", "Saturday, 7 March 2026", "7/3")]
        [InlineData(CSDateTimeFormat.MDY, "3/7/2026", "Saturday, March 7, 2026", "3/7")]
        [InlineData(CSDateTimeFormat.YMD, "2026/3/7", "Saturday, 2026 7 March", "3/7")]
        public void DatesFollowTheChosenOrder(CSDateTimeFormat format, string shortDate, string fullDate, string monthAndDay)
        {
            Assert.Equal(shortDate, format.Formats(Date).ShortDate);
            Assert.Equal(fullDate, format.Formats(Date).FormattedAs(new FullDateFormat()));
            Assert.Equal(monthAndDay, format.Formats(Date).FormattedAs(new MonthAndDayFormat()));
        }

        [Fact]
        public void TwoDigitsAndSecondsAreAddedOnRequest()
        {
            Assert.Equal("07/03/2026 02:05:09 PM", CSDateTimeFormat.DMY.Formats(Date, twoDigit: true, showSeconds: true).ShortDateTime);
        }

        [Fact]
        public void RangesDropWhatBothEndsShare()
        {
            Assert.Equal("7 - 9 March 2026", CSDateTimeFormat.DMY.FormatRange(Date, Date.AddDays(2)));
            Assert.Equal("7 March - 9 April 2026", CSDateTimeFormat.DMY.FormatRange(Date, Date.AddMonths(1).AddDays(2)));
        }

        [Fact]
        public void ElapsedTimeIsShownInTheLargestUnit()
        {
            Assert.Equal("1m", CSDateElapsedFormat.GetPrettyElapsedTime(DateTime.Now.AddSeconds(-30)));
            Assert.Equal("5h", CSDateElapsedFormat.GetPrettyElapsedTime(DateTime.Now.AddHours(-5.5)));
            Assert.Equal("2w 3d", CSDateElapsedFormat.GetPrettyElapsedTime(DateTime.Now.AddDays(-17)));
            Assert.Equal(string.Empty, CSDateElapsedFormat.GetPrettyElapsedTime(DateTime.Now.AddDays(2)));
        }
    }

    public class GeofenceTests
    {
        private class GeofenceServiceDouble : CSGeofenceServiceBase
        {
            public List<GeofenceModel> Fences = new List<GeofenceModel>();

            public GeofenceServiceDouble() : base(null) { }

            public void Cross(GeofenceModel fence, CSTransitionType type) => HandleBoundsCrossed(fence, type);

            public IEnumerable<GeofenceModel> Closest(int take, double lat, double lon) => GetClosestGeofences(take, lat, lon, Fences);

            public override Task<CSGeofenceActionStatus> AddGeofencesAsync(IEnumerable<GeofenceModel> options)
            {
                Fences = MergeFences(options, Fences).ToList();
                return Task.FromResult(new CSGeofenceActionStatus(false, null, default(ActionType)));
            }

            public override Task<CSGeofenceActionStatus> AddGeofenceAsync(GeofenceModel options) => AddGeofencesAsync(new[] { options });
            public override Task<IEnumerable<GeofenceModel>> GetCurrentGeofences() => Task.FromResult<IEnumerable<GeofenceModel>>(Fences);
            public override Task<bool> StartServices() => Task.FromResult(true);
            public override Task<bool> ShutdownServices() => Task.FromResult(true);
            public override Task<CSGeofenceActionStatus> RefreshAsync() => throw new NotSupportedException();
            public override Task<CSGeofenceActionStatus> RemoveAllGeofencesAsync() => throw new NotSupportedException();
            public override Task<CSGeofenceActionStatus> RemoveGeofencesAsync(params string[] key) => throw new NotSupportedException();
        }

        private static GeofenceModel Fence(string id, double lat, double lon) => new GeofenceModel { Identifier = id, Latitude = lat, Longitude = lon, Radius = 100 };

        [Fact]
        public void HaversineGivesTheGreatCircleDistance()
        {
            Assert.Equal(343.7, Haversine.CalculateDistanceKm(51.5074, -0.1278, 48.8566, 2.3522), 1);
        }

        [Fact]
        public async Task ManagerServiceMergesFencesAndReportsCrossings()
        {
            var service = new GeofenceServiceDouble();
            CSGeofenceManager.UseService(service);

            await CSGeofenceManager.Service.AddGeofencesAsync(new[] { Fence("office", 51.5, -0.12), Fence("yard", 48.85, 2.35) });
            await CSGeofenceManager.Service.AddGeofencesAsync(new[] { Fence("office", 51.6, -0.12), Fence("depot", 40.7, -74.0) });

            Assert.Equal(new[] { "depot", "office", "yard" }, (await CSGeofenceManager.Service.GetCurrentGeofences()).Select(f => f.Identifier).OrderBy(i => i));
            Assert.Equal(51.6, (await CSGeofenceManager.Service.GetCurrentGeofences()).Single(f => f.Identifier == "office").Latitude);
            Assert.Equal(new[] { "yard", "office" }, service.Closest(2, 48.0, 2.0).Select(f => f.Identifier));

            var crossings = new List<(string, CSTransitionType)>();
            CSGeofenceManager.Service.OnBoundsCrossed += (s, e) => crossings.Add((e.Options.Identifier, e.TransitionType));
            service.Cross(service.Fences[0], CSTransitionType.Enter);
            service.Cross(service.Fences[0], CSTransitionType.Exit);

            Assert.Equal(new[] { (service.Fences[0].Identifier, CSTransitionType.Enter), (service.Fences[0].Identifier, CSTransitionType.Exit) }, crossings);
        }
    }

    public class StorageManagerTests
    {
        private class BlobServiceDouble : IBlobService
        {
            private readonly string _container;
            public BlobServiceDouble(string container) { _container = container; }
            public Task<CloudBlockBlob> GetBlockBlobAsync(string blobName) => Task.FromResult(GetBlockBlob(blobName));
            public CloudBlockBlob GetBlockBlob(string blobName) => new CloudBlockBlob(new Uri(_container + blobName + "?sv=2018-03-28&sig=test"));
            public Task<CloudBlockBlob> GetThumbnailBlockBlobAsync(CloudBlockBlob originalBlob) => throw new NotSupportedException();
        }

        private class StorageDataAccessDouble : IStorageDataAccess
        {
            public Task<AttachmentCreationResult> CreateAttachmentRecordAsync(AttachmentSource source)
                => Task.FromResult(new AttachmentCreationResult { AttachmentId = Guid.NewGuid(), BlobName = "a1-" + source.FileName });
        }

        private class ResizerDouble : IImageResizer
        {
            public ResizeAndThumbnailResult ResizeAndThumbnail(byte[] imageData, FileContentType originalFileType)
                => new ResizeAndThumbnailResult { FullSize = imageData, ThumbnailSize = new byte[] { 0xFF, 0xD8, 1 } };
            public ResizeAndThumbnailResult ResizeAndThumbnail(string filePath, FileContentType originalFileType) => throw new NotSupportedException();
        }

        [Fact]
        public async Task AnImageIsUploadedWithItsThumbnail()
        {
            using var blobStore = new LocalHttpServer(r => (201, ""));
            var manager = new StorageManager(new BlobServiceDouble(blobStore.BaseUrl + "attachments/"), new StorageDataAccessDouble());
            var photo = new byte[] { 0xFF, 0xD8, 42, 43 };

            var result = await manager.UploadBlobAsync(AttachmentSource.FromByteArray(photo, "site photo.jpg", new ResizerDouble()));

            Assert.Equal("a1-site photo.jpg", result.BlobName);
            var puts = blobStore.Requests.Where(r => r.Method == "PUT").ToList();
            Assert.Equal(new[] { "/attachments/a1-site%20photo.jpg", "/attachments/thumb_a1-site%20photo.jpg" }, puts.Select(p => p.PathAndQuery.Split('?')[0]));
            Assert.Equal(photo, puts[0].Body);
            Assert.Equal("image/jpg", puts[0].Headers["Content-Type"]);
        }

        [Fact]
        public async Task AFileIsUploadedAlone()
        {
            using var blobStore = new LocalHttpServer(r => (201, ""));
            var manager = new StorageManager(new BlobServiceDouble(blobStore.BaseUrl + "attachments/"), new StorageDataAccessDouble());

            await manager.UploadBlobAsync(AttachmentSource.FromByteArray(Encoding.UTF8.GetBytes("notes"), "notes.txt", new ResizerDouble()));

            Assert.Equal("/attachments/a1-notes.txt", Assert.Single(blobStore.Requests).PathAndQuery.Split('?')[0]);
        }

        [Fact]
        public void ThumbnailAndLightboxNamesReplaceTheExtension()
        {
            Assert.Equal("thumb_plan.v2.jpg", StorageManager.CreateThumbnailName("plan.v2.png"));
            Assert.Equal("lightbox_plan.jpg", StorageManager.CreateLightboxName("plan"));
        }
    }

    public class WeatherServiceTests
    {
        [Fact]
        public async Task ForecastIsReadFromTheWeatherRoute()
        {
            const string json = "{\"offset\":-5,\"timezone\":\"America/New_York\",\"hourly\":{\"data\":[{\"time\":3600,\"summary\":\"Rain\",\"icon\":\"rain\",\"temperature\":41.5,\"apparentTemperature\":37.2}]},\"daily\":{\"data\":[{\"time\":86400,\"temperatureHigh\":50.1,\"temperatureLow\":33.4}]}}";
            using var server = new LocalHttpServer(r => (200, json));
            IWeatherService service = new WeatherService(server.BaseUrl);

            var result = await service.GetForcastAsync(40.5, -74.25);

            Assert.True(result.IsSuccess);
            Assert.StartsWith("/YOUR_DARKSKY_API_KEY/40.5,-74.25?exclude=", server.Requests[0].PathAndQuery);
            var hour = Assert.Single(result.Data.Hourly);
            Assert.Equal(("Rain", "\uF008", 41.5), (hour.Summary, hour.Icon, hour.Temperature));
            Assert.Equal(new DateTimeOffset(1969, 12, 31, 20, 0, 0, TimeSpan.FromHours(-5)), hour.Time);
            Assert.Equal((33.4, 50.1), (result.Data.Daily.Single().Low, result.Data.Daily.Single().High));

            // a half-hour time zone
            using var halfHourZone = new LocalHttpServer(r => (200, json.Replace("\"offset\":-5", "\"offset\":5.5")));
            var halfHourResult = await new WeatherService(halfHourZone.BaseUrl).GetForcastAsync(22.5, 88.25);
            Assert.True(halfHourResult.IsSuccess);
            Assert.Equal(TimeSpan.FromHours(5.5), Assert.Single(halfHourResult.Data.Hourly).Time.Offset);
        }

        [Fact]
        public async Task AFailedRequestGivesAFailure()
        {
            using var server = new LocalHttpServer(r => (404, ""));
            var result = await new WeatherService(server.BaseUrl).GetForcastAsync(1, 2);
            Assert.False(result.IsSuccess);
        }
    }

    public class UnicodeExtensionTests
    {
        [Fact]
        public void ACursorAtTheEndOfTheTextIsFoundAfterItsLastTextElement()
        {
            Assert.Equal(Tuple.Create(7, 7), "Sills \U0001F44D".GetSelection(8, 8));
        }
    }
}
