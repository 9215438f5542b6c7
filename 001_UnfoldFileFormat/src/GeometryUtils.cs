/*
 * Works on the CustomEntity faces of one object to find its main face, the face opposite it and
 * the sheet thickness between them, then gathers the faces that belong to that object. Both
 * constructors keep only entities that have an outer boundary, and every int index used by the
 * methods points into that filtered _entities list. DetectSheetThickness calls GetMainSurface once
 * for planar and once for non-planar faces. GetMainSurface picks the largest candidate and asks
 * DetectSheetThicknessSub for its opposite face, retrying with a growing skip list.
 * GetObjectEntitiesFromList then collects contour faces between a main face and its opposite,
 * while warnings and errors accumulate without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    ///     Class managing the computation of the objects entities determining the parts
    /// </summary>
    public partial class GeometryUtils
    {
        /// <summary>
        /// Process mode; DetectSheetThickness skips its bounding-box comparison of planar against
        /// non-planar thickness when this is EXPLODE_GEOMETRY.
        /// </summary>
        private ProcessType _eProcessType;
        /// <summary>
        /// Faces kept from the constructor input, only those whose ExtEdges is non-null. All face
        /// indices handled by the methods, including skip lists, out parameters and the ref main
        /// index, are positions in this list, so reordering or removing items invalidates them.
        /// </summary>
        private List<CustomEntity> _entities;
        public List<int> _objectIndexFoldingPartList;
        public List<int> _objectIndexExtrudedPartList;
        public List<List<int>> _lliObjSurfaces;
        /// <summary>
        /// Index lists handed by reference to CustomLib3D.GetOppositeCylSurface, which can
        /// therefore change them while it searches an opposite cylindrical or conical face.
        /// </summary>
        private List<int> _iInteriorSurfaceChamfered;
        private List<int> _iExteriorSurfaceChamfered;
        private List<ICurve> lstEntitesNotUsed;
        /// <summary>
        /// Set by CheckSize to the longest of the three edges of a small triangular planar face,
        /// and readable or settable through MaxWeldLength.
        /// </summary>
        private double _dMaxWeldLength;
        /// <summary>
        /// Geometric tolerance copied from UserMode._dTolerance when the instance is built, so
        /// later changes to that setting do not reach an existing instance.
        /// </summary>
        private double _dTolerance;
        /// <summary>
        /// Tolerance given by the caller; a quarter of it is the distance tolerance in
        /// DetectSheetThicknessSub, and GetObjectEntitiesFromList uses it as the looser tolerance
        /// when it retries a cylindrical opposite-face search.
        /// </summary>
        private double _dDisplayTolerance;
        /// <summary>
        /// Default weld value: 0.5 when the instance is built from Entity objects, 0.1 when built
        /// from CustomEntity objects.
        /// </summary>
        public double _dDefaultWeld;
        private double _dSheetThickness;
        public string _sSelectedBlockName;
        public Block _mainBlock;
        public List<Block> _lBlocks;
        public int _iComputedEntities;
        public int _iJoinCylindricalSurf;
        public int _iJoinConicalSurf;
        public int _iJoinPlanarSurf;
        public int _iContourCorrected;
        public int _iReplacedSurfByOffset;
        private PartStatistics _currentPartStats;
        /// <summary>
        /// Read through Warnings and Errors and filled through AddWarning and AddError, which keep
        /// each value at most once; _lsWarnings is also passed by reference to
        /// GetOppositeCylSurface.
        /// </summary>
        private List<WarningInfo> _lsWarnings;
        private List<ErrorInfo> _lsErrors;

        /// <summary>
        ///     Collection of entities amongst which we will search for an object
        /// </summary>
        public List<CustomEntity> Entities
        {
            get { return _entities; }
            set { this._entities = value; }
        }

        public List<ErrorInfo> Errors
        {
            get { return _lsErrors; }
        }

        /// <summary>
        /// List.Contains compares with Equals, so reporting an equal error again, as repeated
        /// CheckSize calls can, leaves a single entry and the list keeps first-report order.
        /// </summary>
        public void AddError(ErrorInfo ei)
        {
            if (!_lsErrors.Contains(ei))
            {
                _lsErrors.Add(ei);
            }
        }

        public List<WarningInfo> Warnings
        {
            get { return _lsWarnings; }
        }

        /// <summary>
        /// Same deduplication as AddError: a warning already present, such as
        /// OBJECT_SIZE_LESS_THAN_MIN_SIZE after a second CheckSize call, is not added again.
        /// </summary>
        public void AddWarning(WarningInfo wi)
        {
            if (!_lsWarnings.Contains(wi))
            {
                _lsWarnings.Add(wi);
            }
        }

        public double MaxWeldLength
        {
            get { return _dMaxWeldLength; }
            set { _dMaxWeldLength = value; }
        }

        public PartStatistics CurrentPartStats
        {
            set { _currentPartStats = value; }
            get { return _currentPartStats; }
        }

        /// <summary>
        ///     Builds a new GeometryUtils instance
        /// </summary>
        /// <param name="entities"> Collection of entities amongst which we will search for an object</param>
        /// <param name="dDisplayTolerance"> </param>
        /// <param name="eProcessType"> </param>
        public GeometryUtils(List<Entity> entities, double dDisplayTolerance, ProcessType eProcessType)
        {
            _eProcessType = eProcessType;
            _entities = new List<CustomEntity>();
            _dTolerance = UserMode._dTolerance;
            _currentPartStats = null;

            // A null input leaves _entities empty; lstEntitesNotUsed is only created on this path.
            if (entities != null)
            {
                lstEntitesNotUsed = new List<ICurve>();

                foreach (Entity entity in entities)
                {
                    bool bFirstOnly = false;
                    // Each Entity is wrapped with the flag values shown. A wrapper whose ExtEdges
                    // comes back null has no outer boundary for the face searches and is dropped,
                    // so an index into _entities may differ from the position of the same face in
                    // the input list.
                    CustomEntity e = new CustomEntity(entity, bFirstOnly, false, true, true);
                    if (e.ExtEdges != null)
                    {
                        _entities.Add(e);
                    }
                }
            }

            _lliObjSurfaces = new List<List<int>>();
            _iInteriorSurfaceChamfered = new List<int>();
            _iExteriorSurfaceChamfered = new List<int>();

            _dSheetThickness = 0;
            _sSelectedBlockName = null;
            _mainBlock = null;
            _lBlocks = new List<Block>();
            _iComputedEntities = 0;

            _iJoinCylindricalSurf = 0;
            _iJoinConicalSurf = 0;
            _iJoinPlanarSurf = 0;
            _iContourCorrected = 0;
            _iReplacedSurfByOffset = 0;
            _dDisplayTolerance = dDisplayTolerance;
            _lsWarnings = new List<WarningInfo>();
            _lsErrors = new List<ErrorInfo>();
            _dDefaultWeld = 0.5;
        }

        /// <summary>
        /// Same setup as the Entity-based constructor, but it takes ready-built CustomEntity
        /// objects, keeps those with a non-null ExtEdges, leaves lstEntitesNotUsed unset and uses
        /// 0.1 as the default weld.
        /// </summary>
        public GeometryUtils(List<CustomEntity> entities, double dDisplayTolerance, ProcessType eProcessType)
        {
            _eProcessType = eProcessType;
            _entities = new List<CustomEntity>();
            _dTolerance = UserMode._dTolerance;

            if (entities != null)
            {
                foreach (CustomEntity entity in entities)
                {
                    if (entity.ExtEdges != null)
                    {
                        _entities.Add(entity);
                    }
                }
            }

            _lliObjSurfaces = new List<List<int>>();
            _iInteriorSurfaceChamfered = new List<int>();
            _iExteriorSurfaceChamfered = new List<int>();

            _dSheetThickness = 0;
            _sSelectedBlockName = null;
            _mainBlock = null;
            _lBlocks = new List<Block>();
            _iComputedEntities = 0;

            _iJoinCylindricalSurf = 0;
            _iJoinConicalSurf = 0;
            _iJoinPlanarSurf = 0;
            _iContourCorrected = 0;
            _iReplacedSurfByOffset = 0;
            _dDisplayTolerance = dDisplayTolerance;
            _lsWarnings = new List<WarningInfo>();
            _lsErrors = new List<ErrorInfo>();
            _dDefaultWeld = 0.1;
        }

        /// <summary>
        ///     Gets the index of the visible face having the largest surface attribute.
        /// </summary>
        /// <param name="bOnlyPlanar"></param>
        /// <param name="iOppSurface"></param>
        /// <returns>Index of the face having the largest surface</returns>
        public int GetMainSurface(bool bOnlyPlanar, out double dSheetThickness,out int iOppSurface, double dForcedSheetThickness = -1)
        {
            // Index of the biggest mesh face in the 'Mesh' entity first checked
            int mainFaceIndex = -1;
            // Returns -1, with iOppSurface -1 and dSheetThickness 1000000, when no usable pair is
            // found; otherwise it returns the chosen face, its opposite face and their separation.
            // A dForcedSheetThickness other than -1 limits the answer to a pair whose thickness
            // matches it within _dTolerance.
            iOppSurface = -1;
            double maxValue = 0;
            // Faces already rejected. The list is passed to DetectSheetThicknessSub so that, for
            // planar faces, a rejected face is also not reused as an opposite face. Each retry
            // adds the face just tried, which cannot already be in the list, so the loop ends
            // after at most one pass per face.
            List<int> lSkip = new List<int>();
            //
            dSheetThickness = 1000000;
            // Fallback pair: the first planar pair whose two areas differ by more than
            // _dTolerance, kept together with its thickness and summed area while a better-matched
            // pair is searched.
            int iDefaultMainEntity = -1, iDefaultOppEntity=-1;
            double dDefaultSheetThksness = -1;
            double dDefaultArea = -1;


            while (mainFaceIndex == -1) {
                // Strict > keeps the lowest index among equal areas and never selects a zero-area
                // face; maxValue is reset to 0 before each retry so a smaller face can win.
                for (int i = 0; i < _entities.Count(); i++)
                {
                    if (_entities[i].IsVisible && _entities[i].IsPlanar == bOnlyPlanar && _entities[i].Area > maxValue &&
                        !lSkip.Contains(i))
                    {
                        maxValue = _entities[i].Area;
                        mainFaceIndex = i;
                    }
                }

                if (mainFaceIndex > -1)
                {
                    // DetectSheetThicknessSub returns 1000000 and iOppSurface -1 when it finds no
                    // opposite face, and the checks below treat that value as an unrecognised
                    // thickness.
                    dSheetThickness = DetectSheetThicknessSub(mainFaceIndex, UserMode.MaxSheetThickness, out iOppSurface, lSkip);
 
                    // Without a forced thickness, a non-planar face with a recognised thickness is
                    // accepted at once; only planar pairs go through the area comparison below.
                    if (dForcedSheetThickness == -1)
                    {
                        if (dSheetThickness == 1000000)
                        {//sheet thickness can not be recognized
                            if (iDefaultMainEntity == -1)
                            {
                                // No fallback yet: drop this face and search for the next largest.
                                lSkip.Add(mainFaceIndex);
                                maxValue = 0;
                                mainFaceIndex = -1;
                                iOppSurface = -1;
                            }
                            else
                            {
                                // A fallback exists, so settle on it; mainFaceIndex is no longer
                                // -1 and the while loop ends.
                                mainFaceIndex = iDefaultMainEntity;
                                iOppSurface = iDefaultOppEntity;
                                dSheetThickness = dDefaultSheetThksness;
                            }
                        }
                        else if (bOnlyPlanar)
                        {
                            //Search for the largest surface having the same size as the opp surface (thickness)
                            double dDif = Math.Abs(_entities[mainFaceIndex].Area - _entities[iOppSurface].Area);
                            double dCumSurf = _entities[mainFaceIndex].Area + _entities[iOppSurface].Area;

                            // A planar pair with area difference within _dTolerance and no
                            // fallback is accepted at once. A first mismatched pair becomes the
                            // fallback and both its faces are skipped. Once a fallback exists, a
                            // new pair gives way to it if its areas still differ by at least
                            // _dTolerance, if its thickness is at least double the fallback's, or
                            // if its summed area is at most three quarters of the fallback's; a
                            // pair passing all three ends the loop.
                            if (dDif > _dTolerance && iDefaultMainEntity == -1)
                            {
                                lSkip.Add(mainFaceIndex);
                                lSkip.Add(iOppSurface);
                                
                                iDefaultMainEntity = mainFaceIndex;
                                iDefaultOppEntity = iOppSurface;
                                dDefaultSheetThksness = dSheetThickness;
                                dDefaultArea = dCumSurf;
                                maxValue = 0;
                                mainFaceIndex = -1;
                                iOppSurface = -1;
                            }
                            else if (iDefaultMainEntity > -1 && ((dDif >= _dTolerance) || (dSheetThickness >= 2 * dDefaultSheetThksness) || (dCumSurf <= 0.75 * dDefaultArea))
                                )
                            {
                                // Worked case with _dTolerance 0.01: a first pair of areas 500 and
                                // 480 differs by 20 and becomes the fallback with summed area 980.
                                // A later pair of 300 and 300 at the same thickness sums to 600,
                                // not above 0.75 × 980 = 735, so the fallback is restored here; a
                                // pair of 400 and 400 summing to 800 would be kept instead.
                                mainFaceIndex = iDefaultMainEntity;
                                iOppSurface = iDefaultOppEntity;
                                dSheetThickness = dDefaultSheetThksness;
                            }
                        }
                    }
                    else
                    {
                        // Forced mode never records a fallback: the pair is kept only if its
                        // thickness is within _dTolerance of the forced value and an opposite face
                        // exists, otherwise the face is skipped; running out of faces returns -1.
                        if (Math.Abs(dSheetThickness - dForcedSheetThickness) < _dTolerance && iOppSurface > -1)
                        {
                            break;
                        }
                        else
                        {
                            lSkip.Add(mainFaceIndex);
                            maxValue = 0;
                            mainFaceIndex = -1;
                            iOppSurface = -1;
                        }
                    }
                }
                else
                {
                    // No candidate left: return the recorded fallback pair if there is one,
                    // otherwise -1.
                    if (iDefaultMainEntity > -1)
                    {
                        mainFaceIndex = iDefaultMainEntity;
                        iOppSurface = iDefaultOppEntity;
                        dSheetThickness = dDefaultSheetThksness;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return mainFaceIndex;
        }




        /// <summary>
        ///     Checks the object size and surface.
        /// </summary>
        /// <param name="cEnt">object custom entity</param>
        /// <returns>
        ///     0 if all checks are OK, otherwise non zero value
        /// </returns>
        private int CheckSize(CustomEntity cEnt)
        {
            // Returns -2 and records SKIP_OBJ_DETECTED when batch mode rejects the object, and 0
            // otherwise, including for a null entity or an area of 2000 or more. A smaller object
            // that passes the batch size test always receives OBJECT_SIZE_LESS_THAN_MIN_SIZE.
            if (cEnt != null)
            {
                // Checks the entity size
                if (cEnt.Area < 2000)
                {
                    if (UserMode.BatchModeIsRunning)
                    {
                        if (cEnt.BoundingBox != null)
                        {
                            double minSize = SettingsManager.BatchMinSize;

                            // Batch only: an object whose largest bounding-box dimension is below
                            // the configured BatchMinSize is skipped before any warning is added;
                            // a null bounding box bypasses this test.
                            if (cEnt.BoundingBox._dBoxMax < minSize)
                            {
                                AddError(ErrorInfo.SKIP_OBJ_DETECTED);
                                return -2;
                            }
                        }
                    }

                    AddWarning(WarningInfo.OBJECT_SIZE_LESS_THAN_MIN_SIZE);

                    if (cEnt.IsPlanar)
                    {
                        List<ICurve> cc = cEnt.ExtEdges.CurveList;
                        // Weld-form test: exactly three boundary curves, with at least one whose
                        // runtime type name is exactly Line or Curve; the names are compared as
                        // strings, so derived types with other names do not count.
                        if ((cc != null) && (cc.Count() == 3))
                        {
                            if ((cc[0].GetType().Name.Equals("Line")) ||
                                (cc[0].GetType().Name.Equals("Curve")) ||
                                (cc[1].GetType().Name.Equals("Line")) ||
                                (cc[1].GetType().Name.Equals("Curve")) ||
                                (cc[2].GetType().Name.Equals("Line")) ||
                                (cc[2].GetType().Name.Equals("Curve")))
                            {
                                AddWarning(WarningInfo.WELD_FORM);
                                    //Construct joint of type "Weld Form"
                                _dMaxWeldLength = cc[0].Length() > cc[1].Length()
                                    ? cc[0].Length() > cc[2].Length() ? cc[0].Length() : cc[2].Length()
                                    : cc[1].Length() > cc[2].Length() ? cc[1].Length() : cc[2].Length();

                                // _dMaxWeldLength now holds the longest of the three edges, e.g.
                                // lengths 4, 7 and 5 give 7; in batch mode a longest edge under 10
                                // skips the object with -2, after both warnings have been added.
                                if (UserMode.BatchModeIsRunning && (_dMaxWeldLength < 10))
                                {
                                    AddError(ErrorInfo.SKIP_OBJ_DETECTED);   //Anschmelzen zu kurz
                                    return -2;
                                }
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Transforms every entity so that the given planar face is mapped onto a plane through its
        /// boundary start point spanned by the X and Z axes. This happens only when
        /// ProcSurfaceObjectList.ProcSurfObj is still empty and the face normal is not within
        /// _dTolerance of any of the six signed axis directions. The list order is untouched, so
        /// indices stay valid.
        /// </summary>
        private void CheckFirstPlanarObjectOrientation(int iBestCandidate)
        {
            if (iBestCandidate > -1)
            {
                if (_entities[iBestCandidate].IsPlanar)
                {
                    if (ProcSurfaceObjectList.ProcSurfObj.Count == 0)
                    {
                        //Align on main axes
                        CustomEntity firstMainEnt = _entities[iBestCandidate];
                        Vector3D nn = firstMainEnt.PlanarPlane.AxisZ;
                        double d1x = CustomLib3D.DistanceTo(nn, Vector3D.AxisX);
                        double d2x = CustomLib3D.DistanceTo(nn, -1 * Vector3D.AxisX);
                        double d1y = CustomLib3D.DistanceTo(nn, Vector3D.AxisY);
                        double d2y = CustomLib3D.DistanceTo(nn, -1 * Vector3D.AxisY);
                        double d1z = CustomLib3D.DistanceTo(nn, Vector3D.AxisZ);
                        double d2z = CustomLib3D.DistanceTo(nn, -1 * Vector3D.AxisZ);

                        Vector3D[] vArrayAxisNormals = new Vector3D[6];
                        vArrayAxisNormals[0] = Vector3D.AxisX;
                        vArrayAxisNormals[1] = -1 * Vector3D.AxisX;
                        vArrayAxisNormals[2] = Vector3D.AxisY;
                        vArrayAxisNormals[3] = -1 * Vector3D.AxisY;
                        vArrayAxisNormals[4] = Vector3D.AxisZ;
                        vArrayAxisNormals[5] = -1 * Vector3D.AxisZ;
                        double[] dArrayDistNormals = new double[6];
                        int index = 0;
                        double dmin = 1000000;
                        // Picks the axis direction nearest the face normal as measured by
                        // CustomLib3D.DistanceTo; the strict < keeps the first of equal minima.
                        for (int i = 0; i < 6; i++)
                        {
                            dArrayDistNormals[i] = CustomLib3D.DistanceTo(nn, vArrayAxisNormals[i]);
                            if (dArrayDistNormals[i] < dmin)
                            {
                                dmin = dArrayDistNormals[i];
                                index = i;
                            }
                        }

                        // Only a normal farther than _dTolerance from even the nearest axis
                        // direction triggers the transform.
                        if (dArrayDistNormals[index] > _dTolerance)
                        {
                            Align3D aplane = new Align3D(firstMainEnt.PlanarPlane, new Plane(firstMainEnt.ExtEdges.StartPoint,
                                Vector3D.AxisX, Vector3D.AxisZ));
                            for (int i = 0; i < _entities.Count; i++)
                            {
                                _entities[i].TransformBy(aplane);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        ///     Detects the obj sheet thickness.
        /// </summary>
        /// <returns></returns>
        private double IsPartOfSheetThickness(CustomEntity currentEntity)
        {
            // Returns 1000000 unless the outer boundary of a planar face shows two concentric arcs
            // of different radius placed around a short run of lines; then it returns their radius
            // difference, which DetectSheetThickness compares with the non-planar thickness.
            double dPartOfThickness = 1000000;

            if (currentEntity != null)
            {
                if (currentEntity.IsPlanar)
                {
                    if (currentEntity.ExtEdges != null)
                    {
                        // A closed composite curve representing the entity external boundary
                        CompositeCurve cEXT = currentEntity.ExtEdges;
                        //
                        for (int i = 0; i < cEXT.CurveList.Count; i++)
                        {
                            if (cEXT.CurveList[i].GetType().Name == "Line")
                            {
                                if (cEXT.CurveList[i].Length() < dPartOfThickness)
                                {
                                    // Neighbour offsets around line i, wrapping at both ends of
                                    // the closed boundary: n = i−1, iNext = i+1, nNext = i+2, nn =
                                    // i−2, nnNext = i+3. The pattern needs lines at i−1 and i+2
                                    // and arcs at i−2 and i+3; the curve at i+1 is not tested.
                                    // With six curves and i = 2 that means lines at 1 and 4 and
                                    // arcs at 0 and 5.
                                    int n = i > 0 ? i - 1 : cEXT.CurveList.Count() - 1;

                                    int iNext = i == cEXT.CurveList.Count()-1 ? 0 : i + 1;
                                    int nNext = iNext == cEXT.CurveList.Count()-1 ? 0 : iNext + 1;

                                    int nn = n > 0 ? n - 1 : cEXT.CurveList.Count() - 1;

                                    int nnNext = nNext == cEXT.CurveList.Count()-1 ? 0 : nNext + 1;

                                    if ((cEXT.CurveList[n].GetType().Name == "Line")
                                        && (cEXT.CurveList[nNext].GetType().Name == "Line")
                                        && (cEXT.CurveList[nn].GetType().Name == "Arc")
                                        && (cEXT.CurveList[nnNext].GetType().Name == "Arc")
                                        && (nn != nnNext))
                                    {
                                        Arc a1 = cEXT.CurveList[nn] as Arc;
                                        Arc a2 = cEXT.CurveList[nnNext] as Arc;
                                        // Radii come from start-point-to-centre distances. Centres
                                        // closer than _dTolerance with radii differing by more
                                        // than it give the result, e.g. radii 10 and 12 about one
                                        // centre return 2, and the first match ends the scan.
                                        double d1 = a1.StartPoint.DistanceTo(a1.Center);
                                        double d2 = a2.StartPoint.DistanceTo(a2.Center);
                                        if (a1.Center.DistanceTo(a2.Center) < _dTolerance && Math.Abs(d1 - d2) > _dTolerance)
                                        {
                                            dPartOfThickness = Math.Abs(d1 - d2);
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dPartOfThickness;
        }


        /// <summary>
        ///     Detects the sheet thickness together with the main surface and its opposite surface.
        /// </summary>
        /// <param name="dMaxSheetThickness"></param>
        /// <param name="iMainSurface"></param>
        /// <param name="iOppSurface"></param>
        /// <param name="bSheetThicknessCertified"></param>
        /// <param name="mainBB"></param>
        /// <returns></returns>
        public int DetectSheetThickness(out double dMaxSheetThickness, out int iMainSurface, out int iOppSurface,out bool bSheetThicknessCertified, CustomBoundingBox mainBB = null)
        {
            // Returns -1 when neither GetMainSurface call finds a face or both thicknesses are at
            // the 1000000 sentinel, else 0 with the chosen face, opposite face and thickness.
            // Certified means the non-planar result was chosen, or the planar one with both
            // thicknesses agreeing within _dTolerance.
            bSheetThicknessCertified = false;

            LogCustomManager.WriteLog("DetectSheetThickness(): Start", true);
            dMaxSheetThickness = 1000000;
            iMainSurface = -1;
            iOppSurface = -1;

            double dCurrentPlanarSheetThickness;
            int iCurrentPlanarOppSurface;
            // Both searches run unforced over all faces; a kind with no candidate reports index -1
            // and thickness 1000000.
            int iCurrentPlanarIndex = GetMainSurface(true, out dCurrentPlanarSheetThickness, out iCurrentPlanarOppSurface, -1);

            double dCurrentNonPlanarSheetThickness;
            int iCurrentNonPlanarOppSurface;
            int iCurrentNonPlanarIndex = GetMainSurface(false, out dCurrentNonPlanarSheetThickness, out iCurrentNonPlanarOppSurface, -1);

            if (iCurrentPlanarIndex == -1 && iCurrentNonPlanarIndex == -1)
                return -1;
            if (dCurrentPlanarSheetThickness == 1000000 && dCurrentNonPlanarSheetThickness == 1000000)
                return -1;

            bool bUsePlanar;
            // If only one kind found a face, that kind is used; its thickness is a real value,
            // because the case where both are the sentinel has already returned.
            if (iCurrentPlanarIndex == -1 || iCurrentNonPlanarIndex == -1)
            {
                if (iCurrentNonPlanarIndex == -1)
                {
                    bUsePlanar = true;
                }
                else
                {
                    bUsePlanar = false;
                }
            }
            else
            {
                double dThresholdCompare = Math.Abs(dCurrentPlanarSheetThickness - dCurrentNonPlanarSheetThickness);
                
                    if (iCurrentPlanarIndex > -1 && iCurrentNonPlanarIndex > -1)
                    {
                        if ((dCurrentPlanarSheetThickness > dCurrentNonPlanarSheetThickness)
                       && (dThresholdCompare > _dTolerance))
                        {
                        // Planar thicker than non-planar by more than _dTolerance: outside
                        // EXPLODE_GEOMETRY, with a main bounding box, a larger non-planar face and
                        // a planar thickness under UserMode.MaxSheetThickness, planar is chosen
                        // only if its thickness equals the box's smallest dimension within
                        // _dTolerance.
                        if (_eProcessType != ProcessType.EXPLODE_GEOMETRY
                            && mainBB != null
                            && _entities[iCurrentNonPlanarIndex].Area > _entities[iCurrentPlanarIndex].Area 
                            && dCurrentPlanarSheetThickness < UserMode.MaxSheetThickness)
                        {
                            double dCompareBB = Math.Abs(dCurrentPlanarSheetThickness - mainBB._dBoxMin);
                            bUsePlanar = dCompareBB < _dTolerance;
                        }
                        else
                        {
                            //Check the thickness against the planar face and see if there is someone
                            double dThickness = IsPartOfSheetThickness(_entities[iCurrentPlanarIndex]);

                            // Otherwise the planar face's boundary is checked for a concentric-arc
                            // step. If that step matches the non-planar thickness, the planar
                            // search is repeated, forced to that thickness, and planar is kept
                            // only if a matching pair with an opposite face exists. Example:
                            // planar 3.0, non-planar 1.5 and an arc step of 1.5 lead to a search
                            // for a planar pair 1.5 apart; if one is found it is used and
                            // certified because both thicknesses then agree.
                            if (dCurrentPlanarSheetThickness > dCurrentNonPlanarSheetThickness && Math.Abs(dCurrentNonPlanarSheetThickness - dThickness) < UserMode._dTolerance)
                            {
                                iCurrentPlanarIndex = GetMainSurface(true, out dCurrentPlanarSheetThickness, out iCurrentPlanarOppSurface, dCurrentNonPlanarSheetThickness);
                                bUsePlanar = ((Math.Abs(dCurrentNonPlanarSheetThickness - dCurrentPlanarSheetThickness) < UserMode._dTolerance) && (iCurrentPlanarOppSurface > -1));
                            }
                            else
                            {
                                // No matching arc step: the kind with the larger main-face area
                                // wins, planar on ties.
                                bUsePlanar = (_entities[iCurrentPlanarIndex].Area >= _entities[iCurrentNonPlanarIndex].Area);
                            }
                        }
                        }
                        else
                        {
                            // Planar not thicker by more than _dTolerance: planar wins when its
                            // main face area is at least the non-planar one.
                            bUsePlanar = (iCurrentPlanarIndex > -1) && (_entities[iCurrentPlanarIndex].Area >= _entities[iCurrentNonPlanarIndex].Area);
                        }
                    }
                    else
                    {
                        bUsePlanar = (iCurrentPlanarIndex > -1) && (_entities[iCurrentPlanarIndex].Area >= _entities[iCurrentNonPlanarIndex].Area);
                    }
                
            }

            if (bUsePlanar)
            {
                iMainSurface = iCurrentPlanarIndex;
                iOppSurface = iCurrentPlanarOppSurface;
                dMaxSheetThickness = dCurrentPlanarSheetThickness;
                if (Math.Abs(dCurrentNonPlanarSheetThickness - dCurrentPlanarSheetThickness) < _dTolerance)
                {
                    bSheetThicknessCertified = true;
                }
            }
            else
            {
                bSheetThicknessCertified = true;
                iMainSurface = iCurrentNonPlanarIndex;
                iOppSurface = iCurrentNonPlanarOppSurface;
                dMaxSheetThickness = dCurrentNonPlanarSheetThickness;
            }

            LogCustomManager.WriteLog("DetectSheetThickness(): End", true);

            return 0;
        }

        /// <summary>
        /// True when no material, or no thickness list on it, is configured. Otherwise true only if
        /// some thickness of the first material entry lies within UserMode._dDisplayTolerance of
        /// the value; other entries are not consulted. DetectSheetThicknessSub adds 1 to a
        /// candidate's score when this is false.
        /// </summary>
        private bool IsConsistentSheetThickness(double dSheetThicknes)
        {
            bool bRes = false;
            List<MaterialEntry> lMaterials = SettingsManager.GetMaterialSettings();
            MaterialEntry searchedMaterial = null;
            if (lMaterials != null && lMaterials.Count > 0)
                searchedMaterial = lMaterials[0];

            if ((searchedMaterial != null) && (searchedMaterial._lMaterialThicknesses != null) &&
                (searchedMaterial._lMaterialThicknesses.Count > 0))
            {
                //Search among all the material thicknesses specified the one having the nearest thickness
                bRes = false;
                foreach (MaterialThicknessEntry mte in searchedMaterial._lMaterialThicknesses)
                {
                    if ((Math.Abs(mte._dMaterialThickness - dSheetThicknes) < UserMode._dDisplayTolerance))
                    {
                        bRes = true;
                        break;
                    }
                }
                
            }
            else
            {
                bRes = true;
            }

            return bRes;
        }


        /// <summary>
        ///     Detects the obj sheet thickness.
        /// </summary>
        /// <returns>Sheet Thickness of the opposed surface having the nearest sheet thickness to the mainSurface</returns>
        public double DetectSheetThicknessSub(int iRefMainEntity, double dMaxSheetThickness, out int iOppSurface, List<int> lSkip=null)
        {
            LogCustomManager.WriteLog("DetectSheetThicknessSub(): Start", true);
            // A quarter of the display tolerance, e.g. 0.1 gives 0.025, used as the minimum
            // separation and as the axis tolerance in the planar and conical branches. The method
            // returns 1000000 with iOppSurface -1 for a negative index or when no opposite face is
            // found. A result above dMaxSheetThickness is only logged, and every result is rounded
            // to two decimals, e.g. 1.4987 becomes 1.5.
            double dDistanceTolerance = _dDisplayTolerance / 4.0;
            double dSheetThickiness = 1000000;
            iOppSurface = -1;

            
            if (iRefMainEntity < 0)
            {
                return dSheetThickiness;
            }

            CustomEntity mainEntity = _entities[iRefMainEntity];
            // The planar branch needs a bounding box; a planar face without one falls through to
            // the cylindrical and conical tests.
            if (mainEntity.IsPlanar && mainEntity.BoundingBox != null)
            {
                //
                double mainSurfaceBBMaxDimension = _entities[iRefMainEntity].BoundingBox._dBoxMax;
                //
                Segment3D s = new Segment3D(_entities[iRefMainEntity].BoundingBox._pA,
                    _entities[iRefMainEntity].BoundingBox._pB);
                Point3D mainBBMiddlePoint = s.MidPoint;

                //100000 has no particular meaning: it is just a big number
                double dBestSheetValue = 100000;

                // Only other planar faces not in lSkip are candidates. The length of _vCoplanar
                // from DetectPlanarSimilarities is the candidate thickness, and it must exceed
                // dDistanceTolerance.
                for (int i = 0; i < _entities.Count(); i++)
                {
                    if ((lSkip == null) || (!lSkip.Contains(i)))
                    {
                        if ((i != iRefMainEntity) && _entities[i].IsPlanar)
                        {
                            //Current entity of interest
                            CustomEntity currentEntity = _entities[i];
                            SurfaceSimilarities ssOut;
                            FeatureDetection.DetectPlanarSimilarities(_entities[iRefMainEntity], currentEntity, out ssOut);
                            if (ssOut._vCoplanar.Length > dDistanceTolerance)
                            {
                                //The two entities are coplanar
                                s = new Segment3D(currentEntity.BoundingBox._pA, currentEntity.BoundingBox._pB);
                                Point3D entityBBMiddlePoint = s.MidPoint;

                                //Check that the two faces are not spatially too far
                                Plane p2 = new Plane(mainBBMiddlePoint, ssOut._vCoplanar);
                                // Offset of the other face's box centre within the main plane:
                                // that centre is projected onto the plane through the main box
                                // centre normal to _vCoplanar. The offset must be under half of
                                // either face's largest box dimension, e.g. with 200 and 50 an
                                // offset of 90 passes.
                                double dDistanceBetweenFacesCenter = mainBBMiddlePoint.DistanceTo(p2.PointAt(p2.Project(entityBBMiddlePoint)));

                                bool bIsCompatibleWithMainFace = (dDistanceBetweenFacesCenter < mainSurfaceBBMaxDimension / 2.0) || (dDistanceBetweenFacesCenter < currentEntity.BoundingBox._dBoxMax / 2.0);
                                if (bIsCompatibleWithMainFace)
                                {
                                    // Lower score is better. Terms: relative area difference from
                                    // 0 to 1, contour-count mismatch weighted by 0.5, half the
                                    // share of main boundary curves without a same-direction line,
                                    // and thickness divided by dMaxSheetThickness plus 1 when it
                                    // is not a configured material thickness. Example: equal
                                    // areas, 8 boundary curves all matched, thickness 2 with
                                    // maximum 10 and a listed material give 0 + 0 + 0 + 0.2 = 0.2;
                                    // unlisted it gives 1.2.
                                    double dDifAreas = Math.Abs(_entities[iRefMainEntity].Area - _entities[i].Area) / (_entities[iRefMainEntity].Area + _entities[i].Area);
                                    double dContNbre = 0.5 * Math.Abs(
                                                                      _entities[iRefMainEntity].ExtEdges.CurveList
                                                                          .Count - ssOut._iEXTContourSimilarities) /
                                                       (_entities[iRefMainEntity].ExtEdges.CurveList.Count + ssOut._iEXTContourSimilarities);
                                    double dEXTContourLineWithSameDirection = 0.5 * (_entities[iRefMainEntity].ExtEdges.CurveList.Count - ssOut._iEXTLinesWithSameDirection) / _entities[iRefMainEntity].ExtEdges.CurveList.Count;
                                    bool bConsistentThicknessFound = IsConsistentSheetThickness(ssOut._vCoplanar.Length);
                                    double dThickRes = bConsistentThicknessFound ? ssOut._vCoplanar.Length / dMaxSheetThickness : 1 + (ssOut._vCoplanar.Length / dMaxSheetThickness);
                                    double dEvalRes = dDifAreas + dContNbre + dEXTContourLineWithSameDirection + dThickRes;

                                    bool bRetained;

                                    // Compared with the best so far. With the starting values
                                    // 1000000 and 100000, the first compatible face is normally
                                    // retained through the plain score test.
                                    double dDifThickness = Math.Abs(ssOut._vCoplanar.Length - dSheetThickiness);
                                    double dDifValue = Math.Abs(dEvalRes - dBestSheetValue);

                                    // Same thickness within _dTolerance: the lower score wins.
                                    if (dDifThickness < _dTolerance)
                                    {
                                        bRetained = dEvalRes < dBestSheetValue;
                                    }
                                    else
                                    {
                                        // Different thickness: when the two thicknesses are within
                                        // half of each other and the scores differ by under 10 %
                                        // of the best score, the thicker face wins whatever the
                                        // scores. Example with a best of 2.0 scored 0.30: a 1.5
                                        // candidate scored 0.28 is rejected (relative gap 0.067),
                                        // while a 2.5 candidate scored 0.32 replaces it.
                                        double dRelValue= dDifValue / dBestSheetValue;
                                        double dRelThreshold = 0.1;
                                        if (ssOut._vCoplanar.Length < dSheetThickiness)
                                        {
                                            if ((dDifThickness < 0.5 * dSheetThickiness) && (ssOut._vCoplanar.Length*2 > dSheetThickiness) && (dRelValue<dRelThreshold))
                                            {
                                                bRetained = false;
                                            }
                                            else
                                            {
                                                bRetained =
                                                    (dEvalRes <
                                                     dBestSheetValue);
                                            }
                                        }
                                        else
                                        {
                                            if ((dDifThickness < 0.5 * ssOut._vCoplanar.Length) && (dSheetThickiness*2 > ssOut._vCoplanar.Length)
                                                 && (dRelValue < dRelThreshold))
                                            {
                                                bRetained = true;
                                            }
                                            else
                                            {
                                                // Thicker candidate outside that band: near-equal
                                                // scores keep the current, thinner face; otherwise
                                                // the lower score wins, provided the thickness is
                                                // under UserMode.MaxSheetThickness.
                                                if (dDifValue < _dTolerance)
                                                {
                                                    bRetained = ssOut._vCoplanar.Length < dSheetThickiness;
                                                }
                                                else
                                                {
                                                    bRetained = (dEvalRes < dBestSheetValue) &&
                                                                (ssOut._vCoplanar.Length <
                                                                 UserMode.MaxSheetThickness);
                                                }
                                            }
                                        }
                                    }

                                    if (bRetained)
                                    {
                                        dBestSheetValue = dEvalRes;
                                        dSheetThickiness = ssOut._vCoplanar.Length;
                                        double dDistance = ssOut._dDistBetweenCenters;
                                        iOppSurface = i;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (_entities[iRefMainEntity].IsCylindrical)
            {
                for (int i = 0; i < _entities.Count(); i++)
                {
                    if (i != iRefMainEntity)
                    {
                        if (_entities[i].IsCylindrical && _entities[i].Vertices != null)
                        {
                            CustomEntity currentEntity = _entities[i];
                            // Cylindrical branch: candidates are other cylindrical faces with
                            // vertices that share the main axis. The other generatrix is projected
                            // onto the main one and must overlap it by more than _dTolerance. The
                            // smallest radius difference above _dTolerance wins, e.g. a main
                            // radius of 20 with candidates of 22 and 25 gives 2.
                            if (mainEntity.SameAxis(currentEntity))
                            {
                                //All generatrix are aligned with the x-axes
                                //A coordinate parameter is associated to the projection on the first generatrix of each point belonging to the second generatrix
                                Segment3D mainSegment = new Segment3D(mainEntity.Generatrix.StartPoint,
                                    mainEntity.Generatrix.EndPoint);
                                Segment3D currentSegment = new Segment3D(
                                    currentEntity.Generatrix.StartPoint.ProjectTo(mainSegment),
                                    currentEntity.Generatrix.EndPoint.ProjectTo(mainSegment));

                                if (CustomLib2D.AreColinearAndIntersected(mainSegment, currentSegment,
                                        out Segment3D overlappingSegment, out List<Segment3D> lExcludedSegments, _dTolerance))
                                {
                                        
                                    if (overlappingSegment != null && overlappingSegment.Length > _dTolerance)
                                    {
                                        //Get the radius difference
                                        double dDif = Math.Abs(currentEntity.Radius - mainEntity.Radius);
                                        if (dDif > _dTolerance && dDif < dSheetThickiness)
                                        {
                                            dSheetThickiness = dDif;
                                            iOppSurface = i;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (_entities[iRefMainEntity].IsConical)
            {
                CustomEntity mainEntity2 = _entities[iRefMainEntity];
                double dMin = 1000000;
                for (int i = 0; i < _entities.Count(); i++)
                {
                    if ((i != iRefMainEntity)&& _entities[i].IsConical)
                    {
                        CustomEntity tmpEntity = _entities[i];

                        // Conical branch: another cone qualifies when its axis is parallel to the
                        // main axis in either sense, the line between the two centres runs along
                        // that axis within dDistanceTolerance, and its radius differs by more than
                        // that tolerance.
                        if ( CustomLib3D.DistanceTo(tmpEntity.Axis, mainEntity2.Axis)<dDistanceTolerance ||
                             CustomLib3D.DistanceTo(tmpEntity.Axis, -1 *mainEntity2.Axis) < dDistanceTolerance)
                        {               
                            Vector3D oNormVector = new Vector3D(tmpEntity.Center, mainEntity2.Center);
                            oNormVector.Normalize();
                                
                            double dist = CustomLib3D.DistanceTo(oNormVector, mainEntity2.Axis);
                            double dist2 = CustomLib3D.DistanceTo(oNormVector, -1 * mainEntity2.Axis);

                            if (dist < dDistanceTolerance || dist2 < dDistanceTolerance)
                            {
                                if (Math.Abs(tmpEntity.Radius - mainEntity2.Radius) > dDistanceTolerance && tmpEntity.ExtEdges!=null)
                                {
                                    Point3D oPointOnMainSurface;
                                    mainEntity2.ClosestPointTo(tmpEntity.ExtEdges.StartPoint, out oPointOnMainSurface);
                                    double dDistSheetThickness = tmpEntity.ExtEdges.StartPoint.DistanceTo(oPointOnMainSurface);
                                    // Distance from the other cone's boundary start point to the
                                    // main cone. The nearest such cone in the list wins.
                                    if (dDistSheetThickness > dDistanceTolerance && dDistSheetThickness < dMin)
                                    {
                                        dMin = dDistSheetThickness;
                                        iOppSurface = i;
                                    }
                                }
                            }
                        }
                    }
                }
                // dMin stays 1000000 when no cone qualifies, so the rounding keeps the sentinel
                // value.
                dSheetThickiness = Math.Round(dMin, 2);
            }

            LogCustomManager.WriteLog("DetectSheetThickness() - dSheetThickness: " + dSheetThickiness, true);

            if (dSheetThickiness > dMaxSheetThickness)
            {
                LogCustomManager.WriteLog("DetectSheetThickness(): Error", true);
            }
            dSheetThickiness = Math.Round(dSheetThickiness, 2);
            LogCustomManager.WriteLog("DetectSheetThicknessSub(): End", true);
            return dSheetThickiness;
        }

        /// <summary>
        ///     Gets the object entities from list.
        /// </summary>
        /// <param name="iRefMainEntity">
        /// </param>
        /// <param name="dSheetThickness">sheet thickness value</param>
        /// <param name="exceptedEntities">The excepted entities.</param>
        /// <returns>Indices of the object entities, empty if the iteration limit has been reached</returns>
        public List<int> GetObjectEntitiesFromList(ref int iRefMainEntity, double dSheetThickness, List<int> exceptedEntities)
        {
            // Returns an empty list for an out-of-range index or when GetContourSurfaces reports
            // its iteration limit, and only the main face when no opposite face is found.
            // Otherwise the main face comes first, then the contour faces added by
            // GetContourSurfaces, and the opposite face last. iRefMainEntity is ref because the
            // two faces may be swapped below, and the caller receives the swapped index.
            List<int> retainedEntities = new List<int>();

            // Angular tolerance for the opposite-face and contour searches, also reused as the
            // diagonal-length threshold when two non-planar faces are compared.
            double dMaxAngle = 0.01;

            if (iRefMainEntity > -1 && iRefMainEntity < _entities.Count())
            {
                // Cylindrical and conical faces use GetOppositeCylSurface, which can also update
                // the warning list and the chamfered-surface lists; other faces use
                // GetOppositeSurface. Both receive exceptedEntities.
                int iOppRefMainEntity = _entities[iRefMainEntity].IsCylindrical || _entities[iRefMainEntity].IsConical
                    ? CustomLib3D.GetOppositeCylSurface(iRefMainEntity, dSheetThickness, _entities, exceptedEntities, dMaxAngle, ref _lsWarnings,
                        ref _iInteriorSurfaceChamfered, ref _iExteriorSurfaceChamfered)
                    : CustomLib3D.GetOppositeSurface(iRefMainEntity, dSheetThickness, _entities, exceptedEntities);

                if (iOppRefMainEntity < 0 && _entities[iRefMainEntity].IsCylindrical)
                {   //Copmm 90: Chamfer between both surfaces
                    // Retry for cylinders only, with _dDisplayTolerance in place of 0.01.
                    iOppRefMainEntity = CustomLib3D.GetOppositeCylSurface(iRefMainEntity, dSheetThickness, _entities,
                        exceptedEntities, _dDisplayTolerance, ref _lsWarnings, ref _iInteriorSurfaceChamfered, ref _iExteriorSurfaceChamfered);
                }

                if (iOppRefMainEntity > -1)
                {
                    // Only a planar main face supplies a normal to GetContourSurfaces; for any
                    // other face it receives null.
                    Vector3D mainNormalVector = null;
                    if (_entities[iRefMainEntity].IsPlanar)
                    {
                        mainNormalVector = _entities[iRefMainEntity].PlanarPlane.AxisZ;
                    }
                    else if (_entities[iRefMainEntity].IsCylindrical && _entities[iOppRefMainEntity].IsCylindrical)
                    {
                        // For two cylinders the smaller radius becomes the main face, e.g. radii
                        // 10 and 12 make the radius-10 face main.
                        if (_entities[iRefMainEntity].Radius > _entities[iOppRefMainEntity].Radius)
                        {
                            int iTmp = iRefMainEntity;
                            iRefMainEntity = iOppRefMainEntity;
                            iOppRefMainEntity = iTmp;
                        }
                    }
                    else
                    {
                        // Other pairs with a non-planar main face: the face with the shorter
                        // bounding-box diagonal becomes main when the two diagonals differ by more
                        // than 0.01.
                        double dDiag1 = _entities[iRefMainEntity].BoundingBox._pA.DistanceTo(_entities[iRefMainEntity].BoundingBox._pB);
                        double dDiag2 = _entities[iOppRefMainEntity].BoundingBox._pA.DistanceTo(_entities[iOppRefMainEntity].BoundingBox._pB);
                        if (dDiag1 > dDiag2 && Math.Abs(dDiag1 - dDiag2) > dMaxAngle)
                        {
                            int iTmp = iRefMainEntity;
                            iRefMainEntity = iOppRefMainEntity;
                            iOppRefMainEntity = iTmp;
                        }
                    }


                    // A return of 1 from GetContourSurfaces restarts collection from a fresh list
                    // holding only the main face; -2 aborts with an empty result; any other value
                    // ends the loop.
                    int CompleteLoop = 1;
                    // the first time we copy the _objectEntities of the GetContourSurfaces(...)
                    while (CompleteLoop == 1)
                    {
                        retainedEntities = new List<int>();
                        retainedEntities.Add(iRefMainEntity);
                        CompleteLoop = GetContourSurfaces(iRefMainEntity, iOppRefMainEntity, dMaxAngle,
                            mainNormalVector, dSheetThickness, ref retainedEntities);

                        if (CompleteLoop == -2)
                        {
                            // Iteration limit has been reached
                            return new List<int>();
                        }
                    }


                    retainedEntities.Add(iOppRefMainEntity);
                }
                else
                {
                    retainedEntities.Add(iRefMainEntity);
                }
            }

            return retainedEntities;
        }


        /// <summary>
        /// Detects the chamfer.
        /// </summary>
        /// <param name="iBottomSurf">The i bottom surf.</param>
        /// <param name="iTopSurf">The i top surf.</param>
        /// <param name="lContourSurfaces">The l contour surfaces.</param>
        private void DetectChamfer(int iBottomSurf, int iTopSurf, List<int> lContourSurfaces)
        {
            if ((iBottomSurf > -1) && (iTopSurf > -1) && (lContourSurfaces != null))
            {
                var oBottomSurf = _entities[iBottomSurf];
                var oTopSurf = _entities[iTopSurf];

                if (oBottomSurf.IsPlanar && oTopSurf.IsPlanar)
                {
                    var oBottomNormal = oBottomSurf.Normal(0, 0);

                    for (int i = 0; i < lContourSurfaces.Count; i++)
                    {
                        CustomEntity oIntermediate = _entities[lContourSurfaces[i]];
                        if (oIntermediate.IsPlanar)
                        {
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Determines whether [is circle] [the specified ic].
        /// </summary>
        /// <param name="Ic">The ic.</param>
        /// <returns>
        ///   <c>true</c> if [is circle] [the specified ic]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsCircle(ICurve Ic)
        {
            // Arc objects are also Circle objects, so the second test keeps arcs out; only full
            // circles return true, and null returns false.
            bool cRes = (Ic as Circle != null && Ic as Arc == null);
            return cRes;
        }

        /// <summary>
        /// Computes the c curve to circle.
        /// </summary>
        /// <param name="CP">The CP.</param>
        /// <returns></returns>
        public CompositeCurve ComputeCCurveToCircle(CompositeCurve CP)
        {
            // A composite that is already a single full circle is returned unchanged. Otherwise,
            // when every member is an Arc and all centres lie within 1e-2 of the first arc's
            // centre, a new composite holding one circle is returned; any other input is returned
            // as given.
            List<ICurve> lC = CP.CurveList;
            if (lC.Count != 1 || !IsCircle(lC[0]))
            {
                bool bAbort = false;
                foreach (var ic in lC)
                {
                    if (ic as Arc == null)
                    {
                        bAbort = true;
                        break;
                    }
                }

                if (!bAbort)
                {
                    Point3D center = ((lC[0] as Arc) as Circle).Center;
                    foreach (var ic in lC)
                    {
                        if (((ic as Arc) as Circle).Center.DistanceTo(center) > 1e-2)
                        {
                            bAbort = true;
                            break;
                        }
                    }
                    if (!bAbort)
                    {
                        var R = lC[0] as Arc;
                        // The circle takes the first arc's plane and radius, and its centre in
                        // that plane's 2D coordinates, so the 3D centre is projected onto the
                        // plane first.
                        Point2D N = R.Plane.Project(R.Center);
                        var c = new Circle(R.Plane, N, R.Radius);
                        CompositeCurve cNew = new CompositeCurve(c);
                        return cNew;
                    }
                }
            }

            return CP;
        }
    }
}
