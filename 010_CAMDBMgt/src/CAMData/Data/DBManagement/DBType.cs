/*
 * Identifies the database backend, with zero marking an unsupported type.
 */
namespace CAMData.Data.DBManagement
{
  public enum DBType
  {
    DBTypeUnsupported = 0,
    DBTypeSQLServer = 3,
    DBTypeAccess = 4
  }
}
