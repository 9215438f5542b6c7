/*
 * Gathers counts, dimensions and a cost estimate for a selection of CAD entities. It records how
 * many entities of each kind there are, the common layer and drawing preset, the bounding box,
 * perimeter, cutting time, surfaces, weights and prices. Initialize loads defaults from
 * application settings, builds the layer list and builds one preset per drawing style.
 * ComputeValues then filters the selection, picks the cut entities by matching presets 0, 2 and 4,
 * and runs the Compute helpers in a fixed order. Several setters recompute dependent values, and a
 * stored TimeSpan links ComputeCuttingTime to ComputeMachiningCost, so the time must be computed
 * first.
 */
using ACADColorMgr;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Tools;
using GalviLia.Dimensions;
using IxreZa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnfoldFileProcessing.Dimensions;
using UnfoldFileProcessing.Tools;

namespace GalviLia.Geometry
{
    public class DrawingInfo
    {

        /// <summary>
        /// Entries have the form "LayerName - n", with n counting from 1 in model layer order.
        /// </summary>
        private List<string> _LayerNameList = new List<string>();

        /// <summary>
        /// Entries have the form "n - StyleName", with n counting from 1 in drawing-style order.
        /// </summary>
        private List<string> _PreselectNameList = new List<string>();

        private string _LayerName;

        private PreselectionBase _Preselect;

        private string _PreselectName;

        private string _Color;

        private int _LineNumber;

        private int _CircleNumber;

        private int _ArcNumber;

        private int _TextNumber;

        private int _XTextNumber;

        private int _PolylineNumber;

        private int _BlocNumber;

        private int _SplineNumber;


        /// <summary>
        /// Shown until ComputeValues finds a bounding box, which then writes "Length*Height"
        /// without a unit suffix.
        /// </summary>
        private string _BoundingBoxValue = "0*0 mm";

        /// <summary>
        /// Rounded bounding-box extents. ComputeValues writes them only when the cut entities give
        /// a box that is non-degenerate in both directions.
        /// </summary>
        public int BoundingBoxLength;
        public int BoundingBoxHeight;

        private double _RawSurface;

        private double _Perimeter;

        /// <summary>
        /// The initializers from here to the density field are fallbacks; Initialize overwrites
        /// them with values read from settings.
        /// </summary>
        private double _CuttingSpeed = 1000;

        private string _CuttingTime = "0:0:0";

        private double _HourlyCost = 100;

        private double _Thickness = 1;

        private double _Density = 7.85;

        private double _MachiningCost;

        private double _NetSurface;

        private double _NetWeight;

        private double _RawWeight;

        private double _MaterialCost;

        private double _RawPieceCost;

        private double _PiecePrice;

        /// <summary>
        /// Shared state: ComputeCuttingTime stores the exact duration here, and
        /// ComputeMachiningCost reads it instead of parsing the time string.
        /// </summary>
        private TimeSpan _CuttingTimeTS = new TimeSpan(0, 0, 0);

        /// <summary>
        /// Used for layers, blocks to explode and regeneration; Initialize reads its layers only if
        /// it is set before Initialize runs.
        /// </summary>
        private Model _Model;
        public Model Model
        {
            get
            {
                return _Model;
            }
            set
            {
                _Model = value;
            }
        }
        public List<PreselectionBase> Preselections { get; set; }

        public string LayerName
        {
            get
            {
                return _LayerName;
            }
            set
            {
                if (value != _LayerName)
                {
                    _LayerName = value;
                }
            }
        }

        public List<string> LayerNameList
        {
            get
            {
                return _LayerNameList;
            }
            set
            {
                if (value != _LayerNameList)
                {
                    _LayerNameList = value;
                }
            }
        }

        public List<string> PreselectNameList
        {
            get
            {
                return _PreselectNameList;
            }
            set
            {
                if (value != _PreselectNameList)
                {
                    _PreselectNameList = value;
                }
            }
        }

