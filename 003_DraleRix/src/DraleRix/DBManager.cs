/*
 * Creates provider-specific ADO.NET connections and commands from a DBConfiguration. From outside,
 * an instance can only be obtained through NewPFDBManager, which captures the reference held by
 * DBConfiguration.CurrentConfig at that moment. Later changes to that object's properties are
 * still seen, but replacing it through SetGlobalDBConfiguration is not. Each factory method
 * switches on DBServerType: Access maps to OleDb types, SQL Server maps to SqlClient types, and
 * any other value throws NotImplementedException. DBContext holds one manager for each shared
 * connection.
 */
using System;
using System.Data.Common;

namespace DraleRix
{
    public class DBManager
    {
        #region AttributesAndProperties

        /// <summary>
        /// Must be non-null before any factory method runs, because each one reads DBServerType
        /// from it on every call.
        /// </summary>
        DBConfiguration _DBConfig;

        #endregion AttributesAndProperties

        #region Contructors

        private DBManager()
        {
        }

        private DBManager(DBConfiguration configuration)
        {
            _DBConfig = configuration;
        }

        #endregion Contructors

        ~DBManager()
        {
        }

        #region Methods

        public static DBManager NewPFDBManager()
        {
            DBManager dbmgr = new DBManager(DBConfiguration.CurrentConfig);
            return dbmgr;
        }

        /// <summary>
        /// Creates a new database connection
        /// </summary>
        public DbConnection NewDbConnection()
        {
            DbConnection Connection = null;

            switch (_DBConfig.DBServerType)
            {
                case (DBType.DBTypeAccess):
                    Connection = new System.Data.OleDb.OleDbConnection(_DBConfig.ConnexionString);
                    break;

                case (DBType.DBTypeSQLServer):
                    // Appends the SqlClient keyword that enables the Begin/End asynchronous
                    // command methods. For example, "Data Source=s;Initial Catalog=d" becomes
                    // "Data Source=s;Initial Catalog=d; Asynchronous Processing=true". The
                    // connection is returned unopened.
                    Connection = new System.Data.SqlClient.SqlConnection(_DBConfig.ConnexionString + "; Asynchronous Processing=true");
                    break;

                default:
                    throw new NotImplementedException();
            }

            return Connection;
        }

        /// <summary>
        /// Creates a new database command.
        /// </summary>
        /// <param name="CommandText">The initial command txt.</param>
        /// <param name="Connection">The connection the command will target.</param>
        public DbCommand NewDbCommand(string CommandText, DbConnection Connection)
        {
            DbCommand dbcommand = null;
            switch (_DBConfig.DBServerType)
            {
                case (DBType.DBTypeAccess):
                    // The 'as' cast yields null when the connection belongs to the other provider,
                    // leaving the command without a connection.
                    dbcommand = new System.Data.OleDb.OleDbCommand(CommandText, Connection as System.Data.OleDb.OleDbConnection);
                    break;

                case (DBType.DBTypeSQLServer):
                    dbcommand = new System.Data.SqlClient.SqlCommand(CommandText, Connection as System.Data.SqlClient.SqlConnection);
                    break;

                default:
                    throw new NotImplementedException();
            }

            return dbcommand;
        }

        /// <summary>
        /// Creates a new database command.
        /// </summary>
        public DbCommand NewDbCommand()
        {
            DbCommand dbcommand = null;
            switch (_DBConfig.DBServerType)
            {
                case (DBType.DBTypeAccess):
                    // Commands from this overload have no text and no connection, so the caller
                    // must set both.
                    dbcommand = new System.Data.OleDb.OleDbCommand();
                    break;

                case (DBType.DBTypeSQLServer):
                    dbcommand = new System.Data.SqlClient.SqlCommand();
                    break;

                default:
                    throw new NotImplementedException();
            }

            return dbcommand;
        }

        #endregion Methods
    }
}
