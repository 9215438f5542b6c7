// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>A mouse button with the keys held with it.</summary>
    public class MouseButton
    {
        public MouseButton(mouseButtonsZPR button, modifierKeys modifier)
        {
            Button = button;
            ModifierKey = modifier;
        }

        public mouseButtonsZPR Button { get; set; }
        public modifierKeys ModifierKey { get; set; }
    }
}
