/*
 * Collects shape statistics for a sheet-metal part from its geometry entities, then uses them to
 * compare parts and to total cut lengths for quotation. Regen turns each Brep into surfaces, wraps
 * every surface in a CustomEntity, counts planar, cylindrical and conical faces, builds one
 * SurfaceStatistics per entity, and asks CustomBoundingBox for the sheet thickness and the main
 * bottom and top faces. AreSimilar reads these counts, the main box and the per-surface
 * statistics. The quotation lists are separate state: they are cleared by
 * InitQuotationCutLengthInfos, filled by the Add methods and summed by the Get methods. NeedRegen
 * stays true while a Regen has not completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    public class PartExpStatistics
    {
        #region inner vars and properties
        double _dTolerance;
        List<Entity> _lOrigEntities;
        /// <summary>
        /// Main statistics held here
        /// </summary>
        List<CustomEntity> _lEntities;
        /// <summary>
        /// The setter swaps the list only; it does not touch NeedRegen, the counts or the
        /// per-surface statistics.
        /// </summary>
        public List<CustomEntity> Entities { get => _lEntities; set => _lEntities = value; }
        public List<Entity> OrigEntities { get => _lOrigEntities; set => _lOrigEntities = value; }
        bool _bNeedRegen;
        /// <summary>
        /// Set by Regen from the main bottom surface, or built on demand by the MainBB getter from
        /// the first original entity's box.
        /// </summary>
        CustomBoundingBox _mainBB;
        /// <summary>
        /// update _bNeedRegen when add or set entities or _dSheetThickness or main faces indices
        /// </summary>
        public bool NeedRegen { get => _bNeedRegen; set => _bNeedRegen = value; }
        /// <summary>
        /// Bounding box of the main bottom surface.
        /// </summary>
        public CustomBoundingBox MainBB
        {
            get
            {
                // The box is built on demand only while a regen is pending. Once Regen has
                // completed, _bNeedRegen is false, so a box left null stays null here.
                if (_bNeedRegen && _mainBB == null)
                {
                    _mainBB = GetFastMainBB(); 
                }

                return _mainBB;
            }
            set => _mainBB = value;
        }
        /// <summary>
        /// InitMain runs first so every list exists. Regen(false) then stops early on a Brep with
        /// more than 1000 faces, which leaves NeedRegen true. Calling Regen() afterwards forces the
        /// conversion.
        /// </summary>
        public PartExpStatistics(List<Entity> lEntities, double dTolerance, bool bForceRegen = false)
        {
            InitMain();
            _lOrigEntities = lEntities;
            Regen(false);
        }
        public PartExpStatistics()
        {
            InitMain();
        }

        /// <summary>
        /// Every constructor calls this. The quotation methods call Clear and AddRange without null
        /// checks, so these lists must exist before those methods run.
        /// </summary>
        public void InitMain()
        {
            _lOrigEntities = new List<Entity>();
            _lEntities = new List<CustomEntity>();
            _mainBB = null;
            _dSheetThickness = 0;
            _iMainBottomSurface = -1;
            _iMainTopSurface = -1;
            _bNeedRegen = true;
            _iProtectiveFilmOnMainBottomSurface = -1;
            _lBottomCutEdges = new List<ICurve>();
            _lTopCutEdges = new List<ICurve>();
            _lHolePerimeter = new List<double>();
            _lHoleArea = new List<double>();
            _lSections = new List<ICurve[]>();
        }

        /// <summary>
        /// Get the bounding box in the part coordinate system (fast)
        /// </summary>
        CustomBoundingBox GetFastMainBB()
        {
            // Only the first original entity is read, and its BoxMin must be set. The extents of
            // all other entities are ignored.
            if (_lOrigEntities != null && _lOrigEntities.Count > 0 && _lOrigEntities[0].BoxMin != null)
            {
                CustomBoundingBox cbb = new CustomBoundingBox(_lOrigEntities[0].BoxMin, _lOrigEntities[0].BoxMax);
                return cbb;
            }
            return null;
        }

        /// <summary>
        /// Rebuild the custom entities, the surface statistics, the sheet thickness and the main bounding box from the original entities
        /// </summary>
        /// <param name="bForceRegen"></param>
        public void Regen(bool bForceRegen = true)
        {
            //Get Surface collection from Brep and Surface entities
            _bNeedRegen = true;
            // With a null entity list nothing is rebuilt, yet the method still reaches the end and
            // marks the regen as done.
            if (_lOrigEntities != null)//Step 1: get/convert all brep entities to surfaces.
            {
                List<Surface> lSurfaces = new List<Surface>();
                foreach(Entity e in _lOrigEntities)
                {
                    // The exact runtime type name is compared, so only a type named Brep is
                    // converted. Any other entity is kept only if it is a Surface; all others are
                    // dropped.
                    if(e.GetType().Name == "Brep")//brep to polysrf, can take a LOOONG time
                    {
                        Brep b = e as Brep;
                        // Returning here leaves _bNeedRegen true and the earlier _lEntities
                        // unchanged. Surfaces already collected from earlier entities are
                        // discarded.
                        if (!bForceRegen && b.Faces != null && b.Faces.Count() > 1000)
                        {
                            return;
                        }

                        #region inner loops liste
                        List<List<ICurve>> lLLCurve = new List<List<ICurve>>();
                        foreach(Brep.Face f in b.Faces)//For each Brep.Face
                        {
                            for(int i= 1; i<f.Loops.Count(); i++)
                            {
                                Brep.Loop l = f.Loops[i];//Get all its inner loops
                                List<ICurve> lLCurve = new List<ICurve>();//create a list of ICurve for each inner loop
                                foreach (Brep.OrientedEdge oe in l.Segments)
                                {
                                    ICurve c = oe.GetOrientedCurve(b.Edges);
                                    if (c != null)
                                    {
                                        lLCurve.Add(c);
                                    }
                                }
                                lLLCurve.Add(lLCurve);
                            }   
                        }
                        #endregion

                        try
                        {
                            // A NullReferenceException from this conversion is caught below. That
                            // Brep then adds no surfaces, and the loop goes on to the next entity.
                            Surface[] arrSurfaces = b.ConvertToSurfaces(0);
                            if (arrSurfaces != null)
                            {
                                lSurfaces.AddRange(arrSurfaces);
                            }
                        }
                        catch (NullReferenceException e1) { }
                    }
                    else
                    {
                        Surface s = e as Surface;
                        if (s != null)
                        {
                            lSurfaces.Add(s);
                        }
                    }
                }
                // Without forcing, one surface with a degree above 3 in both U and V stops the
                // rebuild. For example, 3 by 5 passes but 4 by 4 blocks it. The else branch then
                // returns with _bNeedRegen still true.
                if (bForceRegen || !lSurfaces.Any(x => x.DegreeU > 3 && x.DegreeV > 3))
                // if we really want to force create custom entities or if the degree is 3 or less in at least one direction
                {
                    // _lEntities is rebuilt here, so a second Regen does not duplicate entities.
                    _lEntities = new List<CustomEntity>();
                    foreach (Surface s in lSurfaces) //Step 2: convert all Surface entity into CustomEntity object that brings better functions
                    {
                        CustomEntity ce = new CustomEntity(s);
                        // Entities without exterior edges are dropped, so indices in _lEntities
                        // can differ from those in lSurfaces.
                        if (ce != null && ce.ExtEdges != null)
                        {
                            _lEntities.Add(ce);
                        }
                    }

                    _iNbPlanarSurfaces = 0;
                    _iNbPlanarSurfacesWithHoles = 0;
                    _iNbCylindricalSurfaces = 0;
                    _iNbCylindricalSurfacesWithHoles = 0;
                    _iNbConicalSurfaces = 0;
                    _lSurfaceStat = new List<SurfaceStatistics>();
                    // Each entity is counted in at most one type, checked in the order planar,
                    // cylindrical, conical. A face counts as having holes when IntLCCEdges is
                    // non-empty. Every kept entity gets one SurfaceStatistics, so _lSurfaceStat
                    // lines up with _lEntities index by index.
                    foreach (CustomEntity ce in _lEntities)
                    {
                        if (ce.IsPlanar)
                        {
                            _iNbPlanarSurfaces += 1;
                            if (ce.IntLCCEdges.Count > 0)
                            {
                                _iNbPlanarSurfacesWithHoles += 1;
                            }
                        }
                        else if (ce.IsCylindrical)
                        {
                            _iNbCylindricalSurfaces += 1;
                            if (ce.IntLCCEdges.Count > 0)
                            {
                                _iNbCylindricalSurfacesWithHoles += 1;
                            }
                        }
                        else if (ce.IsConical)
                        {
                            _iNbConicalSurfaces += 1;
                        }
                        SurfaceStatistics ss = new SurfaceStatistics(ce);
                        _lSurfaceStat.Add(ss);
                    }

                    if (_lEntities.Count > 0)
                    {
                        bool bDefinTopSurfaceFromBottom;
                        // Besides returning the thickness, the call writes the main bottom and top
                        // face indices through its out parameters.
                        _dSheetThickness = CustomBoundingBox.DetectSheetThickness(_lEntities, out _iMainBottomSurface, out _iMainTopSurface, out bDefinTopSurfaceFromBottom);
                        if (_dSheetThickness < 51)//we don't want 50mm sheet parts!
                        {
                            Surface surf;
                            if (_lOrigEntities.Count > 1)
                            {
                                // An undetermined bottom index (-1) falls back to the first
                                // entity.
                                surf = _lEntities[_iMainBottomSurface > -1 ? _iMainBottomSurface : 0].GetSurface();
                            }
                            else
                            {
                                surf = _lOrigEntities[0] as Surface;
                            }
                            // When the thickness is 51 or more, _mainBB keeps whatever value it
                            // had before this Regen.
                            CustomEntity cE = _lEntities[_iMainBottomSurface > -1 ? _iMainBottomSurface : 0];
                            _mainBB = new CustomBoundingBox(cE);
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            // Reached only when no early return was taken above.
            _bNeedRegen = false;
        }
        #endregion

        #region main surfaces info
        /// <summary>
        /// Currently, the main planar surface index (index of the main piece of metal) (-1 means undetermined)
        /// </summary>
        public double _dSheetThickness;
        /// <summary>
        /// Index into _lEntities and _lSurfaceStat. It is -1 until DetectSheetThickness sets it.
        /// </summary>
        public int _iMainBottomSurface;
        public int _iMainTopSurface;

        public List<SurfaceStatistics> _lSurfaceStat;
        #endregion

        #region protective film statistics
        public int _iProtectiveFilmOnMainBottomSurface;
        #endregion

        #region Surfaces statistics
        /// <summary>
        /// Reset and recounted on each Regen that gets past the degree check. AreSimilar requires
        /// all five counts to be equal.
        /// </summary>
        public int _iNbPlanarSurfaces;
        public int _iNbPlanarSurfacesWithHoles;
        public int _iNbCylindricalSurfaces;
        public int _iNbCylindricalSurfacesWithHoles;
        public int _iNbConicalSurfaces;
        #endregion

        #region Information coupe et plis
        /// <summary>
        /// Used to list sections on the part by cutting it with a plane parallel to main surface ; each ICurve can be paired from the array.
        /// (sample a multi-step part)  
        /// </summary>
        public List<ICurve[]> _lSections;
        #endregion

        #region Informations pour cotation
        /// <summary>
        /// Filled by AddExtCutLengthAndArea and summed by GetBottomCutLength and GetTopCutLength.
        /// </summary>
        List<ICurve> _lBottomCutEdges;
        List<ICurve> _lTopCutEdges;
        List<double> _lHolePerimeter;
        List<double> _lHoleArea;
        #endregion

        #region statistic comparision
        /// <summary>
        /// Get the BB middle value in the main 3 axis
        /// </summary>
        /// <param name="cbb"></param>
        /// <returns></returns>
        public static double GetBBMoy(CustomBoundingBox cbb)
        {
            // Returns 0 for a null box.
            double dMoy = 0;
            if (cbb != null)
            {
                // Picks the first size among X, Y and Z that equals neither _dBoxMin nor _dBoxMax,
                // falling back to Z. For example, with _dBoxMin 2, _dBoxMax 100 and sizes X=100,
                // Y=40, Z=2, X matches the max, so 40 is returned.
                if (cbb._dBoxSizeX != cbb._dBoxMin && cbb._dBoxSizeX != cbb._dBoxMax)
                {
                    dMoy = cbb._dBoxSizeX;
                }
                else if (cbb._dBoxSizeY != cbb._dBoxMin && cbb._dBoxSizeY != cbb._dBoxMax)
                {
                    dMoy = cbb._dBoxSizeY;
                }
                else
                {
                    dMoy = cbb._dBoxSizeZ;
                }
            }

            return dMoy;
        }
        #region Compare functions
        /// <summary>
        /// Returns true only when the candidate has the same entity count, the same five surface
        /// counts, a similar main box and the same number of surface statistics, and every own
        /// statistic has at least one similar statistic in the candidate. Matches are not
        /// one-to-one, so two own statistics may both match the same candidate statistic.
        /// </summary>
        public bool AreSimilar(PartExpStatistics candidate)
        {

            bool bAreSimilar = false;
            if (candidate != null && _lEntities != null && candidate._lEntities != null && _lEntities.Count == candidate._lEntities.Count)
            {
                bool b1 = _iNbConicalSurfaces == candidate._iNbConicalSurfaces;
                bool b2 = _iNbCylindricalSurfaces == candidate._iNbCylindricalSurfaces;
                bool b3 = _iNbCylindricalSurfacesWithHoles == candidate._iNbCylindricalSurfacesWithHoles;
                bool b4 = _iNbPlanarSurfaces == candidate._iNbPlanarSurfaces;
                bool b5 = _iNbPlanarSurfacesWithHoles == candidate._iNbPlanarSurfacesWithHoles;
                // Reads the _mainBB field rather than MainBB, so no box is built here. A null own
                // box makes the parts not similar.
                bool b6 = _mainBB != null && _mainBB.AreSimilar(candidate._mainBB);

                if (b1 && b2 && b3 && b4 && b5 && b6 && _lSurfaceStat != null && candidate._lSurfaceStat != null && _lSurfaceStat.Count == candidate._lSurfaceStat.Count)
                {
                    bool bSimilar = true;
                    // Inside the inner loop, bSimilar is set to false when a match is found. An
                    // own statistic with no match leaves it true and stops the scan, which gives a
                    // false result.
                    foreach (SurfaceStatistics ss1 in _lSurfaceStat)
                    {
                        bSimilar = true;
                        foreach (SurfaceStatistics ss2 in candidate._lSurfaceStat)
                        {
                            if (ss1.AreSimilar(ss2))
                            {
                                bSimilar = false;
                                break;
                            }
                        }

                        if (bSimilar)
                        {
                            break;
                        }
                    }

                    // When both statistics lists are empty, bSimilar keeps its initial true and
                    // the result is false.
                    if (!bSimilar)
                    {
                        bAreSimilar = true;
                    }
                }
            }

            return bAreSimilar;
        }
        #endregion
        #endregion

        #region quotation info
        /// <summary>
        /// Clears every quotation list and always returns 0. Call it before a new round of Add
        /// calls, because those calls append.
        /// </summary>
        public int InitQuotationCutLengthInfos()
        {
            _lBottomCutEdges.Clear();
            _lTopCutEdges.Clear();
            _lHolePerimeter.Clear();
            _lHoleArea.Clear();

            return 0;
        }
        public void AddHolePerimeter(double dValue)
        {
            // Appends without any check, so duplicate values are kept.
            _lHolePerimeter.Add(dValue);
        }
        /// <summary>
        /// A null argument is skipped. The edges are appended to what is already there, so lengths
        /// build up across calls until the lists are cleared.
        /// </summary>
        public void AddExtCutLengthAndArea(List<ICurve> lBottomCutEdges, List<ICurve> lTopCutEdges)
        {
            if (lBottomCutEdges != null)
            {
                _lBottomCutEdges.AddRange(lBottomCutEdges);
            }
            if (lTopCutEdges != null)
            {
                _lTopCutEdges.AddRange(lTopCutEdges);
            }
        }

        public double GetBottomCutLength()
        {
            double d = 0;
            if (_lBottomCutEdges != null)
            {
                foreach (ICurve c in _lBottomCutEdges)
                {
                    d += c.Length();
                }
            }

            // The sum of curve lengths is rounded to 2 decimals. For example, 10.123 + 5.456 =
            // 15.579 gives 15.58. Math.Round rounds exact midpoints to even.
            return Math.Round(d, 2);
        }

        public double GetTopCutLength()
        {
            double d = 0;
            if (_lTopCutEdges != null)
            {
                foreach (ICurve c in _lTopCutEdges)
                {
                    d += c.Length();
                }
            }

            // Same summing and rounding as the bottom length, applied to the top edges.
            return Math.Round(d, 2);
        }

        public List<double> GetHolePerimeter()
        {
            // Returns the internal list itself, so changes made by the caller change this object's
            // data.
            return _lHolePerimeter;
        }

        public List<double> GetHoleArea()
        {
            return _lHoleArea;
        }
    }
    #endregion
}
