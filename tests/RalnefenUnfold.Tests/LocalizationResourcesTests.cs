/*
 * Checks that a localized string property reads its text from the embedded resources.
 */
using ZalnoBex;
using Xunit;

namespace RalnefenUnfold.Tests
{
    public class LocalizationResourcesTests
    {
        [Fact]
        public void ReadsStringOfTheEmbeddedResources()
        {
            Assert.Equal("Import button demo", LocalizationResources.ImportButtonDemo);
        }
    }
}
