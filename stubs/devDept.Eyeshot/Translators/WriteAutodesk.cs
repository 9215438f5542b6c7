// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = devDept.Eyeshot.Entities.Point;
using Region = devDept.Eyeshot.Entities.Region;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// Writes entities, layers, line types, text styles and blocks as an ASCII DXF file (AutoCAD
    /// 2000 layout): LINE, ARC, CIRCLE, LWPOLYLINE, TEXT, MTEXT, INSERT, and DIMENSION with the
    /// anonymous block that draws it. Curves without a DXF counterpart go out as polylines. A DWG
    /// target is refused with a NotSupportedException.
    /// </summary>
    public class WriteAutodesk : WriteFileAsync
    {
        public enum versionType
        {
            DXF2000,
            DXF2010
        }

        private readonly WriteAutodeskParams _params;

        public WriteAutodesk(WriteAutodeskParams writeParams, string fileName) : base(writeParams, fileName)
        {
            _params = writeParams;
        }

        public WriteAutodesk(WriteAutodeskParams writeParams, Stream stream) : base(writeParams, stream)
        {
            _params = writeParams;
        }

        /// <summary>Orders the entities before they are written; the base keeps the given order.</summary>
        protected virtual IList<Entity> SortEntitiesForWriteAutodesk(IList<Entity> entitiesToSave)
        {
            return entitiesToSave;
        }

        /// <summary>The header's version: release 2010 drawings are UTF-8, release 2000 ones Windows-1252.</summary>
        private string AcadVer
        {
            get { return _params.Version == versionType.DXF2010 ? "AC1024" : "AC1015"; }
        }

        private Encoding DxfEncoding
        {
            get { return Teigha.TD.DxfText.EncodingOf(AcadVer, "ANSI_1252"); }
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // Unlike Eyeshot's own writer, which writes a DWG file when the file name ends in
            // .dwg, this stub throws for such a name and writes only DXF text.
            if (FileName != null && string.Equals(Path.GetExtension(FileName), ".dwg", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("DWG files cannot be written, only DXF: " + FileName);
            }

            IList<Entity> toSave = SortEntitiesForWriteAutodesk(entities);

            if (FileName != null)
            {
                using (StreamWriter w = new StreamWriter(FileName, false, DxfEncoding))
                {
                    new DxfDocumentWriter(this, toSave, w).Write();
                }
            }
            else
            {
                StreamWriter w = new StreamWriter(Stream, DxfEncoding);
                new DxfDocumentWriter(this, toSave, w).Write();
                w.Flush();
            }

            if (doWorkEventArgs != null) doWorkEventArgs.Result = true;
        }

        /// <summary>Lays out one DXF document: header, tables, blocks, entities and objects.</summary>
        private class DxfDocumentWriter
        {
            private readonly WriteAutodesk _owner;
            private readonly IList<Entity> _entities;
            private readonly DxfOut _o;
            private readonly List<Block> _blocks = new List<Block>();
            private readonly Dictionary<Dimension, string> _dimBlocks = new Dictionary<Dimension, string>();
            private readonly Dictionary<string, string> _blockRecordHandles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            private readonly StringWriter _body = new StringWriter(CultureInfo.InvariantCulture);
            private int _anonymous;

            public DxfDocumentWriter(WriteAutodesk owner, IList<Entity> entities, TextWriter w)
            {
                _owner = owner;
                _entities = entities;
                _o = new DxfOut(w);
            }

            private bool AciOnly { get { return _owner._params.AciColors; } }

            public void Write()
            {
                if (_owner.blocks != null) _blocks.AddRange(_owner.blocks);

                // The blocks that draw the dimensions are made first, so the tables list them.
                foreach (Entity e in _entities) MakeDimensionBlocks(e);
                foreach (Block b in _blocks.ToList())
                {
                    foreach (Entity e in b.Entities) MakeDimensionBlocks(e);
                }

                // Handles of the block records are fixed before anything refers to them.
                DxfOut o = _o;
                string blockRecordTable = o.NewHandle();
                _blockRecordHandles["*Model_Space"] = o.NewHandle();
                _blockRecordHandles["*Paper_Space"] = o.NewHandle();
                foreach (Block b in _blocks)
                {
                    if (!_blockRecordHandles.ContainsKey(b.Name)) _blockRecordHandles[b.Name] = o.NewHandle();
                }

                // The tables, blocks and entities are written to buffers first so that the header
                // can carry the final handle seed.
                DxfOut body = new DxfOut(_body);
                WriteBlocksAndEntities(body, o);

                StringWriter tablesText = new StringWriter(CultureInfo.InvariantCulture);
                WriteTables(new DxfOut(tablesText), o, blockRecordTable);

                o.Pair(0, "SECTION");
                o.Pair(2, "HEADER");
                o.Pair(9, "$ACADVER");
                o.Pair(1, _owner.AcadVer);
                o.Pair(9, "$DWGCODEPAGE");
                o.Pair(3, "ANSI_1252");
                o.Pair(9, "$HANDSEED");
                o.Pair(5, o.HandSeed.ToString("X", CultureInfo.InvariantCulture));
                o.Pair(9, "$INSUNITS");
                o.Pair(70, InsUnits(_owner._params.Units));
                o.Pair(9, "$MEASUREMENT");
                o.Pair(70, _owner._params.Units == linearUnitsType.Inches || _owner._params.Units == linearUnitsType.Feet ? 0 : 1);
                o.Pair(0, "ENDSEC");

                o.Raw(tablesText.ToString());
                o.Pair(0, "SECTION");
                o.Pair(2, "BLOCKS");
                _bodyBlocks.Flush();
                o.Raw(_bodyBlocks.ToString());
                o.Pair(0, "ENDSEC");
                o.Pair(0, "SECTION");
                o.Pair(2, "ENTITIES");
                o.Raw(_body.ToString());
                o.Pair(0, "ENDSEC");
                o.Pair(0, "SECTION");
                o.Pair(2, "OBJECTS");
                o.Pair(0, "DICTIONARY");
                o.Pair(5, "C");
                o.Pair(330, "0");
                o.Pair(100, "AcDbDictionary");
                o.Pair(281, 1);
                o.Pair(0, "ENDSEC");
                o.Pair(0, "EOF");
            }

            private readonly StringWriter _bodyBlocks = new StringWriter(CultureInfo.InvariantCulture);

            private void WriteBlocksAndEntities(DxfOut body, DxfOut handles)
            {
                DxfOut blocks = new DxfOut(_bodyBlocks);
                WriteBlock(blocks, handles, "*Model_Space", Point3D.Origin, null, 0);
                WriteBlock(blocks, handles, "*Paper_Space", Point3D.Origin, null, 0);
                foreach (Block b in _blocks)
                {
                    WriteBlock(blocks, handles, b.Name, b.BasePoint ?? Point3D.Origin, b.Entities, b.Name.StartsWith("*") ? 1 : 0);
                }

                string owner = _blockRecordHandles["*Model_Space"];
                foreach (Entity e in _entities)
                {
                    WriteEntity(body, handles, e, owner);
                }
            }

            private void WriteBlock(DxfOut o, DxfOut handles, string name, Point3D basePoint, IEnumerable<Entity> content, int flags)
            {
                string owner = _blockRecordHandles[name];
                o.Pair(0, "BLOCK");
                o.Pair(5, handles.NewHandle());
                o.Pair(330, owner);
                o.Pair(100, "AcDbEntity");
                o.Pair(8, "0");
                o.Pair(100, "AcDbBlockBegin");
                o.Pair(2, name);
                o.Pair(70, flags);
                o.Point(10, basePoint);
                o.Pair(3, name);
                o.Pair(1, "");
                if (content != null)
                {
                    foreach (Entity e in content) WriteEntity(o, handles, e, owner);
                }
                o.Pair(0, "ENDBLK");
                o.Pair(5, handles.NewHandle());
                o.Pair(330, owner);
                o.Pair(100, "AcDbEntity");
                o.Pair(8, "0");
                o.Pair(100, "AcDbBlockEnd");
            }

            private static int InsUnits(linearUnitsType units)
            {
                switch (units)
                {
                    case linearUnitsType.Unitless: return 0;
                    case linearUnitsType.Inches: return 1;
                    case linearUnitsType.Feet: return 2;
                    case linearUnitsType.Centimeters: return 5;
                    case linearUnitsType.Meters: return 6;
                    default: return 4;
                }
            }

            #region Tables

            private void WriteTables(DxfOut o, DxfOut h, string blockRecordTable)
            {
                List<Entity> all = AllEntities().ToList();

                o.Pair(0, "SECTION");
                o.Pair(2, "TABLES");

                // Viewport
                string vportTable = h.NewHandle();
                TableHead(o, "VPORT", vportTable, 1);
                RecordHead(o, "VPORT", 5, h.NewHandle(), vportTable, "AcDbViewportTableRecord", "*Active");
                o.Pair(70, 0);
                o.Pair(0, "ENDTAB");

                // Line types: the three standard ones, those of the model and any one an entity
                // names without a definition (written continuous).
                Dictionary<string, float[]> lineTypes = new Dictionary<string, float[]>(StringComparer.OrdinalIgnoreCase);
                if (_owner.lineTypes != null)
                {
                    foreach (LineType lt in _owner.lineTypes)
                    {
                        if (!ReadAutodesk.IsStandardLineType(lt.Name)) lineTypes[lt.Name] = lt.Pattern;
                    }
                }
                IEnumerable<string> usedLineTypes = all.Select(e => e.LineTypeName);
                if (_owner.layers != null) usedLineTypes = usedLineTypes.Concat(_owner.layers.Select(l => l.LineTypeName));
                foreach (string name in usedLineTypes)
                {
                    if (!string.IsNullOrEmpty(name) && !ReadAutodesk.IsStandardLineType(name) && !lineTypes.ContainsKey(name)) lineTypes[name] = null;
                }
                string ltypeTable = h.NewHandle();
                TableHead(o, "LTYPE", ltypeTable, lineTypes.Count + 3);
                LineTypeEntry(o, h, ltypeTable, "ByBlock", null);
                LineTypeEntry(o, h, ltypeTable, "ByLayer", null);
                LineTypeEntry(o, h, ltypeTable, "Continuous", null);
                foreach (KeyValuePair<string, float[]> lt in lineTypes) LineTypeEntry(o, h, ltypeTable, lt.Key, lt.Value);
                o.Pair(0, "ENDTAB");

                // Layers: "0", those of the model and any one an entity names.
                List<Layer> layers = new List<Layer>();
                if (_owner.layers != null) layers.AddRange(_owner.layers);
                foreach (string name in new[] { "0" }.Concat(all.Select(e => e.LayerName)))
                {
                    if (!string.IsNullOrEmpty(name) && !layers.Any(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        layers.Insert(name == "0" ? 0 : layers.Count, new Layer(name));
                    }
                }
                string layerTable = h.NewHandle();
                TableHead(o, "LAYER", layerTable, layers.Count);
                foreach (Layer l in layers)
                {
                    RecordHead(o, "LAYER", 5, h.NewHandle(), layerTable, "AcDbLayerTableRecord", l.Name);
                    o.Pair(70, 0);
                    int aci = AciPalette.FromColor(l.Color);
                    o.Pair(62, l.Visible ? aci : -aci);
                    if (!AciOnly) o.Pair(420, l.Color.ToArgb() & 0xFFFFFF);
                    o.Pair(6, string.IsNullOrEmpty(l.LineTypeName) ? "Continuous" : l.LineTypeName);
                    o.Pair(370, -3);
                    o.Pair(390, "0");
                }
                o.Pair(0, "ENDTAB");

                // Text styles: "Standard", those of the model and any one a text names.
                List<TextStyle> styles = new List<TextStyle>();
                if (_owner.textStyles != null) styles.AddRange(_owner.textStyles);
                foreach (string name in new[] { "Standard" }.Concat(all.Select(StyleOf)))
                {
                    if (!string.IsNullOrEmpty(name) && !styles.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        styles.Add(new TextStyle(name, "Arial", FontStyle.Regular));
                    }
                }
                string styleTable = h.NewHandle();
                TableHead(o, "STYLE", styleTable, styles.Count);
                foreach (TextStyle s in styles)
                {
                    RecordHead(o, "STYLE", 5, h.NewHandle(), styleTable, "AcDbTextStyleTableRecord", s.Name);
                    o.Pair(70, 0);
                    o.Pair(40, 0.0);
                    o.Pair(41, 1.0);
                    o.Pair(50, 0.0);
                    o.Pair(71, 0);
                    o.Pair(42, 2.5);
                    o.Pair(3, (s.FontFamilyName ?? "Arial") + ".ttf");
                    o.Pair(4, "");
                }
                o.Pair(0, "ENDTAB");

                string viewTable = h.NewHandle();
                TableHead(o, "VIEW", viewTable, 0);
                o.Pair(0, "ENDTAB");
                string ucsTable = h.NewHandle();
                TableHead(o, "UCS", ucsTable, 0);
                o.Pair(0, "ENDTAB");

                // Registered applications: ACAD and every one named in extended data.
                List<string> apps = new List<string> { "ACAD" };
                foreach (Dimension d in all.OfType<Dimension>())
                {
                    if (d.AutodeskProperties == null) continue;
                    foreach (KeyValuePair<short, object> p in d.AutodeskProperties.XData)
                    {
                        string app = Convert.ToString(p.Value, CultureInfo.InvariantCulture);
                        if (p.Key == 1001 && !apps.Contains(app)) apps.Add(app);
                    }
                }
                string appTable = h.NewHandle();
                TableHead(o, "APPID", appTable, apps.Count);
                foreach (string app in apps)
                {
                    RecordHead(o, "APPID", 5, h.NewHandle(), appTable, "AcDbRegAppTableRecord", app);
                    o.Pair(70, 0);
                }
                o.Pair(0, "ENDTAB");

                // Dimension styles: "Standard" and every one a dimension names.
                List<string> dimStyles = new List<string> { "Standard" };
                foreach (Dimension d in all.OfType<Dimension>())
                {
                    if (!string.IsNullOrEmpty(d.DimStyle) && !dimStyles.Contains(d.DimStyle, StringComparer.OrdinalIgnoreCase)) dimStyles.Add(d.DimStyle);
                }
                string dimstyleTable = h.NewHandle();
                TableHead(o, "DIMSTYLE", dimstyleTable, dimStyles.Count);
                o.Pair(100, "AcDbDimStyleTable");
                foreach (string dimStyle in dimStyles)
                {
                    RecordHead(o, "DIMSTYLE", 105, h.NewHandle(), dimstyleTable, "AcDbDimStyleTableRecord", dimStyle);
                    o.Pair(70, 0);
                }
                o.Pair(0, "ENDTAB");

                TableHead(o, "BLOCK_RECORD", blockRecordTable, _blockRecordHandles.Count);
                foreach (KeyValuePair<string, string> br in _blockRecordHandles)
                {
                    RecordHead(o, "BLOCK_RECORD", 5, br.Value, blockRecordTable, "AcDbBlockTableRecord", br.Key);
                }
                o.Pair(0, "ENDTAB");

                o.Pair(0, "ENDSEC");
            }

            /// <summary>The group codes every symbol table record starts with (DIMSTYLE gives its handle under 105).</summary>
            private static void RecordHead(DxfOut o, string type, int handleCode, string handle, string table, string subclass, string name)
            {
                o.Pair(0, type);
                o.Pair(handleCode, handle);
                o.Pair(330, table);
                o.Pair(100, "AcDbSymbolTableRecord");
                o.Pair(100, subclass);
                o.Pair(2, name);
            }

            private static void TableHead(DxfOut o, string name, string handle, int count)
            {
                o.Pair(0, "TABLE");
                o.Pair(2, name);
                o.Pair(5, handle);
                o.Pair(330, "0");
                o.Pair(100, "AcDbSymbolTable");
                o.Pair(70, count);
            }

            private static void LineTypeEntry(DxfOut o, DxfOut h, string table, string name, float[] pattern)
            {
                float[] elements = pattern ?? new float[0];
                RecordHead(o, "LTYPE", 5, h.NewHandle(), table, "AcDbLinetypeTableRecord", name);
                o.Pair(70, 0);
                o.Pair(3, "");
                o.Pair(72, 65);
                o.Pair(73, elements.Length);
                o.Pair(40, (double)elements.Sum(x => Math.Abs(x)));
                foreach (float f in elements)
                {
                    o.Pair(49, (double)f);
                    o.Pair(74, 0);
                }
            }

            private IEnumerable<Entity> AllEntities()
            {
                foreach (Entity e in _entities)
                {
                    foreach (Entity x in Flatten(e)) yield return x;
                }
                foreach (Block b in _blocks)
                {
                    foreach (Entity e in b.Entities)
                    {
                        foreach (Entity x in Flatten(e)) yield return x;
                    }
                }
            }

            private static IEnumerable<Entity> Flatten(Entity e)
            {
                yield return e;
                CompositeCurve cc = e as CompositeCurve;
                if (cc != null)
                {
                    foreach (ICurve c in cc.CurveList)
                    {
                        Entity ce = c as Entity;
                        if (ce != null) yield return ce;
                    }
                }
            }

            private static string StyleOf(Entity e)
            {
                Text t = e as Text;
                return t != null ? t.StyleName : null;
            }

            #endregion

            #region Entities

            private void Head(DxfOut o, DxfOut handles, string type, Entity e, string owner, Entity attributes = null)
            {
                Entity a = attributes ?? e;
                o.Pair(0, type);
                o.Pair(5, handles.NewHandle());
                o.Pair(330, owner);
                o.Pair(100, "AcDbEntity");
                o.Pair(8, string.IsNullOrEmpty(a.LayerName) ? "0" : a.LayerName);
                if (a.LineTypeMethod == colorMethodType.byParent) o.Pair(6, "ByBlock");
                else if (a.LineTypeMethod == colorMethodType.byEntity) o.Pair(6, string.IsNullOrEmpty(a.LineTypeName) ? "Continuous" : a.LineTypeName);
                if (a.ColorMethod == colorMethodType.byParent)
                {
                    o.Pair(62, 0);
                }
                else if (a.ColorMethod == colorMethodType.byEntity)
                {
                    o.Pair(62, AciPalette.FromColor(a.Color));
                    if (!AciOnly) o.Pair(420, a.Color.ToArgb() & 0xFFFFFF);
                }
                if (a.LineWeightMethod == colorMethodType.byEntity && a.LineWeight > 0)
                {
                    o.Pair(370, LineWeightCode(a.LineWeight));
                }
            }

            /// <summary>Line weights are kept in pixels; a pixel counts a quarter millimetre.</summary>
            private static int LineWeightCode(float weight)
            {
                int[] standard = { 0, 5, 9, 13, 15, 18, 20, 25, 30, 35, 40, 50, 53, 60, 70, 80, 90, 100, 106, 120, 140, 158, 200, 211 };
                int wanted = (int)Math.Round(weight * 25);
                return standard.OrderBy(s => Math.Abs(s - wanted)).First();
            }

            private void WriteEntity(DxfOut o, DxfOut handles, Entity e, string owner, Entity attributes = null)
            {
                if (e is Dimension)
                {
                    WriteDimension(o, handles, (Dimension)e, owner);
                }
                else if (e is BlockReference)
                {
                    BlockReference br = (BlockReference)e;
                    Point3D ins = Point3D.Origin;
                    ins.TransformBy(br.Transformation);
                    Vector3D ax = new Vector3D(1, 0, 0), ay = new Vector3D(0, 1, 0), az = new Vector3D(0, 0, 1);
                    Point3D px = new Point3D(1, 0, 0), py = new Point3D(0, 1, 0), pz = new Point3D(0, 0, 1);
                    px.TransformBy(br.Transformation);
                    py.TransformBy(br.Transformation);
                    pz.TransformBy(br.Transformation);
                    double sx = px.DistanceTo(ins), sy = py.DistanceTo(ins), sz = pz.DistanceTo(ins);
                    double rotation = Math.Atan2(px.Y - ins.Y, px.X - ins.X);
                    Head(o, handles, "INSERT", e, owner, attributes);
                    o.Pair(100, "AcDbBlockReference");
                    o.Pair(2, br.BlockName);
                    o.Point(10, ins);
                    if (Math.Abs(sx - 1) > 1e-12) o.Pair(41, sx);
                    if (Math.Abs(sy - 1) > 1e-12) o.Pair(42, sy);
                    if (Math.Abs(sz - 1) > 1e-12) o.Pair(43, sz);
                    if (rotation != 0) o.Pair(50, rotation * 180 / Math.PI);
                }
                else if (e is Point)
                {
                    Head(o, handles, "POINT", e, owner, attributes);
                    o.Pair(100, "AcDbPoint");
                    o.Point(10, ((Point)e).Position);
                }
                else if (e is Line)
                {
                    Line l = (Line)e;
                    Head(o, handles, "LINE", e, owner, attributes);
                    o.Pair(100, "AcDbLine");
                    o.Point(10, l.StartPoint);
                    o.Point(11, l.EndPoint);
                }
                else if (e is Arc)
                {
                    Arc a = (Arc)e;
                    double start = Math.Atan2(a.StartPoint.Y - a.Center.Y, a.StartPoint.X - a.Center.X);
                    double end = Math.Atan2(a.EndPoint.Y - a.Center.Y, a.EndPoint.X - a.Center.X);
                    if (a.Plane.AxisZ.Z < 0)
                    {
                        double s = start;
                        start = end;
                        end = s;
                    }
                    Head(o, handles, "ARC", e, owner, attributes);
                    o.Pair(100, "AcDbCircle");
                    o.Point(10, a.Center);
                    o.Pair(40, a.Radius);
                    o.Pair(100, "AcDbArc");
                    o.Pair(50, Degrees(start));
                    o.Pair(51, Degrees(end));
                }
                else if (e is Circle)
                {
                    Circle c = (Circle)e;
                    Head(o, handles, "CIRCLE", e, owner, attributes);
                    o.Pair(100, "AcDbCircle");
                    o.Point(10, c.Center);
                    o.Pair(40, c.Radius);
                }
                else if (e is LinearPath)
                {
                    WritePolyline(o, handles, e, ((LinearPath)e).Vertices, owner, attributes);
                }
                else if (e is CompositeCurve && WriteBulgePolyline(o, handles, (CompositeCurve)e, owner, attributes))
                {
                }
                else if (e is CompositeCurve || e is Region)
                {
                    foreach (ICurve c in e is Region ? ((Region)e).ContourList : ((CompositeCurve)e).CurveList)
                    {
                        Entity ce = c as Entity;
                        if (ce != null) WriteEntity(o, handles, ce, owner, attributes ?? e);
                    }
                }
                else if (e is MultilineText)
                {
                    MultilineText t = (MultilineText)e;
                    Head(o, handles, "MTEXT", e, owner, attributes);
                    o.Pair(100, "AcDbMText");
                    o.Point(10, t.InsertionPoint);
                    o.Pair(40, t.Height);
                    o.Pair(41, t.RectWidth);
                    o.Pair(71, Attachment(t.Alignment));
                    o.Pair(72, 1);
                    string s = (t.TextString ?? "").Replace("\r\n", "\\P").Replace("\n", "\\P");
                    while (s.Length > 250)
                    {
                        o.Pair(3, s.Substring(0, 250));
                        s = s.Substring(250);
                    }
                    o.Pair(1, s);
                    o.Pair(7, string.IsNullOrEmpty(t.StyleName) ? "Standard" : t.StyleName);
                    o.Point(11, new Point3D(t.Plane.AxisX.X, t.Plane.AxisX.Y, t.Plane.AxisX.Z));
                }
                else if (e is Text)
                {
                    Text t = (Text)e;
                    int h, v;
                    Justification(t.Alignment, out h, out v);
                    Head(o, handles, "TEXT", e, owner, attributes);
                    o.Pair(100, "AcDbText");
                    o.Point(10, t.InsertionPoint);
                    o.Pair(40, t.Height);
                    o.Pair(1, t.TextString ?? "");
                    double rotation = Math.Atan2(t.Plane.AxisX.Y, t.Plane.AxisX.X);
                    if (rotation != 0) o.Pair(50, Degrees(rotation));
                    o.Pair(7, string.IsNullOrEmpty(t.StyleName) ? "Standard" : t.StyleName);
                    if (h != 0) o.Pair(72, h);
                    if (h != 0 || v != 0) o.Point(11, t.InsertionPoint);
                    o.Pair(100, "AcDbText");
                    if (v != 0) o.Pair(73, v);
                }
                else if (e is ICurve)
                {
                    // Any other curve is written as the polyline through points along it.
                    ICurve c = (ICurve)e;
                    int n = 64;
                    Point3D[] pts = new Point3D[n + 1];
                    for (int i = 0; i <= n; i++) pts[i] = c.PointAt(c.Domain.Min + (c.Domain.Max - c.Domain.Min) * i / n);
                    WritePolyline(o, handles, e, pts, owner, attributes);
                }
            }

            private void WritePolyline(DxfOut o, DxfOut handles, Entity e, Point3D[] vertices, string owner, Entity attributes)
            {
                if (vertices == null || vertices.Length < 2) return;
                List<Point3D> pts = vertices.ToList();
                bool closed = pts.Count > 2 && pts[0].DistanceTo(pts[pts.Count - 1]) < 1e-9;
                if (closed) pts.RemoveAt(pts.Count - 1);
                Head(o, handles, "LWPOLYLINE", e, owner, attributes);
                o.Pair(100, "AcDbPolyline");
                o.Pair(90, pts.Count);
                o.Pair(70, closed ? 1 : 0);
                if (pts[0].Z != 0) o.Pair(38, pts[0].Z);
                foreach (Point3D p in pts)
                {
                    o.Pair(10, p.X);
                    o.Pair(20, p.Y);
                }
            }

            /// <summary>
            /// Writes a chain of lines and arcs in a plane parallel to XY as one LWPOLYLINE whose
            /// arcs are bulges; false (nothing written) for any other composite curve.
            /// </summary>
            private bool WriteBulgePolyline(DxfOut o, DxfOut handles, CompositeCurve cc, string owner, Entity attributes)
            {
                const double tol = 1e-6;
                List<ICurve> curves = cc.CurveList;
                if (curves.Count == 0) return false;
                List<Point3D> vertices = new List<Point3D>();
                List<double> bulges = new List<double>();
                Point3D current = null;
                for (int i = 0; i < curves.Count; i++)
                {
                    ICurve c = curves[i];
                    if (!(c is Line) && !(c is Arc)) return false;
                    Point3D s = c.StartPoint, t = c.EndPoint;
                    bool reversed;
                    if (current == null)
                    {
                        // The first curve runs toward the next one.
                        ICurve next = i + 1 < curves.Count ? curves[i + 1] : null;
                        reversed = next != null && Math.Min(t.DistanceTo(next.StartPoint), t.DistanceTo(next.EndPoint)) > tol
                            && Math.Min(s.DistanceTo(next.StartPoint), s.DistanceTo(next.EndPoint)) <= tol;
                    }
                    else if (current.DistanceTo(s) <= tol) reversed = false;
                    else if (current.DistanceTo(t) <= tol) reversed = true;
                    else return false;

                    double bulge = 0;
                    Arc a = c as Arc;
                    if (a != null)
                    {
                        if (Math.Abs(Math.Abs(a.Plane.AxisZ.Z) - 1) > tol) return false;
                        bulge = Math.Tan(a.AngleInRadians / 4) * (a.Plane.AxisZ.Z > 0 ? 1 : -1) * (reversed ? -1 : 1);
                    }
                    Point3D from = reversed ? t : s;
                    if (vertices.Count > 0 && Math.Abs(from.Z - vertices[0].Z) > tol) return false;
                    vertices.Add(from);
                    bulges.Add(bulge);
                    current = reversed ? s : t;
                }
                bool closed = current.DistanceTo(vertices[0]) <= tol;
                if (!closed)
                {
                    vertices.Add(current);
                    bulges.Add(0);
                }

                Head(o, handles, "LWPOLYLINE", cc, owner, attributes);
                o.Pair(100, "AcDbPolyline");
                o.Pair(90, vertices.Count);
                o.Pair(70, closed ? 1 : 0);
                if (vertices[0].Z != 0) o.Pair(38, vertices[0].Z);
                for (int i = 0; i < vertices.Count; i++)
                {
                    o.Pair(10, vertices[i].X);
                    o.Pair(20, vertices[i].Y);
                    if (bulges[i] != 0) o.Pair(42, bulges[i]);
                }
                return true;
            }

            private static double Degrees(double radians)
            {
                double d = radians * 180 / Math.PI;
                while (d < 0) d += 360;
                while (d >= 360) d -= 360;
                return d;
            }

            private static void Justification(Text.alignmentType a, out int h, out int v)
            {
                string name = a.ToString();
                h = name.EndsWith("Center") ? 1 : name.EndsWith("Right") ? 2 : 0;
                v = name.StartsWith("Top") ? 3 : name.StartsWith("Middle") ? 2 : name.StartsWith("Bottom") ? 1 : 0;
            }

            private static int Attachment(Text.alignmentType a)
            {
                int h, v;
                Justification(a, out h, out v);
                int row = v == 3 ? 0 : v == 2 ? 1 : 2;
                return row * 3 + h + 1;
            }

            #endregion

            #region Dimensions

            /// <summary>Builds the anonymous block that draws a dimension: extension and dimension lines and its text.</summary>
            private void MakeDimensionBlocks(Entity e)
            {
                Dimension d = e as Dimension;
                if (d == null || _dimBlocks.ContainsKey(d)) return;

                string name = "*D" + (++_anonymous).ToString(CultureInfo.InvariantCulture);
                while (_blocks.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    name = "*D" + (++_anonymous).ToString(CultureInfo.InvariantCulture);
                }
                Block b = new Block(name, Point3D.Origin);
                foreach (Entity part in d.Explode()) b.Entities.Add(part);
                _blocks.Add(b);
                _dimBlocks[d] = name;
            }

            private void WriteDimension(DxfOut o, DxfOut handles, Dimension d, string owner)
            {
                LinearDim lin = d as LinearDim;
                DiametricDim dia = d as DiametricDim;
                RadialDim rad = d as RadialDim;
                if (lin == null && dia == null && rad == null)
                {
                    // Other kinds of dimension go out as the block that draws them.
                    Head(o, handles, "INSERT", d, owner);
                    o.Pair(100, "AcDbBlockReference");
                    o.Pair(2, _dimBlocks[d]);
                    o.Point(10, Point3D.Origin);
                    return;
                }

                Head(o, handles, "DIMENSION", d, owner);
                o.Pair(100, "AcDbDimension");
                o.Pair(2, _dimBlocks[d]);

                if (lin != null)
                {
                    Point3D d1, d2;
                    lin.DimensionLine(out d1, out d2);
                    o.Point(10, d2);
                    o.Point(11, Point3D.MidPoint(d1, d2));
                    o.Pair(70, 32);
                }
                else if (dia != null)
                {
                    Point3D q1, q2;
                    dia.Chord(out q1, out q2);
                    o.Point(10, q2);
                    o.Point(11, d.DimLinePosition);
                    o.Pair(70, 32 + 3);
                }
                else
                {
                    o.Point(10, d.InsertionPoint);
                    o.Point(11, d.DimLinePosition);
                    o.Pair(70, 32 + 4);
                }

                if (!string.IsNullOrEmpty(d.TextOverride)) o.Pair(1, d.TextOverride);
                o.Pair(3, string.IsNullOrEmpty(d.DimStyle) ? "Standard" : d.DimStyle);
                o.Pair(42, d.Distance);

                if (lin != null)
                {
                    o.Pair(100, "AcDbAlignedDimension");
                    o.Point(13, lin.ExtLine1);
                    o.Point(14, lin.ExtLine2);
                    o.Pair(50, Degrees(Math.Atan2(lin.Plane.AxisX.Y, lin.Plane.AxisX.X)));
                    o.Pair(100, "AcDbRotatedDimension");
                }
                else if (dia != null)
                {
                    Point3D q1, q2;
                    dia.Chord(out q1, out q2);
                    o.Pair(100, "AcDbDiametricDimension");
                    o.Point(15, q1);
                    o.Pair(40, 0.0);
                }
                else if (rad != null)
                {
                    o.Pair(100, "AcDbRadialDimension");
                    o.Point(15, rad.ChordPoint());
                    o.Pair(40, 0.0);
                }

                if (d.AutodeskProperties != null)
                {
                    foreach (KeyValuePair<short, object> p in d.AutodeskProperties.XData)
                    {
                        o.Pair(p.Key, p.Value is double ? ((double)p.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture));
                    }
                }
            }

            #endregion
        }
    }
}
