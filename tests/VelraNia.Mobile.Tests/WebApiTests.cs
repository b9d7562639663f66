using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain;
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

        [Fact]
        public async Task UnauthorizedRaisesOnUnauthorized()
        {
            using (var server = new LocalHttpServer(request => (401, "")))
            {
                var api = WebApiOf(server);
                IWebApi raisedBy = null;
                api.OnUnauthorized += (sender, args) => raisedBy = sender;

                var error = await Assert.ThrowsAsync<CSResponseException>(() => new FeedbackApi(api).PostFeedback("Hello", 1));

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
                Assert.Equal(Environments.Local, container.Resolve<Configuration>().Environment.Name);
                Assert.Equal("http://127.0.0.1:5080/", container.Resolve<IWebApiConfig>().BaseRoute);
            }
        }
    }
}
