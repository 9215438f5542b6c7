/*
 * Holds one parameter value as a string, keyed by parameter, thickness and quality, all nullable
 * and supplied by the caller; IDMACHINE is stored outside the key, and CurrentState is not
 * persisted.
 */
using CAMData.Data.ChangeTracking;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    [Table("PARAMETER_VALUE")]
    public class TParameterValue : IChangeTracker
    {
        [Computed]
        public EntityState CurrentState { get; set; }

        [ExplicitKey]
        public virtual int? IDPARAMETER { get; set; }

        [ExplicitKey]
        public virtual int? IDTHICKNESS { get; set; }

        public virtual int? IDMACHINE { get; set; }

        [ExplicitKey]
        public virtual short? QUALITY { get; set; }

        public virtual string STRVALUE { get; set; }
    }
}
