/*
 * Maps a part row and its side tables for fields, geometry and picture through Dapper.Contrib, and
 * derives part metrics from the part's geometry. Scalar columns are written directly. The extra
 * text fields, the operator name and the picture go through wrapper properties that create their
 * companion objects on first write. Geometry is stored as bytes in a TPartGeometry: Entities
 * deserializes those bytes lazily and caches the result, RefreshGeometryBlob writes the cache
 * back, and RefreshComputedFields reads it to fill counts, lengths, surfaces, box sizes and
 * weight. The static UseLegacySerializer flag picks the byte format for both directions, so reads
 * and writes must agree on it.
 */
using System;
using System.Linq;
using Dapper.Contrib.Extensions;
using CAMData.Data.Serialization;

using CAMData.Data.Model;
using CAMData.CAMGeometry;
using ACADColorMgr;
using devDept.Geometry;
using devDept.Eyeshot.Control;
using System.IO;

namespace CAMData.Data
{
    /// <summary>
    /// Dapper.Contrib maps this class to the PART table. Properties marked [Computed] are left out
    /// of its inserts and updates, so only the plain column properties are written.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("PART")]
    public class TPart
    {
        /// <summary>
        /// Backing object for FIELD1 to FIELD8; it stays null until one of them is set or Fields is
        /// assigned.
        /// </summary>
        private TPartField _Fields;
        /// <summary>
        /// Backing object for OPERATOR; the OPERATOR setter creates it on first write when it is
        /// null.
        /// </summary>
        private TOperator _Operator;
        /// <summary>
        /// Cache of the deserialized geometry. Entities fills it lazily, and RefreshGeometryBlob
        /// reads it directly.
        /// </summary>
        private PartGeometry _Geometry;

        /// <summary>
        /// [Key] marks IDPart as generated by the database, so it is 0 on a part that has not been
        /// inserted yet. Equals, GetHashCode and the side-table setters all branch on that.
        /// </summary>
        [Key]
        public virtual int IDPart { get; set; }

        public virtual int? IDCUSTOMER { get; set; }
        public virtual string NAME { get; set; }
        public virtual bool? GHOST { get; set; }
        public virtual string PFILE { get; set; }
        public virtual DateTime? FILEDATE { get; set; }
        public virtual DateTime? PARTDATE { get; set; }
        public virtual int? IDMATERIAL { get; set; }
        public virtual int? IDMATERIALTYPE { get; set; }
        public virtual int? IDTHICKNESS { get; set; }
        public virtual int? IDMACHINE { get; set; }
        public virtual int? IDRULE { get; set; }
        public virtual float? WEIGHT { get; set; }
        public virtual float? SURFACE { get; set; }
        public virtual float? CUTTINGLENGTH { get; set; }
        public virtual float? OUTERRECTANGLEX { get; set; }
        public virtual float? OUTERRECTANGLEY { get; set; }
        public virtual float? OUTERRECTANGLEANGLE { get; set; }
        public virtual bool? ALLOWROTATION { get; set; }
        public virtual short? SYMETRY { get; set; }
        public virtual bool? FILLINGPART { get; set; }
        public virtual short? SHAPE { get; set; }
        public virtual string DESCRIPTION { get; set; }
        public virtual bool? DELETEAFTERNESTING { get; set; }
        public virtual bool? NESTOPTIM { get; set; }
        public virtual short? ANGLEMODE { get; set; }
        public virtual string ANGLES { get; set; }
        public virtual int? TONEST { get; set; }
        public virtual short? QUALITY { get; set; }
        public virtual short? COLOR { get; set; }
        public virtual float? HOLESURFACE { get; set; }
        public virtual bool? ALLOWMARKINGAUTO { get; set; }
        public virtual DateTime? LASTUSEDATE { get; set; }
        public virtual bool? ALLOWAUTOFILLET { get; set; }
        public virtual int? CUTTINGCTRNB { get; set; }
        public virtual int? MARKINGCTRNB { get; set; }
        public virtual int? EVT600CTRNB { get; set; }
        public virtual int? EVT610CTRNB { get; set; }
        public virtual int? CUTTED { get; set; }
        public virtual int? REALLYCUTTED { get; set; }
        public virtual short? MT { get; set; }
        public virtual short? YR { get; set; }
        public virtual float? MANUFACTURINGTIME { get; set; }
        public virtual float? THICKNESS { get; set; }
        public virtual int? IDOPERATOR { get; set; }
        public virtual bool? CHECKMATPROVIDED { get; set; }
        public virtual int? COMMONCUTPARTQTY { get; set; }
        public virtual int? COMMONCUTIDPART { get; set; }
        public virtual string CCPU { get; set; }
        public virtual float? PARTWIDTH { get; set; }
        public virtual float? PARTHEIGHT { get; set; }
        public virtual int TAG { get; set; }

