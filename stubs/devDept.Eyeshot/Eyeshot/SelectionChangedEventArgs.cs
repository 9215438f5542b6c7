// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;

namespace devDept.Eyeshot
{
    /// <summary>What a selection change added and removed.</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public List<SelectedItem> AddedItems { get; private set; }

        public List<SelectedItem> RemovedItems { get; private set; }
    }
}
