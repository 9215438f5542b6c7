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
    }
}