        /// <summary>
        /// Each non-null assignment that changes the preset appends a space and the preset's ACI
        /// colour index to Color, so repeated changes make the string longer.
        /// </summary>
        public PreselectionBase Preselect
        {
            get
            {
                return _Preselect;
            }
            set
            {
                if (value != _Preselect)
                {
                    _Preselect = value;
                    if (_Preselect != null)
                    {
                        Color = Color + " " + Preselect.SelectedColorDesc.ACIColor.ToString(CultureInfo.InvariantCulture);
                    }

                }
            }
        }
        /// <summary>
        /// Accepts names built as "n - Name". A one-digit n puts a space at index 3, so four
        /// characters are stripped; for example "3 - Cut" looks up "Cut". A two-digit n puts the
        /// space at index 4, so five characters are stripped. The lookup runs only when Model and
        /// Preselections are both set.
        /// </summary>
        public string PreselectName
        {
            get
            {
                return _PreselectName;
            }
            set
            {
                if (value != _PreselectName)
                {
                    _PreselectName = value;
                    if (_PreselectName != null && Model != null && Preselections != null)
                    {
                        if (PreselectName[3] == ' ')
                        {
                            Preselect = Preselections.Where(x => x.Name == PreselectName.Remove(0, 4)).FirstOrDefault();
                        }
                        else if (PreselectName[4] == ' ')
                        {
                            Preselect = Preselections.Where(x => x.Name == PreselectName.Remove(0, 5)).FirstOrDefault();
                        }
                    }
                }
            }
        }

        public string Color
        {
            get
            {
                return _Color;
            }
            set
            {
                if (value != _Color)
                {
                    _Color = value;
                }
            }
        }

        public int LineNumber
        {
            get
            {
                return _LineNumber;
            }
            set
            {
                if (_LineNumber != value)
                {
                    _LineNumber = value;
                }
            }
        }

        public int CircleNumber
        {
            get
            {
                return _CircleNumber;
            }
            set
            {
                if (_CircleNumber != value)
                {
                    _CircleNumber = value;
                }
            }
        }

        public int ArcNumber
        {
            get
            {
                return _ArcNumber;
            }
            set
            {
                if (_ArcNumber != value)
                {
                    _ArcNumber = value;
                }
            }
        }

        public int TextNumber
        {
            get
            {
                return _TextNumber;
            }
            set
            {
                if (_TextNumber != value)
                {
                    _TextNumber = value;
                }
            }
        }


        public int XTextNumber
        {
            get
            {
                return _XTextNumber;
            }
            set
            {
                if (_XTextNumber != value)
                {
                    _XTextNumber = value;
                }
            }
        }
        public int PolylineNumber
        {
            get
            {
                return _PolylineNumber;
            }
            set
            {
                if (_PolylineNumber != value)
                {
                    _PolylineNumber = value;
                }
            }
        }

        public int BlocNumber
        {
            get
            {
                return _BlocNumber;
            }
            set
            {
                if (_BlocNumber != value)
                {
                    _BlocNumber = value;
                }
            }
        }

        public int SplineNumber
        {
            get
            {
                return _SplineNumber;
            }
            set
            {
                if (_SplineNumber != value)
                {
                    _SplineNumber = value;
                }
            }
        }

        public string BoundingBoxValue
        {
            get
            {
                return _BoundingBoxValue;
            }
            set
            {
                if (_BoundingBoxValue != value)
                {
                    _BoundingBoxValue = value;
                }
            }
        }

        public double RawSurface
        {
            get
            {
                return _RawSurface;
            }
            set
            {
                if (_RawSurface != value)
                {
                    _RawSurface = value;
                }
            }
        }

        public double Perimeter
        {
            get
            {
                return _Perimeter;
            }
            set
            {
                if (_Perimeter != value)
                {
                    _Perimeter = value;
                }
            }
        }

        /// <summary>
        /// A change recomputes CuttingTime from the current Perimeter, which also refreshes the
        /// stored TimeSpan. A zero speed leaves the old time in place.
        /// </summary>
        public double CuttingSpeed
        {
            get
            {
                return _CuttingSpeed;
            }
            set
            {
                if (_CuttingSpeed != value)
                {
                    _CuttingSpeed = value;
                    if (CuttingSpeed != 0)
                    {
                        CuttingTime = ComputeCuttingTime(Perimeter, _CuttingSpeed);
                    }
                }
            }
        }

        public string CuttingTime
        {
            get
            {
                return _CuttingTime;
            }
            set
            {
                if (_CuttingTime != value)
                {
                    _CuttingTime = value;
                }
            }
        }

        public double HourlyCost
        {
            get
            {
                return _HourlyCost;
            }
            // Like the other cascading setters, the recomputation runs only when the value
            // actually changes; assigning the current value triggers nothing.
            set
            {
                if (_HourlyCost != value)
                {
                    _HourlyCost = value;
                    // Uses the TimeSpan stored by the last ComputeCuttingTime call, not the
                    // CuttingTime string.
                    MachiningCost = ComputeMachiningCost(CuttingTime, _HourlyCost);
                }
            }
        }

