/*
 * Finds which entity of an Eyeshot model lies nearest to a picked point, or every entity within
 * reach of it. Each search walks Model.Entities in order and skips entities whose bounding box
 * misses a square of half-side LimitDistance around the point in X and Y. It then measures a true
 * distance: Text and Leader through a degree-1 curve over their vertices, ICurve entities through
 * their closest point, and block references through BlockReferenceHelper. The GetNearest wrappers
 * turn a pick box size into a model distance by dividing by the active camera zoom factor. The
 * ExBlk variants change the model, replacing a found block reference with its exploded entities
 * and searching once more.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry.Helpers;
using IxreZa;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviLia.Tools
{
    /// <summary>
    /// Every member is static; the only mutable shared state is ActiveLayer.
    /// </summary>
    public class SelectionTools
    {
        /// <summary>
        /// Chordal tolerance passed to every Regen call in this class when an entity has no
        /// vertices or bounding box yet.
        /// </summary>
        public const double regenTolerance = 0.1;
        /// <summary>
        /// Static and shared by all callers; read here only by SearchNearEntities, where null lets
        /// entities on every layer pass the layer filter.
        /// </summary>
        public static Layer ActiveLayer = null;

        #region ///////////////////////////////////////////////////////// SEARCH

        /// <summary>
        /// Cerca all'interno della collezione Entities, un'entità con il PickBox più vicino al punto corrente.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="LimitDistance"></param>
        /// <returns></returns>
        public static int SearchNearestEntity(Point3D current, devDept.Eyeshot.Model Model, double LimitDistance, bool OnlySelectables, bool ExBlk)
        {
            // Returns the index in Model.Entities of the nearest candidate, or -1 when none lies
            // strictly closer than LimitDistance or when an exception escapes the scan.
            int entityIndex = -1;
            try
            {
                // Search window: for current (10, 10) and LimitDistance 2 it spans X 8..12 and Y
                // 8..12; Z is not tested, so the box test is two-dimensional.
                double minx = current.X - LimitDistance;
                double maxx = current.X + LimitDistance;
                double miny = current.Y - LimitDistance;
                double maxy = current.Y + LimitDistance;

                // cdist is the best distance so far and fdist the cut-off. icdist holds the
                // winner's index, and j counts every entity, skipped ones included, so it always
                // equals the position in Model.Entities.
                double cdist = double.MaxValue;
                double fdist = LimitDistance;
                int j = -1, icdist = -1;
                foreach (Entity e in Model.Entities)
                {
                    j++;
                    // With OnlySelectables true the bitwise & reduces to e.Selectable; with false
                    // every entity passes.
                    if (!OnlySelectables || (e.Selectable & OnlySelectables))
                    {
                        if (e is Text || e is Leader)
                        {
                            // This inner catch drops only the current Text or Leader and lets the
                            // scan go on with the next entity.
                            try
                            {
                                Point3D[] plist;
                                // Regenerates the entity when it has no vertices yet, so that the
                                // polyline below can be built.
                                if (e.Vertices == null)
                                {
                                    e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                }
                                plist = e.Vertices;
                                // A degree-1 Curve through the vertices is a polyline, so the
                                // closest-point query below measures the distance to the segments
                                // joining the vertices.
                                Curve oCurve = new Curve(1, plist);
                                if (oCurve != null)
                                {
                                    if (e.BoxMax == null)
                                    {
                                        e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                    }
                                    // Cheap rejection when the entity box lies wholly left of,
                                    // right of, below or above the window; e.g. BoxMax.X 7 against
                                    // minx 8 skips it without computing any distance.
                                    if (e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy)
                                    {
                                        //La bounding box non interseca quella dell'entità
                                        continue;
                                    }
                                    else
                                    {
                                        double cdista = double.MaxValue;
                                        // ClosestPointTo yields the curve parameter of the closest
                                        // point, and PointAt turns it back into a point whose
                                        // distance to current is the entity's distance.
                                        double cti = 0; oCurve.ClosestPointTo(current, out cti);
                                        cdista = oCurve.PointAt(cti).DistanceTo(current);
                                        // Both comparisons are strict, so an entity at exactly
                                        // LimitDistance is not picked, and of two entities at the
                                        // same distance the earlier one in the collection wins.
                                        if (cdista < fdist)
                                        {
                                            if (cdista < cdist)
                                            {
                                                icdist = j;
                                                cdist = cdista;
                                            }
                                        }

                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                        else if ((e as ICurve) != null)
                        {
                            // Covers every other entity that implements ICurve, measured directly
                            // on its own geometry.
                            ICurve c = e as ICurve;
                            if (c != null)
                            {
                                if (e.BoxMax == null)
                                {
                                    // This Regen overload takes only the tolerance, unlike the
                                    // Text, Leader and block branches, which pass RegenParams
                                    // built with the model.
                                    e.Regen(SelectionTools.regenTolerance);
                                }
                                if (e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy)
                                {
                                    //La bounding box non interseca quella dell'entità
                                    continue;
                                }
                                else
                                {
                                    double cdista = double.MaxValue;
                                    double cti; c.ClosestPointTo(current, out cti);
                                    cdista = c.PointAt(cti).DistanceTo(current);
                                    if (cdista < fdist)
                                    {
                                        if (cdista < cdist)
                                        {
                                            icdist = j;
                                            cdist = cdista;
                                        }
                                    }

                                }
                            }
                        }
                        else if (e is BlockReference)
                        {
                            // A block reference goes through the same window test, then is
                            // measured against the point returned by
                            // BlockReferenceHelper.FindClosestPointInBlockReference.
                            if (e.BoxMax == null)
                            {
                                e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                            }
                            if (e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy)
                            {
                                //La bounding box non interseca quella dell'entità
                                continue;
                            }
                            else
                            {
                                double cdista = double.MaxValue;
                                cdista = BlockReferenceHelper.FindClosestPointInBlockReference(current, e as BlockReference, Model).DistanceTo(current);
                                if (cdista < fdist)
                                {
                                    if (cdista < cdist)
                                    {
                                        icdist = j;
                                        cdist = cdista;
                                    }
                                }
                            }
                        }
                    }
                }
                // Entities that are none of Text, Leader, ICurve or BlockReference never become
                // candidates. The winner is copied only after the whole loop, so an exception
                // thrown mid-scan outside the text branch leaves the result at -1 even if a
                // candidate had been found.
                if (icdist >= 0)
                {
                    entityIndex = icdist;
                }
            }
            catch
            {
            }
            // Runs outside the try, so an exception raised here reaches the caller.
            if (ExBlk)
            {
                if (entityIndex >= 0)
                {
                    // Only a block reference triggers the explosion; any other result is returned
                    // as it is.
                    if (Model.Entities[entityIndex] is BlockReference)
                    {
                        var TempEntities = new List<Entity>();
                        // Explode uses the model's block definitions to produce the entities that
                        // the reference places.
                        TempEntities = (Model.Entities[entityIndex] as BlockReference).Explode(Model.Blocks).ToList();
                        // The reference is removed and its exploded entities are appended at the
                        // end, so entities after the removed index shift down by one and the new
                        // ones take the last positions. The model stays changed even if the repeat
                        // search finds nothing.
                        Model.Entities.RemoveAt(entityIndex);
                        // The repeat search uses Model.PickBoxSize over the camera zoom factor,
                        // not the LimitDistance passed in, and goes through the three-argument
                        // overload, which does not explode again; a block found the second time is
                        // returned as a block.
                        Model.Entities.AddRange(TempEntities);
                        //Repeat the search
                        entityIndex = SearchNearestEntity(current, Model, Model.PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor);
                    }
                }
            }
            // The index refers to Model.Entities as it stands after any explosion.
            return entityIndex;
        }


        /// <summary>
        /// Cerca all'interno della collezione Entities, un'entità con il PickBox più vicino al punto corrente.
        /// nel caso di blocchi inclusi nella collezione EntityType, fa l'esplosione del blocco e ripete la ricerca.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="LimitDistance"></param>
        /// <returns></returns>
        public static int SearchNearestEntityByType(Point3D current, devDept.Eyeshot.Model Model, double LimitDistance, List<Type> EntityType, bool OnlySelectables, bool SelBlockToExplode)
        {
            // A null or empty type list falls back to the plain search, so OnlySelectables and
            // SelBlockToExplode are ignored in that case.
            if (EntityType != null && EntityType.Count() > 0)
            {
                // Returns the index of the nearest matching entity, or -1. This method never
                // explodes a block itself; SelBlockToExplode only lets block references become
                // candidates.
                int entityIndex = -1;
                try
                {
                    double minx = current.X - LimitDistance;
                    double maxx = current.X + LimitDistance;
                    double miny = current.Y - LimitDistance;
                    double maxy = current.Y + LimitDistance;

                    double cdist = double.MaxValue;
                    double fdist = LimitDistance;
                    int j = -1, icdist = -1;
                    foreach (Entity e in Model.Entities)
                    {
                        j++;
                        if (!OnlySelectables || (e.Selectable & OnlySelectables))
                        {
                            // GetType is compared exactly, so listing a base type does not admit
                            // its subclasses, and listing typeof(ICurve) is honoured only by the
                            // curve branch below.
                            if (EntityType.Contains(e.GetType()))
                            {
                                if (e is Text || e is Leader)
                                {
                                    try
                                    {
                                        Point3D[] plist;
                                        if (e.Vertices == null)
                                        {
                                            e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                        }
                                        plist = e.Vertices;
                                        Curve oCurve = new Curve(1, plist);
                                        if (oCurve != null)
                                        {
                                            if (e.BoxMax == null)
                                            {
                                                e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                            }
                                            if (e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy)
                                            {
                                                //La bounding box non interseca quella dell'entità
                                                continue;
                                            }
                                            else
                                            {
                                                double cdista = double.MaxValue;
                                                double cti = 0; oCurve.ClosestPointTo(current, out cti);
                                                cdista = oCurve.PointAt(cti).DistanceTo(current);
                                                if (cdista < fdist)
                                                {
                                                    if (cdista < cdist)
                                                    {
                                                        icdist = j;
                                                        cdist = cdista;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    // A listed Text or Leader never falls through to the curve or
                                    // block branches, whether or not it was in range.
                                    continue;
                                }
                            }
                            // Reached by every entity that was not a listed Text or Leader; a
                            // curve qualifies only if its own type or the ICurve interface is in
                            // the list. A listed type that is neither Text, Leader, an ICurve nor
                            // a BlockReference never matches.
                            if ((e as ICurve) != null)
                            {
                                //Se l'oggetto corrente è presente nella collezione degli entity type
                                if (EntityType.Contains(e.GetType()) || EntityType.Contains(typeof(ICurve)))
                                {
                                    ICurve c = e as ICurve;
                                    if (c != null)
                                    {
                                        if (e.BoxMax == null)
                                        {
                                            e.Regen(SelectionTools.regenTolerance);
                                        }
                                        if (e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy)
                                        {
                                            //La bounding box non interseca quella dell'entità
                                            continue;
                                        }
                                        else
                                        {
                                            double cdista = double.MaxValue;
                                            double cti; c.ClosestPointTo(current, out cti);
                                            cdista = c.PointAt(cti).DistanceTo(current);
                                            if (cdista < fdist)
                                            {
                                                if (cdista < cdist)
                                                {
                                                    icdist = j;
                                                    cdist = cdista;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            else if (e is BlockReference && (EntityType.Contains(e.GetType()) || SelBlockToExplode))
                            {
                                // A block reference qualifies when its type is listed or when
                                // SelBlockToExplode asks for blocks to be returned so that the
                                // caller can explode them.
                                if (e.BoxMax == null)
                                {
                                    e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                }
                                if (e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy)
                                {
                                    //La bounding box non interseca quella dell'entità
                                    continue;
                                }
                                else
                                {
                                    double cdista = double.MaxValue;
                                    cdista = BlockReferenceHelper.FindClosestPointInBlockReference(current, e as BlockReference, Model).DistanceTo(current);
                                    if (cdista < fdist)
                                    {
                                        if (cdista < cdist)
                                        {
                                            icdist = j;
                                            cdist = cdista;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // As in SearchNearestEntity, the result is set only after a complete scan, so
                    // an exception outside the text branch yields -1.
                    if (icdist >= 0)
                    {
                        entityIndex = icdist;
                    }
                }
                catch
                {
                }
                return entityIndex;
            }
            else
            {
                // The three-argument overload passes false for both OnlySelectables and ExBlk.
                return SelectionTools.SearchNearestEntity(current, Model, LimitDistance);
            }
        }

        /// <summary>
        /// Ricerca l'entità nel modello più vicina al punto di interesse rispetto alla distanza
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="PickBoxSize"></param>
        /// <returns></returns>
        public static int GetNearestEntity(Point3D current, devDept.Eyeshot.Model Model, double PickBoxSize)
        {
            // Converts the pick box into a model distance by dividing by the zoom factor; e.g. a
            // PickBoxSize of 10 at ZoomFactor 2 gives a LimitDistance of 5.
            double LimitDistance = PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor;
            // Neither the selectable filter nor the explosion is applied.
            return SelectionTools.SearchNearestEntity(current, Model, LimitDistance, false, false);
        }


        /// <summary>
        /// Ricerca l'entità più vicina al punto di interesse rispetto alla distanza; se è un blocco lo esplode e ripete la ricerca.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="PickBoxSize"></param>
        /// <returns></returns>
        public static int GetNearestEntityExBlk(devDept.Geometry.Point3D current, devDept.Eyeshot.Model Model, double PickBoxSize)
        {
            // Same distance as GetNearestEntity, but a block reference found nearest is exploded
            // into the model and the search is repeated once.
            double LimitDistance = PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor;
            return SelectionTools.SearchNearestEntity(current, Model, LimitDistance, false, true);
        }

        /// <summary>
        /// Ricerca l'entità selezionabile più vicina al punto di interesse rispetto alla distanza.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="PickBoxSize"></param>
        /// <returns></returns>
        public static int GetNearestSelectableEntity(Point3D current, devDept.Eyeshot.Model Model, double PickBoxSize)
        {
            // Same distance as GetNearestEntity, limited to entities whose Selectable flag is set.
            double LimitDistance = PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor;
            return SelectionTools.SearchNearestEntity(current, Model, LimitDistance, true, false);
        }


        /// <summary>
        /// Ricerca l'entità selezionabile più vicina tra le tipologie indicate, al punto di interesse rispetto alla distanza.
        /// Qualora la selezione avvenga su un blocco, il metodo restituisce il riferimento nel parametro oBlkReference,
        /// esplode il blocco e ripete la ricerca.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="PickBoxSize"></param>
        /// <param name="EntityType"></param>
        /// <param name="oBlkReference"></param>
        /// <returns></returns>
        public static int GetNearestEntityByTypeExBlk(Point3D current, devDept.Eyeshot.Model Model, double PickBoxSize, List<Type> EntityType, ref BlockReference oBlkReference)
        {
            double LimitDistance = PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor;
            // Cleared first, so callers see null unless a block was found and exploded.
            oBlkReference = null;
            // OnlySelectables and SelBlockToExplode are both true, so selectable block references
            // compete with the listed types even when BlockReference is not listed.
            int index = SearchNearestEntityByType(current, Model, LimitDistance, EntityType, true, true);
            if (index >= 0)
            {
                if (Model.Entities[index] is BlockReference)
                {
                    // The reference is captured before it is removed; afterwards it is no longer
                    // in Model.Entities, so callers cannot reach it by index.
                    oBlkReference = Model.Entities[index] as BlockReference;
                    var TempEntities = new List<Entity>();
                    TempEntities = (Model.Entities[index] as BlockReference).Explode(Model.Blocks).ToList();
                    // Removing and appending shift indices as in SearchNearestEntity; the index
                    // returned by the repeat search points into the changed collection, and a
                    // block it finds is returned without being exploded.
                    Model.Entities.RemoveAt(index);
                    Model.Entities.AddRange(TempEntities);
                    //Repeat the search
                    return SearchNearestEntityByType(current, Model, LimitDistance, EntityType, true, true);
                }
            }
            // Reached when nothing was found (-1) or when the nearest entity is not a block.
            return index;
        }


        /// <summary>
        /// Ricerca l'entità più vicina tra le tipologie indicate, al punto di interesse rispetto alla distanza.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="PickBoxSize"></param>
        /// <param name="EntityType"></param>
        /// <returns></returns>
        public static int GetNearestEntityByType(Point3D current, devDept.Eyeshot.Model Model, double PickBoxSize, List<Type> EntityType)
        {
            // Uses the four-argument overload, which turns off the selectable filter and block
            // admission, so block references are candidates only if their type is listed.
            double LimitDistance = PickBoxSize / Model.ActiveViewport.Camera.ZoomFactor;
            return SelectionTools.SearchNearestEntityByType(current, Model, LimitDistance, EntityType);
        }

        /// <summary>
        /// Ricerca le entità visibili presenti nella collezione Entities entro il raggio indicato dalla posizione corrente.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="LimitDistance"></param>
        /// <param name="CurrentLayerName"></param>
        /// <returns></returns>
        public static List<int> SearchNearEntities(Point3D current, devDept.Eyeshot.Model Model, double LimitDistance, string CurrentLayerName = null)
        {
            // Collects every visible entity within LimitDistance of current, in collection order
            // rather than by distance; an exception ends the scan and returns the indices gathered
            // so far.
            List<int> SelectionIndex = new List<int>();
            try
            {
                double minx = current.X - LimitDistance;
                double maxx = current.X + LimitDistance;
                double miny = current.Y - LimitDistance;
                double maxy = current.Y + LimitDistance;

                // There is no running minimum here; each entity is tested against this cut-off
                // alone.
                double fdist = LimitDistance;
                foreach (Entity e in Model.Entities)
                {
                    // Hidden entities are never returned. Among the visible ones, a null
                    // ActiveLayer lets every layer pass, so CurrentLayerName narrows nothing; with
                    // an active layer, an entity passes if it is on that layer or on the layer
                    // named by CurrentLayerName.
                    if (e.Visible)
                    {
                        // se il layername del parametro corrisponde a quello dell'entità,
                        // oppure non c'è un layer attivo o l'entità è sul layer attivo, procede con l'analisi
                        if ((CurrentLayerName != null && CurrentLayerName == e.LayerName) || ActiveLayer == null || ActiveLayer.Name == e.LayerName)
                        {
                            if (e is Text || e is Leader)
                            {
                                try
                                {
                                    Point3D[] plist;
                                    if (e.Vertices == null)
                                    {
                                        e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                    }
                                    plist = e.Vertices;
                                    Curve oCurve = new Curve(1, plist);
                                    if (oCurve != null)
                                    {
                                        if (e.BoxMax == null)
                                        {
                                            e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                        }
                                        // The same window test as in the nearest searches, written
                                        // as a positive condition.
                                        if (!(e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy))
                                        {
                                            double cti = 0; oCurve.ClosestPointTo(current, out cti);
                                            if (oCurve.PointAt(cti).DistanceTo(current) < fdist)
                                            {
                                                // IndexOf looks the entity up again to get its
                                                // position in Model.Entities.
                                                SelectionIndex.Add(Model.Entities.IndexOf(e));
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                            else if ((e as ICurve) != null)
                            {
                                ICurve c = e as ICurve;
                                // Unlike the Text and Leader branch, the curve and block branches
                                // have no inner try, so an exception in them stops the whole scan.
                                if (e.BoxMax == null)
                                {
                                    e.Regen(SelectionTools.regenTolerance);
                                }
                                if (!(e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy))
                                {
                                    double cti; c.ClosestPointTo(current, out cti);
                                    if (c.PointAt(cti).DistanceTo(current) < fdist)
                                    {
                                        SelectionIndex.Add(Model.Entities.IndexOf(e));
                                    }
                                }
                            }
                            else if (e is BlockReference)
                            {
                                if (e.BoxMax == null)
                                {
                                    e.Regen(new RegenParams(SelectionTools.regenTolerance, Model));
                                }
                                if (!(e.BoxMax.X < minx || e.BoxMin.X > maxx || e.BoxMax.Y < miny || e.BoxMin.Y > maxy))
                                {
                                    // The block is added when the closest point found by
                                    // BlockReferenceHelper lies strictly inside the cut-off.
                                    if (BlockReferenceHelper.FindClosestPointInBlockReference(current, e as BlockReference, Model).DistanceTo(current) < fdist)
                                    {
                                        SelectionIndex.Add(Model.Entities.IndexOf(e));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return SelectionIndex;
        }

        /// <summary>
        /// Cerca all'interno della collezione Entities, un'entità con il PickBox più vicino al punto corrente.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="LimitDistance"></param>
        /// <returns></returns>
        public static int SearchNearestEntity(Point3D current, devDept.Eyeshot.Model Model, double LimitDistance)
        {
            // Plain search over every entity, with no selectable filter and no explosion.
            return SelectionTools.SearchNearestEntity(current, Model, LimitDistance, false, false);
        }

        /// <summary>
        /// Cerca all'interno della collezione Entities, un'entità delle tipologie indicate con il PickBox più vicino al punto corrente.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="LimitDistance"></param>
        /// <returns></returns>
        public static int SearchNearestEntityByType(Point3D current, devDept.Eyeshot.Model Model, double LimitDistance, List<Type> EntityType)
        {
            // Both the selectable filter and block admission are off.
            return SelectionTools.SearchNearestEntityByType(current, Model, LimitDistance, EntityType, false, false);
        }

        /// <summary>
        /// Cerca all'interno della collezione Entities, un'entità con il PickBox più vicino al punto corrente.
        /// Include la selezione dei blocchi, e fa l'esplosione del blocco ripetendo la selezione.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="Model"></param>
        /// <param name="LimitDistance"></param>
        /// <returns></returns>
        public static int SearchNearestEntityExBlk(Point3D current, devDept.Eyeshot.Model Model, double LimitDistance)
        {
            // Explodes a nearest block reference and searches once more, as GetNearestEntityExBlk
            // does, but with a distance already in model units.
            return SelectionTools.SearchNearestEntity(current, Model, LimitDistance, false, true);
        }
        #endregion ///////////////////////////////////////////////////////// SEARCH
    }
}
