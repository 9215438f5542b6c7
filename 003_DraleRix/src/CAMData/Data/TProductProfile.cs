using System;

namespace CAMData.Data
{
    /// <summary>
    /// Product profiles table manager
    /// </summary>
    [Serializable]
	public class TProductProfile
    {
        #region Public properties

        /// <summary>
        /// Identifier of the associated material
        /// </summary>
        public virtual int? IDMATERIAL { get; set; }

        /// <summary>
        /// Primary key of the product profile
        /// </summary>
        public virtual int IDPRODUCT_PROFILE { get; set; }

        /// <summary>
        /// Profile type
        /// </summary>
        public virtual string PP_TYPE { get; set; }

        /// <summary>
        /// Profile area in square meters
        /// </summary>
        public virtual float? PP_SURFACE { get;  set; }

        /// <summary>
        /// Identifier of the associated product template
        /// </summary>
        public virtual int? IDPRODUCT_TEMPLATE { get; set; }

        /// <summary>
        /// Profile mass
        /// </summary>
        public virtual float? PP_MASS { get; set; }

        #endregion
    }
}
