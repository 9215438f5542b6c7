// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Drawing;

namespace devDept.Eyeshot
{
    /// <summary>A viewport toolbar button; Click is raised when it is pressed.</summary>
    public class ToolBarButton
    {
        public enum styleType { PushButton, ToggleButton }

        public ToolBarButton(Image image, string name, string toolTipText, styleType style, bool visible)
        {
            Image = image;
            Name = name;
            ToolTipText = toolTipText;
            Style = style;
            Visible = visible;
        }

        public Image Image { get; set; }
        public string Name { get; set; }
        public string ToolTipText { get; set; }
        public styleType Style { get; set; }
        public bool Visible { get; set; }

        public event EventHandler Click;
    }
}
