using System;
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations;
namespace CAMData.Data
{
    /// <summary>
    /// One sheet of a nesting. Time fields are integer seconds, speeds are meters per minute and
    /// lengths are meters. The Q1 to Q5 fields repeat the same measure in five series.
    /// </summary>
    public class TNestedSheet
    {
		
		 public virtual int? IDNESTEDSHEET { get; set; } 
		
		 public virtual int? IDNESTING { get; set; } 
		
		 public virtual int? SHEETINDEX { get; set; } 
		
		 public virtual int? IDSHEET { get; set; } 
		
		 public virtual float? UTILIZATION { get; set; } 
		
		 public virtual int? COPIES { get; set; } 
		
		 /// <summary>
		 /// CUTTED, REALLYCUTTED and DELTAREALLYCUTTED are separate counters; the delta holds the
		 /// extra cut count for multi-site cutting.
		 /// </summary>
		 public virtual int? CUTTED { get; set; } 
		
		 public virtual float? POFFSET { get; set; } 
		
		 public virtual int? REALLYCUTTED { get; set; } 
		
		 public virtual int? NESTEDPARTS { get; set; } 
		
		 public virtual float? XO { get; set; } 
		
		 public virtual float? YO { get; set; } 
		
		/// <summary>
		/// seconds
		/// </summary>
		 public virtual int? CUTTINGTIME { get; set; } 
		
		/// <summary>
		/// seconds
		/// </summary>
		 public virtual int? OVERALLCUTTINGTIME { get; set; } 
		
		/// <summary>
		/// seconds
		/// </summary>
		 public virtual int? LEADINOUT { get; set; } 
		
		/// <summary>
		/// seconds
		/// </summary>
		 public virtual int? MARKING { get; set; } 
		
		/// <summary>
		/// seconds
		/// </summary>
		 public virtual int? MOVING { get; set; } 
		
		 public virtual float? USEDLENGTH { get; set; } 
		
		 public virtual float? USEDHEIGHT { get; set; } 
		
		/// <summary>
		/// program path
		/// </summary>
		 public virtual string IDPROGRAM { get; set; } 
		 public virtual float? SKELETONSURFACE { get; set; } 
		
		/// <summary>
		/// in meters
		/// </summary>
		 public virtual int? SKELETONHIDE { get; set; } 
		
		 public virtual int? INNERCTRINDEX { get; set; } 
		
		 public virtual float? PARTSSURFACE { get; set; } 
		
		 public virtual float? PARTSWEIGHT { get; set; } 
		
		/// <summary>
		/// in meters
		/// </summary>
		 public virtual float? CUTTINGLENGTH { get; set; } 
		
		 public virtual int? NBPERCING { get; set; } 
		
		/// <summary>
		/// (PI) angle in degree
		/// </summary>
		 public virtual int? SHEETANGLE { get; set; } 
		
		/// <summary>
		/// SYMXY possible value  0 none 1 X 2 Y 3
		/// </summary>
		 public virtual short? SYMXY { get; set; } 
		
		 public virtual DateTime? LASTUSEDATE { get; set; } 
		
		/// <summary>
		/// in mm decal in X
		/// </summary>
		 public virtual float? LEFTOFFSET { get; set; } 
		
		/// <summary>
		/// in mm decal in X
		/// </summary>
		 public virtual float? RIGHTOFFSET { get; set; } 
		
		/// <summary>
		/// in mm decal in Y
		/// </summary>
		 public virtual float? UPOFFSET { get; set; } 
		
		/// <summary>
		/// in mm decal in Y
		/// </summary>
		 public virtual float? DOWNOFFSET { get; set; } 
		
		 public virtual int? IDMACHINE { get; set; } 
		
		 public virtual string TECHNOLOGY { get; set; } 
		
		 public virtual short? YR { get; set; } 
		
		 public virtual short? MT { get; set; } 
		 public virtual short? ETAT { get; set; } 
		
		 public virtual int? IDRULE { get; set; } 
		
		 public virtual bool? SEPARATEDPERCING { get; set; } 
		
		 public virtual bool? AUTOMATICROUNDED { get; set; } 
		
		 public virtual string MACHINEPARAMS { get; set; } 
		
		/// <summary>
		/// Material unique identifier.
		/// </summary>
		 public virtual int? IDMATERIAL { get; set; } 
		
		/// <summary>
		/// The nessting Material type unique identifier. Item of thisr material.
		/// </summary>
		 public virtual int? IDMATERIALTYPE { get; set; } 
		
		/// <summary>
		/// The thickness unique identifier.
		/// </summary>
		 public virtual int? IDTHICKNESS { get; set; } 
		
