/*
 * Loads every supplier sorted by PSupplier, prepends a blank one, and returns the list while
 * selecting one by name.
 */
using Dapper;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using CAMData.Data;
using CAMData.Data.DBManagement;

namespace CAMDBMgt.DataRepository {
  public class SupplierRepository {
    public IEnumerable<TSupplier> CBInitSupplierList(string SupplierName, ref TSupplier oSupplier) 
    {
      using (DBContext cntDB = DBContext.GetDBContext())
      {
        var supplierList = cntDB.CNX.Query<TSupplier>($@"Select * from Suppliers Order by PSupplier").AsList();
        // An empty name selects this blank entry at index 0.
        supplierList.Insert(0, new TSupplier());
        var supplierNames =  supplierList.AsEnumerable();
        if (SupplierName == "") {
          oSupplier = supplierNames.First();
        }
        else {
          // No match leaves oSupplier null, and duplicate names give the earliest.
          oSupplier = supplierNames.Where(x => x.PSUPPLIER == SupplierName).FirstOrDefault();
        }
        return supplierNames;
      }
    }
  }
}
