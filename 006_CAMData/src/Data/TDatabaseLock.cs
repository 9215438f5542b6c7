/*
 * Row with a non-nullable id and three nullable flags, one each for delete, add and modify.
 */
namespace CAMData.Data
{
    public class TDatabaseLock
    {
        public virtual int IDDATABASE_LOCK { get; set; }
        public virtual bool? ALLOWDEL { get; set; }
        public virtual bool? ALLOWADD { get; set; }
        public virtual bool? ALLOWMOD { get; set; }
        
    }
}
