/*
 * Holds one statistics record for a customer string with a date and material ids. It also holds
 * nullable weight, surface, quantity, cutting time, cutting length and model quantity.
 */
using System;

namespace CAMData.Data
{
    public class TStatsPart
    {
        public virtual System.String CUSTOMER { get; set; }
        public virtual System.Nullable<System.DateTime> PDATE { get; set; }
        public virtual System.Nullable<System.Int32> IDMATERIAL { get; set; }
        public virtual System.Nullable<System.Int32> IDMATERIALTYPE { get; set; }
        public virtual System.Nullable<System.Int32> IDTHICKNESS { get; set; }

        public virtual System.Nullable<System.Single> WEIGHT { get; set; }

        public virtual System.Nullable<System.Single> SURFACE { get; set; }
        public virtual System.Nullable<System.Int32> QUANTITY { get; set; }
        public virtual System.Nullable<System.Single> CUTTINGTIME { get; set; }
        public virtual System.Nullable<System.Single> CUTTINGLENGTH { get; set; }
        /// <summary>
        /// MODELSQUANTITY is counted separately from QUANTITY; both are nullable integers.
        /// </summary>
        public virtual System.Nullable<System.Int32> MODELSQUANTITY { get; set; }
    }
}
