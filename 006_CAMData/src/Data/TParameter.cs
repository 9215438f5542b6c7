/*
 * Maps a PARAMETER row through Dapper.Contrib and implements IChangeTracker through CurrentState.
 * Captions, value dictionaries and the static name list stay out of persistence by being Computed
 * or static. Captions are read and written through the nested CaptionSet indexer, which forwards
 * to GetLocalCaption and SetLocalCaption on the owning parameter; Caption does the same read for
 * GlobalContext.LanguageCode. Reads fall back from the requested language to "e", then to the
 * first caption, then to NAME. Writes create LocalCaptions on demand and then update or append a
 * caption for that language.
 */
using System.Collections;
using System.Collections.Generic;
using Dapper.Contrib.Extensions;
using CAMData.Data.ChangeTracking;
using CAMData.General;
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;


namespace CAMData.Data
{
	[Table("PARAMETER")]
    public class TParameter: IChangeTracker
    {
		#region Properties
        /// <summary>
        /// Dapper.Contrib treats a Key property as database-generated, so Insert leaves IDPARAMETER
        /// out.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public virtual int IDPARAMETER { get; set; }
        public virtual int? IDMACHINE { get; set; }
        public virtual string NAME { get; set; }
        public virtual bool? MATERIALLINKED { get; set; }
        public virtual bool? USERPARAMETER { get; set; }

        // default value
        public virtual string DEFAULTVALUE { get; set; }

        // help: list of possible values
        public virtual string VALUEINFO { get; set; }

        // see CAMData.Data.BLL.TParameter.LinkType
        public virtual short? LINKTYPE { get; set; }


        #endregion

        /// <summary>
        /// Binding Captions here means every constructed instance has a non-null CaptionSet tied to
        /// itself. The private setter keeps that binding fixed.
        /// </summary>
        public TParameter()
        {
			Captions = new CaptionSet (this);
        }

        #region Children

        /// <summary>
        /// Computed keeps the change-tracking state in memory only; it is never written as a
        /// column.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public CAMData.Data.ChangeTracking.EntityState CurrentState { get; set; }

        /// <summary>
        /// This list may be null. Reads then return NAME, and the first write creates the list.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public virtual IList<TParameterCaption> LocalCaptions { get; set; }

        /// <summary>
        /// The private parameterless constructor plus the internal one mean only this assembly can
        /// create a CaptionSet, and always with an owning parameter.
        /// </summary>
        public class CaptionSet
        {
            private TParameter _parameter;
            private CaptionSet() { }
            internal CaptionSet(TParameter parameter ) : this () 
            {
                _parameter = parameter; 
            }
            /// <summary>
            /// The indexer key is a language code. For example, Captions["f"] = "Width" stores that
            /// text, and a later Captions["f"] returns "Width".
            /// </summary>
            public string this[string LanguageCode]
            {
                get		{	return _parameter.GetLocalCaption(LanguageCode);	}
                set	{ _parameter.SetLocalCaption(LanguageCode, value); }
            }
        }
        /// <summary>
        /// Access to the captions for each language.
        /// </summary>
       [Dapper.Contrib.Extensions.Computed]
        public CaptionSet Captions { get; private set; }
        
       /// <summary>
       /// Tuple keys compare by value, so a key of (null, 3) finds an entry stored under a
       /// different Tuple instance holding (null, 3).
       /// </summary>
       [Dapper.Contrib.Extensions.Computed]
        public virtual Dictionary<Tuple<int?, int?>, TParameterMaterialValue> ParameterMaterialValues { get; set; }
        
        [Dapper.Contrib.Extensions.Computed]
        public virtual Dictionary<Tuple<int?, int?>, TParameterValue> Values { get; set; }

        /// <summary>
        /// Caption in the current language.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public string Caption
        {
            // Nothing is cached here; each read scans LocalCaptions again for the current
            // language.
            get { return GetLocalCaption(GlobalContext.LanguageCode); }
        }

        /// <summary>
        /// With captions for "d" and "f" and a request for "i", there is no "i" and no "e", so the
        /// caption of whichever entry comes first is returned. An empty or null list yields NAME.
        /// </summary>
        internal string GetLocalCaption(string LanguageCode)
        {
            if (LocalCaptions !=null )
            {
                var lc = LocalCaptions.Where(x => x.LANGUAGECODE == LanguageCode).FirstOrDefault();
                if (lc == null)
                {
                    lc = LocalCaptions.Where(x => x.LANGUAGECODE == "e" ).FirstOrDefault();
                }
                if( lc == null )
                {
                    lc = LocalCaptions.FirstOrDefault();
                }
                // When an entry is found, its CAPTION is returned even if that caption is null;
                // NAME is used only when no entry exists.
                return ( lc != null)?lc.CAPTION :this.NAME;
            }
            return this.NAME;
        }
        
        internal void SetLocalCaption(string LanguageCode, string newCaption)
        {
            // A null or empty language code is ignored silently, so nothing is stored.
            if (string.IsNullOrEmpty(LanguageCode))
                return;
            if( this.LocalCaptions == null)
            {
                this.LocalCaptions = new List<TParameterCaption>();
            }
            // Only the first entry with that language code is updated; any later duplicates keep
            // their old text.
            var caption = this.LocalCaptions.Where(x => x.LANGUAGECODE == LanguageCode).FirstOrDefault();
            // An appended entry copies IDPARAMETER as it is at this moment. It is not updated if
            // the key is assigned later.
            if (caption!=null)
                caption.CAPTION = newCaption;
            else
                LocalCaptions.Add(new TParameterCaption() { IDPARAMETER = this.IDPARAMETER,LANGUAGECODE = LanguageCode, CAPTION = newCaption });
        }

        #endregion

