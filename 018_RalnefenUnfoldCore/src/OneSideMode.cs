using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// One-side mode of the object selection: a model made of one side of the sheet only (its
    /// surfaces) is given a thickness and converted like a solid.
    /// </summary>
    public class OneSideMode
    {
        /// <summary>
        /// 0: no fold can be edited, 1: a fold can be created, 2: a fold can be deleted.
        /// </summary>
        public static event IntEventHandler _OneSideEditFoldChanged;

        private readonly Model _viewport;
        private List<Surface> _lSelection = new List<Surface>();
        private bool _bInvertNormals;

        public double SheetThickness { get; set; }

        public OneSideMode(Model viewport)
        {
            _viewport = viewport;
            SheetThickness = SettingsManager._settings.Ep;
        }

        /// <summary>
        /// Keeps the surfaces of the selection; returns their count, or -1 without any.
        /// </summary>
        internal int ValidateSelection(List<Entity> lEntities, double dSheetThickness)
        {
            _lSelection = lEntities.OfType<Surface>().ToList();
            SheetThickness = dSheetThickness;
            return _lSelection.Count > 0 ? _lSelection.Count : -1;
        }

        /// <summary>
        /// The thickness goes to the other side of the selected surfaces.
        /// </summary>
        public void InvertNormalsOnSelection()
        {
            _bInvertNormals = !_bInvertNormals;
            _viewport.Invalidate();
        }

        /// <summary>
        /// The selected surfaces and their offset by the sheet thickness.
        /// </summary>
        internal List<Entity> GetSheetEntities()
        {
            List<Entity> lResult = _lSelection.Cast<Entity>().ToList();
            lResult.AddRange(CustomLib3D.Offset(_lSelection, _bInvertNormals ? -SheetThickness : SheetThickness));
            return lResult;
        }

        internal void SetEditFoldLocation(bool bEnable)
        {
            _OneSideEditFoldChanged?.Invoke(new IntEventArgs(0));
        }

        internal void EditFold(bool bCreate)
        {
            _OneSideEditFoldChanged?.Invoke(new IntEventArgs(0));
        }
    }
}
