/*
 * Shares one database connection and one DBManager among all DBContext objects open on the same
 * call context. GetDBContext registers each new context in a list stored in CallContext under the
 * key "contexts". The first context added to an empty list creates the manager and connection and
 * owns them, while later ones reuse those of the list's first entry. Commands built with text
 * through a context are bound to that shared connection. Dispose removes the context from the
 * list, and only the owning context closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace DraleRix
{
	/// <summary>
	/// Database context sharing one connection per call context. The object must be disposed after use.
	/// </summary>
	public class DBContext : IDisposable
	{
		#region Variables

		/// <summary>
		/// The call-context list this instance was added to, kept so that Dispose removes it from
		/// that same list.
		/// </summary>
		List<DBContext> _currentContexts;
		DbConnection _connection;
		DBManager _DBMgr;
		/// <summary>
		/// True only for the context that created the connection; it alone closes it.
		/// </summary>
		bool _first;

		#endregion Variables

		#region Properties

		static List<DBContext> DatabaseContexts
		{
			get
			{
				// The list lives in CallContext, so contexts created on different call contexts do
				// not share a connection; the first read on a context stores an empty list.
				List<DBContext> contexts = CallContext.GetData("contexts") as List<DBContext>;
				if (contexts == null)
				{
					contexts = new List<DBContext>();
					CallContext.SetData("contexts", contexts);
				}
				return contexts;
			}
		}

		#endregion Properties

		#region Init
		public static DBContext GetDBContext()
		{
			return new DBContext(DatabaseContexts);
		}

		DBContext(List<DBContext> contexts)
		{
			this._currentContexts = contexts;
			// Example: on an empty list this context builds a connection object without opening
			// it, and a second GetDBContext call then copies that same connection and manager from
			// contexts.First().
			if (contexts.Count == 0)
			{
				_DBMgr = DBManager.NewPFDBManager();
				this._connection = _DBMgr.NewDbConnection();
				_first = true;
			}
			else
			{
				this._connection = contexts.First()._connection;
				_DBMgr = contexts.First()._DBMgr;

			}
			contexts.Add(this);
		}
		#endregion Init

		#region Methods

		/// <summary>
		/// The connection.
		/// </summary>
		public DbConnection CNX
		{
			get { return this._connection; }
		}

		/// <summary>
		/// Creates a new database command.
		/// </summary>
		public DbCommand NewDbCommand()
		{
			if (_DBMgr != null)
			{
				return _DBMgr.NewDbCommand();
			}
			throw new Exception("No DB Manager available!");
		}

		/// <summary>
		/// Creates a new database command.
		/// </summary>
		/// <param name="CommandText">The initial command txt.</param>
		public DbCommand NewDbCommand(string CommandText)
		{
			if (_DBMgr != null)
			{
				// Unlike the parameterless overload, this one binds the command to the shared
				// connection.
				return _DBMgr.NewDbCommand(CommandText, _connection);
			}
			throw new Exception("No DB Manager available!");

		}
		#endregion Methods

		#region IDisposable implementation
		public void Dispose()
		{
			// Only the owner closes the connection and drops its manager; any other context just
			// leaves the list.
			if (_first)
			{
				_connection.Close();
				_DBMgr = null;
			}
			_currentContexts.Remove(this);
		}
		#endregion IDisposable implementation
	}
}
