/*
 * Immutable pairing of a key and its state; only code in this assembly can construct it, because
 * the constructor is internal.
 */
namespace VelraNia.FeatureFlags
{
    public class FeatureInfo<TEnum> where TEnum : struct
    {
        public TEnum Key { get; }
        public FeatureState State { get; }

        internal FeatureInfo(TEnum key, FeatureState state)
        {
            Key = key;
            State = state;
        }
    }
}
