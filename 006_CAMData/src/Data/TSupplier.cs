/*
 * Holds one supplier record as plain properties with no Dapper.Contrib attributes. It contains an
 * id and name, a contact person with address and phone numbers, and a second block of _F-suffixed
 * contact fields. It also carries day counts, month-end flags, discounts, margins, six free fields
 * and a byte buffer.
 */
using System;

namespace CAMData.Data
{
    public class TSupplier
    {

        /// <summary>
        /// IDSUPPLIER is the only non-nullable property and is the natural identifier, though no
        /// key attribute marks it.
        /// </summary>
        public virtual System.Int32 IDSUPPLIER { get; set; }

        public virtual System.String PSUPPLIER { get; set; }

        /// <summary>
        /// SEX is a nullable bool, so it has three states: true, false, or null when the column is
        /// empty.
        /// </summary>
        public virtual System.Nullable<System.Boolean> SEX { get; set; }

        public virtual System.String NAME { get; set; }

        public virtual System.String PNAME { get; set; }

        public virtual System.String PFUNCTION { get; set; }

        public virtual System.String SECRETARY { get; set; }

        /// <summary>
        /// The address is split over ADRESS1 and ADRESS2, with CP, TOWN and COUNTRY beside them;
        /// ADRESS keeps that spelling.
        /// </summary>
        public virtual System.String ADRESS1 { get; set; }

        public virtual System.String ADRESS2 { get; set; }

        public virtual System.String CP { get; set; }

        public virtual System.String TOWN { get; set; }

        public virtual System.String COUNTRY { get; set; }

        public virtual System.String CONTACT { get; set; }

        /// <summary>
        /// Each phone number is stored as free text with no format enforced.
        /// </summary>
        public virtual System.String STDPHONE { get; set; }

        public virtual System.String DIRECTPHONE { get; set; }

        public virtual System.String FAX { get; set; }

        public virtual System.String MOBILE { get; set; }

        public virtual System.String EMAIL { get; set; }

        public virtual System.String WEB { get; set; }

        public virtual System.String TVA { get; set; }

        public virtual System.String SIREN { get; set; }

        public virtual System.String CODE { get; set; }

        public virtual System.String POST { get; set; }

        /// <summary>
        /// IDDESTINATION has the same name and type as the one in TTransportDestination and
        /// TTransportCost.
        /// </summary>
        public virtual System.Nullable<System.Int32> IDDESTINATION { get; set; }

        /// <summary>
        /// Several small values here use nullable Int16 rather than Int32, so they must fit in
        /// -32768 to 32767.
        /// </summary>
        public virtual System.Nullable<System.Int16> IDBUYMODETEXT { get; set; }

        public virtual System.Nullable<System.Boolean> EXPIRATIONMONTHEND { get; set; }

        public virtual System.Nullable<System.Int16> NBDAYS { get; set; }

        public virtual System.Nullable<System.Int16> CHECKTVA { get; set; }

        public virtual System.Nullable<System.Int16> INITDAY { get; set; }

        /// <summary>
        /// DOCBUFFER holds raw bytes and is null when no value is stored.
        /// </summary>
        public virtual System.Byte[] DOCBUFFER { get; set; }

        /// <summary>
        /// The _F fields repeat the contact block (customer, sex, name, function, secretary,
        /// address and town) as a second independent set.
        /// </summary>
        public virtual System.String CUSTOMER_F { get; set; }

        public virtual System.Nullable<System.Boolean> SEX_F { get; set; }

        public virtual System.String NAME_F { get; set; }

        public virtual System.String PNAME_F { get; set; }

        public virtual System.String FUNCTION_F { get; set; }

        public virtual System.String SECRETARY_F { get; set; }

        public virtual System.String ADRESS1_F { get; set; }

        public virtual System.String ADRESS2_F { get; set; }

        public virtual System.String CP_F { get; set; }

        public virtual System.String TOWN_F { get; set; }

        /// <summary>
        /// FIELD1 to FIELD6 are the same six free-text fields that TSheetField has.
        /// </summary>
        public virtual System.String FIELD1 { get; set; }

        public virtual System.String FIELD2 { get; set; }

        public virtual System.String FIELD3 { get; set; }

        public virtual System.String FIELD4 { get; set; }

        public virtual System.String FIELD5 { get; set; }

        public virtual System.String FIELD6 { get; set; }

        /// <summary>
        /// The three margins are nullable floats held as single precision.
        /// </summary>
        public virtual System.Nullable<System.Single> MARGINCOSTESTIMATE { get; set; }

        public virtual System.Nullable<System.Single> MARGINCOSTESTIMATEMO { get; set; }

        public virtual System.Nullable<System.Single> MARGINCOSTSUBCONTRACTING { get; set; }

        public virtual System.String SHORTCODE { get; set; }

        /// <summary>
        /// INITDAY2, EXPIRATIONMONTHEND2, DISCOUNT2 and NBDAYS2 pair with INITDAY,
        /// EXPIRATIONMONTHEND, DISCOUNT and NBDAYS and share their types.
        /// </summary>
        public virtual System.Nullable<System.Int16> INITDAY2 { get; set; }

        public virtual System.Nullable<System.Boolean> EXPIRATIONMONTHEND2 { get; set; }

        public virtual System.Nullable<System.Single> DISCOUNT { get; set; }

        public virtual System.Nullable<System.Single> DISCOUNT2 { get; set; }

        public virtual System.Nullable<System.Int16> NBDAYS2 { get; set; }
    }
}
