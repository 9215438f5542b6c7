/*
 * Reads, saves and deletes assembly rows and their ASSEMBLY_ELEMENT children, each call opening
 * its own DBContext and using Dapper for queries and Dapper.Contrib for whole-entity writes.
 * Loading an assembly reads its row, then its type 0 elements as parts and its type 1 elements as
 * sub-assemblies. Each referenced object is resolved through a CompositeCache created once per
 * GetAssembly call. Saving and deleting each run in one transaction that rewrites or removes all
 * child elements together with the parent row. Deletion first collects the assemblies and
 * manufacturing orders that still reference the assembly, and refuses to proceed if there are any.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CAMData.Data;
using CAMData.Data.DBManagement;

using Dapper;
using Dapper.Contrib.Extensions;

namespace CAMDBMgt.DataRepository
{
    public class AssemblyRepository
    {
        /// <summary>
        /// Builds "A_" followed by one more than the highest IDASSEMBLY, so a highest ID of 41
        /// gives "A_42"; the number comes from the table's maximum at the time of the call.
        /// </summary>
        public string GetNextAssemblyName()
        {
            // Provide a name for the new assembly
            string res = "A_";
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                int newid = dbContext.CNX.Query<int>("Select (Max(IDASSEMBLY) + 1) as NewID from ASSEMBLY").FirstOrDefault();
                res += newid;
            }
            return res;
        }

        /// <summary>
        /// Reloads the six static TAssembly field captions from DBINFO, pairing keys AUFieldCpt1..6
        /// with Field1..6; because the captions are static, every TAssembly instance sees the new
        /// values.
        /// </summary>
        public void RefreshAssemblyFieldsNames()
        {
            var repo = new GeneralRepository();
            // Refresh assemblies fields names in case of change in DBInfo
            TAssembly.FieldName1 = repo.LoadFromDBINFO("AUFieldCpt1", "Field1");
            TAssembly.FieldName2 = repo.LoadFromDBINFO("AUFieldCpt2", "Field2");
            TAssembly.FieldName3 = repo.LoadFromDBINFO("AUFieldCpt3", "Field3");
            TAssembly.FieldName4 = repo.LoadFromDBINFO("AUFieldCpt4", "Field4");
            TAssembly.FieldName5 = repo.LoadFromDBINFO("AUFieldCpt5", "Field5");
            TAssembly.FieldName6 = repo.LoadFromDBINFO("AUFieldCpt6", "Field6");
        }

        public List<TAssembly> GetAssemblies(DateTime? Limit = null)
        {
            List<TAssembly> assemblies = new List<TAssembly>();
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                // With no Limit, every ASSEMBLY row is returned; with a Limit, only rows whose
                // LastUseDate is on or after it, so Limit = today minus 30 days keeps assemblies
                // used in the last month.
                if (!Limit.HasValue)
                    assemblies = dbContext.CNX.GetAll<TAssembly>().ToList();
                else
                    assemblies = dbContext.CNX.Query<TAssembly>("Select * from ASSEMBLY where LastUseDate >= @Limit",
                            new { Limit = Limit.HasValue ? Limit.Value : DateTime.MinValue }).ToList();
            }
            // Captions are refreshed after the query on every call, so a DBINFO change is picked
            // up by the next GetAssemblies.
            RefreshAssemblyFieldsNames();
            return assemblies;
        }

        /// <summary>
        /// Returns null for null input or an unknown IDASSEMBLY; otherwise a fresh CompositeCache
        /// built on this repository serves the element lookups for this one load.
        /// </summary>
        public TAssembly GetAssembly(TAssembly assembly)
        {
            TAssembly DBMe = null;
            if (assembly != null){
                var tempCache = new CompositeCache(this);
                DBMe = GetAssemblyWithCache(assembly, ref tempCache);
            }
            return DBMe;
        }

        internal TAssembly GetAssemblyWithCache(TAssembly assembly, ref CompositeCache Cache)
        {
            TAssembly DBMe = null;
            if (assembly != null)
            {
                using (DBContext dbContext = DBContext.GetDBContext())
                {
                    DBMe = dbContext.CNX.Query<TAssembly>(@"Select * from ASSEMBLY Where IDASSEMBLY = @IDASSEMBLY", assembly).FirstOrDefault();
                    if (DBMe != null)
                    {
                        // Load parts

                        List<APartReference> parts = dbContext.CNX.Query<APartReference>(@"Select * from ASSEMBLY_ELEMENT where IDASSEMBLY = @IDASSEMBLY and Type = 0", assembly).ToList();
                        // Each part reference's Part is replaced by the object that Cache.GetPart
                        // returns for it before the elements are attached.
                        foreach (var part in parts)
                            part.Part = Cache.GetPart(part.Part);
                        DBMe.AddElements(parts.ToList<TAssemblyElement>());

                        // Load Assies

                        List<ASubAssemblyReference> subAssemblies = dbContext.CNX.Query<ASubAssemblyReference>(@"Select * from ASSEMBLY_ELEMENT where IDASSEMBLY = @IDASSEMBLY and Type = 1", assembly).ToList();
                        // Sub-assembly references are resolved through Cache.GetAssembly in the
                        // same way, after the parts, so parts come first among the added elements.
                        foreach (var asm in subAssemblies)
                            asm.Assembly = Cache.GetAssembly(asm.Assembly);
                        DBMe.AddElements(subAssemblies.ToList<TAssemblyElement>());
                    }
                }
            }
            return DBMe;
        }

        /// <summary>
        /// Stamps the current local time and writes the whole entity back with Dapper.Contrib, so
        /// any other changed properties on the object are stored too.
        /// </summary>
        public void UpdateAssemblyLastUseDate(TAssembly assembly)
        {
            assembly.LASTUSEDATE = DateTime.Now;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                dbContext.CNX.Update<TAssembly>(assembly);
            }
        }

        /// <summary>
        /// Tries Update first. When Update reports that no row changed, the assembly is inserted
        /// and its elements receive the new ID: an Insert returning 42 sets IDASSEMBLY 42 on each
        /// element. When Update succeeds, the stored elements are deleted instead. In both cases
        /// every element in AElements is then inserted, so the stored elements match the in-memory
        /// list. Null input does nothing.
        /// </summary>
        public void InsertOrUpdateAssembly(ref TAssembly assembly)
        {
            if (assembly == null) return;

            // Update last use date
            assembly.LASTUSEDATE = DateTime.Now;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                IDbConnection dbConnection = dbContext.CNX;
                // The connection must be open before BeginTransaction; it is left alone when it is
                // already open or busy.
                if (dbConnection.State != ConnectionState.Open && dbConnection.State != ConnectionState.Executing && dbConnection.State != ConnectionState.Fetching)
                    dbConnection.Open();

                // Start DB Transaction
                var elements = assembly.AElements;
                using (var transaction = dbConnection.BeginTransaction())
                {
                    // Insert or update
                    if (!dbConnection.Update<TAssembly>(assembly, transaction))
                    {
                        long id = dbConnection.Insert<TAssembly>(assembly, transaction);
                        foreach (var element in elements)
                            element.IDASSEMBLY = (int)id;
                    }
                    else
                        dbConnection.Execute("Delete from ASSEMBLY_ELEMENT Where IDASSEMBLY = @ID", new { ID = assembly.IDASSEMBLY }, transaction);

                    // Insert elements
                    foreach (TAssemblyElement element in assembly.AElements)
                        dbConnection.Insert<TAssemblyElement>(element, transaction);
                    // If the using block is left before Commit is reached, disposing the
                    // transaction rolls back the parent and element writes together.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Convenience overload that discards the list of referencing objects.
        /// </summary>
        public bool DeleteAssembly(TAssembly assembly)
        {
            List<string> UsedBy = new List<string>();
            return DeleteAssembly(assembly, ref UsedBy);
        }

        /// <summary>
        /// Returns false without deleting when anything references the assembly, filling UsedBy
        /// with "A:&lt;name&gt;" for each parent assembly and "MO:&lt;id&gt;(&lt;name&gt;)" for
        /// each manufacturing order. Otherwise it returns the Dapper.Contrib Delete result. UsedBy
        /// is cleared first, so it only ever holds this call's findings.
        /// </summary>
        public bool DeleteAssembly(TAssembly assembly, ref List<string> UsedBy)
        {
            bool res = false;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                IDbConnection dbConnection = dbContext.CNX;
                if (dbConnection.State != ConnectionState.Open && dbConnection.State != ConnectionState.Executing && dbConnection.State != ConnectionState.Fetching)
                    dbConnection.Open();
                bool ok = true;
                UsedBy.Clear();

                List<string> AssiesUsingMe = dbConnection.Query<string>(@"Select distinct a.NAME from ASSEMBLY a INNER JOIN ASSEMBLY_ELEMENT e on e.IDASSEMBLY = a.IDASSEMBLY Where e.TYPE = 1 and e.IDELEMENT = @IDASSEMBLY", assembly).ToList();
                if (AssiesUsingMe.Count > 0)
                {

                    foreach (string assy in AssiesUsingMe)
                    {
                        UsedBy.Add("A:" + assy);
                    }                  
                    ok = false;
                }
                // Manufacturing order elements of type 1 point to assemblies through IDELEMENT;
                // both checks always run, so UsedBy lists every kind of reference, not just the
                // first one found.
                List<dynamic> MO_UsingMe = dbConnection.Query<dynamic>(@"Select distinct mo.IDMANUFACTURINGORDER, mo.NAME From MANUFACTURING_ORDER mo INNER JOIN MANUFACTURING_ORDER_ELEMENT e ON e.IDMANUFACTURINGORDER = mo.IDMANUFACTURINGORDER Where e.TYPE = 1 and e.IDELEMENT = @IDASSEMBLY", assembly).ToList();
                if (MO_UsingMe.Count > 0)
                {
                    foreach (dynamic mo in MO_UsingMe)
                    {
                        UsedBy.Add(string.Format("MO:{0}({1})", mo.IDMANUFACTURINGORDER, mo.NAME));
                    }
                    ok = false;
                }

                if (!ok) return res;

                using (var transaction = dbConnection.BeginTransaction())
                {
                    // Element rows are removed before the parent row, inside the same transaction.
                    dbConnection.Execute("Delete from ASSEMBLY_ELEMENT Where IDASSEMBLY = @ID",new { ID =  assembly.IDASSEMBLY}, transaction);
                    res = dbConnection.Delete<TAssembly>(assembly, transaction);
                    transaction.Commit();
                }
            }
            return res;
        }
    }
}
