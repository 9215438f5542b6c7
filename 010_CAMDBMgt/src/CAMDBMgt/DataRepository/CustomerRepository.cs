/*
 * Looks up and creates rows in the Customers table through Dapper, each method opening its own
 * DBContext. One method feeds a selection list that has a blank entry at the top. Another finds a
 * customer by name and falls back to the first customer. The third inserts a customer only when
 * the name is not already taken.
 */
using CAMData.Data;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using Dapper;
using Dapper.Contrib.Extensions;

using CAMData.Data.DBManagement;

namespace CAMDBMgt.DataRepository
{
    public class CustomerRepository
    {

        /// <summary>
        /// Returns all customers ordered by name, with an empty TCustomer at index 0. oCustomer is
        /// set to that blank entry when Customer is "", otherwise to the first entry whose CUSTOMER
        /// matches, or to null when none does.
        /// </summary>
        public IEnumerable<TCustomer> CBInitCustomerList(string Customer, ref TCustomer oCustomer)
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                List<TCustomer> customers = dbContext.CNX.Query<TCustomer>("Select * from Customers Order by Customer", null).AsList();
                customers.Insert(0, new TCustomer());

                IEnumerable<TCustomer> xCustomers = customers;

                if (Customer == "")
                    oCustomer = xCustomers.First();
                else
                    oCustomer = xCustomers.Where(x => x.CUSTOMER == Customer).FirstOrDefault();
                return xCustomers;
            }
        }



        /// <summary>
        /// Exist is true only on an exact name match. Otherwise the alphabetically first customer
        /// is returned with Exist false, and null is returned only when the table is empty. A null
        /// name is searched as "".
        /// </summary>
        public TCustomer GetTCustomer(string Customer, ref bool Exist)
        {
            Exist = false;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                IEnumerable<TCustomer> customer = dbContext.CNX.Query<TCustomer>("Select * from Customers Where Customer = @Customer", new { Customer = Customer ?? "" });
                if (customer.Count() > 0)
                {
                    Exist = true;
                    return customer.First();
                }
                customer = dbContext.CNX.Query<TCustomer>("Select * from Customers Order by Customer", null);
                if (customer.Count() > 0)
                    return customer.First();
            }
            return null;
        }

        /// <summary>
        /// When the name already exists, the stored row is returned and Create stays false;
        /// otherwise TCust is inserted, its IDCUSTOMER is set from the returned key, and Create
        /// becomes true.
        /// </summary>
        public TCustomer CreateTCustomer(TCustomer TCust, ref bool Create)
        {
            Create = false;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                IEnumerable<TCustomer> MatFound = dbContext.CNX.Query<TCustomer>("Select * from Customers Where Customer = @Customer", new { Customer = TCust.CUSTOMER ?? "" });
                if (MatFound.Count() > 0)
                    return MatFound.First();

                Create = true;
                TCust.IDCUSTOMER = (int)dbContext.CNX.Insert<TCustomer>(TCust, null);
                return TCust;
            }
        }

    }
}
