// Stand-in for the ODA Teigha .NET library (Teigha.TD): the dimension entities, read from and
// written to the DXF group codes of the DIMENSION and ARC_DIMENSION records.
using System;
using System.Collections.Generic;
using Teigha.Core;

namespace Teigha.TD
{
    /// <summary>
    /// Reads and writes dimension properties straight from the entity's DXF pairs: points from
    /// codes 10 to 15 with their +10 and +20 partners, text rotation from code 53 in degrees, given
    /// out in radians, and block and style by name in codes 2 and 3.
    /// </summary>
    public class OdDbDimension : OdDbEntity
    {
        private static readonly OdRxClass _desc = new OdRxClass("AcDbDimension", OdDbEntity.desc());

        public new static OdRxClass desc()
        {
            return _desc;
        }

        internal override OdRxClass RxClass { get { return _desc; } }

        internal OdDbDimension(OdDbDatabase db, List<DxfPair> pairs) : base(db, pairs)
        {
        }

        /// <summary>The block holding the drawn geometry, looked up by the name in group code 2.</summary>
        public OdDbObject dimBlock(OpenMode mode)
        {
            string name = GetString(2);
            if (name == null || Database == null) return null;
            OdDbBlockTable table = Database.getBlockTableId().safeOpenObject(OpenMode.kForRead) as OdDbBlockTable;
            return table.getAt(name, mode);
        }

        public void setDimBlockId(OdDbObjectId blockId, bool singleReferenced)
        {
            OdDbBlockTableRecord block = blockId.Object as OdDbBlockTableRecord;
            SetString(2, block != null ? block.getName() : blockId.Name);
        }

        /// <summary>
        /// The id from this stub holds only a name, so safeOpenObject on it throws eNullObjectId;
        /// the library gives the id of a style record that can be opened.
        /// </summary>
        public OdDbObjectId dimensionStyle()
        {
            return new OdDbObjectId(GetString(3) ?? "Standard");
        }

        public void setDimensionStyle(OdDbObjectId styleId)
        {
            SetString(3, styleId.Name);
        }

        public OdGePoint3d textPosition()
        {
            return GetPoint(11);
        }

        public void setTextPosition(OdGePoint3d position)
        {
            SetPoint(11, position);
        }

        public double textRotation()
        {
            return GetDouble(53) * Math.PI / 180.0;
        }

        public void setTextRotation(double rotation)
        {
            SetDouble(53, rotation * 180.0 / Math.PI);
        }

        public string dimensionText()
        {
            return GetString(1) ?? "";
        }

        public void setDimensionText(string text)
        {
            SetString(1, text);
        }

        public double measurement()
        {
            return GetDouble(42);
        }

        public OdGePoint3d dimBlockPosition()
        {
            return GetPoint(12);
        }

        public OdGeScale3d dimBlockScale()
        {
            return new OdGeScale3d(1, 1, 1);
        }

        public double dimBlockRotation()
        {
            return 0;
        }
    }

    public class OdDb3PointAngularDimension : OdDbDimension
    {
        private static readonly OdRxClass _desc = new OdRxClass("AcDb3PointAngularDimension", OdDbDimension.desc());

        public new static OdRxClass desc()
        {
            return _desc;
        }

        internal override OdRxClass RxClass { get { return _desc; } }

        internal OdDb3PointAngularDimension(OdDbDatabase db, List<DxfPair> pairs) : base(db, pairs)
        {
        }

        public OdGePoint3d arcPoint()
        {
            return GetPoint(10);
        }

        public OdGePoint3d xLine1Point()
        {
            return GetPoint(13);
        }

        public OdGePoint3d xLine2Point()
        {
            return GetPoint(14);
        }

        public OdGePoint3d centerPoint()
        {
            return GetPoint(15);
        }
    }

    public class OdDbArcDimension : OdDbDimension
    {
        private static readonly OdRxClass _desc = new OdRxClass("AcDbArcDimension", OdDbDimension.desc());

        internal override OdRxClass RxClass { get { return _desc; } }

        internal OdDbArcDimension(OdDbDatabase db, List<DxfPair> pairs) : base(db, pairs)
        {
        }

        public static OdDbArcDimension createObject()
        {
            List<DxfPair> pairs = new List<DxfPair>
            {
                new DxfPair(0, "ARC_DIMENSION"),
                new DxfPair(100, "AcDbEntity"),
                new DxfPair(8, "0"),
                new DxfPair(100, "AcDbDimension"),
                new DxfPair(70, "0"),
                new DxfPair(100, "AcDbArcDimension")
            };
            return new OdDbArcDimension(null, pairs);
        }

        public OdGePoint3d arcPoint()
        {
            return GetPoint(10);
        }

        public void setArcPoint(OdGePoint3d point)
        {
            SetPoint(10, point);
        }

        public OdGePoint3d xLine1Point()
        {
            return GetPoint(13);
        }

        public void setXLine1Point(OdGePoint3d point)
        {
            SetPoint(13, point);
        }

        public OdGePoint3d xLine2Point()
        {
            return GetPoint(14);
        }

        public void setXLine2Point(OdGePoint3d point)
        {
            SetPoint(14, point);
        }

        public OdGePoint3d centerPoint()
        {
            return GetPoint(15);
        }

        public void setCenterPoint(OdGePoint3d point)
        {
            SetPoint(15, point);
        }

        public double arcStartParam()
        {
            return GetDouble(40);
        }

        public double arcEndParam()
        {
            return GetDouble(41);
        }

        public short arcSymbolType()
        {
            return (short)GetDouble(71);
        }

        public void setArcSymbolType(short type)
        {
            SetString(71, type.ToString(DxfText.Inv));
        }
    }
}
