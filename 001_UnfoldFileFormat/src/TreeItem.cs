/*
 * Nodes of a tree of titled items, each optionally bound to an Eyeshot Entity, holding a parent
 * link and an observable list of children. Changing an item's ProcessState raises two
 * notifications: an instance event naming the property, and a static event that is shared by every
 * item. Selection is a plain flag and raises no notifications.
 */
using devDept.Eyeshot.Entities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using devDept.Eyeshot;
using UnfoldSettings;
using ZalnoBex;

namespace UnfoldFileFormat
{
    public class TreeItem
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged2;
        /// <summary>
        /// Static, so one set of handlers hears a ProcessState change on any item in any tree.
        /// </summary>
        public static event ObjectSelectionTreeEventHandler ObjectSelectionTreeChanged;
        #endregion

        #region Constructors

        public TreeItem()
        {
            Items = new ObservableCollection<TreeItem>();
        }
        /// <summary>
        /// The parent is only stored; the caller must add this item to the parent's Items. A
        /// non-zero iProcessState (for example 2, which differs from the default 0) goes through
        /// the setter and raises the static event during construction.
        /// </summary>
        public TreeItem(string sTitle, Entity entity, TreeItem parentItem, bool bSelected, int iProcessState)
        {
            Title = sTitle;
            _entity = entity;
            _parentItem = parentItem;
            IsSelected = bSelected;
            ProcessState = iProcessState;
            Items = new ObservableCollection<TreeItem>();
        }
        #endregion

        #region Properties

        public string Title { get; set; }
        private int _iProcessState;
        private Entity _entity;
        private TreeItem _parentItem;
        public ObservableCollection<TreeItem> Items { get; set; }
        public bool IsSelected { get; set; }
        public Entity Entity { get { return _entity; } set { _entity = value; } }
        public TreeItem ParentItem { get { return _parentItem; } set { _parentItem = value; } }
        public int ProcessState
        {
            get
            {
                return _iProcessState;
            }
            set
            {
                // Assigning the same value again raises neither event.
                if (_iProcessState != value)
                {
                    _iProcessState = value;
                    OnPropertychanged2("ProcessState");
                    // Handlers receive ObjectSelection.Root, not the item that changed.
                    OnObjectSelectionTreeChanged(ObjectSelection.Root);
                }
            }
        }

        #region Events

        void OnPropertychanged2(string propertyName)
        {
            // The null check skips raising the event when nothing is subscribed, avoiding a
            // NullReferenceException.
            if (PropertyChanged2 != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged2(this, args);
            }
        }
        public static void OnObjectSelectionTreeChanged(TreeItem args)
        {
            if (ObjectSelectionTreeChanged != null)
            {
                ObjectSelectionTreeChanged(args);
            }
        }

        #endregion Events

        #endregion Properties
    }
}
