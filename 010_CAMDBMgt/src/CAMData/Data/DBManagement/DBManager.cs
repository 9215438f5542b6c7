/*
 * Creates provider-specific connections and commands for the configured database type: SQL Server
 * through SqlClient or Access through OleDb. Each manager captures the current DBConfiguration
 * when it is created. Every factory method switches on its DBServerType and throws
 * NotImplementedException for any other type.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.OleDb;

namespace CAMData.Data.DBManagement
{
    public class DBManager
    {
        private DBConfiguration _DBConfig;

        // Disable default constructor
        private DBManager() { }

        private DBManager(DBConfiguration configuration)
        {
            _DBConfig = configuration;
        }

        // destructor
        ~DBManager() { }

        /// <summary>
        /// Takes CurrentConfig at the time of the call, so replacing the global configuration later
        /// does not change managers already created.
        /// </summary>
        public static DBManager NewPFDBManager()
        {
            return new DBManager(DBConfiguration.CurrentConfig);
        }

        /// <summary>
        /// Create new instance for Database Connection
        /// </summary>
        /// <returns>DbConnection</returns>
        public DbConnection NewDbConnection()
        {
            // Returns a new, unopened connection for the configured server type.
            DbConnection cnx = null;
            switch (_DBConfig.DBServerType)
            {
                case DBType.DBTypeSQLServer:
                    // SQL Server connections get "Asynchronous Processing=true" appended to the
                    // configured string.
                    cnx = new SqlConnection(_DBConfig.ConnexionString + "; Asynchronous Processing=true");
                    break;
                case DBType.DBTypeAccess:
                    cnx = new OleDbConnection(_DBConfig.ConnexionString);
                    break;
                default:
                    throw new NotImplementedException();
            } 
            return cnx;
        }

        /// <summary>
        /// Create new DB command
        /// </summary>
        /// <returns>DbCommand</returns>
        public DbCommand NewDbCommand(string CommandText, DbConnection Connection)
        {
            // The connection is cast with as, so a connection from the other provider yields a
            // command with no connection attached rather than an exception.
            DbCommand cmd = null;
            switch (_DBConfig.DBServerType)
            {
                case DBType.DBTypeSQLServer:
                    cmd = new SqlCommand(CommandText, Connection as System.Data.SqlClient.SqlConnection);
                    break;
                case DBType.DBTypeAccess:
                    cmd = new OleDbCommand(CommandText, Connection as System.Data.OleDb.OleDbConnection);
                    break;
                default:
                    throw new NotImplementedException();
            }
            return cmd;
        }

        /// <summary>
        /// Returns a command with no text or connection; the caller sets both before executing it.
        /// </summary>
        public DbCommand NewDbCommand()
        {
            DbCommand cmd = null;
            switch (_DBConfig.DBServerType)
            {
                case DBType.DBTypeSQLServer:
                    cmd = new SqlCommand();
                    break;
                case DBType.DBTypeAccess:
                    cmd = new OleDbCommand();
                    break;
                default:
                    throw new NotImplementedException();
            }
            return cmd;
        }
    }
}
