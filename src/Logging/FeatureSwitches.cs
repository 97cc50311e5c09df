/*
 * Exposes two read-only booleans, false and true, set once by the static constructor.
 */
namespace Logging
{
    internal sealed class FeatureSwitches
    {
        public static readonly bool FeatureDisabled;
        public static readonly bool FeatureEnabled;

        static FeatureSwitches()
        {
            FeatureDisabled = false;
            FeatureEnabled = true;
        }
    }
}
