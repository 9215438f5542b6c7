/*
 * Holds one statistics record with no Dapper.Contrib attributes. It has a machine id, a date, and
 * material, material type and thickness ids, together with weight, surface, cutting time, cutting
 * length and quantity. Every property is nullable, so a NULL in the database maps to null.
 */
using System;

namespace CAMData.Data
{
    public class TStatsMachine
    {
        public virtual System.Nullable<System.Int32> IDMACHINE { get; set; }
        public virtual System.Nullable<System.DateTime> PDATE { get; set; }
        public virtual System.Nullable<System.Int32> IDMATERIAL { get; set; }
        public virtual System.Nullable<System.Int32> IDMATERIALTYPE { get; set; }
        public virtual System.Nullable<System.Int32> IDTHICKNESS { get; set; }

        public virtual System.Nullable<System.Single> WEIGHT { get; set; }
        public virtual System.Nullable<System.Single> SURFACE { get; set; }
        public virtual System.Nullable<System.Single> CUTTINGTIME { get; set; }
        public virtual System.Nullable<System.Single> CUTTINGLENGTH { get; set; }
        public virtual System.Nullable<System.Int32> QUANTITY { get; set; }
    }
}
