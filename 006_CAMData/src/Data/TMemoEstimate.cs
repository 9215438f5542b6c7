/*
 * Carries nullable settings for an estimate document: column selections, logo size and position,
 * header and footer bytes, page margins, texts and background choices. It has no behaviour of its
 * own, so every rule about these values lives with the code that reads and writes them.
 */
using System;

namespace CAMData.Data
{
    /// <summary>
    /// basic class for memo used with different source (Tdoc, not yet)
    /// </summary>
    public class TMemoEstimate
    {
        public virtual int? IDMEMO { get; set; }

        public virtual string LIBELLE { get; set; }

        public virtual int? CHECKCOLSGRID { get; set; }

        public virtual string COLSGRIDWIDTH { get; set; }

        public virtual int? LOGOWIDTH { get; set; }

        public virtual int? LOGOHEIGHT { get; set; }

        public virtual short? LOGOPOS { get; set; }

        /// <summary>
        /// Byte arrays are held by reference as given. The auto-properties neither copy nor check
        /// them, so a caller that edits the array changes what this object holds.
        /// </summary>
        public virtual Byte[] DOCHEADER { get; set; }

        public virtual Byte[] DOCFOOTER { get; set; }

        // multi sheets

        public virtual string ORDERCOLS { get; set; }

        //new settings


        public virtual short? MARGINTOP { get; set; }

        /// <summary>
        /// These four first-page margins have a matching set at MARGINTOPNEXT through
        /// MARGINLEFTNEXT. Anything that changes one set usually needs the same change in the
        /// other.
        /// </summary>
        public virtual short? MARGINBOTTOM { get; set; }

        public virtual short? MARGINRIGHT { get; set; }

        public virtual short? MARGINLEFT { get; set; }

        public virtual string TEXTQUOTATION1 { get; set; }

        public virtual string TEXTQUOTATION2 { get; set; }

        public virtual string TEXTQUOTATION3 { get; set; }

        public virtual string TEXTTRANSPORT { get; set; }

        /// <summary>
        /// CHECKCOLSGRID, CHECKCOLSGRID32 and CHECKCOLSGRID64 are separate nullable integers.
        /// Nothing here keeps them consistent with each other.
        /// </summary>
        public virtual int? CHECKCOLSGRID32 { get; set; }

        public virtual bool? CHECKBACKGROUND { get; set; }

        /// <summary>
        /// BACKGROUNDFIRST and BACKGROUNDNEXT sit beside the CHECKBACKGROUND flag. Nothing in this
        /// class ties them together.
        /// </summary>
        public virtual string BACKGROUNDFIRST { get; set; }

        public virtual string BACKGROUNDNEXT { get; set; }

        public virtual short? MARGINTOPNEXT { get; set; }

        public virtual short? MARGINBOTTOMNEXT { get; set; }

        public virtual short? MARGINRIGHTNEXT { get; set; }

        public virtual short? MARGINLEFTNEXT { get; set; }

        public virtual bool? CHECKTIMEOP { get; set; }

        public virtual int? CHECKCOLSGRID64 { get; set; }

        //pdf

        public virtual Byte[] BackGroundPDF1 { get; set; }

        /// <summary>
        /// BackGroundPDF1 and BackGroundPDF2 are independent byte arrays, and either one may be
        /// null.
        /// </summary>
        public virtual Byte[] BackGroundPDF2 { get; set; }

       
     
    }
}
