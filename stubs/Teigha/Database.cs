// Stand-in for the ODA Teigha .NET library (Teigha.TD): host services, the database and its
// block table. A database keeps the drawing it read; writeFile writes it back as DXF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Teigha.Core;

namespace Teigha.TD
{
    /// <summary>
    /// Reads an ASCII DXF drawing into sections and a block table of objects that keep their raw
    /// group-code pairs, lets callers walk, erase and append entities, and writes the sections back
    /// as DXF. The constructor sets the next free handle one past the highest code 5 or 105 value,
    /// and the block table gets its records from BLOCKS and puts the ENTITIES items under model
    /// space. writeFile rebuilds those two sections from the records and leaves out erased ones,
    /// along with the BLOCK_RECORD entries of erased blocks, and writes every other section as
    /// read.
    /// </summary>
    public enum OpenMode
    {
        kForRead = 0,
        kForWrite = 1
    }

    public enum SaveType
    {
        kDwg = 0,
        kDxf = 1
    }

    public enum DwgVersion
    {
        vAC21 = 27
    }

    public class ExHostAppServices : IDisposable
    {
        /// <summary>
        /// In this stub only ASCII DXF is read, through DxfText.ReadPairs; the library also opens
        /// DWG files.
        /// </summary>
        public OdDbDatabase readFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new OdError("eFileNotFound: " + fileName);
            }
            return new OdDbDatabase(DxfText.ReadPairs(fileName));
        }

        public OdDbDatabase recoverFile(OdStreamBuf stream)
        {
            return readFile(stream.FileName);
        }

        public void Dispose()
        {
        }
    }

    public class OdDbHandle
    {
        private readonly string _value;

        internal OdDbHandle(string value)
        {
            _value = value ?? "0";
        }

        public string ascii()
        {
            return _value;
        }
    }

    public class OdDbObjectId
    {
        internal OdDbObjectId(OdDbObject obj)
        {
            Object = obj;
        }

        internal OdDbObjectId(string name)
        {
            Name = name;
        }

        internal OdDbObject Object { get; private set; }
        internal string Name { get; private set; }

        /// <summary>
        /// In this stub the open mode is ignored and the same object comes back every time; the
        /// library opens the object for read or write and refuses changes to an object opened for
        /// read.
        /// </summary>
        public OdDbObject safeOpenObject(OpenMode mode)
        {
            if (Object == null)
            {
                throw new OdError("eNullObjectId");
            }
            return Object;
        }
    }

    public class OdDbDatabase : OdRxObject
    {
        private readonly List<DxfSection> _sections;
        private readonly OdDbBlockTable _blockTable;
        private int _handseed;

        internal OdDbDatabase(List<DxfPair> pairs)
        {
            _sections = DxfText.Split(pairs);
            foreach (DxfSection s in _sections)
            {
                foreach (List<DxfPair> item in s.Items)
                {
                    foreach (DxfPair p in item)
                    {
                        if (p.Code == 5 || p.Code == 105)
                        {
                            int h;
                            if (int.TryParse(p.Value.Trim(), System.Globalization.NumberStyles.HexNumber, DxfText.Inv, out h) && h >= _handseed)
                            {
                                _handseed = h + 1;
                            }
                        }
                    }
                }
            }
            _blockTable = new OdDbBlockTable(this);
            _blockTable.Load(Section("BLOCKS"), Section("ENTITIES"));
        }

        internal DxfSection Section(string name)
        {
            return _sections.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal string NextHandle()
        {
            return (_handseed++).ToString("X");
        }

        public OdDbObjectId getBlockTableId()
        {
            return _blockTable.objectId();
        }

        /// <summary>
        /// In this stub only DXF is written and the version argument is ignored, so the header
        /// keeps the version it was read with; the library also writes DWG and converts to the
        /// version asked for.
        /// </summary>
        public void writeFile(string fileName, SaveType type, DwgVersion version)
        {
            if (type != SaveType.kDxf)
            {
                throw new OdError("eNotImplemented: only DXF can be written");
            }

            DxfSection header = Section("HEADER");
            if (header != null)
            {
                for (int i = 0; i + 1 < header.Head.Count; i++)
                {
                    if (header.Head[i].Code == 9 && header.Head[i].Value == "$HANDSEED")
                    {
                        header.Head[i + 1].Value = _handseed.ToString("X");
                    }
                }
            }

            HashSet<string> erasedBlocks = new HashSet<string>(_blockTable.Records.Where(r => r.Erased).Select(r => r.getName()), StringComparer.OrdinalIgnoreCase);

            // The system code page, never with a byte order mark.
            string acadVer = null, codePage = null;
            if (header != null)
            {
                for (int i = 0; i + 1 < header.Head.Count; i++)
                {
                    if (header.Head[i].Code == 9 && header.Head[i].Value == "$ACADVER") acadVer = header.Head[i + 1].Value.Trim();
                    if (header.Head[i].Code == 9 && header.Head[i].Value == "$DWGCODEPAGE") codePage = header.Head[i + 1].Value.Trim();
                }
            }
            Encoding encoding = DxfText.EncodingOf(acadVer, codePage);
            using (StreamWriter w = new StreamWriter(fileName, false, encoding))
            {
                foreach (DxfSection s in _sections)
                {
                    DxfText.Write(w, 0, "SECTION");
                    DxfText.Write(w, 2, s.Name);
                    foreach (DxfPair p in s.Head)
                    {
                        DxfText.Write(w, p.Code, p.Value);
                    }

                    if (string.Equals(s.Name, "BLOCKS", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (OdDbBlockTableRecord r in _blockTable.Records)
                        {
                            if (r.Erased || r.Begin == null) continue;
                            WriteItem(w, r.Begin);
                            if (!r.InEntitiesSection)
                            {
                                foreach (OdDbEntity e in r.Entities)
                                {
                                    if (!e.Erased) WriteItem(w, e.Pairs);
                                }
                            }
                            if (r.End != null) WriteItem(w, r.End);
                        }
                    }
                    else if (string.Equals(s.Name, "ENTITIES", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (OdDbEntity e in _blockTable.ModelSpace.Entities)
                        {
                            if (!e.Erased) WriteItem(w, e.Pairs);
                        }
                    }
                    else
                    {
                        foreach (List<DxfPair> item in s.Items)
                        {
                            // The table entry of an erased block goes with it.
                            if (item[0].Value == "BLOCK_RECORD" && item.Any(p => p.Code == 2 && erasedBlocks.Contains(p.Value))) continue;
                            WriteItem(w, item);
                        }
                    }
                    DxfText.Write(w, 0, "ENDSEC");
                }
                DxfText.Write(w, 0, "EOF");
            }
        }

        private static void WriteItem(TextWriter w, List<DxfPair> item)
        {
            foreach (DxfPair p in item)
            {
                DxfText.Write(w, p.Code, p.Value);
            }
        }
    }

    public class OdDbObject : OdRxObject
    {
        private static readonly OdRxClass _desc = new OdRxClass("AcDbObject", null);

        public static OdRxClass desc()
        {
            return _desc;
        }

        internal override OdRxClass RxClass { get { return _desc; } }

        internal OdDbObject(OdDbDatabase db, List<DxfPair> pairs)
        {
            Database = db;
            Pairs = pairs ?? new List<DxfPair>();
        }

        internal OdDbDatabase Database { get; set; }
        internal List<DxfPair> Pairs { get; private set; }
        internal bool Erased { get; private set; }

        internal string DxfType
        {
            get { return Pairs.Count > 0 && Pairs[0].Code == 0 ? Pairs[0].Value : null; }
        }

        public OdDbObjectId objectId()
        {
            return new OdDbObjectId(this);
        }

        public OdDbHandle getDbHandle()
        {
            return new OdDbHandle(GetString(5));
        }

        public virtual void erase()
        {
            Erased = true;
        }

        public void setDatabaseDefaults(OdDbDatabase db)
        {
            Database = db;
            if (GetString(8) == null) SetString(8, "0");
        }

        /// <summary>Index of the first extended data pair, or the count when there is none.</summary>
        private int XDataStart
        {
            get
            {
                int i = Pairs.FindIndex(p => p.Code == 1001);
                return i < 0 ? Pairs.Count : i;
            }
        }

        internal string GetString(int code)
        {
            int end = XDataStart;
            for (int i = 0; i < end; i++)
            {
                if (Pairs[i].Code == code) return Pairs[i].Value;
            }
            return null;
        }

        internal double GetDouble(int code, double defaultValue = 0)
        {
            string s = GetString(code);
            return s == null ? defaultValue : DxfText.ToDouble(s);
        }

        internal void SetString(int code, string value)
        {
            int end = XDataStart;
            for (int i = 0; i < end; i++)
            {
                if (Pairs[i].Code == code)
                {
                    Pairs[i].Value = value;
                    return;
                }
            }
            Pairs.Insert(end, new DxfPair(code, value));
        }

        internal void SetDouble(int code, double value)
        {
            SetString(code, DxfText.Num(value));
        }

        internal OdGePoint3d GetPoint(int code)
        {
            return new OdGePoint3d(GetDouble(code), GetDouble(code + 10), GetDouble(code + 20));
        }

        internal void SetPoint(int code, OdGePoint3d p)
        {
            SetDouble(code, p.x);
            SetDouble(code + 10, p.y);
            SetDouble(code + 20, p.z);
        }

        public OdResBuf xData(string regappName)
        {
            int start = Pairs.FindIndex(p => p.Code == 1001 && p.Value == regappName);
            if (start < 0) return null;

            OdResBuf head = OdResBuf.NewRb(1001, regappName);
            OdResBuf last = head;
            for (int i = start + 1; i < Pairs.Count && Pairs[i].Code != 1001; i++)
            {
                last = last.setNext(OdResBuf.NewRb(Pairs[i].Code, Pairs[i].Value));
            }
            return head;
        }

        public void setXData(OdResBuf xdata)
        {
            if (xdata == null || xdata.restype() != 1001) return;
            string app = xdata.getString();

            int start = Pairs.FindIndex(p => p.Code == 1001 && p.Value == app);
            int insertAt = Pairs.Count;
            if (start >= 0)
            {
                int end = start + 1;
                while (end < Pairs.Count && Pairs[end].Code != 1001) end++;
                Pairs.RemoveRange(start, end - start);
                insertAt = start;
            }

            List<DxfPair> added = new List<DxfPair>();
            for (OdResBuf rb = xdata; rb != null; rb = rb.next())
            {
                added.Add(new DxfPair(rb.restype(), rb.getString()));
            }
            Pairs.InsertRange(insertAt, added);
        }
    }

    public class OdDbEntity : OdDbObject
    {
        private static readonly OdRxClass _desc = new OdRxClass("AcDbEntity", OdDbObject.desc());

        public new static OdRxClass desc()
        {
            return _desc;
        }

        internal override OdRxClass RxClass { get { return _desc; } }

        internal OdDbEntity(OdDbDatabase db, List<DxfPair> pairs) : base(db, pairs)
        {
        }

        internal static OdDbEntity Create(OdDbDatabase db, List<DxfPair> pairs)
        {
            string type = pairs.Count > 0 ? pairs[0].Value : null;
            if (type == "DIMENSION")
            {
                OdDbEntity probe = new OdDbEntity(db, pairs);
                int kind = (int)probe.GetDouble(70) & 7;
                if (kind == 5) return new OdDb3PointAngularDimension(db, pairs);
                return new OdDbDimension(db, pairs);
            }
            if (type == "ARC_DIMENSION")
            {
                return new OdDbArcDimension(db, pairs);
            }
            return new OdDbEntity(db, pairs);
        }
    }

    public class OdDbSymbolTableRecord : OdDbObject
    {
        internal OdDbSymbolTableRecord(OdDbDatabase db, List<DxfPair> pairs) : base(db, pairs)
        {
        }

        public string getName()
        {
            return GetString(2);
        }
    }

    public class OdDbBlockTableRecord : OdDbSymbolTableRecord
    {
        private static readonly OdRxClass _desc = new OdRxClass("AcDbBlockTableRecord", OdDbObject.desc());

        internal override OdRxClass RxClass { get { return _desc; } }

        internal OdDbBlockTableRecord(OdDbDatabase db, List<DxfPair> begin) : base(db, begin)
        {
        }

        internal List<DxfPair> Begin { get { return Pairs.Count > 0 ? Pairs : null; } }
        internal List<DxfPair> End { get; set; }
        internal bool InEntitiesSection { get; set; }
        internal List<OdDbEntity> Entities { get; } = new List<OdDbEntity>();

        public OdDbObjectIterator newIterator()
        {
            return new OdDbObjectIterator(Entities.ToList());
        }

        public OdDbObjectId appendOdDbEntity(OdDbEntity entity)
        {
            entity.Database = Database;
            if (entity.GetString(5) == null)
            {
                entity.Pairs.Insert(1, new DxfPair(5, Database.NextHandle()));
            }
            Entities.Add(entity);
            return entity.objectId();
        }
    }

    public class OdDbSymbolTable : OdDbObject
    {
        internal OdDbSymbolTable(OdDbDatabase db) : base(db, null)
        {
        }
    }

    public class OdDbBlockTable : OdDbSymbolTable
    {
        internal OdDbBlockTable(OdDbDatabase db) : base(db)
        {
        }

        internal List<OdDbBlockTableRecord> Records { get; } = new List<OdDbBlockTableRecord>();
        internal OdDbBlockTableRecord ModelSpace { get; private set; }

        internal void Load(DxfSection blocks, DxfSection entities)
        {
            if (blocks != null)
            {
                OdDbBlockTableRecord current = null;
                foreach (List<DxfPair> item in blocks.Items)
                {
                    string type = item[0].Value;
                    if (type == "BLOCK")
                    {
                        current = new OdDbBlockTableRecord(Database, item);
                        Records.Add(current);
                    }
                    else if (type == "ENDBLK")
                    {
                        if (current != null) current.End = item;
                        current = null;
                    }
                    else if (current != null)
                    {
                        Append(current.Entities, item);
                    }
                }
            }

            ModelSpace = Records.FirstOrDefault(r => string.Equals(r.getName(), "*Model_Space", StringComparison.OrdinalIgnoreCase));
            if (ModelSpace == null)
            {
                // Drawings without a model space block keep their ENTITIES section as model space.
                ModelSpace = new OdDbBlockTableRecord(Database, new List<DxfPair>());
                Records.Insert(0, ModelSpace);
            }
            ModelSpace.InEntitiesSection = true;
            if (entities != null)
            {
                foreach (List<DxfPair> item in entities.Items)
                {
                    Append(ModelSpace.Entities, item);
                }
            }
        }

        /// <summary>The VERTEX, ATTRIB and SEQEND records that follow a POLYLINE or INSERT stay part of it.</summary>
        private void Append(List<OdDbEntity> entities, List<DxfPair> item)
        {
            string type = item[0].Value;
            if ((type == "VERTEX" || type == "SEQEND" || type == "ATTRIB") && entities.Count > 0)
            {
                entities[entities.Count - 1].Pairs.AddRange(item);
                return;
            }
            entities.Add(OdDbEntity.Create(Database, item));
        }

        public OdDbObject getAt(string name, OpenMode mode)
        {
            return Records.FirstOrDefault(r => !r.Erased && r.Begin != null && string.Equals(r.getName(), name, StringComparison.OrdinalIgnoreCase));
        }

        public OdDbSymbolTableIterator newIterator()
        {
            return new OdDbSymbolTableIterator(Records.Where(r => !r.Erased).Cast<OdDbObject>().ToList());
        }
    }

    public class OdDbSymbolTableIterator
    {
        private readonly List<OdDbObject> _items;
        private int _pos;

        internal OdDbSymbolTableIterator(List<OdDbObject> items)
        {
            _items = items;
        }

        public void start()
        {
            _pos = 0;
        }

        public bool done()
        {
            return _pos >= _items.Count;
        }

        public void step()
        {
            _pos++;
        }

        public OdDbObjectId getRecordId()
        {
            return _items[_pos].objectId();
        }
    }

    public class OdDbObjectIterator
    {
        private readonly List<OdDbEntity> _items;
        private int _pos;

        internal OdDbObjectIterator(List<OdDbEntity> items)
        {
            _items = items;
        }

        public void start()
        {
            _pos = 0;
            Skip();
        }

        public bool done()
        {
            return _pos >= _items.Count;
        }

        public void step()
        {
            _pos++;
            Skip();
        }

        public OdDbEntity entity()
        {
            return _items[_pos];
        }

        private void Skip()
        {
            while (_pos < _items.Count && _items[_pos].Erased) _pos++;
        }
    }
}
