/*
 * Checks that BetweenInclusive counts both bounds as inside, swaps bounds given high first, and
 * gives the same answers for bounds written as strings.
 */
using System;
using Deployment_Tool.Extensions;
using Xunit;

namespace DeploymentTool.Tests
{
    public class VersionExtensionsTests
    {
        [Fact]
        public void BetweenInclusiveKeepsBothEndsAndSwapsReversedBounds()
        {
            var version = new Version("19.0.4");

            Assert.True(version.BetweenInclusive(new Version("19.0.4"), new Version("20.0.0")));
            Assert.True(version.BetweenInclusive(new Version("8.4.3"), new Version("19.0.4")));
            Assert.False(version.BetweenInclusive(new Version("19.0.5"), new Version("20.0.0")));
            Assert.True(version.BetweenInclusive(new Version("19.0.4"), new Version("8.4.3")));
            Assert.True(version.BetweenInclusive("8.4.3", "19.0.4"));
            // 19.0.4 lies above the upper bound 9.0.3.1627, so it is outside.
            Assert.False(version.BetweenInclusive("9.0.0", "9.0.3.1627"));
        }
    }
}
