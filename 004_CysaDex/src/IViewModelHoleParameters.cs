/*
 * Declares operations to read hole geometry and to load and save settings.
 */
namespace CysaDex
{
    public interface IViewModelHoleParameters
    {
        void GetHoleGeometry();

        void LoadSettings();

        void SaveSettings();
    }
}
