/*
 * Thrown by the strict strategy when a feature is in the set but its state text failed to parse.
 * It names that feature as a string.
 */
using System;
using System.Runtime.Serialization;

namespace VelraNia.FeatureFlags
{
    [Serializable]
    public class UnspecifiedFeatureStateException : Exception
    {
        public string UnspecifiedFeatureName { get; }

        public static UnspecifiedFeatureStateException For<TEnum>(TEnum featureKey) where TEnum : struct
        {
            return new UnspecifiedFeatureStateException(featureKey.ToString());
        }

        /// <summary>
        /// The private constructor forces creation through For, which converts the enum key with
        /// ToString.
        /// </summary>
        private UnspecifiedFeatureStateException(string name) : base($"Feature state not specified for {name}.")
        {
            UnspecifiedFeatureName = name;
        }

        protected UnspecifiedFeatureStateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            UnspecifiedFeatureName = info.GetString(nameof(UnspecifiedFeatureName));
        }

        /// <summary>
        /// UnspecifiedFeatureName is written and read back under its own name, so it survives
        /// serialization.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(UnspecifiedFeatureName), UnspecifiedFeatureName);
        }
    }
}
