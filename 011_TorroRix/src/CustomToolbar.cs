using devDept.Eyeshot;
using ZalnoBex;

namespace TorroRix
{


    // -----------
    //  Toolbars
    // -----------
    // You can add your own buttons and define their behavior in the code.
    // Don't forget to turn on Toolbars in ModelNavigationType if you are adding buttons.

    public static class CustomToolbar
    {
        /// <summary>
        /// These are shared static buttons. CreateToolbar must run before any CustomModel
        /// subscribes to their Click events. Calling it again replaces the buttons, and handlers on
        /// the old ones are lost.
        /// </summary>
        public static ToolBarButton _AboutButton;
        public static ToolBarButton _Display3DModeButton;
        public static ToolBarButton _Display2DModeButton;


        public static ToolBar CreateToolbar()
        {
            var aboutImg = ApplicationResources.logogalvalia;
            _AboutButton = new ToolBarButton(aboutImg, "AboutButton", "GalvaLia Explorer Preview", ToolBarButton.styleType.ToggleButton, true);
            var AustraliaImg = ApplicationResources.displaymode;
            _Display3DModeButton = new ToolBarButton(AustraliaImg, "Display3DModeButton", LocalizationResources.DisplayModeTooltip, ToolBarButton.styleType.ToggleButton, true);
            var AustraliaImg2 = ApplicationResources.display2dmode;
            _Display2DModeButton = new ToolBarButton(AustraliaImg2, "Display2DModeButton", LocalizationResources.Display2DModeTooltip, ToolBarButton.styleType.ToggleButton, true);

            // The buttons appear in the order of this array.
            return new ToolBar(ToolBar.positionType.HorizontalTopLeft, true, new ToolBarButton[] { _AboutButton, _Display3DModeButton, _Display2DModeButton });
        }
    }

}
