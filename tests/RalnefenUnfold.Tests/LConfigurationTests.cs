/*
 * Checks licence feature queries while no licence is granted: known and unknown features are
 * refused, and an Initialize that fails leaves the configuration in demo mode.
 */
using QuataRel;
using Xunit;

namespace RalnefenUnfold.Tests
{
    public class LConfigurationTests
    {
        [Fact]
        public void HasFeatureRefusesWhileNoLicenceWasGranted()
        {
            Assert.False(LConfiguration.HasFeature(LConfiguration.Import3D));
        }

        [Fact]
        public void UnknownFeatureIsRefusedAndAFailedLicenceCheckLeavesTheDemo()
        {
            Assert.False(LConfiguration.HasFeature("NoSuchModule"));

            // The licence program PFPSW.exe is not installed: the check cannot grant anything.
            try { LConfiguration.Initialize(); } catch (System.Exception) { }

            // Whatever Initialize threw is swallowed; only the state it leaves is checked.
            Assert.True(LConfiguration.IsDemo);
            Assert.False(LConfiguration.HasFeature(LConfiguration.CADLite));
        }
    }
}
