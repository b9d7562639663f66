/*
 * Thrown by the strict strategy when a feature is absent from the set. It carries the feature name
 * as a string, so the exception stays non-generic and serializable.
 */
using System;
using System.Runtime.Serialization;

namespace VelraNia.FeatureFlags
{
    [Serializable]
    public class FeatureNotFoundException : Exception
    {
        public string MissingFeatureName { get; }

        public static FeatureNotFoundException For<TEnum>(TEnum featureKey) where TEnum : struct
        {
            // ToString on an enum value gives its member name, or the number when the value
            // matches no member.
            return new FeatureNotFoundException(featureKey.ToString());
        }

        private FeatureNotFoundException(string name) : base($"Feature not found for {name}.")
        {
            MissingFeatureName = name;
        }

        protected FeatureNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            MissingFeatureName = info.GetString(nameof(MissingFeatureName));
        }

        /// <summary>
        /// The name is stored under its own key so deserialization can restore it.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(MissingFeatureName), MissingFeatureName);
        }
    }
}
