using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Welding mode of the object selection: the welding sizes typed in the panel go to
    /// WeldingSettings, from which each weld made here takes them; a weld is made between two
    /// faces picked (manual) or between all the faces of the parts that meet (semi-automatic),
    /// kept in AIManager and drawn on the welding layer.
    /// </summary>
    public class WeldingMode
    {
        public static event DoubleEventHandler _WeldingMode_WeldingThicknessChanged;
        public static event DoubleEventHandler _WeldingMode_WeldingLengthChanged;
        public static event DoubleEventHandler _WeldingMode_WeldingSpacingChanged;
        public static event StringEventHandler _WeldingMode_UserInfoChanged;

        private readonly Model _viewport;
        private readonly Dictionary<string, Brep> _dSolids = new Dictionary<string, Brep>();
        private WeldingCreationType _eCreationType = WeldingCreationType.MANUAL;
        private WeldingfaceSelection _firstFace;

        public WeldingMode(Model viewport)
        {
            _viewport = viewport;
            ViewportManager.AddWeldingLayer(_viewport);
            _WeldingMode_WeldingThicknessChanged?.Invoke(new DoubleEventArgs(WeldingSettings._dWeldingThickness));
            _WeldingMode_WeldingLengthChanged?.Invoke(new DoubleEventArgs(WeldingSettings._dWeldingLength));
            _WeldingMode_WeldingSpacingChanged?.Invoke(new DoubleEventArgs(WeldingSettings._dWeldingSpacing));
        }

        public void SetWeldingThicknessFromGUI(double dValue)
        {
            WeldingSettings._dWeldingThickness = dValue;
        }

        public void SetWeldingLengthFromGUI(double dValue)
        {
            WeldingSettings._dWeldingLength = dValue;
        }

        public void SetWeldingSpacingFromGUI(double dValue)
        {
            WeldingSettings._dWeldingSpacing = dValue;
        }

        public void SetCreationType(WeldingCreationType eCreationType)
        {
            _eCreationType = eCreationType;
            _firstFace = null;
        }

        /// <summary>
        /// Manual creation: the face iFace of the part placed by parent is picked; the second face
        /// picked is welded to the first. Returns true when a weld was made.
        /// </summary>
        internal bool SelectFace(BlockReference parent, int iFace)
        {
            Brep solid = GetSolid(parent.BlockName);
            if (solid == null || iFace < 0 || iFace >= solid.Faces.Length)
                return false;
            WeldingfaceSelection face = new WeldingfaceSelection(solid, parent, iFace);
            if (_firstFace == null || _firstFace._parent == parent)
            {
                _firstFace = face;
                return false;
            }
            bool bCreated = CreateWelding(_firstFace, face);
            _firstFace = null;
            WeldingChanged();
            return bCreated;
        }

        /// <summary>
        /// Semi-automatic creation: every pair of faces of two different parts of the tree that
        /// meet along a seam is welded (the welds already known are kept once).
        /// </summary>
        public void ProcessSemiAuto()
        {
            List<BlockReference> lParts = new List<BlockReference>();
            AddParts(ObjectSelection.Root, lParts);
            for (int i = 0; i < lParts.Count; i++)
            {
                for (int j = i + 1; j < lParts.Count; j++)
                {
                    Brep solid1 = GetSolid(lParts[i].BlockName), solid2 = GetSolid(lParts[j].BlockName);
                    if (solid1 == null || solid2 == null)
                        continue;
                    for (int iFace1 = 0; iFace1 < solid1.Faces.Length; iFace1++)
                    {
                        for (int iFace2 = 0; iFace2 < solid2.Faces.Length; iFace2++)
                            CreateWelding(new WeldingfaceSelection(solid1, lParts[i], iFace1), new WeldingfaceSelection(solid2, lParts[j], iFace2));
                    }
                }
            }
            WeldingChanged();
        }

        private static void AddParts(TreeItem item, List<BlockReference> lParts)
        {
            if (item == null)
                return;
            foreach (TreeItem child in item.Items)
                AddParts(child, lParts);
            if (item.Items.Count == 0 && item.Entity is BlockReference)
                lParts.Add((BlockReference)item.Entity);
        }

        /// <summary>
        /// The solid of a part: the Brep its block holds, else the one 001 builds from copies of its
        /// faces (building it changes them, and the faces stay the part's).
        /// </summary>
        private Brep GetSolid(string sBlockName)
        {
            Brep solid;
            if (!_dSolids.TryGetValue(sBlockName, out solid))
            {
                List<Entity> lEntities = ObjectSelection.GetEntities(sBlockName);
                solid = lEntities.OfType<Brep>().FirstOrDefault() ?? (lEntities.OfType<Surface>().Any() ? new CustomSolid3D(lEntities.Select(entity => (Entity)entity.Clone()).ToList(), _viewport).CreateBrep() : null);
                _dSolids[sBlockName] = solid;
            }
            return solid;
        }

        /// <summary>
        /// A weld between the two faces with the sizes of the panel, kept when the faces meet along
        /// a seam between two planes that are not parallel and the same weld is not known yet.
        /// </summary>
        private bool CreateWelding(WeldingfaceSelection face1, WeldingfaceSelection face2)
        {
            string sBase1 = StringProcess.GetBase(face1._parent.BlockName), sBase2 = StringProcess.GetBase(face2._parent.BlockName);
            if (!AIManager.Contains(sBase1))
                AIManager.Add(sBase1);
            if (!AIManager.Contains(sBase2))
                AIManager.Add(sBase2);
            WeldingObjectsPair pair = new WeldingObjectsPair(face1, face2, _viewport, _eCreationType);
            if (pair.WeldingParts.Count == 0)
                return false;
            WeldingObjectsPair duplicate;
            if (AIManager.AddWelding(pair, out duplicate) != 0)
                return false;
            foreach (Brep welding in pair.WeldingParts)
                ViewportManager.AddToViewport(welding, pair.GetWeldingBlockName(), _viewport);
            return true;
        }

        private void WeldingChanged()
        {
            if (ObjectSelection._PartDetection != null)
                ObjectSelection._PartDetection.UpdateWelding(_viewport);
            _WeldingMode_UserInfoChanged?.Invoke(new StringEventArgs(ZalnoBex.LocalizationResources.PD_Weld + " " + AIManager.Welding.Count));
            _viewport.Invalidate();
        }
    }
}