        public double MachiningCost
        {
            get
            {
                return _MachiningCost;
            }
            set
            {
                if (_MachiningCost != value)
                {
                    _MachiningCost = value;
                }
            }
        }

        public double NetSurface
        {
            get
            {
                return _NetSurface;
            }
            set
            {
                if (_NetSurface != value)
                {
                    _NetSurface = value;
                }
            }
        }

        public double Thickness
        {
            get
            {
                return _Thickness;
            }
            // Both weights are recomputed from the current surfaces, so setting thickness before
            // any surface is known yields zero weights.
            set
            {
                if (_Thickness != value)
                {
                    _Thickness = value;
                    NetWeight = ComputeNetWeight(NetSurface, Density, _Thickness);
                    RawWeight = ComputeRawWeight(RawSurface, Density, _Thickness);
                }
            }
        }

        public double Density
        {
            get
            {
                return _Density;
            }
            set
            {
                if (_Density != value)
                {
                    _Density = value;
                    NetWeight = ComputeNetWeight(NetSurface, _Density, Thickness);
                    RawWeight = ComputeRawWeight(RawSurface, _Density, Thickness);
                }
            }
        }

        public double NetWeight
        {
            get
            {
                return _NetWeight;
            }
            set
            {
                if (_NetWeight != value)
                {
                    _NetWeight = value;
                }
            }
        }

        public double RawWeight
        {
            get
            {
                return _RawWeight;
            }
            set
            {
                if (_RawWeight != value)
                {
                    _RawWeight = value;
                }
            }
        }

        public double MaterialCost
        {
            get
            {
                return _MaterialCost;
            }
            set
            {
                if (_MaterialCost != value)
                {
                    _MaterialCost = value;
                    // Only RawPieceCost is refreshed here; PiecePrice is set in ComputeValues.
                    RawPieceCost = ComputeRawPieceCost(RawWeight, _MaterialCost);
                }
            }
        }

        public double RawPieceCost
        {
            get
            {
                return _RawPieceCost;
            }
            set
            {
                if (_RawPieceCost != value)
                {
                    _RawPieceCost = value;
                }
            }
        }

        public double PiecePrice
        {
            get
            {
                return _PiecePrice;
            }
            set
            {
                if (_PiecePrice != value)
                {
                    _PiecePrice = value;
                }
            }
        }

        /// <summary>
        /// With no model and no colour manager, Initialize lists no layers and builds no presets.
        /// </summary>
        public DrawingInfo()
        {
            Initialize(null);
        }

        /// <summary>
        /// Model is assigned before Initialize so that the layer list and each preset's layer
        /// lookup can read Model.Layers.
        /// </summary>
        public DrawingInfo(Model model, ColorManager ACADColorMgr)
        {
            Model = model;
            Initialize(ACADColorMgr);
        }