        /// <summary>
        /// Companion row holding the serialized geometry bytes; it can exist while _Geometry is
        /// still null.
        /// </summary>
        private TPartGeometry _GeometryBlob = null;
        /// <summary>
        /// Companion row for the picture bytes, created by the PictureBA setter when none exists.
        /// </summary>
        private TPartPicture _Picture = null;

        /// <summary>
        /// Two parts are equal when they share a nonzero IDPart, or when both are unsaved (IDPart
        /// 0) and have the same NAME. For example, two new parts named "A" are equal, but a saved
        /// part 12 named "A" and an unsaved part named "A" are not.
        /// </summary>
        public override bool Equals(object obj)
        {
            TPart part = obj as TPart;
            if (part != null && ((part.IDPart == IDPart && IDPart != 0) || (part.NAME == NAME && IDPart == 0 && part.IDPart == 0)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns IDPart as the hash, so a part can serve as a dictionary or set key only once it
        /// has a nonzero ID. An unsaved part throws here instead of hashing by NAME.
        /// </summary>
        public override int GetHashCode()
        {
            if (IDPart != 0)
                return IDPart;
            throw new Exception("TPart must have an ID to be used as dictionary key!");
        }

        /// <summary>
        /// Normalizes the rotation settings. A null ANGLEMODE becomes 2, and ANGLES is then left
        /// alone. Otherwise ANGLES is rewritten for three exact inputs, and any other value,
        /// including null or empty, is kept.
        /// </summary>
        public void FixRotation()
        {
            if (ANGLEMODE == null)
            {
                ANGLEMODE = 2;
            }
            else
            {
                if (!string.IsNullOrEmpty(ANGLES))
                {
                    // "0" becomes "1" only when ALLOWROTATION is true; with false or null it stays
                    // "0". A trimmed "0 90" also becomes "1", and a trimmed "90 180 270" becomes
                    // "90", whatever ALLOWROTATION holds.
                    if (ALLOWROTATION == true && ANGLES == "0")
                    {
                        ANGLES = "1";
                    }
                    else if (!string.IsNullOrEmpty(ANGLES) && ANGLES.Trim() == "0 90")
                    {
                        ANGLES = "1";
                    }
                    else if (!string.IsNullOrEmpty(ANGLES) && ANGLES.Trim() == "90 180 270")
                    {
                        ANGLES = "90";
                    }
                }
            }
        }

        [Computed]
        public TPartField Fields { get { return _Fields; } set { _Fields = value; } }

        [Computed]
        public TPartGeometry GeometryBlob { get { return _GeometryBlob; } set { _GeometryBlob = value; } }

        [Computed]
        public TPartPicture Picture { get { return _Picture; } set { _Picture = value; } }

        [Computed]
        public TOperator Operator { get { return _Operator; } set { _Operator = value; } }

        [Computed]
        public Model.Material Material { get; set; }

        /// <summary>
        /// These six labels are static, so they are shared by every TPart instance rather than
        /// stored per row.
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
        /// True only when SYMETRY is 0 (symmetric in X and Y). Setting true stores 0 and setting
        /// false stores 3 (no symmetry), so the value read back is the value that was set.
        /// </summary>
        [Computed]
        public bool SymetryType
        {
            get
            {
                return SYMETRY == 0;
            }
            set
            {
                SYMETRY = value ? (short?)0 : (short?)3;
            }
        }

        /// <summary>
        /// Reads the ANGLES and ALLOWROTATION pair. An exact, untrimmed ANGLES string matching one
        /// of the listed codes wins first. After that, ALLOWROTATION alone decides, and null counts
        /// as no rotation. For example, ANGLES "90 180" with ALLOWROTATION true falls through to
        /// RTALL.
        /// </summary>
        [Computed]
        public RotationType RotationType { get 
            { 
                if(ANGLES == "0" && ALLOWROTATION == false) 
                    return RotationType.RTNone; 
                if(ANGLES == "180" && ALLOWROTATION == true) 
                    return RotationType.RT180;
                if(ANGLES == "90" && ALLOWROTATION == true) 
                    return RotationType.RT90;
                if(ANGLES == "1180" && ALLOWROTATION == true) 
                    return RotationType.RT1AND180;
                if(ANGLES == "1" && ALLOWROTATION == true) 
                    return RotationType.RTALL;

                // Fallback for any other ANGLES value, including null; a null ALLOWROTATION
                // reaches the final RTNone.
                if (ALLOWROTATION == false) return RotationType.RTNone;
                if (ALLOWROTATION == true) return RotationType.RTALL;
                return RotationType.RTNone; 
            } 
            // Writes both ANGLES and ALLOWROTATION, so the getter reads back the value that was
            // set. A value outside the listed cases leaves both properties unchanged.
            set 
            {
                switch (value)
                {
                    case RotationType.RTNone:
                        ANGLES = "0";
                        ALLOWROTATION = false;
                        break;
                    case RotationType.RT180:
                        ANGLES = "180";
                        ALLOWROTATION = true;
                        break;
                    case RotationType.RT90:
                        ANGLES = "90";
                        ALLOWROTATION = true;
                        break;
                    case RotationType.RT1AND180:
                        ANGLES = "1180";
                        ALLOWROTATION = true;
                        break;
                    case RotationType.RTALL:
                        ANGLES = "1";
                        ALLOWROTATION = true;
                        break;
                }
            } 
        }

        /// <summary>
        /// Reads through to _Fields and returns null when no field row exists. The setter creates
        /// the TPartField on first write. IDPART is copied into the new row only if IDPart is
        /// already positive, so a row created before the part is saved keeps a null IDPART even
        /// after IDPart is assigned. FIELD2 to FIELD8 follow the same pattern.
        /// </summary>
        [Computed]
        public string FIELD1 { get { return (_Fields != null) ? _Fields.FIELD1 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD1 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD1 = value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD1 = value };
                    }
                    else
                    {
                        _Fields.FIELD1 = value;
                    }
                }
            }
        }

