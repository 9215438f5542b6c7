/*
 * Holds one material parameter value as a string, keyed by parameter, material and quality, which
 * the caller supplies as explicit keys; IDMACHINE is stored outside the key, and CurrentState is
 * not persisted.
 */
using CAMData.Data.ChangeTracking;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{

    [Table("PARAMETER_MATERIAL_VALUE")]
    public class TParameterMaterialValue : IChangeTracker
    {
        [Computed]
        public EntityState CurrentState { get; set; }

        [ExplicitKey]
        public virtual int IDPARAMETER { get; set; }

        public virtual int IDMACHINE { get; set; }

        [ExplicitKey]
        public virtual int IDMATERIAL { get; set; }

        [ExplicitKey]
        public virtual byte QUALITY { get; set; }

        public virtual string STRVALUE { get; set; }
    }
}
