/*
 * Keeps a bounded undo/redo history of surface-object snapshots. Each recorded action stores a
 * copy of the current surface list, and a position index marks the state now shown; Undo and Redo
 * move that index and reload the snapshot there. A new action drops any redo entries past the
 * position, and recording triggers an auto-save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnfoldFileFormat
{
    /// <summary>
    /// All members are static; Initialization must run before any other call because it creates the
    /// list.
    /// </summary>
    public class Actions
    {
        /// <summary>
        /// History entries; index 0 is always a placeholder Create entry for "object-1" with an
        /// empty snapshot.
        /// </summary>
        static IList<ActionItem> actionsList;
        static int iMaxNbActions;
        /// <summary>
        /// Index of the entry matching the current state; 0 means nothing is left to undo.
        /// </summary>
        static int iUndoRedoPosList;
        public static void Initialization()
        {
            actionsList = new List<ActionItem>();
            actionsList.Add(new ActionItem(ActionType.Create, "object-1", null));
            iMaxNbActions = 50;
            iUndoRedoPosList = 0;
        }
        /// <summary>
        /// Same as Initialization but reuses the existing list, so it needs Initialization to have
        /// run first.
        /// </summary>
        public static void Reset()
        {
            actionsList.Clear();
            actionsList.Add(new ActionItem(ActionType.Create, "object-1", null));
            iMaxNbActions = 50;
            iUndoRedoPosList = 0;
        }
        public static void AddAction(ActionType eActionType, ProcSurfaceObject obj, string ? sObjectName)
        {
            if (eActionType == ActionType.Extrude)
            {
                // Extrude does not add a step: it refreshes the snapshot of the most recent Create
                // entry for the object, and nothing changes if there is none.
                for (int i = actionsList.Count() - 1; i >= 0; i--)
                {
                    if (actionsList[i].ObjectNameRef.Equals(obj.ObjectName) && actionsList[i].ActionType == ActionType.Create)
                    {
                        actionsList[i] = new ActionItem(ActionType.Create, obj.ObjectName, ProcSurfaceObjectList.ProcSurfObj);
                        break;
                    }
                }
            }
            else if (eActionType == ActionType.Editing)
            {
                // Editing likewise refreshes the latest Edit entry for the object instead of
                // adding one.
                for (int i = actionsList.Count() - 1; i >= 0; i--)
                {
                    if (actionsList[i].ObjectNameRef.Equals(obj.ObjectName) && actionsList[i].ActionType == ActionType.Edit)
                    {
                        actionsList[i] = new ActionItem(ActionType.Edit, obj.ObjectName, ProcSurfaceObjectList.ProcSurfObj);
                        break;
                    }
                }
            }
            else
            {
                // Caps the history at 50 entries by dropping the oldest and shifting the position
                // down with it.
                if (actionsList.Count() > iMaxNbActions - 1)
                {
                    actionsList.RemoveAt(0);
                    iUndoRedoPosList = iUndoRedoPosList > 0 ? iUndoRedoPosList - 1 : 0;
                }

                // Keeps room for the insert below: position at most 48, so the new entry lands at
                // index 49 or lower.
                if (iUndoRedoPosList > iMaxNbActions - 2)
                {
                    iUndoRedoPosList = iMaxNbActions - 2;
                }
                // Entries past the position are redo steps and are discarded once a new action is
                // recorded.
                for (int i = actionsList.Count() - 1; i > iUndoRedoPosList; i--)
                {
                    actionsList.RemoveAt(i);
                }
                if (sObjectName == null)
                {
                    sObjectName = obj.ObjectName;
                }
                // Example: at position 3 with 6 entries, entries 4 and 5 are removed and the new
                // one is inserted at 4, which becomes the position.
                actionsList.Insert(++iUndoRedoPosList, new ActionItem(eActionType, sObjectName, ProcSurfaceObjectList.ProcSurfObj));
            }
            // Auto-save runs after every call, with the flag set once the history holds 48 or more
            // entries.
            if (actionsList.Count < 48)
            {
                AutoLUFSaveManager.AutoSave(false);
            }
            else
            {
                AutoLUFSaveManager.AutoSave(true);
            }
        }
        /// <summary>
        /// Reloads the snapshot just before the position and moves back one; returns -1 at position
        /// 0. bClearBlocks is passed through to the load.
        /// </summary>
        public static int Undo(bool bClearBlocks =true)
        {
            ActionItem? lastActionDone = null;

            if (actionsList.Count() > 0 && iUndoRedoPosList > 0)
            {
                lastActionDone = actionsList[iUndoRedoPosList - 1];
            }

            if (lastActionDone != null)
            {
                ProcSurfaceObjectList.Load(lastActionDone.ProcSurfObj, bClearBlocks);
                iUndoRedoPosList = iUndoRedoPosList > 0 ? iUndoRedoPosList - 1 : 0;
                return 0;
            }
            else
            {
                return -1;
            }
        }
        public static int Redo()
        {
            // Only possible while an entry exists after the position, i.e. after an Undo with no
            // new action since.
            if (iUndoRedoPosList > -1 && iUndoRedoPosList + 1 < actionsList.Count())
            {
                ActionItem? actionToDo = actionsList[iUndoRedoPosList + 1];
                if (actionToDo != null)
                {
                    ProcSurfaceObjectList.Load(actionToDo.ProcSurfObj, true);
                    // Advances by one, clamped to the last index.
                    iUndoRedoPosList = iUndoRedoPosList >= actionsList.Count() - 1 ? actionsList.Count() - 1 : iUndoRedoPosList + 1;
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }
    }
    public class ActionItem
    {
        ActionType _eActionType;
        string? _sObjectNameRef;
        IList<ProcSurfaceObject>? _procSurfObj;

        public ActionType ActionType { get => _eActionType; set => _eActionType = value; }
        public string ObjectNameRef { get { return _sObjectNameRef; } set { _sObjectNameRef = value; } }
        public IList<ProcSurfaceObject> ? ProcSurfObj { get { return _procSurfObj; } set { _procSurfObj = value; } }

        public ActionItem(ActionType eActionType, string ? s0bjectNameRef, IList<ProcSurfaceObject> ? objs)
        {
            _eActionType = eActionType;
            _sObjectNameRef = s0bjectNameRef;
            // The snapshot list is always created, so a null source leaves it empty rather than
            // null.
            _procSurfObj = new List<ProcSurfaceObject>();

            if (objs != null)
            {
                ProcSurfaceObject obj;
                foreach (var o in objs)
                {
                    // Each object is rebuilt through its copy constructor, so the snapshot holds
                    // its own ProcSurfaceObject instances.
                    obj = new ProcSurfaceObject(o);
                    _procSurfObj.Add(obj);
                }
            }
        }
    }

}
