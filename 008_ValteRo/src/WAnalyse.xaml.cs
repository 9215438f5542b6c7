/*
 * Window whose setup consists only of building its XAML content through InitializeComponent.
 */
using System.Windows.Forms.Integration;

namespace ValteRo
{
    public partial class WAnalyse
    {
        private void Load()
        {
            InitializeComponent();
        }

        public WAnalyse()
        {
            this.Load();
        }
    }
}
