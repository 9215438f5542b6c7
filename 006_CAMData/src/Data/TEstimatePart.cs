/*
 * Holds one estimate part as a wide plain record: identity and dates, material and thickness ids,
 * measures, sheet and offset values, costs, times and totals, switches, and several byte-array
 * payloads. It has no behaviour; callers read and write the auto-properties directly, and the
 * empty constructor sets nothing. IDESTIMATE and REF have the same names and int? types as on
 * TEstimateRef, which also carries an IDPART.
 */
using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimatePart
    /// </summary>

    public class TEstimatePart
    {


        /// <summary>
        /// IDPART is the only non-nullable member, so a new part reads 0 here while everything else
        /// is null; copying TEstimateRef.IDPART, an int?, into it needs .Value or a cast, which
        /// throws InvalidOperationException on null.
        /// </summary>
        public virtual int IDPART { get; set; }
        public virtual string NAME { get; set; }
        public virtual Nullable<DateTime> PARTDATE { get; set; }
        public virtual Nullable<int> IDMATERIAL { get; set; }
        public virtual Nullable<int> IDMATERIALTYPE { get; set; }
        public virtual Nullable<int> IDTHICKNESS { get; set; }
        public virtual Nullable<float> WEIGHT { get; set; }
        public virtual Nullable<float> GROSSWEIGHT { get; set; }
        public virtual Nullable<float> GROSSWEIGHTRECT { get; set; }
        public virtual Nullable<float> SURFACE { get; set; }
        public virtual Nullable<float> HOLESURFACE { get; set; }
        public virtual Nullable<float> CUTTINGLENGTH { get; set; }
        /// <summary>
        /// OUTERRECTANGLEX and OUTERRECTANGLEY are separate float? values with no check; a product
        /// such as OUTERRECTANGLEX * OUTERRECTANGLEY is null when either factor is null, so 100 *
        /// null gives null, not 0.
        /// </summary>
        public virtual Nullable<float> OUTERRECTANGLEX { get; set; }
        public virtual Nullable<float> OUTERRECTANGLEY { get; set; }
        public virtual Nullable<float> OUTERRECTANGLEANGLE { get; set; }
        public virtual Nullable<bool> ALLOWROTATION { get; set; }
        public virtual Nullable<float> POFFSET { get; set; }
        public virtual Nullable<short> SYMETRY { get; set; }
        public virtual Nullable<int> SHAPE { get; set; }
        public virtual Nullable<int> TONEST { get; set; }
        public virtual string FIELD1 { get; set; }
        public virtual Nullable<DateTime> LASTUSEDATE { get; set; }
        public virtual Nullable<int> CUTTINGCTRNB { get; set; }
        public virtual Nullable<int> MARKINGCTRNB { get; set; }
        /// <summary>
        /// GEOMETRY and the later PARTPICTURE, PICTURE, PICTURESHEET1 and PICTURESHEET2 are byte
        /// arrays with no format or length rule here; each is null until set, so code that reads
        /// Length must check for null first.
        /// </summary>
        public virtual byte[] GEOMETRY { get; set; }
        public virtual Nullable<short> PARTCOMPLEXITY { get; set; }
        public virtual Nullable<float> COMPLEXITYCOST { get; set; }
        public virtual Nullable<int> NBFOLDINGS { get; set; }
        public virtual Nullable<int> NBPREPARATIONS { get; set; }
        public virtual Nullable<short> WEIGHTTYP { get; set; }
        public virtual byte[] PARTPICTURE { get; set; }
        public virtual byte[] PICTURE { get; set; }
        public virtual Nullable<float> WEIGHTCOST { get; set; }
        /// <summary>
        /// MATPURCENT is int? beside the float? MOPURCENT, so a fractional percentage such as 12.5
        /// must be cast explicitly to fit and is stored as 12.
        /// </summary>
        public virtual Nullable<float> MOPURCENT { get; set; }
        public virtual Nullable<int> MATPURCENT { get; set; }
        public virtual Nullable<int> IDMACHINE { get; set; }
        public virtual Nullable<int> IDRULE { get; set; }
        public virtual Nullable<short> NBTORCH { get; set; }
        public virtual Nullable<bool> SHEETHANDLING { get; set; }
        public virtual Nullable<float> SHEETHANDLINGCOST { get; set; }
        public virtual Nullable<short> TYPCUT1 { get; set; }
        public virtual Nullable<short> TYPCUT2 { get; set; }
        public virtual Nullable<bool> HANDLINGSHEETALLSURFACE { get; set; }
        public virtual byte[] PICTURESHEET1 { get; set; }
        public virtual byte[] PICTURESHEET2 { get; set; }
        /// <summary>
        /// LGSHEET and HTSHEET are int? while LGSTEPCUTTINGSHEET and HTSTEPCUTTINGSHEET are float?,
        /// so arithmetic mixing them is done in float?: 3000 / 2.5f gives 1200f, and a null operand
        /// gives null.
        /// </summary>
        public virtual Nullable<int> LGSHEET { get; set; }
        public virtual Nullable<int> HTSHEET { get; set; }
        /// <summary>
        /// OFFXMIN, OFFYMIN and OFFXMAX are short? here, with OFFYMAX and OFFSET declared much
        /// lower; TEstimateMemoparamsUser holds the same names as float?, so a value such as 2.75f
        /// must be cast and is kept as 2.
        /// </summary>
        public virtual Nullable<short> OFFXMIN { get; set; }
        public virtual Nullable<short> OFFYMIN { get; set; }
        public virtual Nullable<short> OFFXMAX { get; set; }
        public virtual Nullable<bool> CHECKOFFSETMACHINE { get; set; }
        /// <summary>
        /// MOTOTAL and MATTOTAL are stored independently of MOTOTALNOMARGIN, MATTOTALNOMARGIN and
        /// MATTOTALNOMARGINMEMO; nothing here derives one from another, so code that changes one
        /// total must set the others itself if they are to agree.
        /// </summary>
        public virtual Nullable<float> MOTOTAL { get; set; }
        public virtual Nullable<float> MATTOTAL { get; set; }
        public virtual Nullable<float> AVCSP { get; set; }
        public virtual Nullable<float> AVCSP1 { get; set; }
        public virtual Nullable<float> AVCSP2 { get; set; }
        public virtual Nullable<float> AVMSP { get; set; }
        public virtual Nullable<int> AVDSP { get; set; }
        public virtual Nullable<float> PERTM { get; set; }
        public virtual Nullable<float> MACHINECOST { get; set; }
        public virtual Nullable<int> REF { get; set; }
        public virtual Nullable<int> IDESTIMATE { get; set; }
        public virtual Nullable<int> QTEASSEMBLAGE { get; set; }
        public virtual string PARTREF { get; set; }
        public virtual Nullable<int> IDFREEOPERATIONTEXT { get; set; }
        public virtual Nullable<bool> REALIZED { get; set; }
        public virtual Nullable<bool> ENTIRESHEETHANDLING { get; set; }
        public virtual Nullable<float> MOTOTALNOMARGIN { get; set; }
        public virtual Nullable<float> MATTOTALNOMARGIN { get; set; }
        public virtual Nullable<bool> CHECKVARIABLEMARGIN { get; set; }
        public virtual Nullable<bool> BURNINGCHECK { get; set; }
        public virtual Nullable<float> BURNINGSPEED { get; set; }
        public virtual Nullable<float> ADDPERIMETER { get; set; }
        public virtual Nullable<bool> CHECKMATPROVIDED { get; set; }
        public virtual Nullable<float> COMPLEXITYPARTTIME { get; set; }
        public virtual Nullable<float> FOLDINGPARTTIME { get; set; }
        public virtual Nullable<float> HOLDINGSHEETTIME { get; set; }
        /// <summary>
        /// CHECKFIXEDCOST and FIXEDCOST are set independently, as are the later CHECK and FIXED
        /// members; a test such as CHECKFIXEDCOST == true treats null as false, and FIXEDCOST keeps
        /// its value whatever the switch holds.
        /// </summary>
        public virtual Nullable<bool> CHECKFIXEDCOST { get; set; }
        public virtual Nullable<float> FIXEDCOST { get; set; }
        public virtual Nullable<float> FOLDINGCOST { get; set; }
        public virtual Nullable<bool> FOLDINGCOSTFIXED { get; set; }
        public virtual Nullable<float> LGSTEPCUTTINGSHEET { get; set; }
        public virtual Nullable<float> HTSTEPCUTTINGSHEET { get; set; }
        public virtual Nullable<float> CUTTINGTIME { get; set; }
        public virtual Nullable<bool> CHKINTERNALCTR { get; set; }
        public virtual Nullable<float> INTERNALCTRPRICE { get; set; }
        public virtual Nullable<short> ALGORYTHM { get; set; }
        public virtual Nullable<short> CUTSPEEDPERCENT { get; set; }
        public virtual Nullable<int> NBSHEETUSED { get; set; }
        public virtual Nullable<float> SURFACEUSED { get; set; }
        public virtual Nullable<float> MACHINEPREPACOST { get; set; }
        public virtual Nullable<float> MACHINEPREPATIME { get; set; }
        public virtual Nullable<float> TOTALCUTTINGTIME { get; set; }
        public virtual Nullable<float> TOTALTIME { get; set; }
        public virtual Nullable<bool> CHECKSUBCONTRACTING { get; set; }
        public virtual Nullable<float> MATERIALCOST { get; set; }
        /// <summary>
        /// EVT600CTRNB and EVT610CTRNB are float? whereas CUTTINGCTRNB and MARKINGCTRNB are int?,
        /// so adding them gives a float?: 3 + 2.0f is 5f, and any null operand makes the sum null.
        /// </summary>
        public virtual Nullable<float> EVT600CTRNB { get; set; }
        public virtual Nullable<float> EVT610CTRNB { get; set; }
        public virtual string PFILE { get; set; }
        public virtual Nullable<DateTime> FILEDATE { get; set; }
        public virtual Nullable<int> IDTABLEPART { get; set; }
        public virtual Nullable<float> MATTOTALNOMARGINMEMO { get; set; }
        public virtual Nullable<bool> CHECKPRICECUTSHEET { get; set; }
        public virtual Nullable<bool> CHECKOKTOCUT { get; set; }
        public virtual string ITEMCODE { get; set; }
        public virtual string DESCRIPTION { get; set; }
        public virtual Nullable<float> FIXEDPUNCHINGTIMETRAP { get; set; }
        public virtual Nullable<bool> CHECKFIXEDPUNCHINGTIMETRAP { get; set; }
        public virtual Nullable<float> FIXEDCUTPARTTIME { get; set; }
        public virtual Nullable<bool> CHECKFIXEDCUTPARTTIME { get; set; }
        /// <summary>
        /// IDUSER is short?, so an int id needs an explicit cast; in an unchecked context 32768
        /// wraps to -32768.
        /// </summary>
        public virtual Nullable<short> IDUSER { get; set; }
        public virtual Nullable<short> OFFYMAX { get; set; }
        public virtual Nullable<short> OFFSET { get; set; }
        public virtual string CCPU { get; set; }
        public virtual string JOBVISIONPLAN { get; set; }
        public virtual string JOBVISIONREPERE { get; set; }
        public virtual string JOBVISIONINDICE { get; set; }
        public virtual Nullable<bool> ALLOWMARKINGAUTO { get; set; }
        public virtual Nullable<short> AngleMode { get; set; }
        public virtual string Angles { get; set; }
        public virtual Nullable<float> ScrapPrice { get; set; }
        public virtual Nullable<bool> ScrapCheck { get; set; }
        public virtual Nullable<float> PARTWIDTH { get; set; }
        public virtual Nullable<float> PARTHEIGHT { get; set; }
        public virtual Nullable<float> ScrapRecoveredPrice { get; set; }
        /// <summary>
        /// ChkScrapRecoveredPrice is int? while ScrapCheck is bool?, so it cannot stand directly as
        /// a condition; a test must compare it to a number, and a null equals none of them.
        /// </summary>
        public virtual Nullable<int> ChkScrapRecoveredPrice { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimatePart
        /// </summary>
        public TEstimatePart()
        {
        }

    }
}
