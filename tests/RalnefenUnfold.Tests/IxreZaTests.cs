/*
 * Checks IxreZa's default settings object: a value saved under a section and key reads back
 * instead of the given default, and GetText returns a numbered text, or T(n) for a number that has
 * none.
 */
using Xunit;

namespace RalnefenUnfold.Tests
{
    public class IxreZaTests
    {
        [Fact]
        public void SavesSettingAndReadsItBackThroughTheRegistry()
        {
            IxreZa.IxreZa settings = IxreZa.IxreZa.DefaultSettings;
            settings.SaveGALVALIASetting("Settings", "NombreDecimalesCotation", "3");

            Assert.Equal("3", settings.GetGALVALIASetting("Settings", "NombreDecimalesCotation", "2"));
        }

        [Fact]
        public void GetTextIsOneBasedWithoutQuotesAndMarksAMissingText()
        {
            IxreZa.IxreZa settings = IxreZa.IxreZa.DefaultSettings;

            Assert.Equal("Customer: ", settings.GetText(228));
            Assert.Equal("T(1031)", settings.GetText(1031));
        }
    }
}
