/*
 * Holds plain row shapes for products, their calculation templates and their extra text fields.
 * None of them carries a Table or key attribute, and none holds derived logic, so each is filled
 * purely by mapping columns to properties by name.
 */
using System;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    /// <summary>
    /// IDPRODUCT is the only non-nullable property, so it reads as 0 when a row does not supply it.
    /// IDPRODUCT_TEMPLATE matches the column of the same name in TProductCalculation.
    /// </summary>
    public class TProduct
    {
        public virtual int IDPRODUCT { get; set; }
        public virtual int? IDPRODUCT_TEMPLATE { get; set; }
        public virtual DateTime? P_CREATIONDATE { get; set; }
        public virtual int? P_QUANTITY { get; set; }
        public virtual int? IDMATERIAL { get; set; }
        public virtual string P_DESIGNATION { get; set; }
        public virtual string P_PC_VALUE { get; set; }
        public virtual int? IDPRODUCT_PROFILE { get; set; }
        public virtual int? IDMATERIALTYPE { get; set; }
        public virtual string P_CODE { get; set; }
        public virtual float? P_UNIT_PRICE { get; set; }
        public virtual float? P_LENGTH { get; set; }
        public virtual float? P_WIDTH { get; set; }
        public virtual string P_COMMENT { get; set; }
        public virtual int? IDOPERATOR { get; set; }
        public virtual int? P_LOWLIMIT { get; set; }
        public virtual bool? P_GRENAILLE { get; set; }
        public virtual bool? P_PAINTED { get; set; }
        public virtual bool? P_PROTECTED { get; set; }
        public virtual bool? P_SCRAP { get; set; }
        public virtual int? IDCUSTOMER { get; set; }
        public virtual int? IDSUPPLIER { get; set; }
        public virtual bool? P_PRIORITARY { get; set; }
        public virtual string P_LOCALIZATION { get; set; }
        public virtual string P_TRACEABILITYCODE { get; set; }
        public virtual string P_DOCUMENTATIONCODE { get; set; }
        public virtual float? P_LASTCALCULATEDWEIGHT { get; set; }
        public virtual DateTime? P_PURCHAISEDATE { get; set; }
        public virtual DateTime? P_LASTUSEDATE { get; set; }
        public virtual string P_CCPU { get; set; }
        public virtual bool? P_CUTOFF { get; set; }
        public virtual float? P_LASTCALCULATEDSURFACE { get; set; }
        public virtual string P_ORIGINALCODE { get; set; }
    }

    /// <summary>
    /// One calculation per template. PC_VARLIST, PC_POIDS and PC_SURFACE are kept as strings, and
    /// nothing here evaluates them.
    /// </summary>
    public class TProductCalculation
    {
        public virtual int? IDPRODUCT_TEMPLATE { get; set; }
        public virtual string PC_VARLIST { get; set; }
        public virtual string PC_POIDS { get; set; }
        public virtual string PC_SURFACE { get; set; }
    }

    /// <summary>
    /// Six free-text fields per product, linked by IDPRODUCT. Unlike TPartField, it has no seventh
    /// or eighth field and no ExplicitKey.
    /// </summary>
    public class TProductField
    {
        public virtual int? IDPRODUCT { get; set; }
        public virtual string PF_FIELD1 { get; set; }
        public virtual string PF_FIELD2 { get; set; }
        public virtual string PF_FIELD3 { get; set; }
        public virtual string PF_FIELD4 { get; set; }
        public virtual string PF_FIELD5 { get; set; }
        public virtual string PF_FIELD6 { get; set; }
    }


}
