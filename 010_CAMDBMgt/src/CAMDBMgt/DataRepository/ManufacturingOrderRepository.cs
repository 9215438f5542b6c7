/*
 * Reads and writes manufacturing orders together with their elements (part and assembly
 * references) and their details, using Dapper over a context taken from DBContext.GetDBContext for
 * each call. Loading an order creates one CompositeCache and passes it to both the element and the
 * detail queries, so a part or assembly referenced several times is loaded once per order. Writes
 * that touch several rows run in one transaction on an opened connection. A per-user "CMO" marker,
 * keyed by a user name read from the registry, flags the order currently selected by that user.
 */
using Microsoft.Win32;
using CAMData.Data;
using CAMData.Data.DBManagement;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace CAMDBMgt.DataRepository
{
    public class ManufacturingOrderRepository
    {
        /// <summary>
        /// Clears the marker from every order tagged with this user, then tags the given order; the
        /// reverse order would clear the row just set. A missing registry value becomes an empty
        /// string, so rows with an empty PUser are the ones cleared.
        /// </summary>
        public void SetManufacturingOrderCMO(TManufacturingOrder MO)
        {
            //delete the previous selection
            var User = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\", "LocalUser", null);
            using (var db = DBContext.GetDBContext())
            {
                var sql = "Update MANUFACTURING_ORDER Set ORDERCODE = '', PUser = '' where PUser = @User";
                db.CNX.Execute(sql, new { User = User ?? string.Empty });
                sql = "Update MANUFACTURING_ORDER Set ORDERCODE = 'CMO' , PUser = @User where IdManufacturingOrder = " + MO.IDMANUFACTURINGORDER.ToString();
                db.CNX.Execute(sql, new { User = User ?? string.Empty });
            }
        }


        /// <summary>
        /// Returns the fully loaded order flagged CMO for this user, or null when none is; if
        /// several rows match, each is loaded and the last one read is returned.
        /// </summary>
        public TManufacturingOrder GetManufacturingOrderCMO()
        {
            TManufacturingOrder MO = null;
            var User = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\", "LocalUser", null);
            using (var db = DBContext.GetDBContext())
            {
                var sql = "Select IdManufacturingOrder from MANUFACTURING_ORDER Where ORDERCODE = 'CMO' And PUser = @User";
                var ids = db.CNX.Query<int>(sql, new { User = User ?? string.Empty });
                if (ids != null)
                {
                    foreach (var id in ids)
                    {
                        MO = GetManufacturingOrder(id);
                    }
                }
            }
            return MO;
        }

        /// <summary>
        /// With FromDate, only orders changed at or after that moment are returned; without it, all
        /// orders are returned, newest change first in both cases.
        /// </summary>
        public List<TManufacturingOrder> GetManufacturingOrderList(DateTime? FromDate = null)
        {
            using (var db = DBContext.GetDBContext())
            {
                IEnumerable<TManufacturingOrder> MOs;
                if (FromDate.HasValue)
                {
                    var sql = "Select * from MANUFACTURING_ORDER Where LastChangeDate >= @Limit order by LastChangeDate desc";
                    MOs = db.CNX.Query<TManufacturingOrder>(sql, new SingleDateQueryParam { Limit = FromDate });
                }
                else 
                {
                    var sql = "Select * from MANUFACTURING_ORDER order by LastChangeDate desc";
                    MOs = db.CNX.Query<TManufacturingOrder>(sql);
                }
                if(MOs != null)
                    return MOs.ToList();
                else
                    return new List<TManufacturingOrder>();

            }
        }

        /// <summary>
        /// Each call starts a fresh cache, so nothing loaded for one order is reused by the next
        /// call.
        /// </summary>
        public TManufacturingOrder GetManufacturingOrder(int ManufacturingOrderID)
        {
            CompositeCache Cache = new CompositeCache();
            return  GetManufacturingOrderWithCache(ManufacturingOrderID, ref Cache);
        }

        private TManufacturingOrder GetManufacturingOrderWithCache(int ManufacturingOrderID, ref CompositeCache Cache)
        {
            TManufacturingOrder Model = null;

            using (var db = DBContext.GetDBContext())
            {
                var sql = "Select * from MANUFACTURING_ORDER Where IDManufacturingOrder = @ID";
                 // Null when no row has this id; elements and details are then not queried.
                 Model = db.CNX.Query<TManufacturingOrder>(sql, new { ID = ManufacturingOrderID }).FirstOrDefault();
                if (Model != null)
                {
                    Model.SetElements(GetMOElements(Model.IDMANUFACTURINGORDER, ref Cache));
                    Model.SetDetails(GetMODetails(Model.IDMANUFACTURINGORDER, ref Cache));
                }
            }

            return Model;
        }

        /// <summary>
        /// Reloads by id, so unsaved changes on the passed object are not in the result.
        /// </summary>
        public TManufacturingOrder GetManufacturingOrder(TManufacturingOrder MO)
        {
            return GetManufacturingOrder(MO.IDMANUFACTURINGORDER);
        }


        private List<TManufacturingOrderElement> GetMOElements(int ManufacturingOrderID, ref CompositeCache Cache)
        {
            if (Cache == null)
            {
                throw new ArgumentNullException("Cache must not be null");
            }

            // Type 0 rows are part references and type 1 rows assembly references; parts come
            // before assemblies in the returned list.
            List<TManufacturingOrderElement> Elements = new List<TManufacturingOrderElement>(); ;
            using (var db = DBContext.GetDBContext())
            {
                var sql = "Select * from MANUFACTURING_ORDER_ELEMENT where IDManufacturingOrder = @ID and Type = 0";
                var Parts = db.CNX.Query<MOPartReference>(sql, new { ID = ManufacturingOrderID });
                // Dapper buffers Query results by default, so the Part set here is still present
                // in the list built from the same sequence below; a null IDELEMENT looks up id 0.
                foreach (var P in Parts)
                {
                    P.Part = Cache.GetPart(P.IDELEMENT.GetValueOrDefault());
                }
                Elements.AddRange(Parts.ToList<MOPartReference>());
                sql = "Select * from MANUFACTURING_ORDER_ELEMENT where IDManufacturingOrder = @ID and Type = 1";
                var Assemblies = db.CNX.Query<MOAssemblyReference>(sql, new { ID = ManufacturingOrderID });
                foreach (var A in Assemblies)
                {
                    A.Assembly = Cache.GetAssembly(A.IDELEMENT.GetValueOrDefault());
                }
                Elements.AddRange(Assemblies.ToList<MOAssemblyReference>());

            }

            return Elements;
        }
        /// <summary>
        /// Attaches to each detail row its part from the shared cache; a null IDPART looks up id 0.
        /// </summary>
        private List<TManufacturingOrderDetail> GetMODetails(int ManufacturingOrderID, ref CompositeCache Cache)
        {
            if (Cache == null)
            {
                throw new ArgumentNullException("Cache must not be null");
            }

            List<TManufacturingOrderDetail> Details = null;
            using (var db = DBContext.GetDBContext())
            {
                var sql = "Select * from MANUFACTURING_ORDER_DETAIL where IDManufacturingOrder = @ID";
                Details = db.CNX.Query<TManufacturingOrderDetail>(sql, new { ID = ManufacturingOrderID }).ToList();
                foreach (var Detail in Details)
                {
                    Detail.PartModel = Cache.GetPart(Detail.IDPART.GetValueOrDefault());
                }
            }

            return Details;
        }

        /// <summary>
        /// Stamps the order's change date, and the last-use date of every referenced assembly and
        /// of each part named by a detail, inside one transaction. If anything throws before
        /// Commit, the transaction is disposed uncommitted and none of the updates persist.
        /// </summary>
        public void UpdateManufacturingOrderLastUseDate(TManufacturingOrder MO)
        {
            MO.LASTCHANGEDATE = DateTime.Now;
            using (var db = DBContext.GetDBContext())
            {
                // BeginTransaction needs an open connection, so the connection is opened unless it
                // is already open or busy.
                if (db.CNX.State != System.Data.ConnectionState.Open && db.CNX.State != System.Data.ConnectionState.Executing && db.CNX.State != System.Data.ConnectionState.Fetching)
                    db.CNX.Open();

                using (var transaction = db.CNX.BeginTransaction())
                {
                    db.CNX.Update(MO, transaction);
                    var Assemblies = MO.MOElements.Where(x => x is MOAssemblyReference).Select(x => (x as MOAssemblyReference).Assembly);
                    foreach (var A in Assemblies)
                    {
                        A.LASTUSEDATE = DateTime.Now;
                        db.CNX.Update(A, transaction);
                    }
                    var Parts = MO.MODetails.Select(x => x.PartModel);
                    foreach (var P in Parts)
                    {
                        P.LASTUSEDATE = DateTime.Now;
                        db.CNX.Update(P, transaction);
                    }
                    transaction.Commit();
                }
            }
        }


        /// <summary>
        /// Update returning false means no row matched, so the order is inserted and its new
        /// identity, cast from long to int, is copied onto each element and detail. Otherwise the
        /// stored elements and details are deleted. Either way, all current elements and details
        /// are then inserted, so the database ends up holding exactly the lists on the object, all
        /// within one commit.
        /// </summary>
        public void InsertOrUpdateManufacturingOrder(ref TManufacturingOrder MO)
        {
            if (MO == null)
                return;

            MO.LASTCHANGEDATE = DateTime.Now;
            using (var db = DBContext.GetDBContext())
            {
                var cnx = db.CNX;
                if (cnx.State != System.Data.ConnectionState.Open && cnx.State != System.Data.ConnectionState.Executing && cnx.State != System.Data.ConnectionState.Fetching)
                    cnx.Open();

                using (var transaction = cnx.BeginTransaction())
                {
                    if (!cnx.Update(MO, transaction)) {
                        var id = cnx.Insert(MO, transaction);
                        foreach (var Element in MO.MOElements)
                        {
                            Element.IDMANUFACTURINGORDER = (int)id;
                        }
                        foreach (var Detail in MO.MODetails)
                        {
                            Detail.IDMANUFACTURINGORDER = (int)id;
                        }
                    }
                    else 
                    {
                        // Delete Former Details
                        cnx.Execute("Delete from MANUFACTURING_ORDER_ELEMENT Where IDMANUFACTURINGORDER = @ID", new { ID = MO.IDMANUFACTURINGORDER }, transaction);
                        cnx.Execute("Delete from MANUFACTURING_ORDER_DETAIL Where IDMANUFACTURINGORDER = @ID", new { ID = MO.IDMANUFACTURINGORDER }, transaction);
                    }

                    // Insert New Details
                    foreach (var Element in MO.MOElements)
                    {
                        cnx.Insert(Element, transaction);
                    }

                    // Dapper.Contrib inserts each item of an enumerable as its own row.
                    cnx.Insert(MO.MODetails.Cast<TManufacturingOrderDetail>(), transaction);

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes the order's elements and details first, so no child row is left pointing at a
        /// removed order id, then deletes the order row; returns whether that row was deleted, all
        /// within one transaction.
        /// </summary>
        public bool DeleteManufacturingOrder (TManufacturingOrder MO)
        {
            var isDeleted = false;
            using (var db = DBContext.GetDBContext())
            {
                var cnx = db.CNX;
                if (cnx.State != System.Data.ConnectionState.Open && cnx.State != System.Data.ConnectionState.Executing && cnx.State != System.Data.ConnectionState.Fetching)
                    cnx.Open();

                using (var transaction = cnx.BeginTransaction())
                {
                    // Delete Former Details
                    cnx.Execute("Delete from MANUFACTURING_ORDER_ELEMENT Where IDMANUFACTURINGORDER = @ID", new { ID = MO.IDMANUFACTURINGORDER }, transaction);
                    cnx.Execute("Delete from MANUFACTURING_ORDER_DETAIL Where IDMANUFACTURINGORDER = @ID", new { ID = MO.IDMANUFACTURINGORDER }, transaction);

                    isDeleted = cnx.Delete(MO, transaction);
                    transaction.Commit();
                }
            }

            return isDeleted;
        }


    }
}
