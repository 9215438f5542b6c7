using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Common.OpenSaveFile;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Gère une collection de géométries (ProcSurfaceObject) et les opérations possibles sur celles-ci.
    /// </summary>
    public partial class ProcSurfaceObjectList
    {
        /// <summary>
        /// Calcul la boite englobante d'une collection de geometrie avec les objets filaires.
        /// </summary>
        /// <returns>La boite englobante de la collection.</returns>
        public static CustomBoundingBox ComputeMainBoundingBox3()
        {
            // Conversion des points min max de la boite englobante en point 3D
            double tolerance = CustomLib3D._dTolerance;
            Point3D p1 = null;
            Point3D p2 = null;
            Plane singleFacePlane = null;
            bool bHasFacePlane = false;
            CustomBoundingBox boundingBox3D = null;

            // BoxMin is null when the viewport has no extents. In that case p1 and p2 stay null
            // and the method returns null.
            if (singleViewportLayout.Entities.BoxMin != null)
            {
                p1 = singleViewportLayout.Entities.BoxMin.Clone() as Point3D;
                p2 = singleViewportLayout.Entities.BoxMax.Clone() as Point3D;
                // A box whose diagonal exceeds 1e+06 is treated as unusable, and the method
                // returns null without aligning anything.
                if (p1.DistanceTo(p2) > 1e+06) return boundingBox3D;
            }

            Surface drawSingleSurface = null;
            if (singleViewportLayout.Blocks.Contains("object0"))
            {
                drawSingleSurface = singleViewportLayout.Blocks["object0"].Entities[0] as Surface;
            }
            // Only the first entity of block "object0" is examined. The type is compared by exact
            // name, so classes derived from PlanarSurface do not take this branch.
            if (drawSingleSurface != null && drawSingleSurface.GetType().Name == "PlanarSurface")
            {
                // on recupere le plan
                singleFacePlane = (drawSingleSurface as PlanarSurface).Plane;
                // on verifie qu'il est sur un plan non 3d
                bHasFacePlane = !CustomLib3D.AreSimilarOrOp(singleFacePlane.AxisZ, Vector3D.AxisX) &&
                                                            !CustomLib3D.AreSimilarOrOp(singleFacePlane.AxisZ, Vector3D.AxisY) &&
                                                            !CustomLib3D.AreSimilarOrOp(singleFacePlane.AxisZ, Vector3D.AxisZ);
            }

            if (p1 != null && p2 != null)
            {
                // on aligne la geometrie
                if (bHasFacePlane)
                {
                    // This target plane keeps the face origin but is parallel to world XY, so
                    // after alignment the box gives the face's own width and height.
                    Plane plane_disp = new Plane(singleFacePlane.Origin, Vector3D.AxisX, Vector3D.AxisY);

                    Transformation align = new Align3D(singleFacePlane, plane_disp);
                    
                    // The entities are transformed in place. The viewport geometry stays aligned
                    // after this method returns.
                    foreach (Entity ent in SingleViewportLayout.Entities)
                    {
                        ent.TransformBy(align);
                    }
                    
                    // The box must be recomputed after the transform, because p1 and p2 still hold
                    // the extents of the unaligned geometry.
                    singleViewportLayout.UpdateBoundingBox();
                    p1 = singleViewportLayout.Entities.BoxMin.Clone() as Point3D;
                    p2 = singleViewportLayout.Entities.BoxMax.Clone() as Point3D;
                }
                boundingBox3D = new CustomBoundingBox(p1, p2);
            }
            return boundingBox3D;
        }

        /// <summary>
        /// Calcul la boite englobante d'une collection de geometrie sans prendre en compte les objets filaires (Draft).
        /// </summary>
        /// <param name="vX">Vecteur X, axe de référence de la boite englobante.</param>
        /// <param name="vY">Vecteur Y, axe de référence de la boite englobante.</param>
        /// <param name="vZ">Vecteur Z, axe de référence de la boite englobante.</param>
        /// <returns>La boite englobante de la collection.</returns>
        public static CustomBoundingBox ComputeMainBoundingBox2(Vector3D vX = null, Vector3D vY = null, Vector3D vZ = null)
        {
            // Passing true asks for surfaces only, so Draft wireframe objects do not enlarge the
            // box.
            bool bOnlySurfaces = true;
            List<Entity> list = new List<Entity>();
            foreach (ProcSurfaceObject pso in ProcSurfObj)
            {
                List<Entity> ents = null;
                if (pso != null)
                {
                    // Folding objects are tested before visibility, so they are counted even when
                    // IsUnVisible is true.
                    if (pso.FoldingObject)
                    {
                        ents = pso.createSurfaceFolding(EXPORT_TYPE.NONE, bOnlySurfaces);
                    }
                    else if (!pso.IsUnVisible())
                    {
                        ents = pso.createSurfaceObject(EXPORT_TYPE.NONE, bOnlySurfaces);
                    }
                }
                // Null entries and objects that produce no entities add nothing to the box.
                if (ents != null && ents.Count > 0) list.AddRange(ents);
            }
            // The optional vX/vY/vZ are passed through unchanged. When they are null,
            // CustomBoundingBox chooses the axes.
            CustomBoundingBox boundingBox3D = new CustomBoundingBox(list, bOnlySurfaces, ViewportManager.Units, vX, vY, vZ);
            return boundingBox3D;
        }

        /// <summary>
        /// Retourne si on est dans le mode d'import IFC 3D
        /// </summary>
        /// <returns>True/False.</returns>
        public static bool IsInImport3D_DEMO()
        {
            // Returns true when the collection is null or empty, or when its first object has
            // CreationMode 2. Only the first object is checked.
            if (SettingsManager.LevelType == LType.SizingOutput || SettingsManager.LevelType == LType.ExactOutput) return false; // these cases are for sure not import 3D
            if (procSurfObj != null && procSurfObj.Count > 0 && procSurfObj[0].CreationMode != 2) return false; // 2 stands for  CreationMode.Library
            return true;
        }
        public static bool IsUnfoldTabVisible()
        {
            // Whenever a caller application is set, the tab is shown regardless of mode.
            if (ApplicationContext.CallerApp != null)
                return true;
            return IsInImport3D_DEMO();
        }
        /// <summary>
        /// Sauvegarde la collection de geometrie dans un fichier xml.
        /// </summary>
        /// <param name="filename">Chemin du fichier de save.</param>
        /// <param name="lProcs">Liste de geometrie a sauvegarder, null pour sauvegarder la collection de geometrie du système (defaut = null)</param>
        public static void SerializeToXMLFile(string filename, List<ProcSurfaceObject> lProcs = null)
        {
            try
            {
                // A null list means the system collection is written. The root tag name includes
                // FILE_VERSION.
                if(lProcs==null)
                    SerializerXML.SerializeToXMLFile<IList<ProcSurfaceObject>>(procSurfObj, "RALNEFEN_UNFOLD_V" + FILE_VERSION, filename);
                else
                    SerializerXML.SerializeToXMLFile<List<ProcSurfaceObject>>(lProcs, "RALNEFEN_UNFOLD_V" + FILE_VERSION, filename);
            }catch (InvalidOperationException) { throw; }
        }

        /// <summary>
        /// Désérialisation du fichier .unf.
        /// </summary>
        /// <param name="filename">Le chemin d'accès du fichier à désérialiser.</param>
        /// <returns>Un code erreur.</returns>
        public static int DeSerializeFromXMLFile(string filename)
        {
            int iErrorCode;
            try
            {
                // On success the current collection is replaced by the loaded one.
                procSurfObj = SerializerXML.DeserializeFromXMLFile<IList<ProcSurfaceObject>>(procSurfObj, filename);
                foreach (ProcSurfaceObject psoo in procSurfObj)
                {
                    // Each loaded object is recorded as a Create action before the geometry is
                    // rebuilt.
                    AddObjectToActionsList(psoo, ActionType.Create);
                }
                		
				RefreshGeometry(true);
                iErrorCode = 0;
            }
            catch
            {
                // Any exception during loading or refreshing gives -1.
                iErrorCode = -1;
            }
                return iErrorCode;
        }

        /// <summary>
        /// Ajout d'une liste de courbe (trous) à la géométrie d'un objet par son nom, true pour matière / false pour void.
        /// </summary>
        /// <param name="sObjectName">Le nom de l'objet.</param>
        /// <param name="Holes">La liste des courbes représentant les trous.</param>
        /// <param name="bAddMatterMode">true pour matière / false pour void.</param>
        /// <returns>Le code erreur (-1 si erreur sinon 0).</returns>
        public static int AddHoles(String sObjectName, List<CompositeCurve> Holes, bool bAddMatterMode)
        {
            int error = -1;
            int idx = getProcSurfObjIndex(sObjectName);
            if (idx < 0) return error;
            ProcSurfaceObject pso = procSurfObj[idx];
            // The surface is rebuilt only if at least one hole was accepted. The view is rendered
            // either way.
            if(pso.AddHoles(Holes, bAddMatterMode) > 0)
            {
                procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                error = 0;
            }
            RenderView();
            return error;
        }

        /// <summary>
        /// Mise a jour du rendu de la vue et de la boite englobante
        /// </summary>
        /// <returns></returns>
        public static int RenderView()
        {
            int error = 0;
            try
            {
                // The bounding box is updated before Regen.
                singleViewportLayout.Entities.UpdateBoundingBox();
                singleViewportLayout.Entities.Regen();
            }
            catch (System.ArgumentOutOfRangeException)
            {
                error = -1;
            }
            catch (System.OutOfMemoryException)
            {
                ;
            }
            // Invalidate runs on every path, including after a caught exception.
            singleViewportLayout.Invalidate();
            return error;
        }

        /// <summary>
        /// Modification d'un ProcSurfaceObject par création de courbe, déformation, chanfrein, point ou version.
        /// </summary>
        /// <param name="sObjectName">Le nom de l'objet.</param>
        /// <param name="point1">Le Point de type Point3D sur lequel la modification est appliquée.</param>
        /// <param name="point2">Un second point utile pour la déformation.</param>
        /// <param name="dValue0">Le Double à appliquer.</param>
        /// <param name="dValue1">Un second double pour le chanfrein.</param>
        /// <param name="iMode">Le Mode d'application du paramétre (0 : déformation, 1 : courbure, 2 : chanfrein, 3 : deplacement de sommet, 4 : suppression de sommet, 5 : ajout de sommet, 6 : grugeage).</param>
        /// <param name="vAlter">Vecteur de deformation.</param>
        /// <returns>Le type erreur (-1 si erreur, 0 sinon).</returns>
        public static int AlterObject(String sObjectName, Point3D point1, Point3D point2, double dValue0, double dValue1, int iMode, Vector3D vAlter)
        {
            int error = -1;
            int idx = getProcSurfObjIndex(sObjectName);
            if (idx > -1)
                sCurrentBlock = procSurfObj[idx].ObjectName;
            CleanDrawingAndRefreshList();

            if (iMode == 0) /// edit deformation: on deforme point si le point sur le point1 sont differents
            {
                double deformation = dValue0;
                if (idx > -1)
                {
                    ProcSurfaceObject pso = procSurfObj[idx];
                    // The deformation must exceed the tolerance in absolute value, in either sign.
                    // The first call with false is a trial run; the call with true applies the
                    // change. Here the flag polarity is the reverse of the other modes.
                    if ((deformation > tolerance || deformation < -tolerance) && pso.AlterObject(point1, point2, deformation, false, vAlter))
                    {
                        pso.AlterObject(point1, point2, deformation, true, vAlter);
                        procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                        // Only deformation propagates to objects built from this one. The other
                        // modes rebuild this object alone.
                        AdaptObjectsFromParent(sObjectName);
                        error = 0;
                    }
                }
            }
            else if (iMode == 1)//edit courbe: on ajoute la courbure que si une valeure differente de zero est donnee et que l'objet admet une courbure
            {
                double dCourbure = dValue0;
                if (idx > -1)
                {
                    ProcSurfaceObject pso = procSurfObj[idx];
                    // Curvature must be strictly greater than the tolerance, so zero and negative
                    // values are rejected. The call with true is the trial, and the call with
                    // false applies the change.
                    if ((dCourbure > tolerance) && pso.ComputeCurve(point1, dCourbure, true) == 0)
                    {
                        pso.ComputeCurve(point1, dCourbure, false);
                        procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                        error = 0;
                    }
                }
            }
            else if (iMode == 2)//edit chanfrein: on ajoute le chanfrein que si une valeure differente de zero est donnee et que l'objet admet une courbure
            {
                double dChanfrein = dValue0;
                double dChanfrein1 = dValue1;
                if (idx > -1)
                {
                    ProcSurfaceObject pso = procSurfObj[idx];
                    // Zero is accepted for both chamfer lengths, while negative values are
                    // refused. The trial call with true must return 0 before the change is
                    // applied.
                    if ((dChanfrein >= 0 && dChanfrein1 >= 0) && pso.ComputeChamfer(point1, dChanfrein, dChanfrein1, true) == 0)
                    {
                        pso.ComputeChamfer(point1, dChanfrein, dChanfrein1, false);
                        procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                        error = 0;
                    }
                }
            }
            else if (iMode == 3)//edit replace point
            {
                if (idx > -1)
                {
                    ProcSurfaceObject pso = procSurfObj[idx];
                    // The vertex is moved only after a trial call with true returns 0.
                    if (pso.ReplacePoint(point1, point2, true) == 0)
                    {
                        pso.ReplacePoint(point1, point2, false);
                        // Vertex edits change the contour. So contours are rebuilt first, then the
                        // trapezoidal adjustment runs, then the surface is rebuilt from both.
                        procSurfObj[idx].UpdateContours();
                        ComputeTrapezoidalAdjustmentForExtrudeObject(procSurfObj[idx]);
                        procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                        error = 0;
                    }
                }
            }

            else if (iMode == 4)//edit remove point
            {
                if (idx > -1)
                {
                    ProcSurfaceObject pso = procSurfObj[idx];
                    // The vertex is removed only after a trial call with true returns 0.
                    if (pso.DeletePoint(point1, true) == 0)
                    {
                        pso.DeletePoint(point1, false);
                        procSurfObj[idx].UpdateContours();
                        ComputeTrapezoidalAdjustmentForExtrudeObject(procSurfObj[idx]);
                        procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                        error = 0;
                    }
                }
            }
            else if (iMode == 5)//edit add point
            {
                if (idx > -1)
                {
                    ProcSurfaceObject pso = procSurfObj[idx];
                    // The new vertex lies on the segment from point1 toward point2, at distance
                    // dValue0 from point1. Example: with point1 (0,0,0), point2 (10,0,0) and
                    // dValue0 3, the vertex goes at (3,0,0).
                    Vector3D vDirection = new Vector3D(point1, point2);
                    vDirection.Length = dValue0;
                    // The trial call with true must return 0 before the vertex is inserted on that
                    // segment.
                    if (pso.AddPoint(point1 + vDirection, new Segment3D(point1, point2), true) == 0)
                    {
                        pso.AddPoint(point1 + vDirection, new Segment3D(point1, point2), false);
                        procSurfObj[idx].UpdateContours();
                        ComputeTrapezoidalAdjustmentForExtrudeObject(procSurfObj[idx]);
                        procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                        error = 0;
                    }
                }
            }
            else if (iMode == 6)//edit grugeage: on ajoute le grugeage que si des valeurs positives sont donnees et que l'objet l'admet
            {
                double dGrugeageWidth = dValue0;
                double dGrugeageDepth = dValue1;
                if (idx > -1)
                {
                    ProcSurfaceObject pso = procSurfObj[idx];
                    // Zero width or depth is accepted, and negative values are refused. The notch
                    // is applied only if the trial call with true returns 0.
                    if ((dGrugeageWidth >= 0 && dGrugeageDepth >= 0) && pso.ComputeGrugeage(point1, dGrugeageWidth, dGrugeageDepth, true) == 0)
                    {
                        pso.ComputeGrugeage(point1, dGrugeageWidth, dGrugeageDepth, false);
                        procSurfObj[idx].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                        error = 0;
                    }
                }
            }

            // The scene is marked changed and redrawn even when no mode applied a change and error
            // is -1.
            ViewportManager.BSceneChanges = true;
            RefreshAndDrawObjects(false);

            return error;
        }

        /// <summary>
        /// Sauvegarde la courbe externe d'origine de l'objet.
        /// </summary>
        /// <param name="sObjectName">Le nom de l'objet.</param>
        public static void SaveExtContourOrig(String sObjectName)
        {
            int idx = getProcSurfObjIndex(sObjectName);
            if (idx > -1)
            {
                ProcSurfaceObject pso = procSurfObj[idx];
                pso.SaveExtContourOrig();
            }
        }

        /// <summary>
        /// Ajoute un segment a la geometrie.
        /// </summary>
        /// <param name="pt1">Le point1 du segment.</param>
        /// <param name="pt2">Le point2 du segment.</param>
        /// <returns>Le resultat de l'ajout (true si réussi false, sinon).</returns>
        public static bool AddSegment(string sObjectName, Point3D pt1, Point3D pt2)
        {
            bool result = false;
            int idx = getProcSurfObjIndex(sObjectName);
            if (idx > -1)
            {
                ProcSurfaceObject pso = procSurfObj[idx];
                result = pso.AddSegment(pt1, pt2);
                // The return value of pso.AddSegment is overwritten. The method reports true
                // whenever the object exists.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Ajoute les segments necessaires a la creation de l'encoche et du pliage.
        /// </summary>
        /// <param name="sObjectName">Nom de l'objet.</param>
        /// <param name="pt1">Le point1 du segment.</param>
        /// <param name="pt2">Le point2 du segment.</param>
        /// <param name="vStartFolding">Le vecteur de depart du pliage.</param>
        /// <param name="vNotchFolding">Le vecteur de pliage de l'encoche.</param>
        /// <param name="dNotchDepth">Le double de profondeur d'encoche.</param>
        /// <param name="dNotchWidth">Le double de largeur d'encoche.</param>
        /// <param name="iChildrenNotchFoldingType">Le type (bezier (0) ou courbe de couleur (1)).</param>
        /// <param name="bDisableVectorFolding">par defaut false, permet de desactiver le vector folding.</param>
        /// <param name="bZeroVectorFolding">par defaut false, permet de mettre le rayon de pliage a zero.</param>
        /// <returns>Le resultat de l'ajout (true si réussi false, sinon).</returns>
        public static bool AddNotchAndFold(string sObjectName, ref Point3D pt1, ref Point3D pt2, Vector3D vStartFolding, Vector3D vNotchFolding, double dNotchDepth, double dNotchWidth, int iChildrenNotchFoldingType, bool bDisableVectorFolding, bool bZeroVectorFolding = false)
        {
            bool result = false;
            int idx = getProcSurfObjIndex(sObjectName);
            if (idx > -1)
            {
                ProcSurfaceObject pso = procSurfObj[idx];

                // pt1 and pt2 are passed by ref and may be moved by the notch-and-fold. The clones
                // keep the old positions, which are needed to find matching selected edges.
                Point3D oldp1 = pt1.Clone() as Point3D;
                Point3D oldp2 = pt2.Clone() as Point3D;

                result = pso.AddNotchAndFold(ref pt1, ref pt2, vStartFolding, vNotchFolding, dNotchDepth, dNotchWidth, iChildrenNotchFoldingType, bDisableVectorFolding, bZeroVectorFolding);

                // In this design mode, selected edges that ended at the moved points are made to
                // follow the new points.
                if (UnfoldSettings.UserMode.EDesignMode == ModeType.OnlyInsideByGlobalToleranceGrip)
                {
                    for (int i = 0; i < EdgeSelectionManager.NbEdgeSelected; i++)
                    {
                        SelectedEdge se = EdgeSelectionManager.GetSelectedEdge(i);
                        // An object without a parent matches every selected edge. An object with a
                        // parent matches only edges whose parent block is this object.
                        if (pso.ParentBlockName == null || pso.ObjectName.Equals(se.parentBlockName))
                        {
                            // When P0 matched the old first point, it is always moved to the new
                            // one.
                            if (se.nearestEdge3d.P0.DistanceTo(oldp1) < tolerance) se.nearestEdge3d.P0 = pt1.Clone() as Point3D;
                            else if (se.nearestEdge3d.P0.DistanceTo(oldp2) < tolerance)
                            {
                                Segment3D segment = new Segment3D(se.nearestEdge3d.P0, se.nearestEdge3d.P1);
                                // When P0 matched the old second point, it moves only if the new
                                // second point lies on the edge line within tolerance.
                                if (pt2.ProjectTo(segment).DistanceTo(pt2) < tolerance) se.nearestEdge3d.P0 = pt2.Clone() as Point3D;
                            }

                            if (se.nearestEdge3d.P1.DistanceTo(oldp1) < tolerance)
                            {
                                Segment3D segment = new Segment3D(se.nearestEdge3d.P0, se.nearestEdge3d.P1);
                                // When P1 matched the old first point, it moves only if the new
                                // first point lies on the edge line. When P1 matched the old
                                // second point, it always moves.
                                if (pt1.ProjectTo(segment).DistanceTo(pt1) < tolerance) se.nearestEdge3d.P1 = pt1.Clone() as Point3D;
                            }

                            else if (se.nearestEdge3d.P1.DistanceTo(oldp2) < tolerance) se.nearestEdge3d.P1 = pt2.Clone() as Point3D;
                        }
                    }
                }
                if (result)
                {
                    // A folding parent must take the child's new edge points. Any other parent is
                    // left unchanged.
                    int parentIdx = getProcSurfObjIndex(pso.ParentBlockName);
                    if (parentIdx > -1)
                    {
                        ProcSurfaceObject parent = procSurfObj[parentIdx];
                        if (parent.FoldingObject)
                        {
                            // The child's edge points are copied first, because the parent's
                            // transformation is computed from them.
                            parent.OrigEdgeP1 = pso.OrigEdgeP1.Clone() as Point3D;
                            parent.OrigEdgeP2 = pso.OrigEdgeP2.Clone() as Point3D;
                            parent.ComputeTransformationFromExtrudePart();
                            // The transformation is cloned before Invert, so the parent's stored
                            // transformation is not changed.
                            Transformation t = parent.GetTransformation().Clone() as Transformation;
                            t.Invert();
                            // The inverse maps the copied edge points back into the parent's own
                            // frame.
                            parent.OrigEdgeP1.TransformBy(t);
                            parent.OrigEdgeP2.TransformBy(t);

                            // The parent is adapted and its contours rebuilt, then it is queued
                            // for drawing.
                            parent.AdaptParentObject(true);
                            parent.CreateContours();
                            AddToDrawingList(pso.ParentBlockName);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Calcul le plan d'une liste de points 3d.
        /// </summary>
        /// <param name="vertices">Liste de point pour définir le plan.</param>
        /// <returns>Retourne le plan (null si aucun plan trouvé).</returns>
        public static Plane GetPlane(IList<Point3D> vertices)
        {
            // With fewer than three points, the result is null. So is it when every point is
            // collinear with the first two.
            if (vertices.Count > 2)
            {
                Vector3D v1 = new Vector3D(vertices[1], vertices[0]);
                Vector3D v2 = null;
                for (int i = 2; i < vertices.Count; ++i)
                {
                    v2 = new Vector3D(vertices[1], vertices[i]);
                    // IsZero is an exact test, so nearly collinear points still define a plane.
                    if (!Vector3D.Cross(v2, v1).IsZero)
                    {
                        // The plane passes through points 0 and 1 and the first point i found off
                        // their line.
                        return new Plane(vertices[0], vertices[1], vertices[i]);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Permet de savoir si un objet a des enfants.
        /// </summary>
        /// <param name="sObjectName">Le nom de l'objet.</param>
        /// <returns>Le resultat.</returns>
        public static bool HasChild(String sObjectName)
        {
            bool hasChild = false;
            foreach (ProcSurfaceObject psoo in procSurfObj)
            {
                if (psoo.ParentBlockName != null && psoo.ParentBlockName.Equals(sObjectName))
                {
                    hasChild = true;
                    break;
                }
            }
            return hasChild;
        }

        /// <summary>
        /// Permet de savoir si un objet a des enfants reliés par un point commun.
        /// </summary>
        /// <param name="sObjectName">Le nom de l'objet.</param>
        /// <param name="commonPoint">Le point commun.</param>
        /// <returns>Le resultat.</returns>
        public static bool HasChild(String sObjectName, Point3D commonPoint)
        {
            bool hasChild = false;

            foreach (ProcSurfaceObject psoo in procSurfObj)
            {
                if (psoo.ParentBlockName != null && psoo.ParentBlockName.Equals(sObjectName))
                {
                    Vector3D parentDepthDirection = getProcSurfObjDepthDirection(psoo.ParentBlockName);
                    // A child counts when the common point matches one of its original edge ends.
                    // It also counts when the point matches an end shifted back by the parent
                    // depth vector, which is the opposite face.
                    if (psoo.OrigEdgeP1.DistanceTo(commonPoint) < tolerance ||
                        psoo.OrigEdgeP2.DistanceTo(commonPoint) < tolerance ||
                        (psoo.OrigEdgeP1 - parentDepthDirection).DistanceTo(commonPoint) < tolerance ||
                        (psoo.OrigEdgeP2 - parentDepthDirection).DistanceTo(commonPoint) < tolerance)
                    {
                        hasChild = true;
                        break;
                    }
                }
            }
            return hasChild;
        }

        /// <summary>
        /// Extrait d'une liste de point, les troix premiers points non colinéaires de cette liste.
        /// </summary>
        /// <param name="vertices">Une liste de point.</param>
        /// <returns>Une liste de trois points. Vide si aucun trois points non colinéaires trouvés.</returns>
        public static List<Point3D> GetThreeNonColinearPoints(IList<Point3D> vertices)
        {
            List<Point3D> list = new List<Point3D>();

            // The search is the same as in GetPlane. The result is empty rather than null when
            // nothing is found.
            if (vertices.Count > 2)
            {
                Vector3D v1 = new Vector3D(vertices[1], vertices[0]);
                Vector3D v2 = null;
                for (int i = 2; i < vertices.Count; ++i)
                {
                    v2 = new Vector3D(vertices[1], vertices[i]);
                    if (!Vector3D.Cross(v2, v1).IsZero)
                    {
                        list.Add(vertices[0]);
                        list.Add(vertices[1]);
                        list.Add(vertices[i]);
                        return list;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Obtient récursivement tous les noms des descendants d'une branche à partir du nom du parent de la branche.
        /// </summary>
        /// <param name="trunkName">Le nom du parent de la branche.</param>
        /// <param name="objectsNames">La liste de noms des descendants.</param>
        private static void getTreeObjectNames(String trunkName, ref List<string> objectsNames)
        {
            // The trunk is added before its children, so the list runs parent first.
            objectsNames.Add(trunkName);
            // Children are those whose ParentBlockName equals the trunk name. Each child is then
            // visited recursively.
            var childrenProcs = procSurfObj.Where(x => x.ParentBlockName == trunkName).Select(x => x.ObjectName);
            if (childrenProcs.Count() > 0)
            {
                foreach (string s in childrenProcs)
                {
                    getTreeObjectNames(s, ref objectsNames);
                }
            }
        }

        /// <summary>
        /// Supprime une branche à partir du nom de l'objet à supprimer
        /// </summary>
        /// <param name="objectName">Le nom de l'objet à supprimer</param>
        /// <returns>Le résultat de la suppression.</returns>
        public static bool deleteTree(String objectName)
        {
            bool result = false;
            int idx = getProcSurfObjIndex(objectName);
            if (idx > -1)
            {
                ProcSurfaceObject pso = procSurfObj[idx];
                if (pso != null)
                {
                    // The delete action is recorded before the object is removed, while its name
                    // can still be found.
                    AddObjectToActionsList(pso.ObjectName, ActionType.Delete);
                    DeleteProcSurfaceObject(pso, null, true);
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Supprime une branche dont on fournit le nom du parent.
        /// </summary>
        /// <param name="trunkName">Le nom du parent de la branche à supprimer.</param>
        /// <returns>Le résultat de la suppression.</returns>
        public static bool deleteTreeOLD(String trunkName)
        {
            bool result = false;

            List<string> objectNames = new List<string>();
            getTreeObjectNames(trunkName, ref objectNames);
            IEnumerable<ProcSurfaceObject> deletedList = procSurfObj.Where(x => objectNames.Contains(x.ObjectName));
            List<ProcSurfaceObject> ldeletedList = deletedList.ToList();
            foreach (var obj in ldeletedList)
            {
                ProcSurfaceObject pso;
                // For an object with a parent, only that parent is deleted, and only if it is a
                // folding object. Objects without a parent are deleted directly.
                if (obj.ParentBlockName != null)
                {

                    pso = procSurfObj.Where(x => x.ObjectName == obj.ParentBlockName).FirstOrDefault();
                    if (pso != null && pso.FoldingObject)
                    {
                        AddObjectToActionsList(pso.ObjectName, ActionType.Delete);
                        DeleteProcSurfaceObject(pso, null, false);
                    }
                }
                else
                {
                    AddObjectToActionsList(obj.ObjectName, ActionType.Delete);
                    DeleteProcSurfaceObject(obj, null, false);
                }
            }
            return result;
        }

        /// <summary>
        /// Charge un fichier dxf
        /// </summary>
        /// <param name="sDXFFileName">Le chemin d'accés du fichier à charger.</param>
        /// <param name="vObjectDepthDirection">La direction du vecteur dans laquelle est drécu l'objet.</param>
        /// <param name="bComputeOrigin">Enforcer le recalcul du centre de la courbe extérieure ou non.</param>
        /// <param name="extContour">La courbe représentant le contour extérieur calculée à partir du dxf.</param>
        /// <param name="intContour">La liste des courbes représentant les contours intérieur calculées à partir du dxf.</param>
        public static void LoadDXF(String sDXFFileName, Vector3D vObjectDepthDirection, out ICurve extContour, out List<ICurve> intContour, bool bComputeOrigin = false)
        {
            extContour = null;
            intContour = null;
            // A null file name leaves both contours null.
            if (sDXFFileName == null) return;
            devDept.Eyeshot.Translators.ReadAutodesk autodesk = new devDept.Eyeshot.Translators.ReadAutodesk(sDXFFileName, null, false, true);
            singleViewportLayout.DoWork(autodesk);
            Load2DFile(autodesk.Layers, autodesk.Entities, vObjectDepthDirection, out extContour, out intContour, bComputeOrigin);
        }

        /// <summary>
        /// Prepare les courbes extérieur et intérieure d'un jeu de donné 2d.
        /// </summary>
        /// <param name="layers">La collection de layers du jeu de données 2d.</param>
        /// <param name="entities">La collection d'entités du jeu de données 2d.</param>
        /// <param name="vObjectDepthDirection">Le vecteur de direction de l'objet.</param>
        /// <param name="extContour">La courbe extérieure du jeu de données (out).</param>
        /// <param name="intContour">Les courbes intérieures du jeu de données (out).</param>
        /// <param name="bComputeOrigin">Enforcer le recalcul du centre de la courbe extérieure ou non.</param>
        public static void Load2DFile(LayerKeyedCollection layers, Entity[] entities, Vector3D vObjectDepthDirection, out ICurve extContour, out List<ICurve> intContour, bool bComputeOrigin = false)
        {
            extContour = null;
            intContour = null;
            // Null layers or entities also leave both contours null.
            if (layers == null || entities == null) return;

            //appel retrocompatibilité de la fonction   
            List<List<Entity>> l_ents_by_layer = new List<List<Entity>>();

            // Entities are grouped by layer in layer order, so index i here matches layer i in the
            // loop below.
            foreach (devDept.Eyeshot.Layer l in layers)
            {
                List<Entity> ent_by_layer = new List<Entity>();

                foreach (devDept.Eyeshot.Entities.Entity e in entities)
                {
                    if (e.LayerName == l.Name)
                        ent_by_layer.Add(e);
                }

                l_ents_by_layer.Add(ent_by_layer);
            }

            //on génére la courbe extérieur;
            List<ICurve> lCurve = new List<ICurve>();
            // récupération si possible des courbes noires
            for (int i = 0; i < layers.Count(); i++)
            {
                // Black curves are preferred in each layer. All curves of that layer are used only
                // when it has no black contour.
                List<ICurve> lValidContour = CustomLib2D.getContours(l_ents_by_layer[i], vObjectDepthDirection, "Black");
                if (lValidContour.Count == 0) lValidContour = CustomLib2D.getContours(l_ents_by_layer[i], vObjectDepthDirection);
                foreach (var v in lValidContour) lCurve.Add(v);
            }
            // With no contour at all, both results stay null.
            if (lCurve.Count < 1) return;

            // The outermost curve is taken as the candidate exterior contour.
            int imax = lCurve.GetOuterIndex(tolerance);

            if (CustomLib2D.IsClosedCurve(lCurve[imax]))
            {
                extContour = lCurve.ElementAt(imax);
                // The plane's normal is opposite to the depth direction. A clockwise exterior is
                // reversed so that it always runs counterclockwise in that plane.
                Plane plane = new Plane(extContour.StartPoint, -1 * vObjectDepthDirection);
                bool bClockWised = MathUtils.IsPlanarCurveOrientedClockwise(extContour, plane);
                if (bClockWised) extContour.Reverse();
            }
            else
            {
                // If the outermost curve is open, both results stay null, even when closed
                // interior curves exist.
                return;
            }

            //on supprime le contour extérieur de la liste
            lCurve.RemoveAt(imax);

            //On récupère le reste des courbes fermées
            intContour = new List<ICurve>();

            // Open curves are dropped.
            foreach (var v in lCurve)
            {
                if (CustomLib2D.IsClosedCurve(v))
                {
                    // Every closed interior curve is made to run clockwise in the exterior's plane,
                    // so opposite to the exterior.
                    if (!MathUtils.IsPlanarCurveOrientedClockwise(v, new Plane(v.StartPoint, -1 * vObjectDepthDirection)))
                        v.Reverse(); // //on changre le sens de rotation des contours intérieurs
                    intContour.Add(v);
                }
            }
       }
    }
}
