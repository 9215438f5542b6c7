/*
 * Maps one row of the SHEET table for Dapper.Contrib: IDSHEET is the [Key], and every [Computed]
 * member is left out of inserts and updates. Related records (custom fields, files, format,
 * geometry blob, picture, offsets, operator) sit in private fields that the caller fills; the
 * pass-through properties read null while a record is absent and create it on first write.
 * Entities decodes GeometryBlob.GEOMETRY on first read and caches it, and RefreshGeometryBlob
 * writes the cache back. SetDefaultValues fills null columns, and RefreshComputedProperties
 * derives display values from the columns and the geometry.
 */
using System;
using System.Collections.Generic;

using System.IO;

using System.Linq;




using CAMData.Data.Model.Sheet;
using Dapper.Contrib.Extensions;
using CAMData.Data.Serialization;



namespace CAMData.Data
{
    /// <summary>
    /// Dapper.Contrib reads and writes the SHEET table named here rather than a name derived from
    /// the class name.
    /// </summary>
    [Table("SHEET")]
	public class TSheet
{

	#region Constants
        /// <summary>
        /// Static switch shared by every sheet. When false, Entities and RefreshGeometryBlob throw
        /// NotImplementedException as soon as they have geometry to convert, because only the
        /// legacy serializer is wired in.
        /// </summary>
        public static bool UseLegacySerializer = true;

	#endregion
        #region Private Field
        /// <summary>
        /// Backing stores for related records. The column properties never touch them; the
        /// properties in the Computed Fields region read and create them, and _Geometry caches the
        /// decoded form of _GeometryBlob.
        /// </summary>
        private TSheetField _Fields;
        private List<TSheetFile> _Files;
        private TSheetFormat _Format;
        private TSheetGeometry _GeometryBlob;
        private TSheetPicture _Picture;
        private TSheetSpecificOffset _Offsets;
        private TOperator _Operator;
        private SheetGeometry _Geometry;

        #endregion
        #region Table Columns Properties
        /// <summary>
        /// Column properties are virtual auto-properties; the nullable ones read null until loaded
        /// or until SetDefaultValues fills them, and that method covers only some of them.
        /// </summary>
        public virtual Nullable<int> IDCUSTOMER
		{
			get;
			set;
		}
		
        /// <summary>
        /// Dapper.Contrib's [Key] marks IDSHEET as the database-generated key. The lazy-create
        /// setters below test IDSHEET &gt; 0 to decide whether a new related record gets this id,
        /// so a sheet not yet saved (id 0) produces records without it.
        /// </summary>
        [Key]
		public virtual int IDSHEET
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<short> SHAPE
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<bool> HOLES
		{
			get;
			set;
		}
		
		
		public virtual Nullable<int> IDREFERENCE
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<int> INDEXNESTEDSHEET
		{
			get;
			set;
		}
		

		

		public virtual string CODE
		{
			get;
			set;
		}
		

        
        public virtual Nullable<bool> GHOST
		{
			get;
			set;
		}
		

		

		public virtual string ORIGINALCODE
		{
			get;
			set;
		}
		
        
        public virtual Nullable<int> MAXWAISTEIDX
		{
			get;
			set;
		}
		
        

        
        public virtual Nullable<int> IDSUPPLIER
		{
			get;
			set;
		}
		

        public virtual string TRACEABILITYCODE
		{
			get;
			set;
		}
		


        public virtual string DOCUMENTATIONCODE
		{
			get;
			set;
		}
		


        public virtual Nullable<int> QUANTITY
		{
			get;
			set;
		}
		

        public virtual Nullable<int> IDMATERIAL
		{
			get;
			set;
		}
		

        
        public virtual Nullable<int> IDMATERIALTYPE
		{
			get;
			set;
		}
		

        
        public virtual Nullable<int> IDTHICKNESS
		{
			get;
			set;
		}
		


        public virtual Nullable<bool> PAINTED
		{
			get;
			set;
		}
		

        public virtual Nullable<bool> PROTECTED
		{
			get;
			set;
		}
		

        public virtual string LOCALIZATION
		{
			get;
			set;
		}
		

