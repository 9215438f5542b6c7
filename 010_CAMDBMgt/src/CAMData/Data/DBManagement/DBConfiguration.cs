/*
 * Holds the connection string and server type for the database, with one process-wide current
 * configuration that is either set explicitly or built lazily from the global context.
 */
namespace CAMData.Data.DBManagement
{
    public class DBConfiguration
    {
        public static DBConfiguration _CurrentConfig;
        public static DBConfiguration CurrentConfig
        {
            get
            {
                // Built on first access: BDDTYP 1 selects Access and 2 selects SQL Server, both
                // with the same connection string. Any other value leaves it null, so the next
                // access tries again.
                if (_CurrentConfig == null)
                {
                    if (General.GlobalContext.BDDTYP == 1)
                        _CurrentConfig = new DBConfiguration { ConnexionString = General.GlobalContext.GetPFConnectionString(), DBServerType = DBType.DBTypeAccess };
                    else if (General.GlobalContext.BDDTYP == 2)
                        _CurrentConfig = new DBConfiguration { ConnexionString = General.GlobalContext.GetPFConnectionString(), DBServerType = DBType.DBTypeSQLServer };
                }

                return _CurrentConfig;
            }
        }
        /// <summary>
        /// Replaces the shared configuration; passing null makes the next CurrentConfig read
        /// rebuild it.
        /// </summary>
        public static void SetGlobalDBConfiguration(DBConfiguration config)
        {
            _CurrentConfig = config;
        }

        /// <summary>
        /// Default used only until ConnexionString is assigned.
        /// </summary>
        string _CnxString = "Data Source=dbserver.example\\SQL2012;Initial Catalog=SampleCamDb;Persist Security Info=True;User ID=sa;Password=<password>";
        DBType _DBServerType = DBType.DBTypeSQLServer;

        public DBType DBServerType
        {
            get { return _DBServerType; }
            set { _DBServerType = value; }
        }

        public string ConnexionString
        {
            get { return _CnxString; }
            set { _CnxString = value; }
        }
    }
}
