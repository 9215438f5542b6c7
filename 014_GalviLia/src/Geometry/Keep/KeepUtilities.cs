/*
 * Runs an automatic contour-keeping pass over an Eyeshot Model, and can also load a drawing into
 * that model and save it back out. AutomaticKeep drives the pass.
 * PrepareListEntitiesForAutomaticKEEP first explodes blocks and copies layer attributes onto each
 * entity. A start entity is then chosen near the lower-left of the curves' bounding box, and
 * ExecuteKeep runs from it. If KEEPCtrs is set afterwards, the model is refilled with those curves
 * plus LstOtherEltPart, and defects are gathered in lstDefaults. DoWork runs DoWorkKeep on the
 * BackgroundWorker and records its result and duration.
 */
#region Using librairies
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using devDept.Eyeshot.Translators;

using GalviLia.Geometry.Data;
using GalviLia.Geometry.ReadAutodesk.Miscellaneous;
using GalviLia.Geometry.Miscellaneous;
using GalviLia.Geometry.Keep;
using GalviLia.Geometry.Dynamic;

using GalviLia.Tools;
using QuataRel.MathPF;
using GalviLia.Geometry.Common;
#endregion



namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        #region Variables et propriétés

        /// <summary>
        /// Référence à l'UC
        /// </summary>
        public IKeepObserver UCV;
        /// <summary>
        /// Anomalies
        /// </summary>
        public List<GalviLia.Geometry.Data.Defect> lstDefaults = new List<GalviLia.Geometry.Data.Defect>();
        private List<devDept.Eyeshot.Entities.Entity> LstEltsOutsideCtrExtern = new List<devDept.Eyeshot.Entities.Entity>();
        /// <summary>
        /// Courbes corrigées par KEEP
        /// </summary>
        public List<ICurve> memCurvesToCA = new List<ICurve>();

        /// <summary>
        /// Entités liées aux anomalies
        /// </summary>
        public List<devDept.Eyeshot.Entities.Entity> lstDefecEntity = new List<devDept.Eyeshot.Entities.Entity>();
        /// <summary>
        /// List d'entityOther (Hachures dext et interne)
        /// </summary>
        public List<devDept.Eyeshot.Entities.Entity> LstOtherEltPart = new List<devDept.Eyeshot.Entities.Entity>();

        /// <summary>
        /// Model initial
        /// </summary>
        private List<devDept.Eyeshot.Entities.Entity> lstDefaultExterne;
        /// <summary>
        /// Référence aux courbes importante pour le keep
        /// </summary>
        public List<ICurve> KEEPCtrs;
        /// <summary>
        /// Booléen informant  si le work s'est bien déroulé
        /// </summary>
        public bool WorkResult { get; set; }
        private const double _Tolerance = 0.01;
        /// <summary>
        /// Used as the regeneration tolerance for kept curves, and as the gap above which a curve
        /// counts as open: a curve whose ends are 0.2 apart is open, one whose ends are 0.05 apart
        /// is not.
        /// </summary>
        private const double _RegenTolerance = 0.1;
        /// <summary>
        /// Kept from DoWork so the rest of the background run can reach the worker and its event
        /// arguments.
        /// </summary>
        private BackgroundWorker _Worker;
        private DoWorkEventArgs _DoWorkEventArgs;
        public devDept.Eyeshot.Entities.Region KeepRGN;
        /// <summary>
        /// Index in Model.Entities of the entity the keep starts from; AutomaticKeep treats a
        /// negative value as no entity found.
        /// </summary>
        private int IndexEnt;
        private int RealDefault;
        /// <summary>
        /// Set to "KE" by every constructor that takes no command string.
        /// </summary>
        private string KeepCMD;
        private bool SelectMode;
        private double DureeTotale;
        /// <summary>
        /// Stays true unless the constructor taking iAutorizeToChangeColorConstruction sets it.
        /// </summary>
        private bool AutorizeToChangeColorConstruction = true;
        public ColorsMapping PFC;
        PropertiesClickEntity ClickEnt;

        /// <summary>
        /// Five counters handed to ExecuteKeep by AutomaticKeep.
        /// </summary>
        int[] TabStats = new int[5];

        /// <summary>
        /// Read at the end of AutomaticKeep to report how many interior contours were recolored to
        /// the construction color.
        /// </summary>
        public DEF_EltsCorrectedStats EltsCorrectedStats;
        #endregion
        #region Constructeurs
        /// <summary>
        /// Leaves Model unset and UCV null; DoWork writes to UCV, so an observer must be assigned
        /// before this instance runs as a work unit.
        /// </summary>
        public KeepUtilities()
        {
            this.PFC = new ColorsMapping();
            this.UCV = null;
        }

        public KeepUtilities(IKeepObserver iUCV, ColorsMapping iPFC, Model iModel, int iIndexEnt)
        {
            this.PFC = iPFC;
            this.UCV = iUCV;
            this.Model = iModel;
            this.IndexEnt = iIndexEnt;
            this.KeepCMD = "KE";
            this.SelectMode = false;
        }

        public KeepUtilities(IKeepObserver iUCV, ColorsMapping iPFC, Model iModel, int iIndexEnt, bool iAutorizeToChangeColorConstruction)
        {
            this.PFC = iPFC;
            this.UCV = iUCV;
            this.Model = iModel;
            this.IndexEnt = iIndexEnt;
            this.KeepCMD = "KE";
            this.SelectMode = false;
            this.AutorizeToChangeColorConstruction = iAutorizeToChangeColorConstruction;
        }
        /// <summary>
        /// Constructeur Pour KEEP
        /// </summary>
        /// <param name="iUCV"></param>
        /// <param name="iPFC"></param>
        /// <param name="iModel"></param>
        /// <param name="iIndexEnt"></param>
        /// <param name="iKeepCmd"></param>
        public KeepUtilities(IKeepObserver iUCV, ColorsMapping iPFC, Model iModel, int iIndexEnt, string iKeepCmd)
        {
            this.PFC = iPFC;
            this.UCV = iUCV;
            this.Model = iModel;
            this.IndexEnt = iIndexEnt;
            this.KeepCMD = iKeepCmd;
            this.SelectMode = false;
        }
        /// <summary>
        /// CONSTRUCTEUR POUR PFSTART
        /// </summary>
        /// <param name="iUCV"></param>
        /// <param name="iPFC"></param>
        /// <param name="iModel"></param>
        /// <param name="iIndexEnt"></param>
        /// <param name="iKeepCmd"></param>
        public KeepUtilities(IKeepObserver iUCV, ColorsMapping iPFC, Model iModel, int iIndexEnt, string iKeepCmd, bool iSelectMode)
        {
            this.PFC = iPFC;
            this.UCV = iUCV;
            this.Model = iModel;
            this.IndexEnt = iIndexEnt;
            this.KeepCMD = iKeepCmd;
            this.SelectMode = iSelectMode;
        }
        #endregion
        #region Preparation Et chargement...
        /// <summary>
        /// Correction Des blocs
        /// </summary>
        public void PrepareListEntitiesForAutomaticKEEP()
        {
            // Set to true so the explode loop below runs at least once.
            bool NewExplode = true;
            //'mettre les entités non courbes en non sélectionnable
            for (int i = Model.Entities.Count() - 1; i >= 0; i--)
            {
                if (!(Model.Entities[i] is ICurve))
                {
                    Model.Entities[i].Selectable = false;
                }
            }
            for (int i = Model.Entities.Count() - 1; i >= 0; i--)
            {
                // The effective color is resolved first: for byLayer entities it is the layer's
                // color, otherwise the entity's own. Only blue entities on the "Cotation" layer
                // are locked.
                if ((Model.Entities[i].LayerName == "Cotation") && (((Model.Entities[i].ColorMethod == colorMethodType.byLayer) ? Model.Layers[Model.Entities[i].LayerName].Color : Model.Entities[i].Color).ToArgb() == System.Drawing.Color.Blue.ToArgb()))
                {
                    Model.Entities[i].Selectable = false;
                }
            }
            // Repeats until a full pass explodes no block into further block references, so nested
            // blocks are flattened at any depth.
            while (NewExplode)
            {
                // The scan runs from the end. Entities appended by AddRange land past the current
                // index, so they are not seen in this pass; NewExplode triggers another pass for
                // any nested blocks among them.
                int i = Model.Entities.Count;
                NewExplode = false;
                while (i > 0)
                {
                    var item = Model.Entities[--i];
                    if ((item is BlockReference) && (!(item is Dimension)))
                    {
                        BlockReference curblk = item as BlockReference;
                        //'s'il n'est pas de la forme: Dimension - *
                        if ((curblk.BlockName.Count() <= 12) || ((curblk.BlockName.Count() > 12) && (curblk.BlockName.Substring(0, 12) != "Dimension - ")))
                        {
                            var lst = curblk.Explode(Model.Blocks, true).ToList();
                            Model.Entities.Remove(item);
                            Model.Entities.AddRange(lst);
                            foreach (var it in lst)
                            {
                                if (it is BlockReference)
                                {
                                    NewExplode = true;
                                }
                            }
                        }
                        else
                        {
                            // Dimension blocks stay in the model but cannot be picked as a keep
                            // start.
                            item.Selectable = false;
                        }
                    }
                }
            }

            // Copies layer color and line type onto each byLayer entity, so later steps can read
            // them from the entity alone. Composite curves also push their color and line type
            // down to each sub-curve.
            foreach (var item in Model.Entities)
            {
                if (item.ColorMethod == colorMethodType.byLayer)
                {
                    item.ColorMethod = colorMethodType.byEntity;
                    item.Color = Model.Layers[item.LayerName].Color;
                }
                if (item.LineTypeMethod == colorMethodType.byLayer)
                {
                    item.LineTypeMethod = colorMethodType.byEntity;
                    item.LineTypeName = Model.Layers[item.LayerName].LineTypeName;
                }
                if (item is CompositeCurve)
                {
                    foreach (var curvei in (item as CompositeCurve).GetIndividualCurves())
                    {
                        (curvei as Entity).Color = item.Color;
                        (curvei as Entity).ColorMethod = colorMethodType.byEntity;
                        (curvei as Entity).LineTypeName = item.LineTypeName;
                        (curvei as Entity).LineTypeMethod = colorMethodType.byEntity;
                    }
                }
            }

            //'mettre les entités de type de ligne spécifique en non sélectionnable
            foreach (var item in Model.Entities)
            {
                // An entity whose line type has a non-empty pattern, such as a dashed line, is
                // locked from selection. Entities without a line type name are skipped before the
                // LineTypes lookup.
                if ((item.LineTypeName != null) && (Model.LineTypes[item.LineTypeName].Pattern.Count() != 0))
                {
                    item.Selectable = false;
                }
            }
        }

        /// <summary>
        /// Chargement du fichier 
        /// </summary>
        /// <param name="FileName">Chemin au fichier</param>
        public void LoadFile(string FileName)
        {
            // Reads the file with layouts, OLE objects, proxies and external references kept, no
            // simplification, and dimensions exploded.
            devDept.Eyeshot.Translators.ReadAutodesk DxfLoader = new devDept.Eyeshot.Translators.ReadAutodesk(FileName, null, false, true);

            DxfLoader.SkipLayouts = false;
            DxfLoader.SkipOleObjects = false;
            DxfLoader.SkipProxies = false;
            DxfLoader.SkipExternalReferences = false;
            DxfLoader.Simplify = false;
            DxfLoader.ExplodeDimensions = true;

            // StartWork runs the read asynchronously; the entities reach the scene only in
            // Model_WorkCompleted.
            Model.StartWork(DxfLoader);
        }

        private void Model_WorkCompleted(object sender, WorkCompletedEventArgs e)
        {
            // Only a finished ReadAutodesk unit has its entities added to the scene and the view
            // zoomed to fit; other work units are ignored here.
            if (e.WorkUnit is devDept.Eyeshot.Translators.ReadAutodesk)
            {
                ((devDept.Eyeshot.Translators.ReadAutodesk)(e.WorkUnit)).AddToScene(Model, null);
                Model.ZoomFit();
            }
        }
        /// <summary>
        /// Sauvegarde du fichier 
        /// </summary>
        /// <param name="SavePath">Chemin de sauvegarde</param>
        public void SaveFile(string SavePath)
        {
            // Writes the model's entities, layers, text styles and line types in millimetres, with
            // no block or material collections.
            var writeAutodesk = new WriteAutodesk(
               new WriteAutodeskParams(Model.Entities, Model.Layers, (BlockKeyedCollection)null, (MaterialKeyedCollection)null, Model.TextStyles,
               Model.LineTypes, linearUnitsType.Millimeters, false, null, false, 1), SavePath);

            try
            {
                // Any exception raised while writing is passed on to the caller.
                writeAutodesk.DoWork();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region traitement KEEP...
        /// <summary>
        /// Fonction d'éxécution du Keep automatique
        /// </summary>
        public void AutomaticKeep(ref List<GalviLia.Geometry.Data.Defect> oLstDefaults)
        {
            //Initialisation du listColor;
            PFC = new ColorsMapping();
            //Préparation du Modèle au KEEP
            PrepareListEntitiesForAutomaticKEEP();

            //Supprimer les points
            for (int j = Model.Entities.Count - 1; j >= 0; j--)
            {
                // Point entities are removed before the bounding box and pick point are computed,
                // so they never affect the start search.
                if (Model.Entities[j] is devDept.Eyeshot.Entities.Point)
                {
                    Model.Entities.RemoveAt(j);
                }
            }

            // détection du début graphique des courbes à traiter
            var minx = double.MaxValue;
            // If the model holds no curves, these stay at their extreme values, and the pick point
            // and diagonal are built from them.
            var miny = double.MaxValue;
            var maxx = double.MinValue;
            var maxy = double.MinValue;
            foreach (var item in Model.Entities)
            {
                if (item is ICurve)
                {
                    minx = Math.Min(minx, item.BoxMin.X);
                    miny = Math.Min(miny, item.BoxMin.Y);
                    maxx = Math.Max(maxx, item.BoxMax.X);
                    maxy = Math.Max(maxy, item.BoxMax.Y);
                }
            }


            // Starts at the lower-left corner of the curves' bounding box and is replaced by the
            // closest intersection found below.
            var pickPoint = new Point3D(minx, miny, 0);
            var dist = double.MaxValue;
            var localPickPoint = new Point3D(minx, miny, 0);

            // Diagonal across the box. Example: for a box from (0,0) to (100,50), hits at (10,5)
            // and (60,30) give distances of about 11.2 and 67.1, so (10,5) becomes the pick point.
            Line ligne = new Line(minx, miny, 0, maxx, maxy, 0);
            foreach (var item in Model.Entities)
            {
                if (item.Selectable && item is ICurve)
                {
                    // Regions and surfaces are skipped in the intersection test, along with any
                    // points left in the model.
                    if (!(item is devDept.Eyeshot.Entities.Point) && !(item is devDept.Eyeshot.Entities.Region) && !(item is Surface))
                    {

                        var intPoints = ligne.IntersectWith(item as ICurve);
                        if (intPoints.Length != 0)
                        {
                            foreach (var point in intPoints)
                            {
                                if (point.DistanceTo(localPickPoint) < dist)
                                {
                                    dist = point.DistanceTo(localPickPoint);
                                    pickPoint = point;
                                }

                            }
                        }
                    }
                }

            }

            // Finds the selectable entity nearest the pick point; a negative result means none
            // qualified.
            IndexEnt = GalviLia.Tools.SelectionTools.GetNearestSelectableEntity(pickPoint, Model, 8);

            // As a fallback, selectability is inverted so that only the entities locked earlier
            // can be found. Afterwards every entity is made selectable, including those previously
            // locked.
            if (IndexEnt < 0)
            {
                foreach (var item in Model.Entities)
                {
                    item.Selectable = !item.Selectable;
                }
                IndexEnt = GalviLia.Tools.SelectionTools.GetNearestSelectableEntity(pickPoint, Model, 8);
                foreach (var item in Model.Entities)
                {
                    item.Selectable = true;
                }
            }

            if (IndexEnt >= 0)
            {
                // Runs the keep from the chosen entity with the regeneration tolerance 0.1 and a
                // second tolerance of 50 * 0.001 = 0.05.
                ExecuteKeep(IndexEnt, _RegenTolerance, 50 * 0.001, false, 1, false, TabStats);

                // When KEEPCtrs is set, the model is emptied and rebuilt from those curves, each
                // forced to byEntity color and line type and regenerated.
                if (KEEPCtrs != null)
                {
                    Model.Entities.Clear();
                    foreach (var crv in KEEPCtrs)
                    {
                        var ent = crv as Entity;
                        ent.LineTypeMethod = colorMethodType.byEntity;
                        ent.ColorMethod = colorMethodType.byEntity;
                        ent.Regen(_RegenTolerance);
                        Model.Entities.Add(ent);
                        // An open curve drawn in either cut color becomes a defect of type 101
                        // that records both end points and the curve.
                        if (crv.StartPoint.DistanceTo(crv.EndPoint) > _RegenTolerance)
                        {
                            if ((crv as Entity).Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW] || (crv as Entity).Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCCW])
                            {
                                GalviLia.Geometry.Data.Defect df = new GalviLia.Geometry.Data.Defect();
                                df.DefectType = 101;
                                df.listDots = new List<Point3D>();
                                df.listDots.Add(crv.StartPoint);
                                df.listDots.Add(crv.EndPoint);
                                df.curves = new List<ICurve>();
                                df.curves.Add(crv);
                                lstDefaults.Add(df);
                            }
                        }
                    }
                    // Other part elements are appended after the kept curves.
                    Model.Entities.AddRange(LstOtherEltPart);
                }
                //'Listing des anomalies...
                RealDefault = 0;
                foreach (var item in lstDefaults)
                {
                    if (item.DefectType != 2 && item.DefectType != 11)
                    {
                        RealDefault = item.DefectType;
                    }
                }
                //'Affichage des dèfauts dans UC...
                if (RealDefault != 0 && lstDefaults.Count() != 0)
                {
                    AddListDefautToModel();
                }

                // These statistics are added as type -1 entries after the display step. Each
                // carries a name and a count rather than points or curves.
                if (EltsCorrectedStats.ClosedInternsChangedToConstructColor > 0)
                {
                    GalviLia.Geometry.Data.Defect df = new GalviLia.Geometry.Data.Defect();
                    df.DefectType = -1;
                    df.DefectName = "ClosedInternsChangedToConstructColor";
                    df.NbDefect = EltsCorrectedStats.ClosedInternsChangedToConstructColor;
                    lstDefaults.Add(df);
                }
                if (EltsCorrectedStats.OpenInternsChangedToConstructColor > 0)
                {
                    GalviLia.Geometry.Data.Defect df = new GalviLia.Geometry.Data.Defect();
                    df.DefectType = -1;
                    df.DefectName = "OpenInternsChangedToConstructColor";
                    df.NbDefect = EltsCorrectedStats.OpenInternsChangedToConstructColor;
                    lstDefaults.Add(df);
                }

                // The caller receives the same list instance that this object keeps filling.
                oLstDefaults = lstDefaults;

                Model.Invalidate();
            }
        }
        #endregion
        #region Execution Work Unit
        /// <summary>
        /// Sets the observer's status text and shows its progress bar, times DoWorkKeep, and stores
        /// its boolean result both in WorkResult and in the event arguments.
        /// </summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _Worker = worker;
            WorkResult = false;
            _DoWorkEventArgs = doWorkEventArgs;
            UCV.TDuree = "CALCUL EN COURS !";
            UCV.IsPBarVisible = true;
            var timerDuree = new Stopwatch();
            timerDuree.Start();
            WorkResult = DoWorkKeep();
            doWorkEventArgs.Result = WorkResult;
            // Elapsed time in milliseconds, converted to double through a string.
            DureeTotale = Convert.ToDouble(timerDuree.ElapsedMilliseconds.ToString());
            Console.WriteLine("DoWork Sortie");
        }

        /// <summary>
        /// Only delegates to the base Eyeshot handler.
        /// </summary>
        protected override void WorkCancelled(devDept.Eyeshot.Environment viewportLayout)
        {
            base.WorkCancelled(viewportLayout);
        }

        /// <summary>
        /// Only delegates to the base Eyeshot handler.
        /// </summary>
        protected override void WorkFailed(devDept.Eyeshot.Environment viewportLayout)
        {
            base.WorkFailed(viewportLayout);
        }
        #endregion

    }
}