        [Computed]
        public string FIELD2 { get { return (_Fields != null) ? _Fields.FIELD2 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD2 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD2 = value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD2 = value };
                    }
                    else
                    {
                        _Fields.FIELD2 = value;
                    }
                }
            }
        }

        [Computed]
        public string FIELD3 { get { return (_Fields != null) ? _Fields.FIELD3 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD3 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD3 = value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD3 = value };
                    }
                    else
                    {
                        _Fields.FIELD3 = value;
                    }
                }
            }
        }

        [Computed]
        public string FIELD4 { get { return (_Fields != null) ? _Fields.FIELD4 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD4 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD4 = value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD4 = value };
                    }
                    else
                    {
                        _Fields.FIELD4 = value;
                    }
                }
            }
        }

        [Computed]
        public string FIELD5 { get { return (_Fields != null) ? _Fields.FIELD5 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD5 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD5 = value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD5 = value };
                    }
                    else
                    {
                        _Fields.FIELD5 = value;
                    }
                }
            }
        }

        [Computed]
        public string FIELD6 { get { return (_Fields != null) ? _Fields.FIELD6 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD6 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD6= value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD6 = value };
                    }
                    else
                    {
                        _Fields.FIELD6 = value;
                    }
                }
            }
        }
        /// <summary>
        /// FIELD7 and FIELD8 exist on TPartField but have no matching static FieldName label,
        /// unlike FIELD1 to FIELD6.
        /// </summary>
        [Computed]
        public string FIELD7
        {
            get { return (_Fields != null) ? _Fields.FIELD7 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD7 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD7 = value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD7 = value };
                    }
                    else
                    {
                        _Fields.FIELD7 = value;
                    }
                }
            }
        }
        [Computed]
        public string FIELD8
        {
            get { return (_Fields != null) ? _Fields.FIELD8 : null; }
            set
            {
                if (IDPart > 0)
                    if (_Fields != null)
                        _Fields.FIELD8 = value;
                    else
                        _Fields = new TPartField { IDPART = IDPart, FIELD8 = value };
                else
                {
                    if (_Fields == null)
                    {
                        _Fields = new TPartField { FIELD8 = value };
                    }
                    else
                    {
                        _Fields.FIELD8 = value;
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the operator's NAME. The setter branches on IDOPERATOR rather than IDPart: a
        /// null or nonpositive IDOPERATOR creates a TOperator with only NAME set. An existing
        /// _Operator only has its name changed, so its ID is not brought back in line with
        /// IDOPERATOR.
        /// </summary>
        [Computed]
        public string OPERATOR { get { return (_Operator != null) ? _Operator.NAME : null; }
            set
            {
                // This is a lifted comparison, so a null IDOPERATOR makes it false.
                if (IDOPERATOR > 0)
                {
                    if (_Operator != null)
                        _Operator.NAME = value;
                    else
                        _Operator = new TOperator { IDOPERATOR = IDOPERATOR ?? default(int), NAME = value };
                }
                else
                {
                    if (_Operator == null)
                    {
                        _Operator = new TOperator { NAME = value };
                    }
                    else
                    {
                        _Operator.NAME = value;
                    }
                }
            }
        }

        /// <summary>
        /// Display-only strings. [Computed] keeps them out of writes to PART, and nothing in this
        /// class sets them.
        /// </summary>
        [Computed]
        public virtual string CUSTOMER { get; set; }
        [Computed]
        public virtual string MACHINENAME { get; set; }
        [Computed]
        public virtual string RULENAME { get; set; }
        [Computed]
        public virtual string MATERIAL { get; set; }
        [Computed]
        public virtual string MATERIALTYPE { get; set; }
        [Computed]
        public virtual string strTHICKNESS { get; set; }

        /// <summary>
        /// Picture bytes, or null when no picture row is attached. The setter follows the FIELD1
        /// pattern and copies IDPart into a new TPartPicture only when it is positive.
        /// </summary>
        [Computed]
        public virtual byte[] PictureBA { get => _Picture?.PICTURE;
        
            set 
            {
                if (IDPart > 0)
                    if (_Picture != null)
                        _Picture.PICTURE = value;
                    else
                        _Picture = new TPartPicture { IDPART = IDPart, PICTURE = value };
                else
                {
                    if (_Picture == null)
                    {
                        _Picture = new TPartPicture { PICTURE = value };
                    }
                    else
                    {
                        _Picture.PICTURE = value;
                    }
                }
            }
        }
        #region Serialisation
        /// <summary>
        /// Deserializes GeometryBlob.GEOMETRY the first time it is read and caches the result in
        /// _Geometry. Later reads return the cache even if the blob bytes change. The setter only
        /// replaces the cache, so the blob stays stale until RefreshGeometryBlob runs. Returns null
        /// when there is neither a cache nor blob bytes.
        /// </summary>
        [Computed]
        public PartGeometry Entities {
            get
            {
                if (_Geometry == null && GeometryBlob != null && GeometryBlob.GEOMETRY != null)
                    using (Stream stream = new MemoryStream(GeometryBlob.GEOMETRY))
                    {
                        // The static flag must match the format the bytes were written in. The
                        // using block disposes the MemoryStream when the method returns.
                        if (UseLegacySerializer)
                            return _Geometry = LegacyPartSerializer.DeserializePartGeometry(stream);
                        else
                            return _Geometry = CAMSerializer.Deserialize<PartGeometry>(stream);
                    }
                return _Geometry;
            }
            set => _Geometry = value;
        }

        /// <summary>
        /// Static, so a single Workspace is shared by all parts; it starts as null.
        /// </summary>
        [Computed]
        public static Workspace ESModel { get; set; } = default(Workspace);

        /// <summary>
        /// Process-wide switch read by both Entities and RefreshGeometryBlob. Changing it between a
        /// write and a later read leaves the stored bytes in a format the reader does not expect.
        /// </summary>
        public static bool UseLegacySerializer = true;
        /// <summary>
        /// Serializes the cached geometry into GeometryBlob, first creating the blob with this
        /// IDPart if none exists. It reads _Geometry directly, not Entities. On a part whose blob
        /// was loaded but never read, the cache is still null and GEOMETRY is set to null, so read
        /// or assign Entities before calling this.
        /// </summary>
        public void RefreshGeometryBlob()
        {
            if (GeometryBlob == null)
            {
                GeometryBlob = new TPartGeometry();
                GeometryBlob.IDPART = IDPart;
            }

            if (_Geometry != null)
            {
                using (var stream = new MemoryStream())
                {
                    if (UseLegacySerializer)
                        LegacyPartSerializer.SerializePartGeometry(stream, _Geometry);
                    else
                        CAMSerializer.Serialize(stream, _Geometry);
                    // ToArray copies everything written to the stream, whatever the current
                    // position.
                    GeometryBlob.GEOMETRY = stream.ToArray();
                }
            }
            else
                GeometryBlob.GEOMETRY = null;
        }
        #endregion
        /// <summary>
        /// Recomputes the stored metrics from Entities and does nothing when there is no geometry
        /// or no External contour. Counts and lengths are written first. Regen is called before the
        /// surface, box and rectangle values are read, and WEIGHT and SHAPE come last.
        /// </summary>
        public void RefreshComputedFields()
        {
            if (Entities == null || Entities.External == null) return;
            // Counts the cut contours: the outer one counts only when IsCutted, plus every contour
            // in the six cut lists. Example: a cut outer contour, 3 internal contours and 2 holes,
            // with nothing else, gives 6.
            CUTTINGCTRNB = (Entities.External.IsCutted ? 1 : 0)
                            + Entities.InternalContours.Count()
                            + Entities.HoleCut.Count()
                            + Entities.OpenClosed.Count()
                            + Entities.OpenOpen.Count()
                            + Entities.CommonCut.Count()
                            + Entities.FlyCut.Count();

            // Marking and event contours are counted separately and add nothing to the cutting
            // length.
            MARKINGCTRNB = Entities.Marking.Count();
            EVT600CTRNB = Entities.Evt600.Count();
            EVT610CTRNB = Entities.Evt610.Count();
            // Sums the lengths of the same contours counted above; the outer length is included
            // only when that contour is cut.
            CUTTINGLENGTH = (float)((Entities.External.IsCutted ? Entities.External.Length() : 0)
                         +  Entities.InternalContours.Sum(x => x.Length())
                         +  Entities.HoleCut.Sum(x => x.Length())
                         +  Entities.OpenClosed.Sum(x => x.Length())
                         +  Entities.OpenOpen.Sum(x => x.Length())
                         +  Entities.CommonCut.Sum(x => x.Length())
                         +  Entities.FlyCut.Sum(x => x.Length()));
            Entities.Regen(0.01, false);
            // Divides by 1,000,000, so a raw Surface of 2,500,000 is stored as 2.5. WEIGHT below
            // uses this scaled value.
            SURFACE = (float)Entities.Surface / 1000000;
            HOLESURFACE = (float)Entities.HoleSurface / 1000000;
            PARTWIDTH = (float)Entities.BoxSize.X;
            PARTHEIGHT = (float)Entities.BoxSize.Y;
            OUTERRECTANGLEANGLE = (float)Entities.OptimizedRectangleAngle;
            OUTERRECTANGLEX = (float)Entities.OptimizedRectangle.X;
            OUTERRECTANGLEY = (float)Entities.OptimizedRectangle.Y;
            // This check runs only after the earlier metrics are written. A missing Material
            // therefore throws with those fields already updated, while WEIGHT and SHAPE keep
            // their previous values.
            if(Material == null)
                throw new NullReferenceException("TPart.Material is mandatory to compute weight");
            // Thickness times scaled surface times density. For example, thickness 5, SURFACE 2.5
            // and density 7.85 give 98.125.
            WEIGHT = (float)(Material.DBThickness.THICKNESS * SURFACE * Material.DBMaterial.DENSITY);
            SHAPE = (short)Entities.External.GetShape(true, 0.04);
        }
    }

    /// <summary>
    /// Plain row shape pairing a part with a nested sheet and its CUTTED and REALLYCUTTED counts;
    /// it has no Table or key attribute.
    /// </summary>
    public class TPartCutted
    {
        public virtual int? IDPART { get; set; }
        public virtual int? IDNESTEDSHEET { get; set; }
        public virtual int? CUTTED { get; set; }
        public virtual int? REALLYCUTTED { get; set; }
    }

    /// <summary>
    /// Cutting time for one combination of machine, part, material, material type, thickness and
    /// rule; it has no Table or key attribute.
    /// </summary>
    public class TPartCutTime
    {

        public virtual int? IDMACHINE { get; set; }
        public virtual int? IDPART { get; set; }
        public virtual int? IDMATERIAL { get; set; }
        public virtual int? IDMATERIALTYPE { get; set; }
        public virtual int? IDTHICKNESS { get; set; }
        public virtual int? IDRULE { get; set; }
        public virtual int? CUTTINGTIME { get; set; }
    }

    /// <summary>
    /// Side table for FIELD1 to FIELD8, one row per part. [ExplicitKey] means the caller supplies
    /// IDPART, which is why TPart copies its IDPart into new rows.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("PART_FIELDS")]
    public class TPartField
    {
        [ExplicitKey]
        public virtual int? IDPART { get; set; }
        public virtual string FIELD1 { get; set; }
        public virtual string FIELD2 { get; set; }
        public virtual string FIELD3 { get; set; }
        public virtual string FIELD4 { get; set; }
        public virtual string FIELD5 { get; set; }
        public virtual string FIELD6 { get; set; }
        public virtual string FIELD7 { get; set; }
        public virtual string FIELD8 { get; set; }
    }

    /// <summary>
    /// One geometry blob per part, keyed by a caller-supplied IDPART. GEOMETRY holds the bytes
    /// written by TPart.RefreshGeometryBlob, in the format chosen by UseLegacySerializer.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("PART_GEOMETRY")]
    public class TPartGeometry
    {
        [ExplicitKey]
        public virtual int? IDPART { get; set; }
        public virtual byte[] GEOMETRY { get; set; }
    }


    /// <summary>
    /// Picture bytes for one part, keyed by a caller-supplied IDPART and filled through
    /// TPart.PictureBA.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("PART_PICTURE")]
    public class TPartPicture
    {
        [ExplicitKey]
        public virtual int? IDPART { get; set; }
        public virtual byte[] PICTURE { get; set; }

    }

    /// <summary>
    /// Post-processor file attached to a machine. PFILE here is raw bytes, unlike the string
    /// TPart.PFILE.
    /// </summary>
    public class TPostProcessor
    {

        public virtual int? IDMACHINE { get; set; }
        public virtual string FILENAME { get; set; }
        public virtual string FILEPATH { get; set; }
        public virtual byte[] PFILE { get; set; }
        public virtual short? FILETYPE { get; set; }
        public virtual string VERSION { get; set; }

    }

    /// <summary>
    /// Two [ExplicitKey] properties make the key composite: one PRICE row per pair of material type
    /// and thickness, with PDATE stored alongside.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("PRICE")]
    public class TPrice
    {
        [ExplicitKey]
        public virtual int? IDMATERIALTYPE { get; set; }
        [ExplicitKey]
        public virtual int? IDTHICKNESS { get; set; }
        public virtual float? PRICE { get; set; }
        public virtual DateTime? PDATE { get; set; }
    }
}
