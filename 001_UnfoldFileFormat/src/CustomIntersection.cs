/*
 * Holds one intersection between an entity and a processing-surface object as a list of 3D
 * segments, plus a flag that says which way the next move goes, and can move that intersection to
 * the opposite sheet face. Both flip methods look up the shared ProcSurfaceObjectList.ProcSurfObj
 * entry by the stored index, reverse each segment, shift it by that object's DepthDirection (added
 * when the flag is set, subtracted otherwise) and toggle the flag, so two flips in a row restore
 * the segments. FlipIntersection2 then tries to snap a lone segment onto a matching chamfer
 * contour of that object, removing the contour and moving the object's points to the new segment.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System.Collections.Generic;
using Geometry = devDept.Geometry;

namespace UnfoldFileFormat
{
    public class CustomIntersection
    {
        #region variables
        /// <summary>
        /// Index of the entity this intersection belongs to; -1 means none is set.
        /// </summary>
        private int _iEntity;
        /// <summary>
        /// Index into ProcSurfaceObjectList.ProcSurfObj; both flip methods do nothing while it is
        /// -1, the default.
        /// </summary>
        private int _iProcSurfaceObject;
        private List<Geometry.Segment3D> _lSegIntersection = null;
        /// <summary>
        /// Chooses the sign of the DepthDirection shift in the flip methods: set means the next
        /// flip adds DepthDirection, cleared means it subtracts it; each flip toggles it.
        /// </summary>
        private bool _bInteriorSheetProcSurf;
        private bool _bHoleIntersection;
        #endregion

        #region properties
        public int EntityIndex { get => _iEntity; set => _iEntity = value; }
        public int ProcSurfaceObjectIndex {get => _iProcSurfaceObject; set => _iProcSurfaceObject = value;}
        public List<Geometry.Segment3D> LSegIntersection { get => _lSegIntersection; set => _lSegIntersection = value;}
        public bool InteriorSheetProcSurf { get => _bInteriorSheetProcSurf; set => _bInteriorSheetProcSurf = value;} 
        public bool Holeintersection { get => _bHoleIntersection; set => _bHoleIntersection = value; }
        #endregion
       
        /// <summary>
        /// Starts with no entity or processing-surface object (-1), an empty segment list, the flag
        /// set and no hole intersection, so flipping does nothing until ProcSurfaceObjectIndex is
        /// assigned.
        /// </summary>
        public CustomIntersection()
        {
            _iEntity = -1;
            _iProcSurfaceObject = -1;
            _lSegIntersection = new List<Geometry.Segment3D>();
            _bInteriorSheetProcSurf = true;
            _bHoleIntersection = false;
        }

        public CustomIntersection(int iEntity, int iProcSurfaceObject, List<Geometry.Segment3D> lSegIntersection, bool bInteriorSheetProcSurf, bool bHoleIntersection)
        {
            _iEntity = iEntity;
            _iProcSurfaceObject = iProcSurfaceObject;
            // A null list becomes an empty one so the flip loops and the Count check in
            // FlipIntersection2 never meet null; a non-null list is stored as the same reference,
            // so the caller's later edits to it show here.
            if (lSegIntersection == null)
            {
                _lSegIntersection = new List<Geometry.Segment3D>();
            }
            else
            {
                _lSegIntersection = lSegIntersection;
            }
            _bInteriorSheetProcSurf = bInteriorSheetProcSurf;
            _bHoleIntersection = bHoleIntersection;
        }

        /// <summary>
        /// Moves every segment to the opposite face and reverses it. Example: P0=(0,0,0),
        /// P1=(10,0,0), DepthDirection=(0,0,2) with the flag set gives P0=(10,0,2), P1=(0,0,2) and
        /// clears the flag; a second call subtracts (0,0,2) and reverses again, restoring the
        /// input. A new list replaces the old one instead of editing segments in place. Returns 0
        /// in every case.
        /// </summary>
        public int FlipIntersection()
        {
            if (_iProcSurfaceObject > -1)
            {
                ProcSurfaceObject currentProcSurfaceObject = ProcSurfaceObjectList.ProcSurfObj[_iProcSurfaceObject];
                List<Geometry.Segment3D> lSegIntersectionFlipped = new List<Geometry.Segment3D>();
                if (this._bInteriorSheetProcSurf)
                {
                    foreach (var seg in LSegIntersection)
                    {
                        lSegIntersectionFlipped.Add(new Geometry.Segment3D(seg.P1 + currentProcSurfaceObject.DepthDirection, seg.P0 + currentProcSurfaceObject.DepthDirection));
                    }
                }
                else
                {
                    foreach (var seg in LSegIntersection)
                    {
                        lSegIntersectionFlipped.Add(new Geometry.Segment3D(seg.P1 - currentProcSurfaceObject.DepthDirection, seg.P0 - currentProcSurfaceObject.DepthDirection));
                    }
                }
                _lSegIntersection = lSegIntersectionFlipped;
                _bInteriorSheetProcSurf = !_bInteriorSheetProcSurf;
            }
            return 0;
        }


        /// <summary>
        /// Same flip as FlipIntersection but only for exactly one segment; lists of any other size
        /// are left untouched. Returns 0 in every case.
        /// </summary>
        public int FlipIntersection2()
        {
            if (_iProcSurfaceObject > -1 && _lSegIntersection.Count == 1)
            {
                ProcSurfaceObject currentProcSurfaceObject = ProcSurfaceObjectList.ProcSurfObj[_iProcSurfaceObject];
                Geometry.Segment3D tmpSeg;
                if (this._bInteriorSheetProcSurf)
                {
                    tmpSeg=new Geometry.Segment3D(_lSegIntersection[0].P1 + currentProcSurfaceObject.DepthDirection, _lSegIntersection[0].P0 + currentProcSurfaceObject.DepthDirection);
                }
                else
                {
                    tmpSeg = new Geometry.Segment3D(_lSegIntersection[0].P1 - currentProcSurfaceObject.DepthDirection, _lSegIntersection[0].P0 - currentProcSurfaceObject.DepthDirection);
                }
                _lSegIntersection = new List<Geometry.Segment3D>() { tmpSeg };
                _bInteriorSheetProcSurf = !_bInteriorSheetProcSurf;

                /// <summary>
                /// Je suis sur un intesection qui fait une erreur de propagation sans nécéssité de brider la propagation sur le secteur filetage
                /// Le principe est donc de vérifier dans la ProcSurfObject si il n'existe pas une controur fermé dont: 
                /// - la longueur de sa courbe compositve est proportionnel à la longueur de la surface de profération
                /// - la courbe contient une droite telque que son vecteur directeur est paralléle au segment actuel
                /// et que sa position d'origine fait partie de la surface de projétion
                /// 
                /// Si oui, je remplace le segment actuel par la ligne qui se situe sur ce contours
                /// </summary>
                ICurve tmpCurve;
                Vector3D tmpLineDirection;
                Vector3D segDirection = new Vector3D(tmpSeg.P0, tmpSeg.P1);
                // The flipped segment stays the reference for the length ratio, the projection
                // test and the point replacement below, while tmpSeg may be overwritten by a
                // contour line.
                Geometry.Segment3D originalSeg = tmpSeg;
                segDirection.Normalize();
                Geometry.Segment3D seg;
                // One user tolerance serves both the parallel test on unit directions and the
                // later check of whether the chosen line runs the same way as the segment.
                double tol = UnfoldSettings.UserMode._dTolerance;
                int candidateIndex = -1;
                for (int i = 0; i < currentProcSurfaceObject.IntContour.Count; i++)
                {
                    CustomContour intSurf = currentProcSurfaceObject.IntContour[i];
                    // Ratio of contour length to segment length; only chamfer contours with a
                    // ratio strictly between 0.5 and 2 are examined. Example: a 15 mm contour
                    // against a 10 mm segment gives 1.5 and is checked, a 25 mm one gives 2.5 and
                    // is skipped.
                    double ratio = intSurf.CompositeCurve.Length() / originalSeg.Length;
                    if (intSurf.ContourType == ContourType.ChamferInterior|| intSurf.ContourType == ContourType.ChamferExterior)
                    {
                        if (ratio > 0.5 && ratio < 2)
                        {
                            // chek the if direction is parallel:
                            for (int j = 0; j < intSurf.CompositeCurve.CurveList.Count; j++)
                            {
                                tmpCurve = intSurf.CompositeCurve.CurveList[j];
                                if (tmpCurve.GetType().Name == "Line")
                                {
                                    tmpLineDirection = new Vector3D(tmpCurve.StartPoint, tmpCurve.EndPoint);
                                    tmpLineDirection.Normalize();
                                    // Parallel in either sense: the line's unit direction matches
                                    // the segment's direction or its negation within tolerance.
                                    if (CustomLib3D.DistanceTo(segDirection, tmpLineDirection) < tol || CustomLib3D.DistanceTo(segDirection, -1 * tmpLineDirection) < tol)
                                    {
                                        // The flag was already toggled above, so it now reflects
                                        // the face the flipped segment lies on: when set the line
                                        // is taken as drawn, otherwise it is reversed and shifted
                                        // by +DepthDirection.
                                        seg = _bInteriorSheetProcSurf ? new Geometry.Segment3D(tmpCurve.StartPoint, tmpCurve.EndPoint) : new Geometry.Segment3D(tmpCurve.EndPoint + currentProcSurfaceObject.DepthDirection, tmpCurve.StartPoint + currentProcSurfaceObject.DepthDirection);
                                        // Accepts the line only if its start lies within 40% of
                                        // the object's Direction length from the segment's line;
                                        // the first accepted line ends both loops, so earlier
                                        // contours win.
                                        if (seg.P0.ProjectTo(originalSeg).DistanceTo(seg.P0) < currentProcSurfaceObject.Direction.Length * 0.4)
                                        {
                                            tmpSeg = seg;
                                            candidateIndex = i;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (candidateIndex > -1)
                            {
                                break;
                            }
                        }
                    }
                }
                if (candidateIndex > -1)
                {
                    // The matched contour is dropped from IntContour by rebuilding the list
                    // without that index, so a later call cannot match it again.
                    List<CustomContour> lctmp = new List<CustomContour>();
                    for (int i = 0; i < currentProcSurfaceObject.IntContour.Count; i++)
                    {
                        if (i != candidateIndex)
                        {
                            lctmp.Add(currentProcSurfaceObject.IntContour[i]);
                        }
                    }
                    currentProcSurfaceObject.IntContour = lctmp;
                    // replace point orefore inseting new intersection segment
                    Vector3D tmpSegDirection = new Vector3D(tmpSeg.P0, tmpSeg.P1);
                    tmpSegDirection.Normalize();
                    // If the chosen line runs opposite to the segment, the original ends are
                    // mapped crosswise (P0 to the new P1, P1 to the new P0); otherwise each end
                    // maps to the same-named end.
                    if (CustomLib3D.DistanceTo(tmpSegDirection, segDirection) > tol)
                    {
                        currentProcSurfaceObject.ReplacePoint(originalSeg.P0, tmpSeg.P1, false);
                        currentProcSurfaceObject.ReplacePoint(originalSeg.P1, tmpSeg.P0, false);
                    }
                    else
                    {
                        currentProcSurfaceObject.ReplacePoint(originalSeg.P0, tmpSeg.P0, false);
                        currentProcSurfaceObject.ReplacePoint(originalSeg.P1, tmpSeg.P1, false);
                    }
                }
                // Stores either the flipped segment or, when a contour matched, the contour line
                // as the single intersection segment.
                _lSegIntersection = new List<Geometry.Segment3D>() { tmpSeg };
            }
            return 0;
        }
    }
}
