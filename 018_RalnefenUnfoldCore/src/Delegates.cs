/*
 * Declares the delegate types of the core's events. Each takes one argument object, and several
 * share BoolEventArgs.
 */
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    public delegate void BoolEventHandler(BoolEventArgs args);
    public delegate void IntEventHandler(IntEventArgs args);
    public delegate void DoubleEventHandler(DoubleEventArgs args);
    public delegate void StringEventHandler(StringEventArgs args);
    public delegate void UnfoldEndEventHandler(UnfoldEndEventArgs args);
    public delegate void UnfoldProcessEventHandler(BoolEventArgs args);
    public delegate void TabOSEventHandler(BoolEventArgs args);
    public delegate void ViewportSelectionEventHandler(ListStringEventArgs args);
    /// <summary>
    /// Receives the live transformation object of the manipulator, not a copy.
    /// </summary>
    public delegate void ObjectTransformationCoeffEventHandler(CustomTransformation args);
    public delegate void EditRadiusEventHandler(EditRadiusEventArgs args);
    public delegate void MessageBoxEventHandler(MessageBoxEventArgs args);
}
