// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Teigha.TD;
using Point = devDept.Eyeshot.Entities.Point;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// Reads an ASCII DXF drawing through the Teigha database: the layer, line type and text style
    /// tables, the block definitions and the model space entities (LINE, ARC, CIRCLE, LWPOLYLINE,
    /// POLYLINE, TEXT, MTEXT, INSERT and DIMENSION). A DWG file, or anything that is not ASCII DXF,
    /// is not read: Entities stays null and the work result is false.
    /// </summary>
    public class ReadAutodesk : ReadFileAsyncWithDrawings
    {
        private readonly bool _readXData;

        /// <summary>
        /// The password and fixErrors arguments are ignored in this stub, here and in the stream
        /// constructor, whereas the library uses them to open password-protected drawings and to
        /// repair damaged ones.
        /// </summary>
        public ReadAutodesk(string fileName, string password = null, bool fixErrors = false, bool readXData = false)
            : base(fileName)
        {
            _readXData = readXData;
        }

        public ReadAutodesk(Stream stream, string password = null, bool fixErrors = false, bool readXData = false)
            : base(stream)
        {
            _readXData = readXData;
        }

        /// <summary>
        /// Of these options only SkipLayouts and ExplodeDimensions change what this stub reads;
        /// Simplify, SkipExternalReferences, SkipOleObjects and SkipProxies are stored but never
        /// read, whereas the library acts on each of them.
        /// </summary>
        public bool Simplify { get; set; }
        public bool ExplodeDimensions { get; set; }
        public bool SkipLayouts { get; set; } = true;
        public bool SkipExternalReferences { get; set; }
        public bool SkipOleObjects { get; set; }
        public bool SkipProxies { get; set; }

        /// <summary>The DXF object types met in the file that could not be turned into entities.</summary>
        public string[] FailedToLoad { get; private set; }

        private List<string> _failed;

        /// <summary>Releases what the DWG library holds for the application; the stand-in holds nothing.</summary>
        public static void OnApplicationExit(object sender, EventArgs e)
        {
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            string path = FileName;
            string tmp = null;
            try
            {
                if (path == null && Stream != null)
                {
                    tmp = Path.GetTempFileName();
                    using (FileStream fs = File.Create(tmp))
                    {
                        Stream.CopyTo(fs);
                    }
                    path = tmp;
                }

                OdDbDatabase db;
                try
                {
                    db = new ExHostAppServices().readFile(path);
                }
                catch (Teigha.TD.OdError)
                {
                    if (doWorkEventArgs != null) doWorkEventArgs.Result = false;
                    return;
                }

                _failed = new List<string>();
                ReadHeader(db);
                ReadTables(db);

                OdDbBlockTable table = (OdDbBlockTable)db.getBlockTableId().safeOpenObject(OpenMode.kForRead);

                // Every block is imported first (anonymous ones without their leading '*'), so that
                // ReadEntity finds any block an entity refers to; then their entities are read.
                ReadEntityData data = new ReadEntityData(new BlockExKeyedCollection());
                List<KeyValuePair<BlockEx, OdDbBlockTableRecord>> toRead = new List<KeyValuePair<BlockEx, OdDbBlockTableRecord>>();
                foreach (OdDbBlockTableRecord record in table.Records)
                {
                    string name = record.getName();
                    if (record == table.ModelSpace || name == null) continue;
                    // Drawings of release 12 name the layout blocks $MODEL_SPACE and $PAPER_SPACE.
                    if (name.StartsWith("$Model_Space", StringComparison.OrdinalIgnoreCase)) continue;
                    if (SkipLayouts && (name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase) || name.StartsWith("$Paper_Space", StringComparison.OrdinalIgnoreCase))) continue;

                    OdDbEntity begin = OdDbEntity.Create(db, record.Begin);
                    BlockEx block = new BlockEx(BlockName(name), new Point3D(begin.GetDouble(10), begin.GetDouble(20), begin.GetDouble(30)));
                    block.Units = Units;
                    block.BlockSource = FileName;
                    block.Description = begin.GetString(4);
                    if (data.importedBlocks.Contains(block.Name)) continue;
                    data.importedBlocks.Add(block);
                    toRead.Add(new KeyValuePair<BlockEx, OdDbBlockTableRecord>(block, record));
                }
                foreach (KeyValuePair<BlockEx, OdDbBlockTableRecord> item in toRead)
                {
                    foreach (OdDbEntity ent in item.Value.Entities)
                    {
                        foreach (Entity e in ReadEntity(ent, data)) item.Key.Entities.Add(e);
                    }
                    item.Key.IsResolved = true;
                }

                List<Entity> entities = new List<Entity>();
                foreach (OdDbEntity ent in table.ModelSpace.Entities)
                {
                    entities.AddRange(ReadEntity(ent, data));
                }
                Entities = entities.ToArray();
                Blocks = new BlockKeyedCollection(data.importedBlocks);
                FailedToLoad = _failed.Distinct().ToArray();
                if (doWorkEventArgs != null) doWorkEventArgs.Result = true;
            }
            finally
            {
                CloseStream();
                if (tmp != null) File.Delete(tmp);
            }
        }

        private void ReadHeader(OdDbDatabase db)
        {
            DxfSection header = db.Section("HEADER");
            if (header == null) return;
            for (int i = 0; i + 1 < header.Head.Count; i++)
            {
                if (header.Head[i].Code == 9 && header.Head[i].Value == "$INSUNITS")
                {
                    // In this stub, INSUNITS codes other than 0, 1, 2, 5 and 6 all give
                    // Millimeters, so files in miles, kilometres, millimetres or the other DXF
                    // units end up as Millimeters, whereas the library keeps the unit the file
                    // names.
                    switch ((int)DxfText.ToDouble(header.Head[i + 1].Value))
                    {
                        case 0: Units = linearUnitsType.Unitless; break;
                        case 1: Units = linearUnitsType.Inches; break;
                        case 2: Units = linearUnitsType.Feet; break;
                        case 5: Units = linearUnitsType.Centimeters; break;
                        case 6: Units = linearUnitsType.Meters; break;
                        default: Units = linearUnitsType.Millimeters; break;
                    }
                }
            }
        }

        private void ReadTables(OdDbDatabase db)
        {
            Layers = new LayerKeyedCollection();
            LineTypes = new LineTypeKeyedCollection();
            TextStyles = new TextStyleKeyedCollection();

            DxfSection tables = db.Section("TABLES");
            if (tables == null) return;
            foreach (List<DxfPair> item in tables.Items)
            {
                OdDbEntity rec = OdDbEntity.Create(db, item);
                string name = rec.GetString(2);
                if (string.IsNullOrEmpty(name)) continue;
                switch (item[0].Value)
                {
                    case "LAYER":
                        {
                            int aci = (int)rec.GetDouble(62, 7);
                            Layer layer = new Layer(name, AciPalette.ToColor(aci));
                            layer.Visible = aci >= 0;
                            string lt = rec.GetString(6);
                            if (lt != null && !string.Equals(lt, "Continuous", StringComparison.OrdinalIgnoreCase)) layer.LineTypeName = lt;
                            if (!Layers.Contains(name)) Layers.Add(layer);
                            break;
                        }
                    case "LTYPE":
                        {
                            if (IsStandardLineType(name)) break;
                            List<float> pattern = item.Where(p => p.Code == 49).Select(p => (float)DxfText.ToDouble(p.Value)).ToList();
                            if (pattern.Count == 0) break;
                            if (!LineTypes.Contains(name)) LineTypes.Add(new LineType(name, pattern.ToArray()));
                            break;
                        }
                    case "STYLE":
                        {
                            string font = rec.GetString(3);
                            if (string.IsNullOrEmpty(font)) font = "Arial";
                            font = Path.GetFileNameWithoutExtension(font);
                            if (!TextStyles.Contains(name)) TextStyles.Add(new TextStyle(name, font, FontStyle.Regular));
                            break;
                        }
                }
            }
        }

        /// <summary>Block names are kept without the '*' of anonymous blocks.</summary>
        private static string BlockName(string name)
        {
            return name == null ? null : name.TrimStart('*');
        }

        internal static bool IsStandardLineType(string name)
        {
            return string.Equals(name, "Continuous", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "ByLayer", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "ByBlock", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Turns one DXF entity into the entities it stands for; unknown types give none.</summary>
        protected virtual IEnumerable<Entity> ReadEntity(OdDbEntity acadEnt, ReadEntityData data)
        {
            Entity result = null;
            switch (acadEnt.DxfType)
            {
                case "LINE":
                    result = new Line(Pt(acadEnt, 10), Pt(acadEnt, 11));
                    break;
                case "POINT":
                    result = new Point(Pt(acadEnt, 10));
                    break;
                case "CIRCLE":
                    result = new Circle(Ocs(acadEnt, Pt(acadEnt, 10)), acadEnt.GetDouble(40));
                    break;
                case "ARC":
                    result = ReadArc(acadEnt);
                    break;
                case "LWPOLYLINE":
                    result = ReadPolyline(acadEnt, true);
                    break;
                case "POLYLINE":
                    result = ReadPolyline(acadEnt, false);
                    break;
                case "TEXT":
                    result = ReadText(acadEnt);
                    break;
                case "MTEXT":
                    result = ReadMText(acadEnt);
                    break;
                case "INSERT":
                    // This stub reads no attribute values that follow an INSERT, and it reads no
                    // row or column counts, whereas the library fills the reference's attributes
                    // from the file.
                    result = new BlockReference(acadEnt.GetDouble(10), acadEnt.GetDouble(20), acadEnt.GetDouble(30), BlockName(acadEnt.GetString(2)),
                        acadEnt.GetDouble(41, 1), acadEnt.GetDouble(42, 1), acadEnt.GetDouble(43, 1), acadEnt.GetDouble(50) * Math.PI / 180.0);
                    break;
                case "DIMENSION":
                    result = ReadDimension(acadEnt);
                    break;
                // ELLIPSE, SPLINE, HATCH, SOLID, 3DFACE and the other types the library turns into
                // entities give nothing in this stub; their names only go to FailedToLoad.
                default:
                    if (_failed != null && acadEnt.DxfType != null) _failed.Add(acadEnt.DxfType);
                    break;
            }

            if (result == null) return new Entity[0];
            ReadAttributes(acadEnt, result);
            return new[] { result };
        }

        private static Point3D Pt(OdDbEntity e, int code)
        {
            return new Point3D(e.GetDouble(code), e.GetDouble(code + 10), e.GetDouble(code + 20));
        }

        /// <summary>Entities drawn with the extrusion (0,0,-1) have their object X axis mirrored.</summary>
        private static bool Mirrored(OdDbEntity e)
        {
            // Only the Z of the extrusion direction (code 230) is read, so this stub handles just
            // (0,0,1) and (0,0,-1), whereas the library applies the full object coordinate system
            // for any extrusion.
            return e.GetDouble(230, 1) < 0;
        }

        private static Point3D Ocs(OdDbEntity e, Point3D p)
        {
            return Mirrored(e) ? new Point3D(-p.X, p.Y, -p.Z) : p;
        }

        private static Entity ReadArc(OdDbEntity e)
        {
            double start = e.GetDouble(50) * Math.PI / 180.0;
            double end = e.GetDouble(51) * Math.PI / 180.0;
            if (Mirrored(e))
            {
                double s = Math.PI - end;
                end = Math.PI - start;
                start = s;
            }
            while (end <= start) end += 2 * Math.PI;
            return new Arc(Ocs(e, Pt(e, 10)), e.GetDouble(40), start, end);
        }

        private static Entity ReadPolyline(OdDbEntity e, bool light)
        {
            List<Point3D> points = new List<Point3D>();
            List<double> bulges = new List<double>();
            bool closed = ((int)e.GetDouble(70) & 1) == 1;
            double elevation = light ? e.GetDouble(38) : e.GetDouble(30);

            if (light)
            {
                for (int i = 0; i < e.Pairs.Count; i++)
                {
                    DxfPair p = e.Pairs[i];
                    if (p.Code == 1001) break;
                    if (p.Code == 10)
                    {
                        points.Add(new Point3D(DxfText.ToDouble(p.Value), 0, elevation));
                        bulges.Add(0);
                    }
                    else if (p.Code == 20 && points.Count > 0) points[points.Count - 1].Y = DxfText.ToDouble(p.Value);
                    else if (p.Code == 42 && bulges.Count > 0) bulges[bulges.Count - 1] = DxfText.ToDouble(p.Value);
                }
            }
            else
            {
                // The VERTEX records follow the POLYLINE head in the same entity.
                bool inVertex = false;
                foreach (DxfPair p in e.Pairs)
                {
                    if (p.Code == 0)
                    {
                        inVertex = p.Value == "VERTEX";
                        if (inVertex)
                        {
                            points.Add(new Point3D(0, 0, elevation));
                            bulges.Add(0);
                        }
                        continue;
                    }
                    if (!inVertex) continue;
                    if (p.Code == 10) points[points.Count - 1].X = DxfText.ToDouble(p.Value);
                    else if (p.Code == 20) points[points.Count - 1].Y = DxfText.ToDouble(p.Value);
                    else if (p.Code == 30) points[points.Count - 1].Z = DxfText.ToDouble(p.Value);
                    else if (p.Code == 42) bulges[bulges.Count - 1] = DxfText.ToDouble(p.Value);
                }
            }

            if (points.Count < 2) return null;
            if (Mirrored(e))
            {
                for (int i = 0; i < points.Count; i++) points[i] = Ocs(e, points[i]);
                for (int i = 0; i < bulges.Count; i++) bulges[i] = -bulges[i];
            }

            int segments = closed ? points.Count : points.Count - 1;
            if (bulges.All(b => b == 0))
            {
                List<Point3D> path = new List<Point3D>(points);
                if (closed) path.Add((Point3D)points[0].Clone());
                return new LinearPath(path.ToArray());
            }

            List<ICurve> curves = new List<ICurve>();
            for (int i = 0; i < segments; i++)
            {
                Point3D a = points[i];
                Point3D b = points[(i + 1) % points.Count];
                if (a.DistanceTo(b) < 1e-12) continue;
                curves.Add(bulges[i] == 0 ? (ICurve)new Line(a, b) : BulgeArc(a, b, bulges[i]));
            }
            return new CompositeCurve(curves);
        }

        /// <summary>The arc from a to b whose bulge is the tangent of a quarter of its sweep (negative: clockwise).</summary>
        internal static Arc BulgeArc(Point3D a, Point3D b, double bulge)
        {
            double sweep = 4 * Math.Atan(Math.Abs(bulge));
            double chord = a.DistanceTo(b);
            double radius = chord / (2 * Math.Sin(sweep / 2));
            double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2;
            double dx = (b.X - a.X) / chord, dy = (b.Y - a.Y) / chord;
            double h = radius * Math.Cos(sweep / 2);
            // The centre lies to the left of a->b for a counter-clockwise arc.
            double side = bulge > 0 ? 1 : -1;
            Point3D center = new Point3D(mx - side * dy * h, my + side * dx * h, a.Z);
            Point3D from = bulge > 0 ? a : b;
            double start = Math.Atan2(from.Y - center.Y, from.X - center.X);
            return new Arc(center, radius, start, start + sweep);
        }

        private static Text.alignmentType TextAlignment(int h, int v)
        {
            switch (v)
            {
                case 3:
                    return h == 1 || h == 4 ? Text.alignmentType.TopCenter : h == 2 ? Text.alignmentType.TopRight : Text.alignmentType.TopLeft;
                case 2:
                    return h == 1 || h == 4 ? Text.alignmentType.MiddleCenter : h == 2 ? Text.alignmentType.MiddleRight : Text.alignmentType.MiddleLeft;
                case 1:
                    return h == 1 || h == 4 ? Text.alignmentType.BottomCenter : h == 2 ? Text.alignmentType.BottomRight : Text.alignmentType.BottomLeft;
                default:
                    if (h == 4) return Text.alignmentType.MiddleCenter;
                    return h == 1 ? Text.alignmentType.BaselineCenter : h == 2 ? Text.alignmentType.BaselineRight : Text.alignmentType.BaselineLeft;
            }
        }

        private static Entity ReadText(OdDbEntity e)
        {
            int h = (int)e.GetDouble(72);
            int v = (int)e.GetDouble(73);
            Point3D at = (h == 0 && v == 0) || e.GetString(11) == null ? Pt(e, 10) : Pt(e, 11);
            Text text = new Text(Point3D.Origin, e.GetString(1) ?? "", e.GetDouble(40, 2.5), TextAlignment(h, v), e.GetString(7) ?? "Standard");
            double rotation = e.GetDouble(50) * Math.PI / 180.0;
            if (rotation != 0) text.Rotate(rotation, Vector3D.AxisZ);
            text.Translate(at.X, at.Y, at.Z);
            return text;
        }

        private static Entity ReadMText(OdDbEntity e)
        {
            string s = string.Concat(e.Pairs.TakeWhile(p => p.Code != 1001).Where(p => p.Code == 3).Select(p => p.Value)) + (e.GetString(1) ?? "");
            s = s.Replace("\\P", "\n");
            Text.alignmentType[] attach =
            {
                Text.alignmentType.TopLeft, Text.alignmentType.TopCenter, Text.alignmentType.TopRight,
                Text.alignmentType.MiddleLeft, Text.alignmentType.MiddleCenter, Text.alignmentType.MiddleRight,
                Text.alignmentType.BottomLeft, Text.alignmentType.BottomCenter, Text.alignmentType.BottomRight
            };
            int a = (int)e.GetDouble(71, 1);
            if (a < 1 || a > 9) a = 1;
            Point3D at = Pt(e, 10);
            double height = e.GetDouble(40, 2.5);
            MultilineText text = new MultilineText(Plane.XY, Point3D.Origin, s, e.GetDouble(41), height, height * 5.0 / 3.0 * e.GetDouble(44, 1), attach[a - 1]);
            text.StyleName = e.GetString(7) ?? "Standard";
            double rotation = e.GetString(11) != null ? Math.Atan2(e.GetDouble(21), e.GetDouble(11)) : e.GetDouble(50) * Math.PI / 180.0;
            if (rotation != 0) text.Rotate(rotation, Vector3D.AxisZ);
            text.Translate(at.X, at.Y, at.Z);
            return text;
        }

        private Entity ReadDimension(OdDbEntity e)
        {
            string blockName = BlockName(e.GetString(2));
            int kind = (int)e.GetDouble(70) & 7;
            if (ExplodeDimensions || kind == 2 || kind == 5 || kind == 6)
            {
                return string.IsNullOrEmpty(blockName) ? null : new BlockReference(0, 0, 0, blockName, 0);
            }

            Dimension dim;
            // Every dimension gets this fixed text height in the stub; the drawing's dimension
            // style is kept only by name, whereas the library takes the text size from that style.
            const double textHeight = 2.5;
            switch (kind)
            {
                case 3:
                    {
                        Point3D far = Pt(e, 10), near = Pt(e, 15);
                        Point3D center = new Point3D((far.X + near.X) / 2, (far.Y + near.Y) / 2, (far.Z + near.Z) / 2);
                        dim = new DiametricDim(new Circle(center, far.DistanceTo(near) / 2), Pt(e, 11), textHeight);
                        break;
                    }
                case 4:
                    {
                        Point3D center = Pt(e, 10), onCircle = Pt(e, 15);
                        dim = new RadialDim(new Circle(center, center.DistanceTo(onCircle)), Pt(e, 11), textHeight);
                        break;
                    }
                default:
                    {
                        Point3D ext1 = Pt(e, 13), ext2 = Pt(e, 14);
                        double angle = kind == 1 ? Math.Atan2(ext2.Y - ext1.Y, ext2.X - ext1.X) : e.GetDouble(50) * Math.PI / 180.0;
                        Vector3D axisX = new Vector3D(Math.Cos(angle), Math.Sin(angle), 0);
                        Vector3D axisY = new Vector3D(-Math.Sin(angle), Math.Cos(angle), 0);
                        dim = new LinearDim(new Plane(Point3D.Origin, axisX, axisY), ext1, ext2, Pt(e, 10), textHeight);
                        break;
                    }
            }

            string text = e.GetString(1);
            if (!string.IsNullOrEmpty(text) && text != "<>") dim.TextOverride = text;
            dim.DimStyle = e.GetString(3);
            // In this stub, readXData only affects dimensions; extended data of every other entity
            // type is dropped, whereas the library reads it for any entity when asked.
            if (_readXData)
            {
                List<KeyValuePair<short, object>> xdata = new List<KeyValuePair<short, object>>();
                bool inXData = false;
                foreach (DxfPair p in e.Pairs)
                {
                    if (p.Code == 1001) inXData = true;
                    if (inXData) xdata.Add(new KeyValuePair<short, object>((short)p.Code, p.Value));
                }
                if (xdata.Count > 0) dim.AutodeskProperties = new AutodeskMiscProperties(xdata);
            }
            return dim;
        }

        private static void ReadAttributes(OdDbEntity e, Entity entity)
        {
            entity.LayerName = e.GetString(8) ?? "0";

            string tc = e.GetString(420);
            string ci = e.GetString(62);
            if (tc != null)
            {
                int rgb = (int)DxfText.ToDouble(tc);
                entity.ColorMethod = colorMethodType.byEntity;
                entity.Color = Color.FromArgb((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
            }
            else if (ci != null)
            {
                int aci = (int)DxfText.ToDouble(ci);
                if (aci == 0)
                {
                    entity.ColorMethod = colorMethodType.byParent;
                }
                else if (aci > 0 && aci < 256)
                {
                    entity.ColorMethod = colorMethodType.byEntity;
                    entity.Color = AciPalette.ToColor(aci);
                }
            }

            string lt = e.GetString(6);
            if (lt != null)
            {
                if (string.Equals(lt, "ByBlock", StringComparison.OrdinalIgnoreCase))
                {
                    entity.LineTypeMethod = colorMethodType.byParent;
                }
                else if (!string.Equals(lt, "ByLayer", StringComparison.OrdinalIgnoreCase))
                {
                    entity.LineTypeMethod = colorMethodType.byEntity;
                    if (!string.Equals(lt, "Continuous", StringComparison.OrdinalIgnoreCase)) entity.LineTypeName = lt;
                }
            }

            string lw = e.GetString(370);
            if (lw != null)
            {
                int w = (int)DxfText.ToDouble(lw);
                if (w >= 0)
                {
                    entity.LineWeightMethod = colorMethodType.byEntity;
                    entity.LineWeight = w / 25f;
                }
            }
        }
    }
}
