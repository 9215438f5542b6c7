using System;

namespace CAMData.Data
{
    /// <summary>
    /// Product template table manager
    /// </summary>
    [Serializable]
	public class TProductTemplate
    {
        #region Public properties

        /// <summary>
        /// Primary key of the product template
        /// </summary>
        public virtual int IDPRODUCT_TEMPLATE { get; set; }

        /// <summary>
        /// Product template name
        /// </summary>
        public virtual string PT_DESIGNATION { get; set; }

        /// <summary>
        /// Converted to int with a cast when an entry is built, so a null value in the table throws
        /// there.
        /// </summary>
        public virtual short? PT_GENDER { get; set; }

        public virtual short? PT_TYPE { get; set; }

        public virtual short? PT_DEFAULTPRICEON { get; set; }

        public virtual byte[] PT_PICTURE { get; set; }

        #endregion
    }
}
