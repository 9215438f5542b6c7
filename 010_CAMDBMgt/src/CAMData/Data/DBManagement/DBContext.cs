/*
 * Shares one database connection among all DBContext instances alive in the same logical call
 * context. The first context created there makes a DBManager and a connection, and later ones
 * reuse both while registering in the same list. Only that first context closes the connection
 * when disposed, so nested contexts must be disposed before it.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Runtime.Remoting.Messaging;
using System.Collections.Generic;
using CAMData.Data.DBManagement;

namespace CAMData.Data.DBManagement
{
    public class DBContext : IDisposable
    {
        List<DBContext> _currentContexts;
        DbConnection _connection;
        DBManager _DBMgr;
        bool _first;

        /// <summary>
        /// The list is stored in CallContext under "contexts", so separate logical call contexts
        /// keep separate lists and connections.
        /// </summary>
        private static List<DBContext> DatabaseContexts
        {
            get
            {
                var contexts = CallContext.GetData("contexts") as List<DBContext>;
                if (contexts == null)
                {
                    contexts = new List<DBContext>();
                    CallContext.SetData("contexts", contexts);
                }
                return contexts;
            }
        }

        public static DBContext GetDBContext()
        {
            return new DBContext(DatabaseContexts);
        }

        private DBContext(List<DBContext> contexts)
        {
            _currentContexts = contexts;
            // An empty list means no context is open in this call context, so this instance owns
            // the manager and the connection.
            if (contexts.Count == 0)
            {
                _DBMgr =  DBManager.NewPFDBManager();
                _connection = _DBMgr.NewDbConnection();
                _first = true;
            }
            else 
            {
                _connection = contexts.First()._connection;
                _DBMgr = contexts.First()._DBMgr;
            }
            contexts.Add(this);
        }

        public DbConnection CNX{ get{ return _connection; } }

        public DbCommand NewDbCommand()
        {
            if(_DBMgr != null)
                return _DBMgr.NewDbCommand();
            else throw new Exception("No DB Manager available!");
        }

        public DbCommand NewDbCommand(string CommandText)
        {
            if (_DBMgr != null)
                return _DBMgr.NewDbCommand(CommandText, _connection);
            else throw new Exception("No DB Manager available!");
        }

        /// <summary>
        /// Non-owning contexts only unregister; the owner also closes the shared connection, which
        /// any nested context still in use would then find closed.
        /// </summary>
        public void Dispose()
        {
            if (_first)
            {
                _connection.Close();
                _DBMgr = null;
            }
            _currentContexts.Remove(this);
        }
    }
}
