/*
 * Models a stock sheet. SheetGeometry extends part geometry with a placement and hole lists that
 * are created on first use. It classifies its outline for storage as undefined, rectangular, or
 * rectangular with holes. A SheetHole places a SheetHoleModel, which pairs a hole contour with its
 * outer cuts. A SheetReference places a sheet model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CAMData.CAMGeometry;
using CAMData.Geometry.Classes;

namespace CAMData.Data.Model.Sheet
{
    public class SheetGeometry : PartGeometry
    {
        /// <summary>
        /// Both lists stay null until the first Add call, so HoleModels and Holes return null, not
        /// an empty list, before then.
        /// </summary>
        private List<SheetHoleModel> allSHM = null; //hole models
        private List<SheetHole> allSH = null; //holes
        /// <summary>
        /// The default placement is the identity: no translation, unit scale and no rotation.
        /// </summary>
        public NCPosition Orientation { get; set; } = new NCPosition () {Tx = 0.00, Ty = 0.00, Sx = 1.00, Sy = 1.00, Angle = 0.00 };

        public IReadOnlyList<SheetHoleModel> HoleModels => allSHM;
        public void AddHoleModel(SheetHoleModel shModel)
        {
            if (allSHM == null) allSHM = new List<SheetHoleModel>();
            allSHM.Add(shModel);
        }
        public IReadOnlyList<SheetHole> Holes => allSH;
        public void AddHole(SheetHole sHole)
        {
            if (allSH == null) allSH = new List<SheetHole>();
            allSH.Add(sHole);
        }

        /// <summary>
        /// Treats External as a rectangle when it has exactly four line curves whose diagonals are
        /// equal and share a midpoint, within 0.01. The diagonals are built from the ends of curves
        /// 0 and 2. For example, curve 0 from (0,0) to (10,0) and curve 2 from (10,5) to (0,5) give
        /// two diagonals of length √125 that both meet at (5,2.5).
        /// </summary>
        private bool IsRectangular()
        {
            bool bRes = false;
            if (External == null) return bRes;
            if (External.CurveList.Count != 4) return bRes;
            if (External.CurveList.Any(x => !(x is devDept.Eyeshot.Entities.Line))) return bRes;
            //check diagonals
            var points = new devDept.Geometry.Point3D[4];
            points[0] = External.CurveList[0].StartPoint;
            points[1] = External.CurveList[0].EndPoint;
            points[2] = External.CurveList[2].StartPoint;
            points[3] = External.CurveList[2].EndPoint;
            // check equality
            if (Math.Abs(points[0].DistanceTo(points[2]) - points[1].DistanceTo(points[3])) >= 0.01) return bRes;
            // check midpoints. They must be equal
            if ((0.5 * (points[0] + points[2])).DistanceTo(0.5 * (points[1] + points[3])) < 0.01) bRes = true;
            return bRes;
        }
        /// <summary>
        /// Returns 0 for undefined, 1 for a rectangle, and 2 for a rectangle with holes. A sheet
        /// that is not rectangular stays 0 even when it has holes.
        /// </summary>
        public byte GetDBShape()
        {
            byte iShape = 0; // Undefined
            if (External != null && IsRectangular())
                iShape = 1; // Rectangular
            if (iShape == 1) // optimize query: if not Undefined or Rectangular, skip query for DBHoles
            {
                if (Holes != null && Holes.Count > 0) iShape = 2; //Has holes
            }
            return iShape;
        }
        /// <summary>
        /// Returns true once at least one hole has been added. While the list is still null, it
        /// returns false.
        /// </summary>
        public bool GetDBHoles()
        {
            if (Holes != null && Holes.Count > 0) return true;
            return false;
        }
    }


    public class SheetReference
    {
        public TSheet Model { get; set; }
        public NCPosition Position { get; set; }
    }

    public class SheetHole
    {
        public SheetHoleModel HoleModel { get; set; }
        public NCPosition Position { get; set; }
        public double Pitch { get; set; }
        /// <summary>
        /// Heads starts at 1, not 0.
        /// </summary>
        public double Heads { get; set; } = 1.00;
    }
    public class SheetHoleModel
    {
        /// <summary>
        /// This list is null until the first AddOuterCut call, so OuterCuts returns null before
        /// then.
        /// </summary>
        private List<NCContour> outerCuts = null;
        public NCContour    Hole { get; set; }
        public IReadOnlyList<NCContour> OuterCuts => outerCuts;
        public void AddOuterCut(NCContour cut)
        {
            if (outerCuts == null) outerCuts = new List<NCContour>();
            outerCuts.Add(cut);
        }
    }
}