        public virtual Nullable<float> PLENGTH
		{
			get;
			set;
		}
		

        public virtual Nullable<float> PHEIGHT
		{
			get;
			set;
		}
		

        
        public virtual Nullable<short> PRIORITY
		{
			get;
			set;
		}
		

        public virtual Nullable<float> PRICEKG
		{
			get;
			set;
		}
		

        public virtual Nullable<DateTime> CREATIONDATE
		{
			get;
			set;
		}
		

        public virtual Nullable<int> LOWLIMIT
		{
			get;
			set;
		}
		

        public virtual string CCPU
		{
			get;
			set;
		}
		

        public virtual Nullable<int> IDSHEETREF
		{
			get;
			set;
		}
		

        public virtual Nullable<int> INNERMULTIPLICITE
		{
			get;
			set;
		}
		

        public virtual Nullable<float> SURFACE
		{
			get;
			set;
		}
		
		public virtual Nullable<bool> CUTTED
		{
			get;
			set;
		}
		

        public virtual Nullable<short> SHEETANGLE
		{
			get;
			set;
		}
		

        public virtual Nullable<short> SYMXY
		{
			get;
			set;
		}
		


        public virtual Nullable<DateTime> PURCHAISEDATE
		{
			get;
			set;
		}
		

        public virtual Nullable<DateTime> LASTUSEDATE
		{
			get;
			set;
		}
		

        public virtual Nullable<bool> GRENAILLE
		{
			get;
			set;
		}
		

        public virtual Nullable<bool> ORDERED
		{
			get;
			set;
		}
		

        public virtual Nullable<short> NSHEETANGLE
		{
			get;
			set;
		}
		

        public virtual Nullable<bool> ISNOTINNERSHEET
		{
			get;
			set;
		}
		

        public virtual Nullable<int> PREV
		{
			get;
			set;
		}
		


        public virtual Nullable<short> MT
		{
			get;
			set;
		}
		

        public virtual Nullable<short> YR
		{
			get;
			set;
		}
		

        public virtual Nullable<bool> SPECIFICOFFSET
		{
			get;
			set;
		}
		


        public virtual Nullable<bool> SCRAP
		{
			get;
			set;
		}
		

        public virtual Nullable<float> THICKNESS
		{
			get;
			set;
		}
		

        
        public virtual Nullable<int> IDOPERATOR
		{
			get;
			set;
		}
		


        public virtual Nullable<bool> CUTOFF
		{
			get;
			set;
		}
		

        public virtual Nullable<int> IDPRODUCT_TEMPLATE
		{
			get;
			set;
		}
		

        public virtual Nullable<int> IDPRODUCT_PROFILE
		{
			get;
			set;
		}

        public virtual Nullable<float> P_LASTCALCULATEDWEIGHT
		{
			get;
			set;
		}

        

        public virtual Nullable<int> SENSLAMINAGE
		{
			get;
			set;
		}
		

        #endregion

        #region Computed Fields
        /// <summary>
        /// The related-record properties are [Computed], so saving the sheet row does not save
        /// them; each holds whatever the caller loaded or the wrappers below created.
        /// </summary>
        [Computed]
        public TSheetField Fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }
        [Computed]
        public List<TSheetFile> Files
        {
            get { return _Files; }
            set { _Files = value; }
        }
        [Computed]
        public TSheetFormat Format
        {
            get { return _Format; }
            set { _Format = value; }
        }
        [Computed]
        public TSheetGeometry GeometryBlob
        {
            get { return _GeometryBlob; }
            set { _GeometryBlob = value; }
        }
        [Computed]
        public TSheetPicture Picture
        {
            get { return _Picture; }
            set { _Picture = value; }
        }
        [Computed]
        public TSheetSpecificOffset Offsets
        {
            get { return _Offsets; }
            set { _Offsets = value; }
        }
        [Computed]
        public TOperator Operator
        {
            get { return _Operator; }
            set { _Operator = value; }
        }

