/*
 * Keeps one shared, static selection state for an Eyeshot model and keeps three views of it in
 * step: the list of selected items, a tree of block references built from the model, and the
 * part-detection list. Init must run first, because it stores the model, creates the selection
 * list and builds the tree; most other members read these fields and expect them to be set.
 * Selection arrives from the viewport (Update, SelectItem), from the tree or the part list
 * (SelectEntity, SelectEntities, SynchFromTreeToSelection), or from a WinForms TreeView search
 * (SynchFromScreenToSelection). Changes to the selection can reframe the view through
 * UpdateSelectionBoundingBox. The selection then feeds GetAllEntities, which collects each
 * selected part's entities from the AIManager statistics, and DeleteBlock removes a part's blocks
 * from the model.
 */
using log4net;
using ZalnoBex;
using DraleRix;
using UnfoldFileFormat.AI;
using UnfoldSettings;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Static, so every caller shares one selection list, one tree and one model reference; nothing
    /// here is tied to a single window or viewport instance.
    /// </summary>
    public static class ObjectSelection
    {
        #region References

        /// <summary>
        /// Part-detection source that is set from outside; methods that use it check it for null
        /// first, except GetNextItemPDV, SelectItemPartDetect and OnPartDetectionChanged, which
        /// read it directly.
        /// </summary>
        public static PartDetection _PartDetection = null;

        #endregion

        #region Variables

        /// <summary>
        /// Read by GetPartInformations to find the matching part; nothing in this class assigns it
        /// except the property setter.
        /// </summary>
        static string _sCurrentBlockName = null;
        static string _sCurrentAliasName = null;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when on Part Detection Changed.
        /// </summary>
        public static event PartDetectionEventHandler partDetectionChanged;

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [allow multiple selection] (shift key pressed).
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow multiple selection]; otherwise, <c>false</c>.
        /// </value>
        public static bool BMultipleSelection
        {
            // When true, SetLastSelectedItems(SelectedItem) and SelectItem add to the existing
            // selection instead of replacing it.
            get
            {
                return _bMultipleSelection;
            }
            set
            {
                _bMultipleSelection = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the current block.
        /// </summary>
        /// <value>
        /// The name of the current block.
        /// </value>
        public static string CurrentBlockName
        {
            get
            {
                return _sCurrentBlockName;
            }
            set
            {
                _sCurrentBlockName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the current alias.
        /// </summary>
        /// <value>
        /// The name of the current alias.
        /// </value>
        public static string CurrentAliasName
        {
            get
            {
                return _sCurrentAliasName;
            }
            set
            {
                _sCurrentAliasName = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the last selected items.
        /// </summary>
        /// <returns></returns>
        public static List<SelectedItem> GetLastSelectedItems()
        {
            // Returns the live list rather than a copy, so callers that change it change the
            // shared selection; it is null until Init has run.
            return _lastSelectedItems;
        }

        /// <summary>
        /// Gets the nb selected items.
        /// </summary>
        /// <returns>Int</returns>
        public static int GetNbSelectedItems()
        {
            // Null only before Init; the count is then reported as 0 instead of throwing.
            if (_lastSelectedItems != null)
            {
                return _lastSelectedItems.Count;
            }

            return 0;
        }

        /// <summary>
        /// Gets the tree item.
        /// </summary>
        /// <param name="sBlockName">Name of the block.</param>
        /// <returns>PartDetectionTreeItem</returns>
        public static PartDetectionTreeItem GetTreeItem(string sBlockName)
        {
            PartDetectionTreeItem resPartTreeItem = null;

            // Part lookup happens only while part detection is present and enabled; otherwise the
            // result stays null.
            if (sBlockName != null && _PartDetection != null && _PartDetection._bEnable)
            {
                // Matching is done on the base form that StringProcess.GetBase gives, so two block
                // names with the same base resolve to the same part entry.
                string sBase = StringProcess.GetBase(sBlockName);

                foreach (PartDetectionTreeItem item in _PartDetection._lPartDetectionRoot)
                {
                    // The first part in list order with an equal name wins, and later duplicates
                    // are never reached.
                    if (item.PartName != null && item.PartName == sBase)
                    {
                        resPartTreeItem = item;
                        break;
                    }
                }
            }

            return resPartTreeItem;
        }

        /// <summary>
        /// Names the first selected item: its own block name when it is a BlockReference, otherwise
        /// the block name of its first parent, and "" when the selection is empty or neither source
        /// is available.
        /// </summary>
        public static string GetCurrentSelectionName()
        {
            string resName = "";
            List<SelectedItem> lSelectedItem = GetLastSelectedItems();
            if (lSelectedItem != null && lSelectedItem.Count > 0)
            {
                // The runtime type name is compared exactly, so an entity type derived from
                // BlockReference does not take this branch.
                if (lSelectedItem[0].Item != null && lSelectedItem[0].Item.GetType().Name == "BlockReference")
                {
                    resName = (lSelectedItem[0].Item as BlockReference).BlockName;
                }
                else if (lSelectedItem[0].Parents != null && lSelectedItem[0].Parents.Count > 0)
                {
                    resName = lSelectedItem[0].Parents.First().BlockName;
                }
            }
            return resName;
        }

        /// <summary>
        /// Sets the last selected items.
        /// </summary>
        /// <param name="lSelectedItems">The l selected items.</param>
        public static void SetLastSelectedItems(List<SelectedItem> lSelectedItems)
        {
            // Before Init the list is null and the call does nothing; a null argument only clears
            // the selection.
            if (_lastSelectedItems != null)
            {
                _lastSelectedItems.Clear();
                if (lSelectedItems != null)
                {
                    _lastSelectedItems.AddRange(lSelectedItems);
                }
            }
        }

        /// <summary>
        /// Sets the last selected items.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="bUpdateBoundingBox">Update Bounding Box in view mode</param>
        public static void SetLastSelectedItems(SelectedItem item, bool bUpdateBoundingBox = true)
        {
            // A null item is the way to clear the whole selection without touching the bounding
            // box.
            if (item == null)
            {
                _lastSelectedItems.Clear();
                return;
            }

            // In single-selection mode the new item replaces everything; with multiple selection
            // it is appended without the type and duplicate checks that AddSelectedItem applies.
            if (!_bMultipleSelection)
            {
                _lastSelectedItems.Clear();
            }

            _lastSelectedItems.Add(item);

            // Item may not be an Entity, in which case currentEntity is null and
            // UpdateSelectionBoundingBox falls back to the extents of the whole model.
            Entity currentEntity = item.Item as Entity;

            // The bounding box is not updated in batch import mode, so the viewport is left alone
            // during unattended runs.
            if (UserMode.EImport3DMode != UnfoldSettings.ModeType.BATCH)
            {
                if (bUpdateBoundingBox)
                {
                    // The first parent's block name is passed as the base name;
                    // UpdateSelectionBoundingBox replaces it with the entity's own name when the
                    // entity is itself a BlockReference.
                    UpdateSelectionBoundingBox(currentEntity, item.Parents.Count > 0 ? item.Parents.First().BlockName : null);
                }
            }
        }

        /// <summary>
        /// Adds the selected items.
        /// </summary>
        /// <param name="lSelectedItems">The l selected items.</param>
        public static void AddSelectedItems(List<SelectedItem> lSelectedItems)
        {
            // Each item goes through AddSelectedItem, so items are filtered one at a time and the
            // filtering depends on what was added earlier in the same loop.
            foreach (SelectedItem item in lSelectedItems)
            {
                AddSelectedItem(item);
            }
        }

        /// <summary>
        /// Adds the selected item.
        /// </summary>
        /// <param name="item">The item.</param>
        public static void AddSelectedItem(SelectedItem item)
        {
            // An item is accepted only when the selection is empty, or when it has the same
            // runtime type as the first selected item and is not already in the list; a first
            // selected item of one type therefore blocks items of any other type until the list is
            // cleared.
            if ((_lastSelectedItems.Count == 0)
                || ((_lastSelectedItems.Count > 0) && (_lastSelectedItems[0].GetType() == item.GetType()) && (!_lastSelectedItems.Contains(item))))
            {
                // For a Brep with parents, the Brep is skipped when its last parent in enumeration
                // order is already selected as an item, so a solid and the block that contains it
                // are not selected together.
                if ((item.Item != null) && (item.Item.GetType().Name == "Brep") && (item.Parents != null) && (item.Parents.Count > 0))
                {
                    bool bContainsItem = false;
                    foreach (SelectedItem it in _lastSelectedItems)
                    {
                        if (it.Item == item.Parents.Last())
                        {
                            bContainsItem = true;
                            break;
                        }
                    }
                    if (!bContainsItem)
                    {
                        _lastSelectedItems.Add(item);
                    }
                }
                else
                {
                    // Non-Brep items, and Breps without parents, are added as soon as they pass
                    // the type and duplicate check above.
                    _lastSelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Updates the specified scea.
        /// </summary>
        /// <param name="scea">The scea.</param>
        public static void Update(SelectionChangedEventArgs scea)
        {
            // Additions are applied before removals, so an item that is both added and removed in
            // the same event ends up removed.
            if (scea != null)
            {
                if (scea.AddedItems != null)
                {
                    AddSelectedItems(scea.AddedItems);
                }
                // Removals are applied only when the first removed item has the same runtime type
                // as the first selected item; otherwise all removals in the event are ignored.
                if ((scea.RemovedItems != null) && (scea.RemovedItems.Count > 0) && (_lastSelectedItems != null) && (_lastSelectedItems.Count > 0) && (scea.RemovedItems[0].GetType() == _lastSelectedItems[0].GetType()))
                {
                    foreach (SelectedItem item in scea.RemovedItems)
                    {
                        if (_lastSelectedItems.Contains(item))
                        {
                            _lastSelectedItems.Remove(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified s block name is selected.
        /// </summary>
        /// <param name="sBlockName">Name of the block.</param>
        /// <returns>bool</returns>
        public static bool IsSelected(string sBlockName)
        {
            // The list is read without a null check, so this overload needs Init to have run.
            foreach (SelectedItem item in GetLastSelectedItems())
            {
                BlockReference currentBlockReference = null;
                // Each item's block name comes from the item itself when it is a BlockReference,
                // else from its first parent; items that have neither never match.
                if (item.Item.GetType().Name == "BlockReference")
                {
                    currentBlockReference = item.Item as BlockReference;
                }
                else if ((item.Parents != null) && (item.Parents.Count > 0))
                {
                    currentBlockReference = item.Parents.First();
                }
                if ((currentBlockReference != null) && (currentBlockReference.BlockName == sBlockName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the selection bounding box.
        /// </summary>
        /// <param name="currentEntity">The current entity.</param>
        /// <param name="sBaseName">Name of the base.</param>
        public static void UpdateSelectionBoundingBox(Entity currentEntity, string sBaseName)
        {
            // Nothing is done before Init or while the root block is empty, so the shown box is
            // left as it was.
            if (_viewport == null || _viewport.RootBlock == null || _viewport.RootBlock.Entities.Count == 0)
            {
                return;
            }
            bool bDisplaySelectedBoundingBox = SettingsManager.MeshMeasureOSShowBoundingBox;

            Point3D minbb = null;
            Point3D maxbb = null;
            CustomBoundingBox bb = null;
            // With no entity, the whole model's extents are used; bb stays null, so the box shown
            // through ViewportManager is cleared below.
            if (currentEntity == null)
            {
                _viewport.UpdateBoundingBox();

                minbb = _viewport.Entities.BoxMin;
                maxbb = _viewport.Entities.BoxMax;
            }
            else
            {
                // A block reference is looked up by its own block name and not by the name the
                // caller passed.
                if (currentEntity.GetType().Name == "BlockReference")
                {
                    sBaseName = (currentEntity as BlockReference).BlockName;
                }

                // Statistics are used only when AIManager has an entry under this exact name;
                // otherwise minbb and maxbb stay null.
                if (sBaseName != null && UnfoldFileFormat.AI.AIManager.Contains(sBaseName))
                {
                    PartStatistics selectedPartStat = UnfoldFileFormat.AI.AIManager.Entries[sBaseName].GetStats(true);

                    bb = selectedPartStat.MainBB;

                    Transformation transformation = selectedPartStat._transformation;
                    // A non-identity placement is applied to a new CustomBoundingBox built from
                    // the stats box, not to the stats box itself; an identity transform or a
                    // missing box skips this step.
                    if (transformation != null && !transformation.IsIdentity() && bb != null)
                    {
                        bb = new CustomBoundingBox(bb);
                        bb.TransformBy(transformation);
                    }

                    if (bb != null)
                    {
                        minbb = bb._pA;
                        maxbb = bb._pB;
                    }
                }

                // In the "selected only" display modes the viewport's box is forced to the part's
                // box, which is null when no statistics were found; in other modes the whole model
                // is re-measured.
                if (ViewportManager.DisplaySelectedEntityOnly || ViewportManager.DisplaySelectedProductOnly)
                {
                    _viewport.BoundingBox.Min = minbb;
                    _viewport.BoundingBox.Max = maxbb;
                    _viewport.Entities.UpdateBoundingBox();
                }
                else
                {
                    _viewport.UpdateBoundingBox();
                }

                // Zooming to fit is limited to entity-only display outside batch mode, so the
                // camera follows the selection there and nowhere else.
                if (ViewportManager.DisplaySelectedEntityOnly && UserMode.EImport3DMode != UnfoldSettings.ModeType.BATCH)
                {
                    _viewport.ZoomFit();
                }
            }

            // The box passed on for drawing depends on the MeshMeasureOSShowBoundingBox setting;
            // when the setting is off, any earlier box is removed.
            if (bDisplaySelectedBoundingBox)
            {
                ViewportManager._BoundingBox = bb;
            }
            else
            {
                ViewportManager._BoundingBox = null;
            }

            // A redraw is requested in every path past the early return, so box changes show at
            // once.
            _viewport.Invalidate();
        }

        #endregion

        #region Properties, another style

        /// <summary>
        /// Gets or sets a value indicating whether this instance is working.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is working; otherwise, <c>false</c>.
        /// </value>
        public static bool IsWorking
        {
            // Init sets this to false; nothing else in this class reads or writes it.
            get { return _bIsWorking; }
            set { _bIsWorking = value; }
        }

        /// <summary>
        /// Gets or sets the type of the selection.
        /// </summary>
        /// <value>
        /// The type of the selection.
        /// </value>
        public static SelectionType SelectionTypeOS
        {
            // Init sets this to GUItoViewport; the other methods here never read it.
            get { return _eSelectionType; }
            set { _eSelectionType = value; }
        }

        /// <summary>
        /// Gets or sets the root.
        /// </summary>
        /// <value>
        /// The root.
        /// </value>
        public static TreeItem Root
        {
            // The tree that Init builds; its nodes carry selection and process-state flags that
            // are kept when the tree is rebuilt.
            get { return _root; }
            set { _root = value; }
        }


        #endregion

        #region Variables, another style

        /// <summary>
        /// Root of the block-reference tree; Init also reads it as the old tree from which flags
        /// are copied.
        /// </summary>
        static TreeItem _root;
        /// <summary>
        /// Model given to Init; the selection, tree and delete operations all act on it.
        /// </summary>
        static Model _viewport;
        static bool _bIsWorking;
        static bool _bMultipleSelection;
        static SelectionType _eSelectionType;
        /// <summary>
        /// Stays null until Init creates it; methods that call Clear or Add on it directly need
        /// Init first.
        /// </summary>
        static List<SelectedItem> _lastSelectedItems = null;

        #endregion

        #region Methods, another style

        /// <summary>
        /// Transforms the 3D viewport to a tree structure.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        /// <returns>The number of nodes created</returns>
        public static int Init(Model viewport)
        {
            // A null model returns -1 and leaves all state unchanged.
            if (viewport != null)
            {
                _bIsWorking = false;
                _eSelectionType = SelectionType.GUItoViewport;

                _viewport = viewport;

                // Re-initialising replaces the selection list, so items selected before the call
                // are forgotten here, though not unselected in the viewport.
                _lastSelectedItems = new List<SelectedItem>();

                TreeItem oldRoot = null;

                // The new root is named after the model's root block, or has a null title when
                // that block is empty; a null title makes AddItems promote its first node to root.
                oldRoot = new TreeItem(_viewport.RootBlock.Entities.Count > 0 ? _viewport.RootBlock.Name : null, null, null, false, 0);

                // The new tree is filled in oldRoot while the current _root is passed as the old
                // tree, so each rebuilt node takes the IsSelected and ProcessState of a node with
                // the same title; only after that is _root replaced.
                AddItems(_viewport.RootBlock.Entities.ToList<Entity>(), ref oldRoot, ref _root);
                _root = oldRoot;
                // Returns the number of top-level nodes, not the total number of nodes in the
                // tree.
                return _root.Items.Count();
            }
            return -1;
        }

        /// <summary>
        /// Gets the name of the next item part name.
        /// </summary>
        /// <param name="sCurrentPartName">Name of the current part.</param>
        /// <returns>The next PART name</returns>
        public static string GetNextItemPDV(string sCurrentPartName)
        {
            string resPartName = null;
            // Needs at least two parts; with zero or one part, or a null name, the result is null.
            if (sCurrentPartName != null && _PartDetection._lPartDetectionRoot.Count > 1)
            {
                // i ends at the index of the match; when nothing matches it ends at Count - 1,
                // which leads to the wrap-around below.
                int i = -1;
                foreach (PartDetectionTreeItem item in _PartDetection._lPartDetectionRoot)
                {
                    i++;
                    if (sCurrentPartName.Equals(item.PartName))
                    {
                        break;
                    }
                }
                // Steps to the following part and wraps to the first after the last; for parts A,
                // B, C, current C (i = 2) gives A, and an unknown name also gives A.
                if (i > -1 && i < _PartDetection._lPartDetectionRoot.Count - 1)
                {
                    resPartName = _PartDetection._lPartDetectionRoot[i + 1].PartName;
                }
                else
                {
                    resPartName = _PartDetection._lPartDetectionRoot[0].PartName;
                }
            }
            return resPartName;
        }

        /// <summary>
        /// Gets the next item.
        /// </summary>
        /// <returns>The next TreeItem</returns>
        public static TreeItem GetNextItemTV()
        {
            TreeItem resTreeItem = null;
            // Only selected BlockReference items are used as starting points; the first one that
            // has a successor in the tree gives the result.
            foreach (SelectedItem item in _lastSelectedItems)
            {
                bool bGetNext = false;
                if (item.Item != null && item.Item.GetType().Name == "BlockReference")
                {
                    // bGetNext is reset for each selected item, so a match for one item does not
                    // carry over to the next.
                    resTreeItem = GetNextItemSub((item.Item as BlockReference).BlockName, ref _root, ref resTreeItem, ref bGetNext);
                    if (resTreeItem != null)
                    {
                        break;
                    }
                }
            }
            return resTreeItem;
        }

        /// <summary>
        /// Gets the next item sub.
        /// </summary>
        /// <param name="sCurrentBlockName">Name of the current block.</param>
        /// <param name="mainTreeItem">The main tree item.</param>
        /// <param name="nextItem">The next item.</param>
        /// <param name="bGetNext">if set to <c>true</c> [b get next].</param>
        /// <returns>TreeItem object</returns>
        static TreeItem GetNextItemSub(string sCurrentBlockName, ref TreeItem mainTreeItem, ref TreeItem nextItem, ref bool bGetNext)
        {
            // Resetting here means a value that came in through ref is never returned as is; only
            // a node found during this call counts.
            nextItem = null;
            for (int i = 0; i < mainTreeItem.Items.Count; i++)
            {
                TreeItem item = mainTreeItem.Items[i];
                if (item != null)
                {
                    // Once the flag is set, the next non-null node visited is returned and marked
                    // selected; this is the next sibling, or after unwinding the next node in the
                    // parent's list, so the matched node's own children are skipped.
                    if (bGetNext)
                    {
                        nextItem = item;
                        item.IsSelected = true;
                        break;
                    }

                    // The matched node is not searched further; if it is the last node reached in
                    // the walk, the flag stays set and every level returns null.
                    if (item.Title == sCurrentBlockName)
                    {
                        bGetNext = true;
                    }
                    else
                    {
                        if (item.Items != null)
                        {
                            nextItem = GetNextItemSub(sCurrentBlockName, ref item, ref nextItem, ref bGetNext);
                            if (nextItem != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return nextItem;
        }

        /// <summary>
        /// Checks the duplicates.
        /// </summary>
        /// <param name="root">The root.</param>
        static void CheckDuplicates(ref TreeItem root)
        {
            // Removes from the root's direct children any child whose title also appears deeper in
            // the tree, so a block shown at top level and nested somewhere keeps only its nested
            // place.
            if (root != null && root.Items != null)
            {
                List<string> subTitles = new List<string>();
                // true skips the top level itself, so only titles of grandchildren and deeper are
                // collected.
                getSubTitles(root.Items.ToList(), ref subTitles, true);

                foreach (string title in subTitles)
                {
                    int position = -1;
                    // Only the first direct child with the title is removed for each collected
                    // title; a title collected twice removes two children when there are two.
                    for (int i = 0; i < root.Items.Count(); i++)
                    {
                        if (title == root.Items[i].Title)
                        {
                            position = i;
                            break;
                        }
                    }
                    if (position > -1)
                    {
                        root.Items.RemoveAt(position);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the sub titles.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="subTitles">The sub titles.</param>
        /// <param name="bFirstLevel">if set to <c>true</c> [b first level].</param>
        static void getSubTitles(List<TreeItem> items, ref List<string> subTitles, bool bFirstLevel)
        {
            if (items != null)
            {
                foreach (TreeItem item in items)
                {
                    if (item != null)
                    {
                        // Titles of the level given with true are left out; every deeper level is
                        // collected.
                        if (!bFirstLevel)
                        {
                            subTitles.Add(item.Title);
                        }
                        getSubTitles(item.Items.ToList(), ref subTitles, false);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified block name is selected.
        /// </summary>
        /// <param name="sBlockName">Name of the block.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="bSelected">if set to <c>true</c> [b selected].</param>
        /// <returns><c>true</c> if the specified block name is selected; otherwise, <c>false</c>.</returns>
        static bool IsSelected(string sBlockName, ref TreeItem tree, out bool bSelected)
        {
            // The tree is searched depth first, and the first node whose title equals the name
            // decides; false with bSelected false means no node matched.
            bSelected = false;
            if (tree != null)
            {
                if (tree.Title == sBlockName)
                {
                    bSelected = tree.IsSelected;
                    return true;
                }
                TreeItem item;
                for (int i = 0; i < tree.Items.Count; i++)
                {
                    item = tree.Items[i];
                    if (IsSelected(sBlockName, ref item, out bSelected))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the process state.
        /// </summary>
        /// <param name="sBlockName">Name of the block.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="iProcessState">State of the process.</param>
        /// <returns><c>true</c> if got process state</returns>
        static bool GetProcessState(string sBlockName, ref TreeItem tree, out int iProcessState)
        {
            // Same depth-first search as IsSelected, but it reports the node's ProcessState, with
            // 0 when no node matches.
            iProcessState = 0;
            if (tree != null)
            {
                if (tree.Title == sBlockName)
                {
                    iProcessState = tree.ProcessState;
                    return true;
                }
                TreeItem item;
                for (int i = 0; i < tree.Items.Count; i++)
                {
                    item = tree.Items[i];
                    if (GetProcessState(sBlockName, ref item, out iProcessState))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the items.
        /// </summary>
        /// <param name="lEntities">The l entities.</param>
        /// <param name="newTree">The new tree.</param>
        /// <param name="oldTree">The old tree.</param>
        static void AddItems(List<Entity> lEntities, ref TreeItem newTree, ref TreeItem oldTree)
        {
            if (_viewport != null)
            {
                foreach (Entity entity in lEntities)
                {
                    // Only BlockReference entities become nodes; other entity types at any level
                    // are left out of the tree.
                    if (entity.GetType().Name == "BlockReference")
                    {
                        BlockReference currentBlockReference = entity as BlockReference;
                        string sBlockName = currentBlockReference.BlockName;
                        // The definition is fetched from the model's Blocks by name and its
                        // entities are walked recursively, so nested references become child
                        // nodes.
                        Block currentBlock = _viewport.Blocks[currentBlockReference.BlockName];
                        bool bIsSelected;
                        // The return values are ignored; the out values default to false and 0
                        // when the old tree has no node with this title.
                        IsSelected(sBlockName, ref oldTree, out bIsSelected);
                        int iProcessState;
                        GetProcessState(sBlockName, ref oldTree, out iProcessState);
                        // The node is created with newTree as its parent before its children are
                        // added, so every descendant can walk ParentItem back to the root.
                        TreeItem treeNode = new TreeItem(sBlockName, (entity as BlockReference), newTree, bIsSelected, iProcessState);
                        AddItems(currentBlock.Entities.ToList<Entity>(), ref treeNode, ref oldTree);
                        // A parent with a null title is replaced by the node instead of being
                        // given a child; this only happens for the root that Init creates for an
                        // empty root block.
                        if (newTree.Title == null)
                        {
                            newTree = treeNode;
                        }
                        else
                        {
                            newTree.Items.Add(treeNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list holding the block's entities, or an empty list when the name is
        /// unknown or the block has no entity list.
        /// </summary>
        public static List<Entity> GetEntities(string sBlockName)
        {
            List<Entity> entities = new List<Entity>();

            if (_viewport.Blocks.Contains(sBlockName) && _viewport.Blocks[sBlockName].Entities != null)
            {
                entities.AddRange(_viewport.Blocks[sBlockName].Entities);
            }

            return entities;
        }

        /// <summary>
        /// Selects the items.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="lsBlockName">Name of the block.</param>
        public static void SelectItems(TreeItem item, List<string> lsBlockName)
        {
            if (item != null && lsBlockName != null)
            {
                // Each node in the subtree becomes selected exactly when its title is in the list,
                // so nodes that are not listed are also cleared.
                item.IsSelected = lsBlockName.Contains(item.Title);
                for (int i = 0; i < item.Items.Count(); i++)
                {
                    SelectItems(item.Items[i], lsBlockName);
                }
            }
        }

        /// <summary>
        /// Selects the item part detect.
        /// </summary>
        /// <param name="selectedItemBlockName">Name of the selected item block.</param>
        public static void SelectItemPartDetect(string selectedItemBlockName)
        {
            // Sets IsSelected on every named part to whether its name equals the selection's base
            // name; parts with a null name keep their flag.
            if (selectedItemBlockName != null)
            {
                string sItem = StringProcess.GetBase(selectedItemBlockName);
                foreach (PartDetectionTreeItem item in _PartDetection._lPartDetectionRoot)
                {
                    if (item.PartName != null)
                    {
                        item.IsSelected = item.PartName == sItem;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the state of the convert.
        /// </summary>
        /// <param name="iState">State of the i.</param>
        public static void SetConvertState(int iState)
        {
            // Applies the state to every selected node of the tree, however deep; unselected nodes
            // keep their state.
            SetConvertState(ref _root, iState);
        }

        /// <summary>
        /// Sets the state of the convert.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="iState">State of the i.</param>
        private static void SetConvertState(ref TreeItem item, int iState)
        {
            if (item != null)
            {
                if (item.IsSelected)
                {
                    item.ProcessState = iState;
                }
                // Recursion also continues under unselected nodes, so a selected grandchild of an
                // unselected child still receives the state.
                for (int i = 0; i < item.Items.Count(); i++)
                {
                    TreeItem child = item.Items[i];
                    if (child.IsSelected)
                    {
                        child.ProcessState = iState;
                    }
                    SetConvertState(ref child, iState);
                }
            }
        }

        /// <summary>
        /// Resets the state of the convert.
        /// </summary>
        public static void ResetConvertState()
        {
            // Clears the state of every tree node, selected or not, and of every part-detection
            // entry, to 0.
            ResetConvertState(ref _root, 0);
            if (_PartDetection != null && _PartDetection._lPartDetectionRoot != null)
            {
                foreach (PartDetectionTreeItem part in _PartDetection._lPartDetectionRoot)
                {
                    part.ProcessState = 0;
                }
            }
        }

        /// <summary>
        /// Resets the state of the convert.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="iState">State of the i.</param>
        static void ResetConvertState(ref TreeItem item, int iState)
        {
            if (item != null)
            {
                // Every node gets the state, so the child assignment in the loop repeats what the
                // recursive call also does.
                item.ProcessState = iState;
                if (item.Items != null && item.Items.Count() > 0)
                {
                    for (int i = 0; i < item.Items.Count(); i++)
                    {
                        TreeItem child = item.Items[i];
                        child.ProcessState = iState;
                        ResetConvertState(ref child, iState);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the state of the select.
        /// </summary>
        public static void ResetSelectState()
        {
            // Clears IsSelected on every tree node; the selection list and the viewport are not
            // touched.
            ResetSelectState(ref _root, false);
        }

        /// <summary>
        /// Resets the state of the select.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="bState">if set to <c>true</c> [b state].</param>
        static void ResetSelectState(ref TreeItem item, bool bState)
        {
            if (item != null)
            {
                item.IsSelected = bState;
                if (item.Items != null && item.Items.Count() > 0)
                {
                    for (int i = 0; i < item.Items.Count(); i++)
                    {
                        TreeItem child = item.Items[i];
                        child.IsSelected = bState;
                        ResetSelectState(ref child, bState);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the nb blocks.
        /// </summary>
        /// <returns>The number of Blocks in the viewport</returns>
        public static int GetNbBlocks(bool bDoNotCountRemainingEntities = false)
        {
            int nbBlocks = 0;
            if (_viewport != null && _viewport.Blocks != null)
            {
                if (bDoNotCountRemainingEntities)
                {
                    // The block named "remaining_entities" is subtracted once when present; model
                    // block names are unique, so this removes one block from the count.
                    bool bRemainingEntitiesFound = _viewport.Blocks.Where(x => x.Name == "remaining_entities").Count() > 0;
                    nbBlocks = bRemainingEntitiesFound ? _viewport.Blocks.Count() - 1 : _viewport.Blocks.Count();
                }
                else
                {
                    nbBlocks = _viewport.Blocks.Count();
                }
            }
            return nbBlocks;
        }

        /// <summary>
        /// Deletes the nodes.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="nodes">The nodes.</param>
        private static void DeleteNodes(Entity entity, TreeNodeCollection nodes)
        {
            // Goes through siblings from last to first; the first match found at a level is
            // removed and setting i to -1 ends that level's loop.
            int i = nodes.Count;
            while (i > 0)
            {
                i -= 1;
                TreeNode childNode = nodes[i];
                if (object.ReferenceEquals(entity, childNode.Tag))
                {
                    childNode.Remove();
                    i = -1;
                }
                else
                {
                    // Only non-matching nodes are searched below, so a removed node's subtree is
                    // not visited after its removal.
                    DeleteNodes(entity, childNode.Nodes);
                }
            }
        }

        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="index">The index.</param>
        /// <returns>Name of the node.</returns>
        private static string GetNodeName(string name, int index)
        {
            // Formats a name and index as "name (index)", for example "Bracket" and 2 give
            // "Bracket (2)".
            return string.Format("{0} ({1})", name, index);
        }

        /// <summary>
        /// Syncs from tree to 3d viewport.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="vl">The libobject.</param>
        /// <returns>The resulted entity.</returns>
        public static SelectedItem SynchFromTreeToSelection(TreeItem item, Model vl)
        {
            Stack<BlockReference> blockReferences = new Stack<BlockReference>();
            TreeItem parentNode = null;
            // Recreate the stack of block references (from the root to the node)
            parentNode = item.ParentItem;
            while (parentNode != null)
            {
                if (parentNode.Entity != null)
                {
                    blockReferences.Push((BlockReference)parentNode.Entity);
                }
                parentNode = parentNode.ParentItem;
            }

            // The Stack constructor pushes in enumeration order, which reverses the stack; the
            // copy passed on has the direct parent on top and the root at the bottom.
            SelectedItem selectedEntity = new SelectedItem(new Stack<BlockReference>(blockReferences), item.Entity);
            // Selection is applied in the model at once, in addition to the SelectedItem being
            // returned.
            selectedEntity.Select(vl, true);
            return selectedEntity;
        }

        /// <summary>
        /// Syncs from tree to selection.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="vl">The vl.</param>
        /// <returns></returns>
        public static SelectedItem SynchFromTreeToSelection(PartDetectionTreeItem item, Model vl)
        {
            Stack<BlockReference> blockReferences = new Stack<BlockReference>();
            // The walk starts at the grandparent, so the item's direct parent is not pushed;
            // without a grandparent the stack stays empty.
            if (item.ParentItem != null && item.ParentItem.ParentItem != null)
            {
                TreeItem parentNode = null;
                // Recreate the stack of block references (from the root to the node)
                parentNode = item.ParentItem.ParentItem;
                while (parentNode != null)
                {
                    if (parentNode.Entity != null)
                    {
                        blockReferences.Push((BlockReference)parentNode.Entity);
                    }
                    parentNode = parentNode.ParentItem;
                }
            }

            SelectedItem selectedEntity = new SelectedItem(new Stack<BlockReference>(blockReferences), item.Entity);
            selectedEntity.Select(vl, true);
            return selectedEntity;
        }

        /// <summary>
        /// Syncs from 3d viewport to tree.
        /// </summary>
        /// <param name="tv">The tree view.</param>
        /// <param name="blockReferences">The block references.</param>
        /// <param name="selectedEntity">The selected entity.</param>
        public static void SynchFromScreenToSelection(TreeView tv, Stack<BlockReference> blockReferences, SelectedItem selectedEntity)
        {
            // The tree is cleared and collapsed first, so when no node matches, the view ends with
            // nothing selected.
            tv.SelectedNode = null;
            tv.HideSelection = false;
            tv.CollapseAll();
            if (selectedEntity != null && selectedEntity.Parents.Count > 0)
            {
                // Each copy through the Stack constructor reverses the order; after the two copies
                // the new stack pops the given references first in their original order, then the
                // selected item's parents from last to first.
                IEnumerable<BlockReference> reverseEnumerable = selectedEntity.Parents.Reverse();
                Stack<BlockReference> tempStack = new Stack<BlockReference>(blockReferences);

                foreach (BlockReference br in reverseEnumerable)
                {
                    tempStack.Push(br);
                }
                blockReferences = new Stack<BlockReference>(tempStack);
            }

            SearchNodeInTree(tv, blockReferences, selectedEntity);
        }

        /// <summary>
        /// Searches the node in tree.
        /// </summary>
        /// <param name="tv">The tv.</param>
        /// <param name="blockReferences">The block references.</param>
        /// <param name="selectedEntity">The selected entity.</param>
        /// <param name="parentTn">The parent tn.</param>
        public static void SearchNodeInTree(TreeView tv, Stack<BlockReference> blockReferences, SelectedItem selectedEntity, TreeNode parentTn = null)
        {
            // With nothing to match and no entity, there is nothing to select.
            if (blockReferences.Count == 0 && selectedEntity == null)
            {
                return;
            }

            // The search begins at the tree's top-level nodes and, on each recursive call, at the
            // children of the node matched last.
            System.Windows.Forms.TreeNodeCollection nodesToDisplay = tv.Nodes;

            if (parentTn != null)
            {
                nodesToDisplay = parentTn.Nodes;
            }

            if (blockReferences.Count > 0)
            {
                // Popping changes the caller's stack, so the same stack cannot be searched twice.
                BlockReference br = blockReferences.Pop();
                foreach (TreeNode child in nodesToDisplay)
                {
                    // Nodes are matched by reference on their Tag, so a node tagged with an equal
                    // but different BlockReference does not match.
                    if (object.ReferenceEquals(br, child.Tag))
                    {
                        if (blockReferences.Count > 0)
                        {
                            SearchNodeInTree(tv, blockReferences, selectedEntity, child);
                        }
                        else
                        {
                            // At the last reference the entity is looked up among that node's
                            // direct children only; if none holds it, nothing is selected.
                            if (selectedEntity != null)
                            {
                                foreach (TreeNode ch in child.Nodes)
                                {
                                    if (object.ReferenceEquals(selectedEntity.Item, ch.Tag))
                                    {
                                        tv.SelectedNode = ch;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                tv.SelectedNode = child;
                            }
                        }
                        // Returns after the first matching node, so later siblings holding the
                        // same reference are not considered.
                        return;
                    }
                }
            }
            else if (selectedEntity != null)
            {
                // With no references left, the entity is looked for among the current level's
                // nodes only.
                foreach (TreeNode node in nodesToDisplay)
                {
                    if (object.ReferenceEquals(selectedEntity.Item, node.Tag))
                    {
                        tv.SelectedNode = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the entity.
        /// </summary>
        /// <param name="itemSelected">The item selected.</param>
        public static void SelectEntity(TreeItem itemSelected)
        {
            // Everything previously selected is unselected in the model before the list is
            // cleared, so the model and the list agree.
            foreach (SelectedItem obj in _lastSelectedItems)
            {
                obj.Select(_viewport, false);
            }

            _lastSelectedItems.Clear();
            // SetLastSelectedItems with true also reframes the view through
            // UpdateSelectionBoundingBox, except in batch import mode.
            SetLastSelectedItems(SynchFromTreeToSelection(itemSelected, _viewport), true);
            _viewport.Invalidate();
        }

        /// <summary>
        /// Selects the entities.
        /// </summary>
        /// <param name="lItemSelected">The l item selected.</param>
        /// <returns>0 for a change in the selection else 1</returns>
        public static int SelectEntities(List<PartDetectionTreeItem> lItemSelected)
        {
            // If selection is already in the right state, what's the point to redo it, exit automatically
            if ((lItemSelected.Count == 0 && _lastSelectedItems.Count == 0)
                || (lItemSelected.Count == 1 && _lastSelectedItems.Count == 1
                && _lastSelectedItems[0].Item != null && _lastSelectedItems[0].Item.GetType().Name == "BlockReference"
                && lItemSelected[0].PartName == (_lastSelectedItems[0].Item as BlockReference).BlockName))
            {
                // Returns 1 when both sides are empty, or when the one selected part already names
                // the one selected BlockReference; nothing is redrawn then.
                return 1;
            }

            foreach (SelectedItem obj in _lastSelectedItems)
            {
                obj.Select(_viewport, false);
            }

            _lastSelectedItems.Clear();
            SelectedItem selectedItem;

            if (lItemSelected != null)
            {
                foreach (PartDetectionTreeItem item in lItemSelected)
                {
                    selectedItem = SynchFromTreeToSelection(item, _viewport);
                    // Each item goes through AddSelectedItem, so its type and duplicate checks
                    // apply to part selections too.
                    ObjectSelection.AddSelectedItem(selectedItem);
                }
            }

            _viewport.Invalidate();
            // 0 tells the caller that the selection was rebuilt.
            return 0;
        }

        /// <summary>
        /// Selects the items.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="sPartNameKey">The s part name key.</param>
        public static void SelectItems(TreeItem item, string sPartNameKey)
        {
            // Every node whose title starts with the key is selected in the model and appended to
            // the list directly, skipping the type and duplicate checks in AddSelectedItem.
            if (item != null && sPartNameKey != null)
            {
                if (item.Title.StartsWith(sPartNameKey))
                {
                    _lastSelectedItems.Add(SynchFromTreeToSelection(item, _viewport));
                }
                for (int i = 0; i < item.Items.Count(); i++)
                {
                    SelectItems(item.Items[i], sPartNameKey);
                }
            }
        }

        /// <summary>
        /// Selects the item.
        /// </summary>
        /// <param name="itemSelected">The item selected.</param>
        public static void SelectItem(SelectedItem itemSelected)
        {
            // In single-selection mode the previous items are unselected in the model first; with
            // multiple selection they stay.
            if (!BMultipleSelection)
            {
                foreach (SelectedItem item in _lastSelectedItems)
                {
                    item.Select(_viewport, false);
                }

                _lastSelectedItems.Clear();
            }

            string sBlockName = null;
            if (itemSelected != null)
            {
                // Also updates the bounding box; with multiple selection the item is appended.
                SetLastSelectedItems(itemSelected);
                if (itemSelected.Parents.Count > 0)
                {
                    sBlockName = itemSelected.Parents.First().BlockName;
                }
            }

            // Marks matching parts when part detection is enabled and has entries; otherwise it
            // marks tree nodes by the block name.
            if (_PartDetection != null && _PartDetection._bEnable && sBlockName != null && _PartDetection._lPartDetectionRoot.Count > 0)
            {
                SelectItemPartDetect(sBlockName);
            }
            else
            {
                // When there is no parent block name, the list holds null, so only nodes with a
                // null title end up selected and all others are cleared.
                SelectItems(_root, new List<string> { sBlockName });
            }

            _viewport.Invalidate();
        }

        /// <summary>
        /// Filters the entities.
        /// </summary>
        /// <param name="lItems">The l items.</param>
        /// <param name="slayerName">Name of the slayer.</param>
        /// <returns></returns>
        public static SelectedItem FilterEntities(SelectedItem[] lItems, string slayerName)
        {
            // Returns the first item, in array order, whose entity is on the named layer; null
            // when none is, or when the array is null.
            if (lItems != null)
            {
                foreach (SelectedItem item in lItems)
                {
                    if (item != null && item.Item != null)
                    {
                        Entity entity = item.Item as Entity;
                        if (entity != null && entity.LayerName == slayerName)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        public static SelectedItem[] GetAllItemsUnderMouseCursor(Model viewport, System.Drawing.Point mousePos, bool selectableOnly = true)
        {
            SelectedItem[] allItems = null;

            try
            {
                // A SystemException from the model is caught and null is returned, so callers must
                // check for null.
                allItems = viewport.GetAllItemsUnderMouseCursor(mousePos, selectableOnly);
            }
            catch (SystemException)
            {

            }

            return allItems;
        }

        public static SelectedItem GetItemUnderMouseCursor(Model viewport, System.Drawing.Point mousePos, bool selectableOnly = true)
        {
            SelectedItem itemUnderMouseCursor = null;

            try
            {
                // Only Eyeshot and missing-key exceptions are caught and turned into null; any
                // other exception reaches the caller.
                itemUnderMouseCursor = viewport.GetItemUnderMouseCursor(mousePos, selectableOnly);
            }
            catch (EyeshotException) { }
            catch (KeyNotFoundException) { }

            return itemUnderMouseCursor;
        }

        /// <summary>
        /// Gets the item under mouse cursor.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        /// <param name="mousePos">The mouse pos.</param>
        /// <param name="sLayerName">Name of the s layer.</param>
        /// <param name="selectableOnly">if set to <c>true</c> [selectable only].</param>
        /// <returns></returns>
        public static SelectedItem GetItemUnderMouseCursor(Model viewport, System.Drawing.Point mousePos, string sLayerName, bool selectableOnly = true)
        {
            // A null array from a failed pick becomes a null result in FilterEntities.
            var items = GetAllItemsUnderMouseCursor(viewport, mousePos, selectableOnly);
            var item = FilterEntities(items, sLayerName);

            return item;
        }

        /// <summary>
        /// Gets the part informations.
        /// </summary>
        /// <param name="iQuantity">The result quantity.</param>
        /// <param name="bIsSheetMetal">if set to <c>true</c> [b is sheet metal].</param>
        public static void GetPartInformations(out int iQuantity, out bool bIsSheetMetal)
        {
            // Defaults when nothing is found: quantity 1 and sheet metal.
            iQuantity = 1;
            bIsSheetMetal = true;

            bool bGotPartValues = false;

            if (_PartDetection != null && _PartDetection._bEnable && CurrentBlockName != null)
            {
                string sBase = StringProcess.GetBase(CurrentBlockName);

                foreach (PartDetectionTreeItem item in _PartDetection._lPartDetectionRoot)
                {
                    if (item.PartName == sBase)
                    {
                        iQuantity = item.Quantity;
                        // Sheet metal only when the part has a selected model whose
                        // IdProductTemplate equals 1; a part without a selected model counts as
                        // not sheet metal.
                        bIsSheetMetal = item.SelectedModel != null && item.SelectedModel.IdProductTemplate == 1;
                        bGotPartValues = true;
                        break;
                    }
                }
            }

            // The design viewport quantity is used only when no part matched and it is not
            // negative; a value of -1 keeps the default of 1.
            if (!bGotPartValues && ViewportManager.QuantityFromDesignViewport > -1)
            {
                iQuantity = ViewportManager.QuantityFromDesignViewport;
            }
        }

        /// <summary>
        /// Updates the compute unfold.
        /// </summary>
        public static void UpdateComputeUnfold()
        {
            if (_PartDetection != null)
            {
                double minimumComputableSize = SettingsManager.BatchMinSize;
                foreach (PartDetectionTreeItem item in _PartDetection._lPartDetectionRoot)
                {
                    // Each part item updates its own compute-unfold flag.
                    item.UpdateComputeUnfold();
                }
            }
        }

        /// <summary>
        /// Gets all entities.
        /// </summary>
        public static void GetAllEntities(string sProtectiveFilmModeOrigBlockName, double dTolerance, out List<CustomEntity> _lSelectedEntities, out bool bObjectSizeLessThanMinSize, out CustomBoundingBox boundingBoxBeforeConversion, bool bGetFullTransformation = false)
        {
            // Outputs start empty, so a caller sees an empty list and a null box when nothing
            // qualifies.
            bObjectSizeLessThanMinSize = false;
            _lSelectedEntities = new List<CustomEntity>();
            boundingBoxBeforeConversion = null;

            // Single-measure mode holds when batch mode is not running, or when the model has
            // fewer than 2 entities, fewer than 3 blocks and exactly 1 selection (&& binds before
            // ||); only outside this mode is the size check applied.
            bool bSingleMesureMode = (!UserMode.BatchModeIsRunning || _viewport.Entities.Count < 2 && _viewport.Blocks.Count < 3 && ObjectSelection.GetLastSelectedItems().Count == 1);
            double minimumComputableSize = SettingsManager.BatchMinSize;
            // With a selection, only the selected parts are collected; without one, every part
            // known to AIManager is.
            if (ObjectSelection.GetLastSelectedItems().Count > 0)
            {
                foreach (SelectedItem item in ObjectSelection.GetLastSelectedItems())
                {
                    if (item.Item != null)
                    {
                        string sBlockName = null;
                        // The block name comes from the item itself, then from its first parent,
                        // then from the given fallback name.
                        if (item.Item.GetType().Name == "BlockReference")
                        {
                            sBlockName = (item.Item as BlockReference).BlockName;
                        }
                        else if (item.Parents != null && item.Parents.Count > 0)
                        {
                            sBlockName = item.Parents.First().BlockName;
                        }
                        else
                        {
                            sBlockName = sProtectiveFilmModeOrigBlockName;
                        }

                        if (sBlockName != null)
                        {
                            string sBase = StringProcess.GetBase(sBlockName);

                            // A part seen for the first time is added to AIManager so statistics
                            // exist before GetStats is called.
                            if (!UnfoldFileFormat.AI.AIManager.Contains(sBase))
                            {
                                UnfoldFileFormat.AI.AIManager.Add(sBase);
                            }

                            PartStatistics stats = UnfoldFileFormat.AI.AIManager.GetStats(sBase, true);
                            if (stats != null)
                            {
                                // A part is skipped only when all three box sizes are below the
                                // minimum; with a minimum of 5, sizes 3, 4 and 10 keep the part,
                                // while 3, 4 and 4 drop it and set the flag.
                                if (!bSingleMesureMode && stats.MainBB != null && stats.MainBB._dBoxSizeX < minimumComputableSize && stats.MainBB._dBoxSizeY < minimumComputableSize && stats.MainBB._dBoxSizeZ < minimumComputableSize)
                                {
                                    bObjectSizeLessThanMinSize = true;
                                }
                                else
                                {
                                    // The pre-conversion box is reported only for a single
                                    // selection; with several items it stays null.
                                    if (GetLastSelectedItems().Count == 1)
                                    {
                                        boundingBoxBeforeConversion = stats.MainBB;
                                    }
                                    // With full transformation the entities come from
                                    // GetTransformedEntities for the part's name and the model;
                                    // otherwise the stored entities are used as they are.
                                    if (bGetFullTransformation)
                                    {
                                        _lSelectedEntities.AddRange(stats.GetTransformedEntities(stats._sName, _viewport));
                                    }
                                    else
                                    {
                                        _lSelectedEntities.AddRange(stats.Entities);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Entries are read by position with ElementAt, and the same size check decides
                // which parts contribute.
                for (int i = 0; i < AIManager.Entries.Count; i++)
                {
                    PartStatistics stats = AIManager.Entries.ElementAt(i).Value.GetStats(true);
                    if (stats != null)
                    {
                        if (!bSingleMesureMode && stats.MainBB != null && stats.MainBB._dBoxSizeX < minimumComputableSize && stats.MainBB._dBoxSizeY < minimumComputableSize && stats.MainBB._dBoxSizeZ < minimumComputableSize)
                        {
                            bObjectSizeLessThanMinSize = true;
                        }
                        else
                        {
                            if (bGetFullTransformation)
                            {
                                _lSelectedEntities.AddRange(stats.GetTransformedEntities(stats._sName, _viewport));
                            }
                            else
                            {
                                _lSelectedEntities.AddRange(stats.Entities);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PartDetectionChanged" /> event.
        /// </summary>
        public static void OnPartDetectionChanged()
        {
            if (partDetectionChanged != null)
            {
                // Subscribers receive the whole part-detection list, not just the part that
                // changed.
                partDetectionChanged(_PartDetection._lPartDetectionRoot);
            }
        }

        public static void DeleteBlock(string sSelectedBlockName, BlockKeyedCollection lBlocks, EntityList lEntities)
        {
            if (sSelectedBlockName != null)
            {
                // Every block whose name starts with the base is removed, so for base "Part1" both
                // "Part1" and "Part10" qualify.
                string sBase = StringProcess.GetBase(sSelectedBlockName);

                List<string> lsToBeRemoved = new List<string>();
                foreach (Block block in lBlocks)
                {
                    if (block.Name.StartsWith(sBase))
                    {
                        lsToBeRemoved.Add(block.Name);
                    }
                }

                List<Block> lInvolvedBlocks = new List<Block>();
                foreach (string s in lsToBeRemoved)
                {
                    // MathUtils.GetParent gives the reference through which a block is used; when
                    // its block exists, that block is kept so its references can be removed.
                    BlockReference parent = MathUtils.GetParent(s, lEntities.ToArray(), lBlocks);
                    if (parent != null && lBlocks.Contains(parent.BlockName))
                    {
                        lInvolvedBlocks.Add(lBlocks[parent.BlockName]);
                    }
                }

                foreach (Block bl in lInvolvedBlocks)
                {
                    if (bl.Entities != null)
                    {
                        List<Entity> toBeRemoved = new List<Entity>();
                        foreach (Entity object2 in bl.Entities)
                        {
                            // Only references to blocks being removed are taken out; they are
                            // collected first and removed after the walk so the list is not
                            // changed during enumeration.
                            if (object2.GetType().Name == "BlockReference" && lsToBeRemoved.Contains((object2 as BlockReference).BlockName))
                            {
                                toBeRemoved.Add(object2);
                            }
                        }

                        foreach (Entity enti in toBeRemoved)
                        {
                            bl.Entities.Remove(enti);
                        }

                        // A parent left empty by this removal is itself removed unless it is one
                        // of the blocks being removed, which the next loop handles.
                        if (bl.Entities.Count == 0 && !lsToBeRemoved.Contains(bl.Name))
                        {
                            lBlocks.Remove(bl);
                        }
                    }
                }


                foreach (string s in lsToBeRemoved)
                {
                    Block removedBlock = lBlocks[s];
                    // Entities are removed one at a time from the front until the block is empty;
                    // the block is then removed from the collection by name.
                    while (removedBlock.Entities != null && removedBlock.Entities.Count > 0)
                    {
                        removedBlock.Entities.RemoveAt(0);
                    }
                    lBlocks.Remove(s);
                }
            }
        }
        #endregion

    }
}
