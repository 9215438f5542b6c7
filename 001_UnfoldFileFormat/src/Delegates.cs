/*
 * Event handler signatures that carry the current file name, a list of detected part tree items,
 * or one selected tree item.
 */
using System.Collections.Generic;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public delegate void CurrentFileNameEventHandler(CurrentFileNameEventArgs args);

    public delegate void PartDetectionEventHandler(List<PartDetectionTreeItem> args);

	public delegate void ObjectSelectionTreeEventHandler(TreeItem args);
}
