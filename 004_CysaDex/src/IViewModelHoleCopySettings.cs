/*
 * Declares operations to load and save settings and to create hole copies.
 */
using RalnefenUnfoldCore;

namespace CysaDex
{
    public interface IViewModelHoleCopySettings
    {
        void LoadSettings();

        void SaveSettings();

        void CreateHolesCopies();
    }
}
