namespace CAMData.Data
{
    /// <summary>
    /// maths constant useful in geometry methaods. 
    /// Can be edeted by SYSTEM administrator.
    /// </summary>
    public class TMathConstant
    {
        /// <summary>
        /// MC_VALUE is a nullable float, so a constant can be unset, and a set value holds only
        /// single precision.
        /// </summary>
        public virtual int IDMATH_CONSTANT { get; set; }
        /// <summary>
        /// Constant Name. Can be easily found in differents parts of the source code.
        /// </summary>
        public virtual string MC_NAME { get; set; }
        /// <summary>
        /// Constant value.
        /// </summary>
        public virtual float? MC_VALUE { get; set; }
        /// <summary>
        /// A comment for the constant.
        /// </summary>
        public virtual string MC_DESCRIPTION { get; set; }
        /// <summary>
        /// True if options only Software Administrator can modify.
        /// </summary>
        public virtual bool? MC_PROTECTED { get; set; }
    }
}