        /// <summary>
        /// A public static array that is not readonly, so any caller can replace or edit it. It
        /// holds duplicates (CHMFKAC, CHMFKACVERTICALCUT, CHMFZAUTOROT) and one
        /// entry with a space, so counts and exact-match lookups must allow for that.
        /// </summary>
        public static string[] StandardNames = {
"CHMF",
"CHMFDEFCTR",
"CHMFMINC",
"CHMFMAXC",
"CHMFZAUTOROT",
"CHMFCHANGEAXE_C_AXEB_0",
"CHMFCUTLEADIN",
"CHMFNOBEFOREEND",
"CHMFKAC",
"CHMFKACVERTICALCUT",
"CHMFKACTGMGT",
"CHMFKACNOOFFSET",
"CLAMPMOVE",
"CLAMPNB",
"CLAMPORGIN",
"CLAMPPOS",
"CLAMPOFFSET",
"CLAMPDIMLEFT",
"CLAMPDIMRIGHT",
"CLAMPDIMHEIGHT",
"CLAMPDIMLEFTZONE",
"CLAMPDIMRIGHTZONE",
"CLAMPDIMHEIGHTZONE",
"CLAMPOFFSETOPTION",
"CLAMPX1",
"CLAMPX2",
"CLAMPX3",
"CLAMPX4",
"CLAMPX5",
"CLAMPX6",
"REGTRAJMAXINT",
"INTTRAJSTRATEGY",
"INTTRAJZIGZAGCOLNB",
"HOLELEADINPOS",
"ALTERNATIVEPARAMS",
"ALTERNATIVE_EXTMIN",
"ALTERNATIVE_INTMIN",
"TECH1",
"TECH2",
"MACHINEGROUP",
"COCHT",
"SUCHA",
"NEST_CORNER",
"REF_CORNER",
"SHEETMAXLENGTH",
"SHEETMAXWIDTH",
"MAXTHICKNESS",
"AXIS_ROTATION",
"AXIS_X_SYMETRY",
"AXIS_Y_SYMETRY",
"TUBE",
"$PARTSORT",
"ASPECTRATIOLIMIT",
"ALLOWMULTIRULES",
"CODE",
"PRGEXTENSION",
"PRGNAMEINIT",
"PRGINC",
"PRGPREFIX",
"PRGNAMEBYIDNESTING",
"SUBIDXMGT",
"SUBSTARTINDEX",
"SUBENDINDEX",
"TAFPATH",
"MINMATTHICKNESS",
"MAXMATTHICKNESS",
"SHEETOFFSET",
"SHEETOFFSETLEFT",
"SHEETOFFSETRIGHT",
"SHEETOFFSETTOP",
"SHEETOFFSETBOTTOM",
"AVDSP",
"BURNINGSPEED",
"LAUNCHCYCLETIME",
"PIERCINGCYCLETIME",
"TGASCHG",
"TTORCHESCHG",
"AUTOFLIMIT",
"AUTOFINRADIUS",
"AUTOFOUTRADIUS",
"CHMFLOOPTYPE",
"CHMFLOOPSEGSLENGTH",
"CHMFLOOPLIMITANGLE",
"CHMFCENTERDELTAZ",
"CHMFMECHZCTRL",
"CHMFVERTICALHEIGHTCTRL",
"CHMFCHMFHEIGHTCTRL",
"CHMFHEIGHTCTRLDIST",
"CHMFSEQHEIGHTCTRLDIST",
"CHMFSEQHEIGHTCTRLMINLENGTH",
"CHMFNONMECHHEIGHTCTRLEND DIST",
"CHMFDISTVERTICALATTACK",
"CHMFSURFDETECT",
"CHMFDISTSURFDETECTSTART",
"CHMFDISTSURFDETECTEND",
"CHMFKERFMGT",
"CHMFANGLECORRMGT",
"CHMFKAC",
"CHMFKACVERTICALCUT",
"CHMFKAC_ANGLE_KERF",
"CHMFSTTGMOD",
"CHMFDISTGETNEXTTG",
"CHMFMINCMAXCINC",
"CHMFZAUTOROT",
"CHMFORDER",
"CHMFSORT",
"MCOST",
"HC_MINSIZE",
"HC_MAXSIZE",
"HC_LITYPE",
"HC_LILENGTH",
"HC_LIRADIUS",
"HC_XDIST",
"HC_YDIST",
"CUTTINGWIDTH",
"CUTTINGWIDTHAVG",
"CUTTINGWIDTHSMALL",
"MAXAVG",
"MAXSMALL",
"MAXCTR_LASSOREQUAL",
"RADIUSMIN_ONOFF",
"MINRADIUS",
"MINLINE",
"LIOE",
"LIOEA",
"LIORE",
"LIOI",
"LIOIA",
"LIORI",
"LIODP",
"LIOLP",
"LIOT",
"LEADINHOLLOW",
"SEPPERCLEADIN",
"SEPPERCLEADINPCT",
"HLMAXSIZE",
"HLMKMINSIZE",
"HLACTION",
"HLMKTYPE",
"MICROJOINTEXT",
"MICROJOINTINT",
"AVCSP",
"AVCSP1",
"AVCSP2",
"AVCSP3",
"AVCSP4",
"LICSP1",
"LICSP2",
"LICSP3",
"LICSP4",
"LICSP5",
"AVMSP",
"AVMSP1",
"AVMSP2",
"AVMSP3",
"AVMSP4",
"PERTM",
"PERTM1",
"PERTM2",
"PERTM3",
"PERTM4",
"TEVT600",
"TEVT610",
"TDPARTS",
"TDHOLES",
"TDNBZX",
"TDNBZY",
"TDPARTSDISTRIBUTION",
"TDHOLESDISTRIBUTION"
        };
    }
}
