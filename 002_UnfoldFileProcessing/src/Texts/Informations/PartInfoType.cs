using System;

namespace UnfoldFileProcessing.Texts.Informations
{
    /// <summary>
    /// String keys for the part information dictionary passed to ModelInfoTextManager.InsertTexts.
    /// Sealed with a private constructor, so it only serves as a holder of constants and cannot be
    /// created or derived.
    /// </summary>
    public sealed class PartInfoType
    {
        /// <summary>
        /// Key for the IdPart informations.
        /// </summary>
        public const string IdPart = "IDPART";
        /// <summary>
        /// Key for the description part informations.
        /// </summary>
        public const string Description = "DESC";
        /// <summary>
        /// Key for the Customer part informations.
        /// </summary>
        public const string Customer = "CUST";
        /// <summary>
        /// Key for the Programmer part informations.
        /// </summary>
        public const string Programmer = "PROGRAMMER";
        /// <summary>
        /// Key for the Material part informations.
        /// </summary>
        public const string Material = "MAT";
        /// <summary>
        /// Key for the Material type part informations.
        /// </summary>
        public const string MaterialType = "MATTYP";
        /// <summary>
        /// Key for the Thickness part informations.
        /// </summary>
        public const string Thickness = "THK";
        /// <summary>
        /// Key for the Symetry part informations.
        /// </summary>
        public const string Symetry = "SYM";
        /// <summary>
        /// Key for the Rotation part informations.
        /// </summary>
        public const string Rotation = "ROT";
        /// <summary>
        /// Key for the Machine part informations.
        /// </summary>
        public const string Machine = "MACH";
        /// <summary>
        /// Key for the Rule part informations.
        /// </summary>
        public const string Rule = "RULE";
        /// <summary>
        /// Key for the Quantity part informations.
        /// </summary>
        public const string Quantity = "QTY";
        /// <summary>
        /// Key for the MiniNesting part informations.
        /// </summary>
        public const string MiniNesting = "MINIIMB";
        /// <summary>
        /// Key for the DrawingComment part informations.
        /// </summary>
        public const string DrawingComment = "DRAWINGCOMMENT";
        /// <summary>
        /// These keys have no case in DecorateText and are not placed by InsertTexts, so they never
        /// appear as labelled lines there.
        /// </summary>
        public const string Order = "ORDER";
        public const string Group = "GROUP";
        public const string Plan = "PLAN";
        public const string Index = "INDEX";
        public const string Repere = "REPERE";
        public const string Bulletin = "BULLETIN";
        public const string MatStock = "MATSTOCK";
        public const string Delay = "DELAY";
        public const string DelayYear = "DELAY_YEAR";
        public const string DelayMonth = "DELAY_MONTH";
        public const string DelayDay = "DELAY_DAY";

        /// <summary>
        /// Key for the AllowAutoMarking part informations.
        /// </summary>
        public const string AllowAutoMarking = "MAUTO";
        /// <summary>
        /// Key for the AllowAutoFillet part informations.
        /// </summary>
        public const string AllowAutoFillet = "FAUTO";

        /// <summary>
        /// Like the keys above, these are not used by the text placement code.
        /// </summary>
        public const string Var1 = "VAR1";
        public const string Var2 = "VAR2";
        /// <summary>
        /// Key for the Field1 part informations.
        /// </summary>
        public const string Field1 = "FIELD1";
        /// <summary>
        /// Key for the Field2 part informations.
        /// </summary>
        public const string Field2 = "FIELD2";
        /// <summary>
        /// Key for the Field3 part informations.
        /// </summary>
        public const string Field3 = "FIELD3";
        /// <summary>
        /// Key for the Field4 part informations.
        /// </summary>
        public const string Field4 = "FIELD4";
        /// <summary>
        /// Key for the Field5 part informations.
        /// </summary>
        public const string Field5 = "FIELD5";
        /// <summary>
        /// Key for the Field6 part informations.
        /// </summary>
        public const string Field6 = "FIELD6";
        /// <summary>
        /// Not placed by InsertTexts; DecorateText would return its value without a label.
        /// </summary>
        public const string Shape = "SHAPE";

        /// <summary>
        /// Private so no instance is ever made; only the constants are meant to be used.
        /// </summary>
        private PartInfoType()
        { }
    }
}
