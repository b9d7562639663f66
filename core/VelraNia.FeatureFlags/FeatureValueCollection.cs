/*
 * Mutable, chainable bag of raw feature name and state strings that providers return and
 * FeatureSetFactory parses. It enumerates its backing dictionary directly. The constructor that
 * takes a dictionary adopts it without copying, so edits made through this collection reach that
 * dictionary.
 */
using System.Collections;
using System.Collections.Generic;

namespace VelraNia.FeatureFlags
{
    public class FeatureValueCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly IDictionary<string, string> _internal;

        public FeatureValueCollection()
        {
            _internal = new Dictionary<string, string>();
        }

        public FeatureValueCollection(IDictionary<string, string> features)
        {
            _internal = features;
        }

        public FeatureValueCollection Set(string featureName, string featureState)
        {
            // Adds or overwrites, so a repeated name keeps its last value. Key matching follows
            // the backing dictionary, which is case-sensitive when created by the parameterless
            // constructor.
            if (_internal.ContainsKey(featureName))
            {
                _internal[featureName] = featureState;
            }
            else
            {
                _internal.Add(featureName, featureState);
            }

            return this;
        }

        /// <summary>
        /// Removing a name that is absent does nothing, and the call still returns this for
        /// chaining.
        /// </summary>
        public FeatureValueCollection Remove(string featureName)
        {
            _internal.Remove(featureName);
            return this;
        }

        public bool Exists(string featureName)
        {
            return _internal.ContainsKey(featureName);
        }

        public void ResetAll()
        {
            _internal.Clear();
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _internal.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _internal.GetEnumerator();
        }
    }
}
