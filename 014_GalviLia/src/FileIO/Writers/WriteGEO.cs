/*
 * Exports the drawing held by an Eyeshot environment to a GEO text file. DoWork runs on the UI
 * dispatcher. It sets aside texts, dimensions, marker points and piercing or tapping circles, runs
 * the automatic keep pass on the remaining geometry, puts the set-aside entities back, and writes
 * the file only when that pass reports no defect. SaveModelAsGeo sorts entities by type and color,
 * writes the header, part and info blocks, then a numbered point table that the mark and contour
 * blocks refer to by number. Those numbers line up only because every block walks the same lists
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using GalviLia.FileIO.Readers;
using GalviLia.Geometry;
using GalviLia.Geometry.Data;
using GalviLia.Geometry.Keep;
using GalviLia.Texts.Informations;
using GalviLia.Tools;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using GalviLia.Dimensions;

namespace GalviLia.FileIO.Writers
{
    /// <summary>
    /// The params passed in must be a WriteGeoParams, since the constructor casts to it.
    /// </summary>
    public class WriteGEO : WriteFileAsync
    {
        #region Members

        /// <summary>
        /// The model whose entities are read, removed, re-added and finally written; DoWork changes
        /// it in place.
        /// </summary>
        devDept.Eyeshot.Environment _model;
        /// <summary>
        /// Created in DoWork and reused by SaveModelAsGeo for its color mappings, so SaveModelAsGeo
        /// must only run after DoWork has set it.
        /// </summary>
        KeepUtilities _ku;

        #endregion

        #region Constructors & Destructors

        public WriteGEO(WriteParams writeParams, string fileName) : base(writeParams, fileName)
        {
            // A direct cast: any other WriteParams type throws InvalidCastException here.
            _model = ((WriteGeoParams)writeParams).Model;
        }

        #endregion

        #region Accessors

        #endregion

        #region Methods

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // All model access runs inside a synchronous Dispatcher.Invoke, so the calling worker
            // waits until the whole export, including the file write, has finished.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _model.ZoomFit();

                // Any exception from adding the line type is swallowed, so the export continues
                // even when the addition fails.
                try
                {
                    //Add linetype.
                    float[] vals = { 0.0f, 4.0f, -3.0f, 2.0f, -3.0f };
                    LineType myLineType = new LineType("OneBigOneSmallStipples", vals);
                    _model.LineTypes.Add(myLineType);
                }
                catch
                {
                }
                _model.Invalidate();

                _ku = new KeepUtilities(null, null, _model as Model);
                List<Defect> ldefects = null;

                List<Entity> textOrDimensionsEntities = new List<Entity>();
                // Walks the entity list from the end, so RemoveAt at the current index never
                // shifts an entry that is still to be visited.
                int index = _model.Entities.Count();

                ColorsMapping PFC = new ColorsMapping();
                while (--index >= 0)
                {
                    Entity ent = _model.Entities[index];
                    // Texts, PFDim dimensions, points and circles in the piercing or tapping color
                    // are kept out of the keep pass; colors are compared by ARGB value.
                    if (ent is Text || ent is PFDim || ent is devDept.Eyeshot.Entities.Point || (ent is Circle && (ColorEqual(ent.Color, PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Piercing]) || ColorEqual(ent.Color, PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Tapping]))))
                    {
                        textOrDimensionsEntities.Add(_model.Entities[index]);
                        _model.Entities.RemoveAt(index);
                    }
                    else if (ent is BlockReference && !(ent is PFDim))
                    {
                        BlockReference bref = ent as BlockReference;
                        // Other block references whose name starts with "Dimension - " are
                        // replaced by their exploded parts, so those parts, not the block
                        // reference, return to the model afterwards.
                        if (bref.BlockName.StartsWith("Dimension - ", StringComparison.Ordinal))
                        {
                            textOrDimensionsEntities.AddRange(bref.Explode(_model.Blocks).ToList());
                            _model.Entities.RemoveAt(index);
                        }
                    }
                }


                // ldefects starts null and is filled through ref. The set-aside entities are then
                // appended at the end of the list, in reverse of their original order because they
                // were collected backwards.
                _ku.AutomaticKeep(ref ldefects);
                _model.Entities.AddRange(textOrDimensionsEntities);

                // A null or empty defect list lets the file be written; otherwise nothing is saved
                // and any existing file stays as it was.
                if (ldefects == null || ldefects.Count <= 0)
                {
                    SaveModelAsGeo();
                }
            }));
        }

        /// <summary>
        /// Eight decimals, at least one integer digit, invariant culture: 12.5 gives "12.50000000"
        /// and -0.3 gives "-0.30000000".
        /// </summary>
        private string GeoDblFormat(double value)
        {
            return value.ToString("########0.00000000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares the packed ARGB values, so a named color and an unnamed one with the same
        /// channels still match.
        /// </summary>
        private bool ColorEqual(System.Drawing.Color coul1, System.Drawing.Color coul2)
        {
            if (coul1.ToArgb() == coul2.ToArgb())
                return true;
            else
                return false;
        }

        private bool SaveModelAsGeo()
        {
            // An existing file is kept as FileName.bak. An older .bak is deleted first because
            // File.Move throws when the destination exists.
            if (File.Exists(FileName))
            {
                //Gestion des fichiers ".bak"
                if (File.Exists(FileName + ".bak")) File.Delete(FileName + ".bak");
                File.Move(FileName, FileName + ".bak");
            }

            // The bounds cover only ICurve entities; with none present, both corners keep these
            // starting values.
            Point3D minBox = new Point3D(double.MaxValue, double.MaxValue);
            Point3D maxBox = new Point3D(double.MinValue, double.MinValue);
            double biggestBox = double.MinValue;
            int itemBig = 0;

            foreach (var entity in _model.Entities)
            {
                if (entity is ICurve)
                {
                    if (minBox.X > entity.BoxMin.X)
                        minBox.X = entity.BoxMin.X;
                    if (minBox.Y > entity.BoxMin.Y)
                        minBox.Y = entity.BoxMin.Y;
                    if (maxBox.X < entity.BoxMax.X)
                        maxBox.X = entity.BoxMax.X;
                    if (maxBox.Y < entity.BoxMax.Y)
                        maxBox.Y = entity.BoxMax.Y;
                    if (biggestBox < (entity.BoxSize.X * entity.BoxSize.Y))
                        biggestBox = (entity.BoxSize.X * entity.BoxSize.Y);
                    itemBig++;
                }
            }

            System.Drawing.Color coulCut1 = _ku.PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW];
            System.Drawing.Color coulCut2 = _ku.PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCCW];
            System.Drawing.Color coulOpen = _ku.PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Open];
            System.Drawing.Color coulMarking = _ku.PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking];
            System.Drawing.Color coulPiercing = _ku.PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Piercing];
            System.Drawing.Color coulTapping = _ku.PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Tapping];
            System.Drawing.Color coulBending = _ku.PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Bending];

            List<Entity> lstGeometry = new List<Entity>();
            List<Entity> lstCenters = new List<Entity>();
            List<Entity> lstTexts = new List<Entity>();
            List<Entity> lstOthersEnt = new List<Entity>();

            // Each entity goes to at most one list. Points count only in the tapping or piercing
            // color; others are dropped. Circles go to centers when tapping and to geometry
            // otherwise. Bending lines are wrapped into one-segment composite curves, and other
            // entities in a cut, open, marking or bending color go to geometry. ToList iterates
            // over a snapshot.
            foreach (var entity in _model.Entities.ToList())
            {
                if (entity is Text)
                {
                    lstTexts.Add(entity);
                }
                else if (entity is devDept.Eyeshot.Entities.Point)
                {
                    if (ColorEqual(coulTapping, entity.Color) || ColorEqual(coulPiercing, entity.Color))
                        lstCenters.Add(entity);
                }
                else if (entity is Circle)
                {
                    if (ColorEqual(coulTapping, entity.Color))
                        lstCenters.Add(entity);
                    else
                        lstGeometry.Add(entity);
                }
                else if (entity is Line && ColorEqual(coulBending, entity.Color))
                {
                    // Wrapping lets the contour writer treat the bending line like any composite
                    // curve. The copied color and line type keep the bending color test and the
                    // later line type check working on the wrapper.
                    CompositeCurve compositeCurve = new CompositeCurve(entity as Line);
                    compositeCurve.Regen(0.1);
                    compositeCurve.Color = entity.Color;
                    compositeCurve.ColorMethod = entity.ColorMethod;
                    compositeCurve.LayerName = entity.LayerName;
                    compositeCurve.LineTypeName = entity.LineTypeName;
                    compositeCurve.LineTypeMethod = entity.LineTypeMethod;

                    lstGeometry.Add(compositeCurve);
                }
                else if (ColorEqual(coulCut1, entity.Color) || ColorEqual(coulCut2, entity.Color) || ColorEqual(coulOpen, entity.Color) || ColorEqual(coulMarking, entity.Color) || ColorEqual(coulBending, entity.Color))
                {
                    lstGeometry.Add(entity);
                }
                else
                {
                    lstOthersEnt.Add(entity);
                }
            }
            double Surface = 0;

            // Area of the closed curves in the cut or open colors. It is multiplied by one million
            // here and divided by one million when written, so the written value equals what
            // Computations.Surface returns.
            Surface = (Computations.Surface(lstGeometry.Where(x => ((x is ICurve) && (x as ICurve).IsClosed && (ColorEqual(coulCut1, x.Color) || ColorEqual(coulCut2, x.Color) || ColorEqual(coulOpen, x.Color))))) * 1000000);

            bool tag = false;

            List<Entity> _listExolorer = _model.Entities.Where(X => (X is Text || X is MultilineText) && X.Visible).ToList();
            PartInfoManager _ei = new PartInfoManager();
            // tag is the loader's result and selects between the filled part block and the empty
            // one below; only visible plain and multiline texts are passed in.
            tag = _ei.LoadMetaDataFromTexts(_listExolorer);
            // Defaults used when no metadata loads; Type also feeds the MAT line of block 30 when
            // tag is false.
            string Materiau = "Acier";
            string Type = "S235JR";
            string Epaisseur = "5";
            string Commentaire = "";

            // Version string read from settings, with "1.02" passed as the default.
            string GEOVerison = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "GEOVER", "1.02");

            // Overwrites FileName (append is false) using the system default encoding.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(FileName, false, System.Text.Encoding.Default))
            {
                sw.WriteLine("#~1");
                sw.WriteLine(GEOVerison);   // Variable
                sw.WriteLine("1");
                sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy"));                                              // Date
                sw.WriteLine("0.00000000 0.00000000 0.000000000");
                // Every written coordinate is shifted by these offsets so the lower left of the
                // curve bounds lands at the origin. For example, bounds from (-20, 10) to (80, 60)
                // give offsets (20, -10) and a size line of "100.00000000 50.00000000 0.000000".
                double dblOffsetX = -minBox.X;
                double dblOffsetY = -minBox.Y;
                sw.WriteLine(GeoDblFormat(maxBox.X + dblOffsetX) + " " + GeoDblFormat(maxBox.Y + dblOffsetY) + " 0.000000");    //Taille de la boîte bbox
                sw.WriteLine(GeoDblFormat(Surface / 1000000));
                sw.WriteLine("1");                                              // Variable
                sw.WriteLine("0.00100000");                                     // Variable
                sw.WriteLine("0");                                              // Variable
                sw.WriteLine("1");                                              // Variable
                sw.WriteLine("##~~");

                sw.WriteLine("#~11");                                           // Info part

                // Falls back to DESC when DRAWINGCOMMENT is empty; this text is also scanned for
                // the material pattern in MaterialTypeGeoFormat.
                Commentaire = string.IsNullOrEmpty(_ei["DRAWINGCOMMENT"]) ? _ei["DESC"] : _ei["DRAWINGCOMMENT"];

                if (tag)
                {
                    Materiau = _ei["MAT"];
                    Type = _ei["MATTYP"];
                    // A missing or non-numeric thickness defaults to "5".
                    double thk;
                    Epaisseur = string.IsNullOrEmpty(_ei["THK"]) || !double.TryParse(_ei["THK"], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out thk) ? "5" : _ei["THK"];

                    sw.WriteLine(_ei["IDPART"]);
                    sw.WriteLine(Commentaire);
                    sw.WriteLine(_ei["CUST"]);
                    sw.WriteLine(_ei["PROGRAMMER"]);
                    sw.WriteLine("*BELEGT*");
                    // Thickness goes to tenths, so "2.5" becomes "25" and "5" becomes "50".
                    // Double.Parse with a provider uses the same Float and AllowThousands styles
                    // as the TryParse above, so that check guarantees this parse succeeds.
                    sw.WriteLine(MaterialTypeGeoFormat(Type, Commentaire, Math.Round(Double.Parse(Epaisseur, CultureInfo.InvariantCulture) * 10, 0).ToString("#####0")));
                    sw.WriteLine(GeoDblFormat(double.Parse(Epaisseur, CultureInfo.InvariantCulture)));
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine(_ei["MACH"]);
                    // Only the four listed ROT values allow rotation; every other value, including
                    // an empty one, writes 0.
                    if (_ei["ROT"] == "1" || _ei["ROT"] == "180" || _ei["ROT"] == "90" || _ei["ROT"] == "1180")
                        sw.WriteLine("1");
                    else
                        sw.WriteLine("0");
                    // MINIIMB is only honoured when the LimiteTxtTOL setting equals "3"; then any
                    // value other than "0" writes 1.
                    if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "LimiteTxtTOL", "0") == "3")
                    {
                        if (_ei["MINIIMB"] == "0")
                            sw.WriteLine("0");
                        else
                            sw.WriteLine("1");
                    }
                    else
                    {
                        sw.WriteLine("0");
                    }
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("##~~");
                }
                else
                {
                    // Without metadata, the part block holds blanks, the *LEER* marker and a zero
                    // thickness.
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("*LEER*");
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("0.00000000");                              //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("");                                        //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("0");                                       //Variable
                    sw.WriteLine("##~~");
                }

                sw.WriteLine("#~END");
                // Block 3 repeats the size and the area, with a fixed unit normal and an identity
                // 4x4 matrix. The center line is half the shifted size, so 100 by 50 gives 50 and
                // 25.
                sw.WriteLine("#~3");
                sw.WriteLine("");
                sw.WriteLine("LASER");
                sw.WriteLine("");
                sw.WriteLine("0.00000000 0.00000000 1.00000000");
                sw.WriteLine("1.00000000 0.00000000 0.00000000 0.00000000");
                sw.WriteLine("0.00000000 1.00000000 0.00000000 0.00000000");
                sw.WriteLine("0.00000000 0.00000000 1.00000000 0.00000000");
                sw.WriteLine("0.00000000 0.00000000 0.00000000 1.00000000");
                sw.WriteLine("0.00000000 0.00000000 0.00000000");
                sw.WriteLine(GeoDblFormat(maxBox.X + dblOffsetX) + " " + GeoDblFormat(maxBox.Y + dblOffsetY) + " 0.000000");   //Taille de la boîte bbox
                sw.WriteLine(GeoDblFormat((maxBox.X + dblOffsetX) / 2) + " " + GeoDblFormat((maxBox.Y + dblOffsetY) / 2) + " 0.000000");   //Centre du plaque
                sw.WriteLine(GeoDblFormat(Surface / 1000000));
                sw.WriteLine("5");      //Variable
                sw.WriteLine("0");      //Variable
                sw.WriteLine("0");      //Variable
                sw.WriteLine("##~~");



                sw.WriteLine("#~30");
                sw.WriteLine("ANSI_CODEPAGE@1252");
                sw.WriteLine("AUFTR@*BELEGT*");
                sw.WriteLine("BEARB@" + _ei["PROGRAMMER"]);                                                                  // Programmer
                sw.WriteLine("BEZCH@" + Commentaire);                      // Comment
                sw.WriteLine("IDENT@" + _ei["IDPART"]);                    // Number of part
                double dotd = 5.0d;
                // If parsing fails, dotd falls back to the 5.0 default. Otherwise
                // the value becomes tenths, as in the part block.
                if (!double.TryParse(_ei["THK"], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dotd))
                    dotd = 5.0d;
                dotd *= 10;
                dotd = Math.Round(dotd, 0);
                // Same tenths conversion as the part block, but THK is parsed here with
                // NumberStyles.Any, independently of tag.
                sw.WriteLine("MAT@" + MaterialTypeGeoFormat(Type, Commentaire, dotd.ToString("#####0")));                            // Type material + thickness
                sw.WriteLine("MASCH@" + _ei["MACH"]);                        // Machine Code
                if (_ei["ROT"] == "1" || _ei["ROT"] == "180" || _ei["ROT"] == "90" || _ei["ROT"] == "1180")
                    sw.WriteLine("ROTALLOWED@1");                           // Rotation allowed
                else
                    sw.WriteLine("ROTALLOWED@0");
                sw.WriteLine("TEILANZAHL@" + _ei["QTY"]);                      // Quantity
                sw.WriteLine("TEILANZAHLMAX@" + _ei["QTY"]);                   // Quantity max
                sw.WriteLine("TKUND@" + _ei["CUST"]);                          // Customer
                // Materiau stays "Acier" unless metadata was loaded.
                sw.WriteLine("WERKSTOFF@" + Materiau);                     // Type material
                sw.WriteLine("#~TTinFO_END");



                sw.WriteLine("#~31");

                bool boolPoint = false;
                // Table order: centers, then text insertion points, then the points of each
                // geometry item. Blocks 32 and 331 count through intX in exactly this order, so
                // adding or reordering entries here shifts every later reference.
                List<Point3D> lstPoints = new List<Point3D>();

                foreach (var item in lstCenters)
                {
                    if (item is devDept.Eyeshot.Entities.Point)
                    {
                        lstPoints.Add((item as devDept.Eyeshot.Entities.Point).StartPoint);
                        boolPoint = true;
                    }
                    else if (item is Circle)
                    {
                        lstPoints.Add((item as Circle).Center);
                        boolPoint = true;
                    }
                }
                foreach (var item in lstTexts)
                {
                    if (item is Text)
                    {
                        // Only X and Y of the insertion point are kept.
                        Point3D pnt = new Point3D((item as Text).InsertionPoint.X, (item as Text).InsertionPoint.Y);
                        lstPoints.Add(pnt);
                        boolPoint = true;
                    }
                }
                // Only centers and texts set boolPoint, which decides whether block 32 is written.
                foreach (var item in lstGeometry)
                {
                    if (item is devDept.Eyeshot.Entities.Point)
                    {
                        lstPoints.Add((item as devDept.Eyeshot.Entities.Point).StartPoint);
                    }
                    else if (item is Circle)
                    {
                        lstPoints.Add((item as Circle).Center);
                    }
                    else if (item is CompositeCurve)
                    {
                        CompositeCurve curve = item as CompositeCurve;
                        // Closed clockwise curves are reversed before SortAndOrient, so closed
                        // contours run counterclockwise.
                        if (curve.IsClosed && Utility.IsOrientedClockwise(curve.Vertices))
                            curve.Reverse();
                        curve.SortAndOrient();
                        // Adds the start point, then for each segment its arc center if any and
                        // its end point. A closed square gives the start plus four ends; the last
                        // end equals the start and is removed below.
                        lstPoints.Add(curve.CurveList[0].StartPoint);
                        long cmptgeo = 1;

                        foreach (ICurve curvent in curve.CurveList)
                        {
                            Entity ent = curvent as Entity;
                            cmptgeo++;
                            if (ent is Arc)
                            {
                                lstPoints.Add((ent as Arc).Center);
                            }
                            lstPoints.Add((ent as ICurve).EndPoint);
                        }
                        if (curve.IsClosed)
                        {
                            lstPoints.RemoveAt(lstPoints.Count - 1);
                        }
                    }
                }

                /////////////////////////////
                long intPnt = 0;            //  Liste des points
                // Points are numbered from 1, so lstPoints[i] carries number i + 1; the arc
                // direction test relies on this.
                foreach (Point3D p in lstPoints)
                {
                    intPnt++;
                    sw.WriteLine("P");
                    sw.WriteLine(intPnt.ToString());
                    sw.WriteLine(GeoDblFormat(p.X + dblOffsetX) + " " + GeoDblFormat(p.Y + dblOffsetY) + " 0.00000000");
                    sw.WriteLine("|~");
                }
                sw.WriteLine("##~~");

                // intX walks the point numbers in table order and is shared by blocks 32 and 331
                // up to the end of the file.
                int intX = 0;
                if (boolPoint)
                {
                    sw.WriteLine("#~32");           // Loop for mark
                }
                ////////////////////////////
                /// POINT POUR PIERCING ET TAPPING
                foreach (Entity item in lstCenters)
                {
                    // One number per center, matching the single table entry each center added.
                    if (item is Circle || item is devDept.Eyeshot.Entities.Point)
                    {
                        sw.WriteLine("PKT");
                        sw.WriteLine("5 2");
                        intX++;
                        sw.WriteLine(intX.ToString());
                        sw.WriteLine("|~");
                    }
                }
                foreach (Entity item in lstTexts)
                {
                    if (item is Text)
                    {
                        intX++;
                        sw.WriteLine("TXT");
                        if (ColorEqual(coulMarking, item.Color))
                        { sw.WriteLine("3 1"); }
                        else
                        { sw.WriteLine("1 1"); }
                        Text t = item as Text;
                        // Angle of the text's X axis, converted from radians to degrees.
                        double angle = t.Plane.AxisX.AngleInXY * 180 / Math.PI;
                        sw.WriteLine(intX.ToString());
                        // Height is divided by 0.85, so a height of 8.5 is written as 10.
                        sw.WriteLine(GeoDblFormat(t.Height / 0.85) + " 1.000000000 0.000000000");
                        sw.WriteLine("1.000000000 " + GeoDblFormat(angle));
                        sw.WriteLine("9 1 1");
                        sw.WriteLine(t.TextString);
                        sw.WriteLine("|~");
                    }
                }
                if (boolPoint)
                    sw.WriteLine("##~~");

                //////////////////////////// Sert a remplir le bon type
                bool boolCircle = true;
                long intGeo = 0;

                bool boolBend = false;
                bool boolOpen = false;

                foreach (Entity item in lstGeometry)     //Loops sur le geo
                {
                    // intGeo numbers the geometry items from 1 in list order, separately from the
                    // point numbers.
                    intGeo++;
                    boolOpen = false;

                    if (ColorEqual(coulOpen, item.Color))
                    {
                        boolOpen = true;
                        sw.WriteLine("#~33");
                    }
                    else if (ColorEqual(coulMarking, item.Color))
                    {
                        sw.WriteLine("#~33");
                    }
                    else if (ColorEqual(coulBending, item.Color))
                    {
                        // Bending items get block 371 and skip the 33 header, going straight to
                        // their segments.
                        boolBend = true;
                        sw.WriteLine("#~371");
                    }
                    else
                    {
                        sw.WriteLine("#~33");
                    }

                    if (!boolBend)
                    {
                        sw.WriteLine("");
                        /////////////////////////// Appele d'information
                        if (item is Circle)   //Gestion de Cercle
                        {
                            if (boolCircle && ColorEqual(coulCut1, item.Color))       // Translate Circle
                            {
                                sw.WriteLine(intGeo.ToString() + " 24 0");
                                boolCircle = false;
                            }
                            else
                            {
                                sw.WriteLine(intGeo.ToString() + " 24 1");
                            }
                        }
                        else if (item is CompositeCurve)
                        {
                            if (boolCircle && ColorEqual(coulCut1, item.Color) && ((item as CompositeCurve).IsClosed))       // Translate Circle
                            {
                                sw.WriteLine(intGeo.ToString() + " 24 0");
                                boolCircle = false;
                            }
                            else if ((item as CompositeCurve).IsClosed)
                            {
                                sw.WriteLine(intGeo.ToString() + " 24 1");
                            }
                            else
                            {
                                // An open composite curve is written as type 25 and treated as
                                // open for the normal and area lines, even when its color is not
                                // the open color.
                                sw.WriteLine(intGeo.ToString() + " 25 1");
                                boolOpen = true;
                            }
                        }
                        /////////////////////////// Numérotation des coupes
                        sw.WriteLine("0");
                        // Open items get a zero normal and zero area; closed ones get a +Z normal.
                        if (boolOpen)
                        {
                            sw.WriteLine("0.00000000 0.00000000 0.00000000");
                        }
                        else
                        {
                            sw.WriteLine("0.00000000 0.00000000 1.00000000");
                        }
                        sw.WriteLine(GeoDblFormat(item.BoxMin.X + dblOffsetX) + " " + GeoDblFormat(item.BoxMin.Y + dblOffsetY) + " 0.00000000");
                        sw.WriteLine(GeoDblFormat(item.BoxMax.X + dblOffsetX) + " " + GeoDblFormat(item.BoxMax.Y + dblOffsetY) + " 0.00000000");
                        sw.WriteLine(GeoDblFormat((item.BoxMin.X + item.BoxMax.X) / 2 + dblOffsetX) + " " + GeoDblFormat((item.BoxMin.Y + item.BoxMax.Y) / 2 + dblOffsetY) + " 0.00000000");
                        if (!boolOpen)
                        {
                            // A circle's area is πr², so radius 10 gives 314.15926536; composite
                            // curves use Computations.EnclosedSurface.
                            if (item is Circle)
                                sw.WriteLine(GeoDblFormat(((item as Circle).Radius) * ((item as Circle).Radius) * Math.PI));
                            else if (item is CompositeCurve)
                                sw.WriteLine(GeoDblFormat(Computations.EnclosedSurface(item)));
                        }
                        else
                        {
                            sw.WriteLine("0.00000000");
                        }

                        sw.WriteLine("0");
                        sw.WriteLine("##~~");

                        sw.WriteLine("#~331");
                    }
                    /////////////////////////// Tracer les formes
                    if (item is Circle)   //Gestion de Cercle
                    {
                        sw.WriteLine("CIR");       // Table 331 - CIR declaration du
                        if (ColorEqual(coulMarking, item.Color))
                        { sw.WriteLine("3 0"); }
                        else
                        { sw.WriteLine("1 0"); }

                        // After this increment, intX is the circle's center number from the table.
                        intX++;
                        sw.WriteLine(intX.ToString());
                        sw.WriteLine(GeoDblFormat((item as Circle).Radius));
                        sw.WriteLine("|~");
                    }
                    else if (item is CompositeCurve)
                    {
                        long cmptgeo = 0;       //Numéro d'entité

                        intX++;
                        // Holds the curve's start point number, so the last segment of a closed
                        // curve points back to it instead of to the removed end point.
                        long _savgeocnt = intX;

                        foreach (ICurve curvent in (item as CompositeCurve).CurveList)
                        {
                            Entity ent = curvent as Entity;
                            cmptgeo++;
                            if (ent is Line)
                            {
                                sw.WriteLine("LIN");
                                if (ColorEqual(coulBending, item.Color))
                                {
                                    // Bending segments write "4 1" when the item has any line type
                                    // name and "4 0" when it is null.
                                    if (item.LineTypeName != null)
                                    {
                                        sw.WriteLine("4 1");
                                    }
                                    else
                                    {
                                        sw.WriteLine("4 0");
                                    }
                                }
                                else if (ColorEqual(coulMarking, item.Color))
                                { sw.WriteLine("3 0"); }
                                else
                                { sw.WriteLine("1 0"); }

                                // A closed four-line curve starting at point s writes s s+1, s+1
                                // s+2, s+2 s+3, then s+3 s. intX ends at s+3, so the next item's
                                // increment lands on the following table entry.
                                if (cmptgeo == ((item as CompositeCurve).CurveList.Count) && (item as CompositeCurve).IsClosed)
                                { sw.WriteLine(intX.ToString() + " " + _savgeocnt.ToString()); }
                                else
                                { sw.WriteLine(intX.ToString() + " " + (intX + 1).ToString()); intX++; }

                                sw.WriteLine("|~");
                            }
                            else if (ent is Arc)
                            {
                                sw.WriteLine("ARC");       // Table 331 - ARC (arc)
                                if (ColorEqual(coulMarking, item.Color))
                                { sw.WriteLine("3 0"); }
                                else
                                { sw.WriteLine("1 0"); }
                                if (cmptgeo == ((item as CompositeCurve).CurveList.Count) && (item as CompositeCurve).IsClosed)
                                {
                                    // Writes center, start and end numbers. The center is intX + 1
                                    // because the table lists each arc center before its end. A
                                    // closing arc ends at _savgeocnt and advances intX by one
                                    // only.
                                    sw.WriteLine(((intX + 1).ToString() + " " + intX.ToString() + " " + _savgeocnt.ToString()));
                                    // lstPoints[intX - 1] is the point numbered intX, the current
                                    // start. 1 means the arc's own start matches it; -1 means the
                                    // arc runs the other way along the chain.
                                    if (((((Arc)(ent as Arc)).StartPoint).DistanceTo(lstPoints[intX - 1])) < Tolerance.ClosurePrecision)
                                    {
                                        sw.WriteLine("1");
                                    }
                                    else
                                    {
                                        sw.WriteLine("-1");
                                    }
                                    intX++;
                                }
                                else
                                {
                                    sw.WriteLine(((intX + 1).ToString() + " " + intX.ToString() + " " + (intX + 2).ToString()));
                                    if (((((Arc)(ent as Arc)).StartPoint).DistanceTo(lstPoints[intX - 1])) < Tolerance.ClosurePrecision)
                                    {
                                        sw.WriteLine("1");
                                    }
                                    else
                                    {
                                        sw.WriteLine("-1");
                                    }
                                    // Steps past the center to the end point, which the next
                                    // segment starts from.
                                    intX = intX + 2;
                                }
                                sw.WriteLine("|~");
                            }
                        }
                        sw.WriteLine("##~~");

                        sw.WriteLine("#~KONT_END");

                        // Clears the bending flag so the next item gets its own header choice.
                        boolBend = false;

                    }
                }
                sw.WriteLine("#~END");
                sw.WriteLine("#~EOF");
            }

            return true;
        }

        /// <summary>
        /// Returns a material string from a pattern in the comment when it matches, otherwise the
        /// code plus the thickness.
        /// </summary>
        private string MaterialTypeGeoFormat(string Code, string Comment, string strThickness)
        {
            string result = "";
            // The pattern is: anything, "$G" then PREFIX, optionally "$T" then SUFFIX, optionally
            // "$W" then MAT, then a required "$." and LAST. The optional parts are added only when
            // the comment contains those markers.
            string patFIRST = @"(?<FIRST>.*)";
            string patPREFIX = "\\$G" + @"(?<PREFIX>.*)";
            string patSUFFIX = @"(?:\" + "$" + "T)" + @"(?<SUFFIX>.*)";
            string patLAST = @"\" + "$" + @"\.(?<LAST>.*)";
            string patMAT = @"\" + "$" + "W" + @"(?<MAT>.*)";

            string pat = patFIRST + patPREFIX;
            // These Contains checks are case-sensitive and test only $T and $t, while the regex
            // itself ignores case.
            if (Comment.Contains("$T") || Comment.Contains("$t"))
                pat += patSUFFIX;
            if (Comment.Contains("$W") || Comment.Contains("$w"))
                pat += patMAT;
            pat += patLAST;

            Regex r = new Regex(pat, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Match m = r.Match(Comment);

            // The comment "abc$GS355$T-X$.end" with thickness "50" gives PREFIX "S355" and SUFFIX
            // "-X", so the result is "S355-50-X". Without $T, "x$GS235$." gives "S235-50".
            if (m.Success)
            {
                string PREFIX = "";
                string SUFFIX = "";
                PREFIX = m.Groups["PREFIX"].Value;
                SUFFIX = m.Groups["SUFFIX"].Value;

                if (Comment.Contains("$T") || Comment.Contains("$t"))
                {
                    result = PREFIX + '-' + strThickness + SUFFIX;
                }
                else
                {
                    result = PREFIX + '-' + strThickness;
                }
            }
            else
            {
                // With no "$G…$." match, the code and thickness are joined: "S235JR" and "50" give
                // "S235JR-50".
                result = Code + '-' + strThickness;
            }
            return result;
        }

        #endregion
    }
}
