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
    }
}
