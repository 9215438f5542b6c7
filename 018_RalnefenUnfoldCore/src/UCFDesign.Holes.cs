using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LogitraceUnfoldCore;
using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Hole mode of the design: the face chosen in HoleCreate receives the holes built from the
    /// parameters the hole view models set (shape, sizes, position and copies).
    /// </summary>
    public partial class UCFDesign
    {
        private IModeTaskObserver _holeObserver;
        private string _sHoleObjectName;
        private double _dHoleViewAngle;
        private double _dHoleViewSignX = 1;
        private double _dHoleViewSignY = 1;

        /// <summary>
        /// Parameter values by name. The shape parameters arrive under several names (full
        /// refresh, shape view models, copy view models); they are kept under one.
        /// </summary>
        private readonly Dictionary<string, object> _dHoleParameters = new Dictionary<string, object>();

        private static readonly Dictionary<string, string> _dHoleParameterAliases = new Dictionary<string, string>()
        {
            { "DIAMETER1", "CreateDiameter" }, { "HoleType_OvalDiameter", "CreateDiameter" },
            { "DIAMETER2", "CreateWidth" }, { "HoleType_RectangleWidth", "CreateWidth" },
            { "DIAMETER3", "CreateHeight" }, { "HoleType_RectangleHeight", "CreateHeight" },
            { "HoleType_OvalLength", "CreateLength" },
            { "RADIUS", "CreateRadius" },
            { "ANGLE", "CreateHoleAngle" },
            { "SIDES", "CreateSides" },
            { "ORIENTATION_ANGLE", "CreateAngle" }, { "HoleType_OvalAngle", "CreateAngle" }, { "HoleType_RectangleAngle", "CreateAngle" },
        };

        /// <summary>
        /// Takes RalnefenUnfoldCore.HoleParameterType as well as LogitraceUnfoldCore.HoleParameterType.
        /// </summary>
        public void SetHoleParameter(Enum eParameter, object oValue)
        {
            string sKey = eParameter.ToString();
            string sAlias;
            if (_dHoleParameterAliases.TryGetValue(sKey, out sAlias))
                sKey = sAlias;
            _dHoleParameters[sKey] = oValue;
        }

        private double GetHoleParameter(string sKey, double dDefault)
        {
            object oValue;
            return _dHoleParameters.TryGetValue(sKey, out oValue) ? Convert.ToDouble(oValue) : dDefault;
        }

        /// <summary>
        /// Params[0] is the name of the object whose face was selected.
        /// </summary>
        public void HoleCreate(object[] Params, IModeTaskObserver observer)
        {
            _holeObserver = observer;
            _sHoleObjectName = Params[0] as string;
            _eCurrentMode = ModeType.HoleCreateMode;
            _bHoleMouseLocked = false;
        }

        /// <summary>
        /// The hole stays at the typed position instead of following the mouse.
        /// </summary>
        public void HoleLockMouse()
        {
            _bHoleMouseLocked = true;
        }

        /// <summary>
        /// Back to the face selection of the hole mode.
        /// </summary>
        public void DisableHoleCreateMode()
        {
            _sHoleObjectName = null;
            _eCurrentMode = ModeType.HoleFaceSelectionMode;
        }

        public void RotateViewLeft() { _dHoleViewAngle += 90; }
        public void RotateViewRight() { _dHoleViewAngle -= 90; }
        public void SymViewX() { _dHoleViewSignX = -_dHoleViewSignX; }
        public void SymViewY() { _dHoleViewSignY = -_dHoleViewSignY; }

        /// <summary>
        /// Cuts the holes (the shape at MovePointX/Y and its copies) in the selected object.
        /// </summary>
        public void AddHolesButton()
        {
            if (_sHoleObjectName == null)
                return;

            // The face plane: origin at the first corner of the outline, X along its first edge.
            Plane plane = ProcSurfaceObjectList.GetPlane(ProcSurfaceObjectList.getProcSurObjByName(_sHoleObjectName).ExtContourAdapt.Edges.Select(e => e.P0).ToList());
            List<CompositeCurve> lHoles = new List<CompositeCurve>();
            foreach (double[] position in GetHolePositions())
                lHoles.Add(GetHoleContour(plane, position[0], position[1], position[2]));

            if (ProcSurfaceObjectList.AddHoles(_sHoleObjectName, lHoles, false) == 0)
            {
                ProcSurfaceObjectList.AddObjectToActionsList(_sHoleObjectName, ActionType.Edit);
                ViewportManager.BSceneChanges = true;
            }
            else
                _holeObserver?.NotifyError(new InvalidOperationException("No hole fits in " + _sHoleObjectName));
        }

        /// <summary>
        /// Centre and extra rotation (degrees) of every hole: the first one and its copies.
        /// </summary>
        private List<double[]> GetHolePositions()
        {
            double dX = GetHoleParameter("MovePointX", 0), dY = GetHoleParameter("MovePointY", 0);
            int iCopies = Math.Max(1, (int)GetHoleParameter("COPIES", 1));
            object oCopyType;
            HoleCopyType eCopyType = _dHoleParameters.TryGetValue("COPY_TYPE", out oCopyType) ? (HoleCopyType)oCopyType : HoleCopyType.NONE;
            double dDirection = GetHoleParameter("COPY_DIRECTION", 0) * Math.PI / 180;
            double dDistance = GetHoleParameter("COPY_DISTANCE", 0);

            List<double[]> lPositions = new List<double[]>();
            for (int i = 0; i < iCopies; i++)
            {
                switch (eCopyType)
                {
                    case HoleCopyType.LINEAR:
                        lPositions.Add(new double[] { dX + i * dDistance * Math.Cos(dDirection), dY + i * dDistance * Math.Sin(dDirection), 0 });
                        break;
                    case HoleCopyType.CIRCULAR:
                        double dAngle = i * GetHoleParameter("COPY_ANGLE", 0);
                        double dCX = GetHoleParameter("COPY_CENTER_X", 0), dCY = GetHoleParameter("COPY_CENTER_Y", 0);
                        double dRad = dAngle * Math.PI / 180;
                        lPositions.Add(new double[] { dCX + (dX - dCX) * Math.Cos(dRad) - (dY - dCY) * Math.Sin(dRad), dCY + (dX - dCX) * Math.Sin(dRad) + (dY - dCY) * Math.Cos(dRad), dAngle });
                        break;
                    case HoleCopyType.MATRIX:
                        int iPerLine = Math.Max(1, (int)GetHoleParameter("HOLES_PER_LINE", 1));
                        double dAlong = (i % iPerLine) * dDistance, dAcross = (i / iPerLine) * GetHoleParameter("COPY_DISTANCE_2", 0);
                        lPositions.Add(new double[] { dX + dAlong * Math.Cos(dDirection) - dAcross * Math.Sin(dDirection), dY + dAlong * Math.Sin(dDirection) + dAcross * Math.Cos(dDirection), 0 });
                        break;
                    default:
                        if (i == 0)
                            lPositions.Add(new double[] { dX, dY, 0 });
                        break;
                }
            }
            return lPositions;
        }

        /// <summary>
        /// Closed contour of the current shape centred at (dX, dY) of the face plane, in the
        /// orientation of the hole view (rotation and symmetries).
        /// </summary>
        private CompositeCurve GetHoleContour(Plane plane, double dX, double dY, double dExtraAngle)
        {
            object oShape;
            HoleShapeType eShape = _dHoleParameters.TryGetValue("CreateShapeType", out oShape) ? (HoleShapeType)oShape : HoleShapeType.CIRCLE;
            double dDiameter = GetHoleParameter("CreateDiameter", 10);
            double dAngle = (GetHoleParameter("CreateAngle", 0) + dExtraAngle) * Math.PI / 180;

            List<double[]> lLocal = new List<double[]>();
            switch (eShape)
            {
                case HoleShapeType.RECTANGLE:
                    double dW = GetHoleParameter("CreateWidth", dDiameter) / 2, dH = GetHoleParameter("CreateHeight", dDiameter) / 2;
                    lLocal.AddRange(new double[][] { new[] { -dW, -dH }, new[] { dW, -dH }, new[] { dW, dH }, new[] { -dW, dH } });
                    break;
                case HoleShapeType.POLYGON:
                    int iSides = Math.Max(3, (int)GetHoleParameter("CreateSides", 6));
                    for (int i = 0; i < iSides; i++)
                        lLocal.Add(new[] { dDiameter / 2 * Math.Cos(2 * Math.PI * i / iSides), dDiameter / 2 * Math.Sin(2 * Math.PI * i / iSides) });
                    break;
                case HoleShapeType.ELLIPTICAL:
                    double dA = GetHoleParameter("CreateWidth", dDiameter) / 2, dB = GetHoleParameter("CreateHeight", dDiameter) / 2;
                    for (int i = 0; i < 64; i++)
                        lLocal.Add(new[] { dA * Math.Cos(2 * Math.PI * i / 64), dB * Math.Sin(2 * Math.PI * i / 64) });
                    break;
                case HoleShapeType.OVAL:
                    // Length between the centres of the two half circles; the axis runs from apex to apex.
                    double dHalf = GetHoleParameter("CreateLength", dDiameter) / 2 + dDiameter / 2;
                    return CustomLib2D.CreateOblong(new Segment3D(ToPlane(plane, dX, dY, -dHalf, 0, dAngle), ToPlane(plane, dX, dY, dHalf, 0, dAngle)), dDiameter, plane.AxisZ);
                case HoleShapeType.SLOT:
                    // Arc of radius CreateRadius over CreateHoleAngle degrees, CreateDiameter wide.
                    double dArcR = GetHoleParameter("CreateRadius", dDiameter), dSweep = GetHoleParameter("CreateHoleAngle", 90) * Math.PI / 180;
                    for (int i = 0; i <= 32; i++)
                        lLocal.Add(new[] { (dArcR + dDiameter / 2) * Math.Cos(dSweep * i / 32), (dArcR + dDiameter / 2) * Math.Sin(dSweep * i / 32) });
                    for (int i = 32; i >= 0; i--)
                        lLocal.Add(new[] { (dArcR - dDiameter / 2) * Math.Cos(dSweep * i / 32), (dArcR - dDiameter / 2) * Math.Sin(dSweep * i / 32) });
                    break;
                default:
                    return new CompositeCurve(new Circle(plane, ToPlane(plane, dX, dY, 0, 0, 0), dDiameter / 2));
            }

            List<ICurve> lCurves = new List<ICurve>();
            for (int i = 0; i < lLocal.Count; i++)
            {
                double[] p0 = lLocal[i], p1 = lLocal[(i + 1) % lLocal.Count];
                lCurves.Add(new Line(ToPlane(plane, dX, dY, p0[0], p0[1], dAngle), ToPlane(plane, dX, dY, p1[0], p1[1], dAngle)));
            }
            return new CompositeCurve(lCurves);
        }

        /// <summary>
        /// Point (dLocalX, dLocalY) of a shape turned by dAngle around its centre (dX, dY), placed
        /// through the hole view transformation on the face plane.
        /// </summary>
        private Point3D ToPlane(Plane plane, double dX, double dY, double dLocalX, double dLocalY, double dAngle)
        {
            double dU = dX + dLocalX * Math.Cos(dAngle) - dLocalY * Math.Sin(dAngle);
            double dV = dY + dLocalX * Math.Sin(dAngle) + dLocalY * Math.Cos(dAngle);
            double dView = _dHoleViewAngle * Math.PI / 180;
            return plane.PointAt(new Point2D(_dHoleViewSignX * (dU * Math.Cos(dView) - dV * Math.Sin(dView)), _dHoleViewSignY * (dU * Math.Sin(dView) + dV * Math.Cos(dView))));
        }
    }
}