        /// <summary>
        /// Loads defaults from settings, fills the layer and preset lists and builds one preset per
        /// drawing style. Layers are listed only when Model is non-null, so the parameterless
        /// constructor leaves the layer list empty.
        /// </summary>
        public void Initialize(ColorManager ACADColorMgr)
        {

            // Each setting is read as a string, with the quoted default used as the fallback
            // value, and then converted to double below.
            var Thickness_ = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "Epaisseur", "1");
            var Density_ = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "Densite", "7.85");
            var CuttingSpeed_ = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "VitesseCoupe", "1000");
            var HourlyCost_ = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CoutHoraire", "100");
            var MaterialCost_ = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CoutMatiere", "0");

            // Assignment order matters for the cascades: thickness and density recompute the
            // weights, speed recomputes the time, the hourly rate recomputes the machining cost,
            // and the material cost recomputes the raw piece cost. Surfaces and perimeter are
            // still zero at this point, so the derived values start at zero.
            Thickness = CustomConverters.StringToDouble(Thickness_);
            Density = CustomConverters.StringToDouble(Density_);
            CuttingSpeed = CustomConverters.StringToDouble(CuttingSpeed_);
            HourlyCost = CustomConverters.StringToDouble(HourlyCost_);
            MaterialCost = CustomConverters.StringToDouble(MaterialCost_);
            Color = IxreZa.IxreZa.DefaultSettings.GetText(323);


            int count = 1;
            if (Model != null)
            {
                foreach (Layer item in Model.Layers)
                {
                    // Entries look like "Name - 1". ComputeValues finds a layer again by cutting
                    // off everything from the last " - ".
                    LayerNameList.Add(String.Format("{0} - {1}", item.Name, count));
                    count += 1;
                }
            }
            count = 1;

            Preselections = new List<PreselectionBase>();

            // Presets are built only when a colour manager is given, because it converts each
            // style's ACI index into a colour.
            if (ACADColorMgr != null)
            {
                foreach (var drs in IxreZa.IxreZa.DefaultSettings.DrawingStyles)
                {
                    PreselectNameList.Add(String.Format("{0} - {1}", count, drs.Name));
                    // The preset is named after the style, which is what the PreselectName setter
                    // and the stripped "n - " prefix later match against.
                    PreselectionBase onePreselection = new PreselectionBase(drs.Name, ACADColorMgr.GetColorFromACI(drs.ACADColorIndex), null, 1f, null);
                    // The combo index is one less than the style's pattern index, so a style
                    // pattern index of 1 maps to combo position 0.
                    onePreselection.ComboLineTypeIndex = drs.LinePatternIndex - 1;
                    // The layer whose name equals the style name is attached to the preset, or
                    // null if no such layer exists. This step reads Model, so a model must be set
                    // whenever a colour manager is passed.
                    onePreselection.Layer = Model.Layers.Where(x => x.Name == drs.Name).FirstOrDefault();
                    Preselections.Add(onePreselection);
                    count += 1;
                }
            }

        }

        /// <summary>
        /// Fills the counters and, when cut entities exist, the geometric and cost values for the
        /// given selection. Counters are added to their current values rather than reset, so
        /// calling this twice on the same instance accumulates counts.
        /// </summary>
        public void ComputeValues(List<Entity> SelectEntities)
        {

            if (SelectEntities == null || SelectEntities.Count() == 0)
            {
                return;
            }

            // Dimension blocks and single-line texts are excluded from counting and from the
            // cut-entity search, but the layer and style comparisons below still use the full
            // selection.
            List<Entity> EntitiesList = SelectEntities.Where(x => (!(x is PFDim) && !(x is Text))).ToList();
            if (EntitiesList == null || EntitiesList.Count() == 0)
            {
                return;
            }

            // Relies on Preselections holding at least five entries, because indices 0, 2 and 4
            // are read.
            List<Entity> CuttingEntities = FindCuttingEntities(EntitiesList, Preselections);

            // The first selected entity is the reference, even if it is a text or dimension
            // removed by the filter above.
            var RefEntity = SelectEntities[0];
            var allSameLayer = true;
            var allSameLineWeight = true;

            if (RefEntity.LayerName == null)
            {
                allSameLayer = false;
            }

            // The loop tracks two independent flags: whether every entity shares a layer, and
            // whether every entity shares line weight, colour and line type. It stops early once
            // both flags are false.
            if (SelectEntities.Count() > 1)
            {
                for (int i = 1; i < SelectEntities.Count(); i++)
                {
                    if (allSameLayer)
                    {
                        if (SelectEntities[i].LayerName == null || SelectEntities[i].LayerName != RefEntity.LayerName)
                        {
                            allSameLayer = false;
                        }
                    }

                    if (allSameLineWeight)
                    {
                        if (!(SelectEntities[i].LineWeight == RefEntity.LineWeight &&
                            SelectEntities[i].Color == RefEntity.Color &&
                            ((SelectEntities[i].LineTypeName == null && RefEntity.LineTypeName == null) ||
                           (RefEntity.LineTypeName != null && SelectEntities[i].LineTypeName != null && SelectEntities[i].LineTypeName == RefEntity.LineTypeName))))
                        {
                            allSameLineWeight = false;
                        }
                    }

                    if (!allSameLayer && !allSameLineWeight)
                    {
                        break;
                    }
                }

            }

            if (allSameLayer)
            {
                // Recovers the list entry by removing everything from the last " - ". For example,
                // "Cut - 2" becomes "Cut", which is compared with the reference layer name.
                // LayerName becomes null if no entry matches.
                LayerName = LayerNameList.Where(x => x.LastIndexOf(" - ", StringComparison.Ordinal) >= 0 && x.Remove(x.LastIndexOf(" - ", StringComparison.Ordinal)) == RefEntity.LayerName).FirstOrDefault();
            }

            if (allSameLineWeight)
            {
                // A preset matches when its line weight, ARGB colour and line type agree with the
                // reference entity. A null line type on one side matches only a null on the other.
                Preselect = Preselections.Where(x => x.LineWeight == RefEntity.LineWeight &&
                                                     x.SelectedColorDesc.ARGBColor == RefEntity.Color &&
                                                    ((x.LineType == null && RefEntity.LineTypeName == null) ||
                                                     (x.LineType != null && RefEntity.LineTypeName != null && x.LineType.Name == RefEntity.LineTypeName))).FirstOrDefault();
                if (Preselect != null)
                {
                    int index = Preselections.IndexOf(Preselect);
                    // The name uses the preset's zero-based list position, whereas the list built
                    // in Initialize counts from 1.
                    PreselectName = index.ToString(CultureInfo.InvariantCulture) + " - " + Preselect.Name;
                }
            }

            // The branch order matters: a BlockReference that is also a PFDim is skipped, and any
            // Curve not caught by an earlier branch is counted as a spline.
            int count;
            foreach (var ent in EntitiesList)
            {
                if (ent is Line)
                {
                    count = LineNumber;
                    LineNumber = count + 1;
                }
                else if (ent is Arc)
                {
                    count = ArcNumber;
                    ArcNumber = count + 1;
                }
                else if (ent is Circle)
                {
                    count = CircleNumber;
                    CircleNumber = count + 1;
                }
                else if (ent is CompositeCurve)
                {
                    count = PolylineNumber;
                    PolylineNumber = count + 1;
                }
                else if (ent is Text)
                {
                    count = TextNumber;
                    TextNumber = count + 1;
                }
                else if (ent is MultilineText)
                {
                    count = XTextNumber;
                    XTextNumber = count + 1;
                }
                else if ((ent is BlockReference) && !(ent is PFDim))
                {
                    count = BlocNumber;
                    BlocNumber = count + 1;
                }
                else if (ent is Curve)
                {
                    count = SplineNumber;
                    SplineNumber = count + 1;
                }
            }


            // Without any cut entities, the counters are kept but the geometric and cost values
            // are left unchanged.
            if (CuttingEntities == null || CuttingEntities.Count() == 0)
            {
                return;
            }

            // ComputeBB explodes block references inside CuttingEntities in place, so the
            // perimeter and area steps below receive the already exploded list.
            List<double> BB = ComputeBB(CuttingEntities);
            if (BB == null || BB.Count() < 2)
            {
                return;
            }

            // BB[0] is the vertical extent and BB[1] the horizontal one. Rounding is away from
            // zero, so 99.5 becomes 100.
            BoundingBoxHeight = (int)Math.Round(BB[0], 0, MidpointRounding.AwayFromZero);
            BoundingBoxLength = (int)Math.Round(BB[1], 0, MidpointRounding.AwayFromZero);
            BoundingBoxValue = BoundingBoxLength.ToString(CultureInfo.InvariantCulture) + "*" + BoundingBoxHeight.ToString(CultureInfo.InvariantCulture);
            // The product of the unrounded extents is divided by 1e6. For example, 200 by 100
            // gives 20000, which becomes 0.02.
            RawSurface = ((BB[0] * BB[1]) / 1e6);

            Perimeter = ComputePerimeter(CuttingEntities);
            if (CuttingSpeed != 0)
            {
                CuttingTime = ComputeCuttingTime(Perimeter, CuttingSpeed);
            }
            // Must follow the cutting-time step, because the cost reads the TimeSpan that step
            // stores.
            MachiningCost = ComputeMachiningCost(CuttingTime, HourlyCost);
            NetSurface = ComputeNetSurface(CuttingEntities);
            // With the default density 7.85 and thickness 1, a net surface of 0.02 gives 0.157.
            NetWeight = ComputeNetWeight(NetSurface, Density, Thickness);
            RawWeight = ComputeRawWeight(RawSurface, Density, Thickness);
            RawPieceCost = ComputeRawPieceCost(RawWeight, MaterialCost);
            PiecePrice = ComputePiecePrice(RawPieceCost, MachiningCost);
        }

        /// <summary>
        /// An entity is a cut entity when its colour, line type and layer all match preset 0, 2 or
        /// 4, checked in that order. The continue statements add each entity at most once. Null
        /// line types or layers match only null on the entity side. An empty or null input returns
        /// null rather than an empty list.
        /// </summary>
        public List<Entity> FindCuttingEntities(List<Entity> entitiesToCheck, List<PreselectionBase> PreselectList)
        {

            List<Entity> CuttingEntities = new List<Entity>();

            if (entitiesToCheck == null || entitiesToCheck.Count() == 0)
            {
                return null;
            }

            foreach (var ent in entitiesToCheck)
            {
                if (ent.Color == PreselectList[0].SelectedColorDesc.ARGBColor)
                {
                    if (((PreselectList[0].LineType == null && ent.LineTypeName == null) ||
                         (PreselectList[0].LineType != null && ent.LineTypeName != null && PreselectList[0].LineType.Name == ent.LineTypeName)) &&
                        ((PreselectList[0].Layer == null && ent.LayerName == null) ||
                         (PreselectList[0].Layer != null && ent.LayerName != null && PreselectList[0].Layer.Name == ent.LayerName)))
                    {
                        CuttingEntities.Add(ent);
                        continue;
                    }
                }
                if (ent.Color == PreselectList[2].SelectedColorDesc.ARGBColor)
                {
                    if (((PreselectList[2].LineType == null && ent.LineTypeName == null) ||
                         (PreselectList[2].LineType != null && ent.LineTypeName != null && PreselectList[2].LineType.Name == ent.LineTypeName)) &&
                        ((PreselectList[2].Layer == null && ent.LayerName == null) ||
                         (PreselectList[2].Layer != null && ent.LayerName != null && PreselectList[2].Layer.Name == ent.LayerName)))
                    {
                        CuttingEntities.Add(ent);
                        continue;
                    }
                }
                if (ent.Color == PreselectList[4].SelectedColorDesc.ARGBColor)
                {
                    if (((PreselectList[4].LineType == null && ent.LineTypeName == null) ||
                         (PreselectList[4].LineType != null && ent.LineTypeName != null && PreselectList[4].LineType.Name == ent.LineTypeName)) &&
                        ((PreselectList[4].Layer == null && ent.LayerName == null) ||
                         (PreselectList[4].Layer != null && ent.LayerName != null && PreselectList[4].Layer.Name == ent.LayerName)))
                    {
                        CuttingEntities.Add(ent);
                    }
                }
            }

            return CuttingEntities;
        }

        /// <summary>
        /// Returns [vertical extent, horizontal extent] of all vertices, or null for empty input or
        /// when either extent is below the closure tolerance. A horizontal line, for instance, has
        /// zero height and therefore yields null.
        /// </summary>
        public List<double> ComputeBB(List<Entity> EntitiesList)
        {
            if (EntitiesList == null || EntitiesList.Count() == 0)
            {
                return null;
            }

            List<devDept.Geometry.Point3D> vertices = new List<devDept.Geometry.Point3D>();
            if (EntitiesList != null && EntitiesList.Count() > 0)
            {
                // Exploding can yield nested block references, so the list is expanded repeatedly
                // until none remain. The passed list itself is modified.
                while (EntitiesList.Any(x => x is BlockReference))
                {
                    List<Entity> listToAdd = new List<Entity>();
                    List<Entity> toRemove = new List<Entity>();
                    foreach (var br in EntitiesList.Where(x => x is BlockReference).ToList())
                    {
                        listToAdd.AddRange((br as BlockReference).Explode(_Model.Blocks, true, false).ToList());
                        toRemove.Add(br);
                    }
                    EntitiesList.RemoveAll(x => toRemove.Contains(x));
                    EntitiesList.AddRange(listToAdd);
                }

                foreach (var ent in EntitiesList)
                {
                    if (ent.Vertices == null)
                    {
                        // Entities that have not yet been regenerated have no vertices, so they
                        // are regenerated at high accuracy before their vertices are collected.
                        ent.Regen(new RegenParams(Tolerance.RegenHighAccuracy, Model));
                    }

                    vertices.AddRange(ent.Vertices);
                }

            }

            Utility.BoundingBox(vertices, out var min, out var max);
            if (min != null && max != null)
            {
                // The corner at (min.X, max.Y) splits the box: its distance to min gives the
                // height and its distance to max gives the width.
                var tempPoint = new Point3D(min.X, max.Y);

                var height = min.DistanceTo(tempPoint);
                var live = max.DistanceTo(tempPoint);
                if (height < Tolerance.ClosurePrecision || live < Tolerance.ClosurePrecision)
                {
                    return null;
                }
                return new List<double> { height, live };
            }
            else
            {
                return null;
            }


        }

        /// <summary>
        /// Sums the lengths of all curve entities. A non-dimension block reference is exploded
        /// recursively and contributes the lengths of its curve parts. Entities that are neither
        /// curves nor blocks add nothing.
        /// </summary>
        public double ComputePerimeter(List<Entity> entitiesList)
        {
            double perimeter = 0;
            if (entitiesList == null || entitiesList.Count() == 0)
            {
                return 0;
            }

            foreach (var ent in entitiesList)
            {
                double entityperimeter = 0;
                if ((ent is BlockReference) && !(ent is PFDim))
                {
                    var exploded = (ent as BlockReference).Explode(_Model.Blocks, true, false).ToList();
                    while (exploded.Any(x => (x is BlockReference) && !(x is PFDim)))
                    {
                        List<Entity> listToAdd = new List<Entity>();
                        List<Entity> toRemove = new List<Entity>();
                        foreach (var br in exploded.Where(x => (x is BlockReference) && !(x is PFDim)))
                        {
                            toRemove.Add(br);
                            listToAdd.AddRange((br as BlockReference).Explode(_Model.Blocks, true, false).ToList());
                        }
                        exploded.RemoveAll(x => toRemove.Contains(x));
                        exploded.AddRange(listToAdd);
                    }

                    foreach (var ent2 in exploded)
                    {
                        if (ent2 is Curve)
                        {
                            entityperimeter += (ent2 as Curve).Length();
                        }
                        else if (ent2 is ICurve)
                        {
                            entityperimeter += (ent2 as ICurve).Length();
                        }
                    }
                }
                else if (ent is Curve)
                {
                    entityperimeter = (ent as Curve).Length();
                }
                else if (ent is ICurve)
                {
                    entityperimeter = (ent as ICurve).Length();
                }

                perimeter += entityperimeter;
            }

            return perimeter;
        }

        /// <summary>
        /// The perimeter divided by the speed is a number of minutes. For example, 1500 divided by
        /// 1000 gives 1.5 minutes, which is formatted as "0:1:30". The string shows only the hours,
        /// minutes and seconds components, without zero padding.
        /// </summary>
        public string ComputeCuttingTime(double perimeter, double cuttingSpeed)
        {
            var cuttingTimeMinutes = (perimeter / cuttingSpeed);//temps unitaire coupe
            _CuttingTimeTS = TimeSpan.FromMinutes(cuttingTimeMinutes);
            var hours = _CuttingTimeTS.Hours;
            var minutes = _CuttingTimeTS.Minutes;
            var seconds = _CuttingTimeTS.Seconds;
            return hours.ToString(CultureInfo.InvariantCulture) + ":" + minutes.ToString(CultureInfo.InvariantCulture) + ":" + seconds.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the stored duration to hours and multiplies by the hourly rate. For example, 90
        /// seconds at a rate of 100 gives 2.5.
        /// </summary>
        public double ComputeMachiningCost(string cuttingTime, double hourlyCost)
        {
            return (_CuttingTimeTS.TotalSeconds * hourlyCost / 3600);
        }

        public double ComputeNetSurface(List<Entity> entitiesList)
        {
            // Delegates to ContourArea for the area enclosed by the cut entities. This is the net
            // figure, as opposed to the bounding-box raw surface.
            return ContourArea.AreaEnclosedByEntities(entitiesList);
        }

        public double ComputeNetWeight(double netSurface, double density, double thickness)
        {
            return ((netSurface * thickness * density));//masse
        }

        public double ComputeRawWeight(double rawSurface, double density, double thickness)
        {
            return (rawSurface * density * thickness); ;//masse piece brute
        }

        /// <summary>
        /// The raw weight multiplied by the per-weight material cost. The default material cost of
        /// 0 makes this zero.
        /// </summary>
        public double ComputeRawPieceCost(double rawWeight, double materialCost)
        {
            return rawWeight * materialCost;
        }

        /// <summary>
        /// The total price is the material cost of the raw piece plus the machining cost.
        /// </summary>
        public double ComputePiecePrice(double rawPieceCost, double machiningCost)
        {
            return rawPieceCost + machiningCost;
        }
    }
}
