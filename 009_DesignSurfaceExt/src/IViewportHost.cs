/*
 * Declares the contract for a control hosting a list of Eyeshot viewports: the viewports, the
 * active one and its index, layout mode, docking, size and progress bar, paired begin/end
 * batch-update calls, and add/remove registration of callbacks for viewport and layout events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using devDept.Eyeshot;

/// <summary>
/// Parameterless callback type taken by the viewport and layout event add and remove methods.
/// </summary>
internal delegate void VoidCallback();

internal interface IViewportHost
{
    void BeginBatchUpdate();
    void EndBatchUpdate();
    // Events
    void AddViewportEventHandler(VoidCallback handler);
    void RemoveViewportEventHandler(VoidCallback handler);

    void AddLayoutEventHandler(VoidCallback handler);
    void RemoveLayoutEventHandler(VoidCallback handler);

    devDept.Eyeshot.ViewportList Viewports { get; set; }
    void UpdateViewportsSizeAndLocation();
    void RefreshLayout();
    void SetAutoResize(bool value);
    void ResetViewports();

    DockStyle Dock { get; set; }

    viewportLayoutType LayoutMode { get; set; }

    viewportLayoutType GetLayoutMode();

    Viewport ActiveViewport { get; }
    // The index of the active viewport into layout
    int ActiveViewportIndex { get; set; }

    devDept.Eyeshot.ProgressBar ProgressBar { get; set; }

    Size Size { get; set; }

    event EventHandler SizeChanged;
}
