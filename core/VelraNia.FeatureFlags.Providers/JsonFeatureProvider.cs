/*
 * Supplies feature values from JSON text that holds a flat object mapping string names to string
 * states. The text is captured at construction, either as a string or by reading a stream to its
 * end, and it is deserialized only when GetFeatureInfo is called. A reader error surfaces as the
 * nested FormatException, which carries the text that failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace VelraNia.FeatureFlags.Providers
{
    public class JsonFeatureProvider : IFeatureProvider
    {
        /// <summary>
        /// Inside this class the name refers to this nested type rather than
        /// System.FormatException.
        /// </summary>
        [Serializable]
        public class FormatException : Exception
        {
            public string BadJson { get; }

            public FormatException(string badJson, Exception innerException)
                : base("Json was not in expected format", innerException)
            {
                BadJson = badJson;
            }

            protected FormatException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                BadJson = info.GetString(nameof(BadJson));
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // BadJson is written and read back under its own name, so it survives
                // serialization alongside the base exception data.
                base.GetObjectData(info, context);
                info.AddValue(nameof(BadJson), BadJson);
            }
        }

        private readonly string _json;

        public JsonFeatureProvider(string json)
        {
            _json = json;
        }

        public JsonFeatureProvider(Stream stream)
        {
            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // reused after construction.
            using (var sr = new StreamReader(stream))
            {
                _json = sr.ReadToEnd();
            }
        }

        FeatureValueCollection IFeatureProvider.GetFeatureInfo()
        {
            try
            {
                // For example, {"Search":"enabled"} yields one pair, and the deserialized
                // dictionary becomes the collection's backing store.
                var dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(_json);
                return new FeatureValueCollection(dic);
            }
            catch (JsonReaderException e)
            {
                throw new FormatException(_json, e);
            }
        }
    }
}