		 /// <summary>
		 /// Picture and geometry are referenced here by id, and PICTURE and GEOMETRY also keep the
		 /// raw bytes directly.
		 /// </summary>
		 public virtual int? IDNESTED_SHEET_PICTURE { get; set; } 
		
		 public virtual int? IDNESTED_SHEET_GEOMETRY { get; set; } 
		 public virtual int? IDOPERATOR { get; set; } 
		 public virtual float? WAISTERATE { get; set; } 
		 public virtual string Comment { get; set; } 
		
		/// <summary>
		/// JSON Associated geometry of this object.
		/// </summary>
		 public virtual Byte[] GEOMETRY { get; set; } 
		
		/// <summary>
		/// The customer unique identifier.
		/// </summary>
		 public virtual int? IDCUSTOMER { get; set; } 
		
		/// <summary>
		/// REALLYCUTTED COMPLEMENTARY FOR MULTI SITE CUTTING
		/// </summary>
		 public virtual int? DELTAREALLYCUTTED { get; set; } 
		
		/// <summary>
		/// speed in meters/minute
		/// </summary>
		public virtual float? CUTTINGSPEEDQ5 { get; set; } 

		/// <summary>
		/// speed in meters/minute
		/// </summary>
		public virtual float? CUTTINGSPEEDQ4 { get; set; } 

		/// <summary>
		/// speed in meters/minute
		/// </summary>
		public virtual float? CUTTINGSPEEDQ3 { get; set; } 

		/// <summary>
		/// speed in meters/minute
		/// </summary>
		public virtual float? CUTTINGSPEEDQ2 { get; set; } 

		/// <summary>
		/// speed in meters/minute
		/// </summary>
		public virtual float? CUTTINGSPEEDQ1 { get; set; } 


		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? CUTTINGLENGTHQ5 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? CUTTINGLENGTHQ4 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? CUTTINGLENGTHQ3 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? CUTTINGLENGTHQ2 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? CUTTINGLENGTHQ1 { get; set; } 


		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGSPEEDQ5 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGSPEEDQ4 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGSPEEDQ3 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGSPEEDQ2 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGSPEEDQ1 { get; set; } 


		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGLENGTHQ5 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGLENGTHQ4 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGLENGTHQ3 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGLENGTHQ2 { get; set; } 

		/// <summary>
		/// length in meters
		/// </summary>
		public virtual float? MARKINGLENGTHQ1 { get; set; } 


		/// <summary>
		/// in seconds
		/// </summary>
		public virtual float? PIERCINGTIMEQ5 { get; set; } 

		/// <summary>
		/// in seconds
		/// </summary>
		public virtual float? PIERCINGTIMEQ4 { get; set; } 

		/// <summary>
		/// in seconds
		/// </summary>
		public virtual float? PIERCINGTIMEQ3 { get; set; } 

		/// <summary>
		/// in seconds
		/// </summary>
		public virtual float? PIERCINGTIMEQ2 { get; set; } 

		/// <summary>
		/// in seconds
		/// </summary>
		public virtual float? PIERCINGTIMEQ1 { get; set; } 


		/// <summary>
		/// nothing measured
		/// </summary>
		public virtual int? PIERCINGNUMBERQ5 { get; set; } 

		/// <summary>
		/// nothing measured
		/// </summary>
		public virtual int? PIERCINGNUMBERQ4 { get; set; } 

		/// <summary>
		/// nothing measured
		/// </summary>
		public virtual int? PIERCINGNUMBERQ3 { get; set; } 

		/// <summary>
		/// nothing measured
		/// </summary>
		public virtual int? PIERCINGNUMBERQ2 { get; set; } 

		/// <summary>
		/// nothing measured
		/// </summary>
		public virtual int? PIERCINGNUMBERQ1 { get; set; } 


		/// <summary>
		/// in seconds
		/// </summary>
		public virtual float? PIERCINGCYCLETIME { get; set; } 
		
		/// <summary>
		/// in seconds
		/// </summary>
		public virtual float? LAUNCHCYCLETIME { get; set; } 
		
		/// <summary>
		/// in meters/minutes
		/// </summary>
		public virtual float? MOVINGSPEED { get; set; } 
		
		/// <summary>
		/// in meters
		/// </summary>
		public virtual float? MOVINGLENGTH { get; set; } 
		
		/// <summary>
		/// nothing measured
		/// </summary>
		public virtual int? MARKINGNUMBER { get; set; } 
		
		/// <summary>
		/// in meters
		/// </summary>
		public virtual float? BURNINGLENGTH { get; set; } 
		
		/// <summary>
		/// in meters/minutes
		/// </summary>
		public virtual float? BURNINGSPEED { get; set; } 


        public virtual byte[] PICTURE { get; set; }
    }
}
