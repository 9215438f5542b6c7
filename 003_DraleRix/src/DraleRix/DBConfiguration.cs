/*
 * Holds the database kind and connection string that DBManager reads when it builds connections
 * and commands. One shared instance sits in the public static _CurrentConfig field. CurrentConfig
 * builds it lazily from GlobalContext on the first read, and SetGlobalDBConfiguration can replace
 * it at any time, so whichever assignment runs first decides what later readers see. The instance
 * fields start with defaults that stay in effect only for objects whose properties are never set.
 */
namespace DraleRix
{
    public class DBConfiguration
    {
        /// <summary>
        /// Default connection string; the lazy build in CurrentConfig always replaces it with the
        /// value from GlobalContext.
        /// </summary>
        private string _CnxString = "Data Source=dbserver.example\\SQLINSTANCE;Initial Catalog=SampleDb;Persist Security Info=True;User ID=<user>;Password=<password>";
        private DBType _DBServerType = DBType.DBTypeSQLServer;

        #region static fields

        public static DBConfiguration _CurrentConfig = null;

        #endregion static fields

        #region Properties

        public static DBConfiguration CurrentConfig
        {
            get
            {
                // Built once: after a non-null value is stored, GlobalContext is not read again.
                // When BDDTYP is neither 1 nor 2 the field stays null, null is returned, and the
                // check repeats on every read.
                if (_CurrentConfig == null)
                {
                    if (GlobalContext.BDDTYP == 1)
                    {
                        _CurrentConfig = new DBConfiguration()
                        {
                            ConnexionString = GlobalContext.GetPFConnectionString(),
                            DBServerType = DBType.DBTypeAccess
                        };
                    }
                    else if (GlobalContext.BDDTYP == 2)
                    {
                        _CurrentConfig = new DBConfiguration()
                        {
                            ConnexionString = GlobalContext.GetPFConnectionString(),
                            DBServerType = DBType.DBTypeSQLServer
                        };
                    }
                }
                return _CurrentConfig;
            }
        }

        public DBType DBServerType
        {
            get
            {
                return _DBServerType;
            }
            set
            {
                _DBServerType = value;
            }
        }

        public string ConnexionString
        {
            get
            {
                return _CnxString;
            }
            set
            {
                _CnxString = value;
            }
        }

        #endregion Properties

        #region Public

        /// <summary>
        /// Passing null clears the shared instance, so the next CurrentConfig read rebuilds it from
        /// GlobalContext.
        /// </summary>
        public static void SetGlobalDBConfiguration(DBConfiguration config)
        {
            _CurrentConfig = config;
        }

        #endregion Public
    }
}
