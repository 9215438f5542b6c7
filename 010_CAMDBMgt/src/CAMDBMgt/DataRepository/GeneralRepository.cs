/*
 * Reads and writes key/value rows in the DBInfo table, and finds or creates the Operator row for
 * the current operator name. Each method opens its own DBContext from DBContext.GetDBContext and
 * disposes it on exit, so calls share no connection. DBInfo rows are keyed by Type and hold their
 * text in StrValue. The operator name comes from an IxreZa setting with the fallback "unknown",
 * and a missing Operator row is inserted on first lookup.
 */
using Dapper;
using CAMData;
using System.Data.Common;
using System.Collections.Generic;

using System;
using System.Data.SqlClient;
using CAMData.Data.DBManagement;
using Dapper.Contrib.Extensions;
using System.Linq;
using static Dapper.SqlMapper;
using CAMData.Data;
using IxreZa;
using System.Data;

namespace CAMDBMgt.DataRepository
{
    public class GeneralRepository
    {

        #region DBINFO

        /// <summary>
        /// Type is matched with LIKE, so ParameterKey acts as a pattern: "Color%" returns rows for
        /// every key starting with Color, while a key without wildcards behaves like an exact
        /// match.
        /// </summary>
        public List<TDBInfo> LoadsFromDBINFO(String ParameterKey, DbTransaction Transaction = null)
        {
            using (DBContext cnx = DBContext.GetDBContext())
            {
                String sSQL = "Select * From DBInfo where Type like @T";
                var o = new { T = ParameterKey };
                return cnx.CNX.Query<TDBInfo>(sSQL, o, transaction: Transaction).ToList();
            }
        }
        public void DeleteFromDBINFO(String ParameterKey, DbTransaction Transaction = null)
        {
            using (DBContext cnx = DBContext.GetDBContext())
            {
                String sSQL = "Delete From DBInfo where Type = @T";
                var o = new { T = ParameterKey };
                cnx.CNX.Query<TDBInfo>(sSQL, o, transaction: Transaction);
            }
        }

        /// <summary>
        /// Returns the StrValue of the first row whose Type equals ParameterKey, or defaut when no
        /// row exists; a row whose StrValue is null yields null, not defaut.
        /// </summary>
        public String LoadFromDBINFO(String ParameterKey, String defaut, DbTransaction Transaction = null)
        {
            String sSQL;
            using (DBContext cnx = DBContext.GetDBContext())
            {
                sSQL = "Select * From DBInfo where Type = @T";
                var o = new { T = ParameterKey };
                var value = cnx.CNX.Query<TDBInfo>(sSQL, o, transaction: Transaction).FirstOrDefault();
                if (value == null) return defaut;
                return value.STRVALUE;
            }
        }

        /// <summary>
        /// Replaces rather than updates: all rows for the key are deleted, then one row is
        /// inserted, so duplicate rows collapse to one.
        /// </summary>
        public void SaveToDBINFO(String ParameterKey, String Value, DbTransaction Transaction = null)
        {
            using (DBContext cnx = DBContext.GetDBContext())
            {
                String sSQL = "Delete from DBinfo where Type = @T";
                var o = new { T = ParameterKey };
                cnx.CNX.Execute(sSQL, o, transaction: Transaction);

                // Without a Transaction the delete and insert commit separately, so a failing
                // insert leaves the key with no row.
                sSQL = "Insert into DBinfo (Type,StrValue) Values(@T,@V)";
                var o2 = new { T = ParameterKey, V = Value };
                cnx.CNX.Execute(sSQL, o2, transaction: Transaction);
            }
        }
        #endregion

        /// <summary>
        /// Returns the Operator key for the configured name, inserting a row when none matches.
        /// </summary>
        public long GetIDOperator()
        {
            long Id = 0;
            using (DBContext cnx = DBContext.GetDBContext())
            {
                // Opens the connection only when it is not already open, executing or fetching.
                if (cnx.CNX.State != System.Data.ConnectionState.Open &&
                    cnx.CNX.State != System.Data.ConnectionState.Executing &&
                    cnx.CNX.State != System.Data.ConnectionState.Fetching)
                {
                    cnx.CNX.Open();
                }

                // When the setting is absent, every caller resolves to the single operator named
                // "unknown".
                string operatorName = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CpltVB_Ret3", "unknown");

                String sSQL = "Select IDOperator from Operator where NAME = @NAME";
                var o = new { NAME = operatorName };
                // FirstOrDefault on int gives 0 when no row matches, which triggers the insert
                // below.
                Id = cnx.CNX.Query<int>(sSQL, o).FirstOrDefault();

                // maybe exists non insert it
                if (Id == 0)
                {
                    var ope = new TOperator()
                    {
                        NAME = operatorName
                    };
                    // Insert returns the new row's key, which becomes the result.
                    Id = cnx.CNX.Insert<TOperator>(ope);
                }

            }
            return Id;
        }

        /// <summary>
        /// Uses the same name lookup as GetIDOperator but returns the whole row.
        /// </summary>
        public TOperator GetOperator()
        {
            TOperator ope = null;
            using (DBContext cnx = DBContext.GetDBContext())
            {
                if (cnx.CNX.State != System.Data.ConnectionState.Open &&
                    cnx.CNX.State != System.Data.ConnectionState.Executing &&
                    cnx.CNX.State != System.Data.ConnectionState.Fetching)
                {
                    cnx.CNX.Open();
                }

                string operatorName = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CpltVB_Ret3", "unknown");

                String sSQL = "Select * from Operator where NAME = @NAME";
                var o = new { NAME = operatorName };
                ope = cnx.CNX.Query<TOperator>(sSQL, o).FirstOrDefault();

                // maybe exists non insert it
                if (ope == null)
                {
                    ope = new TOperator()
                    {
                        NAME = operatorName
                    };
                    var value = cnx.CNX.Insert<TOperator>(ope);
                    // A returned key of 0 skips the reload, so the object built above is returned
                    // with only NAME set.
                    if (value != 0)
                    {
                        // Reloads the inserted row so database-filled columns, such as the key,
                        // are present.
                        ope = cnx.CNX.Get<TOperator>(value);
                    }
                }
            }
            return ope;
        }
    }


}
