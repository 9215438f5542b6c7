/*
 * Loads the material settings and the product catalogue on a worker thread and hands them to a
 * callback supplied by the caller. ThreadProc first reads the materials from settings. It then
 * opens a connection from DBManager and reads the product template, product profile and DBINFO
 * tables through Dapper. From those rows it builds one ProductTemplateEntry per template holding
 * its matching profiles, and looks in DBINFO for the three pipe template ids. Whatever the
 * database step yields, including nulls when no connection is made, the callback receives every
 * list and id in one call at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using UnfoldSettings;

// Dlls necessary for SQL
using CAMData.Data;
using Dapper;
using Dapper.Contrib.Extensions;

namespace DraleRix
{
	/// <summary>
	/// Fields start null and only ThreadProc fills them; calling ThreadProc again on the same
	/// instance overwrites them.
	/// </summary>
	public class ThreadInitGalvaliaDataBase
	{
		private List<MaterialEntry> _lMaterialSettings;
		private List<TMaterial> _lMaterials;
		private List<TDBInfo> _lDBInfo;
		private List<TProductTemplate> _lProductTemplate;
		private List<TProductProfile> _lProductProfile;
		private List<ProductTemplateEntry> _lProductTemplateEntries;

		private InitGalvaliaDataBaseResult_Callback_Delegate _callback;

		/// <summary>
		/// Pipe template ids passed to the callback; these defaults stand unless one DBINFO row
		/// supplies all three at once.
		/// </summary>
		private int _IdRoundPipe = 14;
		private int _IdRectangularPipe = 15;
		private int _IdSquarePipe = 25;

		public ThreadInitGalvaliaDataBase(InitGalvaliaDataBaseResult_Callback_Delegate callbackDelegate)
		{
			_lMaterialSettings = null;
			_lMaterials = null;
			_lDBInfo = null;
			_lProductTemplate = null;
			_lProductProfile = null;
			_lProductTemplateEntries = null;

			_callback = callbackDelegate;
		}

		/// <summary>
		/// Returns the connection string with any Password or Pwd value replaced by asterisks so it
		/// can be logged; the builder's key lookup ignores case, so "PWD=x" is masked as well. A
		/// string the builder cannot parse raises ArgumentException and yields an empty string
		/// instead of the raw text.
		/// </summary>
		private static string HidePassword(string sConnectionString)
		{
			try
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = sConnectionString;
				foreach (string sKey in new[] { "Password", "Pwd" })
				{
					if (builder.ContainsKey(sKey))
						builder[sKey] = "*****";
				}
				return builder.ConnectionString;
			}
			catch (ArgumentException)
			{
				return "";
			}
		}

		public void ThreadProc()
		{
			// Read before any database work so the callback gets the materials even when every
			// later step fails; _lMaterials is filled through the out parameter.
			_lMaterialSettings = MaterialSettingsManager.ReadMaterialSettings(out _lMaterials);

			// Diagnostic lines gathered along the way; the not-open branch hands them to
			// LogCustomManager.
			List<string> ls = new List<string>();

			DbConnection connection = null;
			try
			{
				DBManager _DBm = DBManager.NewPFDBManager();
				// When no manager or no connection is produced, nothing in this block runs and the
				// callback later receives null for the templates, profiles and template entries.
				if (_DBm != null)
				{
					connection = _DBm.NewDbConnection();
					if (connection != null)
					{
						// A connection busy in one of these states gets a single 5 second wait
						// with no retry, and the Open check below runs whatever the state is then.
						if (connection.State == ConnectionState.Connecting || connection.State == ConnectionState.Executing || connection.State == ConnectionState.Fetching)
						{
							ls.Add("Connection is " + connection.State.ToString() + " - wait 5 seconds...");
							Thread.Sleep(5000);
						}
						if (connection.State != ConnectionState.Open)
						{
							ls.Add("Connection is " + connection.State.ToString() + " - Try to open connection...");
							connection.Open();
							ls.Add("connection.ConnectionString: " + HidePassword(connection.ConnectionString));
							ls.Add("connection.ServerVersion: " + connection.ServerVersion);
							if (connection.Site != null)
							{
								ls.Add("connection.Site.Name: " + connection.Site.Name);
							}
							ls.Add("connection.Database: " + connection.Database);
							ls.Add("connection.DataSource: " + connection.DataSource);
						}

						if (connection.State == ConnectionState.Open)
						{
							ls.Add("Connection is open");
							ls.Add("connection.ConnectionString: " + HidePassword(connection.ConnectionString));
							ls.Add("connection.ServerVersion: " + connection.ServerVersion);
							if (connection.Site != null)
							{
								ls.Add("connection.Site.Name: " + connection.Site.Name);
							}
							ls.Add("connection.Database: " + connection.Database);
							ls.Add("connection.DataSource: " + connection.DataSource);

							// Dapper fills each property from the column of the same name, so
							// these property names must match the table columns.
							_lProductTemplate = connection.Query<TProductTemplate>("select * from Product_Template").AsList<TProductTemplate>();
							_lProductProfile = connection.Query<TProductProfile>("select * from Product_Profile").AsList<TProductProfile>();
							_lDBInfo = connection.Query<TDBInfo>("select * from DBINFO").AsList<TDBInfo>();

							_lProductTemplateEntries = new List<ProductTemplateEntry>();
							if (_lProductTemplate != null)
							{
								ls.Add("_lProductTemplate != null");

								// Sorting by designation here fixes the order of
								// _lProductTemplateEntries, which is built from this list.
								_lProductTemplate = _lProductTemplate.OrderBy(x => x.PT_DESIGNATION).ToList();

								foreach (TProductTemplate prod in _lProductTemplate)
								{
									// Each entry scans the whole profile list for rows carrying
									// its template id, so building all entries takes templates
									// times profiles comparisons.
									_lProductTemplateEntries.Add(new ProductTemplateEntry(prod, _lProductProfile));
								}
							}

							if (_lDBInfo != null)
							{
								foreach (TDBInfo info in _lDBInfo)
								{
									// STRVALUE holds the three ids comma-separated in this order,
									// so "10,11,12" gives round 10, rectangular 11 and square 12.
									// Any other count of parts keeps all three defaults, and the
									// first matching row ends the search either way.
									if (info.TYPE == "Define IdRoundPipe,IdRectangularPipe,IdSquarePipe")
									{
										List<string> sIds = StringProcess.Parse(info.STRVALUE, ',');
										if (sIds.Count != 3)
											break;
										_IdRoundPipe = StringProcess.GetInteger(sIds[0]);
										_IdRectangularPipe = StringProcess.GetInteger(sIds[1]);
										_IdSquarePipe = StringProcess.GetInteger(sIds[2]);
										break;
									}
								}
							}
						}
						else
						{
							ls.Add("Error: Connection is not open");
							LogCustomManager.WriteLog(ls, true);
						}
					}
				}
			}
			// Any failure (no configuration, no driver, a server that does not answer) ends here, so
			// the callback below still runs with the materials read above.
			catch (Exception err)
			{
				// Connection details are logged here only when the failure came after the
				// connection was open.
				if (connection != null && connection.State == ConnectionState.Open)
				{
					ls.Add("connection.ConnectionString: " + HidePassword(connection.ConnectionString));
					ls.Add("connection.ServerVersion: " + connection.ServerVersion);
					if (connection.Site != null)
					{
						ls.Add("connection.Site.Name: " + connection.Site.Name);
					}
					ls.Add("connection.Database: " + connection.Database);
					ls.Add("connection.DataSource: " + connection.DataSource);
				}
				ls.Add(err.Message);
			}
			finally
			{
				// Disposing also closes an open connection, so the callback runs with no
				// connection held.
				if (connection != null)
					connection.Dispose();
			}

			// The callback is optional; without it the loaded data stays only in this instance's
			// private fields.
			if (_callback != null)
			{
				_callback(_lMaterialSettings, _lMaterials, _lProductTemplate, _lProductProfile, _lProductTemplateEntries, _IdRoundPipe, _IdRectangularPipe, _IdSquarePipe);
			}
		}
	}

	public enum DBType
	{
		DBTypeUnsupported = 0,
		DBTypeSQLServer = 3,
		DBTypeAccess = 4
	};

	/// <summary>
	/// Receives the results in the order ThreadProc gathers them; the template, profile and entry
	/// lists are null when no connection was made, while the three ids hold either the defaults or
	/// the DBINFO values.
	/// </summary>
	public delegate void InitGalvaliaDataBaseResult_Callback_Delegate(List<MaterialEntry> _lMaterialSettings, List<TMaterial> _lMaterials, List<TProductTemplate> _lProductTemplate, List<TProductProfile> _lProductProfile, List<ProductTemplateEntry> _lProductTemplateEntries, int IdRoundPipe, int IdRectangularPipe, int IdSquarePipe);

	/// <summary>
	/// Names passed to GetInfos.GetIDProductTemplate to obtain a template id; SetInfos compares the
	/// ids for TUBE_ROND, TUBE_RECTANGULAIRE and TUBE_CARRE against a profile's template id.
	/// </summary>
	public enum PRODUCT_NAME
	{
		TUBE_ROND,
		TUBE_CARRE,
		TUBE_RECTANGULAIRE,
		FER_UPN,
		FER_UAP,
		CORNIERE_AILES_EGALES,
		CORNIERE_AILES_INEGALES,
		ROND,
		HEA,
		HEB,
		IPN,
		IPE,
		CARRE,
		FER_TE_AILES_EGALES,
		// Folded and other products the part detection names; no template id is kept for them.
		RECTCORNER,
		FOLDINGCORNER,
		GUTTER,
		GUTTERCURVED,
		FLATBAR,
		GRID,
		TLIPROFILE,
		CHANNELTUBE,
		CEEPROFILE,
		ZPROFILE,
		UPROFILE,
		Channel,
		YShape,
		Folded,
		ZShape
	};
}
