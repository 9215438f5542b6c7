namespace UnfoldFileFormat
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using devDept.Geometry;

    /// <summary> The measures kept for the extruded objects of the design, one per object.
    /// </summary>
    public static class MeasureChangeList
    {
        /// <summary> Kept measures.</summary>
        private static List<MeasureChange> _lMeasures = new List<MeasureChange>();

        /// <summary> Measure kept for the extruded object of that name, or null.</summary>
        /// <param name="sExtrudeObjName">Name of the extruded object.</param>
        public static MeasureChange GetMeasureByExtrudeObjName(string sExtrudeObjName)
        {
            return _lMeasures.FirstOrDefault(m => m._sExtrudeObjName == sExtrudeObjName);
        }

        /// <summary> Measure of the extruded object as it stands now.</summary>
        /// <param name="obj">Extruded object.</param>
        /// <param name="bUseMeasureType">True to take iMeasureType as the kind of measure, else the object's end face setting.</param>
        /// <param name="iMeasureType">Kind of measure.</param>
        public static MeasureChange ComputeMeasureChange(ProcSurfaceObject obj, bool bUseMeasureType, int iMeasureType)
        {
            MeasureChange mc = new MeasureChange();
            mc._sExtrudeObjName = obj.ObjectName;
            mc._iMeasureType = bUseMeasureType ? iMeasureType : obj.Cota_endFace1;
            mc._pFoldingStartP2 = obj.OrigEdgeP2.Clone() as Point3D;
            mc._pExtrudedEndEpure = obj.Direction == null ? obj.OrigEdgeP1.Clone() as Point3D : obj.OrigEdgeP1 + obj.Direction;

            int iFold = obj.ParentBlockName == null ? -1 : ProcSurfaceObjectList.getProcSurfObjIndex(obj.ParentBlockName);
            if (iFold > -1 && ProcSurfaceObjectList.ProcSurfObj[iFold].FoldingObject)
            {
                ProcSurfaceObject fold = ProcSurfaceObjectList.ProcSurfObj[iFold];
                mc._bInteriorParent = fold.IsInteriorParentOriented();
                bool bExteriorMeasure = mc._iMeasureType == 8 || mc._iMeasureType == 9 || mc._iMeasureType == 14
                    || mc._iMeasureType == 17 || mc._iMeasureType == 19;
                Segment3D sFolding = new Segment3D(fold.OrigEdgeP1, fold.OrigEdgeP2);
                Vector3D vParentDepth = fold.ParentBlockName == null ? null : ProcSurfaceObjectList.getProcSurfObjDepthDirection(fold.ParentBlockName);
                if (vParentDepth == null)
                    vParentDepth = fold.DepthDirection;
                Point3D pOut;
                Vector3D vOut;
                mc._pFoldingStartEpure = bExteriorMeasure
                    ? MathUtils.ComputeEpureEXT(sFolding, fold.Angle * Math.PI / 180, fold.Radius, vParentDepth, out pOut, out vOut)
                    : MathUtils.ComputeEpureINT(sFolding, fold.Angle * Math.PI / 180, fold.Radius, vParentDepth, out pOut, out vOut);
            }
            else
            {
                mc._pFoldingStartEpure = obj.OrigEdgeP1.Clone() as Point3D;
            }
            return mc;
        }

        /// <summary> Computes the measure of the extruded object again and keeps it in place of the old one.</summary>
        /// <param name="obj">Extruded object.</param>
        /// <param name="bUseMeasureType">True to take iMeasureType as the kind of measure.</param>
        /// <param name="iMeasureType">Kind of measure.</param>
        public static void UpdateMeasureChange(ProcSurfaceObject obj, bool bUseMeasureType, int iMeasureType = 0)
        {
            MeasureChange old = GetMeasureByExtrudeObjName(obj.ObjectName);
            if (!bUseMeasureType && old != null)
            {
                bUseMeasureType = true;
                iMeasureType = old._iMeasureType;
            }
            MeasureChange mc = ComputeMeasureChange(obj, bUseMeasureType, iMeasureType);
            if (old != null)
                _lMeasures[_lMeasures.IndexOf(old)] = mc;
            else
                _lMeasures.Add(mc);
        }
    }
}