        /// <summary>
        /// These six names are static, so a value set through one sheet is seen by every sheet in
        /// the process.
        /// </summary>
        [Computed]
        public static string FieldName1 { get; set; }
        [Computed]
        public static string FieldName2 { get; set; }
        [Computed]
        public static string FieldName3 { get; set; }
        [Computed]
        public static string FieldName4 { get; set; }
        [Computed]
        public static string FieldName5 { get; set; }
        [Computed]
        public static string FieldName6 { get; set; }
        /// <summary>
        /// Reads the operator's NAME, or null when no operator is loaded. The setter renames an
        /// existing operator in place; otherwise it creates one, carrying IDOPERATOR only when that
        /// is above zero. A null IDOPERATOR compares false with &gt; 0, so it takes the second
        /// branch and the new operator keeps its default id.
        /// </summary>
        [Computed]
        public string OperatorName
        {
            get
            {
                if (_Operator != null)
                    return _Operator.NAME;
                return null;
            }
            set
            {
                if (this.IDOPERATOR > 0)
                {
                    if (_Operator != null)
                        _Operator.NAME = value;
                    else
                    {
                        if (this.IDOPERATOR == null) this.IDOPERATOR = 0;
                        this._Operator = new TOperator() { IDOPERATOR = this.IDOPERATOR.Value, NAME = value };
                    }
                }
                else
                {
                    if (_Operator == null)
                        _Operator = new TOperator() { NAME = value };
                    else
                        _Operator.NAME = value;
                }
            }
        }
        /// <summary>
        /// Each of the five offset properties forwards to _Offsets and reads null when it is
        /// absent. On write it updates the existing record, whose IDSHEET stays as it was, or
        /// creates one; the new record gets this sheet's IDSHEET only when that is above zero, and
        /// only the written offset is set, the others left at their defaults.
        /// </summary>
        [Computed]
        public float? OFFSETXMAX
        {
            get
            {
                if (_Offsets != null)
                    return _Offsets.OFFSETXMAX;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Offsets != null)
                        _Offsets.OFFSETXMAX = value;
                    else
                        _Offsets = new TSheetSpecificOffset() { IDSHEET = this.IDSHEET, OFFSETXMAX = value };
                }
                else
                {
                    if (_Offsets == null)
                        _Offsets = new TSheetSpecificOffset() { OFFSETXMAX = value };
                    else
                        _Offsets.OFFSETXMAX = value;
                }
            }
        }
        [Computed]
        public float? OFFSETXMIN
        {
            get
            {
                if (_Offsets != null)
                    return _Offsets.OFFSETXMIN;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Offsets != null)
                        _Offsets.OFFSETXMIN = value;
                    else
                        _Offsets = new TSheetSpecificOffset() { IDSHEET = this.IDSHEET, OFFSETXMIN = value };
                }
                else
                {
                    if (_Offsets == null)
                        _Offsets = new TSheetSpecificOffset() { OFFSETXMIN = value };
                    else
                        _Offsets.OFFSETXMIN = value;
                }
            }
        }
        [Computed]
        public float? OFFSETYMAX
        {
            get
            {
                if (_Offsets != null)
                    return _Offsets.OFFSETYMAX;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Offsets != null)
                        _Offsets.OFFSETYMAX = value;
                    else
                        _Offsets = new TSheetSpecificOffset() { IDSHEET = this.IDSHEET, OFFSETYMAX = value };
                }
                else
                {
                    if (_Offsets == null)
                        _Offsets = new TSheetSpecificOffset() { OFFSETYMAX = value };
                    else
                        _Offsets.OFFSETYMAX = value;
                }
            }
        }
        [Computed]
        public float? OFFSETYMIN
        {
            get
            {
                if (_Offsets != null)
                    return _Offsets.OFFSETYMIN;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Offsets != null)
                        _Offsets.OFFSETYMIN = value;
                    else
                        _Offsets = new TSheetSpecificOffset() { IDSHEET = this.IDSHEET, OFFSETYMIN = value };
                }
                else
                {
                    if (_Offsets == null)
                        _Offsets = new TSheetSpecificOffset() { OFFSETYMIN = value };
                    else
                        _Offsets.OFFSETYMIN = value;
                }
            }
        }
        [Computed]
        public float? POFFSET
        {
            get
            {
                if (_Offsets != null)
                    return _Offsets.POFFSET;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Offsets != null)
                        _Offsets.POFFSET = value;
                    else
                        _Offsets = new TSheetSpecificOffset() { IDSHEET = this.IDSHEET, POFFSET = value };
                }
                else
                {
                    if (_Offsets == null)
                        _Offsets = new TSheetSpecificOffset() { POFFSET = value };
                    else
                        _Offsets.POFFSET = value;
                }
            }
        }

        /// <summary>
        /// FIELD1 to FIELD6 and COMMENT follow the offset pattern on _Fields: null on read without
        /// a record, created on first write with IDSHEET copied only for a saved sheet. Example:
        /// writing FIELD2 on a sheet with IDSHEET 0 creates a TSheetField holding just FIELD2 with
        /// its default id, and nothing in this class updates that id later.
        /// </summary>
        [Computed]
        public string FIELD1
        {
            get
            {
                if (_Fields != null)
                    return _Fields.FIELD1;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Fields != null)
                        _Fields.FIELD1 = value;
                    else
                    {
                        _Fields = new TSheetField() { IDSHEET = this.IDSHEET, FIELD1 = value };
                    }
                }
                else
                {
                    if (_Fields == null)
                        _Fields = new TSheetField() { FIELD1 = value };
                    else
                        _Fields.FIELD1 = value;
                }
            }
        }
        [Computed]
        public string FIELD2
        {
            get
            {
                if (_Fields != null)
                    return _Fields.FIELD2;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Fields != null)
                        _Fields.FIELD2 = value;
                    else
                    {
                        _Fields = new TSheetField() { IDSHEET = this.IDSHEET, FIELD2 = value };
                    }
                }
                else
                {
                    if (_Fields == null)
                        _Fields = new TSheetField() { FIELD2 = value };
                    else
                        _Fields.FIELD2 = value;
                }
            }
        }
        [Computed]
        public string FIELD3
        {
            get
            {
                if (_Fields != null)
                    return _Fields.FIELD3;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Fields != null)
                        _Fields.FIELD3 = value;
                    else
                    {
                        _Fields = new TSheetField() { IDSHEET = this.IDSHEET, FIELD3 = value };
                    }
                }
                else
                {
                    if (_Fields == null)
                        _Fields = new TSheetField() { FIELD3 = value };
                    else
                        _Fields.FIELD3 = value;
                }
            }
        }
        [Computed]
        public string FIELD4
        {
            get
            {
                if (_Fields != null)
                    return _Fields.FIELD4;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Fields != null)
                        _Fields.FIELD4 = value;
                    else
                    {
                        _Fields = new TSheetField() { IDSHEET = this.IDSHEET, FIELD4 = value };
                    }
                }
                else
                {
                    if (_Fields == null)
                        _Fields = new TSheetField() { FIELD4 = value };
                    else
                        _Fields.FIELD4 = value;
                }
            }
        }
        [Computed]
        public string FIELD5
        {
            get
            {
                if (_Fields != null)
                    return _Fields.FIELD5;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Fields != null)
                        _Fields.FIELD5 = value;
                    else
                    {
                        _Fields = new TSheetField() { IDSHEET = this.IDSHEET, FIELD5 = value };
                    }
                }
                else
                {
                    if (_Fields == null)
                        _Fields = new TSheetField() { FIELD5 = value };
                    else
                        _Fields.FIELD5 = value;
                }
            }
        }
        [Computed]
        public string FIELD6
        {
            get
            {
                if (_Fields != null)
                    return _Fields.FIELD6;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Fields != null)
                        _Fields.FIELD6 = value;
                    else
                    {
                        _Fields = new TSheetField() { IDSHEET = this.IDSHEET, FIELD6 = value };
                    }
                }
                else
                {
                    if (_Fields == null)
                        _Fields = new TSheetField() { FIELD6 = value };
                    else
                        _Fields.FIELD6 = value;
                }
            }
        }
        [Computed]
        public string COMMENT
        {
            get
            {
                if (_Fields != null)
                    return _Fields.COMMENT;
                return null;
            }
            set
            {
                if (IDSHEET > 0)
                {
                    if (_Fields != null)
                        _Fields.COMMENT = value;
                    else
                    {
                        _Fields = new TSheetField() { IDSHEET = this.IDSHEET, COMMENT = value };
                    }
                }
                else
                {
                    if (_Fields == null)
                        _Fields = new TSheetField() { COMMENT = value };
                    else
                        _Fields.COMMENT = value;
                }
            }
        }

        /// <summary>
        /// A string description of the material
        /// </summary>
        [Computed]
        public string Material { get; set; }
        /// <summary>
        /// A string description of the material type
        /// </summary>
        [Computed]
        public string MaterialType { get; set; }
        /// <summary>
        /// A string description of the customer
        /// </summary>
        [Computed]
        public string Customer { get; set; }
        [Computed]
        public string PSUPPLIER { get; set; }
        /// <summary>
        /// A calculated value. The length value normalized by the sheet angle
        /// </summary>
        [Computed]
        public double pLengthDisplay { get; set; }
        /// <summary>
        /// A calculated value. The height value normalized by the sheet angle
        /// </summary>
        [Computed]
        public double pHeightDisplay { get; set; }
        /// <summary>
        /// A calculated value. The value calculated from the Price/Kg times the Weight
        /// </summary>
        [Computed]
        public double PrixStock { get; set; }
        /// <summary>
        /// A calculated value. The displayed surface of the sheet
        /// </summary>
        [Computed]
        public double SurfaceDisplay { get; set; }
        /// <summary>
        /// A calculated value. A string displaying the sheet shape
        /// </summary>
        [Computed]
        public string ShapeValue { get; set; }
        /// <summary>
        /// A calculated value. A string containing the last calculated weight times the quantity
        /// </summary>
        [Computed]
        public string Weight { get; set; }
        [Computed]
        public double ColorizeStockLimit { get; set; }

        /// <summary>
        /// Forwards to _Picture.PICTURE. Unlike the offset and field wrappers, both create paths
        /// copy IDSHEET into the new TSheetPicture, so an unsaved sheet yields a picture record
        /// holding its current id, such as 0.
        /// </summary>
        [Computed]
        public virtual byte[] PictureBA
        {
            get {
                if (_Picture != null)
                    return _Picture.PICTURE;
                return null;
            }
            set
            {
                if (this.IDSHEET > 0)
                {
                    if (_Picture != null)
                        _Picture.PICTURE = value;
                    else
                        _Picture = new TSheetPicture() { IDSHEET = this.IDSHEET, PICTURE = value };
                }
                else
                {
                    if (_Picture == null)
                        _Picture = new TSheetPicture() {IDSHEET = this.IDSHEET, PICTURE = value };
                    else
                        _Picture.PICTURE = value;
                }
            }
        }
        /// <summary>
        /// Decodes the geometry lazily: on first read, with no cached value and blob bytes present,
        /// the bytes are deserialized once and kept in _Geometry; later reads return the cache even
        /// if GeometryBlob changes. Returns null when there is no blob or no bytes. The setter only
        /// replaces the cache, so the blob stays stale until RefreshGeometryBlob runs.
        /// </summary>
        [Computed]
        public SheetGeometry Entities
        {
            get
            {
                if (_Geometry == null && GeometryBlob != null && GeometryBlob.GEOMETRY != null)
                {
                    // The stream wraps the blob array for reading and is disposed once decoding
                    // ends.
                    using (Stream ms = new MemoryStream(this.GeometryBlob.GEOMETRY))
                    {
                        // Only the legacy format is decoded; with the switch off this throws
                        // before anything is cached, so _Geometry stays null and the next read
                        // tries again.
                        if (UseLegacySerializer)
                            _Geometry = LegacySheetSerializer.DeserializeSheetGeometry(ms);
                        else
                            throw new System.NotImplementedException("Protobuf sheet serialization not implemented");
                    }
                }
                return _Geometry;
            }
            set
            { _Geometry = value; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Writes the cached geometry back into GeometryBlob so it can be saved, creating the blob
        /// record when none exists. A null cache clears GEOMETRY, and the cache is null until
        /// Entities is read or set, so calling this on a freshly loaded sheet without touching
        /// Entities empties the stored bytes.
        /// </summary>
        public void RefreshGeometryBlob()
        {
            // The new blob record takes the current IDSHEET, so on an unsaved sheet it holds 0.
            if (GeometryBlob == null)
            {
                GeometryBlob = new TSheetGeometry();
                GeometryBlob.IDSHEET = this.IDSHEET;
            }
            if (_Geometry != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Serializing into a fresh stream and copying it out afterwards means GEOMETRY
                    // is replaced only after serialization succeeds; an exception leaves the old
                    // bytes in place.
                    if (UseLegacySerializer)
                        LegacySheetSerializer.SerializeSheetGeometry(ms, _Geometry);
                    else
                        throw new System.NotImplementedException("Prorobuf sheet serializer not implemented");

                    // ToArray copies the whole stream into a new array, which replaces the
                    // previous bytes.
                    GeometryBlob.GEOMETRY = ms.ToArray();
                }
            }
            else {
                GeometryBlob.GEOMETRY = null;
            }
        }

        /// <summary>
        /// Sets the default value for some properties when loading a sheet.
        /// </summary>
        /// <param name="Force">If true, always set the default values, if false only do it when not yet set.</param>
        public void SetDefaultValues(Boolean Force = false)
        {
            // Force overwrites each listed column; otherwise ?? keeps any non-null value. Example:
            // IDREFERENCE null becomes -1 in both modes, while IDREFERENCE 7 stays 7 unless Force
            // is true. IDPRODUCT_TEMPLATE is the one id that defaults to 1 and ISNOTINNERSHEET the
            // one flag that defaults to true; columns not listed, such as QUANTITY or PRICEKG, are
            // left untouched either way.
            if (Force)
            {
                IDCUSTOMER = 0;
                IDREFERENCE = -1;
                INDEXNESTEDSHEET = 0;
                GHOST = false;
                ORIGINALCODE = "";
                MAXWAISTEIDX = 0;
                IDSHEETREF = 0;
                INNERMULTIPLICITE = 0;
                CUTTED = false;
                SYMXY = 0;
                ORDERED = false;
                ISNOTINNERSHEET = true;
                PREV = 0;
                MT = 0;
                YR = 0;
                IDPRODUCT_TEMPLATE = 1;
                IDPRODUCT_PROFILE = 0;
                P_LASTCALCULATEDWEIGHT = 0;
            }
            else
            {
                IDCUSTOMER = IDCUSTOMER ?? 0;
                IDREFERENCE = IDREFERENCE ?? -1;
                INDEXNESTEDSHEET = INDEXNESTEDSHEET ?? 0;
                GHOST = GHOST ?? false;
                ORIGINALCODE = ORIGINALCODE ?? "";
                MAXWAISTEIDX = MAXWAISTEIDX ?? 0;
                IDSHEETREF = IDSHEETREF ?? 0;
                INNERMULTIPLICITE = INNERMULTIPLICITE ?? 0;
                CUTTED = CUTTED ?? false;
                SYMXY = SYMXY ?? 0;
                ORDERED = ORDERED ?? false;
                ISNOTINNERSHEET = ISNOTINNERSHEET ?? true;
                PREV = PREV ?? 0;
                MT = MT ?? 0;
                YR = YR ?? 0;
                IDPRODUCT_TEMPLATE = IDPRODUCT_TEMPLATE ?? 1;
                IDPRODUCT_PROFILE = IDPRODUCT_PROFILE ?? 0;
                P_LASTCALCULATEDWEIGHT = P_LASTCALCULATEDWEIGHT ?? 0;
            }
        }

        /// <summary>
        /// Derives the display-only members from the columns and also rewrites columns: PRICEKG and
        /// P_LASTCALCULATEDWEIGHT may be reset to 0, and SHAPE and HOLES are replaced from the
        /// geometry. Reading Entities here can deserialize the blob, so this method inherits that
        /// getter's exception when UseLegacySerializer is false.
        /// </summary>
        public void RefreshComputedProperties()
        {
            var sh = (TSheet)this;
            // Null and empty descriptions both display as [None].
            if (String.IsNullOrEmpty(sh.Material))
                sh.Material = "[None]";
            if (String.IsNullOrEmpty(sh.MaterialType))
                sh.MaterialType = "[None]";



            // The display angle is the sum of both angle columns, with null read as 0, made
            // non-negative by Math.Abs. Example: SHEETANGLE 180 and NSHEETANGLE 90 give 270, so
            // length and height swap.
            double fAngle = Math.Abs(sh.SHEETANGLE.GetValueOrDefault() + sh.NSHEETANGLE.GetValueOrDefault());
            // Display sizes start from the stored PLENGTH and PHEIGHT, with null read as 0, and
            // are swapped below for quarter turns.
            sh.pLengthDisplay = sh.PLENGTH ?? 0;
            sh.pHeightDisplay = sh.PHEIGHT ?? 0;

            // A null SHAPE matches neither enum value and falls through to Free. Rectangles swap
            // length and height only at exactly 90 or 270, with no wrap, so a sum of 450 leaves a
            // rectangle unswapped.
            if ((sh.SHAPE == (short)CAMData.Data.E_ShapeType.Rectangular))
            {
                sh.ShapeValue = "Rect.";

                if (fAngle == 90 || fAngle == 270)
                {
                    Double fTmp = sh.pLengthDisplay;
                    sh.pLengthDisplay = sh.pHeightDisplay;
                    sh.pHeightDisplay = fTmp;
                }
            }
            else
            {
                if (sh.SHAPE == (short)CAMData.Data.E_ShapeType.Skeleton)
                {
                    sh.ShapeValue = "Skel.";
                }
                else
                {
                    sh.ShapeValue = "Free";
                }

                if (fAngle < 0) fAngle = 360 + fAngle;
                // One full turn is removed, and only once: 450 becomes 90 and swaps, while 810
                // becomes 450 and does not.
                if (fAngle > 360) fAngle -= 360;

                if (fAngle == 90 || fAngle == 270)
                {
                    Double fTmp = sh.pLengthDisplay;
                    sh.pLengthDisplay = sh.pHeightDisplay;
                    sh.pHeightDisplay = fTmp;
                }
            }


            // Filling PRICEKG here lets the price calculation below read .Value without a null
            // check, and the 0 is written to the column itself. SurfaceDisplay is not computed in
            // this method, only clamped, so a negative value becomes 0 and any positive value set
            // by the caller stays.
            if (sh.PRICEKG == null) sh.PRICEKG = 0;
            if (sh.SurfaceDisplay <= 0) sh.SurfaceDisplay = 0;

            // Lifted comparisons make a null weight or quantity fail this test. Example: weight
            // 2.5, quantity 4 and PRICEKG 3 give Weight "10" and PrixStock 30, with Weight
            // formatted in the current culture by Convert.ToString. Otherwise both display values
            // are 0 and the weight column itself is reset to 0.
            if (sh.P_LASTCALCULATEDWEIGHT > 0 && sh.QUANTITY > 0)
                {
                    sh.Weight = Convert.ToString(sh.P_LASTCALCULATEDWEIGHT * sh.QUANTITY);
                    sh.PrixStock = (double)sh.P_LASTCALCULATEDWEIGHT.GetValueOrDefault() * sh.QUANTITY.Value * sh.PRICEKG.Value;
                }
                else
                {
                    sh.Weight = "0";
                    sh.PrixStock = 0;
                    sh.P_LASTCALCULATEDWEIGHT = 0;
                }

                // The condition holds whenever Entities is not null, whatever SHAPE is. SHAPE and
                // HOLES are then taken from the geometry, after ShapeValue and the length and
                // height swap above were decided from the previous SHAPE, so those display values
                // can lag one call behind a shape change.
                if (sh.SHAPE > 0 && sh.Entities != null || sh.Entities != null)
                {
                    // The cast stores the shape returned by GetDBShape in the column's short type.
                    sh.SHAPE = (short)sh.Entities.GetDBShape();
                    sh.HOLES = (sh.Entities).GetDBHoles();
                }
        }

        #endregion
    }
}
