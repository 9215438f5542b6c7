/*
 * Analyses one CAD part as a sheet-metal or profile item. Regen turns the original Eyeshot
 * entities into CustomEntity surfaces, asks CustomBoundingBox for the sheet thickness and the
 * indexes of the main bottom and top surfaces, then lets UpdateMainBoundingBox merge surfaces and
 * build _mainBB. The surface list, the two indexes and _mainBB are shared state that every later
 * service reads, so any change to the list must re-resolve the indexes. From that state,
 * AreSimilar compares two parts, DetectCutAndHoles measures cuts and holes through GetFaceSection
 * and Section, and SectionAnalysis slices the part with planes to pick a product template.
 * GetTransformedEntities moves the surfaces into viewport space once, guarded by
 * _bTransformationApplied, which Regen resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using
    devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System.Windows.Forms;
using System.Drawing;
using ZalnoBex;
using UnfoldSettings;
using Color = System.Drawing.Color;
using DraleRix;
using IxreZa;
using log4net;
using System.Drawing.Design;
using ACADColorMgr;

namespace UnfoldFileFormat
{
    /* PartStatistics (formerly ProductStatistics) corresponds to a part (block and / or entities) of a product. The goal of this object is to detect the entities forming the bottom surface of the sheet metal product. The bottom surface of a sheet metal is the surface with the biggest area. If no surface has the biggest area, there is several possibilities :
    - bottom and top surfaces are identical (see BOTTOM_TOP_SURFACES_ARE_IDENTICAL flag in MARKING_ERROR_TYPE)
    - there is not enough bottom surface and then a protective film is used (see PROTECTIVE_FILM_ON_BOTTOM flag in MARKING_ERROR_TYPE).
    MainTopSurface is deducted from mainBottomSurface by checking that only 1 surface is :
    - parallel to mainBottomSurface
    - with a separation distance equal to the sheet thickness of the product. For such a surface, we say that it defines the sheet thickness.
    Eyeshot needs the faces and edges that define a solid. The overall life of this object is to detect such faces in a user cad file.
    In XPert there is the need for rotation around an axis :
    the main part is read and stored in this PartStatistics object.
    Its characteristics are exported to the PLC
    the PartStatistics object is then stored in exported .THD file,
    then all following parts are also exported as .THD files (to collect cutting and marking characteristics),
    but they are read as 'mirror' parts of the main part.
    Thus, in order to compare transformed elements, we apply the inverse of the transformation to the main part characteristics.
     */

    public class PartStatistics
    {
        #region class variables

        // list of entities linked to this part in Eyeshot visualisation environment
        // new concept "_transformation" : a PartStatistics object keeps all its datas in the same space as the viewport. If modifications are made into this viewport, then the _transformation must be updated.
        private List<Entity> _lOrigEntities;    // real entities
        /// <summary>
        /// Analysis surfaces built from _lOrigEntities by Regen (or a single loop entity by
        /// Regen2D). _iMainBottomSurface and _iMainTopSurface are indexes into this list, so any
        /// removal or reordering must re-resolve them, as UpdateMainBoundingBox does with IndexOf.
        /// </summary>
        private List<CustomEntity> _lEntities;  // surfaces

        /// <summary>
        /// Set to true by InitMain and at the start of Regen, and set to false when Regen or
        /// Regen2D finishes. While it is true, the MainBB getter may fall back to the fast box
        /// built from the first original entity.
        /// </summary>
        private bool _bNeedRegen; // to determine when we must regen the object, typically when Move is issued.

        // arrays of datas for storing related CAD and product infos
        public string _sName;
        /// <summary>
        /// Built by UpdateMainBoundingBox around the surface list, or lazily by GetFastMainBB. It
        /// stays null when the thickness limit makes UpdateMainBoundingBox skip, and most services
        /// below test it for null before doing any work.
        /// </summary>
        private CustomBoundingBox _mainBB; // the BB of the set of entities
        // we know the thickness of the sheet metal simply useful to know if a part requests a bend simulation
        // _dSheetThickness = _dOrigSheetThickness initially (no modification) ; this concept is used only int he material allocation process
        public double _dOrigSheetThickness; // the initial thickness
        /// <summary>
        /// Written by Regen, SetFirstSurface and by GetInfosFromBrepSection for tubes and angles;
        /// each of these writers copies the same value into _dOrigSheetThickness at once.
        /// </summary>
        public double _dSheetThickness; // the thickness that we can modify in this lib
          // we know the main surfaces and thickness of a volume (strongly deducted and stored within services, better than deducting later each time)
        public int _iMainBottomSurface, _iMainTopSurface;
        /// <summary>
        /// Within this class it is only reset to -1 by InitMain; it is an index into _lEntities
        /// like the two main-surface indexes, with -1 meaning none.
        /// </summary>
        public int _iProtectiveFilmOnMainBottomSurface; // calculated only tin case of PROTECTIVE_FILM_ON_BOTTOM, which help to solve the non-detection of similarities in bending parts
        /// <summary>
        /// Each element is the array returned by Section for one cutting plane: the outer loop
        /// first, then the hole loops. Regen clears it, SectionAnalysis fills it, and
        /// GetInfosFromBrepSection classifies the part from it.
        /// </summary>
        public List<ICurve[]> _lSections;
        /// <summary>
        /// Set by Regen when the surfaces form a full cylinder (one surface, or two cylindrical
        /// halves that join into one), or when advanced analysis leaves a cylindrical bottom with
        /// no sections and fewer than five surfaces.
        /// </summary>
        public bool _bTappingSurface; // to avoid section analysis on TAPPING SURFACE and thus corrupt the detection of the part !
        /// <summary>
        /// -1 means no profile was recognised; GetInfos and GetInfosFromBrepSection reset it to -1
        /// before they try to set it from DraleRix.GetInfos.GetIDProductTemplate.
        /// </summary>
        public int _iIDProductTemplate = -1;
        /// <summary>
        /// Profile dimensions whose meaning depends on the classifier: in GetInfos, _dSection1 is
        /// the middle and _dSection2 the smallest box size; in GetInfosFromBrepSection they hold
        /// the detected outer sizes, diameters or flange and section heights.
        /// </summary>
        public double _dSection1;
        public double _dSection2;

        // used in 2 different contexts
        // context 1 : fill of XPERT THD information in CutPlacementActor
        // context 2 : similarities search
        private double _dBottomCutPerimeter, _dTopCutPerimeter, _dBottomCutArea, _dTopCutArea;
        /// <summary>
        /// Parallel lists filled by DetectCutAndHoles with one entry per pair of matching inner
        /// loops, so index i of each list describes the same hole; the diameter is 0.0 when the
        /// kept loop is not a single Circle.
        /// </summary>
        private List<double> _lHolePerimeter, _lHoleArea, _lHoleDiameter;

        // useful for XPert, to store the rotation applied to the main part BB
        public devDept.Geometry.Transformation _transformation;
        /// <summary>
        /// Ensures _transformation is applied to the surfaces at most once. Regen resets it to
        /// false because it rebuilds untransformed surfaces, and it becomes true when Regen itself
        /// transforms a tapping cylinder or when GetTransformedEntities runs.
        /// </summary>
        public bool _bTransformationApplied = false;

        // number of sections computed
        private static int iCptSection;
        #endregion

        #region accessors
        /// <summary>
        /// The getter returns the live list, not a copy, and the setter swaps the list without
        /// touching the surface indexes, so a caller that replaces it must keep those indexes
        /// valid.
        /// </summary>
        public List<CustomEntity> Entities
        {
            get
            {
                return _lEntities;
            }
            set
            {
                _lEntities = value;
            }
        }
        public List<Entity> OrigEntities
        {
            get
            {
                return _lOrigEntities;
            }
            set
            {
                _lOrigEntities = value;
            }
        }
        public bool NeedRegen
        {
            get
            {
                return _bNeedRegen;
            }
            set
            {
                _bNeedRegen = value;
            }
        }
        /// <summary>
        /// Returns the cached box; a fast box is computed only when a regen is pending and no box
        /// exists yet, so after Regen has finished a null box stays null here.
        /// </summary>
        public CustomBoundingBox MainBB
        {
            get
            {
                if (_bNeedRegen && _mainBB == null)
                {
                    _mainBB = GetFastMainBB();
                }
                return _mainBB;
            }
            set
            {
                _mainBB = value;
            }
        }
        #endregion

        #region constructors
        public PartStatistics(
            string sBlockName,
            List<Entity> lEntities,
            double dTolerance,
            bool bForceRegen = false,
            devDept.Geometry.Transformation trans = null
            )
        {
            // InitMain must run first: it creates the lists and sets the -1 index sentinels that
            // Regen and its callees test.
            InitMain();

            _sName = sBlockName;
            // The caller's list object is stored as it is; Regen clones each entity before scaling
            // or converting it, so the entities themselves are not modified by the analysis.
            _lOrigEntities = lEntities;

            // Full detection runs at construction, so a new object already holds its surfaces,
            // thickness, surface indexes and, when a bottom surface was found below the thickness
            // limit, its main box.
            Regen(false, trans);
        }
        public PartStatistics(Block markingBlock) // fast constructor only used to compute the text length from marked letters
        {
            InitMain();

            _sName = markingBlock.Name;
            // ToList builds a new list holding the block's entities; Regen2D then reduces their
            // curves to a single CustomEntity and runs no 3D detection.
            _lOrigEntities = markingBlock.Entities.ToList();

            Regen2D();
        }
        /// <summary>
        /// Leaves the object empty with surface indexes at -1; nothing is detected until
        /// OrigEntities is filled and Regen is called.
        /// </summary>
        public PartStatistics()
        {
            InitMain();
        }
        /// <summary>
        /// Resets every analysis field to its empty state. Indexes of -1 mean "not detected"
        /// throughout the class, and _bNeedRegen is left true so the MainBB getter can use the fast
        /// box until a regen completes.
        /// </summary>
        public void InitMain()
        {
            _lOrigEntities = new List<Entity>();
            _lEntities = new List<CustomEntity>();
            _mainBB = null;
            _dOrigSheetThickness = 0;
            _dSheetThickness = 0;
            _iMainBottomSurface = -1;
            _iMainTopSurface = -1;
            _bNeedRegen = true;
            _iProtectiveFilmOnMainBottomSurface = -1;

            _dBottomCutPerimeter = 0;
            _dTopCutPerimeter = 0;
            _lHolePerimeter = new List<double>();
            _dBottomCutArea = 0;
            _dTopCutArea = 0;
            _lHoleArea = new List<double>();
            _lHoleDiameter = new List<double>();

            _lSections = new List<ICurve[]>();

            _transformation = null;
            _bTransformationApplied = false;

            _bTappingSurface = false;

            _iIDProductTemplate = -1;

            _dSection1 = 0;
            _dSection2 = 0;
        }

        #endregion constructors

        // Retourne un objet CustomBoundingBox constitué des éléments min max de l'objet appelant
        // essential to know the main dimensions of the part and to create templates
        private CustomBoundingBox GetFastMainBB()
        {
            // Uses only the box of the first original entity, so for a list of several entities
            // the result spans that entity alone. It returns null for a null or empty list, or
            // when that entity has no BoxMin.
            if (_lOrigEntities != null && _lOrigEntities.Count > 0 && _lOrigEntities[0].BoxMin != null)
            {
                return new CustomBoundingBox(_lOrigEntities[0].BoxMin, _lOrigEntities[0].BoxMax);
            }
            return null;
        }

        // used only in constructor with markingBlock as argument
        // In this case, we dont care about 3D, moreover, we for sure have a line (letter) or a circle (hole/dot) in the Entities
        public void Regen2D()
        {
            // The flag is cleared first because this path ends here: no thickness or surface
            // detection runs, so both main-surface indexes stay at -1.
            _bNeedRegen = false;
            if (_lOrigEntities != null)
            {
                ICurve iCurve;
                List<ICurve> lCurves = new List<ICurve>();
                foreach (Entity e in _lOrigEntities)
                {
                    // Each entity is cloned before being handed to loop extraction so the block's
                    // own entities are never altered; entities that are not ICurve give null and
                    // are dropped.
                    iCurve = e.Clone() as ICurve;
                    if (iCurve != null)
                    {
                        lCurves.Add(iCurve);
                    }
                }
                CompositeCurve compCurveExt;
                List<CompositeCurve> lHolesLoops;
                // Splits the curves into one outer loop and a list of hole loops; the boolean
                // options differ from those Section passes to the same call.
                CustomLib2D.ExtractLoops3D(
                    lCurves,
                    out compCurveExt,
                    out lHolesLoops,
                    false, false, true, false, true, true);
                // Appends rather than replaces: from the marking-block constructor the list is
                // empty, so it ends with exactly one entity, but a second call would add another.
                _lEntities.Add(new CustomEntity(compCurveExt, lHolesLoops));
            }
        }

        // we detech the bottom surface and the sheet thickness
        // For each entity, we create a new CustomEntity and attach to the corresponding analysis service
        // for a CustomEntity, a ktional constructor assesses all PLANAR, BSPLINE, CYLINDRICAL or CONICAL faces of a Brep
        public void Regen(bool bForceRegen = true, devDept.Geometry.Transformation trans = null)
        {
            // True while the lists are rebuilt, so a MainBB read during the rebuild may still take
            // the fast box; the flag is cleared at the very end on every path.
            _bNeedRegen = true;
            if (_lOrigEntities != null)
            {
                // The stored transform is reset with the new, untransformed surfaces, so
                // GetTransformedEntities will apply it again on its next call.
                _transformation = trans;
                _bTransformationApplied = false;
                _lEntities = new List<CustomEntity>();
                _lSections = new List<ICurve[]>();

                Surface s;
                CustomEntity cEnt;
                Entity eTemp;
                devDept.Geometry.Vector3D vScale = null;
                // A scaled transform is split: for scale factors (2, 2, 1) each clone is scaled by
                // (2, 2, 1), and the stored transform is right-multiplied by Scaling(0.5, 0.5, 1),
                // cancelling that scale on its input side so it is not applied a second time
                // later.
                if (_transformation != null && _transformation.IsScaled)
                {
                    vScale = new devDept.Geometry.Vector3D(_transformation.ScaleFactorX, _transformation.ScaleFactorY, _transformation.ScaleFactorZ);
                    _transformation = _transformation * new Scaling(1.0 / _transformation.ScaleFactorX, 1.0 / _transformation.ScaleFactorY, 1.0 / _transformation.ScaleFactorZ);
                }

                foreach (Entity e in _lOrigEntities)
                {
                    // Cloning keeps the caller's entities unscaled and unconverted; only the clone
                    // is scaled and analysed.
                    eTemp = e.Clone() as Entity;
                    if (vScale != null)
                    {
                        eTemp.Scale(vScale);
                    }

                    // Compares the runtime class's simple name, so only objects whose class is
                    // named exactly Brep take this branch. The first such entity supplies every
                    // surface: ConvertToSurfacesSub1 replaces the list, dropping surfaces added
                    // from earlier Surface entities, and the loop stops.
                    if (eTemp.GetType().Name == "Brep") // la piece est une Brep
                    {
                        Brep b = eTemp as Brep;
                        _lEntities = CustomLib3D.ConvertToSurfacesSub1(b, false);
                        break; // on a pas besoin de faire le traitement pour toutes les entities, vu qu'on GetSurface sur la brep d'en dessous !!
                    }
                    else
                    {
                        s = eTemp as Surface;
                        if (s != null)
                        {
                            // Each standalone Surface becomes one CustomEntity; those that end up
                            // without outer edges (ExtEdges null) are not kept, so later services
                            // can rely on ExtEdges for kept surfaces.
                            cEnt = new CustomEntity(s, false, false, true, true);
                            if (cEnt != null && cEnt.ExtEdges != null)
                            {
                                _lEntities.Add(cEnt);
                            }
                        }
                    }
                }
                if (_lEntities.Count > 0)
                {
                    bool bProtectiveFilm;
                    // DetectSheetThickness returns the thickness and fills both surface indexes,
                    // leaving -1 when it finds no bottom or top; the original thickness is copied
                    // so later edits of _dSheetThickness can be compared with it.
                    _dSheetThickness = CustomBoundingBox.DetectSheetThickness(_lEntities, out _iMainBottomSurface, out _iMainTopSurface, out bProtectiveFilm);
                    _dOrigSheetThickness = _dSheetThickness;

                    // Without a bottom surface only the tapping-cylinder cases are handled; any
                    // other shape keeps its surface list, indexes at -1 and no rebuilt main box.
                    if (_iMainBottomSurface == -1)
                    {
                        if (_lEntities.Count == 1 && _lEntities[0].IsFullCylinder())
                        {
                            _bTappingSurface = true;
                        }
                        else if (_lEntities.Count == 2 && _lEntities[0].IsCylindrical && _lEntities[1].IsCylindrical)
                        {
                            // Two cylindrical halves are joined; only when the join gives a full
                            // cylinder does the list shrink to that one entity and the part count
                            // as a tapping surface.
                            CustomEntity joinedCyl = CustomLib3D.JoinCyl(_lEntities[0], _lEntities[1], 0);
                            if (joinedCyl != null && joinedCyl.IsFullCylinder())
                            {
                                _lEntities = new List<CustomEntity>() { joinedCyl };
                                _bTappingSurface = true;
                            }
                        }

                        // For a tapping cylinder the stored transform is applied here, directly on
                        // the single surface, and the flag is set so GetTransformedEntities will
                        // not apply it a second time.
                        if (_bTappingSurface && _transformation != null && !_transformation.IsIdentity())
                        {
                            // we can't continue the normal process for XPert because bbox has gone too far, the cylindrical entities rotations can't be guessed back, and they can be misscalculated in the future
                            // for example, in previous versions, a rotated tapping surface was assumed to be a rect surface and wrong values were sent to the PLC !
                            _lEntities[0].TransformBy(_transformation);
                            _bTransformationApplied = true;
                        }
                    }
                    else
                    {
                        // Must run before SectionAnalysis: it may merge surfaces, re-resolve both
                        // indexes and build the _mainBB that SectionAnalysis requires.
                        UpdateMainBoundingBox();

                        // The same setting later makes SectionAnalysis choose
                        // GetInfosFromBrepSection, so on this path the section-based classifier
                        // always runs.
                        if (UnfoldSettings.SettingsManager.AskForAdvancedSectionAnalysis)
                        {
                            SectionAnalysis();

                            // A cylindrical bottom that produced no sections, on a part with fewer
                            // than five surfaces (for example three or four cylindrical faces), is
                            // also treated as a tapping surface.
                            if(_iMainBottomSurface>-1 && _lEntities[_iMainBottomSurface].IsCylindrical && _lSections.Count == 0 && _lEntities.Count<5)
                            {
                                _bTappingSurface = true;
                            }
                        }
                    }
                }
            }
            // Reached on every path, including a null original list, so the MainBB getter stops
            // using the fast fallback after any Regen.
            _bNeedRegen = false;
        }

        // _mainBB a BB en référence à l'axe GCS, pour pouvoir connaître les dimensions X,Y, Z des pièces
        public void UpdateMainBoundingBox()
        {
            // Parts at or above the configured maximum sheet thickness are skipped entirely,
            // leaving _mainBB and the surface list as they were.
            if (_dSheetThickness < UnfoldSettings.UserMode.MaxSheetThickness)
            {
                Surface mainBottomSurface;
                if (_lOrigEntities.Count > 1)
                {
                    mainBottomSurface = _lEntities[_iMainBottomSurface > -1 ? _iMainBottomSurface : 0].GetSurface();
                }
                else
                {
                    Entity entity = _lOrigEntities[0];
                }

                // Merging needs both main surfaces; with either index at -1 the box is built
                // straight from the current list.
                if (_iMainBottomSurface > -1 && _iMainTopSurface > -1)
                {
                    CustomEntity cEnt = _lEntities[_iMainBottomSurface];
                    // For a non-full surface, the join call collects into surfacesToJoin the
                    // surfaces it merges and updates the cptH and cptV counters; the top surface
                    // is processed only when the bottom pass reported a horizontal count above
                    // zero.
                    if (!cEnt.IsFullCylinder()) // dans le cas d'un surface entière, pas besoin de faire un sectionanalysis, on sait déjà que c'est une sheet est sa thickness est _dSheetThickness
                    {
                        List<CustomEntity> surfacesToJoin = new List<CustomEntity>();
                        int cptH, cptV;
                        cptH = 0;
                        cptV = 0;
                        CustomLib3D.JoinSurfacesSubForNonPlanarSurfaces(_iMainBottomSurface, 0, _lEntities, ref surfacesToJoin, ref cptH, ref cptV, 0, true);
                        if (cptH > 0)
                        {
                            CustomLib3D.JoinSurfacesSubForNonPlanarSurfaces(_iMainTopSurface, 0, _lEntities, ref surfacesToJoin, ref cptH, ref cptV, 0, true);
                        }
                        // References are taken before the removals because Remove shifts later
                        // elements; IndexOf then finds the new positions. Example: bottom at index
                        // 5 with entity 2 removed becomes index 4, and a removed main surface
                        // gives -1.
                        CustomEntity cBottom = _lEntities[_iMainBottomSurface];
                        CustomEntity cTop = _lEntities[_iMainTopSurface];
                        foreach (CustomEntity cToDelete in surfacesToJoin)
                        {
                            _lEntities.Remove(cToDelete);
                        }
                        _iMainBottomSurface = _lEntities.IndexOf(cBottom);
                        _iMainTopSurface = _lEntities.IndexOf(cTop);
                    }
                }
                // The box is built around all remaining surfaces with the bottom surface as
                // reference, or surface 0 when no bottom was found.
                _mainBB = new CustomBoundingBox(_lEntities, _iMainBottomSurface>-1? _iMainBottomSurface : 0, true);
            }
        }

        /* after the initial calculated min and max bouding boxes, we want to force the system taking the bottomsurface determined hereafter. useful for example for band cutter, when bbox min is fixed to the origine and bbox max is fixed (MaxOrMin = TRUE)
         */
        public void SetFirstSurface(int iMainEntity)
        {
            // Needs surfaces in the list and a non-negative surface index; otherwise nothing
            // changes.
            if (_lEntities.Count > 0 && iMainEntity> -1 && _lEntities != null)
            {
                // GeometryUtils recomputes, for the chosen face, its opposite face and the
                // distance between them with a 0.1 tolerance. Only when an opposite face is found
                // at a positive thickness are the indexes, both thicknesses and the main box
                // replaced; otherwise the earlier detection stays.
                GeometryUtils geometryUtils = new GeometryUtils(_lEntities, 0.1, ProcessType.LUF_FORMAT);
                if (geometryUtils != null)
                {
                    int iOppFace;
                    double dSheetThickness = geometryUtils.DetectSheetThicknessSub(iMainEntity, UnfoldSettings.UserMode.MaxSheetThickness, out iOppFace);
                    if (iOppFace > -1 && dSheetThickness > 0)
                    {
                        _iMainBottomSurface = iMainEntity;
                        _iMainTopSurface = iOppFace;
                        _dSheetThickness = dSheetThickness;
                        _dOrigSheetThickness = _dSheetThickness;
                        UpdateMainBoundingBox();
                    }
                }
            }
        }

        // Method to set a part useless = not a SHEEt metal part
        private void SetToUnusable()
        {
            // Emptying the list and setting both indexes to -1 makes every service that checks for
            // a bottom surface skip this part, and clearing the flag stops the MainBB fallback.
            _lEntities.Clear();
            _iMainBottomSurface = -1;
            _iMainTopSurface = -1;
            _bNeedRegen = false;
        }

        #region services métier
        /* as we want to ensure a CAD sample follow the templates of our database, we want to know if a part has a dimension drastically different from one XPert can handle (like a little cube of 1mm by 1 mm * 2mm) must be dropped away. We dont know in advance the cad unit used by the end user : mm, inch, 10cm ...
        the Bouding box is in GCS, we want to get back the average size of a large part but not the smallest one.
         */

        public static double GetBBMoy(CustomBoundingBox cbb)
        {
            // Returns the first of X, Y, Z that equals neither _dBoxMin nor _dBoxMax, else Z; 0
            // for a null box. If those fields hold the smallest and largest sizes, sizes (2, 10,
            // 50) give 10; with (10, 10, 2) both X and Y equal the maximum, so Z = 2 is returned.
            // Comparison is exact double equality.
            double dBBMoy = 0;
            if (cbb != null)
            {
                if (cbb._dBoxSizeX != cbb._dBoxMin && cbb._dBoxSizeX != cbb._dBoxMax)
                {
                    dBBMoy = cbb._dBoxSizeX;
                }
                else if (cbb._dBoxSizeY != cbb._dBoxMin && cbb._dBoxSizeY != cbb._dBoxMax)
                {
                    dBBMoy = cbb._dBoxSizeY;
                }
                else
                {
                    dBBMoy = cbb._dBoxSizeZ;
                }
            }
            return dBBMoy;
        }

        /* we notice that some parts present a convex/concave faults when the B-Spline cad model models a part legitimately a simply folded sheet without any other defect.
        This can deal incorrectly with similarities detection (top and bottom dimensions are not the same) and the way to cut it by PLC appears false
        This method helps to guess whether a part contains a convex fault (false) or contains a real folded part (true) :
        when the smallest dimension of bounding box is the thickness of the sheet metal previously determined, the part is not folded.
         */
        public bool ContainsFold()
        {
            // Defaults to true, so a part without a main box counts as folded. Example: a 200 ×
            // 100 × 2 plate with thickness 2 has smallest size 2, so it is flat (false); a 200 ×
            // 50 × 50 bracket of thickness 2 has smallest size 50, so it is folded (true).
            bool bFold = true;
            if (_mainBB != null)
            {
                List<double> dims = new List<double>(){
                    _mainBB._dBoxSizeX,
                    _mainBB._dBoxSizeY,
                    _mainBB._dBoxSizeZ };
                dims.Sort();

                if (Math.Abs(dims[0] - _dOrigSheetThickness) < UnfoldSettings.UserMode._dTolerance)
                {
                    bFold = false;
                }
            }
            return bFold;
        }

        /* fundamental service for the search of similarities
        XPert needs to know the surface condition of items.
        This method allows to answer correctly to this need :
        stored surface DETECTION is redundant (very time-consuming) with similar service implemented in CustomBoundingBox.
        This function allows to distinguish wheter or not the _mainBottomSurface and _mainTopSurface are identical ( see BOTTOM_TOP_SURFACES_ARE_IDENTICAL in MarkTypeStruct)
         */
        public bool AreSimilar(PartStatistics candidate, bool bAnalysis = false)
        {
            // Every requirement below must hold, otherwise the parts count as not similar: same
            // surface count and valid bottom and top indexes on both parts.
            bool bRes = false;
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            if (candidate != null && _lEntities != null && candidate._lEntities != null &&
            _lEntities.Count == candidate._lEntities.Count && _iMainBottomSurface > -1 && _iMainTopSurface > -1 && candidate._iMainBottomSurface > -1 && candidate._iMainTopSurface > -1)
            {
                bool bTopOnTop = false;

                // Compares the two main boxes first; a null box on this part gives false.
                bool bMainBBAreSimilar = (_mainBB != null && _mainBB.AreSimilar(candidate._mainBB)); // we test the global part

                // Eyeshot is surched for deducing ICurves from converted Surfaces, and thus, adjusting these entities to the right values
                // adjusting values statisfy to fit with a cube when using standard parameters
                // _dSheetThickness is stored in CustomBoundingBox

                bool bSheetThicknessAreSimilar = Math.Abs(_dSheetThickness - candidate._dSheetThickness) < dTolerance;

                // Main surfaces are compared in the same order first; if that fails the candidate
                // is tried flipped (its top against this bottom), and bTopOnTop records that so
                // later pairing swaps the candidate's surfaces.
                bool bMainSurfacesBBAreSimilar = false;
                if (_lEntities[_iMainBottomSurface].BoundingBox != null && _lEntities[_iMainTopSurface].BoundingBox != null &&
                candidate._lEntities[candidate._iMainBottomSurface].BoundingBox != null &&
                    candidate._lEntities[candidate._iMainTopSurface].BoundingBox != null)
                {

                    if (_lEntities[_iMainBottomSurface].BoundingBox.AreSimilar(candidate._lEntities[candidate._iMainBottomSurface].BoundingBox)
                        && _lEntities[_iMainTopSurface].BoundingBox.AreSimilar(candidate._lEntities[candidate._iMainTopSurface].BoundingBox))
                    {
                        bMainSurfacesBBAreSimilar = true;
                    }
                    else
                    {
                        bTopOnTop = true;

                        bMainSurfacesBBAreSimilar = (_lEntities[_iMainBottomSurface].BoundingBox.AreSimilar(candidate._lEntities[candidate._iMainTopSurface].BoundingBox)
                            && _lEntities[_iMainTopSurface].BoundingBox.AreSimilar(candidate._lEntities[candidate._iMainBottomSurface].BoundingBox));
                    }
                }
                // The detailed surface test runs only when the overall box, the thickness and the
                // main-surface boxes all agree.
                if (bMainBBAreSimilar && bSheetThicknessAreSimilar && bMainSurfacesBBAreSimilar)
                {
                    // Cylindrical bottom: this bottom must match the candidate's corresponding
                    // surface (using bAnalysis), and only then is the top compared; no transform
                    // is involved.
                    if (_lEntities[_iMainBottomSurface].IsCylindrical)
                    {
                        CustomEntity ce1 = _lEntities[_iMainBottomSurface];
                        CustomEntity ce2 = _lEntities[_iMainTopSurface];
                        CustomEntity ce3 = candidate._lEntities[bTopOnTop ? candidate._iMainTopSurface : candidate._iMainBottomSurface];
                        CustomEntity ce4 = candidate._lEntities[bTopOnTop ? candidate._iMainBottomSurface : candidate._iMainTopSurface];
                        if (ce1.AreSame(ce3, null, bAnalysis))
                        {
                            bRes = ce2.AreSame(ce4);
                        }
                    }
                    else if (_lEntities[_iMainBottomSurface].IsPlanar)
                    {
                        // Planar bottom: if this bottom does not match its counterpart ce3, it is
                        // tried against the other candidate main surface ce4, and the transform is
                        // built from whichever pairing matched. When neither matches, the
                        // transform toward ce3 is still used.
                        bool bCentAndPassingThroughVertex = false;
                        CustomEntity ce1 = _lEntities[_iMainBottomSurface];
                        CustomEntity ce2 = _lEntities[_iMainTopSurface];
                        CustomEntity ce3 = candidate._lEntities[bTopOnTop ? candidate._iMainTopSurface : candidate._iMainBottomSurface];
                        CustomEntity ce4 = candidate._lEntities[bTopOnTop ? candidate._iMainBottomSurface : candidate._iMainTopSurface];
                        if (!ce1.AreSame(ce3, null, bAnalysis))
                        {
                            bCentAndPassingThroughVertex = ce1.AreSame(ce4);
                        }

                        // the aim is to have the same transformation for comparing 2D entities one by one
                        devDept.Geometry.Transformation transfo = bCentAndPassingThroughVertex ? ce1.GetTransformation(ce4) : ce1.GetTransformation(ce3);

                        // we re-order the list of planers to match (for easyer comparison)
                        List<CustomEntity> lMainPlaners = _lEntities.OrderByDescending(x => x.Area).ToList();
                        // Both lists are sorted by descending area so matching starts with the
                        // large faces and can stop at the area cutoff below.
                        List<CustomEntity> lCandidatePlaners = candidate._lEntities.OrderByDescending(x => x.Area).ToList();
                        // Indexes of candidate surfaces already matched, so each candidate surface
                        // answers for one surface of this part at most.
                        List<int> candidatesDone = new List<int>();

                        bool bSameAreas = true;
                        bool bTransformedAreaFound;
                        for (int i = 0; i < lMainPlaners.Count; i++)
                        {
                            CustomEntity cEntM = lMainPlaners[i];
                            if (cEntM.IsPlanar)
                            {
                                // Planar surfaces under 1% of the largest surface (of any kind)
                                // end the comparison, since the sorting puts every later one below
                                // the cutoff. Example: with a largest area of 10000, faces under
                                // 100 are not compared.
                                if (cEntM.Area < lMainPlaners[0].Area * 0.01)
                                {
                                    break;
                                }
                                bTransformedAreaFound = false;
                                for (int j = 0; j < lCandidatePlaners.Count; j++)
                                {
                                    if (!candidatesDone.Contains(j))
                                    {
                                        CustomEntity cEntCand = lCandidatePlaners[j];
                                        // A match means the candidate surface equals this surface
                                        // once the shared transform is applied, which is why a
                                        // single transform was chosen from the main surfaces.
                                        if (cEntM.AreSame(cEntCand, transfo))
                                        {
                                            bTransformedAreaFound = true;
                                            candidatesDone.Add(j);
                                            break;
                                        }
                                    }
                                }
                                // One unmatched significant planar surface is enough to reject the
                                // pair.
                                if (!bTransformedAreaFound)
                                {
                                    bSameAreas = false;
                                    break;
                                }
                            }
                        }
                        // If the first pass failed and the transform toward ce4 has not been tried
                        // yet, the whole matching is repeated with that transform and a fresh set
                        // of used candidates.
                        if (!bSameAreas && !bCentAndPassingThroughVertex)
                        {
                            transfo = ce1.GetTransformation(ce4);
                            candidatesDone.Clear();
                            bSameAreas = true;
                            for (int i = 0; i < lMainPlaners.Count; i++)
                            {
                                CustomEntity cEntM = lMainPlaners[i];
                                if (cEntM.IsPlanar)
                                {
                                    if (cEntM.Area < lMainPlaners[0].Area * 0.01)
                                    {
                                        break;
                                    }
                                    bTransformedAreaFound = false;
                                    for (int j = 0; j < lCandidatePlaners.Count; j++)
                                    {
                                        if (!candidatesDone.Contains(j))
                                        {
                                            CustomEntity cEntCand = lCandidatePlaners[j];
                                            if (cEntM.AreSame(cEntCand, transfo))
                                            {
                                                bTransformedAreaFound = true;
                                                candidatesDone.Add(j);
                                                break;
                                            }
                                        }
                                    }
                                    if (!bTransformedAreaFound)
                                    {
                                        bSameAreas = false;
                                        break;
                                    }
                                }
                            }
                        }
                        // For planar parts the answer is the result of the last matching pass;
                        // parts whose bottom is neither cylindrical nor planar stay not similar.
                        bRes = bSameAreas;
                    }
                }
            }
            return bRes;
        }

        #endregion

        #region services utilitaires geometry
        /// <summary>
        /// Starts from the whole segment and repeatedly removes the spans covered by the hole loops
        /// of the bottom and top surfaces, then returns the midpoint of the remaining piece closest
        /// to the segment's midpoint. Returns null when either index is -1 or nothing remains.
        /// </summary>
        public devDept.Geometry.Point3D GetPointOutsideOfHoleForSectionAnalysis(Segment3D segAnalysis)
        {
            devDept.Geometry.Point3D res = null;
            List<Segment3D> lSegs = new List<Segment3D>() { segAnalysis };

            if (_iMainBottomSurface > -1 && _iMainTopSurface > -1)
            {
                CustomEntity cMain, cTop;
                cMain = _lEntities[_iMainBottomSurface];
                cTop = _lEntities[_iMainTopSurface];
                List<CompositeCurve> lLoops = new List<CompositeCurve>();
                // Holes of both main faces are used, so a point is kept only if it lies outside
                // the holes seen on either side.
                lLoops.AddRange(cMain.IntLCCEdges);
                lLoops.AddRange(cTop.IntLCCEdges);

                bool bSegModified = true;
                // lSegs is modified inside the foreach, which cannot go on after a change, so each
                // change breaks out of both loops and restarts the scan until a full pass changes
                // nothing.
                while (bSegModified)
                {
                    bSegModified = false;
                    foreach (Segment3D seg in lSegs)
                    {
                        foreach (CompositeCurve cc in lLoops)
                        {
                            List<Point3D> lP = new List<Point3D>();
                            // The direction comes from the full analysis segment rather than the
                            // current piece; every piece lies on that line, so the direction is
                            // the same.
                            devDept.Geometry.Vector3D unitV = (devDept.Geometry.Vector3D)new Segment3D(segAnalysis.P0, segAnalysis.P1);
                            unitV.Normalize();
                            foreach (ICurve iCurve in cc.CurveList)
                            {
                                // Each hole curve is reduced to points on the segment line: a
                                // circle gives its projected center ± radius along the line, an
                                // arc its projected start, mid and end points, any other curve its
                                // projected end points. MaximizeSeg turns them into the hole's
                                // extent on the line.
                                if (iCurve.GetType().Name == "Circle")
                                {
                                    Circle circle = iCurve as Circle;
                                    devDept.Geometry.Point3D centerProj = circle.Center.ProjectTo(segAnalysis);
                                    lP.Add(centerProj - unitV * circle.Radius);
                                    lP.Add(centerProj + unitV * circle.Radius);
                                }
                                else if (iCurve.GetType().Name == "Arc")
                                {
                                    Arc arc = iCurve as Arc;
                                    lP.Add(arc.StartPoint.ProjectTo(segAnalysis));
                                    lP.Add(arc.MidPoint.ProjectTo(segAnalysis));
                                    lP.Add(arc.EndPoint.ProjectTo(segAnalysis));
                                }
                                else
                                {
                                    lP.Add(iCurve.StartPoint.ProjectTo(segAnalysis));
                                    lP.Add(iCurve.EndPoint.ProjectTo(segAnalysis));
                                }
                            }
                            Segment3D segMaximized = CustomLib2D.MaximizeSeg(lP);
                            Segment3D segFinalToRemove;
                            List<Segment3D> lSeg2Add;
                            // When the piece and the hole's extent are colinear and overlap, the
                            // piece is replaced by the returned pieces, filtered as the next
                            // comment states.
                            if (CustomLib2D.AreColinearAndIntersected(seg, segMaximized, out segFinalToRemove, out lSeg2Add, UnfoldSettings.UserMode._dTolerance))
                            {
                                lSegs.Remove(seg);
                                // Only the pieces of seg itself are kept, not the hole's extent beyond it.
                                lSegs.AddRange(lSeg2Add.Where(x => x.MidPoint.IsInsideSeg(seg, UnfoldSettings.UserMode._dTolerance)));
                                bSegModified = true;
                                break;
                            }
                        }
                        if (bSegModified)
                        {
                            break;
                        }
                    }
                }

                // The kept point is the midpoint of the remaining piece nearest to the segment's
                // midpoint; pieces farther than the starting value of 1000000 are not considered.
                double dDistMin = 1000000;
                foreach (Segment3D s in lSegs)
                {
                    double dDist = s.MidPoint.DistanceTo(segAnalysis.MidPoint);
                    if (dDist < dDistMin)
                    {
                        dDistMin = dDist;
                        res = s.MidPoint;
                    }
                }
            }
            return res;
        }
        /* intersects the planar and cylindrical surfaces of the part with a plane and extracts the resulting loops (outer loop first, then the holes)
         */
        public List<ICurve> Section(
               devDept.Geometry.Plane intersectionPlane,
               double dTolerance
               )
        {
            // Static counter shared by all instances, incremented on every section call.
            iCptSection++;
            List<ICurve> lRes = new List<ICurve>();
            List<ICurve> lTmp = new List<ICurve>();
            // Only planar and cylindrical surfaces contribute pieces; conical, spline or other
            // surfaces are not cut.
            foreach (CustomEntity cEnt in _lEntities)
            {
                if (cEnt.IsPlanar)
                {
                    lTmp.AddRange(SectionSubForPlanarSurface(cEnt, intersectionPlane));
                }
                else if (cEnt.IsCylindrical)
                {
                    lTmp.AddRange(SectionSubForCylindricalSurface(cEnt, intersectionPlane));
                }
            }
            CompositeCurve compCurveExt;
            List<CompositeCurve> lHolesLoops;
            // Chains the pieces into one outer loop and hole loops. When no outer loop comes back,
            // all pieces are joined into one composite curve instead; either branch adds an
            // element, so the returned list is never empty.
            CustomLib2D.ExtractLoops3D(
                lTmp,
                out compCurveExt,
                out lHolesLoops,
                false, false, false, true, false, true);

            if (compCurveExt != null)
            {
                lRes.Add(compCurveExt);
                lRes.AddRange(lHolesLoops);
            }
            else
            {
                lRes.Add(CustomLib2D.CreateCompositeCurve(lTmp));
            }
            return lRes;
        }

        // we intersect by keeping the internal parameters of edge curves
        List<ICurve> SectionSubForPlanarSurface(
            CustomEntity cEnt,
            devDept.Geometry.Plane intersectionPlane
            )
        {
            // Only the surface's outer edges are cut. Edges crossing the plane at exactly one
            // point contribute that point, and the collected points become one Line through
            // MaximizeSeg. Example: a rectangle cut across its width hits two opposite edges once
            // each, giving the line between them.
            List<ICurve> lRes = new List<ICurve>();
            if (cEnt.ExtEdges != null)
            {
                List<Point3D> lPsMin = new List<Point3D>();
                Point3D[] _ps;
                foreach (ICurve c in cEnt.ExtEdges.CurveList)
                {
                    _ps = CustomLib2D.IntersectWith(c, intersectionPlane);
                    if (_ps != null && _ps.Count() > 0)
                    {
                        if (_ps.Count() > 1)
                        {
                            Segment3D segMaximized = CustomLib2D.MaximizeSeg(_ps.ToList());
                        }
                        else
                        {
                            lPsMin.AddRange(_ps);
                        }
                    }
                }
                if (lPsMin.Count > 1)
                {
                    Segment3D segM = CustomLib2D.MaximizeSeg(lPsMin);
                    lRes.Add(new devDept.Eyeshot.Entities.Line(segM.P0, segM.P1));
                }
            }
            return lRes;
        }
        List<ICurve> SectionSubForCylindricalSurface(
            CustomEntity cEnt,
            devDept.Geometry.Plane intersectionPlane
            )
        {
            List<ICurve> lRes = new List<ICurve>();
            if (cEnt.ExtEdges != null)
            {
                List<Point3D> lPsMin = new List<Point3D>();
                Point3D[] _ps;
                List<Point3D> psOnCylAxis = new List<Point3D>();
                // A full cylinder gives a whole Circle in the cutting plane with the entity's
                // radius, placed at the first point where the plane meets the generatrix; no edge
                // is examined.
                if (cEnt.IsFullCylinder())
                {
                    _ps = CustomLib2D.IntersectWith(cEnt.Generatrix, intersectionPlane);
                    if (_ps != null && _ps.Count() > 0)
                    {
                        Circle circle = new Circle(intersectionPlane, _ps[0], cEnt.Radius);

                        lRes.Add(circle);
                    }
                    return lRes;
                }

                // For a partial cylinder, curved edges supply a point (arc midpoint or curve
                // mid-domain point) used to place the axis, straight edges supply their crossing
                // with the plane, and circle edges are copied at the generatrix crossing.
                foreach (ICurve c in cEnt.ExtEdges.CurveList)
                {
                    if (c.GetType().Name == "Arc")
                    {
                        Arc arc = c as Arc;
                        psOnCylAxis.Add(arc.MidPoint);
                    }
                    else if (c.GetType().Name == "EllipticalArc")
                    {
                        EllipticalArc arcEl = c as EllipticalArc;
                        psOnCylAxis.Add(arcEl.PointAt(arcEl.Domain.Mid));
                    }
                    else if (c.GetType().Name == "Curve")
                    {
                        Curve ce = c as Curve;
                        psOnCylAxis.Add(ce.PointAt(ce.Domain.Mid));
                    }
                    else if (c.GetType().Name == "Circle")
                    {
                        _ps = CustomLib2D.IntersectWith(cEnt.Generatrix, intersectionPlane);
                        if (_ps != null && _ps.Count() > 0)
                        {
                            Circle circle = c as Circle;
                            Circle circle2 = new Circle(circle.Plane, _ps[0], circle.Radius);
                            lRes.Add(circle2);
                        }
                    }
                    else if (c.GetType().Name == "Line")
                    {
                        _ps = CustomLib2D.IntersectWith(c, intersectionPlane);
                        if (_ps != null && _ps.Count() > 0)
                        {
                            lPsMin.Add(_ps[0]);
                        }
                    }
                }
                // An arc needs two straight-edge crossings and at least two curved-edge points.
                // The axis line is drawn through the first curved-edge point along cEnt.Axis, and
                // centerCyl is the plane origin projected onto that line.
                if (lPsMin.Count > 1)
                {
                    Point3D centerCyl = null;
                    if (psOnCylAxis.Count > 1)
                    {
                        Segment3D segPointsPosAxe = new Segment3D(psOnCylAxis[0], psOnCylAxis[0] + cEnt.Axis);
                        centerCyl = intersectionPlane.Origin.ProjectTo(segPointsPosAxe);
                    }
                    if (lPsMin.Count > 1 && centerCyl != null)
                    {
                        Arc arc = new Arc(lPsMin[0], centerCyl, lPsMin[1], false);
                        if (arc != null)
                        {
                            lRes.Add(arc);
                        }
                    }
                }
            }
            return lRes;
        }

        /* for the cut segments, XPert needs to deduce the length of the cut.
         The shapes being especially complex, the use of an enclosing BB cannot help. This function help to find the sections of a part and compute the segments median, which is a very robust way to extract this information whatever the complexity of the shape of a cut zone. see technical documentation for details about mathematical formulation
         */
        public int DetectCutAndHoles()
        {
            // All results are reset first, so a part without a usable main box reports zero cuts
            // and no holes. The method returns 0 on every path.
            _dBottomCutPerimeter=0;
            _dBottomCutArea=0;
            _dTopCutPerimeter = 0;
            _dTopCutArea = 0;
            _lHolePerimeter.Clear();
            _lHoleArea.Clear();
            _lHoleDiameter.Clear();
            if (_mainBB != null && _mainBB._pA != null && _mainBB._pB != null)
            {
                // The main box alone is tested, so a valid bottom index is assumed whenever the
                // box exists. A flat bottom (neither cylindrical nor conical) switches on the
                // hole-loop filter used below.
                bool bCutArea = !_lEntities[_iMainBottomSurface].IsCylindrical && !_lEntities[_iMainBottomSurface].IsConical;

                double dDistMinBottom = 1000000;
                CustomEntity cEntMinBottom = null;

                double dDistMinTop = 1000000;
                CustomEntity cEntMinTop = null;

                List<CompositeCurve> lAllCutAreas = new List<CompositeCurve>();
                List<int> lAllCutAreaEntIndexes = new List<int>();

                Point3D pCenter, pCenterMin, pCenterMax, pFaceCenterMaxi, pFaceCenterMini;
                double fOffsetSearch, dEntOffset;
                devDept.Geometry.Vector3D vT, vEntT;
                // Gets the centers of the two main faces of the main box and the direction vT; the
                // offset it returns is replaced by -1, so the test below accepts any surface whose
                // own offset is above -1.
                _mainBB.GetFaceCenters(out pFaceCenterMaxi, out pFaceCenterMini, out fOffsetSearch, out vT);
                fOffsetSearch = -1;
                // The bottom face is the surface whose box center is nearest to pFaceCenterMaxi,
                // the top face the one nearest to pFaceCenterMini; one surface may win both.
                foreach (CustomEntity cEnt in _lEntities)
                {
                    if (cEnt.BoundingBox != null)
                    {
                        pCenter = new Segment3D(cEnt.BoundingBox._pA, cEnt.BoundingBox._pB).MidPoint;
                        cEnt.BoundingBox.GetFaceCenters(out pCenterMax, out pCenterMin, out dEntOffset, out vEntT);
                        double dDist = pCenter.DistanceTo(pFaceCenterMaxi);
                        if ( dDist< dDistMinBottom && dEntOffset > fOffsetSearch)
                        {
                            dDistMinBottom = dDist;
                            cEntMinBottom = cEnt;
                        }
                        dDist = pCenter.DistanceTo(pFaceCenterMini);
                        if ( dDist< dDistMinTop && dEntOffset > fOffsetSearch)
                        {
                            dDistMinTop = dDist;
                            cEntMinTop = cEnt;
                        }
                    }
                }
                // Collects the inner loops of every other surface with holes. On a flat-bottom
                // part, a non-planar surface with AngleRad 0 and exactly one inner loop is left
                // out. Loops without a box are regenerated so their box midpoint is available for
                // pairing.
                for (int i = 0; i < _lEntities.Count; i++)
                {
                    CustomEntity cEnt = _lEntities[i];
                    if (cEnt != cEntMinBottom && cEnt != cEntMinTop && cEnt.IntLCCEdges.Count > 0)
                    {
                        if (!bCutArea || cEnt.IsPlanar || cEnt.AngleRad != 0 || cEnt.IntLCCEdges.Count != 1)
                        {
                            foreach (CompositeCurve cc in cEnt.IntLCCEdges)
                            {
                                if (cc.BoxMin == null)
                                {
                                    cc.Regen(UnfoldSettings.UserMode._dTolerance);
                                }
                            }

                            foreach (CompositeCurve cc in cEnt.IntLCCEdges)
                            {
                                lAllCutAreas.Add(cc);
                                lAllCutAreaEntIndexes.Add(i);
                            }
                        }
                    }
                }
                // The bottom perimeter is measured on a plane parallel to the bottom face, shifted
                // by one sheet thickness along vT.
                if (cEntMinBottom != null && cEntMinBottom.ExtEdges != null)
                {
                    // we find the externe contour
                    devDept.Geometry.Vector3D vBottom = vT.Clone() as devDept.Geometry.Vector3D;
                    vBottom.Length = _dSheetThickness;
                    GetFaceSection(cEntMinBottom, vBottom, out _dBottomCutPerimeter, out _dBottomCutArea);
                }
                // The top face is measured the same way with the direction reversed.
                if (cEntMinTop != null && cEntMinTop.ExtEdges != null)
                {
                    devDept.Geometry.Vector3D vTop = -1 * vT;
                    vTop.Length = _dSheetThickness;
                    GetFaceSection(cEntMinTop, vTop, out _dTopCutPerimeter, out _dTopCutArea);
                }
                // need to filtrate all areas to keep the non bending areas
                if (lAllCutAreas.Count > 0)
                {
                    // Each loop is paired with its nearest unclaimed later loop; for two planar
                    // faces the normals must be parallel and the line between box centers along
                    // that normal, i.e. the same hole seen from opposite faces. Example: a 10 mm
                    // hole through a 2 mm plate gives circles 2 apart along the normal, so they
                    // pair, recording perimeter 31.42 and diameter 10.
                    List<int> lCutDone = new List<int>();
                    // we dont want to count areas again, crossings
                    for (int j = 0; j < lAllCutAreas.Count; j++)
                    {
                        if (!lCutDone.Contains(j))
                        {
                            Point3D pM1 = new Segment3D(lAllCutAreas[j].BoxMin, lAllCutAreas[j].BoxMax).MidPoint;
                            int iiCrossing = -1;
                            // Pairs whose box centers are 10000 or more apart are not considered;
                            // a loop with no partner records nothing but is still marked done.
                            double dDist = 10000;
                            CustomEntity cEnti = _lEntities[lAllCutAreaEntIndexes[j]];
                            for (int k = j+1; k < lAllCutAreas.Count; k++)
                            {
                                if (!lCutDone.Contains(k))
                                {
                                    CustomEntity cEntk = _lEntities[lAllCutAreaEntIndexes[k]];
                                    Point3D pM2 = new Segment3D(lAllCutAreas[k].BoxMin, lAllCutAreas[k].BoxMax).MidPoint;
                                    if (cEnti.IsPlanar && cEntk.IsPlanar)
                                    {
                                        bool bTest = false;
                                        if (CustomLib3D.AreSimilarOrOp(cEnti.PlanarPlane.AxisZ, cEntk.PlanarPlane.AxisZ))
                                        {
                                            devDept.Geometry.Vector3D v1 = new devDept.Geometry.Vector3D(pM1, pM2);
                                            v1.Normalize();
                                            if (CustomLib3D.AreSimilarOrOp(cEnti.PlanarPlane.AxisZ, v1, UnfoldSettings.UserMode._dTolerance3DModeling))
                                            {
                                                bTest = true;
                                            }
                                        }
                                        if (!bTest)
                                        {
                                            continue;
                                        }
                                    }

                                    double dTest = pM1.DistanceTo(pM2);
                                    if (dTest < dDist)
                                    {
                                        dDist = dTest;
                                        iiCrossing = k;
                                    }
                                }
                            }
                            lCutDone.Add(j);
                            if (iiCrossing != -1)
                            {
                                lCutDone.Add(iiCrossing);
                                CompositeCurve compCrossing;
                                // Of the two loops of a pair, the longer one is recorded, so a
                                // hole that widens through the sheet reports its larger outline.
                                if (lAllCutAreas[j].Length() > lAllCutAreas[iiCrossing].Length())
                                {
                                    compCrossing = lAllCutAreas[j];
                                }
                                else
                                {
                                    compCrossing = lAllCutAreas[iiCrossing];
                                }

                                _lHolePerimeter.Add(compCrossing.Length());
                                _lHoleArea.Add(CustomLib3D.ComputeArea(compCrossing.CurveList));
                                if (compCrossing.CurveList.Count == 1 && compCrossing.CurveList[0].GetType().Name == "Circle")
                                {
                                    Circle cir = compCrossing.CurveList[0] as Circle;
                                    _lHoleDiameter.Add(cir.Diameter);
                                }
                                else
                                {
                                    _lHoleDiameter.Add(0.0);
                                }
                            }
                        }
                    }
                }
            }
            return 0;
        }
        // used to determine cut perimeters and areas
        public void GetFaceSection(CustomEntity cEntRef, devDept.Geometry.Vector3D vTrans, out double dCutPerimeter, out double dCutArea)
        {
            // Planar faces are measured on a parallel section shifted by vTrans; other faces use
            // their own outer edges. The area is always the face's own area, not the section's.
            List<ICurve> lC = new List<ICurve>();
            dCutPerimeter = 0;
            dCutArea = 0;

            if (cEntRef.IsPlanar)
            {
                devDept.Geometry.Plane parallelPlane = new devDept.Geometry.Plane(cEntRef.PlanarPlane.Origin + vTrans, cEntRef.PlanarPlane.AxisZ);
                List<ICurve> lSection = Section(parallelPlane, UnfoldSettings.UserMode._dTolerance);
                if (lSection.Count > 0)
                {
                    CompositeCurve secExtCC;
                    // A single composite result is the outline; otherwise the longest element is
                    // taken as the outer loop.
                    if (lSection.Count == 1 && lSection[0].GetType().Name == "CompositeCurve")
                    {
                        secExtCC = lSection[0] as CompositeCurve;
                    }
                    else
                    {
                        int iMax = 0;
                        double dMaxLength = 0;
                        for (int i = 0; i < lSection.Count; i++)
                        {
                            if (lSection[i].Length() > dMaxLength)
                            {
                                dMaxLength = lSection[i].Length();
                                iMax = i;
                            }
                        }
                        secExtCC = lSection[iMax] as CompositeCurve;
                    }

                    foreach (ICurve c in secExtCC.CurveList)
                    {
                        // Arcs are counted as their chords, so a quarter arc of radius 5 adds 7.07
                        // rather than 7.85 to the perimeter.
                        if (c.GetType().Name == "Arc")
                        {
                            lC.Add(new devDept.Eyeshot.Entities.Line(c.StartPoint, c.EndPoint));
                        }
                        else
                        {
                            lC.Add(c);
                        }
                    }
                }
            }
            else
            {
                lC.AddRange(cEntRef.ExtEdges.CurveList);
            }

            foreach (ICurve c in lC)
            {
                dCutPerimeter += c.Length();
            }
            dCutArea = cEntRef.Area;
        }
        public double GetBottomCutLength()
        {
            // Rounded to two decimals, e.g. 123.456 becomes 123.46.
            return Math.Round(_dBottomCutPerimeter, 2);
        }
        public double GetBottomCutArea()
        {
            return Math.Round(_dBottomCutArea, 2);
        }
        public double GetTopCutLength()
        {
            return Math.Round(_dTopCutPerimeter, 2);
        }
        public double GetTopCutArea()
        {
            return Math.Round(_dTopCutArea, 2);
        }
        public List<double> GetHolePerimeter()
        {
            // The hole getters return the live lists; the next DetectCutAndHoles clears them,
            // which also empties any list a caller kept.
            return _lHolePerimeter;
        }
        public List<double> GetHoleArea()
        {
            return _lHoleArea;
        }
        public List<double> GetHoleDiameter()
        {
            return _lHoleDiameter;
        }

        // this function serves to find out if we have a section with a single closed composite curve on the targeted subject
        // grace to the section, we can determine easely diameter, width, length if the item is a L, U, T, H profile and thus determine correctly the type of profile and hint to the product reference of a normalised profile item
        public void SectionAnalysis()
        {
            // Requires a main box with corner _pA, original entities, a positive thickness and a
            // bottom surface; otherwise no sections are made and no classifier runs.
            if (this != null && this.MainBB != null && this.MainBB._pA != null && this.OrigEntities != null && this.OrigEntities.Count > 0 && _dSheetThickness > 0 && _iMainBottomSurface > -1)
            {
                double fOffsetSearch;
                devDept.Geometry.Vector3D vToSearch = null;
                // For a cylindrical bottom the planes are taken along the cylinder axis, with the
                // length of the box size along the box axis that the cylinder axis is parallel or
                // opposite to, or the Z size when neither X nor Y is.
                if (_iMainBottomSurface > - 1 && Entities[_iMainBottomSurface].IsCylindrical)
                {
                    if (Entities[_iMainBottomSurface].Axis != null)
                    {
                        vToSearch = Entities[_iMainBottomSurface].Axis.Clone() as devDept.Geometry.Vector3D;
                        if (CustomLib3D.AreSimilarOrOp(vToSearch, MainBB._vX))
                        {
                            vToSearch.Length = MainBB._dBoxSizeX;
                        }
                        else if (CustomLib3D.AreSimilarOrOp(vToSearch, MainBB._vY))
                        {
                            vToSearch.Length = MainBB._dBoxSizeY;
                        }
                        else
                        {
                            vToSearch.Length = MainBB._dBoxSizeZ;
                        }
                    }
                }

                // Otherwise, a part whose middle size is above 75% of its largest is searched for
                // an axis: sizes (40, 100, 120) qualify since 100 > 90. A cylinder spanning the
                // largest size sets the axis and stops; one longer than the middle size sets it
                // with the middle length, but the search goes on and may be overridden.
                if (vToSearch == null)
                {
                    List<double> dims = new List<double>(){
                    MainBB._dBoxSizeX,
                    MainBB._dBoxSizeY,
                    MainBB._dBoxSizeZ };
                    dims.Sort();
                    if (dims[1] > 0.75 * dims[2])
                    {
                        foreach (CustomEntity cEnt in _lEntities)
                        {
                            if (cEnt.IsCylindrical)
                            {
                                if (Math.Abs(cEnt.Generatrix.Length() - dims[2]) < UnfoldSettings.UserMode._dTolerance)
                                {
                                    vToSearch = cEnt.Axis.Clone() as devDept.Geometry.Vector3D;
                                    vToSearch.Length = dims[2];
                                    break;
                                }
                                else if (cEnt.Generatrix.Length() - UnfoldSettings.UserMode._dTolerance > dims[1]) // cas de la reservoir cap
                                {
                                    vToSearch = cEnt.Axis.Clone() as devDept.Geometry.Vector3D;
                                    vToSearch.Length = dims[1];
                                }
                            }
                        }
                    }
                    // Fallback: the longest box axis, with ties going to X, then Y.
                    if (vToSearch == null)
                    {
                        if (MainBB._dBoxSizeX >= MainBB._dBoxSizeY && MainBB._dBoxSizeX >= MainBB._dBoxSizeZ)
                        {
                            vToSearch = MainBB._vX.Clone() as devDept.Geometry.Vector3D;
                            vToSearch.Length = MainBB._dBoxSizeX;
                        }
                        else if (MainBB._dBoxSizeY >= MainBB._dBoxSizeX && MainBB._dBoxSizeY >= MainBB._dBoxSizeZ)
                        {
                            vToSearch = MainBB._vY.Clone() as devDept.Geometry.Vector3D;
                            vToSearch.Length = MainBB._dBoxSizeY;
                        }
                        else
                        {
                            vToSearch = MainBB._vZ.Clone() as devDept.Geometry.Vector3D;
                            vToSearch.Length = MainBB._dBoxSizeZ;
                        }
                    }
                }

                // Directions shorter than BatchMinSize get no sections; the classifier below still
                // runs on whatever _lSections holds.
                if (vToSearch.Length >= UnfoldSettings.SettingsManager.BatchMinSize)
                {
                    devDept.Geometry.Vector3D vRef = new devDept.Geometry.Vector3D(MainBB._pA, MainBB._pB);
                   
                    // The direction is flipped toward the box diagonal from _pA to _pB, so planes
                    // starting at _pA move into the box.
                    if (CustomLib3D.DistanceTo(vRef, vToSearch) > CustomLib3D.DistanceTo(vRef, -1 * vToSearch))
                    {
                         vToSearch.Negate();
                    }
                    Point3D pA = (Point3D)MainBB._pA.Clone();
                    // Planes sit at fractions 1/(n+1) to n/(n+1) of the direction from _pA, never
                    // at the ends: for n = 3 they are at 25%, 50% and 75%.
                    int iNumberOfSections = UnfoldSettings.SettingsManager.NumberOfSectionsUsedForAnalysis;
                    fOffsetSearch = 1.0 / (iNumberOfSections + 1);
                    double dTolerance = 0.1;
                    for (int ii = 0; ii < iNumberOfSections; ii++)
                    {
                        double fOffset = (ii + 1) * fOffsetSearch;
                        Plane plane = new Plane(pA + fOffset * vToSearch, vToSearch);
                        List<ICurve> lIC = Section(plane, dTolerance);
                        if (lIC.Count > 0)
                        {
                            _lSections.Add(lIC.ToArray());
                        }
                    }
                }
                // The same setting picks the section-based classifier and returns; without it the
                // area-based GetInfos runs.
                if (UnfoldSettings.SettingsManager.AskForAdvancedSectionAnalysis)
                {
                    GetInfosFromBrepSection();
                    return;
                }
                GetInfos();
            }
        }
        /* used to generate a given amount of sections along the vLength direction
         * */
        public List<ICurve[]> SectionAnalysis(
            devDept.Geometry.Vector3D vLength)
        {
            // Same plane spacing as SectionAnalysis, but along the caller's vector, and the
            // sections are returned instead of stored. The vector must be longer than the
            // tolerance, and Negate is called on the argument itself when it points away from the
            // box diagonal.
            List<ICurve[]> SecAn = new List<ICurve[]>();
            if (this != null && vLength != null && vLength.Length > UnfoldSettings.UserMode._dTolerance && this.MainBB != null && this.MainBB._pA != null && this.OrigEntities != null && this.OrigEntities.Count > 0 && _dSheetThickness > 0 && _iMainBottomSurface > -1)
            {
                devDept.Geometry.Vector3D vRef = new devDept.Geometry.Vector3D(MainBB._pA, MainBB._pB);
                if (CustomLib3D.DistanceTo(vRef, vLength) > CustomLib3D.DistanceTo(vRef, -1 * vLength))
                {
                    vLength.Negate();
                }
                Point3D pA = (Point3D)MainBB._pA.Clone();
                int iNumberOfSections = UnfoldSettings.SettingsManager.NumberOfSectionsUsedForAnalysis;
                double fOffsetSearch = 1.0 / (iNumberOfSections + 1);
                double dTolerance = 0.1;
                for (int ii = 0; ii < iNumberOfSections; ii++)
                {
                    double fOffset = (ii + 1) * fOffsetSearch;
                    Plane plane = new Plane(pA + fOffset * vLength, vLength);
                    List<ICurve> lIC = Section(plane, dTolerance);
                    if (lIC.Count > 0)
                    {
                        SecAn.Add(lIC.ToArray());
                    }
                }
            }
            return SecAn;
        }
        // it evaluate the thickness of a part by moving a axis normal line from the origine to the end of the BB following X, then Y, then Z.
        public void SectionAnalysisUsing3AxesOLD(out double dSheetThickness)
        {
            // Sections are made along each box axis; each set marks which box sizes reappear in
            // its sections' box. A size marked by at least two of the three sets becomes the
            // thickness, and later checks override earlier ones, so Z wins over Y over X; without
            // a majority _dSheetThickness is returned.
            devDept.Geometry.Vector3D vXWithLength = _mainBB.GetVXWithLength();
            devDept.Geometry.Vector3D vYWithLength = _mainBB.GetVYWithLength();
            devDept.Geometry.Vector3D vZWithLength = _mainBB.GetVZWithLength();

            List<ICurve[]> lSectionsX = SectionAnalysis(vXWithLength);
            List<ICurve[]> lSectionsY = SectionAnalysis(vYWithLength);
            List<ICurve[]> lSectionsZ = SectionAnalysis(vZWithLength);

            bool bFoundBoxSizeX, bFoundBoxSizeY, bFoundBoxSizeZ;
            SectionAnalysis3DSub(lSectionsX, out bFoundBoxSizeX, out bFoundBoxSizeY, out bFoundBoxSizeZ);

            bool bFoundBoxSizeX2, bFoundBoxSizeY2, bFoundBoxSizeZ2;
            SectionAnalysis3DSub(lSectionsY, out bFoundBoxSizeX2, out bFoundBoxSizeY2, out bFoundBoxSizeZ2);

            bool bFoundBoxSizeX3, bFoundBoxSizeY3, bFoundBoxSizeZ3;
            SectionAnalysis3DSub(lSectionsZ, out bFoundBoxSizeX3, out bFoundBoxSizeY3, out bFoundBoxSizeZ3);

            int iTotBoxSizeX = bFoundBoxSizeX ? 1 : 0;
            iTotBoxSizeX += bFoundBoxSizeX2 ? 1 : 0;
            iTotBoxSizeX += bFoundBoxSizeX3 ? 1 : 0;

            int iTotBoxSizeY = bFoundBoxSizeY ? 1 : 0;
            iTotBoxSizeY += bFoundBoxSizeY2 ? 1 : 0;
            iTotBoxSizeY += bFoundBoxSizeY3 ? 1 : 0;

            int iTotBoxSizeZ = bFoundBoxSizeZ ? 1 : 0;
            iTotBoxSizeZ += bFoundBoxSizeZ2 ? 1 : 0;
            iTotBoxSizeZ += bFoundBoxSizeZ3 ? 1 : 0;

            dSheetThickness = _dSheetThickness;
            if (iTotBoxSizeX >= 2)
            {
                dSheetThickness = _mainBB._dBoxSizeX;
            }
            if (iTotBoxSizeY >= 2)
            {
                dSheetThickness = _mainBB._dBoxSizeY;
            }
            if (iTotBoxSizeZ >= 2)
            {
                dSheetThickness = _mainBB._dBoxSizeZ;
            }
        }
        // comparaison election
        public void SectionAnalysisUsing3Axes(out double dSheetThickness)
        {
            // Needs a main box; the four-argument overload does the comparison and returns 100000
            // when nothing qualifies.
            devDept.Geometry.Vector3D vXWithLength = _mainBB.GetVXWithLength();
            devDept.Geometry.Vector3D vYWithLength = _mainBB.GetVYWithLength();
            devDept.Geometry.Vector3D vZWithLength = _mainBB.GetVZWithLength();

            List<ICurve[]> lSectionsX = SectionAnalysis(vXWithLength);
            List<ICurve[]> lSectionsY = SectionAnalysis(vYWithLength);
            List<ICurve[]> lSectionsZ = SectionAnalysis(vZWithLength);

            SectionAnalysis3DSub(lSectionsX, lSectionsY, lSectionsZ, out dSheetThickness);
            }

        /* This is a very generic and useful method to determine the thickness of a sheet metal part.
         * We understand that the problem is needing sepcial care with tri meshes as the average bounding box will not handle exactly the shape.
         * */
        public void SectionAnalysis3DSub(
            List<ICurve[]> lSections,
            out bool bFoundBoxSizeX,
            out bool bFoundBoxSizeY,
            out bool bFoundBoxSizeZ)
        {
            // All curves of all given sections are combined into one box in the main box's axes,
            // and each main box size is flagged when it equals any of that box's sizes within
            // CustomLib3D._dTolerance.
            int iBoxSizeX = -1, iBoxSizeY = -1, iBoxSizeZ = -1;
            double dOkZone = CustomLib3D._dTolerance;
            List<ICurve> lCurvePoints = new List<ICurve>();
            foreach (ICurve[] array in lSections)
            {
                // Composite curves are flattened into their pieces; other curves are added whole.
                if (array != null && array != null && array.Count() > 0)
                {
                    List<ICurve> lCurves;
                    foreach (ICurve ic in array)
                    {
                        if (ic.GetType().Name == "CompositeCurve")
                        {
                            lCurves = (ic as CompositeCurve).CurveList;
                        }
                        else
                        {
                            lCurves = new List<ICurve>() { ic };
                        }
                        lCurvePoints.AddRange(lCurves);
                    }
                }
            }
            if (lCurvePoints.Count > 0)
            {
                CustomBoundingBox cbb = new CustomBoundingBox(lCurvePoints, MainBB._vX, MainBB._vY, MainBB._vZ);
                if (cbb._pA != null && cbb._pB != null)
                {
                    if (iBoxSizeX != 0)
                    {
                        iBoxSizeX = (Math.Abs(cbb._dBoxSizeX - _mainBB._dBoxSizeX) < dOkZone || Math.Abs(cbb._dBoxSizeY - _mainBB._dBoxSizeX) < dOkZone || Math.Abs(cbb._dBoxSizeZ - _mainBB._dBoxSizeX) < dOkZone) ? 1 : 0;
                    }
                    if (iBoxSizeY != 0)
                    {
                        iBoxSizeY = (Math.Abs(cbb._dBoxSizeX - _mainBB._dBoxSizeY) < dOkZone || Math.Abs(cbb._dBoxSizeY - _mainBB._dBoxSizeY) < dOkZone || Math.Abs(cbb._dBoxSizeZ - _mainBB._dBoxSizeY) < dOkZone) ? 1 : 0;
                    }
                    if (iBoxSizeZ != 0)
                    {
                        iBoxSizeZ = (Math.Abs(cbb._dBoxSizeX - _mainBB._dBoxSizeZ) < dOkZone || Math.Abs(cbb._dBoxSizeY - _mainBB._dBoxSizeZ) < dOkZone || Math.Abs(cbb._dBoxSizeZ - _mainBB._dBoxSizeZ) < dOkZone) ? 1 : 0;
                    }
                }
            }
            bFoundBoxSizeX = (iBoxSizeX == 1);
            bFoundBoxSizeY = (iBoxSizeY == 1);
            bFoundBoxSizeZ = (iBoxSizeZ == 1);
        }

        public void SectionAnalysis3DSub(
            List<ICurve[]> lSectionsX,
            List<ICurve[]> lSectionsY,
            List<ICurve[]> lSectionsZ,
            out double dSheetThickness)
        {
            // 100000 is the "no thickness found" value; it is returned unchanged when all three
            // lists are empty or when the three axes produced different numbers of sections.
            dSheetThickness = 100000;
            if ((lSectionsX == null || lSectionsX.Count <= 0) && (lSectionsY == null || lSectionsY.Count <= 0) && (lSectionsZ == null || lSectionsZ.Count <= 0))
            {
                return;
            }
            List<CustomBoundingBox> lCbbSectionsX = new List<CustomBoundingBox>();
            List<ICurve> lCurvePoints = new List<ICurve>();
            foreach (ICurve[] array in lSectionsX)
            {
                if (array != null && array != null && array.Count() > 0)
                {
                    List<ICurve> lCurves;
                    foreach (ICurve ic in array)
                    {
                        if (ic.GetType().Name == "CompositeCurve")
                        {
                            lCurves = (ic as CompositeCurve).CurveList;
                        }
                        else
                        {
                            lCurves = new List<ICurve>() { ic };
                        }
                        lCurvePoints.AddRange(lCurves);
                    }
                    // One box per section, expressed in the main box's axes so its X, Y, Z sizes
                    // can be compared with the main box's.
                    lCbbSectionsX.Add(new CustomBoundingBox(lCurvePoints, MainBB._vX, MainBB._vY, MainBB._vZ));
                }
            }
            List<CustomBoundingBox> lCbbSectionsY = new List<CustomBoundingBox>();
            lCurvePoints = new List<ICurve>();
            foreach (ICurve[] array in lSectionsY)
            {
                if (array != null && array != null && array.Count() > 0)
                {
                    List<ICurve> lCurves;
                    foreach (ICurve ic in array)
                    {
                        if (ic.GetType().Name == "CompositeCurve")
                        {
                            lCurves = (ic as CompositeCurve).CurveList;
                        }
                        else
                        {
                            lCurves = new List<ICurve>() { ic };
                        }
                        lCurvePoints.AddRange(lCurves);
                    }
                    lCbbSectionsY.Add(new CustomBoundingBox(lCurvePoints, MainBB._vX, MainBB._vY, MainBB._vZ));
                }
            }
            List<CustomBoundingBox> lCbbSectionsZ = new List<CustomBoundingBox>();
            lCurvePoints = new List<ICurve>();
            foreach (ICurve[] array in lSectionsZ)
            {
                if (array != null && array != null && array.Count() > 0)
                {
                    List<ICurve> lCurves;
                    foreach (ICurve ic in array)
                    {
                        if (ic.GetType().Name == "CompositeCurve")
                        {
                            lCurves = (ic as CompositeCurve).CurveList;
                        }
                        else
                        {
                            lCurves = new List<ICurve>() { ic };
                        }
                        lCurvePoints.AddRange(lCurves);
                    }
                    lCbbSectionsZ.Add(new CustomBoundingBox(lCurvePoints, MainBB._vX, MainBB._vY, MainBB._vZ));
                }
            }

            // For each axis set, counts how many sections share the first section's X, Y and Z
            // size (the first counts itself, hence the start at 1); iCpt is the number of sections
            // per axis.
            if (lCbbSectionsX.Count == lCbbSectionsY.Count && lCbbSectionsX.Count == lCbbSectionsZ.Count)
            {
                int iCpt = lCbbSectionsX.Count;
                int iCptTotX, iCptTotY, iCptTotZ;
                iCptTotX = iCptTotY = iCptTotZ = 1;

                for (int k = 1; k < lCbbSectionsX.Count; k++)
                {
                    if (Math.Abs(lCbbSectionsX[0]._dBoxSizeX - lCbbSectionsX[k]._dBoxSizeX) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotX;
                    }
                    if (Math.Abs(lCbbSectionsX[0]._dBoxSizeY - lCbbSectionsX[k]._dBoxSizeY) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotY;
                    }
                    if (Math.Abs(lCbbSectionsX[0]._dBoxSizeZ - lCbbSectionsX[k]._dBoxSizeZ) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotZ;
                    }
                }

                int iCptTotX2, iCptTotY2, iCptTotZ2;
                iCptTotX2 = iCptTotY2 = iCptTotZ2 = 1;

                for (int k = 1; k < lCbbSectionsY.Count; k++)
                {
                    if (Math.Abs(lCbbSectionsY[0]._dBoxSizeX - lCbbSectionsY[k]._dBoxSizeX) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotX2;
                    }
                    if (Math.Abs(lCbbSectionsY[0]._dBoxSizeY - lCbbSectionsY[k]._dBoxSizeY) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotY2;
                    }
                    if (Math.Abs(lCbbSectionsY[0]._dBoxSizeZ - lCbbSectionsY[k]._dBoxSizeZ) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotZ2;
                    }
                }

                int iCptTotX3, iCptTotY3, iCptTotZ3;
                iCptTotX3 = iCptTotY3 = iCptTotZ3 = 1;

                for (int k = 1; k < lCbbSectionsZ.Count; k++)
                {
                    if (Math.Abs(lCbbSectionsZ[0]._dBoxSizeX - lCbbSectionsZ[k]._dBoxSizeX) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotX3;
                    }
                    if (Math.Abs(lCbbSectionsZ[0]._dBoxSizeY - lCbbSectionsZ[k]._dBoxSizeY) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotY3;
                    }
                    if (Math.Abs(lCbbSectionsZ[0]._dBoxSizeZ - lCbbSectionsZ[k]._dBoxSizeZ) < UnfoldSettings.UserMode._dTolerance)
                    {
                        ++iCptTotZ3;
                    }
                }

                int iTotX = iCptTotX + iCptTotX2 + iCptTotX3;
                int iTotY = iCptTotY + iCptTotY2 + iCptTotY3;
                int iTotZ = iCptTotZ + iCptTotZ2 + iCptTotZ3;
                double dTolerance = UnfoldSettings.UserMode._dTolerance;
                // A size is eligible when the three counts for it add up to at least iCpt; a set
                // whose sections all agree offers its first box's size, and the smallest value
                // above tolerance wins. Example: a 100 × 50 × 2 plate cut three times per axis
                // gives Z size 2 in all X-sections, so 2 is kept over 50 or 100.
                if (iTotX >= iCpt)
                {
                    if (iCptTotX == iCpt && lCbbSectionsX[0]._dBoxSizeX < dSheetThickness && lCbbSectionsX[0]._dBoxSizeX > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsX[0]._dBoxSizeX;
                    }
                    if (iCptTotX2 == iCpt && lCbbSectionsY[0]._dBoxSizeX < dSheetThickness && lCbbSectionsY[0]._dBoxSizeX > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsY[0]._dBoxSizeX;
                    }
                    if (iCptTotX3 == iCpt && lCbbSectionsZ[0]._dBoxSizeX < dSheetThickness && lCbbSectionsZ[0]._dBoxSizeX > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsZ[0]._dBoxSizeX;
                    }
                }
                if (iTotY >= iCpt)
                {
                    if (iCptTotY == iCpt && lCbbSectionsX[0]._dBoxSizeY < dSheetThickness && lCbbSectionsX[0]._dBoxSizeY > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsX[0]._dBoxSizeY;
                    }
                    if (iCptTotY2 == iCpt && lCbbSectionsY[0]._dBoxSizeY < dSheetThickness && lCbbSectionsY[0]._dBoxSizeY > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsY[0]._dBoxSizeY;
                    }
                    if (iCptTotY3 == iCpt && lCbbSectionsZ[0]._dBoxSizeY < dSheetThickness && lCbbSectionsZ[0]._dBoxSizeY > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsZ[0]._dBoxSizeY;
                    }
                }
                if (iTotZ >= iCpt)
                {
                    if (iCptTotZ == iCpt && lCbbSectionsX[0]._dBoxSizeZ < dSheetThickness && lCbbSectionsX[0]._dBoxSizeZ > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsX[0]._dBoxSizeZ;
                    }
                    if (iCptTotZ2 == iCpt && lCbbSectionsY[0]._dBoxSizeZ < dSheetThickness && lCbbSectionsY[0]._dBoxSizeZ > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsY[0]._dBoxSizeZ;
                    }
                    if (iCptTotZ3 == iCpt && lCbbSectionsZ[0]._dBoxSizeZ < dSheetThickness && lCbbSectionsZ[0]._dBoxSizeZ > dTolerance)
                    {
                        dSheetThickness = lCbbSectionsZ[0]._dBoxSizeZ;
                    }
                }
            }
        }
        /* XPert needs to transform a projected XPert json part into a Eyeshot based cad formatted part
         in order to maintain the same rotation like with the first CAD submitted, the transformation of the block is applied once to the surfaces of this part.
         */
        public List<CustomEntity> GetTransformedEntities(string sBlockName, Model viewport)
        {
            // Applies the transform only once per Regen: when none is stored it is derived from
            // the block's placement in the viewport, an identity transform is skipped, and the
            // flag is set either way. The surfaces are transformed in place and the same list is
            // returned.
            if (!_bTransformationApplied)
            {
                if (_transformation == null && viewport != null)
                {
                    _transformation = MathUtils.GetFullTransformation(sBlockName, viewport.Entities.ToArray(), viewport.Blocks);
                }

                if (_transformation != null && !_transformation.IsIdentity())
                {
                    foreach (CustomEntity cEnt in _lEntities)
                    {
                        cEnt.TransformBy(_transformation);
                    }
                }
                _bTransformationApplied = true;
            }

            return _lEntities;
        }

        /* The goal is to unlock the internal attributes of this PartStatistics, which are very usefull for complementary analysis treatment as reliability enhancing
         * we determine :
        _iIDProductTemplate
        _dSection1 : smaller
        _dSection2 
         * */
        public void GetInfos()
        {
            // Sizes are sorted ascending: _dSection2 gets the smallest, _dSection1 the middle,
            // dLength the largest. These are written before the early exit, which leaves the
            // template at -1 when the length is below BatchMinSize, the thickness is 0 or no
            // bottom exists.
            double dTolerance = CustomLib3D._dTolerance;
            _iIDProductTemplate = -1;
            int iHoles = 0;
            double dDecToleranceHole = 0.1;
            List<double> dims = new List<double>(){
                    MainBB._dBoxSizeX,
                    MainBB._dBoxSizeY,
                    MainBB._dBoxSizeZ };
            dims.Sort();
            _dSection2 = dims[0];
            _dSection1 = dims[1];
            double dLength = dims[2];
            if (dLength < UnfoldSettings.SettingsManager.BatchMinSize || _dSheetThickness == 0 || _iMainBottomSurface < 0)
            {
                return;
            }

            // A cylindrical bottom always selects the round tube template. When the diameter
            // equals both the largest and the middle size, e.g. a 50 × 50 × 10 box with radius 25,
            // dLength becomes 10 and _dSection1 50; dLength is local and not kept.
            if (Entities[_iMainBottomSurface].IsCylindrical) //inner part is roundbar
            {
                double dRadius = Entities[_iMainBottomSurface].Radius;
                if (Math.Abs(2 * dRadius - dLength) < dTolerance && Math.Abs(2 * dRadius - _dSection1) < dTolerance)
                {
                    dLength = _dSection2;
                    _dSection1 = 2 * dRadius;
                }
                _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND);
            }
            else
            {
                // Square tube: a planar face counts when its area lies between the inner-face
                // estimate and the outer-face area. Example: section 40, thickness 2, length 1000
                // gives big = 40000 and small = 32 × 960 = 30720, accepting 27648 to about 40000;
                // exactly eight faces are required.
                if (Math.Abs(_dSection1 - _dSection2) < dTolerance)  // square tube
                {
                    int iSurfaceNumber = 0;
                    double dBigArea = _dSection1 * dLength;
                    double dSmallArea = (_dSection1 - 4 * _dSheetThickness) * (dLength - _dSection1);
                    if (Entities != null && _iMainBottomSurface > -1)
                    {
                        iSurfaceNumber = 0;

                        for (int i = 0; i < Entities.Count; i++)
                        {
                            if (Entities[i].IsPlanar)
                            {
                                double dA = 0;

                                if (Entities[i].BoundingBox != null)
                                {
                                    List<double> lDims = new List<double>()
                                    {
                                        Entities[i].BoundingBox._dBoxSizeX,
                                        Entities[i].BoundingBox._dBoxSizeY,
                                        Entities[i].BoundingBox._dBoxSizeZ
                                    };
                                    lDims.Sort();
                                    // A face's area is estimated from its two largest box sizes
                                    // when they fit within the length and section; otherwise, or
                                    // when the product is 0, the face's own Area is used.
                                    if (lDims[2] < dLength + dTolerance && lDims[1] < _dSection1 + dTolerance)
                                    {
                                        dA = lDims[2] * lDims[1];
                                    }
                                }
                                if (dA == 0)
                                {
                                    dA = Entities[i].Area;
                                }

                                if (dA > (1 - 0.1) * dSmallArea && dA < (1 + dTolerance) * dBigArea)
                                {
                                    ++iSurfaceNumber;
                                    iHoles += Entities[i].IntLCCEdges.Count();
                                }
                            }
                        }
                    }
                    if (iSurfaceNumber == 8)
                    {
                        _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE);
                    }
                }
                else  // rect. tube
                {
                    // Rectangular tube: the bottom counts as one big face and the other faces of
                    // the same planarity are tested against both size pairs. Example: 60 × 40 ×
                    // 1000, thickness 2: big1 = 60000, small1 = 52 × 940 = 48880; a 40000 face
                    // misses the first range (above 43992 needed) and counts as small. Four big
                    // and four small faces are required.
                    int iBigSurfaceNumber = 0;
                    int iSmallSurfaceNumber = 0;
                    double dBigArea1 = _dSection1 * dLength;
                    double dSmallArea1 = (_dSection1 - 4 * _dSheetThickness) * (dLength - _dSection1);
                    double dBigArea2 = _dSection2 * dLength;
                    double dSmallArea2 = (_dSection2 - 4 * _dSheetThickness) * (dLength - _dSection2);
                    if (Entities != null && _iMainBottomSurface > -1)
                    {
                        iBigSurfaceNumber = 1;
                        CustomEntity cEnt = Entities[_iMainBottomSurface];

                        iHoles += cEnt.IntLCCEdges.Count();
                        for (int i = 0; i < Entities.Count; i++)
                        {
                            if (i != _iMainBottomSurface && Entities[i].IsPlanar == cEnt.IsPlanar)
                            {
                                double dA = 0;

                                if (Entities[i].BoundingBox != null)
                                {
                                    List<double> lDims = new List<double>()
                                    {
                                        Entities[i].BoundingBox._dBoxSizeX,
                                        Entities[i].BoundingBox._dBoxSizeY,
                                        Entities[i].BoundingBox._dBoxSizeZ
                                    };
                                    lDims.Sort();
                                    if (lDims[2] < dLength + dTolerance && lDims[1] < _dSection1 + dTolerance)
                                    {
                                        dA = lDims[2] * lDims[1];
                                    }
                                }
                                if (dA == 0)
                                {
                                    dA = Entities[i].Area;
                                }

                                if (dA > (1 - dDecToleranceHole) * dSmallArea1 && dA < (1 + dDecToleranceHole) * dBigArea1)
                                {
                                    ++iBigSurfaceNumber;
                                    iHoles += Entities[i].IntLCCEdges.Count();
                                }
                                else if (dA > (1 - dDecToleranceHole) * dSmallArea2 && dA < (1 + dTolerance) * dBigArea2)
                                {
                                    ++iSmallSurfaceNumber;
                                    iHoles += Entities[i].IntLCCEdges.Count();
                                }
                            }
                        }
                    }
                    if (iBigSurfaceNumber == 4 && iSmallSurfaceNumber == 4)
                    {
                        _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE);
                    }
                }
            }
        }

        /* this method is a corrected version of GetInfos() with the aim of specifing associated items, and not databse related informations only
         */
        public SECTION_ANALYSIS_RESULT GetInfosFromBrepSection()
        {
            // Each stored section is classified: two loops may be concentric circles (round tube)
            // or concentric rectangles (rectangular tube); one loop may be a round bar, square
            // bar, H or I, T, U or angle shape. The families are then tried in that order;
            // sections of the first family present must agree within 0.01 or a BAD result returns,
            // and the sizes must match the main box within 0.1 before a template is set.
            SECTION_ANALYSIS_RESULT result = SECTION_ANALYSIS_RESULT.UNKNOWN;
            double dTolerance = CustomLib3D._dTolerance;
            double dMillToleranceSmallSize = 0.01;
            double dDecToleranceHole = 0.1;

            _iIDProductTemplate = -1;
            _dSection1 = 0;
            _dSection2 = 0;
            if (_lSections == null || _lSections.Count == 0)
            {
                return SECTION_ANALYSIS_RESULT.UNKNOWN;
            }

            int iCptCircles = 0;
            List<double> lDiameters = new List<double>();
            List<double> lRadiusDiff = new List<double>();

            int iCptRectangles = 0;
            List<double> lDim1s = new List<double>();
            List<double> lDim2s = new List<double>();
            List<double> lRectSheetThicknesss = new List<double>();

            List<double> lRadiuss = new List<double>();
            List<double> lHorizontalWidths = new List<double>();
            List<double> lFlangeHeights = new List<double>();
            List<double> lSectionHeights = new List<double>();

            // in order to not confound U, H AND T sections
            List<SECTION_ANALYSIS_RESULT> lGlobalGeometryTypes = new List<SECTION_ANALYSIS_RESULT>();

            int iCptRadiuss = 0;
            List<double> lOuterRadiuss = new List<double>();
            List<double> lEssaiSheetThicknesss = new List<double>();
            List<double> lWebThicknesss = new List<double>();

            foreach (ICurve[] array in _lSections)
            {
                if (array != null)
                {
                    // Two closed loops per section: an outer loop and one inner loop, as in a
                    // hollow tube.
                    if (array != null && array.Count() == 2)
                    {
                        List<Circle> lCircles = new List<Circle>();
                        List<double> lHorizontalWidths0 = new List<double>();
                        List<double> lVerticalWidths0 = new List<double>();
                        List<Point3D> lCentersOfBBs = new List<Point3D>();

                        foreach (ICurve ic in array)
                        {
                            if (CustomLib2D.IsClosedCurve(ic))
                            {
                                List<ICurve> lCurves;
                                if (ic.GetType().Name == "CompositeCurve")
                                {
                                    lCurves = (ic as CompositeCurve).CurveList;
                                }
                                else
                                {
                                    lCurves = new List<ICurve>() { ic };
                                }
                                Circle cir = CustomLib2D.ConvertToCircle(lCurves, dMillToleranceSmallSize);
                                if (cir != null)
                                {
                                    lCircles.Add(cir);
                                }
                                else if (PartDetection.HasRectangularShape(lCurves))
                                {
                                    CustomBoundingBox cbb = new CustomBoundingBox(lCurves, MainBB._vX, MainBB._vY, MainBB._vZ);
                                    if (cbb._pA != null && cbb._pB != null)
                                    {
                                        lCentersOfBBs.Add(new Segment3D(cbb._pA, cbb._pB).MidPoint);
                                        List<double> dims2 = new List<double>(){
                                        cbb._dBoxSizeX,
                                        cbb._dBoxSizeY,
                                        cbb._dBoxSizeZ };
                                        dims2.Sort();

                                        lHorizontalWidths0.Add(dims2[2]);
                                        lVerticalWidths0.Add(dims2[1]);
                                    }
                                }
                            }
                        }
                        // Two circles make one round-tube section: the larger diameter and the
                        // wall (radius difference) are rounded to 0.1. Example: radii 25.03 and
                        // 23.01 give diameter 50.1 and wall 2.0.
                        if (lCircles.Count == 2) // tube round or cyl
                        {
                            ++iCptCircles;
                            if (lCircles[0].Radius > lCircles[1].Radius)
                            {
                                lDiameters.Add(Math.Round(lCircles[0].Diameter, 1)); // instant prec is not good !
                                lRadiusDiff.Add(Math.Round(lCircles[0].Radius - lCircles[1].Radius, 1));
                            }
                            else
                            {
                                lDiameters.Add(Math.Round(lCircles[1].Diameter, 1));
                                lRadiusDiff.Add(Math.Round(lCircles[1].Radius - lCircles[0].Radius, 1));
                            }
                        }
                        else if (lHorizontalWidths0.Count == 2 && lVerticalWidths0.Count == 2 && lCentersOfBBs[0].DistanceTo(lCentersOfBBs[1]) < dTolerance)
                        {
                            lHorizontalWidths0.Sort();
                            lVerticalWidths0.Sort();
                            lDim1s.Add(lHorizontalWidths0[1]);
                            lDim2s.Add(lVerticalWidths0[1]);

                            double dEssai1 = lHorizontalWidths0[1] - lHorizontalWidths0[0];
                            double dEssai2 = lVerticalWidths0[1] - lVerticalWidths0[0];
                            if (Math.Abs(dEssai1 - dEssai2) < UnfoldSettings.UserMode._dTolerance)
                            {
                                lRectSheetThicknesss.Add(0.5 * dEssai1);
                            }
                            ++iCptRectangles;
                        }
                    }
                    else if (array.Count() == 1)
                    {
                        foreach (ICurve ic in array)
                        {
                            if (CustomLib2D.IsClosedCurve(ic))
                            {
                                List<ICurve> lCurves;
                                if (ic.GetType().Name == "CompositeCurve")
                                {
                                    lCurves = (ic as CompositeCurve).CurveList;
                                }
                                else
                                {
                                    lCurves = new List<ICurve>() { ic };
                                }
                                Circle cir = CustomLib2D.ConvertToCircle(lCurves, dMillToleranceSmallSize);
                                if (cir != null)
                                {
                                    // lRadiuss collects diameters here, so the round-bar branch
                                    // below compares and stores diameters.
                                    lRadiuss.Add(cir.Diameter);
                                }
                                else if (PartDetection.HasSquareShape(lCurves))
                                {
                                    CustomBoundingBox cbb = new CustomBoundingBox(lCurves, MainBB._vX, MainBB._vY, MainBB._vZ);
                                    if (cbb._pA != null && cbb._pB != null)
                                    {
                                        List<double> dims2 = new List<double>(){
                                        cbb._dBoxSizeX,
                                        cbb._dBoxSizeY,
                                        cbb._dBoxSizeZ };
                                        dims2.Sort();

                                        // A square bar section is accepted only when its two
                                        // largest box sizes agree within 0.01.
                                        if (Math.Abs(dims2[2] - dims2[1]) < dMillToleranceSmallSize)
                                        {
                                            lHorizontalWidths.Add(dims2[2]);
                                        }
                                    }
                                }
                                else if (PartDetection.HasHorIShape(lCurves, out double dFlangeHeight, out double dSectionHeight, out SECTION_ANALYSIS_RESULT type))
                                {
                                    lFlangeHeights.Add(dFlangeHeight);
                                    lSectionHeights.Add(dSectionHeight);
                                    lGlobalGeometryTypes.Add(type);
                                }
                                else if (PartDetection.HasTShape(lCurves, out dFlangeHeight, out dSectionHeight, out type))
                                {
                                    lFlangeHeights.Add(dFlangeHeight);
                                    lSectionHeights.Add(dSectionHeight);
                                    lGlobalGeometryTypes.Add(type);
                                }
                                else if (PartDetection.HasUShape(lCurves, out dFlangeHeight, out dSectionHeight, out type))
                                {
                                    lFlangeHeights.Add(dFlangeHeight);
                                    lSectionHeights.Add(dSectionHeight);
                                    lGlobalGeometryTypes.Add(type);
                                }
                                else if (PartDetection.HasCornerShape(lCurves, out dFlangeHeight, out dSectionHeight, out double edgeLength))
                                {
                                    iCptRadiuss++;
                                    lOuterRadiuss.Add(dFlangeHeight);
                                    lEssaiSheetThicknesss.Add(dSectionHeight);
                                    lWebThicknesss.Add(edgeLength);
                                }
                            }
                        }
                    }
                }
            }
            // At least two tube sections are needed. The diameters are rounded to 0.1, so any
            // difference fails the 0.01 check. The diameter must also equal a box size within 0.1;
            // the thickness becomes the largest wall found.
            if (iCptCircles > 1)
            {
                lDiameters.Sort();
                lRadiusDiff.Sort();
                if (Math.Abs(lDiameters.First() - lDiameters.Last()) > dMillToleranceSmallSize)
                {
                    return SECTION_ANALYSIS_RESULT.BAD_CIRCULAR_SECTION;
                }
                else
                {
                    if (Math.Abs(lDiameters[0] - MainBB._dBoxSizeX) < dDecToleranceHole
                        || Math.Abs(lDiameters[0] - MainBB._dBoxSizeY) < dDecToleranceHole
                        || Math.Abs(lDiameters[0] - MainBB._dBoxSizeZ) < dDecToleranceHole)
                    {
                        _dSection1 = lDiameters.Last();
                        _dSection2 = _dSection1;
                        _dSheetThickness = lRadiusDiff.Last();
                        _dOrigSheetThickness = _dSheetThickness;
                        _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND);
                        result = SECTION_ANALYSIS_RESULT.TUBE_CIRCULAR;
                    }
                }
            }
            else if (iCptRectangles > 0 && lRectSheetThicknesss.Count > 0)
            {
                lDim1s.Sort();
                lDim2s.Sort();
                lRectSheetThicknesss.Sort();

                if (Math.Abs(lDim1s.First() - lDim1s.Last()) > dMillToleranceSmallSize || Math.Abs(lDim2s.First() - lDim2s.Last()) > dMillToleranceSmallSize)
                {
                    return SECTION_ANALYSIS_RESULT.BAD_RECT_SECTION;
                }
                else
                {
                    _dSection1 = lDim1s.Last();
                    _dSection2 = lDim2s.Last();
                    _dSheetThickness = lRectSheetThicknesss.Last();
                    _dOrigSheetThickness = _dSheetThickness;

                    List<double> tmpDims = new List<double>(){
                        MainBB._dBoxSizeX,
                        MainBB._dBoxSizeY,
                        MainBB._dBoxSizeZ };
                    tmpDims.Sort();
                    // The larger section size must equal the middle or largest box size and the
                    // smaller one the smallest box size. Example: a 60 × 40 × 1000 tube gives
                    // sorted box sizes (40, 60, 1000), so 60 and 40 pass.
                    if (((Math.Abs(tmpDims[1] - _dSection1) < dDecToleranceHole)
                        || Math.Abs(tmpDims[2] - _dSection1) < dDecToleranceHole)
                        && Math.Abs(tmpDims[0] - _dSection2) < dDecToleranceHole)
                    {
                        if (Math.Abs(_dSection1 - _dSection2) < dMillToleranceSmallSize)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE);
                            result = SECTION_ANALYSIS_RESULT.TUBE_SQUARE;
                        }
                        else
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE);
                            result = SECTION_ANALYSIS_RESULT.TUBE_RECT;
                        }
                    }
                }
            }
            else if (lRadiuss.Count > 1)
            {
                lRadiuss.Sort();
                if (Math.Abs(lRadiuss.First() - lRadiuss.Last()) > dMillToleranceSmallSize)
                {
                    return SECTION_ANALYSIS_RESULT.BAD_CIRCULAR_SECTION;
                }
                else
                {
                    if (Math.Abs(lRadiuss[0] - MainBB._dBoxSizeX) < dDecToleranceHole
                        || Math.Abs(lRadiuss[0] - MainBB._dBoxSizeY) < dDecToleranceHole
                        || Math.Abs(lRadiuss[0] - MainBB._dBoxSizeZ) < dDecToleranceHole)
                    {
                        _dSection1 = lRadiuss.Last();
                        _dSection2 = _dSection1;
                        _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.ROND);
                        result = SECTION_ANALYSIS_RESULT.ROUND;
                    }
                }
            }
            else if (lHorizontalWidths.Count > 1)
            {
                lHorizontalWidths.Sort();
                if (Math.Abs(lHorizontalWidths.First() - lHorizontalWidths.Last()) > dMillToleranceSmallSize)
                {
                    return SECTION_ANALYSIS_RESULT.BAD_RECT_SECTION;
                }
                else
                {
                    if (Math.Abs(lHorizontalWidths[0] - MainBB._dBoxSizeX) < dDecToleranceHole
                        || Math.Abs(lHorizontalWidths[0] - MainBB._dBoxSizeY) < dDecToleranceHole
                        || Math.Abs(lHorizontalWidths[0] - MainBB._dBoxSizeZ) < dDecToleranceHole)
                    {
                        _dSection1 = lHorizontalWidths.Last();
                        _dSection2 = _dSection1;
                        _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.CARRE);
                        result = SECTION_ANALYSIS_RESULT.SQUARE_BAR;
                    }
                }
            }
            else if (lFlangeHeights.Count > 1)
            {
                lFlangeHeights.Sort();
                lSectionHeights.Sort();
                if (Math.Abs(lFlangeHeights.First() - lFlangeHeights.Last()) > dMillToleranceSmallSize || Math.Abs(lSectionHeights.First() - lSectionHeights.Last()) > dMillToleranceSmallSize)
                {
                    return SECTION_ANALYSIS_RESULT.BAD_RECT_SECTION;
                }
                else
                {
                    _dSection1 = lFlangeHeights.Last();
                    _dSection2 = lSectionHeights.Last();

                    List<double> tmpDims = new List<double>(){
                        MainBB._dBoxSizeX,
                        MainBB._dBoxSizeY,
                        MainBB._dBoxSizeZ };
                    tmpDims.Sort();

                    if (Math.Abs(tmpDims[1] - _dSection1) < dDecToleranceHole
                        && Math.Abs(tmpDims[0] - _dSection2) < dDecToleranceHole)
                    {
                        if (lGlobalGeometryTypes[0] == SECTION_ANALYSIS_RESULT.UAP)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.FER_UAP);
                            result = SECTION_ANALYSIS_RESULT.UAP;
                        }
                        else if (lGlobalGeometryTypes[0] == SECTION_ANALYSIS_RESULT.UPN)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.FER_UPN);
                            result = SECTION_ANALYSIS_RESULT.UPN;
                        }
                        else if (lGlobalGeometryTypes[0] == SECTION_ANALYSIS_RESULT.IPE)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.IPE);
                            result = SECTION_ANALYSIS_RESULT.IPE;
                        }
                        else if (lGlobalGeometryTypes[0] == SECTION_ANALYSIS_RESULT.IPN)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.IPN);
                            result = SECTION_ANALYSIS_RESULT.IPN;
                        }
                        else if (lGlobalGeometryTypes[0] == SECTION_ANALYSIS_RESULT.TEE_EQUAL_WINGS)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.FER_TE_AILES_EGALES);
                            result = SECTION_ANALYSIS_RESULT.TEE_EQUAL_WINGS;
                        }
                        else if (lGlobalGeometryTypes[0] == SECTION_ANALYSIS_RESULT.HEA)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.HEA);
                            result = SECTION_ANALYSIS_RESULT.HEA;
                        }
                        else if (lGlobalGeometryTypes[0] == SECTION_ANALYSIS_RESULT.HEB)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.HEB);
                            result = SECTION_ANALYSIS_RESULT.HEB;
                        }
                    }
                }
            }
            else if (iCptRadiuss > 1)
            {
                lOuterRadiuss.Sort();
                lEssaiSheetThicknesss.Sort();
                lWebThicknesss.Sort();
                if (Math.Abs(lOuterRadiuss.First() - lOuterRadiuss.Last()) > dMillToleranceSmallSize || Math.Abs(lEssaiSheetThicknesss.First() - lEssaiSheetThicknesss.Last()) > dMillToleranceSmallSize)
                {
                    return SECTION_ANALYSIS_RESULT.BAD_RECT_SECTION;
                }
                else
                {
                    _dSection1 = lOuterRadiuss.Last();
                    _dSection2 = lEssaiSheetThicknesss.Last();

                    List<double> tmpDims = new List<double>(){
                        MainBB._dBoxSizeX,
                        MainBB._dBoxSizeY,
                        MainBB._dBoxSizeZ };
                    tmpDims.Sort();
                    if (Math.Abs(tmpDims[1] - _dSection1) < dDecToleranceHole
                        && Math.Abs(tmpDims[0] - _dSection2) < dDecToleranceHole)
                    {
                        _dSheetThickness = lWebThicknesss.Last();
                        _dOrigSheetThickness = _dSheetThickness;

                        if (Math.Abs(_dSection1 - _dSection2) < dMillToleranceSmallSize)
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.CORNIERE_AILES_EGALES);
                            result = SECTION_ANALYSIS_RESULT.CORNER_EQUAL_WINGS;
                        }
                        else
                        {
                            _iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.CORNIERE_AILES_INEGALES);
                            result = SECTION_ANALYSIS_RESULT.CORNER_UNEQUAL_WINGS;
                        }
                    }
                }

            }
            // UNKNOWN is also returned when the sizes agree but do not match the box; _dSection1,
            // _dSection2 and, for rectangular tubes, the thickness may already have been
            // overwritten by then.
            return result;
        }
#endregion
    }
}
