/*
 * Slices a single B-rep part with evenly spaced parallel planes on a worker thread and passes the
 * resulting cross-section curve sets to a callback. The constructor stores the part statistics and
 * the callback. ThreadProc picks a slicing direction from the cylindrical main bottom surface's
 * axis or from the main bounding box, skips slicing when that extent is below the batch minimum
 * size, and otherwise cuts the configured number of sections through _stats.Section. The callback
 * receives the list even when nothing was sliced, so it may be empty; a ThreadAbortException ends
 * the method without calling it.
 */
using System.Collections.Generic;
using System.Threading;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat.Threading
{
    public class ThreadSectionAnalysis
    {
        PartStatistics _stats;
        /// <summary>
        /// Collects one array per non-empty section, in slicing order; this same list object is
        /// what the callback receives.
        /// </summary>
        List<ICurve[]> _lSections;
        SectionAnalysisResult_Callback_Delegate _callback;

        public ThreadSectionAnalysis(PartStatistics stats, SectionAnalysisResult_Callback_Delegate callbackDelegate)
        {
            _stats = stats;
            _lSections = new List<ICurve[]>();
            _callback = callbackDelegate;
        }

        ///<summary>This method is called when the thread is started.</summary>
        public void ThreadProc()
        {
            try
            {
                // Slicing runs only when there is exactly one original entity whose runtime type
                // name is Brep, a known box corner, a positive sheet thickness and a detected main
                // bottom surface; otherwise the callback still gets the empty list.
                if (_stats != null && _stats.MainBB != null && _stats.MainBB._pA != null && 
                    _stats.OrigEntities != null && _stats.OrigEntities.Count == 1 && 
                    _stats.OrigEntities[0].GetType().Name == "Brep" && _stats._dSheetThickness > 0 && 
                    _stats._iMainBottomSurface > -1)
                {
                    Brep origBrep = _stats.OrigEntities[0] as Brep;

                    Vector3D vBest;
                    // When the main bottom surface is cylindrical, slicing runs along its axis,
                    // sized to the box edge that axis matches; otherwise the longest box side
                    // wins, with Z taken on any tie that includes Z and X on a tie of X and Y.
                    if (_stats._iMainBottomSurface > -1 && _stats.Entities[_stats._iMainBottomSurface].IsCylindrical &&
                        _stats.Entities[_stats._iMainBottomSurface].Axis != null)
                    {
                        vBest = _stats.Entities[_stats._iMainBottomSurface].Axis.Clone() as Vector3D;
                        // The axis takes the length of whichever box edge this check matches,
                        // falling back to the Z size when neither X nor Y matches.
                        if (CustomLib3D.AreSimilarOrOp(vBest, _stats.MainBB._vX))
                        {
                            vBest.Length = _stats.MainBB._dBoxSizeX;
                        }
                        else if (CustomLib3D.AreSimilarOrOp(vBest, _stats.MainBB._vY))
                        {
                            vBest.Length = _stats.MainBB._dBoxSizeY;
                        }
                        else
                        {
                            vBest.Length = _stats.MainBB._dBoxSizeZ;
                        }
                    }
                    else if (_stats.MainBB._dBoxSizeX >= _stats.MainBB._dBoxSizeY && 
                             _stats.MainBB._dBoxSizeX >_stats.MainBB._dBoxSizeZ)
                    {
                        vBest = _stats.MainBB._vX.Clone() as Vector3D;
                        vBest.Length = _stats.MainBB._dBoxSizeX;
                    }
                    else if (_stats.MainBB._dBoxSizeY > _stats.MainBB._dBoxSizeX && 
                             _stats.MainBB._dBoxSizeY > _stats.MainBB._dBoxSizeZ)
                    {
                        vBest = _stats.MainBB._vY.Clone() as Vector3D;
                        vBest.Length = _stats.MainBB._dBoxSizeY;
                    }
                    else
                    {
                        vBest = _stats.MainBB._vZ.Clone() as Vector3D;
                        vBest.Length = _stats.MainBB._dBoxSizeZ;
                    }

                    // Parts whose chosen extent is below the batch minimum produce no sections at
                    // all.
                    if (vBest.Length >= SettingsManager.BatchMinSize)
                    {
                        #region Compute and display sections

                        Vector3D v13 = new Vector3D(_stats.MainBB._pA, _stats.MainBB._pB);
                        // Planes are laid out starting at _pA, so vBest is turned to whichever of
                        // its two directions lies nearer, by CustomLib3D.DistanceTo, to the
                        // diagonal from _pA to _pB.
                        if (CustomLib3D.DistanceTo(v13, vBest) > CustomLib3D.DistanceTo(v13, -1 * vBest))
                        {
                            vBest.Negate();
                        }

                        Point3D p0 = _stats.MainBB._pA.Clone() as Point3D;
                        int iNumberOfSectionsUsedForAnalysis = (int)SettingsManager.NumberOfSectionsUsedForAnalysis;
                        Plane pSectionBB;
                        List<ICurve> lSectionME;
                        double dVectorRatio;

                        // With N sections the step is 1/(N+1), keeping the planes strictly inside
                        // the extent: for N=3 they fall at 0.25, 0.5 and 0.75 of vBest from _pA,
                        // never at either end.
                        double dSectionStep = 1d / (iNumberOfSectionsUsedForAnalysis + 1);

                        double dUndersamplingTolerance = 0.1;
                        // The Brep rebuild tolerance is set to the same 0.1 value that is passed
                        // to each Section call.
                        origBrep.RebuildTolerance = dUndersamplingTolerance;
                        for (int iSec = 0; iSec < iNumberOfSectionsUsedForAnalysis; iSec++)
                        {
                            dVectorRatio = (iSec + 1) * dSectionStep;
                            // Each plane passes through the point at that fraction along vBest and
                            // has vBest as its normal, so all planes are parallel.
                            pSectionBB = new Plane(p0 + dVectorRatio * vBest, vBest);
                            lSectionME = _stats.Section(pSectionBB, dUndersamplingTolerance);
                            // Planes that miss the part add nothing, so the list can hold fewer
                            // entries than the configured section count.
                            if (lSectionME.Count > 0)
                            {
                                _lSections.Add(lSectionME.ToArray());
                            }
                        }
                        #endregion
                    }
                }

                if (_callback != null)
                {
                    _callback(_lSections);
                }
            }
            catch (ThreadAbortException)
            {
            }
        }
    }
}
