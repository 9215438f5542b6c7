/*
 * Gathers the keys of part information as string constants, each field naming one key. The class
 * is sealed and has only a private constructor, so no instance of it can be made or derived.
 */
namespace GalviLia.Texts.Informations
{
    public sealed class PartInfoType
    {
        public const string IdPart = "IDPART";
        public const string Description = "DESC";
        public const string Customer = "CUST";
        public const string Programmer = "PROGRAMMER";
        public const string Material = "MAT";
        public const string MaterialType = "MATTYP";
        public const string Thickness = "THK";
        /// <summary>
        /// The field name and its value are spelled as they stand; code using the key depends on
        /// the exact string value, not on the field name.
        /// </summary>
        public const string Symetry = "SYM";
        public const string Rotation = "ROT";
        public const string Machine = "MACH";
        public const string Rule = "RULE";
        public const string Quantity = "QTY";
        /// <summary>
        /// The value differs from the field name, so a search for the field name will not find the
        /// key's text.
        /// </summary>
        public const string MiniNesting = "MINIIMB";
        public const string DrawingComment = "DRAWINGCOMMENT";

        public const string Order = "ORDER";
        public const string Group = "GROUP";
        public const string Plan = "PLAN";
        public const string Index = "INDEX";
        public const string Repere = "REPERE";
        public const string Bulletin = "BULLETIN";
        public const string MatStock = "MATSTOCK";
        public const string Delay = "DELAY";
        /// <summary>
        /// The three delay parts have keys of their own, separate from the DELAY key above.
        /// </summary>
        public const string DelayYear = "DELAY_YEAR";
        public const string DelayMonth = "DELAY_MONTH";
        public const string DelayDay = "DELAY_DAY";
        public const string AllowAutoMarking = "MAUTO";
        public const string AllowAutoFillet = "FAUTO";
        public const string Var1 = "VAR1";
        public const string Var2 = "VAR2";
        public const string Field1 = "FIELD1";
        public const string Field2 = "FIELD2";
        public const string Field3 = "FIELD3";
        public const string Field4 = "FIELD4";
        public const string Field5 = "FIELD5";
        public const string Field6 = "FIELD6";
        public const string Shape = "SHAPE";

        /// <summary>
        /// Every member is const and read through the type, so no instance is ever needed.
        /// </summary>
        private PartInfoType() { } // prevent from being created
    }
}
