/*
 * Static helpers over the class's shared object list and viewport. They load a DXF outline into
 * oriented outer and inner contours, work out how a cylindrical fold splits into flat parts, draw
 * debug geometry and compare two objects. GetSplitNbParts, GetBorder, GetUnFoldedLengthTheo and
 * GetBorderOLD each find the selected object by name, its parent through ParentBlockName and a
 * parallel child through GetFirstParallelChild, then count half gaps from those neighbours'
 * visibility. Lookups run on ProcSurfObj by index and name, so list order matters, and LoadDXFOLD
 * and the Display methods share singleViewportLayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Drawing;
using System.Xml.Serialization;
using devDept.Eyeshot.Translators;
using DraleRix;
using ACADColorMgr;
using UnfoldSettings;
using UnfoldFileFormat;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObjectList
    {

        private static int FILE_VERSION = 100;


        /// <summary>
        /// Reads a DXF drawing and shifts it so its bounding-box minimum corner sits at the origin.
        /// It then splits the curves whose color name is not Black into one outer contour and a
        /// list of closed inner contours. The outer one is turned counterclockwise and the inner
        /// ones clockwise, each judged on a plane through the curve's start point with normal
        /// opposite to vObjectDepthDirection. If the outer candidate is not closed, both outputs
        /// are null.
        /// </summary>
        public static void LoadDXFOLD(string NomDXF, Vector3D vObjectDepthDirection, out ICurve extContour,out List<ICurve> intContour)
        {
            

            // Always false here, so the bounding-box pass below always runs and the shift applied
            // later is the drawing's minimum corner.
            bool isRunPRG = false;

            // Instances
            var r = new ReadAutodesk(NomDXF, null, false, true);

            // Loads the file
            ViewportManager.StartWork(singleViewportLayout, r);

            // Added to differentiate internal contour
            bool bIntContour = false;

            // Added to compute old block coordinates
            double dCurrentMinBBoxX = 0, dCurrentMinBBoxY = 0;
            // Matched against Color.Name, so only a color whose name is exactly "Black" counts. A
            // black built from ARGB values has a hex name and does not match.
            string sInternalContourColor = "Black";

            // Points of every supported entity, used only to find the drawing's bounding
            // rectangle.
            List<Point2D> ptDxf = new List<Point2D>();
            List<Point2D> ptDxfNoInternalContour = new List<Point2D>();

            // Whole-curve candidates (non-Black circles, linear paths and composite curves), later
            // joined by the chains built from loose lines and arcs.
            List<ICurve> listCurve = new List<ICurve>();
            List<ICurve> listCurveNoInternalContour = new List<ICurve>();
            // Non-Black lines and arcs, which are single pieces and must be chained before they
            // can form a contour.
            List<ICurve> listcurveOrder = new List<ICurve>();
            List<ICurve> listcurveOrderInternalLine = new List<ICurve>();

            if (!isRunPRG)
            {
                // Get max Diameter, if Circle
                double dCircleDiameter = 0.0;

                // First pass gathers points from clones. Curved types are regenerated with a 0.1
                // tolerance so their Vertices follow the curve and widen the box correctly, while
                // a line adds only its two ends.
                foreach (Entity value in r.Entities)
                {
                    // Entity type
                    string sEntityType = value.GetType().Name;

                    // Dispatch is on the runtime class name, so only these exact names are
                    // handled; any other entity type falls to default and is ignored in both
                    // passes.
                    switch (sEntityType)
                    {
                        case "Circle":
                            Circle myCircle = value.Clone() as Circle;
                            dCircleDiameter = Math.Max(dCircleDiameter, myCircle.Diameter);
                            myCircle.Regen(0.1);
                            ptDxf.AddRange(myCircle.Vertices);
                            break;

                        case "Line":
                            Line myLine = value.Clone() as Line;
                            ptDxf.Add(myLine.StartPoint);
                            ptDxf.Add(myLine.EndPoint);
                            break;

                        case "Arc":
                            Arc myArc = value.Clone() as Arc;

                            myArc.Regen(0.1);
                            ptDxf.AddRange(myArc.Vertices);

                            break;

                        case "LinearPath":
                            LinearPath myLP = value.Clone() as LinearPath;

                            myLP.Regen(0.1);
                            ptDxf.AddRange(myLP.Vertices);

                            break;

                        case "CompositeCurve":
                            CompositeCurve myCC = value.Clone() as CompositeCurve;

                            myCC.Regen(0.1);
                            ptDxf.AddRange(myCC.Vertices);
                            break;

                        default:
                            break;
                    }
                }

                Point2D minPoint, maxPoint;
                // Example: line ends (5,3) and (40,12) plus a circle spanning x 20..30 and y -2..8
                // give a minimum of (5,-2), which becomes the shift below.
                Utility.BoundingRect(ptDxf, out minPoint, out maxPoint);

                // OLD DXF COORDINATES
                double dMinX = minPoint.X, dMaxX = maxPoint.X, dMinY = minPoint.Y, dMaxY = maxPoint.Y;

                // Old DXF coordinates
                dCurrentMinBBoxX = dMinX;
                dCurrentMinBBoxY = dMinY;
            }

            foreach (Entity value in r.Entities)
            {
                // The loaded entity itself is moved before it is cloned, so every clone and every
                // returned curve is in shifted coordinates with the box corner at (0,0).
                value.Translate(-dCurrentMinBBoxX, -dCurrentMinBBoxY, 0);

                // Entity type
                string sEntityType = value.GetType().Name;

                switch (sEntityType)
                {
                    case "Circle":
                        Circle myCircle = value.Clone() as Circle;

                        var circleColor = myCircle.Color;

                        // A non-Black circle is already a closed loop, so it goes straight into
                        // the candidate list.
                        if (!circleColor.Name.Equals(sInternalContourColor))
                        {
                            listCurve.Add(myCircle);

                            value.Regen(0.1);
                            myCircle.Regen(0.1);

                            ptDxfNoInternalContour.AddRange(myCircle.Vertices);
                        }
                        else
                        {
                            listCurveNoInternalContour.Add(myCircle);
                        }

                        break;

                    case "Line":
                        Line myLine = value.Clone() as Line;

                        var lineColor = myLine.Color;

                        // Lines and arcs are kept apart because a single segment cannot be a
                        // contour. bIntContour records that at least one non-Black piece exists to
                        // be chained.
                        if (lineColor.Name.Equals(sInternalContourColor))
                        {
                            listcurveOrderInternalLine.Add(myLine);
                        }
                        else
                        {
                            listcurveOrder.Add(myLine);

                            bIntContour = true;

                            value.Regen(0.1);

                            ptDxfNoInternalContour.Add(myLine.StartPoint);
                            ptDxfNoInternalContour.Add(myLine.EndPoint);
                        }
                        break;

                    case "Arc":
                        Arc myArc = value.Clone() as Arc;

                        var arcColor = myArc.Color;

                        if (arcColor.Name.Equals(sInternalContourColor))
                        {
                            listcurveOrderInternalLine.Add(myArc);
                        }
                        else
                        {
                            listcurveOrder.Add(myArc);
                            bIntContour = true;

                            value.Regen(0.1);
                            myArc.Regen(0.1);

                            ptDxfNoInternalContour.AddRange(myArc.Vertices);
                        }

                        break;

                    // Linear paths and composite curves are handled like circles: the non-Black
                    // ones enter listCurve as whole candidates.
                    case "LinearPath":
                        LinearPath myLP = value.Clone() as LinearPath;

                        var lpColor = myLP.Color;
                        if (lpColor.Name.Equals(sInternalContourColor))
                        {
                            listCurveNoInternalContour.Add(myLP);

                        }
                        else
                        {
                            listCurve.Add(myLP);

                            value.Regen(0.1);
                            myLP.Regen(0.1);

                            ptDxfNoInternalContour.AddRange(myLP.Vertices);
                        }
                        break;

                    case "CompositeCurve":
                        CompositeCurve myCC = value.Clone() as CompositeCurve;

                        var ccColor = myCC.Color;

                        if (ccColor.Name.Equals(sInternalContourColor))
                        {
                            listCurveNoInternalContour.Add(myCC);
                        }
                        else
                        {
                            listCurve.Add(myCC);

                            value.Regen(0.1);
                            myCC.Regen(0.1);

                            ptDxfNoInternalContour.AddRange(myCC.Vertices);
                        }
                        break;

                    default:

                        break;
                }
            }

            {
                // GetConnectedCurves joins the loose lines and arcs into connected chains with a
                // 0.1 tolerance. Each chain becomes one more candidate beside the whole curves.
                if (bIntContour)
                {
                    ICurve[] orderCurves = listcurveOrder.ToArray().GetConnectedCurves(0.1);
                    listCurve.AddRange(orderCurves);
                }

                // GetOuterIndex picks the candidate that bounds the others, with a 0.1 tolerance.
                // Only that curve is tested for closure here.
                int extContIdx = listCurve.ToArray().GetOuterIndex(0.1);

                if (CustomLib2D.IsClosedCurve(listCurve[extContIdx]) == true)
                {

                    extContour = listCurve.ElementAt(extContIdx);

                    // Orientation is judged relative to a plane through the contour start whose
                    // normal is opposite the depth direction.
                    Plane localPlane = new Plane(extContour.StartPoint, -1.0 * vObjectDepthDirection);

                    bool isClockWise = MathUtils.IsPlanarCurveOrientedClockwise(extContour, localPlane);//isClockWise

                    // Reversing a clockwise result leaves the outer loop counterclockwise on that
                    // plane.
                    if (isClockWise)
                    {
                        extContour.Reverse();
                    }
                }
                else
                {
                    // An open outer candidate aborts the whole load. Both out parameters must be
                    // assigned before returning, so intContour is set to null too.
                    extContour = null;
                    intContour = null;
                    return;
                }
                
                // The outer curve is removed by index so the loop below sees only the remaining
                // candidates.
                listCurve.RemoveAt(extContIdx);

                {
                    // Built fresh on each successful call. It stays empty when no closed candidate
                    // remains besides the outer one.
                    intContour = new List<ICurve>();

                    foreach (ICurve c in listCurve)
                    {
                        // Open leftovers are dropped silently; only closed curves become inner
                        // contours, each oriented so holes run opposite to the outer loop.
                        if (CustomLib2D.IsClosedCurve(c) == true)
                        {
                            // Reverse orientation
                            if (!MathUtils.IsPlanarCurveOrientedClockwise(c, new Plane(c.StartPoint, -1.0 * vObjectDepthDirection)))
                                c.Reverse();
                            intContour.Add(c);
                        }
                    }
                }

            }
        }


        #region Message Controller
        /// <summary>
        /// With more than one object, returns the smallest Radius among objects whose FoldingObject
        /// is true, starting from 1,000,000, so with no folding object the result is 1,000,000.
        /// Example: folding radii 4 and 2.5 plus a non-folding 1 give 2.5. With zero or one object
        /// it returns the interior radius from the current settings instead.
        /// </summary>
        public static void GetMinRadius(out double dMinRadius)
        {
            
        int iNb = ProcSurfObj.Count();
            if (iNb > 1)
            {
                dMinRadius = 1000000;
                

                foreach (ProcSurfaceObject obj in procSurfObj)
                {
                    if (obj.FoldingObject == true)
                    {
                        if (obj.Radius < dMinRadius)
                        {
                            dMinRadius = obj.Radius;
                        }
                    }
                }
            }
            else
            {
                dMinRadius = SettingsManager._settings.dInteriorRadius;
            }
        }

        /// <summary>
        /// With bFoldingPart true, the reference object is the one right after iCurrentObject, or
        /// none when iCurrentObject is last; with false, it is iCurrentObject itself. The whole
        /// list is then scanned from index 0 for objects whose ParentBlockName equals the
        /// reference's ObjectName. The first whose original edge direction is parallel to the
        /// reference's within UserMode._dTolerance is returned. Returns -1 for an out-of-range
        /// index, a nameless reference or no qualifying child.
        /// </summary>
        public static int GetFirstParallelChild(int iCurrentObject, bool bFoldingPart)
        {
            int iChild = bFoldingPart ? ((iCurrentObject + 1) < ProcSurfObj.Count() ? iCurrentObject + 1 : -1) : iCurrentObject /*Panneau Lopin*/;

            if (iChild > -1 && iChild < ProcSurfaceObjectList.ProcSurfObj.Count())
            {
                ProcSurfaceObject objCurrentFolding = ProcSurfaceObjectList.ProcSurfObj[iChild], objCurrentSelection = null;

                string sOldName = objCurrentFolding.ObjectName;
                if (sOldName != null)
                {

                    for (int i = 0; i < ProcSurfaceObjectList.ProcSurfObj.Count(); ++i)
                    {
                        ProcSurfaceObject iObj = ProcSurfaceObjectList.ProcSurfObj[i];
                        if (iObj.ParentBlockName == sOldName)
                        {
                            objCurrentSelection = iObj;
                            Vector3D oldDir11 = new Vector3D(objCurrentFolding.OrigEdgeP1, objCurrentFolding.OrigEdgeP2);
                            Vector3D newDir22 = new Vector3D(objCurrentSelection.OrigEdgeP1, objCurrentSelection.OrigEdgeP2);

                            // Both directions are normalized so the parallel test compares
                            // direction only, not edge length.
                            oldDir11.Normalize();
                            newDir22.Normalize();

                            if (Vector3D.AreParallel(oldDir11, newDir22, UserMode._dTolerance))
                            {
                                return i;
                            }
                        }
                    }
                }
            }


            return -1;
        }

        /// <summary>
        /// Returns the names of an object and its descendants, in list order, found in one forward
        /// pass from the object's index. An entry is added when its ParentBlockName is already in
        /// the result, so a child placed before its parent is missed. For a non-folding object with
        /// a parent, the parent name comes first, which also pulls in later siblings. Example: [P,
        /// A (parent P, non-folding), B (parent P), C (parent B)] with "A" gives [P, A, B, C]. An
        /// unknown name gives an empty list.
        /// </summary>
        public static List<string> GetFamily(string sCurrentObjectName)
        {
            List<string> lFamily = new List<string>();
            int iObjectIndex = getProcSurfObjIndex(sCurrentObjectName);
            if (iObjectIndex > -1)
            {
                if (procSurfObj[iObjectIndex].FoldingObject == false && procSurfObj[iObjectIndex].ParentBlockName != null)
                    lFamily.Add(procSurfObj[iObjectIndex].ParentBlockName);

                lFamily.Add(sCurrentObjectName);

                for (int i = iObjectIndex + 1; i < procSurfObj.Count; i++)
                {
                    if ((lFamily.Contains(procSurfObj[i].ParentBlockName) == true))
                        lFamily.Add(procSurfObj[i].ObjectName);
                }
            }
            return lFamily;
        }

        /// <summary>
        /// Returns the largest MathUtils.GetMinBorder value over the folding objects, or -1 when
        /// there are none. Each object is looked up again by its name, so the entry used is the
        /// first one with that name. A value exactly equal to 10,000,000 is never taken as the
        /// maximum.
        /// </summary>
        public static double GetMaxBordMini()
        {
            double dMax = -1, dCurMinDist = 10000000, dDist;
            foreach (ProcSurfaceObject procObj in procSurfObj)
            {
                if (procObj.FoldingObject == true)
                {

                    dDist = dCurMinDist;
                    int iObjectIndex = getProcSurfObjIndex(procObj.ObjectName);

                    ProcSurfaceObject myObj = ProcSurfObj[iObjectIndex];

                    dDist = MathUtils.GetMinBorder(myObj);

                    if ((dDist > dMax) && dDist != dCurMinDist)
                    {
                        dMax = dDist;
                    }
                }
            }
            return dMax;
        }

        /// <summary>
        /// Counts how many flat parts a folding object's cylindrical span splits into, when each
        /// part must be at least dMinBorder long and each gap between parts is bent at radius
        /// dRadius. Returns 0 for an unknown name, a non-positive radius or border, a missing
        /// parent or no parallel child. Otherwise it returns at least 1, unless the formula goes
        /// negative, which is returned as it is.
        /// </summary>
        public static int GetSplitNbParts(string sSelectedFoldName, double dRadius, double dMinBorder)
        {
            int iNbFolds = 0;
            int iObjectIndex = getProcSurfObjIndex(sSelectedFoldName);
            if (iObjectIndex > -1 && dRadius > 0.0 && dMinBorder > 0.0)
            {
                // Works on a copy built from the stored entry; the list itself is only read.
                ProcSurfaceObject currentObj = new ProcSurfaceObject(ProcSurfObj[iObjectIndex]);

                int iCurrentProximity = getProcSurfObjIndex(currentObj.ParentBlockName);

                if (iCurrentProximity < 0)
                {
                    return iNbFolds;
                }

                ProcSurfaceObject proximObj = ProcSurfObj[iCurrentProximity];

                // With false, the reference is the object itself, so this finds its first child
                // whose original edge is parallel to its own.
                int iChild = GetFirstParallelChild(iObjectIndex, false); //false

                if (iChild < 0 || iChild >= ProcSurfObj.Count())
                    return iNbFolds;
                else
                {
                    //Vérification + change bord to child

                    bool bChild = ProcSurfObj[iChild].IsUnVisible() == false && ProcSurfObj[iChild].FoldingObject == false;
                    bool isProximUnvisible = proximObj.IsUnVisible();
                    // Square / Cylindrical shape (Radius)
                    double dRadAngle = currentObj.GetCylindricalRadAngle();

                    // First estimate: arc length at the object's own radius divided by the minimum
                    // border, rounded down, with no room left for gaps.
                    int iIntCutLines = (int)Math.Floor((dRadAngle * currentObj.Radius) / dMinBorder);

                

                    if (iIntCutLines > 0)
                    {
                        // Angle globale / Nbre de decoupes on récupère l'angle d'une seule decoupe
                        double dAngleLocal = dRadAngle / iIntCutLines;

                        // Gaps between parts: n-1 full ones, plus half a gap for a visible parent
                        // and half for a visible non-folding child.
                        double dNbVides = (iIntCutLines - 1);

                        if (!isProximUnvisible)
                            dNbVides += 0.5;

                        if (bChild)
                            dNbVides += 0.5;

                        // Idem que getUnfoldedLength avec un nombre entier
                        double dUnfoldLength = dNbVides * dAngleLocal * dRadius;

                        // Second estimate subtracts the arc used by the gaps, bent at dRadius,
                        // then divides by the minimum border again. Example: Radius 10 and angle
                        // π/2 (arc 15.708) with dMinBorder 3 give 5 cuts and a local angle of
                        // 0.31416. Gaps are 4+0.5+0.5 = 5, which use 3.1416 at dRadius 2.
                        // (15.708-3.1416)/3 = 4.19, so 4 parts.
                        iNbFolds = (int)Math.Floor((dRadAngle * currentObj.Radius - dUnfoldLength) / dMinBorder);

                    }
                    // Also covers a first estimate of 0, since iNbFolds then keeps its initial
                    // value.
                    if (iNbFolds == 0)
                    {
                        // No need for fold if bounds are minimal
                        iNbFolds = 1;
                    }
                }
            }
            return iNbFolds;
        }

        /// <summary> 
        /// Compute the gap created for each fold feature of a cylinder of radius dRadius, form the bending line of selected curve.
        /// </summary> 
        public static double GetBorder(string sSelectedFoldName, double dRadius, int iNbFolds)
        {
            double dOveralBorder = 0;
            int iObjectIndex = getProcSurfObjIndex(sSelectedFoldName);
            if (iObjectIndex > -1 && dRadius > 0.0 && iNbFolds > 0)
            {
                //RechercherObj
                ProcSurfaceObject currentObj = new ProcSurfaceObject(ProcSurfObj[iObjectIndex]);


                int iCurrentProximity = getProcSurfObjIndex(currentObj.ParentBlockName);

                if (iCurrentProximity < 0)
                {
                    // When the parent or the parallel child is missing, the early exits return
                    // iNbFolds itself rather than a border length.
                    return iNbFolds;
                }

                ProcSurfaceObject proximObj = ProcSurfObj[iCurrentProximity];

                int iChild = GetFirstParallelChild(iObjectIndex, false);

                if (iChild < 0 || iChild >= ProcSurfObj.Count())
                    return iNbFolds;
                else
                {
                    //Vérification + change bord to child

                    bool bChild = ProcSurfObj[iChild].IsUnVisible() == false && ProcSurfObj[iChild].FoldingObject == false;
                    bool isProximUnvisible = proximObj.IsUnVisible();
                    // Square / Cylindrical shape (Radius)
                    double dRadAngle = currentObj.GetCylindricalRadAngle();


                    // Each of the iNbFolds parts spans an equal share of the total angle.
                    int iIntCutLines = iNbFolds;

                    // Angle globale / Nbre de decoupes on récupère l'angle d'une seule decoupe
                    double dAngleLocal = dRadAngle / iIntCutLines;

                    double dNbVides = (iIntCutLines - 1);

                    if (!isProximUnvisible)
                        dNbVides += 0.5;

                    if (bChild)
                        dNbVides += 0.5;

                    // The border is the chord of one part's angle on the object's radius, minus
                    // 2·dRadius·tan(θ/2), the tangent lengths of a bend of radius dRadius through
                    // θ. Example: Radius 10, angle π/2 and 5 parts give θ 0.31416 and a chord of
                    // 3.1287. With dRadius 2 the tangent term is 0.6335, so the border is 2.50
                    // after rounding to two decimals.
                    double dFullLenght = 2 * currentObj.Radius * Math.Sin(dAngleLocal / 2.0);
                    double dTruncLenght = 2 * dRadius * Math.Tan(dAngleLocal / 2.0);


                    dOveralBorder = Math.Round(dFullLenght - dTruncLenght, 2);

                }
            }
            return dOveralBorder;


        }

        /// <summary>
        /// Theoretical flat length. Each part adds its chord at the object's radius, and each gap
        /// adds the arc of a bend of radius dRadius through one part's angle, minus that bend's
        /// tangent lengths 2·dRadius·tan(θ/2). Parameter checks and early returns match GetBorder,
        /// including returning iNbFolds when the parent or child is missing.
        /// </summary>
        public static double GetUnFoldedLengthTheo(string sSelectedFoldName, double dRadius, int iNbFolds)
        {
            double dOveralLength = 0;
            int iObjectIndex = getProcSurfObjIndex(sSelectedFoldName);
            if (iObjectIndex > -1 && dRadius > 0.0 && iNbFolds > 0)
            {
                //RechercherObj
                ProcSurfaceObject currentObj = new ProcSurfaceObject(ProcSurfObj[iObjectIndex]);

                int iCurrentProximity = getProcSurfObjIndex(currentObj.ParentBlockName);

                if (iCurrentProximity < 0)
                {
                    return iNbFolds;
                }

                ProcSurfaceObject proximObj = ProcSurfObj[iCurrentProximity];

                int iChild = GetFirstParallelChild(iObjectIndex, false);

                if (iChild < 0 || iChild >= ProcSurfObj.Count())
                    return iNbFolds;
                else
                {
                    //Vérification + change bord to child

                    bool bChild = ProcSurfObj[iChild].IsUnVisible() == false && ProcSurfObj[iChild].FoldingObject == false;
                    bool isProximUnvisible = proximObj.IsUnVisible();
                    // Square / Cylindrical shape (Radius)
                    double dRadAngle = currentObj.GetCylindricalRadAngle();


                    int iIntCutLines = iNbFolds;
                    // Angle globale / Nbre de decoupes on récupère l'angle d'une seule decoupe

                    double dAngleLocal = dRadAngle / iIntCutLines;

                    double dNbVides = (iIntCutLines - 1);

                    if (!isProximUnvisible)
                        dNbVides += 0.5;

                    if (bChild)
                        dNbVides += 0.5;


                    double dUnfoldLength = dAngleLocal * dRadius;

                    double dVirtualLength = 2 * currentObj.Radius * Math.Sin(dAngleLocal / 2.0);
                    double dRemoveLength = 2 * dRadius * Math.Tan(dAngleLocal / 2.0);

                    // With the GetBorder example numbers (5 parts, 5 gaps), 5 × 3.1287 = 15.643,
                    // plus 5 × (0.6283 - 0.6335) ≈ -0.026, gives about 15.62.
                    dOveralLength = (iIntCutLines * dVirtualLength) + (dNbVides * (dUnfoldLength - dRemoveLength));

                }
            }
            return dOveralLength;
        }

        /// <summary>
        /// Border per part found by subtraction instead of chords. The arc length at the object's
        /// radius, less the total gap arc bent at dRadius, is shared equally among iNbFolds parts
        /// and rounded to two decimals. Checks and early returns match GetBorder.
        /// </summary>
        public static double GetBorderOLD(string sSelectedFoldName, double dRadius, int iNbFolds)
        {
            double dOveralBorder = 0;
            int iObjectIndex = getProcSurfObjIndex(sSelectedFoldName);
            if (iObjectIndex > -1 && dRadius > 0.0 && iNbFolds > 0)
            {
                //RechercherObj
                ProcSurfaceObject currentObj = new ProcSurfaceObject(ProcSurfObj[iObjectIndex]);

                int iCurrentProximity = getProcSurfObjIndex(currentObj.ParentBlockName);

                if (iCurrentProximity < 0)
                {
                    return iNbFolds;
                }

                ProcSurfaceObject proximObj = ProcSurfObj[iCurrentProximity];

                int iChild = GetFirstParallelChild(iObjectIndex, false);

                if (iChild < 0 || iChild >= ProcSurfObj.Count())
                    return iNbFolds;
                else
                {
                    //Vérification + change bord to child

                    bool bChild = ProcSurfObj[iChild].IsUnVisible() == false && ProcSurfObj[iChild].FoldingObject == false;
                    bool isProximUnvisible = proximObj.IsUnVisible();
                    // Square / Cylindrical shape (Radius)
                    double dRadAngle = currentObj.GetCylindricalRadAngle();


                    int iIntCutLines = iNbFolds;
                    // Angle globale / Nbre de decoupes on récupère l'angle d'une seule decoupe
                    double dAngleLocal = dRadAngle / iIntCutLines;

                    double dNbVides = (iIntCutLines - 1);

                    if (!isProximUnvisible)
                        dNbVides += 0.5;

                    if (bChild)
                        dNbVides += 0.5;


                    // Idem que getUnfoldedLength avec un nombre entier
                    double dUnfoldLength = dNbVides * dAngleLocal * dRadius;


                    // Example: Radius 10, angle π/2, 5 parts, dRadius 2 and 5 gaps give (15.708 -
                    // 5 × 0.31416 × 2) / 5 = 2.51.
                    dOveralBorder = Math.Round((dRadAngle * currentObj.Radius - dUnfoldLength) / iIntCutLines, 2);

                }
            }
            return dOveralBorder;
        }

        #endregion

        #region Visu

        /// <summary>
        /// Debug marker: a sphere of radius 1 is built at the origin, moved to the point and added
        /// to the named layer in the given color. A null point draws nothing.
        /// </summary>
        public static void Display(Point3D point, string sLayerName, System.Drawing.Color myColor)
        {
            if (point != null)
            {
                Mesh s1 = Mesh.CreateSphere(1.0);

                s1.Translate(new Vector3D(Point3D.Origin, point));
                singleViewportLayout.Entities.Add(s1, sLayerName, myColor);
            }
        }

        /// <summary>
        /// Same marker with a sphere radius chosen by the caller.
        /// </summary>
        public static void Display(Point3D point, string sLayerName, System.Drawing.Color myColor, double dRadius)
        {
            if (point != null)
            {
                Mesh s1 = Mesh.CreateSphere(dRadius);

                s1.Translate(new Vector3D(Point3D.Origin, point));
                singleViewportLayout.Entities.Add(s1, sLayerName, myColor);

            }
        }

        /// <summary>
        /// Same marker, always placed on the layer named "main_layer".
        /// </summary>
        public static void Display(Point3D point, System.Drawing.Color myColor)
        {
            if (point != null)
            {
                Mesh s1 = Mesh.CreateSphere(1.0);

                s1.Translate(new Vector3D(Point3D.Origin, point));
                singleViewportLayout.Entities.Add(s1, "main_layer", myColor);
            }
        }

        public static void Display(Segment3D seg, string sLayerName, System.Drawing.Color myColor)
        {
            singleViewportLayout.Entities.Add(new Line(seg.P0, seg.P1), sLayerName, myColor);
        }

        /// <summary>
        /// The line's own color is set and its weight is taken from the sheet thickness before it
        /// is added.
        /// </summary>
        public static void Display(Segment3D seg, float sheetThickness, string sLayerName, System.Drawing.Color myColor)
        {
            Line myLine = new Line(seg.P0, seg.P1);
            myLine.Color = myColor;
            myLine.LineWeightMethod = colorMethodType.byLayer;
            myLine.LineWeight = sheetThickness;
            singleViewportLayout.Entities.Add(myLine, sLayerName, myColor);
        }

        /// <summary>
        /// Draws the outline P0, P1, P1+vDown, P0+vDown as four separate lines. It is a
        /// parallelogram, and a rectangle only when vDown is perpendicular to the segment.
        /// </summary>
        public static void DisplayRect(Segment3D seg, Vector3D vDown, string sLayerName, System.Drawing.Color myColor)
        {
            Point3D p3, p2;
            p3 = seg.P1 + vDown;
            p2 = seg.P0 + vDown;

            singleViewportLayout.Entities.Add(new Line(seg.P0, seg.P1), sLayerName, myColor);
            singleViewportLayout.Entities.Add(new Line(seg.P1, p3), sLayerName, myColor);
            singleViewportLayout.Entities.Add(new Line(p3, p2), sLayerName, myColor);
            singleViewportLayout.Entities.Add(new Line(p2, seg.P0), sLayerName, myColor);
        }

        /// <summary>
        /// The plane is shown as a planar entity of size 100 on "main_layer".
        /// </summary>
        public static void Display(devDept.Geometry.Plane plane, System.Drawing.Color myColor)
        {
            singleViewportLayout.Entities.Add(new PlanarEntity(plane, 100.0f), "main_layer", myColor);
        }

        #endregion

        //Methods

        /// <summary>
        /// Test if two procSurfaceObjects are similar. For identification purpose.
        /// </summary>
        public static bool AreSimilar(ProcSurfaceObject obj1, ProcSurfaceObject obj2)
        {
            bool isIdentical = false;

            double dTol = CustomLib3D._dTolerance;

            // The first gate passes when either the Direction lengths or the DepthDirection
            // lengths agree within tolerance; the vectors' orientations are not compared.
            if (Math.Abs(obj1.Direction.Length - obj2.Direction.Length) < dTol ||
                Math.Abs(obj1.DepthDirection.Length - obj2.DepthDirection.Length) < dTol)
            {
                // Inner contours are compared only by count. Outer edges must match one by one at
                // the same index, so the same outline starting at a different edge fails.
                if (obj1.ExtContourAdapt.Edges.Count == obj2.ExtContourAdapt.Edges.Count &&
                    obj1.IntContour.Count == obj2.IntContour.Count
                    )
                {
                    bool muLength = false;

                    for (int i = 0; i < obj1.ExtContourAdapt.Edges.Count; i++)
                    {
                        if (Math.Abs(obj1.ExtContourAdapt.Edges[i].Length() - obj2.ExtContourAdapt.Edges[i].Length()) > dTol)
                        {
                            muLength = true;
                            break;
                        }

                        // Edge types must also match, so a line and an arc of equal length count
                        // as different.
                        if (obj1.ExtContourAdapt.Edges[i].GetType() != obj2.ExtContourAdapt.Edges[i].GetType())
                        {
                            muLength = true;
                            break;
                        }
                    }


                    isIdentical = !muLength;


                }
            }

            return isIdentical;
        }

    }
}
