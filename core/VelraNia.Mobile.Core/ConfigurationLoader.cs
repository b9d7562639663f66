using System.IO;
using Newtonsoft.Json.Linq;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Reads the app's configuration JSON: the domain's Configuration/configuration.json, shipped in this assembly.
    /// Its "env" picks the environment (see <see cref="Environments"/>).
    /// </summary>
    public class ConfigurationLoader
    {
        public const string ResourceName = "VelraNia.Mobile.Domain.Configuration.configuration.json";

        private readonly JObject _json;

        /// <summary>
        /// GetManifestResourceStream returns null unless the name matches an embedded resource
        /// exactly, and the StreamReader constructor then throws.
        /// </summary>
        public ConfigurationLoader() : this(typeof(ConfigurationLoader).Assembly.GetManifestResourceStream(ResourceName))
        {
        }

        public ConfigurationLoader(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                _json = JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The route of the weather service, ending with '/'.
        /// </summary>
        public string WeatherRoute => (string)_json["weatherRoute"];

        public Configuration Load(PlatformInfo platformInfo)
        {
            // The JSON is cloned so each call's platformInfo stays out of the shared JSON. Any
            // platformInfo in the file is replaced.
            var json = (JObject)_json.DeepClone();
            json["platformInfo"] = JObject.FromObject(platformInfo);
            return json.ToObject<Configuration>();
        }
    }
}
