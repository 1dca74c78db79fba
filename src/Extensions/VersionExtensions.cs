/*
 * Adds inclusive range checks to Version, taking the bounds either as Version objects or as
 * strings that are parsed into Version objects.
 */
using System;

namespace Deployment_Tool.Extensions
{
    public static class VersionExtensions
    {
        public static bool BetweenInclusive(this Version thisVersion, Version lowVersion, Version highVersion)
        {
            if (lowVersion > highVersion)
            {
                // Reversed bounds are swapped, so 2.0 counts as between 3.0 and 1.0.
                return BetweenInclusive(thisVersion, highVersion, lowVersion);
            }

            return (thisVersion >= lowVersion) && (thisVersion <= highVersion);
        }

        public static bool BetweenInclusive(this Version thisVersion, string lowVersion, string highVersion)
        {
            return BetweenInclusive(thisVersion, new Version(lowVersion), new Version(highVersion));
        }
    }
}
